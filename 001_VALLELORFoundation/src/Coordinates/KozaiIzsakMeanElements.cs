using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Represents values for a set of Kozai-Izsak mean elements, including: inclination, right ascension of ascending node, semilatus rectum (semiparameter), 
    /// Earth oblateness (J2) coefficient, radial velocity, radius and argument of latitude.
    /// These elements are useful for defining Earth Gravity Fields.
    /// </summary>
    /// <remarks>
    /// <alert class="important">
    /// The mean elements of an osculating trajectory are themselves part of a trajectory due to periodic components caused by various 
    /// perturbing forces. This makes it invalid to compare osculating and mean elements.
    /// </alert>
    /// </remarks>
    public sealed class KozaiIzsakMeanElements : ICloneWithContext
    {
        /// <summary>
        /// The fields from here to m_parameter hold the mean element set. ComputeDeltaElements
        /// reads them directly, so each conversion must put its current guess here before calling
        /// it.
        /// </summary>
        private double m_inclination = 0.0;
        private double m_RAAN = 0.0;
        private double m_radius = 0.0;
        private double m_radiusDot = 0.0;
        private double m_argumentOfLatitude = 0.0;
        private double m_parameter = 0.0;
        /// <summary>
        /// The gravitational parameter, J2 coefficient and reference distance must be set before
        /// any conversion runs, because the delta and eccentricity computations read them from
        /// these fields.
        /// </summary>
        private double m_mu = 0.0;
        private double m_j2ZonalHarmonicCoefficient = 0.0;
        private double m_referenceDistance = 0.0;
        private OrbitType m_type;
        /// <summary>
        /// Eccentricity, semimajor axis, true anomaly and type are derived from the element fields
        /// and cached. Every constructor sets them last, after the values they depend on.
        /// </summary>
        private double m_eccentricity;
        private double m_semimajorAxis;
        private double m_trueAnomaly;

        /// <summary>Gets the radius value of the Kozai-Izsak Elements.</summary>
        public double Radius { get { return m_radius; } }
        /// <summary>Gets the radial velocity value of the Kozai-Izsak Elements.</summary>
        public double RadialVelocity { get { return m_radiusDot; } }
        /// <summary>Gets the inclination value of the Kozai-Izsak Elements.</summary>
        public double Inclination { get { return m_inclination; } }
        /// <summary>Gets the argument of latitude value of the Kozai-Izsak Elements.</summary>
        public double ArgumentOfLatitude { get { return m_argumentOfLatitude; } }
        /// <summary>Gets the right ascension of the ascending node value of the Kozai-Izsak Elements.</summary>
        public double RightAscensionOfAscendingNode { get { return m_RAAN; } }
        /// <summary>Gets the semiparameter (semilatus rectum) value of the Kozai-Izsak Elements.</summary>
        public double SemilatusRectum { get { return m_parameter; } }
        /// <summary>Gets the gravitational parameter value of the Kozai-Izsak Elements.</summary>
        public double GravitationalParameter { get { return m_mu; } }
        /// <summary>Gets the J2 zonal harmonic coefficient value of the Kozai-Izsak Elements.</summary>
        public double J2ZonalHarmonicCoefficient { get { return m_j2ZonalHarmonicCoefficient; } }
        /// <summary>Gets the reference distance value of the Kozai-Izsak Elements.</summary>
        public double ReferenceDistance { get { return m_referenceDistance; } }
        /// <summary>Gets the type of orbit described by the Kozai-Izsak Elements.</summary>
        public OrbitType OrbitType { get { return m_type; } }

        /// <summary>
        /// Maximum number of iterations when converting from Cartesian to mean elements.
        /// </summary>
        private int m_maxOscToMeanIterates = 20;

        /// <summary>
        /// Maximum times error is allowed to get worse when converting from Cartesian to mean elements.
        /// </summary>
        private int m_maxOscToMeanBadIterates = 4;

        /// <summary>
        /// Convergence tolerance for converting from Cartesian to mean elements.
        /// </summary>
        private double m_oscToMeanConvergenceTolerance = 1e-12;

        /// <summary>
        /// Constructs a Kozai-Izsak Elements instance from the provided parameters.
        /// </summary>
        /// <param name="radius">Elements radius value.</param>
        /// <param name="radiusDot">Elements radial velocity value.</param>
        /// <param name="parameter">Elements parameter (semilatus rectum) value.</param>
        /// <param name="argumentOfLatitude">Elements argument of latitude value.</param>
        /// <param name="inclination">Elements inclination value.</param>
        /// <param name="rightAscensionOfAscendingNode">Elements right ascension of the ascending node value.</param>
        /// <param name="gravitationalParameter">Elements gravitational parameter value.</param>
        /// <param name="j2UnnormalizedValue">Elements J2 zonal harmonic coefficient value.</param>
        /// <param name="referenceDistance">Elements reference distance value.</param>
        public KozaiIzsakMeanElements(double radius, double radiusDot, double parameter, double argumentOfLatitude, double inclination, double rightAscensionOfAscendingNode, double gravitationalParameter, double j2UnnormalizedValue, double referenceDistance)
        {
            m_inclination = inclination;
            m_RAAN = rightAscensionOfAscendingNode;
            m_radius = radius;
            m_radiusDot = radiusDot;
            m_argumentOfLatitude = argumentOfLatitude;
            m_parameter = parameter;
            m_mu = gravitationalParameter;
            m_j2ZonalHarmonicCoefficient = j2UnnormalizedValue;
            m_referenceDistance = referenceDistance;

            // This must follow the field assignments above. Example: p = 6930, r = 6300 and rdot =
            // 0 give e cos(nu) = 0.1 and e sin(nu) = 0, so e = 0.1 and nu = 0.
            ComputeTrueAnomalyAndEccentricity(m_parameter, m_radius, m_radiusDot, m_argumentOfLatitude, out m_trueAnomaly, out m_eccentricity);
            // With the same numbers, a = 6930 / (1 - 0.01) = 7000.
            m_semimajorAxis = ComputeSemimajorAxis(m_parameter, m_eccentricity);
            // Throws ArgumentException for e >= 1, a <= 0, an infinite a, or a below 1e-8, so no
            // instance holds an open orbit.
            m_type = CheckMeanElementValidity();
        }

        /// <summary>
        /// Constructs a Kozai-Izsak Elements instance from a position and velocity vector.
        /// </summary>
        /// <param name="position">Position vector.</param>
        /// <param name="velocity">Velocity vector.</param>
        /// <param name="gravitationalParameter">Elements gravitational parameter value.</param>
        /// <param name="j2UnnormalizedValue">Elements J2 zonal harmonic coefficient value.</param>
        /// <param name="referenceDistance">Elements reference distance value.</param>
        public KozaiIzsakMeanElements(Cartesian position, Cartesian velocity, double gravitationalParameter, double j2UnnormalizedValue, double referenceDistance)
        {
            // These are set before the conversion calls below, which read them from the fields.
            m_mu = gravitationalParameter;
            m_j2ZonalHarmonicCoefficient = j2UnnormalizedValue;
            m_referenceDistance = referenceDistance;

            double radius;
            double radiusDot;
            double parameter;
            double argumentOfLatitude;
            double inclination;
            double rightAscensionOfAscendingNode;

            // The state vector first becomes an osculating set, which is then iterated into mean
            // elements; that step also fills the derived fields and the type.
            ConvertCartesianToOsculating(position, velocity, out inclination, out rightAscensionOfAscendingNode, out parameter, out radius, out radiusDot, out argumentOfLatitude);
            ConvertToMean(inclination, rightAscensionOfAscendingNode, parameter, radius, radiusDot, argumentOfLatitude);
        }

        /// <summary>
        /// Constructs a Kozai-Izsak Elements instance from a position and velocity motion.
        /// </summary>
        /// <param name="motion">Object which contains position and velocity information.</param>
        /// <param name="gravitationalParameter">Elements gravitational parameter value.</param>
        /// <param name="j2UnnormalizedValue">Elements J2 zonal harmonic coefficient value.</param>
        /// <param name="referenceDistance">Elements reference distance value.</param>
        public KozaiIzsakMeanElements(Motion<Cartesian> motion, double gravitationalParameter, double j2UnnormalizedValue, double referenceDistance)
            : this(motion.Value, motion.FirstDerivative, gravitationalParameter, j2UnnormalizedValue, referenceDistance)
        { }

        /// <summary>
        /// Constructs a Kozai-Izsak Elements instance from a ModifiedKeplerianElements.
        /// </summary>
        /// <param name="elements">Modified Keplerian Elements to convert to Kozai Elements.</param>
        /// <param name="inputIsMean">True if the input elements are Kozai mean elements, false if the input elements are osculating elements.</param>
        /// <param name="j2UnnormalizedValue">Elements J2 zonal harmonic coefficient value.</param>
        /// <param name="referenceDistance">Elements reference distance value.</param>
        public KozaiIzsakMeanElements(ModifiedKeplerianElements elements, bool inputIsMean, double j2UnnormalizedValue, double referenceDistance)
        {
            if (elements == null)
                throw new ArgumentNullException("elements");

            // Only closed orbits are accepted, so parabolic and hyperbolic inputs throw before
            // anything is stored.
            if (elements.OrbitType != OrbitType.Circular && elements.OrbitType != OrbitType.Elliptical)
                throw new ArgumentException(CoreLocalization.WrongOrbitType);

            m_mu = elements.GravitationalParameter;
            m_j2ZonalHarmonicCoefficient = j2UnnormalizedValue;
            m_referenceDistance = referenceDistance;

            double eccentricity = elements.ComputeEccentricity();
            double inclination = elements.Inclination;
            double rightAscensionOfAscendingNode = elements.RightAscensionOfAscendingNode;
            // p = rp (1 + e). Example: rp = 6300 and e = 0.1 give p = 6930.
            double parameter = elements.RadiusOfPeriapsis * (1.0 + eccentricity);
            // Argument of latitude is argument of periapsis plus true anomaly, and it is not
            // wrapped here.
            double argumentOfLatitude = elements.ArgumentOfPeriapsis + elements.TrueAnomaly;
            // Conic equation r = p / (1 + e cos nu). With the numbers above and nu = 0, r = 6300.
            double radius = parameter / (1 + eccentricity * System.Math.Cos(elements.TrueAnomaly));
            // Radial velocity is sqrt(mu / p) e sin nu, which is zero at periapsis and apoapsis.
            double radiusDot = (System.Math.Sqrt(m_mu / parameter) * eccentricity * System.Math.Sin(elements.TrueAnomaly));

            // Mean input is stored as it is, while osculating input goes through the iterative
            // conversion.
            if (inputIsMean)
            {
                m_radius = radius;
                m_radiusDot = radiusDot;
                m_parameter = parameter;
                m_RAAN = rightAscensionOfAscendingNode;
                m_inclination = inclination;
                m_argumentOfLatitude = argumentOfLatitude;

                // Taken from the input rather than rebuilt from p and e, so it matches the source
                // elements exactly.
                m_semimajorAxis = 1 / elements.InverseSemimajorAxis;
                m_eccentricity = elements.ComputeEccentricity();
                m_trueAnomaly = elements.TrueAnomaly;
                m_type = CheckMeanElementValidity();

                // A circular orbit has no periapsis, so true anomaly is measured from the node, as
                // in ComputeTrueAnomalyAndEccentricity. Argument of periapsis then comes out as
                // zero.
                if (m_type == OrbitType.Circular)
                    m_trueAnomaly = m_argumentOfLatitude;
            }
            else
                ConvertToMean(inclination, rightAscensionOfAscendingNode, parameter, radius, radiusDot, argumentOfLatitude);
        }

        /// <summary>
        /// Constructs a Kozai-Izsak Elements instance from a KeplerianElements.
        /// </summary>
        /// <param name="elements">Keplerian Elements to convert to Kozai Elements.</param>
        /// <param name="inputIsMean">True if the input elements are Kozai mean elements, false if the input elements are osculating elements.</param>
        /// <param name="j2UnnormalizedValue">Elements J2 zonal harmonic coefficient value.</param>
        /// <param name="referenceDistance">Elements reference distance value.</param>
        public KozaiIzsakMeanElements(KeplerianElements elements, bool inputIsMean, double j2UnnormalizedValue, double referenceDistance)
        {
            if (elements == null)
                throw new ArgumentNullException("elements");

            m_mu = elements.GravitationalParameter;
            m_j2ZonalHarmonicCoefficient = j2UnnormalizedValue;
            m_referenceDistance = referenceDistance;

            double eccentricity = elements.Eccentricity;
            double inclination = elements.Inclination;
            double rightAscensionOfAscendingNode = elements.RightAscensionOfAscendingNode;
            // p = a (1 - e^2). Example: a = 7000 and e = 0.1 give p = 6930.
            double parameter = elements.SemimajorAxis * (1.0 - eccentricity * eccentricity);
            double argumentOfLatitude = elements.ArgumentOfPeriapsis + elements.TrueAnomaly;

            double radius = parameter / (1 + eccentricity * System.Math.Cos(elements.TrueAnomaly));
            double radiusDot = (System.Math.Sqrt(m_mu / parameter) * eccentricity * System.Math.Sin(elements.TrueAnomaly));

            if (inputIsMean)
            {
                m_radius = radius;
                m_radiusDot = radiusDot;
                m_parameter = parameter;
                m_RAAN = rightAscensionOfAscendingNode;
                m_inclination = inclination;
                m_argumentOfLatitude = argumentOfLatitude;

                // Stored from the input, as in the Modified Keplerian overload.
                m_semimajorAxis = elements.SemimajorAxis;
                m_eccentricity = elements.Eccentricity;
                m_trueAnomaly = elements.TrueAnomaly;
                m_type = CheckMeanElementValidity();

                if (m_type == OrbitType.Circular)
                    m_trueAnomaly = m_argumentOfLatitude;
            }
            else
                ConvertToMean(inclination, rightAscensionOfAscendingNode, parameter, radius, radiusDot, argumentOfLatitude);
        }

        /// <summary>
        /// Constructs a Kozai-Izsak Elements instance from a sourceElements Kozai-Izsak Elements.
        /// </summary>
        /// <param name="existingInstance">An existing instance to copy data from.</param>
        /// <param name="context">Context for the copy operation.</param>
        private KozaiIzsakMeanElements(KozaiIzsakMeanElements existingInstance, CopyContext context)
        {
            // Every field is a double or an enum, so copying the fields gives a fully independent
            // instance.
            m_inclination = existingInstance.m_inclination;
            m_RAAN = existingInstance.m_RAAN;
            m_radius = existingInstance.m_radius;
            m_radiusDot = existingInstance.m_radiusDot;
            m_argumentOfLatitude = existingInstance.m_argumentOfLatitude;
            m_parameter = existingInstance.m_parameter;
            m_mu = existingInstance.m_mu;
            m_j2ZonalHarmonicCoefficient = existingInstance.m_j2ZonalHarmonicCoefficient;
            m_referenceDistance = existingInstance.m_referenceDistance;
            m_type = existingInstance.m_type;
            m_semimajorAxis = existingInstance.m_semimajorAxis;
            m_eccentricity = existingInstance.m_eccentricity;
            m_trueAnomaly = existingInstance.m_trueAnomaly;
        }

        /// <summary>
        /// Constructs a copy of this instance.
        /// </summary>
        /// <param name="context">Context for the copy operation.</param>
        /// <returns>A copy of this instance.</returns>
        public object Clone(CopyContext context)
        {
            return new KozaiIzsakMeanElements(this, context);
        }

        /// <summary>
        /// Converts this set of Kozai-Izsak Mean Elements into
        /// a Cartesian position and velocity motion.
        /// </summary>
        /// <returns>Elements converted to Cartesian position and velocity motion.</returns>
        public Motion<Cartesian> ToCartesian()
        {
            double inclination;
            double rightAscensionOfAscendingNode;
            double parameter;
            double radius;
            double radiusDot;
            double argumentOfLatitude;

            // The J2 short-period terms are added to the mean elements first, and the Cartesian
            // state is built from the resulting osculating set.
            ConvertToOsculating(out inclination, out rightAscensionOfAscendingNode, out parameter, out radius, out radiusDot, out argumentOfLatitude);

            return ConvertOsculatingToCartesian(inclination, rightAscensionOfAscendingNode, parameter, radius, radiusDot, argumentOfLatitude);
        }

        /// <summary>
        /// Converts this set of mean Kozai-Izsak elements into a osculating Modified Keplerian Elements.
        /// </summary>
        /// <returns>The mean Kozai-Izsak elements with J2 perturbations converted into Modified Keplerian Elements.</returns>
        public ModifiedKeplerianElements ToOsculatingModifiedKeplerianElements()
        {
            double inclination;
            double rightAscensionOfAscendingNode;
            double parameter;
            double radius;
            double radiusDot;
            double argumentOfLatitude;

            ConvertToOsculating(out inclination, out rightAscensionOfAscendingNode, out parameter, out radius, out radiusDot, out argumentOfLatitude);

            double trueAnomaly;
            double eccentricity;
            // Eccentricity and true anomaly are recomputed from the osculating values because they
            // differ from the cached mean ones.
            ComputeTrueAnomalyAndEccentricity(parameter, radius, radiusDot, argumentOfLatitude, out trueAnomaly, out eccentricity);
            double semimajorAxis = ComputeSemimajorAxis(parameter, eccentricity);
            // When the osculating orbit is within the circular tolerance, true anomaly equals
            // argument of latitude and this is zero.
            double argumentOfPeriapsis = argumentOfLatitude - trueAnomaly;
            // Periapsis radius is a (1 - e) and the inverse axis is 1 / a. Example: a = 7000 and e
            // = 0.1 give 6300 and about 1.4286e-4.
            return new ModifiedKeplerianElements(semimajorAxis * (1.0 - eccentricity), 1.0 / semimajorAxis, inclination, argumentOfPeriapsis, rightAscensionOfAscendingNode, trueAnomaly, m_mu);
        }

        /// <summary>
        /// Converts Kozai mean elements to Modified Keplerian Elements.
        /// </summary>
        /// <returns>The classical Modified Keplerian Elements mean orbital elements.</returns>
        public ModifiedKeplerianElements ToMeanModifiedKeplerianElements()
        {
            // Uses the cached mean values with no J2 terms applied. For a circular mean orbit this
            // is zero.
            double argumentOfPeriapsis = m_argumentOfLatitude - m_trueAnomaly;
            double radiusOfPeriapsis = m_semimajorAxis * (1.0 - m_eccentricity);
            return new ModifiedKeplerianElements(radiusOfPeriapsis, 1.0 / m_semimajorAxis, m_inclination, argumentOfPeriapsis, m_RAAN, m_trueAnomaly, m_mu);
        }

        /// <summary>
        /// Converts this set of mean Kozai-Izsak elements into osculating KeplerianElements.
        /// </summary>
        /// <returns>The osculating Kozai-Izsak elements converted to classical orbital elements.</returns>
        public KeplerianElements ToOsculatingKeplerianElements()
        {
            double inclination;
            double rightAscensionOfAscendingNode;
            double parameter;
            double radius;
            double radiusDot;
            double argumentOfLatitude;

            ConvertToOsculating(out inclination, out rightAscensionOfAscendingNode, out parameter, out radius, out radiusDot, out argumentOfLatitude);

            double trueAnomaly;
            double eccentricity;
            ComputeTrueAnomalyAndEccentricity(parameter, radius, radiusDot, argumentOfLatitude, out trueAnomaly, out eccentricity);
            double semimajorAxis = ComputeSemimajorAxis(parameter, eccentricity);
            double argumentOfPeriapsis = argumentOfLatitude - trueAnomaly;
            return new KeplerianElements(semimajorAxis, eccentricity, inclination, argumentOfPeriapsis, rightAscensionOfAscendingNode, trueAnomaly, m_mu);
        }

        /// <summary>
        /// Converts Kozai mean elements to KeplerianElements.
        /// </summary>
        /// <returns>The classical Kepler orbital elements mean orbital elements.</returns>
        public KeplerianElements ToMeanKeplerianElements()
        {
            double argumentOfPeriapsis = m_argumentOfLatitude - m_trueAnomaly;
            return new KeplerianElements(m_semimajorAxis, m_eccentricity, m_inclination, argumentOfPeriapsis, m_RAAN, m_trueAnomaly, m_mu);
        }

        /// <summary>
        /// Compute the semimajor axis value.
        /// </summary>
        /// <returns>Elements semimajor axis value.</returns>
        public double ComputeSemimajorAxis()
        {
            // Returns the value cached at construction; nothing is recomputed.
            return m_semimajorAxis;
        }

        /// <summary>
        /// Compute the eccentricity value.
        /// </summary>
        /// <returns>Elements eccentricity value.</returns>
        public double ComputeEccentricity()
        {
            return m_eccentricity;
        }

        /// <summary>
        /// Compute the true anomaly value.
        /// </summary>
        /// <returns>Elements true anomaly value.</returns>
        public double ComputeTrueAnomaly()
        {
            return m_trueAnomaly;
        }

        /// <summary>
        /// Compute the mean anomaly value.
        /// </summary>
        /// <returns>Elements mean anomaly value.</returns>
        /// <exception cref = "System.InvalidOperationException">Thrown when the orbit is hyperbolic or parabolic.</exception>
        public double ComputeMeanAnomaly()
        {
            // For a circular orbit the stored true anomaly is the argument of latitude, and it is
            // returned unchanged. Any type other than circular or elliptical throws.
            switch (m_type)
            {
                case OrbitType.Circular:
                    return m_trueAnomaly;
                case OrbitType.Elliptical:
                    return KeplerianElements.TrueAnomalyToMeanAnomaly(m_trueAnomaly, m_eccentricity);
                default:
                    throw new InvalidOperationException(CoreLocalization.EccentricityOutsideOfRange);
            }
        }

        /// <summary>
        /// Compute the eccentric anomaly value.
        /// </summary>
        /// <returns>Elements eccentric anomaly value.</returns>
        /// <exception cref = "System.InvalidOperationException">Thrown when the orbit is hyperbolic or parabolic.</exception>
        public double ComputeEccentricAnomaly()
        {
            // Same rule as ComputeMeanAnomaly: a circular orbit returns the stored angle
            // unchanged.
            switch (m_type)
            {
                case OrbitType.Circular:
                    return m_trueAnomaly;
                case OrbitType.Elliptical:
                    return KeplerianElements.TrueAnomalyToEccentricAnomaly(m_trueAnomaly, m_eccentricity);
                default:
                    throw new InvalidOperationException(CoreLocalization.EccentricityOutsideOfRange);
            }
        }

        /// <summary>
        /// Computes the radius of periapsis.
        /// </summary>
        /// <returns>The radius of periapsis.</returns>
        public double ComputeOsculatingRadiusOfPeriapsis()
        {
            // Searches for the mean true anomaly at which the osculating true anomaly is zero,
            // then returns the osculating radius there. The osculating periapsis does not in
            // general sit at mean true anomaly zero.
            KeplerianElements meanElements = ToMeanKeplerianElements();

            int j = 0;
            int maxIter = 20;
            double iterationErrorTolerance = 1E-6;
            // Starts at mean true anomaly zero. iterationError also starts at zero, so the first
            // pass keeps this start.
            double nValue = 0.0;
            double iterationError = 0.0;
            double rp;
            do
            {
                // Shifts the mean true anomaly by the osculating true anomaly from the last pass.
                // Example: an osculating nu of 0.002 rad moves the mean value to -0.002.
                nValue -= iterationError;

                KeplerianElements newElements = new KeplerianElements(meanElements.SemimajorAxis, meanElements.Eccentricity, meanElements.Inclination,
                    meanElements.ArgumentOfPeriapsis, meanElements.RightAscensionOfAscendingNode, nValue, m_mu);

                // The trial set is treated as mean elements, so it differs from this instance only
                // in true anomaly.
                KozaiIzsakMeanElements newKozaiElements = new KozaiIzsakMeanElements(newElements, true, m_j2ZonalHarmonicCoefficient, m_referenceDistance);

                double Inclination;
                double RAAN;
                double parameter;
                double radiusDot;
                double argumentOfLatitude;
                newKozaiElements.ConvertToOsculating(out Inclination, out RAAN, out parameter, out rp, out radiusDot, out argumentOfLatitude);

                double eccentricity;
                // iterationError receives the osculating true anomaly in (-pi, pi]. The loop ends
                // once it is within 1e-6 rad of zero.
                ComputeTrueAnomalyAndEccentricity(parameter, rp, radiusDot, argumentOfLatitude, out iterationError, out eccentricity);

                j++;
            }
            while ((Math.Abs(iterationError) > iterationErrorTolerance) && (j < maxIter));

            // After 20 passes the last radius is returned whether or not the tolerance was met.
            return rp;
        }

        /// <summary>
        /// Computes the radius of apoapsis.
        /// </summary>
        /// <returns>The radius of apoapsis.</returns>
        public double ComputeOsculatingRadiusOfApoapsis()
        {
            // Same search as for periapsis, but the osculating true anomaly is driven to pi.
            KeplerianElements meanElements = ToMeanKeplerianElements();

            int j = 0;
            int maxIter = 20;
            double iterationErrorTolerance = 1E-6;
            // Starts at pi. iterationError also starts at pi, so the first step leaves nValue
            // unchanged.
            double nValue = Math.PI;
            double iterationError = Math.PI;
            double ra;
            do
            {
                nValue -= (iterationError - Math.PI);

                KeplerianElements newElements = new KeplerianElements(meanElements.SemimajorAxis, meanElements.Eccentricity, meanElements.Inclination,
                    meanElements.ArgumentOfPeriapsis, meanElements.RightAscensionOfAscendingNode, nValue, m_mu);

                KozaiIzsakMeanElements newKozaiElements = new KozaiIzsakMeanElements(newElements, true, m_j2ZonalHarmonicCoefficient, m_referenceDistance);

                double Inclination;
                double RAAN;
                double parameter;
                double radiusDot;
                double argumentOfLatitude;
                newKozaiElements.ConvertToOsculating(out Inclination, out RAAN, out parameter, out ra, out radiusDot, out argumentOfLatitude);

                double eccentricity;
                ComputeTrueAnomalyAndEccentricity(parameter, ra, radiusDot, argumentOfLatitude, out iterationError, out eccentricity);
                // Atan2 returns values in (-pi, pi], which puts the target pi right at the wrap.
                // Mapping to [0, 2 pi) keeps values near pi on one side. Example: -3.1 becomes
                // about 3.183, an error of 0.042.
                iterationError = Trig.ZeroToTwoPi(iterationError);

                j++;
            }
            while ((Math.Abs(iterationError - Math.PI) > iterationErrorTolerance) && (j < maxIter));

            // Returned after 20 passes even if the tolerance was not met.
            return ra;
        }

        /// <summary>
        /// Computes the elements eccentricity.
        /// </summary>
        /// <param name="parameter">Kozai-Izsak Elements parameter value.</param>
        /// <param name="radius">Kozai-Izsak Elements radius value.</param>
        /// <param name="radiusDot">Kozai-Izsak Elements radial velocity value.</param>
        /// <returns>Elements eccentricity value.</returns>
        private double ComputeEccentricity(double parameter, double radius, double radiusDot)
        {
            // Compute the eccentricity
            double e_0I = parameter / radius - 1;
            // p/r - 1 is e cos nu and rdot sqrt(p / mu) is e sin nu, so the root of their squares
            // is e. Example: 0.06 and 0.08 give e = 0.1.
            double e_1I = radiusDot * Math.Sqrt(parameter / m_mu);
            double eccentricity = e_0I * e_0I + e_1I * e_1I;
            return Math.Sqrt(eccentricity);
        }

        /// <summary>
        /// Computes the elements semimajor axis.
        /// </summary>
        /// <param name="parameter">Kozai-Izsak Elements parameter value.</param>
        /// <param name="eccentricity">Kozai-Izsak eccentricity value.</param>
        /// <returns>Elements semimajor axis value.</returns>
        private static double ComputeSemimajorAxis(double parameter, double eccentricity)
        {
            // a = p / (1 - e^2) is infinite at e = 1 and negative above it, which is what the
            // validity checks test for. Example: p = 6930 and e = 0.1 give 7000.
            return parameter / (1.0 - eccentricity * eccentricity);
        }

        /// <summary>
        /// Computes the true anomaly value.
        /// </summary>
        /// <param name="parameter">Kozai-Izsak Elements parameter value.</param>
        /// <param name="radius">Kozai-Izsak Elements radius value.</param>
        /// <param name="radiusDot">Kozai-Izsak Elements radial velocity value.</param>
        /// <param name="argumentOfLatitude">Kozai-Izsak Elements argument of latitude value.</param>
        /// <param name="trueAnomaly">Elements true anomaly value.</param>
        /// <param name="eccentricity">Elements eccentricity value.</param>
        private void ComputeTrueAnomalyAndEccentricity(double parameter, double radius, double radiusDot, double argumentOfLatitude, out double trueAnomaly, out double eccentricity)
        {
            // Compute the true anomaly
            double e_0I = parameter / radius - 1;
            double e_1I = radiusDot * Math.Sqrt(parameter / m_mu);
            double temp = e_0I * e_0I + e_1I * e_1I;

            eccentricity = Math.Sqrt(temp);

            // Only an elliptical result gets its true anomaly from atan2, in (-pi, pi]. Below the
            // circular tolerance periapsis is undefined, so argument of latitude is used and
            // argument of periapsis becomes zero.
            if (ModifiedKeplerianElements.ChooseOrbit(eccentricity, ModifiedKeplerianElements.s_eccentricityTolerance) == OrbitType.Elliptical)
                trueAnomaly = Math.Atan2(e_1I, e_0I);
            else
                trueAnomaly = argumentOfLatitude;
        }

        /// <summary>
        /// Converts a position/velocity Cartesian to the Kozai-Izsak Elements at the
        /// time of the osculation.
        /// </summary>
        /// <param name="position">Position vector.</param>
        /// <param name="velocity">Velocity vector.</param>
        /// <param name="inclination">Computed inclination of elements.</param>
        /// <param name="RAAN">Computed right ascension of ascending node of elements.</param>
        /// <param name="parameter">Computed parameter value of Kozai-Izsak Elements.</param>
        /// <param name="radius">Computed radius value of KozaiIzsak Elements.</param>
        /// <param name="radiusDot">Computed radial velocity value of Kozai-Izsak Elements.</param>
        /// <param name="argumentOfLatitude">Computed argument of latitude value of Kozai-Izsak Elements.</param>
        private void ConvertCartesianToOsculating(Cartesian position, Cartesian velocity, out double inclination, out double RAAN, out double parameter, out double radius, out double radiusDot, out double argumentOfLatitude)
        {
            // Compute h.
            Cartesian h = position.Cross(velocity);
            // A near-zero h means position and velocity are parallel, which leaves the plane and
            // node undefined. The 1e-10 threshold is absolute, in the caller's units.
            double hMag = h.Magnitude;
            if (hMag < 1e-10)
                throw new InvalidOperationException(CoreLocalization.RectilinearOrbitsNotSupported);

            // Unit h
            UnitCartesian h_hat = h.Normalize();

            // Compute r and rdot.
            Cartesian r_hat = new UnitCartesian(position, out radius);
            // Radial velocity is the projection of velocity onto the unit position vector.
            radiusDot = r_hat.Dot(velocity);

            // Compute the semiparameter.
            parameter = hMag * hMag / m_mu;

            // Node
            UnitCartesian n;
            // The node lies along Z cross h, which is (-h_y, h_x, 0). When h is within 1e-10 of
            // the Z axis that vector vanishes, so the X axis is used instead. RAAN is then 0 and
            // argument of latitude is measured from X.
            if (Math.Abs(1 - Math.Abs(h_hat.Z)) > 1e-10)
                n = new UnitCartesian(-h_hat.Y, h_hat.X, 0);
            else
                n = UnitCartesian.UnitX;

            RAAN = Math.Atan2(n.Y, n.X);
            double hxy = Math.Sqrt(h_hat.X * h_hat.X + h_hat.Y * h_hat.Y);
            // Atan2 keeps inclination in [0, pi] and stays accurate near 0 and pi, where an arc
            // cosine loses precision.
            inclination = Math.Atan2(hxy, h_hat.Z);

            // h cross n lies in the orbit plane 90 degrees ahead of the node, so these two
            // projections give the angle of the position from the node.
            argumentOfLatitude = Math.Atan2(r_hat.Dot(h_hat.Cross(n)), r_hat.Dot(n));
        }

        /// <summary>
        /// Converts Kozai-Izsak elements to position and velocity Cartesian.
        /// </summary>
        /// <param name="inclination">Elements inclination value.</param>
        /// <param name="RAAN">Elements right ascension of ascending node value.</param>
        /// <param name="parameter">Elements parameter value.</param>
        /// <param name="radius">Elements radius value.</param>
        /// <param name="radiusDot">Elements radial velocity value.</param>
        /// <param name="argumentOfLatitude">Elements argument of latitude value.</param>
        /// <returns>A motion computed from the Kozai-Izsak Elements.</returns>
        private Motion<Cartesian> ConvertOsculatingToCartesian(double inclination, double RAAN, double parameter, double radius, double radiusDot, double argumentOfLatitude)
        {
            //Compute the velocity vector at the osculation time.
            //Perifocal Transformation Matrix
            Matrix3By3 R = KeplerianElements.PerifocalToCartesianMatrix(argumentOfLatitude, inclination, RAAN);

            // The frame is rotated by argument of latitude rather than argument of periapsis.
            // Position therefore lies on the first axis, and velocity splits into radial and
            // transverse parts.
            Cartesian perifocaL_position = new Cartesian(radius, 0, 0);
            // Transverse speed is h / r with h = sqrt(mu p). Example: mu = 398600.4418 and p = r =
            // 7000 give about 7.546.
            Cartesian perifocaL_velocity = new Cartesian(radiusDot, Math.Sqrt(m_mu * parameter) / radius, 0);

            Cartesian position = R * perifocaL_position;
            Cartesian velocity = R * perifocaL_velocity;

            Cartesian[] coordinates = { position, velocity };
            return new Motion<Cartesian>(coordinates);
        }

        /// <summary>
        /// Computes the Delta Elements in Kozai-Izsak Elements Space.
        /// </summary>
        /// <param name="deltaInclination">Elements change in inclination value.</param>
        /// <param name="deltaRAAN">Elements change in right ascension of ascending node value.</param>
        /// <param name="deltaParameter">Elements change in paramter value.</param>
        /// <param name="deltaRadius">Elements change in radius value.</param>
        /// <param name="deltaRadiusDot">Elements change in radial velocity value.</param>
        /// <param name="deltaArgumentOfLatitude">Elements change in argument of latitude value.</param>
        private void ComputeDeltaElements(out double deltaInclination, out double deltaRAAN, out double deltaParameter, out double deltaRadius, out double deltaRadiusDot, out double deltaArgumentOfLatitude)
        {
            const double c13 = 1.0 / 3.0;
            const double c16 = 1.0 / 6.0;

            // Reads the instance fields, so the result depends on whatever mean guess they hold at
            // the time of the call.
            double Inclination = m_inclination;
            double semilatusRectum = m_parameter;
            double radius = m_radius;
            double radialVelocity = m_radiusDot;
            double argumentOfLatitude = m_argumentOfLatitude;

            double a = semilatusRectum / radius;
            double b = Math.Sqrt(m_mu / semilatusRectum);

            // Calculate el_0 and el_1
            double el_0 = a - 1;
            // el_0 and el_1 are e times the cosine and sine of the angle from periapsis, as in
            // ComputeTrueAnomalyAndEccentricity.
            double el_1 = radialVelocity / b;
            double el_0SqEl_1Sq = el_0 * el_0 + el_1 * el_1;

            // k = sqrt(1 - e^2), which needs e below 1 for a real root. Example: e = 0.6 gives k =
            // 0.8 and etaK = 1.8.
            double kk = 1 - el_0SqEl_1Sq;
            double k = Math.Sqrt(kk);
            double etaK = 1 + k;
            double e = Math.Sqrt(el_0SqEl_1Sq);
            double omega;
            // At exactly zero eccentricity the angle from periapsis is undefined, so argument of
            // latitude is used and nu below becomes zero.
            if (e > 0.0)
                omega = System.Math.Atan2(el_1, el_0);
            else
                omega = argumentOfLatitude;

            // Compute the mean anomaly.
            double meanAnomaly = KeplerianElements.TrueAnomalyToMeanAnomaly(omega, e);
            // nu is argument of latitude minus omega. The omega - meanAnomaly terms below are the
            // gap between that angle and its mean counterpart.
            double nu = argumentOfLatitude - omega;

            // Sin and Cos inclination.
            double sinInclination = System.Math.Sin(Inclination);
            double cosInclination = System.Math.Cos(Inclination);
            double sinSquaredInclination = sinInclination * sinInclination;
            double cosSquaredInclination = cosInclination * cosInclination;
            // 3 cos^2 i - 1 is zero at cos^2 i = 1/3, about 54.7 degrees, where every term it
            // multiplies drops out.
            double cosSquaredInclinationTimes3MinusOne = 3.0 * cosSquaredInclination - 1.0;
            double factor = cosSquaredInclinationTimes3MinusOne / etaK;

            double sin2Omega = System.Math.Sin(omega + omega);
            double aSquared = a * a;
            // J2Bar = J2 (R / p)^2. Example: J2 = 0.001 and R / p = 0.9 give 0.00081. Every delta
            // scales linearly with it, so a zero J2 gives zero deltas and mean equals osculating.
            double REA = m_referenceDistance / semilatusRectum;
            double J2Bar = m_j2ZonalHarmonicCoefficient * REA * REA;
            double argLat2 = argumentOfLatitude + argumentOfLatitude;
            double sinArgLat2 = System.Math.Sin(argLat2);
            double cosArgLat2 = System.Math.Cos(argLat2);
            double twoNu = nu + nu;
            double sinOmegaPlus2Nu = System.Math.Sin(omega + twoNu);
            double cosOmegaPlus2Nu = System.Math.Cos(omega + twoNu);
            double threeOmegaPlus2Nu = omega + omega + omega + twoNu;
            double sin3OmegaPlus2Nu = System.Math.Sin(threeOmegaPlus2Nu);
            double cos3OmegaPlus2Nu = System.Math.Cos(threeOmegaPlus2Nu);

            // This is a shared factor, so deltaParameter always equals 2 p tan(i) times
            // deltaInclination.
            double sixteenth = 3.0 / 4.0 * J2Bar * sinInclination * (cosArgLat2 + e * cosOmegaPlus2Nu + c13 * e * cos3OmegaPlus2Nu);
            deltaInclination = cosInclination * sixteenth;
            deltaParameter = 2.0 * semilatusRectum * sinInclination * sixteenth;
            deltaRAAN = -3.0 / 2.0 * J2Bar * cosInclination * (omega - meanAnomaly + el_1 - 0.5 * (sinArgLat2 + e * sinOmegaPlus2Nu) - c16 * e * sin3OmegaPlus2Nu);
            deltaRadius = -1.0 / 4.0 * semilatusRectum * J2Bar * (cosSquaredInclinationTimes3MinusOne * (2.0 * k / a + el_0 / etaK + 1.0) - sinSquaredInclination * cosArgLat2);
            deltaRadiusDot = 1.0 / 4.0 * b * J2Bar * (        factor * el_1 * (k + aSquared) -              2.0 * sinSquaredInclination * aSquared * sinArgLat2);
            deltaArgumentOfLatitude = -1.0 / 8.0 * J2Bar * (          6.0 * (1.0 - 5.0 * cosSquaredInclination) * (omega - meanAnomaly) + 4.0 * el_1 * (1.0 - 6.0 * cosSquaredInclination - factor)
                - factor * el_0SqEl_1Sq * sin2Omega + 2.0 * (5.0 * cosSquaredInclination - 2.0) * e * sinOmegaPlus2Nu + (7.0 * cosSquaredInclination - 1.0) * sinArgLat2 + 2.0 * cosSquaredInclination * e * sin3OmegaPlus2Nu);
        }

        /// <summary>
        /// Converts osculating elements to Kozai-Izsak mean elements.
        /// </summary>
        /// <param name="inclination">Elements inclination value.</param>
        /// <param name="RAAN">Elements right ascension of ascending values.</param>
        /// <param name="parameter">Elements parameter value.</param>
        /// <param name="radius">Elements radius value.</param>
        /// <param name="radiusDot">Elements radial velocity value.</param>
        /// <param name="argumentOfLatitude">Elements argument of latitude value.</param>
        private void ConvertToMean(double inclination, double RAAN, double parameter, double radius, double radiusDot, double argumentOfLatitude)
        {
            // Fixed-point iteration: compute J2 deltas at the current mean guess and set mean =
            // osculating - delta, until the guess reproduces the input state.
            int j = 0;
            int worseCount = 0;
            double minErr = double.PositiveInfinity;

            // The osculating values seed the fields because ComputeDeltaElements reads them, so
            // the first delta is evaluated at the osculating set.
            m_inclination = inclination;
            m_RAAN = RAAN;
            m_parameter = parameter;
            m_radius = radius;
            m_radiusDot = radiusDot;
            m_argumentOfLatitude = argumentOfLatitude;

            // Convert the osculating elements to position and velocity.
            Motion<Cartesian> motion = ConvertOsculatingToCartesian(inclination, RAAN, parameter, radius, radiusDot, argumentOfLatitude);

            // This is the reference state; all later errors are measured relative to this position
            // and velocity.
            Cartesian truePosition = motion.Value;
            Cartesian trueVelocity = motion.FirstDerivative;
            double truePositionMagnitude = truePosition.Magnitude;
            double trueVelocityMagnitude = trueVelocity.Magnitude;
            double eccentricity = ComputeEccentricity(parameter, radius, radiusDot);
            double semimajorAxis = ComputeSemimajorAxis(parameter, eccentricity);

            // Input that is not a closed orbit is rejected before any iteration.
            if (eccentricity >= 1.0 || semimajorAxis <= 0.0 || double.IsInfinity(semimajorAxis))
                throw new ArgumentException(CoreLocalization.WrongOrbitType);

            // Only reached with a > 0, so this rejects 0 < a < 1e-8.
            if (Math.Abs(semimajorAxis) < 1e-8)
                throw new ArgumentException(CoreLocalization.SemimajorAxisIsTooSmall);

            double deltaInclination;
            double deltaRAAN;
            double deltaParameter;
            double deltaRadius;
            double deltaRadiusDot;
            double deltaArgumentOfLatitude;
            ComputeDeltaElements(out deltaInclination, out deltaRAAN, out deltaParameter, out deltaRadius, out deltaRadiusDot, out deltaArgumentOfLatitude);

            // First estimate of the mean elements.
            m_inclination = inclination - deltaInclination;
            m_RAAN = RAAN - deltaRAAN;
            m_parameter = parameter - deltaParameter;
            m_radius = radius - deltaRadius;
            m_radiusDot = radiusDot - deltaRadiusDot;
            m_argumentOfLatitude = argumentOfLatitude - deltaArgumentOfLatitude;

            double iterationInclination;
            double iterationRAAN;
            double iterationParameter;
            double iterationRadius;
            double iterationRadiusDot;
            double iterationArgOfLatitude;

            double pError;
            double vError;
            double aError;
            Motion<Cartesian> iterationMotion;
            Cartesian iterationPosition;
            Cartesian iterationVelocity;
            Cartesian posDiff;
            Cartesian velDiff;

            // The loop ends after at most 21 passes (j is post-incremented from 0 and tested
            // against 20). It also ends after 4 passes in a row without a new minimum, or once the
            // best error is at most 1e-12.
            do
            {
                // Maps the current mean guess back to osculating and then to Cartesian, for
                // comparison with the input.
                ConvertToOsculating(out iterationInclination, out iterationRAAN, out iterationParameter, out iterationRadius, out iterationRadiusDot, out iterationArgOfLatitude);

                double iterationEccentricity = ComputeEccentricity(iterationParameter, iterationRadius, iterationRadiusDot);
                double iterationSemimajorAxis = ComputeSemimajorAxis(iterationParameter, iterationEccentricity);

                iterationMotion = ConvertOsculatingToCartesian(iterationInclination, iterationRAAN, iterationParameter, iterationRadius, iterationRadiusDot, iterationArgOfLatitude);

                iterationPosition = iterationMotion.Value;
                iterationVelocity = iterationMotion.FirstDerivative;

                posDiff = truePosition.Subtract(iterationPosition);
                velDiff = trueVelocity.Subtract(iterationVelocity);
                
                // The errors are dimensionless ratios. Example: a position miss of 0.007 on a
                // radius of 7000 gives 1e-6.
                pError = posDiff.Magnitude / truePositionMagnitude;
                vError = velDiff.Magnitude / trueVelocityMagnitude;
                aError = (Math.Abs(semimajorAxis - iterationSemimajorAxis)) / semimajorAxis;
                
                // The sum of the three ratios is what gets compared with 1e-12.
                double totalErr = pError + vError + aError;

                // If the error is lower than what we have seen.
                if (totalErr < minErr)
                {
                    // Only a strictly lower total resets the count; an equal total counts as
                    // worse.
                    minErr = totalErr;
                    worseCount = 0;
                }
                else // Convergence rate error is growing.
                    worseCount++;

                // Each new guess is rebuilt from the original osculating input minus deltas at the
                // current guess; it is not accumulated from the previous guess.
                ComputeDeltaElements(out deltaInclination, out deltaRAAN, out deltaParameter, out deltaRadius, out deltaRadiusDot, out deltaArgumentOfLatitude);

                m_inclination = inclination - deltaInclination;
                m_RAAN = RAAN - deltaRAAN;
                m_parameter = parameter - deltaParameter;
                m_radius = radius - deltaRadius;
                m_radiusDot = radiusDot - deltaRadiusDot;
                m_argumentOfLatitude = argumentOfLatitude - deltaArgumentOfLatitude;
            }
            while ((j++ < m_maxOscToMeanIterates) && (worseCount < m_maxOscToMeanBadIterates) && (minErr > m_oscToMeanConvergenceTolerance));

            // Set the elements object
            ComputeTrueAnomalyAndEccentricity(m_parameter, m_radius, m_radiusDot, m_argumentOfLatitude, out m_trueAnomaly, out m_eccentricity);
            // Derived values come from the final mean fields. The validity check can still throw
            // if those fields describe an open orbit.
            m_semimajorAxis = ComputeSemimajorAxis(m_parameter, m_eccentricity);
            m_type = CheckMeanElementValidity();
        }

        /// <summary>
        /// Converts the Kozai-Izsak mean elements to osculating elements.
        /// </summary>
        /// <param name="inclination">Computed inclination of elements.</param>
        /// <param name="RAAN">Computed right ascension of ascending node of elements.</param>
        /// <param name="parameter">Computed parameter value of Kozai-Izsak Elements.</param>
        /// <param name="radius">Computed radius value of KozaiIzsak Elements.</param>
        /// <param name="radiusDot">Computed radial velocity value of Kozai-Izsak Elements.</param>
        /// <param name="argumentOfLatitude">Computed argument of latitude value of Kozai-Izsak Elements.</param>
        private void ConvertToOsculating(out double inclination, out double RAAN, out double parameter, out double radius, out double radiusDot, out double argumentOfLatitude)
        {
            double deltaInclination;
            double deltaRAAN;
            double deltaParameter;
            double deltaRadius;
            double deltaRadiusDot;
            double deltaArgumentOfLatitude;
            ComputeDeltaElements(out deltaInclination, out deltaRAAN, out deltaParameter, out deltaRadius, out deltaRadiusDot, out deltaArgumentOfLatitude);

            // Osculating = mean + deltas evaluated at the mean; ConvertToMean inverts this
            // mapping.
            inclination = m_inclination + deltaInclination;
            RAAN = m_RAAN + deltaRAAN;
            parameter = m_parameter + deltaParameter;
            radius = m_radius + deltaRadius;
            radiusDot = m_radiusDot + deltaRadiusDot;
            argumentOfLatitude = m_argumentOfLatitude + deltaArgumentOfLatitude;
        }

        /// <summary>
        /// Ensures semimajor axis and eccentricity indicate a 
        /// periodic orbit.
        /// </summary>
        /// <returns>The orbit type.</returns>
        private OrbitType CheckMeanElementValidity()
        {
            // These checks read the cached derived fields, so eccentricity and semimajor axis must
            // be assigned before this call.
            if (m_eccentricity >= 1 || m_semimajorAxis <= 0 || Double.IsInfinity(m_semimajorAxis))
                throw new ArgumentException(CoreLocalization.WrongOrbitType);

            if (Math.Abs(m_semimajorAxis) < 1e-8)
                throw new ArgumentException("semimajorAxis", CoreLocalization.SemimajorAxisIsTooSmall);

            // The eccentricity tolerance decides between circular and elliptical.
            return ModifiedKeplerianElements.ChooseOrbit(m_eccentricity, ModifiedKeplerianElements.s_eccentricityTolerance);
        }
    }
}
