using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// A <see cref="MotionEvaluator{TResult}"/> which uses 4 parameters. Use <see cref="MotionEvaluator{TResult}.Parameterize"/>
    /// to create an instance of the class.
    /// </summary>
    /// <typeparam name="TParameter1">The type of parameter 1.</typeparam>
    /// <typeparam name="TParameter2">The type of parameter 2.</typeparam>
    /// <typeparam name="TParameter3">The type of parameter 3.</typeparam>
    /// <typeparam name="TParameter4">The type of parameter 4.</typeparam>
    /// <typeparam name="TResult">The type returned from the evaluator.</typeparam>
    public class ParameterizedMotionEvaluator4<TParameter1, TParameter2, TParameter3, TParameter4, TResult>
        : IEvaluator, IAvailability, IThreadAware, ICloneWithContext, IDisposable
    {
        /// <summary>
        /// The wrapped evaluator reads its inputs through the four parameter evaluators below.
        /// Every Evaluate call stores the caller's values in them before evaluating.
        /// </summary>
        private MotionEvaluator<TResult>
            m_evaluatorToParameterize;

        private EvaluatableParameterEvaluator<TParameter1> m_parameter1;
        private EvaluatableParameterEvaluator<TParameter2> m_parameter2;
        private EvaluatableParameterEvaluator<TParameter3> m_parameter3;
        private EvaluatableParameterEvaluator<TParameter4> m_parameter4;

        /// <summary>
        /// These caching evaluators are inside the wrapped graph. What they hold is valid only for
        /// the parameter values of the previous call, so each Evaluate clears them first.
        /// </summary>
        private List<ICachingEvaluator> m_cachingEvaluators;

        /// <summary>
        /// Gets a value indicating whether this evaluator is thread safe and is able to be evaluated on multiple threads at the same time.
        /// </summary>
        public bool IsThreadSafe
        {
            // Always false, because each Evaluate call mutates the shared parameter evaluators and
            // caches. Concurrent calls would see each other's parameter values.
            get { return false; }
        }

        internal ParameterizedMotionEvaluator4(
            MotionEvaluator<TResult> evaluatorToParameterize,
            EvaluatableParameterEvaluator<TParameter1> parameter1,
            EvaluatableParameterEvaluator<TParameter2> parameter2,
            EvaluatableParameterEvaluator<TParameter3> parameter3,
            EvaluatableParameterEvaluator<TParameter4> parameter4,
            List<ICachingEvaluator> cachingEvaluators)
        {
            m_evaluatorToParameterize = evaluatorToParameterize;
            m_parameter1 = parameter1;
            m_parameter2 = parameter2;
            m_parameter3 = parameter3;
            m_parameter4 = parameter4;
            m_cachingEvaluators = cachingEvaluators;
        }

        private ParameterizedMotionEvaluator4(
            ParameterizedMotionEvaluator4<TParameter1, TParameter2, TParameter3, TParameter4, TResult>
                existingInstance,
            CopyContext context)
        {
            // The mapping is added first so that any evaluator in the graph referring back to this
            // instance resolves to the new copy during the updates below.
            context.AddObjectMapping(existingInstance, this);

            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter1 = existingInstance.m_parameter1;
            m_parameter2 = existingInstance.m_parameter2;
            m_parameter3 = existingInstance.m_parameter3;
            m_parameter4 = existingInstance.m_parameter4;
            // The list is copied before UpdateEvaluatorReferences replaces its entries in place.
            // Reusing the source list would make the original point at the copies.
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
            m_parameter4 = context.UpdateReference(m_parameter4);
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
            // True only if the wrapped evaluator, all four parameters and every caching evaluator
            // are available at the date. Evaluation stops at the first false.
            return m_evaluatorToParameterize.IsAvailable(date) &&
                   m_parameter1.IsAvailable(date) && m_parameter2.IsAvailable(date) &&
                   m_parameter3.IsAvailable(date) && m_parameter4.IsAvailable(date) &&
                   EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>
        /// Gets the intervals over which the evaluator is available.
        /// </summary>
        /// <param name="consideredIntervals">Only intervals that overlap these intervals will be returned.</param>
        /// <returns>Intervals over which the evaluator is available.</returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // The result is the intersection of all parts' intervals, so a gap in any one
            // parameter removes that time from the result.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals)
                .Intersect(m_parameter1.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(m_parameter2.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(m_parameter3.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(m_parameter4.GetAvailabilityIntervals(consideredIntervals))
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
            return new ParameterizedMotionEvaluator4<TParameter1, TParameter2, TParameter3, TParameter4, TResult>(this,
                context);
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
                // This instance owns and disposes all of these evaluators, so none may be used
                // elsewhere after it is disposed.
                m_evaluatorToParameterize.Dispose();
                m_parameter1.Dispose();
                m_parameter2.Dispose();
                m_parameter3.Dispose();
                m_parameter4.Dispose();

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
            // Cache clearing already happens inside Evaluate, so no separate wrapper is built.
            return this;
        }

        /// <summary>
        /// Evaluates this instance at the specified date.
        /// </summary>
        /// <param name="date">The date to evaluator the evaluates at.</param>
        /// <param name="parameter1">The first parameter.</param>
        /// <param name="parameter2">The second parameter.</param>
        /// <param name="parameter3">The third parameter.</param>
        /// <param name="parameter4">The fourth parameter.</param>
        /// <returns>The evaluated value.</returns>
        public TResult Evaluate(JulianDate date,
            TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4)
        {
            // Caches are cleared before the new parameter values are assigned. Skipping this would
            // let results cached for earlier parameters be returned.
            foreach (ICachingEvaluator evaluator in m_cachingEvaluators)
                evaluator.ClearCache();

            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;
            m_parameter4.Value = parameter4;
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
        /// <param name="parameter4">The fourth parameter.</param>
        /// <returns>The evaluated value.</returns>
        public Motion<TResult> Evaluate(JulianDate date, int order,
            TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4)
        {
            // The order matches the other overload: clear the caches, assign the four parameters,
            // then evaluate the requested derivative order.
            foreach (ICachingEvaluator evaluator in m_cachingEvaluators)
                evaluator.ClearCache();

            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;
            m_parameter4.Value = parameter4;
            return m_evaluatorToParameterize.Evaluate(date, order);
        }
    }
}
