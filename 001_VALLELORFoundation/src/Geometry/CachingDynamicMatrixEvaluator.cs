/*
 * Wraps a dynamic matrix evaluator in a CachingMotionEvaluator so repeated evaluations go through
 * the cache, while reporting the wrapped evaluator's row and column dimensions. Every evaluation,
 * availability and sampling query is forwarded to that caching wrapper; ClearCache and Dispose act
 * on it too. Copies take over the wrapper and then map it through the copy context.
 */
namespace VALLELOR.Foundation.Geometry
{
    using System;
    using VALLELOR.Foundation.Coordinates;
    using VALLELOR.Foundation.Infrastructure;
    using VALLELOR.Foundation.Time;

    /// <summary>
    /// This DynamicMatrixEvaluator caches the results of its inner matrix evaluator.
    /// </summary>
    sealed class CachingDynamicMatrixEvaluator : DynamicMatrixEvaluator, ICachingEvaluator
    {
        /// <summary>
        /// The caching wrapper around the matrix evaluator given to the constructor; it is the only
        /// field and the target of every forwarded call.
        /// </summary>
        CachingMotionEvaluator<Matrix> m_evaluator;

        /// <summary>
        /// Initializes a new instance of the <see cref="CachingDynamicMatrixEvaluator"/> class,
        /// with the dimensions of the evaluator it wraps.
        /// </summary>
        public CachingDynamicMatrixEvaluator(DynamicMatrixEvaluator evaluator)
            : base(evaluator.RowDimension, evaluator.ColumnDimension)
        {
            m_evaluator = new CachingMotionEvaluator<Matrix>(evaluator);
        }

        CachingDynamicMatrixEvaluator(CachingDynamicMatrixEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_evaluator = existingInstance.m_evaluator;
            // Remaps the wrapper taken over from the existing instance through the copy context,
            // the same step a later UpdateEvaluatorReferences call performs.
            UpdateEvaluatorReferences(context);
        }

        /// <inheritdoc />
        public override Boolean IsThreadSafe
        {
            // A cache is shared state, so it is never thread safe.
            get { return false; }
        }

        /// <inheritdoc />
        public override Boolean IsTimeVarying
        {
            get { return m_evaluator.IsTimeVarying; }
        }

        /// <inheritdoc />
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluator = context.UpdateReference(m_evaluator);
        }

        /// <inheritdoc />
        public override Boolean IsAvailable(JulianDate date)
        {
            return m_evaluator.IsAvailable(date);
        }

        /// <inheritdoc />
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
        }

        /// <inheritdoc />
        public override Motion<Matrix> Evaluate(JulianDate x, Int32 order)
        {
            return m_evaluator.Evaluate(x, order);
        }

        /// <inheritdoc />
        public override Matrix Evaluate(JulianDate date)
        {
            return m_evaluator.Evaluate(date);
        }

        /// <inheritdoc />
        [CSToJavaExclude("Excluded because IEvaluator<Motion<T>> interface is excluded from MotionEvaluator<T>.")]
        protected override Motion<Matrix> EvaluateMotionWithoutOrder(JulianDate date)
        {
            // Cast to the interface so the call reaches the Evaluate that returns a Motion; the
            // class's own Evaluate(date) returns a plain Matrix.
            return ((IEvaluator<Motion<Matrix>>)m_evaluator).Evaluate(date);
        }

        /// <inheritdoc />
        public override JulianDate GetNextSampleSuggestion(JulianDate x)
        {
            // Forwarded so callers sample at the dates the wrapped evaluation suggests.
            return m_evaluator.GetNextSampleSuggestion(x);
        }

        /// <inheritdoc />
        public override IEvaluator GetCachingWrapper()
        {
            // Already caching, so it is not wrapped again.
            return this;
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new CachingDynamicMatrixEvaluator(this, context);
        }

        /// <inheritdoc />
        protected override void Dispose(Boolean disposing)
        {
            // Disposes only on an explicit dispose and only when a wrapper exists; finalization
            // leaves it alone.
            if (disposing && m_evaluator != null)
            {
                m_evaluator.Dispose();
            }
        }

        /// <inheritdoc />
        public void ClearCache()
        {
            // Forwards to the caching wrapper, which holds all cached results of this evaluator.
            m_evaluator.ClearCache();
        }
    }
}
