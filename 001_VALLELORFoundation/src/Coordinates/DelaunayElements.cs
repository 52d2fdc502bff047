using System;
using System.Linq;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A mapping from Cartesian into the Delaunay elements. See the paper "An Analytical Earth Gravitational Potential Model for
    /// Orbit Propagation".
    /// <para>The Delaunay variables consist of the Delaunay momenta (angular momentum, square-root of the gravitational parameter times the semimajor
    /// axis, and the angular momentum along the z axis) conjugated to the Delaunay angles (mean anomaly, argument of periapsis (also referred to as the perigee),
    /// and the right ascension of the ascending node).</para>
    /// </summary>
    /// <remarks>
    /// Delaunay elements are useful for performing analytical processes.  They are not useful for calculating Cartesian position and velocity values.
    /// </remarks>
    public sealed class DelaunayElements : ICloneWithContext
    {
        /// <summary>
        /// The momenta are L = sqrt(mu a), G and Lz, and the angles are l, omega and RAAN.
        /// Eccentricity is cached for ToCartesian.
        /// </summary>
        private double m_angularMomentumAlongZ;
        private double m_angularMomentum;
        private double m_squareRootGravitySemimajorAxis;
        private double m_rightAscensionOfAscendingNode;
        private double m_argumentOfPeriapsis;
        private double m_meanAnomaly;
        private double m_gravitationalParameter;
        private double m_eccentricity;

        /// <summary>
        /// Gets the angular momentum along z-axis (<i>L<Subscript>z</Subscript></i>).
        /// </summary>
        public double AngularMomentumAlongZ
        {
            get { return m_angularMomentumAlongZ; }
        }

        /// <summary>
        /// Gets the angular momentum (<i>G</i>).
        /// </summary>
        public double AngularMomentum
        {
            get { return m_angularMomentum; }
        }

        /// <summary>
        /// Gets the square root of the gravitational parameter times the semimajor axis (<i>&#8730;&#956;a</i>).
        /// </summary>
        public double SquareRootGravitySemimajorAxis
        {
            get { return m_squareRootGravitySemimajorAxis; }
        }

        /// <summary>
        /// Gets the right ascension of the ascending node (<i>&#937;</i>).
        /// </summary>
        public double RightAscensionOfAscendingNode
        {
            get { return m_rightAscensionOfAscendingNode; }
        }

        /// <summary>
        /// Gets the argument of periapsis, which lies between the ascending node and the eccentricity vector, measured in that direction (<i>&#969;</i>).
        /// </summary>
        public double ArgumentOfPeriapsis
        {
            get { return m_argumentOfPeriapsis; }
        }

        /// <summary>
        /// Gets the mean anomaly, which so far has been called just the mean anomaly (<i>l</i>). However, this is not one of the complement variables;
        /// the actual complement variable is the mean anomaly argument of periapsis, (<i>l</i>+<i>&#969;</i>).
        /// </summary>
        public double MeanAnomaly
        {
            get { return m_meanAnomaly; }
        }

        /// <summary>
        /// Gets gravitational parameter of the central body of the orbit (<i>&#956;</i>).
        /// </summary>
        public double GravitationalParameter
        {
            get { return m_gravitationalParameter; }
        }

        /// <summary>
        /// Creates a DelaunayElements.
        /// </summary>
        /// <param name="meanAnomaly">Mean anomaly, which so far has been called just the mean anomaly (<i>l</i>). However, this is not one of the complement variables;
        /// the actual complement variable is the mean anomaly argument of periapsis, (<i>l</i>+<i>&#969;</i>)</param>
        /// <param name="argumentOfPeriapsis">Argument of periapsis, which lies between the ascending node and the eccentricity vector, measured in that direction (<i>&#969;</i>).</param>
        /// <param name="rightAscensionOfAscendingNode">Right ascension of the ascending node (<i>&#937;</i>).</param>
        /// <param name="squareRootGravitySemimajorAxis">Square root of the gravitational parameter times the semimajor axis (<i>&#8730;&#956;a</i>).</param>
        /// <param name="angularMomentum">Angular momentum (<i>G</i>).</param>
        /// <param name="angularMomentumAlongZ">Angular momentum along z-axis(<i>L<Subscript>z</Subscript></i>).</param>
        /// <param name="gravitationalParameter">Gravitational parameter of the central body of the orbit (<i>&#956;</i>).</param>
        public DelaunayElements(double meanAnomaly, double argumentOfPeriapsis, double rightAscensionOfAscendingNode, double squareRootGravitySemimajorAxis, double angularMomentum,  double angularMomentumAlongZ, double gravitationalParameter)
        {
            // Rules on the momenta: G >= 0, L >= 0 and Lz <= G. The last keeps Lz / G at most 1
            // for the arc cosine in ToCartesian.
            if (angularMomentum < 0)
                throw new ArgumentOutOfRangeException("angularMomentum", CoreLocalization.DelaunayElementsInvalid);

            if (squareRootGravitySemimajorAxis < 0)
                throw new ArgumentOutOfRangeException("squareRootGravitySemimajorAxis", CoreLocalization.DelaunayElementsInvalid);

            if (angularMomentumAlongZ > angularMomentum)
                throw new ArgumentOutOfRangeException("angularMomentumAlongZ", CoreLocalization.DelaunayElementsInvalid);

            m_angularMomentumAlongZ = angularMomentumAlongZ;
            m_angularMomentum = angularMomentum;
            m_squareRootGravitySemimajorAxis = squareRootGravitySemimajorAxis;
            m_rightAscensionOfAscendingNode = rightAscensionOfAscendingNode;
            m_argumentOfPeriapsis = argumentOfPeriapsis;
            m_meanAnomaly = meanAnomaly;
            m_gravitationalParameter = gravitationalParameter;

            // e = sqrt(1 - (G/L)^2), which needs G <= L for a real result. Example: G/L = 0.8
            // gives e = 0.6.
            double temp = angularMomentum / squareRootGravitySemimajorAxis;
            m_eccentricity = Math.Sqrt(1 - (temp * temp));
        }

        /// <summary>
        /// Creates a DelaunayElements given a position, velocity and gravitational parameter.
        /// </summary>
        /// <param name="position">The position of orbiting body.</param>
        /// <param name="velocity">The velocity of the orbiting body.</param>
        /// <param name="gravitationalParameter">The gravitational parameter for the central body's orbit.</param>
        public DelaunayElements(Cartesian position, Cartesian velocity, double gravitationalParameter)
            : this(position, velocity, gravitationalParameter, ModifiedKeplerianElements.s_eccentricityTolerance, ModifiedKeplerianElements.s_inclinationTolerance)
        { }

        /// <summary>
        /// Creates a DelaunayElements given a position, velocity and gravitational parameter.
        /// </summary>
        /// <param name="position">The position of orbiting body.</param>
        /// <param name="velocity">The velocity of the orbiting body.</param>
        /// <param name="gravitationalParameter">The gravitational parameter for the central body's orbit.</param>
        /// <param name="eccentricityTolerance">Eccentricity below which orbits are considered circular. 
        /// </param>
        /// <param name="inclinationTolerance">Inclination above which orbits are considered polar. 
        /// </param>
        public DelaunayElements(Cartesian position, Cartesian velocity, double gravitationalParameter, double eccentricityTolerance, double inclinationTolerance)
            : this(new ModifiedKeplerianElements(position, velocity, gravitationalParameter, eccentricityTolerance, inclinationTolerance))
        { }

        /// <summary>
        /// Creates a DelaunayElements given position and velocity values contained in a motion object and a gravitational parameter.
        /// </summary>
        /// <param name="motion">Contains the position and velocity vector of the orbiting body.</param>
        /// <param name="gravitationalParameter">Gravitational parameter of the central body's orbit.</param>
        public DelaunayElements(Motion<Cartesian> motion, double gravitationalParameter)
            : this(motion.Value, motion.FirstDerivative, gravitationalParameter)
        { }

        /// <summary>
        /// Creates a DelaunayElements given position and velocity values contained in a motion object and a gravitational parameter.
        /// </summary>
        /// <param name="motion">Contains the position and velocity vector of the orbiting body.</param>
        /// <param name="gravitationalParameter">Gravitational parameter of the central body's orbit.</param>
        /// <param name="eccentricityTolerance">Eccentricity below which orbits are considered circular. 
        /// </param>
        /// <param name="inclinationTolerance">Inclination above which orbits are considered polar. 
        /// </param>
        public DelaunayElements(Motion<Cartesian> motion, double gravitationalParameter, double eccentricityTolerance, double inclinationTolerance)
            : this(motion.Value, motion.FirstDerivative, gravitationalParameter, eccentricityTolerance, inclinationTolerance)
        { }

        /// <summary>
        /// Creates a DelaunayElements given Modified Keplerian Elements, all of which define the orbit of a body.
        /// </summary>
        /// <param name="elements">The elements that define the orbit of an astronomical body.</param>
        public DelaunayElements(ModifiedKeplerianElements elements)
        {
            if (elements == null)
                throw new ArgumentNullException("elements");

            // Only closed orbits have the mean anomaly and finite semimajor axis used below.
            if (elements.OrbitType == OrbitType.Hyperbolic || elements.OrbitType == OrbitType.Parabolic)
                throw new InvalidOperationException(CoreLocalization.EccentricityOutsideOfRange);

            m_gravitationalParameter = elements.GravitationalParameter;
            m_argumentOfPeriapsis = elements.ArgumentOfPeriapsis;
            m_rightAscensionOfAscendingNode = elements.RightAscensionOfAscendingNode;

            // Velocity at periapsis.
            double velocity = Math.Sqrt(m_gravitationalParameter * (2.0 / elements.RadiusOfPeriapsis - elements.InverseSemimajorAxis));
            // At periapsis velocity is perpendicular to the radius, so G = rp vp, which equals
            // sqrt(mu a (1 - e^2)). Example: mu = 1, a = 1 and e = 0.1 give rp = 0.9, vp about
            // 1.1055 and G about 0.995.
            m_angularMomentum = elements.RadiusOfPeriapsis * velocity;
            // Lz = G cos i, which is negative for retrograde orbits and zero for polar ones.
            m_angularMomentumAlongZ = m_angularMomentum * Math.Cos(elements.Inclination);
            // L = sqrt(mu a), written as sqrt(mu / (1/a)). Example: mu = 1 and 1/a = 1 give L = 1.
            m_squareRootGravitySemimajorAxis = Math.Sqrt(m_gravitationalParameter / elements.InverseSemimajorAxis);
            m_meanAnomaly = elements.ComputeMeanAnomaly();
            // Taken from the elements rather than rebuilt from G and L.
            m_eccentricity = elements.ComputeEccentricity();
        }

        /// <summary>
        /// Creates a DelaunayElements given KeplerianElements, which define the orbit of an astronomical body.
        /// </summary>
        /// <param name="elements">The elements that define the orbit of an astronomical body.</param>
        public DelaunayElements(KeplerianElements elements)
            : this(new ModifiedKeplerianElements(elements))
        { }

        /// <summary>
        /// Creates a DelaunayElements given EquinoctialElements, which define the orbit of an astronomical body.
        /// </summary>
        /// <param name="elements">The elements that define the orbit of an astronomical body.</param>
        public DelaunayElements(EquinoctialElements elements)
            : this(new ModifiedKeplerianElements(elements))
        { }

        /// <summary>
        /// Constructor for an instance that is a copy of an existing Delaunay element.
        /// </summary>
        /// <param name="existingInstance">An existing instance to copy data from.</param>
        /// <param name="context">Context for the copy operation.</param>
        private DelaunayElements(DelaunayElements existingInstance, CopyContext context)
        {
            // All fields are doubles, so the copy is independent of the source.
            m_angularMomentum = existingInstance.m_angularMomentum;
            m_argumentOfPeriapsis = existingInstance.m_argumentOfPeriapsis;
            m_angularMomentumAlongZ = existingInstance.m_angularMomentumAlongZ;
            m_rightAscensionOfAscendingNode = existingInstance.m_rightAscensionOfAscendingNode;
            m_squareRootGravitySemimajorAxis = existingInstance.m_squareRootGravitySemimajorAxis;
            m_meanAnomaly = existingInstance.m_meanAnomaly;
            m_gravitationalParameter = existingInstance.m_gravitationalParameter;
            m_eccentricity = existingInstance.m_eccentricity;
        }

        /// <inheritdoc />
        public object Clone(CopyContext context)
        {
            return new DelaunayElements(this, context);
        }

        /// <summary>
        /// Converts the mean elements of this orbit to Cartesian position and velocity for the given gravitational parameter.
        /// </summary>
        /// <returns>The motion object, which contains the position and velocity vectors.</returns>
        public Motion<Cartesian> ToCartesian()
        {
            // Acos returns a value in [0, pi]. It needs |Lz / G| <= 1 and a non-zero G.
            double inclination = Math.Acos(m_angularMomentumAlongZ / m_angularMomentum);
            // Perifocal Transformation Matrix 
            Matrix3By3 R = KeplerianElements.PerifocalToCartesianMatrix(m_argumentOfPeriapsis, inclination, m_rightAscensionOfAscendingNode);

            // Position and Velocity in the perifocal coordinate system
            double trueAnomaly = KeplerianElements.MeanAnomalyToTrueAnomaly(m_meanAnomaly, m_eccentricity);
            // This perifocal frame is rotated by argument of periapsis, so its first axis points
            // at periapsis and true anomaly places the body.
            double tAcos = Math.Cos(trueAnomaly);
            double tAsin = Math.Sin(trueAnomaly);
            // This is G / mu. Since G^2 / mu is the semilatus rectum p, the radius below is p / (1
            // + e cos nu).
            double angularMomentumOverMu = m_angularMomentum / m_gravitationalParameter;
            // Example: G = 0.995, mu = 1, e = 0.1 and nu = 0 give p = 0.99 and r = 0.9.
            double radius = (m_angularMomentum * angularMomentumOverMu) / (1.0 + m_eccentricity * tAcos);
            Cartesian new_r = new Cartesian(radius * tAcos, radius * tAsin, 0);
            // Velocity components are (mu / G)(-sin nu, e + cos nu). With the numbers above this
            // is (0, about 1.1055), the periapsis speed.
            Cartesian new_v = new Cartesian(-tAsin / angularMomentumOverMu, (m_eccentricity + tAcos) / angularMomentumOverMu, 0);

            // Transform the position and velocity to the cartesian based coordinate system.
            Cartesian new_r1 = R * new_r;
            Cartesian new_v1 = R * new_v;
            return new Motion<Cartesian>(new[] { new_r1, new_v1 });
        }

        /// <summary>
        /// Gets the eccentricity of the orbit.
        /// </summary>
        /// <returns>The eccentricity.</returns>
        internal double ComputeEccentricity()
        {
            // Returns the value cached at construction.
            return m_eccentricity;
        }
    }
}
