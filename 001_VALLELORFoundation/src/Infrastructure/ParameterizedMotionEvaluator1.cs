using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// An evaluator that wraps another evaluator whose value is defined in relation to a single <see cref="IEvaluatableParameter"/>.
    /// </summary>
    /// <typeparam name="TParameter">The type of parameter that is used to parameterize the resulting evaluator.</typeparam>
    /// <typeparam name="TResult">The type of the result of the evaluator this evaluator wraps.</typeparam>
    /// <remarks>
    /// Users must not create this class directly. Instead, they should use <see cref="EvaluatableParameterEvaluator{T}.Parameterize{TResult}"/> or
    /// any of the Evaluate methods that take an <see cref="EvaluatorGroup"/> instance.
    /// </remarks>
    public class ParameterizedMotionEvaluator1<TParameter, TResult> : IEvaluator
    {
#if !DO_NOT_DOCUMENT
        private MotionEvaluator<TResult> m_evaluatorToParameterize;
        private EvaluatableParameterEvaluator<TParameter> m_parameter;
        private List<ICachingEvaluator> m_cachingEvaluators;

        internal ParameterizedMotionEvaluator1(MotionEvaluator<TResult> evaluatorToParameterize, EvaluatableParameterEvaluator<TParameter> parameter, List<ICachingEvaluator> cachingEvaluators)
        {
            m_evaluatorToParameterize = evaluatorToParameterize;
            m_parameter = parameter;
            m_cachingEvaluators = cachingEvaluators;
        }

        private ParameterizedMotionEvaluator1(ParameterizedMotionEvaluator1<TParameter, TResult> existingInstance, CopyContext context)
        {
            context.AddObjectMapping(existingInstance, this);
            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter = existingInstance.m_parameter;
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);

            UpdateEvaluatorReferences(context);
        }

        /// <summary>has no meaning for this class, as it is not thread safe.</summary>
        public bool IsThreadSafe
        {
            get { return false; }
        }

        /// <summary>
        /// Updates references to contained <see cref="IEvaluator"/> objects.
        /// </summary>
        /// <param name="context">Context for updating references used during cloning.</param>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);
            m_parameter = context.UpdateReference(m_parameter);
            EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
        }

        /// <summary>
        /// Determines whether this evaluator is available at the specified date.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>true if this instance is available at the specified date; false otherwise.</returns>
        public bool IsAvailable(JulianDate date)
        {
            return m_evaluatorToParameterize.IsAvailable(date) && m_parameter.IsAvailable(date) &&
                EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>
        /// Gets the availability intervals.
        /// </summary>
        /// <param name="consideredIntervals">The considered intervals.</param>
        /// <returns>A <see cref="TimeIntervalCollection"/> instance specifying all intervals the evaluator is available.</returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals)
                .Intersect(m_parameter.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_cachingEvaluators));
        }

        /// <summary>
        /// Creates a copy of the current object.
        /// </summary>
        /// <param name="context">Context for updating references used during cloning.</param>
        /// <returns>A copy of the current object.</returns>
        public object Clone(CopyContext context)
        {
            return new ParameterizedMotionEvaluator1<TParameter, TResult>(this, context);
        }

        // IDisposable implementation
        /// <summary>
        /// Releases all managed and unmanaged resources held by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_evaluatorToParameterize.Dispose();
                m_parameter.Dispose();
                EvaluatorHelper.Dispose(m_cachingEvaluators, true);
            }
        }

        /// <summary>
        /// Gets the <see cref="ICachingEvaluator"/>.
        /// </summary>
        /// <returns>An <see cref="ICachingEvaluator"/>.</returns>
        public IEvaluator GetCachingWrapper()
        {
            return this;
        }

        /// <summary>
        /// Evaluates the specified date.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="parameter">The parameter.</param>
        /// <returns>A <typeparamref name="TResult"/> evaluation.</returns>
        public TResult Evaluate(JulianDate date, TParameter parameter)
        {
            foreach (ICachingEvaluator evaluator in m_cachingEvaluators)
            {
                evaluator.ClearCache();
            }
            m_parameter.Value = parameter;
            return m_evaluatorToParameterize.Evaluate(date);
        }

        ///<summary>
        /// Evaluates a <see cref="Motion{T}"/> of the values the evaluator represents at a requested time, derived to the specified order.
        ///</summary>
        /// <param name="date">The date.</param>
        /// <param name="order">The order to compute the derivatives of the result.</param>
        /// <param name="parameter">The parameter.</param>
        /// <returns>The returned <see cref="Motion{T}"/> object contains the computed result and the
        /// requested derivatives. Not all derivatives may be available for all parameterizations. Clients should check the
        /// <see cref="Motion{T}.Order"/> property and the derivatives themselves to ensure the derivatives are defined.
        /// The derivatives may not be defined if the derivative is discontinuous at the request time or if the derivative
        /// simply cannot be computed.</returns>
        public Motion<TResult> Evaluate(JulianDate date, int order, TParameter parameter)
        {
            foreach (ICachingEvaluator evaluator in m_cachingEvaluators)
            {
                evaluator.ClearCache();
            }
            m_parameter.Value = parameter;
            return m_evaluatorToParameterize.Evaluate(date, order);
        }
#endif
    }
}
