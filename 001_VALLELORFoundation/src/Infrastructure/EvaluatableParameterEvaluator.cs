using System;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
	/// <summary>
	/// Supports the evaluation of a <see cref="Evaluatable{T}"/> value.
	/// </summary>
	/// <typeparam name="T">The evaluated type.</typeparam>
	internal sealed class EvaluatableParameterEvaluator<T> : ParameterEvaluator<T>
	{
		/// <summary>
		/// Returned for every date.
		/// </summary>
		private T m_value;

		/// <summary>
		/// Gets or sets the fixed value.
		/// </summary>
		public T Value
		{
			get { return m_value; }
			// This instance is also its own caching wrapper, so a new value applies to all later
			// evaluations through either.
			set { m_value = value; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EvaluatableParameterEvaluator()
		{
		}

		#region ICloneable Implementation
		/// <summary>
		/// Constructor for Clone.
		/// </summary>
		/// <param name="existingInstance">The existing instance to copy.</param>
		/// <param name="context">The context to use for copying.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="existingInstance"/> is null.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="context"/> is null.
		/// </exception>
		private EvaluatableParameterEvaluator(
			EvaluatableParameterEvaluator<T> existingInstance,
			CopyContext context)
			: base(existingInstance, context)
		{
			m_value = existingInstance.m_value;
		}
		#endregion

		/// <summary>
		/// Evaluates the object at the specified time and returns the result.
		/// </summary>
		/// <param name="date">The date for the evaluation.</param>
		/// <returns>The result of the evaluation.</returns>
		public override T Evaluate(JulianDate date)
		{
			// The date is ignored and the result is constant.
			return m_value;
		}

		/// <summary>
		/// Gets a caching evaluator for this evaluator instance.
		/// </summary>
		/// <returns>An evaluator object that will cache static data.</returns>
		public override IEvaluator GetCachingWrapper()
		{
			// A constant value has nothing to cache, so no separate wrapper is needed.
			return this;
		}

		/// <summary>
		/// Creates and returns a copy of this object.
		/// </summary>
		/// <param name="context">Context used to resolve references within the copy.</param>
		/// <returns>A copy of this object.</returns>
		public override object Clone(CopyContext context)
		{
			return new EvaluatableParameterEvaluator<T>(this, context);
		}
	}
}
