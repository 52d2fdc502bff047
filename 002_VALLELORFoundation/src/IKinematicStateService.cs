using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// A service that provides the reference frame (location and orientation) of an object.
    /// </summary>
    public interface IKinematicStateService
    {
        /// <summary>
        /// Gets the reference frame whose origin and axes give the position and orientation of the object.
        /// </summary>
        ReferenceFrame ReferenceFrame { get; }
    }
}
