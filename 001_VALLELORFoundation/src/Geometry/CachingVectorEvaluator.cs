/*
 * Wraps a vector evaluator so its evaluations are cached, keeping both the original evaluator and
 * a CachingMotionEvaluator built around it. Evaluation, availability, sampling and time-check
 * queries go to the caching wrapper, while DefinedInIntervals is read from the original. Copies
 * take over both references and then map them through the copy context; ClearCache and Dispose act
 * on the wrapper.
 */
namespace VALLELOR.Foundation.Geometry
{
    using System;
    using VALLELOR.Foundation.Coordinates;
    using VALLELOR.Foundation.Infrastructure;
    using VALLELOR.Foundation.Time;

    /// <summary>
    /// This VectorEvaluator caches the results of its inner vector evaluator.
    /// </summary>
    sealed class CachingVectorEvaluator : VectorEvaluator, ICachingEvaluator
    {
        #region Inheritance
        /// <inheritdoc />
        public override TimeIntervalCollection<Axes> DefinedInIntervals
        {
            // The only use of the unwrapped evaluator; the axes the vector is defined in come from
            // it rather than from the cache.
            get { return m_vectorEvaluator.DefinedInIntervals; }
        }

        #endregion

        #region Thread Safety

        /// <inheritdoc />
        public override Boolean IsThreadSafe
        {
            // A caching evaluator is never reported as thread safe, whatever the wrapped evaluator
            // says.
            get { return false; }
        }

        /// <inheritdoc />
        public override Boolean IsTimeVarying
        {
            get { return m_evaluator.IsTimeVarying; }
        }

        #endregion

        #region Fields
        VectorEvaluator m_vectorEvaluator;
        /// <summary>
        /// Built in the constructor around the same evaluator as m_vectorEvaluator, so both
        /// describe one vector.
        /// </summary>
        CachingMotionEvaluator<Cartesian> m_evaluator;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CachingVectorEvaluator"/> class.
        /// </summary>
        /// <param name="evaluator">The evaluator.</param>
        public CachingVectorEvaluator(VectorEvaluator evaluator)
        {
            m_vectorEvaluator = evaluator;
            m_evaluator = new CachingMotionEvaluator<Cartesian>(evaluator);
        }

        CachingVectorEvaluator(CachingVectorEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_vectorEvaluator = existingInstance.m_vectorEvaluator;
            m_evaluator = existingInstance.m_evaluator;

            // Both references are mapped through the same copy context, so the copy's original and
            // cache are remapped together.
            UpdateEvaluatorReferences(context);
        }

        #endregion

        /// <inheritdoc />
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_vectorEvaluator = context.UpdateReference(m_vectorEvaluator);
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
        public override Motion<Cartesian> Evaluate(JulianDate x, Int32 order)
        {
            return m_evaluator.Evaluate(x, order);
        }

        /// <inheritdoc />
        public override Cartesian Evaluate(JulianDate date)
        {
            return m_evaluator.Evaluate(date);
        }

        /// <inheritdoc />
        [CSToJavaExclude("Excluded because IEvaluator<Motion<T>> interface is excluded from MotionEvaluator<T>.")]
        protected override Motion<Cartesian> EvaluateMotionWithoutOrder(JulianDate date)
        {
            // Cast to the interface so the call reaches the Evaluate that returns a Motion instead
            // of the class's Cartesian overload.
            return ((IEvaluator<Motion<Cartesian>>)m_evaluator).Evaluate(date);
        }

        /// <inheritdoc />
        public override JulianDate GetNextSampleSuggestion(JulianDate x)
        {
            return m_evaluator.GetNextSampleSuggestion(x);
        }

        /// <inheritdoc />
        public override Boolean MayFailTimeCheck
        {
            // Forwarded so callers see the same time-check behaviour as the unwrapped vector.
            get { return m_evaluator.MayFailTimeCheck; }
        }

        /// <inheritdoc />
        public override IEvaluator GetCachingWrapper()
        {
            return this;
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new CachingVectorEvaluator(this, context);
        }

        /// <inheritdoc />
        protected override void Dispose(Boolean disposing)
        {
            // Disposes the caching wrapper only during an explicit dispose and only when it
            // exists.
            if (disposing && m_evaluator != null)
            {
                m_evaluator.Dispose();
            }
        }

        /// <inheritdoc />
        public void ClearCache()
        {
            // Forwards to the wrapper, which holds every cached result of this evaluator.
            m_evaluator.ClearCache();
        }
    }
}
