using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Adds a clearable cache in front of a point evaluator. Every evaluation and availability
    /// query goes through the caching wrapper.
    /// </summary>
    internal sealed class CachingPointEvaluator : PointEvaluator, ICachingEvaluator
    {
        private PointEvaluator m_pointEvaluator;
        private CachingMotionEvaluator<Cartesian> m_evaluator;

        /// <summary>
        /// Gets a TimeIntervalCollection defining the frames this point is defined
        /// relative to over time. 
        /// </summary>
        public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
        {
            get { return m_pointEvaluator.DefinedInIntervals; }
        }

        /// <summary>Wether or not this evaluator is thread safe. All evaluators are guaranteed to be re-entrant.
        /// This flag indicates wether or not the evaluator can be used simultaneously on multiple threads.</summary>
        public override bool IsThreadSafe
        {
            // This is always false, because the cached state is shared by every caller.
            get { return false; }
        }

        /// <summary>Determines whether or not this object is truly time varying - that is, that its value will
        /// change over time. Time varying objects should override this property in a derived class with a
        /// constant that is known at compile time. The default value of this property is determined at run time and
        /// may be set in the constructor of the object (hence this property couldn't be compile-time constant).</summary>
        public override bool IsTimeVarying
        {
            get { return m_evaluator.IsTimeVarying; }
        }

        public CachingPointEvaluator(PointEvaluator evaluator)
        {
            m_pointEvaluator = evaluator;
            // The wrapped evaluator is also kept directly to answer DefinedInIntervals. Evaluation
            // never bypasses the cache.
            m_evaluator = new CachingMotionEvaluator<Cartesian>(evaluator);
        }

        private CachingPointEvaluator(CachingPointEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_pointEvaluator = existingInstance.m_pointEvaluator;
            m_evaluator = existingInstance.m_evaluator;

            // The fields are remapped to their copies in the context, so a clone does not keep
            // pointing at the source's evaluators.
            UpdateEvaluatorReferences(context);
        }

        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_pointEvaluator = context.UpdateReference(m_pointEvaluator);
            m_evaluator = context.UpdateReference(m_evaluator);
        }
        public override bool IsAvailable(JulianDate date)
        {
            return m_evaluator.IsAvailable(date);
        }

        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
        }

        public override Motion<Cartesian> Evaluate(JulianDate x, int order)
        {
            return m_evaluator.Evaluate(x, order);
        }

        public override Cartesian Evaluate(JulianDate date)
        {
            return m_evaluator.Evaluate(date);
        }

        [CSToJavaExclude("Excluded because IEvaluator<Motion<T>> interface is excluded from MotionEvaluator<T>.")]
        protected override Motion<Cartesian> EvaluateMotionWithoutOrder(JulianDate date)
        {
            // The cast selects the interface's Motion-returning Evaluate. Calling Evaluate(date)
            // directly on the field would return only a Cartesian.
            return ((IEvaluator<Motion<Cartesian>>)m_evaluator).Evaluate(date);
        }

        /// <summary>
        /// Returns a suggested next sampling time based on the maximum rate of change, maxGradient.
        /// </summary>
        /// <param name="x">The requested date for evaluation.</param>
        /// <returns>The value at which to sample the evaluator.</returns>
        public override JulianDate GetNextSampleSuggestion(JulianDate x)
        {
            return m_evaluator.GetNextSampleSuggestion(x);
        }

        ///<summary>
        /// Gets the <see cref="ICachingEvaluator"/>.
        ///</summary>
        ///<returns>An <see cref="ICachingEvaluator"/>.</returns>
        public override IEvaluator GetCachingWrapper()
        {
            // This is already a caching evaluator, so it returns itself instead of adding a second
            // wrapper.
            return this;
        }

        /// <summary>
        /// Creates a copy of the current object.
        /// </summary>
        /// <param name="context">Context for updating references used during cloning.</param>
        /// <returns>A copy of the current object.</returns>
        public override object Clone(CopyContext context)
        {
            return new CachingPointEvaluator(this, context);
        }

        /// <summary>
        /// Releases all managed and unmanaged resources held by this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The null check keeps Dispose from throwing when the caching evaluator is absent.
            if (disposing && m_evaluator != null)
                m_evaluator.Dispose();
        }

        #region ICachingEvaluator Members

        public void ClearCache()
        {
            // Callers clear this before changing any input the point depends on, as the
            // parameterized evaluator does before it sets its parameter. Otherwise a value cached
            // for the old input could be returned.
            m_evaluator.ClearCache();
        }
        #endregion
    }
}
