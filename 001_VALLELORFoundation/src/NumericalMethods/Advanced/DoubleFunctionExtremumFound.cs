using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
	/// <summary>
	/// Encapsulates the detailed information about a local extremum that was found within a <see cref="DoubleFunctionExplorer"/>.
	/// </summary>
	public class DoubleFunctionExtremumFound : DoubleFunctionFinding
	{
		/// <summary>
		/// Explorer, Function, ExtremumType and IsEndpointExtremum all read through this
		/// indication, so a null indication makes those members and Raise throw.
		/// </summary>
		private DoubleFunctionExtremumIndicated m_indication;
		private double m_extremumVariable;
		private double m_extremumValue;

		/// <summary>
		/// Gets the explorer responsible for detecting the extremum.
		/// </summary>
		public DoubleFunctionExplorer Explorer { get { return m_indication.Explorer; } }

		/// <summary>
		/// Gets the function that is being explored.
		/// </summary>
		public DoubleFunctionDetails Function { get { return m_indication.Function; } }

		/// <summary>
		/// Gets the collection of data which indicated that a local extremum is contained in the specified interval.
		/// </summary>
		public DoubleFunctionExtremumIndicated Indication { get { return m_indication; } }

		/// <summary>
		/// Gets the x value where the extremum was found.
		/// </summary>
		public double ExtremumVariable { get { return m_extremumVariable; } }

		/// <summary>
		/// Gets the y value where the extremum was found.
		/// </summary>
		public double ExtremumValue { get { return m_extremumValue; } }

		/// <summary>
		/// Gets whether the extremum is located at a maximum or minimum of the function being explored.
		/// </summary>
		public ExtremumType ExtremumType { get { return m_indication.ExtremumType; } }

		/// <summary>
		/// Gets whether the located extremum is coincident with the beginning or end of the search interval.
		/// </summary>
		public bool IsEndpointExtremum { get { return m_indication.IsEndpointExtremum; } }

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="indication">Details surrounding the extremum's indication.</param>
		/// <param name="extremumVariable">The x value of the extremum location.</param>
		/// <param name="extremumValue">The y value of the extremum location.</param>
		public DoubleFunctionExtremumFound(DoubleFunctionExtremumIndicated indication, double extremumVariable, double extremumValue)
		{
			m_indication = indication;
			m_extremumVariable = extremumVariable;
			m_extremumValue = extremumValue;
		}

		/// <summary>
		/// Hands the finding to the explorer named by the indication.
		/// </summary>
		internal override void Raise()
		{
			Explorer.OnLocalExtremumFound(this);
		}
	}
}
