using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Evaluates another <see cref="Evaluator{T}"/> with a delayed Julian date.  This
    /// results in the values of the inner <see cref="Evaluator{T}"/> being delayed or
    /// advanced in time up to some amount of time that can vary as the outer
    /// <see cref="Evaluator{T}"/> changes with respect to the provided Julian date.
    /// </summary>
    /// <typeparam name="T">The type of value returned by the evaluator.</typeparam>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public sealed class EvaluatorDelayedByLink<T> : Evaluator<T>
    {
        /// <summary>
        /// Both references are replaced by UpdateEvaluatorReferences during a copy, so they cannot
        /// be readonly.
        /// </summary>
        private LinkDelayEvaluator m_delay;
        private Evaluator<T> m_evaluator;

        /// <summary>
        /// Gets the <see cref="Evaluator{T}"/> that computes the
        /// amount by which to delay the inner evaluator.
        /// </summary>
        public LinkDelayEvaluator LinkDelay
        {
            get { return m_delay; }
        }

        /// <summary>
        /// Gets the <see cref="Evaluator{T}"/> that computes the
        /// value to be delayed.
        /// </summary>
        public Evaluator<T> InnerEvaluator
        {
            get { return m_evaluator; }
        }

        /// <summary>
        /// See <see cref="Evaluator{T}.IsThreadSafe"/>.
        /// Consider this property read-only; modifying it may result
        /// in undefined behavior from any methods on this type or its descendants.
        /// </summary>
        public override bool IsThreadSafe
        {
            // Thread safe only when both the delay and the inner evaluator are; one unsafe member
            // makes the pair unsafe.
            get { return m_delay.IsThreadSafe && m_evaluator.IsThreadSafe; }
        }

        /// <summary>
        /// See <see cref="Evaluator{T}.IsTimeVarying"/>.
        /// Consider this property read-only; modifying it may result
        /// in undefined behavior from any methods on this type or its descendants.
        /// </summary>
        public override bool IsTimeVarying
        {
            // Either part varying makes the delayed result vary, so this is the OR of both parts.
            get { return m_delay.IsTimeVarying || m_evaluator.IsTimeVarying; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvaluatorDelayedByLink{T}"/> class.
        /// </summary>
        /// <param name="evaluator">The <see cref="Evaluator{T}"/> computes the value to be delayed.</param>
        /// <param name="delay">The <see cref="Evaluator{T}"/> that computes the amount by which to delay.</param>
        public EvaluatorDelayedByLink(Evaluator<T> evaluator, LinkDelayEvaluator delay)
        {
            m_delay = delay;
            m_evaluator = evaluator;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvaluatorDelayedByLink{T}"/> class.
        /// </summary>
        private EvaluatorDelayedByLink(EvaluatorDelayedByLink<T> existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The copy first shares the same two evaluators; the call below then swaps in any
            // copies the context holds for them.
            m_delay = existingInstance.m_delay;
            m_evaluator = existingInstance.m_evaluator;

            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Computes the delayed value by evaluating the inner <see cref="Evaluator{T}"/> with
        /// a Julian date that has been delayed by the amount calculated by the outer
        /// <see cref="Evaluator{T}"/>.
        /// </summary>
        /// <param name="date">The date on which to evaluate the value.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "VALLELOR.Foundation.Geometry.EvaluatorDelayedByLink`1.m_delay.AdjustDate(VALLELOR.Foundation.Time.JulianDate,System.Boolean)")]
        public override T Evaluate(JulianDate date)
        {
            // The inner evaluator never sees the caller's date, only the date shifted by the link
            // delay.
            JulianDate delayedDate = m_delay.AdjustDate(date, false);
            return m_evaluator.Evaluate(delayedDate);
        }

        /// <summary>
        /// Updates each referenced <see cref="Evaluator"/> according to
        /// the provided <see cref="CopyContext"/>.
        /// </summary>
        /// <param name="context">Contains references to the updated
        /// evaluator instances.</param>
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_delay = context.UpdateReference<LinkDelayEvaluator>(m_delay);
            m_evaluator = context.UpdateReference<Evaluator<T>>(m_evaluator);
        }

        /// <summary>
        /// Returns whether this evaluator is available on the specified date.
        /// </summary>
        /// <param name="date">The date to check.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "VALLELOR.Foundation.Geometry.EvaluatorDelayedByLink`1.m_delay.AdjustDate(VALLELOR.Foundation.Time.JulianDate,System.Boolean)")]
        public override bool IsAvailable(JulianDate date)
        {
            // The delay must be available at the caller's date before its adjusted date is
            // computed; the && keeps AdjustDate from running when it is not. The inner evaluator
            // is then checked at the shifted date, not the original one.
            return m_delay.IsAvailable(date) && m_evaluator.IsAvailable(m_delay.AdjustDate(date, false));
        }

        /// <summary>
        /// Gets the intervals, described by a <see cref="TimeIntervalCollection"/>, during which this evaluator is available.
        /// </summary>
        /// <param name="consideredIntervals">The intervals that are of interest when determining the availability of this evaluator.</param>
        /// <returns>A <see cref="TimeIntervalCollection"/> that describes the intervals when this evaluator is available.</returns>
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // The link delay evaluator decides the result from both the considered intervals and
            // the inner evaluator's own availability.
            return m_delay.GetAvailability(consideredIntervals, m_evaluator.AvailabilityIntervals);
        }

        /// <summary>
        /// Returns a new instance of this type that is copied from the
        /// current instance. This is useful if you want to make a deep
        /// copy of an evaluator.
        /// </summary>
        /// <param name="context">Contains a <see cref="CopyContext"/> instance that provides
        /// support for tracking existing references within an object hierarchy as well as resolving them.</param>
        public override object Clone(CopyContext context)
        {
            // Deep copies go through the private copy constructor so the CopyContext can redirect
            // both references.
            return new EvaluatorDelayedByLink<T>(this, context);
        }

        /// <summary>
        /// Releases the delay evaluator and the inner evaluator when disposing.
        /// </summary>
        /// <param name="disposing">
        /// True if the method is called when actually disposing the object.</param>
        protected override void Dispose(bool disposing)
        {
            // The evaluators are managed objects, so they are released only on an explicit
            // Dispose.
            if (disposing)
            {
                // This instance disposes both evaluators it references, including the ones passed
                // to the public constructor.
                m_delay.Dispose();
                m_evaluator.Dispose();
            }
        }
    }
}
