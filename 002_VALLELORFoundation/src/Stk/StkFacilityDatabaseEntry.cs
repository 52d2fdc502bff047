using VALLELOR.Foundation;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// A structure holding information from a line of the STK facility .dat file. It just stores the elements from the line without doing anything with them.
    /// </summary>
    public class StkFacilityDatabaseEntry
    {
        /// <summary>
        /// Fields hold the raw values from one line of the file; no range checks are applied, so
        /// latitude and longitude may be any double.
        /// </summary>
        private string m_facilityName;
        private string m_networkName;
        /// <summary>
        /// Latitude and longitude are in degrees and altitude in kilometers, per the property docs;
        /// convert before passing to APIs that take radians or meters.
        /// </summary>
        private double m_latitude;
        private double m_longitude;
        private double m_altitude;
        private string m_centralBodyName;

        /// <summary>
        /// The name of an STK facility.
        /// </summary>
        public string FacilityName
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
        /// The name of the network that contains the above facility. Each network may contain multiple facilities.
        /// </summary>
        public string NetworkName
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
        /// The latitude of the facility on its central body in degrees.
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
        /// The longitude of the facility on its central body in degrees.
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
        /// The altitude of the facility on its central body in kilometers.
        /// </summary>
        public double Altitude
        {
            get
            {
                return m_altitude;
            }

            set
            {
                m_altitude = value;
            }
        }

        /// <summary>
        /// The name of the central body on which the position of the facility is based.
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
