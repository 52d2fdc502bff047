/*
 * Wraps an access constraint evaluator so that values, availability and sampling suggestions are
 * served through a CachingMotionEvaluator<double> built around it. IsSatisfied bypasses the cache
 * and goes straight to the wrapped evaluator. Because of the cache, instances report themselves as
 * not thread safe, and ClearCache discards the stored values.
 */
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    internal sealed class CachingAccessConstraintEvaluator : AccessConstraintEvaluator, ICachingEvaluator
    {
        private AccessConstraintEvaluator m_evaluator;
        private CachingMotionEvaluator<double> m_caching;

        public override bool IsThreadSafe
        {
            get
            {
                // This evaluator is not thread safe because of the cache behavior.
                return false;
            }
        }

        public override bool IsTimeVarying
        {
            get
            {
                return m_caching.IsTimeVarying;
            }
        }

        public CachingAccessConstraintEvaluator(AccessConstraintEvaluator evaluator)
            : base()
        {
            m_evaluator = evaluator;
            // The cache and the wrapped evaluator refer to the same underlying evaluator.
            m_caching = new CachingMotionEvaluator<double>(evaluator);
        }

        private CachingAccessConstraintEvaluator(CachingAccessConstraintEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // References are copied first and then remapped through the copy context. The clone
            // shares the cache unless the context maps it to a copy.
            m_evaluator = existingInstance.m_evaluator;
            m_caching = existingInstance.m_caching;

            UpdateEvaluatorReferences(context);
        }

        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluator = context.UpdateReference(m_evaluator);
            m_caching = context.UpdateReference(m_caching);
        }

        // Methods pass on all queries to the wrapped evaluators

        public override bool IsAvailable(JulianDate date)
        {
            return m_caching.IsAvailable(date);
        }

        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return m_caching.GetAvailabilityIntervals(consideredIntervals);
        }

        public override Motion<double> Evaluate(JulianDate x, int order)
        {
            return m_caching.Evaluate(x, order);
        }

        public override double Evaluate(JulianDate date)
        {
            return m_caching.Evaluate(date);
        }

        public override object Clone(CopyContext context)
        {
            return new CachingAccessConstraintEvaluator(this, context);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_caching != null)
                {
                    m_caching.Dispose();
                }
            }
        }

        // This method returns this instead of passing through -- this is to make sure clients 
        // don't accidentally pass the wrapped instances around.

        public override IEvaluator GetCachingWrapper()
        {
            return this;
        }

        public override JulianDate GetNextSampleSuggestion(JulianDate x)
        {
            return m_caching.GetNextSampleSuggestion(x);
        }

        public override bool IsSatisfied(JulianDate date)
        {
            // Unlike the other queries, this one is not served from the cache.
            return m_evaluator.IsSatisfied(date);
        }

        // ICachingEvaluator required methods

        public void ClearCache()
        {
            m_caching.ClearCache();
        }
    }
}
