using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Used to evaluate the position and velocity of a reference frame at a specified time.
    /// </summary>
    public sealed class ReferenceFrameEvaluator : Evaluator<KinematicTransformation>
    {
        private PointEvaluator m_originEvaluator;
        private AxesEvaluator m_axesInOriginsAxesEvaluator;

        /// <summary>
        /// Gets a value indicating whether this instance is thread safe.
        /// </summary>
        public override bool IsThreadSafe
        {
            // Thread safe only when both the origin evaluator and the axes evaluator are.
            get { return m_originEvaluator.IsThreadSafe && m_axesInOriginsAxesEvaluator.IsThreadSafe; }
        }

        /// <summary>
        /// Gets the time intervals that the reference frame is defined in.
        /// </summary>
        /// <value>The reference frame defined time intervals.</value>
        public TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
        {
            // Defined-in intervals come from the origin evaluator alone; the axes evaluator plays
            // no part.
            get { return m_originEvaluator.DefinedInIntervals; }
        }

        /// <summary>
        /// Gets a value indicating whether this evaluator is time constant; in other words, whether the evaluated value depends on the specified date and is likely to change over time.
        /// This can be used to optimize algorithms that consume the evaluator.
        /// </summary>
        /// <value><c>true</c> if this evaluator is time varying; otherwise, <c>false</c>.</value>
        public override bool IsTimeVarying
        {
            // Time varying if either the origin position or the orientation is.
            get { return m_originEvaluator.IsTimeVarying || m_axesInOriginsAxesEvaluator.IsTimeVarying; }
        }

        internal ReferenceFrameEvaluator(PointEvaluator originEvaluator, AxesEvaluator axesInOriginsAxesEvaluator)
        {
            m_originEvaluator = originEvaluator;
            m_axesInOriginsAxesEvaluator = axesInOriginsAxesEvaluator;
        }

        private ReferenceFrameEvaluator(
                                    ReferenceFrameEvaluator existingInstance,
                                    CopyContext context)
        {
            if (context == null)
            {
               throw new ArgumentNullException("context");
            }


            // Registered before references are updated, so evaluators that refer back to this
            // instance resolve to the copy.
            context.AddObjectMapping(existingInstance, this);

            // Starts from the source's evaluators; UpdateEvaluatorReferences below swaps in
            // whatever the context maps them to.
            m_originEvaluator = existingInstance.m_originEvaluator;
            m_axesInOriginsAxesEvaluator = existingInstance.m_axesInOriginsAxesEvaluator;

            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Updates all references to other <see cref="IEvaluator"/>'s with new instances as identified in a context.
        /// </summary>
        /// <param name="context">Contains a mapping of original <see cref="IEvaluator"/> to copies of the evaluator.</param>
        public override void UpdateEvaluatorReferences(CopyContext context)
		{
			m_originEvaluator = context.UpdateReference(m_originEvaluator);
			m_axesInOriginsAxesEvaluator = context.UpdateReference(m_axesInOriginsAxesEvaluator);
		}

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="context">Contains mapping of original instances to copies of them.</param>
        /// <returns>A copy of the object the method is called on.</returns>
        public override object Clone(CopyContext context)
        {
            return new ReferenceFrameEvaluator(this, context);
        }

        /// <summary>
        /// Evaluates the reference frame at the specified <see cref="JulianDate"/>.
        /// </summary>
        /// <param name="date">The <see cref="JulianDate"/> to evaluate the reference frame at.</param>
        /// <returns>The evaluated position and velocity of the reference frame.</returns>
        public override KinematicTransformation Evaluate(JulianDate date)
        {
            Cartesian result = m_originEvaluator.Evaluate(date);
            UnitQuaternion rotation = m_axesInOriginsAxesEvaluator.Evaluate(date);

            // The position motion holds only order 0 and the rotation gets an empty derivative
            // array, so this result carries no rates.
            return new KinematicTransformation(
                new Motion<Cartesian>(new Cartesian[] { result }),
                new Motion<UnitQuaternion, Cartesian>(rotation, new Cartesian[0]));
        }

        /// <summary>
        /// Evaluates the reference frame and its time derivatives at the given <see cref="JulianDate"/>.
        /// The 0th order will be the result of the reference frame evaluation, Order 1+ will be the time
        /// derivatives of the reference frame. Time derivatives beyond velocity are not currently supported.
        /// </summary>
        /// <param name="order">The order of derivatives to compute.</param>
        /// <param name="date">The <see cref="JulianDate"/> to evaluate the reference frame at.</param>
        public KinematicTransformation Evaluate(JulianDate date, int order)
        {
            // Both parts receive the same order, so position and rotation motions line up
            // derivative by derivative.
            Motion<Cartesian> firstMotion = m_originEvaluator.Evaluate(date, order);
            Motion<UnitQuaternion, Cartesian> secondMotion = m_axesInOriginsAxesEvaluator.Evaluate(date, order);
            return new KinematicTransformation(firstMotion, secondMotion);
        }

        /// <summary>
        /// Determines if the reference frame is available to be evaluated at the specified date.
        /// </summary>
        /// <param name="date">The date to determine reference frame availability.</param>
        /// <returns>
        /// <c>true</c> if the reference frame is available; otherwise <c>false</c>.
        /// </returns>
        public override bool IsAvailable(JulianDate date)
        {
            // Available only where both the origin and the axes are available.
            return m_originEvaluator.IsAvailable(date) && m_axesInOriginsAxesEvaluator.IsAvailable(date);
        }

        /// <summary>
        /// Gets the intervals over which the reference frame is available.
        /// </summary>
        /// <param name="consideredIntervals">Only intervals that overlap these intervals will be returned.</param>
        /// <returns>Intervals over which the reference frame is available.</returns>
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // The intersection keeps only times where both parts are available, matching
            // IsAvailable.
            return m_originEvaluator.GetAvailabilityIntervals(consideredIntervals).Intersect(
                m_axesInOriginsAxesEvaluator.GetAvailabilityIntervals(consideredIntervals));
        }

        /// <summary>
		/// Releases the unmanaged resources used by this class and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null checks let disposal finish when either evaluator is absent.
                if (m_originEvaluator != null)
                    m_originEvaluator.Dispose();
                if (m_axesInOriginsAxesEvaluator != null)
                    m_axesInOriginsAxesEvaluator.Dispose();
            }
        }

        /// <summary>
        /// Returns this or a pointer to an identical evaluator instance that implements an <c>Evaluate</c>
        /// method that caches internal results. The corresponding 'outer' <c>Evaluate</c> method implementations
        /// across different evaluator instances that employ caching will behave identically. This method is not
        /// thread safe.
        /// </summary>
        /// <returns>
        /// The returned evaluator.
        /// </returns>
        public override IEvaluator GetCachingWrapper()
        {
            // Builds a new frame evaluator from the parts' caching wrappers instead of returning
            // this instance. The casts require each wrapper to keep its part's evaluator type;
            // otherwise an InvalidCastException is thrown.
            return
                new ReferenceFrameEvaluator(
                    (PointEvaluator)(m_originEvaluator.GetCachingWrapper()),
                    (AxesEvaluator)(m_axesInOriginsAxesEvaluator.GetCachingWrapper()));
        }
    }
}
