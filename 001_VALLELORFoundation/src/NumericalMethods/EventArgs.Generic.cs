using System;
using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.NumericalMethods
{
    #region DoubleFunctionThresholdCrossingIndicatedEventArgs
    /// <summary>
    /// Provides data for the <see cref="IDoubleFunction.ThresholdCrossingIndicated"/> event.
    /// </summary>
    public class DoubleThresholdCrossingIndicatedEventArgs : EventArgs
    {
        #region Fields
        private DoubleFunctionThresholdCrossingIndicated m_finding;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the finding provided to the <see cref="IDoubleFunction.ThresholdCrossingIndicated"/> event.
        /// </summary>
        public DoubleFunctionThresholdCrossingIndicated Finding
        {
            get
            {
                return m_finding;
            }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleThresholdCrossingIndicatedEventArgs"/> class.
        /// </summary>
        /// <param name="finding">The finding to be provided to the <see cref="IDoubleFunction.ThresholdCrossingIndicated"/> event.</param>
        public DoubleThresholdCrossingIndicatedEventArgs(DoubleFunctionThresholdCrossingIndicated finding)
        {
            // The finding is stored as given and exposed read-only through Finding; nothing here
            // checks it.
            m_finding = finding;
        }
        #endregion
    }
    #endregion
}
