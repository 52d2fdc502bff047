using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Terrain
{
	/// <summary>
	/// Base class representing a 2-dimensional region of terrain data that can be independently loaded
	/// or unloaded.
	/// </summary>
	/// <remarks>
	/// The <see cref="TerrainRegion"/> class can represent any two-dimensional region of terrain
	/// data whether it be a single file or a fraction of a larger file.
	/// </remarks>
    public abstract class TerrainRegion : IEquatable<TerrainRegion>
	{
		private TerrainCache m_cache;
		private TerrainCacheTimeStamp m_lastAccess;
		private TerrainRegionStatus m_status;
		private Boolean m_isLockedInMemory;

		/// <summary>
		/// Gets the size, in bytes, of this instance.
		/// </summary>
		public abstract long Size { get; }

		/// <inheritdoc/>
		public abstract bool Equals(TerrainRegion other);

		/// <summary>
		/// Gets the cache holding this region.
		/// </summary>
		public TerrainCache Cache
		{
			get { return m_cache; }
		}

		/// <summary>
		/// Gets the time stamp of the last access of this region.
		/// </summary>
		public TerrainCacheTimeStamp LastAccess
		{
			get { return m_lastAccess; }
		}

		/// <summary>
		/// Gets or sets the status of the data in this instance.
		/// </summary>
		public TerrainRegionStatus Status
		{
			get { return m_status; }
			set { m_status = value; }
		}

		/// <summary>
		/// Gets or sets whether this instance is locked in memory preventing it from being unloaded due to being
		/// the least recently used when resizing the cache.
		/// </summary>
		public Boolean IsLockedInMemory
		{
			get { return m_isLockedInMemory; }
			set { m_isLockedInMemory = value; }
		}

		/// <summary>
		/// Creates a new instance and records its access time in the cache.
		/// </summary>
		/// <param name="cache">The <see cref="TerrainCache"/> that is creating and holding this
		/// instance.</param>
		protected TerrainRegion(TerrainCache cache)
		{
			m_cache = cache;
			// The cache must be set before this call, because the time stamp is read through it;
			// creation counts as an access.
			UpdateLastAccess();
		}

		/// <summary>
		/// Updates the time stamp of this instance.
		/// </summary>
		public void UpdateLastAccess()
		{
			// The stamp comes from the cache group's clock, which orders regions by recency when
			// choosing which to unload.
			m_lastAccess = m_cache.Group.CurrentTimeStamp;
		}

		/// <summary>
		/// Loads this <see cref="TerrainRegion"/> from disk or whatever source it is providing data
		/// from.
		/// </summary>
		internal void Load()
		{
			// Loading is delegated to the owning cache.
			m_cache.LoadRegion(this);
		}

		/// <summary>
		/// Unloads this <see cref="TerrainRegion"/> by removing it from its cache.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">If <see cref="IsLockedInMemory"/> is
		/// <c>true</c>, this method will throw this exception.</exception>
		internal void Unload()
		{
			// A locked region refuses to unload; IsLockedInMemory must be cleared first.
			if (m_isLockedInMemory)
			{
				throw new InvalidOperationException(ModelsLocalization.CannotUnloadLockedRegion);
			}

			m_cache.RemoveRegion(this);
		}
	}
}
