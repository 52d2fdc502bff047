using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
	/// <summary>
	/// An indication that a function has a likely local extremum within a certain time range.
	/// </summary>
	public class JulianDateFunctionExtremumIndicated : JulianDateFunctionFinding
	{
		/// <summary>
		/// A reference to the explorer that found this extremum indication.
		/// </summary>
		private JulianDateFunctionExplorer m_explorer;
		/// <summary>
		/// A reference to the function in which this extremum indication was found.
		/// </summary>
		private JulianDateFunctionDetails m_function;

		/// <summary>
		/// The date on the left of the segment in which the extremum indicator was found.
		/// </summary>
		private JulianDate m_leftDate;

		/// <summary>
		/// The function value on the left of the segment in which the extremum indicator was found.
		/// </summary>
		/// <remarks>This value must be greater than the middle value and the middle value must be
		/// less than the right value, or vice versa.</remarks>
		private double m_leftValue;

		/// <summary>
		/// The date in the middle of the segment in which the extremum indicator was found.
		/// </summary>
		private JulianDate m_middleDate;

		/// <summary>
		/// The function value in the middle of the segment in which the extremum indicator was found.
		/// </summary>
		/// <remarks>This value must be greater than the left and right values, or less than the left
		/// and right values.</remarks>
		private double m_middleValue;

		/// <summary>
		/// The date on the right of the segment in which the extremum indicator was found.
		/// </summary>
		private JulianDate m_rightDate;

		/// <summary>
		/// The function value on the right of the segment in which the extremum indicator was found.
		/// </summary>
		/// <remarks>This value must be greater than the middle value and the middle value must be
		/// less than the left value, or vice versa.</remarks>
		private double m_rightValue;

		/// <summary>
		/// Indicates whether this extremum was found on one of the two endpoint dates of the interval being explored, for example
		/// the very first date on the first interval explored or the very last date on the last interval explored.
		/// </summary>
		private bool m_isEndpointExtremum;


		/// <summary>
		/// Gets the explorer, or null, that encountered the extremum indication.
		/// </summary>
		public JulianDateFunctionExplorer Explorer { get { return m_explorer; } }

		/// <summary>
		/// Gets the function, or null, that this extremum indication is relative to.
		/// </summary>
		public JulianDateFunctionDetails Function { get { return m_function; } }

		/// <summary>
		/// Gets the date on the left of the segment in which the extremum indicator was found.
		/// </summary>
		public JulianDate LeftDate { get { return m_leftDate; } }

		/// <summary>
		/// Gets the function value on the left of the segment in which the extremum indicator was found.
		/// </summary>
		public double LeftValue { get { return m_leftValue; } }

		/// <summary>
		/// Gets the date in the middle of the segment in which the extremum indicator was found.
		/// </summary>
		public JulianDate MiddleDate { get { return m_middleDate; } }

		/// <summary>
		/// Gets the function value in the middle of the segment in which the extremum indicator was found.
		/// </summary>
		public double MiddleValue { get { return m_middleValue; } }

		/// <summary>
		/// Gets the date on the right of the segment in which the extremum indicator was found.
		/// </summary>
		public JulianDate RightDate { get { return m_rightDate; } }

		/// <summary>
		/// Gets the function value on the right of the segment in which the extremum indicator was found.
		/// </summary>
		public double RightValue { get { return m_rightValue; } }

		/// <summary>
		/// Gets the slope of the segment on the left of the segment in which the indicator was found.
		/// </summary>
		public FunctionSegmentSlope LeftSegmentSlope
		{
			get
			{
				// A maximum satisfies both tests, a minimum neither. For example, 1, 3, 2 gives
				// Increasing. Three equal values give Decreasing.
				if ((m_leftValue < m_middleValue) || (m_middleValue > m_rightValue))
				{
					return FunctionSegmentSlope.Increasing;
				}
				else
				{
					return FunctionSegmentSlope.Decreasing;
				}
			}
		}

		/// <summary>
		/// Gets the slope of the segment on the right of the segment in which the indicator was found.
		/// </summary>
		public FunctionSegmentSlope RightSegmentSlope
		{
			get
			{
				// This condition must stay identical to the one in LeftSegmentSlope so the two
				// slopes are always opposite.
				if ((m_leftValue < m_middleValue) || (m_middleValue > m_rightValue))
				{
					return FunctionSegmentSlope.Decreasing;
				}
				else
				{
					return FunctionSegmentSlope.Increasing;
				}
			}
		}

		/// <summary>
		/// Gets the extremum type (minimum or maximum).
		/// </summary>
		public ExtremumType ExtremumType
		{
			get
			{
				// Only the left slope is consulted. An increasing-then-decreasing shape is a
				// maximum.
				if (LeftSegmentSlope == FunctionSegmentSlope.Increasing)
				{
					return ExtremumType.Maximum;
				}
				else
				{
					return ExtremumType.Minimum;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the extremum indicator corresponds to an endpoint.
		/// </summary>
		/// <value>
		/// <c>true</c> if the extremum indicator corresponds to an endpoint; otherwise, <c>false</c>.
		/// </value>
		public bool IsEndpointExtremum { get { return m_isEndpointExtremum; } internal set { m_isEndpointExtremum = value; } }

		/// <summary>
		/// Constructs a new instance of the JulianDateFunctionExtremumIndicated class, instance
		/// based on an explorer, function, and surrounding values that tripped the equality test.
		/// </summary>
		/// <param name="explorer">The explorer that created this object.</param>
		/// <param name="function">The function that this object is indicating.</param>
		/// <param name="leftDate">The date corresponding to the leftValue.</param>
		/// <param name="leftValue">The left value to the extremum indication.</param>
		/// <param name="middleDate">The date corresponding to the middleValue.</param>
		/// <param name="middleValue">The middle value, which is less than the left and right values or vice versa.</param>
		/// <param name="rightDate">The date corresponding to the rightValue.</param>
		/// <param name="rightValue">The right value to the extremum indication.</param>
		public JulianDateFunctionExtremumIndicated(JulianDateFunctionExplorer explorer, JulianDateFunctionDetails function,
			JulianDate leftDate, double leftValue, JulianDate middleDate, double middleValue, JulianDate rightDate, double rightValue)
		{
			// Values are stored as given. The left-middle-right ordering is up to the caller, and
			// the slope properties rely on it.
			m_explorer = explorer;
			m_function = function;

			m_leftDate = leftDate;
			m_leftValue = leftValue;
			m_middleDate = middleDate;
			m_middleValue = middleValue;
			m_rightDate = rightDate;
			m_rightValue = rightValue;
		}

		/// <summary>
		/// Refine the search to find the exact date when the extremum occurs.
		/// </summary>
		/// <returns>The found extremum.</returns>
		public JulianDateFunctionExtremumFound FindPreciseExtremum()
		{
			// m_function may be null, as the Function property notes, and in that case this throws
			// NullReferenceException.
			return m_function.FindPreciseExtremum(this, m_leftDate, m_leftValue, m_middleDate, m_middleValue,
				m_rightDate, m_rightValue);
		}

		internal override void Raise()
		{
			// Throws NullReferenceException when the explorer is null.
			Explorer.OnLocalExtremumIndicated(this);
		}

	}
}
