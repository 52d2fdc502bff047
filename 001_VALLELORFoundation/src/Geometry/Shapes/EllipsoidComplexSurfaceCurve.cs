using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Represents a continuous curve on the surface of an ellipsoid composed of two or more
    /// curves.
    /// </summary>
    /// <remarks>
    /// This class allows for surface curves of different types to be combined into a single
    /// continuous curve.  For example, a continuous surface curve composed of a 
    /// <see cref="EllipsoidGeodesic">geodesic</see>, a 
    /// <see cref="EllipsoidRhumbLine">rhumb line</see>, and 
    /// <see cref="PrimitiveEllipsoidCircle">circle</see>.  The curves must be listed in 
    /// order from initial to final point of the continuous curve.
    /// 
    /// It is assumed that all the coordinates are cartographic and in  the same ellipsoid 
    /// to optimize the evaluation time. This class does not handle different heights 
    /// or ellipsoids.
    /// </remarks>
    public class EllipsoidComplexSurfaceCurve : EllipsoidSurfaceCurve
    {
        #region EllipsoidSurfaceCurve Abstract Method Implementations

        /// <inheritdoc />
        public override Cartographic InitialPoint
        {
            get { return m_initial; }
        }

        /// <inheritdoc />
        public override Cartographic FinalPoint
        {
            get { return m_final; }
        }

        /// <inheritdoc />
        public override double SurfaceDistance
        {
            get { return m_arcLength; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the curves that compose this composite curve.
        /// </summary>
        public IEnumerable<EllipsoidSurfaceCurve> Curves
        {
            // A read-only view, so callers cannot alter the component list.
            get { return new ReadOnlyListSubset<EllipsoidSurfaceCurve>(m_curves, m_curves.Count); }
        }

        /// <inheritdoc />
        public override Ellipsoid Ellipsoid
        {
            // Taken from the first component; the class assumes all components share one
            // ellipsoid.
            get { return m_curves[0].Ellipsoid; }
        }
        #endregion

        #region EllipsoidSurfaceCurve Abstract Method Implementations
        /// <inheritdoc />
        public override Cartographic InterpolateUsingFraction(double fraction)
        {
            return InterpolateUsingSurfaceDistance(fraction * m_arcLength);
        }

        /// <inheritdoc />
        public override Cartographic InterpolateUsingSurfaceDistance(double surfaceDistance)
        {
            // This must run before the range check and the search. It absorbs rounding just above
            // the total, such as fraction 1.0 times the length. At the exact total the loop below
            // would also step past the last component.
            if (Math.Abs(surfaceDistance - m_arcLength) < 1e-14)
            {
                return m_final;
            }
            if (surfaceDistance < 0.0 || surfaceDistance > m_arcLength)
            {
                throw new ArgumentOutOfRangeException("surfaceDistance");
            }

            int index = 0;
            double previous = 0;

            // Go from 0 to the first subcurve on the list that was greater than or equal
            while (index < m_arcLengths.Count && surfaceDistance >= m_arcLengths[index])
            {
                previous = m_arcLengths[index];
                index++;                
            }

            // A distance at a component boundary returns that component's initial point directly.
            // For example, distance 3 above returns the second curve's start.
            if (Math.Abs(surfaceDistance - previous) < 1e-12)
            {
                return m_curves[index].InitialPoint;
            }

            return m_curves[index].InterpolateUsingSurfaceDistance(surfaceDistance - previous);
        }

        /// <inheritdoc />
        public override CartographicExtent ComputeCartographicExtent()
        {
            // The union of every component's extent. This needs at least one component.
            CartographicExtent cartographicExtent = m_curves[0].ComputeCartographicExtent();
            for (int i = 1; i < m_curves.Count; i++)
            {
                cartographicExtent = cartographicExtent.Union(m_curves[i].ComputeCartographicExtent());
            }
            return cartographicExtent;
        }

        /// <inheritdoc />
        public override IEnumerable<Cartographic> GetDiscretePoints(double granularity)
        {
            if (granularity <= 0)
            {
                throw new ArgumentOutOfRangeException("granularity", CoreLocalization.GranularityMustBePositive);
            }

            List<Cartographic> cartographicList = new List<Cartographic>();
            cartographicList.Add(InitialPoint);
            foreach (EllipsoidSurfaceCurve curve in Curves)
            {
                // The initial point of each component curve is the same node as the final 
                // point of the previous one, which would be duplicated by just concatenating 
                // the lists. Therefore, we remove the initial point of every component curve.
                List<Cartographic> curveList = new List<Cartographic>(curve.GetDiscretePoints(granularity));                
                // Each component's list starts with its initial point, so removing it leaves the
                // shared joint only once. Node spacing restarts at every joint.
                curveList.RemoveAt(0);

                cartographicList.AddRange(curveList);
            }
            return cartographicList;
        }
        #endregion

        #region Private Implementation

        private EllipsoidComplexSurfaceCurve()
        {
            m_curves = new List<EllipsoidSurfaceCurve>();
            m_arcLengths = new List<double>();
        }

        internal EllipsoidComplexSurfaceCurve(params EllipsoidSurfaceCurve[] curves)
        {
            m_curves = new List<EllipsoidSurfaceCurve>();
            m_arcLengths = new List<double>();
            // An empty array fails here with an index error.
            m_initial = curves[0].InitialPoint;
            m_final = curves[curves.Length - 1].FinalPoint;
            double length = 0.0;
            Cartographic currentPoint = m_initial;

            for (int i = 0; i < curves.Length; i++)
            {
                // Components must join exactly, by Equals with no tolerance. The first is compared
                // against m_initial, which is its own start.
                if (!curves[i].InitialPoint.Equals(currentPoint))
                {
                    throw new InvalidOperationException(CoreLocalization.CurveNotConnected);
                }

                length += curves[i].SurfaceDistance;
                // Stores the running total as each component's end distance. For example, lengths
                // 3 and 5 store 3 and then 8.
                m_arcLengths.Add(length);
                m_curves.Add(curves[i]);

                currentPoint = curves[i].FinalPoint;
            }
            m_arcLength = length;
        }

        /// <summary>
        /// Creates an <see cref="EllipsoidComplexSurfaceCurve"/> from a series of curves.  The curves
        /// must be listed not only from initial to final point of this complex curve, but also in 
        /// the same ellipsoid.  
        /// </summary>
        /// <param name="curves">A series of <see cref="EllipsoidSurfaceCurve"/>s, in order from the
        /// initial to final point of this combined curve.</param>
        /// <returns>An EllipsoidComplexSurfaceCurve composed of the specified series of ellipsoid 
        /// surface curves.</returns>
        public static EllipsoidComplexSurfaceCurve CreateCurve(params EllipsoidSurfaceCurve[] curves)
        {
            return new EllipsoidComplexSurfaceCurve(curves);
        }

        /// <summary>
        /// Creates a new <see cref="EllipsoidComplexSurfaceCurve"/> from a series of nodes defined
        /// by a shape ellipsoid's geodesic curve.  Due to the constraints of the geodesic curve no 
        /// longer representing the shortest distance over the nodes, nodes may be repeated.
        /// </summary>
        /// <param name="shape">The <see cref="Ellipsoid"/> shape that the curve resides on.</param>
        /// <param name="nodes">The geodetic nodes for this complex geodesic.</param>
        /// <returns>An EllipsoidComplexSurfaceCurve made of the specified nodes.</returns>
        public static EllipsoidComplexSurfaceCurve CreateGeodesic(Ellipsoid shape,
                                                                  IEnumerable<Cartographic> nodes)
        {
            // The nodes are copied so the sequence is enumerated once and can be indexed.
            List<Cartographic> cartographicNodes = new List<Cartographic>(nodes);
            if (cartographicNodes.Count < 2)
            {
                throw new ArgumentOutOfRangeException("nodes", CoreLocalization.TooFewNodesForCurve);
            }

            // n nodes give n-1 geodesics over consecutive pairs, so each segment starts at the
            // previous segment's end node.
            EllipsoidGeodesic[] geodesics = new EllipsoidGeodesic[cartographicNodes.Count - 1];
            for (int i = 0; i < (cartographicNodes.Count - 1); ++i)
            {
                geodesics[i] = new EllipsoidGeodesic(shape,
                                                     cartographicNodes[i],
                                                     cartographicNodes[i + 1]);
            }
            return new EllipsoidComplexSurfaceCurve(geodesics);
        }

        /// <summary>
        /// Creates a new <see cref="EllipsoidComplexSurfaceCurve"/> from a series of nodes
        /// defined by a shape ellipsoid's rhumb line. 
        /// </summary>
        /// <param name="shape">The <see cref="Ellipsoid"/> shape that the curve resides on.</param>
        /// <param name="nodes">The geodetic nodes for this complex curve.</param>
        /// <returns>An EllipsoidComplexSurfaceCurve made of the specified nodes.</returns>
        public static EllipsoidComplexSurfaceCurve CreateRhumbLine(Ellipsoid shape, 
                                                                   IEnumerable<Cartographic> nodes)
        {
            List<Cartographic> cartographicNodes = new List<Cartographic>(nodes);
            if (cartographicNodes.Count < 2)
            {
                throw new ArgumentOutOfRangeException("nodes", CoreLocalization.TooFewNodesForCurve);
            }

            // As with geodesics: consecutive node pairs, n nodes giving n-1 rhumb lines.
            EllipsoidRhumbLine[] rhumblines = new EllipsoidRhumbLine[cartographicNodes.Count - 1];
            for (int i = 0; i < (cartographicNodes.Count - 1); ++i)
            {
                rhumblines[i] = new EllipsoidRhumbLine(shape, 
                                                       cartographicNodes[i], 
                                                       cartographicNodes[i + 1]);
            }
            return new EllipsoidComplexSurfaceCurve(rhumblines);
        }
        #endregion

        #region Private Data
        // Endpoints of the complete curve
        private Cartographic m_initial;
        private Cartographic m_final;

        // Component curves
        private IList<EllipsoidSurfaceCurve> m_curves;
        /// <summary>
        /// The cumulative end distance of each component, in the same order as m_curves.
        /// </summary>
        private IList<double> m_arcLengths;
 
        private double m_arcLength;
        #endregion
    }
}
