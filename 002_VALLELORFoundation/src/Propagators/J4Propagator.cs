using System;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// A propagator which takes into account the secular effects of the second and fourth order zonal harmonics of the central body.
    /// </summary>
    public class J4Propagator : CartesianOnePointPropagator
	{
		private JulianDate m_orbitEpoch;
		private ReferenceFrame m_referenceFrame;
		private ModifiedKeplerianElements m_initialConditions;
		private double m_gravitationalParameter;
		private double m_j2ZonalHarmonicCoefficient;
		private double m_j4ZonalHarmonicCoefficient;
		private double m_referenceDistance;

        /// <summary>
        /// Gets or sets the epoch in UTC time scale which is associated with the mean anomaly.
        /// </summary>
		public JulianDate OrbitEpoch
	    {
	        get { return m_orbitEpoch; }
	        set
	        {
	            ThrowIfFrozen();
	            m_orbitEpoch = value;
	        }
	    }

        /// <summary>
        /// Gets or sets the inertial reference frame of the initial conditions and the motions produced by this propagator.
        /// </summary>
		public ReferenceFrame ReferenceFrame
	    {
	        get { return m_referenceFrame; }
	        set
	        {
	            ThrowIfFrozen();
	            m_referenceFrame = value;
	        }
	    }

        /// <summary>
        /// Gets or sets the initial osculating modified Keplerian elements at the orbit <see cref="OrbitEpoch"/>.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown if the value satisfies {OrbitType == Hyperbolic || OrbitType == Parabolic}.</exception>
        public ModifiedKeplerianElements InitialConditions
	    {
	        get { return m_initialConditions; }
	        set
	        {
	            ThrowIfFrozen();

                // Parabolic and hyperbolic elements are rejected because a = rp/(1-e) and
                // sqrt(1-e^2) are undefined for e >= 1. The setter throws
                // InvalidOperationException, while the constructor throws ArgumentException.
                if (value.OrbitType != OrbitType.Circular && value.OrbitType != OrbitType.Elliptical)
                {
                    throw new InvalidOperationException(ModelsLocalization.PropagatorNotValidForOpenOrbit);
                }

                m_initialConditions = value;
                // Setting InitialConditions overwrites any GravitationalParameter set earlier. Set
                // the parameter afterwards to override it.
                m_gravitationalParameter = value.GravitationalParameter;
	        }
	    }

        /// <summary>
        /// Gets or sets the gravitational parameter of the central body in meters cubed per seconds squared.
        /// </summary>
        public double GravitationalParameter
        {
            get { return m_gravitationalParameter; }
            set
            {
                ThrowIfFrozen();
                m_gravitationalParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets the unnormalized value associated with the second order zonal harmonic of the central body.
        /// </summary>
        public double J2ZonalHarmonicCoefficient
        {
            get { return m_j2ZonalHarmonicCoefficient; }
            set
            {
                ThrowIfFrozen();
                m_j2ZonalHarmonicCoefficient = value;
            }
        }

        /// <summary>
        /// Gets or sets the unnormalized value associated with the fourth order zonal harmonic of the central body.
        /// </summary>
        public double J4ZonalHarmonicCoefficient
        {
            get { return m_j4ZonalHarmonicCoefficient; }
            set
            {
                ThrowIfFrozen();
                m_j4ZonalHarmonicCoefficient = value;
            }
        }

        /// <summary>
        /// Gets or sets the equatorial radius of the central body.
        /// </summary>
        public double ReferenceDistance
        {
            get { return m_referenceDistance; }
            set
            {
                ThrowIfFrozen();
                m_referenceDistance = value;
            }
        }

		/// <summary>
        /// Initializes a new instance of the <see cref="J4Propagator"/> class using the specified orbit epoch, 
        /// reference frame, initial conditions in Keplerian elements, gravitational parameter, 
        /// J2 zonal harmonic coefficient, J4 zonal harmonic coefficient, and reference distance.
        /// </summary>
        /// <param name="orbitEpoch">The epoch in UTC time scale which is associated with the mean anomaly.</param>
        /// <param name="referenceFrame">The inertial reference frame of the initial conditions and the motions produced by this propagator.</param>
        /// <param name="initialConditions">The initial osculating Keplerian elements at the orbit <paramref name="orbitEpoch"/>.</param>
        /// <param name="gravitationalParameter">The gravitational parameter of the central body in meters cubed per seconds squared.</param>
        /// <param name="j2UnnormalizedValue">The unnormalized value associated with the second order zonal harmonic of the central body.</param>
        /// <param name="j4UnnormalizedValue">The unnormalized value associated with the fourth order zonal harmonic of the central body.</param>
        /// <param name="referenceDistance">The equatorial radius of the central body.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="initialConditions" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="initialConditions" /> satisfies { OrbitType == Hyperbolic || OrbitType == Parabolic}.</exception>
        public J4Propagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame, Motion<Cartesian> initialConditions, double gravitationalParameter, double j2UnnormalizedValue, double j4UnnormalizedValue, double referenceDistance)
            : this(orbitEpoch, referenceFrame, new ModifiedKeplerianElements(initialConditions, gravitationalParameter), j2UnnormalizedValue, j4UnnormalizedValue, referenceDistance)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="J4Propagator"/> class using the specified orbit epoch, 
        /// reference frame, initial conditions in modified Keplerian elements, gravitational parameter, 
        /// J2 zonal harmonic coefficient, J4 zonal harmonic coefficient, and reference distance.
        /// </summary>
        /// <param name="orbitEpoch">The epoch in UTC time scale which is associated with the mean anomaly.</param>
        /// <param name="referenceFrame">The inertial reference frame of the initial conditions and the motions produced by this propagator.</param>
        /// <param name="initialConditions">The initial osculating modified Keplerian elements at the orbit <paramref name="orbitEpoch"/>.</param>
        /// <param name="j2UnnormalizedValue">The unnormalized value associated with the second order zonal harmonic of the central body.</param>
        /// <param name="j4UnnormalizedValue">The unnormalized value associated with the fourth order zonal harmonic of the central body.</param>
        /// <param name="referenceDistance">The equatorial radius of the central body.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="initialConditions" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="initialConditions" /> satisfies { OrbitType == Hyperbolic || OrbitType == Parabolic}.</exception>
		public J4Propagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame, ModifiedKeplerianElements initialConditions, double j2UnnormalizedValue, double j4UnnormalizedValue, double referenceDistance)
        {
            if (initialConditions == null)
            {
                throw new ArgumentNullException("initialConditions");
            }
            // Same closed-orbit rule as the InitialConditions setter.
            if (initialConditions.OrbitType != OrbitType.Circular && initialConditions.OrbitType != OrbitType.Elliptical)
            {
                throw new ArgumentException(ModelsLocalization.PropagatorNotValidForOpenOrbit, "initialConditions");
            }

            m_orbitEpoch = orbitEpoch;
            m_referenceFrame = referenceFrame;
            m_initialConditions = initialConditions;
            // Mu is taken from the elements, so the elements and the propagator start out
            // consistent.
            m_gravitationalParameter = initialConditions.GravitationalParameter;
            m_j2ZonalHarmonicCoefficient = j2UnnormalizedValue;
            m_j4ZonalHarmonicCoefficient = j4UnnormalizedValue;
            m_referenceDistance = referenceDistance;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="J4Propagator"/> class using the specified orbit epoch, 
        /// reference frame, initial conditions in Keplerian elements, J2 zonal harmonic coefficient, 
        /// J4 zonal harmonic coefficient, and reference distance.
        /// </summary>
        /// <param name="orbitEpoch">The epoch in UTC time scale which is associated with the mean anomaly.</param>
        /// <param name="referenceFrame">The inertial reference frame of the initial conditions and the motions produced by this propagator.</param>
        /// <param name="initialConditions">The initial osculating Keplerian elements at the orbit <paramref name="orbitEpoch"/>.</param>
        /// <param name="j2UnnormalizedValue">The unnormalized value associated with the second order zonal harmonic of the central body.</param>
        /// <param name="j4UnnormalizedValue">The unnormalized value associated with the fourth order zonal harmonic of the central body.</param>
        /// <param name="referenceDistance">The equatorial radius of the central body.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="initialConditions" /> is <see langword="null" />.</exception>
        public J4Propagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame, KeplerianElements initialConditions, double j2UnnormalizedValue, double j4UnnormalizedValue, double referenceDistance)
            : this(orbitEpoch, referenceFrame, new ModifiedKeplerianElements(initialConditions), j2UnnormalizedValue, j4UnnormalizedValue, referenceDistance)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="J4Propagator"/> class using the specified orbit epoch, 
        /// reference frame, initial conditions in EquinoctialElements, gravitational parameter,
        /// J2 zonal harmonic coefficient, J4 zonal harmonic coefficient, and reference distance.
        /// </summary>
        /// <param name="orbitEpoch">The epoch in UTC time scale which is associated with the mean anomaly.</param>
        /// <param name="referenceFrame">The inertial reference frame of the initial conditions and the motions produced by this propagator.</param>
        /// <param name="initialConditions">The initial osculating Equinoctial elements at the orbit <paramref name="orbitEpoch"/>.</param>
        /// <param name="j2UnnormalizedValue">The unnormalized value associated with the second order zonal harmonic of the central body.</param>
        /// <param name="j4UnnormalizedValue">The unnormalized value associated with the fourth order zonal harmonic of the central body.</param>
        /// <param name="referenceDistance">The equatorial radius of the central body.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="initialConditions" /> is <see langword="null" />.</exception>
        public J4Propagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame, EquinoctialElements initialConditions, double j2UnnormalizedValue, double j4UnnormalizedValue,
            double referenceDistance)
            : this(orbitEpoch, referenceFrame, new ModifiedKeplerianElements(initialConditions), j2UnnormalizedValue, j4UnnormalizedValue, referenceDistance)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="J4Propagator"/> class using the specified orbit epoch, 
        /// reference frame, initial conditions in Delaunay elements, J2 zonal harmonic coefficient,
        /// J4 zonal harmonic coefficient, and reference distance.
        /// </summary>
        /// <param name="orbitEpoch">The epoch in UTC time scale which is associated with the mean anomaly.</param>
        /// <param name="referenceFrame">The inertial reference frame of the initial conditions and the motions produced by this propagator.</param>
        /// <param name="initialConditions">The initial osculating Delaunay elements at the orbit <paramref name="orbitEpoch"/>.</param>
        /// <param name="j2UnnormalizedValue">The unnormalized value associated with the second order zonal harmonic of the central body.</param>
        /// <param name="j4UnnormalizedValue">The unnormalized value associated with the fourth order zonal harmonic of the central body.</param>
        /// <param name="referenceDistance">The equatorial radius of the central body.</param>
        public J4Propagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame, DelaunayElements initialConditions, double j2UnnormalizedValue, double j4UnnormalizedValue,
            double referenceDistance)
            : this(orbitEpoch, referenceFrame, new ModifiedKeplerianElements(initialConditions), j2UnnormalizedValue, j4UnnormalizedValue, referenceDistance)
        { }


        /// <summary>
        /// Create a new instance of the <see cref="J4Propagator"/> class from an existing instance.
        /// </summary>
        /// <paramref name="existingInstance">The existing instance to copy.</paramref>
        /// <paramref name="context">The copy context, which manages the copying of dependent objects.</paramref>
        protected J4Propagator(J4Propagator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            //J4Propagator properties.
            m_gravitationalParameter = existingInstance.m_gravitationalParameter;
            m_initialConditions = context.UpdateReference(existingInstance.m_initialConditions);
            m_j2ZonalHarmonicCoefficient = existingInstance.m_j2ZonalHarmonicCoefficient;
            m_j4ZonalHarmonicCoefficient = existingInstance.m_j4ZonalHarmonicCoefficient;
            m_referenceFrame = context.UpdateReference(existingInstance.m_referenceFrame);
            m_orbitEpoch = existingInstance.m_orbitEpoch;
            m_referenceDistance = existingInstance.m_referenceDistance;
        }

        /// <summary>
        /// Creates an exact copy of this instance.
        /// </summary>
        /// <param name="context">The copy context, which manages the copying of dependent objects.</param>
        /// <returns>The copy.</returns>
        public override object Clone(CopyContext context)
        {
            return new J4Propagator(this, context);
        }


        /// <summary>
        /// Enumerates dependencies of this instance for the purpose of hash code and serialization support.
        /// </summary>
        /// <param name="enumerator">The enumerator to call once for each dependency.</param>
        protected override void EnumerateDependenciesOfCartesianOnePointPropagatorDerivedObject(DependencyEnumerator enumerator)
        {
            // Only the frame is enumerated. Initial conditions are compared through definition
            // hashing instead.
            enumerator.Enumerate(m_referenceFrame);
        }

        /// <summary>
        /// When overridden in a derived class, computes a hash code based on the current property values of this instance.
        /// </summary>
        /// <returns>The computed hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // Compute a unique code to help ensure this object isn't accidentally reused.
            const int constantClassCode = unchecked((int)0xFFFA8E9D);

            int hash = HashCode.Combine(
                constantClassCode,
                m_gravitationalParameter.GetHashCode(),
                DefinitionalObject.GetDefinitionHashCode(m_initialConditions),
                m_j2ZonalHarmonicCoefficient.GetHashCode(),
                m_j4ZonalHarmonicCoefficient.GetHashCode(),
                DefinitionalObject.GetDefinitionHashCode(m_referenceFrame), m_orbitEpoch.GetHashCode(), m_referenceDistance.GetHashCode());

            return hash;
        }

        /// <summary>
        /// Determines whether this definition parameters of the current object are the same as the definition parameters of the other object.
        /// </summary>
        /// <param name="other">The Cartesian motion propagator to which to compare.</param>
        /// <returns>True if the current object has the same definition as the <paramref name="other"/> parameter or false if it doesn't.</returns>
        protected override bool CheckForSameDefinition(CartesianOnePointPropagator other)
        {
            J4Propagator j4 = other as J4Propagator;

            return j4 != null &&
                   m_gravitationalParameter == j4.m_gravitationalParameter &&
                   DefinitionalObject.AreSameDefinition(m_initialConditions, j4.m_initialConditions) &&
                   m_j2ZonalHarmonicCoefficient == j4.m_j2ZonalHarmonicCoefficient &&
                   m_j4ZonalHarmonicCoefficient == j4.m_j4ZonalHarmonicCoefficient && 
                   DefinitionalObject.AreSameDefinition(m_referenceFrame, j4.m_referenceFrame) &&
                   DefinitionalObject.AreSameDefinition(m_orbitEpoch, j4.m_orbitEpoch) &&
                   m_referenceDistance == j4.m_referenceDistance;
        }

        /// <summary> 
        /// Gets the reference frame in which the motions produced by this propagator are expressed.
        /// </summary>
        /// <returns>
        /// Returns the frame that the resulting motion will be reported in.
        /// </returns>
        protected override ReferenceFrame GetMotionReferenceFrame()
        {
            return ReferenceFrame;
        }

        /// <summary>
        /// Gets an Evaluator for computing motions.
        /// </summary>
        /// <param name="group">The evaluator group to which to attach the returned evaluator.</param>
        /// <returns>An Evaluator for computing motions.</returns>
        public override MotionEvaluator<Cartesian> GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator<MotionEvaluator<Cartesian>>(CreateEvaluator);
        }

		/// <summary>
		/// Every value is read once here. The evaluator precomputes its rates from them in its
		/// constructor.
		/// </summary>
		private MotionEvaluator<Cartesian> CreateEvaluator(EvaluatorGroup group)
		{
            CopyContext copyContext = new CopyContext();

            // The initial conditions are cloned so later edits to this propagator do not change
            // evaluators already built.
            return new OnePointEvaluator(this.InitialConditions.Clone(copyContext) as ModifiedKeplerianElements, this.OrbitEpoch,
                this.ReferenceFrame, this.J2ZonalHarmonicCoefficient, this.J4ZonalHarmonicCoefficient, this.ReferenceDistance, this.GravitationalParameter);
		}

        internal static Cartesian CalculateAcceleration(double radius, double referenceDistance, double j2ZonalHarmonicCoefficient, double j4ZonalHarmonicCoefficient, double gravitationalParameter, Cartesian position)
        {
            // This gives point-mass gravity plus the J2 and J4 zonal terms. It is written in the
            // frame whose z axis is the body's polar axis, so position must be expressed in that
            // frame. A radius of zero gives infinite or NaN components.
            double invRadius = 1.0 / radius;
            double refToRadius = referenceDistance * invRadius;
            // Holds (R/r) squared. k4 multiplies this by itself again to get (R/r) to the fourth
            // power.
            refToRadius *= refToRadius;
            double zHat = position.Z * invRadius;
            // Holds (z/r) squared, the square of the sine of the latitude. It always lies in [0,
            // 1].
            zHat *= zHat;

            double k2 = 1.5 * j2ZonalHarmonicCoefficient * refToRadius;
            double k4 = 0.625 * j4ZonalHarmonicCoefficient * refToRadius * refToRadius;
            // The value is negative, so every term points back toward the center. The result is
            // -mu/r^3, which scales position into the central term.
            double gm = -gravitationalParameter * invRadius * invRadius * invRadius;

            // The z component uses its own factor because the zonal terms depend on latitude
            // through z, so x and y share one factor and z gets a different one. For example, on
            // the equator zHat is 0, so ax is gm times (1 + k2 - 3k4) and ay is gm times (1 + 3k2
            // - 15k4).
            double ax = gm * (1.0 + k2 * (1.0 - 5.0 * zHat) - k4 * (3.0 - 42.0 * zHat + 63.0 * zHat * zHat));
            double ay = gm * (1.0 + k2 * (3.0 - 5.0 * zHat) - k4 * (15.0 - 70.0 * zHat + 63.0 * zHat * zHat));

            // The ay factor is applied only to Z, as the zonal form requires. Swapping ax and ay
            // would bend the pull away from the pole.
            Cartesian acceleration = new Cartesian(position.X * ax, position.Y * ax, position.Z * ay);
            return acceleration;
        }

	    private class OnePointEvaluator : MotionEvaluator<Cartesian>
	    {
	        private JulianDate m_orbitEpoch;
	        private ReferenceFrame m_referenceFrame;
	        private ModifiedKeplerianElements m_initialConditions;
	        private double m_gravitationalParameter;
	        private double m_j2ZonalHarmonicCoefficient;
	        private double m_j4ZonalHarmonicCoefficient;
	        private double m_referenceDistance;

            #region Helper Current State
            private double m_meanAnomalyStart;
            private double m_anomMeanMotion;
            private double m_derRAAN;
            private double m_derArgPerigee;
            private double m_semilatus;
            private double m_sqrtmuoverlatus;
            #endregion

            public override bool IsThreadSafe
            {
                // Evaluation only reads fields fixed at construction, so concurrent calls share no
                // mutable state.
                get { return true; }
            }

            public override bool IsTimeVarying
            {
                get
                {
                    return true;
                }
            }

            public OnePointEvaluator(ModifiedKeplerianElements initialConditions, JulianDate orbitEpoch, ReferenceFrame frame, double j2coeff, double j4coeff,
                double referenceDistance, double gravitationalParameter)
            {
                m_initialConditions = initialConditions;
                m_orbitEpoch = orbitEpoch;
                m_referenceFrame = frame;
                m_j2ZonalHarmonicCoefficient = j2coeff;
                m_j4ZonalHarmonicCoefficient = j4coeff;
                m_referenceDistance = referenceDistance;
                m_gravitationalParameter = gravitationalParameter;

                // Compute m_semilatus, m_sqrtmuoverlatus, m_meanAnomalyStart, m_anomMeanMotion, m_derRAAN, m_derArgPerigee, which are the values
                // computed from the initial conditions. This will save us lots of time in the Evaluate function, as these values are invariant.
                CalculateValuesFromElements();
            }

            /// <summary>
            /// Create a new instance of the object from an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy.</param>
            /// <paramref name="context">The copy context, which manages the copying of dependent objects.</paramref>
            protected OnePointEvaluator(OnePointEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_initialConditions = context.UpdateReference(existingInstance.m_initialConditions);
                m_referenceFrame = context.UpdateReference(existingInstance.m_referenceFrame);
                m_anomMeanMotion = existingInstance.m_anomMeanMotion;
                m_derArgPerigee = existingInstance.m_derArgPerigee;
                m_derRAAN = existingInstance.m_derRAAN;
                m_gravitationalParameter = existingInstance.m_gravitationalParameter;
                m_j2ZonalHarmonicCoefficient = existingInstance.m_j2ZonalHarmonicCoefficient;
                m_j4ZonalHarmonicCoefficient = existingInstance.m_j4ZonalHarmonicCoefficient;
                m_orbitEpoch = existingInstance.m_orbitEpoch;
                m_referenceDistance = existingInstance.m_referenceDistance;
                m_semilatus = existingInstance.m_semilatus;
                m_sqrtmuoverlatus = existingInstance.m_sqrtmuoverlatus;
                m_meanAnomalyStart = existingInstance.m_meanAnomalyStart;
            }

            /// <summary>
            /// Updates references to other evaluators based on an evaluator cloning operation.
            /// </summary>
            /// <param name="context">The copy context that is managing the copy operation.</param>
            /// <remarks>This evaluator does not rely on other evaluators, so there is nothing to update.</remarks>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

		    public override object Clone(CopyContext context)
		    {
                return new OnePointEvaluator(this, context);
		    }

            public override Cartesian Evaluate(JulianDate date)
            {
                // Seconds from the epoch to date. It is negative for dates before the epoch, and
                // the linear drift terms then run backward.
                double deltaTime = m_orbitEpoch.SecondsDifference(date);

                // Compute the mean anomaly of the satellite.
                double nextMeanAnomaly = m_meanAnomalyStart + m_anomMeanMotion * deltaTime;

                // Compute the true anomaly from the new mean anomaly.
                double trueAnomaly = KeplerianElements.MeanAnomalyToTrueAnomaly(nextMeanAnomaly, m_initialConditions.ComputeEccentricity());
                double cosOfAnomaly = Math.Cos(trueAnomaly);
                double sinOfAnomaly = Math.Sin(trueAnomaly);

                // Compute the nodal plane now.
                double raan = m_initialConditions.RightAscensionOfAscendingNode + m_derRAAN * deltaTime;

                // Compute the new argument of perigee now. 
                double argumentOfPeriapsis = m_initialConditions.ArgumentOfPeriapsis + m_derArgPerigee * deltaTime;

                // The PIHCor is just a rotational matrix that will allow us to transform a vector defined
                // in the perifocal frame into the PIH frame.
                Matrix3By3 perifocalToPIHMatrix = KeplerianElements.PerifocalToCartesianMatrix(argumentOfPeriapsis,
                    m_initialConditions.Inclination, raan);

                // Calculate the position magnitude. Note that forming the position vector in the perifocal frame is relatively efficient (only two terms are non-zero).
                double positionMagnitude = m_semilatus / (1.0 + m_initialConditions.ComputeEccentricity() * cosOfAnomaly);
                // In the perifocal frame the position lies entirely in the orbit plane, so z is 0
                // before the rotation.
                Cartesian position = new Cartesian(positionMagnitude * cosOfAnomaly, positionMagnitude * sinOfAnomaly, 0.0).Rotate(perifocalToPIHMatrix);

                return position;
            }

            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                return EvaluateOnePoint(date, order);
            }

            #region IDisposable Members
            /// <summary>
            /// Disposes of the resources (other than memory) used by the evaluator.
            /// </summary>
            /// <param name="disposing">
            /// True to release both managed and unmanaged resources; false to release only unmanaged resources.
            /// </param>
            protected override void Dispose(bool disposing)
            {
            }
            #endregion

            #region IEvaluator Members
            /// <summary>
            /// Gets a set of time intervals over which this Evaluator's results are available.
            /// </summary>
            /// <param name="consideredIntervals">
            /// A set of time intervals over which to constrain the availability intervals. 
            /// </param>
            /// <returns>
            /// The infinite time interval collection, as the results are available at all times.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return TimeIntervalCollection.Infinite;
            }

            /// <summary>
            /// Returns whether this instance is available to evaluate at the given date.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>True if and only if this instance is available to evaluate at the given date.</returns>
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }
            #endregion

	        private void CalculateValuesFromElements()
	        {
	            double ecc = m_initialConditions.ComputeEccentricity();
	            double inc = m_initialConditions.Inclination;

	            // Compute some values now that are invariant for a given Modified Keplerian position. With these values value as precompute values,
	            // we can incur lots of time savings in the Evaluate function.
	            double rp = m_initialConditions.RadiusOfPeriapsis;
                // Semi-major axis from periapsis: a = rp/(1-e). This only holds for closed orbits.
                // With e = 1 it divides by zero, and the constructors reject open orbits for this
                // reason. Example: rp = 7000 km and e = 0.1 give a of about 7777.8 km.
                double a = rp / (1.0 - ecc);
                double n0 = Math.Sqrt(m_gravitationalParameter / (a * a * a));
                
                // Find the semilatus rectum value now.
                m_semilatus = rp * (1.0 + ecc);
                // sqrt(mu/p) scales the perifocal velocity. It is cached so that each evaluation
                // avoids a square root.
                m_sqrtmuoverlatus = Math.Sqrt(m_gravitationalParameter / m_semilatus);

                // Compute the first precise mean anomaly of the satellite (must be done here as it does not depend on the time).
                m_meanAnomalyStart = m_initialConditions.ComputeMeanAnomaly();

                // Some values that we want to use, but are time-invariant so that we only compute these values once, since
                // their values never change.
                if (rp < m_referenceDistance)
                {
                    //the device for not including the J2 or J4 Zonal Harmonics if there is to be no effect
                    m_anomMeanMotion = n0;
                    m_derRAAN = 0.0; // set derivative of RAAN equal to zero if J2 and J4 effects are not being included
                    m_derArgPerigee = 0.0; // set derivative of the argument of periapsis equal to zero if J2 and J4 effects are not being included
                }
                else
                {
                    double sinInc = Math.Sin(inc);
                    double k1 = sinInc * sinInc;
                    double cosInc = Math.Cos(inc);
                    double k2 = cosInc * cosInc;

                    double sqrtOneMinusEccSquared = Math.Sqrt(1.0 - ecc * ecc);
                    // (p/R) squared, and k3, its square, (p/R) to the fourth power. These divide the
                    // J2 and J4 corrections.
                    double semilatusOverReferenceSquared = m_semilatus / m_referenceDistance * (m_semilatus / m_referenceDistance);
                    double k3 = semilatusOverReferenceSquared * semilatusOverReferenceSquared;

                    // This is the mean motion of the satellite!   
                    m_anomMeanMotion = (n0 * (1.0 + (1.5 * m_j2ZonalHarmonicCoefficient * sqrtOneMinusEccSquared * (1.0 - 1.5 * k1)) / semilatusOverReferenceSquared + 0.0234375 * m_j2ZonalHarmonicCoefficient * m_j2ZonalHarmonicCoefficient * (sqrtOneMinusEccSquared / k3) * 
                        (16.0 * sqrtOneMinusEccSquared + 25.0 * sqrtOneMinusEccSquared * sqrtOneMinusEccSquared - 15.0 + k2 * (30.0 - 96.0 * sqrtOneMinusEccSquared - 90.0 * sqrtOneMinusEccSquared * sqrtOneMinusEccSquared) 
                        + k2 * cosInc * cosInc * (105.0 + 144.0 * sqrtOneMinusEccSquared + 25.0 * sqrtOneMinusEccSquared * sqrtOneMinusEccSquared)) - 0.3515625 * m_j4ZonalHarmonicCoefficient * 
                        (sqrtOneMinusEccSquared / k3) * m_initialConditions.ComputeEccentricity() * m_initialConditions.ComputeEccentricity() * (3.0 - 30.0 * k2 + 35.0 * k2 * k2)));

                    // Shared first-order J2 factor, 1.5 n J2 / (p/R)^2. It is built from the
                    // corrected mean motion, not n0.
                    double k4 = 1.5 * m_anomMeanMotion * m_j2ZonalHarmonicCoefficient / semilatusOverReferenceSquared;

                    // compute some time-invariant values before moving to the next step. These values are invariant w.r.t. time and will not change,
                    // so they will save lots of time in the computation
                    m_derRAAN = -k4 * cosInc * (1.0 + 1.5 * m_j2ZonalHarmonicCoefficient / semilatusOverReferenceSquared * (1.5 + m_initialConditions.ComputeEccentricity() * m_initialConditions.ComputeEccentricity() / 6.0 - 2.0 * sqrtOneMinusEccSquared - (1.6666666666666667 - 0.20833333333333334 * m_initialConditions.ComputeEccentricity() * m_initialConditions.ComputeEccentricity() - 3 * sqrtOneMinusEccSquared) * k1)) + 4.375 * m_j4ZonalHarmonicCoefficient * n0 / k3 * (1.0 + 1.5 * m_initialConditions.ComputeEccentricity() * m_initialConditions.ComputeEccentricity()) * ((12.0 - 21.0 * k1) / 14.0) * cosInc;

		    	// Secular apsidal rate in rad/s. At first order the factor (2 - 2.5 sin^2 i) is
		    	// zero near the critical inclination of about 63.4 degrees.
		    	m_derArgPerigee = k4 * (2.0 - 2.5 * k1) * (1.0 + 1.5 * m_j2ZonalHarmonicCoefficient / semilatusOverReferenceSquared * (2.0 + m_initialConditions.ComputeEccentricity() * m_initialConditions.ComputeEccentricity() / 2.0 - 2.0 * sqrtOneMinusEccSquared - (1.7916666666666667 - m_initialConditions.ComputeEccentricity() * m_initialConditions.ComputeEccentricity() / 48.0 - 3.0 * sqrtOneMinusEccSquared) * k1)) - 1.25 * m_j2ZonalHarmonicCoefficient * (m_j2ZonalHarmonicCoefficient / k3) * m_initialConditions.ComputeEccentricity() * m_initialConditions.ComputeEccentricity() * n0 * k2 * k2 -
                        4.375 * (m_j4ZonalHarmonicCoefficient / k3) * n0 * (1.7142857142857142 - 6.642857142857143 * k1 + 5.25 * k1 * k1 + m_initialConditions.ComputeEccentricity() * m_initialConditions.ComputeEccentricity() * (1.9285714285714286 - 6.75 * k1 + 5.0625 * k1 * k1));
                }
	        }

            private Motion<Cartesian> EvaluateOnePoint(JulianDate date, int order)
            {
                // This repeats the position steps from Evaluate(date). A change to one must be
                // mirrored in the other, or the two overloads will disagree.
                double deltaTime = m_orbitEpoch.SecondsDifference(date);

                // Compute the mean anomaly of the satellite.
                double nextMeanAnomaly = m_meanAnomalyStart + m_anomMeanMotion * deltaTime;

                // Compute the true anomaly from the new mean anomaly.
                double trueAnomaly = KeplerianElements.MeanAnomalyToTrueAnomaly(nextMeanAnomaly, m_initialConditions.ComputeEccentricity());
                double cosOfAnomaly = Math.Cos(trueAnomaly);
                double sinOfAnomaly = Math.Sin(trueAnomaly);

                // Compute the nodal plane now.
                double raan = m_initialConditions.RightAscensionOfAscendingNode + m_derRAAN * deltaTime;

                // Compute the new argument of perigee now. 
                double argumentOfPeriapsis = m_initialConditions.ArgumentOfPeriapsis + m_derArgPerigee * deltaTime;

                // The PIHCor is just a rotational matrix that will allow us to transform a vector defined
                // in the perifocal frame into the PIH frame.
                Matrix3By3 perfiocalToPIHMatrix = KeplerianElements.PerifocalToCartesianMatrix(argumentOfPeriapsis,
                    m_initialConditions.Inclination, raan);

                // Calculate the position magnitude. Note that forming the position vector in the perifocal frame is relatively efficient (only two terms are non-zero).
                double positionMagnitude = m_semilatus / (1.0 + m_initialConditions.ComputeEccentricity() * cosOfAnomaly);
                Cartesian position = new Cartesian(positionMagnitude * cosOfAnomaly, positionMagnitude * sinOfAnomaly, 0.0).Rotate(perfiocalToPIHMatrix);

                // An order of 0 or below returns position only. Orders above 2 are capped at
                // position, velocity and acceleration.
                if (order < 1)
                {
                    return new Motion<Cartesian>(new[] { position });
                }

                // Use this to compute the time derivative of the Position to find the velocity, same procedure as above
                Cartesian velocity = new Cartesian(-m_sqrtmuoverlatus * sinOfAnomaly,
                    m_sqrtmuoverlatus * (m_initialConditions.ComputeEccentricity() + cosOfAnomaly), 0.0).Rotate(perfiocalToPIHMatrix);

                if (order >= 2)
                {
                    // Acceleration uses the position in the output frame as if z were the body's
                    // polar axis.
                    Cartesian acceleration = CalculateAcceleration(positionMagnitude, m_referenceDistance, m_j2ZonalHarmonicCoefficient, m_j4ZonalHarmonicCoefficient,
                        m_gravitationalParameter, position);

                    return new Motion<Cartesian>(new[] { position, velocity, acceleration });
                }

                return new Motion<Cartesian>(new[] { position, velocity });
            }
	    }
	}
}
