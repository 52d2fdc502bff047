namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Identifies the form of external file used to describe the object.
    /// </summary>
    public enum StkEphemerisFileVersion
    {
        /// <summary>
        /// An unknown or unsupporrted file format.
        /// </summary>
        Unknown,

        /// <summary>
        /// STK .e file version 4.1.0
        /// </summary>
        V410,

        /// <summary>
        /// STK .e file version 4.2.0
        /// </summary>
        V42,

        /// <summary>
        /// STK .e file version 4.3.0
        /// </summary>
        V43,

        /// <summary>
        /// STK .e file version 6.2.0
        /// </summary>
        V62,

        /// <summary>
        /// STK .e file version 8.0.0
        /// </summary>
        V80,

        /// <summary>
        /// STK .e file version 9.0.0
        /// </summary>
        V90
    }

    /// <summary>
    /// Identifies the file version in STK .a file.
    /// </summary>
    public enum StkAttitudeFileVersion
    {
        /// <summary>
        /// An unknown file version
        /// </summary>
        Unknown,

        /// <summary>
        /// The file uses the V4.3 format.  Specified by the format identifier stk.v.4.3.
        /// </summary>
        V43,

        /// <summary>
        /// The file uses the V6.0 format.  Specified by the format identifier stk.v.6.0.
        /// </summary>
        V60,

        /// <summary>
        /// The file uses the V8.0 format.  Specified by the format identifier stk.v.8.0.
        /// </summary>
        V80,

        /// <summary>
        /// The file uses the V9.0 format.  Specified by the format identifier stk.v.9.0.
        /// </summary>
        V90
    }

    /// <summary>
    /// The type of city represented by an STK city file.
    /// </summary>
    public enum CityType
    {
        /// <summary>
        /// An unspecified city type.
        /// </summary>
        Unspecified,

        /// <summary>
        /// A populated place.
        /// </summary>
        PopulatedPlace,

        /// <summary>
        /// A county seat (or similar administration center).
        /// </summary>
        AdministrationCenter,

        /// <summary>
        /// A national capital.
        /// </summary>
        NationalCapital,

        /// <summary>
        /// A territorial capital.
        /// </summary>
        TerritorialCapital
    }

    /// <summary>
    /// Options to read covariance from external files
    /// </summary>
    public enum CovarianceReadOptions
    {
        /// <summary>
        /// When this option is chosen, covariance is not read regardless of whether or not it exists in the file.
        /// </summary>
        DoNotReadCovariance,

        /// <summary>
        /// When this option is chosen, only the position covariance elements in the file are read.  All other covariance elements are ignored.
        /// </summary>
        ReadOnlyPositionCovariance,

        /// <summary>
        /// When this option is chosen, all of the covariance elements are read.
        /// </summary>
        ReadAllFileCovariance
    }
}
