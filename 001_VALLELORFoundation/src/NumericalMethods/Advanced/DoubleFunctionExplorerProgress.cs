namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
	/// <summary>
	/// Encapsulates data related to the progress of a lengthy <see cref="DoubleFunctionExplorer"/> query.
	/// </summary>
	public class DoubleFunctionExplorerProgress
	{
		/// <summary>
		/// An immutable snapshot: each field is set once by the constructor. Nothing checks that
		/// Start precedes Stop or that PercentComplete lies within 0 to 100, so values are reported
		/// exactly as passed.
		/// </summary>
		private DoubleFunctionExplorer m_explorer;
		private double m_start;
		private double m_stop;
		private double m_complete;
		private int m_percentComplete;

		/// <summary>
		/// Gets the explorer that is expanding its view of the explored function.
		/// </summary>
		public DoubleFunctionExplorer Explorer { get { return m_explorer; } }

		/// <summary>
		/// Gets the beginning point of the location of the expansion region.
		/// </summary>
		public double Start { get { return m_start; } }

		/// <summary>
		/// Gets the ending point of the location of the expansion region.
		/// </summary>
		public double Stop { get { return m_stop; } }

		/// <summary>
		/// Gets the coverage of the expansion region that is complete.
		/// </summary>
		public double Complete { get { return m_complete; } }

		/// <summary>
		/// Gets the percentage of overall exploration that is complete.
		/// </summary>
		public int PercentComplete { get { return m_percentComplete; } }

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="explorer">The explorer that is expanding its view of the explored function.</param>
		/// <param name="start">The beginning point of the location of the expansion region.</param>
		/// <param name="stop">The ending point of the location of the expansion region.</param>
		/// <param name="complete">The coverage of the expansion region that is complete.</param>
		/// <param name="percentComplete">The percentage of overall exploration that is complete.</param>
		public DoubleFunctionExplorerProgress(DoubleFunctionExplorer explorer, double start, double stop, double complete, int percentComplete)
		{
			m_explorer = explorer;
			m_start = start;
			m_stop = stop;
			m_complete = complete;
			m_percentComplete = percentComplete;
		}
	}
}
