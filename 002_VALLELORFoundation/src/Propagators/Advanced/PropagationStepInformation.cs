using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators.Advanced
{
	/// <summary>
	/// Container class that contains information about a single propagation step, i.e. the initial and final times and state
	/// arrays related to propagating from the initial time to the final time.
	/// </summary>
	public class PropagationStepInformation
	{
		/// <summary>
		/// Gets the initial time of the propagation step.
		/// </summary>
		public JulianDate InitialTime { get; private set; }

		/// <summary>
		/// Gets the final time of the propagation step.
		/// </summary>
		public JulianDate FinalTime { get; private set; }

		/// <summary>
		/// Gets the initial state of the propagation step.
		/// </summary>
		public PropagationStateArray InitialState { get; private set; }

		/// <summary>
		/// Gets the final state of the propagation step.
		/// </summary>
		public PropagationStateArray FinalState { get; private set; }

		/// <summary>
		/// Stores the arrays by reference, so later changes to them show through these properties.
		/// </summary>
		public PropagationStepInformation(JulianDate initialTime, JulianDate finalTime, PropagationStateArray initialState, 
			PropagationStateArray finalState)
		{
			InitialTime = initialTime;
			FinalTime = finalTime;
			InitialState = initialState;
			FinalState = finalState;
		}
	}
}
