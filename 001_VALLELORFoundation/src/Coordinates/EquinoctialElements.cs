using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Represents a set of orbital elements that describes an elliptic orbit using 
    /// equinoctial elements.  The equinoctal orbital elements are related to the
    /// traditional Keplerian orbital elements that are often used to represent orbital
    /// motion. Equinoctial elements are easily converted to/from vectors in {@link
    /// Cartesian} coordinates without the difficult transforms required by Keplerian
    /// orbital elements. Equinoctial elements that previously represented radically
    /// different orbits for the same shapes when compared with the angular elements are
    /// now near each other when the orbits are near each other.  
    /// </summary>
    /// <remarks>
    /// The equinoctial produce the same
    /// shape orbital ellipses as Keplerian elements, but vary
    /// smoothly for nearly circular, nearly equatorial orbits.
    /// The equinoctial elements describe a non-singular orbit and is a variant of the
    /// modified Keplerian orbit by Broucke and Cefola (1972).  Because these elements are
    /// nonsingular for elliptical equatorial and elliptical inclined orbits, they are
    /// suitable as the state elements in an extended Kalman filter.
    /// <para />
    /// A non-singular orbital parameter set, known as equinoctial, is developed by
    /// replacing the eccentricity with the equivalent body-fixed Eccentricity
    /// Longitude vector Ehat = hhatsin(w) + hkcos(w).  If the eccentricity is
    /// very small, then w is poorly defined since it is the angle between
    /// the ascending node of the orbit and the location of perigee, however the
    /// Eccentricity Longitude vector is well defined in this case.  The inclination
    /// and the right ascension of the ascending node is combined in a similar vector
    /// Ncap = pcapsin(raan) + qcapcos(raan) (this vector equals zero whenever the
    /// inclination orbital parameter is zero, which always occurs when the eccentricity
    /// is zero for orbits about oblate bodies, if the orbit is planar or if the body is
    /// spherical).  This is transformed from the equatorial plane to the plane of the
    /// orbit by the matrix Rcirc(Ncap).  These, leaving the semimajor axis and the mean
    /// longitude make up the equinoctial parameter set.
    /// <para />
    /// The use of equinoctial parameter set is also appropriate when the equinoctial
    /// orbital elements are used for filtering and smoothing because of their euler
    /// parameter properties.  The Euler parameters (p, q, h and k) are more appropriate
    /// for numerical integration of perturbations, as the extended orbital elements can
    /// avoid singular situations when propagating the orbit.  In other situations, they
    /// are less appropriate due to the use of nonadditive correction factors when
    /// smoothing or filtering.
    /// <para />
    /// The mean longitude is substituted for the true longitude (Lt =
    /// W + nu) to avoid any indeterminancy associating a direction (along the
    /// orbital path) with an angular change when the eccentricity is small (and
    /// ill-defined).  The true longitude is defined as the angle from the reference
    /// vector to the satellite position in the orbital plane of the satellite.
    /// The processed element set is visualized as a set of angular offsets from the
    /// reference vector.  The perturbed orbital path is an ellipse, however the orbit is
    /// rotated about the inertial z-axis by the true longitude.  w + nu will measure the
    /// angle from the x-axis in the perturbed orbital plane, provided that the earth is
    /// oblate.  Thus the equinoctial element set provides an easy way to negotiate singular
    /// orbits when propogating an ellptic orbit and filtering,
    /// which makes it ideal in those situations above.
    /// </remarks>
    public sealed class EquinoctialElements : ICloneWithContext
    {
        #region Orbit Direction Enum

        /// <summary>
        /// Stored as +1 or -1 so the direction can be cast to int and used directly as a sign that
        /// multiplies angles and frame vector components.
        /// </summary>
        private enum OrbitDirection
        {
            Posigrade = 1,

            Retrograde = -1
        }

        #endregion

        #region Member Parameters

        /// <summary>
        /// Every constructor sets all eight fields and nothing changes them afterwards, so an
        /// instance never changes once built.
        /// </summary>
        private double m_semimajorAxis;
        private double m_h;
        private double m_k;
        private double m_p;
        private double m_q;
        private double m_meanLongitude;
        private OrbitDirection m_dir;
        private double m_gravitationalParameter;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the length of the semimajor axis.  It is typically denoted in literature as "a".
        /// </summary>
        public double SemimajorAxis
        {
            get { return m_semimajorAxis; }
        }

        /// <summary>
        /// Gets the sine axis of eccentricity longitude.  It is typically denoted in literature as "h".
        /// </summary>
        public double EccentricitySineLongitudeOfPeriapsis
        {
            get { return m_h; }
        }

        /// <summary>
        /// Gets the cosine axis of eccentricity longitude.  It is typically denoted in literature as "k".
        /// </summary>
        public double EccentricityCosineLongitudeOfPeriapsis
        {
            get { return m_k; }
        }

        /// <summary>
        /// Gets the sine parameter in ascending node and inclination calculations.  It is typically denoted in literature as "p".
        /// </summary>
        public double InclinationAndRightAscensionSineParameter
        {
            get { return m_p; }
        }

        /// <summary>
        /// Gets the cosine parameter in ascending node and inclination calculations.  It is typically denoted in literature as "q".
        /// </summary>
        public double InclinationAndRightAscensionCosineParameter
        {
            get { return m_q; }
        }

        /// <summary>
        /// Gets the Mean Longitude parameter.
        /// </summary>
        public double MeanLongitude
        {
            get { return m_meanLongitude; }
        }

        /// <summary>
        /// Gets the Orbit Direction.  If the orbit is posigrade this parameter is 1, otherwise it is -1.
        /// </summary>
        /// <remarks>
        /// An orbit is considered "posigrade" or "prograde" with an inclination
        /// between 0 and 90 degrees and "retrograde" if it has an inclination between 90 and 180 degrees.
        /// At 90 degrees, the direction makes no difference, since the orbit is considered "polar".
        /// </remarks>
        public double Direction
        {
            // Posigrade gives 1.0 and retrograde gives -1.0, so callers can scale other terms with
            // it rather than test it as a flag.
            get { return ((int)m_dir); }
        }

        /// <summary>
        /// The gravitational parameter, otherwise known as mu or GM, of the body being orbited.
        /// </summary>
        public double GravitationalParameter
        {
            get { return m_gravitationalParameter; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Create an instance of <see cref="EquinoctialElements"/> from the specified arguments.
        /// </summary>
        /// <param name="semimajorAxis">The semimajor axis of the Keplerian ellipse.</param>
        /// <param name="eccentricitySineLongitudeOfPeriapsis">The product of eccentricity and the sine of the longitude of the periapsis.</param>
        /// <param name="eccentricityCosineLongitudeOfPeriapsis">The product of eccentricity and the cosine of the longitude of the periapsis.</param>
        /// <param name="inclinationAndRightAscensionSineParameter">The sine of one-half of the inclination and sine of the right ascension.</param>
        /// <param name="inclinationAndRightAscensionCosineParameter">The sine of one-half of the inclination and cosine of the right ascension.</param>
        /// <param name="meanLongitude">The sum of the mean anomaly, argument of periapsis, the right ascension of the ascending node.</param>
        /// <param name="isPosigrade">Whether this orbit is considered prograde or otherwise.</param>
        /// <param name="gravitationalParameter">The gravitational parameter, otherwise known as mu or GM, of the body being orbited.</param>
        /// <exception cref="InvalidOperationException">Thrown if the calculated eccentricity describes a hyperbolic or a parabolic orbit.</exception>
        public EquinoctialElements(
            double semimajorAxis,
            double eccentricitySineLongitudeOfPeriapsis,
            double eccentricityCosineLongitudeOfPeriapsis,
            double inclinationAndRightAscensionSineParameter,
            double inclinationAndRightAscensionCosineParameter,
            double meanLongitude,
            bool isPosigrade,
            double gravitationalParameter)
        {
            m_semimajorAxis = semimajorAxis;
            m_h = eccentricitySineLongitudeOfPeriapsis;
            m_k = eccentricityCosineLongitudeOfPeriapsis;
            m_p = inclinationAndRightAscensionSineParameter;
            m_q = inclinationAndRightAscensionCosineParameter;
            m_meanLongitude = meanLongitude;
            m_dir = isPosigrade ? OrbitDirection.Posigrade : OrbitDirection.Retrograde;
            m_gravitationalParameter = gravitationalParameter;
            // Only h and k are validated here: their squared sum is the squared eccentricity and
            // must stay below 1 for an ellipse. For example, h = 0.6 and k = 0.8 give exactly 1
            // and throw. The semimajor axis, p, q and the gravitational parameter are accepted as
            // given.
            if (m_h * m_h + m_k * m_k >= 1.0)
            {
                throw new InvalidOperationException(CoreLocalization.EccentricityOutsideOfRange);
            }
        }

        /// <summary>
        /// Create an instance initialized to the specified <see cref="Cartesian"/> <paramref name="position"/>, <paramref name="velocity"/>,
        /// and <paramref name="gravitationalParameter"/>.
        /// </summary>
        /// <param name="position">The Cartesian position of the object.</param>
        /// <param name="velocity">The Cartesian velocity of the object.</param>
        /// <param name="gravitationalParameter">The gravitational parameter, otherwise known as mu or GM, of the body being orbited.</param>
        /// <exception cref="InvalidOperationException">An exception is thrown if the resulting eccentricity of the orbit is
        /// parabolic, hyperbolic, rectilinear or equatorial.</exception>
        public EquinoctialElements(Cartesian position, Cartesian velocity, double gravitationalParameter)
        {
            // Obtain the orbital angular momentum vector.
            Cartesian angularMomentumVector = position.Cross(velocity);

            // We don't support rectilinear orbits.
            if (angularMomentumVector.Magnitude < 1e-10)
            {
                // The 1e-10 limit is absolute, in units of position times velocity, and is not
                // scaled to the size of the state.
                throw new InvalidOperationException(CoreLocalization.RectilinearOrbitsNotSupported);
            }

            // Normalize the angular momentum vector.
            UnitCartesian angularMomentumVectorUnit = angularMomentumVector.Normalize();

            // Setup posigrade/retrograde status.
            double upsilon = 1.0;

            // By default, orbit is posigrade.
            m_dir = OrbitDirection.Posigrade;
            // This field must be set before it scales the speed below. A zero value makes v2
            // infinite and u2_a negative, so the call ends in the eccentricity exception.
            m_gravitationalParameter = gravitationalParameter;

            // Calculate specific energy of the satellite, which determines
            // semimajor axis.
            double r = position.Magnitude;
            double v2 = velocity.MagnitudeSquared / m_gravitationalParameter;
            // Vis-viva gives 1/a = 2/r - v^2/mu. For example, r = 1 and v^2/mu = 1 give 1/a = 1, a
            // circular orbit with a = 1. v^2/mu = 2 gives 0, the parabolic case rejected below.
            double u2_a = 2.0 / r - v2;

            // We don't support parabolic, rectilinear or hyperbolic orbits.
            if (u2_a <= 0)
            {
                throw new InvalidOperationException(CoreLocalization.EccentricityOutsideOfRange);
            }

            // Calculate alpha^2 (reciprocal of semimajor axis), and semimajor axis.
            m_semimajorAxis = 1.0 / u2_a;

            // Obtain the vectors defining the ascending node line for inclined orbits.
            if (angularMomentumVectorUnit.Z < 0.0)
            {
                // Only a negative Z component makes the orbit retrograde. Z of exactly zero, a
                // polar orbit, stays posigrade.
                upsilon = -1.0;
                m_dir = OrbitDirection.Retrograde;
            }

            // Upsilon carries the sign of Z, so upsilon * Z equals |Z| and the denominator stays
            // between 1 and 2. For posigrade orbits p and q come out as tan(i/2) times the sine
            // and cosine of the node; for retrograde orbits, cot(i/2).
            double tmp = (1.0 + (upsilon * angularMomentumVectorUnit.Z)) + 1e-16;
            m_p = angularMomentumVectorUnit.X / tmp;
            m_q = -angularMomentumVectorUnit.Y / tmp;

            // Obtain the vectors toward perigee (pv) and 90 degrees prior to perigee
            // (qv) and the satellite position and velocity vectors in the p/q' coordinate
            // system (rp, rq, vp, and vq).
            double evc = v2 - 1.0 / r;
            double evw = position.Dot(velocity) / m_gravitationalParameter;
            // This is the eccentricity vector, (v^2/mu - 1/r) r - (r.v/mu) v, and its length is
            // the eccentricity.
            Cartesian ev = (evc * position) - (evw * velocity);
            double k1 = m_p * m_p;
            double k2 = m_q * m_q;
            // Dividing by 1 + p^2 + q^2 makes pv and qv unit vectors in the orbital plane. With p
            // = q = 0 and a posigrade orbit, pv is the Y axis and qv the X axis.
            tmp = 1.0 / (1.0 + k1 + k2);
            double aa = 2.0 * m_q * tmp;
            Cartesian pv = new Cartesian(aa * m_p * upsilon, (1.0 + k1 - k2) * tmp * upsilon, aa);
            Cartesian qv = new Cartesian((1.0 - k1 + k2) * tmp, pv.X * upsilon, -2.0 * m_p * tmp * upsilon);

            // Compute h and k.
            m_h = ev.Dot(pv);
            m_k = ev.Dot(qv);

            // Get R.V and R.Q.
            double rv = position.Dot(qv);
            // rv and rq are the position's coordinates in the same in-plane basis that h and k
            // use.
            double rq = position.Dot(pv);

            // Calculate mean longitude.
            double k2a = m_k * m_k;
            double k3 = m_h * m_h;
            tmp = Math.Sqrt(1.0 - k2a - k3);
            double k5 = 1.0 / (1.0 + tmp);
            double a = tmp * m_semimajorAxis;
            // The next lines apply the equinoctial Kepler equation L = F + h cos F - k sin F, with
            // x standing for sin F and y for cos F. Atan2 takes x first, so it returns F.
            double y = m_k + (((1.0 - (k2a * k5)) * rv) - (m_h * m_k * k5 * rq)) / a;
            double x = m_h + (((1.0 - (k3 * k5)) * rq) - (m_h * m_k * k5 * rv)) / a;
            double ang = Math.Atan2(x, y);
            // The mean longitude is wrapped into [0, 2*pi).
            m_meanLongitude = Trig.ZeroToTwoPi(ang - (m_k * x) + (m_h * y));

            // This applies to the computed h and k the same bound that the element constructor
            // applies to its inputs.
            if (m_h * m_h + m_k * m_k >= 1.0)
            {
                throw new InvalidOperationException(CoreLocalization.EccentricityOutsideOfRange);
            }
        }

        /// <summary>
        /// Converts the provided Cartesian vectors into Equinoctial Elements.
        /// </summary>
        /// <param name="motion">The motion vector of the Cartesian position and velocity vectors.</param>
        /// <param name="gravitationalParameter">The gravitational parameter, otherwise known as mu or GM, of the body being orbited.</param>
        public EquinoctialElements(Motion<Cartesian> motion, double gravitationalParameter)
            : this(motion.Value, motion.FirstDerivative, gravitationalParameter)
        {
        }

        /// <summary>
        /// Create an instance initialized to the specified <see cref="ModifiedKeplerianElements"/> <paramref name="elements"/>.
        /// </summary>
        /// <param name="elements">The ModifiedKeplerianElements to convert.</param>
        /// <exception cref="InvalidOperationException">An exception is thrown if the resulting eccentricity of the orbit is
        /// parabolic, hyperbolic, rectilinear or equatorial.</exception>
        public EquinoctialElements(ModifiedKeplerianElements elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }
            // Only the circular and elliptical types pass. Every other type throws the
            // eccentricity exception.
            if (elements.OrbitType != OrbitType.Circular && elements.OrbitType != OrbitType.Elliptical)
            {
                throw new InvalidOperationException(CoreLocalization.EccentricityOutsideOfRange);
            }
            // An inclination of exactly 90 degrees counts as posigrade.
            m_dir = elements.Inclination > Constants.HalfPi ? OrbitDirection.Retrograde : OrbitDirection.Posigrade;

            // Assign Parameters
            double ecc = elements.ComputeEccentricity();
            // a = rp / (1 - e). For example, rp = 7000 and e = 0.3 give a = 10000, and a circular
            // orbit (e = 0) gives a = rp.
            m_semimajorAxis = elements.RadiusOfPeriapsis / (1.0 - ecc);
            double meanAnomaly = elements.ComputeMeanAnomaly();
            // This is the longitude of periapsis: w + RAAN for posigrade orbits and w - RAAN for
            // retrograde ones. It sets the angle of h and k below.
            double temp = elements.ArgumentOfPeriapsis + (int)m_dir * elements.RightAscensionOfAscendingNode;
            m_meanLongitude = Trig.ZeroToTwoPi(temp + meanAnomaly);
            // Posigrade orbits use tan(i/2) and retrograde orbits use its reciprocal, cot(i/2).
            // Either way p and q stay near zero for equatorial orbits: i = 0 gives 0, and i = 180
            // degrees gives a value close to 0.
            double raPForm = Math.Tan(elements.Inclination / 2);
            if (m_dir == OrbitDirection.Retrograde)
            {
                raPForm = 1.0 / raPForm;
            }
            m_h = ecc * Math.Sin(temp);
            m_k = ecc * Math.Cos(temp);
            m_p = raPForm * Math.Sin(elements.RightAscensionOfAscendingNode);
            m_q = raPForm * Math.Cos(elements.RightAscensionOfAscendingNode);
            m_gravitationalParameter = elements.GravitationalParameter;
        }

        /// <summary>
        /// Create an instance initialized to the specified <see cref="KeplerianElements"/> <paramref name="elements"/>.
        /// </summary>
        /// <param name="elements">The KeplerianElements to convert.</param>
        /// <exception cref="InvalidOperationException">An exception is thrown if the resulting eccentricity of the orbit is
        /// parabolic, hyperbolic, rectilinear or equatorial.</exception>
        public EquinoctialElements(KeplerianElements elements) 
            : this(new ModifiedKeplerianElements(elements))
        {
        }

        /// <summary>
        /// Create an instance initialized to the specified <see cref="DelaunayElements"/> <paramref name="elements"/>.
        /// </summary>
        /// <param name="elements">The DelaunayElements to convert.</param>
        /// <exception cref="InvalidOperationException">An exception is thrown if the resulting eccentricity of the orbit is
        /// parabolic, hyperbolic, rectilinear or equatorial.</exception>
        public EquinoctialElements(DelaunayElements elements)
            : this(new ModifiedKeplerianElements(elements))
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The context for this constructor.</param>
        private EquinoctialElements(EquinoctialElements existingInstance, CopyContext context)
        {
            // Every field is a value type, so a field-by-field copy is fully independent of the
            // source and the context is not needed.
            m_semimajorAxis = existingInstance.m_semimajorAxis;
            m_dir = existingInstance.m_dir;
            m_h = existingInstance.m_h;
            m_k = existingInstance.m_k;
            m_meanLongitude = existingInstance.m_meanLongitude;
            m_gravitationalParameter = existingInstance.m_gravitationalParameter;
            m_p = existingInstance.m_p;
            m_q = existingInstance.m_q;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a copy of this <see cref="EquinoctialElements"/> object.
        /// </summary>
        /// <param name="context">The context for copying the instance.</param>
        /// <returns>A copy of this object.</returns>
        public object Clone(CopyContext context)
        {
            return new EquinoctialElements(this, context);
        }

        /// <summary>
        /// Converts the object's equinoctial elements to a {@code Cartesian} position and velocity vectors.
        /// </summary>
        /// <returns>The newly computed Cartesian vectors.</returns>
        /// <remarks>
        /// Computes and returns a set of ({@link Cartesian}) position and velocity vectors given the EquinoctialElements
        /// object. Uses formulas provided by Curtis, which are from
        /// Vallado.  Curtis's formulas are exact, not approximate (as is typically the
        /// case for expansions in eccentricity or inclination in solving orbit problems).
        /// Any singularity due to small eccentricities or inclinations are automatically resolved.
        /// Source: Vallado, "Fundamentals of Astrodynamics and Applications", pg 179-180.
        /// </remarks>
        public Motion<Cartesian> ToCartesian()
        {
            // The retrograde sign is applied to the frame vectors the same way the state-vector
            // constructor applies it.
            double upsilon = (int)m_dir;

            // Perform newton's method to invert Kepler's equation
            double ecl = MeanLongitudeToEccentricLongitude(m_meanLongitude, m_h, m_k);

            // Perform intermediate calculations.
            double sineel = Math.Sin(ecl);
            double cosel = Math.Cos(ecl);
            double k2 = m_k * m_k;
            double k3 = m_h * m_h;
            // The square root gives sqrt(1 - e^2), and k6 = 1 / (1 + sqrt(1 - e^2)).
            double tmp = Math.Sqrt(1.0 - k2 - k3);
            double k6 = 1.0 / (1.0 + tmp);
            tmp = m_h * m_k * k6;
            // n is a speed scale, not the mean motion. It is sqrt(mu/a) divided by r/a, because 1
            // - k cos F - h sin F equals r/a.
            double n = Math.Sqrt(m_gravitationalParameter / m_semimajorAxis) / (1.0 - (m_k * cosel) - (m_h * sineel));

            // Solve for position and velocity in PQW.
            double p = m_semimajorAxis * ((1.0 - (k3 * k6)) * cosel + tmp * sineel - m_k);
            double q = m_semimajorAxis * ((1.0 - (k2 * k6)) * sineel + tmp * cosel - m_h);
            double pdot = n * (tmp * cosel - ((1.0 - (k3 * k6)) * sineel));
            double qdot = n * ((1.0 - (k2 * k6)) * cosel - tmp * sineel);

            // Perform transformation to p/q' and component weightings
            double k7 = m_p * m_p;
            double k8 = m_q * m_q;
            tmp = 1.0 / (1.0 + k7 + k8);
            double f0 = 2.0 * m_q * tmp;
            Cartesian qv = new Cartesian(f0 * m_p * upsilon, (1.0 + k7 - k8) * tmp * upsilon, f0);
            // pv reads qv.X, so qv must be built first. With p = q = 0 and a posigrade orbit, qv
            // is the Y axis and pv the X axis.
            Cartesian pv = new Cartesian((1.0 - k7 + k8) * tmp, qv.X * upsilon, -2.0 * m_p * tmp * upsilon);

            // Scale with positions and components.
            Cartesian finalPos = (p * pv) + (q * qv);
            // The velocity uses the same two basis vectors as the position, so both vectors share
            // one frame.
            Cartesian finalVel = (pdot * pv) + (qdot * qv);
            return new Motion<Cartesian>(finalPos, finalVel);
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Performs implicit calculation internally. Uses Newton's Method to calculate eccentric longitude.
        /// Must solve for singularity at M=n*pi, n=0,1,2,3...
        /// </summary>
        /// <param name="meanLongitude">The calculated mean longitude.</param>
        /// <param name="eccentricitySineLongitudeOfPeriapsis">The h parameter, or the product of eccentricity and the sine of longitude of periapsis.</param>
        /// <param name="eccentricityCosineLongitudeOfPeriapsis">The k parameter, or the product of eccentricity and the cosine of longitude of periapsis.</param>
        /// <returns>The calculated eccentric longitude.</returns>
        public static double MeanLongitudeToEccentricLongitude(double meanLongitude, double eccentricitySineLongitudeOfPeriapsis, double eccentricityCosineLongitudeOfPeriapsis)
        {
            double tempEcc = (eccentricitySineLongitudeOfPeriapsis * eccentricitySineLongitudeOfPeriapsis) +
                (eccentricityCosineLongitudeOfPeriapsis * eccentricityCosineLongitudeOfPeriapsis);
            // The same bound as in the constructors. It also keeps the Newton derivative below
            // positive, because h sin F + k cos F is at most sqrt(h^2 + k^2), which is below 1.
            if (tempEcc >= 1)
            {
                throw new InvalidOperationException(CoreLocalization.EccentricityOutsideOfRange);
            }

            // The cast truncates toward zero, so the reduced value keeps its sign. For example,
            // 7.0 becomes about 0.717 with cycles = 1, and -7.0 becomes about -0.717 with cycles =
            // -1. The removed turns are added back at the end.
            int cycles = (int)(meanLongitude / Constants.TwoPi);
            meanLongitude = meanLongitude - (cycles * Constants.TwoPi);

            // The first guess is F = L, which is already exact when h = k = 0.
            double eccentricLong = meanLongitude;

            // Guess
            double preAns = double.MaxValue;
            int i;
            // The loop runs at most 50 Newton steps and stops once two successive iterates are
            // within 1e-8 rad. preAns starts at double.MaxValue, so the first pass never stops
            // early.
            for (i = 0; i < 50; i++)
            {
                if (Math.Abs(eccentricLong - preAns) <= 1e-8)
                {
                    break;
                }
                preAns = eccentricLong;
                double cos = Math.Cos(preAns);
                double sin = Math.Sin(preAns);
                // f(F) = F + h cos F - k sin F - L is the equinoctial Kepler equation, and fdde is
                // its derivative with respect to F.
                double fde = preAns + (eccentricitySineLongitudeOfPeriapsis * cos) - (eccentricityCosineLongitudeOfPeriapsis * sin) - meanLongitude;
                double fdde = 1.0 - (eccentricitySineLongitudeOfPeriapsis * sin) - (eccentricityCosineLongitudeOfPeriapsis * cos);
                eccentricLong = preAns - fde / fdde;
            }

            // Catch the extremely tiny chance that an adequate result cannot converge on any value by the end of the iterations.
            // In this case, fall back on an implicit method which does not rely on derivatives (Which leads to underflow/overflow when derivatives = 0)
            if (i >= 50)
            {
                // This path runs only when all 50 steps passed without meeting the 1e-8 stop.
                DoubleFunctionExplorer findExtrema = new DoubleFunctionExplorer();
                findExtrema.ExploreExtremaToFindCrossings = true;
                findExtrema.FindAllCrossingsPrecisely = true;
                findExtrema.ExtremumVariableTolerance = 1e-8;
                findExtrema.CrossingVariableTolerance = 1e-8;
                findExtrema.SampleSuggestionCallback = delegate(double start, double stop, double lastSample)
                {
                    // Samples are placed a quarter turn apart.
                    return lastSample + Constants.HalfPi;
                };

                DoubleSimpleFunction ht = delegate(double ecc)
                {
                    return ecc + (eccentricitySineLongitudeOfPeriapsis * Math.Cos(ecc)) - (eccentricityCosineLongitudeOfPeriapsis * Math.Sin(ecc)) - meanLongitude;
                };
                // The search looks for F where ht crosses 0, with 1e-8 tolerance on both the value
                // and the variable.
                DoubleFunctionDetails htDetails = new DoubleFunctionDetails(ht) { ExtremumValueTolerance = 1e-8 };
                findExtrema.Functions.Add(htDetails);
                DoubleFunctionThresholdDetails thresholdDeets = htDetails.Thresholds.Add(0.0);
                thresholdDeets.ValueTolerance = 1e-8;

                // There are two extrema for ht over each 2 * PI time interval (when the cos and sin of the eccentric longitude is
                // plus/minus 1), so we need two search intervals. We pick boundaries according to which half of the mean longitude interval we're in.
                double start;
                double stop;
                if (meanLongitude < Math.PI)
                {
                    start = 0.0;
                    stop = Math.PI;
                }
                else
                {
                    start = Math.PI;
                    stop = Constants.TwoPi;
                }

                // NaN means "no crossing found". Each crossing event overwrites it, so the last
                // crossing reported wins.
                eccentricLong = double.NaN;
                findExtrema.ThresholdCrossingFound += delegate(object sender, DoubleThresholdCrossingFoundEventArgs e)
                {
                    eccentricLong = e.Finding.CrossingVariable;
                };
                findExtrema.Explore(start, stop);

                if (double.IsNaN(eccentricLong))
                {
                    throw new InvalidOperationException(CoreLocalization.InvalidMeantoEccArgs);
                }
            }

            // Adding back the removed whole turns puts the result near the input mean longitude
            // rather than in the reduced range.
            eccentricLong += cycles * Constants.TwoPi;
            return eccentricLong;
        }
        #endregion

    }
}
