using System;
using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Contains the putative threshold crossing in a <see cref="VALLELOR.Foundation.NumericalMethods.Advanced.DurationFunctionThresholdCrossingIndicated"/> event.
    /// </summary>
    public class DurationThresholdCrossingIndicatedEventArgs : EventArgs
    {
        /// <summary>
        /// Assigned only in the constructor, so Finding never changes after construction. A null
        /// finding is stored as given.
        /// </summary>
        private DurationFunctionThresholdCrossingIndicated m_finding;

        /// <summary>
        /// Gets the event that caused the crossing notification.
        /// </summary>
        public DurationFunctionThresholdCrossingIndicated Finding
        {
            get { return m_finding; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DurationThresholdCrossingIndicatedEventArgs"/> class.
        /// </summary>
        /// <param name="finding">The finding.</param>
        public DurationThresholdCrossingIndicatedEventArgs(DurationFunctionThresholdCrossingIndicated finding)
        {
            m_finding = finding;
        }
    }
}
