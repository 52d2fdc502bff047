using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Class used to build up complex geometries from the primitive shapes.  Can be used
    /// to build building, on box shapes, etc.
    /// </summary>
    class ComplexSolid : Solid
    {
        /// <summary>
        /// Returns false indicating the the complex solid is not guaranteed connected every place regardless
        /// of how connected the primitives are.  It is safer to assume that complex solids are never connected.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                // Reported false whatever the parts are, because the combination is not checked
                // for connectedness.
                return false;
            }
        }
        /// <summary>
        /// Initializes an instance
        /// </summary>
        /// <param name="solids">The solids that define this solid.</param>
        public ComplexSolid(List<Solid> solids)
        {
            // The list is kept by reference, so later changes to the caller's list change this
            // solid.
            m_solids = solids;
        }


        /// <summary>
        /// Returns whether the point is within all of the primitive solids that define this solid
        /// </summary>
        /// <param name="point">The point to test.</param>
        public override bool Encloses(Cartesian point)
        {
            // The solid is the intersection of its parts. An empty list encloses every point.
            foreach (Solid solide in m_solids)
            {
                if (!solide.Encloses(point))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Return a collection of enclosure descriptions from this figure's composed primitives.
        /// </summary>
        public override EnclosureDescriptionCollection GetEnclosureDescriptions()
        {
            EnclosureDescriptionCollection result = new EnclosureDescriptionCollection();
            foreach (Solid solide in m_solids)
            {
                // Descriptions are flattened in list order, including those of nested complex
                // solids.
                result.AddRange(solide.GetEnclosureDescriptions());
            }
            return result;
        }

        List<Solid> m_solids = null;
    }
}
