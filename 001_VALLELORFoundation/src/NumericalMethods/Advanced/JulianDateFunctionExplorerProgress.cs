using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
	/// <summary>
	/// Reports scanning status back while an explorer is exploring a function.
	/// </summary>
	public class JulianDateFunctionExplorerProgress
	{
		/// <summary>
		/// The explorer.
		/// </summary>
		private JulianDateFunctionExplorer m_explorer;

		/// <summary>
		/// The beginning of the interval being explored.
		/// </summary>
		private JulianDate m_start;

		/// <summary>
		/// The end of the interval being explored.
		/// </summary>
		private JulianDate m_stop;

		/// <summary>
		/// The portion of the full interval that has been completely explored.
		/// </summary>
		private Duration m_complete;

		/// <summary>
		/// The percent complete of the interval being explored.
		/// </summary>
		private int m_percentComplete;

		/// <summary>
		/// Gets the explorer that is exploring a function.
		/// </summary>
		public JulianDateFunctionExplorer Explorer { get { return m_explorer; } }

		/// <summary>
		/// Gets the start date of the interval being explored.
		/// </summary>
		public JulianDate Start { get { return m_start; } }

		/// <summary>
		/// Gets the stop date of the interval being explored.
		/// </summary>
		public JulianDate Stop { get { return m_stop; } }

		/// <summary>
		/// Gets the duration of the interval that has been completely explored.
		/// </summary>
		/// <value>The complete.</value>
		public Duration Complete { get { return m_complete; } }

		/// <summary>
		/// Gets the percent of the the full interval that has been completely explored.  This number is between
		/// 0 inclusive (nothing explored) and 100 inclusive (everything explored).
		/// </summary>
		public int PercentComplete { get { return m_percentComplete; } }

		/// <summary>
		/// Initializes a new instance of the JulianDateFunctionExplorerProgress class.
		/// </summary>
		/// <param name="explorer">The explorer that owns these progress details.</param>
		/// <param name="start">The initial date for the interval being explored.</param>
		/// <param name="stop">The stop date for the interval being explored.</param>
		/// <param name="complete">A portion of the interval that has completely been explored.</param>
		/// <param name="percentComplete">A percent complete indicator on the interval being explored.</param>
		public JulianDateFunctionExplorerProgress(JulianDateFunctionExplorer explorer, JulianDate start, JulianDate stop,
			Duration complete, int percentComplete)
		{
			// Values are fixed at construction, so each instance is a snapshot. percentComplete is
			// not clamped, so the 0 to 100 range is up to the caller.
			m_explorer = explorer;
			m_start = start;
			m_stop = stop;
			m_complete = complete;
			m_percentComplete = percentComplete;
		}
	}
}
