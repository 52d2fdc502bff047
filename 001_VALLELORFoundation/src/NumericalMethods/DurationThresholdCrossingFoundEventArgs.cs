using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Event arguments used in the <see cref="DurationFunctionDetails.DurationThresholdCrossingFound"/> event.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public class DurationThresholdCrossingFoundEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor. A null finding is not rejected.
        /// </summary>
        private readonly DurationFunctionThresholdCrossingFound m_finding;

        /// <summary>
        /// Gets the <see cref="DurationFunctionThresholdCrossingFound"/> that the <see cref="DurationFunctionDetails.DurationThresholdCrossingFound"/> event is being raised for.
        /// </summary>
        public DurationFunctionThresholdCrossingFound Finding
        {
            get { return m_finding; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DurationThresholdCrossingFoundEventArgs"/> class given the <paramref name="finding"/>.
        /// </summary>
        /// <param name="finding">The <see cref="DurationFunctionThresholdCrossingFound"/> that the event is being raised for.</param>
        public DurationThresholdCrossingFoundEventArgs(DurationFunctionThresholdCrossingFound finding)
        {
            m_finding = finding;
        }
    }
}
