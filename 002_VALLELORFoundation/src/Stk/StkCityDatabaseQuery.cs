using System.Text.RegularExpressions;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Represents a query of the cities defined in an STK .cty file.
    /// </summary>
    public class StkCityDatabaseQuery
    {
        private Regex m_cityName;
        private CityType m_cityType;
        private Regex m_provinceName;
        private Regex m_countryName;
        /// <summary>
        /// Bounds are inclusive and compared as given; a minimum larger than the maximum matches
        /// nothing, and a longitude range is never wrapped around the ±180 boundary.
        /// </summary>
        private double? m_minimumLatitude;
        private double? m_maximumLatitude;
        private double? m_minimumLongitude;
        private double? m_maximumLongitude;
        private Regex m_centralBodyName;

        /// <summary>
        /// Gets or sets a regular expression that matches the city name.
        /// </summary>
        public Regex CityName
        {
            get { return m_cityName; }
            set { m_cityName = value; }
        }

        /// <summary>
        /// Gets or sets the type of the city.
        /// </summary>
        /// <value>The type of the city.</value>
        public CityType TypeOfCity
        {
            get { return m_cityType; }
            set { m_cityType = value; }
        }

        /// <summary>
        /// Gets or sets a regular expression that matches the name of the state or province.
        /// </summary>
        public Regex ProvinceName
        {
            get { return m_provinceName; }
            set { m_provinceName = value; }
        }

        /// <summary>
        /// Gets or sets a regular expression that matches the name of the country.
        /// </summary>
        public Regex CountryName
        {
            get { return m_countryName; }
            set { m_countryName = value; }
        }

        /// <summary>
        /// Gets or sets the minimum latitude to query for.
        /// </summary>
        public double? MinimumLatitude
        {
            get { return m_minimumLatitude; }
            set { m_minimumLatitude = value; }
        }

        /// <summary>
        /// Gets or sets the maximum latitude to query for.
        /// </summary>
        public double? MaximumLatitude
        {
            get { return m_maximumLatitude; }
            set { m_maximumLatitude = value; }
        }

        /// <summary>
        /// Gets or sets the minimum longitude to query for.
        /// </summary>
        public double? MinimumLongitude
        {
            get { return m_minimumLongitude; }
            set { m_minimumLongitude = value; }
        }

        /// <summary>
        /// Gets or sets the maximum longitude to query for.
        /// </summary>
        public double? MaximumLongitude
        {
            get { return m_maximumLongitude; }
            set { m_maximumLongitude = value; }
        }

        /// <summary>
        /// Gets or sets the name of the central body.
        /// </summary>
        public Regex CentralBodyName
        {
            get { return m_centralBodyName; }
            set { m_centralBodyName = value; }
        }

        /// <summary>
        /// Determines whether the <paramref name="entry" /> matches the current query.
        /// </summary>
        /// <param name="entry">The entry to check.</param>
        /// <returns>
        /// 	<c>true</c> if the <paramref name="entry" /> matches the query; otherwise, <c>false</c>.
        /// </returns>
        public bool Matches(StkCityDatabaseEntry entry)
        {
            // Criteria are joined with && and short-circuit, so the cheaper name test runs first
            // and later regexes are skipped once one fails. With a minimum latitude of 10 and a
            // maximum of 20, an entry at 20 matches and one at 20.5 does not.
            return
                (m_cityName == null || m_cityName.IsMatch(entry.CityName)) &&
                ((m_cityType == CityType.Unspecified) || (m_cityType == entry.TypeOfCity)) &&
                (m_provinceName == null || m_provinceName.IsMatch(entry.ProvinceName)) &&
                (m_countryName == null || m_countryName.IsMatch(entry.CountryName)) &&
                (m_minimumLatitude == null || entry.Latitude >= m_minimumLatitude) &&
                (m_maximumLatitude == null || entry.Latitude <= m_maximumLatitude) &&
                (m_minimumLongitude == null || entry.Longitude >= m_minimumLongitude) &&
                (m_maximumLongitude == null || entry.Longitude <= m_maximumLongitude) &&
                (m_centralBodyName == null || m_centralBodyName.IsMatch(entry.CentralBodyName));
        }
    }
}
