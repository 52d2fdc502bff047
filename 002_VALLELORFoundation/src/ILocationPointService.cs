using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// A service that provides the point describing the location of an object.
    /// </summary>
    public interface ILocationPointService
    {
        /// <summary>
        /// Gets the point describing the location of the object.
        /// </summary>
        Point LocationPoint { get; }
    }
}
