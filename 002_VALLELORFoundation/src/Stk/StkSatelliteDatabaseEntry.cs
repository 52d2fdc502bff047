using System;
using System.Collections.Generic;
using System.Linq;
using VALLELOR.Foundation.Propagators;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Represents a database entry from a deprected STK satellite database format.
    /// Provides methods for retrieving basic information about a satellite without propagating its orbit.
    /// </summary>
    public class StkSatelliteDatabaseEntry
    {
        private string m_satelliteNumber;
        private string m_commonName;
        private string m_officialName;
        private string m_internationalDesignator;
        private string m_owner;
        private string m_mission;
        private string m_launchSite;
        /// <summary>
        /// The launch date is kept as raw text and never parsed here, so any format or an empty
        /// value is accepted.
        /// </summary>
        private string m_launchDateString;
        private string m_orbitDescription;
        /// <summary>
        /// The numeric fields start at 0 and the setters do no checking. A value that was never set
        /// reads the same as a real zero.
        /// </summary>
        private double m_mass;
        private double m_apogee;
        /// <summary>
        /// Apogee and perigee are in meters, but Period is in minutes. Convert before combining
        /// them, for example a period of 90 minutes is 5400 seconds.
        /// </summary>
        private double m_perigee;
        private double m_period;
        private double m_inclination;
        /// <summary>
        /// Defaults to false, so an entry whose status was never set reads as inactive.
        /// </summary>
        private bool m_active;
        /// <summary>
        /// Defaults to DateTime.MinValue until set. It records when the database was updated, not
        /// when the satellite launched.
        /// </summary>
        private DateTime m_lastDatabaseUpdate;

        /// <summary>
        /// Created with the entry and never replaced, so FrequencyRanges is never null. An entry
        /// with no ranges has an empty list.
        /// </summary>
        private List<StkDatabaseFrequencyRange> m_frequencyRanges = new List<StkDatabaseFrequencyRange>();
        private string m_writeUp;
        /// <summary>
        /// May be null. This class only holds the element set and never propagates it.
        /// </summary>
        private TwoLineElementSet m_tle;

        /// <summary>
        /// Gets or sets the satellite number of the satellite.
        /// </summary>
        public string SatelliteNumber
        {
            get { return m_satelliteNumber; }
            set { m_satelliteNumber = value; }
        }

        /// <summary>
        /// Gets or sets the common name of the satellite.
        /// </summary>
        public string CommonName
        {
            get { return m_commonName; }
            set { m_commonName = value; }
        }

        /// <summary>
        /// Gets or sets the official name of the satellite.
        /// </summary>
        public string OfficialName
        {
            get { return m_officialName; }
            set { m_officialName = value; }
        }

        /// <summary>
        /// Gets or sets the international designator of the satellite.
        /// </summary>
        public string InternationalDesignator
        {
            get { return m_internationalDesignator; }
            set { m_internationalDesignator = value; }
        }

        /// <summary>
        /// Gets or sets the owner of the satellite.
        /// </summary>
        public string Owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }

        /// <summary>
        /// Gets or sets the mission of the satellite.
        /// </summary>
        public string Mission
        {
            get { return m_mission; }
            set { m_mission = value; }
        }

        /// <summary>
        /// Gets or sets the launch site of the satellite.
        /// </summary>
        public string LaunchSite
        {
            get { return m_launchSite; }
            set { m_launchSite = value; }
        }

        /// <summary>
        /// Gets or sets the launch date of the satellite.
        /// </summary>
        public string LaunchDateString
        {
            get { return m_launchDateString; }
            set { m_launchDateString = value; }
        }

        /// <summary>
        /// Gets or sets the orbit description of the satellite.
        /// </summary>
        public string OrbitDescription
        {
            get { return m_orbitDescription; }
            set { m_orbitDescription = value; }
        }

        /// <summary>
        /// Gets or sets the satellite drymass, in kilograms.
        /// </summary>
        public double Mass
        {
            get { return m_mass; }
            set { m_mass = value; }
        }

        /// <summary>
        /// Gets or sets the apogee of the satellite, in meters.
        /// </summary>
        public double Apogee
        {
            get { return m_apogee; }
            set { m_apogee = value; }
        }

        /// <summary>
        /// Gets or sets the perigee of the satellite, in meters.
        /// </summary>
        public double Perigee
        {
            get { return m_perigee; }
            set { m_perigee = value; }
        }

        /// <summary>
        /// Gets or sets the orbital period of the satellite, in minutes.
        /// </summary>
        public double Period
        {
            get { return m_period; }
            set { m_period = value; }
        }

        /// <summary>
        /// Gets or sets the orbital inclination of the satellite, in degrees.
        /// </summary>
        public double Inclination
        {
            get { return m_inclination; }
            set { m_inclination = value; }
        }

        /// <summary>
        /// Gets or sets whether the satellite is still active.
        /// </summary>
        public bool Active
        {
            get { return m_active; }
            set { m_active = value; }
        }

        /// <summary>
        /// Gets or sets the last date/time the database was updated.
        /// </summary>
        public DateTime LastDatabaseUpdate
        {
            get { return m_lastDatabaseUpdate; }
            set { m_lastDatabaseUpdate = value; }
        }
            
        /// <summary>
        /// Gets list of frequency ranges used by the satellite.
        /// </summary>
        public List<StkDatabaseFrequencyRange> FrequencyRanges
        {
            // Returns the live list rather than a copy, so callers add and remove ranges through
            // it. There is no setter, so the list itself cannot be swapped out.
            get { return m_frequencyRanges; }
        }

        /// <summary>
        /// Gets or sets the satellite description.
        /// </summary>
        public string WriteUp
        {
            get { return m_writeUp; }
            set { m_writeUp = value; }
        }

        /// <summary>
        /// Gets or sets TwoLineElementSet for the satellite.
        /// </summary>
        public TwoLineElementSet TwoLineElementSet
        {
            get { return m_tle; }
            set { m_tle = value; }
        }
    }
}
