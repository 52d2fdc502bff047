using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation
{
	/// <summary>
	/// An evaluator which is always constant, regardless of the
	/// evaluation date.
	/// </summary>
	public class ConstantEvaluator<T> : Evaluator<T>
	{
		#region Private Data Members

		/// <summary>
		/// The single value returned for every date. It is set only by the constructors and never
		/// changes afterwards.
		/// </summary>
		private T m_value;

		#endregion

		#region Evaluator Implementation

		/// <summary>
		/// Gets a value indicating whether this instance is thread safe.
		/// </summary>
		/// <value><c>true</c> if this instance is thread safe; otherwise, <c>false</c>.</value>
		public override bool IsThreadSafe { get { return true; } }

		/// <summary>
		/// Gets a value indicating whether this instance is time varying.
		/// </summary>
		/// <value><c>true</c> if this instance is time varying; otherwise, <c>false</c>.</value>
		public override bool IsTimeVarying { get { return false; } }

		/// <summary>
		/// Determines whether this instance of an evaluator is available
		/// at the specified date.
		/// </summary>
		/// <param name="date">The date to check.</param>
		/// <returns>
		/// Always <c>true</c>.
		/// </returns>
		public override bool IsAvailable(JulianDate date)
		{
			// A constant has no gaps in time, so every date counts as available.
			return true;
		}

		/// <summary>
		/// Gets the collection of time intervals where this instance of
		/// an evaluator is available.
		/// </summary>
		/// <param name="consideredIntervals">Time intervals to consider.</param>
		/// <returns>
		/// The considered intervals, since this evaluator is available at all times.
		/// </returns>
		public override TimeIntervalCollection GetAvailabilityIntervals(
			TimeIntervalCollection consideredIntervals)
		{
			// Returns the caller's own collection instance rather than a copy.
			return consideredIntervals;
		}

		/// <summary>
		/// Creates a copy of this instance with respect to the specified context.
		/// </summary>
		/// <param name="context">Any objects that have already been cloned for copying.</param>
		/// <returns>A copy of this instance.</returns>
		public override object Clone(Infrastructure.CopyContext context)
		{
			// Cloning goes through the protected copy constructor so the base class also receives
			// the CopyContext.
			return new ConstantEvaluator<T>(this, context);
		}

		#endregion

		#region Constructor/Destructor

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="ConstantEvaluator{T}"/> class.
		/// </summary>
		/// <param name="value">Constant value for the evaluator.</param>
		public ConstantEvaluator(T value)
		{
			m_value = value;
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="ConstantEvaluator{T}"/> class as a copy of an existing instance.
		/// </summary>
		/// <param name="existingInstance">The instance to copy.</param>
		/// <param name="context">Any objects that have already been cloned for copying.</param>
		protected ConstantEvaluator(ConstantEvaluator<T> existingInstance,
			VALLELOR.Foundation.Infrastructure.CopyContext context)
			: base(existingInstance, context)
		{
			// Plain assignment, so for a reference type T the original and the copy share the same
			// object.
			m_value = existingInstance.m_value;
		}

		#endregion

		#region Protected Methods and Properties

		/// <summary>
		/// Evaluates the specified date.
		/// </summary>
		/// <param name="date">The date.</param>
		public override T Evaluate(JulianDate date)
		{
			// Always the same value, regardless of the date.
			return m_value;
		}


		/// <summary>
		/// Updates any evaluator references that this instance has with the copies that were made during a copy operation.
		/// </summary>
		/// <param name="context">Any objects that have already been cloned during a copy operation.</param>
		public override void UpdateEvaluatorReferences(Infrastructure.CopyContext context)
		{
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or
		/// resetting unmanaged resources.
		/// </summary>
		/// <param name="disposing">
		/// False if this function is called by deconstructor, true otherwise.
		/// </param>
		/// <remarks>
		/// This evaluator holds no references to other evaluators, so nothing is released.
		/// </remarks>
		protected override void Dispose(bool disposing)
		{
			// No dispose needed.
		}

		#endregion
	}
}
