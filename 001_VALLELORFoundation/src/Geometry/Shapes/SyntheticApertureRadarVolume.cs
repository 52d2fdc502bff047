using System;
using System.Collections.Generic;

using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Geometry.Shapes
{
   /// <summary>
   /// Represents the field of view of a synthetic aperture radar.
   /// </summary>
   public class SyntheticApertureRadarVolume : SensorFieldOfView
   {
      #region Properties
      /// <summary>
      /// Gets a value indicating whether this volume is a single closed curve.
      /// </summary>
      /// <value>Always <see langword="false" />. That's because this SAR volume consists of a boundary
      /// on the the outside of a cone (where the cone is a circle in spatial locations), and then a hole enclosed
      /// by the inner cone. In terms of surfaces, the boundary does not connect to the hole.</value>
      public override bool IsConnected
      {
         get { return false; }
      }

      /// <summary>
      /// Gets the inner half angle.
      /// </summary>
      /// <value>The inner half angle.</value>
      public double InnerHalfAngle
      {
         get { return m_innerCone.HalfAngle; }
      }

      /// <summary>
      /// Gets the outer half angle.
      /// </summary>
      /// <value>The outer half angle.</value>
      public double OuterHalfAngle
      {
         get { return m_outerCone.HalfAngle; }
      }


      /// <summary>
      /// Gets or sets the fore half angle.
      /// </summary>
      /// <value>
      /// The fore half angle.
      /// </value>
      public double ForeHalfAngle
      {
         get { return m_foreCone.HalfAngle; }
         set
         {
            // The fore cone lies along +X (set in the constructor) and is cut away as a
            // complement. A half angle below π/2 keeps it inside the x > 0 half-space. A half
            // angle of exactly 0 drops it from the solid.
            if (value < 0.0 || value >= Constants.HalfPi)
            {
               throw new ArgumentOutOfRangeException("value", CoreLocalization.HalfAngleNonNegativeAndLessThanPiOver2);
            }
            m_foreCone.HalfAngle = value;
            // The new angle is assigned before the rebuild. The solid's member list depends on the
            // current half angle, because a zero angle is left out, so a stale solid would keep
            // the old shape.
            InitializeComplexSolid();
         }
      }


      /// <summary>
      /// Gets or sets the aft half angle.
      /// </summary>
      /// <value>
      /// The aft half angle.
      /// </value>
      public double AftHalfAngle
      {
         get { return m_aftCone.HalfAngle; }
         set
         {
            // Same range and rebuild rule as ForeHalfAngle, for the cone along −X.
            if (value < 0.0 || value >= Constants.HalfPi)
            {
               throw new ArgumentOutOfRangeException("value", CoreLocalization.HalfAngleNonNegativeAndLessThanPiOver2);
            }
            m_aftCone.HalfAngle = value;
            InitializeComplexSolid();
         }
      }
      #endregion // Properties
      
      #region Constructors
      /// <summary>
      /// Initializes a new instance of the <see cref="SyntheticApertureRadarVolume" /> class.
      /// </summary>
      public SyntheticApertureRadarVolume()
         :this(Constants.HalfPi / 2.0, Constants.HalfPi, 0.0, 0.0, double.PositiveInfinity)
      { }

      /// <summary>
      /// Initializes a new instance of the <see cref="SyntheticApertureRadarVolume" /> class.
      /// </summary>
      /// <param name="innerHalfAngle">The SAR volume inner cone half angle.</param>
      /// <param name="outerHalfAngle">The SAR volume outer cone half angle.</param>
      /// <param name="aftHalfAngle">The SAR volume aft cone half angle.</param>
      /// <param name="foreHalfAngle">The SAR volume fore cone half angle.</param>
      public SyntheticApertureRadarVolume(double innerHalfAngle, double outerHalfAngle, double aftHalfAngle, double foreHalfAngle)
         :this(innerHalfAngle, outerHalfAngle, aftHalfAngle, foreHalfAngle, double.PositiveInfinity)
      { }

      /// <summary>
      /// Initializes a new instance of the <see cref="SyntheticApertureRadarVolume" /> class.
      /// </summary>
      /// <param name="innerHalfAngle">The SAR volume inner cone half angle.</param>
      /// <param name="outerHalfAngle">The SAR volume outer cone half angle.</param>
      /// <param name="aftHalfAngle">The SAR volume aft cone half angle.</param>
      /// <param name="foreHalfAngle">The SAR volume fore cone half angle.</param>
      /// <param name="radius">
      /// The SAR volume radius.</param>
      /// <remarks>If radius is set to <see cref="double.PositiveInfinity" /> (the default), then the outer half angle default value
      /// of HalfPi does not constrain the spatial extent of the volume.</remarks>
      public SyntheticApertureRadarVolume(double innerHalfAngle, double outerHalfAngle, double aftHalfAngle, double foreHalfAngle, double radius)
      {
         // The fore and aft cones point along +X and −X. The inner and outer cones keep
         // InfiniteCone's default +Z axis.
         m_foreCone.Axis = UnitCartesian.UnitX;
         m_aftCone.Axis = UnitCartesian.UnitX.Invert();

         InitializeComplexSolid();         
         // Inner and outer are set together because the inner < outer rule can't be checked one
         // angle at a time. Invalid values throw here, so construction fails.
         SetInnerOuterHalfAngles(innerHalfAngle, outerHalfAngle);
         // The setters validate, so fore or aft angles outside [0, π/2) make the constructor throw
         // ArgumentOutOfRangeException.
         AftHalfAngle = aftHalfAngle;
         ForeHalfAngle = foreHalfAngle;
         // Set last, once every cone angle is in place. A change of radius reaches
         // OnRadiusChanged, which rebuilds the solid.
         Radius = radius;
      }
      #endregion

      /// <summary>
      /// Called when <see cref="SensorFieldOfView.Radius">Radius</see> changes.
      /// </summary>
      /// <remarks>This is an override point that derived classes may use to receive notifications of changes.</remarks>
      protected override void OnRadiusChanged()
      {
         // The radial limit sphere is part of the solid only while the radius is finite, so the
         // solid must be rebuilt.
         InitializeComplexSolid();
      }

      #region Methods
      /// <summary>
      /// Sets the SAR volume inner cone half angle and outer cone half angle.
      /// </summary>
      /// <param name="inner">The SAR volume inner cone half angle.</param>
      /// <param name="outer">The SAR volume outer cone half angle.</param>
      public void SetInnerOuterHalfAngles(double inner, double outer)
      {
         // Both angles lie in [0, π]. An inner angle of 0 drops the inner exclusion, and an outer
         // angle of π drops the outer bound (see InitializeComplexSolid).
         if (inner < 0.0 || inner > Math.PI)
         {
            throw new ArgumentOutOfRangeException("inner", CoreLocalization.HalfAnglesBetweenZeroAndPi);
         }
         if (outer < 0.0 || outer > Math.PI)
         {
            throw new ArgumentOutOfRangeException("outer", CoreLocalization.HalfAnglesBetweenZeroAndPi);
         }

         // The check is strict because equal angles leave no directions between the two cones.
         // Example: inner π/4 with outer π/4 throws; inner π/4 with outer π/2 is the default pair.
         if (inner >= outer)
         {
            throw new ArgumentException(CoreLocalization.InnerHalfAngleMustBeLessThanOuter);
         }


         // Assigned only after every check passes, so a rejected pair leaves the previous angles
         // and solid in place.
         m_innerCone.HalfAngle = inner;         
         m_outerCone.HalfAngle = outer;
         InitializeComplexSolid();
      }


      /// <summary>
      /// Determines whether a point is enclosed in the solid.
      /// </summary>
      /// <param name="point">The point in question.</param>
      /// <returns>
      ///    <b>True</b> if the point is enclosed in the surface; otherwise <b>false</b>.
      /// </returns>
      public override bool Encloses(Cartesian point)
      {
         // The combined solid is rebuilt on every angle and radius change, so this reflects the
         // current settings.
         return m_complexSolid.Encloses(point);
      }


      /// <summary>
      /// Returns descriptions of the functions containing the enclosure values.
      /// </summary>
      /// <returns>A collection of descriptions.</returns>
      public override EnclosureDescriptionCollection GetEnclosureDescriptions()
      {
         return m_complexSolid.GetEnclosureDescriptions();
      }

      /// <summary>
      /// Gets the projection based on the ellipsoid.
      /// </summary>
      /// <param name="ellipsoid">The ellipsoid to consider.</param>
      /// <param name="ellipsoidToSensorTransformation">The transformation between
      /// the center of the ellipsoid and the sensor.</param>
      /// <param name="projectionOptions">Options for customizing the projection result.</param>
      /// <returns>
      /// The projection made up of the connected and closed boundary curves.
      /// </returns>
      public override SensorProjection GetProjection(Ellipsoid ellipsoid,
         KinematicTransformation ellipsoidToSensorTransformation, SensorProjectionOptions projectionOptions)
      {
         ProjectionWorkingData workingData = new ProjectionWorkingData(this, ellipsoid,
            ellipsoidToSensorTransformation, projectionOptions);

         // Set up the cones that compose the shape.
         InfiniteCone outerCone = new InfiniteCone() { HalfAngle = OuterHalfAngle };
         // All four cones keep the default +Z axis. The fore and aft cones are placed through the
         // quaternions below, not through Axis.
         InfiniteCone innerCone = new InfiniteCone() { HalfAngle = InnerHalfAngle };
         InfiniteCone foreCone = new InfiniteCone() { HalfAngle = ForeHalfAngle };
         InfiniteCone aftCone = new InfiniteCone() { HalfAngle = AftHalfAngle };

         // Set up the transformations between the corresponding cones used to compute the curve segments.
         UnitQuaternion aftConeToOuterCone = new UnitQuaternion(new ElementaryRotation(AxisIndicator.Second, -Constants.HalfPi));
         // The signs are opposite because the fore and aft cones sit at opposite ends of the X
         // axis.
         UnitQuaternion foreConeToOuterCone = new UnitQuaternion(new ElementaryRotation(AxisIndicator.Second, Constants.HalfPi));

         // Find the intersection angles on the outer cone of the fore cone.
         double foreOuterAngle = ComputeConeIntersectionDirections(OuterHalfAngle, ForeHalfAngle);
         // NaN from ComputeConeIntersectionDirections means the two cones don't cross. These four
         // flags choose which boundary layout is built.
         bool foreOuterIntersection = !double.IsNaN(foreOuterAngle);
         // Find the intersection angles of the inner cone and the fore cone.
         double foreInnerAngle = ComputeConeIntersectionDirections(InnerHalfAngle, ForeHalfAngle);
         bool foreInnerIntersection = !double.IsNaN(foreInnerAngle);

         // Find the intersection angles on the outer cone of the aft cone.
         double aftOuterAngle = ComputeConeIntersectionDirections(OuterHalfAngle, AftHalfAngle);
         bool aftOuterIntersection = !double.IsNaN(aftOuterAngle);
         // Find the intersection angles of the inner cone and the aft cone.
         double aftInnerAngle = ComputeConeIntersectionDirections(InnerHalfAngle, AftHalfAngle);
         bool aftInnerIntersection = !double.IsNaN(aftInnerAngle);

         // Both side cones reach the inner and outer cones, so the projection is built as two separate closed
         // loops, fore and aft. Each loop has an outer, aft, inner and fore segment.
         if (foreInnerIntersection && aftInnerIntersection && foreOuterIntersection && aftOuterIntersection)
         {
            // Compute the points on the outer cone that intersect the fore and aft inner cones.
            UnitCartesian nearForeIntersection = new UnitCartesian(foreOuterAngle, this.OuterHalfAngle);
            // Aft points are measured from π because the aft cone is opposite the fore cone. Near
            // and far points use +angle and −angle of the same crossing.
            UnitCartesian nearAftIntersection = new UnitCartesian(Math.PI - aftOuterAngle, this.OuterHalfAngle);

            UnitCartesian farAftIntersection = new UnitCartesian(Math.PI + aftOuterAngle, this.OuterHalfAngle);
            UnitCartesian farForeIntersection = new UnitCartesian(-foreOuterAngle, this.OuterHalfAngle);

            // Compute the points on the inner cone that intersect the fore and aft inner cones.
            UnitCartesian innerAftIntersection = new UnitCartesian(foreInnerAngle, this.InnerHalfAngle);
            UnitCartesian nearInnerQuadrantIntersection = new UnitCartesian(Math.PI - aftInnerAngle, this.InnerHalfAngle);

            UnitCartesian farInnerQuadrantIntersection = new UnitCartesian(Math.PI + aftInnerAngle, this.InnerHalfAngle);
            UnitCartesian innerForeIntersection = new UnitCartesian(-foreInnerAngle, this.InnerHalfAngle);

            // Each call starts where the previous one ended (nearFore → nearAft →
            // nearInnerQuadrant → innerAft → nearFore), so the loop closes. Keep that chain intact
            // when editing.
            BoundaryWorkingData fore = new BoundaryWorkingData(workingData);
            {
               // Compute the curve segments of the fore projection.
               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity,
                  nearForeIntersection, nearAftIntersection, fore);
               // Endpoints on the aft and fore cones are rotated by the same quaternion that is
               // passed as toCone. Inner and outer segments use the identity and unrotated points.
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  nearAftIntersection.Rotate(aftConeToOuterCone), nearInnerQuadrantIntersection.Rotate(aftConeToOuterCone), fore);
               GetReversedConeIntersections(innerCone, UnitQuaternion.Identity,
                  nearInnerQuadrantIntersection, innerAftIntersection, fore);
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  innerAftIntersection.Rotate(foreConeToOuterCone), nearForeIntersection.Rotate(foreConeToOuterCone), fore);
            }

            // Mirror loop built from the far points: farAft → farFore → innerFore →
            // farInnerQuadrant → farAft.
            BoundaryWorkingData aft = new BoundaryWorkingData(workingData);
            {
               // Add curve segments going along the outer cone.
               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity,
                  farAftIntersection, farForeIntersection, aft);
               // Curve segments reversed, because of fore-aft switch.
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  farForeIntersection.Rotate(foreConeToOuterCone), innerForeIntersection.Rotate(foreConeToOuterCone), aft);
               GetReversedConeIntersections(innerCone, UnitQuaternion.Identity,
                  innerForeIntersection, farInnerQuadrantIntersection, aft);
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  farInnerQuadrantIntersection.Rotate(aftConeToOuterCone), farAftIntersection.Rotate(aftConeToOuterCone), aft);
            }

            // The fore and aft loops share no segment, so they go in as two boundaries.
            return ConnectAndCloseCurves(workingData, new BoundaryWorkingData[] { fore, aft });
         }
         else if (foreInnerIntersection && aftInnerIntersection)
         {
            // Both side cones reach the inner cone but at least one misses the outer cone, so the
            // outer arc passes around that side cone. Outer angles are used only where defined.
            UnitCartesian innerAftIntersection = new UnitCartesian(foreInnerAngle, this.InnerHalfAngle);
            UnitCartesian innerForeIntersection = new UnitCartesian(-foreInnerAngle, this.InnerHalfAngle);
            UnitCartesian nearInnerQuadrantIntersection = new UnitCartesian(Math.PI - aftInnerAngle, this.InnerHalfAngle);
            UnitCartesian farInnerQuadrantIntersection = new UnitCartesian(Math.PI + aftInnerAngle, this.InnerHalfAngle);

            BoundaryWorkingData surface = new BoundaryWorkingData(workingData);
            if (aftOuterIntersection)
            {
               // Chain: farAft → nearAft → nearInnerQuadrant → innerAft → innerFore →
               // farInnerQuadrant → farAft.
               UnitCartesian nearAftIntersection = new UnitCartesian(Math.PI - aftOuterAngle, this.OuterHalfAngle);
               UnitCartesian farAftIntersection = new UnitCartesian(Math.PI + aftOuterAngle, this.OuterHalfAngle);

               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, farAftIntersection, nearAftIntersection, surface);
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  nearAftIntersection.Rotate(aftConeToOuterCone), nearInnerQuadrantIntersection.Rotate(aftConeToOuterCone), surface);
               GetReversedConeIntersections(innerCone, UnitQuaternion.Identity,
                  nearInnerQuadrantIntersection, innerAftIntersection, surface);
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  innerAftIntersection.Rotate(foreConeToOuterCone), innerForeIntersection.Rotate(foreConeToOuterCone), surface);
               GetReversedConeIntersections(innerCone, UnitQuaternion.Identity,
                  innerForeIntersection, farInnerQuadrantIntersection, surface);
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  farInnerQuadrantIntersection.Rotate(aftConeToOuterCone), farAftIntersection.Rotate(aftConeToOuterCone), surface);
            }
            else if (foreOuterIntersection)
            {
               // Chain: nearFore → farFore → innerFore → farInnerQuadrant → nearInnerQuadrant →
               // innerAft → nearFore.
               UnitCartesian nearForeIntersection = new UnitCartesian(foreOuterAngle, this.OuterHalfAngle);
               UnitCartesian farForeIntersection = new UnitCartesian(-foreOuterAngle, this.OuterHalfAngle);

               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, nearForeIntersection, farForeIntersection, surface);
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  farForeIntersection.Rotate(foreConeToOuterCone), innerForeIntersection.Rotate(foreConeToOuterCone), surface);
               GetReversedConeIntersections(innerCone, UnitQuaternion.Identity,
                  innerForeIntersection, farInnerQuadrantIntersection, surface);
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  farInnerQuadrantIntersection.Rotate(aftConeToOuterCone), nearInnerQuadrantIntersection.Rotate(aftConeToOuterCone), surface);
               GetReversedConeIntersections(innerCone, UnitQuaternion.Identity,
                  nearInnerQuadrantIntersection, innerAftIntersection, surface);
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  innerAftIntersection.Rotate(foreConeToOuterCone), nearForeIntersection.Rotate(foreConeToOuterCone), surface);
            }
            else
            {
               // Neither side cone touches the outer cone: the outer loop closes on itself and the
               // inner, fore and aft cones form one hole.
               UnitCartesian outerIntersection = new UnitCartesian(0.0, this.OuterHalfAngle);
               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, outerIntersection, outerIntersection, surface);

               BoundaryWorkingData boundary = new BoundaryWorkingData(workingData);
               GetReversedConeIntersections(innerCone, UnitQuaternion.Identity,
                  nearInnerQuadrantIntersection, innerAftIntersection, boundary);
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  innerAftIntersection.Rotate(foreConeToOuterCone), innerForeIntersection.Rotate(foreConeToOuterCone), boundary);
               GetReversedConeIntersections(innerCone, UnitQuaternion.Identity,
                  innerForeIntersection, farInnerQuadrantIntersection, boundary);
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  farInnerQuadrantIntersection.Rotate(aftConeToOuterCone), nearInnerQuadrantIntersection.Rotate(aftConeToOuterCone), boundary);
               surface.AddHole(boundary);
            }

            return ConnectAndCloseCurves(workingData, new BoundaryWorkingData[] { surface });
         }
         else if (foreInnerIntersection && foreOuterIntersection)
         {
            // Only the fore cone reaches the inner cone, and it reaches the outer cone too, so a
            // single loop is built. The aft cone can at most notch the outer arc.
            BoundaryWorkingData fore = new BoundaryWorkingData(workingData);

            // The aft cone cuts the outer cone, splitting the outer arc into nearFore → nearAft
            // and farAft → farFore with an aft segment between them. The chain closes back at
            // nearFore.
            if (aftOuterIntersection)
            {
               // Compute the points on the outer cone that intersect the fore and aft inner cones.
               UnitCartesian nearForeIntersection = new UnitCartesian(foreOuterAngle, this.OuterHalfAngle);
               UnitCartesian nearAftIntersection = new UnitCartesian(Math.PI - aftOuterAngle, this.OuterHalfAngle);

               UnitCartesian farAftIntersection = new UnitCartesian(Math.PI + aftOuterAngle, this.OuterHalfAngle);
               UnitCartesian farForeIntersection = new UnitCartesian(-foreOuterAngle, this.OuterHalfAngle);

               UnitCartesian innerAftIntersection = new UnitCartesian(foreInnerAngle, this.InnerHalfAngle);
               UnitCartesian innerForeIntersection = new UnitCartesian(-foreInnerAngle, this.InnerHalfAngle);

               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, nearForeIntersection, nearAftIntersection, fore);
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  nearAftIntersection.Rotate(aftConeToOuterCone), farAftIntersection.Rotate(aftConeToOuterCone), fore);

               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, farAftIntersection, farForeIntersection, fore);
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  farForeIntersection.Rotate(foreConeToOuterCone), innerForeIntersection.Rotate(foreConeToOuterCone), fore);
               GetReversedConeIntersections(innerCone, UnitQuaternion.Identity,
                  innerForeIntersection, innerAftIntersection, fore);
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  innerAftIntersection.Rotate(foreConeToOuterCone), nearForeIntersection.Rotate(foreConeToOuterCone), fore);
            }
            else
            {
               // The aft cone misses the outer cone, so one outer arc runs from nearFore to
               // farFore. aftOuterAngle, which is NaN here, is not used.
               UnitCartesian nearForeIntersection = new UnitCartesian(foreOuterAngle, this.OuterHalfAngle);
               UnitCartesian farForeIntersection = new UnitCartesian(-foreOuterAngle, this.OuterHalfAngle);

               UnitCartesian innerAftIntersection = new UnitCartesian(foreInnerAngle, this.InnerHalfAngle);
               UnitCartesian innerForeIntersection = new UnitCartesian(-foreInnerAngle, this.InnerHalfAngle);

               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, nearForeIntersection, farForeIntersection, fore);
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  farForeIntersection.Rotate(foreConeToOuterCone), innerForeIntersection.Rotate(foreConeToOuterCone), fore);
               GetReversedConeIntersections(innerCone, UnitQuaternion.Identity,
                  innerForeIntersection, innerAftIntersection, fore);
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  innerAftIntersection.Rotate(foreConeToOuterCone), nearForeIntersection.Rotate(foreConeToOuterCone), fore);
            }

            return ConnectAndCloseCurves(workingData, new BoundaryWorkingData[] { fore });
         }
         else if (aftInnerIntersection && aftOuterIntersection)
         {
            // Mirror of the fore-only case: only the aft cone reaches the inner cone, and the
            // outer cone too, giving one loop.
            BoundaryWorkingData aft = new BoundaryWorkingData(workingData);

            // Chain: farAft → farFore → nearFore → nearAft → nearInnerQuadrant → farInnerQuadrant
            // → farAft. Each segment starts at the previous one's end.
            if (foreOuterIntersection)
            {
               UnitCartesian nearForeIntersection = new UnitCartesian(foreOuterAngle, this.OuterHalfAngle);
               UnitCartesian nearAftIntersection = new UnitCartesian(Math.PI - aftOuterAngle, this.OuterHalfAngle);

               UnitCartesian farAftIntersection = new UnitCartesian(Math.PI + aftOuterAngle, this.OuterHalfAngle);
               UnitCartesian farForeIntersection = new UnitCartesian(-foreOuterAngle, this.OuterHalfAngle);

               UnitCartesian nearInnerQuadrantIntersection = new UnitCartesian(Math.PI - aftInnerAngle, this.InnerHalfAngle);
               UnitCartesian farInnerQuadrantIntersection = new UnitCartesian(Math.PI + aftInnerAngle, this.InnerHalfAngle);

               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, farAftIntersection, farForeIntersection, aft);
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  farForeIntersection.Rotate(foreConeToOuterCone), nearForeIntersection.Rotate(foreConeToOuterCone), aft);
               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, nearForeIntersection, nearAftIntersection, aft);
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  nearAftIntersection.Rotate(aftConeToOuterCone), nearInnerQuadrantIntersection.Rotate(aftConeToOuterCone), aft);
               GetReversedConeIntersections(innerCone, UnitQuaternion.Identity,
                  nearInnerQuadrantIntersection, farInnerQuadrantIntersection, aft);
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  farInnerQuadrantIntersection.Rotate(aftConeToOuterCone), farAftIntersection.Rotate(aftConeToOuterCone), aft);
            }
            else
            {
               // The fore cone misses the outer cone. The outer arc runs far-to-near on the aft
               // side, and foreOuterAngle, which is NaN here, is not used.
               UnitCartesian nearAftIntersection = new UnitCartesian(Math.PI - aftOuterAngle, this.OuterHalfAngle);
               UnitCartesian farAftIntersection = new UnitCartesian(Math.PI + aftOuterAngle, this.OuterHalfAngle);

               UnitCartesian nearInnerQuadrantIntersection = new UnitCartesian(Math.PI - aftInnerAngle, this.InnerHalfAngle);
               UnitCartesian farInnerQuadrantIntersection = new UnitCartesian(Math.PI + aftInnerAngle, this.InnerHalfAngle);

               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, farAftIntersection, nearAftIntersection, aft);
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  nearAftIntersection.Rotate(aftConeToOuterCone), nearInnerQuadrantIntersection.Rotate(aftConeToOuterCone), aft);
               GetReversedConeIntersections(innerCone, UnitQuaternion.Identity,
                  nearInnerQuadrantIntersection, farInnerQuadrantIntersection, aft);
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  farInnerQuadrantIntersection.Rotate(aftConeToOuterCone), farAftIntersection.Rotate(aftConeToOuterCone), aft);
            }

            return ConnectAndCloseCurves(workingData, new BoundaryWorkingData[] { aft });
         }
         else
         {
            // Neither side cone reaches the inner cone, or the one that does lies inside the outer
            // cone. The outer boundary is therefore one loop, and a nonzero inner cone, with that
            // side cone, becomes a hole inside it.
            BoundaryWorkingData surface = new BoundaryWorkingData(workingData);
            // Chain: nearFore → nearAft → farAft → farFore → nearFore.
            if (foreOuterIntersection && aftOuterIntersection)
            {
               // Compute the points on the outer cone that intersect the fore and aft inner cones.
               UnitCartesian nearForeIntersection = new UnitCartesian(foreOuterAngle, this.OuterHalfAngle);
               UnitCartesian nearAftIntersection = new UnitCartesian(Math.PI - aftOuterAngle, this.OuterHalfAngle);

               UnitCartesian farAftIntersection = new UnitCartesian(Math.PI + aftOuterAngle, this.OuterHalfAngle);
               UnitCartesian farForeIntersection = new UnitCartesian(-foreOuterAngle, this.OuterHalfAngle);

               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, nearForeIntersection, nearAftIntersection, surface);
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  nearAftIntersection.Rotate(aftConeToOuterCone), farAftIntersection.Rotate(aftConeToOuterCone), surface);
               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, farAftIntersection, farForeIntersection, surface);
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  farForeIntersection.Rotate(foreConeToOuterCone), nearForeIntersection.Rotate(foreConeToOuterCone), surface);
            }
            else if (foreOuterIntersection)
            {
               UnitCartesian nearForeIntersection = new UnitCartesian(foreOuterAngle, this.OuterHalfAngle);
               UnitCartesian farForeIntersection = new UnitCartesian(-foreOuterAngle, this.OuterHalfAngle);

               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, nearForeIntersection, farForeIntersection, surface);
               GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                  farForeIntersection.Rotate(foreConeToOuterCone), nearForeIntersection.Rotate(foreConeToOuterCone), surface);
            }
            else if (aftOuterIntersection)
            {
               // Compute the points on the outer cone that intersect the aft cone.
               UnitCartesian nearAftIntersection = new UnitCartesian(Math.PI - aftOuterAngle, this.OuterHalfAngle);
               UnitCartesian farAftIntersection = new UnitCartesian(Math.PI + aftOuterAngle, this.OuterHalfAngle);

               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, farAftIntersection, nearAftIntersection, surface);
               GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                  nearAftIntersection.Rotate(aftConeToOuterCone), farAftIntersection.Rotate(aftConeToOuterCone), surface);
            }
            else
            {
               // No side cone touches the outer cone, so start and end are the same point and the
               // outer loop closes on itself.
               UnitCartesian outerIntersection = new UnitCartesian(0.0, this.OuterHalfAngle);
               GetOuterConeIntersections(outerCone, UnitQuaternion.Identity, outerIntersection, outerIntersection, surface);
            }
            // A zero inner half angle gives no hole, matching InitializeComplexSolid, which leaves
            // the inner cone out at zero.
            if (innerCone.HalfAngle > 0)
            {
               BoundaryWorkingData boundary = new BoundaryWorkingData(workingData);
               if (foreInnerIntersection)
               {
                  // The hole runs out along the fore cone and back along the inner cone.
                  UnitCartesian innerAftIntersection = new UnitCartesian(foreInnerAngle, this.InnerHalfAngle);
                  UnitCartesian innerForeIntersection = new UnitCartesian(-foreInnerAngle, this.InnerHalfAngle);
                  GetReversedConeIntersections(foreCone, foreConeToOuterCone,
                     innerAftIntersection.Rotate(foreConeToOuterCone), innerForeIntersection.Rotate(foreConeToOuterCone), boundary);
                  GetReversedConeIntersections(innerCone, UnitQuaternion.Identity, innerForeIntersection, innerAftIntersection, boundary);
               }
               else if (aftInnerIntersection)
               {
                  // The hole runs along the inner cone and back out along the aft cone.
                  UnitCartesian nearInnerQuadrantIntersection = new UnitCartesian(Math.PI - aftInnerAngle, this.InnerHalfAngle);
                  UnitCartesian farInnerQuadrantIntersection = new UnitCartesian(Math.PI + aftInnerAngle, this.InnerHalfAngle);
                  GetReversedConeIntersections(innerCone, UnitQuaternion.Identity, nearInnerQuadrantIntersection, farInnerQuadrantIntersection, boundary);
                  GetReversedConeIntersections(aftCone, aftConeToOuterCone,
                     farInnerQuadrantIntersection.Rotate(aftConeToOuterCone), nearInnerQuadrantIntersection.Rotate(aftConeToOuterCone), boundary);
               }
               else
               {
                  UnitCartesian innerIntersection = new UnitCartesian(0.0, this.InnerHalfAngle);
                  GetReversedConeIntersections(innerCone, UnitQuaternion.Identity, innerIntersection, innerIntersection, boundary);
               }
               // Added as a hole, not a separate boundary, because the inner curve never joins the
               // outer one. This is why IsConnected returns false.
               surface.AddHole(boundary);
            }

            return ConnectAndCloseCurves(workingData, new BoundaryWorkingData[] { surface });
         }
      }
      #endregion // Methods

      #region Private Helper Members
      /// <summary>
      /// Creates a solid as the combination of the radial limit sphere, the inner cone, the outer cone,
      /// and the fore and aft cones.
      /// </summary>
      private void InitializeComplexSolid()
      {
         // Members with a neutral value add no constraint and are left out: an inner or side angle
         // of 0, an outer angle of π, or an infinite radius. The comparisons are exact, so a value
         // merely close to these limits is still included.
         var solids = new List<Solid>();
         if (m_innerCone.HalfAngle!=0.0)
         {
            // The inner, fore and aft cones cut away their interiors, hence ComplementSolid. The
            // outer cone and the radial sphere are used as they are.
            solids.Add(new ComplementSolid(m_innerCone));
         }
         if (m_outerCone.HalfAngle!=Math.PI)
         {
            solids.Add(m_outerCone);
         }
         if (m_foreCone.HalfAngle != 0.0)
         {
            solids.Add(new ComplementSolid(m_foreCone));
         }
         if (m_aftCone.HalfAngle != 0.0)
         {
            solids.Add(new ComplementSolid(m_aftCone));
         }
         if (RadialLimitSphere.Radius != double.PositiveInfinity)
         {
            solids.Add(RadialLimitSphere);
         }
         m_complexSolid = new ComplexSolid(solids);
      }


      /// <summary>
      /// Gets the inclusion cone intersections.
      /// </summary>
      /// <param name="inclusionConeHalfAngle">The half angle of the include cone.</param>
      /// <param name="exclusionConeHalfAngle">The half angle of the excluded cone.</param>
      /// <returns>A not-a-number if there is no intersection (due to the exclusion cone containing the
      /// entire inclusion cone); otherwise, a finite value indicating the angle from the x-axis in the z-plane
      /// of both cones.</returns>
      private static double ComputeConeIntersectionDirections(double inclusionConeHalfAngle, double exclusionConeHalfAngle)
      {
         // If there is an intersection (the exclusion cone does not contain the entire inclusion cone)
         // then generate the angles for the boundary. Assume the z-axis of both cones is aligned.
         // The curve intersects at y=0, x=pos or neg.
         // cos(A) = sqrt(x^2 + z^2/x^2 + y^2 + z^2)
         // where z is 1.0 if each of the cones has axis on the z-axis.
         double inclusionTangent = Math.Tan(inclusionConeHalfAngle);
         double exclusionTangent = Math.Tan(exclusionConeHalfAngle);

         // Example: inclusion π/4 (tan 1) and exclusion π/3 (tan √3) give xSquared = 1·3 − 1 = 2,
         // x ≈ 1.414, ySquared = 2, and a result of atan2(1.414, 1.414) = π/4. Two angles of π/4
         // give xSquared = 0 and a result of 0, where the cones just touch.
         double xSquared = inclusionTangent * inclusionTangent * exclusionTangent * exclusionTangent - 1.0;
         double x = Math.Sqrt(xSquared);
         // Math.Sqrt of a negative number returns NaN, which reports a fully covered inclusion
         // cone. An exclusion angle of 0 makes xSquared = −1 and always ends here.
         if( double.IsNaN( x ) )
         {
            return double.NaN;
         }
         // The tangents appear only squared, so a half angle above π/2 gives the same result as
         // its supplement.
         double ySquared = 1.0 + inclusionTangent * inclusionTangent;
         return Math.Atan2(x, Math.Sqrt(ySquared));
      }


      /// <summary>
      /// Gets the outer cone intersections.
      /// </summary>
      /// <param name="cone">The cone to intersect along.</param>
      /// <param name="toCone">The transformation to the specified cone,
      /// from the cone whose axis is aligned with the z-axis.</param>
      /// <param name="initialDirection">The initial direction to process from, in the local-to-cone
      /// coordinate system.</param>
      /// <param name="finalDirection">The final direction to process to, in the local-to-cone
      /// coordinate system.</param>
      /// <param name="workingData">The working data.</param>
      private static void GetOuterConeIntersections(InfiniteCone cone, UnitQuaternion toCone, UnitCartesian initialDirection,
         UnitCartesian finalDirection, BoundaryWorkingData workingData)
      {
         // Passes the endpoints through in the given order, unlike GetReversedConeIntersections.
         SensorFieldOfView.GetConeIntersections(cone, toCone, initialDirection, finalDirection, workingData);
      }

      
      /// <summary>
      /// Gets the cone intersections with the looping direction reversed.
      /// </summary>
      /// <param name="cone">The cone to intersect along.</param>
      /// <param name="toCone">The transformation to the specified cone,
      /// from the cone whose axis is aligned with the z-axis.</param>
      /// <param name="initialDirection">The initial direction to process from, in the local-to-sensor
      /// coordinate system.</param>
      /// <param name="finalDirection">The final direction to process to, in the local-to-sensor
      /// coordinate system.</param>
      /// <param name="workingData">The working data. Note that looping direction gets reversed.</param>
      private static void GetReversedConeIntersections(InfiniteCone cone, UnitQuaternion toCone, UnitCartesian initialDirection,
         UnitCartesian finalDirection, BoundaryWorkingData workingData)
      {
         // We will have to perform a reverse operation when appending these segments because
         // the GetOuterConeIntersections method will not produce the correct loop direction.
         BoundaryWorkingData reverse = new BoundaryWorkingData(workingData.Projection);
         // Endpoints are swapped and the segments go into a separate buffer that shares only the
         // projection. Nothing reaches workingData until the segments have been reversed.
         SensorFieldOfView.GetConeIntersections(cone, toCone, finalDirection, initialDirection, reverse);

         // Go through all of the boundary curves and reverse them.
         BoundarySegment segment = null;
         // Walks the buffer back to front and wraps each curve in ReverseCurve. The appended run
         // therefore starts at initialDirection and ends at finalDirection.
         while ((segment = reverse.PreviousSegment(segment)) != null)
         {
            // SegmentType is carried over unchanged; only the curve is reversed.
            BoundarySegment newSegment = new BoundarySegment()
            {
               SegmentType = segment.SegmentType,
               Curve = new ReverseCurve(segment.Curve)
            };
            workingData.AddNextSegment(newSegment);
         }
      }
      #endregion

      #region Fields
      private ComplexSolid m_complexSolid;
      /// <summary>
      /// Each cone starts with a half angle of π/2 about +Z. The constructor re-points the fore and
      /// aft cones and sets every angle.
      /// </summary>
      private readonly InfiniteCone m_innerCone = new InfiniteCone();
      private readonly InfiniteCone m_outerCone = new InfiniteCone();
      private readonly InfiniteCone m_foreCone = new InfiniteCone();
      private readonly InfiniteCone m_aftCone = new InfiniteCone();
      #endregion
   }

   /// <summary>
   /// An infinite cone numeric surface.
   /// </summary>
   internal class InfiniteCone : PrimitiveSolid
   {
      #region Properties
      /// <summary>
      /// Gets the underlying <see cref="InfiniteConeSurface">InfiniteConeSurface</see> object
      /// that can be queried for intersections.
      /// </summary>
      internal InfiniteConeSurface Surface
      {
         get { return m_surface; }
      }

      /// <summary>
      /// Gets or sets the half angle.
      /// </summary>
      /// <value>The half angle.</value>
      public double HalfAngle
      {
         get { return m_halfAngle; }
         // No range check here. SyntheticApertureRadarVolume validates its angles before assigning
         // them.
         set { m_halfAngle = value; }
      }


      /// <summary>
      /// Gets or sets the axis.
      /// </summary>
      /// <value>The axis.</value>
      public UnitCartesian Axis
      {
         get { return m_axis; }
         set { m_axis = value; }
      }
      #endregion

      #region Construction
      /// <summary>
      /// Initializes a new instance of the <see cref="InfiniteCone" /> class.
      /// </summary>
      public InfiniteCone()
      {
         // The axis and half angle keep their field defaults, +Z and π/2.
         m_surface = new InfiniteConeSurface(this);
      }


      /// <summary>
      /// Initializes a new instance of the <see cref="InfiniteCone" /> class.
      /// </summary>
      /// <param name="halfAngle">The half angle.</param>
      public InfiniteCone(double halfAngle)
      {
         m_halfAngle = halfAngle;
         m_axis = UnitCartesian.UnitZ;
         m_surface = new InfiniteConeSurface(this);
      }
      #endregion

      #region ImplicitDefinition
      /// <summary>
      /// Function determining position relative to the surface.
      /// </summary>
      /// <param name="point">The point in question.</param>
      /// <returns>An enclosure result.</returns>
      public override double Enclosure(Cartesian point)
      {
         // Returns half angle minus the angle between the point and the axis, in radians: positive
         // inside, 0 on the surface, negative outside. Example: axis +Z, half angle π/4, point (1,
         // 0, 1) gives π/4 − π/4 = 0, and point (0, 0, 1) gives π/4. The origin divides 0 by 0 and
         // yields NaN. m_axis is treated as unit length.
         double dot = point.Dot(m_axis);
         double magSquared = point.MagnitudeSquared;
         double angle = m_halfAngle - Math.Acos(dot / Math.Sqrt(magSquared));
         return angle;
      }


      /// <summary>
      /// Returns descriptions of the functions containing the enclosure values.
      /// </summary>
      /// <returns>A collection of descriptions.</returns>
      public override EnclosureDescriptionCollection GetEnclosureDescriptions()
      {
         return new EnclosureDescriptionCollection()
         {
            new EnclosureDescription(
               new RealValuedScalarFunction<Cartesian>(Enclosure), EnclosureFunctionType.ConeAngle)
         };
      }
      #endregion

      #region Members
      private InfiniteConeSurface m_surface;
      private UnitCartesian m_axis = UnitCartesian.UnitZ;
      private double m_halfAngle = Constants.HalfPi;
      #endregion
   }

   /// <summary>
   /// A collection of enclosure descriptions.
   /// </summary>
   public class EnclosureDescriptionCollection : System.Collections.ObjectModel.Collection<EnclosureDescription>
   {
      /// <summary>
      /// Adds all of the elements of <paramref name="collection"/>.
      /// </summary>
      /// <param name="collection">The collection of elements to add.</param>
      public void AddRange(System.Collections.Generic.IEnumerable<EnclosureDescription> collection)
      {
         // A null collection throws in the foreach. Duplicates are added again, and order is kept.
         foreach (EnclosureDescription description in collection)
         {
            Add(description);
         }
      }
   }
}
