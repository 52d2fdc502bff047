using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Terrain
{
    /// <summary>
    /// A service that provides an AzimuthElevationMask.
    /// </summary>
    public interface IAzimuthElevationMaskService
    {
        /// <summary>
        /// Gets the azimuth elevation mask.
        /// </summary>
        IAzimuthElevationMask Mask { get; }
    }
}
