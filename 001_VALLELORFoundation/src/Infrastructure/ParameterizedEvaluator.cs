using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Parameterizes an IEvaluator{TResult} by exposing the evaluator's evaluatable parameters.  This object
    /// can be created through calling IEvaluator{TResult}.Parameterize or IEvaluationContext{PV}.ParameterizeResult,
    /// replacing evaluators inside the evaluation system with EvaluatableParameterEvaluator{T}'s, which
    /// are then set in the ParameterizedEvaluator.
    /// </summary>
    /// <typeparam name="TResult">The type this evaluator produces.</typeparam>
    public class ParameterizedEvaluator<TResult> : IEvaluator
    {
        private IEvaluator<TResult> m_evaluatorToParameterize;
        /// <summary>
        /// These are the caching evaluators of the wrapped system. They are cleared before every
        /// evaluation.
        /// </summary>
        private List<ICachingEvaluator> m_cachingEvaluators;

        #region IThreadAware Members

        /// <summary>
        /// Gets if this object is free threaded.
        /// </summary>
        public bool IsThreadSafe
        {
            // Evaluate clears shared caches, so concurrent use could clear a cache while another
            // thread is reading from it.
            get { return false; }
        }

        #endregion

        #region Constructors
        internal ParameterizedEvaluator(IEvaluator<TResult> evaluatorToParameterize, List<ICachingEvaluator> cachingEvaluators)
        {
            m_evaluatorToParameterize = evaluatorToParameterize;
            // The caller's list is stored, not copied.
            m_cachingEvaluators = cachingEvaluators;
        }
        #endregion

        #region Protected Constructor / Clone Handling
        private ParameterizedEvaluator(ParameterizedEvaluator<TResult> existingInstance, CopyContext context)
        {
            // The mapping is registered before the references are updated, so the existing
            // instance maps to this copy during the update.
            context.AddObjectMapping(existingInstance, this);

            m_evaluatorToParameterize =  existingInstance.m_evaluatorToParameterize;

            // The list is copied so that the in-place reference update does not alter the
            // original's list.
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);

            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Updates any references in this object to new instances if those instances were passed into this
        /// method through the CopyContext.
        /// </summary>
        /// <param name="context">The context containing information about the copy operation.</param>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            // Only a mapped reference is replaced. An unmapped wrapped evaluator stays shared with
            // the original.
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);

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
            // Data is available only if the wrapped evaluator and every caching evaluator are
            // available. An empty caching list adds no condition.
            return m_evaluatorToParameterize.IsAvailable(date) && EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>Gets the availability of this evaluator at a given set of time intervals.</summary>
        /// <param name="consideredIntervals">The time intervals to consider when calculating availability.</param>
        /// <returns>The intervals from consideredIntervals that this evaluator has available data.</returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // The wrapped evaluator's intervals are intersected with those the caching evaluators
            // have in common.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals).Intersect(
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
            return new ParameterizedEvaluator<TResult>(this, context);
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

                // The caching list is enumerated directly when disposing, so it must not be null.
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
            // Every Evaluate call clears the inner caches, so this object is returned as its own
            // caching wrapper.
            return this;
        }
        #endregion

        /// <summary>
        /// Evaluates this object.
        /// </summary>
        /// <param name="date">The date at which to perform the evaluation.</param>
        /// <returns>The evaluated value.</returns>
        public TResult Evaluate(JulianDate date)
        {
            // This wrapper holds no parameter evaluators. Evaluate only clears the caches and then
            // delegates to the wrapped evaluator.
            foreach (ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
            {
                cachingEvaluator.ClearCache();
            }
            return m_evaluatorToParameterize.Evaluate(date);
        }
    }
}
