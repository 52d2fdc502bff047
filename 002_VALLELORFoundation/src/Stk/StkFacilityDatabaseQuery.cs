using System.Text.RegularExpressions;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Stores the parameters of a Stk FacilityDatabaseQuery.
    /// </summary>
    public class StkFacilityDatabaseQuery
    {
        private Regex m_facilityName;
        private Regex m_networkName;
        private double? m_minimumLatitude;
        private double? m_maximumLatitude;
        private double? m_minimumLongitude;
        private double? m_maximumLongitude;
        private double? m_minimumAltitude;
        private double? m_maximumAltitude;
        private Regex m_centralBodyName;

        /// <summary>
        /// Gets or sets the regular expression used to match against the name of the facility.
        /// </summary>
        public Regex FacilityName
        {
            get
            {
                return m_facilityName;
            }

            set
            {
                m_facilityName = value;
            }
        }

        /// <summary>
        /// Gets or sets the regular expression used to match against the name of the network to which the facility belongs.
        /// </summary>
        public Regex NetworkName
        {
            get
            {
                return m_networkName;
            }

            set
            {
                m_networkName = value;
            }
        }

        /// <summary> 
        /// Gets or sets the minimum allowable geodetic latitude of the facility, in radians.  Facilities which have a latitude 
        /// at or above this value will pass this test. 
        /// </summary> 
        public double? MinimumLatitude
        {
            get
            {
                return m_minimumLatitude;
            }

            set
            {
                m_minimumLatitude = value;
            }
        }

        /// <summary> 
        /// Gets or sets the maximum allowable geodetic latitude of the facility, in radians.  Facilities which have a latitude 
        /// at or below this value will pass this test. 
        /// </summary> 
        public double? MaximumLatitude
        {
            get
            {
                return m_maximumLatitude;
            }

            set
            {
                m_maximumLatitude = value;
            }
        }
        /// <summary> 
        /// Gets or sets the minimum allowable geodetic longitude of the facility, in radians.  Facilities which have a longitude 
        /// at or above this value will pass this test. 
        /// </summary> 
        public double? MinimumLongitude
        {
            get
            {
                return m_minimumLongitude;
            }

            set
            {
                m_minimumLongitude = value;
            }
        }

        /// <summary> 
        /// Gets or sets the maximum allowable geodetic longitude of the facility, in radians.  Facilities which have a longitude 
        /// at or below this value will pass this test. 
        /// </summary> 
        public double? MaximumLongitude
        {
            get
            {
                return m_maximumLongitude;
            }

            set
            {
                m_maximumLongitude = value;
            }
        }

        /// <summary> 
        /// Gets or sets the minimum allowable geodetic altitude of the facility, in meters.  Facilities which have an altitude 
        /// at or above this value will pass this test. 
        /// </summary> 
        public double? MinimumAltitude
        {
            get
            {
                return m_minimumAltitude;
            }

            set
            {
                m_minimumAltitude = value;
            }
        }

        /// <summary> 
        /// Gets or sets the maximum allowable geodetic altitude of the facility, in meters.  Facilities which have an altitude 
        /// at or below this value will pass this test. 
        /// </summary> 
        public double? MaximumAltitude
        {
            get
            {
                return m_maximumAltitude;
            }

            set
            {
                m_maximumAltitude = value;
            }
        }

        /// <summary>
        /// Gets or sets the central body whose ellipsoid shape defines the latitude and longitudes of all facilities
        /// in this database.
        /// </summary>
        public Regex CentralBodyName
        {
            get
            {
                return m_centralBodyName;
            }

            set
            {
                m_centralBodyName = value;
            }
        }

        /// <summary>
        /// Determines whether the provided entry matches the criteria set in this query.
        /// </summary>
        /// <param name="entry">The facility entry to test.</param>
        /// <returns>True if it matches, false otherwise.</returns>
        public bool Matches(StkFacilityDatabaseEntry entry)
        {
            // A null pattern means the test is skipped, so a query with no criteria set matches
            // every entry.
            if (m_facilityName == null || m_facilityName.IsMatch(entry.FacilityName))
            {
                if (m_networkName == null || m_networkName.IsMatch(entry.NetworkName))
                {
                    // The bounds are inclusive: a value equal to a minimum or maximum passes. Each
                    // unset bound is ignored.
                    if (m_minimumLatitude.HasValue && entry.Latitude < m_minimumLatitude.Value)
                    {
                        return false;
                    }
                    if (m_maximumLatitude.HasValue && entry.Latitude > m_maximumLatitude.Value)
                    {
                        return false;
                    }
                    // Longitudes are compared as plain numbers with no wrap-around, so a range
                    // crossing the ±π seam cannot be expressed by one query, and a minimum above
                    // the maximum matches nothing.
                    if (m_minimumLongitude.HasValue && entry.Longitude < m_minimumLongitude.Value)
                    {
                        return false;
                    }
                    if (m_maximumLongitude.HasValue && entry.Longitude > m_maximumLongitude.Value)
                    {
                        return false;
                    }
                    if (m_minimumAltitude.HasValue && entry.Altitude < m_minimumAltitude.Value)
                    {
                        return false;
                    }
                    if (m_maximumAltitude.HasValue && entry.Altitude > m_maximumAltitude.Value)
                    {
                        return false;
                    }

                    // The central body pattern is checked last, only after all the numeric bounds
                    // pass.
                    return m_centralBodyName == null || m_centralBodyName.IsMatch(entry.CentralBodyName);
                }
            }

            // Reached only when the facility or network name pattern fails to match.
            return false;
        }
    }
}
