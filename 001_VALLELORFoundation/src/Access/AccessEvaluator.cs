using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Evaluates an <see cref="AccessQuery"/>: whether access exists at a time, and over which
    /// intervals it exists.
    /// </summary>
    public abstract class AccessEvaluator : Evaluator<AccessClassification>
    {
        /// <summary>Initializes a new instance.</summary>
        protected AccessEvaluator()
        {
        }

        /// <summary>Initializes a copy of an existing instance.</summary>
        protected AccessEvaluator(AccessEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        /// <summary>
        /// Finds, within <paramref name="consideredIntervals"/>, the intervals over which access
        /// exists and those over which it cannot be determined.
        /// </summary>
        /// <returns>The intervals, or null when <paramref name="tracker"/> cancelled the calculation.</returns>
        public abstract AccessQueryResult Evaluate(TimeIntervalCollection consideredIntervals, ITrackCalculationProgress tracker);

        /// <summary>
        /// Evaluates access at <paramref name="date"/> as if every object involved had data there.
        /// </summary>
        public abstract AccessClassification EvaluateIgnoringAvailability(JulianDate date);

        /// <summary>Returns this evaluator: access results are not cached by value.</summary>
        public override IEvaluator GetCachingWrapper()
        {
            return this;
        }
    }

    /// <summary>
    /// Evaluates the negation of an access query that cannot be rewritten without a negation.
    /// </summary>
    internal sealed class AccessQueryNotEvaluator : AccessEvaluator
    {
        private AccessEvaluator m_evaluator;

        public AccessQueryNotEvaluator(EvaluatorGroup group, AccessQueryNot query, System.IServiceProvider timeObserver)
        {
            m_evaluator = query.InvertedQuery.GetEvaluator(timeObserver, group);
        }

        private AccessQueryNotEvaluator(AccessQueryNotEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_evaluator = existingInstance.m_evaluator;
            UpdateEvaluatorReferences(context);
        }

        public override bool IsThreadSafe
        {
            get { return m_evaluator.IsThreadSafe; }
        }

        public override bool IsTimeVarying
        {
            get { return m_evaluator.IsTimeVarying; }
        }

        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluator = context.UpdateReference(m_evaluator);
        }

        public override AccessQueryResult Evaluate(TimeIntervalCollection consideredIntervals, ITrackCalculationProgress tracker)
        {
            AccessQueryResult inner = m_evaluator.Evaluate(consideredIntervals, tracker);
            if (inner == null)
                return null;

            // Access exists wherever the inverted query is neither satisfied nor unknown.
            var satisfaction = new TimeIntervalCollection(consideredIntervals);
            satisfaction.Remove(inner.SatisfactionIntervals);
            satisfaction.Remove(inner.UnknownIntervals);
            return new AccessQueryResult(satisfaction, new TimeIntervalCollection(inner.UnknownIntervals));
        }

        public override AccessClassification Evaluate(JulianDate date)
        {
            return Invert(m_evaluator.Evaluate(date));
        }

        public override AccessClassification EvaluateIgnoringAvailability(JulianDate date)
        {
            return Invert(m_evaluator.EvaluateIgnoringAvailability(date));
        }

        private static AccessClassification Invert(AccessClassification classification)
        {
            switch (classification)
            {
                case AccessClassification.AccessExists:
                    return AccessClassification.NoAccess;
                case AccessClassification.NoAccess:
                    return AccessClassification.AccessExists;
                default:
                    return AccessClassification.AccessUnknown;
            }
        }

        public override bool IsAvailable(JulianDate date)
        {
            return m_evaluator.IsAvailable(date);
        }

        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
        }

        public override object Clone(CopyContext context)
        {
            return new AccessQueryNotEvaluator(this, context);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_evaluator.Dispose();
        }

        public override string ToString()
        {
            return "!" + m_evaluator;
        }
    }
}
