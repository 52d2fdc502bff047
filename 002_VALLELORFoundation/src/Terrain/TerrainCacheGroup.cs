using System;
using System.Threading;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Terrain
{
    ///<summary>
    ///Makes a specified grouping of <see cref="TerrainCache"/> objects load and unload their terrain 
    ///files loading tasks in a separate thread.
    ///</summary>
    public class TerrainCacheGroup
    {
        private enum Status
		{
			Starting = 0,
			Running = 1,
			Stopping = 2,
			Stopped = 3
		} ;

        /// <summary>
        /// The default group is created during type initialization, so its background thread starts
        /// the first time the class is touched.
        /// </summary>
        static readonly TerrainCacheGroup s_default = new TerrainCacheGroup();

        private Status m_status = Status.Stopped;
        private TerrainRegion m_loadingRegion;

        private const int MaximumActiveRequests = 10;

        private readonly List<Infrastructure.WeakReference<TerrainCache>> m_caches = new List<Infrastructure.WeakReference<TerrainCache>>();

        private readonly List<TerrainRegion> m_requestedRegions = new List<TerrainRegion>();

        private TerrainCacheTimeStamp m_currentTimeStamp = new TerrainCacheTimeStamp();

        /// <summary>
        /// 64 MB: 1024 * 1024 bytes per MB times 64 gives 67,108,864 bytes.
        /// </summary>
        private long m_maximumSize = (1024 * 1024) * 64; // 64 MB
        private readonly object m_lockObject = new object();

        private Exception  m_unhandledException;

        /// <summary>
        /// Initializes a new instance and starts its cache thread.
        /// </summary>
        public TerrainCacheGroup()
        {
            StartCacheThread();
        }

        /// <summary>
        /// Gets a read-only default instance of a <see cref="TerrainCacheGroup"/>.
        /// </summary>
        /// <remarks>
        /// The default <see cref="TerrainCacheGroup"/> is held in a static field and lives
        /// for the life of the application.
        /// </remarks>
        public static TerrainCacheGroup Default
        {
            get
            {
                return s_default;
            }
        }
    
        ///<summary>
        ///Gets and sets the approximate maximum memory in Bytes that should be allocated to loaded terrain tiles.
        ///Note that actual total usage might exceed this limit because more than one 
        ///group can be loaded into <see cref="TerrainCache"/> depending on the camera position.
        ///</summary>
        public long MaximumSize
        {
            get
            {
                return m_maximumSize;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                m_maximumSize = value;
            }
        }

        /// <summary>
        /// Gets a time stamp representing the current time in a TerrainCache's frame of reference.
        /// </summary>
        /// <remarks>
        /// A TerrainCacheTimeStamp uses a local system of time for unloading entities from the cache, 
        /// instead of Julian Date.
        /// </remarks>
        public TerrainCacheTimeStamp CurrentTimeStamp
        {
            get
            {
                // Each read advances the shared stamp by one, so reading this property is not free
                // of side effects; callers get an ever-increasing value but the same object each
                // time.
                ++m_currentTimeStamp.TimeStamp;
                return m_currentTimeStamp;
            }
        }
    
        /// <summary>
        /// Start a thread reserved specifically for the caching work and initialize the list of requested data files.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the thread of this group is already running.</exception>
        public void StartCacheThread()
        {
            lock (m_lockObject)
            {
                // Only a fully stopped group may start again; Starting counts as running, so a
                // second call right after construction throws.
                if (m_status != Status.Stopped)
                {
                    throw new InvalidOperationException(
                        ModelsLocalization.TerrainCacheGroupThreadAlreadyRunning);
                }

                // Clear any error and leftover queue from a previous run before the new thread
                // begins.
                m_unhandledException = null;
                m_requestedRegions.Clear();
                m_loadingRegion = null;

                m_status = Status.Starting;
            }

            // A background thread does not keep the process alive, so the default group never
            // blocks application exit.
            Thread newCacheThread = new Thread(ThreadEntry) { IsBackground = true };

            // Create a separate thread to store tiles requested by all terrain caches sharing this group. 
            newCacheThread.Start();
        }

        /// <summary>
        /// Stop a currently running TerrainCacheGroup thread normally.
        /// </summary>
        public void StopCacheThread()
        {
            lock (m_lockObject)
            {
                if (m_status == Status.Stopping || m_status == Status.Stopped)
                {
                    throw new InvalidOperationException(
                        ModelsLocalization.TerrainCacheGroupThreadStopped);
                }

                // A null entry acts as the stop marker; the loader thread exits when it reaches it
                // at the head of the queue.
                m_status = Status.Stopping;
                m_requestedRegions.Add(null);

                // Wake the loader if it is waiting, then block until it reports Stopped; Wait
                // releases the lock so the loader can take it.
                Monitor.Pulse(m_lockObject);
                while (m_status != Status.Stopped)
                {
                    Monitor.Wait(m_lockObject);
                }
            }
        }

        /// <summary>
        /// The entry point of the cache thread. Loads the requested regions one at a time
        /// until the thread is asked to stop.
        /// </summary>
        private void ThreadEntry()
        {
            lock (m_lockObject)
            {
                m_status = Status.Running;
            }

            try
            {
                // Loop until the null stop marker is dequeued; each pass takes one region under
                // the lock and loads it outside the lock.
                for (; ; )
                {
                    lock (m_lockObject)
                    {
                        if (m_requestedRegions.Count > 0)
                        {
                            m_loadingRegion = m_requestedRegions[0];
                            if (m_loadingRegion == null)
                            {
                                m_requestedRegions.Clear();
                                break;
                            }
                            m_loadingRegion.Status = TerrainRegionStatus.Loading;
                        }
                        else
                        {
                            // After a wake-up the queue may still be empty, in which case the
                            // Remove below removes nothing and the current loading region is
                            // reloaded.
                            Monitor.Wait(m_lockObject);
                            if (m_requestedRegions.Count > 0)
                            {
                                m_loadingRegion = m_requestedRegions[0];
                                if (m_loadingRegion == null)
                                {
                                    m_requestedRegions.Clear();
                                    break;
                                }
                                m_loadingRegion.Status = TerrainRegionStatus.Loading;
                            }
                        }
                        // Removing by value also covers the case where the queue was empty after
                        // waking, since Remove returns false then.
                        m_requestedRegions.Remove(m_loadingRegion);
                    } // end lock

                    // Loading runs without holding the lock so that requests can keep arriving
                    // during slow file work.
                    LoadRegion(m_loadingRegion);
                    m_loadingRegion = null;
                }
            }
            catch (Exception ex)
            {
                // The error is kept and rethrown to the next caller of RequestRegionLoad; the
                // thread then ends as Stopped.
                m_unhandledException = ex;
            }

            lock (m_lockObject)
            {
                // Pulse releases StopCacheThread, which waits for this status.
                m_status = Status.Stopped;
                Monitor.Pulse(m_lockObject);
            } // end lock
        }

        /// <summary>
        /// A helper method for LoadRegion.
        /// Get the total amount of memory currently being taken up by TerrainCaches in the group.
        /// Go through the caches in the group to find the least recently used region.
        /// </summary>
        /// <param name="totalSize">The total size of all caches in the group.</param>
        /// <param name="lruRegion">The least recently used region of the group.</param>
        private void GetCacheInformation(out long totalSize, out TerrainRegion lruRegion)
        {
            totalSize = 0;
            lruRegion = null;
            // Caches list has its own lock, separate from the request queue lock.
            lock (m_caches)
            {
                for (int i = 0; i < m_caches.Count; ++i)
                {
                    TerrainCache cache = m_caches[i].Target;
                    if (cache == null)
                    {
                        // Caches that were garbage-collected are dropped; the index steps back so
                        // the next entry is not skipped.
                        m_caches.RemoveAt(i);
                        --i;
                        continue;
                    }

                    totalSize += cache.Size;
                    TerrainRegion region = cache.LeastRecentlyUsedRegion;
                    // A null lruRegion is replaced even by a null region, so a cache with no
                    // regions never blocks a later candidate.
                    if (lruRegion == null || (region != null && region.LastAccess < lruRegion.LastAccess))
                    {
                        lruRegion = region;
                    }
                }
            } // end lock
        }


        /// <summary>
        /// Loads a <see cref="TerrainRegion"/> into its <see cref="TerrainCache"/> if the cache has not gone over size limits.
        /// If the TerrainCache is over size, unload a <see cref="TerrainRegion"/> in the cache from memory least recently used.
        /// With a timestamp from the camera, compare regions to determine which region is least recently used, and remove that region.
        /// </summary>
        /// <param name="region">The region to load.</param>
        private void LoadRegion(TerrainRegion region)
        {
            long totalSize;
            TerrainRegion lruRegion;
            GetCacheInformation(out totalSize, out lruRegion);

            // Evict least recently used regions until the group fits under MaximumSize or nothing
            // is left to evict.
            while (lruRegion != null && totalSize > MaximumSize)
            {
                // An unlocked new region older than or as old as every loaded region is not worth
                // evicting for, so it is skipped without loading.
                if (!region.IsLockedInMemory && region.LastAccess <= lruRegion.LastAccess)
                {
                    // No more unlocked areas older than our *new* region to load.
                    return;
                }

                lruRegion.Unload();

                // Recompute after each unload because sizes and the oldest region both change.
                GetCacheInformation(out totalSize, out lruRegion);
            }

            region.Load();
        }

        ///<summary>
        ///Add a TerrainCache to this group.
        ///</summary>
        ///<param name="cache">The TerrainCache to add.</param>
        public void AddCache(TerrainCache cache)
        {
            // The group is recorded on the cache so RequestRegionLoad can check that regions
            // belong to this group.
            lock (m_caches)
            {
                cache.Group = this;
                // Held weakly so the group never keeps an otherwise unused cache alive.
                m_caches.Add(new Infrastructure.WeakReference<TerrainCache>(cache));
            }
        }

        /// <summary>
        ///Request data files in a separate thread for a <see cref="TerrainRegion"/>
        /// to load its data with the method <see cref="TerrainRegion.Load"/>.
        /// </summary>
        /// <param name="region">A designated section of a globe for which to request
        /// a terrain file.</param>
        public void RequestRegionLoad(TerrainRegion region)
        {
            lock (m_lockObject)
            {
                // Start must have been called and not yet stopped to do anything.
                if (m_unhandledException != null)
                {
                    throw new ThreadException(
                        ModelsLocalization.UnhandledExceptionInTerrainCacheGroupThread,
                        m_unhandledException);
                }

                // Requests made while stopping or stopped are silently ignored.
                if (m_status != Status.Stopping && m_status != Status.Stopped)
                {
                    if (!ReferenceEquals(region.Cache.Group, this))
                    {
                        throw new InvalidOperationException(
                            ModelsLocalization.RegionWrongCacheGroup);
                    }

                    TerrainRegion currentlyLoadingRegion = m_loadingRegion;

                    // A locked region is always queued again even if it is the one loading now.
                    if (!region.IsLockedInMemory && region.Equals(currentlyLoadingRegion))
                    {
                        // Already being loaded.

                        currentlyLoadingRegion.UpdateLastAccess();
                    }
                    else
                    {
                        // Get oldest not loading timestamp.
                        var oldestNotLoadingTimestamp = new TerrainCacheTimeStamp(long.MaxValue);
                        // Determine if this region is already requested.
                        for (int i = 0; i < m_requestedRegions.Count; ++i)
                        {
                            TerrainRegion requestedRegion = m_requestedRegions[i];
                            // A duplicate request only refreshes its access time and re-sorts; it
                            // does not add a second entry.
                            if (!region.IsLockedInMemory && requestedRegion.Equals(region))
                            {
                                requestedRegion.UpdateLastAccess();
                                // Sorting keeps locked regions first, then newest access first, so
                                // the loader always takes the most wanted region.
                                m_requestedRegions.Sort(CompareRegionsByLastAccess);
                                Monitor.Pulse(m_lockObject);
                                return;
                            }

                            if (requestedRegion.Status != TerrainRegionStatus.Loading &&
                                oldestNotLoadingTimestamp > requestedRegion.LastAccess)
                            {
                                // Remember oldest non-loading region.
                                oldestNotLoadingTimestamp = requestedRegion.LastAccess;
                            }
                        }

                        m_requestedRegions.Add(region);
                        m_requestedRegions.Sort(CompareRegionsByLastAccess);

                        // Over 10 requests, drop the oldest from the tail; e.g. 12 entries removes
                        // indices 10 and 11.
                        if (m_requestedRegions.Count > MaximumActiveRequests)
                        {
                            int numberToRemove = m_requestedRegions.Count - MaximumActiveRequests;
                            int firstToRemove = m_requestedRegions.Count - numberToRemove;

                            // Locked regions at the tail are skipped and reduce the number
                            // removed, so they are never dropped here.
                            while (firstToRemove < m_requestedRegions.Count && 
                                   m_requestedRegions[firstToRemove].IsLockedInMemory)
                            {
                                ++firstToRemove;
                                --numberToRemove;
                            }

                            if (numberToRemove > 0)
                            {
                                m_requestedRegions.RemoveRange(firstToRemove, numberToRemove);
                            }
                        }

                        Monitor.Pulse(m_lockObject);

                    } // end else
                } // end if
            }  // end lock
        }


        /// <summary>
        /// Compare function for region last access.
        /// </summary>
        private static int CompareRegionsByLastAccess(TerrainRegion left, TerrainRegion right)
        {
            // Locked regions sort ahead of unlocked ones.
            if (left.IsLockedInMemory && !right.IsLockedInMemory)
            {
                return -1;
            }

            if (right.IsLockedInMemory && !left.IsLockedInMemory)
            {
                return 1;
            }

            // Negated so later access sorts first (descending time stamp).
            return -left.LastAccess.CompareTo(right.LastAccess);
        }
    }
}
