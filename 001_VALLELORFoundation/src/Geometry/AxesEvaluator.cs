using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Abstract base class for evaluators that compute the orientation of axes.
    /// </summary>
    public abstract class AxesEvaluator : MotionEvaluator<UnitQuaternion, Cartesian>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance with no parameters.
        /// </summary>
        protected AxesEvaluator()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance to copy from.</param>
        /// <param name="context">A CopyContext used for resolving references that were copied in addition to the containing object.
        /// </param>
        protected AxesEvaluator(AxesEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets a version of this evaluator that caches its results.
        /// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "0",
			Justification="Ensured in base MotionEvaluator.GetCachingWrapper()")]
        public override IEvaluator GetCachingWrapper()
        {
            // Replaces the generic MotionEvaluator wrapper with CachingAxesEvaluator.
            return new CachingAxesEvaluator(this);
        }
		#endregion

		#region SimplifyIfNotTimeVarying

		/// <summary>
		/// Returns an evaluator that only returns a constant value if this evaluator is not time varying.
		/// </summary>
		/// <param name="group">
		/// The EvaluatorGroup that created this evaluator, or null if not created by an EvaluatorGroup.
		/// </param>
		/// <returns>
		/// Itself if it is not TimeVarying; otherwise an evaluator that returns a constant value.
		/// </returns>
		public AxesEvaluator SimplifyIfNotTimeVarying(EvaluatorGroup group)
		{
			// Simplifies only when the evaluator does not vary and exactly one defined-in interval
			// exists. Zero or several intervals, or a time-varying evaluator, return this
			// unchanged.
			if (!IsTimeVarying)
			{
				var definedInIntervals = DefinedInIntervals;
				if (definedInIntervals.Count == 1)
				{
					// The constant orientation is sampled at the start of the single interval. For
					// an evaluator built with CreateConstantDefinedIn that date is
					// JulianDate.MinValue, so the evaluator must be evaluable there.
					var initialQuaternion = Evaluate(definedInIntervals[0].Start);
					return new AxesFixedOffset(definedInIntervals[0].Data, initialQuaternion).GetEvaluator(group);
				}
			}
			return this;
		}
		#endregion

        /// <summary>
        /// Creates a TimeIntervalCollection holding the given axes over all time.
        /// </summary>
        /// <param name="definedIn">The axes valid over all time.</param>
        protected static TimeIntervalCollection<Axes> CreateConstantDefinedIn(Axes definedIn)
        {
            // One interval from JulianDate.MinValue to MaxValue, so DefinedInIntervals has Count 1
            // and SimplifyIfNotTimeVarying can apply.
            return new TimeIntervalCollection<Axes> { new TimeInterval<Axes>(JulianDate.MinValue, JulianDate.MaxValue, definedIn) };
        }
        /// <summary>
        /// Gets all the Axes that this evaluator is valid.
        /// </summary>
        public abstract TimeIntervalCollection<Axes> DefinedInIntervals { get; }
    }
}
