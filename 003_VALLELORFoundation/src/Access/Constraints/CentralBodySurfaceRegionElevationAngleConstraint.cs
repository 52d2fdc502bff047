using System;
using System.Collections.Generic;

using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Platforms;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    public class CentralBodySurfaceRegionElevationAngleConstraint : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        private const int TypeHashCode = -1016747388;
        private double m_granularity;
        private bool m_accessToWhole;
        private CentralBody m_centralBody;
        private IServiceProvider m_constrainedLink;
        private LinkRole m_constrainedLinkEnd;

        /// <summary>
        /// Gets or sets the link instance or its service provider to which the constraint applies. 
        /// This property is <see langword="null"/> when the constraint is
        /// not associated with a specific link instance (i.e., the global constraint).
        /// </summary>
        public IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set
            {
                // Every setter refuses changes once the object is frozen.
                ThrowIfFrozen();
                m_constrainedLink = value;
            }
        }

        /// <summary>
        /// Gets or sets the constrained link's role.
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
        /// Gets or sets the central body to use to obtain the target platform's central
        /// body surface region.
        /// </summary>
        public CentralBody CentralBody
        {
            get { return m_centralBody; }
            set
            {
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        /// <summary>
        /// Gets or sets the approximate size, in radians, of the chords used to discretize the 
        /// region's boundary curve for the purpose of constraint evaluation.
        /// </summary>
        public double Granularity
        {
            get { return m_granularity; }
            set
            {
                ThrowIfFrozen();
                m_granularity = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the constraint applies to entire object.
        /// If set to <see langword="true" /> then constraint is set
        /// to the observer target to only its concave bound.
        /// </summary>
        public bool AccessToWholeObject
        {
            get { return m_accessToWhole; }
            set
            {
                ThrowIfFrozen();
                m_accessToWhole = value;
            }
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public CentralBodySurfaceRegionElevationAngleConstraint()
            : this(null, LinkRole.Transmitter,
                   CentralBodiesFacet.GetFromContext().Earth,
                   0.0, null, null)
        {
        }

        /// <summary>
        /// Creates an instance with the specified central body and minimum elevation.
        /// </summary>
        /// <param name="centralBody">The central body to use to obtain the target
        /// platform's central body surface region.</param>
        /// <param name="minimumElevation">The minimum elevation, in radians, of the observer
        /// relative to the <paramref name="centralBody" />'s surface region.</param>
        public CentralBodySurfaceRegionElevationAngleConstraint(
            CentralBody centralBody,
            double minimumElevation)
            : this(null, LinkRole.Transmitter, centralBody,
                   minimumElevation, null, null)
        {
        }

        /// <summary>
        /// Creates an instance with the specified constrained link instance, central body, and minimum
        /// elevation.
        /// </summary>
        /// <param name="constrainedLink">The link instance, or its <see cref="IServiceProvider"/>, to which this constraint applies.
        /// If this value is <see langword="null"/>, then it is presumed that the constraint applies
        /// to all instances of the associated link definition, of which this constraint is a sub-element.</param>
        /// <param name="constrainedLinkEnd">The link's <see cref="LinkRole">role</see>
        /// that is being constrained.</param>
        /// <param name="centralBody">The central body to use to obtain the target
        /// platform's central body surface region.</param>
        /// <param name="minimumElevation">The minimum elevation, in radians, of the observer
        /// relative to the <paramref name="centralBody" />'s surface region.</param>
        public CentralBodySurfaceRegionElevationAngleConstraint(IServiceProvider constrainedLink,
                                                       LinkRole constrainedLinkEnd,
                                                       CentralBody centralBody,
                                                       double minimumElevation)
            : this(constrainedLink, constrainedLinkEnd, centralBody,
                   minimumElevation, null, null)
        {
        }

        /// <summary>
        /// Creates an instance with the specified minimum elevation.  The
        /// central body will be inferred from the <see cref="CentralBodiesFacet.GetFromContext">central
        /// bodies facet</see> of the active context.
        /// </summary>
        /// <param name="minimumElevation">The minimum elevation, in radians, of the observer
        /// relative to the central body's surface region.</param>
        public CentralBodySurfaceRegionElevationAngleConstraint(double minimumElevation)
            : this(null, LinkRole.Transmitter,
                   CentralBodiesFacet.GetFromContext().Earth,
                   minimumElevation, null, null)
        {
        }

        /// <summary>
        /// Creates an instance with the specified constrained link instance and minimum
        /// elevation.  The central body will be inferred from the <see cref="CentralBodiesFacet.GetFromContext">central
        /// bodies facet</see> of the active context.
        /// </summary>
        /// <param name="constrainedLink">The link instance, or its <see cref="IServiceProvider"/>, to which this constraint applies.
        /// If this value is <see langword="null"/>, then it is presumed that the constraint applies
        /// to all instances of the associated link definition, of which this constraint is a sub-element.</param>
        /// <param name="constrainedLinkEnd">The link's <see cref="LinkRole">role</see>
        /// that is being constrained.</param>
        /// <param name="minimumElevation">The minimum elevation, in radians, of the observer
        /// relative to the central body's surface region.</param>
        public CentralBodySurfaceRegionElevationAngleConstraint(IServiceProvider constrainedLink,
                                                       LinkRole constrainedLinkEnd,
                                                       double minimumElevation)
            : this(constrainedLink, constrainedLinkEnd,
                   CentralBodiesFacet.GetFromContext().Earth,
                   minimumElevation, null, null)
        {
        }

        private CentralBodySurfaceRegionElevationAngleConstraint(
            IServiceProvider constrainedLink,
            LinkRole constrainedLinkEnd,
            CentralBody centralBody,
            double? minimumElevation,
            double? maximumElevation,
            double? granularity)
        {
            // The default chord size is half a degree, used unless a granularity is passed in.
            m_granularity = 0.5 * Constants.RadiansPerDegree;
            // This sets where this constraint falls in the evaluation order relative to other
            // constraints.
            EvaluationOrder = 40;
            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = constrainedLinkEnd;
            m_centralBody = centralBody;

            if (minimumElevation.HasValue)
                MinimumValue = minimumElevation.Value;
            if (maximumElevation.HasValue)
                MaximumValue = maximumElevation.Value;
            if (granularity.HasValue)
                Granularity = granularity.Value;
        }

        /// <summary>
        /// Initializes a new instance that is a copy of the specified instance.
        /// </summary>
        /// <param name="existingInstance">Instance to copy.</param>
        /// <param name="context">The <see cref="CopyContext">copy context</see> to use when copying
        /// the instance.</param>
        protected CentralBodySurfaceRegionElevationAngleConstraint(CentralBodySurfaceRegionElevationAngleConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_granularity = 0.5 * Constants.RadiansPerDegree;

            m_accessToWhole = existingInstance.m_accessToWhole;
            m_granularity = existingInstance.m_granularity;
            // References are remapped through the copy context so a deep copy points at the copied
            // central body and link.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
            m_granularity = existingInstance.m_granularity;
        }

        #region Cloneable Interface

        /// <summary>
        /// Duplicates this instance.
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new CentralBodySurfaceRegionElevationAngleConstraint(this, context);
        }
        #endregion

        #region DefinitionalObject Methods

        /// <summary>
        /// Retrieves the dependents of the derived object.
        /// </summary>
        /// <param name="enumerator">This handle is used to report each of the dependents.</param>
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            // The link may be any object, so it is reported through EnumerateAnyObject.
            enumerator.EnumerateAnyObject(m_constrainedLink);
            enumerator.Enumerate(m_centralBody);
        }

        /// <summary>
        /// Computes the definition hash code without any regard for cached hash codes.
        /// </summary>
        /// <returns>
        /// The definition hash code.
        /// </returns>
        /// <remarks>
        /// This method must be overridden if the equality definition of the derived class is not the same as its base class. Typically,
        /// one calls the base class method versions before including one's own definition data.
        /// </remarks>
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // The fields hashed here must stay the same as those compared in
            // CheckForSameDefinition, so that equal definitions hash equally.
            return HashCode.Combine(-1783430054, DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                                                  m_constrainedLinkEnd.GetHashCode(),
                                                  DefinitionalObject.GetDefinitionHashCode(m_centralBody),
                                                  m_accessToWhole.GetHashCode(),
                                                  m_granularity.GetHashCode());
        }

        /// <summary>
        /// Determines if this instance has the same definition as another instance only assuming the base class matches.
        /// </summary>
        /// <param name="other">The other object to test.</param>
        /// <returns>
        /// 	<see langword="true"/> if the definition of objects are the Same; otherwise, <see langword="false"/>.
        /// </returns>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            CentralBodySurfaceRegionElevationAngleConstraint c = other as CentralBodySurfaceRegionElevationAngleConstraint;

            return (c != null
                    && DefinitionalObject.AreSameDefinition(m_centralBody, c.m_centralBody)
                    && m_granularity == c.m_granularity
                    && m_accessToWhole == c.m_accessToWhole
                    && DefinitionalObject.AreSameDefinition(m_constrainedLink, c.m_constrainedLink)
                    && m_constrainedLinkEnd == c.m_constrainedLinkEnd);
        }

        #endregion

        #region AccessConstraint Methods

        ///<summary>
        /// Builds an <see cref="ConstraintQueryBuilder"/> through which an access
        /// engine can obtain performant query evaluators that compute information
        /// about the constraint.
        /// </summary>
        /// <param name="builder">The query builder.</param>
        /// <param name="group">The evaluator group to use to create any evaluators.</param>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (builder == null)
                throw new ArgumentNullException("builder");

            if (CentralBody == null)
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);

            if (IsMinimumEnabled)
            {
                // Elevation limits are in radians and must lie within [-HalfPi, HalfPi].
                if (MinimumValue < -Constants.HalfPi)
                    throw new PropertyInvalidException("MinimumValue", PlatformsLocalization.ElevationCannotBeLessThanNinety);
                if (MinimumValue > Constants.HalfPi)
                    throw new PropertyInvalidException("MinimumValue", PlatformsLocalization.ElevationCannotBeGreaterThanNinety);
            }

            if (IsMaximumEnabled)
            {
                if (MaximumValue < -Constants.HalfPi)
                    throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.ElevationCannotBeLessThanNinety);
                if (MaximumValue > Constants.HalfPi)
                    throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.ElevationCannotBeGreaterThanNinety);
                // This is checked only when both limits are enabled; a lone maximum has no lower
                // bound to compare against.
                if (IsMinimumEnabled && MaximumValue < MinimumValue)
                    throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);
            }

            
            // With both limits enabled, two independent evaluators are registered. Each one tests
            // one bound through the isMin flag.
            if (IsMaximumEnabled && IsMinimumEnabled)
            {
                AccessConstraintEvaluator evaluatorMin = group.CreateEvaluator(CreateEvaluator, true);
                builder.AddConstraintFunction(evaluatorMin);

                AccessConstraintEvaluator evaluatorMax = group.CreateEvaluator(CreateEvaluator, false);
                builder.AddConstraintFunction(evaluatorMax);
            }
            else if (IsMaximumEnabled)
            {
                AccessConstraintEvaluator evaluator = group.CreateEvaluator(CreateEvaluator, false);
                builder.AddConstraintFunction(evaluator);
            }
            else if (IsMinimumEnabled)
            {
                AccessConstraintEvaluator evaluator = group.CreateEvaluator(CreateEvaluator, true);
                builder.AddConstraintFunction(evaluator);
            }
        }

        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMin)
        {
            if (m_constrainedLink == null)
                throw new PropertyInvalidException("ConstrainedLink", PropertyInvalidException.PropertyCannotBeNull);
            ILinkService link = m_constrainedLink.GetService(typeof(ILinkService)) as ILinkService;
            if (link == null)
                throw new ServiceNotAvailableException(typeof(ILinkService), m_constrainedLink);

            IServiceProvider targetProvider;
            IServiceProvider observerProvider;

            // The constrained end supplies the surface region, and the opposite end of the link is
            // the observer whose elevation is measured.
            if (m_constrainedLinkEnd == LinkRole.Receiver)
            {
                targetProvider = link.Receiver;
                observerProvider = link.Transmitter;
            }
            else
            {
                targetProvider = link.Transmitter;
                observerProvider = link.Receiver;
            }

            // The target end must provide a surface region and the observer end a location point.
            // Otherwise a ServiceNotAvailableException names the missing service and its provider.
            ICentralBodySurfaceRegionService target = targetProvider.GetService(typeof(ICentralBodySurfaceRegionService)) as ICentralBodySurfaceRegionService;
            if (target == null)
            {
                throw new ServiceNotAvailableException(typeof(ICentralBodySurfaceRegionService), targetProvider);
            }

            ILocationPointService observer = observerProvider.GetService(typeof(ILocationPointService)) as ILocationPointService;

            if (observer == null)
            {
                throw new ServiceNotAvailableException(typeof(ILocationPointService), observerProvider);
            }

            return new Evaluator(this, target, observer, isMin, group);
        }

        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            private PointEvaluator m_otherEval;
            private IList<Cartesian> m_points;
            private UnitCartesian[] m_normals;

            private bool m_accessToWhole;

            private Cartesian m_centroid;
            private UnitQuaternion m_fixed2Topo;

            private EllipsoidSurfaceRegion m_region;
            private Ellipsoid m_shape;

            private bool m_checkInterior;

            private VALLELOR.Foundation.Evaluator<JulianDate> m_sampling;


            public Evaluator(CentralBodySurfaceRegionElevationAngleConstraint constraint, ICentralBodySurfaceRegionService target, ILocationPointService other, bool isMinimum, EvaluatorGroup group)
                : base(constraint, isMinimum)
            {
                m_region = target.SurfaceRegion;
                m_shape = m_region.ReferenceSurface;
                // The observer position is evaluated in the central body's fixed frame, the same
                // frame as the boundary points computed from the reference ellipsoid.
                m_otherEval = GeometryTransformer.ObservePoint(other.LocationPoint, constraint.CentralBody.FixedFrame, group);
                m_accessToWhole = constraint.AccessToWholeObject;
                // The interior test is needed when the extreme sought is the highest elevation
                // anywhere on the region. That happens with a minimum and any-part access (some
                // point must be high enough), or with a maximum and whole-object access (no point
                // may be too high). The other two cases look for the lowest elevation over the
                // boundary vertices.
                m_checkInterior = (!m_accessToWhole && isMinimum) || (m_accessToWhole && !isMinimum);
                m_centroid = m_shape.CartographicToCartesian(m_region.Centroid);
                m_fixed2Topo = m_shape.NorthEastDownTransformation(m_centroid);
                var curve = m_region.BoundaryCurve;
                m_points = new List<Cartesian>();
                foreach (var boundaryVertex in curve.GetDiscretePoints(constraint.Granularity))
                {
                    var nextPoint = m_shape.CartographicToCartesian(boundaryVertex);
                    // Consecutive vertices closer than 1.0 in Cartesian distance are merged, which
                    // avoids degenerate chords in the neighbour refinement.
                    if (m_points.Count == 0 || !nextPoint.EqualsEpsilon(m_points[m_points.Count - 1], 1.0))
                        m_points.Add(m_shape.CartographicToCartesian(boundaryVertex));
                }
                // A repeated closing vertex is dropped so that the wrap-around neighbours form a
                // real chord rather than a zero-length one. FindNearestPoint divides by the
                // chord's squared length.
                if (m_points[m_points.Count - 1].EqualsEpsilon(m_points[0], Constants.Epsilon8))
                {
                    m_points.RemoveAt(m_points.Count - 1);
                }

                m_normals = new UnitCartesian[m_points.Count];
                for (int i = 0; i < m_points.Count; ++i)
                    m_normals[i] = m_shape.SurfaceNormalMotion(m_points[i]);

                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                {
                    var pointC = new PointCartographic(constraint.CentralBody, m_region.Centroid);
                    var frameC = new ReferenceFrame(pointC,
                                                    new AxesNorthEastDown(constraint.CentralBody, pointC));
                    // The sampling hint follows the observer's motion relative to a
                    // north-east-down frame at the region's centroid. It is built only when the
                    // constraint asks for function sampling suggestions.
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(frameC, other.LocationPoint, 0.05, group);
                }
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_sampling = existingInstance.m_sampling;
                m_otherEval = existingInstance.m_otherEval;
                m_accessToWhole = existingInstance.m_accessToWhole;
                m_checkInterior = existingInstance.m_checkInterior;
                // The vertex list and normal array are shared with the source evaluator, not
                // duplicated. They are only read after construction.
                m_points = existingInstance.m_points;
                m_normals = existingInstance.m_normals;
                m_centroid = existingInstance.m_centroid;
                m_fixed2Topo = existingInstance.m_fixed2Topo;
                m_region = context.UpdateReference(existingInstance.m_region);
                m_shape = context.UpdateReference(existingInstance.m_shape);
                // Evaluator references are remapped through the copy context after the field
                // copies.
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the evaluator references held by this object using the given copy context.
            /// </summary>
            /// <param name="context">The context.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_otherEval = context.UpdateReference(m_otherEval);
                m_sampling = context.UpdateReference(m_sampling);
            }

            /// <summary>
            /// Gets a suggested new sample time based on last sample time. If the evaluator does not return a better suggestion
            /// then it will return the same given date.
            /// </summary>
            /// <param name="date">The last sample time.</param>
            public override JulianDate GetNextSampleSuggestion(JulianDate date)
            {
                // Without a sampling evaluator, the given date is returned unchanged, meaning no
                // better suggestion.
                return m_sampling == null ? date : m_sampling.Evaluate(date);
            }

            /// <summary>
            /// Evaluates the Evaluator for a specific date and returns a point with the specified order of derivatives.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <param name="order">The order.</param>
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                return new Motion<double>(Evaluate(date));
            }

            /// <summary>
            /// Evaluates the Evaluator.
            /// </summary>
            /// <param name="date">The date.</param>
            public override double Evaluate(JulianDate date)
            {
                var point = m_otherEval.Evaluate(date) ;

                // The starting extreme is -HalfPi when searching for a maximum and +HalfPi when
                // searching for a minimum.
                var result = m_checkInterior ? -Constants.HalfPi : Constants.HalfPi;
                // A status of -1 makes the boundary search run whenever the interior test is
                // skipped.
                var insideStatus = -1.0;

                if (m_checkInterior)
                {
                    insideStatus = m_region.CheckPointInsideRegion(m_shape.CartesianToCartographic(point));
                    if (insideStatus > 0)
                    {
                        // An observer inside the region gets a value above HalfPi, scaled by the
                        // inside status. This keeps it above any boundary-derived elevation.
                        // Because insideStatus is then positive, the boundary search and the Asin
                        // step below are skipped and the raw value goes straight to
                        // GetConstraintValueFromFunctionValue.
                        result = Constants.HalfPi + insideStatus * 10.0;
                    }
                }

                if (insideStatus <= 0)
                {
                    var constraintIndex = 0;
                    var closestPointIndex = 0;
                    for (; constraintIndex < m_points.Count; constraintIndex++)
                    {
                        var position = point.Subtract(m_points[constraintIndex]);
                        var depth = position.Dot(m_normals[constraintIndex]);
                        // The dot with the surface normal divided by the range gives the sine of
                        // the elevation above the tangent plane at that vertex. For example, an
                        // offset of 1000 m along the normal and 1000 m sideways gives 1000 / 1414
                        // ≈ 0.707, which is about 45 degrees after Asin below. A zero-length
                        // offset, with the observer exactly on a vertex, divides by zero.
                        var currentDepth = depth / position.Magnitude;

                        // Sines are compared directly because Asin is monotonic on the range [-1,
                        // 1]. In the interior case the largest sine is kept, otherwise the
                        // smallest. The starting value of -HalfPi or +HalfPi is beyond any sine,
                        // so the first vertex always replaces it.
                        if (m_checkInterior && currentDepth >= result || !m_checkInterior && currentDepth <= result)
                        {
                            result = currentDepth;
                            closestPointIndex = constraintIndex;
                        }
                    }

                    if (m_checkInterior)
                    {
                        // The boundary is treated as closed, so the neighbours of the first and
                        // last vertices wrap around to the other end.
                        int previousIndex = closestPointIndex - 1;
                        if (previousIndex < 0)
                            previousIndex = m_points.Count - 1;
                        int nextIndex = closestPointIndex + 1;
                        if (nextIndex > m_points.Count - 1)
                            nextIndex = 0;
                        // The vertex search only samples the discretized boundary. Refining over
                        // the two chords adjacent to the best vertex lets a point partway along a
                        // chord score higher than either end.
                        result = FindMaximumElevationBetween(m_points[previousIndex], m_points[closestPointIndex], m_points[nextIndex], point);
                    }

                    // Rounding can push the ratio slightly past ±1. It is then clamped to ±HalfPi
                    // instead of letting Asin return NaN.
                    if (Math.Abs(result) <= 1.0)
                        result = Math.Asin(result);
                    else
                        result = result > 0.0 ? Constants.HalfPi : -Constants.HalfPi;
                }

                return GetConstraintValueFromFunctionValue(result);
            }

            private double FindMaximumElevationBetween(Cartesian pointA, Cartesian pointB, Cartesian pointC, Cartesian point)
            {
                var closesPointAB = FindNearestPoint(pointA, pointB, point);
                // The normal is taken at the nearest point on the chord, not at a vertex, so the
                // elevation is measured from the tangent plane there.
                var normalAB = m_shape.SurfaceNormalMotion(closesPointAB);
                var closestVectorAB = point.Subtract(closesPointAB);
                var depthAB = closestVectorAB.Dot(normalAB) / closestVectorAB.Magnitude;

                var closesPointBC = FindNearestPoint(pointB, pointC, point);
                var normalBC = m_shape.SurfaceNormalMotion(closesPointBC);
                var closestVectorBC = point.Subtract(closesPointBC);
                var depthBC = closestVectorBC.Dot(normalBC) / closestVectorBC.Magnitude;

                // The larger sine of the two adjacent chords is kept, matching the interior case,
                // which maximizes elevation.
                return Math.Max(depthAB, depthBC);
            }

            private static Cartesian FindNearestPoint(Cartesian pointA, Cartesian pointB, Cartesian point)
            {
                var direction = pointB.Subtract(pointA);
                // This is the projection parameter of the point onto the infinite line through A
                // and B, with 0 at A and 1 at B. For example, with A=(0,0,0), B=(10,0,0) and a
                // point at (4,3,0), t = 40 / 100 = 0.4, giving the nearest point (4,0,0). Values
                // outside [0, 1] are clamped to the nearer endpoint below.
                var t = (point.Dot(direction) - pointA.Dot(direction)) / direction.MagnitudeSquared;
                if (t >= 0.0 && t <= 1.0)
                    return direction.Multiply(t).Add(pointA);
                if (t < 0.0)
                    return pointA;
                return pointB;
            }

            /// <summary>
            /// Gets the interval for every instance of time during which the Evaluator will return a non-null value.
            /// The returned interval collection will be a subset of the provided time period parameter.
            /// </summary>
            /// <param name="consideredIntervals">A given interval to consider..</param>
            /// <returns>Availability of the evaluator.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_otherEval.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Checks if value is Available at the given date.
            /// </summary>
            /// <param name="date">Time to check.</param>
            public override bool IsAvailable(JulianDate date)
            {
                return m_otherEval.IsAvailable(date);
            }

            /// <summary>
            /// Gets a boolean that specifies whether the value of the function is constant/does not vary with time.
            /// </summary>
            public override bool IsTimeVarying
            {
                // The value varies with time if either the observer or the sampling hint does.
                get { return m_otherEval.IsTimeVarying || (m_sampling != null && m_sampling.IsTimeVarying); }
            }

            /// <summary>
            /// Gets a boolean that specifies if the evaluator is thread safe or not.
            /// </summary>
            public override bool IsThreadSafe
            {
                get { return m_otherEval.IsThreadSafe; }
            }


            /// <summary>
            /// Clones this instance.
            /// </summary>
            /// <returns>
            /// A new object that is a copy of this instance.
            /// </returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// When overridden in a derived class, takes actions related to releasing the evaluator.
            /// </summary>
            /// <remarks>This method is the polymorphic part of the Dispose function.</remarks>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Only the observer evaluator is disposed here.
                    m_otherEval.Dispose();
                }
            }
        }
        #endregion
    }
}
