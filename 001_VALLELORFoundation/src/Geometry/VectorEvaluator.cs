using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Evaluates the value of a <see cref="Vector"/> suitable for efficiently evaluating
    /// <see cref="Vector.GetEvaluator"/> at many times.
    /// </summary>
    public abstract class VectorEvaluator : MotionEvaluator<Cartesian>
    {
        /// <summary>
        /// Gets the collection of <see cref="Axes"/> in which this vector is formulated over one or more
        /// <see cref="TimeInterval">time intervals</see>.
        /// </summary>
        /// <remarks>
        /// If <see cref="IsTimeVarying"/> is false, the collection contains a single interval covering all time
        /// for which the vector is available (typically [julian date min value, julian date max value]). If
        /// <see cref="IsTimeVarying"/> is true, the collection might contain multiple
        /// intervals, each with a different <see cref="Axes"/> source.
        /// </remarks>
        /// <value>
        /// The collection of time intervals in which this vector is formulated.
        /// </value>
        public abstract TimeIntervalCollection<Axes> DefinedInIntervals { get; }

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorEvaluator"/> class.
        /// </summary>
        protected VectorEvaluator()
        { }

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance.</param>
        /// <param name="context">The context.</param>
        protected VectorEvaluator(VectorEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns an evaluator instance containing a cache that remembers intermediate values computed by this evaluator.
        /// </summary>
        /// <returns>A caching evaluator for this object.</returns>
        public override IEvaluator GetCachingWrapper()
        {
            // A new wrapper is created on each call, so separate calls do not share a cache.
            return new CachingVectorEvaluator(this);
        }

        /// <summary>
        /// Gets an equivalent vector evaluator that is constant if this evaluator is not time varying.
        /// </summary>
        /// <param name="group">The group of evaluators to which this evaluator belongs.</param>
        /// <returns>The simplified vector evaluator.</returns>
        /// <remarks>
        /// If <see cref="EvaluatorBase.IsTimeVarying"/> is false and there is exactly one time interval on
        /// <see cref="DefinedInIntervals"/>, this returns the evaluator of a <see cref="VectorFixed"/> holding the value
        /// at the start of that interval, expressed in the interval's <see cref="Axes"/>.  Otherwise, this instance is returned.
        /// </remarks>
        public VectorEvaluator SimplifyIfNotTimeVarying(EvaluatorGroup group)
        {
            // Only an evaluator that does not vary with time and has one interval is simplified;
            // several intervals mean different axes at different times, which one fixed vector
            // cannot express.
            if (!IsTimeVarying)
            {
                TimeIntervalCollection<Axes> intervals = DefinedInIntervals;
                if (intervals.Count == 1)
                {
                    // Because the value does not vary with time, the value at the interval start
                    // stands for the whole interval; this may be JulianDate.MinValue, so the
                    // evaluator must accept that date.
                    Cartesian value = Evaluate(intervals[0].Start);
                    // The fixed vector keeps the interval's axes, so the simplified evaluator is
                    // expressed in the same frame.
                    return new VectorFixed(intervals[0].Data, value).GetEvaluator(group);
                }
            }

            return this;
        }

        #endregion

        #region Non-Public Methods

        /// <summary>
        /// Creates a <see cref="TimeIntervalCollection{Axes}"/> instance containing a single interval from
        /// <see cref="JulianDate.MinValue"/> to <see cref="JulianDate.MaxValue"/> with the specific
        /// <see cref="Axes"/> instance set as the<see cref="TimeInterval{T}.Data"/> for that interval.
        /// </summary>
        /// <param name="definedIn">The axes in which a particular vector is define.</param>
        /// <returns>A <see cref="TimeIntervalCollection{Axes}"/> instance.</returns>
        protected static TimeIntervalCollection<Axes> CreateConstantDefinedIn(Axes definedIn)
        {
            // One interval from MinValue to MaxValue covers every date, which suits evaluators
            // whose frame never changes and lets SimplifyIfNotTimeVarying simplify them.
            return new TimeIntervalCollection<Axes>
                       {
                           new TimeInterval<Axes>(JulianDate.MinValue, JulianDate.MaxValue, definedIn)
                       };
        }
        #endregion
    }
}
