using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// An evaluator that attempts to reuse the last resulting value to avoid duplicate computations.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    internal sealed class CachingPartialEvaluator : PartialDerivativesEvaluator, ICachingEvaluator
    {
        /// <summary>
        /// Evaluate results and EvaluatePartialsOfChildren results are cached separately, each with
        /// its own date, so they can hold different dates.
        /// </summary>
        private PartialDerivativesEvaluator m_evaluator;
        private JulianDate m_lastDate;
        private Matrix m_lastValue;
        private JulianDate m_lastDateOfChildren;
        private Matrix m_lastPartialsOfChildren;

        #region Public Properties

        /// <summary>
        /// Gets whether the evaluator is thread-safe.  This value is <see langword="false"/> because
        /// it is not thread safe, given that it wraps an evaluator that is not thread safe.
        /// </summary>
        public override bool IsThreadSafe
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether this evaluator is time-varying. If <see langword="true" />, the
        /// evaluator will change over time. Repeated calls to time-varying evaluators
        /// with the same <see cref="JulianDate"/> arguments may produce different results,
        /// whereas results of time-invariant evaluators will always be the same. By
        /// default, evaluators are assumed to be time-varying. Implementers should
        /// override as appropriate.
        /// </summary>
        public override bool IsTimeVarying
        {
            // Follows the wrapped evaluator.
            get { return m_evaluator.IsTimeVarying; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CachingPartialEvaluator"/> class.
        /// </summary>
        /// <param name="evaluator">The evaluator.</param>
        public CachingPartialEvaluator(PartialDerivativesEvaluator evaluator)
            : base(evaluator.DependentVariable, evaluator.IndependentVariables)
        {
            m_evaluator = evaluator;
            // Placeholder sized like the wrapped evaluator's output. The first Evaluate replaces
            // it.
            m_lastValue = new DenseMatrix(m_evaluator.RowDimension, m_evaluator.ColumnDimension);
        }

        /// <summary>
        /// Cached dates and values are not carried over, so the copy asks its wrapped evaluator
        /// again. UpdateEvaluatorReferences swaps in the context's copy of that evaluator.
        /// </summary>
        private CachingPartialEvaluator(CachingPartialEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_evaluator = existingInstance.m_evaluator;
            m_lastValue = new DenseMatrix(m_evaluator.RowDimension, m_evaluator.ColumnDimension);
            UpdateEvaluatorReferences(context);
        }

        #endregion

        #region ICachingEvaluator Members

        /// <summary>
        /// Purges any previously cached values that may be associated with this evaluator.
        /// </summary>
        public void ClearCache()
        {
            m_lastDate = default(JulianDate);
            m_lastDateOfChildren = default(JulianDate);
        }

        #endregion

        #region Copy & Dispose

        /// <summary>
        /// This method should be called by derived classes which implement the cloning pattern, after performing a default copy operation.
        /// It is responsible for passing the context to any members which implement <see cref="ICloneWithContext"/> suite interfaces,
        /// <i>as well as other related members that don't implement the cloning pattern</i>, such as the
        /// <see cref="ConstrainedEvaluationCheck"/> and <see cref="EvaluationInProgressCheck"/> evaluation members.
        /// </summary>
        /// <param name="context">Passed through from <see cref="ICloneWithContext.Clone"/>.</param>
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluator = context.UpdateReference(m_evaluator);
        }

        /// <summary />
        public override bool IsAvailable(JulianDate date)
        {
            return m_evaluator.IsAvailable(date);
        }

        /// <summary />
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
        }

        /// <summary />
        public override Matrix Evaluate(JulianDate date)
        {
            // Only an identical date counts as a hit. Any other date goes to the wrapped
            // evaluator.
            if (!date.IsIdentical(m_lastDate))
            {
                m_lastDate = date;
                m_lastValue = m_evaluator.Evaluate(date);
                // The same matrix is handed to every caller for this date, so it is frozen before
                // being shared.
                m_lastValue.Freeze();
            }

            return m_lastValue;
        }

        /// <summary />
        public override Matrix EvaluatePartialsOfChildren(JulianDate date)
        {
            if (!date.IsIdentical(m_lastDateOfChildren))
            {
                m_lastDateOfChildren = date;
                m_lastPartialsOfChildren = m_evaluator.EvaluatePartialsOfChildren(date);
                m_lastPartialsOfChildren.Freeze();
            }

            return m_lastPartialsOfChildren;
        }

        /// <summary />
        [CSToJavaExclude("Excluded because IEvaluator<Motion<T>> interface is excluded from MotionEvaluator<T>.")]
        protected override Motion<Matrix> EvaluateMotionWithoutOrder(JulianDate date)
        {
            // Motion evaluation bypasses the cache and always calls the wrapped evaluator.
            return ((IEvaluator<Motion<Matrix>>)m_evaluator).Evaluate(date);
        }

        /// <summary>
        /// Gets the next suggested sampling time given the current time.  This value is
        /// based on the sampling frequency of this and its child evaluators.
        /// </summary>
        /// <param name="x">The current time.</param>
        /// <returns>The suggested time.</returns>
        public override JulianDate GetNextSampleSuggestion(JulianDate x)
        {
            return m_evaluator.GetNextSampleSuggestion(x);
        }

        /// <summary>
        /// Wraps the current evaluator with a caching evaluator if it provides
        /// value.  If the caching evaluator doesn't provide value, then the current
        /// <see cref="IEvaluator"/> is returned.
        /// </summary>
        /// <returns>An <see cref="IEvaluator"/> that is able to cache values.</returns>
        public override IEvaluator GetCachingWrapper()
        {
            // This evaluator already caches, so it returns itself rather than adding another
            // layer.
            return this;
        }

        /// <summary />
        [CLSCompliant(false)]
        public override object Clone(CopyContext context)
        {
            return new CachingPartialEvaluator(this, context);
        }

        /// <summary />
        protected override void Dispose(bool disposing)
        {
            // This wrapper owns the wrapped evaluator and disposes it along with itself.
            if (disposing && m_evaluator != null)
                m_evaluator.Dispose();
        }

        #endregion
    }
}
