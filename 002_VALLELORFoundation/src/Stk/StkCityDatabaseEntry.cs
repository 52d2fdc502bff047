namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Stores the parameters contained in an entry of the Stk CityDatabase.
    /// </summary>
    public class StkCityDatabaseEntry
    {
        private string m_cityName;
        private CityType m_cityType;
        private string m_provinceName;
        private string m_countryName;
        private int m_provinceRank;
        private int m_population;
        /// <summary>
        /// Units and range of latitude and longitude are not enforced here; they are stored as
        /// given.
        /// </summary>
        private double m_latitude;
        private double m_longitude;
        private string m_centralBodyName;

        /// <summary>
        /// Gets or sets the name of the city.
        /// </summary>
        public string CityName
        {
            get
            {
                return m_cityName;
            }

            set
            {
                m_cityName = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the city.
        /// </summary>
        public CityType TypeOfCity
        {
            get
            {
                return m_cityType;
            }

            set
            {
                m_cityType = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the province in which this city resides.
        /// </summary>
        public string ProvinceName
        {
            get
            {
                return m_provinceName;
            }

            set
            {
                m_provinceName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the country in which this city resides.
        /// </summary>
        public string CountryName
        {
            get
            {
                return m_countryName;
            }

            set
            {
                m_countryName = value;
            }
        }

        /// <summary>
        /// Gets or sets the rank of this city in its province.
        /// </summary>
        public int ProvinceRank
        {
            get
            {
                return m_provinceRank;
            }

            set
            {
                m_provinceRank = value;
            }
        }

        /// <summary>
        /// Gets or sets the population of this city.
        /// </summary>
        public int Population
        {
            get
            {
                return m_population;
            }

            set
            {
                m_population = value;
            }
        }

        /// <summary>
        /// Gets or sets the geodetic latitude of this city.
        /// </summary>
        public double Latitude
        {
            get
            {
                return m_latitude;
            }

            set
            {
                m_latitude = value;
            }
        }

        /// <summary>
        /// Gets or sets the longitude of this city.
        /// </summary>
        public double Longitude
        {
            get
            {
                return m_longitude;
            }

            set
            {
                m_longitude = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the central body whose ellipsoid shape defines the latitude and longitude of this city.
        /// </summary>
        public string CentralBodyName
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
    }
}
