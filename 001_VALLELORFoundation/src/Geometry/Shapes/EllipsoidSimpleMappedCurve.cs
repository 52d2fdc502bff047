using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Provides a class that can compute various geometric properties of 
    /// an EllipsoidSurfaceCurve using a provided Mapping.
    /// </summary>
    class EllipsoidSimpleMappedCurve : EllipsoidMappedCurve
    {
        /// <summary>
        /// Initializes a new instance of an EllipsoidSimpleMappedCurve.
        /// </summary>
        /// <param name="mapping">A mapping instance which provides configured mapping functionality</param>
        /// <param name="curve">An EllipsoidSurfaceCurve that can be used along with the supplied mapping
        /// to compute Mapped geometry.</param>
        /// <param name="points">Cartographic points which can ultimately be used in a mapping.
        /// Normally these points will be uniform in some sense, such as evenly distributed in latitude.</param>
        public EllipsoidSimpleMappedCurve(ICurveMappingStrategy mapping, EllipsoidSurfaceCurve curve, IEnumerable<Cartographic> points)
            : base(mapping, curve)
        {
            // Copied into a list so the sequence is enumerated once and can be indexed. An empty
            // sequence throws at the first index below.
            List<Cartographic> cartographicPoints = new List<Cartographic>(points);
            m_arcLengths = new List<double>();

            m_mappedPoints = new List<Rectangular>();
            // The first mapped point starts the polyline. m_arcLengths gets one entry per segment
            // and none for this point.
            m_mappedPoints.Add(Mapping.ConvertToMap(cartographicPoints[0]));
            double length = 0;
            Rectangular last = m_mappedPoints[0];
            for (int i = 1; i < cartographicPoints.Count; i++)
            {
                Rectangular current = Mapping.ConvertToMap(cartographicPoints[i]);
                m_mappedPoints.Add(current);
                // Straight-line length in the map plane, not along the ellipsoid. Example: mapped
                // points (0,0), (3,4), (3,10) give m_arcLengths [5, 11] and m_arcLength 11.
                length += (current.Subtract(last)).Magnitude;
                m_arcLengths.Add(length);
                last = current;
            }
            m_arcLength = length;
        }

        /// <summary>
        /// A list of projected points that model the mapped curve.
        /// </summary>
        IList<Rectangular> m_mappedPoints;
        /// <summary>
        /// A list of arc lengths that can be used to help with interpolation.
        /// </summary>
        IList<double> m_arcLengths;
        /// <summary>
        /// Arc length of the mapped curve.
        /// </summary>
        double m_arcLength;

        /// <summary>
        /// Determines whether a ray up to a certain length intersects the mapped curve.
        /// </summary>
        /// <param name="planarRayOrigin">Planar polygon composed as a mapping of radial 
        /// edges interpolated each one to nodes on the polygon</param>
        /// <param name="rayVec">Vector in the direction of intersection</param>
        /// <returns>Returns an object with the following data.  Number of intersections, 
        /// the minimum distance along the ray where an intersection occurs 
        /// (non-zero if the origin of the ray is not on the curve), and whether the one of the 
        /// intersections is a node (two are counted if the intersection is an angular vertex).</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:ReviewImplicitFieldDeclaration", 
            Justification="rayVec cannot be null, checked by callers.")]
        public override CurveIntersectionData DoesRayIntersectCurve(Rectangular planarRayOrigin, UnitRectangular rayVec)
        {
            CurveIntersectionData result = new CurveIntersectionData();
            result.NumberOfCurveIntersections = 0;
            result.NumberOfNodeIntersections = 0;
            result.MinimumDistanceAlongRay = double.MaxValue;

            double dirX = rayVec.X;
            double dirY = rayVec.Y;

            double rayX = planarRayOrigin.X;
            double rayY = planarRayOrigin.Y;
            // Each consecutive pair of mapped points is one segment. Fewer than two points means
            // no segments and zero intersections.
            for (int i = 0; i < m_mappedPoints.Count - 1; ++i)
            {
                double X0 = m_mappedPoints[i].X;
                double Y0 = m_mappedPoints[i].Y;
                double X1 = m_mappedPoints[i + 1].X;
                double Y1 = m_mappedPoints[i + 1].Y;
                // The tiny offset keeps a zero-length segment from giving a zero determinant for
                // most ray directions.
                double x10 = X1 - X0 + 1e-15;
                double y10 = Y1 - Y0 + 1e-15;
                double detA = (dirX * y10) - (x10 * dirY);
                double deltaX = X0 - rayX;
                double deltaY = rayY - Y0;
                // s is the position along the segment, 0 at point i and 1 at point i+1. t is the
                // distance along the ray from its origin, in map units when rayVec has unit
                // length.
                double s = (dirY * deltaX + dirX * deltaY) / detA;
                double t = (y10 * deltaX + x10 * deltaY) / detA;
                // Hits with t at or below zero lie behind the origin and are ignored. The s range
                // is widened by 1e-12 so a hit exactly at a vertex is not lost to rounding.
                if (s > -1e-12 && s < 1.0000000000010 && t > 0.0)
                {
                    // Hits within 1e-12 of a segment end, or at the ray origin, count as node
                    // intersections. A shared vertex is seen by both adjacent segments and is
                    // therefore counted twice.
                    if (s > 1e-12 && s < 0.9999999999990 && t > 1e-12)
                    {
                        result.NumberOfCurveIntersections = result.NumberOfCurveIntersections + 1;
                    }
                    else
                    {
                        result.NumberOfNodeIntersections = result.NumberOfNodeIntersections + 1;
                    }
                    // Stays double.MaxValue when nothing is hit.
                    result.MinimumDistanceAlongRay = Math.Min(result.MinimumDistanceAlongRay, t);
                }
            }
            return result;
        }


        /// <summary>
        /// Interpolates for a point along the curve given a fraction along the path.
        /// </summary>
        /// <param name="fraction">fraction along arc length from starting point to end</param>
        /// <returns>Interpolated point that can be outside the original plane of the mapped curve</returns>
        public override Rectangular InterpolateUsingFraction(double fraction)
        {
            double arcMatch = fraction * m_arcLength;
            // A fraction that reaches the end within 1e-14 returns the last point exactly. This
            // also covers a curve of zero length, where every fraction lands here.
            if (Math.Abs( arcMatch - m_arcLength) < 1e-14)
            {
                return m_mappedPoints[m_mappedPoints.Count - 1];
            }
            else if (arcMatch < 0.0 || arcMatch > m_arcLength)
            {
                throw new ArgumentOutOfRangeException("fraction");
            }
            else
            {
                int arcBin = 0;
                double arcInterval = 0;
                // Stops at the first cumulative length above arcMatch. arcBin is then the index of
                // the segment's starting point, and arcInterval is the length already covered (0
                // in the first segment).
                while (arcBin < m_arcLengths.Count && arcMatch >= m_arcLengths[arcBin])
                {
                    arcInterval = m_arcLengths[arcBin];
                    arcBin++;
                }
                // A point on a vertex is returned without interpolation.
                if (Math.Abs(arcMatch - arcInterval) < 1e-12)
                {
                    return m_mappedPoints[arcBin];
                }
                else
                {
                    Rectangular lower = m_mappedPoints[arcBin];
                    Rectangular delta = m_mappedPoints[arcBin + 1].Subtract(lower);
                    // Example with lengths [5, 11]: fraction 0.5 gives arcMatch 5.5, arcBin 1 and
                    // ratio (5.5 - 5) / 6, about 0.083. The result lies one twelfth of the way
                    // along the second segment.
                    double ratio = arcBin > 0 ? (arcMatch - arcInterval) / (m_arcLengths[arcBin] - m_arcLengths[arcBin - 1]) : arcMatch / m_arcLengths[0];
                    return lower.Add(delta.Multiply(ratio));
                }
            }
        }
    }
}
