/*
 * Builds access-constraint evaluators that bound the rate at which elevation changes as seen from
 * one link end. The class stores a link, the end to constrain, and a central body; constructors
 * that take no body use Earth from CentralBodiesFacet.GetFromContext(). BuildQueryEvaluator
 * validates its inputs and registers one nested Evaluator for each enabled bound. Each Evaluator
 * asks the central body's az/el/range evaluator for first-order motion and uses the first
 * derivative of elevation as the function value. Setters throw once the object is frozen.
 */
using VALLELOR.Foundation.Access.Constraints;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation;
using System;

namespace VALLELOR.Foundation.Access.Constraints
{
    public class ElevationAngleRateConstraint : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        private const int TypeHashCode = -619341018;
        /// <summary>
        /// Provides the az/el/range evaluator. BuildQueryEvaluator throws PropertyInvalidException
        /// if this is null. When a constructor supplies Earth, it reads the current facet context
        /// at construction time, so a later change of context does not affect an existing instance.
        /// </summary>
        private CentralBody m_centralBody;
        private IServiceProvider m_constrainedLink;
        private LinkRole m_constrainedLinkEnd;
        public CentralBody CentralBody
        {
            get { return m_centralBody; }
            set
            {
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }
        public IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set
            {
                ThrowIfFrozen();
                m_constrainedLink = value;
            }
        }
        public LinkRole ConstrainedLinkEnd
        {
            get { return m_constrainedLinkEnd; }
            set
            {
                ThrowIfFrozen();
                m_constrainedLinkEnd = value;
            }
        }
        /// <summary>
        /// No link, the transmitter end, Earth, and neither bound assigned.
        /// AzimuthElevationMaskConstraint's default constructor, by contrast, sets a minimum of 0.
        /// </summary>
        public ElevationAngleRateConstraint()
            : this(null, LinkRole.Transmitter, CentralBodiesFacet.GetFromContext().Earth, null, null)
        {
        }

        public ElevationAngleRateConstraint(
            CentralBody centralBody,
            double minimumValue)
            : this(null, LinkRole.Transmitter, centralBody, new double?(minimumValue), null)
        {
        }

        public ElevationAngleRateConstraint(
            IServiceProvider constrainedLink,
            LinkRole constrainedLinkEnd,
            CentralBody centralBody,
            double minimumValue)
            : this(constrainedLink, constrainedLinkEnd, centralBody, new double?(minimumValue), null)
        {
        }

        public ElevationAngleRateConstraint(double minimumValue)
            : this(null, LinkRole.Transmitter, CentralBodiesFacet.GetFromContext().Earth, new double?(minimumValue), null)
        {
        }

        public ElevationAngleRateConstraint(
            IServiceProvider constrainedLink,
            LinkRole constrainedLinkEnd,
            double minimumValue)
            : this(constrainedLink, constrainedLinkEnd, CentralBodiesFacet.GetFromContext().Earth, new double?(minimumValue), null)
        {
        }

        /// <summary>
        /// The doubles convert implicitly to double?, so both bounds reach the private constructor
        /// as set.
        /// </summary>
        public ElevationAngleRateConstraint(
            CentralBody centralBody,
            double minimumValue,
            double maximumValue)
            : this(null, LinkRole.Transmitter, centralBody, minimumValue, maximumValue)
        {
        }

        public ElevationAngleRateConstraint(
            IServiceProvider constrainedLink,
            LinkRole constrainedLinkEnd,
            CentralBody centralBody,
            double minimumValue,
            double maximumValue) : this(constrainedLink, constrainedLinkEnd, centralBody, new double?(minimumValue), new double?(maximumValue))
        {
        }

        public ElevationAngleRateConstraint(
            double minimumValue,
            double maximumValue)
            : this(null, LinkRole.Transmitter, CentralBodiesFacet.GetFromContext().Earth, minimumValue, maximumValue)
        {
        }

        public ElevationAngleRateConstraint(
            IServiceProvider constrainedLink,
            LinkRole constrainedLinkEnd,
            double minimumValue,
            double maximumValue)
            : this(constrainedLink, constrainedLinkEnd, CentralBodiesFacet.GetFromContext().Earth, minimumValue, maximumValue)
        {
        }
        /// <summary>
        /// Every public constructor ends here. A null bound leaves the matching property untouched;
        /// a supplied bound goes through the setter.
        /// </summary>
        private ElevationAngleRateConstraint(
            IServiceProvider constrainedLink,
            LinkRole constrainedLinkEnd,
            CentralBody centralBody,
            double? minimumValue,
            double? maximumValue)
        {
            // Fixed for every instance of this constraint; AzimuthElevationMaskConstraint uses 50.
            EvaluationOrder = 22;
            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = constrainedLinkEnd;
            m_centralBody = centralBody;
            if (minimumValue.HasValue)
            {
                MinimumValue = minimumValue.Value;
            }
            if (maximumValue.HasValue)
            {
                MaximumValue = maximumValue.Value;
            }
        }

        /// <summary>
        /// The body and the link are remapped through the context so that a copy context can
        /// substitute its copies. The end is copied by value.
        /// </summary>
        protected ElevationAngleRateConstraint(ElevationAngleRateConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;

        }

        public override Object Clone(CopyContext context)
        {
            return new ElevationAngleRateConstraint(this, context);
        }

        /// <summary>
        /// The link is enumerated as an arbitrary object and the central body through the typed
        /// Enumerate overload.
        /// </summary>
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(m_constrainedLink);
            enumerator.Enumerate(m_centralBody);
        }

        /// <summary>
        /// Hashes all three defining fields, the same set that CheckForSameDefinition compares, so
        /// equal definitions hash alike. Any new field must be added to both methods.
        /// </summary>
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            return HashCode.Combine(
                939013641,
                DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                m_constrainedLinkEnd.GetHashCode(),
                DefinitionalObject.GetDefinitionHashCode(m_centralBody));
        }

        /// <summary>
        /// Unlike the mask constraint, this method checks group for null. The bounds are rates, so
        /// there is no ±π/2 limit; only maximum ≥ minimum is enforced. For example, a minimum of
        /// −0.01 with a maximum of 0.02 passes, while the reverse throws.
        /// </summary>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }
            if (CentralBody == null)
            {
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);
            }
            // The displacement is computed after the null checks and before the bound check, so a
            // failure inside the helper surfaces before an inverted-bounds error.
            var displacement = AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(this);
            if (IsMaximumEnabled && IsMinimumEnabled && MaximumValue < MinimumValue)
            {
                throw new PropertyInvalidException("maximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);
            }
            if (IsMinimumEnabled)
            {
                // true marks the minimum evaluator; the factory receives the displacement along
                // with it.
                AccessConstraintEvaluator mins = group.CreateEvaluator(CreateEvaluator, true, displacement);
                builder.AddConstraintFunction(mins);
            }
            if (IsMaximumEnabled)
            {
                AccessConstraintEvaluator maxes = group.CreateEvaluator(CreateEvaluator, false, displacement);
                builder.AddConstraintFunction(maxes);
            }
        }
        /// <summary>
        /// Uses the stored CentralBody, which BuildQueryEvaluator has already checked is non-null.
        /// </summary>
        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMin, VectorDisplacement displacement)
        {
            MotionEvaluator<AzimuthElevationRange> rangeEvaluator
                = this.CentralBody.GetAzimuthElevationRangeEvaluator(displacement, group);
            return new Evaluator(group, this, isMin, rangeEvaluator);
        }
        /// <summary>
        /// Evaluates one bound of the elevation rate; the base class receives the constraint and
        /// whether this evaluator is for the minimum.
        /// </summary>
        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            private MotionEvaluator<AzimuthElevationRange> m_evaluator;
            /// <summary>
            /// Null unless the constraint's sampling settings ask for function sampling
            /// suggestions; every member that reads it checks for null first.
            /// </summary>
            private Evaluator<JulianDate> m_sampling;
            public override bool IsThreadSafe
            {
                get
                {
                    // True only when the range evaluator is thread safe and the sampling
                    // evaluator, when present, is thread safe as well.
                    return m_evaluator.IsThreadSafe && (m_sampling == null || m_sampling.IsThreadSafe);
                }
            }
            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying || (m_sampling != null && m_sampling.IsTimeVarying); }
            }
            public Evaluator(
                EvaluatorGroup group,
                ElevationAngleRateConstraint constraint,
                bool isMinimum,
                MotionEvaluator<AzimuthElevationRange> motionEval)
                : base(constraint, isMinimum)
            {
                m_evaluator = motionEval;
                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                {
                    // Uses the standard per-sample motion limit, where the mask constraint passes
                    // a fixed 0.068.
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(
                        constraint, AccessConstraintSampling.StandardMaximumMotionPerSample, group);
                }
            }

            /// <summary>
            /// References are copied first, and then UpdateEvaluatorReferences remaps both through
            /// the context.
            /// </summary>
            private Evaluator(Evaluator existingInstance, CopyContext context)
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
            /// The order argument is not consulted; only the rate value is wrapped.
            /// </summary>
            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                return new Motion<double>(Evaluate(x));
            }
            /// <summary>
            /// Order 1 is requested because the function value is the first derivative of
            /// elevation, not the elevation itself. For example, if elevation moves from 0.50 to
            /// 0.51 over one time unit, a value of about 0.01 reaches the base conversion.
            /// </summary>
            public override double Evaluate(JulianDate x)
            {
                return GetConstraintValueFromFunctionValue(
                    m_evaluator.Evaluate(x, 1).FirstDerivative.Elevation
                    );
            }
            /// <summary>
            /// The sampling evaluator is used only if it exists and is available at x; otherwise x
            /// is returned unchanged.
            /// </summary>
            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                if (m_sampling != null && m_sampling.IsAvailable(x))
                {
                    return m_sampling.Evaluate(x);
                }
                return x;
            }
            /// <summary>
            /// Availability comes only from the range evaluator; the sampling evaluator is checked
            /// separately in GetNextSampleSuggestion.
            /// </summary>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }
            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }
            public override Object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }
            /// <summary>
            /// Disposes the range evaluator and, when present, the sampling evaluator.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_evaluator.Dispose();
                    if (m_sampling != null)
                    {
                        m_sampling.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// All three defining fields must match; any other type, or null, gives false.
        /// </summary>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            ElevationAngleRateConstraint otherTyped = other as ElevationAngleRateConstraint;

            return otherTyped != null
                && DefinitionalObject.AreSameDefinition(m_centralBody, otherTyped.m_centralBody)
                && DefinitionalObject.AreSameDefinition(m_constrainedLink, otherTyped.m_constrainedLink)
                && m_constrainedLinkEnd == otherTyped.m_constrainedLinkEnd;
        }
    }
}
