using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// A service through which the orientation axes of an object can be set.
    /// </summary>
    public interface ISetOrientationAxesService
    {
        /// <summary>
        /// Gets or sets the orientation axes of the object.
        /// </summary>
        Axes OrientationAxes { get; set; }
    }
}
