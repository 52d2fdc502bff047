using System;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// An <see cref="AccessConstraint" /> that is satisfied when an object remains in or out of a latitude-longitude zone.
    /// </summary>
    /// <remarks>
    /// CartographicZoneConstraint is an AccessConstraint or ReferenceType, meaning that it has copy-by-reference
    /// semantics.
    /// </remarks>
    /// <threadsafety static="true" instance="false">
    /// Unless otherwise noted, all CartographicZoneConstraint methods are safe for concurrent access, but not when
    /// generating evaluators or when setting properties.
    /// 
    /// In order to perform concurrent operations, generate evaluators and share the resulting evaluators rather than
    /// calling evaluator generating method on many threads simultaneously.
    /// </threadsafety>
    /// <seealso cref="AccessConstraint" />
    /// <seealso cref="CartographicZoneConstraint.CentralBody"/>
    /// <seealso cref="CartographicZoneConstraint.ConstrainedObject"/>
    /// <seealso cref="CartographicZoneConstraint.IsInclusion"/>
    /// <seealso cref="AccessConstraint.EvaluationOrder"/>
    /// <seealso cref="CartographicZoneConstraint.Tolerance"/>
    public class CartographicZoneConstraint : AccessConstraint, ISingleObjectConstraint
    {
        private struct Zone
        {
            public double MinLatitude;
            public double MaxLatitude;
            public double MinLongitude;
            public double MaxLongitude;
        } 

        /// <summary>
        /// This constant is not used by the definition hash below, which seeds with its own
        /// literal.
        /// </summary>
        private const int TypeHashCode = 571833083;
        
        /// <summary>
        /// A struct, so assigning it into an evaluator copies the four bounds and later property
        /// changes do not reach evaluators already built.
        /// </summary>
        private Zone m_zone;
        
        /// <summary>
        ///  Gets or sets the minimum latitude of the cartographic zone.
        /// </summary>
        /// <remarks>
        /// MinimumLatitude is a property indicating the minimum latitude of desired zone. By default this value is -PI/2
        /// </remarks>
        public double MinimumLatitude
        {
            get { return m_zone.MinLatitude; }
            set
            {
                ThrowIfFrozen();
                m_zone.MinLatitude = value;
            }
        }

        /// <summary>
        ///  Gets or sets the maximum latitude of the cartographic zone.
        /// </summary>
        /// <remarks>
        /// MaximumLatitude is a property indicating the maximum latitude of desired zone. By default this value is PI/2
        /// </remarks>
        public double MaximumLatitude
        {
            get { return m_zone.MaxLatitude; }
            set
            {
                ThrowIfFrozen();
                m_zone.MaxLatitude = value;
            }
        }

        /// <summary>
        ///  Gets or sets the minimum longitude of the cartographic zone.
        /// </summary>
        /// <remarks>
        /// MinimumLongitude is a property indicating the minimum longitude of desired zone.
        /// By default this value is -PI
        /// 
        /// A limitation of this constraint is that the minimum longitude of the zone and
        /// the maximum longitude of the zone must be less than half a revolution apart.
        /// In other words, MinimumLongitude must be larger than MaximumLongitude - PI.
        /// </remarks>
        public double MinimumLongitude
        {
            get { return m_zone.MinLongitude; }
            set
            {
                ThrowIfFrozen();
                m_zone.MinLongitude = value;
            }
        }

        /// <summary>
        ///  Gets or sets the maximum longitude of the cartographic zone.
        /// </summary>
        /// <remarks>
        /// MaximumLongitude is a property indicating the maximum longitude of desired zone.
        /// By default this value is PI
        /// 
        /// A limitation of this constraint is that the minimum longitude of the zone and
        /// the maximum longitude of the zone must be less than half a revolution apart.
        /// In other words, the MaximumLongitude must be smaller than MinimumLongitude + PI.
        /// </remarks>
        public double MaximumLongitude
        {
            get { return m_zone.MaxLongitude; }
            set
            {
                ThrowIfFrozen();
                m_zone.MaxLongitude = value;
            }
        }

        private CentralBody m_centralBody;
        
        /// <summary>
        /// Gets or sets the CentralBody on which the cartographic zone is defined.
        /// </summary>
        /// <remarks>
        /// CentralBody is the object describing the central body on which the zone is defined.
        /// By default this property is set to <see cref="CentralBodiesFacet.Earth"/>.
        /// </remarks>
        public CentralBody CentralBody
        {
            get { return m_centralBody; }
            set
            {
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        private double m_tolerance;
        
        /// <summary>
        /// Gets or sets the value from the root of the cartographic zone constraint function at which the object is considered to be in violation of the constraint.
        /// </summary>
        /// <remarks>
        /// Tolerance is a <see langword="double" /> representing the value of the constraint function below
        /// which the constraint is considered to be violated when <see cref="IsInclusion"/> is true and above which the constraint is
        /// considered to be violated when <see cref="IsInclusion"/> is false. Although not zero by default, a small value is used
        /// to avoid false positives due to rounding error. This value must be positive.
        /// </remarks>
        public double Tolerance
        {
            get { return m_tolerance; }
            set
            {
                ThrowIfFrozen();
                m_tolerance = value;
            }
        }


        private bool m_isInclusion;
        
        /// <summary>
        /// Gets or sets a <see langword="bool" /> specifying whether the cartographic zone constraint is an inclusion or exclusion constraint
        /// </summary>
        /// <remarks>
        /// IsInclusion is a <see langword="bool" /> indicating if this cartographic zone constraint should be treated as an inclusion constraint.
        /// In other words, if IsInclusion is <see langword="true" />, the constraint is satisfied as long as the ConstrainedObject stays in the cartographic zone
        /// described by this instance's minimumLatitude, maximumLatitude, minimumLongitude and maximumLongitude.
        /// If IsInclusion is <see langword="false" />, the constraint is satisfied as long as the ConstrainedObject stays out
        /// of the cartographic zone described by this instance's minimumLatitude, maximumLatitude, minimumLongitude and maximumLongitude.
        /// By default, this property is true.
        /// </remarks>
        public bool IsInclusion
        {
            get { return m_isInclusion; }
            set
            {
                ThrowIfFrozen();
                m_isInclusion = value;
            }
        }


        private IServiceProvider m_constrainedObject;

        /// <summary>
        /// Gets or sets the object which is constrained to remain in or out of the cartographic zone.
        /// </summary>
        /// <remarks>
        /// ConstrainedObject is an <see cref="Object"/> object associated with the platform to which this constraint applies.
        /// By default, this property is null.
        /// 
        /// This constraint is applied to the position of the associated object, accessed through the ILocationPointService service.
        /// </remarks>
        public IServiceProvider ConstrainedObject
        {
            get { return m_constrainedObject; }
            set
            {
                ThrowIfFrozen();
                m_constrainedObject = value;
            }
        }

        /// <summary>
        /// Initializes a new instance as an inclusion constraint with no constrained object, a zone covering
        /// the whole central body, Earth as the central body and a tolerance of 1e-12.
        /// </summary>
        public CartographicZoneConstraint() : this(null, CentralBodiesFacet.GetFromContext().Earth, -Constants.HalfPi, Constants.HalfPi, -Math.PI, Math.PI, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CartographicZoneConstraint class.
        /// The constrained object is set to null.
        /// </summary>
        /// <param name="centralBody">
        /// The central body of the cartographic zone.
        /// De facto sets the inertial equator plane of the cartographic zone.
        /// </param>
        /// <param name="minimumLatitude">
        /// The minimum latitude, in radians, of the cartographic zone.
        /// </param>
        /// <param name="maximumLatitude">
        /// The maximum latitude, in radians, of the cartographic zone.
        /// </param>
        /// <param name="minimumLongitude">
        /// The minimum longitude, in radians, of the cartographic zone.
        /// </param>
        /// <param name="maximumLongitude">
        /// The maximum longitude, in radians, of the cartographic zone.
        /// </param>
        /// <param name="isInclusion">
        /// A bool specifying whether the cartographic zone constraint is an inclusion or an exclusion constraint.
        /// See <see cref="IsInclusion"/>.
        /// </param>
        public CartographicZoneConstraint(CentralBody centralBody, double minimumLatitude, double maximumLatitude, double minimumLongitude, double maximumLongitude, bool isInclusion)
            : this(null, centralBody, minimumLatitude, maximumLatitude, minimumLongitude, maximumLongitude, isInclusion)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CartographicZoneConstraint class.
        /// </summary>
        /// <param name="constrainedObject">
        /// The object which is constrained to remain inside or outside the cartographic zone.
        /// </param>
        /// <param name="centralBody">
        /// The central body of the cartographic zone.
        /// De facto sets the inertial equator plane of the cartographic zone.
        ///</param>
        /// <param name="minimumLatitude">
        /// The minimum latitude, in radians, of the cartographic zone.
        /// </param>
        /// <param name="maximumLatitude">
        /// The maximum latitude, in radians, of the cartographic zone.
        /// </param>
        /// <param name="minimumLongitude">
        /// The minimum longitude, in radians, of the cartographic zone.
        /// </param>
        /// <param name="maximumLongitude">
        /// The maximum longitude, in radians, of the cartographic zone.
        /// </param>
        /// <param name="isInclusion">
        /// A bool specifying whether the cartographic zone constraint is an inclusion or an exclusion constraint.
        /// See <see cref="IsInclusion"/>.
        /// </param>
        public CartographicZoneConstraint(IServiceProvider constrainedObject, CentralBody centralBody, double minimumLatitude, double maximumLatitude, double minimumLongitude, double maximumLongitude, bool isInclusion)
        {
            m_tolerance = 1e-12;
            // Sets where this constraint falls in the shared access constraint evaluation
            // ordering.
            EvaluationOrder = 22;
            m_constrainedObject = constrainedObject;
            m_centralBody = centralBody;
            // Values are stored without checks; range and ordering are validated only when
            // BuildQueryEvaluator runs.
            SetZone(minimumLatitude, maximumLatitude, minimumLongitude, maximumLongitude, isInclusion);
        }

        /// <summary>
        /// Copy constructor for a new instance.
        /// </summary>
        /// <param name="existingInstance">The CartographicZoneConstraint being copied.</param>
        /// <param name="context">
        ///   The copy context providing access to potentially already copied objects to which
        ///   references need to be updated.
        /// </param>
        protected CartographicZoneConstraint(CartographicZoneConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Overwritten below by the source instance's tolerance, so the copy keeps the
            // original's value.
            m_tolerance = 1e-12;

            m_zone.MaxLatitude = existingInstance.m_zone.MaxLatitude;
            m_zone.MinLatitude = existingInstance.m_zone.MinLatitude;
            m_zone.MaxLongitude = existingInstance.m_zone.MaxLongitude;
            m_zone.MinLongitude = existingInstance.m_zone.MinLongitude;
            // The central body and constrained object are remapped through the context, while the
            // zone bounds are plain doubles copied by value.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_isInclusion = existingInstance.m_isInclusion;
            m_tolerance = existingInstance.m_tolerance;
            m_constrainedObject = context.UpdateReference(existingInstance.m_constrainedObject);
        }

        /// <summary>
        /// Creates a copy of the specified instance.
        /// </summary>
        /// <param name="context">
        ///  The context of the copy operation, containing the various object mappings
        ///  of the source objects to the copies.
        /// </param>
        /// <returns>A copy of the specified instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new CartographicZoneConstraint(this, context);
        }

        /// <summary>
        /// Called by <see cref="DefinitionalObject.EnumerateDependencies"/> after verifying that
        /// <see cref="ReferenceType.ReferenceEquals"/> returns <see langword="false"/> to allow
        /// derived types to enumerate their specific dependencies.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator.</param>
        protected override void EnumerateDependenciesOfAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_centralBody);
            enumerator.EnumerateAnyObject(m_constrainedObject);
        }

        /// <summary>
        /// Computes the DefinitionalObject definition hashcode for this instance. This method
        /// is expected to always return exactly the same value for the same exact definition regardless
        /// of changes to the internal calculations.
        /// </summary>
        /// <returns>
        /// The hash code.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCodeForAccessConstraintDerivedObject()
        {
            // The seed and field order must stay fixed, since equal definitions have to produce
            // the same hash across runs.
            return HashCode.Combine(
                371317972, 
                m_zone.GetHashCode(),
                DefinitionalObject.GetDefinitionHashCode(m_centralBody),
                m_isInclusion.GetHashCode(),
                m_tolerance.GetHashCode(),
                DefinitionalObject.GetDefinitionHashCode(m_constrainedObject));
        }

        /// <summary>
        /// Sets the parameters which defines the cartographic zone
        /// </summary>
        /// <param name="minimumLatitude">
        /// The minimum latitude, in radians, of the cartographic zone
        /// </param>
        /// <param name="maximumLatitude">
        /// The maximum latitude, in radians, of the cartographic zone
        /// </param>
        /// <param name="minimumLongitude">
        /// The minimum longitude, in radians, of the cartographic zone
        /// </param>
        /// <param name="maximumLongitude">
        /// The maximum longitude, in radians, of the cartographic zone
        /// </param>
        /// <param name="isInclusion">
        /// Whether the constraint is an inclusion or an exclusion constraint
        /// </param>
        public void SetZone(double minimumLatitude, double maximumLatitude, double minimumLongitude, double maximumLongitude, bool isInclusion)
        {
            // Writes fields directly, bypassing ThrowIfFrozen in the property setters, so a frozen
            // instance can still be changed this way.
            m_zone.MinLatitude = minimumLatitude;
            m_zone.MaxLatitude = maximumLatitude;
            m_zone.MinLongitude = minimumLongitude;
            m_zone.MaxLongitude = maximumLongitude;
            m_isInclusion = isInclusion;
        }

        /// <summary>
        /// Returns a signed angular distance in radians: positive inside the zone, negative outside
        /// for inclusion, and the sign flipped for exclusion.
        /// </summary>
        private static double GetSmallestDistanceToZone(Cartographic position, Zone zone, bool isInclusion)
        {
            double distance = 0.0;
            double currentLat = position.Latitude;
            double currentLon = position.Longitude;
            double maxLat = zone.MaxLatitude;
            double minLat = zone.MinLatitude;
            double maxLon = zone.MaxLongitude;
            double minLon = zone.MinLongitude;

            double zoneLatitudeRange = maxLat - minLat; // Range of allowed latitudes
            double zoneLongitudeRange = maxLon - minLon; // Range of allowed longitudes
            // With the longitude checks in BuildQueryEvaluator this is never negative for
            // validated inputs, but the wrap-around branch below handles the negative case.
            double posLongRange = zoneLongitudeRange; // Range of allowed longitudes (NOTE: can be negative when the zone wraps around)
            
            bool zoneCoversPole = false;
            bool zoneCoversAllLongitudes = false;
            // The 1e-6 margin treats a latitude span within rounding of PI, such as -PI/2 to PI/2,
            // as covering both poles.
            if (zoneLatitudeRange >= Math.PI - 1.0E-6)
            {
                zoneCoversPole = true;
            }

            // Same margin for longitude: -PI to PI spans 2*PI and counts as covering every
            // longitude.
            if (zoneLongitudeRange >= Constants.TwoPi - 1.0E-6)
            {
                zoneCoversAllLongitudes = true;
            }

            // The default zone covers the whole body, so the value is a fixed PI, always clear of
            // the root; for exclusion the sign is flipped.
            if (zoneCoversPole && zoneCoversAllLongitudes)
            {
                distance = isInclusion ? Math.PI : -Math.PI;
            }
            else
            {
                double distMin = currentLat - minLat;
                double distMax = maxLat - currentLat;
                double distMaxLon = maxLon - currentLon;
                double distMinLon = currentLon - minLon;
                bool isInLongitudeRange = false;
                if (zoneCoversAllLongitudes)
                {
                    isInLongitudeRange = true;
                }
                else if (posLongRange >= 0.0 && distMaxLon >= 0.0 && distMinLon >= 0.0)
                {
                    isInLongitudeRange = true;
                }
                else if (posLongRange < 0.0) // The zone wraps around, so being past either boundary is inside it
                {
                    if (distMaxLon >= 0.0 || distMinLon >= 0.0)
                    {
                        isInLongitudeRange = true;
                    }
                }

                // Uses absolute values so an inside point is measured to the nearest edge; for
                // example lat 0.1 in [-0.5, 0.3] gives min(0.6, 0.2) = 0.2.
                double distanceLat = Math.Min(Math.Abs(distMin), Math.Abs(distMax));
                double distanceLon = Math.Min(Math.Abs(distMaxLon), Math.Abs(distMinLon));
                if (distMin >= 0.0 && distMax >= 0.0 && isInLongitudeRange == true) // Within both latitude bounds and longitude bounds. The minimum distance is to one of the boundaries.
                {
                    // Full longitude coverage has no longitude edge, so only latitude edges limit
                    // the distance.
                    distance = zoneCoversAllLongitudes ? distanceLat : Math.Min(distanceLat, distanceLon);
                }
                else if (zoneCoversPole)
                {
                    if (isInLongitudeRange)
                    {
                        // With full latitude coverage, only longitude edges can be crossed, so a
                        // point in range measures to the nearer longitude edge.
                        distance = distanceLon;
                    }
                    else if (distMaxLon < 0.0)
                    {
                        distance = distMaxLon;
                    }
                    else if (distMinLon < 0.0)
                    {
                        distance = distMinLon;
                    }
                    else
                    {
                        distance = 0.0;
                    }
                }    
                else
                {
                    //Computes distance to the zone when one of the latitude boundary is crossed.
                    if (distMin < 0.0)
                    {
                        if (distMaxLon < 0.0)
                        {
                            // Outside in both directions the two negative overshoots are summed, a
                            // simple combined measure rather than a great-circle distance.
                            // Example: 0.1 below and 0.2 east gives -0.3.
                            distance = distMin + distMaxLon;
                        }
                        else if (distMinLon < 0.0)
                        {
                            distance = distMin + distMinLon;
                        }
                        else
                        {
                            distance = distMin;
                        }
                    }
                    else if (distMax < 0.0)
                    {
                        if (distMaxLon < 0.0)
                        {
                            distance = distMax + distMaxLon;
                        }
                        else if (distMinLon < 0.0)
                        {
                            distance = distMax + distMinLon;
                        }
                        else
                        {
                            distance = distMax;
                        }
                    }
                    else
                    {
                        //The ConstrainedObject is outside the zone in longitude only
                        if (distMaxLon < 0.0)
                        {
                            distance = distMaxLon;
                        }
                        else if (distMinLon < 0.0)
                        {
                            distance = distMinLon;
                        }
                    }
                }

                if (isInclusion == false)
                {
                    // Negating makes an exclusion zone satisfied outside and violated inside, with
                    // the same boundary as the root.
                    distance *= -1;  
                }
            }
            return distance;
        }

        /// <summary>
        ///   Invoked by <see cref="Platform.BuildQueryEvaluator" /> in order to add its
        ///   evaluator to the builder.
        /// </summary>
        /// <param name="builder">The builder to which the evaluator should be added.</param>
        /// <param name="group">
        ///   The evaluator group to use when creating evaluators which depend on other evaluators.
        /// </param>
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

            // These checks run at build time because the setters accept any value, so bad settings
            // surface only when an evaluator is requested.
            if (m_centralBody == null)
            {
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (m_tolerance <= 0.0)
            {
                throw new PropertyInvalidException("Tolerance", PropertyInvalidException.PropertyMustBePositive);
            }
            if (m_zone.MinLatitude < -Constants.HalfPi)
            {
                throw new PropertyInvalidException("MinimumLatitude", PlatformsLocalization.LatitudeOutOfRange);
            }
            if (m_zone.MaxLatitude > Constants.HalfPi)
            {
                throw new PropertyInvalidException("MaximumLatitude", PlatformsLocalization.LatitudeOutOfRange);
            }
            if (m_zone.MinLongitude < -Math.PI)
            {
                throw new PropertyInvalidException("MinimumLongitude", PlatformsLocalization.LongitudeOutOfRange);
            }
            if (m_zone.MaxLongitude > Math.PI)
            {
                throw new PropertyInvalidException("MaximumLongitude", PlatformsLocalization.LongitudeOutOfRange);
            }
            if (m_zone.MaxLatitude < m_zone.MinLatitude)
            {
                throw new PropertyInvalidException("MaximumLatitude", PlatformsLocalization.LatitudeMaxCannotBeLessThanMin);
            }

            // Fails with a NullReferenceException rather than a property error when
            // ConstrainedObject is null, which is the default.
            ILocationPointService constrainedObjectsLocationPointService = ConstrainedObject.GetService(typeof(ILocationPointService)) as ILocationPointService;

            if (constrainedObjectsLocationPointService == null)
            {
                throw new ServiceNotAvailableException(typeof(ILocationPointService), ConstrainedObject);
            }

            var thisPoint = constrainedObjectsLocationPointService.LocationPoint;

            // Going through the group lets evaluators for the same point be shared instead of
            // built again.
            AccessConstraintEvaluator evaluator =
                group.CreateEvaluator<AccessConstraintEvaluator, Point>(CreateEvaluator, thisPoint);

            builder.AddConstraintFunction(evaluator);
        }

        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, Point thisPoint)
        {
            MotionEvaluator<Cartographic> motionEval = CentralBody.ObserveCartographicPoint(thisPoint, group);
           
            // The zone struct and flag are captured by value at this moment, so the evaluator does
            // not follow later edits to the constraint.
            return new Evaluator(group, this, m_zone, Tolerance, m_isInclusion, motionEval);
        }

        private sealed class Evaluator : AccessConstraintEvaluator
        {
            private MotionEvaluator<Cartographic> m_evaluator;
            private bool m_isInclusion;
            private Zone m_zone;
            private Evaluator<JulianDate> m_sampling;

            public override bool IsThreadSafe
            {
                // A missing sampling evaluator does not affect thread safety, so only the sampling
                // evaluator that exists is checked.
                get { return m_evaluator.IsThreadSafe && (m_sampling == null || m_sampling.IsThreadSafe); }
            }

            public override bool IsTimeVarying
            {
                // Reports time varying when the motion evaluator varies or when an existing sampling
                // evaluator varies.
                get { return m_evaluator.IsTimeVarying || (m_sampling != null && m_sampling.IsTimeVarying); }
            }

            public Evaluator(EvaluatorGroup group, CartographicZoneConstraint constraint, Zone zone, double tol, bool isInclusion, MotionEvaluator<Cartographic> motionEval)
            {
                m_evaluator = motionEval;
                m_zone = zone;
                m_isInclusion = isInclusion;
                Tolerance = tol;

                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                {
                    // Sampling suggestions come from motion relative to the central body, capped
                    // at a standard maximum motion per sample.
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(constraint.CentralBody, constraint.ConstrainedObject, AccessConstraintSampling.StandardMaximumMotionPerSample, group);
                }
            }

            public Evaluator(Evaluator existingInstance, CopyContext context) 
                : base(existingInstance, context)
            {
                // Tolerance is not copied here; this relies on the base copy constructor carrying
                // it over.
                m_zone.MaxLatitude = existingInstance.m_zone.MaxLatitude;
                m_zone.MinLatitude = existingInstance.m_zone.MinLatitude;
                m_zone.MaxLongitude = existingInstance.m_zone.MaxLongitude;
                m_zone.MinLongitude = existingInstance.m_zone.MinLongitude;
                m_isInclusion = existingInstance.m_isInclusion;
                m_evaluator = existingInstance.m_evaluator;
                m_sampling = existingInstance.m_sampling;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                m_sampling = context.UpdateReference(m_sampling);
            }

            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                // Only the value is produced, with no derivatives, even though first-order motion
                // is requested and order is ignored.
                return new Motion<double>(GetSmallestDistanceToZone(m_evaluator.Evaluate(x, 1).Value, m_zone, m_isInclusion));
            }

            public override double Evaluate(JulianDate date)
            {
                return GetSmallestDistanceToZone(m_evaluator.Evaluate(date, 1).Value, m_zone, m_isInclusion);
            }

            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                if (m_sampling != null && m_sampling.IsAvailable(x))
                {
                    return m_sampling.Evaluate(x);
                }
                else
                {
                    // Returning the same date signals that no sampling suggestion is available at
                    // this time.
                    return x;
                }
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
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
        /// Checks to determine if another instance has the same definition as this instance.
        /// </summary>
        /// <param name="other">The other instance to compare to this one.</param>
        /// <returns>
        /// <see langword="true"/> if the two objects are defined equivalently; otherwise <see langword="false"/>.
        /// </returns>
        protected override bool CheckForSameDefinition(AccessConstraint other)
        {
            var thisOther = other as CartographicZoneConstraint;
            // Uses exact double comparison, so bounds that differ only by rounding are treated as
            // different definitions.
            return thisOther != null &&
                m_zone.MaxLatitude == thisOther.m_zone.MaxLatitude &&
                    m_zone.MinLatitude == thisOther.m_zone.MinLatitude &&
                    m_zone.MaxLongitude == thisOther.m_zone.MaxLongitude &&
                    m_zone.MinLongitude == thisOther.m_zone.MinLongitude &&
                DefinitionalObject.AreSameDefinition(m_centralBody, thisOther.m_centralBody) &&
                    m_isInclusion == thisOther.m_isInclusion &&
                    m_tolerance == thisOther.m_tolerance &&
                DefinitionalObject.AreSameDefinition(m_constrainedObject, thisOther.m_constrainedObject);
        }
    }
}
