using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using System;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// A propagator model that uses J2 (the coefficient of the second zonal harmonic of the central body). This only includes those effects in its dynamics computation, but captures
    /// the main contribution to the perturbation of the central body.
    /// </summary>
    public class J2Propagator : CartesianOnePointPropagator
    {
        #region Private Members

        private JulianDate m_orbitEpoch;
        private ReferenceFrame m_referenceFrame;
        private ModifiedKeplerianElements m_initialConditions;
        private double m_gravitationalParameter;
        private double m_j2ZonalHarmonicCoefficient;
        private double m_referenceDistance;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the orbit epoch.
        /// </summary>
        /// <value>The orbit epoch.</value>
        public JulianDate OrbitEpoch
        {
            get
            {
                return m_orbitEpoch;
            }
            set
            {
                // Each setter throws once the object has been frozen, so a definition that is
                // already in use cannot change under its evaluators.
                ThrowIfFrozen();
                m_orbitEpoch = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference frame.
        /// </summary>
        /// <value>The reference frame in which the orbit will be represented.</value>
        public ReferenceFrame ReferenceFrame
        {
            get
            {
                return m_referenceFrame;
            }
            set
            {
                ThrowIfFrozen();
                m_referenceFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets the initial conditions.
        /// </summary>
        /// <value>The initial conditions at the given epoch.</value>
        /// <exception cref="System.InvalidOperationException">The orbit described by the value is neither circular nor elliptical.</exception>
        public ModifiedKeplerianElements InitialConditions
        {
            get
            {
                return m_initialConditions;
            }
            set
            {
                ThrowIfFrozen();

                // The J2 mean motion and secular rates below use a semi-major axis of periapsis
                // radius / (1 - e), which only holds for closed orbits. Open orbits are rejected
                // before any state changes.
                if (value.OrbitType != OrbitType.Circular && 
                    value.OrbitType != OrbitType.Elliptical)
                    throw new InvalidOperationException(ModelsLocalization.PropagatorNotValidForOpenOrbit);

                // Setting the elements also replaces GravitationalParameter, so a value set
                // earlier through that property is overwritten here.
                m_initialConditions = value;

                // Since there's no central body class, we need to get the gravity constant from the modifiedKeplerianElements.
                m_gravitationalParameter = value.GravitationalParameter;
            }
        }

        /// <summary>
        /// Gets or sets the gravitational parameter.
        /// </summary>
        /// <value>The gravitational parameter (<i>mu</i>) is the product of the central mass and the gravitational constant, and is
        /// often known to a higher precision than either are known individually.</value>
        public double GravitationalParameter
        {
            get
            {
                return m_gravitationalParameter;
            }
            set
            {
                ThrowIfFrozen();
                // Can make mu differ from the mu stored in InitialConditions. The evaluator uses
                // this value for mean motion and acceleration.
                m_gravitationalParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets the j2 zonal harmonic coefficient.
        /// </summary>
        /// <value>The J2 zonal harmonic constant from an unnormalized spherical harmonic gravity field expansion.</value>
        public double J2ZonalHarmonicCoefficient
        {
            get
            {
                return m_j2ZonalHarmonicCoefficient;
            }
            set
            {
                ThrowIfFrozen();
                m_j2ZonalHarmonicCoefficient = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference distance.
        /// </summary>
        /// <value>The reference distance is usually the equatorial radius for the central mass, and is applied with the <see cref="J2ZonalHarmonicCoefficient"/> to the perturbation calculations.</value>
        public double ReferenceDistance
        {
            get
            {
                return m_referenceDistance;
            }

            set
            {
                ThrowIfFrozen();
                m_referenceDistance = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="J2Propagator"/> class.
        /// </summary>
        /// <param name="orbitEpoch">The orbit epoch.</param>
        /// <param name="referenceFrame">The reference frame.</param>
        /// <param name="initialConditions">The initial conditions.</param>
        /// <param name="gravitationalParameter">The gravitational parameter.</param>
        /// <param name="j2UnnormalizedValue">The j2 unnormalized value.</param>
        /// <param name="referenceDistance">The reference distance.</param>
        /// <exception cref="System.ArgumentException">The orbit described by <paramref name="initialConditions"/> is neither circular nor elliptical.</exception>
        public J2Propagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame, Motion<Cartesian> initialConditions,
                            double gravitationalParameter, double j2UnnormalizedValue, double referenceDistance)
            : this(orbitEpoch, referenceFrame, new ModifiedKeplerianElements(initialConditions, gravitationalParameter),
                j2UnnormalizedValue, referenceDistance)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="J2Propagator"/> class.
        /// </summary>
        /// <param name="orbitEpoch">The orbit epoch.</param>
        /// <param name="referenceFrame">The reference frame.</param>
        /// <param name="initialConditions">The initial conditions.</param>
        /// <param name="j2UnnormalizedValue">The j2 unnormalized value.</param>
        /// <param name="referenceDistance">The reference distance.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="initialConditions"/> is <see langword="null"/>.</exception>
        /// <exception cref="System.ArgumentException">The orbit described by <paramref name="initialConditions"/> is neither circular nor elliptical.</exception>
        public J2Propagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame,
                            ModifiedKeplerianElements initialConditions, double j2UnnormalizedValue,
                            double referenceDistance)
        {
            // Both checks run before any field is assigned, so a rejected argument leaves no
            // object half set up.
            if (initialConditions == null)
                throw new ArgumentNullException("initialConditions");

            if (initialConditions.OrbitType != OrbitType.Circular && 
                initialConditions.OrbitType != OrbitType.Elliptical)
                throw new ArgumentException(ModelsLocalization.PropagatorNotValidForOpenOrbit, "initialConditions");

            this.m_orbitEpoch = orbitEpoch;
            this.m_referenceFrame = referenceFrame;
            this.m_initialConditions = initialConditions;

            // Since there's no central body class, we need to get the gravity constant from the modifiedKeplerianElements.
            this.m_gravitationalParameter = initialConditions.GravitationalParameter;
            // The J2 value is unnormalized. A normalized coefficient would have to be converted by
            // the caller before being passed in.
            this.m_j2ZonalHarmonicCoefficient = j2UnnormalizedValue;
            this.m_referenceDistance = referenceDistance;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="J2Propagator"/> class.
        /// </summary>
        /// <param name="orbitEpoch">The orbit epoch.</param>
        /// <param name="referenceFrame">The reference frame.</param>
        /// <param name="initialConditions">The initial conditions.</param>
        /// <param name="j2UnnormalizedValue">The j2 unnormalized value.</param>
        /// <param name="referenceDistance">The radius of the central mass.</param>
        /// <exception cref="System.ArgumentException">The orbit described by <paramref name="initialConditions"/> is neither circular nor elliptical.</exception>
        public J2Propagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame,
                            KeplerianElements initialConditions, double j2UnnormalizedValue,
                            double referenceDistance)
            : this(orbitEpoch, referenceFrame, new ModifiedKeplerianElements(initialConditions), j2UnnormalizedValue,
                referenceDistance)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="J2Propagator"/> class.
        /// </summary>
        /// <param name="orbitEpoch">The orbit epoch.</param>
        /// <param name="referenceFrame">The reference frame.</param>
        /// <param name="initialConditions">The initial conditions.</param>
        /// <param name="j2UnnormalizedValue">The j2 unnormalized value.</param>
        /// <param name="referenceDistance">The radius of the central mass.</param>
        /// <exception cref="System.ArgumentException">The orbit described by <paramref name="initialConditions"/> is neither circular nor elliptical.</exception>
        public J2Propagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame,
                            EquinoctialElements initialConditions, double j2UnnormalizedValue,
                            double referenceDistance)
            : this(orbitEpoch, referenceFrame, new ModifiedKeplerianElements(initialConditions), j2UnnormalizedValue,
                referenceDistance)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="J2Propagator"/> class.
        /// </summary>
        /// <param name="orbitEpoch">The orbit epoch.</param>
        /// <param name="referenceFrame">The reference frame.</param>
        /// <param name="initialConditions">The initial conditions.</param>
        /// <param name="j2UnnormalizedValue">The j2 unnormalized value.</param>
        /// <param name="referenceDistance">The radius of the central mass.</param>
        /// <exception cref="System.ArgumentException">The orbit described by <paramref name="initialConditions"/> is neither circular nor elliptical.</exception>
        public J2Propagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame,
                            DelaunayElements initialConditions, double j2UnnormalizedValue,
                            double referenceDistance)
            : this(orbitEpoch, referenceFrame, new ModifiedKeplerianElements(initialConditions), j2UnnormalizedValue,
                referenceDistance)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="J2Propagator"/> class
        /// as a clone of the specified instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">Manages the copying process.</param>
        protected J2Propagator(J2Propagator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_gravitationalParameter = existingInstance.m_gravitationalParameter;
            // The elements and the frame are remapped through the context, while the scalar values
            // and the epoch are copied directly.
            m_initialConditions = context.UpdateReference(existingInstance.m_initialConditions);
            m_j2ZonalHarmonicCoefficient = existingInstance.m_j2ZonalHarmonicCoefficient;
            m_referenceFrame = context.UpdateReference(existingInstance.m_referenceFrame);
            m_orbitEpoch = existingInstance.m_orbitEpoch;
            m_referenceDistance = existingInstance.m_referenceDistance;
        }

        #endregion

        #region Instance Copy Methods

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="context">Manages the copying process.  If this instance is being copied
        /// as a composite child, this parameter is <see langword="null"/>.</param>
        /// <returns>
        /// The copy of this instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new J2Propagator(this, context);
        }

        #endregion

        #region ComputeCurrentDefinitionHashCode Method

        /// <summary>
        /// Enumerates the <see cref="DefinitionalObject" />s on which this one depends.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator" />.</param>
        protected override void EnumerateDependenciesOfCartesianOnePointPropagatorDerivedObject(DependencyEnumerator enumerator)
        {
            // Only the frame is enumerated as a dependency. The elements are not listed, although
            // they take part in the hash and in the equality check.
            enumerator.Enumerate(m_referenceFrame);
        }

                protected override int ComputeCurrentDefinitionHashCode()
                {
                    // The constant is a fixed seed for this type. Every field compared in
                    // CheckForSameDefinition is included, so equal definitions give equal hashes.
                    return HashCode.Combine(1250146089, m_gravitationalParameter.GetHashCode(),
                                            GetDefinitionHashCode(m_initialConditions),
                                            m_j2ZonalHarmonicCoefficient.GetHashCode(),
                                            GetDefinitionHashCode(m_referenceFrame),
                                            m_orbitEpoch.GetHashCode(), m_referenceDistance.GetHashCode());
                }

        /// <summary>
        /// Determines whether the specified <paramref name="other"/> definitional object describes the same
        /// definition as this instance.
        /// </summary>
        /// <param name="other">The other definitional object to compare with this instance.</param>
        /// <returns>
        /// If <see langword="true" />, this instance and <paramref name="other" /> are definitionally equal.
        /// </returns>
        protected override bool CheckForSameDefinition(CartesianOnePointPropagator other)
        {
            J2Propagator otherJ2 = other as J2Propagator;

            // The doubles are compared exactly, so values that differ only by rounding count as
            // different definitions.
            return (otherJ2 != null &&
                m_gravitationalParameter == otherJ2.m_gravitationalParameter &&
                AreSameDefinition(m_initialConditions, otherJ2.m_initialConditions) &&
                m_j2ZonalHarmonicCoefficient == otherJ2.m_j2ZonalHarmonicCoefficient &&
                AreSameDefinition(m_referenceFrame, otherJ2.m_referenceFrame) &&
                AreSameDefinition(m_orbitEpoch, otherJ2.m_orbitEpoch) &&
                m_referenceDistance == otherJ2.m_referenceDistance);
        }

        #endregion

        #region Propagate Methods

        /// <summary>
        /// Gets the reference frame in which the point has motion.
        /// </summary>
        /// <returns>The reference frame in which the evaluator is outputting values.</returns>
        protected override ReferenceFrame GetMotionReferenceFrame()
        {
            return ReferenceFrame;
        }
        #endregion

        #region GetEvaluator Methods

        /// <summary>
        /// Creates or reuses an evaluator for the motion representing this propagator in its reference frame.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns>
        /// An evaluator describing the motion of this propagator.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">group</exception>
        public override MotionEvaluator<Cartesian> GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            // The group may hand back a cached evaluator. That one reflects the property values
            // from when it was built, not any later changes.
            return group.CreateEvaluator(CreateEvaluator);
        }

        /// <summary>
        /// Constructs the specialized evaluator for this model.  Adds the evaluator to the group to control the lifetime of the evaluator.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns>The specialized evaluator</returns>
        private MotionEvaluator<Cartesian> CreateEvaluator(EvaluatorGroup group)
        {
            // The elements are cloned so the evaluator keeps its own snapshot. Later edits to this
            // propagator do not change an evaluator that already exists.
            CopyContext context = new CopyContext();
            return new OnePointEvaluator(InitialConditions.Clone(context) as ModifiedKeplerianElements, OrbitEpoch,
                             ReferenceFrame, J2ZonalHarmonicCoefficient, ReferenceDistance, GravitationalParameter);
        }

        #endregion

        #region OnePointEvaluator Class

        /// <summary>
        /// Evaluates the J2Propagator at the requested date.
        /// </summary>
        private class OnePointEvaluator : MotionEvaluator<Cartesian>
        {
            #region Private Members

            private JulianDate m_orbitEpoch;
            private ReferenceFrame m_referenceFrame;
            private ModifiedKeplerianElements m_initialConditions;
            private double m_gravitationalParameter;
            private double m_j2ZonalHarmonicCoefficient;
            private double m_referenceDistance;
            private double m_anomMeanMotion;
            private double m_derRAAN;
            private double m_derArgPerigee;
            private double m_semilatus;
            private double m_sqrtmuoverlatus;
            private double m_meanAnomalyStart;

            #endregion

            #region Properties

            public override bool IsThreadSafe
            {
                get
                {
                    // Every field is written only in the constructors, and Evaluate keeps only
                    // local state, so concurrent calls do not interfere.
                    return true;
                }
            }
            public override bool IsTimeVarying
            {
                get
                {
                    return true;
                }
            }

            #endregion

            #region Constructors

            public OnePointEvaluator(ModifiedKeplerianElements elements, JulianDate epoch, ReferenceFrame frame,
                                     double j2Coefficient, double referenceDistance, double gravity)
            {
                m_initialConditions = elements;
                m_orbitEpoch = epoch;
                m_gravitationalParameter = gravity;
                m_j2ZonalHarmonicCoefficient = j2Coefficient;
                m_referenceDistance = referenceDistance;
                m_referenceFrame = frame;
                // The secular rates are computed once here. Every Evaluate call then advances the
                // angles linearly from the epoch.
                CalculateValuesFromElements();
            }

            protected OnePointEvaluator(OnePointEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The derived rates are copied as they are rather than recalculated, so a clone
                // keeps exactly the same rates as the original.
                m_initialConditions = context.UpdateReference(existingInstance.m_initialConditions);
                m_orbitEpoch = existingInstance.m_orbitEpoch;
                m_gravitationalParameter = existingInstance.m_gravitationalParameter;
                m_j2ZonalHarmonicCoefficient = existingInstance.m_j2ZonalHarmonicCoefficient;
                m_referenceFrame = context.UpdateReference(existingInstance.m_referenceFrame);
                m_referenceDistance = existingInstance.m_referenceDistance;
                m_anomMeanMotion = existingInstance.m_anomMeanMotion;
                m_derArgPerigee = existingInstance.m_derArgPerigee;
                m_derRAAN = existingInstance.m_derRAAN;
                m_meanAnomalyStart = existingInstance.m_meanAnomalyStart;
                m_semilatus = existingInstance.m_semilatus;
                m_sqrtmuoverlatus = existingInstance.m_sqrtmuoverlatus;
            }

            #endregion

            #region Reference Updates and Cloning

            /// <summary>
            /// Updates any dependency on a definitional object.
            /// </summary>
            /// <param name="context">The context.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            public override object Clone(CopyContext context)
            {
                return new OnePointEvaluator(this, context);
            }

            #endregion

            #region Evaluator Overrides

            /// <summary>
            /// Returns the position of the object at the given time.
            /// </summary>
            /// <param name="date">The clock index at which to evaluate the function.</param>
            /// <returns>
            /// A <see cref="Cartesian"/> describing the position of the object at the given clock index.
            /// </returns>
            public override VALLELOR.Foundation.Coordinates.Cartesian Evaluate(VALLELOR.Foundation.Time.JulianDate date)
            {
                double anomaly;
                double sin;
                double cos;
                double asc;
                double arg;
                double rad;
                // Elapsed time in seconds from the epoch to the date. It is negative for dates
                // before the epoch, and the rates then run backward.
                double deltaTime = m_orbitEpoch.SecondsDifference(date);

                // Mean anomaly advances at the J2-corrected mean motion. It is not wrapped here,
                // so large time spans give large angles.
                anomaly = m_meanAnomalyStart + m_anomMeanMotion * deltaTime;
                anomaly = KeplerianElements.MeanAnomalyToTrueAnomaly(anomaly, m_initialConditions.ComputeEccentricity());
                cos = Math.Cos(anomaly);
                sin = Math.Sin(anomaly);

                // The node and periapsis drift linearly at the secular J2 rates, in radians per
                // second, while the orbit shape stays fixed.
                asc = m_initialConditions.RightAscensionOfAscendingNode + m_derRAAN * deltaTime;
                arg = m_initialConditions.ArgumentOfPeriapsis + m_derArgPerigee * deltaTime;

                // This is the conic radius r = p / (1 + e cos v). For example, with p = 7000 km, e
                // = 0.1 and v = 0, r = 7000 / 1.1, about 6364 km.
                rad = m_semilatus / (1 + m_initialConditions.ComputeEccentricity() * cos);

                // Calculate the transform from perifocal to Cartesian
                Matrix3By3 PerToCart = KeplerianElements.PerifocalToCartesianMatrix(arg, m_initialConditions.Inclination, asc);

                // Create a Cartesian position from a cartesian elements in the perifocal frame,
                // and rotate it into the coordinate frame.
                Cartesian cart = new Cartesian(rad * cos, rad * sin, 0.0);
                Cartesian cart2 = cart.Rotate(PerToCart);

                return cart2;
            }

            /// <summary>
            /// Returns the position and its time derivatives of the object at the given time.
            /// </summary>
            /// <param name="x">The clock index at which to evaluate the function.</param>
            /// <param name="order">The order.</param>
            /// <returns>
            /// A <see cref="Motion{Cartesian}"/> describing the motion of the object at the given clock index.
            /// </returns>
            public override Motion<Cartesian> Evaluate(VALLELOR.Foundation.Time.JulianDate x, int order)
            {
                return EvaluateOnePoint(x, order);
            }

            /// <summary>
            /// Disposes of state data contained in this instance.  This function is the centralized location
            /// for disposing state data of instances of this type.
            /// </summary>
            /// <param name="disposing"><see langword="true" /> if the method being called from <see cref="Dispose()"/>; otherwise, 
            /// <see langword="false" /> if the method is being called from the finalizer.</param>
            protected override void Dispose(bool disposing)
            {
            }

            #endregion

            #region Internal Methods

            /// <summary>
            /// Returns the intervals that are contained in <paramref name="consideredIntervals"/> for which the function
            /// is available.  If the interval is closed, both end points must return the same value from
            /// <see cref="Evaluate()"/> or an interpolated value where appropriate.
            /// </summary>
            /// <param name="consideredIntervals">The times over which the function is being considered.</param>
            /// <returns>
            /// An intervals in which the intersection of this evaluator and the specified interval
            /// are both available.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // The model is analytic, so it is available at every time, whatever intervals are
                // asked about.
                return TimeIntervalCollection.Infinite;
            }

            /// <summary>
            /// Determines whether the function is available at the specified date.
            /// </summary>
            /// <param name="date">The clock index to query.</param>
            /// <returns><see langword="true" /> if the function is available at the specified date; otherwise, <see langword="false" />.</returns>
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }

            #region Evaluate State Method(s)

            /// <summary>
            /// Returns the position of the object or the kinematic data for this propagator at the given time. 
            /// Evaluation order can be 0, 1, or 2 where 0 is position, 1 is velocity, and 2 is acceleration.
            /// </summary>
            /// <param name="date">The clock index at which to evaluate the function.</param>
            /// <param name="order">The number of times to differentiate.</param>
            /// <returns>
            /// A <see cref="Motion{Cartesian}"/> describing the position and any time derivatives of position 
            /// of the object at the given clock index.
            /// </returns>
            private Motion<Cartesian> EvaluateOnePoint(JulianDate date, int order)
            {
                double anomaly;
                double sin;
                double cos;
                double deltaTime = m_orbitEpoch.SecondsDifference(date);

                anomaly = m_meanAnomalyStart + m_anomMeanMotion * deltaTime;
                anomaly = KeplerianElements.MeanAnomalyToTrueAnomaly(anomaly, m_initialConditions.ComputeEccentricity());
                cos = Math.Cos(anomaly);
                sin = Math.Sin(anomaly);
                
                double asc = m_initialConditions.RightAscensionOfAscendingNode + m_derRAAN * deltaTime;
                double arg = m_initialConditions.ArgumentOfPeriapsis + m_derArgPerigee * deltaTime;
                
                // Calculate the transform from perifocal to Cartesian
                double rad = m_semilatus / (1 + m_initialConditions.ComputeEccentricity() * cos);
                Matrix3By3 PerToCart = KeplerianElements.PerifocalToCartesianMatrix(arg, m_initialConditions.Inclination, asc);
                
                // Create a Cartesian position from a cartesian elements in the perifocal frame,
                // and rotate it into the coordinate frame.
                Cartesian pos0 = new Cartesian(rad * cos, rad * sin, 0.0);
                Cartesian cart0 = pos0.Rotate(PerToCart);

                // Order 0 returns position only. Any negative order is treated the same way,
                // because this evaluator does not check for it.
                if (order < 1)
                    return new Motion<Cartesian>(cart0);

                // This is perifocal velocity with magnitude sqrt(mu / p). It uses only the
                // changing true anomaly and leaves out the drift of the node and periapsis.
                Cartesian vel0 = new Cartesian(-m_sqrtmuoverlatus * sin, m_sqrtmuoverlatus * (m_initialConditions.ComputeEccentricity() + cos), 0.0);
                Cartesian cart1 = vel0.Rotate(PerToCart);

                // Orders above 2 are capped here, and position, velocity and acceleration are
                // returned.
                if(order >=2)
                {
                    // Now compute the keplerian and J2 accelerations in Cartesian coordinates
                    double rInv = 1.0 / rad;
                    // (R / r)^2, the J2 scale factor. For example, R = 6378 km and r = 7000 km
                    // give about 0.830.
                    double referenceOverRadiusSquared = (m_referenceDistance * rInv);
                    referenceOverRadiusSquared *= referenceOverRadiusSquared;

                    // The sine of the latitude, z / r, drives the terms that depend on latitude.
                    double sinTheta = (cart0.Z * rInv);
                    double sinThetaSquared = sinTheta * sinTheta;
                    double factor2 = 1.5 * m_j2ZonalHarmonicCoefficient * referenceOverRadiusSquared;
                    double factorA = factor2 * (1 - 5 * sinThetaSquared);

                    // The point-mass term -mu / r^3. The z component takes a different J2 factor,
                    // (3 - 5 sin^2), because of the extra polar term.
                    double gmu_by_r_r_r = -m_gravitationalParameter * rInv * rInv * rInv;

                    Cartesian cart2 = new Cartesian(cart0.X * gmu_by_r_r_r * (1 + factorA),
                                                    cart0.Y * gmu_by_r_r_r * (1 + factorA),
                                                    cart0.Z * gmu_by_r_r_r * (1 + factor2 * (3 - 5 * sinThetaSquared)));

                    return new Motion<Cartesian>(cart0, cart1, cart2);
                }
                return new Motion<Cartesian>(cart0, cart1);
            }

            #endregion

            #region Derivative / Calcualte Values

            /// <summary>
            /// Recalculates the values from elements.
            /// </summary>
            private void CalculateValuesFromElements()
            {
                // Calculate the mean motion and nodal precession rate from the initial conditions
                double ecc, incl, RadiusPeri, n0;
                
                ecc = m_initialConditions.ComputeEccentricity();
                incl = m_initialConditions.Inclination;

                RadiusPeri = m_initialConditions.RadiusOfPeriapsis;
                // This is only valid while e < 1. Closed orbits are enforced by the constructor
                // and by the InitialConditions setter.
                double sma = RadiusPeri / (1 - ecc);
                
                // The unperturbed mean motion sqrt(mu / a^3), in radians per second when mu and a
                // share length units with seconds.
                n0 = Math.Sqrt(m_gravitationalParameter / (sma * sma * sma));
                // This gives the semi-latus rectum p = a(1 - e^2) = r_p(1 + e). For example, r_p =
                // 7000 and e = 0.1 give p = 7700.
                m_semilatus = RadiusPeri * (1 + ecc);
                m_sqrtmuoverlatus = Math.Sqrt(m_gravitationalParameter / m_semilatus);
                m_meanAnomalyStart = m_initialConditions.ComputeMeanAnomaly();
                
                // If periapsis lies inside the reference distance, J2 is dropped and the orbit is
                // treated as plain two-body motion.
                if (RadiusPeri < m_referenceDistance)
                {
                    m_anomMeanMotion = n0;
                    m_derRAAN = 0.0;
                    m_derArgPerigee = 0.0;
                }
                else
                {
                    // Calculate a few intermediate values
                    double sinIncl = Math.Sin(incl);
                    double inclSin2 = sinIncl * sinIncl;
                    // (p / R)^2, the divisor in the J2 rate terms.
                    double semilatusOverReferenceSquared = m_semilatus / m_referenceDistance * (m_semilatus / m_referenceDistance);
                
                    // The mean motion gets the J2 secular correction. The (1 - 1.5 sin^2 i) term
                    // vanishes when sin^2 i = 2/3, about 54.7 degrees of inclination.
                    m_anomMeanMotion = n0 * (1 + 1.5 * m_j2ZonalHarmonicCoefficient * Math.Sqrt(1 - ecc * ecc) * (1 - 1.5 * inclSin2) / semilatusOverReferenceSquared);
                
                    // Give the answers in radians per second
                    double t = (1.5 * m_anomMeanMotion * m_j2ZonalHarmonicCoefficient) / semilatusOverReferenceSquared;
                    // The node regresses for prograde orbits (cos i > 0), advances for retrograde
                    // ones, and stays fixed for polar orbits.
                    m_derRAAN = -t * Math.Cos(incl);
                    // The periapsis rate is zero when sin^2 i = 0.8, about 63.4 degrees of
                    // inclination.
                    m_derArgPerigee = t * (2 - 2.5 * inclSin2);
                }
            }
            #endregion
            #endregion
        }

        #endregion
    }
}
