using System.Text.RegularExpressions;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// A query that is used to describe the parameters of a search for
    /// matching <see cref="StkSatelliteDatabaseEntry"/>s.
    /// </summary>
    /// <remarks>
    /// This object will only search or match objects included in an STK 
    /// Satellite Database. See the <see cref="StkSatelliteDatabase"/> class for 
    /// information on the STK Satellite Database.
    /// 
    /// When using this query to search for a <see cref="StkSatelliteDatabaseEntry"/>,
    /// beware that the regular expressions are case-sensitive.  Additionally,
    /// for string matches beware that ' ' (space) is a valid character in 
    /// satellite names.  If you are looking for an exact match, to ensure, 
    /// for instance, that you do not get "AQUA UNSS" when you only want "AQUA", 
    /// you should set the regular expression to "^AQUA$".</remarks>
    /// <seealso cref="StkSatelliteDatabaseEntry"/>
    public class StkSatelliteDatabaseQuery
    {
        private Regex m_satelliteNumber;
        private Regex m_commonName;
        private Regex m_officialName;
        private Regex m_internationalDesignator;
        private Regex m_owner;
        private Regex m_mission;

        private bool? m_active;

        private double? m_minimumApogee;
        private double? m_maximumApogee;

        private double? m_minimumPerigee;
        private double? m_maximumPerigee;

        private double? m_minimumPeriod;
        private double? m_maximumPeriod;

        private double? m_minimumInclination;
        private double? m_maximumInclination;

        ///<summary>
        /// The regex to use to search for the satellite number of the 
        /// <see cref="StkSatelliteDatabaseEntry"/>.
        /// </summary>
        /// <remarks>
        /// The satellite number is the 5-digit NORAD (North American 
        /// Aerospace Defense Command) number.  If the value is null 
        /// it will always match.
        /// </remarks>
        public Regex SatelliteNumber
        {
            get { return m_satelliteNumber; }
            set { m_satelliteNumber = value; }
        }

        /// <summary>
        /// The regex to use to search for the common name of the entry.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public Regex CommonName
        {
            get { return m_commonName; }
            set { m_commonName = value; }
        }

        /// <summary>
        /// The regex to use to search for the official name of the 
        /// <see cref="StkSatelliteDatabaseEntry"/>.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public Regex OfficialName
        {
            get { return m_officialName; }
            set { m_officialName = value; }
        }

        /// <summary>
        /// The regex to use to search for the international designator of
        /// the <see cref="StkSatelliteDatabaseEntry"/>.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public Regex InternationalDesignator
        {
            get { return m_internationalDesignator; }
            set { m_internationalDesignator = value; }
        }

        /// <summary>
        /// The regex to use to search for the owner of the 
        /// <see cref="StkSatelliteDatabaseEntry"/>.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public Regex Owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }

        /// <summary>
        /// The regex to use to search for the mission of the 
        /// <see cref="StkSatelliteDatabaseEntry"/>.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public Regex Mission
        {
            get { return m_mission; }
            set { m_mission = value; }
        }

        /// <summary>
        /// Whether or not the satellite is considered 'Active'.
        /// </summary>
        /// <remarks>
        /// Setting this value to null will cause the query to always match
        /// its results. 
        /// </remarks>
        public bool? Active
        {
            get { return m_active; }
            set { m_active = value; }
        }

        /// <summary>
        /// The minimum apogee.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public double? MinimumApogee
        {
            get { return m_minimumApogee; }
            set { m_minimumApogee = value; }
        }

        /// <summary>
        /// The maximum apogee.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public double? MaximumApogee
        {
            get { return m_maximumApogee; }
            set { m_maximumApogee = value; }
        }

        /// <summary>
        /// The minimum perigee.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public double? MinimumPerigee
        {
            get { return m_minimumPerigee; }
            set { m_minimumPerigee = value; }
        }

        /// <summary>
        /// The maximum perigee.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public double? MaximumPerigee
        {
            get { return m_maximumPerigee; }
            set { m_maximumPerigee = value; }
        }

        /// <summary>
        /// The minimum period.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public double? MinimumPeriod
        {
            get { return m_minimumPeriod; }
            set { m_minimumPeriod = value; }
        }

        /// <summary>
        /// The maximum period.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public double? MaximumPeriod
        {
            get { return m_maximumPeriod; }
            set { m_maximumPeriod = value; }
        }

        /// <summary>
        /// The minimum inclination.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public double? MinimumInclination
        {
            get { return m_minimumInclination; }
            set { m_minimumInclination = value; }
        }

        /// <summary>
        /// The maximum inclination.
        /// </summary>
        /// <remarks>
        /// If the value is null it will always match.
        /// </remarks>
        public double? MaximumInclination
        {
            get { return m_maximumInclination; }
            set { m_maximumInclination = value; }
        }

        /// <summary>
        /// Determines whether the specified entry matches all the criteria of this query.
        /// </summary>
        /// <param name="entry">The entry to evaluate.</param>
        /// <returns><c>true</c> if the specified entry matches; otherwise, <c>false</c>.</returns>
        public bool Matches(StkSatelliteDatabaseEntry entry)
        {
            // Checks run in a fixed order and the first failing criterion returns false, so an
            // entry is accepted only when every non-null criterion holds. With every criterion
            // null, any entry matches.
            if (m_satelliteNumber != null && !m_satelliteNumber.IsMatch(entry.SatelliteNumber))
            {
                return false;
            }

            // IsMatch looks for the pattern anywhere in the name unless it is anchored, so "AQUA"
            // also matches "AQUA UNSS".
            if (m_commonName != null && !m_commonName.IsMatch(entry.CommonName))
            {
                return false;
            }

            if (m_officialName != null && !m_officialName.IsMatch(entry.OfficialName))
            {
                return false;
            }

            if (m_internationalDesignator != null && !m_internationalDesignator.IsMatch(entry.InternationalDesignator))
            {
                return false;
            }

            if (m_owner != null && !m_owner.IsMatch(entry.Owner))
            {
                return false;
            }

            if (m_mission != null && !m_mission.IsMatch(entry.Mission))
            {
                return false;
            }

            // A null Active places no constraint on status. A value of true or false requires
            // entry.Active to equal it exactly.
            if (m_active.HasValue && m_active.Value != entry.Active)
            {
                return false;
            }

            // Comparing against a null bound yields false in C#. The explicit null test is kept so
            // that each bound reads the same way, and it is what lets an unset bound pass.
            if (m_minimumApogee != null && (entry.Apogee < m_minimumApogee))
            {
                return false;
            }

            // Both bounds are inclusive. With MinimumApogee and MaximumApogee both set to 500,
            // only an apogee of exactly 500 passes. When the minimum is above the maximum, no
            // entry can pass.
            if (m_maximumApogee != null && (entry.Apogee > m_maximumApogee))
            {
                return false;
            }

            if (m_minimumPerigee != null && (entry.Perigee < m_minimumPerigee))
            {
                return false;
            }

            if (m_maximumPerigee != null && (entry.Perigee > m_maximumPerigee))
            {
                return false;
            }

            // Period bounds use the same units as entry.Period, and this method does no
            // conversion.
            if (m_minimumPeriod != null && (entry.Period < m_minimumPeriod))
            {
                return false;
            }

            if (m_maximumPeriod != null && (entry.Period > m_maximumPeriod))
            {
                return false;
            }

            // Inclination bounds are compared in the same units as entry.Inclination, with both
            // ends inclusive.
            if (m_minimumInclination != null && (entry.Inclination < m_minimumInclination))
            {
                return false;
            }

            // The last criterion is returned directly rather than tested and followed by a true
            // result. A null maximum matches, and otherwise the inclination passes when it is less
            // than or equal to the bound.
            return m_maximumInclination == null || entry.Inclination <= m_maximumInclination;
        }
    }
}
