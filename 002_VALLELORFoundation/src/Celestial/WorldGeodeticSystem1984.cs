using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Represents the WGS84 Terrestrial Reference Frame, a common Earth-bound axes frame.
    /// </summary>
    public static class WorldGeodeticSystem1984
    {
        #region Constants
        /// <summary>
        /// The semi-major axis of the ellipsoid, in meters.
        /// </summary>
        public static readonly double SemimajorAxis = 6378137.0;

        /// <summary>
        /// The reciprocal of flattening of the ellipsoid.
        /// </summary>
        public static readonly double ReciprocalOfFlattening = 298.257223563;

        /// <summary>
        /// The full spin rate of the Earth, in radians/second.
        /// </summary>
        public static readonly double AngularVelocity = 7.292115E-05;

        /// <summary>
        /// The ellipsoid's gravitational parameter, in meters^3/second^2.
        /// </summary>
        public static readonly double GravitationalParameter = 3.986004418E+14;
        #endregion

        /// <summary>
        /// The <see cref="Ellipsoid">Ellipsoid</see> for this model.
        /// </summary>
        public static Ellipsoid Shape
        {
            get { return s_ellipsoid; }
        }
        #region Private Functions

        private static Ellipsoid CreateEllipsoid()
        {
            // The semiminor axis comes from the flattening: (1 - 1/298.257223563) * 6378137 gives
            // about 6356752.314 m.
            double semiminorAxis = (1 - 1 / ReciprocalOfFlattening) * SemimajorAxis;
            Ellipsoid ellipsoid = new Ellipsoid(SemimajorAxis, semiminorAxis, AxisIndicator.Third);
            return ellipsoid;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Static field initializers run in textual order. This line must stay after the constants
        /// it reads, otherwise CreateEllipsoid would see zeros.
        /// </summary>
        private static Ellipsoid s_ellipsoid = CreateEllipsoid();

        #endregion
    }
}
