using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Represents an evaluator that caches its most-recent evaluation.  This evaluator can
    /// be useful if a computation is large and costly, and the result is used multiple times.
    /// </summary>
    /// <remarks>
    /// This evaluator is not suitable for multiple threads as it is not thread safe, but
    /// is provided as a convenience in single-threaded scenarios.
    /// </remarks>
    public sealed class CachingEvaluator<T> : Evaluator<T>, ICachingEvaluator
    {
        /// <summary>
        /// The wrapped evaluator. This instance owns it and disposes it in Dispose.
        /// </summary>
        private IEvaluator<T> m_evaluator;
        /// <summary>
        /// Null before the first evaluation and after ClearCache. m_lastValue is only used while
        /// this holds a date.
        /// </summary>
        private JulianDate? m_lastDate;
        private T m_lastValue;

        /// <summary>
        /// Gets whether or not it is safe to use this instance if more than one thread may be using it
        /// at the same time.
        /// </summary>
        public override bool IsThreadSafe
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the data this evaluator returns is constant in time.
        /// </summary>
        public override bool IsTimeVarying
        {
            get
            {
                IIsTimeVarying timeVarying = m_evaluator as IIsTimeVarying;
                // An evaluator that does not implement IIsTimeVarying is treated as time varying,
                // so its cached result is never taken to be constant.
                return (timeVarying == null || timeVarying.IsTimeVarying);
            }
        }

        /// <summary>
        /// Primary constructor.
        /// </summary>
        /// <param name="evaluator">The evaluator to cache evaluations for.</param>
        public CachingEvaluator(IEvaluator<T> evaluator)
        {
            m_evaluator = evaluator;
        }

        /// <summary>
        /// The copy starts with an empty cache, so its first Evaluate always calls the wrapped
        /// evaluator. The mapping is registered before references are updated, so any path that
        /// leads back to this instance resolves to the copy.
        /// </summary>
        private CachingEvaluator(CachingEvaluator<T> existingInstance, CopyContext context)
        {
            context.AddObjectMapping(existingInstance, this);

            m_evaluator = existingInstance.m_evaluator;

            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Return the value of the evaluator. For acceptable perfomance this function <b>must not</b> 
        /// create a new object each time the same value is evaluated. Assignment to the result is 
        /// acceptable and common.
        /// </summary>
        /// <param name="date">Date at which to evaluate the value.</param>
        public override T Evaluate(JulianDate date)
        {
            // Only one date is cached, and a hit requires an identical date. Alternating between
            // two dates therefore evaluates on every call.
            if (m_lastDate == null || !date.IsIdentical(m_lastDate.Value))
            {
                // The value is assigned before the date. If Evaluate throws, the old date and
                // value stay paired.
                m_lastValue = m_evaluator.Evaluate(date);
                m_lastDate = date;
            }
            return m_lastValue;
        }

        /// <summary>
        /// This method must update all references to child evaluators as part of a Clone call.
        /// </summary>
        /// <param name="context">The context being used to copy.</param>
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluator = context.UpdateReference(m_evaluator);
        }

        /// <summary>
        /// Returns an evaluator of the same type as this evaluator that caches evaluation results.
        /// If this evaluator already caches evaluation results, this same instance will be returned.
        /// </summary>
        public override IEvaluator GetCachingWrapper()
        {
            // Wrapping a second time would only add another single-date cache on top of this one.
            return this;
        }

        #region IPeriod members

        /// <summary>
        /// Gets whether or not this instance is known to still be able to return
        /// valid data at a given date.
        /// </summary>
        /// <param name="date">The date to check.</param>
        public override bool IsAvailable(JulianDate date)
        {
            return m_evaluator.IsAvailable(date);
        }

        /// <summary>
        /// Gets the time intervals, which when intersected with the considered intervals, represent
        /// when this availability instance will return valid data.
        /// </summary>
        /// <param name="consideredIntervals">The intervals that are under consideration.</param>
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
        }

        #endregion

        /// <summary>
        /// Creates a new instance that is an exact copy of this instance.
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new CachingEvaluator<T>(this, context);
        }

        /// <summary>
        /// Releases resources held by this instance.  When this method is overridden it must call the
        /// base class' method as well.
        /// </summary>
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_evaluator.Dispose();
            }
        }

        /// <summary>
        /// Clears the cache so that the next evaluation will always return the result of evaluating.
        /// </summary>
        public void ClearCache()
        {
            // Only the date is cleared. The old value stays referenced until the next evaluation
            // overwrites it.
            m_lastDate = null;
        }
    }
}
