using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes.CustomPattern
{
    /// <summary>
    /// This Class provides the Enclosure Function for Custom Patterns
    /// </summary>
    internal class CustomEnclosureComputation
    {
        PolarTrig[] m_patternPoints;
        Rectangular[] m_cartesianShapePoints;
        double m_maxRadius;
        bool m_multivalued;
        Contour m_contour;

        /// <summary>
        /// Pre-computes Polar and Cartesian pairs of shape points, initializes an enclosure 
        /// function class, and initializes trigonometry associate with that coordinates
        /// </summary>
        public CustomEnclosureComputation(IList<UnitSpherical> shapePoints)
        {
            double clock, cone;
            // -1 until points 0 and 1 are compared, then 1 for increasing clock and 0 for
            // non-increasing clock.
            double clockDirection = -1;

            int closedCount;
            // An empty list fails at the index-0 reads below. Both arrays may grow by one to close
            // the outline.
            m_patternPoints = new PolarTrig[shapePoints.Count];
            m_cartesianShapePoints = new Rectangular[shapePoints.Count];

            // Find radius max for later filtering in open-ended patterns
            m_maxRadius = 0.0;

            // Convert to Polar coordinates
            // Including all trigonometry to speed-up computation
            for (int i = 0; i < shapePoints.Count; i++)
            {
                clock = shapePoints[i].Clock;
                cone = shapePoints[i].Cone;

                if (cone > m_maxRadius)
                    m_maxRadius = cone;

                m_patternPoints[i].SinTheta = Math.Sin(clock);
                m_patternPoints[i].CosTheta = Math.Cos(clock);
                m_patternPoints[i].SinRadius = Math.Sin(cone);
                m_patternPoints[i].CosRadius = Math.Cos(cone);

                // See if we are multi-valued by watching for reversals
                if (!m_multivalued)
                {
                    // Set once, from points 0 and 1. Equal clocks count as decreasing because the
                    // comparison is strict.
                    if (clockDirection == -1 && i > 0)
                    {
                        clockDirection = clock > m_patternPoints[i - 1].Polar.Clock ? 1 : 0;
                    }
                    if (clockDirection == 1)
                    {
                        if (clock < m_patternPoints[i - 1].Polar.Clock)
                        {
                            // After an increasing run, a last point that returns to the first
                            // clock is shifted up by 2π. Clocks 0, 1, 2, 0 therefore store the
                            // last as 2π, and the pattern stays single-valued. Only the stored
                            // polar clock changes; the sines and cosines above keep the unshifted
                            // angle.
                            if (i == (shapePoints.Count - 1) && clock == m_patternPoints[0].Polar.Clock)
                            {
                                clock += Constants.TwoPi;
                            }
                            else
                            {
                                // Any other reversal marks the pattern multivalued, and no later
                                // point is checked.
                                m_multivalued = true;
                            }
                        }
                    }
                    else if (clockDirection == 0)
                    {
                        if (clock > m_patternPoints[i - 1].Polar.Clock)
                        {
                            // Mirror case for a decreasing run: the closing clock is shifted down
                            // by 2π.
                            if (i == (shapePoints.Count - 1) && clock == m_patternPoints[0].Polar.Clock)
                            {
                                clock -= Constants.TwoPi;
                            }
                            else
                            {
                                m_multivalued = true;
                            }
                        }
                    }
                }

                // Store polar points
                m_patternPoints[i].Polar = new Polar(clock, cone);

                // Store cartesian points
                m_cartesianShapePoints[i] = new Rectangular(cone * m_patternPoints[i].CosTheta,
                                                            cone * m_patternPoints[i].SinTheta);
            }

            // Includes first point at the end of the contour list
            if (Math.Abs(m_patternPoints[0].SinTheta - m_patternPoints[m_patternPoints.Length - 1].SinTheta) > Constants.Epsilon08 ||
                Math.Abs(m_patternPoints[0].SinRadius - m_patternPoints[m_patternPoints.Length - 1].SinRadius) > Constants.Epsilon08 ||
                Math.Abs(m_patternPoints[0].CosTheta - m_patternPoints[m_patternPoints.Length - 1].CosTheta) > Constants.Epsilon08 ||
                Math.Abs(m_patternPoints[0].CosRadius - m_patternPoints[m_patternPoints.Length - 1].CosRadius) > Constants.Epsilon08)
            {
                // First and last points are compared through their sines and cosines, with a 1e-8
                // tolerance, so clock 0 and 2π count as the same point. A copy of the first point
                // is appended only when they differ, so the final segment closes the outline.
                closedCount = shapePoints.Count + 1;
                Array.Resize(ref m_patternPoints, closedCount);
                Array.Resize(ref m_cartesianShapePoints, closedCount);
                m_patternPoints[closedCount - 1] = m_patternPoints[0];
                m_cartesianShapePoints[closedCount - 1] = m_cartesianShapePoints[0];
            }

            // Pattern built from the received points
            PolarPattern patternEdges = new PolarPattern();
            patternEdges.PatternPoints = m_patternPoints;
            patternEdges.Winding = ContourWindingType.ClockwiseReverse;

            // Convert edges (with points) to segments
            m_contour = new Contour();
            // The contour keeps its own linked segments and a bounding box. The distance loop in
            // EnclosureFunction uses the arrays instead.
            PatternToContour(patternEdges, m_contour);
        }

        /// <summary>
        /// Returns the squared planar distance between the projected query point and 
        /// the closest point on the pattern boundary. The value is positive for a point
        /// inside the boundary, zero for a point on the boundary, and negative outside.
        /// </summary>
        public double EnclosureFunction(Cartesian point)
        {
            // Only the direction of the point matters; its distance from the origin is dropped.
            UnitCartesian unitPoint = new UnitCartesian(point);
            Polar intercept = InterceptZAxisPolar(unitPoint);

            // Uses the same planar mapping as the shape points, with cone angle as radius and
            // clock as bearing. A point 0.1 rad off +Z at clock π/2 lands at (0, 0.1).
            double x = intercept.Radial * Math.Cos(intercept.Clock);
            double y = intercept.Radial * Math.Sin(intercept.Clock);

            // Find the minimal distance to the contour and test if the point is inside
            double minimalDistance = double.MaxValue;
            double tempXMin;
            double tempYMin;
            // Starts at 1 so each step pairs a point with its predecessor. The closing edge is
            // included because the last array entry equals the first.
            for (int iter1 = 1; iter1 < m_patternPoints.Length; iter1++)
            {
                double tempDist = Compute2dDistToLineSeg(x, y,
                                                         m_cartesianShapePoints[iter1 - 1].X,
                                                         m_cartesianShapePoints[iter1 - 1].Y,
                                                         m_cartesianShapePoints[iter1].X,
                                                         m_cartesianShapePoints[iter1].Y,
                                                         out tempXMin, out tempYMin);
                if (tempDist < minimalDistance)
                    minimalDistance = tempDist;
            }

            // Test the odd/even rule in 2D to determine whether the point is inside the contour.
            if (!PointInsideContour(m_contour, x, y))
                minimalDistance *= -1;

            // The result is squared: a point 0.2 from its nearest edge gives 0.04 inside and -0.04
            // outside.
            return minimalDistance;
        }

        /// <summary>
        /// Ray is parametrically shot from the query point to z-axis
        /// result is converted to polar coordinate system
        /// </summary>
        static Polar InterceptZAxisPolar(UnitCartesian point)
        {
            // Acos gives the angle from +Z in [0, π]. Atan2 gives (-π, π], which is shifted below
            // to [0, 2π).
            double radial = Math.Acos(point.Z);
            double clock = Math.Atan2(point.Y, point.X);
            if (clock < 0)
                clock += Constants.TwoPi;
            return new Polar(clock, radial);
        }

        /// <summary>
        /// Computes the square distance between [x y] and a line segment defined
        /// by [x1 y1] and [x2 y2]
        /// </summary>
        static double Compute2dDistToLineSeg(double x, double y,
                                                    double x1, double y1,
                                                    double x2, double y2,
                                                    out double xMin, out double yMin)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            double tempVal;

            // Could be vertical line 
            if (Math.Abs(dx) > Math.Abs(dy))
            {
                // Endpoints are ordered so the range test can rely on x1 < x2.
                if (x1 > x2)
                {
                    // Swap 1st and 2nd endpoints
                    tempVal = x1;
                    x1 = x2;
                    x2 = tempVal;
                    tempVal = y1;
                    y1 = y2;
                    y2 = tempVal;
                }

                double m = dy / dx;
                double b = y1 - m * x1;

                // Foot of the perpendicular from (x, y) onto y = m x + b. For the segment (-1,
                // 0)..(1, 0) and the point (0, 1): m = 0 and b = 0, so xMin = 0 and the squared
                // distance is 1.
                xMin = (x + m * (y - b)) / (1 + m * m);
                // The comparisons are strict, so a foot that is not strictly inside the segment is
                // moved to an endpoint.
                if ((xMin > x1) && (xMin < x2))
                {
                    // Closest point is on this line segment
                    yMin = m * xMin + b;
                }
                else if (xMin < x1)
                {
                    // Closest point is on line, but outside segment
                    xMin = x1;
                    yMin = y1;
                }
                else
                {
                    xMin = x2;
                    yMin = y2;
                }
            }
            else if (dy != 0)
            {
                if (y1 > y2)
                {
                    // Swap 1st and 2nd endpoints
                    tempVal = y1;
                    y1 = y2;
                    y2 = tempVal;
                    tempVal = x1;
                    x1 = x2;
                    x2 = tempVal;
                }

                double m = dx / dy;
                double b = x1 - m * y1;

                yMin = (y + m * (x - b)) / (1 + m * m);
                if ((yMin > y1) && (yMin < y2))
                {
                    // Closest point is on this line segment
                    xMin = m * yMin + b;
                }
                else if (yMin < y1)
                {
                    // Closest point is on line, but outside segment
                    yMin = y1;
                    xMin = x1;
                }
                else
                {
                    xMin = x2;
                    yMin = y2;
                }                
            }
            else
            {
                // Both deltas are zero, so the segment is a single point.
                xMin = x2;
                yMin = y2;
            }

            double dstX = x - xMin;
            double dstY = y - yMin;

            // No square root is taken; callers only compare the value and apply a sign.
            return dstX * dstX + dstY * dstY;
        }

        /// <summary>
        /// Converts contour array into piece-wise structure
        /// </summary>
        static void PatternToContour(PolarPattern polarPattern, Contour contourPattern)
        {
            int numPoints = polarPattern.PatternPoints.Length;

            // Move coordinate values from polar to rectangular.
            // Reduce sin and cos function calls
            PolarTrig nextCalc = polarPattern.PatternPoints[0];
            Rectangular nextSensor = new Rectangular(nextCalc.Polar.Radial * nextCalc.CosTheta, nextCalc.Polar.Radial * nextCalc.SinTheta);

            // Create the first segment if none exist
            ContourSegment firstSegment;
            // The constructor always passes a new Contour, so the first node is allocated here. An
            // existing list would be reused from its head.
            if (contourPattern.Segments == null)
            {
                firstSegment = new ContourSegment();
                contourPattern.NumberOfSegments = 1;
            }
            else
            {
                firstSegment = contourPattern.Segments;
            }
            ContourSegment segment = firstSegment;

            // Initialize segment data (on the edge of projection sphere)
            double nextLon = nextSensor.X;
            double nextLat = nextSensor.Y;
            // iter indexes the pattern point and iter2 counts consumed points; both always advance
            // together.
            int iter = 1;

            // Track contour min/max
            double minLon = nextLon;
            // The box starts at the first point. After that, only segment end points are added,
            // which still covers every vertex because each start is the previous end.
            double maxLon = nextLon;
            double minLat = nextLat;
            double maxLat = nextLat;

            // Skip any repeated points at the start.
            segment.FromLongitude = nextLon;
            segment.FromLatitude = nextLat;

            bool wrapped = true;
            int iter2 = 1;
            int segments = 1; // A single valid pattern necessitates at least one segment
            // Advances to the first point that differs exactly from the start, so repeated leading
            // points never form zero-length segments.
            while (wrapped && iter2 < numPoints)
            {
                nextCalc = polarPattern.PatternPoints[iter];
                nextSensor = new Rectangular(nextCalc.Polar.Radial * nextCalc.CosTheta, nextCalc.Polar.Radial * nextCalc.SinTheta);

                nextLon = nextSensor.X;
                nextLat = nextSensor.Y;

                segment.ToLongitude = nextLon;
                segment.ToLatitude = nextLat;

                wrapped = segment.ToLongitude == segment.FromLongitude && segment.ToLatitude == segment.FromLatitude;

                iter++;
                iter2++;
            }

            // Size the x and y min for this segment (to - from) and track our min and max.
            if (nextLon < minLon)
                minLon = nextLon;
            if (nextLon > maxLon)
                maxLon = nextLon;
            if (nextLat < minLat)
                minLat = nextLat;
            if (nextLat > maxLat)
                maxLat = nextLat;

            segment.Previous = null;
            // One node exists so far, so a spare is allocated for the next segment.
            if (segments == contourPattern.NumberOfSegments)
            {
                // If we don't have a free segment, add one
                segment.Next = new ContourSegment();
                contourPattern.NumberOfSegments++;
            }

            // Start iterating around the edge of the projection
            while (iter2 < numPoints)
            {
                // Initialize this segment.  Move "To" into "From" and start a new "To" range.
                ContourSegment lastSegment = segment;
                segment = segment.Next;
                segment.Previous = lastSegment;
                // Each segment starts where the previous one ended, which keeps the chain
                // continuous.
                segment.FromLongitude = segment.Previous.ToLongitude;
                segment.FromLatitude = segment.Previous.ToLatitude;

                // Skip repeated points.
                wrapped = true;
                while (wrapped && iter2 < numPoints)
                {
                    nextCalc = polarPattern.PatternPoints[iter];
                    nextSensor = new Rectangular(nextCalc.Polar.Radial * nextCalc.CosTheta, nextCalc.Polar.Radial * nextCalc.SinTheta);
                    nextLon = nextSensor.X;
                    nextLat = nextSensor.Y;

                    segment.ToLongitude = nextLon;
                    segment.ToLatitude = nextLat;

                    wrapped = segment.ToLongitude == segment.FromLongitude && segment.ToLatitude == segment.FromLatitude;

                    iter++;
                    iter2++;
                }
                segments++;

                // Size the x and y mins for this segment (to - from) and track our overall min & max
                if (nextLon < minLon)
                    minLon = nextLon;
                if (nextLon > maxLon)
                    maxLon = nextLon;
                if (nextLat < minLat)
                    minLat = nextLat;
                if (nextLat > maxLat)
                    maxLat = nextLat;

                // A spare node is allocated only while points remain, so the last segment's Next
                // stays null until the ring is closed below.
                if (contourPattern.NumberOfSegments == segments)
                {
                    // If we don't have a free segment, add one
                    if (iter2 < numPoints)
                    {
                        // only if there is more data
                        segment.Next = new ContourSegment();
                        contourPattern.NumberOfSegments++;
                    }
                }
            }

            // Finish the skeleton
            segment.Next = firstSegment;
            // Linking Next and Previous makes the list circular. Traversals are bounded by
            // NumberOfSegments rather than by a null check.
            firstSegment.Previous = segment;

            // Store the start of the closed list of segments
            contourPattern.Segments = firstSegment;

            // These bounds let PointInsideContour reject points outside the box without walking
            // any edge.
            contourPattern.MinimumLongitude = minLon;
            contourPattern.MinimumLatitude = minLat;
            contourPattern.MaximumLongitude = maxLon;
            contourPattern.MaximumLatitude = maxLat;
        }

        /// <summary>
        /// Determines if a point is contained within a polygon pattern, 
        /// using an odd/even rule. Tests casting a ray toward (-10, -10).
        /// </summary>
        /// <param name="contour">The contour to test against.</param>
        /// <param name="longitude">The longitude of the point to test.</param>
        /// <param name="latitude">The latitude of the point to test.</param>
        static bool PointInsideContour(Contour contour, double longitude, double latitude)
        {
            /*  Odd-even rule. Shoot a ray from the point in any direction and count the number of intersections with the figure's boundary.
                If the result is odd then the point lies inside the figure otherwise outside. In the case when ray intersects some polygon's
                vertex the case gets more complicated because it's necessary to check whether two edges located on the same side of the ray
                or on the opposite sides of it. In the first case the counter should be incremented by two otherwise by one.

                Another situation is when the ray intersect some edge, but an infinite number of times, i.e. when the edge lies exactly on
                the ray.
            */

            // Discard contour out of bounds
            // Each point outside the contour bounding box is outside the contour, no need to test any edges
            if (longitude < contour.MinimumLongitude ||
                longitude > contour.MaximumLongitude ||
                latitude < contour.MinimumLatitude ||
                latitude > contour.MaximumLatitude)
                return false;

            // Cast the ray toward (-10, -10) (to get better geometric precision)
            double x2 = -10 - longitude;
            // (x2, y2) is the ray from the point to (-10, -10). Because the ray is a finite
            // segment, the count holds only while that end lies outside the contour.
            double y2 = -10 - latitude;
            uint evenCounter = 0u;
            // Near-vertex hits accumulate here. Starting at 1 means integer halving turns k such
            // hits into (k + 1) / 2 crossings, so one hit or two adjoining hits both count once.
            uint oddCounter = 1u;
            ContourSegment segment = contour.Segments;
            int numSegments = contour.NumberOfSegments;
            while (numSegments > 0)
            {
                // Compute segment axis
                double x4 = segment.ToLongitude - segment.FromLongitude + 1e-15;
                double y4 = segment.ToLatitude - segment.FromLatitude;

                // Shifting (x1, y1), (x2, y2) and (x4, y4) variables to reduce redundant computations
                // (substruct(-10, -10) for x1, y1 and substitute 10 for x, y 
                double x3 = segment.FromLongitude + 10;
                double y3 = segment.FromLatitude + 10;
                double det = 1.0 / (y4 * x2 - x4 * y2);
                // r is the fraction along the ray and s the fraction along the segment at their
                // meeting point. A crossing needs both strictly inside (0, 1).
                double r = (y2 * x3 - x2 * y3) * det;
                double s = (x4 * y3 - y4 * x3) * det;

                // If the point is inside the line or on its boundary then
                // the ratios are positives
                if (r > 0.0 && r < 1.0 && s > 0.0 && s < 1.0)
                {
                    // Hits within 1e-13 of either end of the ray or the segment are treated as
                    // grazing a vertex.
                    if (r > 1e-13 && r < (1 - 1e-13) && s > 1e-13 && s < (1-1e-13))
                    {
                        evenCounter++;
                    }
                    //Grazing detection.  Don't count these crossings as if they are multiple crossings.
                    else
                    {
                        oddCounter++;
                    }
                }
                numSegments--;
                segment = segment.Next;
            }
            // + binds tighter than &, so this tests the parity of evenCounter + oddCounter / 2.
            // Example: two clean crossings give 2 + 0, which is even, so the point is outside. One
            // clean crossing plus a vertex hit on both adjoining edges gives 1 + 3 / 2 = 2, also
            // outside.
            return (evenCounter + oddCounter / 2 & 1) != 0;
        }

        /// <summary>
        /// Internal class representing the smallest element of
        /// contour pattern: two contour edge points
        /// </summary>
        class ContourSegment
        {
            /// <summary>
            /// Longitude and latitude are the x and y of the planar mapping, not geographic angles.
            /// </summary>
            public double FromLongitude;
            public double FromLatitude;
            public double ToLongitude;
            public double ToLatitude;
            public ContourSegment Next;
            public ContourSegment Previous;
        }

        /// <summary>
        /// Internal class representing all contour pattern parameters
        /// </summary>
        class Contour
        {
            /// <summary>
            /// The number of nodes in the ring; PointInsideContour visits exactly this many.
            /// </summary>
            public int NumberOfSegments;

            // Here we store a pointer to a linked list of segments
            public ContourSegment Segments;

            // Contour bounds
            public double MinimumLongitude;
            public double MaximumLongitude;
            public double MinimumLatitude;
            public double MaximumLatitude;
        }
    }
}
