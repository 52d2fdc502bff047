using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Represents the spatial points outside a primitive solid geometry.
    /// </summary>
    internal class ComplementSolid : PrimitiveSolid
    {
        private PrimitiveSolid m_solid;

        /// <summary>
        /// Constructs a new instance of the <see cref="ComplementSolid"/> class.
        /// </summary>
        /// <param name="solid">The shape to represent the complement of.</param>
        public ComplementSolid(PrimitiveSolid solid)
        {
            // Stored by reference, not copied, so Enclosure follows the solid's current state. A
            // null solid is not rejected here and fails only on the first Enclosure call.
            m_solid = solid;
        }

        /// <summary>
        /// Determines whether the point is in the complement of the solid.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>Returns the negation of the result from <see cref="Solid.Enclosure"/> 
        /// called on the point and solid this class represents the complement of.</returns>
        /// <remarks>
        /// Returns the negation of the result from <see cref="Solid.Enclosure"/> called on the point and solid this class represents 
        /// the complement of. Should be negative (less than zero) if the point is inside the shape and positive (greater than zero) if the point is outside the shape.
        /// </remarks>
        public override double Enclosure(Cartesian point)
        {
            // Negating swaps inside and outside: -2 for the solid gives 2 here, and a boundary
            // point (0) stays 0.
            return -m_solid.Enclosure(point);
        }
    }
}
