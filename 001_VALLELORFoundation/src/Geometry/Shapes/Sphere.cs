using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// A spherical geometric solid.
    /// </summary>
    internal class Sphere : PrimitiveSolid
    {
        private double m_radius;
        /// <summary>
        /// Cached so that Enclosure needs no multiplication. It stays in step with m_radius only if
        /// the value is assigned through Radius.
        /// </summary>
        private double m_radiusSquared;

        /// <summary>
        /// Gets or sets the radius of the sphere.
        /// </summary>
        /// <value>
        /// The default value is 0.0.
        /// </value>
        public double Radius
        {
            get { return m_radius; }
            set
            {
                m_radius = value;
                // A negative radius gives the same square, and therefore the same enclosure, as
                // its absolute value.
                m_radiusSquared = m_radius * m_radius;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sphere"/> class.
        /// </summary>
        public Sphere()
        {
            Radius = 0.0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sphere"/> class.
        /// </summary>
        /// <param name="radius">The radius in meters.</param>
        public Sphere(double radius)
        {
            Radius = radius;
        }

        /// <summary>
        /// Calculates an enclosure of a point with respect to the solid.
        /// </summary>
        /// <param name="point">A point in fixed cartesian coordinates of meters (m) with which to compute the enclosure value.</param>
        /// <returns>The result of the enclosure calculation between the Point and the Solid.
        /// An enclosure greater than zero, signifies that the Point is inside the solid (positive inside),
        /// an enclosure less than zero, implies that the Point is outside.
        /// An enclosure equal to zero, signifies that the Point is on the boundary of the solid.</returns>
        /// <remarks>
        /// The enclosure computation does not normalize, and is computed presuming the solid's units are in meters
        /// as a PrimitiveSolid object is unit-less.
        /// </remarks>
        public override double Enclosure(Cartesian point)
        {
            // The sphere is centred at the origin. With radius 2: the point (1,0,0) gives 4 - 1 =
            // 3 (inside), (3,0,0) gives 4 - 9 = -5 (outside), and (2,0,0) gives 0 (on the
            // surface).
            return m_radiusSquared - point.MagnitudeSquared;
        }
    }
}
