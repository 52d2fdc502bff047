using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Indicates that a threshold is crossed between two sampled dates of an explored function.
    /// </summary>
    public class JulianDateFunctionThresholdCrossingIndicated : JulianDateFunctionFinding
    {
        /// <summary>
        /// All fields are set once in the constructor and never changed afterwards.
        /// </summary>
        private JulianDateFunctionExplorer m_explorer;
        private JulianDateFunctionDetails m_function;
        private JulianDateFunctionThresholdDetails m_threshold;
        /// <summary>
        /// May be null when no extremum is associated with the crossing.
        /// </summary>
        private JulianDateFunctionExtremumFound m_extremum;
        private JulianDate m_leftDate;
        private double m_leftValue;
        private JulianDate m_rightDate;
        private double m_rightValue;

        /// <summary>
        /// Instantiate this class from the specified event notification parameters.
        /// </summary>
        public JulianDateFunctionThresholdCrossingIndicated(JulianDateFunctionExplorer explorer,
            JulianDateFunctionDetails function, JulianDateFunctionThresholdDetails threshold,
            JulianDateFunctionExtremumFound extremum,
            JulianDate leftDate, double leftValue, JulianDate rightDate, double rightValue)
        {
            m_explorer = explorer;
            m_function = function;
            m_threshold = threshold;
            m_extremum = extremum;
            m_leftDate = leftDate;
            m_leftValue = leftValue;
            m_rightDate = rightDate;
            m_rightValue = rightValue;
        }

        /// <summary>
        /// The explorer that generated this notification.
        /// </summary>
        public JulianDateFunctionExplorer Explorer
        {
            get { return m_explorer; }
        }

        /// <summary>
        /// The function in which the crossing has occurred.
        /// </summary>
        public JulianDateFunctionDetails Function
        {
            get { return m_function; }
        }

        /// <summary>
        /// The threshold that has been crossed.
        /// </summary>
        public JulianDateFunctionThresholdDetails Threshold
        {
            get { return m_threshold; }
        }

        /// <summary>
        /// The date on the left side of the crossing.
        /// </summary>
        public JulianDate LeftDate
        {
            get { return m_leftDate; }
        }

        /// <summary>
        /// The function value at <see cref="LeftDate"/>.
        /// </summary>
        public double LeftValue
        {
            get { return m_leftValue; }
        }

        /// <summary>
        /// The date on the right side of the crossing.
        /// </summary>
        public JulianDate RightDate
        {
            get { return m_rightDate; }
        }

        /// <summary>
        /// The function value at <see cref="RightDate"/>.
        /// </summary>
        public double RightValue
        {
            get { return m_rightValue; }
        }

        /// <summary>
        /// Whether the function is increasing or decreasing across the crossing.
        /// </summary>
        public FunctionSegmentSlope Slope
        {
            // Equal left and right values report Decreasing, since only a strict left < right
            // counts as increasing.
            get { return m_leftValue < m_rightValue ? FunctionSegmentSlope.Increasing : FunctionSegmentSlope.Decreasing; }
        }

        /// <summary>
        /// The extremum associated with the crossing, if any.
        /// </summary>
        public JulianDateFunctionExtremumFound Extremum
        {
            get { return m_extremum; }
        }

        internal override void Raise()
        {
            // Hands this finding to the explorer given at construction; a null explorer throws a
            // NullReferenceException here.
            Explorer.OnThresholdCrossingIndicated(this);
        }

        /// <summary>
        /// Locates the crossing precisely between the left and right samples.
        /// </summary>
        /// <returns>The precisely located crossing.</returns>
        public JulianDateFunctionThresholdCrossingFound FindPreciseCrossing()
        {
            // Passes this indication with the stored bracket, so the precise search depends only
            // on the two samples captured at construction.
            return m_function.FindPreciseCrossing(this, m_leftDate, m_leftValue, m_rightDate, m_rightValue);
        }
    }
}
