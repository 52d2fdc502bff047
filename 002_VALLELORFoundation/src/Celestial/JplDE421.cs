using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Provides access to the values contained in the JPL Development Ephemeris (DE)
    /// <b>DE421</b> binary file.  See Notes for class <see cref="JplDEFile"/>.
    /// </summary>
    /// <remarks>
    ///   <para>You may specify either the filename of the DE421 file on disk, or a <see cref="StreamFactory"/>
    /// derivative aware of the location of the file.  This allows for retrieving the file from alternative
    /// locations.
    ///   </para>
    /// <example>
    /// This example demonstrates retrieving the position vector of the Jupiter barycenter 
    /// with respect to the Earth-Moon barycenter using a JPL-DE421-sourced ephemeris class.
    /// <code lang="CS" title="Example">
    /// // The name of the Jpl ephemeris file.
    /// string filename = "JPLEPH.421";
    ///
    /// // Create a class instance.
    /// using (JplDE421 de421 = new JplDE421(filename))
    /// {
    ///  CentralBodiesFacet bodies = new CentralBodiesFacet();
    ///  bodies.UseInCurrentContext();
    ///  de421.UseForCentralBodyPositions(bodies);
    ///
    ///  JulianDate date = new JulianDate(2455500.0);
    ///
    ///  Cartesian jupiterPosition = bodies.Earth.Position.GetValue(date,
    ///   bodies.Jupiter.Position);
    /// }
    /// </code>
    ///
    /// </example>
    /// </remarks>
    /// <seealso cref="JplDEFile"/>
    /// <seealso href="http://ssd.jpl.nasa.gov/?ephemerides">JPL Ephemerides and Documentation</seealso>
    public class JplDE421 : JplDE
    {
        /// <summary>
        /// The standard ephemeris number for this file.
        /// </summary>
        public static readonly int EphemerisNumber = 421;

        #region Properties

        /// <summary>
        /// Gets the source of this ephemeris.
        /// </summary>
        public string Source
        {
            // This reads the first title, which for files without headers may be a fabricated one.
            get { return File.Titles[0]; }
        }

        /// <summary>
        /// Gets the radius of Mercury in kilometers.
        /// </summary>
        public double MercuryRadius
        {
            get { return File.GetConstantValue("RAD1"); }
        }

        /// <summary>
        /// Gets the radius of Venus in kilometers.
        /// </summary>
        public double VenusRadius
        {
            get { return File.GetConstantValue("RAD2"); }
        }

        /// <summary>
        /// Gets the radius of Earth in kilometers.
        /// </summary>
        public double EarthRadius
        {
            get { return File.GetConstantValue("RE"); }
        }
        /// <summary>
        /// Gets the radius of Mars in kilometers.
        /// </summary>
        public double MarsRadius
        {
            get { return File.GetConstantValue("RAD4"); }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE421"/> class.
        /// </summary>
        /// <param name="fileName">The filename of the JPL DE file.  If this file contains data that
        /// is not DE421, this method will throw an exception.</param>
        /// <exception cref="ArgumentException">The lunar ephemeris number of the file is not 421,
        /// the planetary ephemeris number of the file is not 421.</exception>
        public JplDE421(string fileName)
            : base(fileName)
        {
            // The file is already opened by the base constructor, so a file that is not DE421
            // fails only after it has been read.
            CheckStreamType();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE421"/> class.
        /// </summary>
        /// <param name="streamFactory">A <see cref="StreamFactory"/> object for creating
        /// streams to the data containing the JPL-DE421 binary data.  If this file contains data that
        /// is not DE421, this method will throw an exception.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="streamFactory"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The lunar ephemeris number of the file is not 421,
        /// the planetary ephemeris number of the file is not 421.</exception>
        public JplDE421(StreamFactory streamFactory)
            : base(streamFactory)
        {
            CheckStreamType();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE421"/> class.
        /// </summary>
        /// <param name="file">
        /// The file containing the raw data from the DE421 ephemeris file.  If this file contains data that
        /// is not DE421, this method will throw an exception.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="file"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The lunar ephemeris number of the file is not 421,
        /// the planetary ephemeris number of the file is not 421.</exception>
        public JplDE421(JplDEFile file)
            : base(file)
        {
            CheckStreamType();
        }
        #endregion

        protected JplDE421(JplDE421 existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        public override object Clone(CopyContext context)
        {
            return new JplDE421(this, context);
        }

        /// <summary>
        /// This class has no dependencies beyond those of <see cref="JplDE"/>.
        /// </summary>
        /// <param name="enumerator">The enumerator that collects dependent objects.</param>
        protected override void EnumerateDependenciesOfJplDEDerivedObject(DependencyEnumerator enumerator)
        {

        }

        /// <summary>
        /// Computes the definition hash code for this instance's definition, using only the properties
        /// defined in this instance or in classes derived from this instance.  This method will be
        /// called by <see cref="DefinitionalObject.ComputeCurrentDefinitionHashCode()"/>, which will
        /// add in the definitions from properties of this class and its base classes.  This method
        /// will be called only during the freezing process, so it need not worry about thread-safety.
        /// </summary>
        /// <returns>the definition hash code for this instance's definition, using only the properties
        /// defined in this instance or in classes derived from this instance.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForJplDEDerivedObject()
        {
            // There are no extra properties, so a fixed value separates DE421 from other derived
            // ephemerides that use the same file.
            return -1566623687;
        }

        protected override bool CheckForSameDefinition(JplDE other)
        {
            // Only the type is compared; the file itself is already compared by the base class.
            return other is JplDE421;
        }

        private void CheckStreamType()
        {
            // Both the lunar and planetary numbers must be 421.
            if (LunarEphemerisNumber != EphemerisNumber || PlanetaryEphemerisNumber != EphemerisNumber)
                throw new ArgumentException(ModelsLocalization.StreamIsNotJPLDE421);
        }

        /// <summary>
        /// Gets a fixed frame for the moon whose axes follow the lunar libration given by this ephemeris.
        /// The origin is the Moon center of mass point.
        /// </summary>
        /// <returns>The reference frame for this natural satellite.</returns>
        public ReferenceFrame GetMoonFixedFrame()
        {
            // The axes are defined relative to the Earth's ICRF axes taken from the current
            // context's facet, which creates the facet if there is none.
            EarthCentralBody earth = CentralBodiesFacet.GetFromContext().Earth;
            var axes = new JplDEMoonFixedAxes(earth.InternationalCelestialReferenceFrame.Axes, this);
            return new ReferenceFrame(GetCenterOfMassPoint(JplDECentralBody.Moon), axes);
        }

        /// <summary>
        /// Gets a fixed frame for the moon whose axes are those of <see cref="GetMoonFixedFrame"/>
        /// rotated by a fixed offset.  The origin is the Moon center of mass point.
        /// </summary>
        /// <returns>The reference frame for this natural satellite.</returns>
        public ReferenceFrame GetMoonTopographicFixedFrame()
        {
            EarthCentralBody earth = CentralBodiesFacet.GetFromContext().Earth;
            // These are fixed offsets of -0.3, -78.56 and -67.92 arcseconds about the first,
            // second and third axes, converted to radians.
            var rotation0 = new ElementaryRotation(AxisIndicator.First, -0.3 * Constants.RadiansPerArcSecond);
            var rotation1 = new ElementaryRotation(AxisIndicator.Second, -78.56 * Constants.RadiansPerArcSecond);
            var rotation2 = new ElementaryRotation(AxisIndicator.Third, -67.92 * Constants.RadiansPerArcSecond);
            // The rotations are composed as first times (second times third) before being made
            // into a quaternion; changing the order gives a different frame.
            var axes = new AxesFixedOffset(
                new JplDEMoonFixedAxes(earth.InternationalCelestialReferenceFrame.Axes, this),
                new UnitQuaternion(rotation0.Multiply(rotation1.Multiply(rotation2))));
            return new ReferenceFrame(GetCenterOfMassPoint(JplDECentralBody.Moon), axes);
        }

        /// <summary>
        /// Gets the libration model from the given ephemeris file.
        /// </summary>
        /// <returns>A libration model based on the JPL ephemeris.</returns>
        public LibrationModel GetMoonLibrationModel()
        {
            return new JplLibrationModel(File);
        }
    }
}
