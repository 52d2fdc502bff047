namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Indicates that a threshold is crossed between two sampled variables of an explored function.
    /// </summary>
    public class DoubleFunctionThresholdCrossingIndicated : DoubleFunctionFinding
    {
        /// <summary>
        /// All fields are set once in the constructor; the extremum may be null when none is
        /// associated.
        /// </summary>
        private DoubleFunctionExplorer m_explorer;
        private DoubleFunctionDetails m_function;
        private DoubleFunctionThresholdDetails m_threshold;
        private DoubleFunctionExtremumFound m_extremum;
        private double m_leftVariable;
        private double m_leftValue;
        private double m_rightVariable;
        private double m_rightValue;

        /// <summary>
        /// Instantiate this class from the specified event notification parameters.
        /// </summary>
        public DoubleFunctionThresholdCrossingIndicated(DoubleFunctionExplorer explorer,
            DoubleFunctionDetails function, DoubleFunctionThresholdDetails threshold,
            DoubleFunctionExtremumFound extremum,
            double leftVariable, double leftValue, double rightVariable, double rightValue)
        {
            m_explorer = explorer;
            m_function = function;
            m_threshold = threshold;
            m_extremum = extremum;
            m_leftVariable = leftVariable;
            m_leftValue = leftValue;
            m_rightVariable = rightVariable;
            m_rightValue = rightValue;
        }

        /// <summary>
        /// The explorer that generated this notification.
        /// </summary>
        public DoubleFunctionExplorer Explorer
        {
            get { return m_explorer; }
        }

        /// <summary>
        /// The function in which the crossing has occurred.
        /// </summary>
        public DoubleFunctionDetails Function
        {
            get { return m_function; }
        }

        /// <summary>
        /// The threshold that has been crossed.
        /// </summary>
        public DoubleFunctionThresholdDetails Threshold
        {
            get { return m_threshold; }
        }

        /// <summary>
        /// The variable on the left side of the crossing.
        /// </summary>
        public double LeftVariable
        {
            get { return m_leftVariable; }
        }

        /// <summary>
        /// The function value at <see cref="LeftVariable"/>.
        /// </summary>
        public double LeftValue
        {
            get { return m_leftValue; }
        }

        /// <summary>
        /// The variable on the right side of the crossing.
        /// </summary>
        public double RightVariable
        {
            get { return m_rightVariable; }
        }

        /// <summary>
        /// The function value at <see cref="RightVariable"/>.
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
        public DoubleFunctionExtremumFound Extremum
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
        public DoubleFunctionThresholdCrossingFound FindPreciseCrossing()
        {
            // Passes this indication with the stored bracket, so the precise search works only
            // between the two captured samples.
            return m_function.FindPreciseCrossing(this, m_leftVariable, m_leftValue, m_rightVariable, m_rightValue);
        }
    }
}
