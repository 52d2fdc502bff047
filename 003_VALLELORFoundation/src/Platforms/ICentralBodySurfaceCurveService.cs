namespace VALLELOR.Foundation.Platforms {
    using VALLELOR.Foundation;
    using VALLELOR.Foundation.Celestial;
    using VALLELOR.Foundation.Geometry.Shapes;
    using VALLELOR.Foundation.Infrastructure;

    /// <summary>
    /// Provides information about the surface curve on the <see cref="CentralBody.Ellipsoid"/>
    /// of a <see cref="CentralBody"/>.
    /// </summary>
    /// <remarks>
    /// This <see cref="IService"/> interface gives clients access to the central body and
    /// <see cref="EllipsoidSurfaceCurve"/> for platforms that can provide that information.
    /// In order for this interface to be usable, the platform must be at a fixed
    /// location on the ellipsoid's surface, the ellipsoid must not be scaled, and additionally for
    /// Earth it must not be in a polar region. As an example, constraints that depend on a platform
    /// having this service will evaluate to true when the requirement is satisfied and false if the
    /// requirement is not satisfied.
    /// </remarks>
    public interface ICentralBodySurfaceCurveService {

        /// <summary>
        /// Gets the central body for the <see cref="SurfaceCurve"/>.
        /// </summary>
        CentralBody CentralBody {
            // The platform must sit at a fixed location on an unscaled ellipsoid for this value to
            // be meaningful.
            get;
        }

        /// <summary>
        /// Gets the curve on the surface of the central body to which the platform is normal.
        /// </summary>
        EllipsoidSurfaceCurve SurfaceCurve {
            // The platform is normal to this curve; constraints that rely on this service evaluate
            // to false when the fixed-location requirements are not met.
            get;
        }
    }
}
