/*
 * Converts orbital elements between two-line element (TLE) text and typed properties, in both
 * directions. The parsing constructor splits the text into an optional name line and two data
 * lines. It then reads each fixed-width column, requires the separator columns to hold only the
 * given whitespace characters, and stores the values in this class and its Sgp4Elements base. The
 * ToTleString methods reverse this: each line is built in a shared StringBuilder, and every value
 * is range-checked so it fits its column. The checksum digit is then computed from the 68
 * characters just written. The epoch is kept as a raw two-digit-year plus day-of-year number and
 * is converted to a JulianDate only when Epoch is read.
 */
using System;
using System.Globalization;
using System.Text;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// Extends the SGP4 orbit elements with the TLE-only catalog fields, drag terms, counters and
    /// checksums.
    /// </summary>
    public class TwoLineElementSet : Sgp4Elements
    {
        #region Constructors

        /// <summary>
        /// Placeholder strings fit their columns (24, 5, 1 and 8 characters), so a default instance
        /// can be written with ToTleString without tripping the length checks; numeric fields start
        /// at zero.
        /// </summary>
        public TwoLineElementSet()
        {
            m_name = "UNKNOWN";
            m_satelliteNumber = "00000";
            m_classification = "U";
            m_internationalDesignator = "00000000";
        }
         /// <summary>
        /// Creates a <see cref="TwoLineElementSet"/>
        /// from the two line element characters and without verifying the
        /// checksums.
        /// </summary>
        /// <param name="tle">The TLE characters.</param>
        /// <exception cref="ArgumentNullException">The tle is null.</exception>
        /// <exception cref="ArgumentException">The tle does not contain 2 lines or contains invalid characters.</exception> 
        public TwoLineElementSet(String tle)
         :this(tle, false)
        { }

        /// <summary>
        /// Creates a <see cref="TwoLineElementSet"/>
        /// from the two line element characters and checksum verification is optional.
        /// </summary>
        /// <param name="tle">The TLE characters.</param>
        /// <param name="verifyChecksums">If checksums should be verified.</param>
        /// <exception cref="ArgumentNullException">The tle is null.</exception>
        /// <exception cref="ArgumentException">The tle does not contain 2 lines or contains invalid characters.</exception>      
        public TwoLineElementSet(String tle, bool verifyChecksums)
         :this(tle, verifyChecksums, s_spaceSeparatorCharacters)
        { }

        /// <summary>
        /// Creates a <see cref="TwoLineElementSet"/>
        /// from the two line element characters and checksum verification is optional.
        /// The white-space character set can be specified.
        /// </summary>
        /// <param name="tle">The TLE characters.</param>
        /// <param name="verifyChecksums">If checksums should be verified.</param>
        /// <param name="whiteSpaceCharacterSet">The character set of characters which can
        /// act as whitespace fields in the document.</param>
        /// <exception cref="ArgumentNullException">The tle is null.</exception>
        /// <exception cref="ArgumentException">The tle does not contain 2 lines or contains invalid characters.</exception>      
        public TwoLineElementSet(String tle, bool verifyChecksums, char[] whiteSpaceCharacterSet)
        {
            // StringReader rejects a null tle with ArgumentNullException; up to three lines are
            // read and any further lines are ignored.
            using (var reader = new System.IO.StringReader(tle))
            {
                string name = reader.ReadLine();
                string part1 = reader.ReadLine();
                string part2 = reader.ReadLine();

                // A single line of at least 136 characters is taken as the lines run together
                // without line breaks, optionally with a 24-character title and with or without
                // checksum columns.
                if (name != null && part1 == null && part2 == null && name.Length >= 68 + 68) // 68 chars per line without checksums
                {
                    bool hasTitle = false;
                    // Worked lengths: 162 gives a title plus two 69-character lines; 160 gives a
                    // title plus two 68-character lines; 138 gives no title and two 69-character
                    // lines.
                    if (name.Length >= 24 + 68 + 68) // chars for title (24) plus two lines without checksums.
                        hasTitle = true;
                    int lineLength = 68;
                    if (name.Length >= (hasTitle ? 24 : 0) + 69 + 69) // room for a checksum on each line.
                        lineLength = 69;

                    // The title is kept only when the text is long enough for 24 characters plus
                    // both data lines at the chosen width; otherwise the name becomes empty.
                    int nameLength = 0;
                    if (name.Length >= 24 + lineLength + lineLength)
                        nameLength = 24;

                    part1 = name.Substring(nameLength, lineLength);
                    part2 = name.Substring(nameLength + lineLength, lineLength);
                    if (nameLength > 0)
                        name = name.Substring(0, 24);
                    else
                        name = "";
                }
                
                if (part2 == null)
                {
                    part2 = part1;
                    part1 = name;
                    name = "";
                }

                // Reached with a null line only when fewer than two lines were supplied, including
                // empty input.
                if (part1 == null || part2 == null)
                    throw new ArgumentException(ModelsLocalization.TleWrongNumberOfLines);
                    

                Name = name.Trim();
                // Trimming removes leading and trailing standard whitespace, so a line whose last
                // columns are blank can end up shorter than 68 and fail the length check below.
                part1 = part1.Trim();
                part2 = part2.Trim();

                // Checksums are checked before the length checks; VerifyChecksum accepts only
                // 69-character lines, so a 68-character line fails here as a bad checksum when
                // verification is on.
                if (verifyChecksums)
                {
                    if (!VerifyChecksum(part1))
                        throw new ArgumentException(ModelsLocalization.TleInvalidChecksumLine1);
                    if (!VerifyChecksum(part2))
                        throw new ArgumentException(ModelsLocalization.TleInvalidChecksumLine2);
                }
                
                if (part1.Length < 68 || part1.Length > 69)
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentCulture, ModelsLocalization.TleInvalidFormat, 1, part1));

                if (part1[0] != '1')
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentCulture, ModelsLocalization.TleInvalidCharacter, 1, 1, 1, part1));
                // Indices are zero-based; each ParseWhiteSpace call requires a single separator
                // column to be blank in the given character set, or it throws with the 1-based
                // column.
                ParseWhiteSpace(part1, 1, 1, whiteSpaceCharacterSet, 1);

                // The satellite number is kept as text and is not converted to a number.
                SatelliteNumber = part1.Substring(2, 5);
                Classification = part1.Substring(7, 1);
                ParseWhiteSpace(part1, 8, 1, whiteSpaceCharacterSet, 1);

                InternationalDesignator = part1.Substring(9, 8);
                ParseWhiteSpace(part1, 17, 1, whiteSpaceCharacterSet, 1);

                // Blanks inside the epoch field become zeros before parsing, so a leading blank in
                // the year digits still parses.
                string epochString = ConvertWhiteSpaceToZeros(part1.Substring(18, 14), whiteSpaceCharacterSet);
                m_rawEpoch = ParseStringAsDouble(epochString, whiteSpaceCharacterSet, 18, 14, 1, part1);
                ParseWhiteSpace(part1, 32, 1, whiteSpaceCharacterSet, 1);

                // Float number style accepts a leading sign and a value with no integer digit,
                // such as -.00012345.
                MeanMotionDot = ParseStringAsDouble(part1, 33, 10, whiteSpaceCharacterSet, 1);
                ParseWhiteSpace(part1, 43, 1, whiteSpaceCharacterSet, 1);

                // The field has an implied leading decimal point: column 45 holds the sign,
                // columns 46 to 50 the mantissa and columns 51 to 52 a signed exponent. For
                // example " 12345-3" becomes " .12345" times 10^-3 = 1.2345e-4.
                string meanMotionDotDotMantissa = ConvertWhiteSpaceToZeros(part1.Substring(45, 5), whiteSpaceCharacterSet);
                double meanMotionDotDotMantissaAsDouble = ParseStringAsDouble(
                    part1.Substring(44, 1) + "." + meanMotionDotDotMantissa, whiteSpaceCharacterSet, 44, 6, 1, part1);
                int meanMotionDotDotExponent = ParseStringAsInt32(part1, 50, 2, whiteSpaceCharacterSet, 1);
                MeanMotionDotDot = meanMotionDotDotMantissaAsDouble * Math.Pow(10.0, meanMotionDotDotExponent);
                ParseWhiteSpace(part1, 52, 1, whiteSpaceCharacterSet, 1);

                // BStar uses the same implied-decimal mantissa and exponent layout as the second
                // derivative above, in columns 54 to 61.
                string bStarMantissa = ConvertWhiteSpaceToZeros(part1.Substring(54, 5), whiteSpaceCharacterSet);
                double bStarMantissaAsDouble = ParseStringAsDouble(part1.Substring(53, 1) + "." + bStarMantissa,
                    whiteSpaceCharacterSet, 53, 6, 1, part1);
                int bStarExponent = ParseStringAsInt32(part1, 59, 2, whiteSpaceCharacterSet, 1);
                BStar = bStarMantissaAsDouble * Math.Pow(10.0, bStarExponent);
                ParseWhiteSpace(part1, 61, 1, whiteSpaceCharacterSet, 1);

                // A blank ephemeris type column is skipped and the property keeps its default of
                // zero.
                if (part1.Substring(62, 1).Trim().Length > 0)
                    EphemerisType = ParseStringAsInt32(part1, 62, 1, whiteSpaceCharacterSet, 1);
                ParseWhiteSpace(part1, 63, 1, whiteSpaceCharacterSet, 1);

                ElementNumber = ParseStringAsInt32(part1, 64, 4, whiteSpaceCharacterSet, 1);

                // The checksum column is stored only when present; it is compared with the
                // computed value only when verifyChecksums is true.
                if (part1.Length > 68)
                    ChecksumLine1 = ParseStringAsInt32(part1, 68, 1, whiteSpaceCharacterSet, 1);


                

                if (part2.Length < 68 || part2.Length > 69)
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentCulture, ModelsLocalization.TleInvalidFormat, 2, part2));

                if (part2[0] != '2')
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentCulture, ModelsLocalization.TleInvalidCharacter, 1, 1, 2, part2));
                ParseWhiteSpace(part2, 1, 1, whiteSpaceCharacterSet, 2);
                ParseWhiteSpace(part2, 7, 1, whiteSpaceCharacterSet, 2);

                Inclination = ParseStringAsDouble(part2, 8, 8, whiteSpaceCharacterSet, 2);
                ParseWhiteSpace(part2, 16, 1, whiteSpaceCharacterSet, 2);

                RightAscensionOfAscendingNode = ParseStringAsDouble(part2, 17, 8, whiteSpaceCharacterSet, 2);
                ParseWhiteSpace(part2, 25, 1, whiteSpaceCharacterSet, 2);

                // The eccentricity field has an implied leading decimal point, so "0001234" is
                // parsed as ".0001234" = 0.0001234.
                string eccentricity = ConvertWhiteSpaceToZeros(part2.Substring(26, 7), whiteSpaceCharacterSet);
                Eccentricity = ParseStringAsDouble("." + eccentricity, whiteSpaceCharacterSet, 26, 7, 2, part2);
                ParseWhiteSpace(part2, 33, 1, whiteSpaceCharacterSet, 2);

                ArgumentOfPerigee = ParseStringAsDouble(part2, 34, 8, whiteSpaceCharacterSet, 2);
                ParseWhiteSpace(part2, 42, 1, whiteSpaceCharacterSet, 2);

                MeanAnomaly = ParseStringAsDouble(part2, 43, 8, whiteSpaceCharacterSet, 2);
                ParseWhiteSpace(part2, 51, 1, whiteSpaceCharacterSet, 2);

                // Mean motion (columns 53 to 63) and revolution number (columns 64 to 68) have no
                // separator column between them.
                MeanMotion = ParseStringAsDouble(part2, 52, 11, whiteSpaceCharacterSet, 2);
                RevolutionNumber = ParseStringAsInt32(part2, 63, 5, whiteSpaceCharacterSet, 2);

                if (part2.Length > 68)
                    ChecksumLine2 = ParseStringAsInt32(part2, 68, 1, whiteSpaceCharacterSet, 2);
            }
        }

        /// <summary>
        /// Creates a new instance and sets each of the properties to the specified collection values.
        /// </summary>
        public TwoLineElementSet(Sgp4Elements elements, String name, String satelliteNumber, String classification, String internationalDesignator, double meanMotionDot, double meanMotionDotDot, int elementNumber, int revolutions)
        {
            // Sgp4Elements
            ArgumentOfPerigee = elements.ArgumentOfPerigee;
            // Values from the base elements are copied first; the epoch is copied through
            // RawEpoch, whose setter rounds it to 8 decimals.
            BStar = elements.BStar;
            Eccentricity = elements.Eccentricity;
            Inclination = elements.Inclination;
            MeanAnomaly = elements.MeanAnomaly;
            MeanMotion = elements.MeanMotion;
            RightAscensionOfAscendingNode = elements.RightAscensionOfAscendingNode;
            RawEpoch = elements.RawEpoch;

            // TLE-only fields are written straight to the backing fields, and the ephemeris type
            // is always reset to zero.
            m_classification = classification;
            m_elementNumber = elementNumber;
            m_ephemerisType = 0;
            m_internationalDesignator = internationalDesignator;
            m_meanMotionDot = meanMotionDot;
            m_meanMotionDotDot = meanMotionDotDot;
            m_name = name;
            m_revolutionNumber = revolutions;
            m_satelliteNumber = satelliteNumber;

            // Need to get the new checksums based on the parameters which were just set
            string[] strings = ToTleString().Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            // ToTleString writes a 24-character name line first only when Name is non-empty, so a
            // first entry shorter than 69 characters marks that name line and is skipped.
            // GetChecksum reads only the first 68 characters, so a carriage return left on each
            // entry by splitting on '\n' does not change the result. ToTleString throws
            // PropertyInvalidException if any value does not fit its column.
            int index = 0;
            if (strings[0].Length < 69) // It has a 25th char line
                ++index;
            ChecksumLine1 = TwoLineElementSet.GetChecksum(strings[index++]);
            ChecksumLine2 = TwoLineElementSet.GetChecksum(strings[index++]);
        }

        /// <summary>
        /// Creates a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <exception cref="ArgumentNullException">The existingInstance is null.</exception>
        public TwoLineElementSet(TwoLineElementSet existingInstance)
         : base(existingInstance)
        {
            if (existingInstance == null)
                throw new ArgumentNullException("existingInstance");

            // The base constructor copies the base elements; every field declared in this class,
            // including the raw epoch, is copied here.
            m_rawEpoch = existingInstance.m_rawEpoch;
            m_name = existingInstance.m_name;
            m_meanMotionDot = existingInstance.m_meanMotionDot;
            m_meanMotionDotDot = existingInstance.m_meanMotionDotDot;
            m_revolutionNumber = existingInstance.m_revolutionNumber;
            m_satelliteNumber = existingInstance.m_satelliteNumber;
            m_ephemerisType = existingInstance.m_ephemerisType;
            m_classification = existingInstance.m_classification;
            m_internationalDesignator = existingInstance.m_internationalDesignator;
            m_checksumLine1 = existingInstance.m_checksumLine1;
            m_checksumLine2 = existingInstance.m_checksumLine2;
            m_elementNumber = existingInstance.m_elementNumber;
        }
        #endregion Constructors

        #region Properties

        public override JulianDate Epoch
        {
            get
            {
                // The raw epoch is the two-digit year times 1000 plus the day of year with a
                // fraction: 8264.51782528 gives units 8, then year 1908, raised to 2008, and day
                // 264.51782528.
                double entryEpoch = m_rawEpoch;
                Int32 units = (Int32)(entryEpoch / 1000);
                int year = 1900 + units;
                // Two-digit years 57 to 99 mean 1957 to 1999 and 00 to 56 mean 2000 to 2056.
                if (units < 57)
                    year = year + 100;
                double fractionalEpoch = entryEpoch - (units * 1000.0);
                fractionalEpoch = Math.Round(fractionalEpoch, 8);
                VALLELOR.Foundation.Time.JulianDate jd = new VALLELOR.Foundation.Time.JulianDate(new VALLELOR.Foundation.Time.GregorianDate(year, fractionalEpoch));
                // The result is rebuilt with seconds of day rounded to 9 decimals, keeping the
                // same day and time standard.
                jd = new VALLELOR.Foundation.Time.JulianDate(jd.Day, Math.Round(jd.SecondsOfDay, 9), jd.Standard);
                return jd;
            }
            set
            {
                // The setter is the inverse of the getter: year 2008 becomes 1908 and then 8000,
                // and the day of year plus the fraction of the day is added, rounded to 8
                // decimals. A round trip holds for years 1957 through 2056.
                VALLELOR.Foundation.Time.GregorianDate entryEpoch = value.ToGregorianDate();
                int year = entryEpoch.Year;
                if (year >= 2000)
                    year = year - 100;
                m_rawEpoch = Math.Round(((year - 1900) * 1000.0) + entryEpoch.DayOfYear + (entryEpoch.SecondsOfDay / TimeConstants.SecondsPerDay), 8);
            }
        }

        public override double RawEpoch
        {
            get
            {
                return m_rawEpoch;
            }
            set
            {
                // Rounding to 8 decimals matches the 8 fractional digits written to the epoch
                // column.
                m_rawEpoch = Math.Round(value, 8);
            }
        }
        private double m_rawEpoch;

        public String Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
        /// <summary>
        /// The name may be null or empty; ToTleString then writes no name line.
        /// </summary>
        private string m_name;

        public double MeanMotionDot
        {
            get
            {
                return m_meanMotionDot;
            }
            set
            {
                m_meanMotionDot = value;
            }
        }
        private double m_meanMotionDot;

        public double MeanMotionDotDot
        {
            get
            {
                return m_meanMotionDotDot;
            }
            set
            {
                m_meanMotionDotDot = value;
            }
        }
        /// <summary>
        /// Stored as the plain value; the implied-decimal mantissa and exponent form is produced
        /// only when the line is written.
        /// </summary>
        private double m_meanMotionDotDot;

        public int RevolutionNumber
        {
            get
            {
                return m_revolutionNumber;
            }
            set
            {
                m_revolutionNumber = value;
            }
        }
        private int m_revolutionNumber;

        public String SatelliteNumber
        {
            get
            {
                return m_satelliteNumber;
            }
            set
            {
                m_satelliteNumber = value;
            }
        }
        private string m_satelliteNumber;

        public int EphemerisType
        {
            get
            {
                return m_ephemerisType;
            }
            set
            {
                m_ephemerisType = value;
            }
        }
        private int m_ephemerisType;

        public String Classification
        {
            get
            {
                return m_classification;
            }
            set
            {
                m_classification = value;
            }
        }
        private string m_classification;

        public String InternationalDesignator
        {
            get
            {
                return m_internationalDesignator;
            }
            set
            {
                m_internationalDesignator = value;
            }
        }
        private string m_internationalDesignator;

        public int ChecksumLine1
        {
            get
            {
                return m_checksumLine1;
            }
            set
            {
                m_checksumLine1 = value;
            }
        }
        /// <summary>
        /// Set by the parser or the constructors; ToTleString computes its own checksums and does
        /// not read these fields.
        /// </summary>
        private int m_checksumLine1;

        public int ChecksumLine2
        {
            get
            {
                return m_checksumLine2;
            }
            set
            {
                m_checksumLine2 = value;
            }
        }
        private int m_checksumLine2;

        public int ElementNumber
        {
            get
            {
                return m_elementNumber;
            }
            set
            {
                m_elementNumber = value;
            }
        }
        private int m_elementNumber;
        #endregion

        #region Methods
        /// <summary><para>
        /// Clones this instance. This method performs a deep copy.
        /// </para></summary>
        /// <returns>
        /// A clone of this <see cref="TwoLineElementSet"/>
        /// </returns>
        public override Sgp4Elements Clone()
        {
            // Goes through the copy constructor, so every field of this class and its base is
            // duplicated.
            return new TwoLineElementSet(this);
        }


        /// <summary>
        /// Returns the "TLE String" of the two-line element set.
        /// </summary>
        /// <exception cref="PropertyInvalidException">A proerty has a value which should not be set.</exception> 
        /// <returns>The string that represents the two-line element.</returns>
        public String ToTleStringLine0()
        {
            // Uses a fresh builder, so the line starts at offset zero; the result is 24 characters
            // with no line break.
            StringBuilder stringBuilder = new System.Text.StringBuilder();
            ToTleStringLine0(stringBuilder);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the "TLE String" of the two-line element set.
        /// </summary>
        /// <exception cref="PropertyInvalidException">A proerty has a value which should not be set.</exception> 
        /// <returns>The string that represents the two-line element.</returns>
        public String ToTleStringLine1()
        {
            // The result is the 69-character line including its computed checksum, with no line
            // break.
            StringBuilder stringBuilder = new System.Text.StringBuilder();
            ToTleStringLine1(stringBuilder);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the "TLE String" of the two-line element set.
        /// </summary>
        /// <exception cref="PropertyInvalidException">A proerty has a value which should not be set.</exception> 
        /// <returns>The string that represents the two-line element.</returns>
        public String ToTleStringLine2()
        {
            StringBuilder stringBuilder = new System.Text.StringBuilder();
            ToTleStringLine2(stringBuilder);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the "TLE String" of the two-line element set.
        /// </summary>
        /// <exception cref="PropertyInvalidException">A proerty has a value which should not be set.</exception> 
        /// <returns>The string that represents the two-line element.</returns>
        public String ToTleString()
        {
            StringBuilder stringBuilder = new System.Text.StringBuilder();
            // Every line, including the last, ends with Environment.NewLine.
            if (!String.IsNullOrEmpty(Name))
            {
                ToTleStringLine0(stringBuilder);
                stringBuilder.AppendLine();
            }

            ToTleStringLine1(stringBuilder);
            stringBuilder.AppendLine();

            ToTleStringLine2(stringBuilder);
            stringBuilder.AppendLine();
            return stringBuilder.ToString();
        }
            
        private void ToTleStringLine0(StringBuilder builder)
        {
            // A null name is allowed and is written as 24 spaces; a name longer than 24 characters
            // is rejected.
            if (Name != null && Name.Length > 24)
                throw new PropertyInvalidException("Name", ModelsLocalization.TleStringTooLong);

            builder.Append((Name ?? "").PadRight(24));
        }

        private void ToTleStringLine1(StringBuilder builder)
        {
            // Remembers where this line starts, so the checksum covers only this line even when a
            // name line is already in the builder.
            int firstBuilderLength = builder.Length;
            // Line number
            builder.Append("1 ");

            if (SatelliteNumber.Length > 5)
                throw new PropertyInvalidException("SatelliteNumber", ModelsLocalization.TleStringTooLong);
            builder.Append(SatelliteNumber.PadRight(5));

            if (Classification.Length > 1)
                throw new PropertyInvalidException("Classification", ModelsLocalization.TleStringTooLong);
            builder.Append(Classification.PadRight(1));
            builder.Append(" ");

            if (InternationalDesignator.Length > 8)
                throw new PropertyInvalidException("InternationalDesignator", ModelsLocalization.TleStringTooLong);
            builder.Append(InternationalDesignator.PadRight(8));
            builder.Append(' ');

            if (RawEpoch < 0)
                throw new PropertyInvalidException("RawEpoch", ModelsLocalization.TleValueCannotBeNegative);

            // Gives five integer digits with leading zeros and eight decimals: 8264.51782528
            // becomes "08264.51782528" (14 characters). Values of 100000 or more come out longer
            // and throw.
            string epoch = string.Format(CultureInfo.InvariantCulture, "{0:00000.00000000}", RawEpoch);
            if (epoch.Length > 14)
                throw new PropertyInvalidException("RawEpoch", ModelsLocalization.ValueTooLargeForTle);
            builder.Append(epoch);
            builder.Append(' ');

            // Sections give a blank sign for positive and zero values and "-" for negative ones,
            // with no integer digit: 0.00012345 becomes " .00012345". A magnitude of 1 or more
            // adds integer digits and exceeds 10 characters.
            string mm = string.Format(CultureInfo.InvariantCulture, "{0: .00000000;-.00000000; .00000000}", MeanMotionDot);
            if (mm.Length > 10)
                throw new PropertyInvalidException("MeanMotionDot", ModelsLocalization.ValueTooLargeForTle);
            builder.Append(mm);
            builder.Append(' ');

            string meanMotionDotDot;
            // Zero is written as a fixed string, because the exponent format would otherwise give
            // "e+0" rather than the "-0" exponent.
            if (MeanMotionDotDot == 0.0)
            {
                meanMotionDotDot = " 0.0000e-0";
            }
            else
            {
                // Multiplying by 10 turns d.dddd form into the implied .ddddd form: 1.2345e-4
                // times 10 gives " 1.2345e-3".
                meanMotionDotDot = (MeanMotionDotDot * 10.0).ToString(" 0.0000e+0;-0.0000e+0; 0.0000e+0", CultureInfo.InvariantCulture);
            }

            // A two-digit exponent makes the text 11 characters, which the column cannot hold.
            if (meanMotionDotDot.Length > 10)
                throw new PropertyInvalidException("MeanMotionDotDot", ModelsLocalization.ValueTooLargeForTle);
            // Keeps the sign, the leading digit, the four decimals, and the exponent sign and
            // digit, dropping the point and "e": " 1.2345e-3" becomes " 12345-3".
            builder.Append(string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}{4}", meanMotionDotDot.Substring(0,1), meanMotionDotDot.Substring(1, 1),
                meanMotionDotDot.Substring(3, 4), meanMotionDotDot.Substring(8, 1), meanMotionDotDot.Substring(9, 1)));
            builder.Append(' ');

            string bstar;
            // BStar is written with the same zero case, scaling and character picking as the
            // second derivative above.
            if (BStar == 0.0)
            {
                bstar = " 0.0000e-0";
            }
            else
            {
                bstar = (BStar * 10.0).ToString(" 0.0000e+0;-0.0000e+0; 0.0000e+0", CultureInfo.InvariantCulture);
            }

            if (bstar.Length > 10)
                throw new PropertyInvalidException("BStar", ModelsLocalization.ValueTooLargeForTle);
            builder.Append(string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}{4}", bstar.Substring(0,1), bstar.Substring(1, 1),
                bstar.Substring(3, 4), bstar.Substring(8, 1), bstar.Substring(9, 1)));
            builder.Append(' ');

            if (EphemerisType < 0)
                throw new PropertyInvalidException("EphemerisType", ModelsLocalization.TleValueCannotBeNegative);
            if (EphemerisType > 9)
                throw new PropertyInvalidException("EphemerisType", ModelsLocalization.ValueTooLargeForTle);
            builder.Append(string.Format(CultureInfo.InvariantCulture, "{0:0}", EphemerisType).Substring(0, 1));
            builder.Append(' ');

            if (ElementNumber < 0)
                throw new PropertyInvalidException("ElementNumber", ModelsLocalization.TleValueCannotBeNegative);
            if (ElementNumber > 9999)
                throw new PropertyInvalidException("ElementNumber", ModelsLocalization.ValueTooLargeForTle);
            // Right-aligned in 4 columns, so 5 becomes "   5".
            builder.Append(string.Format(CultureInfo.InvariantCulture, "{0,4:###0}", ElementNumber).Substring(0, 4));

            // The 68 characters of this line are summed, and the single checksum digit becomes
            // column 69.
            string string68 = builder.ToString().Substring(firstBuilderLength);
            builder.Append(string.Format(CultureInfo.InvariantCulture, "{0:0}",
                TwoLineElementSet.GetChecksum(string68)).Substring(0, 1));
        }

        private void ToTleStringLine2(StringBuilder builder)
        {
            int firstBuilderLength = builder.Length;

            // Line number
            builder.Append("2 ");


            builder.Append(SatelliteNumber.PadRight(5));

            builder.Append(' ');
            if (Inclination < 0)
                throw new PropertyInvalidException("Inclination", ModelsLocalization.TleValueCannotBeNegative);
            // Right-aligned in 8 columns with four decimals: 51.6416 becomes " 51.6416". Values of
            // 1000 or more need 9 characters and throw.
            string incl = string.Format(CultureInfo.InvariantCulture, "{0,8:##0.0000}", Inclination);
            if (incl.Length > 8)
                throw new PropertyInvalidException("Inclination", ModelsLocalization.ValueTooLargeForTle);
            builder.Append(incl);
            builder.Append(' ');

            if (RightAscensionOfAscendingNode < 0)
                throw new PropertyInvalidException("RightAscensionOfAscendingNode", ModelsLocalization.TleValueCannotBeNegative);
            string raan = string.Format(CultureInfo.InvariantCulture, "{0,8:##0.0000}", RightAscensionOfAscendingNode);
            if (raan.Length > 8)
                throw new PropertyInvalidException("RightAscensionOfAscendingNode", ModelsLocalization.ValueTooLargeForTle);
            builder.Append(raan);
            builder.Append(' ');

            // The ".0000000" format gives ".0001234" for 0.0001234, and the substring below drops
            // the point. A value of 1 or more gives 9 characters and is rejected.
            string ecc = Eccentricity.ToString(".0000000", CultureInfo.InvariantCulture);
            if (Eccentricity < 0)
                throw new PropertyInvalidException("Eccentricity", ModelsLocalization.TleValueCannotBeNegative);
            if (ecc.Length > 8)
                throw new PropertyInvalidException("Eccentricity", ModelsLocalization.ValueTooLargeForTle);
            builder.Append(ecc.Substring(1, 7));
            builder.Append(' ');

            if (ArgumentOfPerigee < 0)
                throw new PropertyInvalidException("ArgumentOfPerigee", ModelsLocalization.TleValueCannotBeNegative);
            string aop = string.Format(CultureInfo.InvariantCulture, "{0,8:##0.0000}", ArgumentOfPerigee);
            if (aop.Length > 8)
                throw new PropertyInvalidException("ArgumentOfPerigee", ModelsLocalization.ValueTooLargeForTle);
            builder.Append(aop);
            builder.Append(' ');

            if (MeanAnomaly < 0)
                throw new PropertyInvalidException("MeanAnomaly", ModelsLocalization.TleValueCannotBeNegative);
            string ma = string.Format(CultureInfo.InvariantCulture, "{0,8:##0.0000}", MeanAnomaly);
            if (ma.Length > 8)
                throw new PropertyInvalidException("MeanAnomaly", ModelsLocalization.ValueTooLargeForTle);
            builder.Append(ma).Append(' ');

            if (MeanMotion < 0)
                throw new PropertyInvalidException("MeanMotion", ModelsLocalization.TleValueCannotBeNegative);
            // Right-aligned in 11 columns with eight decimals: 15.72125391 fills all 11. Values of
            // 100 or more exceed the width.
            string mm = string.Format(CultureInfo.InvariantCulture, "{0,11:#0.00000000}", MeanMotion);
            if (mm.Length > 11)
                throw new PropertyInvalidException("MeanMotion", ModelsLocalization.ValueTooLargeForTle);
            builder.Append(mm);

            if (RevolutionNumber < 0)
                throw new PropertyInvalidException("RevolutionNumber", ModelsLocalization.TleValueCannotBeNegative);
            if (RevolutionNumber > 99999)
                throw new PropertyInvalidException("RevolutionNumber", ModelsLocalization.ValueTooLargeForTle);
            // Right-aligned in 5 columns, placed directly after mean motion with no separator.
            builder.Append(string.Format(CultureInfo.InvariantCulture, "{0,5:####0}", RevolutionNumber));


            string string68 = builder.ToString().Substring(firstBuilderLength);
            builder.Append(string.Format(CultureInfo.InvariantCulture, "{0:0}",
                TwoLineElementSet.GetChecksum(string68)).Substring(0, 1));
        }

        private static int GetChecksum(string line)
        {
            int checksum = 0;
            // Only the first 68 characters are read, so the line must be at least that long.
            // Digits add their value, each '-' adds 1 and every other character adds nothing; the
            // result is the sum mod 10.
            for (int i = 0; i < 68; i++)
            {
                char c = line[i];
                if (Char.IsDigit(c))
                    checksum += c - '0';
                else if (c == '-')
                    checksum++;
            }

            return checksum % 10;
        }

        /// <summary>
        /// Verifies if the checksum provided at the end of a two line element line is valid
        /// </summary>
        /// <param name="line">TLE line string to verify</param>
        /// <returns>true if checksum is valid</returns>
        public static bool VerifyChecksum(string line)
        {
            if (line == null)
                return false;

            // Only a 69-character line has a checksum column to compare against.
            if (line.Length != 69)
                return false;

            // A non-digit in column 69 gives a value outside 0 to 9, which never equals the
            // computed checksum.
            int lineChecksum = line[68] - '0';

            int checksum = GetChecksum(line);
            return checksum == lineChecksum;
        }


        static double ParseStringAsDouble(string s, int start, int length, char[] whiteSpaceCharacterSet, int line)
        {
            // Slices the field out of the line and passes the line along only for the error
            // message.
            return ParseStringAsDouble(s.Substring(start, length), whiteSpaceCharacterSet, start, length, line, s);
        }

        static double ParseStringAsDouble(string substring, char[] whiteSpaceCharacterSet, int start, int length, int line, string s)
        {
            double val;
            // Characters from the set are trimmed from both ends, and invariant culture makes '.'
            // the decimal point. The message reports 1-based columns start+1 to start+length, the
            // line number and the line text.
            if (Double.TryParse(substring.Trim(whiteSpaceCharacterSet),
                    System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                return val;

            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ModelsLocalization.TleInvalidCharacter,
                start + 1, start + length, line, s));
        }

        static int ParseStringAsInt32(string s, int start, int length, char[] whiteSpaceCharacterSet, int line)
        {
            return ParseStringAsInt32(s.Substring(start, length), whiteSpaceCharacterSet, start, length, line, s);
        }

        static int ParseStringAsInt32(string substring, char[] whiteSpaceCharacterSet, int start, int length, int line, string s)
        {
            int val;
            // Only leading characters from the set are removed and only a leading sign is allowed,
            // so the digits must run to the end of the field; any trailing blank makes the parse
            // fail.
            if (Int32.TryParse(substring.TrimStart(whiteSpaceCharacterSet), 
                System.Globalization.NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out val))
                return val;

            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ModelsLocalization.TleInvalidCharacter,
                start + 1, start + length, line, s));
        }

        static void ParseWhiteSpace(string s, int start, int length, char[] whiteSpaceCharacterSet, int line)
        {
            // The slice passes only when it consists entirely of characters from the set.
            if (s.Substring(start, length).Trim(whiteSpaceCharacterSet) == string.Empty)
                return;

            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ModelsLocalization.TleInvalidCharacter,
                start + 1, start + length, line, s));
        }

        /// <summary>
        /// Default set of characters treated as blanks, used by the two shorter constructors.
        /// </summary>
        private static char[] s_spaceSeparatorCharacters = new char[]
                                                {
                                                    ' ', '\u00A0', '\u1680', '\u180E',
                                                    '\u2000', '\u2001', '\u2002', '\u2003', '\u2004', '\u2005',
                                                    '\u2006', '\u2007', '\u2008', '\u2009', '\u200A',
                                                    '\u202F', '\u205F', '\u3000'
                                                };

        private static string ConvertWhiteSpaceToZeros(string s, char[] whiteSpaceCharacterSet)
        {
            // Each character found in the set becomes '0', so a blank-padded field such as "  123"
            // reads as "00123" and keeps its digit positions.
            char[] newString = s.ToCharArray();
            string charSetAsString = new string(whiteSpaceCharacterSet);

            for (int i = 0; i < newString.Length; i++)
            {
                if (charSetAsString.Contains(newString[i].ToString()))
                {
                    newString[i] = '0';
                }
            }

            return new string(newString);
        }
        #endregion Methods       
    }
}
