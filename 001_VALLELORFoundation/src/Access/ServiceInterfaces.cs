using System;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// An object that has a location.
    /// </summary>
    public interface ILocationPointService
    {
        /// <summary>Gets the point at which the object is located.</summary>
        Point LocationPoint { get; }
    }

    /// <summary>
    /// An object whose position and orientation are given by a reference frame.
    /// </summary>
    public interface IKinematicStateService
    {
        /// <summary>Gets the frame whose origin and axes are the object's position and orientation.</summary>
        ReferenceFrame ReferenceFrame { get; }
    }

    /// <summary>
    /// An object that has a parent object.
    /// </summary>
    public interface IParentService
    {
        /// <summary>Gets the parent, or null.</summary>
        IServiceProvider Parent { get; }
    }
}
