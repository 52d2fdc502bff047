using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Indicates that a local <see cref="ExtremumType">extremum</see> was found on the 
    /// <see cref="DurationFunctionDetails">DurationFunctionDetails'</see> middle duration during an
    /// <see cref="DurationFunctionExplorer"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Note that the exploration's next step can be taken as the middle value, so that no
    /// data sampling would be lost if desired. The next step would be taken at the
    /// indicated <see cref="MiddleDuration">middle duration</see> value.
    /// </para>
    /// </remarks>
    public class DurationFunctionExtremumIndicated
        : DurationFunctionFinding
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DurationFunctionExtremumIndicated"/> class.
        /// </summary>
        /// <param name="explorer">The exploring entity.</param>
        /// <param name="function">The specific function in which the extremum is found.</param>
        /// <param name="leftDuration">The parameter value of the left sample.</param>
        /// <param name="leftValue">The function result from the left parameter value.</param>
        /// <param name="middleDuration">The parameter value of the middle sample.</param>
        /// <param name="middleValue">The function result from the middle parameter value.</param>
        /// <param name="rightDuration">The parameter value of the right sample.</param>
        /// <param name="rightValue">The function result from the right parameter value.</param>
        public DurationFunctionExtremumIndicated(
            DurationFunctionExplorer explorer, DurationFunctionDetails function,
            Duration leftDuration, double leftValue, Duration middleDuration,
            double middleValue, Duration rightDuration, double rightValue)
        {
            // The three samples are stored exactly as given; the constructor does not check their
            // order or values.
            m_explorer = explorer;
            m_function = function;
            m_leftDuration = leftDuration;
            m_leftValue = leftValue;
            m_middleDuration = middleDuration;
            m_middleValue = middleValue;
            m_rightDuration = rightDuration;
            m_rightValue = rightValue;
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets object that started the exploration.
        /// </summary>
        public DurationFunctionExplorer Explorer
        {
            get { return m_explorer; }
        }

        /// <summary>
        /// Gets the function being explored.
        /// </summary>
        public DurationFunctionDetails Function
        {
            get { return m_function; }
        }

        /// <summary>
        /// Gets the left summary duration value where the 
        /// extremum was found.
        /// </summary>
        public Duration LeftDuration
        {
            get { return m_leftDuration; }
        }

        /// <summary>
        /// Gets the left function result value where the 
        /// extremum was found.
        /// </summary>
        public double LeftValue
        {
            get { return m_leftValue; }
        }

        /// <summary>
        /// Gets the middle duration value where the <see cref="ExtremumType">extremum</see> was found.
        /// </summary>
        public Duration MiddleDuration
        {
            get { return m_middleDuration; }
        }

        /// <summary>
        /// Gets the middle function result value where the <see cref="ExtremumType">extremum</see> was found.
        /// </summary>
        public double MiddleValue
        {
            get { return m_middleValue; }
        }

        /// <summary>
        /// Gets the right duration value where the 
        /// <see cref="ExtremumType">extremum</see> was found.
        /// </summary>
        public Duration RightDuration
        {
            get { return m_rightDuration; }
        }

        /// <summary>
        /// Gets the right summary result value where the 
        /// extremum was found.
        /// </summary>
        public double RightValue
        {
            get { return m_rightValue; }
        }

        /// <summary>
        /// Derives the slope that the function utilized leaving the left sample value
        /// on its way to the middle sample value.
        /// </summary>
        public FunctionSegmentSlope LeftSegmentSlope
        {
            get
            {
                // Increasing when the function rises into the middle sample or falls out of it.
                // For example, values 1, 3, 2 give Increasing, and 3, 1, 2 give Decreasing. When
                // neither comparison holds, for example three equal values, the segment counts as
                // Decreasing.
                if ((m_leftValue < m_middleValue) || (m_middleValue > m_rightValue))
                    return FunctionSegmentSlope.Increasing;
                return FunctionSegmentSlope.Decreasing;
            }
        }

        /// <summary>
        /// Derives the slope that the function utilized leaving the middle sample value
        /// on its way to the right sample value.
        /// </summary>
        public FunctionSegmentSlope RightSegmentSlope
        {
            get
            {
                // Uses the same condition as LeftSegmentSlope with the results swapped, so the
                // right slope is always the opposite of the left.
                if ((m_leftValue < m_middleValue) || (m_middleValue > m_rightValue))
                    return FunctionSegmentSlope.Decreasing;
                return FunctionSegmentSlope.Increasing;
            }
        }

        /// <summary>
        /// Derives the type of extremum indicated: either minimum or maximum.
        /// </summary>
        public ExtremumType ExtremumType
        {
            get
            {
                // Rising into the middle means a maximum; values 1, 3, 2 give Maximum and 3, 1, 2
                // give Minimum. Because of the fallback in LeftSegmentSlope, three equal values
                // give Minimum.
                if (LeftSegmentSlope == FunctionSegmentSlope.Increasing)
                    return ExtremumType.Maximum;
                return ExtremumType.Minimum;
            }
        }

        /// <summary>
        /// Indicates whether the extremum is located at an endpoint of the exploration.
        /// </summary>
        public bool IsEndpointExtremum
        {
            get { return m_isEndpointExtremum; }
            // Only this assembly can mark an endpoint extremum; otherwise the flag keeps its
            // default of false.
            internal set { m_isEndpointExtremum = value; }
        }
        #endregion

        #region Operations
        internal override void Raise()
        {
            // Raises the explorer's LocalExtremumIndicated event with this instance as the
            // finding.
            Explorer.OnLocalExtremumIndicated(this);
        }

        /// <summary>
        /// Calls <see cref="DurationFunctionDetails.FindPreciseExtremum"/> to find a precise
        /// extremum in the context of this instance.
        /// </summary>
        /// <returns>A more precise value for this instance's current details.</returns>
        public DurationFunctionExtremumFound FindPreciseExtremum()
        {
            // This instance is passed along with its stored samples, so the refinement starts from
            // the same three points that indicated the extremum.
            return m_function.FindPreciseExtremum(this,
                m_leftDuration, m_leftValue, m_middleDuration,
                m_middleValue, m_rightDuration, m_rightValue);
        }
        #endregion

        #region Fields
        DurationFunctionExplorer m_explorer;
        DurationFunctionDetails m_function = null;

        Duration m_leftDuration;
        double m_leftValue;

        Duration m_middleDuration;
        double m_middleValue;

        Duration m_rightDuration;
        double m_rightValue;

        bool m_isEndpointExtremum;
        #endregion
    }
}
