/*
 * Builds access-constraint evaluators that compare the elevation seen from one link end with the
 * elevation an azimuth-elevation mask obscures in that direction. The outer class stores which
 * link and which end to constrain. BuildQueryEvaluator fetches the mask from that end through
 * IAzimuthElevationMaskService, checks the bounds, and registers one nested Evaluator for each
 * enabled bound. Each Evaluator reads azimuth, elevation and range from the mask's central body,
 * asks the mask for the obscured elevation at that azimuth and range, and passes the margin to the
 * base threshold logic. Property setters throw once the object is frozen, so configuration must be
 * finished before freezing.
 */
using System;
using VALLELOR.Foundation.Access.Constraints;
using VALLELOR.Foundation.Terrain;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation;

namespace VALLELOR.Foundation.Access.Constraints
{
    public class AzimuthElevationMaskConstraint : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        private const int TypeHashCode = -1896869487;
        /// <summary>
        /// Constructors that take no link leave this null, so it has to be assigned before
        /// BuildQueryEvaluator resolves the end to constrain.
        /// </summary>
        private IServiceProvider m_constrainedLink;
        private LinkRole m_constrainedLinkEnd;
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
        /// Defaults to the transmitter end, a minimum of 0 and no explicit maximum.
        /// </summary>
        public AzimuthElevationMaskConstraint()
            : this(null, LinkRole.Transmitter, 0, null)
        {
        }

        public AzimuthElevationMaskConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd)
            : this(constrainedLink, constrainedLinkEnd, 0, null)
        {
        }

        public AzimuthElevationMaskConstraint(double minimumValue)
            : this(null, LinkRole.Transmitter, minimumValue, null)
        {
        }

        public AzimuthElevationMaskConstraint(
            IServiceProvider constrainedLink,
            LinkRole constrainedLinkEnd,
            double minimumValue)
            : this(constrainedLink, constrainedLinkEnd, minimumValue, null)
        {
        }

        public AzimuthElevationMaskConstraint(
            double minimumValue,
            double maximumValue)
            : this(null, LinkRole.Transmitter, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Both bounds are wrapped as nullable, so the private constructor assigns both of them.
        /// </summary>
        public AzimuthElevationMaskConstraint(
            IServiceProvider constrainedLink,
            LinkRole constrainedLinkEnd,
            double minimumValue,
            double maximumValue)
            : this(constrainedLink, constrainedLinkEnd,
                new double?(minimumValue),
                new double?(maximumValue))
        {
        }
        /// <summary>
        /// Every public constructor ends up here. A null bound leaves MinimumValue or MaximumValue
        /// untouched, so the base class's own setting stays in force. A supplied bound goes through
        /// the property setter.
        /// </summary>
        private AzimuthElevationMaskConstraint(
            IServiceProvider constrainedLink,
            LinkRole constrainedLinkEnd,
            double? minimumValue,
            double? maximumValue)
        {
            // Every instance gets evaluation order 50, whichever constructor is used;
            // ElevationAngleRateConstraint uses 22.
            EvaluationOrder = 50;
            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = constrainedLinkEnd;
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
        /// The link goes through context.UpdateReference, so the copy context may substitute its
        /// own copy of the link. The end is an enum and is copied by value.
        /// </summary>
        protected AzimuthElevationMaskConstraint(AzimuthElevationMaskConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        public override Object Clone(CopyContext context)
        {
            return new AzimuthElevationMaskConstraint(this, context);
        }

        /// <summary>
        /// Only the link is reported as a dependency, because the mask is not stored here; it is
        /// fetched from the link end at build time.
        /// </summary>
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(m_constrainedLink);
        }

        /// <summary>
        /// Mixes a fixed seed with the link's definition hash and the end. These are the same two
        /// fields that CheckForSameDefinition compares, so equal definitions hash alike, and adding
        /// a field means changing both methods.
        /// </summary>
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            return HashCode.Combine(
                -1671405756,
                DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                m_constrainedLinkEnd.GetHashCode());
        }

        /// <summary>
        /// The mask service, the mask and the displacement are all obtained before any bound is
        /// checked. A missing service or mask therefore throws even when the bounds are also
        /// invalid. Bounds must lie within [−π/2, π/2].
        /// </summary>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }
            // Resolves the end to constrain from this constraint's link settings. That end must
            // expose IAzimuthElevationMaskService and a non-null Mask, or building fails.
            IServiceProvider constrainedLink = AccessConstraintHelper.GetConstrainedLinkEnd(this);
            var maskService = constrainedLink.GetService(typeof(IAzimuthElevationMaskService)) as IAzimuthElevationMaskService;
            if (maskService == null)
            {
                throw new ServiceNotAvailableException(typeof(IAzimuthElevationMaskService), constrainedLink);
            }
            var mask = maskService.Mask;
            if (mask == null)
            {
                throw new InvalidOperationException(
                    PlatformsLocalization.ConstrainedLinkEndDoesNotHaveAzElMask);
            }
            var displacement = AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(this);
            // For example, a minimum of 0.2 and a maximum of 0.1, both enabled, throw here; equal
            // bounds pass.
            if (IsMaximumEnabled && IsMinimumEnabled && MaximumValue < MinimumValue)
            {
                throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);
            }
            if (IsMinimumEnabled)
            {
                // A minimum of exactly −π/2 is accepted, while −π/2 − 0.01 throws.
                if (MinimumValue < -Constants.HalfPi)
                {
                    throw new PropertyInvalidException("MinimumValue",
                        PlatformsLocalization.ElevationCannotBeLessThanNinety);
                }
                // The group calls the CreateEvaluator factory with these arguments; true marks the
                // evaluator for the minimum bound.
                var mins = group.CreateEvaluator(CreateEvaluator,
                    true,
                    displacement,
                    mask);
                builder.AddConstraintFunction(mins);
            }
            if (IsMaximumEnabled)
            {
                if (MaximumValue > Constants.HalfPi)
                {
                    throw new PropertyInvalidException("MaximumValue",
                        PlatformsLocalization.ElevationCannotBeGreaterThanNinety);
                }
                var maxes = group.CreateEvaluator(CreateEvaluator,
                    false,
                    displacement,
                    mask);
                builder.AddConstraintFunction(maxes);
            }
        }
        /// <summary>
        /// The az/el/range evaluator is taken from the mask's CentralBody, not from a property of
        /// this constraint.
        /// </summary>
        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMin, VectorDisplacement displacement,
            IAzimuthElevationMask mask)
        {
            MotionEvaluator<AzimuthElevationRange> rangeEvaluator
                = mask.CentralBody.GetAzimuthElevationRangeEvaluator(displacement, group);
            return new Evaluator(group, this, isMin, rangeEvaluator, mask);
        }
        /// <summary>
        /// Evaluates one bound; the base class receives the constraint and whether this evaluator
        /// is for the minimum.
        /// </summary>
        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            private IAzimuthElevationMask m_mask;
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
            public Evaluator(EvaluatorGroup group,
                AzimuthElevationMaskConstraint constraint,
                bool isMinimum,
                MotionEvaluator<AzimuthElevationRange> evaluator,
                IAzimuthElevationMask mask)
                : base(constraint, isMinimum)
            {
                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                {
                    // A fixed limit of 0.068 is passed here, where ElevationAngleRateConstraint
                    // passes AccessConstraintSampling.StandardMaximumMotionPerSample.
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(constraint, 0.068, group);
                }
                m_evaluator = evaluator;
                m_mask = mask;
            }

            /// <summary>
            /// References are copied first, and then UpdateEvaluatorReferences remaps them through
            /// the context. m_mask is remapped directly here.
            /// </summary>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_mask = context.UpdateReference(existingInstance.m_mask);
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
            /// The order argument is not consulted; the result is built from the single value
            /// returned by Evaluate(date).
            /// </summary>
            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                return new Motion<double>(Evaluate(x));
            }
            /// <summary>
            /// Azimuth is first brought into [0, 2π), so −π/2 becomes 3π/2 before the mask lookup.
            /// For example, an elevation of 0.3 where the mask obscures up to 0.1 gives a margin of
            /// 0.2 to the base conversion.
            /// </summary>
            public override double Evaluate(JulianDate date)
            {
                Motion<AzimuthElevationRange> range = GetMotion(date);
                double elevation = range.Value.Elevation;
                double az = Trig.ZeroToTwoPi(range.Value.Azimuth);
                double distance = range.Value.Range;
                double maxElevation = m_mask.GetMaximumObscuredElevation(az, distance);
                return GetConstraintValueFromFunctionValue(elevation - maxElevation);
            }
            /// <summary>
            /// With no sampling evaluator, or where it is unavailable, the input date is returned
            /// unchanged.
            /// </summary>
            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                if (m_sampling == null || !m_sampling.IsAvailable(x))
                {
                    return x;
                }
                return m_sampling.Evaluate(x);
            }
            /// <summary>
            /// Availability comes only from the range evaluator; the sampling evaluator's
            /// availability is checked separately in GetNextSampleSuggestion.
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
            /// Requests motion to first order, but Evaluate reads only Value from it.
            /// </summary>
            private Motion<AzimuthElevationRange> GetMotion(JulianDate x)
            {
                return m_evaluator.Evaluate(x, 1);
            }
            /// <summary>
            /// Disposes the range evaluator and any sampling evaluator; m_mask is not disposed
            /// here.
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
        /// Compares the same two fields as the hash. Any other type, or null, gives false.
        /// </summary>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            AzimuthElevationMaskConstraint otherTyped = other as AzimuthElevationMaskConstraint;

            return otherTyped != null
                && DefinitionalObject.AreSameDefinition(m_constrainedLink, otherTyped.m_constrainedLink)
                && m_constrainedLinkEnd == otherTyped.m_constrainedLinkEnd;
        }
    }
}
