using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// An evaluator of <see cref="SensorProjection">SensorProjections</see>.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    /// <seealso cref="SensorProjection" />
    /// <seealso cref="CachingEvaluator{TOutput}" />
    /// <seealso cref="Evaluator{TOutput}" />
    public abstract class SensorProjectionEvaluator : Evaluator<SensorProjection>
    {
        /// <summary>
        ///   Initializes a new instance of the SensorProjectionEvaluator class.
        /// </summary>
        protected SensorProjectionEvaluator()
        {
        }

        /// <summary>
        ///   Initializes a new instance of the SensorProjectionEvaluator class,
        ///   copying the state of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">
        ///   The copy context providing access to potentially already copied objects to which
        ///   references need to be updated.
        /// </param>
        protected SensorProjectionEvaluator(SensorProjectionEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }
    }

    /// <summary>
    /// A wrapper for a SensorProjectionEvaluator which caches the result.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    internal sealed class CachingSensorProjectionEvaluator : SensorProjectionEvaluator, ICachingEvaluator
    {
        /// <summary>
        /// Every member delegates to this wrapped caching evaluator, so thread safety, time
        /// variance and availability are exactly those of the cache.
        /// </summary>
        private CachingEvaluator<SensorProjection> m_evaluator;

        /// <summary>
        /// Gets a <see langword="bool"/> indicating if this instance of the evaluator is thread safe. If this property returns
        /// <see langword="true"/> all members of the evaluator can be accessed concurrently. Non-default constructed
        /// Evaluators can be inherently thread safe, but frequently will have flags set such which makes them non-thread-safe.
        /// For this reason, direct construction of Evaluators is inadvisable unless the state going into the constructor is fully understood.
        /// </summary>
        public override bool IsThreadSafe
        {
            get { return m_evaluator.IsThreadSafe; }
        }

        /// <summary>
        /// Gets a <see langword="bool"/> indicating if this instance of the evaluator is time varying. If this property returns
        /// <see langword="false"/> calling Evaluate(date) with identical dates is guaranteed to return identical results for
        /// all times. <see langword="True"/> is always a valid return value for this property, but in some circumstances returning <see langword="false"/> can result
        /// in substantial performance gains.
        /// </summary>
        public override bool IsTimeVarying
        {
            get { return m_evaluator.IsTimeVarying; }
        }

        /// <summary>
        ///  Initializes a new instance of the CachingSensorProjectionEvaluator class.
        /// </summary>
        /// <param name="evaluator">The original evaluator which should be wrapped in a caching evaluator.</param>
        public CachingSensorProjectionEvaluator(SensorProjectionEvaluator evaluator)
        {
            // The passed evaluator is not stored directly; it is wrapped so repeated evaluations
            // at the same date can reuse the cached value.
            m_evaluator = new CachingEvaluator<SensorProjection>(evaluator);
        }

        /// <summary>
        /// Copy constructor for a new instance.
        /// </summary>
        /// <param name="existingInstance">The object being copied.</param>
        /// <param name="context">
        ///   The copy context providing access to potentially already copied objects to which
        ///   references need to be updated.
        /// </param>
        private CachingSensorProjectionEvaluator(CachingSensorProjectionEvaluator existingInstance, CopyContext context)
        {
            // The mapping must be registered before references are updated, so that a cycle
            // leading back to this instance resolves to the copy instead of recursing.
            context.AddObjectMapping(existingInstance, this);
            // Starts from the original's inner evaluator; the next call swaps it for its copy if
            // the context has one, otherwise the copy shares the original's cache.
            m_evaluator = existingInstance.m_evaluator;
            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        ///   Updates all references to other evaluators to their copies, 
        ///   or the originals if a corresponding copy is not found in the context.
        /// </summary>
        /// <param name="context">The context for the copy operation.</param>
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            // Replaces the inner evaluator with its copy from the context, or keeps the original
            // when no copy is mapped.
            m_evaluator = context.UpdateReference(m_evaluator);
        }

        /// <summary>
        ///  Evaluates the wrapped evaluator, using the cached result where possible.
        /// </summary>
        /// <param name="date">
        ///  The date at which to evaluate.
        /// </param>
        /// <returns>Value at the indicated date.</returns>
        public override SensorProjection Evaluate(JulianDate date)
        {
            return m_evaluator.Evaluate(date);
        }

        /// <summary>
        /// Returns this instance, because it is already a caching evaluator.
        /// </summary>
        /// <returns>
        /// This instance.
        /// </returns>
        public override IEvaluator GetCachingWrapper()
        {
            // Returning this prevents a second caching layer from being wrapped around an
            // evaluator that already caches.
            return this;
        }

        /// <summary>
        ///  Evaluates if the object is available for a date.
        /// </summary>
        /// <param name="date">
        ///  The date being queried for object availability.
        /// </param>
        /// <returns>True if available at the indicated date, false if otherwise.</returns>
        public override bool IsAvailable(JulianDate date)
        {
            return m_evaluator.IsAvailable(date);
        }

        /// <summary>
        ///  Returns the intervals on which the object is available for the given interval.
        /// </summary>
        /// <param name="consideredIntervals">
        ///  The desired intervals.
        /// </param>
        /// <returns>The intervals in which the object is available.</returns>
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
        }

        /// <summary>
        /// Creates a copy of the specified instance.
        /// </summary>
        /// <param name="context">
        ///  The context of the copy operation, containing the various object mappings
        ///  of the source objects to the copies.
        /// </param>
        /// <returns>A copy of the specified instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new CachingSensorProjectionEvaluator(this, context);
        }

        /// <summary>
        /// Clears the cached result.
        /// </summary>
        public void ClearCache()
        {
            // Discards the cached projection so the next Evaluate recomputes it from the wrapped
            // evaluator.
            m_evaluator.ClearCache();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">
        /// Set to true to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing this wrapper also disposes the inner caching evaluator; after that,
                // neither should be evaluated.
                m_evaluator.Dispose();
            }
        }
    }
}
