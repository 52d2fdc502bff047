using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// JPL DE 403 series of ephemerides.
    /// </summary>
    public class JplDE403 : JplDE
    {
        /// <summary>
        /// Gets the ephemeris identification number.
        /// </summary> 
        public static readonly int EphemerisNumber = 403;

        /// <summary>
        /// Gets the ephemeris source.
        /// </summary>
        public string Source
        {
            // The first title line of the file is used as the source description; a file with no
            // titles would fail here.
            get { return File.Titles[0]; }
        }

        /// <summary>
        /// Gets the nominal average Earth radius (kilometers).
        /// </summary>
        public double EarthRadius
        {
            // Read from the file's constant table each time rather than stored, so it always
            // matches the loaded file.
            get { return File.GetConstantValue("RE"); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE403"/> class using
        /// the specified file name.
        /// </summary>
        /// <param name="fileName">The full name of a JPL DE data file.</param>
        public JplDE403(string fileName) : base(fileName)
        {
            // Every constructor repeats this check so no instance exists over a file of another
            // series.
            CheckStreamType();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE403"/> class using
        /// the specified stream factory.
        /// </summary> 
        /// <param name="streamFactory">A stream factory.</param>
        public JplDE403(StreamFactory streamFactory) : base(streamFactory)
        {
            CheckStreamType();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE403"/> class using
        /// an existing <see cref="JplDEFile"/>.
        /// </summary>
        /// <param name="file">The DE data file.</param>
        public JplDE403(JplDEFile file) : base(file)
        {
            CheckStreamType();
        }

#pragma warning disable IDE0060

        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE403"/> class
        /// as a duplicate of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance to duplicate.</param>
        /// <param name="context">The context of the copy operation, which keeps track of replaced objects.</param>
        protected JplDE403(JplDE403 existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }
        #region Copying
        /// <summary>
        /// Duplicates the current instance.
        /// </summary>
        /// <param name="context">
        /// Tracks the replacement of ancestor objects as part of a hierarchical copy operation of which this instance is a child.
        /// </param>
        /// <returns>A copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new JplDE403(this, context);
        }

        #endregion

        #region Frozen Checking

        /// <summary>
        /// Enumerates all dependencies of this instance.
        /// </summary>
        /// <param name="enumerator">The enumerator that is examining this object for dependencies.</param>
        protected override void EnumerateDependenciesOfJplDEDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        /// Computes the hash code for this instance based on its current definition.
        /// </summary>
        /// <returns>The hash code for this instance.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForJplDEDerivedObject()
        {
            // The hash is a fixed value because this type has no definition state beyond its type.
            return -188713371;
        }

        #endregion

        // DefinitionalObject members

        /// <include file='../../../Patterns/DefinitionalObject.cs.doc' path='docs/AreSameDefinition[@name="Parameter"]/*' />
        protected override bool CheckForSameDefinition(JplDE other)
        {
            // Any two instances of this type count as the same definition, whatever file each one
            // reads.
            return other is JplDE403;
        }

        #region Utilities
        private void CheckStreamType()
        {
      
            // Both the lunar and the planetary numbers must match 403; a file mixing series is
            // rejected with an ArgumentException.
            if (LunarEphemerisNumber != EphemerisNumber
                || PlanetaryEphemerisNumber != EphemerisNumber)
            {
                throw new System.ArgumentException(ModelsLocalization.StreamIsNotJPLDE403);
            }
        }
        #endregion

        /// <summary>
        /// Gets the Moon-fixed Reference frame for the DE 403 Xyzt axes.
        /// </summary>
        public ReferenceFrame GetMoonFixedFrame()
        {
            EarthCentralBody earth = CentralBodiesFacet.GetFromContext().Earth;
            // The origin is the Moon's center of mass from this ephemeris, and the axes are tied
            // to the ICRF axes of the context's Earth.
            return new ReferenceFrame(GetCenterOfMassPoint(JplDECentralBody.Moon),
                new JplDEMoonFixedAxes(earth.InternationalCelestialReferenceFrame.Axes, this));
        }

        /// <summary>
        /// Gets the Moon-fixed topographic Reference frame for the 
        /// DE403 Xyzt axes.
        /// </summary>
        public ReferenceFrame GetMoonTopographicFixedFrame()
        {
            EarthCentralBody earth = CentralBodiesFacet.GetFromContext().Earth;

            // First, a rotation about the X axis.
            ElementaryRotation rotation1 = new ElementaryRotation(AxisIndicator.X, -0.1462 * Constants.RadiansPerArcSecond);

            // Apply the rotation to rotations about the Y and Z axis.
            ElementaryRotation rotation2 = new ElementaryRotation(AxisIndicator.Y, -79.0768 * Constants.RadiansPerArcSecond);
            // The angles are in arc seconds and are converted to radians before building each
            // rotation.
            ElementaryRotation rotation3 = new ElementaryRotation(AxisIndicator.Z, -63.8986 * Constants.RadiansPerArcSecond);
            // The offset is X times (Y times Z), so the product order matters; reordering changes
            // the fixed offset from the Moon-fixed axes.
            return new ReferenceFrame(GetCenterOfMassPoint(JplDECentralBody.Moon),
                new AxesFixedOffset(new JplDEMoonFixedAxes(earth.InternationalCelestialReferenceFrame.Axes, this),
                    new UnitQuaternion(rotation1.Multiply(rotation2.Multiply(rotation3)))));
        }

        /// <summary>
        /// Gets a normalized Moon orientation model based on the ephemeris stream data.
        /// </summary>
        public LibrationModel GetMoonLibrationModel()
        {
            // A new model is built on each call from the file behind this instance.
            return new JplLibrationModel(File);
        }
    }
}
