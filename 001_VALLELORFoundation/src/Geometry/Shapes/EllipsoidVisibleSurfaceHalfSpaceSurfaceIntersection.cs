using System;
using System.Linq;
using VALLELOR.Foundation.Coordinates;


namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// A curve that is the intersection of a surface in OrdinaryHalfSpace and an
    /// EllipsoidVisibleSurface.
    /// </summary>
    internal class EllipsoidVisibleSurfaceHalfSpaceSurfaceIntersection : Curve
    {
        /// <summary>
        /// Constructs an EllipsoidVisibleSurfaceHalfSpaceSurfaceIntersection instance.
        /// </summary>
        /// <param name="ellipsoidVisibleSurface">The EllipsoidalVisibleSurface in the intersection.</param>
        /// <param name="halfSpaceSurface">The surface in the half space in the intersection.</param>
        /// <param name="ellipsoidToHalfSpaceTranslation">The translation from the Ellipsoid
        /// to the half space of the halfSpaceSurface.</param>
        /// <param name="ellipsoidToHalfSpaceRotation">The rotation from the ellipsoid to the half
        /// space in which the halfSpaceSurface is defined.  This rotation keeps the centers of the
        /// ellipsoid and halfSpaceSurface's halfspace aligned, with halfspace's OrdinaryHalfSpaceSide
        /// towards the ellipsoid's center, but it introduces a phase shift between the ellipsoidal
        /// and halfSpace clock angles.</param>
        /// <param name="initialPoint">The initial point of the curve.</param>
        /// <param name="finalPoint">The final point of the curve.</param>
        public EllipsoidVisibleSurfaceHalfSpaceSurfaceIntersection(
            EllipsoidVisibleSurface ellipsoidVisibleSurface,
            HalfSpaceSurface halfSpaceSurface,
            Cartesian ellipsoidToHalfSpaceTranslation,
            UnitQuaternion ellipsoidToHalfSpaceRotation,
            Cartesian initialPoint, Cartesian finalPoint)
        {
            // Clock angles are measured about the translation point, in the half space's XY plane
            // after rotating into that frame.
            Cartesian positionFromEllipsoidCenterToHalfSpaceOrigin = initialPoint - ellipsoidToHalfSpaceTranslation;
            UnitCartesian directionFromEllipsoidCenterToHalfSpaceOrigin = positionFromEllipsoidCenterToHalfSpaceOrigin.Normalize();
            UnitCartesian halfSpaceAlignedFirstDirection = directionFromEllipsoidCenterToHalfSpaceOrigin.Rotate(ellipsoidToHalfSpaceRotation);
            // Atan2 returns a value in (−π, π], so the two angles may straddle the ±π seam.
            double halfSpaceInitialClockAngle = Math.Atan2(halfSpaceAlignedFirstDirection.Y, halfSpaceAlignedFirstDirection.X);

            UnitCartesian directionFromEllipsoidCenterToAnotherPointOnCurve = (finalPoint - ellipsoidToHalfSpaceTranslation).Normalize();
            UnitCartesian halfSpaceAlignedAnotherIntersectionDirection = directionFromEllipsoidCenterToAnotherPointOnCurve.Rotate(ellipsoidToHalfSpaceRotation);
            double halfSpaceAnotherClockAngle = Math.Atan2(halfSpaceAlignedAnotherIntersectionDirection.Y, halfSpaceAlignedAnotherIntersectionDirection.X);

            // Equal endpoints mean a closed loop. The curve then starts at the initial clock
            // angle and spans a full 2π.
            if (initialPoint == finalPoint)
            {
                m_initialClockAngle = halfSpaceInitialClockAngle;
                m_finalClockAngle = halfSpaceInitialClockAngle + Constants.TwoPi;
                m_angle = Constants.TwoPi;
                m_isConnected = true;
            }
            else
            {
                m_initialClockAngle = halfSpaceInitialClockAngle;
                // The final angle is forced above the initial one, so the arc always runs in
                // increasing clock angle. Example: initial 3.0 and other −3.0 give final −3.0 + 2π
                // ≈ 3.283, for a span of ≈ 0.283. Equal angles at distinct points give a full 2π.
                m_finalClockAngle = (halfSpaceAnotherClockAngle > halfSpaceInitialClockAngle) ?
                    halfSpaceAnotherClockAngle : (halfSpaceAnotherClockAngle + Constants.TwoPi);
                // ArcLength is this clock-angle span in radians, not a distance along the surface.
                m_angle = m_finalClockAngle - m_initialClockAngle;
                m_isConnected = false;
            }

            m_ellipsoidVisibleSurface = ellipsoidVisibleSurface;
            m_translationFromEllipsoidToHalfSpace = ellipsoidToHalfSpaceTranslation;
            // Stored conjugated because interpolation turns half-space directions back into the
            // ellipsoid frame.
            m_rotationFromHalfSpaceToEllipsoid = ellipsoidToHalfSpaceRotation.Conjugate();

            m_initialPoint = initialPoint;
            m_finalPoint = finalPoint;
        }

        /// <inheritdoc />
        public override bool IsConnected { get { return m_isConnected; } }

        /// <inheritdoc />
        public override double ArcLength { get { return m_angle; } }

        /// <inheritdoc />
        public override Cartesian InitialPoint { get { return m_initialPoint; } }

        /// <inheritdoc />
        public override Cartesian FinalPoint { get { return m_finalPoint; } }

        /// <summary>
        /// Gets the initial clock angle of the EllipsoidVisibleSurfaceHalfSpaceSurfaceIntersection
        /// in radians.
        /// </summary>
        public double InitialClockAngle { get { return m_initialClockAngle; } }

        /// <summary>
        /// Gets the final clock angle of the EllipsoidVisibleSurfaceHalfSpaceSurfaceIntersection
        /// in radians.
        /// </summary>
        public double FinalClockAngle { get { return m_finalClockAngle; } }

        /// <inheritdoc />
        public override Cartesian InterpolateUsingFraction(double fraction)
        {
            // Exact endpoints are returned so that joined curves share identical points despite
            // round-off.
            if (fraction == 0.0) { return InitialPoint; }
            if (fraction == 1.0) { return FinalPoint; }
            return InterpolateUsingArcLength(ArcLength * fraction);
        }

        /// <inheritdoc />
        public override Cartesian InterpolateUsingArcLength(double arcLength)
        {
            // Equality against ArcLength catches the call made by
            // InterpolateUsingFraction(1.0)-style scaling only when the product is exact.
            if (arcLength == 0.0) { return InitialPoint; }
            if (arcLength == ArcLength) { return FinalPoint; }

            // Arc length here is an offset in clock angle from the initial angle.
            return ComputeClosestSurfaceIntersection(m_initialClockAngle + arcLength);
        }

        private Cartesian ComputeClosestSurfaceIntersection(double clockAngle)
        {
            // rotate the direction based on the supplied clock angle and
            // project onto the Ellipsoid to obtain the description points
            UnitCartesian direction = new UnitCartesian(new UnitRectangular(clockAngle))
                .Rotate(m_rotationFromHalfSpaceToEllipsoid);

            // Casts a ray from the translation point in the clock direction.
            double[] intersections = m_ellipsoidVisibleSurface.Solid.Intersections(
                m_translationFromEllipsoidToHalfSpace, direction);

            // A tangent ray or a miss yields other than two roots, and no point can be chosen.
            if (intersections.Length != 2)
            {
                throw new ArithmeticException();
            }

            // Uses the first root when it is non-negative, otherwise the second.
            double lambda = intersections[0] >= 0.0 ?
                intersections[0] : intersections[1];

            return m_translationFromEllipsoidToHalfSpace + direction * lambda;
        }

        private EllipsoidVisibleSurface m_ellipsoidVisibleSurface;
        private Cartesian m_translationFromEllipsoidToHalfSpace;
        private UnitQuaternion m_rotationFromHalfSpaceToEllipsoid;
        private double m_initialClockAngle;
        private double m_finalClockAngle;
        private double m_angle;
        private bool m_isConnected;
        private Cartesian m_initialPoint;
        private Cartesian m_finalPoint;
    }
}
