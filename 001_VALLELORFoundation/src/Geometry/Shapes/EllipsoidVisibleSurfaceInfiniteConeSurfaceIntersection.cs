using System;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    // This private class computes the intersection between an EllipsoidVisibleSurface and an InfiniteConeSurface.
    class EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection : Curve
    {
        private EllipsoidVisibleSurface m_ellipsoidVisibleSurface;
        private InfiniteConeSurface m_infiniteConeSurface;

        /// <summary>
        /// Position of the cone apex in the ellipsoid frame, used as the origin of every
        /// intersection ray.
        /// </summary>
        private Cartesian m_translationFromEllipsoidToInfiniteCone;
        private UnitQuaternion m_rotationFromInfiniteConeToEllipsoid;

        /// <summary>
        /// Clock angles are in radians about the cone axis. Once set, the final angle is always
        /// greater than the initial one.
        /// </summary>
        private double m_initialClockAngle;
        private double m_finalClockAngle;

        /// <summary>
        /// Swept clock angle in radians, reported as ArcLength. It is 2π for a closed ring.
        /// </summary>
        private double m_angle;
        private bool m_isConnected;

        private Cartesian m_initialPoint;
        private Cartesian m_finalPoint;

        /// <summary>
        /// Determines whether this curve is closed.  If the Curve is connected, the InitialPoint
        /// and FinalPoint are equal.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return m_isConnected;
            }
        }

        /// <summary>
        /// Gets the length of the arc corresponding to this curve, expressed as the clock angle
        /// swept between its endpoints.
        /// </summary>
        /// <value>
        /// The length of the arc corresponding to this curve, expressed as a swept clock angle.
        /// </value>
        public override double ArcLength
        {
            get
            {
                return m_angle;
            }
        }

        /// <summary>
        /// Gets the initial point of this curve.
        /// </summary>
        /// <value>
        /// The initial point of this curve.
        /// </value>
        public override Cartesian InitialPoint
        {
            get
            {
                return m_initialPoint;
            }
        }

        /// <summary>
        /// Gets the final point of this curve.
        /// </summary>
        /// <value>
        /// The final point of this curve.
        /// </value>
        public override Cartesian FinalPoint
        {
            get
            {
                return m_finalPoint;
            }
        }

        /// <summary>
        /// Gets the clock angle of this curve's initial point in radians.
        /// </summary>
        /// <value>
        /// The clock angle of this curve's initial point in radians.
        /// </value>
        public double InitialClockAngle
        {
            get
            {
                return m_initialClockAngle;
            }
        }

        /// <summary>
        /// Gets the clock angle of this curve's final point in radians.
        /// </summary>
        /// <value>
        /// The clock angle of this curve's final point in radians.
        /// </value>
        public double FinalClockAngle
        {
            get
            {
                return m_finalClockAngle;
            }
        }

        /// <summary>
        /// Gets the Cartesian position corresponding to a given fraction between 0.0 (InitialPoint) and 1.0 (FinalPoint).
        /// </summary>
        /// <param name="fraction">The fraction between 0.0 (InitialPoint) and 1.0 (FinalPoint).</param>
        /// <returns>
        /// The position given a particular fraction of the path traveled between the InitialPoint and FinalPoint.
        /// </returns>
        /// <seealso cref="Curve.InterpolateUsingArcLength"/>
        public override Cartesian InterpolateUsingFraction(double fraction)
        {
            // The stored endpoints are returned exactly at 0 and 1. Recomputing them could differ
            // by rounding from the points given to the constructor.
            if (fraction == 0.0)
            {
                return InitialPoint;
            }
            else if (fraction == 1.0)
            {
                return FinalPoint;
            }
            // The fraction maps linearly onto clock angle, not onto distance along the surface.
            return InterpolateUsingArcLength(ArcLength * fraction);
        }

        /// <summary>
        /// Gets the Cartesian position corresponding to a particular arc length.  The arc length
        /// specifies how far the returned point is along the curve from its <see cref="InitialPoint"/>.
        /// The value of <paramref name="arcLength"/> must be between 0.0 and <see cref="ArcLength"/>.
        /// </summary>
        /// <param name="arcLength">The arc length along the curve.</param>
        /// <returns>
        /// The position given a particular arc length along the curve.
        /// </returns>
        /// <seealso cref="Curve.InterpolateUsingFraction"/>
        public override Cartesian InterpolateUsingArcLength(double arcLength)
        {
            if (arcLength == 0.0)
            {
                return InitialPoint;
            }
            else if (arcLength == ArcLength)
            {
                return FinalPoint;
            }
            // Arc length here is measured in clock angle, so it is added directly to the initial
            // clock angle. The sum may run past 2π when the arc wraps.
            return ComputeClosestSurfaceIntersection(m_initialClockAngle + arcLength);
        }

        /// <summary>
        /// Builds the complete closed ring of the intersection, starting at clock angle 0.
        /// </summary>
        public EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection(EllipsoidVisibleSurface ellipsoidVisibleSurface, InfiniteConeSurface infiniteConeSurface,
            Cartesian ellipsoidToInfiniteConeTranslation, UnitQuaternion ellipsoidToInfiniteConeRotation, UnitQuaternion infiniteConeToEllipsoidRotation)
        {
            m_finalClockAngle = Constants.TwoPi;
            m_isConnected = true;

            m_ellipsoidVisibleSurface = ellipsoidVisibleSurface;
            m_infiniteConeSurface = infiniteConeSurface;
            m_translationFromEllipsoidToInfiniteCone = ellipsoidToInfiniteConeTranslation;
            m_rotationFromInfiniteConeToEllipsoid = infiniteConeToEllipsoidRotation;

            // Both endpoints are the intersection at clock angle 0, which keeps the closed ring
            // consistent with IsConnected.
            m_initialPoint = ComputeClosestSurfaceIntersection(0.0);
            m_finalPoint = m_initialPoint;

            m_angle = Constants.TwoPi;
        }

        /// <summary>
        /// Builds a partial arc between two given points, running in increasing clock angle from
        /// the initial point to the final one.
        /// </summary>
        public EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection(EllipsoidVisibleSurface ellipsoidVisibleSurface, InfiniteConeSurface infiniteConeSurface,
            Cartesian ellipsoidToInfiniteConeTranslation, UnitQuaternion ellipsoidToInfiniteConeRotation, 
            UnitQuaternion infiniteConeToEllipsoidRotation, Cartesian initialPoint, Cartesian finalPoint)
        {
            // Brings the point into the cone frame: offset from the apex, normalized, then rotated
            // by the ellipsoid-to-cone rotation. The clock angle is its azimuth about the cone
            // axis, from Atan2 in the range -π to π.
            UnitCartesian initialUnitPosition = (initialPoint - ellipsoidToInfiniteConeTranslation).Normalize().Rotate(ellipsoidToInfiniteConeRotation);
            double initialClockAngle = Math.Atan2(initialUnitPosition.Y, initialUnitPosition.X);

            UnitCartesian finalUnitPosition = (finalPoint - ellipsoidToInfiniteConeTranslation).Normalize().Rotate(ellipsoidToInfiniteConeRotation);
            double finalClockAngle = Math.Atan2(finalUnitPosition.Y, finalUnitPosition.X);

            m_initialClockAngle = initialClockAngle;
            m_finalClockAngle = finalClockAngle;
            m_angle = m_finalClockAngle - m_initialClockAngle;

            // Force to be 2PI if connected.  Backtracking bugs in the clock angle concept
            // cause errors otherwise.
            if (m_finalClockAngle == m_initialClockAngle || m_angle == 0.0)
            {
                m_initialClockAngle = 0.0;
                m_finalClockAngle = Constants.TwoPi;
                m_angle = Constants.TwoPi;
                m_isConnected = true;
            }
            else
            {
                m_initialClockAngle = initialClockAngle;
                // Unwraps the final angle so it always exceeds the initial one and the swept angle
                // lies in (0, 2π). For example, initial 3.0 and final -3.0 give final 3.2832 and
                // an arc of 0.2832 rad.
                m_finalClockAngle = (finalClockAngle > initialClockAngle) ? finalClockAngle : finalClockAngle + Constants.TwoPi;
                m_angle = m_finalClockAngle - m_initialClockAngle;
                m_isConnected = false;


            }

            m_ellipsoidVisibleSurface = ellipsoidVisibleSurface;
            m_infiniteConeSurface = infiniteConeSurface;
            m_translationFromEllipsoidToInfiniteCone = ellipsoidToInfiniteConeTranslation;
            m_rotationFromInfiniteConeToEllipsoid = infiniteConeToEllipsoidRotation;

            // The caller's points are kept as the endpoints rather than recomputed from the clock
            // angles.
            m_initialPoint = initialPoint;
            m_finalPoint = finalPoint;
        }

        /// <summary>
        /// Finds where the cone ray at this clock angle, tilted by the half angle from the axis,
        /// meets the ellipsoid. The result is expressed in the ellipsoid frame.
        /// </summary>
        private Cartesian ComputeClosestSurfaceIntersection(double clockAngle)
        {
            UnitCartesian coneRelativeUnitPosition = new UnitCartesian(clockAngle, m_infiniteConeSurface.Solid.HalfAngle);
            UnitCartesian ellipsoidRelativeUnitPosition = coneRelativeUnitPosition.Rotate(m_rotationFromInfiniteConeToEllipsoid);
            double[] intersectionArray = m_ellipsoidVisibleSurface.Solid.Intersections(m_translationFromEllipsoidToInfiniteCone, ellipsoidRelativeUnitPosition);
            // Anything other than exactly two intersection distances along this cone ray is
            // treated as failure and throws.
            if (intersectionArray.Length != 2)
            {
                throw new ArithmeticException();
            }
            // A negative distance lies behind the apex along the ray. The first distance is used
            // when it is not negative, otherwise the second.
            double closestDistanceFromCone = (intersectionArray[0] >= 0.0) ? intersectionArray[0] : intersectionArray[1];
            // Result is the apex plus the distance along the unit direction.
            return m_translationFromEllipsoidToInfiniteCone + (ellipsoidRelativeUnitPosition * closestDistanceFromCone);
        }
    }
}
