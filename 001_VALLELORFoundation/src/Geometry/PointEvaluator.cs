using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Provides poisiton, velocity, and acceleration evaluation of how a <see cref="Point"/> physically changes over time relative to another <see cref="Point"/>.
    /// </summary>
    /// <remarks>
    /// Users of <see cref="PointEvaluator"/> instances should not store the evaluators for very long periods of time.    
    /// Long-term storage of an evaluator can cause their source data to 
    /// remain in memory and never be released. Instead, store the definition of the position, or 
    /// use a <see cref="Motion"/> object to retain data from single calculations. 
    /// </remarks>
    public abstract class PointEvaluator : MotionEvaluator<Cartesian>
    {
        #region Constructor
        
        /// <summary>
        /// Creates a new PointEvaluator instance.
        /// </summary>
        protected PointEvaluator()
        {
        }

        /// <summary>
        /// Creates a PointEvaluator instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The PointEvaluator instance to be copied.</param>
        /// <param name="context">Contains information about data structures that have already been cloned</param>
        protected PointEvaluator(PointEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        #endregion
        
        #region Motion Evaluator methods

        /// <inheritdoc />
        public override IEvaluator GetCachingWrapper()
        {
            // Uses the point-specific cache wrapper.
            return new CachingPointEvaluator(this);
        }

        /// <summary>
        /// Returns a PointFixedOffset if this evaluator isn't time-varying and only returns a
        /// single value forever.  The implementation does not create a new evaluator if 
        /// it's not necessary.
        /// </summary>
        /// <param name="group">The group to create the evaluator in.</param>
        /// <returns>Either a new evaluator or this instance.</returns>
        public PointEvaluator SimplifyIfNotTimeVarying(EvaluatorGroup group)
        {
            // Only an evaluator that does not vary over time, and is defined in exactly one frame,
            // is replaced. With more than one frame it is returned unchanged.
            if (!IsTimeVarying)
            {
                TimeIntervalCollection<ReferenceFrame> definedIns = DefinedInIntervals;
                if (definedIns.Count == 1)
                {
                    // One evaluation at the interval start stands for every time. For example,
                    // position P in frame F becomes a PointFixedOffset of P in F.
                    Cartesian position = Evaluate(definedIns[0].Start);
                    return new PointFixedOffset(definedIns[0].Data, position).GetEvaluator(group);
                }
            }
            return this;
        }
        #endregion

        /// <summary>
        /// Returns a <see cref="TimeIntervalCollection{T}"/> that shows when this evaluator
        /// evaluates and what ReferenceFrame it is evaluating in.
        /// </summary>
        public abstract TimeIntervalCollection<ReferenceFrame> DefinedInIntervals { get; }

        /// <summary>
        /// Returns a <see cref="TimeIntervalCollection{T}"/> that shows when this evaluator
        /// evaluates and at a time not covered by this function it will consider the defined in
        /// for the constant value of the given frame.
        /// </summary>
        /// <param name="definedIn">The frame for constant value.</param>
        protected static TimeIntervalCollection<ReferenceFrame> CreateConstantDefinedIn(
            ReferenceFrame definedIn)
        {
            // One interval from JulianDate.MinValue to JulianDate.MaxValue, so every date maps to
            // the same frame.
            return new TimeIntervalCollection<ReferenceFrame>()
                {
                    new TimeInterval<ReferenceFrame>(JulianDate.MinValue, JulianDate.MaxValue, definedIn)
                };
        }
    }
}
