using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Contains data about one local extremum found when <see cref="JulianDateFunctionExplorer"/>
    /// computes the location of the extremum.
    /// </summary>    
    public class JulianDateFunctionExtremumFound : JulianDateFunctionFinding
    {
        #region Fields

        /// <summary>
        /// Explorer, Function, ExtremumType and IsEndpointExtremum are all read through this
        /// indication, so they always agree with the indication that led here.
        /// </summary>
        private JulianDateFunctionExtremumIndicated m_indication;
        /// <summary>
        /// The date and value are fixed at construction; only these two are not taken from the
        /// indication.
        /// </summary>
        private JulianDate m_extremumDate;
        private double m_extremumValue;

        #endregion

        #region Properties

        /// <summary>
        /// The explorer that found this extremum.
        /// </summary>
        public JulianDateFunctionExplorer Explorer
        {
            get { return m_indication.Explorer; }
        }

        /// <summary>
        /// Gets the function in which the extremum was located.
        /// </summary>
        public JulianDateFunctionDetails Function
        {
            get { return m_indication.Function; }
        }

        /// <summary>
        /// Gets the indication that lead to the discovery of this extremum.
        /// </summary>
        public JulianDateFunctionExtremumIndicated Indication
        {
            get { return m_indication; }
        }

        /// <summary>
        /// Gets the Julian date at which the local extremum occurs.
        /// </summary>
        public JulianDate ExtremumDate
        {
            get { return m_extremumDate; }
        }

        /// <summary>
        /// Gets the value of the function at the Julian date of the extremum.
        /// </summary>
        public double ExtremumValue
        {
            get { return m_extremumValue; }
        }

        /// <summary>
        /// Gets whether the extremum was a <see cref="NumericalMethods.Advanced.ExtremumType.Maximum"/>
        /// or a <see cref="NumericalMethods.Advanced.ExtremumType.Minimum"/>.
        /// </summary>
        public ExtremumType ExtremumType
        {
            get { return m_indication.ExtremumType; }
        }

        /// <summary>
        /// Gets a value indicating whether the extremum is an endpoint for the analysis range,
        /// which can only occur if <see cref="JulianDateFunctionExplorationOptions.ReportEndpoints"/> is true.
        /// </summary>
        /// <remarks>
        /// The Julian date of an endpoint extremum will always be the start or end of the analysis range, and
        /// the option to include endpoint extrema in the results is turned off by default.
        /// Please see the <see cref="JulianDateFunctionExplorationOptions.ReportEndpoints"/> property for details.
        /// </remarks>
        public bool IsEndpointExtremum
        {
            // For an endpoint extremum, ExtremumDate is the start or end of the analysis range,
            // not an interior turning point.
            get { return m_indication.IsEndpointExtremum; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="JulianDateFunctionExtremumFound"/> class.
        /// </summary>
        public JulianDateFunctionExtremumFound(JulianDateFunctionExtremumIndicated indication,
                                               JulianDate extremumDate, double extremumValue)
        {
            // No argument is checked here; every delegating property reads through the indication,
            // so its value decides what those properties return.
            m_indication = indication;
            m_extremumDate = extremumDate;
            m_extremumValue = extremumValue;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Calls the <see cref="Explorer"/>'s method that will raise the <see cref="JulianDateFunctionExplorer.LocalExtremumFound"/> event.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1030:UseEventsWhereAppropriate",
            Justification="It would be gratuitous to add a C#-style event to this type.")]
        internal override void Raise()
        {
            // Dispatches this finding to the explorer that produced it, which raises
            // LocalExtremumFound.
            Explorer.OnLocalExtremumFound(this);
        }

        #endregion
    }
}
