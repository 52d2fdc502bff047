using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// A motion evaluator that evaluates another evaluator with five parameters.
    /// </summary>
    /// <typeparam name="TParameter1">The type of the first parameter.</typeparam>
    /// <typeparam name="TParameter2">The type of the second parameter.</typeparam>
    /// <typeparam name="TParameter3">The type of the third parameter.</typeparam>
    /// <typeparam name="TParameter4">The type of the fourth parameter.</typeparam>
    /// <typeparam name="TParameter5">The type of the fifth parameter.</typeparam>
    /// <typeparam name="TResult">The type of the motion evaluator.</typeparam>
    public class ParameterizedMotionEvaluator5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult> : IEvaluator
    {
        /// <summary>
        /// The wrapped evaluator reads its inputs through these five parameter evaluators, so
        /// setting their Value fields is how each call's arguments reach it.
        /// </summary>
        private MotionEvaluator<TResult> m_evaluatorToParameterize;
        private EvaluatableParameterEvaluator<TParameter1> m_parameter1;
        private EvaluatableParameterEvaluator<TParameter2> m_parameter2;
        private EvaluatableParameterEvaluator<TParameter3> m_parameter3;
        private EvaluatableParameterEvaluator<TParameter4> m_parameter4;
        private EvaluatableParameterEvaluator<TParameter5> m_parameter5;
        /// <summary>
        /// Evaluators whose cached results depend on the parameter values; they are cleared before
        /// every evaluation.
        /// </summary>
        List<ICachingEvaluator> m_cachingEvaluators;

        /// <summary>
        /// Gets a value indicating whether the evaluator can be used concurrently by multiple threads,
        /// without extra protection.
        /// </summary>
        public bool IsThreadSafe
        {
            // Each Evaluate call writes the shared parameter values and clears shared caches, so
            // concurrent calls would overwrite each other's inputs.
            get { return false; }
        }

        internal ParameterizedMotionEvaluator5(MotionEvaluator<TResult> evaluatorToParameterize,
                                              EvaluatableParameterEvaluator<TParameter1> parameter1,
                                              EvaluatableParameterEvaluator<TParameter2> parameter2,
                                              EvaluatableParameterEvaluator<TParameter3> parameter3,
                                              EvaluatableParameterEvaluator<TParameter4> parameter4,
                                              EvaluatableParameterEvaluator<TParameter5> parameter5,
                                              List<ICachingEvaluator> cachingEvaluators)
        {
            m_evaluatorToParameterize = evaluatorToParameterize;
            m_parameter1 = parameter1;
            m_parameter2 = parameter2;
            m_parameter3 = parameter3;
            m_parameter4 = parameter4;
            m_parameter5 = parameter5;
            m_cachingEvaluators = cachingEvaluators;
        }

        private ParameterizedMotionEvaluator5(ParameterizedMotionEvaluator5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult> existingInstance, CopyContext context)
        {
            // The mapping is registered before references are updated, so any reference to the
            // original met while copying resolves to this new instance.
            context.AddObjectMapping(existingInstance, this);
            // These still point at the original's evaluators until UpdateEvaluatorReferences
            // remaps them below.
            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter1 = existingInstance.m_parameter1;
            m_parameter2 = existingInstance.m_parameter2;
            m_parameter3 = existingInstance.m_parameter3;
            m_parameter4 = existingInstance.m_parameter4;
            m_parameter5 = existingInstance.m_parameter5;
            // A new list lets the copy's entries be remapped without altering the original
            // instance's list.
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);
            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Updates any evaluator references that this evaluator maintains to a new context.
        /// </summary>
        /// <param name="context">
        /// The context being used to copy this evaluator and all of its referenced evaluators.
        /// </param>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);
            m_parameter1 = context.UpdateReference(m_parameter1);
            m_parameter2 = context.UpdateReference(m_parameter2);
            m_parameter3 = context.UpdateReference(m_parameter3);
            m_parameter4 = context.UpdateReference(m_parameter4);
            m_parameter5 = context.UpdateReference(m_parameter5);
            EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
        }

        /// <summary>
        /// Checks if all of the parameters are available for the date.
        /// </summary>
        /// <param name="date">The date to check availability at.</param>
        /// <returns><code>true</code> if the values are available. Otherwise <code>false</code>.</returns>
        public bool IsAvailable(JulianDate date)
        {
            // Short-circuits, so the result is false as soon as any one of the wrapped, parameter
            // or caching evaluators is unavailable.
            return m_evaluatorToParameterize.IsAvailable(date) &&
                   m_parameter1.IsAvailable(date) &&
                   m_parameter2.IsAvailable(date) &&
                   m_parameter3.IsAvailable(date) &&
                   m_parameter4.IsAvailable(date) &&
                   m_parameter5.IsAvailable(date) &&
                   EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>
        /// Returns times when the values are defined in a collection of <see cref="TimeInterval"/> instances.
        /// </summary>
        /// <param name="consideredIntervals">The time span considered when determining the values availability.</param>
        /// <returns>A collection of times when the values are defined in the <paramref name="consideredIntervals"/>.</returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // The result holds only the times at which every evaluator involved is defined.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals)
                  .Intersect(m_parameter1.GetAvailabilityIntervals(consideredIntervals))
                  .Intersect(m_parameter2.GetAvailabilityIntervals(consideredIntervals))
                  .Intersect(m_parameter3.GetAvailabilityIntervals(consideredIntervals))
                  .Intersect(m_parameter4.GetAvailabilityIntervals(consideredIntervals))
                  .Intersect(m_parameter5.GetAvailabilityIntervals(consideredIntervals))
                  .Intersect(EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_cachingEvaluators));
        }

        /// <summary>
        /// Creates a new instance that is a copy of this evaluator.
        /// </summary>
        /// <param name="context">
        /// The context being used to copy this evaluator and all of its referenced evaluators.
        /// </param>
        /// <returns>A copy of this evaluator instance.</returns>
        public object Clone(CopyContext context)
        {
            return new ParameterizedMotionEvaluator5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>(this, context);
        }

        /// <summary>
        /// Disposes all managed and unmanaged resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes all managed (if <paramref name="disposing"/> is <code>true</code>) and unmanaged resources associated with this instance.
        /// </summary>
        /// <param name="disposing">Whether this method is being called from a call to <see cref="Dispose()"/> or from a finalizer.</param>
        private void Dispose(bool disposing)
        {
            // Referenced evaluators are disposed only on the explicit Dispose path, never from a
            // finalizer.
            if (!disposing)
                return;
            
            m_evaluatorToParameterize.Dispose();
            m_parameter1.Dispose();
            m_parameter2.Dispose();
            m_parameter3.Dispose();
            m_parameter4.Dispose();
            m_parameter5.Dispose();
            EvaluatorHelper.Dispose(m_cachingEvaluators, disposing);
        }
        
        /// <summary>
        /// Gets an evaluator that will cache values provided by this evaluator.
        /// </summary>
        /// <returns>
        /// An evaluator that caches the results of this evaluator.
        /// </returns>
        public IEvaluator GetCachingWrapper()
        {
            // No separate wrapper is created; callers get this same instance.
            return this;
        }

        /// <summary>
        /// Evaluates the end evaluator at a certain date.
        /// </summary>
        /// <param name="date">The date to evaluate the end evaluator at.</param>
        /// <param name="parameter1">The first parameter to use to evaluate the end evaluator.</param>
        /// <param name="parameter2">The second parameter to use to evaluate the end evaluator.</param>
        /// <param name="parameter3">The third parameter to use to evaluate the end evaluator.</param>
        /// <param name="parameter4">The fourth parameter to use to evaluate the end evaluator.</param>
        /// <param name="parameter5">The fifth parameter to use to evaluate the end evaluator.</param>
        /// <returns>The value from evaluating the end evaluator.</returns>
        public TResult Evaluate(JulianDate date, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4, TParameter5 parameter5)
        {
            // Cached results were computed with the previous parameter values. Without this, a
            // call at the same date with different parameters could return stale values. It must
            // run before the wrapped evaluator is called.
            foreach (ICachingEvaluator evaluator in m_cachingEvaluators)
                evaluator.ClearCache();

            // All five values must be assigned before the wrapped evaluator runs, because it reads
            // them during evaluation.
            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;
            m_parameter4.Value = parameter4;
            m_parameter5.Value = parameter5;
            return m_evaluatorToParameterize.Evaluate(date);
        }

        /// <summary>
        /// Evaluates the end evaluator at a certain date.
        /// </summary>
        /// <param name="date">The date to evaluate the end evaluator at.</param>
        /// <param name="order">The motion order to return values for, 0 = value only, 1 = value and first derivative, 2 = value, first, and second derivatives.</param>
        /// <param name="parameter1">The first parameter to use to evaluate the end evaluator.</param>
        /// <param name="parameter2">The second parameter to use to evaluate the end evaluator.</param>
        /// <param name="parameter3">The third parameter to use to evaluate the end evaluator.</param>
        /// <param name="parameter4">The fourth parameter to use to evaluate the end evaluator.</param>
        /// <param name="parameter5">The fifth parameter to use to evaluate the end evaluator.</param>
        /// <returns>The motion from evaluating the end evaluator.</returns>
        public Motion<TResult> Evaluate(JulianDate date, int order, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4, TParameter5 parameter5)
        {
            // Same rule as the value-only overload: clear caches first so results computed with
            // earlier parameters are not reused.
            foreach (ICachingEvaluator evaluator in m_cachingEvaluators)
                evaluator.ClearCache();

            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;
            m_parameter4.Value = parameter4;
            m_parameter5.Value = parameter5;
            // The order is passed through unchanged; the wrapped evaluator decides how many
            // derivatives it actually returns.
            return m_evaluatorToParameterize.Evaluate(date, order);
        }
    }
}
