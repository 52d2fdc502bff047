using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced {
    /// <summary>
    /// Description of an extremum (minimum or maximum) of a <see cref="DurationFunctionDetails"/> that exists between two
    /// independent variable values.
    /// </summary>
    public class DurationFunctionExtremumFound : DurationFunctionFinding {
        #region Fields

        private Duration m_extremumDuration;
        /// <summary>
        /// Explorer, Function, ExtremumType and IsEndpointExtremum all read through this
        /// indication. A null indication would only fail when one of them is accessed, not at
        /// construction.
        /// </summary>
        private DurationFunctionExtremumIndicated m_indication;
        private double m_extremumValue;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="DurationFunctionExplorer"/> that found this extremum.
        /// </summary>
        public DurationFunctionExplorer Explorer
        {
            // Taken from the indication, so Raise always reports to the explorer that produced
            // that indication.
            get { return m_indication.Explorer; }
        }

        /// <summary>
        /// Gets interval within which this extremum was found.
        /// </summary>
        public DurationFunctionDetails Function
        {
            get { return m_indication.Function; }
        }

        /// <summary>
        /// Gets indication which was previously found for this extremum.
        /// </summary>
        public DurationFunctionExtremumIndicated Indication
        {
            get { return m_indication; }
        }

        /// <summary>
        /// Gets the value of the independent variable where this extremum was found.
        /// </summary>
        /// <remarks>This value could coincide with a bound of the interval.</remarks>
        public Duration ExtremumDuration
        {
            get { return m_extremumDuration; }
        }

        /// <summary>
        /// Gets the value of the dependent variable where this extremum was found.
        /// </summary>
        /// <remarks>This value could coincide with a bound of the interval.</remarks>
        public double ExtremumValue
        {
            get { return m_extremumValue; }
        }

        /// <summary>
        /// Gets whether the extremum is a minimum or a maximum.
        /// </summary>
        public ExtremumType ExtremumType
        {
            get { return m_indication.ExtremumType; }
        }

        /// <summary>
        /// Gets whether the <see cref="ExtremumDuration"/> coincides with a bound of the interval.
        /// </summary>
        /// <remarks>
        /// There is no guarantee that the value of the function at <see cref="ExtremumDuration"/> is larger or smaller
        /// than the function value at the interval bounds.  This is due to limitations of the algorithms used to find the
        /// extremum.
        /// </remarks>
        public bool IsEndpointExtremum
        {
            // Read from the indication rather than recomputed from ExtremumDuration and the
            // interval bounds.
            get { return m_indication.IsEndpointExtremum;  }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DurationFunctionExtremumFound"/> class.
        /// </summary>
        /// <param name="indication">Indication of the extremum.</param>
        /// <param name="extremumDuration">Duration where the extremum was found.</param>
        /// <param name="extremumValue">Value of the extremum.</param>
        public DurationFunctionExtremumFound(DurationFunctionExtremumIndicated indication, Duration extremumDuration, double extremumValue)
        {
            // No validation is made. The duration and value are stored as given and are not
            // checked against the indication's interval.
            m_indication = indication;
            m_extremumDuration = extremumDuration;
            m_extremumValue = extremumValue;
        }
        #endregion

        #region Internal Methods

        internal override void Raise()
        {
            // Goes through the Explorer property, so a finding is delivered to the explorer
            // recorded in its indication.
            Explorer.OnLocalExtremumFound(this);
        }
        #endregion
    }
}
