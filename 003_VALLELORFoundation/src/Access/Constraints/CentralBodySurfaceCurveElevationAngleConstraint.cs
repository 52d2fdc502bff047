using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Access;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Platforms;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// Specifies a constraint relative to an provided <see cref="CentralBody"/>'s surface curve elevation.
    /// </summary>
    public class CentralBodySurfaceCurveElevationAngleConstraint : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        private const int TypeHashCode = 1715379986;

        private double m_granularity;
        private bool m_accessToWhole;
        private CentralBody m_centralBody;
        private IServiceProvider m_constrainedLink;
        private LinkRole m_constrainedLinkEnd;

        /// <summary>
        /// Get or sets the <see cref="IServiceProvider"/> for the link to be constrained.
        /// </summary>
        /// <value>
        /// The <see cref="IServiceProvider"/> for the link to be constrained.
        /// </value>
        public IServiceProvider ConstrainedLink
        {
            get
            {
                return m_constrainedLink;
            }
            set
            {
                ThrowIfFrozen();
                m_constrainedLink = value;
            }
        }

        /// <summary>
        /// Get or sets the role of the platform within the <see cref="ConstrainedLink"/> to be constrained.
        /// </summary>
        /// <value>
        /// This role of the platform within the <see cref="ConstrainedLink"/> to be constrained.
        /// </value>
        public LinkRole ConstrainedLinkEnd
        {
            get
            {
                return m_constrainedLinkEnd;
            }
            set
            {
                ThrowIfFrozen();
                m_constrainedLinkEnd = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="CentralBody"/> representing the central body relative to which elevation 
        /// should be computed.
        /// </summary>
        public CentralBody CentralBody
        {
            get
            {
                return m_centralBody;
            }

            set
            {
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum spacing between point sample.
        /// Increasing this value will cause the algorithm to check the vector between
        /// the points to make sure there is no elevation break.
        /// </summary>
        /// <exception cref="PropertyNotAppropriatelySettableException">this property is set when this object has been frozen.</exception>
        public double Granularity
        {
            get
            {
                return m_granularity;
            }

            set
            {
                ThrowIfFrozen();
                m_granularity = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the access is to the whole object,  as opposed to the last point. 
        /// The default is true. 
        /// Assume there are three points A, B and C, and the elevation from the observer to point A, B and C are 0, 
        /// 2 and 1 degree respectively, the observer is object 1, the target is satellite 2. 
        /// If this property is false, the satellite 2 will only be along its way over one of the points and the one
        /// will be the last point (A). Since there is no second point to interpolate and the only values available 
        /// are A=2 and B=1. If the user chooses the maximum elevation of 1.5 degree 
        /// (<c>constraint.MinimumValue = 1.5 * VALLELOR.Foundation.Constants.RadiansPerDegree</c>),
        /// the access will be avaliable for half of the time from A to B, from point A to point B, the 
        /// satellite crosses the 1.5 degree elevation line once.
        /// <para/>
        /// 
        /// If this property is true, we will compute the instantaneous elevation from the location point to 
        /// the surface curve. First, if the location point is close to the surface curve, we have satellite 2
        /// go cross A, B, C and back to A, the computed elevation will be less than and close to 0 degree, 
        /// so entire orbit for satellite 2 is all blocked by the terrain. If the location point is far from the 
        /// surface curve, since the range is larger, the 1.5 degree could be correspond to certain range, so 
        /// the access to the whole object can go across point A, even the target point doesn’t point to 
        /// any point on the surface.
        /// </summary>
        public bool AccessToWholeObject
        {
            get
            {
                return m_accessToWhole;
            }

            set
            {
                ThrowIfFrozen();
                m_accessToWhole = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="CentralBodySurfaceCurveElevationAngleConstraint"/>.
        /// </summary>
        public CentralBodySurfaceCurveElevationAngleConstraint()
            : this(null, LinkRole.Transmitter, Celestial.CentralBodiesFacet.GetFromContext().Earth, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="CentralBodySurfaceCurveElevationAngleConstraint"/>.
        /// </summary>
        /// <param name="minimumElevation">Minimum elevation angle allowed, in radians.</param>
        public CentralBodySurfaceCurveElevationAngleConstraint(double minimumElevation)
            : this(null, LinkRole.Transmitter, Celestial.CentralBodiesFacet.GetFromContext().Earth, minimumElevation)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="CentralBodySurfaceCurveElevationAngleConstraint"/>.
        /// </summary>
        /// <param name="constrainedLink">The link to be constrained.</param>
        /// <param name="constrainedLinkEnd">The role of the platform in the <paramref name="constrainedLink"/> to be constrained.</param>
        /// <param name="minimumElevation">Minimum elevation angle allowed, in radians.</param>
        public CentralBodySurfaceCurveElevationAngleConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd,
            double minimumElevation)
            : this(constrainedLink, constrainedLinkEnd, Celestial.CentralBodiesFacet.GetFromContext().Earth, minimumElevation)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="CentralBodySurfaceCurveElevationAngleConstraint"/>.
        /// </summary>
        /// <param name="centralBody">The <see cref="CentralBody"/> to constrain against.</param>
        /// <param name="minimumElevation">Minimum elevation angle allowed, in radians.</param>
        public CentralBodySurfaceCurveElevationAngleConstraint(CentralBody centralBody, double minimumElevation)
            : this(null, LinkRole.Transmitter, centralBody, minimumElevation)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="CentralBodySurfaceCurveElevationAngleConstraint"/>.
        /// </summary>
        /// <param name="constrainedLink">The link to be constrained.</param>
        /// <param name="constrainedLinkEnd">The role of the platform in the <paramref name="constrainedLink"/> to be constrained.</param>
        /// <param name="centralBody">The <see cref="CentralBody"/> to constrain against.</param> 
        /// <param name="minimumElevation">Minimum elevation angle allowed, in radians.</param>
        public CentralBodySurfaceCurveElevationAngleConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd,
            CentralBody centralBody, double minimumElevation)
            : this(constrainedLink, constrainedLinkEnd, centralBody, minimumElevation, null, null)
        {
        }

        private CentralBodySurfaceCurveElevationAngleConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd,
            CentralBody centralBody, double? minimumElevation, double? maximumElevation, double? granularity)
        {
            // Default sampling spacing is 0.5 degree in radians. The default is applied before the
            // optional arguments, so a supplied granularity goes through the frozen check in the
            // setter.
            m_granularity = 0.5 * Constants.RadiansPerDegree;
            m_accessToWhole = true;

            // Fixes this constraint's place in the evaluation order relative to other constraints.
            EvaluationOrder = 40;

            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = constrainedLinkEnd;
            m_centralBody = centralBody;
            if (minimumElevation.HasValue)
            { 
                MinimumValue = minimumElevation.Value;
            }
            if (maximumElevation.HasValue)
            {
                MaximumValue = maximumElevation.Value;
            }
            if (granularity.HasValue)
            { 
                Granularity = granularity.Value; 
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralBodySurfaceCurveElevationAngleConstraint"/> class from
        /// the provided <paramref name="existingInstance"/> and, where necessary, remaps references using the provided
        /// <paramref name="context"/>.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy from.</param>
        /// <param name="context">The object responsible for tracking references in the copy-construction graph.</param>
        public CentralBodySurfaceCurveElevationAngleConstraint(CentralBodySurfaceCurveElevationAngleConstraint existingInstance,
            CopyContext context)
            : base(existingInstance, context)
        {
            // These defaults are overwritten at once by the values copied from existingInstance.
            m_granularity = 0.5 * Constants.RadiansPerDegree;
            m_accessToWhole = true;

            m_accessToWhole = existingInstance.m_accessToWhole;
            m_granularity = existingInstance.m_granularity;
            // References are remapped through the copy context, so a deep copy points to the
            // copied body and link, not the originals.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        /// <inheritdoc/>
        public override object Clone(CopyContext context)
        {
            return new CentralBodySurfaceCurveElevationAngleConstraint(this, context);
        }

        /// <inheritdoc/>
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            // The link and central body are reported as dependencies because both determine the
            // evaluator's geometry.
            enumerator.EnumerateAnyObject(m_constrainedLink);
            enumerator.Enumerate(m_centralBody);
        }

        /// <inheritdoc/>
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // The hash covers the same fields that CheckForSameDefinition compares. Any field
            // added to one must be added to the other so that equal definitions hash alike.
            return HashCode.Combine(-65363687,
                                    DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                                    m_constrainedLinkEnd.GetHashCode(),
                                    DefinitionalObject.GetDefinitionHashCode(m_centralBody),
                                    m_accessToWhole.GetHashCode(),
                                    m_granularity.GetHashCode()
                                    );
        }

        /// <inheritdoc/>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            var otherCentralBody = other as CentralBodySurfaceCurveElevationAngleConstraint;
            return otherCentralBody != null &&
                   DefinitionalObject.AreSameDefinition(m_centralBody, otherCentralBody.m_centralBody) &&
                   m_accessToWhole == otherCentralBody.m_accessToWhole &&
                   m_granularity == otherCentralBody.m_granularity &&
                   DefinitionalObject.AreSameDefinition(m_constrainedLink, otherCentralBody.m_constrainedLink) &&
                   DefinitionalObject.AreSameDefinition(m_constrainedLinkEnd, otherCentralBody.m_constrainedLinkEnd);
        }

        /// <inheritdoc/>
        /// <exception cref="ArgumentNullException"><c>group</c> is null.</exception>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            if (m_centralBody == null)
            {
                throw new PropertyInvalidException("CentralBody");
            }

            // Elevation bounds must stay within [−π/2, π/2], which is the range asin can return.
            // Only enabled bounds are checked.
            if (IsMinimumEnabled && MinimumValue < -Constants.HalfPi)
            {
                throw new PropertyInvalidException("MinimumValue", PlatformsLocalization.ElevationCannotBeLessThanNinety);
            }

            if (IsMinimumEnabled && MinimumValue > Constants.HalfPi)
            {
                throw new PropertyInvalidException("MinimumValue", PlatformsLocalization.ElevationCannotBeGreaterThanNinety);
            }

            if (IsMaximumEnabled && MaximumValue < -Constants.HalfPi)
            {
                throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.ElevationCannotBeLessThanNinety);
            }

            if (IsMaximumEnabled && MaximumValue > Constants.HalfPi)
            {
                throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.ElevationCannotBeGreaterThanNinety);
            }

            // This is compared even when the minimum is disabled, so a stale MinimumValue can
            // still reject the maximum.
            if (IsMaximumEnabled && MaximumValue < MinimumValue)
            {
                throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);
            }

            // The flag is passed to CreateEvaluator as its isMinimum argument. With both bounds
            // enabled, one evaluator is built for each bound.
            bool isMinimumMaximumOrPositive = true;
            if (IsMaximumEnabled && IsMinimumEnabled)
            {
                var maximumEvaluator = group.CreateEvaluator<AccessConstraintEvaluator, bool>(CreateEvaluator, isMinimumMaximumOrPositive);
                builder.AddConstraintFunction(maximumEvaluator);
                var minimumEvaluator = group.CreateEvaluator<AccessConstraintEvaluator, bool>(CreateEvaluator, !isMinimumMaximumOrPositive);
                builder.AddConstraintFunction(minimumEvaluator);
            }
            else if (IsMaximumEnabled)
            {
                // Only the maximum is enabled, so the single evaluator is built with isMinimum
                // false.
                var maximumEvaluator = group.CreateEvaluator<AccessConstraintEvaluator, bool>(CreateEvaluator, !isMinimumMaximumOrPositive);
                builder.AddConstraintFunction(maximumEvaluator);
            }
            else if (IsMinimumEnabled)
            {
                var minimumEvaluator = group.CreateEvaluator<AccessConstraintEvaluator, bool>(CreateEvaluator, isMinimumMaximumOrPositive);
                builder.AddConstraintFunction(minimumEvaluator);
            }
        }

        /// <exception cref="ServiceNotAvailableException">
        /// The required <see cref="ICentralBodySurfaceCurveService"/> or <see cref="ILocationPointService"/> is not available.
        /// </exception>
        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMinimum)
        {
            // ConstrainedLink must be set before evaluators are built; the null case is not
            // checked here.
            var link = m_constrainedLink.GetService<ILinkService>();

            IServiceProvider target;
            IServiceProvider other;
            // The chosen end must carry the surface curve, and the opposite end must supply the
            // observing location point. Any role other than Receiver is treated as the transmitter
            // side.
            if (m_constrainedLinkEnd == LinkRole.Receiver)
            {
                target = link.Receiver;
                other = link.Transmitter;
            }
            else
            {
                target = link.Transmitter;
                other = link.Receiver;
            }

            var targetSurfaceCurveService = target.GetService<ICentralBodySurfaceCurveService>();
            if (targetSurfaceCurveService == null)
            {
                throw new ServiceNotAvailableException(typeof(ICentralBodySurfaceCurveService), target);
            }

            var locationPointService = other.GetService<ILocationPointService>();
            if (locationPointService == null)
            {
                throw new ServiceNotAvailableException(typeof(ILocationPointService), other);
            }

            return new Evaluator(this, targetSurfaceCurveService, locationPointService, isMinimum, group);
        }

        #region Evaluator
        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            PointEvaluator m_otherEval;
            IList<Cartesian> m_points;
            UnitCartesian[] m_normals;
            bool m_accessToWhole;
            Ellipsoid m_shape;
            bool m_isMinimum;
            Evaluator<JulianDate> m_sampling;

            public override bool IsThreadSafe
            {
                // Thread safety and time variation depend only on the wrapped evaluators. The
                // point and normal arrays are never written after construction.
                get { return m_otherEval.IsThreadSafe && (m_sampling == null || m_sampling.IsThreadSafe); }
            }

            public override bool IsTimeVarying
            {
                get { return m_otherEval.IsTimeVarying || (m_sampling != null && m_sampling.IsTimeVarying); }
            }

            public Evaluator(CentralBodySurfaceCurveElevationAngleConstraint constraint, ICentralBodySurfaceCurveService target,
                ILocationPointService other, bool isMinimum, EvaluatorGroup group)
                : base(constraint, isMinimum)
            {
                // The observer is expressed in the central body's fixed frame, the same frame as
                // m_points. The subtraction in GetElevation needs both in that frame.
                m_otherEval = GeometryTransformer.ObservePoint(other.LocationPoint, constraint.CentralBody.FixedFrame, group);
                m_shape = constraint.CentralBody.Shape;
                m_accessToWhole = constraint.AccessToWholeObject;
                m_isMinimum = isMinimum;
                m_points = new List<Cartesian>();
                // The curve is sampled at Granularity spacing and converted once to body-fixed
                // Cartesian points. This fixes the point count and the cost of every Evaluate
                // call; a smaller granularity gives more points.
                foreach (Cartographic boundaryCartographic in target.SurfaceCurve.GetDiscretePoints(constraint.Granularity))
                {
                    m_points.Add(m_shape.CartographicToCartesian(boundaryCartographic));
                }
                // Normals are precomputed in parallel with m_points, so m_normals[i] always
                // belongs to m_points[i]. GetElevation relies on this shared index.
                m_normals = new UnitCartesian[m_points.Count];
                for (var i = 0; i < m_points.Count; i++)
                {
                    m_normals[i] = m_shape.SurfaceNormalMotion(m_points[i]);
                }
                
                // Sampling hints are based on the observer's motion relative to a north-east-down
                // frame at the curve's initial point. The 0.07 is passed through to the step
                // evaluator unchanged.
                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                {
                    var start = new PointCartographic(constraint.CentralBody, target.SurfaceCurve.InitialPoint);
                    var referenceFrame = new ReferenceFrame(start, new AxesNorthEastDown(constraint.CentralBody, start));
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(referenceFrame, other.LocationPoint, 0.07,
                                                                                                 group);
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Evaluator"/> class from
            /// the provided <paramref name="existingInstance"/> and, where necessary, remaps references using the provided
            /// <paramref name="context"/>.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy from.</param>
            /// <param name="context">The object responsible for tracking references in the copy-construction graph.</param>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_sampling = existingInstance.m_sampling;
                m_otherEval = existingInstance.m_otherEval;
                m_accessToWhole = existingInstance.m_accessToWhole;
                m_isMinimum = existingInstance.m_isMinimum;
                // The point and normal collections are shared by reference with the copied
                // instance, not duplicated. They must stay read-only after construction for copies
                // to remain independent.
                m_points = existingInstance.m_points;
                m_normals = existingInstance.m_normals;
                m_shape = existingInstance.m_shape;

                // Only the wrapped evaluators are remapped to the copy graph; the geometry fields
                // stay shared.
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_otherEval = context.UpdateReference(m_otherEval);
                m_sampling = context.UpdateReference(m_sampling);
            }

            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                // Without a sampling evaluator, the suggestion is the given date itself, which
                // means no specific hint.
                if (m_sampling != null)
                    return m_sampling.Evaluate(x);
                return x;
            }

            /// <summary>
            /// Only the value is supplied; no derivatives are computed, whatever order is
            /// requested.
            /// </summary>
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // this is a zero-motion constraint.
                return new Motion<double>(Evaluate(date));
            }

            public override double Evaluate(JulianDate date)
            {
                // Get location point
                Cartesian toLocationPoint = m_otherEval.Evaluate(date);

                // Initialize elevation angle to the right extreme.
                double maxElevation = m_accessToWhole ? Constants.Pi : -Constants.Pi;
                int index = 0;

                // Find maximum elevation angle between every point
                for (int i = 0; i < m_points.Count; i++)
                {
                    // Each raw elevation passes through GetConstraintValueFromFunctionValue before
                    // comparison, so the extreme is chosen on the constrained value that the base
                    // class tests against the threshold.
                    double elevationInRadians = GetConstraintValueFromFunctionValue(GetElevation(i, toLocationPoint));

                    // Whole object: the curve passes only if every sample passes, so the least
                    // favourable sample decides. Nearest edge: the single most favourable sample
                    // decides.
                    if (m_accessToWhole)
                    {
                        if (elevationInRadians < maxElevation)
                        {
                            maxElevation = elevationInRadians;
                            index = i;
                        }
                    }
                    else
                    {
                        if (elevationInRadians > maxElevation)
                        {
                            maxElevation = elevationInRadians;
                            index = i;
                        }
                    }
                }

                // If not accessing to whole
                if (!m_accessToWhole)
                {
                    // The first sample has only a following segment, and the last has only a
                    // preceding one. The first branch is tested before the last, so with a single
                    // point index 0 reads m_points[1] and fails.
                    if (index == 0)
                    {
                        double firstLastIntervalElevation = FindElevationAngleAtNearestPoint(m_points[index], m_points[index + 1],
                                                                                             toLocationPoint);
                        maxElevation = Math.Max(maxElevation,
                                                GetConstraintValueFromFunctionValue(firstLastIntervalElevation));
                    }
                    else if (index == m_points.Count - 1)
                    {
                        double lastLastIntervalElevation = FindElevationAngleAtNearestPoint(m_points[index - 1], m_points[index],
                                                                                            toLocationPoint);
                        maxElevation = Math.Max(maxElevation,
                                                GetConstraintValueFromFunctionValue(lastLastIntervalElevation));
                    }
                    else
                    {
                        double lastLastIntervalElevation = FindElevationAngleAtNearestPoint(m_points[index - 1], m_points[index],
                                                                                            toLocationPoint);
                        double lastLastIntervalConstrainedElevation =
                            GetConstraintValueFromFunctionValue(lastLastIntervalElevation);
                        double nextIntervalElevation = FindElevationAngleAtNearestPoint(m_points[index], m_points[index + 1],
                                                                                        toLocationPoint);
                        double nextIntervalConstrainedElevation =
                            GetConstraintValueFromFunctionValue(nextIntervalElevation);
                        double maxPossibleConstrainedElevation = Math.Max(lastLastIntervalConstrainedElevation,
                                                                          nextIntervalConstrainedElevation);
                        maxElevation = Math.Max(maxElevation, maxPossibleConstrainedElevation);
                    }
                }

                return maxElevation;
            }

            /// <summary>
            /// Return the elevation angle of a query point to a surface point with the given index.
            /// </summary>
            /// <param name="index">The index of the surface point in m_points</param>
            /// <param name="toPosFixed">The query point in fixed coordinates.</param>
            /// <returns>The elevation angle in radians.</returns>
            double GetElevation(int index, Cartesian toPosFixed)
            {
                Cartesian surfacePoint = m_points[index];
                Cartesian rangeToGS = toPosFixed.Subtract(surfacePoint);

                //loc point to object
                double dotValue = m_normals[index].Dot(rangeToGS);
                
                // Elevation is asin(n·r / |r|), where n is the unit surface normal and r points
                // from the surface point to the query point. For example, with the query point
                // straight above, n·r = |r| and the elevation is π/2; with it on the local horizon
                // plane, n·r = 0 and the elevation is 0.
                return Math.Asin(dotValue / rangeToGS.Magnitude);
            }

            /// <summary>
            /// Find the elevation angle of a query point to the point on a given segment that is nearest to the query point.
            /// </summary>
            /// <param name="pointA">The beginning fixed point of the segment.</param>
            /// <param name="pointB">The ending fixed point of the segment.</param>
            /// <param name="point">The query fixed point.</param>
            /// <returns>The elevation angle in radians.</returns>
            double FindElevationAngleAtNearestPoint(Cartesian pointA, Cartesian pointB, Cartesian point)
            {
                // Find out nearest point to current gs point using calculus.
                Cartesian segment = pointB.Subtract(pointA);
                // Parameter of the projection of the query point onto the line through pointA and
                // pointB: t = (point − A)·(B − A) / |B − A|². For example, A=(0,0,0), B=(2,0,0),
                // point=(1,5,0) gives t = 2/4 = 0.5, the segment midpoint. If A and B coincide,
                // the divisor is zero and t is not a finite number.
                double t = (point.Dot(segment) - pointA.Dot(segment)) / segment.MagnitudeSquared;

                Cartesian nearestPoint;
                // Only a t between 0 and 1 lies on the segment; outside that range the nearest
                // point of the segment is the endpoint on that side.
                if (t >= 0.0 && t <= 1.0)
                {
                    nearestPoint = pointA.Add(segment.Multiply(t));
                }
                else
                {
                    nearestPoint = t < 0.0 ? pointA : pointB;
                }

                // The normal is computed at the interpolated point rather than taken from
                // m_normals, because the chord point generally lies below the ellipsoid surface
                // and matches neither endpoint's normal.
                var normal = m_shape.SurfaceNormalMotion(nearestPoint);
                var rangeToGS = point.Subtract(nearestPoint);
                double dotValue = normal.Dot(rangeToGS);
                // Same elevation formula as GetElevation: the asin of the component of the line of
                // sight along the normal, divided by its length. The result lies in [−π/2, π/2],
                // and it is not a finite number when the query point coincides with nearestPoint.
                return Math.Asin(dotValue / rangeToGS.Magnitude);
            }

            /// <inheritdoc/>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_otherEval.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <inheritdoc/>
            public override bool IsAvailable(JulianDate date)
            {
                return m_otherEval.IsAvailable(date);
            }

            /// <inheritdoc/>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources;
            /// <see langword="false"/> to release only unmanaged resources.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The sampling evaluator exists only when function sampling suggestions were
                    // enabled at construction, hence the null check.
                    m_otherEval.Dispose();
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
