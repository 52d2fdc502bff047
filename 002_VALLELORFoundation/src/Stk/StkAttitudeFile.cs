/*
 * Reads and writes STK attitude (.a) text files and turns their quaternion samples into axes the
 * library can evaluate. Reading registers one handler per keyword, either on the whole-file reader
 * or on a block reader for the Attitude section. Header handlers keep the raw text in Properties
 * and the parsed values in a shared RawPropertyData. A data-format keyword starts a DataReader
 * that consumes numeric rows and pushes the first non-numeric line back to the block reader.
 * Writing goes the other way: DataWriterQuatAngVel first derives header keywords from Data, then
 * writes one row per sample. The Configure methods build Data from existing axes or an
 * interpolator before WriteTo, and CreateAxes turns read data back into an AxesInterpolator.
 */
namespace VALLELOR.Foundation.Stk
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    using VALLELOR.Foundation.Celestial;
    using VALLELOR.Foundation.Coordinates;
    using VALLELOR.Foundation.Geometry;
    using VALLELOR.Foundation.NumericalMethods.Advanced;
    using VALLELOR.Foundation.NumericalMethods;
    using VALLELOR.Foundation.Time;

    /// <summary>
    /// Represents the STK Attitude File (.a) format.
    /// </summary>
    public class StkAttitudeFile
    {
        /// <summary>
        /// WriteTo writes this through the version table. ReadFrom sets it from the file's version
        /// line, or to Unknown when the tag is not in that table.
        /// </summary>
        public StkAttitudeFileVersion Version
        {
            get { return m_version; }
            set { m_version = value; }
        }
        /// <summary>
        /// Holds the samples. CreateAxes and WriteTo both read it. Its concrete subclass (plain,
        /// scalar-first or with rates) decides the data keyword and the column layout.
        /// </summary>
        public Attitude Data
        {
            get { return m_data; }
            set { m_data = value; }
        }
        /// <summary>
        /// Raw keyword text as read, with case-insensitive keys, so a keyword repeated in any
        /// letter case keeps only its last value. WriteTo starts its header from a copy of this, so
        /// entries here are written back unless the writer sets the same key.
        /// </summary>
        public Dictionary<string, string> Properties
        {
            get { return m_properties; }
        }
        /// <summary>
        /// Filled only when IgnoreUnsupportedProperties is set; otherwise an unknown keyword throws
        /// before anything is stored here.
        /// </summary>
        public Dictionary<string, string> UnsupportedProperties
        {
            get { return m_unsupportedProperties; }
        }
        /// <summary>
        /// Filled when a known keyword's value cannot be used and the options allow ignoring it;
        /// without that option the same case throws InvalidDataException.
        /// </summary>
        public Dictionary<string, string> PropertiesWithUnsupportedValues
        {
            get { return m_propertiesWithUnsupportedValues; }
        }

        private StkAttitudeFileVersion m_version = StkAttitudeFileVersion.V90;
        private readonly Dictionary<string, string> m_properties = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        private readonly Dictionary<string, string> m_unsupportedProperties = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        private readonly Dictionary<string, string> m_propertiesWithUnsupportedValues = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        private Attitude m_data;
        #region Public methods

        /// <summary>Creates an <see cref="AxesInterpolator"/> based on the data in this STK attitude file.</summary>
        /// <returns>The newly created axes interpolator.</returns>
        public Axes CreateAxes()
        {
            if (Data == null)
            {
                throw new PropertyInvalidException("Data", PropertyInvalidException.PropertyCannotBeNull);
            }
            return Data.CreateAxes();
        }

        /// <summary>Configures this STK attitude file the specified <see cref="AxesInterpolator"/> to be written out in Attitude File (.a) format</summary>
        /// <param name="axesInterpolator">The <see cref="AxesInterpolator"/> file whose configuration to use.</param>
        /// <exception cref="System.ArgumentNullException">One or more argument values are null</exception>
        /// <exception cref="VALLELOR.Foundation.Stk.PropertyInvalidException"><paramref name="axesInterpolator"/>.<see cref="AxesInterpolator.Interpolator"/> is null.</exception>
        /// <exception cref="VALLELOR.Foundation.Stk.PropertyInvalidException"><paramref name="axesInterpolator"/>.<see cref="AxesInterpolator.Interpolator"/>.<see cref="RotationalMotionInterpolator.Data"/> is null.</exception>
        public void ConfigureFromAxesInterpolator(AxesInterpolator axesInterpolator)
        {
            if (axesInterpolator == null)
            {
                throw new ArgumentNullException("axesInterpolator");
            }
            if (axesInterpolator.Interpolator == null)
            {
                throw new PropertyInvalidException("axesInterpolator:Interpolator", PropertyInvalidException.PropertyCannotBeNull);
            }
            var attitudeData = axesInterpolator.Interpolator.Data;
            if (attitudeData == null)
            {
                throw new PropertyInvalidException("axesInterpolator:Interpolator.Data", PropertyInvalidException.PropertyCannotBeNull);
            }
            // Order 0 means the interpolator holds quaternions only, so the plain format is
            // chosen; any higher order picks the rate format, which writes one set of rate
            // columns.
            AttitudeTimeQuaternions d;
            if (attitudeData.Order == 0)
            {
                d = new AttitudeTimeQuaternions();
            }
            else
            {
                d = new AttitudeTimeQuatAngVels();
            }

            // AttitudeData and the interpolator are given the same collection reference, so the
            // writer emits the samples the interpolator uses; ReferenceAxes become the axes the
            // attitude is relative to.
            d.AttitudeData = attitudeData;
            d.CoordinateAxes = axesInterpolator.ReferenceAxes;
            d.Interpolator = axesInterpolator.Interpolator;
            Data = d;
        }

        /// <summary>Configures this STK attitude file the specified <see cref="Axes"/> to be written out in Attitude File (.a) format</summary>
        /// <param name="axes">The <see cref="Axes"/> to use for generating the attitude data.</param>
        /// <param name="start">Start date for computing the required attitude data.</param>
        /// <param name="stop">Stop date for computing the required attitude data.</param>
        /// <param name="step">Step size to use for computing the required attitude data.</param>
        /// <param name="order">The number of derivatives to compute.</param>
        public void ConfigureFromAxes(Axes axes, JulianDate start, JulianDate stop, Duration step, int order)
        {
            // Requests above 2 derivatives are capped at 2. Order 0 selects the quaternion-only
            // format and 1 or 2 the rate format, although only the first derivative is written
            // out.
            order = Math.Min(order, 2);
            AttitudeTimeQuaternions attitudeData;
            if (order == 0)
            {
                attitudeData = new AttitudeTimeQuaternions();
            }
            else
            {
                attitudeData = new AttitudeTimeQuatAngVels();
            }
            AxesEvaluator axesEvaluator = axes.GetEvaluator();
            // The axes may be defined relative to different parent axes over time; intersecting
            // with [start, stop] yields the parent-axes intervals that cover the requested span.
            TimeIntervalCollection<Axes> intersection = axesEvaluator.DefinedInIntervals.Intersect(new TimeInterval(start, stop));
            // When more than one parent interval covers the span, the axes are re-expressed in the
            // first interval's parent through AxesInAxes, so every sample is relative to the one
            // set of axes recorded as CoordinateAxes.
            if (intersection.Count != 1)
            {
                axes = new AxesInAxes(axes, intersection[0].Data);
                axesEvaluator = axes.GetEvaluator();
            }
            attitudeData.CoordinateAxes = intersection[0].Data;
            attitudeData.AttitudeData = axesEvaluator.Evaluate(start, stop, step, order, null);

            Data = attitudeData;
        }

        /// <summary>
        /// Sets the algorithm and degree stored with Data. Only Lagrange, Hermite and linear are
        /// accepted, the three algorithms FillProperties can name; linear is written out as
        /// Lagrange.
        /// </summary>
        public void ConfigureInterpolation(InterpolationAlgorithm interpolationAlgorithm, int interpolationDegree)
        {
            if (Data == null)
            {
                throw new PropertyInvalidException("Data", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (!(interpolationAlgorithm is LagrangePolynomialApproximation) &&
                !(interpolationAlgorithm is HermitePolynomialApproximation) &&
                !(interpolationAlgorithm is LinearApproximation))
            {
                throw new ArgumentException(ModelsLocalization.InterpolatorNotSupported);
            }
            // When no interpolator exists yet, one is created and linked to AttitudeData. The
            // setting is then used by CreateAxes and by the InterpolationOrder the writer derives.
            if (Data.Interpolator == null)
            {
                Data.Interpolator = new RotationalMotionInterpolator();
                var quaternions = Data as AttitudeTimeQuaternions;
                if (quaternions != null)
                {
                    Data.Interpolator.Data = quaternions.AttitudeData;
                }
            }
            Data.Interpolator.InterpolationAlgorithm = interpolationAlgorithm;
            Data.Interpolator.Degree = interpolationDegree;
        }

        /// <summary>
        /// Writes the version line, then one Attitude block: header keywords, a blank line, the
        /// data keyword, a blank line, the sample rows and the block end. Any Data name other than
        /// the three quaternion formats throws UnsupportedCaseException once the version line is
        /// written.
        /// </summary>
        public void WriteTo(TextWriter writer)
        {
            var fileWriter = new StkFileWriter(writer);
            fileWriter.WriteFileVersion(StkFileHelper.StkAttitudeFileVersions, Version);

            if (Data.Name.Equals(AttitudeTimeQuaternionsName, StringComparison.InvariantCultureIgnoreCase) ||
                Data.Name.Equals(AttitudeTimeQuatScalarFirstName, StringComparison.InvariantCultureIgnoreCase) ||
                Data.Name.Equals(AttitudeTimeQuatAngVelsName, StringComparison.InvariantCultureIgnoreCase))
            {
                IStkEphemerisFileDataWriter dataWriter = new DataWriterQuatAngVel(this);
                // The copy lets the derived header values overwrite same-named keys,
                // case-insensitively, without altering Properties. FillProperties must run before
                // Write, because it sets the scenario epoch and target axes that Write uses.
                var properties = new Dictionary<string, string>(Properties, StringComparer.InvariantCultureIgnoreCase);
                dataWriter.FillProperties(properties);

                fileWriter.WriteBeginBlock(AttitudeSectionName);
                foreach (var property in properties)
                {
                    // Keys whose value is null are left out rather than written as empty tags.
                    if (property.Value != null)
                    {
                        fileWriter.WriteTagDataPair(property.Key, property.Value);
                    }
                }
                fileWriter.WriteLine();
                fileWriter.WriteLine(Data.Name);
                fileWriter.WriteLine();
                dataWriter.Write(fileWriter);
                fileWriter.WriteEndBlock(AttitudeSectionName);
            }
            else
            {
                throw new UnsupportedCaseException(string.Format(CultureInfo.InvariantCulture, ModelsLocalization.AttitudeUnknownFormat, Data.Name));
            }
        }

        /// <summary>
        /// Reads an STK attitude file from the input file. If the format of the file is not supported, an exception will be thrown.
        /// </summary>
        /// <param name="fileName">The name of the attitude file to read.</param>
        public static StkAttitudeFile ReadFrom(string fileName)
        {
            // The stream is disposed when reading returns or throws.
            using (var reader = new StreamReader(fileName))
            {
                return ReadFrom(reader);
            }
        }

        /// <summary>
        /// Reads an STK attitude file from the input file using the provided StkAttitudeFileOptions.
        /// </summary>
        /// <param name="fileName">The name of the attitude file to read.</param>
        /// <param name="readOptions">The options to provide to the reader.</param>
        public static StkAttitudeFile ReadFrom(string fileName, StkAttitudeFileOptions readOptions)
        {
            using (var reader = new StreamReader(fileName))
            {
                return ReadFrom(reader, readOptions);
            }
        }

        /// <summary>
        /// Reads an STK attitude file from the input reader.
        /// </summary>
        /// <param name="reader">The text reader representing the STK attitude file.</param>
        public static StkAttitudeFile ReadFrom(TextReader reader)
        {
            return ReadFrom(reader, null);
        }

        /// <summary>
        /// Reads an STK attitude file from the input reader using the provided StkAttitudeFileOptions.
        /// </summary>
        /// <param name="reader">The text reader representing the STK attitude file.</param>
        /// <param name="readOptions">The options to provide to the reader.</param>
        public static StkAttitudeFile ReadFrom(TextReader reader, StkAttitudeFileOptions readOptions)
        {
            // Without options, a default instance is used, so the Ignore flags and the epoch
            // settings take its default values.
            if (readOptions == null)
            {
                readOptions = new StkAttitudeFileOptions();
            }

            var attitudeFile = new StkAttitudeFile();
            var propertyData = new RawPropertyData();

            StkFileReader fileReader = new StkFileReader(reader);

            // Keywords inside the Attitude block go to attitudeReader; the version line sits
            // outside the block and is handled by fileReader.
            StkFileReader attitudeReader = fileReader.AddBlockReader(AttitudeSectionName);
            // A keyword in the block with no handler is recorded in Properties first and then
            // reported; UnsupportedProperty throws unless unsupported properties are ignored.
            attitudeReader.LineNotRecognized += (line, tdp) =>
            {
                attitudeFile.Properties[tdp.Tag] = tdp.Data;
                attitudeFile.UnsupportedProperty(readOptions, tdp, ModelsLocalization.UnsupportedProperty);
                // A keyword with no value may be an unknown data-format name followed by numeric
                // rows. DataReaderIgnore skips those rows on the underlying reader, and the first
                // other line is handed back so block parsing resumes there.
                if (String.IsNullOrEmpty(tdp.Data))
                {
                    var ignoreReader = new DataReaderIgnore();
                    var unreadData = ignoreReader.Read(reader);
                    attitudeReader.Unread(unreadData);
                }
            };

            fileReader.AddPropertyHandler(StkFileHelper.VersionPrefix, (line, tdp) =>
            {
                attitudeFile.Version = StkFileReader.GetFileVersion(StkFileHelper.StkAttitudeFileVersions, tdp.Tag, StkAttitudeFileVersion.Unknown);
            });

            // Each header handler keeps the raw text and stores the parsed value in propertyData.
            // The data reader reads propertyData when its keyword appears, so these keywords take
            // effect only when they come before the data keyword.
            attitudeReader.AddPropertyHandler(BlockingFactoryProperty, (line, tdp) =>
            {
                attitudeFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.BlockingFactor = ReadInteger(attitudeFile, readOptions, tdp);
            });

            attitudeReader.AddPropertyHandler(InterpolationOrderProperty, (line, tdp) =>
            {
                attitudeFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.InterpolationOrder = ReadInteger(attitudeFile, readOptions, tdp);
            });
            attitudeReader.AddPropertyHandler(InterpolationMethodProperty, (line, tdp) =>
            {
                attitudeFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.InterpolationMethod = ReadInterpolationMethod(attitudeFile, readOptions, tdp);
            });
            attitudeReader.AddPropertyHandler(NumberOfAttitudePointsProperty, (line, tdp) =>
            {
                attitudeFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.NumberOfAttitudePoints = ReadInteger(attitudeFile, readOptions, tdp);
            });

            attitudeReader.AddPropertyHandler(AttitudeDeviationsProperty, (line, tdp) =>
            {
                attitudeFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.AttitudeDeviations = ReadAttitudeDeviations(attitudeFile, readOptions, tdp);
            });
            attitudeReader.AddPropertyHandler(ScenarioEpochProperty, (line, tdp) =>
            {
                attitudeFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.ScenarioEpoch = ReadDate(attitudeFile, readOptions, tdp);
            });
            attitudeReader.AddPropertyHandler(CentralBodyProperty, (line, tdp) =>
            {
                attitudeFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.CentralBody = ReadCentralBody(attitudeFile, readOptions, tdp);
            });
            attitudeReader.AddPropertyHandler(CoordinateAxesEpochProperty, (line, tdp) =>
            {
                attitudeFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.CoordinateAxesEpoch = ReadDate(attitudeFile, readOptions, tdp);
            });

            attitudeReader.AddPropertyHandler(CoordinateAxesProperty, (line, tdp) =>
            {
                attitudeFile.Properties[tdp.Tag] = tdp.Data;
                // CoordinateAxes stays text here; it is resolved against the central body in the
                // data reader's constructor.
                propertyData.CoordinateAxes = tdp.Data;
            });
            attitudeReader.AddPropertyHandler(TimeFormatProperty, (line, tdp) =>
            {
                attitudeFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.TimeFormat = ReadTimeFormat(attitudeFile, readOptions, tdp);
            });
            // Each data keyword builds a reader with a derivative order (0 quaternions only, 1
            // with rates) and a scalar-first flag. The reader consumes sample rows straight from
            // the underlying reader and returns the first non-sample line, which is pushed back so
            // attitudeReader handles it.
            attitudeReader.AddPropertyHandler(AttitudeTimeQuaternionsName, (line, tdp) =>
            {
                var dataReader = new DataReaderQuatAngVel(attitudeFile, readOptions, propertyData, 0, false);
                string unreadData = dataReader.Read(reader);
                attitudeReader.Unread(unreadData);
            });
            attitudeReader.AddPropertyHandler(AttitudeTimeQuatAngVelsName, (line, tdp) =>
            {
                var dataReader = new DataReaderQuatAngVel(attitudeFile, readOptions, propertyData, 1, false);
                string unreadData = dataReader.Read(reader);
                attitudeReader.Unread(unreadData);
            });
            attitudeReader.AddPropertyHandler(AttitudeTimeQuatScalarFirstName, (line, tdp) =>
            {
                var dataReader = new DataReaderQuatAngVel(attitudeFile, readOptions, propertyData, 0, true);
                string unreadData = dataReader.Read(reader);
                attitudeReader.Unread(unreadData);
            });

            // All handlers are registered before this single pass, and they fill attitudeFile as
            // lines are read.
            fileReader.Read();
            return attitudeFile;
        }

        #endregion Public methods

        #region Internal methods

        /// <summary>
        /// Section name given to the block reader when reading and to WriteBeginBlock and
        /// WriteEndBlock when writing.
        /// </summary>
        private const string AttitudeSectionName = "Attitude";

        /// <summary>
        /// Header keywords, matched by the ReadFrom handlers and written by FillProperties.
        /// </summary>
        private const string ScenarioEpochProperty = "ScenarioEpoch";
        private const string NumberOfAttitudePointsProperty = "NumberOfAttitudePoints";
        private const string InterpolationMethodProperty = "InterpolationMethod";
        private const string InterpolationOrderProperty = "InterpolationOrder";
        private const string CoordinateAxesProperty = "CoordinateAxes";
        private const string CoordinateAxesEpochProperty = "CoordinateAxesEpoch";
        private const string CentralBodyProperty = "CentralBody";
        private const string TimeFormatProperty = "TimeFormat";
        private const string AttitudeDeviationsProperty = "AttitudeDeviations";
        private const string BlockingFactoryProperty = "BlockingFactor";

        /// <summary>
        /// Inertial is the default CoordinateAxes value. Hermite and Hermitian both read as
        /// Hermite. Rapid is the only accepted AttitudeDeviations value.
        /// </summary>
        private const string InertialName = "Inertial";
        private const string HermiteName = "Hermite";
        private const string HermitianName = "Hermitian";
        private const string LagrangeName = "Lagrange";
        private const string RapidName = "Rapid";

        /// <summary>
        /// Data-format keywords. Each is also the Name of an Attitude subclass, which WriteTo
        /// checks and writes.
        /// </summary>
        private const string AttitudeTimeQuaternionsName = "AttitudeTimeQuaternions";
        private const string AttitudeTimeQuatAngVelsName = "AttitudeTimeQuatAngVels";
        private const string AttitudeTimeQuatScalarFirstName = "AttitudeTimeQuatScalarFirst";

        /// <summary>
        /// Each single-member enum records that the one accepted keyword value was read; any other
        /// value becomes null through UnsupportedPropertyValue.
        /// </summary>
        private enum StkAttitudeDeviations
        {
            Rapid,
        }

        private enum StkTimeFormat
        {
            EpSec,
        }

        /// <summary>
        /// Base for the sample data: Name is the data-format keyword, Times lists the sample dates
        /// and CreateAxes builds evaluable axes.
        /// </summary>
        public abstract class Attitude
        {
            public abstract string Name { get; }
            public abstract IList<JulianDate> Times { get; }
            public abstract RotationalMotionInterpolator Interpolator { get; set; }

            public abstract Axes CreateAxes();
        }

        /// <summary>
        /// Header values collected while reading. A nullable field stays null when its keyword is
        /// absent, or when the value could not be parsed and was ignored; the data reader then
        /// applies its defaults.
        /// </summary>
        private class RawPropertyData
        {
            public JulianDate? ScenarioEpoch;
            public int? BlockingFactor;
            public int? InterpolationOrder;
            public InterpolationAlgorithm InterpolationMethod;
            public int? NumberOfAttitudePoints;
            public CentralBody CentralBody;
            public JulianDate? CoordinateAxesEpoch;
            public string CoordinateAxes;
            public StkTimeFormat? TimeFormat;
            public StkAttitudeDeviations? AttitudeDeviations;
        }

        /// <summary>
        /// Quaternion samples with their reference axes and interpolator; with no rate columns this
        /// is the vector-first format.
        /// </summary>
        public class AttitudeTimeQuaternions : Attitude
        {
            public override string Name { get { return AttitudeTimeQuaternionsName; } }

            public override IList<JulianDate> Times { get { return m_attitudeData.Dates; } }

            public DateMotionCollection<UnitQuaternion, Cartesian> AttitudeData
            {
                get { return m_attitudeData; }
                set { m_attitudeData = value; }
            }

            public Axes CoordinateAxes
            {
                get { return m_coordinateAxes; }
                set { m_coordinateAxes = value; }
            }
            public override RotationalMotionInterpolator Interpolator
            {
                get { return m_interpolator; }
                set { m_interpolator = value; }
            }

            public override Axes CreateAxes()
            {
                // Without CoordinateAxes, the attitude is taken relative to Earth's inertial axes
                // from the current context.
                Axes axes = CoordinateAxes ?? CentralBodiesFacet.GetFromContext().Earth.InertialFrame.Axes;

                RotationalMotionInterpolator interpolator = Interpolator;
                // With no interpolator, linear interpolation of degree 1 over AttitudeData is
                // used, and an interpolator without data is given AttitudeData. Otherwise the
                // interpolator's own collection is used as is, which for a read file is
                // m_interpolatorData.
                if (interpolator == null)
                {
                    if (AttitudeData == null)
                    {
                        throw new PropertyInvalidException("AttitudeData", PropertyInvalidException.PropertyCannotBeNull);
                    }
                    interpolator = new RotationalMotionInterpolator(new LinearApproximation(), 1, AttitudeData);
                }
                else if (interpolator.Data == null)
                {
                    if (AttitudeData == null)
                    {
                        throw new PropertyInvalidException("AttitudeData", PropertyInvalidException.PropertyCannotBeNull);
                    }
                    interpolator.Data = AttitudeData;
                }
                return new AxesInterpolator(axes, interpolator);
            }

            private Axes m_coordinateAxes;
            private RotationalMotionInterpolator m_interpolator;
            /// <summary>
            /// Two collections are kept, AttitudeData and this one the interpolator consumes.
            /// Readers fill both with the same dates and values.
            /// </summary>
            internal DateMotionCollection<UnitQuaternion, Cartesian>
                m_interpolatorData = new DateMotionCollection<UnitQuaternion, Cartesian>();
            private DateMotionCollection<UnitQuaternion, Cartesian>
                m_attitudeData = new DateMotionCollection<UnitQuaternion, Cartesian>();
        }

        /// <summary>
        /// Same storage as the base; only Name differs. The reader and writer use this type to
        /// choose 7 value columns instead of 4.
        /// </summary>
        public class AttitudeTimeQuatAngVels : AttitudeTimeQuaternions
        {
            public override string Name { get { return AttitudeTimeQuatAngVelsName; } }
        }

        /// <summary>
        /// The reader and writer put the scalar component in the first value column for this type;
        /// it carries no rate columns.
        /// </summary>
        public class AttitudeTimeQuatScalarFirst : AttitudeTimeQuaternions
        {
            public override string Name { get { return AttitudeTimeQuatScalarFirstName; } }
        }

        /// <summary>
        /// Throws InvalidDataException naming the tag unless unsupported properties are ignored; in
        /// that case the tag and value are recorded and reading continues.
        /// </summary>
        private void UnsupportedProperty(StkAttitudeFileOptions readOptions, StkTagDataPair tdp, string message)
        {
            if (!readOptions.IgnoreUnsupportedProperties)
            {
                throw new InvalidDataException(string.Format(message, tdp.Tag));
            }
            UnsupportedProperties[tdp.Tag] = tdp.Data;
        }

        private void UnsupportedPropertyValue(StkAttitudeFileOptions readOptions, StkTagDataPair tdp, string message)
        {
            UnsupportedPropertyValue(readOptions, tdp.Tag, tdp.Data, message);
        }

        /// <summary>
        /// The message is formatted with the property name as {0} and its value as {1}. When
        /// ignored, the value is recorded and the caller goes on with a null or default result.
        /// </summary>
        private void UnsupportedPropertyValue(StkAttitudeFileOptions readOptions, string propertyName,  string propertyValue, string message)
        {
            if (!readOptions.IgnorePropertiesWithUnsupportedValues)
            {
                throw new InvalidDataException(string.Format(message, propertyName, propertyValue));
            }
            PropertiesWithUnsupportedValues[propertyName] = propertyValue;
        }

        /// <summary>
        /// Text that is not an Int32, including values that overflow it, reports an unsupported
        /// value and yields null when such values are ignored.
        /// </summary>
        private static int? ReadInteger(StkAttitudeFile attitudeFile, StkAttitudeFileOptions readOptions, StkTagDataPair tdp)
        {
            int ret;
            if (!Int32.TryParse(tdp.Data, out ret))
            {
                attitudeFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnableToParseInteger);
                return null;
            }
            return ret;
        }

        /// <summary>
        /// Parses Gregorian text and converts it to International Atomic Time; an unparsable date
        /// yields null when ignored.
        /// </summary>
        private static JulianDate? ReadDate(StkAttitudeFile attitudeFile, StkAttitudeFileOptions readOptions, StkTagDataPair tdp)
        {
            GregorianDate gd;
            if (!GregorianDate.TryParse(tdp.Data, out gd))
            {
                attitudeFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnableToParseDate);
                return null;
            }
            return new JulianDate(gd).ToTimeStandard(TimeStandard.InternationalAtomicTime);
        }

        /// <summary>
        /// Maps the STK body name through StkFileHelper. A null result is reported and, when
        /// ignored, returned as null, so the data reader later defaults to Earth.
        /// </summary>
        private static CentralBody ReadCentralBody(StkAttitudeFile attitudeFile, StkAttitudeFileOptions readOptions, StkTagDataPair tdp)
        {
            CentralBody ret = StkFileHelper.StkNameToCentralBody(tdp.Data);
            if (ret == null)
            {
                attitudeFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnsupportedCentralBody);
            }
            return ret;
        }

        /// <summary>
        /// Trims the value and compares it case-insensitively; Hermite and Hermitian give the same
        /// algorithm. An unknown name returns null when ignored, and the data reader then falls
        /// back to Lagrange.
        /// </summary>
        private static InterpolationAlgorithm ReadInterpolationMethod(StkAttitudeFile attitudeFile, StkAttitudeFileOptions readOptions, StkTagDataPair tdp)
        {
            string value = tdp.Data.Trim();
            InterpolationAlgorithm ret = null;
            if (value.Equals(LagrangeName, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = new LagrangePolynomialApproximation();
            }
            else if (value.Equals(HermiteName, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = new HermitePolynomialApproximation();
            }
            else if (value.Equals(HermitianName, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = new HermitePolynomialApproximation();
            }
            else
            {
                attitudeFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnsupportedInterpolationMethod);
            }

            return ret;
        }

        /// <summary>
        /// Only EpSec is accepted, which matches how the data reader treats the first column:
        /// seconds after the scenario epoch.
        /// </summary>
        private static StkTimeFormat? ReadTimeFormat(StkAttitudeFile attitudeFile, StkAttitudeFileOptions readOptions, StkTagDataPair tdp)
        {
            string value = tdp.Data.Trim();
            if (value.Equals("EpSec", StringComparison.InvariantCultureIgnoreCase))
            {
                return StkTimeFormat.EpSec;
            }

            attitudeFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnsupportedTimeFormat);
            return null;
        }

        /// <summary>
        /// Only Rapid is accepted, compared case-insensitively and without trimming.
        /// </summary>
        private static StkAttitudeDeviations? ReadAttitudeDeviations(StkAttitudeFile attitudeFile, StkAttitudeFileOptions readOptions, StkTagDataPair tdp)
        {
            if (tdp.Data.Equals(RapidName, StringComparison.InvariantCultureIgnoreCase))
            {
                return StkAttitudeDeviations.Rapid;
            }

            attitudeFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnsupportedAttitudeDeviations);
            return null;
        }

        /// <summary>
        /// Sets the epoch only on AxesFixedAtJulianDate; any other axes ignore CoordinateAxesEpoch.
        /// </summary>
        private static void SetFixedEpoch(Axes axes, JulianDate epoch)
        {
            var fixedAxes = axes as AxesFixedAtJulianDate;
            if (fixedAxes != null)
            {
                fixedAxes.FixedAt = epoch;
            }

        }

        /// <summary>
        /// Base for line readers that pull rows directly from the TextReader, bypassing the block
        /// reader, until a row is rejected.
        /// </summary>
        private abstract class DataReader
        {
            private readonly StkAttitudeFile m_attitudeFile;
            private readonly StkAttitudeFileOptions m_readOptions;
            private readonly RawPropertyData m_propertyData;
            protected static readonly char[] s_dataSeparators = new[] { ' ', '\t' };

            public StkAttitudeFile AttitudeFile
            {
                get { return m_attitudeFile; }
            }

            public StkAttitudeFileOptions ReadOptions
            {
                get { return m_readOptions; }
            }

            public RawPropertyData PropertyData
            {
                get { return m_propertyData; }
            }

            /// <summary>
            /// Used by DataReaderIgnore, which needs no options or header data; the properties then
            /// stay null.
            /// </summary>
            protected DataReader()
            {
            }

            /// <summary>
            /// Settles the scenario epoch before any row is read. With OverrideScenarioEpoch, the
            /// option's epoch replaces the file's and must be set; otherwise the file's value wins
            /// and the option's epoch is only a fallback. If neither gives an epoch, it throws,
            /// since each row's time is an offset from that epoch.
            /// </summary>
            protected DataReader(StkAttitudeFile attitudeFile, StkAttitudeFileOptions readOptions, RawPropertyData propertyData)
            {
                m_attitudeFile = attitudeFile;
                m_readOptions = readOptions;
                m_propertyData = propertyData;
                if (readOptions.OverrideScenarioEpoch)
                {
                    propertyData.ScenarioEpoch = readOptions.ScenarioEpoch;
                    if (!propertyData.ScenarioEpoch.HasValue)
                    {
                        throw new InvalidDataException(ModelsLocalization.ScenarioEpochNotSpecified);
                    }
                }
                else if (!propertyData.ScenarioEpoch.HasValue)
                {
                    propertyData.ScenarioEpoch = readOptions.ScenarioEpoch;
                    if (!propertyData.ScenarioEpoch.HasValue)
                    {
                        throw new InvalidDataException(ModelsLocalization.ScenarioEpochNotInFile);
                    }
                }
            }

            /// <summary>
            /// Trims each line and hands it to the subclass. The first rejected line is returned
            /// trimmed, for pushing back; null means the input ended inside the data.
            /// </summary>
            public string Read(TextReader reader)
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (!Read(line))
                    {
                        return line;
                    }
                }
                return null;
            }

            protected abstract bool Read(string line);

            /// <summary>
            /// Parses with the invariant culture, so '.' is always the decimal point; a failure
            /// here always throws and cannot be ignored.
            /// </summary>
            protected static double ReadDouble(string s)
            {
                double ret;
                if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out ret))
                {
                    throw new InvalidDataException(string.Format(ModelsLocalization.UnableToParseDouble, s));
                }
                return ret;
            }
        }

        /// <summary>
        /// Parses rows of a time column and a quaternion, with optional rate columns, into a new
        /// Attitude object that replaces attitudeFile.Data.
        /// </summary>
        private class DataReaderQuatAngVel : DataReader
        {
            private readonly bool m_scalarFirst;
            private readonly AttitudeTimeQuaternions m_rotations;
            private readonly double[] m_readBuffer;
            private readonly int m_numberOfValuesPerDataPoint;
            /// <summary>
            /// Counts accepted rows, so the total can be compared with NumberOfAttitudePoints when
            /// the data ends.
            /// </summary>
            private int m_pointsRead;

            public DataReaderQuatAngVel(StkAttitudeFile attitudeFile, StkAttitudeFileOptions readOptions, RawPropertyData propertyData, int order, bool scalarFirst)
                : base(attitudeFile, readOptions, propertyData)
            {
                m_scalarFirst = scalarFirst;
                // Order 0 picks the scalar-first or plain quaternion type; any positive order
                // picks the rate type.
                if (order == 0)
                {
                    if (scalarFirst)
                    {
                        attitudeFile.Data = m_rotations = new AttitudeTimeQuatScalarFirst();
                    }
                    else
                    {
                        attitudeFile.Data = m_rotations = new AttitudeTimeQuaternions();
                    }
                }
                else if (order > 0)
                {
                    attitudeFile.Data = m_rotations = new AttitudeTimeQuatAngVels();
                }

                // Absent header values default here to Earth and inertial axes. An axes name
                // StkFileHelper cannot resolve for the body falls back, when ignored, to that
                // body's inertial axes.
                if (propertyData.CentralBody == null)
                {
                    propertyData.CentralBody = CentralBodiesFacet.GetFromContext().Earth;
                }
                if (propertyData.CoordinateAxes == null)
                {
                    propertyData.CoordinateAxes = InertialName;
                }
                m_rotations.CoordinateAxes = StkFileHelper.StkNameToAxes(propertyData.CentralBody, propertyData.CoordinateAxes);
                if (m_rotations.CoordinateAxes == null)
                {
                    attitudeFile.UnsupportedPropertyValue(readOptions, CoordinateAxesProperty, propertyData.CoordinateAxes,
                        ModelsLocalization.UnsupportedCoordinateAxes);
                    m_rotations.CoordinateAxes = propertyData.CentralBody.InertialFrame.Axes;
                }
                // A CoordinateAxesEpoch from the header pins fixed-epoch axes to that instant.
                if (propertyData.CoordinateAxesEpoch.HasValue)
                {
                    SetFixedEpoch(m_rotations.CoordinateAxes, propertyData.CoordinateAxesEpoch.Value);
                }

                // An absent or ignored method defaults to Lagrange and an absent order to 1. The
                // order is passed on directly, except for Hermite, where it becomes 2n+1:
                // InterpolationOrder 5 gives 5 for Lagrange and 11 for Hermite.
                if (propertyData.InterpolationMethod == null)
                {
                    propertyData.InterpolationMethod = new LagrangePolynomialApproximation();
                }
                int interpolationOrder = propertyData.InterpolationOrder ?? 1;
                int requiredDataPoints = interpolationOrder;
                if (propertyData.InterpolationMethod is HermitePolynomialApproximation)
                {
                    requiredDataPoints = 2*interpolationOrder + 1;
                }

                // Four quaternion values plus three rate values per derivative order: 4 for order
                // 0 and 7 for order 1. Rows also carry a leading time column, so they have 5 or 8
                // tokens.
                m_numberOfValuesPerDataPoint = 4 + 3*order;
                m_readBuffer = new double[m_numberOfValuesPerDataPoint];

                // The interpolator is built over m_interpolatorData, the second collection that
                // AddNewDataPoint fills alongside AttitudeData.
                m_rotations.Interpolator = new RotationalMotionInterpolator(
                    propertyData.InterpolationMethod,
                    requiredDataPoints,
                    m_rotations.m_interpolatorData);
            }

            protected override bool Read(string line)
            {
                var parts = line.Split(s_dataSeparators, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines are skipped without ending the data.
                if (parts.Length == 0)
                {
                    return true;
                }

                double n;
                // A first token that is not a number ends the data. Only then is the row count
                // compared with NumberOfAttitudePoints, and a mismatch is reported through
                // UnsupportedPropertyValue.
                if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out n))
                {
                    if (PropertyData.NumberOfAttitudePoints.HasValue && m_pointsRead != PropertyData.NumberOfAttitudePoints.Value)
                    {
                        // The message is formatted with the row count as its third argument while
                        // {0} and {1} are put back literally, so UnsupportedPropertyValue can fill
                        // in the property name and value.
                        AttitudeFile.UnsupportedPropertyValue(ReadOptions, NumberOfAttitudePointsProperty,
                            PropertyData.NumberOfAttitudePoints.ToString(),
                            String.Format(ModelsLocalization.IncorrectNumberOfAttitudePoints, "{0}", "{1}", m_pointsRead));
                    }
                    return false;
                }
                
                // A numeric row with any other token count, such as 5 tokens in the rate format
                // that needs 8, throws whatever the options say.
                if (parts.Length != m_numberOfValuesPerDataPoint+1)
                {
                    throw new InvalidDataException(
                        string.Format(ModelsLocalization.WrongNumberOfElementsInDataBlock, AttitudeFile.Data.Name, parts.Length, m_numberOfValuesPerDataPoint+1));
                }

                // The time column is seconds after the scenario epoch: for epoch E, a row starting
                // with 60.5 is dated E plus 60.5 s. The base constructor guarantees the epoch has
                // a value.
                var date = PropertyData.ScenarioEpoch.Value.AddSeconds(n);
                for (int i = 1; i < parts.Length; ++i)
                {
                    m_readBuffer[i-1] = ReadDouble(parts[i]);
                }

                // The same buffer is reused for every row; AddNewDataPoint builds new quaternion
                // and vector values from it.
                AddNewDataPoint(date, m_readBuffer);
                ++m_pointsRead;
                return true;
            }

            private void AddNewDataPoint(JulianDate date, double[] values)
            {
                UnitQuaternion value;
                // Scalar-first rows hold w x y z, while the default format holds x y z w, so the
                // fourth value is passed first to the constructor, which takes the scalar first.
                if (m_scalarFirst)
                {
                    value = new UnitQuaternion(values[0], values[1], values[2], values[3]);
                }
                else
                {
                    value = new UnitQuaternion(values[3], values[0], values[1], values[2]);
                }

                // A buffer of length 4 means the format has no rate columns.
                if (values.Length == 4)
                {
                    m_rotations.AttitudeData.Add(date, value);
                    m_rotations.m_interpolatorData.Add(date, value);
                }
                else
                {
                    // The rate columns start at index 4 of the buffer and are given in degrees per
                    // second.
                    Cartesian cart = new Cartesian(values, 4);

                    // work around nonsense spec being calculated from the interpolator.
                    // The expected angular rate is in the parent frame at the current date, which is today for the interpolator.
                    // The interpolator expects the angular rate to be in the child frame.
                    var xRate = Trig.DegreesToRadians(cart.X);
                    var yRate = Trig.DegreesToRadians(cart.Y);
                    var zRate = Trig.DegreesToRadians(cart.Z);

                    // Rotate it into the interpolator's child frame, i.e., the conjugate of the parent frame rotation
                    cart = new Cartesian(xRate, yRate, zRate).Rotate(value.Conjugate());
                    // Both collections receive radians rotated by the conjugate quaternion, the
                    // form the writer turns back into the file's.
                    m_rotations.AttitudeData.Add(date, value, cart);
                    m_rotations.m_interpolatorData.Add(date, value, cart);
                }
            }
        }

        /// <summary>
        /// Skips blank rows and rows that start with a number, stopping at the first other line;
        /// used after data keywords with no reader.
        /// </summary>
        private class DataReaderIgnore : DataReader
        {
            protected override bool Read(string line)
            {
                if (string.IsNullOrEmpty(line))
                {
                    return true;
                }

                int index = line.IndexOfAny(s_dataSeparators);

                // Only the first token is tested, so a row like "12 abc" is still skipped.
                string firstToken = index < 0 ? line : line.Substring(0, index);
                double ret;
                return double.TryParse(firstToken, NumberStyles.Float, CultureInfo.InvariantCulture, out ret);
            }
        }

        /// <summary>
        /// Writes the header keywords and the sample rows; FillProperties must be called before
        /// Write, since it sets the scenario epoch and target axes.
        /// </summary>
        private class DataWriterQuatAngVel : IStkEphemerisFileDataWriter
        {
            /// <summary>
            /// Day, abbreviated month and year, then the time; the F specifiers drop trailing zero
            /// fraction digits, and the invariant culture keeps month names independent of the
            /// machine's culture.
            /// </summary>
            private const string DateFormat = "d MMM yyyy H:mm:ss.FFFFFFFFFFFFFFF";
            private readonly AttitudeTimeQuaternions m_rotations;
            private readonly int m_order;
            private readonly bool m_scalarFirst;
            private VALLELOR.Foundation.Geometry.Axes m_targetAxes;
            private JulianDate m_scenarioEpoch;

            public JulianDate ScenarioEpoch { get { return m_scenarioEpoch; } }

            public DataWriterQuatAngVel(StkAttitudeFile attitudeFile)
            {
                // Only the quaternion types can be written; m_order is 1, and rate columns are
                // written, only for AttitudeTimeQuatAngVels.
                m_rotations = attitudeFile.Data as AttitudeTimeQuaternions;
                if (m_rotations == null)
                {
                    throw new InvalidOperationException(ModelsLocalization.DataWriterUnknownFormat);
                }
                m_order = (attitudeFile.Data is AttitudeTimeQuatAngVels) ? 1 : 0;
                m_scalarFirst = (attitudeFile.Data is AttitudeTimeQuatScalarFirst);
            }

            public void FillProperties(IDictionary<string, string> properties)
            {
                // The first sample date becomes the scenario epoch, so the first row's time is 0;
                // with no samples, the current UTC time is used.
                if (m_rotations.AttitudeData.Count > 0)
                {
                    m_scenarioEpoch = m_rotations.AttitudeData.Dates[0];
                }
                else
                {
                    m_scenarioEpoch = new JulianDate(DateTime.UtcNow);
                }

                // Searches for axes that have an STK name. Starting from CoordinateAxes, each step
                // moves to the parent axes the current axes are defined in at the scenario epoch;
                // the search stops at Root, at null, or when no interval covers the epoch.
                if (m_rotations.CoordinateAxes != null)
                {
                    m_targetAxes = m_rotations.CoordinateAxes;
                    CentralBody centralBody;
                    string name = StkFileHelper.AxesToStkName(m_targetAxes, out centralBody);
                    while (name == null && m_targetAxes != VALLELOR.Foundation.Geometry.Axes.Root && m_targetAxes != null)
                    {
                        var interval = m_targetAxes.GetEvaluator().DefinedInIntervals.FindIntervalContainingDate(ScenarioEpoch);
                        // not sure stopping early is the best way to handle this, but it is better than an infinite loop.
                        if (interval == null)
                        {
                            break;
                        }
                        m_targetAxes = interval.Data;
                        name = StkFileHelper.AxesToStkName(m_targetAxes, out centralBody);
                    }

                    // When no nameable axes are found, the header claims Earth inertial axes, and
                    // Write transforms the samples into those axes.
                    if (name == null)
                    {
                        centralBody = CentralBodiesFacet.GetFromContext().Earth;
                        m_targetAxes = centralBody.InertialFrame.Axes;
                        name = InertialName;
                    }
                    else
                    {
                        // Axes with a fixed epoch also get CoordinateAxesEpoch, which the reader
                        // applies back through SetFixedEpoch.
                        JulianDate fixedEpoch;
                        if (StkFileHelper.TryGetFixedEpoch(m_targetAxes, out fixedEpoch))
                        {
                            properties[CoordinateAxesEpochProperty] = fixedEpoch.ToGregorianDate().ToString(DateFormat, CultureInfo.InvariantCulture);
                        }

                    }

                    properties[CoordinateAxesProperty] = name;
                    properties[CentralBodyProperty] = centralBody.Name;
                }

                // InterpolationOrder is written as the algorithm's required data points, for the
                // stored degree and derivative order, minus one. Linear is written as Lagrange,
                // since the reader accepts no linear name.
                if (m_rotations.Interpolator != null)
                {
                    var degree = m_rotations.Interpolator.Degree;
                    var order = m_rotations.Interpolator.Data.Order;
                    var requiredDataPoints =
                        m_rotations.Interpolator.InterpolationAlgorithm.GetRequiredDataPoints(degree, order);

                    properties[InterpolationOrderProperty] = (requiredDataPoints - 1).ToString(CultureInfo.InvariantCulture);

                    if (m_rotations.Interpolator.InterpolationAlgorithm is LagrangePolynomialApproximation)
                    {
                        properties[InterpolationMethodProperty] = LagrangeName;
                    }
                    else if (m_rotations.Interpolator.InterpolationAlgorithm is HermitePolynomialApproximation)
                    {
                        properties[InterpolationMethodProperty] = HermiteName;
                    }
                    else if (m_rotations.Interpolator.InterpolationAlgorithm is LinearApproximation)
                    {
                        properties[InterpolationMethodProperty] = LagrangeName;
                    }
                }

                // The sample count is written so the reader can compare it with the number of rows
                // it reads.
                properties[NumberOfAttitudePointsProperty] = m_rotations.Times.Count.ToString(CultureInfo.InvariantCulture);
                properties[ScenarioEpochProperty] = m_scenarioEpoch.ToGregorianDate().ToString(DateFormat, CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Writes one row per sample: seconds from the scenario epoch, the quaternion in the
            /// format's component order and, for the rate format, three angular rates.
            /// </summary>
            public void Write(StkFileWriter writer)
            {
                AxesEvaluator evaluator = null;
                // m_targetAxes is set only when CoordinateAxes is present, so without axes the
                // samples are written as stored.
                if (m_targetAxes != null && m_rotations.CoordinateAxes != null)
                {
                    // The transformation maps the axes named in the header to the stored axes, so
                    // composed with the data it gives the attitude relative to the named axes.
                    evaluator = GeometryTransformer.GetAxesTransformation(m_targetAxes, m_rotations.CoordinateAxes);
                }

                for (int i = 0; i < m_rotations.AttitudeData.Count; ++i)
                {
                    var motion = m_rotations.AttitudeData.Motions[i];
                    if (evaluator != null)
                    {
                        // Evaluates the target-to-stored transformation at the sample time with
                        // the format's derivative count, so the rate also passes through Compose.
                        var evaled = evaluator.Evaluate(m_rotations.Times[i], m_order);
                        motion = RotationalTransformation.Compose(motion, evaled, m_order);
                    }

                    // The time column is the offset from the scenario epoch: a sample 90 s after
                    // the first is written as 90. Scalar-first rows put W first and the default
                    // format puts it last, matching the reader's column order.
                    if (m_scalarFirst)
                    {
                        writer.Write(
                            string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4}",
                                          (m_rotations.Times[i] - m_scenarioEpoch).TotalSeconds,
                                          motion.Value.W,
                                          motion.Value.X,
                                          motion.Value.Y,
                                          motion.Value.Z));
                    }
                    else
                    {
                        writer.Write(
                            string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4}",
                                          (m_rotations.Times[i] - m_scenarioEpoch).TotalSeconds,
                                          motion.Value.X,
                                          motion.Value.Y,
                                          motion.Value.Z,
                                          motion.Value.W));
                    }

                    // Rate columns follow the quaternion on the same line only for the rate
                    // format, in degrees per second and turned by the attitude, the reverse of
                    // what the reader does with them.
                    if (m_order > 0)
                    {
                        Cartesian rate = motion[1].Rotate(motion.Value);
                        writer.Write(
                            string.Format(CultureInfo.InvariantCulture, " {0} {1} {2}",
                                          Trig.RadiansToDegrees(rate.X),
                                          Trig.RadiansToDegrees(rate.Y),
                                          Trig.RadiansToDegrees(rate.Z)));
                    }

                    writer.WriteLine();
                }
            }
        }
        #endregion
    }
}
