namespace VALLELOR.Foundation.Platforms {
    using VALLELOR.Foundation.Celestial;
    using VALLELOR.Foundation.Geometry.Shapes;
    using VALLELOR.Foundation.Infrastructure;

    /// <summary>
    /// Provides information about the surface region on the <see cref="CentralBody.Ellipsoid"/>
    /// of a <see cref="CentralBody"/>.
    /// </summary>
    /// <remarks>
    /// This <see cref="IService"/> interface gives clients access to the central body and
    /// <see cref="EllipsoidSurfaceRegion"/> for enclosures that can provide that information.
    /// </remarks>
    public interface ICentralBodySurfaceRegionService {

        /// <summary>
        /// Gets the central body for the <see cref="SurfaceRegion"/>.
        /// </summary>
        CentralBody CentralBody {
            // This is the body whose ellipsoid holds the region returned by SurfaceRegion.
            get;
        }

        /// <summary>
        /// Gets the region on the surface of the central body to which the array is normal.
        /// </summary>
        EllipsoidSurfaceRegion SurfaceRegion {
            // The array is normal to this region, which lies on the ellipsoid of CentralBody.
            get;
        }
    }
}
