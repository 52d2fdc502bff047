using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    #region ParameterizedMotionEvaluatorWithDerivativeType4<TParameter1, TParameter2, TParameter3, TParameter4, TResult, TResultDerivative> Class

    /// <summary>
    /// Represents a motion evaluator that has been parameterized in two ways. First with actual parameter values and second
    /// with a caching evaluator or other evaluator that keeps data up to date.
    /// </summary>
    /// <typeparam name="TParameter1">Evaluated value type of first parameter expected by this parameterized evaluator.</typeparam>
    /// <typeparam name="TParameter2">Evaluated value type of second parameter expected by this parameterized evaluator.</typeparam>
    /// <typeparam name="TParameter3">Evaluated value type of third parameter expected by this parameterized evaluator.</typeparam>
    /// <typeparam name="TParameter4">Evaluated value type of fourth parameter expected by this parameterized evaluator.</typeparam>
    /// <typeparam name="TResult">Value type of the value evaluated this parameterized evaluator.</typeparam>
    /// <typeparam name="TResultDerivative">Value type of the rate evaluated this parameterized evaluator.</typeparam>
    /// <threadsafety static="true" instance="false" />
    public class ParameterizedMotionEvaluatorWithDerivativeType4<TParameter1, TParameter2, TParameter3, TParameter4, TResult, TResultDerivative> : IEvaluator
    {
        #region Fields

        private MotionEvaluator<TResult, TResultDerivative> m_evaluatorToParameterize;
        private EvaluatableParameterEvaluator<TParameter1> m_parameter1;
        private EvaluatableParameterEvaluator<TParameter2> m_parameter2;
        private EvaluatableParameterEvaluator<TParameter3> m_parameter3;
        private EvaluatableParameterEvaluator<TParameter4> m_parameter4;
        /// <summary>
        /// Caching evaluators whose caches depend on the parameter values; every Evaluate clears
        /// them first.
        /// </summary>
        private List<ICachingEvaluator> m_cachingEvaluators;

        #endregion

        #region IThreadSafe Properties

        /// <summary>
        /// Gets the flag indicating whether or not the instance is safe for multi-threaded access.
        /// </summary>
        /// <value>
        /// <c>True</c> if the instance is safe for multi-threaded access; otherwise <c>False</c>.
        /// </value>
        public bool IsThreadSafe
        {
            // Evaluate writes into the shared parameter evaluators, so concurrent calls would mix
            // parameter values.
            get { return false; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs an evaluator with parameters.
        /// </summary>
        /// <param name="evaluatorToParameterize">Evaluator to parameterize.</param>
        /// <param name="parameter1">First evaluator to use.</param>
        /// <param name="parameter2">Second evaluator to use.</param>
        /// <param name="parameter3">Third evaluator to use.</param>
        /// <param name="parameter4">Fourth evaluator to use.</param>
        /// <param name="cachingEvaluators">Evaluators that keep cached data up to data.</param>
        internal ParameterizedMotionEvaluatorWithDerivativeType4(MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize,
                                                                 EvaluatableParameterEvaluator<TParameter1> parameter1,
                                                                 EvaluatableParameterEvaluator<TParameter2> parameter2,
                                                                 EvaluatableParameterEvaluator<TParameter3> parameter3,
                                                                 EvaluatableParameterEvaluator<TParameter4> parameter4,
                                                                 List<ICachingEvaluator> cachingEvaluators)
        {
            // References are kept as passed. The caller's list itself is held, so later changes to
            // it are seen here.
            m_evaluatorToParameterize = evaluatorToParameterize;
            m_parameter1 = parameter1;
            m_parameter2 = parameter2;
            m_parameter3 = parameter3;
            m_parameter4 = parameter4;
            m_cachingEvaluators = cachingEvaluators;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="existingInstance">
        /// Existing instance to initialize this new instance from.
        /// </param>
        /// <param name="context">
        /// The context for copying.
        /// </param>
        private ParameterizedMotionEvaluatorWithDerivativeType4
            (ParameterizedMotionEvaluatorWithDerivativeType4<TParameter1, TParameter2, TParameter3, TParameter4, TResult, TResultDerivative> existingInstance,
             CopyContext context)
        {
            // Ensure that future copies will update references.
            context.AddObjectMapping(existingInstance, this);

            // Shallow copy member variables.
            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter1 = existingInstance.m_parameter1;
            m_parameter2 = existingInstance.m_parameter2;
            m_parameter3 = existingInstance.m_parameter3;
            m_parameter4 = existingInstance.m_parameter4;
            // The list is copied so the clone's membership is its own; its elements are remapped
            // below.
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);

            // Runs after this instance is registered with context, so references in the graph back
            // to the original resolve to this copy.
            UpdateEvaluatorReferences(context);
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Updates the evaluator references.
        /// </summary>
        /// <param name="context">
        /// The context for copying.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="context" /> does not have the
        /// same clone scope as when the object was constructed, which is required for this method to perform.
        /// </exception>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);
            m_parameter1 = context.UpdateReference(m_parameter1);
            m_parameter2 = context.UpdateReference(m_parameter2);
            m_parameter3 = context.UpdateReference(m_parameter3);
            m_parameter4 = context.UpdateReference(m_parameter4);
            EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
        }

        /// <inheritdoc />
        public bool IsAvailable(JulianDate date)
        {
            // Available only where every part is; the check stops at the first part that is not.
            return (m_evaluatorToParameterize.IsAvailable(date) && m_parameter1.IsAvailable(date) && m_parameter2.IsAvailable(date) &&
                    m_parameter3.IsAvailable(date) && m_parameter4.IsAvailable(date) &&
                    EvaluatorHelper.IsAvailable(date, m_cachingEvaluators));
        }

        /// <inheritdoc />
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // Intersection of the intervals of every part, caching evaluators included.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals).Intersect(
                m_parameter1.GetAvailabilityIntervals(consideredIntervals)).Intersect(m_parameter2.GetAvailabilityIntervals(consideredIntervals)).
                Intersect(m_parameter3.GetAvailabilityIntervals(consideredIntervals)).
                Intersect(m_parameter4.GetAvailabilityIntervals(consideredIntervals)).
                Intersect(EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_cachingEvaluators));
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="context">
        /// The context for copying.
        /// </param>
        /// <returns>
        /// The cloned instance.
        /// </returns>
        public object Clone(CopyContext context)
        {
            return new ParameterizedMotionEvaluatorWithDerivativeType4<TParameter1, TParameter2, TParameter3, TParameter4, TResult,
                TResultDerivative>(this, context);
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // order matters here, disposing the calls first, since those calls may have subscribed to events on the caching evaluators.
                m_evaluatorToParameterize.Dispose();
                m_parameter1.Dispose();
                m_parameter2.Dispose();
                m_parameter3.Dispose();
                m_parameter4.Dispose();
                EvaluatorHelper.Dispose(m_cachingEvaluators, true);
            }
        }

        /// <inheritdoc />
        public IEvaluator GetCachingWrapper()
        {
            // Returns itself rather than a new wrapper; caching goes through the caching
            // evaluators it holds.
            return this;
        }

        #endregion

        #region IEvaluator Methods

        /// <summary>
        /// Evaluates this instance.
        /// </summary>
        /// <param name="date">Instant in time when the evaluation should occur.</param>
        /// <param name="parameter1">First parameter value.</param>
        /// <param name="parameter2">Second parameter value.</param>
        /// <param name="parameter3">Third parameter value.</param>
        /// <param name="parameter4">Fourth parameter value.</param>
        /// <returns>
        /// Evaluated value.
        /// </returns>
        public TResult Evaluate(JulianDate date, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3,
            TParameter4 parameter4)
        {
            // Caches are cleared before the new values are set, so nothing computed for an earlier
            // parameter set can be reused. The order is clear, then set, then evaluate.
            foreach (ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
            {
                cachingEvaluator.ClearCache();
            }

            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;
            m_parameter4.Value = parameter4;

            // The parameterized evaluator runs after the four values are assigned.
            return m_evaluatorToParameterize.Evaluate(date);
        }

        /// <summary>
        /// Evaluates this instance.
        /// </summary>
        /// <param name="date">Instant in time when the evaluation should occur.</param>
        /// <param name="order">Maximum order of derivative to evaluate.</param>
        /// <param name="parameter1">First parameter value.</param>
        /// <param name="parameter2">Second parameter value.</param>
        /// <param name="parameter3">Third parameter value.</param>
        /// <param name="parameter4">Fourth parameter value.</param>
        /// <returns>
        /// Evaluated value.
        /// </returns>
        public Motion<TResult, TResultDerivative>
            Evaluate(JulianDate date, int order, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4)
        {
            // Same order as the value-only overload: clear the caches, set the parameters, then
            // evaluate.
            foreach (ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
            {
                cachingEvaluator.ClearCache();
            }

            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;
            m_parameter4.Value = parameter4;

            return m_evaluatorToParameterize.Evaluate(date, order);
        }

        #endregion
    }

    #endregion
}
