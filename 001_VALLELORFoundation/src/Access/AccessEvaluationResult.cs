using VALLELOR.Foundation.Time;
using System.Diagnostics.Contracts;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Access
{
	/// <summary>
	/// Represents the most recent access evaluation results, which includes an
	/// evaluation against any given access constraints.
	/// </summary>
	///
	/// <see cref="AccessConstraint" />
	/// 
	public class AccessEvaluationResult
	{
		#region Fields

		/// <summary>
		/// Every field stays null until code in this assembly assigns it through the internal
		/// setters.
		/// </summary>
		private System.IServiceProvider m_transmitter;
		private System.IServiceProvider m_receiver;
		private AccessConstraintEvaluationResultCollection m_constraintResults;
		private TimeIntervalCollection m_overallSatisfactionIntervals;
		private TimeIntervalCollection m_overallUnknownIntervals;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets the transmitter whose access was evaluated.
		/// </summary>
		/// 
		public System.IServiceProvider Transmitter
		{
			[Pure]
			get { return m_transmitter; }
			// Setters are internal, so callers outside this assembly can only read results.
			internal set { m_transmitter = value; }
		}

		/// <summary>
		/// Gets the receiver whose access was evaluated.
		/// </summary>
		/// 
		public System.IServiceProvider Receiver
		{
			[Pure]
			get { return m_receiver; }
			internal set { m_receiver = value; }
		}

		/// <summary>
		/// Gets the results of evaluating against any given access constraints.
		/// </summary>
		/// 
		public AccessConstraintEvaluationResultCollection ConstraintResults
		{
			[Pure]
			get { return m_constraintResults; }
			// Held by reference; ConstraintResults returns the collection that was assigned.
			internal set { m_constraintResults = value; }
		}

		/// <summary>
		/// Gets the time intervals when everything in the scene is satisfied.
		/// </summary>
		/// 
		public TimeIntervalCollection OverallSatisfactionIntervals
		{
			[Pure]
			get { return m_overallSatisfactionIntervals; }
			// The overall intervals are stored as assigned; nothing here relates them to the
			// per-constraint results.
			internal set { m_overallSatisfactionIntervals = value; }
		}

		/// <summary>
		/// Gets the time intervals when everything in the scene is unknown.
		/// </summary>
		/// 
		public TimeIntervalCollection OverallUnknownIntervals
		{
			[Pure]
			get { return m_overallUnknownIntervals; }
			internal set { m_overallUnknownIntervals = value; }
		}

		#endregion Properties
	}

	/// <summary>
	/// Represents the evaluation results for an individual access constraint.
	/// </summary>
	///
	/// <see cref="AccessEvaluationResult" />
	/// 
	public class AccessConstraintEvaluationResult
	{
		#region Fields

		/// <summary>
		/// Same pattern as AccessEvaluationResult: fields are null until set from within this
		/// assembly.
		/// </summary>
		private AccessConstraintSource m_source;
		private AccessConstraint m_constraint;
		private TimeIntervalCollection m_satisfactionIntervals;
		private TimeIntervalCollection m_unknownIntervals;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets the <see cref="AccessConstraintSource"/> this result pertains to.
		/// </summary>
		/// 
		public AccessConstraintSource Source
		{
			[Pure]
			get { return m_source; }
			internal set { m_source = value; }
		}

		/// <summary>
		/// Gets the <see cref="AccessConstraint"/> this result pertains to.
		/// </summary>
		/// 
		public AccessConstraint Constraint
		{
			[Pure]
			get { return m_constraint; }
			internal set { m_constraint = value; }
		}

		/// <summary>
		/// Gets the intervals when the <see cref="Constraint"/> is satisfied.
		/// </summary>
		/// 
		public TimeIntervalCollection SatisfactionIntervals
		{
			[Pure]
			get { return m_satisfactionIntervals; }
			internal set { m_satisfactionIntervals = value; }
		}

		/// <summary>
		/// Gets the intervals when the <see cref="Constraint"/> is unknown.
		/// </summary>
		/// 
		public TimeIntervalCollection UnknownIntervals
		{
			[Pure]
			get { return m_unknownIntervals; }
			internal set { m_unknownIntervals = value; }
		}

		#endregion Properties
	}
}
