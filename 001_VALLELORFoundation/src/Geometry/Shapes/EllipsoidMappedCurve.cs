using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Abstract base class that can be used to compute curves on an ellipsoid using 
    /// a mapping projection that defines the map.
    /// </summary>
    abstract class EllipsoidMappedCurve
    {
        /// <summary>
        /// Base constructor that assigns mapping and EllipsoidSurfaceCurve.
        /// </summary>
        /// <param name="mapping">The mapping used to construct maps.</param>
        /// <param name="curve">The reference surface curve.</param>
        public EllipsoidMappedCurve(ICurveMappingStrategy mapping, EllipsoidSurfaceCurve curve)
        {
            // Neither argument is checked here. EllipsoidSimpleMappedCurve calls Mapping in its
            // own constructor right after this one returns.
            m_mapping = mapping;
            m_curve = curve;
        }

        /// <summary>
        /// Determines whether a ray intersects the curve and where in terms of distance along a
        /// ray with an origin and direction as inputs.
        /// </summary>
        /// <param name="planarOrigin">The origin of the ray.</param>
        /// <param name="rayVec">The direction of the ray.</param>
        /// <returns>Returns an object with the following data.  Number of intersections, 
        /// the minimum distance along the ray where an intersection occurs 
        /// (non-zero if the origin of the ray is not on the curve), and whether the one of the 
        /// intersections is a node (two are counted if the intersection is an angular vertex).</returns>
        public abstract CurveIntersectionData DoesRayIntersectCurve(Rectangular planarOrigin, UnitRectangular rayVec);


        /// <summary>
        /// Interpolates for a point along the curve given a fraction along the path.
        /// </summary>
        /// <param name="fraction">a value in the range [0,1] and indicating how far along the path the desired point is.</param>
        /// <returns>a <see cref="Rectangular"/> indicating the location of the thus specified point.</returns>
        public abstract Rectangular InterpolateUsingFraction(double fraction);

        /// <summary>
        /// A preconfigured mapping to use for constructing maps from Cartographic data.
        /// </summary>
        public ICurveMappingStrategy Mapping
        {
            get
            {
                return m_mapping;
            }
        }
        private ICurveMappingStrategy m_mapping;

        /// <summary>
        /// The EllipsoidSruface curve reference that was used to construct this object
        /// </summary>
        public EllipsoidSurfaceCurve ReferenceCurve
        {
            get
            {
                return m_curve;
            }
        }
        private EllipsoidSurfaceCurve m_curve;
    }
}
