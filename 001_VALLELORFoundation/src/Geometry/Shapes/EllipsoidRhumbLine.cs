/*
 * Models a constant-heading path on a sphere or spheroid and provides its heading, length,
 * bounding extent, interpolated points and surface motion. Both public constructors first run the
 * private one, which checks the ellipsoid, records its type and eccentricity, and stores the start
 * point at zero height. One then derives heading and distance from a given end point; the other
 * derives the end point from a given heading and distance. Latitudes become meridian arc lengths
 * (M) and isometric latitudes (sigma), so that along a fixed heading M grows with distance and
 * longitude grows with sigma. Headings within Trig.AngleEpsilon of due east or west instead walk a
 * parallel, and every formula branches on the stored ellipsoid type, with sphere formulas in the
 * default branches.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry.Shapes;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// A constant-bearing curve path (rhumb line) on the surface of an ellipsoid.
    /// </summary>
    public class EllipsoidRhumbLine : EllipsoidSurfaceCurve
    {
        private Ellipsoid m_ellipsoid;
        /// <summary>
        /// Chooses the branch in CalculateArcLength, CalculateLatLon, CalculateSigma, CalculateM
        /// and CalculateInverseM; it is set in the private constructor before any of them can run.
        /// </summary>
        private EllipsoidType m_ellipsoidType;
        private double m_semimajorAxis;
        /// <summary>
        /// Endpoints keep the caller's longitude and latitude unnormalized with height forced to
        /// zero; the calculations use the normalized copies m_lat1, m_lon1, m_lat2 and m_lon2
        /// instead.
        /// </summary>
        private Cartographic m_initial;
        private Cartographic m_final;
        /// <summary>
        /// In radians, clockwise from north. It is either Trig.NegativePiToPi of the caller's value
        /// or the Math.Atan2 result from CalculateHeading.
        /// </summary>
        private double m_heading;
        private double m_distance;
        private double m_lat1;
        private double m_lat2;
        private double m_lon1;
        private double m_lon2;
        /// <summary>
        /// sqrt(1 - (b/a)^2) from the minor-to-major axis ratio; for example a ratio of 0.8 gives
        /// sqrt(1 - 0.64) = 0.6. It is never assigned for a sphere, so it stays 0 there.
        /// </summary>
        private double m_ellipticity;
        /// <summary>
        /// Gets the ellipsoid associated with the rhumb line path.
        /// </summary>
        public override Ellipsoid Ellipsoid { get { return m_ellipsoid; } }
        /// <summary>
        /// Gets the location at which the path begins.
        /// </summary>
        public override Cartographic InitialPoint { get { return m_initial; } }
        /// <summary>
        /// Gets the location at which the path ends.
        /// </summary>
        public override Cartographic FinalPoint { get { return m_final; } }
        /// <summary>
        /// Gets the initial rhumb line heading in radians, reckoned clockwise from north.
        /// </summary>
        public double Heading { get { return m_heading; } }
        /// <summary>
        /// Gets the length of the arc in meters.
        /// </summary>
        public override double SurfaceDistance { get { return m_distance; } }
        /// <summary>
        /// Constructs a new instance of <see cref="EllipsoidRhumbLine"/>, given an initial and final Cartographic location on the ellipsoid.
        /// </summary>
        /// <param name="ellipsoid">The ellipsoid on which the rhumb line is to be computed.</param>
        /// <param name="initial">The location corresponding to the start of the rhumb line.</param>
        /// <param name="final">The location corresponding to the end of the rhumb line.</param>
        public EllipsoidRhumbLine(Ellipsoid ellipsoid, Cartographic initial, Cartographic final)
            : this(ellipsoid, initial)
        {
            // Any height on the final point is dropped, matching the zero height the private
            // constructor gives the initial point.
            m_final = new Cartographic(final.Longitude, final.Latitude, 0.0);
            m_lat2 = Trig.NegativePiToPi(final.Latitude);
            m_lon2 = Trig.NegativePiToPi(final.Longitude);

            // Must run after m_lat2 and m_lon2 are set, because it reads them to derive heading
            // and distance.
            InitializeHeadingDistance();
        }

        /// <summary>
        /// Constructs a new instance of <see cref="EllipsoidRhumbLine"/>, given an initial location on the
        /// ellipsoid and a heading and distance.
        /// </summary>
        /// <param name="ellipsoid">The ellipsoid on which the rhumb line is to be computed.</param>
        /// <param name="initial">The location corresponding to the start of the rhumb line.</param>
        /// <param name="heading">The heading (clockwise from north) of the rhumb line.</param>
        /// <param name="distance">The distance between the initial and final points, following the rhumb line path.</param>
        public EllipsoidRhumbLine(Ellipsoid ellipsoid, Cartographic initial, double heading, double distance)
            : this(ellipsoid, initial)
        {
            // The heading is wrapped into the -pi to pi range that CalculateLatLon's sign test on
            // heading relies on. The distance is stored as given, with no check on its sign.
            m_heading = Trig.NegativePiToPi(heading);
            m_distance = distance;

            // Fills m_lat2, m_lon2 and m_final from the heading and distance set just above.
            InitializeFinalPoint();
        }

        /// <summary>
        /// Shared set-up for both public constructors: it rejects a null ellipsoid and the
        /// unmodelled ellipsoid types before storing anything, then stores the start point.
        /// </summary>
        private EllipsoidRhumbLine(Ellipsoid ellipsoid, Cartographic initial)
        {
            if (ellipsoid == null)
                throw new ArgumentNullException("ellipsoid");

            switch (ellipsoid.EllipsoidType)
            {
                case EllipsoidType.Sphere:
                    m_ellipsoidType = EllipsoidType.Sphere;
                    break;
                case EllipsoidType.OblateSpheroid:
                    m_ellipsoidType = EllipsoidType.OblateSpheroid;
                    // For an oblate or prolate spheroid the eccentricity comes from the
                    // minor-to-major axis ratio, and the same expression is used for both shapes.
                    double ratio1 = ellipsoid.SemiminorAxisLength / ellipsoid.SemimajorAxisLength;
                    m_ellipticity = Math.Sqrt(1.0 - ratio1 * ratio1);
                    break;
                case EllipsoidType.ProlateSpheroid:
                    m_ellipsoidType = EllipsoidType.ProlateSpheroid;
                    double ratio2 = ellipsoid.SemiminorAxisLength / ellipsoid.SemimajorAxisLength;
                    m_ellipticity = Math.Sqrt(1.0 - ratio2 * ratio2);
                    break;
                case EllipsoidType.Scalene:
                    // Scalene and any other unlisted type throw here, so every later switch on
                    // m_ellipsoidType only meets the sphere, oblate and prolate cases.
                    throw new UnsupportedCaseException(CoreLocalization.ScaleneEllipsoidNotModelled);
                default:
                    throw new UnsupportedCaseException();
            }

            m_ellipsoid = ellipsoid;
            m_semimajorAxis = ellipsoid.SemimajorAxisLength;
            // Height is forced to zero, so interpolated points and the endpoints all lie on the
            // surface.
            m_initial = new Cartographic(initial.Longitude, initial.Latitude, 0.0);
            m_lat1 = Trig.NegativePiToPi(initial.Latitude);
            m_lon1 = Trig.NegativePiToPi(initial.Longitude);
        }

        /// <summary>
        /// Computes the cartographic extent that contains this rhumb line path.
        /// </summary>
        /// <returns>The computed cartographic extent that contains this rhumb line path.</returns>
        public override CartographicExtent ComputeCartographicExtent()
        {
            // The latitude bounds come from the two endpoints alone, on the basis that latitude
            // changes in one direction only along a constant heading.
            double minLatitude, maxLatitude;
            if (m_initial.Latitude < m_final.Latitude)
            {
                minLatitude = m_initial.Latitude;
                maxLatitude = m_final.Latitude;
            }
            else
            {
                minLatitude = m_final.Latitude;
                maxLatitude = m_initial.Latitude;
            }

            // Rewrapped into 0 to 2pi so that eastward headings fall in the first half-turn and
            // westward headings in the second.
            double heading = Trig.ZeroToTwoPi(m_heading);

            double initialLongitude = Trig.NegativePiToPi(m_initial.Longitude);
            double finalLongitude = Trig.NegativePiToPi(m_final.Longitude);

            // An eastward, due north or due south heading whose longitude does not decrease stays
            // within one span, from the initial to the final longitude. For example, heading pi/2
            // from longitude 0.1 to 0.4 gives west 0.1 and east 0.4.
            if (0.0 <= heading && heading <= Math.PI && initialLongitude <= finalLongitude)
                return new CartographicExtent(initialLongitude, minLatitude, finalLongitude, maxLatitude);

            // A westward heading whose longitude decreases is the mirror case, with the final
            // longitude as the western bound. For example, heading 3pi/2 from longitude 3.0 to
            // -3.0 fails both tests and falls through to the full longitude range.
            if (Math.PI < heading && heading < Constants.TwoPi && initialLongitude > finalLongitude)
                return new CartographicExtent(finalLongitude, minLatitude, initialLongitude, maxLatitude);

            // crosses the int'l dateline.
            return new CartographicExtent(-Math.PI, minLatitude, Math.PI, maxLatitude);
        }

        /// <summary>
        /// Interpolates a location on the rhumb line by a fraction of the path's total surface distance.
        /// </summary>
        /// <param name="fraction">The fraction of path's total surface distance at which to interpolate.</param>
        /// <returns>The interpolated location that correspons to the input fraction of surface distance.</returns>
        public override Cartographic InterpolateUsingFraction(double fraction)
        {
            // The fraction is scaled by the path length; for example, 0.5 on a 1000 m path
            // interpolates at 500 m. Values outside 0 to 1 are passed on without clamping.
            return InterpolateUsingSurfaceDistance(SurfaceDistance * fraction);
        }

        /// <summary>
        /// Interpolates a location on the rhumb line path by a distance measured over the surface using rhumb lines between control points.
        /// </summary>
        /// <param name="surfaceDistance">The distance from the initial control point at which to interpolate.</param>
        /// <returns>The interpolated location that corresponds to the input distance from the initial control point over the surface.</returns>
        public override Cartographic InterpolateUsingSurfaceDistance(double surfaceDistance)
        {
            double lat2, lon2;
            // Always measured from the stored start point along the stored heading, so a distance
            // beyond SurfaceDistance or below zero continues along the same rhumb line.
            CalculateLatLon(m_lat1, m_lon1, m_semimajorAxis, m_ellipticity, m_heading, surfaceDistance,
                out lat2, out lon2);
            return new Cartographic(lon2, lat2, 0.0);
        }

        /// <summary>
        /// Interpolates a surface motion on a location along the surface rhumb line based upon the distance along the surface.
        /// </summary>
        /// <param name="distance">The distance from the initial location at which to interpolate the velocity and acceleration.</param>
        /// <param name="groundSpeed">The ground speed along the flight path, expressed in <see cref="Foundation.UnitsNames.MetersPerSecond"/>.</param>
        /// <param name="groundAcceleration">The ground acceleration at the distance along the rhumb line, expressed in <see cref="Foundation.UnitsNames.MetersPerSecondSquared"/>.</param>
        /// <returns>The interpolated motion.</returns>
        public Motion<Cartesian> SurfaceMotion(double distance, double groundSpeed, double groundAcceleration)
        {
            // Despite its name, this is the point at the requested distance along the path, and it
            // is the point the motion is evaluated at.
            Cartographic initialLocation = InterpolateUsingSurfaceDistance(distance);

            // A rhumb line keeps one heading throughout, so the stored heading applies at every
            // distance.
            double heading = m_heading;
            double cosHeading = Math.Cos(heading);
            double sinHeading = Math.Sin(heading);

            // The local frame is built from the surface normal at the interpolated point, with
            // UnitZ as the reference direction.
            UnitCartesian location = Ellipsoid.SurfaceNormal(initialLocation);
            OrthonormalBasis enu = new OrthonormalBasis(location, UnitCartesian.UnitZ);
            UnitCartesian n = enu.ThirdAxis;
            UnitCartesian e = enu.SecondAxis;

            UnitCartesian tangent;
            Cartesian position, velocity, acceleration;

            // direction of motion
            Cartesian p = cosHeading * n + sinHeading * e;
            // cos(heading) weights the third axis and sin(heading) the second, so heading 0 gives
            // the third axis and heading pi/2 gives the second.
            tangent = p.Normalize();

            // position
            position = m_ellipsoid.CartographicToCartesian(initialLocation);

            // velocity
            velocity = groundSpeed * tangent;

            // acceleration
            acceleration = groundAcceleration * tangent;

            // Velocity and acceleration both lie along the same unit tangent, scaled by the given
            // ground speed and ground acceleration, so the acceleration has no component across
            // the path.
            return new Motion<Cartesian>(position, velocity, acceleration);
        }

        private void InitializeHeadingDistance()
        {
            // Heading must be computed first, because CalculateArcLength reads m_heading rather
            // than taking the heading as a parameter.
            m_heading = CalculateHeading(m_lat1, m_lon1, m_lat2, m_lon2, m_ellipticity);
            m_distance = CalculateArcLength(m_lat1, m_lon1, m_lat2, m_lon2, m_semimajorAxis, m_ellipticity);
        }

        private void InitializeFinalPoint()
        {
            double lat2, lon2;
            // Results go to both the normalized copies and m_final, so m_final is already
            // normalized on this path, unlike with the other public constructor.
            CalculateLatLon(m_lat1, m_lon1, m_semimajorAxis, m_ellipticity, m_heading, m_distance, out lat2, out lon2);
            m_lat2 = lat2;
            m_lon2 = lon2;
            m_final = new Cartographic(lon2, lat2, 0.0);
        }

        private double CalculateHeading(double lat1, double lon1, double lat2, double lon2, double ellipticity)
        {
            double sigma1 = CalculateSigma(lat1, ellipticity);
            double sigma2 = CalculateSigma(lat2, ellipticity);

            // Longitude change over sigma change gives the constant bearing. The longitude
            // difference is wrapped, so longitudes 3.0 to -3.0 give -6.0, which wraps to about
            // +0.283, an eastward heading across the antimeridian. Equal latitudes give
            // atan2(dLon, 0) = plus or minus pi/2, and identical points give atan2(0, 0) = 0.
            return Math.Atan2(Trig.NegativePiToPi(lon2 - lon1), sigma2 - sigma1);
        }

        private double CalculateArcLength(double lat1, double lon1, double lat2, double lon2, double semimajorAxis, double ellipticity)
        {
            double heading = m_heading;
            double distance;

            // Headings close to due east or west make cos(heading) nearly zero, so the
            // meridian-arc formula would divide by almost nothing; those headings use the
            // parallel-of-latitude branch instead.
            if (Math.Abs(Constants.HalfPi - Math.Abs(heading)) > Trig.AngleEpsilon)
            {
                double M1 = CalculateM(lat1, semimajorAxis, ellipticity);
                double M2 = CalculateM(lat2, semimajorAxis, ellipticity);
                // Northward progress over cos(heading) gives the path length. On a sphere, where M
                // = a * lat, lat 0 to 0.1 at heading 0 gives 0.1a.
                distance = (M2 - M1) / Math.Cos(heading);
            }
            else
            {
                // Length along the parallel at lat1 is that parallel's radius times the wrapped
                // longitude change, and each case uses its own parallel radius.
                switch (m_ellipsoidType)
                {
                    case EllipsoidType.OblateSpheroid:

                        double sinRatio1 = Math.Sin(lat1);
                        distance = semimajorAxis * Math.Cos(lat1) * Trig.NegativePiToPi(lon2 - lon1) / Math.Sqrt(1.0 - (ellipticity * ellipticity) * (sinRatio1 * sinRatio1));
                        break;
                    case EllipsoidType.ProlateSpheroid:
                        double cosRatio1 = Math.Cos(lat1);
                        double ellipticitySquared = ellipticity * ellipticity;
                        distance = semimajorAxis * Math.Sqrt(1.0 - ellipticitySquared) * cosRatio1 * Trig.NegativePiToPi(lon2 - lon1) / 
                            Math.Sqrt((ellipticitySquared * cosRatio1 * cosRatio1 - 1.0) / (ellipticitySquared - 1.0));
                        break;
                    default:
                        // Sphere: the parallel radius is a * cos(lat1). For example, at lat1 = 0 a
                        // change of 0.01 rad gives 0.01a.
                        distance = semimajorAxis * Math.Cos(lat1) * Trig.NegativePiToPi(lon2 - lon1);
                        break;
                }
            }

            // Southward or westward paths make M2 - M1 or the longitude change negative, so the
            // sign is removed and the distance is never negative.
            return Math.Abs(distance);
        }

        private void CalculateLatLon(double lat1, double lon1, 
            double semimajorAxis, double ellipticity, double heading, double distance, 
            out double lat2, out double lon2)
        {
            // Uses the same near-east-or-west test as CalculateArcLength, so the inverse and
            // forward calculations take matching branches for the same heading.
            if (Math.Abs(Constants.HalfPi - Math.Abs(heading)) > Trig.AngleEpsilon)
            {
                double M1 = CalculateM(lat1, semimajorAxis, ellipticity);
                double distanceToM = distance * Math.Cos(heading);
                // Northward progress d * cos(heading) is added to the meridian arc of the start
                // latitude and then converted back to a latitude.
                double M2 = M1 + distanceToM;
                lat2 = CalculateInverseM(M2, semimajorAxis, ellipticity);
                double sigma1 = CalculateSigma(lat1, ellipticity);
                double sigma2 = CalculateSigma(lat2, ellipticity);
                // Longitude change is tan(heading) times the sigma change. On a sphere, starting
                // at lat 0 with heading pi/4 and 0.1a of northward progress gives lat2 = 0.1 and a
                // longitude change of about 0.1002.
                double deltaLongitudeRatio = Math.Tan(heading) * (sigma2 - sigma1);
                lon2 = Trig.NegativePiToPi(lon1 + deltaLongitudeRatio);
            }
            else
            {
                // An east or west path stays on its starting parallel, so latitude does not
                // change.
                lat2 = lat1;
                double sinRatio1;
                double cosRatio1;
                double ellipticitySquared;
                double parallelRadius;
                switch (m_ellipsoidType)
                {
                    case EllipsoidType.OblateSpheroid:
                        sinRatio1 = Math.Sin(lat1);
                        parallelRadius = semimajorAxis * Math.Cos(lat1) / Math.Sqrt(1.0 - (ellipticity * ellipticity) * (sinRatio1 * sinRatio1));
                        break;
                    case EllipsoidType.ProlateSpheroid:
                        cosRatio1 = Math.Cos(lat1);
                        ellipticitySquared = ellipticity * ellipticity;
                        parallelRadius = semimajorAxis * Math.Sqrt(1.0 - ellipticitySquared) * cosRatio1 / Math.Sqrt((ellipticitySquared * cosRatio1 * cosRatio1 - 1.0) / (ellipticitySquared - 1.0));
                        break;
                    default:
                        parallelRadius = semimajorAxis * Math.Cos(lat1);
                        break;
                }

                // Distance over the parallel radius gives the longitude change in radians. A
                // heading near +pi/2 moves east and one near -pi/2 moves west, and the result is
                // wrapped into -pi to pi.
                double deltaLongRatio = distance / parallelRadius;
                if (heading > 0.0)
                    lon2 = Trig.NegativePiToPi(lon1 + deltaLongRatio);
                else
                    lon2 = Trig.NegativePiToPi(lon1 - deltaLongRatio);
            }
        }

        private double CalculateSigma(double lat, double ellipticity)
        {
            // Sigma is zero on the equator in every branch: for lat = 0 each log argument becomes
            // 1 and each sine becomes 0.
            switch (m_ellipsoidType)
            {
                case EllipsoidType.OblateSpheroid:
                    double ecc = ellipticity * Math.Sin(lat);
                    // Oblate: the spherical Mercator term ln(tan(pi/4 + lat/2)) minus the
                    // eccentricity correction (e/2) * ln((1 + e sin lat)/(1 - e sin lat)).
                    return Math.Log(Math.Tan(0.5 * (Constants.HalfPi + lat))) - ((ellipticity / 2.0) * Math.Log((1 + ecc) / (1 - ecc)));
                case EllipsoidType.ProlateSpheroid:
                    double eSquared = ellipticity * ellipticity;
                    double b = Math.Tan(lat / 2.0);
                    // Prolate: built from e^2 and b = tan(lat/2). At lat = 0 the arctangent and
                    // the logarithm both vanish, so the result is 0.
                    return (eSquared - 1.0) * (eSquared 
                        * Math.Atan(Math.Sqrt(eSquared / (1.0 - eSquared)) * Math.Sin(lat)) / (ellipticity * Math.Sqrt(1.0 - eSquared))
                        - Math.Log((1.0 + b) / (1.0 - b)));
                default:
                    // Sphere: the Mercator term alone, which the oblate formula reduces to when e
                    // = 0.
                    return Math.Log(Math.Tan(0.5 * (Constants.HalfPi + lat)));
            }
        }

        // calculates the ellipse arc length (M) from the equator to a respective latitude.
        private double CalculateM(double lat, double semimajorAxis, double ellipticity)
        {
            // The series is in powers of e^2 up to e^12, paired with sines of even multiples of
            // the latitude up to 12 lat; at lat = 0 every term vanishes and M = 0.
            double epsilon2 = ellipticity * ellipticity;
            double epsilon4 = epsilon2 * epsilon2;
            double epsilon6 = epsilon4 * epsilon2;
            double epsilon8 = epsilon6 * epsilon2;
            double epsilon10 = epsilon8 * epsilon2;
            double epsilon12 = epsilon10 * epsilon2;

            double sin2 = Math.Sin(2.0 * lat);
            double sin4 = Math.Sin(4.0 * lat);
            double sin6 = Math.Sin(6.0 * lat);
            double sin8 = Math.Sin(8.0 * lat);
            double sin10 = Math.Sin(10.0 * lat);
            double sin12 = Math.Sin(12.0 * lat);

            switch (m_ellipsoidType)
            {
                // Oblate: the terms in sin 2, 6 and 10 times lat are subtracted and the others
                // added.
                case EllipsoidType.OblateSpheroid:
                    return semimajorAxis * ((1.0 - epsilon2 / 4.0 - 3.0 * epsilon4 / 64.0 - 5.0 * epsilon6 / 256.0
                        - 175.0 * epsilon8 / 16384.0 - 441.0 * epsilon10 / 65536.0 - 4851.0 * epsilon12 / 1048576.0) * lat
                        - (3.0 * epsilon2 / 8.0 + 3.0 * epsilon4 / 32.0 + 45.0 * epsilon6 / 1024.0 + 105.0 * epsilon8 / 4096.0
                        + 2205.0 * epsilon10 / 131072.0 + 6237.0 * epsilon12 / 524288.0) * sin2
                        + (15.0 * epsilon4 / 256.0 + 45.0 * epsilon6 / 1024.0 + 525.0 * epsilon8 / 16384.0
                        + 1575.0 * epsilon10 / 65536.0 + 155925.0 * epsilon12 / 8388608.0) * sin4
                        - (35.0 * epsilon6 / 3072.0 + 175.0 * epsilon8 / 12288.0 + 3675.0 * epsilon10 / 262144.0
                        + 13475.0 * epsilon12 / 1048576.0) * sin6
                        + (315.0 * epsilon8 / 131072.0 + 2205.0 * epsilon10 / 524288.0 + 43659.0 * epsilon12 / 8388608.0) * sin8
                        - (693.0 * epsilon10 / 1310720.0 + 6237.0 * epsilon12 / 5242880.0) * sin10
                        + (1001.0 * epsilon12 / 8388608.0) * sin12);
                // Prolate: the same coefficients as the oblate series, with every term added.
                case EllipsoidType.ProlateSpheroid:
                    return semimajorAxis * ((1.0 - epsilon2 / 4.0 - 3.0 * epsilon4 / 64.0 - 5.0 * epsilon6 / 256.0
                        - 175.0 * epsilon8 / 16384.0 - 441.0 * epsilon10 / 65536.0 - 4851.0 * epsilon12 / 1048576.0) * lat
                        + (3.0 * epsilon2 / 8.0 + 3.0 * epsilon4 / 32.0 + 45.0 * epsilon6 / 1024.0 + 105.0 * epsilon8 / 4096.0
                        + 2205.0 * epsilon10 / 131072.0 + 6237.0 * epsilon12 / 524288.0) * sin2
                        + (15.0 * epsilon4 / 256.0 + 45.0 * epsilon6 / 1024.0 + 525.0 * epsilon8 / 16384.0
                        + 1575.0 * epsilon10 / 65536.0 + 155925.0 * epsilon12 / 8388608.0) * sin4
                        + (35.0 * epsilon6 / 3072.0 + 175.0 * epsilon8 / 12288.0 + 3675.0 * epsilon10 / 262144.0
                        + 13475.0 * epsilon12 / 1048576.0) * sin6
                        + (315.0 * epsilon8 / 131072.0 + 2205.0 * epsilon10 / 524288.0 + 43659.0 * epsilon12 / 8388608.0) * sin8
                        + (693.0 * epsilon10 / 1310720.0 + 6237.0 * epsilon12 / 5242880.0) * sin10
                        + (1001.0 * epsilon12 / 8388608.0) * sin12);
                default:
                    // Sphere: the arc length is the radius times the latitude in radians, which
                    // CalculateInverseM's default branch undoes exactly.
                    return (m_semimajorAxis * lat);
            }
        }

        // Calculates the latitude (phi) from arc length
        private double CalculateInverseM(double M, double semimajorAxis, double ellipticity)
        {
            // arcAngle is M over the semimajor axis, an angle in radians. M = 0 gives arcAngle = 0
            // and a latitude of 0 in both spheroid branches.
            double arcAngle = M / semimajorAxis;
            double arcAngle2 = arcAngle * arcAngle;
            double arcAngle3 = arcAngle2 * arcAngle;
            double arcAngle4 = arcAngle3 * arcAngle;

            // The powers of e^2 mirror those in CalculateM, and the trigonometric terms use
            // multiples of arcAngle rather than of a latitude.
            double epsilon2 = ellipticity * ellipticity;
            double epsilon4 = epsilon2 * epsilon2;
            double epsilon6 = epsilon4 * epsilon2;
            double epsilon8 = epsilon6 * epsilon2;
            double epsilon10 = epsilon8 * epsilon2;
            double epsilon12 = epsilon10 * epsilon2;

            double sin2ArcAngle = Math.Sin(2.0 * arcAngle);
            double cos2ArcAngle = Math.Cos(2.0 * arcAngle);
            double sin4ArcAngle = Math.Sin(4.0 * arcAngle);
            double cos4ArcAngle = Math.Cos(4.0 * arcAngle);
            double sin6ArcAngle = Math.Sin(6.0 * arcAngle);
            double cos6ArcAngle = Math.Cos(6.0 * arcAngle);
            double sin8ArcAngle = Math.Sin(8.0 * arcAngle);
            double cos8ArcAngle = Math.Cos(8.0 * arcAngle);
            double sin10ArcAngle = Math.Sin(10.0 * arcAngle);
            double cos10ArcAngle = Math.Cos(10.0 * arcAngle);
            double sin12ArcAngle = Math.Sin(12.0 * arcAngle);

            switch (m_ellipsoidType)
            {
                case EllipsoidType.OblateSpheroid:
                    // Oblate: a series in arcAngle and powers of e^2 up to e^12 that turns an arc
                    // length back into a latitude, with every term added.
                    return (arcAngle + arcAngle * epsilon2 / 4.0 + 7.0 * arcAngle * epsilon4 / 64.0 + 15.0 * arcAngle * epsilon6 / 256.0
                        + 579.0 * arcAngle * epsilon8 / 16384.0 + 1515.0 * arcAngle * epsilon10 / 65536.0
                        + 16837.0 * arcAngle * epsilon12 / 1048576.0
                        + (3.0 * arcAngle * epsilon4 / 16.0 + 45.0 * arcAngle * epsilon6 / 256.0
                        - arcAngle * (32.0 * arcAngle2 - 561.0) * epsilon8 / 4096.0
                        - arcAngle * (232.0 * arcAngle2 - 1677.0) * epsilon10 / 16384.0
                        + arcAngle * (399985.0 - 90560.0 * arcAngle2 + 512.0 * arcAngle4) * epsilon12 / 5242880.0) * cos2ArcAngle
                        + (21.0 * arcAngle * epsilon6 / 256.0 + 483.0 * arcAngle * epsilon8 / 4096.0
                        - arcAngle * (224.0 * arcAngle2 - 1969.0) * epsilon10 / 16384.0
                        - arcAngle * (33152.0 * arcAngle2 - 112599.0) * epsilon12 / 1048576.0) * cos4ArcAngle
                        + (151.0 * arcAngle * epsilon8 / 4096.0 + 4681.0 * arcAngle * epsilon10 / 65536.0
                        + 1479.0 * arcAngle * epsilon12 / 16384.0
                        - 453.0 * arcAngle3 * epsilon12 / 32768.0) * cos6ArcAngle
                        + (1097.0 * arcAngle * epsilon10 / 65536.0
                        + 42783.0 * arcAngle * epsilon12 / 1048576.0) * cos8ArcAngle
                        + (8011.0 * arcAngle * epsilon12 / 1048576.0) * cos10ArcAngle
                        + (3.0 * epsilon2 / 8.0 + 3.0 * epsilon4 / 16.0 + 213.0 * epsilon6 / 2048.0
                        - 3.0 * arcAngle2 * epsilon6 / 64.0 + 255.0 * epsilon8 / 4096.0
                        - 33.0 * arcAngle2 * epsilon8 / 512.0 + 20861.0 * epsilon10 / 524288.0
                        - 33.0 * arcAngle2 * epsilon10 / 512.0 + arcAngle4 * epsilon10 / 1024.0
                        + 28273.0 * epsilon12 / 1048576.0 - 471.0 * arcAngle2 * epsilon12 / 8192.0
                        + 9.0 * arcAngle4 * epsilon12 / 4096.0) * sin2ArcAngle
                        + (21.0 * epsilon4 / 256.0 + 21.0 * epsilon6 / 256.0
                        + 533.0 * epsilon8 / 8192.0 - 21.0 * arcAngle2 * epsilon8 / 512.0
                        + 197.0 * epsilon10 / 4096.0 - 315.0 * arcAngle2 * epsilon10 / 4096.0
                        + 584039.0 * epsilon12 / 16777216.0 - 12517.0 * arcAngle2 * epsilon12 / 131072.0
                        + 7.0 * arcAngle4 * epsilon12 / 2048.0) * sin4ArcAngle
                        + (151.0 * epsilon6 / 6144.0 + 151.0 * epsilon8 / 4096.0
                        + 5019.0 * epsilon10 / 131072.0 - 453.0 * arcAngle2 * epsilon10 / 16384.0
                        + 26965.0 * epsilon12 / 786432.0 - 8607.0 * arcAngle2 * epsilon12 / 131072.0) * sin6ArcAngle
                        + (1097.0 * epsilon8 / 131072.0 + 1097.0 * epsilon10 / 65536.0
                        + 225797.0 * epsilon12 / 10485760.0 - 1097.0 * arcAngle2 * epsilon12 / 65536.0) * sin8ArcAngle
                        + (8011.0 * epsilon10 / 2621440.0 + 8011.0 * epsilon12 / 1048576.0) * sin10ArcAngle
                        + (293393.0 * epsilon12 / 251658240.0) * sin12ArcAngle);
                case EllipsoidType.ProlateSpheroid:
                    // Prolate: the same terms as the oblate branch, but the terms in sine and
                    // cosine of 2, 6 and 10 times arcAngle are subtracted.
                    return (arcAngle + arcAngle * epsilon2 / 4.0 + 7.0 * arcAngle * epsilon4 / 64.0 + 15.0 * arcAngle * epsilon6 / 256.0
                        + 579.0 * arcAngle * epsilon8 / 16384.0 + 1515.0 * arcAngle * epsilon10 / 65536.0
                        + 16837.0 * arcAngle * epsilon12 / 1048576.0
                        - (3.0 * arcAngle * epsilon4 / 16.0 + 45.0 * arcAngle * epsilon6 / 256.0
                        - arcAngle * (32.0 * arcAngle2 - 561.0) * epsilon8 / 4096.0
                        - arcAngle * (232.0 * arcAngle2 - 1677.0) * epsilon10 / 16384.0
                        + arcAngle * (399985.0 - 90560.0 * arcAngle2 + 512.0 * arcAngle4) * epsilon12 / 5242880.0) * cos2ArcAngle
                        + (21.0 * arcAngle * epsilon6 / 256.0 + 483.0 * arcAngle * epsilon8 / 4096.0
                        - arcAngle * (224.0 * arcAngle2 - 1969.0) * epsilon10 / 16384.0
                        - arcAngle * (33152.0 * arcAngle2 - 112599.0) * epsilon12 / 1048576.0) * cos4ArcAngle
                        - (151.0 * arcAngle * epsilon8 / 4096.0 + 4681.0 * arcAngle * epsilon10 / 65536.0
                        + 1479.0 * arcAngle * epsilon12 / 16384.0
                        - 453.0 * arcAngle3 * epsilon12 / 32768.0) * cos6ArcAngle
                        + (1097.0 * arcAngle * epsilon10 / 65536.0
                        + 42783.0 * arcAngle * epsilon12 / 1048576.0) * cos8ArcAngle
                        - (8011.0 * arcAngle * epsilon12 / 1048576.0) * cos10ArcAngle
                        - (3.0 * epsilon2 / 8.0 + 3.0 * epsilon4 / 16.0 + 213.0 * epsilon6 / 2048.0
                        - 3.0 * arcAngle2 * epsilon6 / 64.0 + 255.0 * epsilon8 / 4096.0
                        - 33.0 * arcAngle2 * epsilon8 / 512.0 + 20861.0 * epsilon10 / 524288.0
                        - 33.0 * arcAngle2 * epsilon10 / 512.0 + arcAngle4 * epsilon10 / 1024.0
                        + 28273.0 * epsilon12 / 1048576.0 - 471.0 * arcAngle2 * epsilon12 / 8192.0
                        + 9.0 * arcAngle4 * epsilon12 / 4096.0) * sin2ArcAngle
                        + (21.0 * epsilon4 / 256.0 + 21.0 * epsilon6 / 256.0
                        + 533.0 * epsilon8 / 8192.0 - 21.0 * arcAngle2 * epsilon8 / 512.0
                        + 197.0 * epsilon10 / 4096.0 - 315.0 * arcAngle2 * epsilon10 / 4096.0
                        + 584039.0 * epsilon12 / 16777216.0 - 12517.0 * arcAngle2 * epsilon12 / 131072.0
                        + 7.0 * arcAngle4 * epsilon12 / 2048.0) * sin4ArcAngle
                        - (151.0 * epsilon6 / 6144.0 + 151.0 * epsilon8 / 4096.0
                        + 5019.0 * epsilon10 / 131072.0 - 453.0 * arcAngle2 * epsilon10 / 16384.0
                        + 26965.0 * epsilon12 / 786432.0 - 8607.0 * arcAngle2 * epsilon12 / 131072.0) * sin6ArcAngle
                        + (1097.0 * epsilon8 / 131072.0 + 1097.0 * epsilon10 / 65536.0
                        + 225797.0 * epsilon12 / 10485760.0 - 1097.0 * arcAngle2 * epsilon12 / 65536.0) * sin8ArcAngle
                        - (8011.0 * epsilon10 / 2621440.0 + 8011.0 * epsilon12 / 1048576.0) * sin10ArcAngle
                        + (293393.0 * epsilon12 / 251658240.0) * sin12ArcAngle);
                default:
                    // Sphere: the latitude is the arc length over the radius, so M = 0.1a returns
                    // 0.1.
                    return M / semimajorAxis;
            }
        }
    }
}
