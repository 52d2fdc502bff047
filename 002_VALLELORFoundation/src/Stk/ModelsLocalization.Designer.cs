namespace VALLELOR.Foundation.Stk
{
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class ModelsLocalization
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ModelsLocalization()
        {
        }
        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if((object)resourceMan == null)
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VALLELOR.Foundation.Stk.ModelsLocalization", typeof(ModelsLocalization).Assembly);
                    resourceMan = temp;
                }

                return resourceMan;
            }
        }
        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The attitude file is invalid: Attitude was declared as &quot;{0}&quot;..
        /// </summary>
        internal static string AttitudeUnknownFormat
        {
            get
            {
                return ResourceManager.GetString("AttitudeUnknownFormat", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The file is invalid, the covariance point &quot;{0}&quot; is invalid: Covariance was declared as &quot;{1}&quot;..
        /// </summary>
        internal static string CovarianceUnknownFormat
        {
            get
            {
                return ResourceManager.GetString("CovarianceUnknownFormat", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The file is invalid, the data point &quot;{0}&quot; is invalid: Type of data declared as &quot;{1}&quot;..
        /// </summary>
        internal static string DataWriterUnknownFormat
        {
            get
            {
                return ResourceManager.GetString("DataWriterUnknownFormat", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The file is invalid, the ephemeris point &quot;{0}&quot; is invalid: CoordinateSystem was declared as &quot;{1}&quot;..
        /// </summary>
        internal static string EphemerisUnknownFormat
        {
            get
            {
                return ResourceManager.GetString("EphemerisUnknownFormat", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The attitude file is invalid: Number of attitude points does not coincide with CentralBody &apos;{0}&apos;..
        /// </summary>
        internal static string IncorrectNumberOfAttitudePoints
        {
            get
            {
                return ResourceManager.GetString("IncorrectNumberOfAttitudePoints", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The file is invalid: Number of covariance points does not coincide with CentralBody &apos;{0}&apos;..
        /// </summary>
        internal static string IncorrectNumberOfCovariancePoints
        {
            get
            {
                return ResourceManager.GetString("IncorrectNumberOfCovariancePoints", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The file is invalid: Number of ephemeris points does not coincide with CentralBody &apos;{0}&apos;..
        /// </summary>
        internal static string IncorrectNumberOfEphemerisPoints
        {
            get
            {
                return ResourceManager.GetString("IncorrectNumberOfEphemerisPoints", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to Interpolator not supported..
        /// </summary>
        internal static string InterpolatorNotSupported
        {
            get
            {
                return ResourceManager.GetString("InterpolatorNotSupported", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to Invalid enumeration value..
        /// </summary>
        internal static string InvalidEnumerationValue
        {
            get
            {
                return ResourceManager.GetString("InvalidEnumerationValue", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The number of rotations and angular velocites must be the same..
        /// </summary>
        internal static string MustHaveSameNumberOfRotationsAndAngularVelocities
        {
            get
            {
                return ResourceManager.GetString("MustHaveSameNumberOfRotationsAndAngularVelocities", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The number of times and positions must be the same..
        /// </summary>
        internal static string MustHaveSameNumberOfTimesAndPositions
        {
            get
            {
                return ResourceManager.GetString("MustHaveSameNumberOfTimesAndPositions", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The number of times and rotations must be the same..
        /// </summary>
        internal static string MustHaveSameNumberOfTimesAndRotations
        {
            get
            {
                return ResourceManager.GetString("MustHaveSameNumberOfTimesAndRotations", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The number of times and velocities must be the same..
        /// </summary>
        internal static string MustHaveSameNumberOfTimesAndVelocities
        {
            get
            {
                return ResourceManager.GetString("MustHaveSameNumberOfTimesAndVelocities", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to No STK attitude handler is installed in the StkAttitudeFileLoader’s HandlerMapping with key of {0}..
        /// </summary>
        internal static string NoHandlerInstalled
        {
            get
            {
                return ResourceManager.GetString("NoHandlerInstalled", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to Only one line can be pushed on to the unread stack..
        /// </summary>
        internal static string OnlyOneLineCanBeUnread
        {
            get
            {
                return ResourceManager.GetString("OnlyOneLineCanBeUnread", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to A data point earlier than {0} was requested, but the scenario epoch has not yet been established.  The file must contain an EpochJulianDate or a ScenarioEpoch.  The ephemeris must also contain an EpochJulianDate or EpochSeconds..
        /// </summary>
        internal static string ScenarioEpochNotFoundBeforeEpochSeconds
        {
            get
            {
                return ResourceManager.GetString("ScenarioEpochNotFoundBeforeEpochSeconds", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to ScenarioEpoch not found in file. Scenario relative times can not be converted to absolute times..
        /// </summary>
        internal static string ScenarioEpochNotInFile
        {
            get
            {
                return ResourceManager.GetString("ScenarioEpochNotInFile", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to One of TimeSettings.ScenarioEpoch or TimeSettings.EpochJulianDate has not been specified either explicitly or via the STK file.
        ///You must specify both if the ephemeris file does not specify one or the other..
        /// </summary>
        internal static string ScenarioEpochNotSpecified
        {
            get
            {
                return ResourceManager.GetString("ScenarioEpochNotSpecified", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The Hermite interpolator requires that velocity information be available in the STK attitude file..
        /// </summary>
        internal static string StkAttitudeFileHermiteInterpolatorRequireVelocity
        {
            get
            {
                return ResourceManager.GetString("StkAttitudeFileHermiteInterpolatorRequireVelocity", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The STK attitude file is missing required velocity information..
        /// </summary>
        internal static string StkAttitudeFileMissingVelocityInformation
        {
            get
            {
                return ResourceManager.GetString("StkAttitudeFileMissingVelocityInformation", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to STK format &apos;{0}&apos; not supported..
        /// </summary>
        internal static string StkAttitudeFileUnsupportedAttitudeFormat
        {
            get
            {
                return ResourceManager.GetString("StkAttitudeFileUnsupportedAttitudeFormat", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The attitude file is invalid: Attitude was declared as &quot;{0}&quot;.
        /// </summary>
        internal static string StkAttitudeInvalidFormat
        {
            get
            {
                return ResourceManager.GetString("StkAttitudeInvalidFormat", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The STK ephemeris file is missing required velocity information..
        /// </summary>
        internal static string StkEphemerisFileMissingVelocityInformation
        {
            get
            {
                return ResourceManager.GetString("StkEphemerisFileMissingVelocityInformation", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to STK format &apos;{0}&apos; not supported..
        /// </summary>
        internal static string StkEphemerisFileUnsupportedEphemerisFormat
        {
            get
            {
                return ResourceManager.GetString("StkEphemerisFileUnsupportedEphemerisFormat", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The file is invalid: CoordinateSystem was declared as &quot;{0}&quot;.
        /// </summary>
        internal static string StkEphemerisInvalidFormat
        {
            get
            {
                return ResourceManager.GetString("StkEphemerisInvalidFormat", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to File &apos;{0}&apos; is invalid: There is no corresponding End to the Start {1}..
        /// </summary>
        internal static string StkFileInvalidNoMatchStartEnd
        {
            get
            {
                return ResourceManager.GetString("StkFileInvalidNoMatchStartEnd", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to File &apos;{0}&apos; is invalid: must start with &apos;stk.{1}&apos;.
        /// </summary>
        internal static string StkFileInvalidStartConfiguration
        {
            get
            {
                return ResourceManager.GetString("StkFileInvalidStartConfiguration", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to Error reading date at column {0} in file: {1}.
        /// </summary>
        internal static string UnableToParseDate
        {
            get
            {
                return ResourceManager.GetString("UnableToParseDate", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to Error reading double at column {0} in file: {1}.
        /// </summary>
        internal static string UnableToParseDouble
        {
            get
            {
                return ResourceManager.GetString("UnableToParseDouble", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to Error reading integer at column {0} in file: {1}.
        /// </summary>
        internal static string UnableToParseInteger
        {
            get
            {
                return ResourceManager.GetString("UnableToParseInteger", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to End of block token &apos;{0}&apos; found without expected terminating End of block token &apos;{1}&apos;..
        /// </summary>
        internal static string UnexpectedEndOfBlockFound
        {
            get
            {
                return ResourceManager.GetString("UnexpectedEndOfBlockFound", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to Attitude deviations are not supported..
        /// </summary>
        internal static string UnsupportedAttitudeDeviations
        {
            get
            {
                return ResourceManager.GetString("UnsupportedAttitudeDeviations", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The file is invalid, the central body &quot;{0}&quot; is invalid: CentralBody was declared as &quot;{1}&quot;..
        /// </summary>
        internal static string UnsupportedCentralBody
        {
            get
            {
                return ResourceManager.GetString("UnsupportedCentralBody", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The file is invalid, the coordinate axes &quot;{0}&quot; is invalid: CoordinateAxes was declared as &quot;{1}&quot;..
        /// </summary>
        internal static string UnsupportedCoordinateAxes
        {
            get
            {
                return ResourceManager.GetString("UnsupportedCoordinateAxes", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The file is invalid, the coordinate system &quot;{0}&quot; is invalid: CoordinateSystem was declared as &quot;{1}&quot;..
        /// </summary>
        internal static string UnsupportedCoordinateSystem
        {
            get
            {
                return ResourceManager.GetString("UnsupportedCoordinateSystem", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The file is invalid, the covariance format &quot;{0}&quot; is invalid: CovarianceFormat was declared as &quot;{1}&quot;..
        /// </summary>
        internal static string UnsupportedCovarianceFormat
        {
            get
            {
                return ResourceManager.GetString("UnsupportedCovarianceFormat", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to STK distance unit &apos;{0}&apos; not supported..
        /// </summary>
        internal static string UnsupportedDistanceUnit
        {
            get
            {
                return ResourceManager.GetString("UnsupportedDistanceUnit", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The file is invalid, the interpolation method &quot;{0}&quot; is invalid: InterpolationMethod was declared as &quot;{1}&quot;..
        /// </summary>
        internal static string UnsupportedInterpolationMethod
        {
            get
            {
                return ResourceManager.GetString("UnsupportedInterpolationMethod", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to Attitude angular acceleration is not supported..
        /// </summary>
        internal static string UnsupportedProperty
        {
            get
            {
                return ResourceManager.GetString("UnsupportedProperty", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to STK unit &apos;{0}&apos; not supported..
        /// </summary>
        internal static string UnsupportedStkUnit
        {
            get
            {
                return ResourceManager.GetString("UnsupportedStkUnit", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to STK time format &apos;{0}&apos; not supported..
        /// </summary>
        internal static string UnsupportedTimeFormat
        {
            get
            {
                return ResourceManager.GetString("UnsupportedTimeFormat", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to Wrong number of elements found in STK data block..
        /// </summary>
        internal static string WrongNumberOfElementsInDataBlock
        {
            get
            {
                return ResourceManager.GetString("WrongNumberOfElementsInDataBlock", resourceCulture);
            }
        }
    }
}
