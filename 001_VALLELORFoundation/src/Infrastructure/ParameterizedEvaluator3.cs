using System;
using System.Collections.Generic;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
	/// <summary>
	/// An evaluator that is parameterized by other evaluators to create a new evaluator.
	/// </summary>
	/// <typeparam name="TParameter1">The result type of the first parameter evaluator.</typeparam>
	/// <typeparam name="TParameter2">The result type of the second parameter evaluator.</typeparam>
	/// <typeparam name="TParameter3">The result type of the third parameter evaluator.</typeparam>
	/// <typeparam name="TResult">The result type of the new evaluator.</typeparam>
	/// <remarks>
	/// <para>
	/// Use a ParameterizedEvaluator to represent a function that is itself parameterized by other evaluators.
	/// Each call to Evaluate clears the caching evaluators, assigns the parameter values, and then
	/// evaluates the parameterized evaluator at the given date.
	/// </para>
	/// </remarks>
	public class ParameterizedEvaluator3<TParameter1, TParameter2, TParameter3, TResult> : IEvaluator
	{
		#region Private Data Members

		private IEvaluator<TResult> m_evaluatorToParameterize;
		private EvaluatableParameterEvaluator<TParameter1> m_parameter1;
		private EvaluatableParameterEvaluator<TParameter2> m_parameter2;
		private EvaluatableParameterEvaluator<TParameter3> m_parameter3;
		/// <summary>
		/// Cleared on every Evaluate so results cached under earlier parameter values are not
		/// reused.
		/// </summary>
		private List<ICachingEvaluator> m_cachingEvaluators;

		#endregion

		#region Constructor/Destructor

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="ParameterizedEvaluator3{TParameter1,TParameter2,TParameter3,TResult}"/> class.
		/// </summary>
		/// <param name="evaluatorToParameterize">Parameter expression tree</param>
		/// <param name="parameter1">Evaluatable parameter evaluator instance</param>
		/// <param name="parameter2">Evaluatable parameter evaluator instance</param>
		/// <param name="parameter3">Evaluatable parameter evaluator instance</param>
		/// <param name="cachingEvaluators">Declared caching evaluators</param>
		internal ParameterizedEvaluator3(
			IEvaluator<TResult> evaluatorToParameterize,
			EvaluatableParameterEvaluator<TParameter1> parameter1,
			EvaluatableParameterEvaluator<TParameter2> parameter2,
			EvaluatableParameterEvaluator<TParameter3> parameter3,
			List<ICachingEvaluator> cachingEvaluators)
		{
			m_evaluatorToParameterize = evaluatorToParameterize;
			m_parameter1 = parameter1;
			m_parameter2 = parameter2;
			m_parameter3 = parameter3;
			m_cachingEvaluators = cachingEvaluators;
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="ParameterizedEvaluator3{TParameter1,TParameter2,TParameter3,TResult}"/> class as a copy of an existing instance.
		/// </summary>
		/// <param name="existingInstance">The instance to copy.</param>
		/// <param name="context">Any objects that have already been cloned for copying.</param>
		private ParameterizedEvaluator3(ParameterizedEvaluator3<TParameter1, TParameter2, TParameter3, TResult> existingInstance,
			CopyContext context)
		{
			// The mapping is registered before UpdateEvaluatorReferences, so any reference back to
			// the original met during the update resolves to this copy.
			context.AddObjectMapping(existingInstance, this);
			m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
			m_parameter1 = existingInstance.m_parameter1;
			m_parameter2 = existingInstance.m_parameter2;
			m_parameter3 = existingInstance.m_parameter3;
			// A new list, so that updating references leaves the original's list untouched.
			m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);
			UpdateEvaluatorReferences(context);
		}

		#endregion

		#region IEvaluator Implementation

		/// <summary>
		/// Gets a value indicating whether this instance is thread safe.
		/// </summary>
		/// <value><c>true</c> if this instance is thread safe; otherwise, <c>false</c>.</value>
		public bool IsThreadSafe { get { return false; } }

		/// <summary>
		/// Helper to update a set of IEvaluator references using the
		/// CopyContext.UpdateReference method.
		/// </summary>
		/// <param name="context">Any objects that have already been cloned during a copy operation.</param>
		public void UpdateEvaluatorReferences(CopyContext context)
		{
			m_evaluatorToParameterize =
				context.UpdateReference(m_evaluatorToParameterize);
			m_parameter1 = context.UpdateReference(m_parameter1);
			m_parameter2 = context.UpdateReference(m_parameter2);
			m_parameter3 = context.UpdateReference(m_parameter3);
			EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
		}

		/// <summary>
		/// Determines whether this evaluator is available at the specified date.
		/// </summary>
		/// <param name="date">
		/// A <see cref="JulianDate"/> to use in the availability determination.
		/// </param>
		/// <returns>
		/// <c>true</c> if the parameterized evaluator, all three parameters, and all caching
		/// evaluators are available at the date; otherwise <c>false</c>.
		/// </returns>
		public bool IsAvailable(JulianDate date)
		{
			// Short-circuits: later checks are skipped once one reports unavailable.
			return m_evaluatorToParameterize.IsAvailable(date) &&
				m_parameter1.IsAvailable(date) &&
				m_parameter2.IsAvailable(date) &&
				m_parameter3.IsAvailable(date) &&
				EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
		}

		/// <summary>
		/// Gets the intervals within the considered intervals over which this evaluator is available.
		/// </summary>
		/// <param name="consideredIntervals">
		/// A set of time intervals to check for availability.
		/// </param>
		/// <returns>
		/// The intersection of the availability intervals of the parameterized evaluator,
		/// all three parameters, and all caching evaluators.
		/// </returns>
		public TimeIntervalCollection GetAvailabilityIntervals(
			TimeIntervalCollection consideredIntervals)
		{
			return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals).
				Intersect(m_parameter1.GetAvailabilityIntervals(consideredIntervals)).
				Intersect(m_parameter2.GetAvailabilityIntervals(consideredIntervals)).
				Intersect(m_parameter3.GetAvailabilityIntervals(consideredIntervals)).
				Intersect(EvaluatorHelper.AvailabilityIntervals(consideredIntervals,
					m_cachingEvaluators));
		}

		/// <summary>
		/// Return a clone of the current instance.
		/// </summary>
		/// <param name="context">Any objects that have already been cloned for copying.</param>
		/// <returns>A copy of the current object.</returns>
		public object Clone(CopyContext context)
		{
			return new ParameterizedEvaluator3<TParameter1, TParameter2, TParameter3, TResult>(
				this, context);
		}

		/// <summary>
		/// Releases all held resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Perform the primary cleanup operation for the instance.
		/// </summary>
		/// <param name="disposing">True if called via Dispose, false if called by destructor.</param>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposes the parameterized evaluator, all three parameters and the caching
				// evaluators. This instance owns them, so any that are shared elsewhere are
				// disposed too.
				m_evaluatorToParameterize.Dispose();
				m_parameter1.Dispose();
				m_parameter2.Dispose();
				m_parameter3.Dispose();
				EvaluatorHelper.Dispose(m_cachingEvaluators, true);
			}
		}

		/// <summary>
		/// Gets the caching wrapper for this evaluator.
		/// </summary>
		/// <returns>This class doesn't have caching wrapper, so returns itself.</returns>
		public IEvaluator GetCachingWrapper()
		{
			return this;
		}

		#endregion

		#region Public Methods and Properties

		/// <summary>
		/// Evaluate this evaluator at the specified parameters.  This function
		/// is useful when using delegates.
		/// </summary>
		/// <param name="date">The date.</param>
		/// <param name="parameter1">Value for the first parameter evaluator</param>
		/// <param name="parameter2">Value for the second parameter evaluator.</param>
		/// <param name="parameter3">Value for the third parameter evaluator.</param>
		public TResult Evaluate(JulianDate date, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3)
		{
			// The order matters. Caches are cleared before the new parameter values are set, so no
			// stale result survives. Because this writes shared state, concurrent calls must not
			// overlap.
			foreach (ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
			{
				cachingEvaluator.ClearCache();
			}

			m_parameter1.Value = parameter1;
			m_parameter2.Value = parameter2;
			m_parameter3.Value = parameter3;

			return m_evaluatorToParameterize.Evaluate(date);
		}

		#endregion
	}
}
