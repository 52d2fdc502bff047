using System;

using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Event arguments carrying an extremum that has been indicated during exploration
    /// of a function of <see cref="VALLELOR.Foundation.Time.JulianDate"/>.
    /// </summary>
    public class JulianDateExtremumIndicatedEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor and exposed read-only, so every handler of the event sees
        /// the same finding object; null is not rejected here.
        /// </summary>
        private JulianDateFunctionExtremumIndicated m_finding;

        /// <summary>
        /// Constructs an instance from the specified finding.
        /// </summary>
        /// <param name="finding">The indicated extremum.</param>
        public JulianDateExtremumIndicatedEventArgs(JulianDateFunctionExtremumIndicated finding)
        {
            m_finding = finding;
        }

        /// <summary>
        /// The indicated extremum.
        /// </summary>
        /// <value>The finding.</value>
        public JulianDateFunctionExtremumIndicated Finding
        {
            get { return m_finding; }
        }
    }
}
