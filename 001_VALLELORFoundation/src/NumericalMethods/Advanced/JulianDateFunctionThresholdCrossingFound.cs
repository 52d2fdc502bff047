using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Contains data about one threshold crossing found when <see cref="JulianDateFunctionExplorer"/>
    /// computes the location of the crossing.
    /// </summary>    
    public class JulianDateFunctionThresholdCrossingFound : JulianDateFunctionFinding
    {
        #region Fields

        /// <summary>
        /// Explorer, Function, Threshold and Slope are all read through this indication, so they
        /// always match the indication that led to this finding.
        /// </summary>
        private JulianDateFunctionThresholdCrossingIndicated m_indication;
        /// <summary>
        /// The date and value are fixed at construction; only these two are not taken from the
        /// indication.
        /// </summary>
        private JulianDate m_crossingDate;
        private double m_crossingValue;

        #endregion

        #region Properties

        /// <summary>
        /// The explorer that found this crossing.
        /// </summary>
        public JulianDateFunctionExplorer Explorer
        {
            get { return m_indication.Explorer; }
        }

        /// <summary>
        /// Gets the function in which the threshold crossing was located.
        /// </summary>
        public JulianDateFunctionDetails Function
        {
            get { return m_indication.Function; }
        }

        /// <summary>
        /// Gets the threshold that was crossed.
        /// </summary>
        public JulianDateFunctionThresholdDetails Threshold
        {
            get { return m_indication.Threshold; }
        }

        /// <summary>
        /// Gets the Julian date at which the threshold crossing occurs.
        /// </summary>
        public JulianDate CrossingDate
        {
            get { return m_crossingDate; }
        }

        /// <summary>
        /// Gets the value of the function at the Julian date of the threshold crossing.
        /// </summary>
        public double CrossingValue
        {
            get { return m_crossingValue; }
        }

        /// <summary>
        /// Gets a <see cref="FunctionSegmentSlope"/> indicating whether the function is increasing
        /// or decreasing at the threshold crossing.
        /// </summary>
        public FunctionSegmentSlope Slope
        {
            get { return m_indication.Slope; }
        }

        /// <summary>
        /// Gets the indication that lead to the discovery of this threshold crossing.
        /// </summary>
        public JulianDateFunctionThresholdCrossingIndicated Indication
        {
            get { return m_indication; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="JulianDateFunctionThresholdCrossingFound"/> class.
        /// </summary>
        public JulianDateFunctionThresholdCrossingFound(JulianDateFunctionThresholdCrossingIndicated indication,
                                                        JulianDate crossingDate, double crossingValue)
        {
            // No argument is checked here; every delegating property reads through the indication,
            // so its value decides what those properties return.
            m_indication = indication;
            m_crossingDate = crossingDate;
            m_crossingValue = crossingValue;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Calls the <see cref="Explorer"/>'s method that will raise the <see cref="JulianDateFunctionExplorer.ThresholdCrossingFound"/> event.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1030:UseEventsWhereAppropriate",
            Justification="It would be gratuitous to add a C#-style event to this type.")]
        internal override void Raise()
        {
            // Dispatches this finding to the explorer that produced it, which raises
            // ThresholdCrossingFound. A plain method is used in place of a C# event on this type,
            // as the suppression attribute records.
            Explorer.OnThresholdCrossingFound(this);
        }

        #endregion
    }
}
