using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Infrastructure.Threading;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// Abstract base class for evaluators that evaluate a <see cref="Motion{T, TDerivative}"/> for any valid
    /// date in the time span for which the evaluator is defined (see <see cref="IAvailability"/>).
    /// </summary>
    /// <a href="Utilities_CSharp.htm#evalAtDate">Example</a>
    /// <a href="Utilities_CSharp.htm#evalAtRates">Example</a>
    /// <a href="Utilities_CSharp.htm#evaluatingArray">Example</a>
    /// <typeparam name="T">
    /// The core data type (position, orientation, etc.) of the value of the motion provided by this evaluator.
    /// </typeparam>
    /// <typeparam name="TDerivative">The type of the derivative of the <typeparamref name="T"/>.</typeparam>
    [CSToJavaExcludeBase("IEvaluator<Motion<T,TDerivative>>")]
    public abstract class MotionEvaluator<T, TDerivative> : Function<JulianDate, T, TDerivative>, IEvaluator<T>, IEvaluator<Motion<T, TDerivative>>
    {
        #region IEvaluator Members

        /// <summary>
        /// Gets a value indicating whether this evaluator will return different values when the
        /// same date is passed to <see cref="IEvaluator.IsAvailable">IsAvailable</see> or 
        /// <see cref="IEvaluator.Evaluate(JulianDate)">Evaluate</see> at different calendar times.
        /// </summary>
        /// <remarks>
        /// For example, a trajectory defined as a fixed offset from another vehicle would return true if the offset is against
        /// the other vehicle's velocity vector or return false if the offset is against the other vehicle's position vector.
        /// </remarks>
        public abstract bool IsTimeVarying { get; }

        /// <summary>
        /// Determines whether this evaluator is available at the given date.
        /// </summary>
        /// <remarks>
        /// This is a more general form of asking if an item is within the bounds defined by
        /// <see cref="IAvailability.AvailabilityIntervals">AvailabilityIntervals</see>.
        /// </remarks>
        /// <param name="date">Date to check.</param>
        /// <returns>True if the item is available at the given date; otherwise, false.</returns>
        public abstract bool IsAvailable(JulianDate date);

        /// <summary>
        /// Gets a collection of time intervals indicating when items are available.
        /// </summary>
        public TimeIntervalCollection AvailabilityIntervals
        {
            // Recomputed on every read by asking for availability over all time; keep the result
            // if it is needed more than once.
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
                Justification = "No valid arguments to pass, sense in this case is asking for the items total availability."),
                SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
                    Justification = "String is not user facing and never localized.")]
            get { return GetAvailabilityIntervals(TimeIntervalCollection.Infinite); }
        }

        /// <summary>
        /// Returns the intervals within which items are available, limited by the given intervals.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method will return the intersection of the intervals defined on the trees of the item with the
        /// when it is available in the given set of intervals.
        /// </para>
        /// <para>
        /// Use this method instead of <see cref="IAvailability.AvailabilityIntervals">AvailabilityIntervals</see>
        /// to determine when an item is available, especially for <see cref="IsTimeVarying">non-TimeVarying</see> items:
        /// <code source="Examples/Applications/Applications/AvailabilityExamples.cs" region="NotTimeVarying" lang="cs" title="Handles non-TimeVarying items" />
        /// <code source="Examples/Applications/Applications/AvailabilityExamples.vb" region="NotTimeVarying" lang="vbnet" />
        /// <code source="Examples/Applications/Applications/AvailabilityExamples.cpp" region="NotTimeVarying" lang="cpp" />
        /// </para>
        /// </remarks>
        public abstract TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals);

        /// <summary>
        /// Updates all IEvaluator references in the evaluator to point to the updated references
        /// </summary>
        /// <param name="context">The context which contains the mapping between old and updated references</param>
        public abstract void UpdateEvaluatorReferences(CopyContext context);

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance with no parameters.
        /// </summary>
        protected MotionEvaluator()
        {
        }

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance to copy from.</param>
        /// <param name="context">A CopyContext used for resolving references that were copied in addition to the containing object.</param>
        protected MotionEvaluator(MotionEvaluator<T, TDerivative> existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        #endregion

        #region Evaluation

        /// <summary>
        /// Evaluates the value of the function at a specific date without providing information about its derivative.
        /// The date is not limited to any specific timeline, the caller must pass an appropriate date for the evaluated item.
        /// In many cases <see cref="JulianDate"/> is interpereted to be TAI, but not always.  The evaluator is
        /// responsible for performing any conversions from input timescale into a time scale that it uses internally.
        /// </summary>
        /// <param name="date">The JulianDate at which to evaluate the function.</param>
        /// <returns>The value returned by the function at the given date.</returns>
        public override T Evaluate(JulianDate date)
        {
            // Order 0 asks only for the value. Any derivatives the evaluator returns are dropped.
            return Evaluate(date, 0).Value;
        }

        #region IEvaluator<Motion<T, TDerivative>> Members

        /// <summary>
        /// Evaluates value including default TDerivative
        /// </summary>
        [CSToJavaExclude("Excluded because IEvaluator<Motion<T,TDerivative>> interface is excluded from MotionEvaluator<T, TDerivative>.")]
        Motion<T, TDerivative> IEvaluator<Motion<T, TDerivative>>.Evaluate(JulianDate date)
        {
            // Callers through IEvaluator<Motion> cannot pass an order, so the request goes through
            // a virtual method that derived classes can override.
            return EvaluateMotionWithoutOrder(date);
        }

        /// <summary>
        /// Evalutes motion for method of IEvaluator{Motion{T, TDerivative}}
        /// </summary>
        /// <param name="date">Data being evaluated at</param>
        [CSToJavaExclude("Excluded because IEvaluator<Motion<T,TDerivative>> interface is excluded from MotionEvaluator<T, TDerivative>.")]
        protected virtual Motion<T, TDerivative> EvaluateMotionWithoutOrder(JulianDate date)
        {
            // Asks for up to the second derivative by default. The range overload below reads
            // Order back from the result rather than trusting the request.
            return Evaluate(date, 2);
        }
        #endregion

        /// <summary>
        /// Evaluates the motion of the function at multiple steps between a starting date and a stopping date taking parallelization
        /// enabled during compilation into account. Computed values are stored in a collection and returned.
        ///
        /// To evaluate in parallel, you must have all member functions marked by <see href="CodeAnnotations_CSharp.htm#ThreadSafeAttribute">ThreadSafeAttribute</see>.
        /// Without this attribute, evaluation is performed serially.  The ThreadSafe requires that the evaluator is thread safe itself,
        /// and that all derived functions and evaluators it uses are also thread safe.
        ///
        /// </summary>
        /// <param name="start">The start of the period to evaluate.</param>
        /// <param name="stop">The end of the period to evaluate.</param>
        /// <param name="step">The amount of time to step between evaluations.</param>
        /// <param name="order">How many motions to retrieve, 0 for just translation, 1 for velocity, 2 for acceleration.</param>
        /// <param name="tracker">Tracker used to deliver progress changes and cancel the evaluation.</param>
        /// <returns>The set of motions evaluated for the requested times.</returns>
        /// <remarks>
        /// If the cancel flag of <paramref name="tracker"/> is true then the return array will be null.
        /// </remarks>
        /// <a href="Utilities_CSharp.htm#evaluatingArray">Example</a>
        /// <a href="Threading_CSharp.htm#ParallelEvaluation">Example</a>
        public DateMotionCollection<T, TDerivative> Evaluate(JulianDate start, JulianDate stop, Duration step, int order, ITrackCalculationProgress tracker)
        {
            // All sampling rules live in the interval overload.
            return Evaluate(new TimeInterval(start, stop), step, order, tracker);
        }

        /// <summary>
        /// Evaluates the motion of the function at multiple steps in a time interval taking parallelization
        /// enabled during compilation into account. Computed values are stored in a collection and returned.
        ///
        /// To evaluate in parallel, you must have all member functions marked by <see href="CodeAnnotations_CSharp.htm#ThreadSafeAttribute">ThreadSafeAttribute</see>.
        /// Without this attribute, evaluation is performed serially.  The ThreadSafe requires that the evaluator is thread safe itself,
        /// and that all derived functions and evaluators it uses are also thread safe.
        ///
        /// </summary>
        /// <param name="interval">The interval over which to evaluate.</param>
        /// <param name="step">The amount of time to step between evaluations.</param>
        /// <param name="order">How many motions to retrieve, 0 for just translation, 1 for velocity, 2 for acceleration.</param>
        /// <param name="tracker">Tracker used to deliver progress changes and cancel the evaluation.</param>
        /// <returns>The set of motions evaluated for the requested times.</returns>
        /// <remarks>
        /// If the cancel flag of <paramref name="tracker"/> is true then the return array will be null.
        /// </remarks>
        public DateMotionCollection<T, TDerivative> Evaluate(TimeInterval interval, Duration step, int order, ITrackCalculationProgress tracker)
        {
            // TimeGenerator decides which dates are sampled from the interval and step. Results
            // are stored in the same order as this list.
            IList<JulianDate> times = TimeGenerator.FromInterval(interval, step);
            // With no dates an empty collection is returned, never null, and the tracker is not
            // checked, so cancellation cannot turn this case into null.
            if (times.Count == 0)
            {
                return new DateMotionCollection<T, TDerivative>();
            }
            try
            {
                // The first date is evaluated once, serially, before the loop. This sizes the
                // collection for the order the evaluator actually returns, which can differ from
                // the one asked for. Every worker then requests that same order, and the first
                // date is evaluated again inside the loop.
                order = Evaluate(times[0], order).Order;
            }
            catch (System.Exception exc)
            {
                // A failure at the first date is rethrown wrapped in ThreadException before any
                // parallel work starts.
                throw new ThreadException(exc);
            }

            // Preallocated to times.Count so workers can fill slots by index.
            DateMotionCollection<T, TDerivative> results = new DateMotionCollection<T, TDerivative>(times.Count, order);

            // Runs serially or in parallel depending on the evaluator's thread-safety marking. The
            // tracker is passed through so progress and cancellation reach the loop.
            ThreadedCalculation.For<MotionEvaluator<T, TDerivative>>(
                0, times.Count,
                this, tracker,
                delegate(MotionEvaluator<T, TDerivative> evaluator, int i)
                {
                    // Each call writes only slot i, so the output keeps time order whatever the
                    // scheduling.
                    JulianDate currentTime = times[i];
                    Motion<T, TDerivative> value = evaluator.Evaluate(currentTime, order);
                    results.SetItem(i, currentTime, value);
                });

            // After cancellation the partly filled collection is discarded and null is returned.
            // Callers must check for null.
            if (tracker != null && tracker.CancellationPending)
            {
                results = null;
            }
            return results;
        }

        #endregion

        #region IEvaluator Methods

        /// <summary>
        /// Gets a version of this evaluator that caches its results.
        /// </summary>
        public virtual IEvaluator GetCachingWrapper()
        {
            // Generic wrapper. Derived classes such as AxesEvaluator override this to return a
            // more specific caching type.
            return new CachingMotionEvaluator<T,TDerivative>(this);
        }

        #endregion
    }
}
