using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// A <see cref="MotionEvaluator{TResult, TResultDerivative}"/> which contains no additional evaluatable parameters,
    /// created by <see cref="EvaluatorGroup"/> Parameterize.
    /// </summary>
    /// <typeparam name="TResult">The type returned from the evaluator.</typeparam>
    /// <typeparam name="TResultDerivative">The type of the derivatives of the result.</typeparam>
    public class ParameterizedMotionEvaluatorWithDerivativeType<TResult, TResultDerivative>
        : IEvaluator, IAvailability, IThreadAware, ICloneWithContext, IDisposable
    {
        /// <summary>
        /// This instance takes no parameters. Its only work is clearing the caching evaluators
        /// before delegating to this evaluator.
        /// </summary>
        private MotionEvaluator<TResult, TResultDerivative>
            m_evaluatorToParameterize;

        /// <summary>
        /// These caches are cleared on every Evaluate call, so each call starts with no results
        /// left from an earlier date.
        /// </summary>
        private List<ICachingEvaluator> m_cachingEvaluators;

        /// <summary>
        /// Gets a value indicating whether this evaluator is thread safe and is able to be evaluated on multiple threads at the same time.
        /// </summary>
        public bool IsThreadSafe
        {
            // Always false, because every Evaluate call clears caches shared with the wrapped
            // evaluator.
            get { return false; }
        }

        internal ParameterizedMotionEvaluatorWithDerivativeType(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize,
            List<ICachingEvaluator> cachingEvaluators)
        {
            m_evaluatorToParameterize = evaluatorToParameterize;
            m_cachingEvaluators = cachingEvaluators;
        }

        private ParameterizedMotionEvaluatorWithDerivativeType(
            ParameterizedMotionEvaluatorWithDerivativeType<TResult, TResultDerivative>
                existingInstance,
            CopyContext context)
        {
            // Registered before references are updated, so evaluators that point back at this
            // instance map to the copy.
            context.AddObjectMapping(existingInstance, this);

            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            // A new list, because UpdateEvaluatorReferences replaces entries in place and would
            // otherwise alter the source instance's list.
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);
            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Updates all references to other <see cref="IEvaluator"/>'s with new instances as identified in a context.
        /// </summary>
        /// <param name="context">Contains a mapping of original <see cref="IEvaluator"/> to copies of the evaluator.</param>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);
            EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
        }

        /// <summary>
        /// Determines if the evaluator is available to be evaluated at the specified date.
        /// </summary>
        /// <param name="date">The date to determine evaluator availability.</param>
        /// <returns>
        /// <c>true</c> if the evaluator is available; otherwise <c>false</c>.
        /// </returns>
        public bool IsAvailable(JulianDate date)
        {
            // Available only when the wrapped evaluator and every caching evaluator are available
            // at the date.
            return m_evaluatorToParameterize.IsAvailable(date) &&
                   EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>
        /// Gets the intervals over which the evaluator is available.
        /// </summary>
        /// <param name="consideredIntervals">Only intervals that overlap these intervals will be returned.</param>
        /// <returns>Intervals over which the evaluator is available.</returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // Intervals are narrowed to times where the caching evaluators are also available.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals)
                .Intersect(
                    EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_cachingEvaluators)
                );
        }

        /// <summary>
        /// Creates an exact copy of this instance.
        /// </summary>
        /// <param name="context">Contains mapping of original instances to copies of them.</param>
        /// <returns>A copy of the object the method is called on.</returns>
        public object Clone(CopyContext context)
        {
            return new ParameterizedMotionEvaluatorWithDerivativeType<TResult, TResultDerivative>(this, context);
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the wrapped evaluator and all caching evaluators, which this instance
                // owns.
                m_evaluatorToParameterize.Dispose();
                EvaluatorHelper.Dispose(m_cachingEvaluators, true);
            }
        }

        /// <summary>
        /// Returns this or a pointer to an identical evaluator instance that implements an <c>Evaluate</c>
        /// method that caches internal results. The corresponding 'outer' <c>Evaluate</c> method implementations
        /// across different evaluator instances that employ caching will behave identically. This method is not
        /// thread safe.
        /// </summary>
        /// <returns>
        /// The returned evaluator.
        /// </returns>
        public IEvaluator GetCachingWrapper()
        {
            // Evaluate clears the caches itself, so this instance is already its own caching
            // wrapper.
            return this;
        }

        /// <summary>
        /// Evaluates this instance at the specified date.
        /// </summary>
        /// <param name="date">The date to evaluator the evaluates at.</param>
        /// <returns>The evaluated value.</returns>
        public TResult Evaluate(JulianDate date)
        {
            // Cleared first so that the result cannot come from values cached during an earlier
            // call.
            foreach (ICachingEvaluator evaluator in m_cachingEvaluators)
                evaluator.ClearCache();

            return m_evaluatorToParameterize.Evaluate(date);
        }

        /// <summary>
        /// Evaluates this instance and its derivatives at the given <see cref="JulianDate"/>.
        /// </summary>
        /// <param name="order">The order of derivatives to compute.</param>
        /// <param name="date">The date to evaluator the evaluates at.</param>
        /// <returns>The evaluated value.</returns>
        public Motion<TResult, TResultDerivative> Evaluate(JulianDate date, int order)
        {
            // Same as the single-value overload: clear the caches, then evaluate to the requested
            // order.
            foreach (ICachingEvaluator evaluator in m_cachingEvaluators)
                evaluator.ClearCache();

            return m_evaluatorToParameterize.Evaluate(date, order);
        }
    }
}
