using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Geometry.Shapes.CustomPattern;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// A sensor pattern defined by a collection of directions relative to the
    /// sensor's reference frame and a radius.
    /// </summary>
    public class CustomSensorPattern
        : SensorFieldOfView
    {
        /// <summary>
        /// The list is held by reference, because the constructor and the setter store the caller's
        /// list. Later edits to that list change this pattern.
        /// </summary>
        private IList<UnitSpherical> m_directions;

        /// <summary>
        /// Gets or sets the collection of unit spherical directions that form the boundary of the sensor FOV.
        /// </summary>
        public IList<UnitSpherical> Directions
        {
            get { return m_directions; }
            // The setter does no validation. A null list or fewer than three directions fails only
            // when the pattern is used.
            set { m_directions = value; }
        }

        /// <summary>
        /// Gets if the FOV surface forms a topologically connected space (ignoring radial limits) and
        /// does not have any holes or disconnections along its boundaries. 
        /// </summary>
        public override bool IsConnected
        {
            // This always returns true, whatever Directions holds.
            get { return true; }
        }

       /// <summary>
        /// Initializes a new instance of the <see cref="CustomSensorPattern"/> class.
        /// </summary>
        /// <remarks>The radius for this pattern will be infinite.</remarks>
        public CustomSensorPattern()
            : this(null)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomSensorPattern"/> class.
        /// </summary>
        /// <param name="directions">A collection of at least three <see cref="UnitSpherical"/>
        /// directions in the sensor's reference frame that specify the boundary of the sensor's field of view.</param>
        /// <remarks>The radius for this pattern will be infinite.</remarks>
        public CustomSensorPattern(IList<UnitSpherical> directions)
            : this(directions, double.PositiveInfinity)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomSensorPattern"/> class.
        /// </summary>
        /// <param name="directions">A collection of at least three <see cref="UnitSpherical"/>
        /// directions in the sensor's reference frame that specify the boundary of the sensor's field of view.</param>
        /// <param name="radius">The radius for the pattern. For an infinite radius, pass PositiveInfinity for radius.</param>
        public CustomSensorPattern(IList<UnitSpherical> directions, double radius)
        {
            // A null list is accepted here, as the parameterless constructor passes. Each
            // operation checks the list before use.
            m_directions = directions;
            Radius = radius;
        }

        /// <summary>
        /// Determines whether if the specified sensor point is in the sensor field of view.
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <returns><c>true</c> if the point is in the sensor field of view.</returns>
        public override bool Encloses(Cartesian point)
        {
            if (m_directions == null || m_directions.Count < 3)
            {
                throw new PropertyInvalidException("Directions", CoreLocalization.DirectionCollectionCannotBeNullOrSmall);
            }

            // The radius test runs first, so points beyond the radius return false without
            // building the polygon computation.
            if (!RadialLimitSphere.Encloses(point))
            {
                return false;
            }

            // The computation is built anew on every call, so edits to Directions take effect
            // immediately.
            CustomEnclosureComputation computation =
                new CustomEnclosureComputation(m_directions);
            // The test is strictly positive, so a value of exactly zero counts as outside.
            return computation.EnclosureFunction(point) > 0.0;
        }

        /// <summary>
        /// Gets the enclosure descriptions.
        /// </summary>
        /// <returns>The descriptions.</returns>
        public override EnclosureDescriptionCollection GetEnclosureDescriptions()
        {
            if (m_directions == null || m_directions.Count < 3)
            {
                throw new PropertyInvalidException("Directions", CoreLocalization.DirectionCollectionCannotBeNullOrSmall);
            }

            EnclosureDescriptionCollection descriptions = new EnclosureDescriptionCollection();

            // An infinite radius adds no radial bound, so its sphere description is omitted.
            if (!double.IsPositiveInfinity(RadialLimitSphere.Radius))
            {
                descriptions.AddRange(RadialLimitSphere.GetEnclosureDescriptions());
            }

            CustomEnclosureComputation computation =
                new CustomEnclosureComputation(m_directions);
            descriptions.Add(new EnclosureDescription(
                                 new RealValuedScalarFunction<Cartesian>(computation.EnclosureFunction),
                                 EnclosureFunctionType.ConeAngle));
            return descriptions;
        }

        /// <summary>
        /// Gets a collection of planar intersections of the sensor field of view onto the ellipsoid.
        /// </summary>
        /// <param name="ellipsoid">The ellipsoid upon which to project.</param>
        /// <param name="ellipsoidToSensorTransformation">Computes the orientation of the Ellipsoid F-Frame relative to the sensor's reference frame.</param>
        /// <param name="projectionOptions">Additional options specific to the Sensor type to help control how the projection is computed.</param>
        /// <returns>
        /// An object containing the surface intersection of this sensor pattern onto the ellipsoid.
        /// </returns>
        public override SensorProjection
            GetProjection(Ellipsoid ellipsoid, KinematicTransformation ellipsoidToSensorTransformation,
                          SensorProjectionOptions projectionOptions)
        {
            if (m_directions == null || m_directions.Count < 3)
            {
                throw new PropertyInvalidException("Directions", CoreLocalization.DirectionCollectionCannotBeNullOrSmall);
            }

            ProjectionWorkingData workingData =
                new ProjectionWorkingData(this, ellipsoid, ellipsoidToSensorTransformation, projectionOptions);
            BoundaryWorkingData boundary =
                new BoundaryWorkingData(workingData);

            // Each edge joins consecutive directions and wraps from last to first. Four directions
            // give edges 0-1, 1-2, 2-3 and 3-0, and the listing order sets the sign of each edge
            // plane's normal.
            for (int i = 0; i < m_directions.Count; i++)
            {
                int j = (i + 1) % m_directions.Count;
                UnitCartesian X = new UnitCartesian(m_directions[i]);
                UnitCartesian Y = new UnitCartesian(m_directions[j]);

                UnitCartesian z, x;

                // z is the normal of the plane holding both directions and the sensor origin. x
                // bisects the two directions, so the edge is the arc between them in that plane.
                z = X.Cross(Y).Normalize();
                x = (X + Y).Normalize();

                UnitQuaternion motion = AlignedConstrained.GetMotion(x, z);

                GetPlanarIntersections(motion, X, Y, boundary);
            }

            // All edges feed one boundary, which is then connected and closed as one set of
            // curves.
            return ConnectAndCloseCurves(workingData, new BoundaryWorkingData[] { boundary });
        }
    }
}
