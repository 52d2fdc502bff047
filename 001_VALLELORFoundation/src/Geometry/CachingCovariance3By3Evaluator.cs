using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A Covariance3By3Evaluator that wraps another Covariance3By3Evaluator and caches its results.
    /// </summary>
    /// <threadsafety>
    /// <para>A CachingCovariance3By3Evaluator instance is safe to use from multiple threads.</para>
    /// <para>Unlike most other Evaluator types, it is safe to even when <c>IsThreadSafe</c> is <see langword="false" />.</para>
    /// </threadsafety>
    internal class CachingCovariance3By3Evaluator : Covariance3By3Evaluator
	{
        /// <summary>
        /// Both fields hold the same evaluator: results go through the cache, while DefinedIn and
        /// half of each availability check come from the wrapped evaluator directly.
        /// </summary>
        private CachingMotionEvaluator<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> m_cachingEvaluator;
        private Covariance3By3Evaluator m_wrappedEval;

		/// <summary>
		/// Gets a value indicating whether the motion of the covariance with respect to its own <see cref="Axes" />
        /// can evaluate differently for different dates or whether it is essentially an unchanging
		/// value over time.
		/// </summary>
		public override bool IsTimeVarying
		{
			// Reports time-varying if either the wrapped evaluator or the cache does.
			get { return m_wrappedEval.IsTimeVarying || m_cachingEvaluator.IsTimeVarying; }
		}

        public override bool IsThreadSafe
        {
            // Thread safe only when both the wrapped evaluator and the cache report it.
            get { return m_wrappedEval.IsThreadSafe && m_cachingEvaluator.IsThreadSafe; }
        }

        public override Axes DefinedIn
        {
            get { return m_wrappedEval.DefinedIn; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CachingCovariance3By3Evaluator"/> class
        /// with the provided parameters.
        /// </summary>
        /// <param name="evaluator">
        /// The covariance3By3 evaluator to cache.
        /// </param>
        public CachingCovariance3By3Evaluator(Covariance3By3Evaluator evaluator)
        {
            m_cachingEvaluator = new CachingMotionEvaluator<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>(evaluator);
            m_wrappedEval = evaluator;
        }

        /// <summary>
        /// Copies the shared references first and then remaps them through the context, so a copy
        /// made inside a larger copy points at the copied evaluators.
        /// </summary>
        CachingCovariance3By3Evaluator(CachingCovariance3By3Evaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_cachingEvaluator = existingInstance.m_cachingEvaluator;
            m_wrappedEval = existingInstance.m_wrappedEval;

            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Gets a value indicating whether the Evaluator is able to produce a valid result at the provided date.
        /// </summary>
        /// <param name="date">The date to query for availability.</param>
        /// <returns>True if the covariance is available for the given time.  False otherwise.</returns>
        public override bool IsAvailable(JulianDate date)
        {
            // A date counts as available only when the wrapped evaluator and the cache both accept
            // it.
            return m_wrappedEval.IsAvailable(date) && m_cachingEvaluator.IsAvailable(date);
        }

        /// <summary>
        /// Gets the about the provided time intervals, the ones over which the Evaluator can provide a valid result for the instance it produces.
        /// </summary>
        /// <param name="consideredIntervals">The time intervals to query for availability.</param>
        /// <returns>
        /// The intervals from the provided time that are available.  This set of intervals will
        /// be entirely contained by the <paramref name="consideredIntervals" /> parameter.
        /// </returns>
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // The cache narrows the considered intervals first and the wrapped evaluator narrows
            // that result again, so the answer stays inside consideredIntervals.
            return m_wrappedEval.GetAvailabilityIntervals(m_cachingEvaluator.GetAvailabilityIntervals(consideredIntervals));
        }

        /// <summary>
        /// Updates all the references in this Evaluator to themselves.  This must not cause a change in the evaluation or the hashcode.
        /// </summary>
        /// <param name="context">The context that shows how the copy is proceeding.</param>
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_cachingEvaluator = context.UpdateReference(m_cachingEvaluator);
            m_wrappedEval = context.UpdateReference(m_wrappedEval);
        }

        /// <summary>
        /// Evaluates the covariance at the provided time.
        /// </summary>
        /// <param name="x">The time to evaluate the covariance.</param>
        /// <param name="order">The order of derivatives to evaluate.</param>
        /// <returns> The covariance at the provided time.  If the provided time wasn't available then returns null.</returns>
        public override Motion<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> Evaluate(JulianDate x, int order)
        {
            // Evaluation goes only through the cache; the wrapped evaluator is never called
            // directly here.
            return m_cachingEvaluator.Evaluate(x, order);
        }

        /// <summary>
        /// Returns a clone of the covariance.
        /// </summary>
        /// <returns>
        /// The cloned instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new CachingCovariance3By3Evaluator(this, context);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both are disposed, the cache first and then the wrapped evaluator.
                m_cachingEvaluator.Dispose();
                m_wrappedEval.Dispose();
            }
        }
	}
}
