using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Represents an STK facility database (.fd) data file.
    /// </summary>
    public class StkFacilityDatabase
    {
        #region Private Members

        private string m_basePath;
        private string m_version;
        private GregorianDate m_lastUpdate;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the version of STK that exported the database file.
        /// </summary>
        public string Version
        {
            get { return m_version; }
        }

        /// <summary>
        /// Gets the database's last update date.
        /// </summary>
        public GregorianDate LastUpdateDate
        {
            get { return m_lastUpdate; }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Gets the base path to the file.
        /// </summary>
        private string BasePath
        {
            get { return m_basePath; }
        }

        /// <summary>
        /// Gets the path to the .gd database information file.
        /// </summary>
        private string GenericDatabaseFile
        {
            // The extension is appended, so a base name such as STK9.Land gives STK9.Land.gd.
            get { return BasePath + ".gd"; }
        }

        /// <summary>
        /// Gets the path to the .fn database information file.
        /// </summary>
        private string NetworkFile
        {
            get { return BasePath + ".fn"; }
        }

        /// <summary>
        /// Gets the path to the .fd database information file.
        /// </summary>
        private string FacilityDatabaseFile
        {
            get { return BasePath + ".fd"; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="StkFacilityDatabase"/> class.
        /// </summary>
        /// <param name="directory">An absolute path to the STK database.</param>
        /// <param name="baseFileName">The base filename of the database (e.g., STK9.Land).</param>
        public StkFacilityDatabase(string directory, string baseFileName)
        {
            m_basePath = Path.Combine(directory, baseFileName);
            // These defaults remain when the .gd file is missing or has no matching tags.
            m_version = "Unknown";
            m_lastUpdate = GregorianDate.MinValue;
            try
            {
                using (StreamReader reader =
                    new StreamReader(
                        new FileStream(GenericDatabaseFile, FileMode.Open, FileAccess.Read), Encoding.UTF8))
                {
                    // Only tags under the DatabaseUpdate key are handled; other tags are ignored.
                    // A repeated tag keeps its last value.
                    new StkFileReader(reader).AddHandler("DatabaseUpdate", delegate(string line, StkTagDataPair tdp)
                    {
                        switch (tdp.Tag)
                        {
                            case "Version":
                                m_version = tdp.Data;
                                break;
                            case "LastUpdate":
                                // The date must be exactly eight digits, such as 20040115; any
                                // other form makes ParseExact throw out of the constructor, since
                                // only FileNotFoundException is caught.
                                m_lastUpdate = GregorianDate.ParseExact(tdp.Data, "yyyyMMdd", CultureInfo.InvariantCulture);
                                break;
                        }
                    }).ReadFile();
                }
            }
            catch (FileNotFoundException)
            {
            }
        }

        /// <summary>
        /// Retrieves the network names defined in the database's .fn file.
        /// </summary>
        /// <returns>The network names</returns>
        public IEnumerable<string> GetNetwork()
        {
            return EnumerateNetworkCentralBodyFileSection("Network");
        }

        /// <summary>
        /// Retrieves the central body names defined in the database's .fn file.
        /// </summary>
        /// <returns>The central body names</returns>
        public IEnumerable<string> GetCentralBody()
        {
            return EnumerateNetworkCentralBodyFileSection("Central_Body");
        }

        private IEnumerable<string> EnumerateNetworkCentralBodyFileSection(string sectionName)
        {
            string beginSectionToken = "Begin " + sectionName;
            string endSectionToken = "End " + sectionName;
            string alternateBeginSectionToken = "BEGIN " + sectionName;
            string alternateEndSectionToken = "END " + sectionName;

            // The open is done outside the using block so that a missing .fn file ends the
            // sequence empty; a yield cannot appear inside a try that has a catch clause.
            StreamReader reader;
            try
            {
                reader = OpenFile(NetworkFile);
            }
            catch (FileNotFoundException)
            {
                yield break;
            }

            using (reader)
            {
                bool inSection = false;
                string readLine;
                while ((readLine = reader.ReadLine()) != null)
                {
                    string line = readLine.Trim();
                    // Both title-case and upper-case markers are accepted. Only the first matching
                    // section is read; the break below stops the scan.
                    if (!inSection && (line == beginSectionToken || line == alternateBeginSectionToken))
                    {
                        inSection = true;
                        continue;
                    }

                    // If the end marker never appears, every line after the begin marker is
                    // returned, including blank ones.
                    if (inSection && (line == endSectionToken || line == alternateEndSectionToken))
                    {
                        break;
                    }

                    if (inSection)
                    {
                        // Lines are returned trimmed, and blank lines inside the section are
                        // returned as empty strings.
                        yield return line;
                    }
                }
            }
        }


        /// <summary>
        /// Retrieves all of the database entries in the database's .fd file.
        /// </summary>
        /// <returns>The database entries.</returns>
        public IEnumerable<StkFacilityDatabaseEntry> GetEntries()
        {
            return GetEntries(null);
        }

        /// <summary>
        /// Retrieves all of the database entries in the database's .fd file that match <paramref name="query"/>
        /// </summary>
        /// <param name="query">The query with which to filter the results.</param>
        /// <returns>The database entries that match <paramref name="query"/></returns>
        public IEnumerable<StkFacilityDatabaseEntry> GetEntries(StkFacilityDatabaseQuery query)
        {
            // Because this is an iterator, the file is opened only when enumeration starts, and a
            // missing .fd file throws FileNotFoundException then rather than returning an empty
            // sequence.
            using (StreamReader reader = OpenFile(FacilityDatabaseFile))
            {
                string readLine;
                while ((readLine = reader.ReadLine()) != null)
                {
                    // Lines shorter than 79 characters are skipped because the fixed columns run
                    // through index 78, where the central body field starts; a shorter line would
                    // make the Substring calls throw.
                    if (readLine.Length < 79)
                    {
                        continue;
                    }

                    StkFacilityDatabaseEntry entry = new StkFacilityDatabaseEntry();
                    // Fixed-width layout: name in columns 0-36, network 37-48, latitude 49-58,
                    // longitude 59-69, altitude 70-77, and the central body from 78 to the end of
                    // the line.
                    entry.FacilityName = readLine.Substring(0, 37).Trim();
                    entry.NetworkName = readLine.Substring(37, 12).Trim();
                    // The file holds degrees; entries carry radians. A latitude field of "45.0"
                    // becomes about 0.7854.
                    entry.Latitude = Trig.DegreesToRadians( GetNumber(readLine, 49, 10, 0.0));
                    entry.Longitude = Trig.DegreesToRadians(GetNumber(readLine, 59, 11, 0.0));
                    // Altitude is stored as parsed, with no unit conversion, unlike latitude and
                    // longitude.
                    entry.Altitude = GetNumber(readLine, 70, 8, 0.0);
                    entry.CentralBodyName = readLine.Substring(78).Trim();

                    if (query == null || query.Matches(entry))
                    {
                        yield return entry;
                    }
                }
            }
        }

        private static double GetNumber(string line, int start, int length, double defaultValue)
        {
            double result;

            // A blank or unparsable field yields the default instead of throwing, so one bad
            // number does not stop the enumeration.
            if (double.TryParse(line.Substring(start, length),
                NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
                CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return defaultValue;
        }

        private static StreamReader OpenFile(string filename)
        {
            return new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.UTF8);
        }
    }
}
