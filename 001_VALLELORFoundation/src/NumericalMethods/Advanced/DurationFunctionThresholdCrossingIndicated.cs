using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Contains information about a <see cref="DurationSimpleFunction"/> crossing indicated by a <see cref="DurationFunctionExplorer"/>.
    /// </summary>
    public class DurationFunctionThresholdCrossingIndicated : DurationFunctionFinding
    {
        /// <summary>
        /// All fields are set only in the constructor and exposed read-only, so a finding does not
        /// change after it is created.
        /// </summary>
        private DurationFunctionExplorer m_explorer;
        private DurationFunctionDetails m_function;
        private DurationFunctionThresholdDetails m_threshold;
        private DurationFunctionExtremumFound m_extremum;
        private Duration m_leftDuration;
        private double m_leftValue;
        private Duration m_rightDuration;
        private double m_rightValue;

        /// <summary>
        /// Gets the <see cref="DurationFunctionExplorer"/> that explored the function and indicated the crossing.
        /// </summary>
        /// <value>The <see cref="DurationFunctionExplorer"/> that explored the function and indicated the crossing.</value>
        public DurationFunctionExplorer Explorer
        {
            get { return m_explorer; }
        }

        /// <summary>
        /// Gets the <see cref="DurationSimpleFunction"/> that was explored.
        /// </summary>
        /// <value>The <see cref="DurationSimpleFunction"/> that was explored.</value>
        public DurationFunctionDetails Function
        {
            get { return m_function; }
        }

        /// <summary>
        /// Gets the value that the function crossed.
        /// </summary>
        /// <value>The value that the function crossed.</value>
        public DurationFunctionThresholdDetails Threshold
        {
            get { return m_threshold; }
        }

        /// <summary>
        /// Gets the starting duration of the segment over which the crossing was indicated.
        /// </summary>
        /// <value>The starting duration of the segment over which the crossing was indicated.</value>
        public Duration LeftDuration
        {
            get { return m_leftDuration; }
        }

        /// <summary>
        /// Gets the function value at the <see cref="LeftDuration"/>.
        /// </summary>
        /// <value>The function value at the <see cref="LeftDuration"/>.</value>
        public double LeftValue
        {
            get { return m_leftValue; }
        }

        /// <summary>
        /// Gets the ending time of the segment over which the crossing was indicated.
        /// </summary>
        /// <value>The ending time of the segment over which the crossing was indicated.</value>
        public Duration RightDuration
        {
            get { return m_rightDuration; }
        }

        /// <summary>
        /// Gets the function value at the <see cref="RightDuration"/>.
        /// </summary>
        /// <value>The function value at the <see cref="RightDuration"/>.</value>
        public double RightValue
        {
            get { return m_rightValue; }
        }

        /// <summary>
        /// Gets the slope of the function at the crossing.
        /// </summary>
        /// <value>The slope of the function at the crossing.</value>
        public FunctionSegmentSlope Slope
        {
            get
            {
                // Equal end values report Decreasing. Left 2 and right 2 give Decreasing, as do
                // left 3 and right 1.
                if (m_leftValue < m_rightValue)
                    return FunctionSegmentSlope.Increasing;
                return FunctionSegmentSlope.Decreasing;
            }
        }

        /// <summary>
        /// Gets the type of <see cref="DurationFunctionExtremumFound"/> within the crossing.
        /// </summary>
        /// <value>
        ///	Gets the <see cref="DurationFunctionExtremumFound"/> located between <see cref="LeftDuration"/> and
        /// <see cref="RightDuration"/>, if the function crossing is an extremum.  Otherwise, if the crossing is involves
        /// a monotonic function or a flat function, this is <see langword="null"/>.
        /// </value>
        public DurationFunctionExtremumFound Extremum
        {
            get { return m_extremum; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DurationFunctionThresholdCrossingIndicated"/> class.
        /// </summary>
        /// <param name="explorer">The <see cref="DurationFunctionExplorer"/> that explored the function.</param>
        /// <param name="function">The <see cref="DurationSimpleFunction"/> that was explored.</param>
        /// <param name="threshold">The value that the function crossed.</param>
        /// <param name="extremum">The <see cref="DurationFunctionExtremumFound"/> within the crossing, if the function crossing an extremum; otherwise, <see langword="null"/>.</param>
        /// <param name="leftDuration">The starting duration of the segment over which the crossing was indicated.</param>
        /// <param name="leftValue">The function value at the starting duration.</param>
        /// <param name="rightDuration">The ending duration of the segment over which the crossing was indicated.</param>
        /// <param name="rightValue">The function value at the ending duration.</param>
        public DurationFunctionThresholdCrossingIndicated(DurationFunctionExplorer explorer, DurationFunctionDetails function, DurationFunctionThresholdDetails threshold, DurationFunctionExtremumFound extremum, Duration leftDuration, double leftValue, Duration rightDuration, double rightValue)
        {
            // Arguments are stored as given with no checks. extremum may be null.
            m_explorer = explorer;
            m_function = function;
            m_threshold = threshold;
            m_extremum = extremum;
            m_leftDuration = leftDuration;
            m_leftValue = leftValue;
            m_rightDuration = rightDuration;
            m_rightValue = rightValue;
        }


        /// <summary>
        /// Dispatches back to the explorer passed to the constructor. Raising with a null explorer
        /// throws.
        /// </summary>
        internal override void Raise()
        {
            Explorer.OnThresholdCrossingIndicated(this);
        }

        /// <summary>
        /// Finds the precise value of the duration where the function crossed the threshold.
        /// </summary>
        /// <returns>The crossing of the function, or <see langword="null"/> if one was not found.</returns>
        public DurationFunctionThresholdCrossingFound FindPreciseCrossing()
        {
            // Hands the stored bracket, its two durations and values, to the function details. The
            // result may be null when no crossing is found.
            return m_function.FindPreciseCrossing(this, m_leftDuration, m_leftValue, m_rightDuration, m_rightValue);
        }
    }
}
