using System;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Two-type counterpart of CachingMotionEvaluator&lt;T&gt;. It remembers the last result of the
    /// wrapped motion evaluator, so repeated queries at one date skip re-evaluation. It holds
    /// mutable cache state and reports itself not thread-safe.
    /// </summary>
    internal sealed class CachingMotionEvaluator<T, TDerivative>: MotionEvaluator<T, TDerivative>, ICachingEvaluator
    {
        #region Fields

        private MotionEvaluator<T, TDerivative> m_evaluator;

        private JulianDate m_lastDate;
        private Motion<T, TDerivative> m_lastMotion;
        private int m_lastOrder;
        private T m_lastValue;
        /// <summary>
        /// m_lastType selects the valid cache field for m_lastDate: m_lastMotion for Motion,
        /// m_lastValue for Value. m_lastOrder is read only with Motion.
        /// </summary>
        private LastType m_lastType;

        #endregion

        #region Constructors
        public CachingMotionEvaluator(MotionEvaluator<T, TDerivative> evaluator)
        {
            m_evaluator = evaluator;
        }
        #endregion
        #region DeepCopy
        // Create a deep copy of an existing instance.
        private CachingMotionEvaluator(CachingMotionEvaluator<T, TDerivative> existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The cache fields are not copied. The new instance begins with LastType.None and
            // evaluates afresh on first use.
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
        /// Evaluates the instance at a specific date in time.
        /// </summary>
        /// <param name="x">The date of the evaluation.</param>
        /// <param name="order">The maximum order of derivative to compute.  All orders less than or equal to this value will be present in the Motion object.</param>
        /// <returns>A motion object which contains an orientation, a derivative for the orientation, as well as all derivitives of the derivative up to the order of motion.</returns>        
        public override Motion<T, TDerivative> Evaluate(JulianDate x, int order)
        {
            // If date's match, then see if there is something already cached that we can return.
            if (x.IsIdentical(m_lastDate))
            {
                // A cached motion whose order is at least the one requested is returned as is,
                // including any higher derivatives it holds.
                if (m_lastType == LastType.Motion && m_lastOrder >= order)
                {
                    return m_lastMotion;
                }

                if (m_lastType == LastType.Value && order == 0)
                {
                    // For order 0 a cached value is enough. It becomes a motion with an empty
                    // derivative array, and the cache switches to Motion at order 0.
                    m_lastMotion = new Motion<T, TDerivative>(m_lastValue, new TDerivative[0]);
                    m_lastOrder = 0;
                    m_lastType = LastType.Motion;

                    return m_lastMotion;
                }
            }

            m_lastMotion = m_evaluator.Evaluate(x, order);
            m_lastDate = x;
            // Later hits at this date compare against this requested order.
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
                // Moving to a new date with a motion cached re-evaluates the full motion at
                // m_lastOrder. A following motion request of that order or less at this date is
                // then a cache hit. The stored order stays as it was.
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
            // Returns itself because it already caches; wrapping it again would add a second cache
            // layer.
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
                // Reported false so that a context such as CopyForAnotherThread, when it sees this
                // as thread-aware, clones it for each thread.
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
            return new CachingMotionEvaluator<T, TDerivative>(this, context);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the rotation data provider and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; 
        /// <see langword="false" /> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposing this wrapper with disposing set also disposes the wrapped evaluator.
            if (disposing && m_evaluator != null)
            {
                m_evaluator.Dispose();
            }
        }

        /// <summary>
        /// Clears memory that is cached by the evaluator.
        /// </summary>
        public void ClearCache()
        {
            m_lastDate = new JulianDate();
            // LastType.None keeps both Evaluate overloads from returning cached data, regardless
            // of the stored date.
            m_lastType = LastType.None;
        }

        #region Nested Types

        /// <summary>
        /// Indicates what type of result is cached.
        /// </summary>
        private enum LastType
        {
            /// <summary>
            /// None is the default value, so a new or copied instance starts with an empty cache.
            /// </summary>
            None,
            Motion,
            Value,
        }

        #endregion
    }
}
