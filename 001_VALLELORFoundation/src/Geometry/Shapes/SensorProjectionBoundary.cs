using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Represents the boundary of a sensor or projection. Boundaries are represented as Curves, and
    /// boundaries, which are holes in other boundaries, are stored as child boundaries. They share
    /// the same cross section as the parent boundary, but their projection is the opposite.
    /// </summary>
    public class SensorProjectionBoundary
    {
        /// <summary>
        /// Gets the boundary curve.
        /// </summary>
        [Obsolete("Please use BoundaryCurve instead.")]
        public Curve Boundary
        {
            get
            {
                // Same value as BoundaryCurve.
                return BoundaryCurve;
            }
        }

        /// <summary>
        /// Gets the boundary curve.
        /// </summary>
        public Curve BoundaryCurve
        {
            get
            {
                // No segments gives null, so callers must handle a boundary that has nothing added
                // yet.
                if (BoundaryCurveSegments.Count == 0)
                {
                    return null;
                }
                else if (BoundaryCurveSegments.Count == 1)
                {
                    // A single segment is returned directly, not wrapped.
                    return BoundaryCurveSegments[0];
                }
                // Several segments are combined into a new ComplexCurve on every read. Repeated
                // reads give distinct instances, so keep the result if it is used more than once.
                return new ComplexCurve(BoundaryCurveSegments);
            }
        }
        private Curve m_boundaryCurve;
        
        /// <summary>
        /// Gets the collection of curves that define the boundary.
        /// Use this property to add and remove curve segments from the boundary.
        /// </summary>
        public CurveCollection BoundaryCurveSegments 
        { 
            get 
            {
                return m_curveSegments; 
            } 
        }

        /// <summary>
        /// Gets the collection of curves that define the boundary holes.
        /// Use this property to add and remove boundary curves from the holes.
        /// </summary>
        public SensorProjectionBoundaryCollection Holes 
        { 
            get 
            { 
                // Each hole is itself a SensorProjectionBoundary, so a hole can carry its own
                // segments, holes and horizons.
                return m_holes; 
            } 
        }
        private SensorProjectionBoundaryCollection m_holes = new SensorProjectionBoundaryCollection();

        /// <summary>
        /// Gets the collection of horizons that may be obscuring.
        /// Use this property to add and remove horizons from the boundary.
        /// </summary>
        public SensorProjectionHorizonCollection Horizons 
        { 
            get 
            { 
                return m_horizons; 
            } 
        }
        private SensorProjectionHorizonCollection m_horizons = new SensorProjectionHorizonCollection();

        /// <summary>
        /// Segments are edited in place through BoundaryCurveSegments, which has no setter.
        /// </summary>
        private CurveCollection m_curveSegments = new CurveCollection();

        /// <summary>
        /// Initializes a new instance with a default constructor.
        /// </summary>
        public SensorProjectionBoundary()
        {
        }

        /// <summary>
        /// Initializes a new instance with the specified boundary.
        /// </summary>
        /// <param name="boundary"> the <see cref="Curve"/> defining the boundary for this instance.</param>
        /// <param name="holes"> the <see cref="Curve"/>s defining holes inside this boundary instance.</param>
        [Obsolete("Please use the default constructor instead.")]
        public SensorProjectionBoundary(Curve boundary, List<Curve> holes)
            : this(boundary, holes == null ? null : holes.ToArray())
        {
        }

        /// <summary>
        /// Initializes a new instance with the specified boundary.
        /// </summary>
        /// <param name="boundary"> the <see cref="Curve"/> defining the boundary for this instance.</param>
        [Obsolete("Please use the default constructor instead.")]
        public SensorProjectionBoundary(Curve boundary)
        {
            m_boundaryCurve = boundary;
            if (boundary != null)
            {
                m_curveSegments.Add(boundary);
            }
        }

        /// <summary>
        /// Initializes a new instance with the specified boundary.
        /// </summary>
        /// <param name="boundary"> the <see cref="Curve"/> defining the boundary for this instance.</param>
        /// <param name="holes"> the <see cref="Curve"/>s defining holes inside this boundary instance.</param>
        [Obsolete("Please use the default constructor instead.")]
        public SensorProjectionBoundary(Curve boundary, params Curve[] holes)
        {
            m_boundaryCurve = boundary;
            if (boundary != null)
            {
                m_curveSegments.Add(boundary);
            }
            // A null holes array leaves Holes empty. The List overload also passes null on when
            // its list is null.
            if (holes != null)
            {
                for (int i = 0; i < holes.Length; ++i)
                {
                    Curve holeBoundary = holes[i];
                    // Each hole curve is wrapped through the single-curve constructor, so that
                    // hole's own Holes stay empty.
                    m_holes.Add(new SensorProjectionBoundary(holeBoundary));
                }
            }
        }
    }
}
