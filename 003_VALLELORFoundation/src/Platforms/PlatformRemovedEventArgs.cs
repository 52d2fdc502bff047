using System;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// Arguments for platform events.
    /// </summary>
    /// <remarks>
    ///  PlatformRemovedEventArgs is used by PlatformCollection to notify an event has occured for a given platform.
    /// </remarks>
    /// <seealso cref="PlatformCollection"/>
    /// <seealso cref="PlatformRemovedEventHandler"/>
    public class PlatformRemovedEventArgs
        : EventArgs
    {
        /// <summary>
        /// Set only in the constructor; the payload cannot be changed after the event is raised.
        /// </summary>
        Platform m_platform;

        /// <summary>
        /// The platform with which the event is associated.
        /// </summary>
        /// <remarks>
        ///  The platform may be null, meaning the event is not specific to a particular platform.
        /// </remarks>
        public Platform Platform
        {
            get { return m_platform; }
        }

        /// <summary>
        /// Initializes a new instance of the PlatformRemovedEventArgs class with the specified platform.
        /// </summary>
        /// <param name="platform">The platform with which the event is associated.</param>
        public PlatformRemovedEventArgs(Platform platform)
        {
            // Null is accepted, meaning the event is not tied to one platform.
            m_platform = platform;
        }
    }
}
