namespace VALLELOR.Foundation.Terrain
{
    /// <summary>
    /// The status of a <see cref="TerrainRegion"/>.
    /// </summary>
    public enum TerrainRegionStatus
    {
        /// <summary>
        /// The region has been requested but not yet loaded.
        /// </summary>
        Requested,

        /// <summary>
        /// The region has started loading, but not all of the data has been loaded yet.
        /// </summary>
        Loading,

        /// <summary>
        /// The region has been fully loaded.
        /// </summary>
        Loaded
    }
}
