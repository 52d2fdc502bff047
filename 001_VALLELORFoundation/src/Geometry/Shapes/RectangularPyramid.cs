using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// A sensor consisting of the intersection of two infinite, perpendicular wedges, bounded
    /// by a large sphere.  To form a non-singular cone shape, both wedge angles must be greater
    /// than zero and less than Pi/2.
    /// </summary>
    public class RectangularPyramid : SensorFieldOfView
    {
        /// <summary>
        /// Constructs a default RectangularPyramid.
        /// </summary>
        public RectangularPyramid()
            : this(Constants.HalfPi, Constants.HalfPi)
        {
        }

        /// <summary>
        /// Constructs a RectangularPyramid with specified values.
        /// </summary>
        /// <param name="xHalfAngle">The half angle of the cone in the YZ plane.</param>
        /// <param name="yHalfAngle">The half angle of the cone in the XZ plane.</param>
        public RectangularPyramid(double xHalfAngle, double yHalfAngle)
            : this(xHalfAngle, yHalfAngle, double.PositiveInfinity)
        {
        }

        /// <summary>
        /// Constructs a RectangularPyramid with specified values.
        /// </summary>
        /// <param name="xHalfAngle">The half angle of the cone in the YZ plane.</param>
        /// <param name="yHalfAngle">The half angle of the cone in the XZ plane.</param>
        /// <param name="radius">The radius of the sensor.</param>
        public RectangularPyramid(double xHalfAngle, double yHalfAngle, double radius)
        {
            // The y-axis wedge is given +Y as its axis; the x-axis wedge keeps its default axis.
            // Both must be configured before the radius is set, because OnRadiusChanged rebuilds
            // the solid from them.
            m_yAxisWedge.Axis = UnitCartesian.UnitY;
            // The solid is built before the radius is assigned, so at this point it holds only the
            // two wedges.
            InitializeComplexSolid();
            // Fills the corner and rotation arrays from the wedges' default half angles. Each
            // half-angle setter below recomputes them, so the arrays never go stale.
            UpdateCornersAndToHalfSpace();
            XHalfAngle = xHalfAngle;
            YHalfAngle = yHalfAngle;
            Radius = radius;
        }

        /// <inheritdoc />
        public override bool IsConnected
        {
            // All four faces meet at the apex, so the field of view is always one piece.
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the half angle of the cone in the YZ plane.
        /// </summary>
        public double XHalfAngle
        {
            // XHalfAngle is stored in the wedge about the Y axis, and YHalfAngle in the wedge
            // about the X axis.
            get { return m_yAxisWedge.HalfAngle; }
            set
            {
                // The valid range is (0, π/2]. Zero is rejected, while π/2 is accepted so the
                // default constructor can open both wedges fully.
                if (value <= 0 || value > Constants.HalfPi)
                {
                    throw new ArgumentOutOfRangeException("value", CoreLocalization.HalfAngleBetweenZeroAndPiOver2);
                }

                m_yAxisWedge.HalfAngle = value;
                UpdateCornersAndToHalfSpace();
            }
        }

        /// <summary>
        /// Gets or sets the half angle of the cone in the XZ plane.
        /// </summary>
        public double YHalfAngle
        {
            get { return m_xAxisWedge.HalfAngle; }
            set
            {
                if (value <= 0 || value > Constants.HalfPi)
                {
                    throw new ArgumentOutOfRangeException("value", CoreLocalization.HalfAngleBetweenZeroAndPiOver2);
                }

                m_xAxisWedge.HalfAngle = value;
                UpdateCornersAndToHalfSpace();
            }
        }

        /// <inheritdoc />
        protected override void OnRadiusChanged()
        {
            // The limiting sphere enters the solid only when its radius is finite, so a radius
            // change must rebuild the solid and then the faces.
            InitializeComplexSolid();
            UpdateCornersAndToHalfSpace();
        }

        /// <inheritdoc />
        public override bool Encloses(Cartesian point)
        {
            return m_complexSolid.Encloses(point);
        }

        /// <inheritdoc />
        public override EnclosureDescriptionCollection GetEnclosureDescriptions()
        {
            return m_complexSolid.GetEnclosureDescriptions();
        }

        /// <inheritdoc />
        public override SensorProjection GetProjection(Ellipsoid ellipsoid, KinematicTransformation ellipsoidToSensorTransformation,
            SensorProjectionOptions projectionOptions)
        {
            var data = new ProjectionWorkingData(this, ellipsoid, ellipsoidToSensorTransformation, projectionOptions);
            var boundaryWorkingData = new BoundaryWorkingData(data);

            // Faces are walked in corner order 0→1→2→3→0, so each face ends where the next begins.
            // Face i uses corners i and i+1 and the rotation m_toHalfSpace[i].
            GetPlanarIntersections(m_toHalfSpace[0], m_corners[0], m_corners[1], boundaryWorkingData);
            GetPlanarIntersections(m_toHalfSpace[1], m_corners[1], m_corners[2], boundaryWorkingData);
            GetPlanarIntersections(m_toHalfSpace[2], m_corners[2], m_corners[3], boundaryWorkingData);
            GetPlanarIntersections(m_toHalfSpace[3], m_corners[3], m_corners[0], boundaryWorkingData);

            // All four faces feed one working data, so they are joined into a single closed
            // boundary.
            return ConnectAndCloseCurves(data, new[] { boundaryWorkingData });
        }

        /// <summary>
        /// Normalises (tan phiX, tan phiY, 1), giving the direction whose angle from +Z is phiX in
        /// XZ and phiY in YZ. Example: phiX = phiY = π/4 gives (1, 1, 1)/√3 ≈ (0.577, 0.577,
        /// 0.577).
        /// </summary>
        private static UnitCartesian RectangularToDirection(double phiX, double phiY)
        {
            double a = Math.Tan(phiX);
            double b = Math.Tan(phiY);
            double inverseLength = 1.0 / Math.Sqrt(1.0 + a * a + b * b);
            return new UnitCartesian(inverseLength * a, inverseLength * b, inverseLength);
        }

        private void UpdateCornersAndToHalfSpace()
        {
            // Corner signs run (+,+), (−,+), (−,−), (+,−), which is counter-clockwise about +Z
            // when seen from +Z.
            m_corners[0] = RectangularToDirection(XHalfAngle, YHalfAngle);
            m_corners[1] = RectangularToDirection(-XHalfAngle, YHalfAngle);
            m_corners[2] = RectangularToDirection(-XHalfAngle, -YHalfAngle);
            m_corners[3] = RectangularToDirection(XHalfAngle, -YHalfAngle);

            // r1 tilts by YHalfAngle − π/2 for the faces at ±y (faces 0 and 2). r2 tilts by
            // XHalfAngle − π/2 for the faces at ±x (faces 1 and 3).
            var r1 = new ElementaryRotation(AxisIndicator.Second, m_xAxisWedge.HalfAngle - Constants.HalfPi);
            var r2 = new ElementaryRotation(AxisIndicator.Second, m_yAxisWedge.HalfAngle - Constants.HalfPi);

            // The clock turns about Z are π/2, π, −π/2 and 0, which swing each tilted frame to its
            // face. Face 3, between corners 3 and 0 on the +x side, needs no clock turn.
            m_toHalfSpace[0] = new UnitQuaternion(r1 * new ElementaryRotation(AxisIndicator.Third, Constants.HalfPi));
            m_toHalfSpace[1] = new UnitQuaternion(r2 * new ElementaryRotation(AxisIndicator.Third, Math.PI));
            m_toHalfSpace[2] = new UnitQuaternion(r1 * new ElementaryRotation(AxisIndicator.Third, -Constants.HalfPi));
            m_toHalfSpace[3] = new UnitQuaternion(r2);
        }

        private void InitializeComplexSolid()
        {
            var solids = new List<Solid>();

            // An infinite sphere bounds nothing, so it is left out of the intersection.
            if (!double.IsPositiveInfinity(RadialLimitSphere.Radius)) { solids.Add(RadialLimitSphere); }
            solids.Add(m_xAxisWedge);
            solids.Add(m_yAxisWedge);

            m_complexSolid = new ComplexSolid(solids);
        }

        private ComplexSolid m_complexSolid;

        private readonly InfiniteWedge m_xAxisWedge = new InfiniteWedge();
        private readonly InfiniteWedge m_yAxisWedge = new InfiniteWedge();

        [CSToJavaLeaveValueTypeArrayContentsUninitialized]
        private readonly UnitCartesian[] m_corners = new UnitCartesian[4];
        [CSToJavaLeaveValueTypeArrayContentsUninitialized]
        private readonly UnitQuaternion[] m_toHalfSpace = new UnitQuaternion[4];
    }
}
