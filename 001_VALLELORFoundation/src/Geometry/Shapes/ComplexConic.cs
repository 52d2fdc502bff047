using System;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Defines a conic derivative in the <see cref="SensorFieldOfView"/> hierarchy.  "Cone"
    /// is used loosely as a geometric term in this context.  Any radial limit surface (cone,
    /// wedge) is perpendicular to the sphere, and rotationally symmetric about a given axis.
    /// The axis is rotationally symmetric but the angles may not be symmetric.
    /// </summary>
    public class ComplexConic : SensorFieldOfView
    {
        #region Properties

        /// <summary>
        /// Gets the radial limit, measured from the Cone axis, of the <b>Cone-shaped</b> Omit Cone
        /// in radians. Any <see cref="UnitCartesian"/> direction vector whose angle from
        /// the Cone axis is less than this angle is omitted from (<b>not contained</b>) within this Sensor's pattern.
        /// </summary>
        /// <value>
        /// The inner half angle, clamped between [0, <see cref="Constants.Pi">Pi</see>].
        /// </value>
        public double InnerHalfAngle
        {
            get { return m_innerCone.HalfAngle; }
        }

        /// <summary>
        /// Gets the radial limit, measured from the Cone axis, of the <b>Cone-shaped</b> Geometric Cone
        /// in radians. Any <see cref="UnitCartesian"/> direction vector whose angle from
        /// the Cone axis is less than this angle is <b>contained</b> within this Sensor's pattern.
        /// </summary>
        /// <value>
        /// The outer half angle, clamped between [0, <see cref="Constants.Pi">Pi</see>].
        /// </value>
        public double OuterHalfAngle
        {
            get { return m_outerCone.HalfAngle; }
        }

        /// <summary>
        /// Gets the minimum rotational angle, about the Cone's axis, at which the Sensor can be canted on the <b>Y axis.</b>   Any
        /// <see cref="SensorFieldOfView"/> contained in the Wedge portion that has a clock angle less than this angle is omitted
        /// (<b>not contained</b>) within this Sensor's pattern.
        /// </summary>
        /// <value>
        /// The clock angle clamped between [-2Pi, 2Pi].
        /// </value>
        public double MinimumClockAngle
        {
            get { return m_minimumClockAngle; }
        }

        /// <summary>
        /// Gets the maximum rotational angle, about the Cone's axis, at which the Sensor can be canted on the <b>Y axis.</b>   Any
        /// <see cref="SensorFieldOfView"/> contained in the Wedge portion that has a clock angle less than this angle is <b>contained</b> within this Sensor's pattern.
        /// </summary>
        /// <value>
        /// The clock angle clamped between [-2Pi, 2Pi].
        /// </value>
        public double MaximumClockAngle
        {
            get { return m_maximumClockAngle; }
        }

        private double CentralClockAngle
        {
            // Midpoint of the wedge. For the default -π/4..π/4 this is 0, and HalfClockAngle is
            // π/4.
            get { return (m_maximumClockAngle + m_minimumClockAngle) / 2.0; }
        }

        private double HalfClockAngle
        {
            // Half the wedge width. When SetClockAngles collapses a full circle to 0..2π this is
            // exactly π, which Corners and InitializeComplexSolid read as no wedge limit.
            get { return (m_maximumClockAngle - m_minimumClockAngle) / 2.0; }
        }

        /// <summary>
        /// Returns true if, and only if, this instance represents a geometric boundary with no "holes", sectors omitted from the sphere
        /// enclosing the sensing reference point.
        /// </summary>
        public override bool IsConnected
        {
            get { return true; }
        }

        #endregion
        #region Constructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexConic"/> class.
        /// </summary>
        public ComplexConic()
            : this(0.0, Constants.Pi, -Constants.QuarterPi, Constants.QuarterPi)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexConic"/> class, with the specified limiting values.
        /// </summary>
        /// <param name="innerHalfAngle">The inner radial limit, measured from the Z axis, of the Cone in radians. Any Direction whose
        /// angle from the axis is less than this angle is omitted from the Pattern.</param>
        /// <param name="outerHalfAngle">The outer radial limit, measured from the Z axis, of the Cone in radians. Any Direction whose
        /// angle from the axis is less than this angle is included within the Pattern.</param>
        /// <param name="minimumClockAngle">The minimum Wedge rotation, about the Cone axis, in radians.</param>
        /// <param name="maximumClockAngle">The maximum Wedge rotation, about the Cone axis, in radians.</param>
        public ComplexConic(double innerHalfAngle, double outerHalfAngle, double minimumClockAngle, double maximumClockAngle)
            : this(innerHalfAngle, outerHalfAngle, minimumClockAngle, maximumClockAngle, double.PositiveInfinity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexConic"/> class, with the specified limiting values.
        /// </summary>
        /// <param name="innerHalfAngle">The inner radial limit, measured from the Z axis, of the Cone in radians. Any Direction whose
        /// angle from the axis is less than this angle is omitted from the Pattern.</param>
        /// <param name="outerHalfAngle">The outer radial limit, measured from the Z axis, of the Cone in radians. Any Direction whose
        /// angle from the axis is less than this angle is included within the Pattern.</param>
        /// <param name="minimumClockAngle">The minimum Wedge rotation, about the Cone axis, in radians.</param>
        /// <param name="maximumClockAngle">The maximum Wedge rotation, about the Cone axis, in radians.</param>
        /// <param name="radius">The radius of the sphere about the origin outside of which this <see cref="Solid"/> is empty.</param>
        public ComplexConic(double innerHalfAngle, double outerHalfAngle, double minimumClockAngle, double maximumClockAngle, double radius)
        {
            // The wedge and m_complexSolid are built before the setters run. SetHalfAngles and
            // SetClockAngles rebuild them from the validated angles, so these first results are
            // replaced.
            InitializeWedge();
            InitializeComplexSolid();
            SetHalfAngles(innerHalfAngle, outerHalfAngle);
            SetClockAngles(minimumClockAngle, maximumClockAngle);
            // Radius is assigned last, so when it changes, OnRadiusChanged rebuilds the solid with
            // the final cones and wedge. The radial sphere is added only when the radius is
            // finite.
            Radius = radius;
        }
        #endregion
        #region Sensor Methods
        
        /// <summary>
        /// Called when the value of the <see cref="SensorFieldOfView.Radius">Radius</see> property changes.
        /// </summary>
        protected override void OnRadiusChanged()
        {
            // The radial limit sphere is one part of the combined solid, so any change to the
            // radius needs a full rebuild.
            InitializeComplexSolid();
        }

        /// <summary>
        /// Sets the Cone half anlges to the specified values.  Dimensions of <paramref name="inner"/> and <paramref name="outer"/> 
        /// are expected in radians.
        /// </summary>
        /// <param name="inner">The inner radial limit, measured from the Z axis, of the Cone in radians. Any Direction whose
        /// angle from the axis is less than this angle is omitted from the Pattern.</param>
        /// <param name="outer">The outer radial limit, measured from the Z axis, of the Cone in radians. Any Direction whose
        /// angle from the axis is less than this angle is included within the Pattern.</param>
        public void SetHalfAngles(double inner, double outer)
        {
            // Both angles are checked before either is stored, so a rejected call leaves the
            // previous cones in place. π itself is accepted for either bound.
            if (inner < 0.0 || inner > Constants.Pi)
                throw new ArgumentOutOfRangeException("inner", CoreLocalization.HalfAngleBetweenZeroAndPi);
            if (outer < 0.0 || outer > Constants.Pi)
                throw new ArgumentOutOfRangeException("outer", CoreLocalization.HalfAngleBetweenZeroAndPi);

            // Equal angles are rejected too, so the band between the cones always has nonzero
            // width.
            if (inner >= outer)
                throw new ArgumentException(CoreLocalization.InnerHalfAngleMustBeLessThanOuter);

            m_innerCone.HalfAngle = inner;
            m_outerCone.HalfAngle = outer;

            // Changing the cone angles does not touch the wedge, so only the combined solid is
            // rebuilt.
            InitializeComplexSolid();
        }

        /// <summary>
        /// Sets the Wedge clock angles to the specified values.  The values are restricted to be between +-2Pi.  The
        /// <paramref name="minimum"/> must be properly less than <paramref name="maximum"/>.
        /// </summary>
        /// <param name="minimum">The minimum Wedge rotation, about the Cone axis, in radians.</param>
        /// <param name="maximum">The maximum Wedge rotation, about the Cone axis, in radians.</param>
        public void SetClockAngles(double minimum, double maximum)
        {
            // Each bound lies in [-2π, 2π], so their difference can reach 4π before it wraps.
            if (minimum < -Constants.TwoPi || minimum > Constants.TwoPi)
                throw new ArgumentOutOfRangeException("minimum", CoreLocalization.ClockAnglesBetweenNeg2PiAnd2Pi);
            if (maximum < -Constants.TwoPi || maximum > Constants.TwoPi)
                throw new ArgumentOutOfRangeException("maximum", CoreLocalization.ClockAnglesBetweenNeg2PiAnd2Pi);
            if (minimum >= maximum)
                throw new ArgumentException(CoreLocalization.MinimumClockAngleLessThanMaximum);

            m_minimumClockAngle = minimum;
            // Normalize the maximum angle so that its separation from the minimum is less than 2Pi.
            // Since max > min, the difference is positive, and its remainder modulo 2Pi added to min
            // gives the wrapped maximum.  A full circle separation collapses to zero and is handled below.
            m_maximumClockAngle = minimum + ((maximum - minimum) % Constants.TwoPi);
            // Example: min = -π, max = π gives a difference of 2π, which wraps to 0. The wedge
            // then becomes the full circle 0..2π and the given minimum is dropped. min = -2π, max
            // = π gives 3π, which wraps to π, so max is stored as -π.
            if (m_minimumClockAngle == m_maximumClockAngle)
            {
                m_minimumClockAngle = 0.0;
                m_maximumClockAngle = Constants.TwoPi;
            }
            
            // The wedge must be rebuilt first, because InitializeComplexSolid reads its half angle
            // to decide whether to include it.
            InitializeWedge();
            InitializeComplexSolid();
        }

        /// <summary>
        /// Determines whether the specified point is inside this <see cref="SensorFieldOfView"/> or not.
        /// </summary>
        /// <param name="point">The point to test, in the same coordinate system as the <see cref="Solid"/>.</param>
        /// <returns>
        ///   <c>true</c> if the point is inside the <see cref="SensorFieldOfView"/>; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// Points on the boundary of this <see cref="SensorFieldOfView"/> are considered to be inside.
        /// </remarks>
        public override bool Encloses(Cartesian point)
        {
            return m_complexSolid.Encloses(point);
        }

        /// <summary>
        /// Gets enclosure descriptions, which describe whether certain regions of space are contained within or omitted from this geometric solid.
        /// </summary>
        /// <returns>
        ///   <see cref="EnclosureDescription">Enclosure descriptions</see> describing the regions contained and omitted.
        /// </returns>
        public override EnclosureDescriptionCollection GetEnclosureDescriptions()
        {
            return m_complexSolid.GetEnclosureDescriptions();
        }

        /// <summary>
        /// Gets the projection of this <see cref="SensorFieldOfView"/> onto an ellipsoid.
        /// </summary>
        /// <param name="ellipsoid">The planetary body onto which to project <see cref="SensorFieldOfView"/>.</param>
        /// <param name="ellipsoidToSensorTransformation">The planetary body to sensor transformation, used to transform the geometric
        /// boundary onto the planetary body.</param>
        /// <param name="projectionOptions">Options for the generated <see cref="SensorProjection"/>.</param>
        /// <returns>The projection.</returns>
        public override SensorProjection GetProjection(Ellipsoid ellipsoid, KinematicTransformation ellipsoidToSensorTransformation, SensorProjectionOptions projectionOptions)
        {
            ProjectionWorkingData workingData = new ProjectionWorkingData(this, ellipsoid, ellipsoidToSensorTransformation,
                projectionOptions);
            // Corners are listed in walk order: min clock/outer, max clock/outer, then either the
            // z-axis or max clock/inner followed by min clock/inner. An empty array means no wedge
            // limit.
            UnitCartesian[] corners = Corners();
            int numberOfCorners = corners.Length;

            // Generate the wedge's boundary segments
            BoundaryWorkingData primaryData = new BoundaryWorkingData(workingData);

            // With no corners, the boundary is the outer cone alone, with the inner cone as a
            // second loop.
            if (numberOfCorners == 0)
            {
                // Section 1 - Whole Cone Sensor
                // "whole" - maximum angle cone
                UnitCartesian initialDirection = new UnitCartesian(0.0, OuterHalfAngle);
                // Beyond π/2 the outer cone's loop goes in as a hole, and the inner cone, when
                // present, forms the primary boundary. At or below π/2 the outer cone is primary
                // and the inner cone is the hole.
                if (OuterHalfAngle > Constants.HalfPi)
                {
                    BoundaryWorkingData holeData = new BoundaryWorkingData(workingData);
                    GetOuterConeIntersections(m_outerCone, initialDirection, initialDirection, holeData);
                    primaryData.AddHole(holeData);

                    // "clear" - minimum angle cone
                    if (InnerHalfAngle != 0.0)
                    {
                        initialDirection = new UnitCartesian(0.0, InnerHalfAngle);
                        // "hole" - clear region, is actually just a cap at the minimum angle cone, since navigationally, it is irrelevant
                        GetInnerConeIntersections(m_innerCone, initialDirection, initialDirection, primaryData);
                    }
                }
                else
                {
                    // "whole" - maximum angle cone
                    GetOuterConeIntersections(m_outerCone, initialDirection, initialDirection, primaryData);

                    // "clear" - minimim angle cone
                    if (InnerHalfAngle != 0.0)
                    {
                        initialDirection = new UnitCartesian(0.0, InnerHalfAngle);
                        // "hole" - clear region, is actually just a cap at the minimum angle cone, since navigationally, it is irrelevant
                        BoundaryWorkingData holeData = new BoundaryWorkingData(workingData);
                        GetInnerConeIntersections(m_innerCone, initialDirection, initialDirection, holeData);
                        primaryData.AddHole(holeData);
                    }
                }
            }
            else
            {
                // Section 1 - OuterCone portion 
                // Even if inner is not zero, we still need this boundary
                GetOuterConeIntersections(m_outerCone, corners[0], corners[1], primaryData);

                UnitQuaternion ellipsqoidToSensorAdjustment;

                // Section 2 - Max Clock angle
                UnitCartesian maxOffset = corners[1];
                // Sets up the max clock half-plane for GetPlanarIntersections. This edge runs from
                // corners[1] to corners[2].
                ellipsqoidToSensorAdjustment =
                    new UnitQuaternion(new ElementaryRotation(AxisIndicator.Second, -Constants.HalfPi) *
                                       new ElementaryRotation(AxisIndicator.Third,
                                                              (MaximumClockAngle + Constants.HalfPi)));

                GetPlanarIntersections(ellipsqoidToSensorAdjustment, maxOffset, corners[2], primaryData);

                // A fourth corner exists only when the inner half angle is nonzero. With three
                // corners, the max clock edge already ends at the z-axis and the min clock edge
                // starts there.
                if (numberOfCorners == 4)
                {
                    // Section 3 - InnerCone portion (only if inner != 0)
                    GetInnerConeIntersections(m_innerCone, corners[2], corners[3], primaryData);
                }

                // Section 4 - Min Clock Angle
                // Min Clock angle has to be done last because it has to have the cap at the end of the boundary.  The return trip
                // up the min clock angle column must continue directly from the cap.
                ellipsqoidToSensorAdjustment =
                    new UnitQuaternion(new ElementaryRotation(AxisIndicator.Second, -Constants.HalfPi) *
                                       new ElementaryRotation(AxisIndicator.Third,
                                                              (MinimumClockAngle - Constants.HalfPi)));
                // The last corner is the z-axis when there are three corners, or min clock/inner
                // when there are four. This edge closes the loop back to corners[0].
                UnitCartesian minOffset = corners[corners.Length - 1];
                GetPlanarIntersections(ellipsqoidToSensorAdjustment, minOffset, corners[0], primaryData);

            }
            return ConnectAndCloseCurves(workingData, primaryData);
        }
        #endregion

        #region Initialization

        // Cone stuff
        private readonly InfiniteCone m_innerCone = new InfiniteCone(); // Half Angle value only
        private readonly InfiniteCone m_outerCone = new InfiniteCone(); // Half Angle value only

        // Wedge stuff
        private readonly InfiniteWedge m_wedge = new InfiniteWedge();
        private double m_minimumClockAngle, m_maximumClockAngle;

        // Solid stuff
        private ComplexSolid m_complexSolid;

        /// <summary>
        /// (Re)creates the geometry that describes the Wedge portion of the <see cref="ComplexConic"/>.
        /// </summary>
        private void InitializeWedge()
        {
            // The wedge spans HalfClockAngle on either side of its central clock angle, about +Z.
            m_wedge.HalfAngle = HalfClockAngle;
            double axis = CentralClockAngle;
            m_wedge.Axis = UnitCartesian.UnitZ;
            // A zero central angle uses UnitX directly instead of applying a zero rotation.
            if (axis == 0.0)
                m_wedge.Normal = UnitCartesian.UnitX;
            else
                m_wedge.Normal = UnitCartesian.UnitX.Rotate(new ElementaryRotation(AxisIndicator.Third, -axis));
        }

        /// <summary>
        /// Gets the corners of the wedge.
        /// </summary>
        [CSToJavaLeaveValueTypeArrayContentsUninitialized]
        private UnitCartesian[] Corners()
        {
            // A half angle of exactly π is the full-circle wedge that SetClockAngles produces for
            // a 2π separation. GetProjection treats an empty corner list as a plain cone.
            if (m_wedge.HalfAngle == Constants.Pi) return new UnitCartesian[0];

            // With a zero inner angle, both clock edges meet at the z-axis, so three corners close
            // the outline.
            if (InnerHalfAngle == 0.0) // inner cone is 0 degrees, no need for fourth corner, no need to go on the inside
            {
                return new[]
                           {
                               new UnitCartesian(MinimumClockAngle, OuterHalfAngle), // min clock/max cone
                               new UnitCartesian(MaximumClockAngle, OuterHalfAngle), // max clock/max cone
                               UnitCartesian.UnitZ, // just the z-axis (inner cone = 0)
                           };
            }
            // but if it's not zero then we need to go between the outer and inner inline connecting the 4 corners
            return new[]
                       {
                           new UnitCartesian(MinimumClockAngle, OuterHalfAngle), // min clock/max cone
                           new UnitCartesian(MaximumClockAngle, OuterHalfAngle), // max clock/max cone
                           new UnitCartesian(MaximumClockAngle, InnerHalfAngle), // max clock/min cone
                           new UnitCartesian(MinimumClockAngle, InnerHalfAngle), // min clock/min cone
                       };
        }

        /// <summary>
        /// (Re)creates the geometry that describes the <see cref="InfiniteCone"/> portion of the <see cref="ComplexConic"/>.
        /// </summary>
        private void InitializeComplexSolid()
        {
            // these parts will always be part of the solid, because we're using ComplexSolid to keep from messing up coords
            var solidList = new System.Collections.Generic.List<Solid> ();

            //half angles.  always present
            if (m_innerCone.HalfAngle != 0.0) // don't create a zero ComplementSolid - it throws an exception
                solidList.Add(new ComplementSolid(m_innerCone));
            // An outer half angle of π contains every direction, so that cone adds no limit and is
            // left out.
            if (m_outerCone.HalfAngle != Constants.Pi)
                solidList.Add(m_outerCone);

            // wedge portion.  Always there
            if (m_wedge.HalfAngle != Constants.Pi)      // don't try to create/register useless Wedges.
                solidList.Add(m_wedge);

            // Apply radius last to clip as quickly as possible
            if (RadialLimitSphere.Radius != double.PositiveInfinity)     // check against omitted radial argument
                solidList.Add(RadialLimitSphere);

            // A fresh list and solid are built on every call, so the solid always matches the
            // current cones, wedge and radius.
            m_complexSolid = new ComplexSolid(solidList);
        }

        /// <summary>
        /// Used by GetProjection().  Does it's best to find the correct cone (inner or outer), and gets the correct
        /// boundary segments based on an azElPattern over the desired angles.
        /// </summary>
        /// <param name="cone">The cone to intersect.</param>
        /// <param name="initialDirection">Direction on the edge of the wedge.</param>
        /// <param name="finalDirection">Direction on the edge of the wedge.</param>
        /// <param name="workingData">assume this is a pointer to the primary data</param>
        private void GetOuterConeIntersections(InfiniteCone cone, UnitCartesian initialDirection, UnitCartesian finalDirection, BoundaryWorkingData workingData)
        {
            // The outer cone is intersected in its own frame, so the identity rotation is used.
            GetConeIntersections(cone, UnitQuaternion.Identity, initialDirection, finalDirection, workingData);
        }

        /// <summary>
        /// Used by GetProjection().  Does it's best to find the correct cone (inner or outer), and gets the correct
        /// boundary segments based on an azElPattern over the desired angles.  InnerCone portions of the FOV need to be
        /// done in reverse to keep the same consistent clockwise or denote a hole in the SensorProjection.
        /// </summary>
        /// <param name="cone">The cone to intersect.</param>
        /// <param name="initialDirection">Direction on the edge of the wedge.</param>
        /// <param name="finalDirection">Direction on the edge of the wedge.</param>
        /// <param name="workingData">assume this is a pointer to the primary data</param>
        private void GetInnerConeIntersections(InfiniteCone cone, UnitCartesian initialDirection,
                                               UnitCartesian finalDirection, BoundaryWorkingData workingData)
        {
            // don't get intersections if there is no chance that there is a solid here
            if (cone.HalfAngle == 0.0)
                return;

            // Collect the cone segments separately, sharing the same projection data.
            BoundaryWorkingData holeData = new BoundaryWorkingData(workingData.Projection);
            // Start and end are swapped here. Replaying the result backwards, with each curve
            // reversed, gives a chain that starts at initialDirection and ends at finalDirection.
            GetConeIntersections(cone, UnitQuaternion.Identity, finalDirection, initialDirection, holeData);

            // want to create a new boundary, then move through the old one, 
            // sending the elements to the front of the new one, to iterate in the reverse order as the old one
            BoundarySegment previousSegment = null;
            // Walks holeData backwards until PreviousSegment returns null. Each segment keeps its
            // type while its curve direction is flipped.
            while ((previousSegment = holeData.PreviousSegment(previousSegment)) != null)
            {
                workingData.AddNextSegment(new BoundarySegment
                                                {
                                                    SegmentType = previousSegment.SegmentType,
                                                    Curve = new ReverseCurve(previousSegment.Curve)
                                                });
            }
        }
        #endregion
    }
}
