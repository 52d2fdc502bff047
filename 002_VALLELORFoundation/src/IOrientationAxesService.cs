using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// A service that provides the axes describing the orientation of an object.
    /// </summary>
    public interface IOrientationAxesService
    {
        /// <summary>
        /// Gets the axes describing the orientation of the object.
        /// </summary>
        Axes OrientationAxes { get; }
    }
}
