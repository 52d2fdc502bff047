/*
 * Reads a satellite database spread over several text files that share one base path and differ
 * only by extension. The constructor reads the version and last-update date from the .gd file.
 * GetOwners and GetMissions read named sections of the .om file. GetEntries parses the
 * fixed-column .sd file line by line and attaches TLEs, write-ups and frequency ranges from the
 * .tce, .wr and .fr files. Those three side files are walked forward in step with the main file by
 * the nested loaders. This only works when every file lists satellites in the same ascending
 * number order.
 */
#region Using Directives
using VALLELOR.Foundation.Propagators;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using VALLELOR.Foundation.Time;
#endregion

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Represents a database of satellite information. This database is an informal
    /// standard of satellite information provided by VALLELOR in .gd, .sd, .fr, .om, .tce, and .wr files.
    /// </summary>
    public class StkSatelliteDatabase       
    {
        #region Fields

        /// <summary>
        /// Directory combined with the base file name, without an extension; each file-path
        /// property below appends its own extension to it.
        /// </summary>
        private string m_basePath;

        /// <summary>
        /// Stays "Unknown" when the .gd file is missing or has no Version tag.
        /// </summary>
        private string m_version;
        /// <summary>
        /// Stays GregorianDate.MinValue when the .gd file is missing or has no LastUpdate tag.
        /// </summary>
        private GregorianDate m_lastUpdate;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the version number of this StkSatelliteDatabase.
        /// </summary>
        public string Version
        {
            get { return m_version; }
        }

        /// <summary>
        /// Gets the last time this StkSatelliteDatabase was updated.
        /// </summary>
        public GregorianDate LastUpdateDate
        {
            get { return m_lastUpdate; }
        }

        #endregion

        #region File Path Properties

        private string BasePath
        {
            get { return m_basePath; }
        }

        private string GenericDatabaseFile
        {
            get { return BasePath + ".gd"; }
        }

        private string MainFile
        {
            get { return BasePath + ".sd"; }
        }

        private string FrequencyFile
        {
            get { return BasePath + ".fr"; }
        }

        private string WriteUpsFile
        {
            get { return BasePath + ".wr"; }
        }

        private string TceFile
        {
            get { return BasePath + ".tce"; }
        }

        private string OwnerMissionFile
        {
            get { return BasePath + ".om"; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of StkSatelliteDatabase.
        /// </summary>
        public StkSatelliteDatabase(string directory, string baseFileName)
        {
            // Every other file path is built from this, so it must be set before the .gd file is
            // opened below.
            m_basePath = Path.Combine(directory, baseFileName);

            m_version = "Unknown";
            m_lastUpdate = GregorianDate.MinValue;

            // Only FileNotFoundException is caught, so a missing .gd file leaves the defaults in
            // place, while other I/O or parse errors reach the caller.
            try
            {
                FileStream stream = null;
                StreamReader reader = null;
                try
                {
                    stream = new FileStream(GenericDatabaseFile, FileMode.Open, FileAccess.Read);
                    reader = new StreamReader(stream, System.Text.Encoding.UTF8);

                    StkFileReader stkReader = new StkFileReader(reader);
                    // Only lines in the DatabaseUpdate section reach this handler, and tags other
                    // than Version and LastUpdate are ignored.
                    stkReader.AddHandler("DatabaseUpdate", (line, tdp) =>
                    {
                        switch (tdp.Tag)
                        {
                            case "Version":
                                m_version = tdp.Data;
                                break;
                            case "LastUpdate":
                                // ParseExact requires exactly eight digits here; for example,
                                // 20240131 parses, but any other layout throws out of the
                                // constructor.
                                m_lastUpdate = GregorianDate.ParseExact(tdp.Data, "yyyyMMdd", CultureInfo.InvariantCulture);
                                break;
                        }
                    });

                    stkReader.ReadFile();
                }
                finally
                {
                    if (reader != null)
                        reader.Dispose();
                    if (stream != null)
                        stream.Dispose();
                }
            }
            catch (FileNotFoundException)
            {
                // Silently ignore this case, just tag as empty.
            }
        }

        #endregion

        #region Owners and Missions

        /// <summary>
        /// Gets an enumeration of owners from the Owner/Mission file.
        /// </summary>
        public IEnumerable<string> GetOwners()
        {
            return EnumerateOwnerMissionFileSection("Owner");
        }

        /// <summary>
        /// Gets an enumeration of missions from the Owner/Mission file.
        /// </summary>
        public IEnumerable<string> GetMissions()
        {
            return EnumerateOwnerMissionFileSection("Mission");
        }

        /// <summary>
        /// Yields the trimmed lines between "BEGIN name" and "END name", including blank ones. It
        /// stops at the first END, so only the first matching section is read. Without an END line
        /// it reads to the end of the file. Because this is an iterator, the file opens only when
        /// enumeration starts and closes when it ends or is disposed.
        /// </summary>
        private IEnumerable<string> EnumerateOwnerMissionFileSection(string sectionName)
        {
            string startString = "BEGIN " + sectionName;
            string endString = "END " + sectionName;

            // The .om file is optional, so when it is absent this reads an empty reader and yields
            // nothing.
            using (TextReader reader = OpenFile(OwnerMissionFile, true))
            {
                bool readingSection = false;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string trimmedLine = line.Trim();
                    if (!readingSection)
                    {
                        if (trimmedLine == startString)
                            readingSection = true;
                    }
                    else
                    {
                        if (trimmedLine == endString)
                            break;
                        yield return trimmedLine;
                    }
                }
            }
        }

        #endregion

        #region Entries

        /// <summary>
        /// Returns an enumeration of StkDatabaseEntries from the Satellite Database.
        /// </summary>
        /// <returns>An enumeration of StkDatabaseEntries</returns>
        public IEnumerable<StkSatelliteDatabaseEntry> GetEntries()
        {
            return GetEntries(null);
        }

        /// <summary>
        /// Returns an enumeration of StkDatabaseEntries from the Satellite Database.
        /// </summary>
        /// <param name="query">A query that will be used to filter out database entries.
        /// Only entries that match the query will be included in the final result.</param>
        /// <returns>An enumeration of StkDatabaseEntries</returns>
        public IEnumerable<StkSatelliteDatabaseEntry> GetEntries(StkSatelliteDatabaseQuery query)
        {
            // This is an iterator, so no file is opened until the caller starts enumerating, and
            // all four readers stay open until enumeration finishes or is disposed. A missing .sd
            // file also ends up as an empty reader through OpenFile, so it yields no entries
            // instead of throwing.
            using (TextReader mainReader = OpenFile(MainFile, false))
            using (TextReader tleReader = OpenFile(TceFile, true))
            using (TextReader writeUpReader = OpenFile(WriteUpsFile, true))
            using (TextReader frequencyReader = OpenFile(FrequencyFile, true))
            {
                // Each loader keeps its own position in its file and only moves forward, so they
                // rely on entries being requested in ascending satellite-number order.
                TleLoader tleLoader = new TleLoader(tleReader);
                WriteUpLoader writeUpLoader = new WriteUpLoader(writeUpReader);
                FrequencyLoader frequencyLoader = new FrequencyLoader(frequencyReader);

                string line;
                while ((line = mainReader.ReadLine()) != null)
                {
                    // Column 149 plus the eight-character date needs at least 157 characters, so
                    // shorter lines are skipped before any Substring call can throw.
                    if (line.Length < 157)
                        continue;

                    StkSatelliteDatabaseEntry entry = new StkSatelliteDatabaseEntry();

                    entry.SatelliteNumber = line.Substring(0, 5).Trim();
                    entry.CommonName = line.Substring(5, 15).Trim();
                    entry.OfficialName = line.Substring(20, 15).Trim();
                    entry.InternationalDesignator = line.Substring(35, 11).Trim();
                    entry.Owner = line.Substring(46, 10).Trim();
                    entry.Mission = line.Substring(56, 10).Trim();
                    entry.LaunchSite = line.Substring(66, 3).Trim();
                    entry.LaunchDateString = line.Substring(69, 12).Trim();
                    entry.OrbitDescription = line.Substring(81, 20).Trim();
                    // Unparsable numeric columns fall back to 0 rather than failing the line.
                    entry.Mass = GetNumber(line, 105, 8, 0.0);
                    // Apogee and perigee are scaled by 1000, and the period is converted from
                    // minutes to seconds with SecondsPerMinute.
                    entry.Apogee = GetNumber(line, 113, 6, 0.0) * 1000.0;
                    entry.Perigee = GetNumber(line, 119, 5, 0.0) * 1000.0;
                    entry.Period = GetNumber(line, 124, 7, 0.0) * TimeConstants.SecondsPerMinute;
                    entry.Inclination = Trig.DegreesToRadians(GetNumber(line, 131, 5, 0.0));
                    entry.Active = line.Substring(141, 8).Trim() == "Active";
                    // A date that is not in yyyyMMdd form makes ParseExact throw, which ends the
                    // enumeration.
                    entry.LastDatabaseUpdate = DateTime.ParseExact(line.Substring(149, 8), "yyyyMMdd", CultureInfo.InvariantCulture);

                    // Filtering happens before the side files are read, so rejected entries cost
                    // no side-file lookups. The loaders simply skip past their lines on the next
                    // lookup.
                    if (query != null && !query.Matches(entry))
                        continue;

                    entry.TwoLineElementSet = tleLoader.LoadTle(entry.SatelliteNumber);
                    entry.WriteUp = writeUpLoader.LoadWriteUp(entry.SatelliteNumber);
                    frequencyLoader.LoadFrequencyRanges(entry.SatelliteNumber, entry.FrequencyRanges);

                    yield return entry;
                }
            }
        }

        /// <summary>
        /// Returns defaultValue when the column is blank or not a number. Thousands separators are
        /// accepted, so " 1,234" gives 1234. Callers must make sure start + length fits in the
        /// line.
        /// </summary>
        private static double GetNumber(string line, int start, int length, double defaultValue)
        {
            double result;
            if (Double.TryParse(line.Substring(start, length), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
                return result;
            return defaultValue;
        }

        /// <summary>
        /// Required files are opened without an existence check, but a FileNotFoundException still
        /// falls back to an empty reader. Optional files are checked first. Either way, the caller
        /// always gets a reader it can dispose.
        /// </summary>
        private static TextReader OpenFile(string filename, bool isOptional)
        {
            if (!isOptional || File.Exists(filename))
            {
                try
                {
                    FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    return new StreamReader(stream, System.Text.Encoding.UTF8);
                }
                catch (FileNotFoundException)
                {
                    // Drop through to empty reader...
                }
            }
            return new StringReader("");
        }

        #endregion

        #region Support Classes

        /// <summary>
        /// Adds one line of push-back to a forward-only reader. A loader that reads a line
        /// belonging to a later satellite can hand it back, and the next lookup starts from that
        /// line.
        /// </summary>
        private class LinkedLoader
        {
            private TextReader m_reader;
            private string m_lastLine;

            public LinkedLoader(TextReader reader)
            {
                m_reader = reader;
            }

            protected string ReadLine()
            {
                // The pushed-back line is handed out once and then cleared, so it is never
                // returned twice.
                if (m_lastLine != null)
                {
                    string result = m_lastLine;
                    m_lastLine = null;
                    return result;
                }
                return m_reader.ReadLine();
            }

            protected void RejectLine(string line)
            {
                m_lastLine = line;
            }
        }

        private class TleLoader : LinkedLoader
        {
            private TwoLineElementSet m_lastTle;

            public TleLoader(TextReader tleReader)
                : base(tleReader)
            {
            }

            /// <summary>
            /// Scans forward until it reads a line whose satellite number is greater than
            /// sscNumber, then pushes that line back. For example, a line starting "1 12345" has
            /// number "12345" in columns 2–6. A match takes the following line as the second TLE
            /// line, and the scan continues, so a later duplicate replaces an earlier one. Returns
            /// null when nothing matches.
            /// </summary>
            public TwoLineElementSet LoadTle(string sscNumber)
            {
                // Repeating a request for the same number returns the cached set, because the file
                // lines have already been consumed.
                if (m_lastTle != null && m_lastTle.SatelliteNumber == sscNumber)
                    return m_lastTle;

                TwoLineElementSet result = null;

                string tleLine1;
                while ((tleLine1 = ReadLine()) != null)
                {
                    if (tleLine1.Length < 7)
                        continue;
                    string loadedSscNumber = tleLine1.Substring(2, 5);
                    if (loadedSscNumber == sscNumber)
                    {
                        string tleLine2 = ReadLine();
                        result = new TwoLineElementSet(tleLine1 + "\n" + tleLine2);
                    }
                    else if (loadedSscNumber.CompareTo(sscNumber) > 0)
                    {
                        RejectLine(tleLine1);
                        break;
                    }
                }

                // A null result also clears the cache, so a repeated request for a number without
                // a TLE scans forward again.
                m_lastTle = result;

                return result;
            }
        }

        private class WriteUpLoader : LinkedLoader
        {
            private string m_lastWriteUp;
            private string m_lastWriteUpSscNumber;

            public WriteUpLoader(TextReader writeUpReader)
                : base(writeUpReader)
            {
            }

            /// <summary>
            /// Joins the text after the five-character number from every consecutive matching line,
            /// separated by Environment.NewLine. It stops at the first greater number, which is
            /// pushed back. Returns an empty string when nothing matches.
            /// </summary>
            public string LoadWriteUp(string sscNumber)
            {
                if (m_lastWriteUp != null && m_lastWriteUpSscNumber != null && m_lastWriteUpSscNumber == sscNumber)
                    return m_lastWriteUp;

                StringBuilder builder = new StringBuilder();

                string line;
                while ((line = ReadLine()) != null)
                {
                    if (line.Length < 5)
                        continue;
                    string loadedSscNumber = line.Substring(0, 5);
                    if (loadedSscNumber == sscNumber)
                    {
                        if (builder.Length > 0)
                            builder.Append(Environment.NewLine);
                        builder.Append(line.Substring(5).Trim());
                    }
                    else if (loadedSscNumber.CompareTo(sscNumber) > 0)
                    {
                        RejectLine(line);
                        break;
                    }
                }

                // The result is cached even when empty, so repeating a request for the same number
                // does not scan again.
                m_lastWriteUp = builder.ToString();
                m_lastWriteUpSscNumber = sscNumber;
                return m_lastWriteUp;
            }
        }

        private class FrequencyLoader : LinkedLoader
        {
            private List<StkDatabaseFrequencyRange> m_lastFrequencyRanges;
            private string m_lastFrequencyRangesSscNumber;

            public FrequencyLoader(TextReader frequencyReader)
                : base(frequencyReader)
            {
            }

            /// <summary>
            /// Fills the caller's list instead of returning one: it is cleared and then given a
            /// copy of the ranges found, so the cached list is never shared with an entry.
            /// </summary>
            public void LoadFrequencyRanges(string sscNumber, List<StkDatabaseFrequencyRange> frequencyRanges)
            {
                if (m_lastFrequencyRanges != null && m_lastFrequencyRangesSscNumber != null && m_lastFrequencyRangesSscNumber == sscNumber)
                {
                    frequencyRanges.Clear();
                    frequencyRanges.AddRange(m_lastFrequencyRanges);
                    return;
                }

                m_lastFrequencyRanges = new List<StkDatabaseFrequencyRange>();
                m_lastFrequencyRangesSscNumber = sscNumber;

                string line;
                while ((line = ReadLine()) != null)
                {
                    if (line.Length < 5)
                        continue;
                    string loadedSscNumber = line.Substring(0, 5);
                    // Leading spaces in the number column become zeros, so "  123" compares as
                    // "00123".
                    loadedSscNumber = loadedSscNumber.Replace(' ', '0');
                    if (loadedSscNumber == sscNumber)
                    {
                        StkDatabaseFrequencyRange range = new StkDatabaseFrequencyRange();
                        // Padding to 19 characters keeps both seven-character frequency columns
                        // (5–11 and 12–18) in range. A short line then parses its missing
                        // frequencies as 0.
                        line = line.PadRight(19);
                        range.LowFrequency = GetNumber(line, 5, 7, 0.0);
                        range.HighFrequency = GetNumber(line, 12, 7, 0.0);
                        m_lastFrequencyRanges.Add(range);
                    }
                    else if (loadedSscNumber.CompareTo(sscNumber) > 0)
                    {
                        RejectLine(line);
                        break;
                    }
                }

                frequencyRanges.Clear();
                frequencyRanges.AddRange(m_lastFrequencyRanges);
            }
        }

        #endregion
    }
}
