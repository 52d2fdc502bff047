/*
 * Wraps a scalar evaluator so that values, and their derivatives up to a requested order, are
 * served by a CachingMotionEvaluator<Double> built over it. Every query on this class goes to that
 * single caching evaluator. No separate reference to the wrapped scalar evaluator is kept. Copies
 * remap the one caching field through the copy context, and ClearCache empties its stored results.
 */
namespace VALLELOR.Foundation.Geometry
{
    using System;
    using VALLELOR.Foundation.Infrastructure;
    using VALLELOR.Foundation.Time;
    using VALLELOR.Foundation.Coordinates;

    /// <summary>
    /// This ScalarEvaluator caches the results of its inner scalars Evaluator.
    /// </summary>
    sealed class CachingScalarEvaluator : ScalarEvaluator, ICachingEvaluator
    {
        #region CachingScalarEvaluator Properties
        /// <inheritdoc />
        public override Boolean IsThreadSafe
        {
            // Fixed at false, even when the wrapped scalar evaluator reports otherwise.
            get { return false; }
        }

        /// <summary>
        /// For caching objects, this reflects is time vary matches the time vary status of the inner scalars's evaluator.
        /// </summary>
        public override Boolean IsTimeVarying
        {
            get { return m_evaluator.IsTimeVarying; }
        }
        #endregion

        #region CachingScalarEvaluator Fields
        /// <summary>
        /// The only state; it holds the wrapped scalar evaluator, so cloning, disposing and
        /// clearing all act through this one field.
        /// </summary>
        CachingMotionEvaluator<Double> m_evaluator;
        #endregion
        
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CachingScalarEvaluator"/> class.
        /// </summary>
        /// <param name="evaluator">The evaluator.</param>
        public CachingScalarEvaluator(ScalarEvaluator evaluator)
        {
            // The caller's evaluator is passed straight into the caching evaluator and is not
            // stored anywhere else on this object.
            m_evaluator = new CachingMotionEvaluator<Double>(evaluator);
        }
        
        CachingScalarEvaluator(CachingScalarEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The field is copied first so that UpdateEvaluatorReferences has a reference to map.
            // Without a mapping in the context, both copies use the same cache.
            m_evaluator = existingInstance.m_evaluator;

            UpdateEvaluatorReferences(context);
        }

        #endregion

        #region CachingScalarEvaluator Methods
        /// <inheritdoc />
        public override void UpdateEvaluatorReferences(CopyContext context)
        {            
            m_evaluator = context.UpdateReference(m_evaluator);
        }
        #endregion

        #region ScalarEvaluator Methods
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
        public override Motion<Double> Evaluate(JulianDate x, Int32 order)
        {
            return m_evaluator.Evaluate(x, order);
        }

        /// <inheritdoc />
        public override Double Evaluate(JulianDate date)
        {
            return m_evaluator.Evaluate(date);
        }

        /// <inheritdoc />
        [CSToJavaExclude("Excluded because IEvaluator<Motion<T>> interface is excluded from MotionEvaluator<T>.")]
        protected override Motion<Double> EvaluateMotionWithoutOrder(JulianDate date)
        {
            return ((IEvaluator<Motion<Double>>)m_evaluator).Evaluate(date);
        }

        /// <inheritdoc />
        public override JulianDate GetNextSampleSuggestion(JulianDate x)
        {
            return m_evaluator.GetNextSampleSuggestion(x);
        }
        #endregion

        #region ICachingEvaluator Methods
        /// <inheritdoc />
        public override IEvaluator GetCachingWrapper()
        {
            // Already a caching wrapper, so the same instance is handed back.
            return this;
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new CachingScalarEvaluator(this, context);
        }

        /// <inheritdoc />        
        protected override void Dispose(Boolean disposing)
        {
            // Only an explicit dispose with a non-null caching evaluator releases it.
            if (disposing && m_evaluator != null)
            {
                m_evaluator.Dispose();
            }
        }

        /// <inheritdoc />
        public void ClearCache()
        {
            // Empties the cached values held by the caching evaluator.
            m_evaluator.ClearCache();
        }
        #endregion
    }
}
