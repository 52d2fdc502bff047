using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Parameterizes a MotionEvaluator{TResult, TResultDerivative} by exposing the evaluator's
    /// evaluatable parameters.  This object can be created through calling
    /// MotionEvaluator{TResult, TResultDerivative}.Parameterize or IEvaluationContext{PV2}.ParameterizeResult,
    /// replacing evaluators inside the evaluation system with EvaluatableParameterEvaluator{T}'s, which
    /// are then set in the ParameterizedEvaluator.
    /// </summary>
    /// <typeparam name="TParameter1">The type of this evaluator's first parameter.</typeparam>
    /// <typeparam name="TParameter2">The type of this evaluator's second parameter.</typeparam>
    /// <typeparam name="TResult">The type this evaluator produces.</typeparam>
    /// <typeparam name="TResultDerivative">The derivative type this evaluator produces.</typeparam>
    /// <seealso cref="EvaluatableParameterEvaluator{T}"/>
    public class ParameterizedMotionEvaluatorWithDerivativeType2<TParameter1, TParameter2, TResult, TResultDerivative> : IEvaluator
    {
        private MotionEvaluator<TResult, TResultDerivative> m_evaluatorToParameterize;
        private EvaluatableParameterEvaluator<TParameter1> m_parameter1;
        private EvaluatableParameterEvaluator<TParameter2> m_parameter2;
        /// <summary>
        /// These are the caching evaluators inside the wrapped system. Their caches must be cleared
        /// whenever the parameter values change, or results from earlier values would be returned.
        /// </summary>
        private List<ICachingEvaluator> m_cachingEvaluators;

        #region IThreadAware Members

        /// <summary>
        /// Gets if this object is free threaded.
        /// </summary>
        public bool IsThreadSafe
        {
            // This is never free threaded, because Evaluate writes values into shared parameter
            // evaluators and clears shared caches. Concurrent calls would overwrite each other's
            // parameters.
            get { return false; }
        }

        #endregion

        #region Constructors
        internal ParameterizedMotionEvaluatorWithDerivativeType2(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize,
            EvaluatableParameterEvaluator<TParameter1> parameter1,
            EvaluatableParameterEvaluator<TParameter2> parameter2,
            List<ICachingEvaluator> cachingEvaluators)
        {
            m_evaluatorToParameterize = evaluatorToParameterize;
            m_parameter1 = parameter1;
            m_parameter2 = parameter2;
            // The list is kept by reference, not copied, so the caller's list and this wrapper
            // share entries.
            m_cachingEvaluators = cachingEvaluators;
        }

        #endregion
        #region Protected Constructor / Clone Handling
        private ParameterizedMotionEvaluatorWithDerivativeType2(ParameterizedMotionEvaluatorWithDerivativeType2<TParameter1, TParameter2, TResult, TResultDerivative> existingInstance, CopyContext context)
        {
            // The mapping is registered before any reference is updated, so a lookup of the
            // existing instance during this copy yields the new object.
            context.AddObjectMapping(existingInstance, this);

            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter1 = existingInstance.m_parameter1;
            m_parameter2 = existingInstance.m_parameter2;

            // This is a new list, so the in-place reference update below leaves the original
            // wrapper's list unchanged.
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);

            // The fields still point at the original's objects here. The update swaps in any
            // copies the context already holds.
            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Updates any references in this object to new instances if those instances were passed into this
        /// method through the CopyContext.
        /// </summary>
        /// <param name="context">The context containing information about the copy operation.</param>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            // Only references mapped in the context are replaced. Any unmapped evaluator stays
            // shared between the original and the copy.
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);
            m_parameter1 = context.UpdateReference(m_parameter1);
            m_parameter2 = context.UpdateReference(m_parameter2);

            EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
        }
        #endregion

        #region IAvailability

        /// <summary>
        /// Determines whether data is available at a given date.
        /// </summary>
        /// <param name="date">The date to check.</param>
        /// <returns>True if data is available at the given time; otherwise, false.</returns>
        public bool IsAvailable(JulianDate date)
        {
            // Data is available only when the wrapped evaluator, both parameters and every caching
            // evaluator are available. Evaluation stops at the first one that is not.
            return m_evaluatorToParameterize.IsAvailable(date) && m_parameter1.IsAvailable(date) && m_parameter2.IsAvailable(date) && EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>Gets the availability of this evaluator at a given set of time intervals.</summary>
        /// <param name="consideredIntervals">The time intervals to consider when calculating availability.</param>
        /// <returns>The intervals from consideredIntervals that this evaluator has available data.</returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // The result is the intersection of every part's intervals. An empty caching list adds
            // no restriction, because the helper returns the infinite collection for it.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals).Intersect(
                m_parameter1.GetAvailabilityIntervals(consideredIntervals)).Intersect(
                m_parameter2.GetAvailabilityIntervals(consideredIntervals)).Intersect(
                EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_cachingEvaluators));
        }

        #endregion

        #region Cloning
        /// <summary>
        /// Duplicates the current element.
        /// </summary>
        /// <param name="context">The context containing information about the copy operation.</param>
        /// <returns>The new copy.</returns>
        public object Clone(CopyContext context)
        {
            return new ParameterizedMotionEvaluatorWithDerivativeType2<TParameter1, TParameter2, TResult, TResultDerivative>(this, context);
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <b>true</b> to release both managed and unmanaged resources; 
        /// <b>false</b> to release only unmanaged resources.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of managed resources
                m_evaluatorToParameterize.Dispose();
                // The parameter evaluators are disposed together with the wrapped evaluator, so
                // they must not be in use anywhere else once this is disposed.
                m_parameter1.Dispose();
                m_parameter2.Dispose();

                // The caching evaluators are disposed too. The list is enumerated directly, so it
                // must not be null here.
                EvaluatorHelper.Dispose(m_cachingEvaluators, disposing);
            }
        }

		#endregion

        #region ICachingEvaluator members

		/// <summary>
		/// Releases the resources used by this evaluator.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
        /// Gets an evaluator that caches the result of the full evaluation function propagated from this evaluator.
        /// This evaluator returns itself.
        /// </summary>
        public IEvaluator GetCachingWrapper()
        {
            // No separate wrapper is needed, because every Evaluate call already clears the inner
            // caches itself.
            return this;
        }
        #endregion

        /// <summary>
        /// Evaluates this object using the given parameter values.
        /// </summary>
        /// <param name="date">The date at which to perform the evaluation.</param>
        /// <param name="parameter1">The value to use for the first parameter.</param>
        /// <param name="parameter2">The value to use for the second parameter.</param>
        /// <returns>The evaluated value.</returns>
        public TResult Evaluate(JulianDate date, TParameter1 parameter1, TParameter2 parameter2)
        {
            // Caches are cleared before the new values are set and before evaluating, so no value
            // computed with earlier parameters can be reused.
            foreach(ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
            {
                cachingEvaluator.ClearCache();
            }
            // The values stay set after this call returns, until the next call overwrites them.
            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;

            return m_evaluatorToParameterize.Evaluate(date);
        }

        /// <summary>
        /// Evaluates this object using the given parameter values.
        /// </summary>
        /// <param name="date">The date at which to perform the evaluation.</param>
        /// <param name="order">The order of the evaluation (value, derivative, 2nd derivative, etc.).</param>
        /// <param name="parameter1">The value to use for the first parameter.</param>
        /// <param name="parameter2">The value to use for the second parameter.</param>
        /// <returns>The evaluated value.</returns>
        public Motion<TResult, TResultDerivative> Evaluate(JulianDate date, int order, TParameter1 parameter1, TParameter2 parameter2)
        {
            // The same clearing is needed before a motion evaluation, because cached derivatives
            // also depend on the previous parameter values.
            foreach (ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
            {
                cachingEvaluator.ClearCache();
            }

            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;

            return m_evaluatorToParameterize.Evaluate(date, order);
        }
    }
}
