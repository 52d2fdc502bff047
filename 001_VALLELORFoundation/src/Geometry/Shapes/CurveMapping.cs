using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// A way of mapping positions on an ellipsoid's surface to a plane, and surface curves to
    /// curves in that plane.
    /// </summary>
    internal interface ICurveMappingStrategy
    {
        /// <summary>Maps a position on the surface to the plane.</summary>
        Rectangular ConvertToMap(Cartographic point);

        /// <summary>Maps a surface curve to a curve in the plane.</summary>
        EllipsoidMappedCurve ConvertSurfaceCurve(EllipsoidSurfaceCurve curve);

        /// <summary>Suggests the direction of a ray from <paramref name="point"/> with which to count crossings of a mapped boundary.</summary>
        UnitRectangular SuggestRayForBoundaryIntersection(Rectangular point);
    }

    /// <summary>
    /// What a ray met when cast across a mapped curve.
    /// </summary>
    internal class CurveIntersectionData
    {
        /// <summary>Gets or sets the number of crossings within the curve's segments.</summary>
        public int NumberOfCurveIntersections { get; set; }

        /// <summary>Gets or sets the number of hits at the curve's nodes (segment ends), each counted by both segments meeting there.</summary>
        public int NumberOfNodeIntersections { get; set; }

        /// <summary>Gets or sets the distance along the ray to the nearest hit.</summary>
        public double MinimumDistanceAlongRay { get; set; }
    }

    /// <summary>
    /// How a sensor's projection is shown where its boundary goes off into space.
    /// </summary>
    public enum SensorSpaceProjection
    {
        /// <summary>The boundary is projected onto a sphere about the sensor.</summary>
        ProjectToSphere,

        /// <summary>The boundary is projected onto a plane normal to the sensor's boresight.</summary>
        ProjectToPlane,
    }
}
