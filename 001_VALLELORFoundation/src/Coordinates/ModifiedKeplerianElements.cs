using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Every field is set only in a constructor, so an instance never changes after construction.
    /// The orbit type is fixed from the eccentricity when constructed, and later computations
    /// branch on it.
    /// </summary>
    public sealed class ModifiedKeplerianElements : ICloneWithContext
    {
        private double m_radiusOfPeriapsis;
        private double m_inverseSemimajorAxis;
        private double m_inclination;
        private double m_rightAscensionOfAscendingNode;
        private double m_argumentOfPeriapsis;
        private double m_trueAnomaly;
        private double m_gravitationalParameter;
        private OrbitType m_type;
        private double m_eccentricity;

        /// <summary>
        /// These are the defaults used by the constructors that take no tolerances.
        /// </summary>
        internal static readonly double s_eccentricityTolerance = 1E-12;
        internal static readonly double s_inclinationTolerance = 1E-12;
        public double InverseSemimajorAxis
        {
            get
            {
                return m_inverseSemimajorAxis;
            }
        }
        public double RadiusOfPeriapsis
        {
            get
            {
                return m_radiusOfPeriapsis;
            }
        }

        public double Inclination
        {
            get
            {
                return m_inclination;
            }
        }
        public double ArgumentOfPeriapsis
        {
            get
            {
                return m_argumentOfPeriapsis;
            }
        }
        public double RightAscensionOfAscendingNode
        {
            get
            {
                return m_rightAscensionOfAscendingNode;
            }
        }
        public double TrueAnomaly
        {
            get
            {
                return m_trueAnomaly;
            }
        }
        public double GravitationalParameter
        {
            get
            {
                return m_gravitationalParameter;
            }
        }
        public OrbitType OrbitType
        {
            get
            {
                return m_type;
            }
        }
        /// <summary>
        /// A ctor using Cartesian position, velocity, and gravitational constant of a spacecraft.
        /// </summary>
        /// <param name="position">A Cartesian position.</param>
        /// <param name="velocity">A Cartesian velocity.</param>
        /// <param name="gravitationalParameter">Gravitational constant of the central body.</param>
        public ModifiedKeplerianElements(Cartesian position, Cartesian velocity, double gravitationalParameter)
            : this(position, velocity, gravitationalParameter, s_eccentricityTolerance, s_inclinationTolerance)
        {
        }
        /// <summary>
        /// A ctor using Cartesian motion and a gravitational parameter.
        /// </summary>
        /// <param name="motion">A Cartesian position and velocity.</param>
        /// <param name="gravitationalParameter">Gravitational constant of the central body.</param>
        public ModifiedKeplerianElements(Motion<Cartesian> motion, double gravitationalParameter)
            : this(motion.Value, motion.FirstDerivative, gravitationalParameter, s_eccentricityTolerance, s_inclinationTolerance)
        {
        }
        /// <summary>
        /// A ctor using Classical elements.
        /// </summary>
        /// <param name="elements">Keplerian Elements.</param>
        public ModifiedKeplerianElements(KeplerianElements elements)
        {
            if (elements == null)
            {
                throw new System.ArgumentNullException("elements");
            }

            m_inverseSemimajorAxis = 1.0 / elements.SemimajorAxis;
            m_eccentricity = elements.Eccentricity;
            m_radiusOfPeriapsis = elements.SemimajorAxis * (1.0 - m_eccentricity);
            m_inclination = elements.Inclination;
            m_argumentOfPeriapsis = elements.ArgumentOfPeriapsis;
            m_rightAscensionOfAscendingNode = elements.RightAscensionOfAscendingNode;
            m_trueAnomaly = elements.TrueAnomaly;
            m_gravitationalParameter = elements.GravitationalParameter;
            m_type = elements.OrbitType;
        }
        /// <summary>
        /// A ctor using Delaunay Elements.
        /// </summary>
        /// <param name="elements">Delaunay Elements.</param>
        public ModifiedKeplerianElements(DelaunayElements elements)
            : this(elements, s_eccentricityTolerance, s_inclinationTolerance)
        {
        }
        /// <summary>
        /// A ctor using Equinoctial Elements.
        /// </summary>
        /// <param name="elements">Equinoctial Elements.</param>
        public ModifiedKeplerianElements(EquinoctialElements elements)
            : this(elements, s_eccentricityTolerance, s_inclinationTolerance)
        {
        }
        /// <summary>
        /// A ctor using the six defined Kepler Orbital elements.
        /// </summary>
        /// <param name="radiusOfPeriapsis">Periapsis radius.</param>
        /// <param name="inverseSemimajorAxis">Inverse semimajor axis.</param>
        /// <param name="inclination">Inclination.</param>
        /// <param name="argumentOfPeriapsis">Argument of Periapsis.</param>
        /// <param name="rightAscensionOfAscendingNode">Right ascension of Ascending node.</param>
        /// <param name="trueAnomaly">True anomaly.</param>
        /// <param name="gravitationalParameter">Gravitational constant of the central body.</param>
        public ModifiedKeplerianElements(double radiusOfPeriapsis, double inverseSemimajorAxis, double inclination, double argumentOfPeriapsis, double rightAscensionOfAscendingNode, double trueAnomaly, double gravitationalParameter)
        {
            // Inclination must lie in [0, π]; any other value throws before a field is set.
            if (inclination < 0 || inclination > System.Math.PI)
            {
                throw new System.ArgumentOutOfRangeException("inclination", CoreLocalization.InclinationOutOfRange);
            }
            m_radiusOfPeriapsis = radiusOfPeriapsis;
            m_inverseSemimajorAxis = inverseSemimajorAxis;
            m_inclination = inclination;
            // Eccentricity is derived here from rp and 1/a. With rp = 6300 and 1/a = 1/7000, e = 1
            // - 0.9 = 0.1. If rp·(1/a) exceeds 1, e comes out negative and ChooseOrbit throws.
            m_eccentricity = 1.0 - radiusOfPeriapsis * inverseSemimajorAxis;
            m_argumentOfPeriapsis = argumentOfPeriapsis;
            m_rightAscensionOfAscendingNode = rightAscensionOfAscendingNode;
            m_trueAnomaly = trueAnomaly;
            m_gravitationalParameter = gravitationalParameter;
            // The zero tolerance classifies exactly: only e = 0 is circular and only e = 1 is
            // parabolic.
            m_type = ChooseOrbit(m_eccentricity, 0.0);
            if (m_type == OrbitType.Hyperbolic)
            {
                // A hyperbola only reaches true anomalies strictly inside ±acos(-1/e). For e = 2
                // the limit is acos(-0.5) ≈ 2.094 rad, so |ν| ≥ 2.094 after wrapping to [-π, π] is
                // rejected.
                if (System.Math.Abs(Trig.NegativePiToPi(m_trueAnomaly)) >= System.Math.Acos(-1.0 / m_eccentricity))
                {
                    throw new System.ArgumentOutOfRangeException("trueAnomaly", CoreLocalization.HyperbolicOrbitHasInvalidTrueAnomaly);
                }
            }
        }
        /// <summary>
        /// A ctor using Cartesian position, velocity,  gravitational parameter, and tolerances.
        /// </summary>
        /// <param name="position">A Cartesian position.</param>
        /// <param name="velocity">A Cartesian velocity.</param>
        /// <param name="gravitationalParameter">Gravitational constant of the central body.</param>
        /// <param name="eccentricityTolerance">Eccentricity tolerance.</param>
        /// <param name="inclinationTolerance">Inclination tolerance.</param>
        public ModifiedKeplerianElements(Cartesian position, Cartesian velocity, double gravitationalParameter, double eccentricityTolerance, double inclinationTolerance)
        {
            if (eccentricityTolerance < 0)
            {
                throw new System.ArgumentOutOfRangeException("eccentricityTolerance", CoreLocalization.ToleranceMustBePositive);
            }
            if (inclinationTolerance < 0)
            {
                throw new System.ArgumentOutOfRangeException("inclinationTolerance", CoreLocalization.ToleranceMustBePositive);
            }
            // r is used as a divisor below, so near-zero positions are rejected first.
            if (position.Magnitude < 1E-08)
            {
                throw new System.ArgumentOutOfRangeException("position", CoreLocalization.SemimajorAxisIsTooSmall);
            }

            Cartesian hbar = position.Cross(velocity);
            // Zero angular momentum means straight-line motion. That cannot be described by these
            // angles, and h could not be normalized.
            if (hbar.Magnitude < 1.0E-10)
            {
                throw new System.InvalidOperationException(CoreLocalization.RectilinearOrbitsNotSupported);
            }

            UnitCartesian h = hbar.Normalize();
            m_gravitationalParameter = gravitationalParameter;

            double r;
            UnitCartesian rhat = new UnitCartesian(position, out r);

            // specific angular momentum is nearly parallel to the kmu vector, choose
            // another vector to be the nhat
            UnitCartesian nhat = System.Math.Abs(1.0 - System.Math.Abs(h.Z)) > inclinationTolerance ? new UnitCartesian(-h.Y, h.X, 0.0) : UnitCartesian.UnitX;

            // These two factors build the eccentricity vector e = (v²/μ - 1/r)·r - (r·v/μ)·v. Its
            // magnitude is e and it points at periapsis.
            double element1 = velocity.MagnitudeSquared / m_gravitationalParameter - 1.0 / r;
            double element2 = position.Dot(velocity) / m_gravitationalParameter;
            Cartesian ebar = element1 * position - element2 * velocity;
            m_eccentricity = ebar.Magnitude;
            m_type = ChooseOrbit(m_eccentricity, eccentricityTolerance);

            if (m_type == OrbitType.Parabolic)
            {
                // Snapping to exactly 1 makes the next lines give an inverse semimajor axis of
                // exactly 0 for parabolic orbits.
                m_eccentricity = 1;
            }

            // A circular orbit has no periapsis direction, so the node direction is the reference.
            // ω is then 0 and ν is measured from the node.
            UnitCartesian ehat = m_type == OrbitType.Circular ? nhat : new UnitCartesian(ebar);

            // rp = h²/(μ(1+e)), because the semi-latus rectum is h²/μ. This holds for every orbit
            // type, parabola included.
            m_radiusOfPeriapsis = hbar.MagnitudeSquared / (m_gravitationalParameter * (1.0 + m_eccentricity));
            // The sign of 1/a follows the type: positive for closed orbits, 0 for parabolic,
            // negative for hyperbolic.
            m_inverseSemimajorAxis = (1.0 - m_eccentricity) / m_radiusOfPeriapsis;
            m_rightAscensionOfAscendingNode = Trig.ZeroToTwoPi(System.Math.Atan2(nhat.Y, nhat.X));
            double term = System.Math.Sqrt(h.X * h.X + h.Y * h.Y);
            // Atan2 with a non-negative first argument keeps inclination in [0, π].
            m_inclination = System.Math.Atan2(term, h.Z);
            if (m_type != OrbitType.Circular)
            {
                // ω is the angle of e within the orbit plane, using the basis (nhat, h × nhat),
                // wrapped to [0, 2π).
                m_argumentOfPeriapsis = Trig.ZeroToTwoPi(System.Math.Atan2(ehat.Dot(h.Cross(nhat)), ehat.Dot(nhat)));
            }
            else
            {
                m_argumentOfPeriapsis = 0.0;
            }

            // ν is left in (-π, π] as Atan2 returns it and is not wrapped to [0, 2π).
            m_trueAnomaly = System.Math.Atan2(rhat.Dot(h.Cross(ehat)), rhat.Dot(ehat));
        }
        /// <summary>
        /// A ctor using Cartesian motion, gravitational parameter, and tolerances.
        /// </summary>
        /// <param name="motion">A Cartesian position and velocity.</param>
        /// <param name="gravitationalParameter">Gravitational constant of the central body.</param>
        /// <param name="eccentricityTolerance">Eccentricity tolerance.</param>
        /// <param name="inclinationTolerance">Inclination tolerance.</param>
        public ModifiedKeplerianElements(Motion<Cartesian> motion, double gravitationalParameter, double eccentricityTolerance, double inclinationTolerance)
            : this(motion.Value, motion.FirstDerivative, gravitationalParameter, eccentricityTolerance, inclinationTolerance)
        {
        }
        /// <summary>
        /// A ctor using Delaunay Elements and tolerances.
        /// </summary>
        /// <param name="elements">Delaunay Elements.</param>
        /// <param name="eccentricityTolerance">Eccentricity tolerance.</param>
        /// <param name="inclinationTolerance">Inclination tolerance.</param>
        public ModifiedKeplerianElements(DelaunayElements elements, double eccentricityTolerance, double inclinationTolerance)
        {
            if (eccentricityTolerance < 0)
            {
                throw new System.ArgumentOutOfRangeException("eccentricityTolerance", CoreLocalization.ToleranceMustBePositive);
            }
            if (inclinationTolerance < 0)
            {
                throw new System.ArgumentOutOfRangeException("inclinationTolerance", CoreLocalization.ToleranceMustBePositive);
            }
            if (elements == null)
            {
                throw new System.ArgumentNullException("elements");
            }

            m_eccentricity = elements.ComputeEccentricity();
            double gsma = elements.SquareRootGravitySemimajorAxis;
            // Dividing μ by the square of this value treats that square as μ·a, which gives 1/a.
            m_inverseSemimajorAxis = elements.GravitationalParameter / (gsma * gsma);
            // rp = H²/(μ(1+e)) with H the angular momentum, as in the Cartesian path.
            m_radiusOfPeriapsis = elements.AngularMomentum * elements.AngularMomentum / (elements.GravitationalParameter * (1.0 + m_eccentricity));
            double cosI = elements.AngularMomentumAlongZ / elements.AngularMomentum;
            // sinI is taken as non-negative, so inclination stays in [0, π].
            double sinI = System.Math.Sqrt(1.0 - cosI * cosI);
            m_argumentOfPeriapsis = elements.ArgumentOfPeriapsis;
            m_rightAscensionOfAscendingNode = elements.RightAscensionOfAscendingNode;
            // Near-equatorial orbits snap to exactly 0 or π, chosen by the sign of cosI, so no
            // tiny residual angle is stored.
            if (sinI > System.Math.Sin(inclinationTolerance))
            {
                m_inclination = System.Math.Atan2(sinI, cosI);
            }
            else
            {
                if (cosI > 0.0)
                {
                    m_inclination = 0.0;
                }
                else
                {
                    m_inclination = System.Math.PI;
                }
            }
            // This true anomaly is not wrapped, unlike the equinoctial path.
            m_trueAnomaly = KeplerianElements.MeanAnomalyToTrueAnomaly(elements.MeanAnomaly, m_eccentricity);
            m_gravitationalParameter = elements.GravitationalParameter;
            m_type = ChooseOrbit(m_eccentricity, eccentricityTolerance);
        }
        /// <summary>
        /// A ctor using Equinoctial Elements and tolerances.
        /// </summary>
        /// <param name="elements">Equinoctial Elements.</param>
        /// <param name="eccentricityTolerance">Eccentricity tolerance.</param>
        /// <param name="inclinationTolerance">Inclination tolerance.</param>
        public ModifiedKeplerianElements(EquinoctialElements elements, double eccentricityTolerance, double inclinationTolerance)
        {
            if (eccentricityTolerance < 0)
            {
                throw new System.ArgumentOutOfRangeException("eccentricityTolerance", CoreLocalization.ToleranceMustBePositive);
            }
            if (inclinationTolerance < 0)
            {
                throw new System.ArgumentOutOfRangeException("inclinationTolerance", CoreLocalization.ToleranceMustBePositive);
            }
            if (elements == null)
            {
                throw new System.ArgumentNullException("elements");
            }

            m_eccentricity = System.Math.Sqrt(elements.EccentricitySineLongitudeOfPeriapsis * elements.EccentricitySineLongitudeOfPeriapsis +
                                              elements.EccentricityCosineLongitudeOfPeriapsis * elements.EccentricityCosineLongitudeOfPeriapsis);
            // Eccentricities below the tolerance become exactly 0, which the branch below relies
            // on.
            if (m_eccentricity < eccentricityTolerance)
            {
                m_eccentricity = 0.0;
            }
            m_radiusOfPeriapsis = elements.SemimajorAxis * (1.0 - m_eccentricity);
            m_inverseSemimajorAxis = 1.0 / elements.SemimajorAxis;

            double tanHalfI = System.Math.Sqrt(elements.InclinationAndRightAscensionSineParameter * elements.InclinationAndRightAscensionSineParameter +
                                               elements.InclinationAndRightAscensionCosineParameter * elements.InclinationAndRightAscensionCosineParameter);

            // direction is either 1.0 or -1.0 depending on if the orbit is direct or retrograde
            // the direction value is needed to adjust the inclination, longitude of the ascending node, and argument of periapsis when computing the angles
            double direction = 1.0;
            if (elements.Direction < 0.0)
            {
                direction = -1.0;

                // when the orbit is retrograde inclination is equal to pi - 2 * atan(tanHalfI)
                // when calculating inclination we need to adjust closely to a tolerance  
                // this prevents it from being computed as pi - a very small value
                if (System.Math.Abs(tanHalfI) > System.Math.Tan(0.5 * inclinationTolerance))
                {
                    // For retrograde orbits i = π - 2·atan(t), which equals 2·atan(1/t). For t =
                    // 0.5 both give ≈ 2.214 rad.
                    tanHalfI = 1.0 / tanHalfI;
                    m_inclination = 2 * System.Math.Atan(tanHalfI);
                }
                else
                {
                    m_inclination = System.Math.PI;
                }
            }
            else
            {
                m_inclination = 2.0 * System.Math.Atan(tanHalfI);
            }

            // if the inclination is close to 0 or PI then we need to set the rightAscensionOfAscendingNode to be 0
            if ((m_inclination < inclinationTolerance) || ((System.Math.PI - m_inclination) < inclinationTolerance))
            {
                m_rightAscensionOfAscendingNode = 0.0;
            }
            else
            {
                m_rightAscensionOfAscendingNode = Trig.ZeroToTwoPi(System.Math.Atan2(elements.InclinationAndRightAscensionSineParameter,
                                                                                     elements.InclinationAndRightAscensionCosineParameter));
            }

            // need to calculate longitude of ascending node before argument of periapsis
            double qsi;
            if (m_eccentricity > eccentricityTolerance)
            {
                // qsi is the longitude of periapsis.
                qsi = System.Math.Atan2(elements.EccentricitySineLongitudeOfPeriapsis, elements.EccentricityCosineLongitudeOfPeriapsis);

                // qsi = argumentOfPeriapsis + direction * rightAscensionOfAscendingNode
                // so argumentOfPeriapsis = qsi - direction * rightAscensionOfAscendingNode;
                m_argumentOfPeriapsis = qsi - direction * m_rightAscensionOfAscendingNode;
                m_argumentOfPeriapsis = Trig.ZeroToTwoPi(m_argumentOfPeriapsis);
            }
            else
            {
                qsi = direction * m_rightAscensionOfAscendingNode;
                m_argumentOfPeriapsis = 0.0;

                // if m_eccentricity is close to 0
                // m_argumentOfPeriapsis is undefined, so it is set to 0
                // and qsi reduces to direction * rightAscensionOfAscendingNode
                m_eccentricity = 0.0;
            }

            // meanAnomaly = meanLongitude - qsi
            double meanAnomaly = elements.MeanLongitude - qsi;
            m_trueAnomaly = KeplerianElements.MeanAnomalyToTrueAnomaly(meanAnomaly, m_eccentricity);
            // The result is wrapped to [0, 2π).
            m_trueAnomaly = Trig.ZeroToTwoPi(m_trueAnomaly);
            m_gravitationalParameter = elements.GravitationalParameter;
            m_type = ChooseOrbit(m_eccentricity, eccentricityTolerance);
        }
        /// <summary>
        /// Copy ctor.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">The object used to control the behavior of the copying process.</param>
        private ModifiedKeplerianElements(ModifiedKeplerianElements existingInstance, CopyContext context)
        {
            // Every field is a value, so the copy shares no state with the source.
            m_argumentOfPeriapsis = existingInstance.m_argumentOfPeriapsis;
            m_eccentricity = existingInstance.m_eccentricity;
            m_inclination = existingInstance.m_inclination;
            m_inverseSemimajorAxis = existingInstance.m_inverseSemimajorAxis;
            m_gravitationalParameter = existingInstance.m_gravitationalParameter;
            m_radiusOfPeriapsis = existingInstance.m_radiusOfPeriapsis;
            m_rightAscensionOfAscendingNode = existingInstance.m_rightAscensionOfAscendingNode;
            m_trueAnomaly = existingInstance.m_trueAnomaly;
            m_type = existingInstance.m_type;
        }
        /// <summary>
        /// A utility routine to look at eccentricity and classify shape of orbit.
        /// </summary>
        /// <param name="eccentricity">A modified keplerian eccentricity.</param>
        /// <param name="tolerance">Eccentricity tolerance.</param>
        internal static OrbitType ChooseOrbit(double eccentricity, double tolerance)
        {
            // Boundaries are inclusive on the circular and parabolic sides. With tolerance 1e-12,
            // e = 1e-12 is circular and e = 1 - 5e-13 is parabolic.
            if (eccentricity < 0.0)
            {
                throw new System.ArgumentOutOfRangeException("eccentricity", PropertyInvalidException.PropertyCannotBeNegative);
            }
            else if (eccentricity <= tolerance)
            {
                return OrbitType.Circular;
            }
            else if (eccentricity < 1.0 - tolerance)
            {
                return OrbitType.Elliptical;
            }
            else if (eccentricity <= 1.0 + tolerance)
            {
                return OrbitType.Parabolic;
            }
            else
            {
                return OrbitType.Hyperbolic;
            }
        }
        /// <summary>
        /// <see cref="ICloneWithContext.Clone"/>.
        /// </summary>
        /// <param name="context">The object used to control the behavior of the copying process.</param>
        public object Clone(CopyContext context)
        {
            return new ModifiedKeplerianElements(this, context);
        }
        /// <summary>
        /// Compute the eccentricity of this modified Keplerian element at the given time.
        /// </summary>
        /// <returns>Eccentricity.</returns>
        public double ComputeEccentricity()
        {
            return m_eccentricity;
        }
        /// <summary>
        /// Compute the mean anomaly of this modified Keplerian element.
        /// </summary>
        /// <returns>Mean anomaly.</returns>
        public double ComputeMeanAnomaly()
        {
            switch (m_type)
            {
                case OrbitType.Circular:
                    // With e = 0, the mean, eccentric and true anomalies coincide.
                    return m_trueAnomaly;

                case OrbitType.Elliptical:
                    return KeplerianElements.TrueAnomalyToMeanAnomaly(m_trueAnomaly, m_eccentricity);

                case OrbitType.Parabolic:
                    double thalf = System.Math.Tan(0.5 * m_trueAnomaly);
                    // Barker's equation: M = D + D³/3, with D = tan(ν/2).
                    return thalf + thalf * thalf * thalf / 3.0;

                case OrbitType.Hyperbolic:
                    // Beyond acos(-1/e) the true anomaly is outside the hyperbola's branch.
                    double cosTrueAnomalyAtInfinity = -1.0 / m_eccentricity;
                    double invalidBoundary = System.Math.Acos(cosTrueAnomalyAtInfinity);
                    double trueAnomaly = System.Math.Abs(Trig.NegativePiToPi(m_trueAnomaly));
                    if (trueAnomaly < invalidBoundary)
                    {
                        // The hyperbolic Kepler equation is M = e·sinh(H) - H.
                        double h = ComputeHyperbolicAnomaly();
                        return m_eccentricity * System.Math.Sinh(h) - h;
                    }
                    else if (trueAnomaly == invalidBoundary)
                    {
                        return trueAnomaly < 0.0 ? System.Double.NegativeInfinity : System.Double.PositiveInfinity;
                    }
                    else
                    {
                        throw new System.InvalidOperationException(CoreLocalization.HyperbolicOrbitHasInvalidTrueAnomaly);
                    }

                default:
                    throw new VALLELOR.Foundation.UnsupportedCaseException();
            }
        }
        /// <summary>
        /// Compute the mean motion of this modified Keplerian element at the given time.
        /// </summary>
        /// <returns>Mean motion.</returns>
        public double ComputeMeanMotion()
        {
            if (m_type == OrbitType.Circular || m_type == OrbitType.Elliptical)
            {
                // Only valid for 1/a > 0. A negative base would give NaN from Pow.
                return System.Math.Sqrt(m_gravitationalParameter) * System.Math.Pow(m_inverseSemimajorAxis, 1.5);
            }
            else if (m_type == OrbitType.Parabolic)
            {
                double p = 2.0 * m_radiusOfPeriapsis;
                // For a parabola e = 1, so the semi-latus rectum is rp·(1+e) = 2·rp, and the mean
                // motion is 2√μ / p^1.5.
                return 2.0 * System.Math.Sqrt(m_gravitationalParameter) / System.Math.Pow(p, 1.5);
            }
            else if (m_type == OrbitType.Hyperbolic)
            {
                // Here 1/a is negative, so it is negated before Pow.
                return System.Math.Sqrt(m_gravitationalParameter) * System.Math.Pow(-m_inverseSemimajorAxis, 1.5);
            }
            else
            {
                throw new VALLELOR.Foundation.UnsupportedCaseException();
            }
        }
        /// <summary>
        /// Compute eccentric anomaly of this modified Keplerian element at the given time. Only valid for circular and elliptical orbits.
        /// </summary>
        /// <returns>Eccentric anomaly.</returns>
        public double ComputeEccentricAnomaly()
        {
            if (m_type == OrbitType.Circular)
            {
                return m_trueAnomaly;
            }
            else if (m_type == OrbitType.Elliptical)
            {
                return KeplerianElements.TrueAnomalyToEccentricAnomaly(m_trueAnomaly, m_eccentricity);
            }
            else
            {
                throw new System.InvalidOperationException(CoreLocalization.EccentricityOutsideOfRange);
            }
        }
        /// <summary>
        /// Compute parabolic anomaly of this modified Keplerian element at the given time. Only valid for parabolic orbits.
        /// </summary>
        /// <returns>Parabolic anomaly.</returns>
        public double ComputeParabolicAnomaly()
        {
            if (m_type != OrbitType.Parabolic)
            {
                throw new System.InvalidOperationException(System.String.Format(System.Globalization.CultureInfo.CurrentCulture, CoreLocalization.WrongOrbitType, OrbitType.Parabolic, m_type));
            }
            return System.Math.Tan(0.5 * m_trueAnomaly);
        }
        /// <summary>
        /// Compute hyperbolic anomaly of this modified Keplerian element at the given time. Only valid for hyperbolic orbits.
        /// </summary>
        /// <returns>Hyperbolic anomaly.</returns>
        public double ComputeHyperbolicAnomaly()
        {
            if (m_type != OrbitType.Hyperbolic)
            {
                throw new System.InvalidOperationException(System.String.Format(System.Globalization.CultureInfo.CurrentCulture, CoreLocalization.WrongOrbitType, OrbitType.Hyperbolic, m_type));
            }
            double tmp = 0.5 * m_trueAnomaly;
            // t = √((e-1)/(e+1))·tan(ν/2). For ν within the valid range, |t| < 1.
            double tmp2 = System.Math.Sqrt((m_eccentricity - 1.0) / (m_eccentricity + 1.0)) * System.Math.Tan(tmp);
            // ln((1+t)/(1-t)) equals 2·atanh(t), the hyperbolic anomaly.
            return System.Math.Log((1.0 + tmp2) / (1.0 - tmp2));
        }
        /// <summary>
        /// Compute period of this modified Keplerian element at the given time. Only valid for circular and elliptical orbits.
        /// </summary>
        /// <returns>Period.</returns>
        public double ComputePeriod()
        {
            if ((m_type == OrbitType.Circular) || (m_type == OrbitType.Elliptical))
            {
                // The semimajor axis is recovered as 1/(1/a).
                return KeplerianElements.SemimajorAxisToPeriod(1.0 / m_inverseSemimajorAxis, GravitationalParameter);
            }
            else
            {
                throw new System.InvalidOperationException(CoreLocalization.EccentricityOutsideOfRange);
            }
        }
        /// <summary>
        /// A utility routine that converts the modified Keplarian elements to Cartesian position and velocity.
        /// </summary>
        public Motion<Cartesian> ToCartesian()
        {
            Matrix3By3 toCartesian = KeplerianElements.PerifocalToCartesianMatrix(ArgumentOfPeriapsis, Inclination, RightAscensionOfAscendingNode);

            // This is the semi-latus rectum p = rp(1+e).
            double top = RadiusOfPeriapsis * (1.0 + m_eccentricity);
            double true_anomaly_cos = System.Math.Cos(TrueAnomaly);
            double true_anomaly_sin = System.Math.Sin(TrueAnomaly);
            // 1 + e·cos ν is zero on a hyperbola's asymptote and at ν = π on a parabola. The
            // radius would be infinite there.
            double bottom = 1 + m_eccentricity * true_anomaly_cos;

            // Values at or below 1e-10 are rejected rather than returning an enormous or infinite
            // radius.
            if (bottom <= 1e-10)
            {
                throw new System.InvalidOperationException(System.String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                                CoreLocalization.ElementsCannotBeConvertedToCartesian, typeof(ModifiedKeplerianElements)));
            }
            double radius = top / bottom;
            Cartesian perifocalPosition = new Cartesian(radius * true_anomaly_cos, radius * true_anomaly_sin, 0.0);
            // The perifocal velocity is √(μ/p)·(-sin ν, e + cos ν, 0).
            double magnitude = System.Math.Sqrt(GravitationalParameter / top);
            Cartesian perifocalVelocity = new Cartesian(-magnitude * true_anomaly_sin, magnitude * (m_eccentricity + true_anomaly_cos), 0.0);

            // Both vectors are built in the perifocal frame (x toward periapsis) and rotated by
            // the same matrix.
            return new Motion<Cartesian>(toCartesian * perifocalPosition, toCartesian * perifocalVelocity);
        }
    }
}
