using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Abstract class that describes a figure.
    /// </summary>
    public abstract class Figure
    {
        /// <summary>
        /// Returns true if the whole figure composed of one connected part; however, 
        /// if there are disconnected parts of the figure this method will return false.
        /// </summary>
        public abstract bool IsConnected { get; }
    }

    /// <summary>
    /// Abstract class that describes a solid figure.
    /// </summary>
    public abstract class Solid : Figure
    {
        /// <summary>
        /// Indicates whether a given point is within the solid.
        /// </summary>
        /// <param name="point">a <see cref="Cartesian"/> to be measured against.</param>
        /// <returns>a <see cref ="bool"/> indicating whether the point is enclosed within the solid.</returns>
        public abstract bool Encloses(Cartesian point);

        /// <summary>
        /// Returns a collection of enclosure descriptions of the solid.  If the solid
        /// is composed of primitives, a description of each primitive is returned;
        /// if not, a description of the solid itself is returned.
        /// </summary>
        public abstract EnclosureDescriptionCollection GetEnclosureDescriptions();
    }
}
