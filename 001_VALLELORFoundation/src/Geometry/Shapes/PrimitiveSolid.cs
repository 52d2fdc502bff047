using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// An abstract base class for solids that cannot be decomposed into simpler geometries.
    /// </summary>
    abstract class PrimitiveSolid : Solid
    {
        /// <summary>
        /// A value indicating whether the specified point is within the solid.
        /// If negative, the specified point is outside the solid; if positive, the specified
        /// point is within the solid; if zero, the specified point is exactly on the solid's surface.
        /// </summary>
        public abstract double Enclosure(Coordinates.Cartesian point);

        /// <summary>
        /// Returns true indicating that any primitive solid is connected by definition.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                // A primitive has no parts, so it is always reported as connected.
                return true;
            }
        }
 
        /// <summary>
        /// Indicates whether a given point is within the solid.
        /// </summary>
        /// <param name="point">a <see cref="Cartesian"/> to be measured against.</param>
        /// <returns>a <see cref ="bool"/> indicating whether the point is enclosed within the solid.</returns>
        public override bool Encloses(Coordinates.Cartesian point)
        {
            // Strictly positive only: a point exactly on the surface, where Enclosure is zero, is
            // not enclosed.
            return Enclosure(point) > 0;
        }

        /// <summary>
        /// Returns a collection of enclosure descriptions of the primitive solid.  The returned
        /// collection has one description of the solid and indicates the type of enclosure function
        /// is unknown (i.e. there is not enough information to determine where within the primitive
        /// an encloses test fails.)
        /// </summary>
        public override EnclosureDescriptionCollection GetEnclosureDescriptions()
        {
            // One description wrapping this primitive's Enclosure function. Its type is Other
            // because no finer breakdown is available.
            return new EnclosureDescriptionCollection { new EnclosureDescription(Enclosure, EnclosureFunctionType.Other) };
        }
    }
}
