/*
 * Wraps a JplDEFileEvaluator in a CachingMotionEvaluator<double[]> and sends every availability,
 * evaluation, sampling-suggestion, thread-safety and time-varying query to that cache. Copying
 * shares the cache reference, then lets the CopyContext remap it. Disposing disposes the cache,
 * and ClearCache empties it, so later evaluations go back through the wrapped evaluator.
 */
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    // JplDEFileEvaluator implementation that caches in-memory.
    internal sealed class CachingJplDEFileEvaluator
                          : JplDEFileEvaluator, ICachingEvaluator
    {
        #region Member

        /// <summary>
        /// The single cache every override delegates to. It is assigned once in each constructor
        /// and replaced only through UpdateEvaluatorReferences.
        /// </summary>
        private CachingMotionEvaluator<double[]> m_evaluator;

        #endregion


        // Constructor
   public CachingJplDEFileEvaluator(JplDEFileEvaluator evaluator)
        {
            // The wrapped evaluator is held only inside the cache; this class keeps no direct
            // reference to it.
            m_evaluator = new CachingMotionEvaluator<double[]>(evaluator);
        }

      private CachingJplDEFileEvaluator(CachingJplDEFileEvaluator existingInstance, CopyContext context)
         : base(existingInstance, context)
        {
            // The copy starts by sharing the source's cache. The next call then swaps in whatever
            // the context maps that cache to, so a hierarchical copy can substitute its own copied
            // cache.
            m_evaluator = existingInstance.m_evaluator;
            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// The constructor above calls this, and so can other code that copies a tree of
        /// evaluators. It only rebinds m_evaluator.
        /// </summary>
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluator = context.UpdateReference(m_evaluator);
        }

        #region Availability

        /// <inheritdoc/>
        public override bool IsAvailable(JulianDate date)
        {
            return m_evaluator.IsAvailable(date);
        }

        /// <inheritdoc/>
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
        }

        #endregion

        #region Evaluation

        /// <inheritdoc/>
        public override Motion<double[]> Evaluate(JulianDate x, int order)
        {
            return m_evaluator.Evaluate(x, order);
        }

        /// <inheritdoc/>
        public override double[] Evaluate(JulianDate date)
        {
            return m_evaluator.Evaluate(date);
        }

        /// <inheritdoc/>
        public override JulianDate GetNextSampleSuggestion(JulianDate x)
        {
            return m_evaluator.GetNextSampleSuggestion(x);
        }
        #endregion

        // Evaluator overrides

        /// <inheritdoc/>
        public override IEvaluator GetCachingWrapper()
        {
            // Already caching, so it returns itself rather than stacking a second cache layer on
            // top.
            return this;
        }

        /// <inheritdoc/>
        public override bool IsThreadSafe
        {
            get { return m_evaluator.IsThreadSafe; }
        }

        /// <inheritdoc/>
        public override bool IsTimeVarying
        {
            get { return m_evaluator.IsTimeVarying; }
        }

        #region Copying

        /// <summary>
        /// Duplicates the current instance.
        /// </summary>
        /// <param name="context">
        /// Tracks the replacement of ancestor objects as part of a hierarchical copy operation
        /// of which this instance is a child.
        /// </param>
        /// <returns>A copy of the current instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new CachingJplDEFileEvaluator(this, context);
        }

        #endregion

        #region Disposal

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The null check skips disposal when no cache was ever assigned.
            if (disposing && m_evaluator != null)
            {
                m_evaluator.Dispose();
            }
        }

        #endregion

        #region ICachingEvaluator Implementation

        /// <inheritdoc/>
        public void ClearCache()
        {
            // Only the cached results are dropped; the wrapped evaluator stays and is reused on
            // the next evaluation.
            m_evaluator.ClearCache();
        }

        #endregion
    }
}
