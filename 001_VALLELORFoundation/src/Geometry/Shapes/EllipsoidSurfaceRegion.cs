using System;
using System.Collections.Generic;
using System.Linq;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Geometry.Shapes
{ 
    /// <summary>
    /// Represents a planar region of an Ellipsoid used for overlap analysis and intersection computations.  
    /// Geodesics are 2-point curves representing the shortest arc between the 2 points on the surface 
    /// of the Ellipsoid.  Geodesics need to be discretized in order to create an ellipsoid surface region.  
    /// Discretizing a geodesic means to interpolate a set of points along the geodesic arc.  The more points 
    /// that are used to discretize the geodesic, the more accurate result you will get.  The Creation methods that 
    /// use an array are meant to allow you to discretize the surface region through a set of lat/lon/height points 
    /// (eg: the PolygonalEllipsoidRegion shape).
    /// </summary>
    public class EllipsoidSurfaceRegion
    {
        private EllipsoidSurfaceCurve m_boundary;
        /// <summary>
        /// The boundary in the planar coordinates of m_mapping, used by the ray-crossing test.
        /// </summary>
        private EllipsoidMappedCurve m_mappedCurve;

        private ICurveMappingStrategy m_mapping;
        private Cartographic m_centroid;

        // Invariant Data. Under no circumstance should these change.
        private Ellipsoid m_shape;

        /// <summary>
        /// Gets the centroid (or pivot) of the planar projection used in this region.
        /// </summary>
        /// <value>The centroid (or pivot) of the planar projection used in this region.</value>
        public virtual Cartographic Centroid
        {
            get
            {
                return m_centroid;
            }
        }

        /// <summary>
        /// Gets the ReferenceSurface through which this EllipsoidSurfaceRegion was constructed.
        /// </summary>
        /// <value>The ReferenceSurface.</value>
        public Ellipsoid ReferenceSurface
        {
            get
            {
                return m_shape;
            }
        }

        /// <summary>
        /// Gets the BoundaryCurve which bounds this EllipsoidSurfaceRegion.
        /// </summary>
        /// <value>
        /// The BoundaryCurve.
        /// </value>
        public EllipsoidSurfaceCurve BoundaryCurve
        {
            get
            {
                return m_boundary;
            }
        }

        /// <summary>
        /// Whole-globe default, replaced by the boundary's extent in the constructor.
        /// </summary>
        private CartographicExtent m_boundingBox = new CartographicExtent(-Constants.Pi, -Constants.HalfPi, Constants.Pi, Constants.HalfPi);

        private EllipsoidSurfaceRegion(Cartesian fixedCentroid, Ellipsoid shape, ICurveMappingStrategy mapping, EllipsoidSurfaceCurve boundary)
        {
            // The centroid is the pivot of the planar mapping, converted to cartographic.
            m_centroid = shape.CartesianToCartographic(fixedCentroid);

            m_mapping = mapping;
            m_shape = shape;

            m_boundary = boundary;
            // The mapped curve must exist before the pole checks below, because
            // CheckPointInsideRegion reads it.
            m_mappedCurve = m_mapping.ConvertSurfaceCurve(m_boundary);
            m_boundingBox = boundary.ComputeCartographicExtent();

            // If bounds is nearly global, then this next logic will determine which poles are included
            // and the extent will be set accordingly.
            if (m_boundingBox.EastLongitude - m_boundingBox.WestLongitude > Constants.TwoPi - Constants.Epsilon08)
            {
                // Strictly positive means strictly inside, so a pole lying exactly on the boundary
                // does not widen the extent.
                bool northPoleIncluded = CheckPointInsideRegion(new Cartographic(0.0, Constants.HalfPi, 0.0)) > 0.0;
                bool southPoleIncluded = CheckPointInsideRegion(new Cartographic(0.0, -Constants.HalfPi, 0.0)) > 0.0;
                if (northPoleIncluded)
                {
                    if (southPoleIncluded)
                    {
                        m_boundingBox = new CartographicExtent(m_boundingBox.WestLongitude, -Constants.HalfPi, m_boundingBox.EastLongitude, Constants.HalfPi);
                    }
                    else
                    {
                        m_boundingBox = new
                            CartographicExtent(m_boundingBox.WestLongitude, m_boundingBox.SouthLatitude, m_boundingBox.EastLongitude, Constants.HalfPi);
                    }
                }
                else if (southPoleIncluded)
                {
                    m_boundingBox = new
                        CartographicExtent(m_boundingBox.WestLongitude, -Constants.HalfPi, m_boundingBox.EastLongitude, m_boundingBox.NorthLatitude);
                }
            }
        }
        /// <summary>
        /// Half a degree in radians, about 0.008727.
        /// </summary>
        private static readonly double s_defaultGranularity = 0.5 * Constants.RadiansPerDegree;

        #region Creation functions for geodesics

        /// <summary>
        /// Creates a EllipsoidSurfaceRegion given an array of points inscribing geodesic arcs on an ellipsoid.
        /// The arcs are discretized with interpolation to allow computation of a 2D norm in its planar 
        /// coordinates.  The <paramref name="granularity"/> is the same as that defined in DiscretePlanarProjectionMapping.
        /// </summary>
        /// <param name="nodes">The Nodes.</param>
        /// <param name="granularity">The granularity.</param>
        /// <param name="shape">The shape.</param>
        /// <returns></returns>
        public static EllipsoidSurfaceRegion CreateRegionUsingDiscreteGeodesics(Ellipsoid shape, double granularity, IEnumerable<Cartographic> nodes)
        {
            // Copied into a new list so that GetClosedPoints can append the closing node without
            // changing the caller's collection.
            IList<Cartographic> nodeList = new List<Cartographic>(nodes);
            // Needs at least three nodes, and appends the first node again if the ring is not
            // already closed.
            IList<Cartographic> closedNodes = GetClosedPoints(nodeList);

            EllipsoidComplexSurfaceCurve boundary = EllipsoidComplexSurfaceCurve.CreateGeodesic(shape, closedNodes);
            return CreateRegionUsingDiscreteCurves(shape, granularity, boundary);
        }

        /// <summary>
        /// Creates a EllipsoidSurfaceRegion given an array of points inscribing geodesic arcs on an ellipsoid.
        /// The arcs are discretized with interpolation to allow computation of a 2D norm in its planar 
        /// coordinates.  The default granularity is 0.5 degrees.
        /// </summary>
        /// <param name="nodes">The Nodes.</param>
        /// <param name="shape">The shape.</param>
        /// <returns></returns>
        public static EllipsoidSurfaceRegion CreateRegionUsingDiscreteGeodesics(Ellipsoid shape, IEnumerable<Cartographic> nodes)
        {
            return CreateRegionUsingDiscreteGeodesics(shape, s_defaultGranularity, nodes);
        }

        #endregion

        #region Creation functions for rhumb lines

        /// <summary>
        /// Creates a polygonal EllipsoidSurfaceRegion given an array of points inscribing rhumblines on an ellipsoid.
        /// The segments are discretized with interpolation to allow computation of a 2D norm in its planar 
        /// coordinates.  The <paramref name="granularity"/> is the same as that defined in DiscretePlanarProjectionMapping.
        /// </summary>
        /// <param name="nodes">The Nodes.</param>
        /// <param name="granularity">The granularity.</param>
        /// <param name="shape">The shape.</param>
        /// <returns></returns>
        public static EllipsoidSurfaceRegion CreateRegionUsingDiscreteRhumbLines(Ellipsoid shape, double granularity, IEnumerable<Cartographic> nodes)
        {
            IList<Cartographic> nodeList = new List<Cartographic>(nodes);
            IList<Cartographic> closedNodes = GetClosedPoints(nodeList);

            EllipsoidComplexSurfaceCurve boundary = EllipsoidComplexSurfaceCurve.CreateRhumbLine(shape, closedNodes);
            return CreateRegionUsingDiscreteCurves(shape, granularity, boundary);
        }

        /// <summary>
        /// Creates a polygonal EllipsoidSurfaceRegion given an array of points inscribing rhumblines on an ellipsoid.
        /// The segments are discretized with interpolation to allow computation of a 2D norm in its planar 
        /// coordinates.  The default granularity is 0.5 degrees.
        /// </summary>
        /// <param name="nodes">The Nodes.</param>
        /// <param name="shape">The shape.</param>
        /// <returns></returns>
        public static EllipsoidSurfaceRegion CreateRegionUsingDiscreteRhumbLines(Ellipsoid shape, IEnumerable<Cartographic> nodes)
        {
            return CreateRegionUsingDiscreteRhumbLines(shape, s_defaultGranularity, nodes);
        }

        #endregion

        #region Creation functions with discrete boundaries

        /// <summary>
        /// Creates a new region from an existing EllipsoidSurfaceCurve given a planar projection type.  
        /// The curve is discretized using an interpolator (see DiscretePlanarProjectionMapping) to allow computation of a 2D norm in its planar 
        /// coordinates.  The <paramref name="granularity"/> is the same as that defined in DiscretePlanarProjectionMapping.
        /// </summary>
        /// <param name="curve">The curve that bounds the surface region.</param>
        /// <param name="granularity">The granularity for discretizing the boundary.</param>
        /// <param name="shape">The shape.</param>
        /// <returns></returns>
        public static EllipsoidSurfaceRegion CreateRegionUsingDiscreteCurves(Ellipsoid shape, double granularity, EllipsoidSurfaceCurve curve)
        {
            // The boundary must close to within 1e-14, otherwise InvalidOperationException is
            // thrown.
            if (!curve.InitialPoint.EqualsEpsilon(curve.FinalPoint, 1.0e-14))
            {
                throw new InvalidOperationException(CoreLocalization.CurveNotConnected);
            }
            Cartesian averages = Cartesian.Zero;
            double count = 0;

            List<Cartographic> trimmedPoints = new List<Cartographic>(curve.GetDiscretePoints(granularity));
            // On a closed curve the first point repeats the last. Dropping it keeps the closing
            // point from being counted twice in the average.
            trimmedPoints.RemoveAt(0);

            foreach (Cartographic cart in trimmedPoints)
            {
                averages += shape.CartographicToCartesian(cart);
                count++;
            }
            // The pivot is the mean of the Cartesian boundary points, projected back onto the
            // ellipsoid surface.
            Cartesian pivot = shape.SurfaceProjection(averages.Divide(count));

            ICurveMappingStrategy mapping = new EllipsoidDiscretePlanarProjectionMapping(pivot, shape, granularity);
            return new EllipsoidSurfaceRegion(pivot, shape, mapping, curve);
        }

        public static EllipsoidSurfaceRegion CreateRegionUsingDiscreteCurves(Ellipsoid shape, EllipsoidSurfaceCurve curve)
        {
            return CreateRegionUsingDiscreteCurves(shape, s_defaultGranularity, curve);
        }

        #endregion

        #region Creation functions with continuous boundaries

        /// <summary>
        /// Creates a rectangular EllipsoidSurfaceRegion given a rectangular set of values between 2 points.
        /// The boundary curve is charted using rhumb lines.
        /// </summary>
        /// <param name="extent">The extent.</param>
        /// <param name="granularity">The granularity.</param>
        /// <param name="shape">The shape.</param>
        /// <returns></returns>
        public static EllipsoidSurfaceRegion CreateRegionUsingExtent(Ellipsoid shape, double granularity, CartographicExtent extent)
        {
            double parsedEastLongitude = extent.EastLongitude;
            // East can be numerically less than West when the box crosses the antimeridian. For
            // example, West 170° and East -170° become East 190°, giving a midpoint of 180°.
            while (parsedEastLongitude < extent.WestLongitude)
            {
                parsedEastLongitude += Constants.TwoPi;
            }
            double midLon = Trig.NegativePiToPi((parsedEastLongitude + extent.WestLongitude) / 2.0);

            // Each latitude edge is split at midLon, so every segment spans half the box width.
            // For example, a box 240° wide gives two 120° segments per edge.
            List<Cartographic> nodes = new List<Cartographic>
            {                
                new Cartographic(extent.EastLongitude, extent.SouthLatitude, 0.0),
                new Cartographic(extent.EastLongitude, extent.NorthLatitude, 0.0),
                new Cartographic(midLon, extent.NorthLatitude, 0.0),
                new Cartographic(extent.WestLongitude, extent.NorthLatitude, 0.0),
                new Cartographic(extent.WestLongitude, extent.SouthLatitude, 0.0),
                new Cartographic(midLon, extent.SouthLatitude, 0.0)
            };
            IList<Cartographic> closedNodes = GetClosedPoints(nodes);

            EllipsoidComplexSurfaceCurve boundary = EllipsoidComplexSurfaceCurve.CreateRhumbLine(shape, closedNodes);

            // The pivot is the box's centre at zero height, not an average of boundary points.
            Cartographic ringCentroid = new Cartographic(midLon, (extent.SouthLatitude + extent.NorthLatitude) / 2.0, 0.0);
            Cartesian pivot = shape.CartographicToCartesian(ringCentroid);

            ICurveMappingStrategy mapping = new EllipsoidDiscretePlanarProjectionMapping(pivot, shape, granularity);
            return new EllipsoidSurfaceRegion(pivot, shape, mapping, boundary);
        }

        /// <summary>
        /// Creates a rectangular EllipsoidSurfaceRegion given a rectangular set of values between 2 points.
        /// The boundary curve is charted using rhumb lines.
        /// </summary>
        /// <param name="extent">The extent.</param>
        /// <param name="shape">The shape.</param>
        /// <returns></returns>
        public static EllipsoidSurfaceRegion CreateRegionUsingExtent(Ellipsoid shape, CartographicExtent extent)
        {
            return CreateRegionUsingExtent(shape, s_defaultGranularity, extent);
        }

        #endregion

        #region Helper functions

        static IList<Cartographic> GetClosedPoints(IList<Cartographic> points)
        {
            // Fewer than three points cannot enclose an area.
            if (points.Count < 3)
            {
                throw new InvalidOperationException(CoreLocalization.CurveNotConnected);
            }
            if (points[0].EqualsEpsilon(points[points.Count - 1], 1.0e-14))
            {
                return points;
            }
            // Appends to the list passed in. The callers here pass lists they built themselves.
            points.Add(points[0]);
            return points;
        }

        #endregion

        #region Overlap and Intersection Functions

        /// <summary>
        /// Determines if a given Cartographic point is on or inside the surface region.  Altitude is not
        /// compared, just the X and Y values of the planar representation.  Internally, the test is broken up
        /// into a quick extent check followed by a slower check.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        public bool IsPointInsideRegion(Cartographic point)
        {
            // The cheap extent test runs first. Longitude is normalized to -π to π to match the
            // box. A point on the boundary counts as inside.
            return m_boundingBox.IsInsideExtent(Trig.NegativePiToPi(point.Longitude), point.Latitude) && CheckPointInsideRegion(point) >= 0.0;
        }

        /// <summary>
        /// Check if a given Cartographic point is on or inside the surface region.  The return value is negative if
        /// the point is outside the region, positive if the point is inside, and zero if it is on the boundary.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        public double CheckPointInsideRegion(Cartographic point)
        {
            // Height is dropped, and only the planar position is tested.
            Rectangular rectPoint = m_mapping.ConvertToMap(new Cartographic(point.Longitude, point.Latitude, 0.0));
            UnitRectangular rightVector = m_mapping.SuggestRayForBoundaryIntersection(rectPoint);
            CurveIntersectionData intersections = m_mappedCurve.DoesRayIntersectCurve(rectPoint, rightVector);
            int total = intersections.NumberOfCurveIntersections;
            int nodeIntersections = intersections.NumberOfNodeIntersections;
            // If the minimum distance is infinite, Math.Min turns it into double.MaxValue.
            double distance = Math.Min(double.MaxValue, intersections.MinimumDistanceAlongRay);
            // the returned distance is either zero or larger, so the sign is set by the parity of the crossings
            if (((total + (nodeIntersections / 2)) & 1) == 1)
            {
                return distance;
            }
            return -distance;
        }

        /// <summary>
        /// Computes the cartographic extent of this EllipsoidSurfaceRegion.
        /// </summary>
        /// <returns>
        /// The cartographic extent of this EllipsoidSurfaceRegion.
        /// </returns>
        public CartographicExtent ComputeCartographicExtent()
        {
            // Returns the cached extent, including any pole widening made at construction.
            return m_boundingBox;
        }

        #endregion
    }
}
