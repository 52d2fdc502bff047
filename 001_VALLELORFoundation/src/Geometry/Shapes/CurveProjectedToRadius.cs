/*
 * Wraps another curve and moves each point it returns onto a sphere of a given radius about an
 * origin, along the ray from that origin. Arc length and connectivity are taken unchanged from the
 * inner curve, so fractions and arc lengths index the inner curve, not the projected one.
 */
using System;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    internal class CurveProjectedToRadius : Curve
    {
        private readonly Curve m_curve;
        private readonly Cartesian m_origin;
        private readonly double m_radius;

        public Curve Curve
        {
            get { return m_curve; }
        }

        public override double ArcLength
        {
            get { return m_curve.ArcLength; }
        }

        public override Cartesian InitialPoint
        {
            get { return Project(m_curve.InitialPoint); }
        }

        public override Cartesian FinalPoint
        {
            get { return Project(m_curve.FinalPoint); }
        }

        public override bool IsConnected
        {
            get { return m_curve.IsConnected; }
        }

        public CurveProjectedToRadius(Curve curve, Cartesian origin, double radius)
        {
            m_curve = curve;
            m_origin = origin;
            m_radius = radius;
        }

        public override Cartesian InterpolateUsingFraction(double fraction)
        {
            return Project(m_curve.InterpolateUsingFraction(fraction));
        }

        public override Cartesian InterpolateUsingArcLength(double arcLength)
        {
            return Project(m_curve.InterpolateUsingArcLength(arcLength));
        }

        private Cartesian Project(Cartesian point)
        {
            UnitCartesian direction = (point - m_origin).Normalize();
            // For example, with origin (0,0,0), radius 2 and point (0,0,5), the direction is +Z
            // and the result is (0,0,2).
            return m_origin + (direction * m_radius);
        }
    }
}
