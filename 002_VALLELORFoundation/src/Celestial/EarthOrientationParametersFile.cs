using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// An EarthOrientationParameters loader/unloader.
    /// </summary>
    public static class EarthOrientationParametersFile
    {
        /// <summary>
        /// This function will open and read an IAU2000/IERS96 earth orientation data file and return the data
        /// as an EarthOrientationParameters. 
        /// </summary>
        /// <param name="fileName">The name of the file to open.</param>
        /// <returns>An EarthOrientationParameters.</returns>
        public static EarthOrientationParameters ReadData(String fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            using (StreamReader sr = new StreamReader(fileName))
            {
                return EarthOrientationParametersFile.ReadData(sr);
            }
        }

        /// <summary>
        /// This function reads an IAU2000/IERS96 earth orientation file from a stream and returns the data
        /// as an EarthOrientationParameters. 
        /// </summary>
        /// <param name="source">The stream to read the data from.</param>
        /// <returns>An EarthOrientationParameters.</returns>
        /// <remarks>
        /// The format of the IAU2000/IERS96 earth orientation file is defined here: 
        /// http://www.iers.org/IERS/EN/Products/EarthOrientationData/eop.html
        /// </remarks>
        public static EarthOrientationParameters ReadData(TextReader source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Comment lines (starting with ', # or /) and blank lines are skipped until the first
            // meaningful line, which selects the format.
            String line = "";
            bool found = false;
            while (!found && (line = source.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length > 0 && line[0] != '\'' && line[0] != '#' && line[0] != '/') {
                    found = true;
                }
            }

            if (found) 
            {
                // The newer layout begins with a VERSION header. The older one begins with an
                // integer entry count, and anything else is rejected below.
                if (line.StartsWith("VERSION")) 
                {
                    return ReadNewFormat(source, line);
                }
                else
                {
                    int numberOfEntries;
                    if (int.TryParse(line, out numberOfEntries))
                    {
                        return ReadOldFormat(source, numberOfEntries);
                    }
                }
            }

            // This is reached on empty input, on input that is all comments, or on an unrecognized
            // first line.
            throw new InvalidDataException(ModelsLocalization.ErrorParsingEopData);
        }

        private static EarthOrientationParameters ReadOldFormat(TextReader source, int numberOfEntries)
        {
            // The count from the header is only used as the initial capacity. The loop reads until
            // the end of the file, whatever that count says.
            List<EarthOrientationParametersData> dataList = new List<EarthOrientationParametersData>(numberOfEntries);

            String line;
            while ((line = source.ReadLine()) != null)
            {
                line = line.Trim();

                if (line.Length == 0 || line[0] == '\'' || line[0] == '#' || line[0] == '/')
                {
                    continue;
                }

                // Columns are whitespace-separated. Index 0 is the MJD, 1 is UT1-UTC, and 3 and 5
                // are used as dX and dY; at least 7 columns are required.
                String[] parsed = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parsed.Length < 7)
                {
                    throw new InvalidDataException(ModelsLocalization.ErrorParsingEopData);
                }

                // A malformed number throws FormatException here. Unlike ReadNewFormat, it is not
                // wrapped as InvalidDataException.
                double modjd = double.Parse(parsed[0], CultureInfo.InvariantCulture);

                // This is a workaround for a bug with os2008c. At the end of the file there will be two rows with a modJD of 75000. 
                // The first row contains default values of 0.0. The second row contains the actual ut1-utc value at that date and
                // why the two rows are necessary is unknown.
                // There is potentially a case where the last 2 rows could have legitimate values and would not be the 
                // os2008c end values. In order to prevent this from happening the end values are left out of the data.
                if (modjd == 75000 && dataList.Count >= 2)
                {
                    EarthOrientationParametersData endPoint = dataList[dataList.Count - 1];
                    EarthOrientationParametersData lastPoint = dataList[dataList.Count - 2];

                    // If the interval between the last two points is one day and the last point
                    // contains 0 for one of the data values while the second to last does not, the last point is 
                    // removed from the data set.
                    if ((lastPoint.Date.EqualsEpsilon(endPoint.Date - Duration.FromDays(1), 0.001)) &&
                        ((endPoint.Ut1MinusUtc == 0.0 && Math.Abs(lastPoint.Ut1MinusUtc) > 0.001) ||
                        (endPoint.PoleWanderX == 0.0 && Math.Abs(lastPoint.PoleWanderX) > 0.001) ||
                        (endPoint.PoleWanderY == 0.0 && Math.Abs(lastPoint.PoleWanderY) > 0.001)))
                    {
                        // Only one row is removed for each 75000 line. A file with two such lines
                        // can therefore remove up to two earlier rows.
                        dataList.RemoveAt(dataList.Count - 1);
                    }
                }
                else
                {
                    // The MJD is converted to a Julian date with the UTC standard, so the dates
                    // are taken as UTC.
                    EarthOrientationParametersData item = new EarthOrientationParametersData(
                                    /*Date*/new JulianDate(modjd + TimeConstants.ModifiedJulianDateDifference, TimeStandard.CoordinatedUniversalTime),
                                    /*ut1MinusUtc*/double.Parse(parsed[1], CultureInfo.InvariantCulture),
                                    /*dX*/double.Parse(parsed[3], CultureInfo.InvariantCulture),
                                    /*dY*/ double.Parse(parsed[5], CultureInfo.InvariantCulture));

                    dataList.Add(item);
                }
            }

            return new EarthOrientationParameters(dataList);
        }

        private static EarthOrientationParameters ReadNewFormat(TextReader source, string line)
        {
            List<EarthOrientationParametersData> dataList = new List<EarthOrientationParametersData>();

            try
            {
                bool readingData = false;
                while ((line = source.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (line.Length == 0 || line[0] == '\'' || line[0] == '#' || line[0] == '/')
                    {
                        continue;
                    }

                    // Rows are parsed only between BEGIN and END markers for the observed or
                    // predicted sections. Other lines outside those sections are ignored.
                    if (line.StartsWith("BEGIN OBSERVED") || line.StartsWith("BEGIN PREDICTED")) 
                    {
                        readingData = true;
                        continue;
                    }

                    if (line.StartsWith("END OBSERVED") || line.StartsWith("END PREDICTED")) 
                    {
                        readingData = false;
                        continue;
                    }

                    if (!readingData)
                    {
                        continue;
                    }

                    String[] parsed = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // Data rows need 13 columns. Index 3 is the MJD, and 4 to 12 map in order to
                    // the named constructor arguments.
                    if (parsed.Length < 13)
                    {
                        throw new InvalidDataException(ModelsLocalization.ErrorParsingEopData);
                    }

                    double modjd = double.Parse(parsed[3], CultureInfo.InvariantCulture);

                    EarthOrientationParametersData item = new EarthOrientationParametersData(
                                    /*Date*/new JulianDate(modjd + TimeConstants.ModifiedJulianDateDifference, TimeStandard.CoordinatedUniversalTime),
                                    /*ut1MinusUtc*/double.Parse(parsed[4], CultureInfo.InvariantCulture),
                                    /*dX*/double.Parse(parsed[5], CultureInfo.InvariantCulture),
                                    /*dY*/double.Parse(parsed[6], CultureInfo.InvariantCulture),
                                    /*lengthOfDay*/double.Parse(parsed[7], CultureInfo.InvariantCulture),
                                    /*poleWanderX*/double.Parse(parsed[8], CultureInfo.InvariantCulture),
                                    /*dXSigma*/double.Parse(parsed[9], CultureInfo.InvariantCulture),
                                    /*dYSigma*/double.Parse(parsed[10], CultureInfo.InvariantCulture),
                                    /*poleWanderXSigma*/double.Parse(parsed[11], CultureInfo.InvariantCulture),
                                    /*poleWanderYSigma*/double.Parse(parsed[12], CultureInfo.InvariantCulture));

                    dataList.Add(item);
                }
            }
            catch (FormatException invalid)
            {
                // Number format errors are reported as InvalidDataException with the original
                // error kept as the inner exception.
                throw new InvalidDataException(ModelsLocalization.ErrorParsingEopData, invalid);
            }

            return new EarthOrientationParameters(dataList);
        }
    }
}
