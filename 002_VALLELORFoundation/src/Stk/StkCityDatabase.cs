using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Provides access to the database of cities installed with STK.
    /// </summary>
    /// <seealso cref="Centroid"/>
    public class StkCityDatabase
    {
        /// <summary>
        /// Combined directory and base name; each data file is found by swapping in its own
        /// extension.
        /// </summary>
        private readonly string m_basePath;
        private string m_version;
        private GregorianDate m_lastUpdate;

        /// <summary>
        /// Gets the Version of the city database. Unknown if none found.
        /// </summary>
        public string Version
        {
            get { return m_version; }
        }

        /// <summary>
        /// Gets the date the database was last updated. If not available, <see cref="GregorianDate.MinValue"/> is provided.
        /// </summary>
        public GregorianDate LastUpdateDate
        {
            get { return m_lastUpdate; }
        }

        private string BasePath
        {
            get { return m_basePath; }
        }

        private string GenericDatabaseFile
        {
            // The extension is appended, so "city" becomes "city.gd" and "STK9.city" becomes
            // "STK9.city.gd" in the same directory.
            get { return BasePath + ".gd"; }
        }

        private string CountryFile
        {
            get { return BasePath + ".cc"; }
        }

        private string CityDatabaseFile
        {
            get { return BasePath + ".cd"; }
        }

        /// <summary>
        /// Initializes the database using the specified base file name.
        /// </summary>
        /// <param name="directory">The directory containing all the data files.</param>
        /// <param name="baseFileName">The base name of the files in the database (e.g. "city").</param>
        public StkCityDatabase(string directory, string baseFileName)
        {
            m_basePath = Path.Combine(directory, baseFileName);
            // Defaults stay in place when the generic database file is missing or has no matching
            // tags.
            m_version = "Unknown";
            m_lastUpdate = GregorianDate.MinValue;

            // Only a missing file is tolerated; other I/O or parse errors still propagate out of
            // the constructor.
            try
            {
                using (FileStream fs = new FileStream(GenericDatabaseFile, FileMode.Open, FileAccess.Read))
                using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
                {
                    StkFileReader stkReader = new StkFileReader(reader);
                    // The handler only receives lines from the DatabaseUpdate section; any other
                    // tag there is ignored.
                    stkReader.AddHandler("DatabaseUpdate", (line, tdp) =>
                    {
                        switch (tdp.Tag)
                        {
                            case "Version":
                                m_version = tdp.Data;
                                break;
                            case "LastUpdate":
                                // The date must be exactly eight digits, for example "20200131",
                                // or ParseExact throws out of the constructor.
                                m_lastUpdate = GregorianDate.ParseExact(tdp.Data, "yyyyMMdd", CultureInfo.InvariantCulture);
                                break;
                            // This spelling of the tag is parsed the same way as LastUpdate, so
                            // either form in the file sets the date.
                            case "LasstUpdate":
                                m_lastUpdate = GregorianDate.ParseExact(tdp.Data, "yyyyMMdd", CultureInfo.InvariantCulture);
                                break;
                        }
                    }
                    );
                    stkReader.ReadFile();
                }
            }
            catch (FileNotFoundException)
            {
            }
        }

        /// <summary>
        /// Returns every country listed in the database.
        /// </summary>
        /// <returns>An enumerable containing all countries in the database.</returns>
        public IEnumerable<String> GetCountry()
        {
            // Countries, central bodies and city types all share the country file, each in its own
            // Begin/End section.
            return EnumerateCountryTypeCentralBodyFileSection("Country");
        }

        /// <summary>
        /// Returns every central body listed in the database.
        /// </summary>
        /// <returns>An enumerable containing all central bodies in the database.</returns>
        public IEnumerable<String> GetCentralBody()
        {
            return EnumerateCountryTypeCentralBodyFileSection("Central_Body");
        }

        /// <summary>
        /// Returns every city type listed in the database.
        /// </summary>
        /// <returns>An enumerable containing all city types in the database.</returns>
        public IEnumerable<String> GetCityType()
        {
            return EnumerateCountryTypeCentralBodyFileSection("Type");
        }

        /// <summary>
        /// Returns the trimmed lines between "Begin &lt;sectionName&gt;" and "End
        /// &lt;sectionName&gt;". Yields nothing when the file or the section is missing.
        /// </summary>
        private IEnumerable<String> EnumerateCountryTypeCentralBodyFileSection(String sectionName)
        {
            String beginSection = "Begin " + sectionName;
            String endSection = "End " + sectionName;

            // The file is opened outside the iterator's using block, because a yield cannot sit
            // inside a try with a catch clause.
            StreamReader countryReader = null;
            try
            {
                countryReader = OpenFile(CountryFile);
            }
            catch (FileNotFoundException)
            {
            }

            if (countryReader == null)
                yield break;

            // Disposal runs when enumeration finishes or the caller stops early, so a partial read
            // still closes the file.
            using (StreamReader reader = countryReader)
            for (String line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                String trim = line.Trim();

                if (trim == beginSection)
                {
                    String countryName=null;

                    while (true)
                    {
                        line = reader.ReadLine();

                        // A section with no End marker runs to the end of the file instead of
                        // failing.
                        if (line == null)
                            break;
                        trim = line.Trim();

                        if (trim == endSection)
                            break;

                        // Blank lines inside a section are yielded as empty strings.
                        countryName = trim;
                        yield return countryName;
                    }
                    // Only the first matching section is read; later sections with the same name
                    // are never reached.
                    break;
                }
            }
        }

        /// <summary>
        /// Returns every city in the database.
        /// </summary>
        /// <returns>An enumerable containing all cities in the database.</returns>
        public IEnumerable<StkCityDatabaseEntry> GetEntries()
        {
            return GetEntries(null);
        }

        /// <summary>
        /// Returns every city in the database.
        /// </summary>
        /// <param name="query">The query the returned cities must match, or <c>null</c> to return all cities.</param>
        /// <returns>An enumerable containing all cities in the database.</returns>
        public IEnumerable<StkCityDatabaseEntry> GetEntries(StkCityDatabaseQuery query)
        {
            // Unlike the country lookups, a missing city file throws FileNotFoundException on the
            // first MoveNext.
            using (StreamReader reader = OpenFile(CityDatabaseFile))
            for (String line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                // Shorter lines are skipped. The fields are read at fixed character columns.
                if (line.Length >= 151)
                {
                    StkCityDatabaseEntry entry = new StkCityDatabaseEntry();

                    //
                    // Cannot assume data is well formated at this point
                    //
                    entry.CityName = line.Substring(7, 30).Trim();
                    // An unparseable type column becomes 0 before being cast to CityType.
                    entry.TypeOfCity = (CityType)GetInt(line, 37, 2, 0);
                    entry.ProvinceName = line.Substring(59, 40).Trim();
                    // The country column (39–58) comes before the province column (59–98), even
                    // though province is assigned first.
                    entry.CountryName = line.Substring(39, 20).Trim();
                    entry.ProvinceRank = GetInt(line, 99, 3, 0);
                    entry.Population = GetInt(line, 102, 11, 0);
                    // The file stores degrees, and entries hold radians. A blank or bad field
                    // gives 0 degrees, which is 0 radians.
                    entry.Latitude = Trig.DegreesToRadians(GetDouble(line, 116, 17, 0.0));
                    entry.Longitude = Trig.DegreesToRadians(GetDouble(line, 133, 17, 0.0));
                    // The central body is the rest of the line from column 151.
                    entry.CentralBodyName = line.Substring(151).Trim();
                    
                    // A null query means every well-sized line is returned.
                    if (query == null || query.Matches(entry))
                        yield return entry;
                }
            }
        }

        private static double GetDouble(string line, int start, int length, double defaultValue)
        {
            double value;

            // Invariant culture is used, so "1,234.5" parses as 1234.5 on any machine locale.
            NumberStyles styles = NumberStyles.AllowLeadingWhite
                | NumberStyles.AllowTrailingWhite
                | NumberStyles.AllowLeadingSign
                | NumberStyles.AllowDecimalPoint
                | NumberStyles.AllowThousands
                | NumberStyles.AllowExponent;

            if (Double.TryParse(line.Substring(start, length), styles, CultureInfo.InvariantCulture, out value))
                return value;

            return defaultValue;
        }

        /// <summary>
        /// Int32.TryParse with AllowDecimalPoint accepts "12.0" but rejects "12.5". A rejected or
        /// overflowing field yields the default.
        /// </summary>
        private static int GetInt(string line, int start, int length, int defaultValue)
        {
            int value;

            NumberStyles styles = NumberStyles.AllowLeadingWhite
                | NumberStyles.AllowTrailingWhite
                | NumberStyles.AllowLeadingSign
                | NumberStyles.AllowDecimalPoint
                | NumberStyles.AllowThousands
                | NumberStyles.AllowExponent;

            if (Int32.TryParse(line.Substring(start, length), styles, CultureInfo.InvariantCulture, out value))
                return value;

            return defaultValue;
        }

        private static StreamReader OpenFile(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            return new StreamReader(fs, Encoding.UTF8);
        }
    }
}
