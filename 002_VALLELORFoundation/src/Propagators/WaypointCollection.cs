using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// A custom list of <see cref="Waypoint"/>.
    /// </summary>
    public class WaypointCollection : Collection<Waypoint>
    {
        /// <summary>
        /// Creates a new instance
        /// </summary>
        public WaypointCollection()
        {
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="list">List of items to copy from.</param>
        /// <exception cref="ArgumentNullException"><paramref name="list"/> is <c>null</c>.</exception>
        public WaypointCollection(IList<Waypoint> list)
            : base(list)
        {
        }
    }
}
