using System;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// Provides data for the <see cref="IPlatformBatch.PlatformAdded"/> event.
    /// </summary>
    public class PlatformAddedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the reference passed to the constructor; no null check is made here, so a null
        /// platform is carried through to handlers.
        /// </summary>
        private Platform m_platform;

        /// <summary>
        /// Gets the <see cref="Platform"/> that has been added to the batch.
        /// </summary>
        public Platform Platform
        {
            get { return m_platform; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformAddedEventArgs"/> class.
        /// </summary>
        /// <param name="platform">Platform added.</param>
        public PlatformAddedEventArgs(Platform platform)
        {
            m_platform = platform;
        }
    }
}
