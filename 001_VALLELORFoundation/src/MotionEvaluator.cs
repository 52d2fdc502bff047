using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Infrastructure.Threading;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation
{
    /// <exclude />
    [CSToJavaExcludeBase("IEvaluator<Motion<T>>")]
    public abstract class MotionEvaluator<T> : Function<JulianDate, T>, IEvaluator<T>, IEvaluator<Motion<T>>
    {
        #region Constructors

        /// <summary>
        /// Creates a new Function instance.
        /// </summary>
        protected MotionEvaluator()
        {
        }

        /// <summary>
        /// Creates a Function instance that is a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The Function instance to be copied.</param>
        /// <param name="context">Contains information about data structures that have already been cloned</param>
        protected MotionEvaluator(MotionEvaluator<T> existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        #endregion

        ///<inheritdoc/>
        public abstract bool IsTimeVarying { get; }

        /// <summary>
        /// Determines whether this evaluator can be evaluated at the specified date.
        /// </summary>
        /// <param name="date">The date to check.</param>
        /// <returns>True if the evaluator is available at the date.</returns>
        public abstract bool IsAvailable(JulianDate date);

        /// <summary>
        /// Gets the intervals, within the considered intervals, over which this evaluator is available.
        /// </summary>
        /// <param name="consideredIntervals">The intervals to consider.</param>
        /// <returns>The intervals over which this evaluator is available.</returns>
        public abstract TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals);

        /// <summary>
        /// Gets a value indicating whether an evaluation may fail because the date lies where this
        /// evaluator is not available: true unless it is available at all times.
        /// </summary>
        public virtual bool MayFailTimeCheck
        {
            get { return !GetAvailabilityIntervals(TimeIntervalCollection.Infinite).IsInfinite; }
        }

        /// <summary>
        /// Updates the evaluator references held by this instance.
        /// </summary>
        /// <param name="context">Contains information about data structures that have already been cloned</param>
        public abstract void UpdateEvaluatorReferences(CopyContext context);

        /// <summary>
        /// Gets all intervals over which this evaluator is available.
        /// </summary>
        public TimeIntervalCollection AvailabilityIntervals
        {
            get
            {
                // Uses the infinite collection as the considered range, so the result is every
                // interval on which this evaluator is available.
                return GetAvailabilityIntervals(TimeIntervalCollection.Infinite);
            }
        }

        #region Public methods

        /// <inheritdoc />
        public override T Evaluate(JulianDate date) // Avoid an unnecessary call (this will be more common than calling with order)
        {
            // Asks for order 0 only, so no derivatives are computed when just the value is needed.
            return Evaluate(date, 0).Value;
        }
        
        [CSToJavaExclude("Excluded because IEvaluator<Motion<T>> interface is excluded from MotionEvaluator<T>.")]
        Motion<T> IEvaluator<Motion<T>>.Evaluate(JulianDate date)
        {
            // Through this interface no order is given. The virtual helper decides it, and by
            // default it is 2.
            return EvaluateMotionWithoutOrder(date);
        }

        [CSToJavaExclude("Excluded because IEvaluator<Motion<T>> interface is excluded from MotionEvaluator<T>.")]
        protected virtual Motion<T> EvaluateMotionWithoutOrder(JulianDate date) 
        {
            // Value, first and second derivative. Derived evaluators may return fewer.
            return Evaluate(date, 2);
        }

        ///<inheritdoc/>
        public abstract override Motion<T> Evaluate(JulianDate date, int order);

        /// <summary>
        /// Evaluates the function at a series of points along a time interval starting at start and
        /// ending at stop which are separated by regions of the given time step.
        /// </summary>
        /// <param name="start">The start time of the interval to be evaluated.</param>
        /// <param name="stop">The end time of the interval to be evaluated.</param>
        /// <param name="step">The increment to step through the specified interval.</param>
        /// <param name="order">The order of derivative of the motion value (0 to 2).  The order
        /// cannot change within this interval, so it should be the order required for the entire
        /// interval.</param>
        /// <param name="tracker">The tracker to keep track of the progress of the method.</param>
        /// <returns>Either NULL on a user cancel or a valid MotionCollection.</returns>
        /// <remarks>
        /// This method will throw an exception if this instance has not been properly created
        /// or initialized for Calculation.
        /// </remarks>
        /// <seealso cref="JulianDate"/>
        /// <seealso cref="Duration"/>
        public DateMotionCollection<T> Evaluate(
            JulianDate start,
            JulianDate stop,
            Duration step,
            int order,
            ITrackCalculationProgress tracker
            )
        {
            // Only packs start and stop into a TimeInterval. All the work is done by the interval
            // overload.
            return Evaluate(new TimeInterval(start, stop), step, order, tracker);
        }

        /// <summary>
        /// Evaluates the function at a series of points along a time interval starting at start and
        /// ending at stop which are separated by regions of the given time step.
        /// </summary>
        /// <param name="interval">The interval to be evaluated.</param>
        /// <param name="step">The increment to step through the specified interval.</param>
        /// <param name="order">The order of derivative of the motion value (0 to 2).  The order
        /// cannot change within this interval, so it should be the order required for the entire
        /// interval.</param>
        /// <param name="tracker">The tracker to keep track of the progress of the method.</param>
        /// <returns>Either NULL on a user cancel or a valid MotionCollection.</returns>
        /// <remarks>
        /// This method will throw an exception if this instance has not been properly created
        /// or initialized for Calculation.
        /// </remarks>
        /// <seealso cref="JulianDate"/>
        /// <seealso cref="Duration"/>
        public DateMotionCollection<T> Evaluate(
            TimeInterval interval,
            Duration step,
            int order,
            ITrackCalculationProgress tracker
            )
        {
            // An interval with no generated times gives an empty collection and never evaluates
            // the function.
            IList<JulianDate> times = TimeGenerator.FromInterval(interval, step);
            
            if (times.Count == 0)
            {
                return new DateMotionCollection<T>();
            }
            try
            {
                // The first sample sets the order actually used. If the evaluator supplies fewer
                // derivatives than requested, the collection is sized to what it really returns,
                // and every later sample is asked for that same order.
                order = Evaluate(times[0], order).Order;
            }
            catch (Exception ex)
            {
                // A failure during this first evaluation is rethrown wrapped in ThreadException,
                // the same way failures inside the threaded loop are reported.
                throw new ThreadException(ex);
            }
            
            // Preallocated to the number of times, so each iteration writes its own slot by index
            // and the result keeps time order whichever thread runs it.
            DateMotionCollection<T> result = new DateMotionCollection<T>(times.Count, order);

            // This evaluator is passed to the threaded loop, and each iteration evaluates through
            // the instance the callback receives, not through this.
            ThreadedCalculation.For(
                0,
                times.Count,
                this,
                tracker,
                delegate(MotionEvaluator<T> evaluator, int i)
                {
                    JulianDate date = times[i];
                    Motion<T> motion = evaluator.Evaluate(date, order);
                    result.SetItem(i, date, motion);
                });

            // Cancellation is checked after the loop. A cancelled run returns null instead of a
            // partly filled collection.
            if (tracker != null && tracker.CancellationPending)
            {
                result = null;
            }
            
            return result;
        }

        /// <summary>
        /// Returns an evaluator that is equivalent to this evaluator but caches values so that
        /// subsequent evaluations on the same date do not require recalculation.  If this method
        /// is getting called on an evaluator that is already a caching wrapper then the same
        /// instance is returned.
        /// </summary>
        public virtual IEvaluator GetCachingWrapper()
        {
            // The base version wraps this evaluator in the generic motion cache. Derived evaluator
            // types override it to return a wrapper for their own type.
            return new CachingMotionEvaluator<T>(this);
        }

        #endregion
    }
}
