using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Terrain
{
    ///<summary>
    /// A caching policy implementation that determines how terrain memory
    /// is loaded and unloaded.
    ///</summary>
    public abstract class TerrainCache
    {
        /// <summary>
        /// Gets the total size of the data currently held by this cache.
        /// </summary>
        public abstract long Size { get; }
        /// <summary>
        /// Gets the region that is up for eviction.
        /// </summary>
        public abstract TerrainRegion LeastRecentlyUsedRegion { get; }

        /// <summary>
        /// Notification that this region has been evicted.
        /// </summary>
        /// <param name="region">The region to operate on.</param>
        protected internal abstract void RemoveRegion(TerrainRegion region);
        /// <summary>
        /// A hook for the region to signal that it is being loaded.
        /// </summary>
        /// <param name="region">The region to operate on.</param>
        protected internal abstract void LoadRegion(TerrainRegion region);
        private TerrainCacheGroup m_group;

        ///<summary>
        /// Geta a reference to the group that contains this cache. Only one cache
        /// may exist in each group.
        ///</summary>
        public TerrainCacheGroup Group
        {
            get { return m_group; }
            // Only assembly code can assign the group, which keeps the rule of one cache per group
            // in the library's control.
            internal set { m_group = value; }
        }

        ///<summary>
        /// Constructs a new instance.
        ///</summary>
        protected TerrainCache() { }
    }
}
