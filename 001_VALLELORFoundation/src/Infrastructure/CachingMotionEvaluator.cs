using System;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// An evaluator wrapper that replaces the underlying evaluator with a caching layer
    /// for thread-safety and optimization purposes.
    /// </summary>
    /// <typeparam name="T">The underlying type of coordinate data.</typeparam>
    public sealed class CachingMotionEvaluator<T> : MotionEvaluator<T>, ICachingEvaluator
    {
        #region Fields

        private MotionEvaluator<T> m_evaluator;

        private JulianDate m_lastDate;
        private Motion<T> m_lastMotion;
        private int m_lastOrder;
        private T m_lastValue;
        /// <summary>
        /// m_lastType says which cached field is valid for m_lastDate: m_lastMotion when Motion,
        /// m_lastValue when Value. m_lastOrder has meaning only when Motion.
        /// </summary>
        private LastType m_lastType;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CachingMotionEvaluator{T}"/> class.
        /// </summary>
        /// <param name="evaluator">The wrapped evaluator for this instance.</param>
        public CachingMotionEvaluator(MotionEvaluator<T> evaluator)
        {
            m_evaluator = evaluator;
        }

        #endregion

        #region DeepCopy
        // Create a deep copy of an existing instance.
        private CachingMotionEvaluator(CachingMotionEvaluator<T> existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Only the wrapped evaluator is carried over. The cache fields stay at their defaults,
            // so the copy starts with LastType.None and an empty cache.
            m_evaluator = existingInstance.m_evaluator;
            UpdateEvaluatorReferences(context);
        }
        #endregion

        #region IAvailability Methods

        /// <summary>
        /// Determines if a given date has a known value.  For a date to be available it must
        /// not exceed the upper or lower date limits, and must not fall within a range of dates
        /// for which no sample is present.
        /// </summary>
        /// <param name="date">The date to check for availability.</param>
        /// <returns>Boolean value indicating if the date is available.</returns>
        public override bool IsAvailable(JulianDate date)
        {
            return m_evaluator.IsAvailable(date);
        }

        /// <summary>
        /// Gets the intervals available for evaluation.  Gets intersection of the consideredInterv
        /// als and the available intervals of the evaluator.  
        /// </summary>
        /// <param name="consideredIntervals">The intervals to consider for evaluation.  The returned intervals are the subintervals
        /// of the consideredIntervals in which evaluation results can be supplied.</param>
        /// <returns>TimeInterval in which the corresponds to the epoch interval
        /// for which information currently can be supplied.</returns>
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
        }

        #endregion

        /// <summary>
        /// Updates the evaluators found within this evaluator.
        /// </summary>
        /// <param name="context">The CopyContext to use to clone the dependent evaluators.</param>
        /// <remarks>This method, unlike normal Updating of references, is not thread-safe.</remarks>
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluator = context.UpdateReference(m_evaluator);
        }

        /// <summary>
        /// Computes evaluation of a quantity at a given date.
        /// </summary>
        /// <param name="x">The desired date of the evaluation.</param>
        /// <param name="order">The maximum order of derivative to compute.  All orders less than or equal to this value will be present in the Motion object.</param>
        /// <returns>The position, velocity and acceleration in the observed axes.</returns>
        public override Motion<T> Evaluate(JulianDate x, int order)
        {
            // If date's match, then see if there is something already cached that we can return.
            if (x.IsIdentical(m_lastDate))
            {
                // A cached motion of higher order also serves a lower request. For example, cached
                // order 2 answers a request for order 1 by returning the order-2 motion with its
                // extra derivative.
                if (m_lastType == LastType.Motion && m_lastOrder >= order)
                {
                    return m_lastMotion;
                }

                // A cached plain value can stand in only for an order-0 request. It is promoted to
                // a one-element motion, so later order-0 motion requests at this date need no
                // re-evaluation.
                if (m_lastType == LastType.Value && order == 0)
                {
                    m_lastMotion = new Motion<T>(new T[] { m_lastValue });
                    m_lastOrder = 0;
                    m_lastType = LastType.Motion;

                    return m_lastMotion;
                }
            }

            // evaluate, cash, and return.
            m_lastMotion = m_evaluator.Evaluate(x, order);
            m_lastDate = x;
            // Records the requested order; later hits at this date compare against it.
            m_lastOrder = order;
            m_lastType = LastType.Motion;

            return m_lastMotion;            
        }

        /// <summary>
        /// Computes the evaluation of a quantity at a specific date.
        /// </summary>
        /// <param name="date">The desired date of the evaluation.</param>
        /// <returns>The value of the quantity at the given date.</returns>
        public override T Evaluate(JulianDate date)
        {
            // If date's match, then see if there is something already cached that we can return.
            if (date.IsIdentical(m_lastDate))
            {
                if (m_lastType == LastType.Value)
                {
                    return m_lastValue;
                }

                if (m_lastType == LastType.Motion)
                {
                    return m_lastMotion.Value;
                }
            }
                // try and evaluate the last motion at this date if its available.
            else if (m_lastType == LastType.Motion)
            {
                // On a new date while a motion is cached, the full motion is re-evaluated at the
                // same order rather than only the value. The cache kind stays Motion, so a
                // following Evaluate(date, order) at this date with order up to m_lastOrder needs
                // no new evaluation. m_lastOrder is left unchanged.
                m_lastMotion = m_evaluator.Evaluate(date, m_lastOrder);
                m_lastDate = date;
                m_lastType = LastType.Motion;

                return m_lastMotion.Value;
            }

            // If nothing was found, then just evaluate it and cache it.
            m_lastValue = m_evaluator.Evaluate(date);
            m_lastDate = date;
            m_lastType = LastType.Value;

            return m_lastValue;
        }

        /// <summary>
        /// Gets the caching wrapper around this instance so that this instance is thread-safe for querying.
        /// Calling this method may potentially be expensive, but is guaranteed to only happen once per group.
        /// </summary>
        /// <returns>
        /// A caching evaluator that will return the same instance on every subsequent call.
        /// </returns>
        public override IEvaluator GetCachingWrapper()
        {
            // Already a caching wrapper, so it returns itself rather than wrapping a second time.
            return this;
        }

        /// <summary>
        /// Returns the next suggested sample point after the given date.
        /// </summary>
        /// <param name="x">The date to use as a basis for finding the suggestion.</param>
        /// <returns>The date closest to the specified “x” that this DataProvider thinks would make a good sample point.</returns>
        public override JulianDate GetNextSampleSuggestion(JulianDate x)
        {
            return m_evaluator.GetNextSampleSuggestion(x);
        }

        /// <summary>
        /// Always returns false, meaning that CachingEvaluator is never thread-safe.
        /// </summary>
        public override bool IsThreadSafe
        {
            get
            {
                // Always false, so a copy context such as CopyForAnotherThread that treats this as
                // thread-aware clones it. Each thread then gets a separate cache.
                return false;
            }
        }

        /// <summary>
        /// Determines if this evaluator ever changes with time.
        /// </summary>
        public override bool IsTimeVarying
        {
            get { return m_evaluator.IsTimeVarying; }
        }

        /// <summary>
        /// Creates a duplicate of this instance.
        /// </summary>
        /// <param name="context">A context object that indicates how copying should be done.
        /// Warning: Not all object copying will work properly with every possible CopyContext. 
        /// Please see the documentation for the various CopyContext objects, such as CopyForAnotherThread.
        /// </param>
        /// <returns>A copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new CachingMotionEvaluator<T>(this, context);
        }
        
        /// <summary>
        /// Clears memory that is cached by the evaluator.
        /// </summary>
        public void ClearCache()
        {
            m_lastDate = new JulianDate();
            // With LastType.None, neither Evaluate overload can return cached data, whatever
            // m_lastDate holds. m_lastMotion keeps its reference until overwritten.
            m_lastType = LastType.None;
        }

        /// <summary>
        /// Allows the object to attempt to free resources and perform other cleanup operations before the object 
        /// is reclaimed by garbage collection. This method does not do anything.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }

        #region Nested Types

        /// <summary>
        /// Indicates what type of result is cached.
        /// </summary>
        private enum LastType
        {
            /// <summary>
            /// None is first, so a freshly constructed or copied instance reads None.
            /// </summary>
            None,
            Motion,
            Value,
        }

        #endregion
    }
}
