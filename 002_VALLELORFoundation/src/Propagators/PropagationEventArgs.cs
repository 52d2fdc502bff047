using System;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Time;
namespace VALLELOR.Foundation.Propagators
{
	/// <summary>
	/// The EventArgs for propagation events.  This class gives information about
	/// the current state of the propagated parameters, as well as what step size
	/// information was used to advance to this point.
	/// </summary>
	public class PropagationEventArgs : EventArgs
	{
		/// <summary>
		/// Parameter order puts the previous time and state before the current ones, unlike the
		/// assignment order below.
		/// </summary>
		public PropagationEventArgs(
			JulianDate previousTime,
			double[] previousState,
			JulianDate currentDate,
			double[] currentState,
			PropagationEventTrigger trigger,
			StepSizeInformation info)
		{
			CurrentTime = currentDate;
			// The state arrays are stored as passed, not copied, so a listener sees and can alter
			// the same arrays the caller holds.
			CurrentState = currentState;
			PreviousTime = previousTime;
			PreviousState = previousState;
			Trigger = trigger;
			StepSizeInformation = info;

			// Every event starts out asking to continue, so a listener that leaves Indication
			// untouched lets propagation go on; only a listener that sets it (or calls
			// StopPropagation) changes the outcome.
			Indication = PropagationEventIndication.ContinuePropagation;
		}

		/// <summary>
		/// Gets the time at which the propagation event began.
		/// </summary>
		public JulianDate PreviousTime { get; private set; }

		/// <summary>
		/// Gets the state of the propagated parameters
		/// at the time at which the propagation event began.
		/// </summary>
		public double[] PreviousState { get; private set; }

		/// <summary>
		/// Gets the time at which the propagation event ended.
		/// </summary>
		public JulianDate CurrentTime { get; private set; }

		/// <summary>
		/// Gets the state of the propagated parameters
		/// at the time at which the propagation event ended.
		/// </summary>
		public double[] CurrentState { get; private set; }

		/// <summary>
		/// Gets the step size information that was used to advance to this point.
		/// </summary>
		public StepSizeInformation StepSizeInformation { get; private set; }

		/// <summary>
		/// Gets a value indicating what caused the propagation event.
		/// </summary>
		public PropagationEventTrigger Trigger { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating how to proceed with the propagation after
		/// the propagation event has been processed.
		/// </summary>
		public PropagationEventIndication Indication { get; set; }

		/// <summary>
		/// Stops the propagation after processing is completed.
		/// </summary>
		public void StopPropagation()
		{
			// Setting this does not halt the current step; the step still completes and
			// propagation stops afterwards.
			Indication = PropagationEventIndication.StopPropagationAfterStep;
		}
	}
}
