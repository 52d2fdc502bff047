using System;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Event arguments indicating an extremum (a minimum or maximum) satisfying some threshold criteria has been located.
    /// </summary>
    public class DurationExtremumFoundEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the finding exactly as passed to the constructor.
        /// </summary>
        private VALLELOR.Foundation.NumericalMethods.Advanced.DurationFunctionExtremumFound m_finding;

        /// <summary>
        /// Gets a description of the extremum including its time, value, the threshold it satisfies, and whether or not it is a 
        /// minimum or maximum.
        /// </summary>
        public VALLELOR.Foundation.NumericalMethods.Advanced.DurationFunctionExtremumFound Finding
        {
            get
            {
                return m_finding;
            }
        }

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="finding">a description of the extremum including its time, value, the threshold it satisfies, and whether or not it is a 
        /// minimum or maximum.</param>
        public DurationExtremumFoundEventArgs(VALLELOR.Foundation.NumericalMethods.Advanced.DurationFunctionExtremumFound finding)
        {
            // There is no null check, so a null finding is exposed as is through Finding.
            m_finding = finding;
        }
    }
}
