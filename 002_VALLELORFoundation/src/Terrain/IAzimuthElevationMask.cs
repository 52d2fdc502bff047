using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Terrain
{
    /// <summary>
    /// This class represents an azimuth elevation mask, a series of points around a center
    /// that can be either transparent or opaque.
    /// </summary>
    public interface IAzimuthElevationMask
    {
        /// <summary>
        /// Gets the cartographic position, which must be bound to the terrain region.
        /// </summary>
        Cartographic Position { get; }

        /// <summary>
        /// Gets the central body relative to which <see cref="Position"/> is defined.
        /// </summary>
        CentralBody CentralBody { get; }

        /// <summary>
        /// Returns the maximum elevation between -90 and 90 degrees for which the receiver is obscured when looking in the specified
        /// azimuth and at the specified distance.  Nan is returned if the receiver is not obscured.
        /// </summary>
        /// <param name="azimuth">A value in the range 0 to 2π indicating the direction in which to look for terrain.</param>
        /// <param name="distance">The distance from <see cref="Position"/> at which to look for terrain.</param>
        double GetMaximumObscuredElevation(double azimuth, double distance);
    }
}
