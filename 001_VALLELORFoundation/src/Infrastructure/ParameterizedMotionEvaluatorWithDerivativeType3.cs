using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// A <see cref="MotionEvaluator{TResult, TResultDerivative}"/> which uses 3 parameters. Use <see cref="MotionEvaluator{TResult, TResultDerivative}.Parameterize"/>
    /// to create an instance of the class.
    /// </summary>
    /// <typeparam name="TParameter1">The type of parameter 1.</typeparam>
    /// <typeparam name="TParameter2">The type of parameter 2.</typeparam>
    /// <typeparam name="TParameter3">The type of parameter 3.</typeparam>
    /// <typeparam name="TResult">The type returned from the evaluator.</typeparam>
    /// <typeparam name="TResultDerivative">The type of the derivative of the return type.</typeparam>
    public class ParameterizedMotionEvaluatorWithDerivativeType3<TParameter1, TParameter2, TParameter3, TResult, TResultDerivative>
        : IEvaluator, IAvailability, IThreadAware, ICloneWithContext, IDisposable
    {
        /// <summary>
        /// The wrapped evaluator reads its inputs through the three parameter evaluators below.
        /// Each Evaluate call must store the caller's values in them before evaluating.
        /// </summary>
        private MotionEvaluator<TResult, TResultDerivative>
            m_evaluatorToParameterize;

        private EvaluatableParameterEvaluator<TParameter1> m_parameter1;
        private EvaluatableParameterEvaluator<TParameter2> m_parameter2;
        private EvaluatableParameterEvaluator<TParameter3> m_parameter3;

        /// <summary>
        /// These are the caching evaluators inside the wrapped graph. Their caches hold results
        /// from the previous parameter values, so they are cleared at the start of every Evaluate
        /// call.
        /// </summary>
        private List<ICachingEvaluator> m_cachingEvaluators;

        /// <summary>
        /// Gets a value indicating whether this evaluator is thread safe and is able to be evaluated on multiple threads at the same time.
        /// </summary>
        public bool IsThreadSafe
        {
            // Always false, because Evaluate writes shared parameter values and clears shared
            // caches. Two concurrent calls would overwrite each other's inputs.
            get { return false; }
        }

        internal ParameterizedMotionEvaluatorWithDerivativeType3(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize,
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

        private ParameterizedMotionEvaluatorWithDerivativeType3(
            ParameterizedMotionEvaluatorWithDerivativeType3<TParameter1, TParameter2, TParameter3, TResult, TResultDerivative>
                existingInstance,
            CopyContext context)
        {
            // The mapping is registered before any reference is updated. Evaluators in the graph
            // that point back at this instance then resolve to the copy, not the original.
            context.AddObjectMapping(existingInstance, this);

            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter1 = existingInstance.m_parameter1;
            m_parameter2 = existingInstance.m_parameter2;
            m_parameter3 = existingInstance.m_parameter3;
            // A new list is needed because UpdateEvaluatorReferences replaces entries in place.
            // Sharing the list would rewrite the source instance's entries too.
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
            m_parameter1 = context.UpdateReference(m_parameter1);
            m_parameter2 = context.UpdateReference(m_parameter2);
            m_parameter3 = context.UpdateReference(m_parameter3);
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
            // Available only when the wrapped evaluator, all three parameters and every caching
            // evaluator are available at the date. The first false result stops the remaining
            // checks.
            return m_evaluatorToParameterize.IsAvailable(date) &&
                   m_parameter1.IsAvailable(date) && m_parameter2.IsAvailable(date) &&
                   m_parameter3.IsAvailable(date) &&
                   EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>
        /// Gets the intervals over which the evaluator is available.
        /// </summary>
        /// <param name="consideredIntervals">Only intervals that overlap these intervals will be returned.</param>
        /// <returns>Intervals over which the evaluator is available.</returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // Each intersection narrows the result to times where every part is available, which
            // is the same rule IsAvailable applies to a single date.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals)
                .Intersect(m_parameter1.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(m_parameter2.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(m_parameter3.GetAvailabilityIntervals(consideredIntervals))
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
            return new ParameterizedMotionEvaluatorWithDerivativeType3<TParameter1, TParameter2, TParameter3, TResult,
                TResultDerivative>(this, context);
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
                // Disposes every evaluator this instance holds, including the wrapped one. None of
                // them may be used after this instance is disposed.
                m_evaluatorToParameterize.Dispose();
                m_parameter1.Dispose();
                m_parameter2.Dispose();
                m_parameter3.Dispose();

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
            // Evaluate already clears its caches, so this instance serves as its own caching
            // wrapper.
            return this;
        }

        /// <summary>
        /// Evaluates this instance at the specified date.
        /// </summary>
        /// <param name="date">The date to evaluator the evaluates at.</param>
        /// <param name="parameter1">The first parameter.</param>
        /// <param name="parameter2">The second parameter.</param>
        /// <param name="parameter3">The third parameter.</param>
        /// <returns>The evaluated value.</returns>
        public TResult Evaluate(JulianDate date,
            TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3)
        {
            // Caches are cleared before the new parameter values are set. Otherwise results
            // computed with the previous values could be returned for the new ones.
            foreach (ICachingEvaluator evaluator in m_cachingEvaluators)
                evaluator.ClearCache();

            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;
            return m_evaluatorToParameterize.Evaluate(date);
        }

        /// <summary>
        /// Evaluates the evaluator and its time derivatives at the given <see cref="JulianDate"/>.
        /// The 0th order will be the result of the evaluator. Order 1+ will be the time
        /// derivatives of the evaluator. 
        /// </summary>
        /// <param name="order">The order of derivatives to compute.</param>
        /// <param name="date">The date to evaluator the evaluates at.</param>
        /// <param name="parameter1">The first parameter.</param>
        /// <param name="parameter2">The second parameter.</param>
        /// <param name="parameter3">The third parameter.</param>
        /// <returns>The evaluated value.</returns>
        public Motion<TResult, TResultDerivative> Evaluate(JulianDate date, int order,
            TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3)
        {
            // This overload follows the same order: clear the caches, set the parameters, then
            // evaluate with the requested derivative order.
            foreach (ICachingEvaluator evaluator in m_cachingEvaluators)
                evaluator.ClearCache();

            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;
            return m_evaluatorToParameterize.Evaluate(date, order);
        }
    }
}
