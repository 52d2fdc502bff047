using System;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Represents an <see cref="EllipsoidTangentCurve"/> whose individual
    /// points are projected from a tangent point on the <see cref="EllipsoidTangentCurve"/>
    /// in space to a coordinate in space using a <see cref="SensorSpaceProjection"/>.
    /// </summary>
    internal class EllipsoidTangentCurveProjectedIntoSpace : Curve
    {
        private readonly EllipsoidTangentCurve m_tangent;
        private readonly Cartesian m_origin;
        private readonly UnitCartesian m_direction;
        private readonly SensorSpaceProjection m_spaceProjection;
        private readonly double m_spaceDistance;

        /// <summary>
        /// Gets The total arc length of the curve (meters).
        /// </summary>
        public override double ArcLength
        {
            // This is the tangent curve's length. The projected points lie on rays away from the
            // origin, so it need not equal the length of the projected path in space.
            get { return m_tangent.ArcLength; }
        }

        /// <summary>
        /// Gets the initial coordinate of the <see cref="EllipsoidTangentCurveProjectedIntoSpace"/> curve.
        /// </summary>
        public override Cartesian InitialPoint
        {
            // This curve runs opposite to the tangent curve, so its initial point is the projected
            // final point of the tangent.
            get { return Project(m_tangent.FinalPoint); }
        }
        /// <summary>
        /// Gets the final coordinate of the <see cref="EllipsoidTangentCurveProjectedIntoSpace"/> curve.
        /// </summary>
        public override Cartesian FinalPoint
        {
            get { return Project(m_tangent.InitialPoint); }
        }

        /// <summary>
        /// Gets the initial clock angle (rad) of the <see cref="EllipsoidTangentCurveProjectedIntoSpace"/> curve.
        /// </summary>
        public double InitialClockAngle
        {
            get { return m_tangent.FinalClockAngle; }
        }

        /// <summary>
        /// Gets the final clock angle (rad) of the <see cref="EllipsoidTangentCurveProjectedIntoSpace"/> curve.
        /// </summary>
        public double FinalClockAngle
        {
            get { return m_tangent.InitialClockAngle; }
        }

        /// <summary>
        /// Gets a value indicating if the projections is contiguous or discontinuous.
        /// </summary>
        public override bool IsConnected
        {
            // Connectivity is taken from the tangent curve, because each tangent point maps to
            // exactly one projected point.
            get { return m_tangent.IsConnected; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EllipsoidTangentCurveProjectedIntoSpace"/> class based on an existing instance of <see cref="EllipsoidTangentCurve"/>
        /// and the origin, direction, and projections that will be used to determine the points of the curve.
        /// </summary>
        /// <param name="tangentCurve">The <see cref="EllipsoidTangentCurve"/> to project getting its endpoints and length.</param>
        /// <param name="origin">The origin of the source from which the tangent points of the curve are derived.</param>
        /// <param name="direction">The direction of the source from which the tangent points of the curve are derived.</param>
        /// <param name="spaceProjection">The different ways to project the curve.</param>
        /// <param name="spaceDistance">The distance to project the curve.</param>
        public EllipsoidTangentCurveProjectedIntoSpace(EllipsoidTangentCurve tangentCurve, Cartesian origin,
                                                       UnitCartesian direction, SensorSpaceProjection spaceProjection,
                                                       double spaceDistance)
        {
            m_origin = origin;
            m_direction = direction;
            m_tangent = tangentCurve;
            m_spaceProjection = spaceProjection;
            m_spaceDistance = spaceDistance;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EllipsoidTangentCurveProjectedIntoSpace"/> class based
        /// on the specified parameters.
        /// </summary>
        /// <param name="surface"><see cref="EllipsoidVisibleSurface"/> used to create the <see cref="EllipsoidTangentCurve"/> from which the <see cref="EllipsoidTangentCurveProjectedIntoSpace"/> was created.</param>
        /// <param name="origin">Source of the visible surface used to create the <see cref="EllipsoidTangentCurve"/> from which the <see cref="EllipsoidTangentCurveProjectedIntoSpace"/> was created.</param>
        /// <param name="direction">Direction of the visibile surface used to create the <see cref="EllipsoidTangentCurve"/> from which the <see cref="EllipsoidTangentCurveProjectedIntoSpace"/> was created.</param>
        /// <param name="spaceProjection">Projection in which the resulting <see cref="EllipsoidTangentCurveProjectedIntoSpace"/> should be projected.</param>
        /// <param name="spaceDistance">Distance (meters) of space projection.</param>
        /// <param name="initialClockAngle">Initial clock angle (radian) of the resulting <see cref="EllipsoidTangentCurveProjectedIntoSpace"/>.</param>
        /// <param name="finalClockAngle">Final clock angle (radian) of the resulting <see cref="EllipsoidTangentCurveProjectedIntoSpace"/>.</param>
        public EllipsoidTangentCurveProjectedIntoSpace(EllipsoidVisibleSurface surface, Cartesian origin,
                                                       UnitCartesian direction, SensorSpaceProjection spaceProjection,
                                                       double spaceDistance, double initialClockAngle,
                                                       double finalClockAngle)
        {
            m_origin = origin;
            m_direction = direction;
            m_tangent = new EllipsoidTangentCurve(surface, finalClockAngle, initialClockAngle);
            m_spaceProjection = spaceProjection;
            m_spaceDistance = spaceDistance;
        }

        /// <summary>
        /// Performs linear interpolation on the edge to determine the coordinate of a point on the
        /// edge at a specific fraction from its initial point.
        /// </summary>
        /// <param name="fraction">The fraction (between 0.0 and 1.0) of the distance from the initial point to the final point.</param>
        /// <returns>The coordinate at the specified fraction.</returns>
        public override Cartesian InterpolateUsingFraction(double fraction)
        {
            // The fraction is reversed to match the opposite direction. A fraction of 0.25 here
            // reads the tangent at 0.75.
            return Project(m_tangent.InterpolateUsingFraction(1.0 - fraction));
        }

        /// <summary>
        /// Performs linear interpolation on the curve to determine the coordinate of a point on the
        /// curve at a specific arc length along the curve.
        /// </summary>
        /// <param name="arcLength">The arc length along the curve (meters).</param>
        /// <returns>The coordinate at the specified arc length.</returns>
        public override Cartesian InterpolateUsingArcLength(double arcLength)
        {
            // The arc length is measured from the other end of the tangent curve. With a tangent
            // length of 1000 m, an arcLength of 300 m reads the tangent at 700 m.
            return Project(m_tangent.InterpolateUsingArcLength(m_tangent.ArcLength - arcLength));
        }

        /// <summary>
        /// Projects the specified tangent point onto one of the supported <see cref="SensorSpaceProjection"/>.
        /// </summary>
        /// <param name="tangentPoint">The tangent point that lies on the curve between the origin and the tangent edge of the extent.</param>
        /// <returns>The <see cref="Cartesian"/> coordinate from the projection.</returns>
        private Cartesian Project(Cartesian tangentPoint)
        {
            // The unit ray runs from the origin through the tangent point, and every projected
            // point lies on that ray.
            UnitCartesian unitX = (tangentPoint - m_origin).Normalize();
            double project = m_spaceDistance;
            // For ProjectToPlane, dividing by the absolute cosine between ray and direction puts
            // the point on the plane perpendicular to the direction at m_spaceDistance. For
            // example, with 1000 m and a ray 60° off the direction, the cosine is 0.5, giving 2000
            // m along the ray and 1000 m along the direction. A ray perpendicular to the direction
            // gives a dot of zero and an infinite length.
            if (m_spaceProjection == SensorSpaceProjection.ProjectToPlane)
            {
                project /= Math.Abs(unitX.Dot(m_direction));
            }

            // For any projection other than ProjectToPlane, the point lies m_spaceDistance along
            // the ray, on a sphere around the origin.
            return m_origin + unitX*project;
        }
    }
}
