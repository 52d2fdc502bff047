using VALLELOR.Foundation.Infrastructure;
using System;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// An ephemeris conforming to the Jet Propulsion Laboratory Development Ephemeris 200.
    /// </summary>
    public class JplDE200 : JplDE
    {
        /// <summary>
        /// EphemerisNumber for the DE200 ephemeris.
        /// </summary>
        public static readonly int EphemerisNumber = 200;

        /// <summary>
        /// Gets the name of the source DE Ephemeris as read from the binary data file.
        /// </summary>
        public string Source
        {
            // The source name is taken from the first title line in the file.
            get { return File.Titles[0]; }
        }

        /// <summary>
        /// Gets the mean radius of the planet (meters) as read from the binary data file.
        /// </summary>
        public double MercuryRadius
        {
            // The value is looked up by constant name in the file header, so it depends on that
            // name being present in the file.
            get { return File.GetConstantValue("RAD1"); }
        }

        /// <summary>
        /// Gets the mean radius of the planet (meters) as read from the binary data file.
        /// </summary>
        public double VenusRadius
        {
            get { return File.GetConstantValue("RAD2"); }
        }

        /// <summary>
        /// Gets the mean radius of the planet (meters) as read from the binary data file.
        /// </summary>
        public double EarthRadius
        {
            get { return File.GetConstantValue("RE"); }
        }

        /// <summary>
        /// Gets the mean radius of the planet (meters) as read from the binary data file.
        /// </summary>
        public double MarsRadius
        {
            get { return File.GetConstantValue("RAD4"); }
        }

        /// <summary>
        /// Gets the mean radius of the planet (meters) as read from the binary data file.
        /// </summary>
        public double JupiterRadius
        {
            get { return File.GetConstantValue("RAD5"); }
        }

        /// <summary>
        /// Gets the mean radius of the planet (meters) as read from the binary data file.
        /// </summary>
        public double SaturnRadius
        {
            get { return File.GetConstantValue("RAD6"); }
        }

        /// <summary>
        /// Gets the mean radius of the planet (meters) as read from the binary data file.
        /// </summary>
        public double UranusRadius
        {
            get { return File.GetConstantValue("RAD7"); }
        }

        /// <summary>
        /// Gets the mean radius of the planet (meters) as read from the binary data file.
        /// </summary>
        public double NeptuneRadius
        {
            get { return File.GetConstantValue("RAD8"); }
        }

        /// <summary>
        /// Gets the mean radius of the planet (meters) as read from the binary data file.
        /// </summary>
        public double PlutoRadius
        {
            get { return File.GetConstantValue("RAD9"); }
        }

        /// <summary>
        /// Gets the mean radius of the planet (meters) as read from the binary data file.
        /// </summary>
        public double MoonRadius
        {
            get { return File.GetConstantValue("RADM"); }
        }

        /// <summary>
        /// Gets the mean radius of the planet (meters) as read from the binary data file.
        /// </summary>
        public double SunRadius
        {
            get { return File.GetConstantValue("RADS"); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE200"/> class from a file.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        public JplDE200(string fileName)
            : base(fileName)
        {
            // The base class has already read the file at this point, so a file of the wrong kind
            // is rejected only after loading.
            this.CheckStreamType();
        }

        /// <summary>
        /// Constructs an instance from a <see cref="StreamFactory"/>.
        /// </summary>
        /// <param name="streamFactory">A <see cref="StreamFactory"/> to obtain <see cref="Stream"/>(s)
        /// so that the JPLDE ephemeris data can be fetched.</param>
        public JplDE200(StreamFactory streamFactory)
            : base(streamFactory)
        {
            this.CheckStreamType();
        }

        /// <summary>
        /// Constructs an instance from a DE200 JPL file.
        /// </summary>
        /// <param name="file">A <see cref="JplDEFile"/> used for fetching the ephmeris data.</param>
        public JplDE200(JplDEFile file)
            : base(file)
        {
            this.CheckStreamType();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE200"/>.  This constructor is used 
        /// during the Clone process.
        /// </summary>
        /// <param name="context">The context for the copy operation.</param>
        /// <param name="existingInstance">The existing instance to create a copy from.</param>
        protected JplDE200(JplDE200 existingInstance, CopyContext context)
            : base(existingInstance, context)
        { }

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new JplDE200(this, context);
        }

        /// <summary>
        /// Enumerate the dependencies required for an object derived from this class
        /// </summary>
        /// <param name="enumerator">The enumerator to pass each dependency to.</param>
        protected override void EnumerateDependenciesOfJplDEDerivedObject(DependencyEnumerator enumerator)
        {
            // Nothing extra to do here.
            // All the work is handled entirely by the base class
            return;
        }

        /// <summary>
        /// Computes a hash code for the current definition of the object.
        /// </summary>
        /// <returns>The hash code value of the definition.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForJplDEDerivedObject()
        {
            // don't want to get the HashCode of this type.
            // just a number associate with this class type.
            return 542430047; // HashCode of JplDE200
        }

        /// <summary>
        /// Any two DE200 instances count as the same definition here; the type alone decides it.
        /// </summary>
        protected override bool CheckForSameDefinition(JplDE other)
        {
            return other is JplDE200;
        }

        private void CheckStreamType()
        {
            // Both the lunar and the planetary parts must carry this ephemeris number; a file that
            // mixes numbers is rejected.
            if (LunarEphemerisNumber != EphemerisNumber || PlanetaryEphemerisNumber != EphemerisNumber)
            {
                throw new ArgumentException(ModelsLocalization.StreamIsNotJPLDE200);
            }
        }
    }
}
