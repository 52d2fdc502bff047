using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Access;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Coverage
{
    /// <summary>
    /// Stores the results of a coverage calculation, which computes the times when a set of assets satisfy a coverage definition.
    /// The coverage definition specifies locations, called grid points, and conditions that must be met in relation to those
    /// grid points.  In general, coverage computes two intervalCollections: the first, called SatisfactionIntervals computes
    /// those times when the the coverage definition is fully met by its asset set.  Additionally, some coverage calculations
    /// involving more complex conditions can also return another intervalCollection, UnknownIntervals, where coverage
    /// cannot be determined because of insufficient data.  Finally, ConsideredIntervals is the interval over which
    /// the coverage calculation was taken over (usually the 'OutputTimeInterval' of a coverageQuery unless the 'ExtrremaTimes'
    /// flag is set.  
    /// 
    /// The units of coverage are therefore time, and in this way is different than most other "query" classes whose output is
    /// expressed in AccessIntervals, which relate a set of output values (such as communications strength) to a 
    /// _single_ source and target pair, and store the results in an <see cref="AccessIntervalCollection"/>.  
    /// </summary>
    public abstract class CoverageData
    {
        // Static placeholder for logic that expects grid points.
        public static readonly IServiceProvider GridPointPlaceholder = new GridPointPlaceHolder();

        private TimeIntervalCollection m_satisfactionIntervals;
        private TimeIntervalCollection m_unknownIntervals;
        private TimeIntervalCollection m_consideredIntervals;
        private IList<object> m_assets;
        /// <summary>
        /// m_assets and m_assetResults are parallel lists: entry i of one belongs to entry i of the
        /// other.
        /// </summary>
        private IList<AccessQueryResult> m_assetResults = null;

        /// <summary>
        /// Gets the time intervals over which the coverage definition was considered..
        /// </summary>
        /// <value>
        /// The considered intervals.
        /// </value>
        public TimeIntervalCollection ConsideredIntervals
        {
            get { return m_consideredIntervals; }
            protected set { m_consideredIntervals = value; }
        }

        /// <summary>
        /// The time intervals indicating when coverage is satisfied.
        /// </summary>
        public TimeIntervalCollection SatisfactionIntervals
        {
            get { return m_satisfactionIntervals; }
            protected set { m_satisfactionIntervals = value; }
        }

        /// <summary>
        /// The time intervals indicating when coverage is unable to be calculated because of missing data.
        /// </summary>
        public TimeIntervalCollection UnknownIntervals
        {
            get { return m_unknownIntervals; }
            protected set { m_unknownIntervals = value; }
        }

        /// <summary>
        /// Gets the list of spacecraft (or other objects) that were included in this computation.
        /// </summary>
        /// <value>
        /// The assets considered.
        /// </value>
        protected IList<object> AssetsConsidered
        {
            get { return m_assets; }
        }

        /// <summary>
        /// Gets the list of access query results that were associated with each considered asset.
        /// </summary>
        /// <value>
        /// The asset access results.
        /// </value>
        protected IList<AccessQueryResult> AssetAccessResults
        {
            get { return m_assetResults; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CoverageData"/> class.
        /// </summary>
        protected CoverageData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CoverageData"/> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance.</param>
        protected CoverageData(CoverageData existingInstance)
        {
            // Copies references only; both instances share the same interval collections and
            // lists.
            m_consideredIntervals = existingInstance.m_consideredIntervals;
            m_satisfactionIntervals = existingInstance.m_satisfactionIntervals;
            m_unknownIntervals = existingInstance.m_unknownIntervals;
            m_assetResults = existingInstance.m_assetResults;
            m_assets = existingInstance.m_assets;
        }

        /// <summary>
        /// Sets the coverage data. This is typically called by the CoverageQuery, which stores the output of the query into the data structure.
        /// </summary>
        /// <param name="considered">The considered times.</param>
        /// <param name="satisfied">The satisfied times.</param>
        /// <param name="unknown">The unknown times.</param>
        /// <param name="assets">The assets included in the calculation.</param>
        /// <param name="assetResults">The access calculations for each asset in the query.</param>
        protected void SetCoverageData(TimeIntervalCollection considered, TimeIntervalCollection satisfied, TimeIntervalCollection unknown,
            IList<object> assets, IList<AccessQueryResult> assetResults)
        {
            m_consideredIntervals = considered;
            m_satisfactionIntervals = satisfied;
            m_unknownIntervals = unknown;
            m_assets = assets;
            m_assetResults = assetResults;
        }

        /// <summary>
        /// Get the intervals where an asset satisfies coverage.
        /// </summary>
        /// <remarks>
        /// This is useful for computing an assets contribution to coverage, which can then by plotted or stored as output to a file.
        /// </remarks>
        /// <param name="asset">The asset whose coverage intervals are desired
        /// </param>
        /// <returns>
        /// The intervalCollection for coverage for the given asset.
        /// </returns>
        public TimeIntervalCollection GetSatisfactionForAsset(object asset)
        {
            // Asset lookup uses IndexOf, so equality of the asset object decides the match.
            int assetIndex = m_assets.IndexOf(asset);
            if (assetIndex >= 0)
            {
                AccessQueryResult assetResult = m_assetResults[assetIndex];
                // The asset's access clipped to the overall satisfaction.
                return assetResult.SatisfactionIntervals.Intersect(SatisfactionIntervals);
            }

            // Unknown assets throw rather than return an empty collection.
            throw new ArgumentException(ModelsLocalization.InvalidAssetInCoverageQueryResult, "asset");
        }


        /// <summary>
        /// Given a specified time, this method produces a list of spacecraft that are satisfied by coverage at that time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>A list of assets.</returns>
        public IEnumerable<object> GetAssetsSatisfiedAtTime(JulianDate time)
        {
            List<object> satisifedAssets = new List<object>();
            // Relies on m_assetResults having at least as many entries as m_assets.
            for (int i = 0; i < m_assets.Count; ++i)
            {
                if (m_assetResults[i].SatisfactionIntervals.Contains(time))
                    satisifedAssets.Add(m_assets[i]);
            }
            return satisifedAssets;
        }

        /// <summary>
        /// Given a specified time, this method produces a list of spacecraft where it cannot be determined if coverage is satisfied
        /// because of missing data.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>A list of assets.</returns>
        public IEnumerable<object> GetAssetsUnknownAtTime(JulianDate time)
        {
            List<object> satisifedAssets = new List<object>();
            for (int i = 0; i < m_assets.Count; ++i)
            {
                if (m_assetResults[i].UnknownIntervals.Contains(time))
                    satisifedAssets.Add(m_assets[i]);
            }
            return satisifedAssets;
        }        
        
        /// <summary>
        /// Retrieves the AccessQueryResult for an asset.  The AccessQueryResult contains important details of the 
        /// coverage calculation, such as the eclipse times or pointing info for the asset.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <returns>
        /// An AccessQueryResult.
        /// </returns>
        public AccessQueryResult GetAccessResultsForAsset(object asset)
        {
            int assetIndex = m_assets.IndexOf(asset);
            if (assetIndex >= 0)
            {
                return m_assetResults[assetIndex];
            }

            throw new ArgumentException(ModelsLocalization.InvalidAssetInCoverageQueryResult, "asset");
        }

    }
}
