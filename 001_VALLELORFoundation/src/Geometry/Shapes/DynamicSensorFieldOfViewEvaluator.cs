using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// A *Evaluator that evaluates an instance of <see cref="SensorFieldOfView"/>.
    /// </summary>
    public abstract class DynamicSensorFieldOfViewEvaluator : Evaluator<SensorFieldOfView>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicSensorFieldOfViewEvaluator"/> class.
        /// </summary>
        protected DynamicSensorFieldOfViewEvaluator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicSensorFieldOfViewEvaluator"/> class
        /// as a Clone of another instance.
        /// </summary>
        /// <param name="existingInstance">
        /// An existing instance to copy.
        /// </param>
        /// <param name="context">The context.</param>
        protected DynamicSensorFieldOfViewEvaluator(DynamicSensorFieldOfViewEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        /// <summary>
        /// Returns a general use caching wrapper for this evaluator.
        /// </summary>
        public override IEvaluator GetCachingWrapper()
        {
            // Every call builds a new wrapper around this evaluator.
            return new CachingDynamicSensorFieldOfViewEvaluator(this);
        }
    }

    internal sealed class CachingDynamicSensorFieldOfViewEvaluator : DynamicSensorFieldOfViewEvaluator
    {
        private CachingEvaluator<SensorFieldOfView> m_evaluator;

        /// <summary>
        /// Gets a value indicating whether this instance is thread safe.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is thread safe; otherwise, <c>false</c>.
        /// </value>
        public override bool IsThreadSafe
        {
            // Always reported as not thread safe, whatever the wrapped evaluator reports, since
            // the cache is shared by callers.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is time varying.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is time varying; otherwise, <c>false</c>.
        /// </value>
        public override bool IsTimeVarying
        {
            get { return m_evaluator.IsTimeVarying; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CachingDynamicSensorFieldOfViewEvaluator"/> class.
        /// </summary>
        /// <param name="evaluator">The evaluator.</param>
        public CachingDynamicSensorFieldOfViewEvaluator(DynamicSensorFieldOfViewEvaluator evaluator)
        {
            // The cache takes the wrapped evaluator; availability, evaluation and time variation
            // are all answered through it.
            m_evaluator = new CachingEvaluator<SensorFieldOfView>(evaluator);
        }

        private CachingDynamicSensorFieldOfViewEvaluator(CachingDynamicSensorFieldOfViewEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Shares the cache reference first and then remaps it through the context, so a copy
            // made inside a larger copy uses the copied cache.
            m_evaluator = existingInstance.m_evaluator;
            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Updates the evaluator references.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluator = context.UpdateReference(m_evaluator);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is available.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>
        /// <c>true</c> if this instance is available; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsAvailable(JulianDate date)
        {
            return m_evaluator.IsAvailable(date);
        }

        /// <summary>
        /// Gets the availability intervals.
        /// </summary>
        /// <param name="consideredIntervals">The considered intervals.</param>
        /// <returns>
        /// The available intervals.
        /// </returns>
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
        }

        /// <summary>
        /// Evaluates the specified instance at the provided date.
        /// </summary>
        /// <param name="x">The date to evaluate.</param>
        /// <returns>
        /// The value on the instance.  Null if not available on this date.
        /// </returns>
        public override SensorFieldOfView Evaluate(JulianDate x)
        {
            return m_evaluator.Evaluate(x);
        }

        /// <summary>
        /// Gets the caching wrapper.
        /// </summary>
        public override IEvaluator GetCachingWrapper()
        {
            // Already a caching wrapper, so it returns itself instead of nesting a second cache.
            return this;
        }

        public override object Clone(CopyContext context)
        {
            return new CachingDynamicSensorFieldOfViewEvaluator(this, context);
        }

        protected override void Dispose(bool disposing)
        {
            // Null is tolerated here because the copy constructor takes the field as it stands.
            if (disposing && m_evaluator != null)
            {
                m_evaluator.Dispose();
            }
        }

        /// <summary>
        /// Discards the values held by the cache.
        /// </summary>
        public void ClearCache()
        {
            m_evaluator.ClearCache();
        }
    }
}
