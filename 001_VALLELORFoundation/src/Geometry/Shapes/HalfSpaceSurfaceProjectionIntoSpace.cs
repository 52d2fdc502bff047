/*
 * Builds a curve that sweeps counterclockwise by clock angle from an initial to a final direction,
 * measured in the half-space frame, and projects each direction out into space. The constructor
 * rotates both directions into that frame, takes their atan2 clock angles and unwraps the final
 * one so the sweep is positive; the sweep serves as both ArcLength and the interpolation range.
 * Interpolation turns an angle into a unit direction, rotates it back to ellipsoid axes, and hands
 * it to Project.
 */
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Represents a non-contiguous, non-connected arc on a half-plane inside of 3D space.
    /// </summary>
    internal class HalfSpaceSurfaceProjectionIntoSpace : Curve
    {
        Cartesian m_initialPoint;
        Cartesian m_finalPoint;
        double m_initialClockAngle;
        double m_finalClockAngle;
        double m_angle;

        Cartesian m_translationFromEllipsoidToHalfSpace;
        UnitQuaternion m_rotationFromHalfSpaceToEllipsoid;
        SensorSpaceProjection m_spaceProjection;
        double m_spaceDistance;
        UnitQuaternion m_sensorToEllipsoidRotation;

        public override double ArcLength
        {
            get { return m_angle; }
        }

        public override Cartesian InitialPoint
        {
            get { return m_initialPoint; }
        }

        public override Cartesian FinalPoint
        {
            get { return m_finalPoint; }
        }

        public override bool IsConnected
        {
            get { return false; }
        }

        public HalfSpaceSurfaceProjectionIntoSpace(SensorSpaceProjection spaceProjection, double spaceDistance, HalfSpaceSurface halfSpaceSurface,
            Cartesian ellipsoidToHalfSpaceTranslation, UnitQuaternion ellipsoidToHalfSpaceRotation,
            UnitQuaternion sensorToEllipsoidRotation,
            UnitCartesian initialDirectionInEllipsoidAxes, UnitCartesian finalDirectionInEllipsoidAxes)
        {
            UnitCartesian initialDirection = initialDirectionInEllipsoidAxes.Rotate(ellipsoidToHalfSpaceRotation);
            double initialClockAngle = System.Math.Atan2(initialDirection.Y, initialDirection.X);

            UnitCartesian finalDirection = finalDirectionInEllipsoidAxes.Rotate(ellipsoidToHalfSpaceRotation);
            double finalClockAngle = System.Math.Atan2(finalDirection.Y, finalDirection.X);

            m_spaceProjection = spaceProjection;
            m_spaceDistance = spaceDistance;

            m_initialClockAngle = initialClockAngle;
            // Keeps the sweep positive: initial 3.0 and final -3.0 become 3.0 and about 3.283, a
            // sweep near 0.283; equal angles yield a full 2π turn.
            m_finalClockAngle = (finalClockAngle > initialClockAngle) ? finalClockAngle : finalClockAngle + Constants.TwoPi;

            m_angle = m_finalClockAngle - m_initialClockAngle;

            m_translationFromEllipsoidToHalfSpace = ellipsoidToHalfSpaceTranslation;
            // The inverse rotation maps interpolated half-space directions back to ellipsoid axes.
            m_rotationFromHalfSpaceToEllipsoid = ellipsoidToHalfSpaceRotation.Conjugate();
            m_sensorToEllipsoidRotation = sensorToEllipsoidRotation;

            // Endpoints are projected from the given directions directly, not rebuilt from clock
            // angles.
            m_initialPoint = Project(initialDirectionInEllipsoidAxes);
            m_finalPoint = Project(finalDirectionInEllipsoidAxes);
        }

        public override Cartesian InterpolateUsingFraction(double fraction)
        {
            // Exact endpoints are returned so the ends match InitialPoint and FinalPoint without
            // going through the angle round trip.
            if (fraction == 0)
                return m_initialPoint;

            if (fraction == 1)
                return m_finalPoint;

            // The fraction scales the sweep: 0.5 of a 0.283 sweep is an arc length of about
            // 0.1415.
            return InterpolateUsingArcLength(fraction * m_angle);
        }

        public override Cartesian InterpolateUsingArcLength(double arcLength)
        {
            if (arcLength == 0)
                return m_initialPoint;

            if (arcLength == m_angle)
                return m_finalPoint;

            // Arc length is in radians, added to the initial clock angle.
            UnitCartesian interpolationPoint =
                new UnitCartesian(new UnitRectangular(m_initialClockAngle + arcLength))
                    .Rotate(m_rotationFromHalfSpaceToEllipsoid);

            return Project(interpolationPoint);
        }

        private Cartesian Project(UnitCartesian direction)
        {
            double projectionDistance = m_spaceDistance;
            // For a plane, the distance is divided by the cosine to the sensor's Z axis in
            // ellipsoid axes: distance 10 at cosine 0.5 gives 20.
            if (m_spaceProjection == SensorSpaceProjection.ProjectToPlane)
            {
                projectionDistance /= direction.Dot(UnitCartesian.UnitZ.Rotate(m_sensorToEllipsoidRotation));
            }

            // The projected point is offset by the stored ellipsoid-to-half-space translation.
            return (m_translationFromEllipsoidToHalfSpace + direction.Multiply(projectionDistance));
        }
    }
}
