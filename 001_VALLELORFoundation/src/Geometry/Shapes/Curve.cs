/*
 * Curve is the base for curves in Cartesian space that can be sampled by arc length. GetPoints
 * walks a curve at a fixed step and adds both endpoints exactly. EllipsoidTangentCurve traces the
 * loop where lines from an exterior point touch an ellipsoid. It divides coordinates by the
 * semiaxis lengths so the ellipsoid becomes a unit sphere, builds a circle there in a basis
 * aligned with the scaled exterior point, and maps the points back. Its arc length is clock angle
 * in radians, not distance.
 */
using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    public abstract class Curve : Figure
    {
        public abstract double ArcLength
        {
            get;
        }

        public abstract Cartesian InitialPoint
        {
            get;
        }
        public abstract Cartesian FinalPoint
        {
            get;
        }

        public abstract Cartesian InterpolateUsingFraction(double fraction);
        public abstract Cartesian InterpolateUsingArcLength(double arcLength);

        public virtual List<PointOnCurve> GetPoints(double granularity)
        {
            List<PointOnCurve> result = new List<PointOnCurve>();

            double length = ArcLength;

            result.Add(new PointOnCurve(0d, 0d, InitialPoint));
            // Interior samples stop one milliarcsecond short of the end, so none lands almost on
            // the final point that is added afterwards. For example, with length 1.0 and
            // granularity 0.25 the loop yields 0.25, 0.5 and 0.75, and with the two endpoints that
            // gives five points.
            for (double arc = granularity; arc < length - oneMilliArcsecondInRadians; arc += granularity)
            {
                result.Add(new PointOnCurve(arc / length, arc, InterpolateUsingArcLength(arc)));
            }
            result.Add(new PointOnCurve(1d, ArcLength, FinalPoint));

            return result;
        }

        /// <summary>
        /// A tolerance in radians, used by GetPoints to keep interior samples away from the final
        /// endpoint.
        /// </summary>
        internal static readonly double oneMilliArcsecondInRadians = Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 0.001);
    }

    internal sealed class EllipsoidTangentCurve : Curve
    {
        private EllipsoidVisibleSurface m_surface;
        private double m_initialClockAngle;
        private double m_finalClockAngle;
        private Cartesian m_scaledAxis;
        private Cartesian m_scaledAzimuth;
        private Cartesian m_scaledNormal;
        private Cartesian m_initialPoint;
        private Cartesian m_finalPoint;
        private OrthonormalBasis m_basis;

        /// <inheritdoc />
        public override bool IsConnected
        {
            get { return true; }
        }

        public override double ArcLength
        {
            get { return m_finalClockAngle - m_initialClockAngle; }
        }

        public override Cartesian InitialPoint
        {
            get { return m_initialPoint; }
        }

        public override Cartesian FinalPoint
        {
            get { return m_finalPoint; }
        }

        public double InitialClockAngle
        {
            get { return m_initialClockAngle; }
        }

        public double FinalClockAngle
        {
            get { return m_finalClockAngle; }
        }

        public EllipsoidTangentCurve(EllipsoidVisibleSurface surface, double initialClockAngle, double finalClockAngle)
        {
            // The final angle is raised in steps of 2π until it is no smaller than the initial
            // angle, so ArcLength is never negative. For example, with initial 3 and final 1,
            // final becomes about 7.283 and the arc is about 4.283.
            while (finalClockAngle < initialClockAngle)
            {
                finalClockAngle += Constants.TwoPi;
            }

            m_surface = surface;

            // In the scaled space the ellipsoid is a unit sphere, so the tangent loop is a circle
            // about the axis toward the scaled exterior point.
            Cartesian scaledExterior = Scale(m_surface.ExteriorPoint);
            double magnitudeSquared = scaledExterior.MagnitudeSquared;
            m_basis = new OrthonormalBasis(scaledExterior.Normalize(),
                                           surface.ExteriorPoint.MostOrthogonalAxis);

            // If the scaled exterior point lies at distance r, then c is 1/r², the circle centre
            // lies at 1/r along the axis, and its radius is √(1−1/r²). For example, r = 2 gives a
            // centre at 0.5 and a radius of about 0.866.
            double c = 1 / magnitudeSquared; // c is the distance to the tangent plane.
            double d = 1 - c;
            double length = Math.Sqrt(d);
            double center = Math.Sqrt(c);

            m_scaledAxis = center * m_basis.FirstAxis;
            m_scaledNormal = length * m_basis.SecondAxis;
            m_scaledAzimuth = length * m_basis.ThirdAxis;

            m_initialClockAngle = initialClockAngle;
            m_finalClockAngle = finalClockAngle;
            // The endpoints are computed once from the clock angles, and interpolation at the
            // exact ends returns these stored values.
            m_initialPoint = ComputePointUsingArcLength(0);
            m_finalPoint = ComputePointUsingArcLength(ArcLength);
        }

        public EllipsoidTangentCurve(EllipsoidVisibleSurface surface)
            : this(surface, surface.ExteriorPoint.MostOrthogonalAxis)
        {
        }

        public EllipsoidTangentCurve(EllipsoidVisibleSurface surface, UnitCartesian reference)
        {
            m_surface = surface;

            Cartesian scaledExterior = Scale(m_surface.ExteriorPoint);
            double magnitudeSquared = scaledExterior.MagnitudeSquared;
            m_basis = new OrthonormalBasis(scaledExterior.Normalize(), reference);

            double c = 1 / magnitudeSquared; // c is the distance to the tangent plane.
            double d = 1 - c;
            double length = Math.Sqrt(d);
            double center = Math.Sqrt(c);

            m_scaledAxis = center * m_basis.FirstAxis;
            m_scaledNormal = length * m_basis.SecondAxis;
            m_scaledAzimuth = length * m_basis.ThirdAxis;

            // This form covers the whole loop from 0 to 2π. The point at clock angle 0 is axis
            // plus azimuth, and the final point equals the initial point.
            m_initialClockAngle = 0;
            m_finalClockAngle = Constants.TwoPi;
            m_initialPoint = Descale(m_scaledAxis + m_scaledAzimuth);
            m_finalPoint = m_initialPoint;
        }

        public override Cartesian InterpolateUsingFraction(double fraction)
        {
            return InterpolateUsingArcLength(ArcLength * fraction);
        }

        public override Cartesian InterpolateUsingArcLength(double arcLength)
        {
            // Exact matches return the stored endpoints, so callers get identical values at the
            // ends instead of recomputed ones that may differ by rounding.
            if (arcLength == 0)
            {
                return InitialPoint;
            }
            else if (arcLength == ArcLength)
            {
                return FinalPoint;
            }
            else
            {
                return ComputePointUsingArcLength(arcLength);
            }
        }

        public double ComputeClockAngle(Cartesian position)
        {
            // The position is scaled and rotated into the basis, and its clock angle is taken with
            // Atan2 of Y over Z. The result lies in (−π, π] and is not offset by the initial clock
            // angle.
            Cartesian descaled = Scale(position).Rotate(m_basis.Rotation);
            return Math.Atan2(descaled.Y, descaled.Z);
        }

        private Cartesian Descale(Cartesian vector)
        {
            return new Cartesian(
                vector.X * m_surface.Solid.SemiaxisLengths.X,
                vector.Y * m_surface.Solid.SemiaxisLengths.Y,
                vector.Z * m_surface.Solid.SemiaxisLengths.Z);
        }

        /// <summary>
        /// Scale divides each component by its semiaxis length, and Descale undoes this by
        /// multiplying.
        /// </summary>
        private Cartesian Scale(Cartesian vector)
        {
            return new Cartesian(
                vector.X / m_surface.Solid.SemiaxisLengths.X,
                vector.Y / m_surface.Solid.SemiaxisLengths.Y,
                vector.Z / m_surface.Solid.SemiaxisLengths.Z);
        }

        private Cartesian ComputePointUsingArcLength(double arcLength)
        {
            double clockAngle = m_initialClockAngle + arcLength;
            // The point lies on the unit-sphere circle: the centre offset plus cosine times the
            // azimuth vector plus sine times the normal vector, before it is mapped back to
            // ellipsoid coordinates.
            Cartesian scaled = m_scaledAxis + (Math.Cos(clockAngle) * m_scaledAzimuth) + (Math.Sin(clockAngle) * m_scaledNormal);
            return Descale(scaled);
        }
    }
}
