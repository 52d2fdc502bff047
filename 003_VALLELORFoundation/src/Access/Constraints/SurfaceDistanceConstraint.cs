using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// A constraint that a pair of objects be within a given minimum and maximum distance over the surface of
    /// a central body.
    /// </summary>
    public class SurfaceDistanceConstraint : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        #region Fields

        private IServiceProvider m_constrainedLink;
        private LinkRole m_constrainedLinkEnd;
        private CentralBody m_centralBody;

        private const int TypeHashCode = -1849592226;
        private const int ConstraintEvaluationOrder = 20;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the link whose end this constraint is observed from. This object
        /// is either the <see cref="Platform"/> itself or one of the <see cref="IPlatformSensor"/>
        /// instances that are present on the <see cref="Platform"/>.
        /// </summary>
        public IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set
            {
                ThrowIfFrozen();
                m_constrainedLink = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="VALLELOR.Foundation.Access.LinkRole"/>.
        /// </summary>	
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
        /// Gets or sets the central body that the point is observed from.
        /// </summary>
        /// <value>
        /// The central body that the point is observed from.
        /// </value>
        public CentralBody CentralBody
        {
            get { return m_centralBody; }
            set
            {
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SurfaceDistanceConstraint"/> class with
        /// a minimum value of zero and a maximum value of <see cref="double.PositiveInfinity "/>.
        /// </summary>
        public SurfaceDistanceConstraint()
            : this(null, LinkRole.StartPointFirst,
                CentralBodiesFacet.GetFromContext().Earth, default(double?), default(double?))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SurfaceDistanceConstraint"/> class
        /// with the given minimum and maximum values.
        /// </summary>
        /// <param name="centralBody">The central body that the surface distance is observed from.</param>
        /// <param name="minimumValue">The minimum distance.</param>
        /// <param name="maximumValue">The maximum distance.</param>
        public SurfaceDistanceConstraint(CentralBody centralBody, double minimumValue, double maximumValue)
            : this(null, LinkRole.StartPointFirst, centralBody, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SurfaceDistanceConstraint"/> class
        /// with the given minimum and maximum values.
        /// </summary>
        /// <param name="minimumValue">The minimum distance.</param>
        /// <param name="maximumValue">The maximum distance.</param>
        public SurfaceDistanceConstraint(double minimumValue, double maximumValue)
            : this(null, LinkRole.StartPointFirst, CentralBodiesFacet.GetFromContext().Earth,
                minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SurfaceDistanceConstraint"/> class
        /// with the given values.
        /// </summary>
        /// <param name="constrainedLink">Which link to constrain.</param>
        /// <param name="constrainedLinkEnd">Which end of the link to constrain.</param>
        /// <param name="centralBody">The central body that the surface distance is observed from.</param>
        /// <param name="minimumValue">The minimum distance.</param>
        /// <param name="maximumValue">The maximum distance.</param>
        public SurfaceDistanceConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, CentralBody centralBody,
            double minimumValue, double maximumValue)
            : this(constrainedLink, constrainedLinkEnd, centralBody, (double?)minimumValue, (double?)maximumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SurfaceDistanceConstraint"/> class.
        /// </summary>
        private SurfaceDistanceConstraint(IServiceProvider constrainedLink,
            LinkRole constrainedLinkEnd, CentralBody centralBody, double? minimumValue, double? maximumValue)
        {
            // The constructor sets EvaluationOrder to 35, which replaces the unused
            // ConstraintEvaluationOrder constant of 20; the constructor's value is the one the
            // constraint actually carries.
            EvaluationOrder = 35;
            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = constrainedLinkEnd;
            m_centralBody = centralBody;
            // Minimum and maximum are nullable so the parameterless constructor can leave the base
            // class defaults untouched instead of writing explicit values that would enable a
            // bound.
            if (minimumValue.HasValue)
                MinimumValue = minimumValue.Value;
            if (maximumValue.HasValue)
                MaximumValue = maximumValue.Value;
        }

        #endregion

        #region Cloning

        /// <summary>
        /// Initializes a new instance of the <see cref="SurfaceDistanceConstraint"/> class from an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy data from.</param>
        /// <param name="context">The context of the copy operation.</param>
        protected SurfaceDistanceConstraint(SurfaceDistanceConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Central body and link go through the copy context so a deep copy can substitute
            // copied instances; the link end is an enum value and is copied as is.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        #endregion

        #region DefinitionalObject implementation

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            // Two constraints match only if central body, link and link end all match; the base
            // class handles the minimum and maximum values.
            var distance = other as SurfaceDistanceConstraint;
            return distance != null &&
                   DefinitionalObject.AreSameDefinition(m_centralBody, distance.m_centralBody) &&
                   DefinitionalObject.AreSameDefinition(m_constrainedLink, distance.m_constrainedLink) &&
                   m_constrainedLinkEnd == distance.m_constrainedLinkEnd;
        }

        /// <inheritdoc />
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (builder == null)
                throw new ArgumentNullException("builder");
            if (m_centralBody == null)
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);
            // The property is checked here rather than the field, though both give the same value.
            if (ConstrainedLink == null)
                throw new PropertyInvalidException("ConstrainedLink", PropertyInvalidException.PropertyCannotBeNull);

            // Fetch the displacement vector that is being examined by the constraint
            VectorDisplacement displacementVector = AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(this);
            // The final point is rebuilt as the initial point plus the displacement vector, so
            // both ends are measured consistently from whichever end the link role selects.
            Point initialPoint = displacementVector.InitialPoint;
            Point finalPoint = new PointVectorToPoint(displacementVector, initialPoint);

            // Inverted bounds are rejected before any evaluator is created, so a bad range adds no
            // constraint functions at all.
            if (IsMaximumEnabled &&
                IsMinimumEnabled &&
                MaximumValue < MinimumValue)
                throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);

            // Add a constraint for the minimum if needed.
            if (IsMinimumEnabled)
            {
                // A surface distance is never negative, so a negative minimum is rejected here
                // instead of being accepted as always satisfied.
                if (MinimumValue < 0)
                    throw new PropertyInvalidException("MinimumValue", PlatformsLocalization.MinimumCannotBeLessThanZero);

                // The minimum and maximum each get their own evaluator, distinguished only by the
                // isMinimum flag. The group creates evaluators from the same factory and
                // arguments, so it can share them.
                AccessConstraintEvaluator evaluator = group.CreateEvaluator<AccessConstraintEvaluator, bool, Point, Point>(
                    CreateEvaluator, true, initialPoint, finalPoint);
                builder.AddConstraintFunction(evaluator);
            }

            // Add a constraint for the maximum if needed.
            if (IsMaximumEnabled)
            {
                // A negative maximum could never be met, so it is rejected here.
                if (MaximumValue < 0)
                    throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanZero);

                AccessConstraintEvaluator evaluator = group.CreateEvaluator<AccessConstraintEvaluator, bool, Point, Point>(
                    CreateEvaluator, false, initialPoint, finalPoint);
                builder.AddConstraintFunction(evaluator);
            }
        }

        /// <summary>
        /// This factory matches the delegate shape the evaluator group expects, so the group can
        /// build the evaluator itself.
        /// </summary>
        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMinimum,
            Point initialPoint, Point finalPoint)
        {
            return new Evaluator(this, isMinimum, initialPoint, finalPoint, group);
        }

        #endregion

        #region AccessConstraint Overrides

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new SurfaceDistanceConstraint(this, context);
        }

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_centralBody);
            enumerator.EnumerateAnyObject(m_constrainedLink);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // This seed differs from TypeHashCode; the fields are combined in the same order they
            // are compared in CheckForSameDefinition.
            return HashCode.Combine(-1781784613,
                DefinitionalObject.GetDefinitionHashCode(m_centralBody),
                DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                m_constrainedLinkEnd.GetHashCode());
        }

        #endregion

        #region Local Evaluator

        /// <summary>
        /// This evaluator measures the geodesic distance along the central body's ellipsoid between
        /// the two link ends, then maps it to a signed threshold value through the base class.
        /// </summary>
        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            private Ellipsoid m_shape;
            private MotionEvaluator<Cartographic> m_initialPointEvaluator;
            private MotionEvaluator<Cartographic> m_finalPointEvaluator;
            private Evaluator<JulianDate> m_sampling;

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                get
                {
                    // The sampling evaluator exists only when sampling suggestions are enabled, so
                    // a null one does not affect thread safety.
                    return m_initialPointEvaluator.IsThreadSafe &&
                           m_finalPointEvaluator.IsThreadSafe &&
                           (m_sampling == null || m_sampling.IsThreadSafe);
                }
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                get
                {
                    // Even fixed endpoints give a time-varying result if the sampling evaluator
                    // varies with time.
                    return m_initialPointEvaluator.IsTimeVarying ||
                           m_finalPointEvaluator.IsTimeVarying ||
                           (m_sampling != null && m_sampling.IsTimeVarying);
                }
            }

            public Evaluator(SurfaceDistanceConstraint constraint, bool isMinimum,
                Point initialPoint, Point apparentFinalPoint, EvaluatorGroup group)
                : base(constraint, isMinimum)
            {
                // Save the shape
                m_shape = constraint.CentralBody.Shape;

                // Both ends are observed in the same group, so evaluators that match another
                // constraint's can be shared.
                m_initialPointEvaluator = constraint.CentralBody.ObserveCartographicPoint(initialPoint, group);

                m_finalPointEvaluator = constraint.CentralBody.ObserveCartographicPoint(apparentFinalPoint, group);

                // Create a sampling function
                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(
                        constraint, AccessConstraintSampling.StandardMaximumMotionPerSample, group);
            }

            /// <summary>
            /// The fields are copied first and then remapped as one step, so the copy constructor
            /// and UpdateEvaluatorReferences stay in step.
            /// </summary>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_shape = existingInstance.m_shape;
                m_initialPointEvaluator = existingInstance.m_initialPointEvaluator;
                m_finalPointEvaluator = existingInstance.m_finalPointEvaluator;
                m_sampling = existingInstance.m_sampling;

                UpdateEvaluatorReferences(context);
            }

            /// <inheritdoc/>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_initialPointEvaluator = context.UpdateReference(m_initialPointEvaluator);
                m_finalPointEvaluator = context.UpdateReference(m_finalPointEvaluator);
                m_sampling = context.UpdateReference(m_sampling);
            }

            /// <inheritdoc />
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // Only the value is returned, whatever order is asked for; no derivatives are
                // computed.
                return new Motion<double>(new[] { Evaluate(date) });
            }

            /// <inheritdoc />
            public override double Evaluate(JulianDate x)
            {
                Cartographic initial = m_initialPointEvaluator.Evaluate(x);
                Cartographic final = m_finalPointEvaluator.Evaluate(x);
                // Both cartographic positions are on the same body's shape. Heights are dropped
                // because the geodesic runs along the surface.
                var surfaceGeodesic = new EllipsoidGeodesic(m_shape, initial, final);
                double sample = surfaceGeodesic.SurfaceDistance;
                return GetConstraintValueFromFunctionValue(sample);
            }

            /// <inheritdoc />
            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                // When no sampling suggestion exists, or it is unavailable at x, x itself is
                // returned to mean there is no suggested next step.
                if (m_sampling != null && m_sampling.IsAvailable(x))
                    return m_sampling.Evaluate(x);
                return x;
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // The distance is defined only where both endpoints can be evaluated, so the two
                // availabilities are intersected.
                return m_initialPointEvaluator.GetAvailabilityIntervals(consideredIntervals).
                    Intersect(m_finalPointEvaluator.GetAvailabilityIntervals(consideredIntervals));
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_initialPointEvaluator.IsAvailable(date) && m_finalPointEvaluator.IsAvailable(date);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The endpoint evaluators are always created in the constructor, so only the
                    // sampling evaluator needs a null check.
                    m_initialPointEvaluator.Dispose();
                    m_finalPointEvaluator.Dispose();
                    if (m_sampling != null)
                    {
                        m_sampling.Dispose();
                    }
                }
            }
        }

        #endregion
    }
}
