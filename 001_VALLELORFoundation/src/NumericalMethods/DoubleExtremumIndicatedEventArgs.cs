using System;
using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.NumericalMethods {
    /// <summary>
    /// Provides data for an event raised when an extremum of a double function is indicated.
    /// </summary>
    public class DoubleExtremumIndicatedEventArgs : EventArgs {
        #region Fields

        /// <summary>
        /// Set only by the constructor and exposed read-only, so every handler of the event sees
        /// the same finding.
        /// </summary>
        private DoubleFunctionExtremumIndicated m_finding;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the finding.
        /// </summary>
        /// <value>The finding.</value>
        public DoubleFunctionExtremumIndicated Finding
        {
            get { return m_finding; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleExtremumIndicatedEventArgs"/> class.
        /// </summary>
        /// <param name="finding">The finding.</param>
        public DoubleExtremumIndicatedEventArgs(DoubleFunctionExtremumIndicated finding)
        {
            // No null check is made; a null finding is stored and later returned by Finding.
            m_finding       = finding;
        }
        #endregion
    }
}
