using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// A curve on the surface of an ellipsoid which can be evaluated in terms of surface distance along
    /// the curve.
    /// </summary>
    public abstract class EllipsoidSurfaceCurve
    {
        /// <summary>
        /// Gets the ellipsoid that this curve is on.
        /// </summary>
        public abstract Ellipsoid Ellipsoid
        {
            get;
        }

        /// <summary>
        /// Gets the initial point of this curve.
        /// </summary>
        /// <returns>The initial point of the curve.</returns>
        public abstract Cartographic InitialPoint
        {
            get;
        }

        /// <summary>
        /// Gets the final point of this curve.
        /// </summary>
        /// <returns>The final point of the curve.</returns>
        public abstract Cartographic FinalPoint
        {
            get;
        }

        /// <summary>
        /// Gets the arc length along the curve's surface.
        /// </summary>
        public abstract double SurfaceDistance
        {
            get;
        }

        /// <summary>
        /// Gets the point along the curve corresponding to the specified fraction of the length of
        /// the curve.
        /// </summary>
        /// <param name="fraction">The fraction of the length of the curve between 0.0 and 1.0
        /// corresponding to the initial and final points, respectively.</param>
        /// <returns>The point along the curve at the specified fraction of its length.</returns>
        public abstract Cartographic InterpolateUsingFraction(double fraction);

        /// <summary>
        /// Gets the point along the curve corresponding to the specified surface distance.
        /// </summary>
        /// <param name="surfaceDistance">The distance along the surface of the curve, which must be between
        /// 0.0 and <see cref="SurfaceDistance"/>.</param>
        /// <returns>The point along the curve at the specified surface distance.</returns>
        public abstract Cartographic InterpolateUsingSurfaceDistance(double surfaceDistance);

        /// <summary>
        /// Gets the extent that covers the curve's start, end, and any local extremes within the
        /// projection.
        /// </summary>
        /// <returns>The cartographic extent of the curve.</returns>
        public abstract CartographicExtent ComputeCartographicExtent();

        /// <summary>
        /// Gets a list of nodes, specified in equal intervals of surface distance, on the ellipsoid surface of the shape.
        /// </summary>
        /// <param name="granularity">The length between the nodes given.</param>
        /// <returns>A list of discretized nodes on the shape.</returns>
        public virtual IEnumerable<Cartographic> GetDiscretePoints(double granularity)
        {
            if (granularity <= 0)
            {
                throw new ArgumentOutOfRangeException("granularity", CoreLocalization.GranularityMustBePositive);
            }

            IList<Cartographic> result = new List<Cartographic>();
            Cartesian initial = Ellipsoid.CartographicToCartesian(InitialPoint);
            Cartesian final = Ellipsoid.CartographicToCartesian(FinalPoint);
            // This is the central angle between the endpoint directions, in radians. Granularity
            // is compared against this angle, not against SurfaceDistance. When the endpoints
            // coincide the angle is zero and only the two endpoints are returned.
            double angle = Math.Acos(initial.Normalize().Dot(final.Normalize()));

            // There is always at least one subdivision. For example, angle 0.25 with granularity
            // 0.1 gives floor(2.5) + 1 = 3, placing interior nodes at 1/3 and 2/3 of
            // SurfaceDistance.
            long subdivisions = (long)Math.Floor(angle / granularity) + 1;
            double step = 1.0 / subdivisions;
            double surfaceDistance = SurfaceDistance;

            result.Add(InitialPoint);
            // Only interior nodes are computed here. The stored endpoints are added separately so
            // the ends match exactly.
            for (int i = 1; i < subdivisions; i++)
            {
                double fraction = step * i;
                double distance = fraction * surfaceDistance;
                Cartographic node = InterpolateUsingSurfaceDistance(distance);
                result.Add(node);
            }

            result.Add(FinalPoint);
            return result;
        }
    }
}
