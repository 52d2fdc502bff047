/*
 * Computes geodesics on spheres and spheroids with Vincenty's formulas. One constructor solves the
 * inverse problem from two endpoints, the other the direct problem from a start point, heading and
 * distance. Both store the endpoints at zero height, the headings, the distance and u², then call
 * InitializeConstants for the equator-crossing constants that Heading relies on.
 * InterpolateUsingSurfaceDistance locates points from u² and a series in arc length, and
 * ComputeCartographicExtent, HeadingMotion and SurfaceMotion are built on it and on Heading.
 * Scalene ellipsoids are rejected, so every instance lies on an ellipsoid with a single semimajor
 * and semiminor length.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// An ellipsoidal geodesic, which represents the shortest path between two points on the ellipsoid.
    /// </summary>
    public class EllipsoidGeodesic
        : EllipsoidSurfaceCurve
    {
        /// <summary>
        /// Assigned only in the constructors; every member after construction reads the semimajor
        /// and semiminor lengths from this ellipsoid.
        /// </summary>
        private Ellipsoid m_ellipsoid;
        /// <summary>
        /// Endpoints are stored with height 0.0 whatever height the caller passed, so interpolated
        /// points and extents always lie on the surface.
        /// </summary>
        private Cartographic m_initial;
        private double m_initialHeading;
        private Cartographic m_final;
        private double m_finalHeading;
        private double m_distance;

        /// <summary>
        /// The Vincenty quantity u² = cos²α·(a² − b²)/b², kept so that
        /// InterpolateUsingSurfaceDistance and ComputeDistanceRatio can evaluate their series
        /// without recomputing it. On a sphere it is 0.
        /// </summary>
        private double m_uSquared;

        // Constants used to compute the heading along the geodesic.
        private double m_sineAlpha;
        /// <summary>
        /// Longitude, wrapped to [-pi, pi], where the geodesic crosses the equator. It is derived
        /// from the start longitude minus m_deltaLongitude1 and is the reference for the angle
        /// Heading compares against the extremum offset.
        /// </summary>
        private double m_longitudeAtEquatorCrossing;
        /// <summary>
        /// Angular distance on the auxiliary sphere from the equator crossing to the start point,
        /// atan2(tan U1, cos heading).
        /// </summary>
        private double m_sigma1;
        /// <summary>
        /// Auxiliary-sphere longitude offset from the equator crossing to the start point, before
        /// the ellipsoidal correction.
        /// </summary>
        private double m_lambda1;
        /// <summary>
        /// Ellipsoidal longitude offset from the equator crossing to the start point, m_lambda1
        /// minus a series correction.
        /// </summary>
        private double m_deltaLongitude1;
        /// <summary>
        /// Longitude offset from the equator crossing to the point of greatest latitude; on a
        /// sphere it is exactly pi/2.
        /// </summary>
        private double m_deltaLongitudeAtLatitudeExtremum;

        /// <summary>
        /// Gets the ellipsoid on which this exists.
        /// </summary>
        public override Ellipsoid Ellipsoid
        {
            get
            {
                return m_ellipsoid;
            }
        }

        /// <summary>
        /// Gets the initial location of the geodesic.
        /// </summary>
        public override Cartographic InitialPoint
        {
            get
            {
                return m_initial;
            }
        }

        /// <summary>
        /// Gets the heading at the initial location.
        /// </summary>
        public double InitialHeading
        {
            get
            {
                return m_initialHeading;
            }
        }

        /// <summary>
        /// Gets the final location of the geodesic.
        /// </summary>
        public override Cartographic FinalPoint
        {
            get
            {
                return m_final;
            }
        }

        /// <summary>
        /// Gets the heading at the final location.
        /// </summary>
        public double FinalHeading
        {
            get
            {
                return m_finalHeading;
            }
        }

        /// <summary>
        /// Gets the computed surface distance.
        /// </summary>
        public override double SurfaceDistance
        {
            get
            {
                return m_distance;
            }
        }

        /// <summary>
        /// Construct an EllipsoidGeodesic with a given initial and final location.
        /// </summary>
        /// <param name="ellipsoid">The ellipsoid on which the geodesic lies.</param>
        /// <param name="initial">The initial location.</param>
        /// <param name="final">The final location</param>
        /// <exception cref="ArgumentException">First and last point are nearly antipodal,
        /// the geodesic is not unique.</exception>
        public EllipsoidGeodesic(Ellipsoid ellipsoid, Cartographic initial, Cartographic final)
        {
            // Checked before the switch so a null ellipsoid gives ArgumentNullException rather
            // than a null dereference on EllipsoidType.
            if (ellipsoid == null)
            {
                throw new ArgumentNullException("ellipsoid");
            }
            switch (ellipsoid.EllipsoidType)
            {
                // Spheres, oblate and prolate spheroids share one path, with SemimajorAxisLength
                // as a and SemiminorAxisLength as b in the Vincenty formulas.
                case EllipsoidType.Sphere:
                case EllipsoidType.OblateSpheroid:
                case EllipsoidType.ProlateSpheroid:
                    UnitCartesian uInitial = ellipsoid.CartographicToCartesian(initial).Normalize();
                    UnitCartesian uFinal = ellipsoid.CartographicToCartesian(final).Normalize();
                    // The angle between the geocentric direction vectors of the two points is
                    // compared with pi; anything within 0.0125 radians of antipodal is rejected,
                    // because the inverse iteration has no unique answer there.
                    if (Math.Abs(Math.Abs(uInitial.AngleBetween(uFinal)) - Math.PI) < 0.0125)
                    {
                        throw new ArgumentException(CoreLocalization.GeodesicIsNotUnique);
                    }
                    double distance;
                    double initialHeading;
                    double finalHeading;
                    double uSquared;
                    // Besides distance and both headings, the inverse solution returns u², which
                    // the interpolation series needs later.
                    VincentyInverseFormula(ellipsoid.SemimajorAxisLength, ellipsoid.SemiminorAxisLength,
                        initial.Longitude, initial.Latitude, final.Longitude, final.Latitude, out distance,
                        out initialHeading, out finalHeading, out uSquared);
                    m_ellipsoid = ellipsoid;
                    m_initial = new Cartographic(initial.Longitude, initial.Latitude, 0.0);
                    m_initialHeading = initialHeading;
                    m_final = new Cartographic(final.Longitude, final.Latitude, 0.0);
                    m_finalHeading = finalHeading;
                    m_distance = distance;
                    // InitializeConstants reads m_ellipsoid, m_initial and m_initialHeading, so it
                    // must run after those three are assigned. It does not read m_uSquared, which
                    // is why setting that field afterwards is harmless.
                    InitializeConstants();
                    m_uSquared = uSquared;
                    break;
                case EllipsoidType.Scalene:
                    throw new UnsupportedCaseException(CoreLocalization.ScaleneEllipsoidNotModelled);
                default:
                    throw new UnsupportedCaseException();
            }
        }

        /// <summary>
        /// Construct an EllipsoidGeodesic given an origin location, initial heading and surface distance.
        /// </summary>
        /// <param name="ellipsoid">The ellipsoid on which the geodesic lies.</param>
        /// <param name="initial">The initial location.</param>
        /// <param name="heading">The heading in radians.</param>
        /// <param name="distance">The distance in meters on the surface of the ellipsoid.</param>
        public EllipsoidGeodesic(Ellipsoid ellipsoid, Cartographic initial, double heading, double distance)
        {
            // Same null guard as the two-point constructor; the direct problem needs no antipodal
            // check because the heading fixes the path.
            if (ellipsoid == null)
            {
                throw new ArgumentNullException("ellipsoid");
            }
            switch (ellipsoid.EllipsoidType)
            {
                case EllipsoidType.Sphere:
                case EllipsoidType.OblateSpheroid:
                case EllipsoidType.ProlateSpheroid:
                    double longitude;
                    double latitude;
                    double finalHeading;
                    double uSquared;
                    // The direct solution gives the end point and final heading; the stored
                    // distance is the caller's value, not a recomputed one.
                    VincentyDirectFormula(ellipsoid.SemimajorAxisLength, ellipsoid.SemiminorAxisLength,
                        initial.Longitude, initial.Latitude, heading, distance, out longitude, out latitude,
                        out finalHeading, out uSquared);
                    m_ellipsoid = ellipsoid;
                    m_initial = new Cartographic(initial.Longitude, initial.Latitude, 0.0);
                    m_initialHeading = heading;
                    m_final = new Cartographic(longitude, latitude, 0.0);
                    m_finalHeading = finalHeading;
                    m_distance = distance;
                    InitializeConstants();
                    m_uSquared = uSquared;
                    break;
                case EllipsoidType.Scalene:
                    throw new UnsupportedCaseException(CoreLocalization.ScaleneEllipsoidNotModelled);
                default:
                    throw new UnsupportedCaseException();
            }
        }

        /// <summary>
        /// Computes the cartographic extent that surrounds this geodesic.
        /// </summary>
        /// <returns>The cartographic extent.</returns>
        public override CartographicExtent ComputeCartographicExtent()
        {
            // Latitude bounds come from the start latitude and one other latitude, either the end
            // latitude or an interior extremum found below.
            double startLat = m_initial.Latitude;
            // Half a degree in radians, used as the tolerance both for the bracketing check and
            // for the Brent extremum search.
            double extremeAdjust = 0.5 * Constants.RadiansPerDegree;
            double latitudeChange = m_final.Latitude - startLat;

            // Latitude relative to the start as a function of fraction along the geodesic, so f(0)
            // is always 0.
            RealValuedScalarFunction latDifference =
                delegate(double x)
                {
                    Cartographic point = InterpolateUsingFraction(x);
                    return point.Latitude - startLat;
                };

            // Three samples at the start, midpoint and end seed the extremum search.
            double f0 = latDifference(0.0);
            double f5 = latDifference(0.5);
            double f1 = latDifference(1.0);

            // A non-default ExtremumKind means the three samples bracket a maximum or minimum of
            // latitude inside the curve; otherwise latitude is treated as monotonic and the end
            // latitude is used.
            if (BrentFindExtremum.CheckInitialBracketingPoints(0.0, f0, 0.5, f5, 1.0, f1, extremeAdjust) !=
                default(ExtremumKind))
            {
                // The Brent search refines the bracketed extremum using the same half-degree
                // tolerances and a function-value convergence criterion.
                BrentFindExtremum extremeFinder = new BrentFindExtremum(latDifference, extremeAdjust, extremeAdjust,
                    ConvergenceCriteria.Function);
                extremeFinder.SetInitialBracketingPoints(0.0, f0, 0.5, f5, 1.0, f1);

                // The search is limited to 20 iterations; if it fails to converge, latitudeChange
                // keeps the end-point value.
                if (extremeFinder.FindExtremum(20))
                {
                    latitudeChange = extremeFinder.Value;
                }
            }

            // The other latitude bound is not necessarily the larger one. The ordering below
            // decides which bound is the minimum.
            double otherLatitude = startLat + latitudeChange;
            // For example, start 10° and a northern extremum 25° above it give south 10° and max
            // 35°; a southward change swaps the roles.
            double south, max;
            if (startLat < otherLatitude)
            {
                south = startLat;
                max = otherLatitude;
            }
            else
            {
                south = otherLatitude;
                max = startLat;
            }

            // Longitudes restricted to [-pi, pi], with h0 in [0, 2pi]
            double h0 = Trig.ZeroToTwoPi(m_initialHeading);
            // Both longitudes are wrapped to [-pi, pi] so the east and west comparisons below work
            // on a common range.
            double lon0 = Trig.NegativePiToPi(m_initial.Longitude);
            double lon1 = Trig.NegativePiToPi(m_final.Longitude);
            // East and west cases are symmetric

            if (0.0 <= h0 && h0 <= Math.PI && lon0 <= lon1)
            {
                // East
                return new CartographicExtent(lon0, south, lon1, max);
            }
            // A heading strictly between pi and 2pi runs westward, so when the start lies east of
            // the end the span is [lon1, lon0]. Mismatched cases, such as an eastward path from
            // 170° to -170° that crosses the antimeridian, fall through to the full longitude
            // range.
            if (Math.PI < h0 && h0 < Constants.TwoPi && lon0 > lon1)
            {
                // West
                return new CartographicExtent(lon1, south, lon0, max);
            }

            // Fallback covering all longitudes, used whenever heading direction and longitude
            // order disagree.
            return new CartographicExtent(-Math.PI, south, Math.PI, max);
        }

        /// <summary>
        /// Interpolate to a specific fraction of this geodesic.
        /// </summary>
        /// <param name="fraction">The fraction between 0.0 and 1.0.</param>
        /// <returns>The interpolated location.</returns>
        public override Cartographic InterpolateUsingFraction(double fraction)
        {
            // For example, fraction 0.25 on a 1000 km geodesic asks for the point 250 km from the
            // start; values outside 0 to 1 are not rejected and extrapolate along the same curve.
            double surfaceDistance = SurfaceDistance*fraction;
            return InterpolateUsingSurfaceDistance(surfaceDistance);
        }

        /// <summary>
        /// Computes the location of a point on the ellipsoid at a given distance along the geodesic.
        /// </summary>
        /// <param name="surfaceDistance">The surface distance, in meters.</param>
        /// <returns>The ellipsoid location.</returns>
        public override Cartographic InterpolateUsingSurfaceDistance(double surfaceDistance)
        {
            // Evaluates the geodesic from its stored start point and heading, so the result does
            // not depend on the stored final point.
            double semimajorAxis = Ellipsoid.SemimajorAxisLength;
            double semiminorAxis = Ellipsoid.SemiminorAxisLength;

            // Flattening f = (a − b)/a; it is 0 on a sphere, which reduces every correction below
            // to zero.
            double f = (semimajorAxis - semiminorAxis) / semimajorAxis;
            double cosInitialHeading = Math.Cos(m_initialHeading);
            double sinInitialHeading = Math.Sin(m_initialHeading);

            // Reduced latitude U1 of the start point, from tan U1 = (1 − f)·tan φ1, with cos and
            // sin taken from the tangent to avoid another Atan.
            double tanU1 = (1.0 - f) * Math.Tan(m_initial.Latitude);
            double cosU1 = 1.0 / Math.Sqrt(1.0 + tanU1 * tanU1);
            double sinU1 = cosU1 * tanU1;
            // Same quantities as m_sigma1 and m_sineAlpha from InitializeConstants, recomputed
            // locally.
            double sigma1 = Math.Atan2(tanU1, cosInitialHeading);
            double sinAlpha = cosU1 * sinInitialHeading;
            double sinSquaredAlpha = sinAlpha * sinAlpha;
            double cosSquaredAlpha = 1.0 - sinSquaredAlpha;
            double cosAlpha = Math.Sqrt(cosSquaredAlpha);

            // ComputeDistanceRatio(sigma1) is the arc length from the equator crossing to the
            // start divided by b, so adding s/b gives the target's normalised arc length measured
            // from the equator crossing.
            double inverseDeltaSigma = ComputeDistanceRatio(sigma1) + (surfaceDistance / Ellipsoid.SemiminorAxisLength);

            // Harmonics of that normalised arc length feed the series that inverts arc length back
            // to an angle on the auxiliary sphere.
            double cosTwoSigmaM = Math.Cos(2.0 * inverseDeltaSigma);
            double cosFourSigmaM = Math.Cos(4.0 * inverseDeltaSigma);
            double cosSixSigmaM = Math.Cos(6.0 * inverseDeltaSigma);
            double sinTwoSigmaM = Math.Sin(2.0 * inverseDeltaSigma);
            double sinFourSigmaM = Math.Sin(4.0 * inverseDeltaSigma);
            double sinSixSigmaM = Math.Sin(6.0 * inverseDeltaSigma);
            double sinEightSigmaM = Math.Sin(8.0 * inverseDeltaSigma);

            double inverseDeltaSigmaSquared = inverseDeltaSigma * inverseDeltaSigma;
            double inverseDeltaSigmaCubed = inverseDeltaSigma * inverseDeltaSigmaSquared;

            // k = u²/4 and its powers are the expansion parameters of the inversion series.
            double uSquared4Coef = m_uSquared / 4.0;
            double fourthPowerOfUSquaredCoef = uSquared4Coef * uSquared4Coef;
            double sixthPowerOfUSquaredCoef = fourthPowerOfUSquaredCoef * uSquared4Coef;
            double eighthPowerOfUSquaredCoef = fourthPowerOfUSquaredCoef * fourthPowerOfUSquaredCoef;

            // uPartial is the auxiliary-sphere angle from the equator crossing to the target. On a
            // sphere k = 0, so every term but inverseDeltaSigma·1 vanishes and uPartial = sigma1 +
            // s/b.
            double uPartial = 2.0 * inverseDeltaSigmaCubed * eighthPowerOfUSquaredCoef * cosTwoSigmaM / 3.0 +
                              inverseDeltaSigma *
                              (1.0 - uSquared4Coef + (7.0 * fourthPowerOfUSquaredCoef / 4.0) -
                               (15.0 * sixthPowerOfUSquaredCoef / 4.0) +
                               (579.0 * eighthPowerOfUSquaredCoef / 64.0) -
                               ((fourthPowerOfUSquaredCoef -
                                 (15.0 * sixthPowerOfUSquaredCoef / 4.0) + (187.0 * eighthPowerOfUSquaredCoef / 16.0)) *
                                cosTwoSigmaM) -
                               (((5.0 * sixthPowerOfUSquaredCoef / 4.0) -
                                 (115.0 * eighthPowerOfUSquaredCoef / 16.0)) * cosFourSigmaM) -
                               (29.0 * eighthPowerOfUSquaredCoef * cosSixSigmaM / 16.0)) +
                              ((uSquared4Coef / 2.0) - fourthPowerOfUSquaredCoef + (71.0 * sixthPowerOfUSquaredCoef / 32.0) - (85.0 * eighthPowerOfUSquaredCoef / 16.0)) * sinTwoSigmaM +
                              ((5.0 * fourthPowerOfUSquaredCoef / 16.0) - (5.0 * sixthPowerOfUSquaredCoef / 4.0) + (383.0 * eighthPowerOfUSquaredCoef / 96.0)) * sinFourSigmaM -
                              inverseDeltaSigmaSquared *
                              ((sixthPowerOfUSquaredCoef - (11.0 * eighthPowerOfUSquaredCoef /2.0)) *
                               sinTwoSigmaM +
                               (5.0 * eighthPowerOfUSquaredCoef * sinFourSigmaM / 2.0)
                              ) + (29.0 * sixthPowerOfUSquaredCoef / 96.0 -
                                   29.0 * eighthPowerOfUSquaredCoef / 16.0) * sinSixSigmaM +
                              (539.0 * eighthPowerOfUSquaredCoef * sinEightSigmaM / 1536.0);

            // On the auxiliary sphere sin β = sin σ·cos α when σ is measured from the equator
            // crossing, which gives the reduced latitude of the target.
            double reducedLatitude = Math.Asin((Math.Sin(uPartial) * cosAlpha));
            // Reduced latitude is converted to geodetic latitude through tan φ = (a/b)·tan β.
            double latitude = Math.Atan((semimajorAxis / semiminorAxis) * Math.Tan(reducedLatitude));
            // Subtracting sigma1 turns the angle into one measured from the start point, as the
            // longitude formula below expects.
            uPartial -= sigma1;
            // 2σm + σ term, matching the midpoint cosine used in VincentyDirectFormula.
            double cosTwoSigmaMPlusUPartial = Math.Cos((2.0 * sigma1) + uPartial);
            double sinUPartial = Math.Sin(uPartial);
            double cosUPartial = Math.Cos(uPartial);
            double cosUTimesCosUPartial = cosU1 * cosUPartial;
            double sinUTimesSinUPartial = sinU1 * sinUPartial;
            // Spherical longitude difference on the auxiliary sphere between start and target.
            double deltaLongitude = Math.Atan2(sinUPartial * sinInitialHeading, cosUTimesCosUPartial - (sinUTimesSinUPartial * cosInitialHeading));
            // ComputeDeltaLambda gives the ellipsoidal longitude correction; with f = 0 it returns
            // 0, so on a sphere the spherical difference is used unchanged.
            deltaLongitude -= ComputeDeltaLambda(f, sinAlpha, cosSquaredAlpha, uPartial, sinUPartial, cosUPartial, cosTwoSigmaMPlusUPartial);

            // The longitude is not wrapped, so it may fall outside [-pi, pi].
            return new Cartographic(m_initial.Longitude + deltaLongitude, latitude, 0.0);
        }

        /// <summary>
        /// Computes the heading of the geodesic at a location on it.
        /// </summary>
        /// <param name="location">The location to compute the heading for.</param>
        /// <returns>The heading.</returns>
        public double Heading(Cartographic location)
        {
            // Heading is found from Clairaut's relation using the location's latitude and
            // longitude; the location is assumed to lie on this geodesic.
            double semimajorAxis = Ellipsoid.SemimajorAxisLength;
            double semiminorAxis = Ellipsoid.SemiminorAxisLength;

            // Squared eccentricity e² = 1 − b²/a².
            double eccentricitySquared = 1.0 - ((semiminorAxis * semiminorAxis) / (semimajorAxis * semimajorAxis));

            double latitude = location.Latitude;
            double cosl = Math.Cos(latitude);
            double sinl = Math.Sin(latitude);
            // N·cos φ / a, which equals cos β for the reduced latitude β of the location.
            double radii = cosl / Math.Sqrt(1.0 - (eccentricitySquared * sinl * sinl));

            // By Clairaut, cos β·sin(heading) equals the constant m_sineAlpha, so this is the sine
            // of the heading at the location.
            double sinSigma = m_sineAlpha / radii;

            // Rounding can push the ratio slightly past ±1 near the vertex; clamping keeps the
            // square root below real.
            double sinAngle = sinSigma < 0.0 ? Math.Max(sinSigma, -1.0) : Math.Min(sinSigma, 1.0);
            // Longitude measured from the equator crossing and wrapped to [-pi, pi]; its
            // comparison with m_deltaLongitudeAtLatitudeExtremum tells on which side of the
            // latitude extremum the location lies.
            double angle = Trig.NegativePiToPi(location.Longitude - m_longitudeAtEquatorCrossing);

            // Magnitude of the cosine of the heading; the branches below only choose its sign, and
            // the variable heading holds that signed cosine until the final Atan2.
            double part1 = Math.Sqrt(1.0 - (sinAngle * sinAngle));
            double heading;
            // sin α = ±1 means an equatorial geodesic, so the cosine is 0 and the result is ±pi/2.
            if (m_sineAlpha == 1)
            {
                heading = 0;
            }
            else if (m_sineAlpha == -1)
            {
                heading = 0;
            }
            else if (m_sineAlpha > 0.0)
            {
                // For a geodesic with positive sin α in the north, points before the northern
                // vertex get a positive cosine and points past it a negative one. The south
                // mirrors this around the negated offset, and points on the equator compare the
                // absolute angle.
                if (latitude > 0)
                {
                    if (angle < m_deltaLongitudeAtLatitudeExtremum)
                    {
                        heading = part1;
                    }
                    else if (angle > m_deltaLongitudeAtLatitudeExtremum)
                    {
                        heading = -part1;
                    }
                    else
                    {
                        // northern extremity of the geodesic so it does not matter
                        heading = 0;
                    }
                }
                else if (latitude < 0)
                {
                    if (angle < -m_deltaLongitudeAtLatitudeExtremum)
                    {
                        heading = -part1;
                    }
                    else if (angle > -m_deltaLongitudeAtLatitudeExtremum)
                    {
                        heading = part1;
                    }
                    else
                    {
                        // southern extremity of the geodesic so it does not matter
                        heading = 0;
                    }
                }
                else if (Math.Abs(angle) < m_deltaLongitudeAtLatitudeExtremum)
                {
                    heading = part1;
                }
                else
                {
                    heading = -part1;
                }
            }
            else if (m_sineAlpha < 0.0)
            {
                // Negative sin α mirrors the positive case with the offset signs swapped in each
                // hemisphere.
                if (latitude > 0)
                {
                    if (angle < -m_deltaLongitudeAtLatitudeExtremum)
                    {
                        heading = -part1;
                    }
                    else if (angle > -m_deltaLongitudeAtLatitudeExtremum)
                    {
                        heading = part1;
                    }
                        // Northern extremity of the geodesic so it does not matter.
                    else
                    {
                        heading = 0;
                    }
                }
                else if (latitude < 0)
                {
                    if (angle < m_deltaLongitudeAtLatitudeExtremum)
                    {
                        heading = part1;
                    }
                    else if (angle > m_deltaLongitudeAtLatitudeExtremum)
                    {
                        heading = -part1;
                    }
                    // Southern extremity of the geodesic so it does not matter.
                    else
                    {
                        heading = 0;
                    }
                }
                else if (Math.Abs(angle) < m_deltaLongitudeAtLatitudeExtremum)
                {
                    heading = part1;
                }
                else
                {
                    heading = -part1;
                }
            }
            else if (Math.Abs(angle) < Constants.HalfPi)
            {
                // sin α = 0 is a meridian: within pi/2 of the equator-crossing longitude the
                // cosine is +1, giving heading 0, and on the opposite meridian it is −1, giving
                // pi. Exactly pi/2 away, the sign follows the hemisphere.
                heading = 1;
            }
            else if (Math.Abs(angle) > Constants.HalfPi)
            {
                heading = -1;
            }
            else if (latitude > 0.0)
            {
                heading = -1.0;
            }
            else
            {
                heading = 1.0;
            }

            // Combines the Clairaut sine with the chosen cosine; for example sinAngle 0 with
            // cosine −1 gives pi.
            return Math.Atan2(sinAngle, heading);
        }

        /// <summary>
        /// Returns a motion consisting of the heading at a location on the geodesic and its derivative with respect to surface distance.
        /// </summary>
        /// <param name="location">The location to compute the motion for.</param>
        /// <param name="groundSpeed">The groundSpeed to use to compute the derivatives.</param>
        /// <returns>The heading motion.</returns>
        public Motion<double> HeadingMotion(Cartographic location, double groundSpeed)
        {
            // Order of the returned motion is the heading, then its rate of change for the given
            // ground speed; a ground speed of 0 gives a rate of 0.
            double heading = Heading(location);

            var semimajorAxis = Ellipsoid.SemimajorAxisLength;
            var semiminorAxis = Ellipsoid.SemiminorAxisLength;
            // Same e² as in Heading.
            var eccentricitySquared = 1.0 - ((semiminorAxis * semiminorAxis) / (semimajorAxis * semimajorAxis));

            // tan β = (b/a)·tan φ turns the geodetic latitude into the reduced latitude β used by
            // the Clairaut derivative.
            var tanLat = semiminorAxis * Math.Tan(location.Latitude) / semimajorAxis;
            var angle = Math.Atan(tanLat);
            var cosLat = Math.Cos(angle);
            var cosLatSquared = cosLat * cosLat;

            // Clairaut's cos β·sin(heading) = const differentiated gives a heading rate of
            // tan(heading)·tan β times the reduced latitude rate, which is
            // cos(heading)·v / (a·√(1 − e²·cos²β)). Their product stays finite at the vertex.
            var headingRate = Math.Sin(heading) * tanLat * groundSpeed /
                              (semimajorAxis * Math.Sqrt(1.0 - eccentricitySquared * cosLatSquared));
            // The Motion holds two entries, value then first derivative, which SurfaceMotion reads
            // back with Value and index 1.
            return new Motion<double>(new[] { heading, headingRate });
        }

        /// <summary>
        /// Returns the Cartesian surface motion (position, velocity and acceleration) at a geodesic location.
        /// </summary>
        /// <param name="distance">The distance along geodesic (m) for which to calculate the surface motion.</param>
        /// <param name="groundSpeed">The ground speed for which to calculate the surface motion.</param>
        /// <param name="groundAcceleration">The ground acceleration for which to calculate the surface motion.</param>
        /// <returns>The surface motion.</returns>
        public Motion<Cartesian> SurfaceMotion(double distance, double groundSpeed, double groundAcceleration)
        {
            // The surface point is found first, and the heading and its rate are evaluated there,
            // so both share the interpolation's accuracy.
            Cartographic inertialPosition = InterpolateUsingSurfaceDistance(distance);
            Motion<double> headingMotion = HeadingMotion(inertialPosition, groundSpeed);

            double heading = headingMotion.Value;
            double headingRate = headingMotion[1];
            double cosine = Math.Cos(heading);
            double sine = Math.Sin(heading);

            // The local frame is built from the ellipsoid surface normal at the point and the Z
            // axis.
            UnitCartesian u = Ellipsoid.SurfaceNormal(inertialPosition);

            // The horizontal direction of travel is formed from the second and third axes of this
            // basis.
            OrthonormalBasis basis = new OrthonormalBasis(u, UnitCartesian.UnitZ);
            UnitCartesian tangentNormal = basis.ThirdAxis;
            UnitCartesian norm = basis.SecondAxis;

            // Unit travel direction: cos(heading) along the third axis plus sin(heading) along the
            // second.
            UnitCartesian localDirection = (cosine * tangentNormal + sine * norm).Normalize();
            // Derivative of localDirection with respect to heading, i.e. the travel direction
            // turned by 90°, which carries the turning part of acceleration.
            UnitCartesian localDirection2 = (-sine * tangentNormal + cosine * norm).Normalize();

            Cartesian position = m_ellipsoid.CartographicToCartesian(inertialPosition);
            Cartesian velocity = groundSpeed * localDirection;
            // Acceleration is the ground acceleration along the path plus speed times heading rate
            // along the turned direction.
            Cartesian acceleration = groundAcceleration * localDirection + groundSpeed * localDirection2 * headingRate;

            // Returned in the order position, velocity, acceleration.
            return new Motion<Cartesian>(new Cartesian[] { position, velocity, acceleration });
        }

        /// <summary>
        /// Returns the Cartesian surface position at a geodesic location.
        /// </summary>
        /// <param name="distance">The distance along geodesic (m) for which to calculate the surface position.</param>
        /// <returns>The surface position.</returns>
        public Cartesian SurfaceMotion(double distance)
        {
            // Position-only counterpart of the three-argument SurfaceMotion, using the same
            // interpolation and conversion.
            Cartographic inertialPosition = InterpolateUsingSurfaceDistance(distance);
            Cartesian position = m_ellipsoid.CartographicToCartesian(inertialPosition);

            return position;
        }

        #region Internal Methods (from Vincenty)
        /// <summary>
        /// Solves for distance, both headings and u² between two points on an ellipsoid of semiaxes
        /// a and b, by iterating on the auxiliary-sphere longitude difference lambda.
        /// </summary>
        internal static void VincentyInverseFormula(double a, double b, double firstLongitude,
            double firstLatitude, double secondLongitude, double secondLatitude, out double distance,
            out double initialHeading, out double finalHeading, out double uSquared)
        {
            // f = 0 for a sphere, which makes the lambda correction zero so the loop ends after
            // its second pass.
            double f = ((a - b)/a);
            double L = (secondLongitude - firstLongitude);
            // Reduced latitudes of both points, from tan U = (1 − f)·tan φ.
            double U1 = Math.Atan((1.0 - f)*Math.Tan(firstLatitude));
            double U2 = Math.Atan((1.0 - f)*Math.Tan(secondLatitude));
            double cosU1 = Math.Cos(U1);
            double sinU1 = Math.Sin(U1);
            double cosU2 = Math.Cos(U2);
            double sinU2 = Math.Sin(U2);
            double cosU1TimesCosU2 = cosU1*cosU2;
            double cosU1TimesSinU2 = cosU1*sinU2;
            double sinU1TimesSinU2 = sinU1*sinU2;
            double sinU1TimesCosU2 = sinU1*cosU2;

            // lambda starts at the geodetic longitude difference; oldLambda starts at 2pi so the
            // first comparison cannot stop the loop.
            double lambda = L;
            double oldLambda = Constants.TwoPi;
            double cosLambda = Math.Cos(lambda);
            double sinLambda = Math.Sin(lambda);
            double sinSigma;
            double cosSigma;
            double sinAlpha;
            double cosSquaredAlpha;
            double cosSigmaM;
            double temp;

            // Each pass recomputes σ, α and σm from the current lambda, then a corrected lambda,
            // until successive values differ by at most 1e-12.
            do
            {
                cosLambda = Math.Cos(lambda);
                sinLambda = Math.Sin(lambda);
                temp = cosU1TimesSinU2 - (sinU1TimesCosU2*cosLambda);
                sinSigma = Math.Sqrt((cosU2*cosU2*sinLambda*sinLambda)
                                     + (temp*temp));
                cosSigma = sinU1TimesSinU2 + (cosU1TimesCosU2*cosLambda);
                // Inside the loop initialHeading temporarily holds σ, the auxiliary-sphere angular
                // distance, until it is overwritten with the real heading after the loop.
                initialHeading = Math.Atan2(sinSigma, cosSigma);

                // sinσ = 0 happens for coincident points; α is then set as if along a meridian to
                // avoid dividing by zero.
                if (sinSigma == 0.0)
                {
                    sinAlpha = 0.0;
                    cosSquaredAlpha = 1.0;
                }
                else
                {
                    sinAlpha = (cosU1TimesCosU2*sinLambda)/sinSigma;
                    cosSquaredAlpha = 1.0 - (sinAlpha*sinAlpha);
                }

                oldLambda = lambda;
                // cos 2σm = cos σ − 2·sinU1·sinU2 / cos²α, which divides by zero for an equatorial
                // line.
                cosSigmaM = cosSigma - ((2.0*sinU1TimesSinU2)/cosSquaredAlpha);

                // For example, with both points on the equator the term is 0/0; NaN is replaced by
                // 0 so the iteration can continue.
                if (double.IsNaN(cosSigmaM))
                {
                    cosSigmaM = 0.0;
                }

                // New lambda is the longitude difference plus the ellipsoidal correction; with f =
                // 0 the correction is 0.
                lambda = L + ComputeDeltaLambda(f, sinAlpha, cosSquaredAlpha, initialHeading,
                    sinSigma, cosSigma, cosSigmaM);
            } while (Math.Abs(lambda - oldLambda) > 1.0e-12);

            // u², A and B come from the converged cos²α.
            uSquared = ComputeUSquared(a, b, cosSquaredAlpha);
            double A = ComputeA(uSquared);
            double B = ComputeB(uSquared);
            double deltaSigma = ComputeDeltaSigma(B, sinSigma, cosSigma, cosSigmaM);

            // s = b·A·(σ − Δσ); on a sphere A = 1 and B = 0, so the distance is simply b·σ.
            distance = (b*A*(initialHeading - deltaSigma));
            // Forward azimuth at the first point from the converged lambda.
            initialHeading = Math.Atan2(cosU2*sinLambda,
                cosU1TimesSinU2 - (sinU1TimesCosU2*cosLambda));
            // Azimuth at the second point along the same geodesic.
            finalHeading = Math.Atan2(cosU1*sinLambda,
                (cosU1TimesSinU2*cosLambda) - (sinU1TimesCosU2));
        }

        /// <summary>
        /// Solves for the end point and final heading after travelling a distance from a start
        /// point along a heading, by iterating on the arc length σ.
        /// </summary>
        internal static void VincentyDirectFormula(double a, double b, double firstLongitude,
            double firstLatitude, double firstHeading, double distance, out double secondLongitude,
            out double secondLatitude, out double secondHeading, out double uSquared)
        {
            double f = ((a - b)/a);
            double cosInitialHeading = Math.Cos(firstHeading);
            double sinInitialHeading = Math.Sin(firstHeading);
            // Reduced latitude of the start, taken through its tangent as in
            // InterpolateUsingSurfaceDistance.
            double tanU1 = (1.0 - f)*Math.Tan(firstLatitude);
            double cosU1 = 1.0/Math.Sqrt(1.0 + tanU1*tanU1);
            double sinU1 = cosU1*tanU1;
            // σ1, the angle from the equator crossing to the start on the auxiliary sphere.
            double sigma1 = Math.Atan2(tanU1, cosInitialHeading);
            // sin α = cos U1·sin(heading), the Clairaut constant fixed for the whole geodesic.
            double sinAlpha = cosU1*sinInitialHeading;
            double sinSquaredAlpha = sinAlpha*sinAlpha;
            double cosSquaredAlpha = 1.0 - sinSquaredAlpha;

            // u² depends only on cos²α, so A and B can be computed once before iterating.
            uSquared = ComputeUSquared(a, b, cosSquaredAlpha);

            double A = ComputeA(uSquared);
            double B = ComputeB(uSquared);

            // First estimate σ = s/(b·A); the 2pi starting value of oldIDSigma keeps the loop from
            // stopping early.
            double inverseDeltaSigma = distance/(b*A);
            double oldIDSigma = Constants.TwoPi;

            double cosTwoSigmaM;
            double sinSigma = Math.Sin(inverseDeltaSigma);
            double cosSigma = Math.Cos(inverseDeltaSigma);
            double deltaSigma;

            // Each pass adds the Δσ correction evaluated at the current σ, until successive values
            // of σ differ by at most 1e-12.
            do
            {
                // cos 2σm with σm the midpoint angle, 2σm = 2σ1 + σ.
                cosTwoSigmaM = Math.Cos((2.0*sigma1) + inverseDeltaSigma);
                deltaSigma = ComputeDeltaSigma(B, sinSigma, cosSigma, cosTwoSigmaM);

                oldIDSigma = inverseDeltaSigma;
                // σ = s/(b·A) + Δσ; on a sphere B = 0, so Δσ = 0 and this settles at s/b after one
                // more pass.
                inverseDeltaSigma = distance/(b*A) + deltaSigma;
                cosSigma = Math.Cos(inverseDeltaSigma);
                sinSigma = Math.Sin(inverseDeltaSigma);
            } while (Math.Abs(inverseDeltaSigma - oldIDSigma) > 1.0e-12);

            double cosUOneTimesSinSigma = cosU1*sinSigma;
            double cosUOneTimesCosSigma = cosU1*cosSigma;
            double sinUOneTimesSinSigma = sinU1*sinSigma;
            double sinUOneTimesCosSigma = sinU1*cosSigma;

            // Auxiliary-sphere longitude difference before the ellipsoidal correction.
            double lambda = Math.Atan2(sinSigma*sinInitialHeading,
                cosUOneTimesCosSigma - (sinUOneTimesSinSigma*cosInitialHeading));
            double deltaLambda = ComputeDeltaLambda(f, sinAlpha, cosSquaredAlpha,
                inverseDeltaSigma, sinSigma, cosSigma, cosTwoSigmaM);
            // Geodetic longitude difference L = λ − correction; the end longitude is not wrapped.
            double temp = lambda - deltaLambda;

            secondLongitude = firstLongitude + temp;
            temp = (sinUOneTimesSinSigma - (cosUOneTimesCosSigma*cosInitialHeading));
            // End latitude from Vincenty's direct formula, with the (1 − f) factor converting back
            // from the auxiliary sphere.
            secondLatitude = Math.Atan2((sinUOneTimesCosSigma +
                                         (cosUOneTimesSinSigma*cosInitialHeading)), ((1.0 - f)*Math.Sqrt(sinSquaredAlpha
                                                                                                         + (temp*temp))));
            // Heading at the end point.
            secondHeading = Math.Atan2(sinAlpha, (cosUOneTimesCosSigma*cosInitialHeading) -
                                                 sinUOneTimesSinSigma);
        }

        /// <summary>
        /// Vincenty's A: 1 + u²/16384·(4096 + u²·(−768 + u²·(320 − 175u²))); equals 1 when u² = 0.
        /// </summary>
        private static double ComputeA(double uSquared)
        {
            return 1.0 + (uSquared*(4096.0 + (uSquared*(((uSquared*(320.0 - (175.0*uSquared))) -
                                                         768.0)))))/16384.0;
        }

        /// <summary>
        /// Vincenty's B: u²/1024·(256 + u²·(−128 + u²·(74 − 47u²))); equals 0 when u² = 0.
        /// </summary>
        private static double ComputeB(double uSquared)
        {
            return (uSquared*(256.0 + (uSquared*(((uSquared*(74.0 - (47.0*uSquared))) -
                                                  128.0)))))/1024.0;
        }

        /// <summary>
        /// Vincenty's C, which weights the longitude correction; 0 when f = 0.
        /// </summary>
        private static double ComputeC(double f, double cosineSquaredAlpha)
        {
            return (f*cosineSquaredAlpha*(4.0 + f*(4.0 - (3.0*cosineSquaredAlpha))))/16.0;
        }

        /// <summary>
        /// u² = cos²α·(a² − b²)/b²; for a sphere a = b gives 0.
        /// </summary>
        private static double ComputeUSquared(double a, double b, double cosineSquaredAlpha)
        {
            return (cosineSquaredAlpha*((a*a) - (b*b)))/(b*b);
        }

        /// <summary>
        /// Δσ, the difference between the auxiliary-sphere arc and s/(b·A); it is scaled by B, so
        /// it vanishes on a sphere.
        /// </summary>
        private static double ComputeDeltaSigma(double B, double sineSigma, double cosineSigma, double
            cosineTwiceSigmaMidpoint)
        {
            double cosineTwiceSigmaMidpointSquared = cosineTwiceSigmaMidpoint*cosineTwiceSigmaMidpoint;
            return (B*sineSigma*(cosineTwiceSigmaMidpoint +
                                 B*(cosineSigma*((2.0*cosineTwiceSigmaMidpointSquared) - 1.0) -
                                    B*cosineTwiceSigmaMidpoint*(4.0*sineSigma*sineSigma - 3.0)*(4.0*
                                                                                                cosineTwiceSigmaMidpointSquared - 3.0)/6.0)/4.0));
        }

        /// <summary>
        /// Longitude correction (1 − C)·f·sin α·(σ + C·sinσ·(cos 2σm + C·cosσ·(2cos² 2σm − 1))); it
        /// scales with f, so it is 0 on a sphere.
        /// </summary>
        private static double ComputeDeltaLambda(double f, double sineAlpha, double cosineSquaredAlpha,
            double sigma, double sineSigma, double cosineSigma, double cosineTwiceSigmaMidpoint)
        {
            double C = ComputeC(f, cosineSquaredAlpha);
            return ((1.0 - C)*f*sineAlpha*(sigma + C*sineSigma*(cosineTwiceSigmaMidpoint +
                                                                C*cosineSigma*(2.0*
                                                                               cosineTwiceSigmaMidpoint*
                                                                               cosineTwiceSigmaMidpoint
                                                                               - 1.0))));
        }

        /// <summary>
        /// Arc length from the equator crossing to angle sigma divided by b, as a series in k =
        /// u²/4; with k = 0 it returns sigma unchanged.
        /// </summary>
        private double ComputeDistanceRatio(double sigma)
        {
            double fourthPowerOfUSquaredCoef = m_uSquared / 4.0;
            double magnitude = fourthPowerOfUSquaredCoef*fourthPowerOfUSquaredCoef;
            double sixthPowerOfUSquaredCoef = magnitude*fourthPowerOfUSquaredCoef;
            double eigthPowerOfUSquaredCoef = magnitude*magnitude;
            return (1.0 + fourthPowerOfUSquaredCoef - (3.0 * magnitude / 4.0) +
                    (5.0 * sixthPowerOfUSquaredCoef / 4.0) - (175.0 * eigthPowerOfUSquaredCoef / 64.0))*
                   sigma -
                   (1.0 - fourthPowerOfUSquaredCoef + (15.0 * magnitude / 8.0) -
                    (35.0 * sixthPowerOfUSquaredCoef / 8.0))*Math.Sin(2.0*sigma)*fourthPowerOfUSquaredCoef/
                   2.0 - (1.0 - 3.0*fourthPowerOfUSquaredCoef + 35.0*magnitude/4.0)*Math.Sin(4.0*sigma)*
                   magnitude/16.0 - (1.0 - 5.0*fourthPowerOfUSquaredCoef)*Math.Sin(6.0*sigma)*
                   sixthPowerOfUSquaredCoef/48.0 - Math.Sin(8.0*sigma)*5.0*eigthPowerOfUSquaredCoef/
                   512.0;
        }

        /// <summary>
        /// Derives the Clairaut constant and the equator-crossing longitude and offsets from the
        /// start point and initial heading; it must run after those fields and m_ellipsoid are set.
        /// </summary>
        private void InitializeConstants()
        {
            var a = m_ellipsoid.SemimajorAxisLength;
            var b = m_ellipsoid.SemiminorAxisLength;
            var f = (a - b)/a;
            var cosInitialHeading = Math.Cos(m_initialHeading);
            var sinInitialHeading = Math.Sin(m_initialHeading);
            var tanU1 = (1.0 - f)*Math.Tan(m_initial.Latitude);
            var cosU1 = 1.0/Math.Sqrt(1.0 + tanU1*tanU1);

            // Same σ1 and sin α definitions as in the Vincenty direct formula.
            m_sigma1 = Math.Atan2(tanU1, cosInitialHeading);
            m_sineAlpha = cosU1*sinInitialHeading;
            // Spherical-triangle terms giving the longitude from the equator crossing to the start
            // on the auxiliary sphere.
            var sinAngle = sinInitialHeading*Math.Sin(m_sigma1);
            // Math.Sign returns 0 for a heading of exactly ±pi/2, making cosAngle 0 and m_lambda1
            // ±pi/2, or 0 if sinAngle is also 0.
            var cosAngle = Math.Sign(cosInitialHeading)*Math.Sqrt(1.0 - sinAngle*sinAngle);

            // Longitude of equator crossing
            m_lambda1 = Math.Atan2(sinAngle, cosAngle);
            var cosSquaredAlpha = 1.0 - m_sineAlpha*m_sineAlpha;
            var cosSquaredAlpha2 = cosSquaredAlpha*cosSquaredAlpha;
            // The variable named eccentricity holds 1 − b²/a², and its square and cube feed the
            // series coefficients below.
            var eccentricity = 1.0 - ((b*b)/(a*a));
            var eccentricitySquared = eccentricity*eccentricity;
            var eccentricityCubed = eccentricity*eccentricitySquared;
            var etaSquared = 2.0 - cosSquaredAlpha;

            // Series coefficients in that value and cos²α for the longitude correction; on a
            // sphere bigA is 1/2, and bigB to bigD only enter multiplied by powers of zero.
            var bigA = (1.0 + eccentricity*etaSquared/8.0 + eccentricitySquared*
                        (8.0 - 8.0*cosSquaredAlpha + 3.0*cosSquaredAlpha2)/64.0 + 5.0 *
                        eccentricityCubed*(16.0 - 24.0*
                                           cosSquaredAlpha + 18.0*cosSquaredAlpha2 - 5.0*cosSquaredAlpha2*
                                           cosSquaredAlpha)/1024.0)/2.0;
            var bigB = cosSquaredAlpha*(1.0 + eccentricity*etaSquared/2.0 + 15.0*
                                        eccentricitySquared*(16.0 - 16.0 * cosSquaredAlpha + 5.0 *
                                                             cosSquaredAlpha2)/256.0)/32.0;
            var bigC = cosSquaredAlpha2*(1.0 + 15.0*eccentricity*etaSquared/16.0)/512.0;
            var bigD = 5.0*cosSquaredAlpha*cosSquaredAlpha2/24576.0;

            // Sphere example: eccentricity is 0, so the offset to the latitude extremum is exactly
            // pi/2.
            m_deltaLongitudeAtLatitudeExtremum = Constants.HalfPi*(1.0 - eccentricity*m_sineAlpha*bigA);
            // On a sphere the correction term is multiplied by 0 and m_deltaLongitude1 equals
            // m_lambda1.
            m_deltaLongitude1 = m_lambda1 -
                                eccentricity*m_sineAlpha*(bigA*m_sigma1 + eccentricity*bigB*Math.Sin(
                                    2.0*m_sigma1) + eccentricitySquared*
                                                          bigC*Math.Sin(4.0*m_sigma1) + eccentricityCubed*
                                                          bigD*Math.Sin(6.0*m_sigma1));

            // Stepping back from the start longitude by that offset gives the equator-crossing
            // longitude, wrapped to [-pi, pi] for the comparisons in Heading.
            m_longitudeAtEquatorCrossing = Trig.NegativePiToPi(m_initial.Longitude - m_deltaLongitude1);
        }
        #endregion
    }
}
