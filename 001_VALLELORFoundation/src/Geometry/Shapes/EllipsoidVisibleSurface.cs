using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// The part of an ellipsoid's surface seen from a point outside it: bounded by the limb, the
    /// curve where the lines of sight from the point touch the ellipsoid.
    /// </summary>
    internal class EllipsoidVisibleSurface : Surface
    {
        // Clock angles sampled round a cone when looking for the arcs that meet the ellipsoid.
        private const int ConeSamples = 720;

        private readonly EllipsoidSurface m_surface;
        private readonly Cartesian m_exteriorPoint;
        private EllipsoidTangentCurve m_boundary;

        /// <summary>
        /// Initializes the surface of <paramref name="surface"/> seen from <paramref name="exteriorPoint"/>,
        /// given in the ellipsoid's axes.
        /// </summary>
        public EllipsoidVisibleSurface(EllipsoidSurface surface, Cartesian exteriorPoint)
        {
            m_surface = surface;
            m_exteriorPoint = exteriorPoint;
        }

        /// <inheritdoc/>
        public override bool IsConnected
        {
            get { return true; }
        }

        /// <summary>Gets the ellipsoid.</summary>
        public Ellipsoid Solid
        {
            get { return m_surface.Solid; }
        }

        /// <summary>Gets the point the surface is seen from, in the ellipsoid's axes.</summary>
        public Cartesian ExteriorPoint
        {
            get { return m_exteriorPoint; }
        }

        /// <summary>Gets the limb: the boundary of the visible surface.</summary>
        public EllipsoidTangentCurve Boundary
        {
            get
            {
                if (m_boundary == null)
                {
                    m_boundary = new EllipsoidTangentCurve(this);
                }
                return m_boundary;
            }
        }

        /// <summary>
        /// Intersects the visible surface with the plane of a half space's surface, the x-y plane of
        /// axes at <paramref name="origin"/> reached by <paramref name="ellipsoidToHalfSpaceRotation"/>.
        /// The result is the arc seen from the origin, whose ends lie on the limb; null when the
        /// plane misses the ellipsoid or only touches it.
        /// </summary>
        public EllipsoidVisibleSurfaceHalfSpaceSurfaceIntersection Intersect(HalfSpaceSurface halfSpaceSurface, Cartesian origin, UnitQuaternion ellipsoidToHalfSpaceRotation)
        {
            // In scaled axes the ellipsoid is the unit sphere; planes, lines and tangency keep.
            Cartesian semiaxes = Solid.SemiaxisLengths;
            Cartesian p = origin.ElementDivide(semiaxes);
            UnitCartesian normal = UnitCartesian.UnitZ.Rotate(ellipsoidToHalfSpaceRotation.Conjugate());
            // The normal of the plane n·x = n·origin becomes D n in scaled axes.
            Cartesian n = new Cartesian(normal.X * semiaxes.X, normal.Y * semiaxes.Y, normal.Z * semiaxes.Z);

            // Tangent points: on the plane (n·x = n·p), on the polar plane of p (p·x = 1) and on
            // the sphere. The two planes meet in the line x = c + t u.
            Cartesian u = n.Cross(p);
            double uu = u.MagnitudeSquared;
            if (uu == 0.0)
            {
                return null;
            }
            double d1 = n.Dot(p);
            double d2 = 1.0;
            // c = (d1 (p × u) + d2 (u × n)) / |u|² lies on both planes.
            Cartesian c = (d1 * p.Cross(u) + d2 * u.Cross(n)) / uu;
            double b = c.Dot(u) / uu;
            double discriminant = b * b - (c.MagnitudeSquared - 1.0) / uu;
            if (discriminant <= 0.0)
            {
                return null;
            }
            double root = Math.Sqrt(discriminant);
            Cartesian first = Descale(c + (-b - root) * u, semiaxes);
            Cartesian second = Descale(c + (-b + root) * u, semiaxes);

            // The seen arc is the shorter way round, in increasing clock angle, between the two.
            double firstClock = ClockAngle(first - origin, ellipsoidToHalfSpaceRotation);
            double secondClock = ClockAngle(second - origin, ellipsoidToHalfSpaceRotation);
            double span = secondClock - firstClock;
            if (span < 0.0)
            {
                span += Constants.TwoPi;
            }
            return span < Math.PI
                ? new EllipsoidVisibleSurfaceHalfSpaceSurfaceIntersection(this, halfSpaceSurface, origin, ellipsoidToHalfSpaceRotation, first, second)
                : new EllipsoidVisibleSurfaceHalfSpaceSurfaceIntersection(this, halfSpaceSurface, origin, ellipsoidToHalfSpaceRotation, second, first);
        }

        /// <summary>
        /// Intersects the visible surface with the surface of an infinite cone whose apex is at
        /// <paramref name="origin"/>: one arc for each run of clock angles whose rays meet the
        /// ellipsoid, running from limb to limb, or one closed curve when every ray meets it.
        /// </summary>
        public List<EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection> Intersect(InfiniteConeSurface coneSurface, Cartesian origin,
            UnitQuaternion ellipsoidToConeRotation, UnitQuaternion coneToEllipsoidRotation)
        {
            var result = new List<EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection>();
            double halfAngle = coneSurface.Solid.HalfAngle;
            Cartesian semiaxes = Solid.SemiaxisLengths;
            Cartesian p = origin.ElementDivide(semiaxes);
            Func<double, double> hit = clock => RayDiscriminant(clock, halfAngle, coneToEllipsoidRotation, p, semiaxes);

            var hits = new bool[ConeSamples];
            int hitCount = 0;
            for (int i = 0; i < ConeSamples; i++)
            {
                hits[i] = hit(Constants.TwoPi * i / ConeSamples) > 0.0;
                if (hits[i])
                {
                    hitCount++;
                }
            }
            if (hitCount == 0)
            {
                return result;
            }
            if (hitCount == ConeSamples)
            {
                result.Add(new EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection(this, coneSurface, origin, ellipsoidToConeRotation, coneToEllipsoidRotation));
                return result;
            }

            // Start just after a miss, so each run of hits is met whole.
            int start = 0;
            while (hits[start])
            {
                start++;
            }
            for (int k = 1; k <= ConeSamples; k++)
            {
                int i = (start + k) % ConeSamples;
                int previous = (start + k - 1) % ConeSamples;
                if (hits[i] && !hits[previous])
                {
                    // A run of hits begins between the previous sample and this one: find its ends.
                    double entry = FindLimbCrossing(hit, AngleOf(start + k - 1), AngleOf(start + k));
                    int j = k;
                    while (hits[(start + j) % ConeSamples])
                    {
                        j++;
                    }
                    double exit = FindLimbCrossing(hit, AngleOf(start + j), AngleOf(start + j - 1));
                    Cartesian initialPoint = TangentPoint(entry, halfAngle, origin, coneToEllipsoidRotation, p, semiaxes);
                    Cartesian finalPoint = TangentPoint(exit, halfAngle, origin, coneToEllipsoidRotation, p, semiaxes);
                    result.Add(new EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection(this, coneSurface, origin,
                        ellipsoidToConeRotation, coneToEllipsoidRotation, initialPoint, finalPoint));
                    k = j;
                }
            }
            return result;
        }

        private static double AngleOf(int sample)
        {
            return Constants.TwoPi * sample / ConeSamples;
        }

        // Bisects between a clock angle whose ray misses and one whose ray hits, returning the
        // hitting side of the limb.
        private static double FindLimbCrossing(Func<double, double> hit, double miss, double inside)
        {
            for (int i = 0; i < 60; i++)
            {
                double middle = 0.5 * (miss + inside);
                if (hit(middle) > 0.0)
                {
                    inside = middle;
                }
                else
                {
                    miss = middle;
                }
            }
            return inside;
        }

        // The discriminant of the ray from the apex at the clock angle, in scaled axes, or -1 when
        // the ray meets the ellipsoid only behind the apex.
        private static double RayDiscriminant(double clock, double halfAngle, UnitQuaternion coneToEllipsoid, Cartesian p, Cartesian semiaxes)
        {
            Cartesian d = new Cartesian(new UnitCartesian(clock, halfAngle).Rotate(coneToEllipsoid)).ElementDivide(semiaxes);
            double a = d.MagnitudeSquared;
            double b = p.Dot(d);
            double discriminant = b * b - a * (p.MagnitudeSquared - 1.0);
            return discriminant > 0.0 && -b + Math.Sqrt(discriminant) >= 0.0 ? discriminant : -1.0;
        }

        // The point where the ray at a limb clock angle touches the ellipsoid: the double root.
        private static Cartesian TangentPoint(double clock, double halfAngle, Cartesian origin, UnitQuaternion coneToEllipsoid, Cartesian p, Cartesian semiaxes)
        {
            UnitCartesian direction = new UnitCartesian(clock, halfAngle).Rotate(coneToEllipsoid);
            Cartesian d = new Cartesian(direction).ElementDivide(semiaxes);
            double t = -p.Dot(d) / d.MagnitudeSquared;
            return origin + direction * t;
        }

        private static double ClockAngle(Cartesian direction, UnitQuaternion ellipsoidToHalfSpace)
        {
            Cartesian inPlane = direction.Rotate(ellipsoidToHalfSpace);
            return Math.Atan2(inPlane.Y, inPlane.X);
        }

        private static Cartesian Descale(Cartesian scaled, Cartesian semiaxes)
        {
            return new Cartesian(scaled.X * semiaxes.X, scaled.Y * semiaxes.Y, scaled.Z * semiaxes.Z);
        }
    }
}
