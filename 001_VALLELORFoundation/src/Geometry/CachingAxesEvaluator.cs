/*
 * Wraps an axes evaluator so that orientation results, and their motion of a requested order, come
 * from a CachingMotionEvaluator built over it. Every evaluation, availability, sample-suggestion
 * and time-varying query is forwarded to that caching evaluator. DefinedInIntervals is read
 * straight from the wrapped evaluator, which is kept alongside for that purpose. Cloning copies
 * both references and then remaps them through the copy context, and ClearCache empties the
 * caching evaluator's stored results.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// This AxesEvaluator caches the results of its inner Axes Evaluator.
    /// </summary>
    sealed class CachingAxesEvaluator : AxesEvaluator, ICachingEvaluator
    {
        #region Inheritance
        /// <inheritdoc />
        public override TimeIntervalCollection<Axes> DefinedInIntervals
        {
            get { return m_axesEvaluator.DefinedInIntervals; }
        }
        #endregion

        #region Thread Safety

        /// <inheritdoc />
        public override Boolean IsThreadSafe
        {
            // Always false, whatever the wrapped evaluator itself reports.
            get { return false; }
        }

        /// <inheritdoc />
        public override Boolean IsTimeVarying
        {
            get { return m_evaluator.IsTimeVarying; }
        }

        #endregion

        #region Fields
        /// <summary>
        /// The wrapped evaluator, used here only for DefinedInIntervals; all evaluation goes
        /// through m_evaluator, which was built over this same instance.
        /// </summary>
        AxesEvaluator m_axesEvaluator;
        CachingMotionEvaluator<UnitQuaternion, Cartesian> m_evaluator;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CachingAxesEvaluator"/> class.
        /// </summary>
        /// <param name="evaluator">The evaluator.</param>
        public CachingAxesEvaluator(AxesEvaluator evaluator)
        {
            m_axesEvaluator = evaluator;
            m_evaluator = new CachingMotionEvaluator<UnitQuaternion, Cartesian>(evaluator);
        }

        CachingAxesEvaluator(CachingAxesEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Both references are copied before UpdateEvaluatorReferences runs, because that
            // method remaps the current field values. If the context leaves m_evaluator unmapped,
            // the clone and the original share one cache.
            m_axesEvaluator = existingInstance.m_axesEvaluator;
            m_evaluator = existingInstance.m_evaluator;

            UpdateEvaluatorReferences(context);
        }

        #endregion

        /// <inheritdoc />
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_axesEvaluator = context.UpdateReference(m_axesEvaluator);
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
        public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate x, Int32 order)
        {
            return m_evaluator.Evaluate(x, order);
        }

        /// <inheritdoc />
        public override UnitQuaternion Evaluate(JulianDate date)
        {
            return m_evaluator.Evaluate(date);
        }

        /// <inheritdoc />
        [CSToJavaExclude("Excluded because IEvaluator<Motion<T,TDerivative>> interface is excluded from MotionEvaluator<T, TDerivative>.")]
        protected override Motion<UnitQuaternion, Cartesian> EvaluateMotionWithoutOrder(JulianDate date)
        {
            // The cast selects the interface overload of Evaluate(JulianDate) that returns a full
            // Motion. Calling m_evaluator.Evaluate(date) directly would resolve to the overload
            // that returns only the UnitQuaternion.
            return ((IEvaluator<Motion<UnitQuaternion, Cartesian>>)m_evaluator).Evaluate(date);
        }

        /// <inheritdoc />
        public override JulianDate GetNextSampleSuggestion(JulianDate x)
        {
            return m_evaluator.GetNextSampleSuggestion(x);
        }

        /// <inheritdoc />
        public override IEvaluator GetCachingWrapper()
        {
            // This wrapper already caches, so it returns itself instead of being wrapped a second
            // time.
            return this;
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new CachingAxesEvaluator(this, context);
        }

        /// <inheritdoc />
        protected override void Dispose(Boolean disposing)
        {
            // Nothing is released when disposing is false or the caching evaluator is null. The
            // wrapped evaluator field is not disposed directly here.
            if (disposing && m_evaluator != null)
            {
                m_evaluator.Dispose();
            }
        }

        /// <inheritdoc />
        public void ClearCache()
        {
            // Clears only the caching evaluator's stored results; the wrapped evaluator is not
            // called.
            m_evaluator.ClearCache();
        }
    }
}
