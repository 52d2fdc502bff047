using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// Access constraint representing the range rate between two links.
    /// </summary>
	/// <remarks>
	/// During an access computation, an access is not calculated until the range rate constraint is met.
	/// </remarks>
	public class RangeRateConstraint
        : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        /// <summary>
        /// This constant is not read anywhere in this class; the definition hash uses its own seed
        /// instead.
        /// </summary>
        private const int TypeHashCode = -683272304;
		System.IServiceProvider m_constrainedLink;
        LinkRole m_constrainedLinkEnd;

        /// <summary>
        /// Gets and sets the link to be constrained.
        /// </summary>
        public System.IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set { ThrowIfFrozen(); m_constrainedLink = value; }
        }

        /// <summary>
        /// Gets and sets from which point on the link to evaluate (start or stop point).
        /// </summary>
        public LinkRole ConstrainedLinkEnd
        {
            get { return m_constrainedLinkEnd; }
            set { ThrowIfFrozen(); m_constrainedLinkEnd = value; }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="RangeRateConstraint"/> class. 
        /// </summary>
        public RangeRateConstraint()
            : this(null, null, null, LinkRole.Start)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="RangeRateConstraint"/> class. 
        /// </summary>
        /// <param name="maximumValue">The maximum range rate value for the constraint constructed.</param>
        public RangeRateConstraint(double maximumValue)
            : this(null, null, maximumValue, LinkRole.Start)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="RangeRateConstraint"/> class. 
        /// </summary>
        /// <param name="constrainedLink">Constrained link to use.</param>
        /// <param name="maximumValue">The maximum range rate value for the constraint constructed.</param>
        public RangeRateConstraint(IServiceProvider constrainedLink, double maximumValue)
            : this(constrainedLink, null, maximumValue, LinkRole.Start)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="RangeRateConstraint"/> class. 
        /// </summary>
        /// <param name="minimumValue">The minimum range rate value for the constraint constructed.</param>
        /// <param name="maximumValue">The maximum range rate value for the constraint constructed.</param>
        public RangeRateConstraint(double minimumValue, double maximumValue)
            : this(null, minimumValue, maximumValue, LinkRole.Start)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="RangeRateConstraint"/> class. 
        /// </summary>
        /// <param name="constrainedLink">Constrained link to use.</param>
        /// <param name="minimumValue">The minimum range rate value for the constraint constructed.</param>
        /// <param name="maximumValue">The maximum range rate value for the constraint constructed.</param>
        public RangeRateConstraint(IServiceProvider constrainedLink, double minimumValue, double maximumValue)
            : this(constrainedLink, minimumValue, maximumValue, LinkRole.Start)
        {
        }

        /// <summary>
        /// All public constructors funnel here; a null bound leaves the base class default in
        /// place, so that side of the range is not set by this constructor.
        /// </summary>
        RangeRateConstraint(IServiceProvider constrainedLink, double? minimumValue, double? maximumValue, LinkRole end)
        {
			// Evaluation order 22 sits after the height above horizon constraint's 18, so the
			// builder can try cheaper or more restrictive checks first if it sorts by this value.
			EvaluationOrder = 22;
			m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = end;
            if (minimumValue.HasValue)
                MinimumValue = minimumValue.Value;
            if (maximumValue.HasValue)
                MaximumValue = maximumValue.Value;
        }

        /// <summary>
        /// Initializes a new RangeRateConstraint as a copy of an existing one.
        /// </summary>
        /// <param name="existingInstance">The RangeRateConstraint to duplicate.</param>
        /// <param name="context">The CopyContext for the copy operation.</param>
        protected RangeRateConstraint(RangeRateConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The link is remapped through the copy context so a deep copy points at the copied
            // link rather than the original one.
            m_constrainedLink = context.UpdateReference<IServiceProvider>(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        /// <summary>
        /// Returns a copy of this range rate constraint.
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new RangeRateConstraint(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(this.m_constrainedLink);
        }

        /// <summary>
        /// Computes the current definition hash code for the
        /// MinimumMaximumAccessConstraint-derived portion of this object.
        /// </summary>
        /// <returns>The definition hash code</returns>
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // The seed keeps this type's hash apart from other constraints that hash the same link
            // and end.
            return HashCode.Combine(30710562,
                DefinitionalObject.GetDefinitionHashCode(this.m_constrainedLink),
                this.m_constrainedLinkEnd.GetHashCode());
        }

        /// <summary>
        /// Builds the evaluator that analyzes the range rate between two links.
        /// </summary>
        /// <param name="builder">The builder to use to construct the evaluator.</param>
        /// <param name="group">The group for the evaluator being built.</param>
        /// <exception cref="ArgumentNullException"><paramref name="builder"/>
        /// is null.</exception>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (builder == null)
                throw new ArgumentNullException("builder");

            // The displacement vector is built once and shared by the minimum and maximum
            // evaluators.
            VectorDisplacement displacement = AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(this);

            // Only checked when both bounds are enabled, so a one-sided constraint never throws
            // here.
            if (IsMaximumEnabled && IsMinimumEnabled &&
                (MaximumValue < MinimumValue))
            {
                throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);
            }

            // Minimum and maximum become two separate evaluators, so either side can be switched
            // off on its own.
            if (IsMinimumEnabled)
            {
                AccessConstraintEvaluator minEval = group.CreateEvaluator<AccessConstraintEvaluator, bool, VectorDisplacement>(CreateEvaluator, true, displacement);
                builder.AddConstraintFunction(minEval);
            }

            if (IsMaximumEnabled)
            {
                AccessConstraintEvaluator maxEval = group.CreateEvaluator<AccessConstraintEvaluator, bool, VectorDisplacement>(CreateEvaluator, false, displacement);
                builder.AddConstraintFunction(maxEval);
            }
        }


        /// <summary>
        /// The vector evaluator is created inside the group callback so the group can share it
        /// between evaluators with the same inputs.
        /// </summary>
        AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMin, VectorDisplacement displacement)
        {
            VectorEvaluator vectorEval = displacement.GetEvaluator(group);
            return new Evaluator(group, this, isMin, vectorEval);
        }

        /// <summary>
        /// Determines whether another MinimumMaximumAccessConstraint is the same as this one.
        /// </summary>
        /// <param name="other">The other MinimumMaximumAccessConstraint.</param>
        /// <returns>Whether the arguments are the same.</returns>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            RangeRateConstraint otherPlatformConstraint = other as RangeRateConstraint;
            return otherPlatformConstraint != null &&
               DefinitionalObject.AreSameDefinition(m_constrainedLink, otherPlatformConstraint.m_constrainedLink) &&
               m_constrainedLinkEnd == otherPlatformConstraint.m_constrainedLinkEnd;
        }

        /// <summary>
        /// Evaluates range rate as the displacement velocity projected on the unit displacement
        /// direction; for position (3, 4, 0) and velocity (6, 8, 0) the range rate is 10, and a
        /// negative value means the ends are closing.
        /// </summary>
        sealed class Evaluator
            : MinMaxThresholdEvaluator
        {
            private VectorEvaluator m_evaluator;
            Evaluator<JulianDate> m_sampling;

            public override bool IsThreadSafe
            {
                // Thread safe only if every evaluator it holds is; the sampling evaluator is
                // optional.
                get { return (m_evaluator.IsThreadSafe && (m_sampling == null || m_sampling.IsThreadSafe)); }
            }

            public override bool IsTimeVarying
            {
                get { return (m_evaluator.IsTimeVarying || (m_sampling != null && m_sampling.IsTimeVarying)); }
            }

            public Evaluator(EvaluatorGroup group, RangeRateConstraint constraint, bool isMinimum, VectorEvaluator vectorEval)
                : base(constraint, isMinimum)
            {
                m_evaluator = vectorEval;

                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                {
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(constraint,
                        AccessConstraintSampling.StandardMaximumMotionPerSample, group);
                }
            }

            /// <summary>
            /// Copies the references first and then remaps them, so a copy inside a group points at
            /// copied evaluators.
            /// </summary>
            Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                m_sampling = existingInstance.m_sampling;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                m_sampling = context.UpdateReference(m_sampling);
            }

            /// <summary>
            /// Only the value is returned whatever order is asked for; no derivatives of the range
            /// rate are computed.
            /// </summary>
            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                // Order 1 is requested because the range rate needs the velocity as well as the
                // position.
                Motion<Cartesian> value = m_evaluator.Evaluate(x, 1);
                // A zero displacement cannot be normalized, so coincident link ends have no
                // defined direction here.
                UnitCartesian normalizedPosition = value.Value.Normalize();
                double rangeRate = value.FirstDerivative.Dot(normalizedPosition);
                return new Motion<double>(new double[] { GetConstraintValueFromFunctionValue(rangeRate) });
            }

            public override double Evaluate(JulianDate x)
            {
                Motion<Cartesian> value = m_evaluator.Evaluate(x, 1);
                double rangeRate = value.FirstDerivative.Dot(value.Value.Normalize());
                return GetConstraintValueFromFunctionValue(rangeRate);
            }

            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                // Falls back to the given time when no sampling evaluator exists or it is
                // unavailable, leaving the step choice to the caller.
                if ((m_sampling != null) && m_sampling.IsAvailable(x))
                    return m_sampling.Evaluate(x);
                return x;
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Availability follows the displacement only, not the sampling evaluator.
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                // Disposes only when called from Dispose, not from a finalizer; the sampling
                // evaluator may be null.
                if (disposing)
                {
                    m_evaluator.Dispose();
                    if (m_sampling != null)
                        m_sampling.Dispose();
                }
            }
        }
    }
}
