using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Contains information about an extremum indicated by a <see cref="DoubleFunctionExplorer"/>.
    /// </summary>
    public class DoubleFunctionExtremumIndicated : DoubleFunctionFinding
    {
        /// <summary>
        /// All values except the endpoint flag are set once in the constructor.
        /// </summary>
        private DoubleFunctionExplorer m_explorer;
        private DoubleFunctionDetails m_function;
        private double m_leftVariable;
        private double m_leftValue;
        private double m_middleVariable;
        private double m_middleValue;
        private double m_rightVariable;
        private double m_rightValue;
        private bool m_isEndpointExtremum;

        /// <summary>
        /// Gets the <see cref="DoubleFunctionExplorer"/> that explored the function.
        /// </summary>
        /// <value>The <see cref="DoubleFunctionExplorer"/> that explored the function.</value>
        public DoubleFunctionExplorer Explorer
        {
            get { return m_explorer; }
        }

        /// <summary>
        /// Gets the <see cref="DoubleFunctionDetails"/> that was explored.
        /// </summary>
        /// <value>The <see cref="DoubleFunctionDetails"/> that was explored.</value>
        public DoubleFunctionDetails Function
        {
            get { return m_function; }
        }

        /// <summary>
        /// Gets the value of the variable on <see cref="Function"/>, on first indicated segment.
        /// </summary>
        /// <value>The value of the variable on <see cref="Function"/>, on first indicated segment.</value>
        public double LeftVariable
        {
            get { return m_leftVariable; }
        }

        /// <summary>
        /// Gets the <see cref="Function"/> result at the <see cref="LeftVariable"/>.
        /// </summary>
        /// <value>The <see cref="Function"/> result at the <see cref="LeftVariable"/>.</value>
        public double LeftValue
        {
            get { return m_leftValue; }
        }

        /// <summary>
        /// Gets the value of <see cref="LeftVariable"/> and <see cref="RightVariable"/> where the
        /// extremum was indicated.
        /// </summary>
        /// <value>The value of <see cref="LeftVariable"/> and <see cref="RightVariable"/> where the
        /// extremum was indicated.</value>
        public double MiddleVariable
        {
            get { return m_middleVariable; }
        }

        /// <summary>
        /// Gets the <see cref="Function"/> result at the <see cref="MiddleVariable"/>.
        /// </summary>
        /// <value>The <see cref="Function"/> result at the <see cref="MiddleVariable"/>.</value>
        public double MiddleValue
        {
            get { return m_middleValue; }
        }

        /// <summary>
        /// Gets the value of the variable on <see cref="Function"/>, on second indicated segment.
        /// </summary>
        /// <value>The value of the variable on <see cref="Function"/>, on second indicated segment.</value>
        public double RightVariable
        {
            get { return m_rightVariable; }
        }

        /// <summary>
        /// Gets the <see cref="Function"/> result at the <see cref="RightVariable"/>.
        /// </summary>
        /// <value>The <see cref="Function"/> result at the <see cref="RightVariable"/>.</value>
        public double RightValue
        {
            get { return m_rightValue; }
        }

        /// <summary>
        /// Gets the slope of the function segment serving as an endpoint.
        /// </summary>
        /// <value>The slope of the function segment serving as an endpoint.</value>
        public FunctionSegmentSlope LeftSegmentSlope
        {
            get
            {
                // this must be the lowest or highest point, as we checked exactly one segment,
                // so the two segments around it must be different
                if (m_leftValue < m_middleValue || (m_middleValue > m_rightValue))
                    return FunctionSegmentSlope.Increasing;
                return FunctionSegmentSlope.Decreasing;
            }
        }

    /// <summary>
    /// Gets the slope of the function segment serving as endpoint.
    /// </summary>
    /// <value>The slope of the function segment serving as endpoint.</value>
        public FunctionSegmentSlope RightSegmentSlope
        {
            get
            {
                // this must be the lowest or highest point, as we checked exactly one segment,
                // so the two segments around it must be different
                if (m_leftValue < m_middleValue || (m_middleValue > m_rightValue))
                    return FunctionSegmentSlope.Decreasing;
                return FunctionSegmentSlope.Increasing;
            }
        }

        /// <summary>
        /// Gets the type of extremum detected by the explorer.
        /// </summary>
        /// <value>A <see cref="ExtremumType"/> value that indicates whether this is a maximum or a minimum.</value>
        public ExtremumType ExtremumType
        {
            get 
            {
                // If the left segment is increasing, the right one must be decreasing,
                // so the extremum is a maximum; otherwise it is a minimum.
                if (LeftSegmentSlope == FunctionSegmentSlope.Increasing)
                    return ExtremumType.Maximum;
                return ExtremumType.Minimum;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the function's extremum occurs on the endpoint of the explored interval.
        /// </summary>
        /// <value><see langword="true"/> if the function's extremum occurs on the endpoint of the explored interval; otherwise, <see langword="false"/>.</value>
        public bool IsEndpointExtremum
        {
            get { return m_isEndpointExtremum; }
            // The constructor does not set this, so it stays false unless code in this assembly
            // sets it.
            internal set { m_isEndpointExtremum = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleFunctionExtremumIndicated"/> class.
        /// </summary>
        /// <param name="explorer">The <see cref="DoubleFunctionExplorer"/> that explored the function.</param>
        /// <param name="function">The <see cref="DoubleFunctionDetails"/> that was explored.</param>
        /// <param name="leftVariable">The value of the variable on <see cref="DoubleFunctionDetails.Function"/>, on first indicated segment.</param>
        /// <param name="leftValue">The function result at the <see cref="LeftVariable"/>.</param>
        /// <param name="middleVariable">The value of <see cref="LeftVariable"/> and <see cref="RightVariable"/> where the extremum was indicated.</param>
        /// <param name="middleValue">The function result at the <see cref="MiddleVariable"/>.</param>
        /// <param name="rightVariable">The value of the <see cref="DoubleFunctionDetails.Function"/>, on second indicated extremum.</param>
        /// <param name="rightValue">The function result at the <see cref="RightVariable"/>.</param>
        public DoubleFunctionExtremumIndicated(DoubleFunctionExplorer explorer, DoubleFunctionDetails function, double leftVariable, double leftValue, double middleVariable, double middleValue, double rightVariable, double rightValue)
        {
            m_explorer = explorer;
            m_function = function;
            m_leftVariable = leftVariable;
            m_leftValue = leftValue;
            m_middleVariable = middleVariable;
            m_middleValue = middleValue;
            m_rightVariable = rightVariable;
            m_rightValue = rightValue;
        }

        /// <summary>
        /// Finds the precise extremum on the function.
        /// </summary>
        /// <returns>The precise extremum on the function, or <see langword="null"/> if none is found.</returns>
        public DoubleFunctionExtremumFound FindPreciseExtremum()
        {
            // Passes all three stored points. The result may be null when no precise extremum is
            // found.
            return m_function.FindPreciseExtremum(this, m_leftVariable, m_leftValue, m_middleVariable, m_middleValue, m_rightVariable, m_rightValue);
        }

        internal override void Raise()
        {
            // Dispatches back to the explorer passed to the constructor. Raising with a null
            // explorer throws.
            Explorer.OnLocalExtremumIndicated(this);
        }
    }
}
