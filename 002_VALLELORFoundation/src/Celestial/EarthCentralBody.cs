using System;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Terrain;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// An implementation of <see cref="CentralBody"/> that defines standard frames for the Earth.  These includes frames that conform to the IAU-1976 and
    /// IAU-1980 definitions (the default).
    /// </summary>
    public class EarthCentralBody : CentralBody
    {
        #region Fields
        /// <summary>
        /// The default name comes from the localized resource, so its text can vary with the
        /// culture.
        /// </summary>
        private string m_name = ModelsLocalization.Earth;
        private Ellipsoid m_shape;
        private PrecessionModel m_precessionModel;
        private NutationModel m_nutationModel;
        private EquationOfEquinoxes m_equinoxEquation;
        private EarthOrientationParameters m_eop;
        private TerrainProvider m_meanSeaLevel;
        /// <summary>
        /// This field is never set in the constructor, so it keeps the double default of 0 until
        /// SlowChangingAxesUpdateInterval is assigned.
        /// </summary>
        private double m_slowChangingAxesUpdateInterval;

        private Point m_centerOfMassPoint;
        private ReferenceFrame m_inertialFrame, m_j2000Frame, m_internationalCelestialReferenceFrame, m_meanEquatorMeanEquinoxFrame, m_meanEclipticMeanEquinoxFrame, m_meanEclipticTrueEquinoxFrame,
            m_trueEquatorTrueEquinoxFrame, m_trueEquatorMeanEquinoxFrame, m_pseudoFixedFrame, m_fixedFrame, m_principalFrame;
        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the human-readable name of the central body.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public override string Name
        {
            get { return m_name; }
            set
            {
                // Every setter checks the frozen state before writing, so a frozen body throws
                // InvalidOperationException and is left unchanged.
                ThrowIfFrozen();
                m_name = value;
            }
        }

        /// <summary>
        /// Gets or sets the shape of the central body.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public override Ellipsoid Shape
        {
            get { return m_shape; }
            set
            {
                ThrowIfFrozen();
                m_shape = value;
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="Point"/> at the center of mass of the central body.  The <see cref="Point.Path"/> must
        /// not be defined relative to any <see cref="ReferenceFrame"/> that is not defined on this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public override Point CenterOfMassPoint
        {
            get { return m_centerOfMassPoint; }
            set
            {
                // Everything after this check mutates both this body and the frames it holds, so
                // the frozen check must come first.
                ThrowIfFrozen();
                m_centerOfMassPoint = value;
                // These lines set Origin on the existing frame objects in place instead of
                // building new frames, so any other holder of these frames sees the new origin
                // too. The ICRF frame may be the same object as the inertial frame, in which case
                // it is set twice to the same value.
                m_inertialFrame.Origin = value;
                m_internationalCelestialReferenceFrame.Origin = value;
                m_j2000Frame.Origin = value;
                m_meanEquatorMeanEquinoxFrame.Origin = value;
                m_meanEclipticMeanEquinoxFrame.Origin = value;
                m_meanEclipticTrueEquinoxFrame.Origin = value;
                m_trueEquatorTrueEquinoxFrame.Origin = value;
                m_trueEquatorMeanEquinoxFrame.Origin = value;
                m_pseudoFixedFrame.Origin = value;
                m_fixedFrame.Origin = value;
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="ReferenceFrame"/> centered at the center of mass of the central body and that is considered to be an inertial
        /// reference frame for the other points and reference frames connected to this central body.  The <see cref="ReferenceFrame.Origin"/>
        /// of the frame must not be
        /// defined relative to any <see cref="ReferenceFrame"/> that is not defined on this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public override ReferenceFrame InertialFrame
        {
            get { return m_inertialFrame; }
            set
            {
                ThrowIfFrozen();
                m_inertialFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets a principal-axis <see cref="ReferenceFrame"/> centered at the center of mass of the central body and that is generally
        /// considered a body-fixed reference frame.  In many cases, the <see cref="PrincipalFrame"/> will be equal to <see cref="FixedFrame"/>.  The <see cref="ReferenceFrame.Origin"/>
        /// of the frame must not be
        /// defined relative to any <see cref="ReferenceFrame"/> that is not defined on this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public override ReferenceFrame PrincipalFrame
        {
            get { return m_principalFrame; }
            set
            {
                ThrowIfFrozen();
                m_principalFrame = value;
            }
        }

        #region Additional Frames

        /// <summary>
        /// Gets or sets a <see cref="ReferenceFrame"/> with origin at the center of mass of the central body and that is inertial with respect
        /// to the J2000 frame, using the IAU-1976 definition of the J2000 frame (see "J2000 vs GCRF, ICRS, and HCRS",
        /// AIAA/AAS Astrodynamics Specialist Conference, August, 2005).  The <see cref="ReferenceFrame.Origin"/>
        /// of the frame must not be
        /// defined relative to any <see cref="ReferenceFrame"/> that is not defined on this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        /// <remarks>
        /// The date that defines the J2000 frame is January 1, 2000 at 11:58:55.816 UTC.
        /// </remarks>
        public ReferenceFrame J2000Frame
        {
            get { return m_j2000Frame; }
            set
            {
                ThrowIfFrozen();
                m_j2000Frame = value;
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="ReferenceFrame"/> with origin at the center of mass of the central body and that is inertial with respect
        /// to the International Celestial Reference Frame, which is the most accurate realization of the International Celestial Reference
        /// System (ICRS). This frame is similar to the J2000 frame, but is not precisely equal to it, due to small biases in the definition of
        /// the ICRS (see "J2000 vs GCRF, ICRS, and HCRS", AIAA/AAS Astrodynamics Specialist Conference, August,
        /// 2005).  The <see cref="ReferenceFrame.Origin"/>
        /// of the frame must not be
        /// defined relative to any <see cref="ReferenceFrame"/> that is not defined on this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public ReferenceFrame InternationalCelestialReferenceFrame
        {
            get { return m_internationalCelestialReferenceFrame; }
            set
            {
                ThrowIfFrozen();
                m_internationalCelestialReferenceFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets a reference frame with origin at the center of mass of the central body and defined by its mean equator and mean equinox axes.
        /// The <see cref="ReferenceFrame.Origin"/>
        /// of the frame must not be
        /// defined relative to any <see cref="ReferenceFrame"/> that is not defined on this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public ReferenceFrame MeanEquatorMeanEquinoxFrame
        {
            get { return m_meanEquatorMeanEquinoxFrame; }
            set
            {
                ThrowIfFrozen();
                m_meanEquatorMeanEquinoxFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets a reference frame with origin at the center of mass of the central body and defined by its mean ecliptic and mean equinox axes.
        /// The <see cref="ReferenceFrame.Origin"/>
        /// of the frame must not be
        /// defined relative to any <see cref="ReferenceFrame"/> that is not defined on this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public ReferenceFrame MeanEclipticMeanEquinoxFrame
        {
            get { return m_meanEclipticMeanEquinoxFrame; }
            set
            {
                ThrowIfFrozen();
                m_meanEclipticMeanEquinoxFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets a reference frame with origin at the center of mass of the central body and defined by its mean ecliptic and true equinox axes.
        /// The <see cref="ReferenceFrame.Origin"/>
        /// of the frame must not be
        /// defined relative to any <see cref="ReferenceFrame"/> that is not defined on this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public ReferenceFrame MeanEclipticTrueEquinoxFrame
        {
            get { return m_meanEclipticTrueEquinoxFrame; }
            set
            {
                ThrowIfFrozen();
                m_meanEclipticTrueEquinoxFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets a reference frame with origin at the center of mass of the central body and defined by its true equator and true equinox axes.
        /// The <see cref="ReferenceFrame.Origin"/>
        /// of the frame must not be
        /// defined relative to any <see cref="ReferenceFrame"/> that is not defined on this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public ReferenceFrame TrueEquatorTrueEquinoxFrame
        {
            get { return m_trueEquatorTrueEquinoxFrame; }
            set
            {
                ThrowIfFrozen();
                m_trueEquatorTrueEquinoxFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets a reference frame with origin at the center of mass of the central body and defined by its true equator and mean equinox axes.
        /// The <see cref="ReferenceFrame.Origin"/>
        /// of the frame must not be
        /// defined relative to any <see cref="ReferenceFrame"/> that is not defined on this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public ReferenceFrame TrueEquatorMeanEquinoxFrame
        {
            get { return m_trueEquatorMeanEquinoxFrame; }
            set
            {
                ThrowIfFrozen();
                m_trueEquatorMeanEquinoxFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets a reference frame with origin at the center of mass of the central body and defined by its pseudo-fixed axes.  The Earth
        /// pseudo-fixed axes are defined to be Earth-fixed accounting for precession and nutation.  Transforms to other
        /// frames defined using <see cref="PseudoFixedPosition"/> or <see cref="PseudoFixedVelocity"/> will only account for polar motion.  The transforms to
        /// the ITRF frame will only account for nutation, while all other frames will account for both precession and nutation.
        /// The <see cref="ReferenceFrame.Origin"/>
        /// of the frame must not be
        /// defined relative to any <see cref="ReferenceFrame"/> that is not defined on this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public ReferenceFrame PseudoFixedFrame
        {
            get { return m_pseudoFixedFrame; }
            set
            {
                ThrowIfFrozen();
                m_pseudoFixedFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets a reference frame with origin at the center of mass of the central body and defined by its fixed axes.  The Earth axes are defined
        /// by the International Reference Meridian and International Pole and account for precession, nutation,
        /// and polar motion.
        /// The <see cref="ReferenceFrame.Origin"/>
        /// of the frame must not be
        /// defined relative to any <see cref="ReferenceFrame"/> that is not defined on this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when the value cannot be set because this definitional object is currently frozen.</exception>
        public override ReferenceFrame FixedFrame
        {
            get { return m_fixedFrame; }
            set
            {
                ThrowIfFrozen();
                m_fixedFrame = value;
            }
        }
        #endregion
        #region Additional Models

        /// <summary>
        /// Gets or sets the <see cref="PrecessionModel">precession model</see> used with this body to calculate precession.  The default value is the
        /// <see cref="Iau1976Precession"/>.
        /// </summary>
        public PrecessionModel PrecessionModel
        {
            get { return m_precessionModel; }
            set
            {
                ThrowIfFrozen();
                m_precessionModel = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="NutationModel">nutation model</see> used with this body to calculate nutation.  The default value is the Updated1980NutationModel.
        /// </summary>
        public NutationModel NutationModel
        {
            get { return m_nutationModel; }
            set
            {
                ThrowIfFrozen();
                m_nutationModel = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="EquationOfEquinoxes">equation of equinoxes model</see> used with this body to calculate the equation of equinoxes.  The default value is the UpdatedEquationOfEquinoxes.
        /// </summary>
        public EquationOfEquinoxes EquationOfEquinoxes
        {
            get { return m_equinoxEquation; }
            set
            {
                ThrowIfFrozen();
                m_equinoxEquation = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="EarthOrientationParameters">Earth orientation parameters</see> used with this body to calculate Earth pseudo-fixed to fixed transforms.  The default value is the EarthOrientationParameters.
        /// </summary>
        public EarthOrientationParameters OrientationParameters
        {
            get { return m_eop; }
            set
            {
                ThrowIfFrozen();
                m_eop = value;
            }
        }

        /// <summary>
        /// Gets or sets the update interval of the slow-changing axes. The axis that changes slowly relative to the change in
        /// the speed of the fast-changing axes. The fast-changing axes need to be computed at a much smaller interval than slow-changing axes.
        /// </summary>
        public double SlowChangingAxesUpdateInterval
        {
            get { return m_slowChangingAxesUpdateInterval; }
            set
            {
                ThrowIfFrozen();
                m_slowChangingAxesUpdateInterval = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="TerrainProvider">MeanSeaLevel</see> provider used with this body to determine the height, position, and orientation of mean sea level.  The default value is null.
        /// </summary>
        public TerrainProvider MeanSeaLevel
        {
            get { return m_meanSeaLevel; }
            set
            {
                ThrowIfFrozen();
                m_meanSeaLevel = value;
            }
        }
        #endregion

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public EarthCentralBody()
        {
            // The default shape is the WGS 84 ellipsoid. Its nutation and equation-of-equinoxes
            // models are the shared instances from IERS Technical Note 21, while precession gets a
            // new instance of its own.
            m_shape = WorldGeodeticSystem1984.Shape;
            m_precessionModel = new Iau1976Precession();
            m_nutationModel = IersTechnicalNote21.Updated1980NutationModel;
            m_equinoxEquation = IersTechnicalNote21.UpdatedEquationOfEquinoxes;

            // By default, m_eop will point to a new EarthOrientationParameters instance.
            // Set the environment variable STK_COMPONENTS_NO_DEFAULT_EARTH_ORIENTATION_PARAMETERS to
            // any value other than 0, false or no to disable this behavior.

            bool useDefaultParameters = true;
            string variableValue = null;
            // GetEnvironmentVariable can throw SecurityException when the caller lacks permission
            // to read the environment. The empty catch swallows that, so the default parameters
            // are still created whenever the setting cannot be read.
            try
            {
                variableValue = System.Environment.GetEnvironmentVariable("STK_COMPONENTS_NO_DEFAULT_EARTH_ORIENTATION_PARAMETERS");

                // Any set value disables the default parameters except "0", "false" or "no",
                // compared without regard to case. An unset variable comes back as null and leaves
                // the default in place.
                if (variableValue != null &&
                    !variableValue.Equals("0", System.StringComparison.InvariantCultureIgnoreCase) &&
                    !variableValue.Equals("false", System.StringComparison.InvariantCultureIgnoreCase) &&
                    !variableValue.Equals("no", System.StringComparison.InvariantCultureIgnoreCase))
                {

                    useDefaultParameters = false;
                }
            }
            catch
            {
            }

            // When the default is disabled, m_eop stays null. Hashing and definition comparison
            // below then work with a null orientation-parameter model until OrientationParameters
            // is assigned.
            if (useDefaultParameters)
            {
                m_eop = new EarthOrientationParameters();
            }

            // The center of mass starts as the Earth point of the planetary position model, which
            // is then used as the origin of every frame created below.
            m_centerOfMassPoint = Simon1994PlanetaryPositions.Earth;

            // The inertial axes are borrowed from the solar system barycenter of whatever
            // CentralBodiesFacet is in the current context when the constructor runs. A body built
            // under a different context therefore gets different inertial axes.
            Axes inertialAxes = CentralBodiesFacet.GetFromContext().SolarSystemBarycenter.InertialFrame.Axes;

            // The axes form a chain in which each new axes object is built from the one created
            // just before it. Reordering these lines would need a different argument for each
            // constructor.
            Axes pseudoFixedAxes = new IcrfEarthPseudoFixedAxes(this);
            // This takes the pseudo-fixed axes and this body. Its final argument is true, whereas
            // the next line passes false.
            Axes fixedAxes = new IcrfEarthFixedAxes(pseudoFixedAxes, this, true);
            // This is built on fixedAxes from the line above and differs from it only in the final
            // false flag.
            Axes fixedUnlimited = new IcrfEarthFixedAxes(fixedAxes, this, false);
            Axes iauFixedAxes = new EarthFixedAxes(fixedUnlimited);
            Axes trueEquatorMeanEquinoxAxes = new TrueEquatorMeanEquinoxAxes(iauFixedAxes);
            Axes trueEquatorTrueEquinoxAxes = new TrueEquatorTrueEquinoxAxes(trueEquatorMeanEquinoxAxes);
            Axes meanEclipticTrueEquinoxAxes = new MeanEclipticTrueEquinoxAxes(trueEquatorTrueEquinoxAxes);
            Axes meanEclipticMeanEquinoxAxes = new MeanEclipticMeanEquinoxAxes(meanEclipticTrueEquinoxAxes);
            Axes j2000Axes = new MeanEquatorMeanEquinoxAxes(meanEclipticMeanEquinoxAxes);
            // Every frame starts at the same center-of-mass point, so CenterOfMassPoint and
            // SynchronizeOrigins have one origin to keep in step.
            m_inertialFrame = new ReferenceFrame(m_centerOfMassPoint, inertialAxes);
            // The ICRF property and the inertial frame begin as the very same object. Assigning
            // either property later replaces only that field, so the two can stop being the same
            // instance.
            m_internationalCelestialReferenceFrame = m_inertialFrame;
            m_j2000Frame = new ReferenceFrame(m_centerOfMassPoint, j2000Axes);
            m_meanEquatorMeanEquinoxFrame = new ReferenceFrame(m_centerOfMassPoint, meanEclipticMeanEquinoxAxes);
            m_meanEclipticMeanEquinoxFrame = new ReferenceFrame(m_centerOfMassPoint, meanEclipticTrueEquinoxAxes);
            m_meanEclipticTrueEquinoxFrame = new ReferenceFrame(m_centerOfMassPoint, trueEquatorTrueEquinoxAxes);
            m_trueEquatorTrueEquinoxFrame = new ReferenceFrame(m_centerOfMassPoint, trueEquatorMeanEquinoxAxes);
            m_trueEquatorMeanEquinoxFrame = new ReferenceFrame(m_centerOfMassPoint, iauFixedAxes);
            m_pseudoFixedFrame = new ReferenceFrame(m_centerOfMassPoint, pseudoFixedAxes);
            m_fixedFrame = new ReferenceFrame(m_centerOfMassPoint, fixedAxes);
            // The principal frame aliases the fixed frame by reference, as the PrincipalFrame
            // summary allows.
            m_principalFrame = m_fixedFrame;
        }
        #endregion
        #region DefinitionalObject Overrides

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">Provides information about which other instances are being copied at the same time
        ///   and gives access to instances already copied.</param>
        protected EarthCentralBody(EarthCentralBody existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The name and the update interval are copied by value. All other fields go through
            // the copy context, so objects that are copied together keep pointing at each other's
            // copies.
            m_name = existingInstance.m_name;
            m_slowChangingAxesUpdateInterval = existingInstance.m_slowChangingAxesUpdateInterval;
            // UpdateReference hands back the copy made in this same copy operation when there is
            // one, and otherwise the reference that was passed in.
            m_meanSeaLevel = context.UpdateReference(existingInstance.m_meanSeaLevel);

            m_shape = context.UpdateReference(existingInstance.m_shape);
            m_centerOfMassPoint = context.UpdateReference(existingInstance.m_centerOfMassPoint);
            // The inertial and ICRF fields each go through the context on their own. If they were
            // one object in the source, the same mapping applies to both, so they stay one object
            // in the copy.
            m_inertialFrame = context.UpdateReference(existingInstance.m_inertialFrame);
            m_internationalCelestialReferenceFrame = context.UpdateReference(existingInstance.m_internationalCelestialReferenceFrame);
            m_j2000Frame = context.UpdateReference(existingInstance.m_j2000Frame);
            m_meanEquatorMeanEquinoxFrame = context.UpdateReference(existingInstance.m_meanEquatorMeanEquinoxFrame);
            m_meanEclipticMeanEquinoxFrame = context.UpdateReference(existingInstance.m_meanEclipticMeanEquinoxFrame);
            m_meanEclipticTrueEquinoxFrame = context.UpdateReference(existingInstance.m_meanEclipticTrueEquinoxFrame);
            m_trueEquatorTrueEquinoxFrame = context.UpdateReference(existingInstance.m_trueEquatorTrueEquinoxFrame);
            m_trueEquatorMeanEquinoxFrame = context.UpdateReference(existingInstance.m_trueEquatorMeanEquinoxFrame);
            m_fixedFrame = context.UpdateReference(existingInstance.m_fixedFrame);
            m_pseudoFixedFrame = context.UpdateReference(existingInstance.m_pseudoFixedFrame);
            // The principal frame is mapped in the same way, so when it aliases the fixed frame,
            // it still aliases the copied fixed frame.
            m_principalFrame = context.UpdateReference(existingInstance.m_principalFrame);
            m_equinoxEquation = context.UpdateReference(existingInstance.m_equinoxEquation);
            m_precessionModel = context.UpdateReference(existingInstance.m_precessionModel);
            m_nutationModel = context.UpdateReference(existingInstance.m_nutationModel);
            m_eop = context.UpdateReference(existingInstance.m_eop);
        }

        /// <summary>
        /// Creates a new instance that is a copy of the current instance.
        /// </summary>
        /// <param name="context">Provides information about which other instances are being copied at the same time
        ///   and gives access to instances already copied.</param>
        /// <returns>The new instance.</returns>
        public override object Clone(CopyContext context)
        {
            // The protected copy constructor does the field-by-field copy, and the context is
            // passed on so that shared references are resolved once.
            return new EarthCentralBody(this, context);
        }

        /// <summary>
        /// Enumerates the <see cref="IDefinition"/> instances that this instance depends on.
        /// </summary>
        /// <param name="enumerator">The object to invoke and pass each dependency to.</param>
        /// <remarks>
        /// <para>
        /// Depending on the instance returned by this method is more than just having a reference to it.  It means that
        /// a change to the dependency must cause whatever is depending on it to be updated as well.  For example, if
        /// this instance returns a <see cref="ReferenceFrame"/>, but does not actually have a reference to it, then if the
        /// dependency changes, this instance will not be updated, possibly leaving it in an invalid state.  Also, depending
        /// on a <see cref="IDefinition"/> is not merely the same as copying it, because copy-by-reference is allowed
        /// while depending is not.
        /// </para>
        /// </remarks>
        protected override void EnumerateDependenciesOfCentralBodyDerivedObject(DependencyEnumerator enumerator)
        {
            // Each definition listed here is one whose change must trigger an update of this body.
            // Adding a field that can change its definition means deciding whether it belongs in
            // this list.
            enumerator.Enumerate(m_centerOfMassPoint);
            enumerator.Enumerate(m_equinoxEquation);
            enumerator.Enumerate(m_fixedFrame);
            enumerator.Enumerate(m_inertialFrame);
            enumerator.Enumerate(m_internationalCelestialReferenceFrame);
            enumerator.Enumerate(m_j2000Frame);
            enumerator.Enumerate(m_meanEclipticMeanEquinoxFrame);
            enumerator.Enumerate(m_meanEclipticTrueEquinoxFrame);
            enumerator.Enumerate(m_meanEquatorMeanEquinoxFrame);
            enumerator.Enumerate(m_nutationModel);
            enumerator.Enumerate(m_precessionModel);
            enumerator.Enumerate(m_principalFrame);
            enumerator.Enumerate(m_pseudoFixedFrame);
            enumerator.Enumerate(m_trueEquatorMeanEquinoxFrame);
            enumerator.Enumerate(m_trueEquatorTrueEquinoxFrame);
        }

        /// <summary>
        /// Computes the current hash code of this instance based on the definitional properties of this instance.
        /// </summary>
        /// <returns>The hash code</returns>
        protected override int ComputeCurrentDefinitionHashCodeForCentralBodyDerivedObject()
        {
            // The leading constant seeds the hash for this type. The fields follow in the same
            // alphabetical order as CheckForSameDefinition, which keeps the two easy to match. Any
            // field added to the equality check must also be added here, because objects with the
            // same definition must hash the same. m_name is hashed directly, so Name must not be
            // null when this runs.
            return HashCode.Combine(unchecked((int)0xF76E46EB),
                                    DefinitionalObject.GetDefinitionHashCode(m_centerOfMassPoint),
                                    DefinitionalObject.GetDefinitionHashCode(m_eop),
                                    DefinitionalObject.GetDefinitionHashCode(m_equinoxEquation),
                                    DefinitionalObject.GetDefinitionHashCode(m_fixedFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_inertialFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_internationalCelestialReferenceFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_j2000Frame),
                                    DefinitionalObject.GetDefinitionHashCode(m_meanEclipticMeanEquinoxFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_meanEclipticTrueEquinoxFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_meanEquatorMeanEquinoxFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_meanSeaLevel),
                                    m_name.GetHashCode(),
                                    DefinitionalObject.GetDefinitionHashCode(m_nutationModel),
                                    DefinitionalObject.GetDefinitionHashCode(m_precessionModel),
                                    DefinitionalObject.GetDefinitionHashCode(m_principalFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_pseudoFixedFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_shape),
                                    m_slowChangingAxesUpdateInterval.GetHashCode(),
                                    DefinitionalObject.GetDefinitionHashCode(m_trueEquatorMeanEquinoxFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_trueEquatorTrueEquinoxFrame));
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Forces all points and reference frames that are based on this central body to have their origins at <see cref="CenterOfMassPoint"/>.
        /// Any <see cref="ReferenceFrame"/> with an <see cref="ReferenceFrame.Origin"/> location that is defined on this central body will have its origin
        /// changed to <see cref="CenterOfMassPoint"/>, but will keep its orientation definition exactly the same.
        /// </summary>
        public override void SynchronizeOrigins()
        {


            // A frame is rebuilt only when its origin differs, so frames already at the center of
            // mass keep their identity. A rebuilt frame is a new object with the same axes, and
            // anything still holding the old frame is left unchanged.
            if (!m_inertialFrame.Origin.Equals(m_centerOfMassPoint))
                m_inertialFrame = new ReferenceFrame(m_centerOfMassPoint, m_inertialFrame.Axes);
            if (!m_j2000Frame.Origin.Equals(m_centerOfMassPoint))
                m_j2000Frame = new ReferenceFrame(m_centerOfMassPoint, m_j2000Frame.Axes);
            if (!m_internationalCelestialReferenceFrame.Origin.Equals(m_centerOfMassPoint))
                m_internationalCelestialReferenceFrame = new ReferenceFrame(m_centerOfMassPoint, m_internationalCelestialReferenceFrame.Axes);
            if (!m_fixedFrame.Origin.Equals(m_centerOfMassPoint))
                m_fixedFrame = new ReferenceFrame(m_centerOfMassPoint, m_fixedFrame.Axes);
            if (!m_pseudoFixedFrame.Origin.Equals(m_centerOfMassPoint))
                m_pseudoFixedFrame = new ReferenceFrame(m_centerOfMassPoint, m_pseudoFixedFrame.Axes);
            // The principal frame is checked on its own, so if it aliased the fixed frame and both
            // get rebuilt, they become two separate objects that share the same axes.
            if (!m_principalFrame.Origin.Equals(m_centerOfMassPoint))
                m_principalFrame = new ReferenceFrame(m_centerOfMassPoint, m_principalFrame.Axes);
            if (!m_meanEquatorMeanEquinoxFrame.Origin.Equals(m_centerOfMassPoint))
                m_meanEquatorMeanEquinoxFrame = new ReferenceFrame(m_centerOfMassPoint, m_meanEquatorMeanEquinoxFrame.Axes);
            if (!m_meanEclipticMeanEquinoxFrame.Origin.Equals(m_centerOfMassPoint))
                m_meanEclipticMeanEquinoxFrame = new ReferenceFrame(m_centerOfMassPoint, m_meanEclipticMeanEquinoxFrame.Axes);
            if (!m_meanEclipticTrueEquinoxFrame.Origin.Equals(m_centerOfMassPoint))
                m_meanEclipticTrueEquinoxFrame = new ReferenceFrame(m_centerOfMassPoint, m_meanEclipticTrueEquinoxFrame.Axes);
            if (!m_trueEquatorTrueEquinoxFrame.Origin.Equals(m_centerOfMassPoint))
                m_trueEquatorTrueEquinoxFrame = new ReferenceFrame(m_centerOfMassPoint, m_trueEquatorTrueEquinoxFrame.Axes);
            if (!m_trueEquatorMeanEquinoxFrame.Origin.Equals(m_centerOfMassPoint))
                m_trueEquatorMeanEquinoxFrame = new ReferenceFrame(m_centerOfMassPoint, m_trueEquatorMeanEquinoxFrame.Axes);
        }

        /// <summary>
        /// Determines whether the definitional properties of this object are equal to the definitional properties of the <paramref name="other" /> object.
        /// </summary>
        /// <param name="other">The object to compare this instance with.</param>
        /// <returns>true if the objects are equal; false otherwise.</returns>
        /// <remarks>
        /// This method is supplemental to the standard <see cref="Object.Equals(object)">Object.Equals</see> method.  Because this 
        /// type implements <see cref="DefinitionalObject.DefinitionChanged"/>, the definitional properties of objects can change.  Additionally,
        /// some definitional objects, such as <see cref="Clock"/>, can have very large numbers of definitional properties, so
        /// comparing all the definitional properties can take a lot of time.  For these reasons, this method will return false
        /// if the references do not compare equal before doing an all-properties comparison.
        /// </remarks>
        protected override bool CheckForSameDefinition(CentralBody other)
        {
            // The as cast yields null for any other kind of central body, so bodies of another
            // type never compare as the same definition.
            EarthCentralBody otherBody = other as EarthCentralBody;
            // The fields are compared in the same order and set as in the hash above. Keep the two
            // methods in step when adding or removing a field.
            return (otherBody != null) &&
                DefinitionalObject.AreSameDefinition(m_centerOfMassPoint, otherBody.m_centerOfMassPoint) &&
                DefinitionalObject.AreSameDefinition(m_eop, otherBody.m_eop) &&
                DefinitionalObject.AreSameDefinition(m_equinoxEquation, otherBody.m_equinoxEquation) &&
                DefinitionalObject.AreSameDefinition(m_fixedFrame, otherBody.m_fixedFrame) &&
                DefinitionalObject.AreSameDefinition(m_inertialFrame, otherBody.m_inertialFrame) &&
                DefinitionalObject.AreSameDefinition(m_internationalCelestialReferenceFrame, otherBody.m_internationalCelestialReferenceFrame) &&
                DefinitionalObject.AreSameDefinition(m_j2000Frame, otherBody.m_j2000Frame) &&
                DefinitionalObject.AreSameDefinition(m_meanEclipticMeanEquinoxFrame, otherBody.m_meanEclipticMeanEquinoxFrame) &&
                DefinitionalObject.AreSameDefinition(m_meanEclipticTrueEquinoxFrame, otherBody.m_meanEclipticTrueEquinoxFrame) &&
                DefinitionalObject.AreSameDefinition(m_meanEquatorMeanEquinoxFrame, otherBody.m_meanEquatorMeanEquinoxFrame) &&
                DefinitionalObject.AreSameDefinition(m_meanSeaLevel, otherBody.m_meanSeaLevel) &&
                DefinitionalObject.AreSameDefinition(m_name, otherBody.m_name) &&
                DefinitionalObject.AreSameDefinition(m_nutationModel, otherBody.m_nutationModel) &&
                DefinitionalObject.AreSameDefinition(m_precessionModel, otherBody.m_precessionModel) &&
                DefinitionalObject.AreSameDefinition(m_principalFrame, otherBody.m_principalFrame) &&
                DefinitionalObject.AreSameDefinition(m_pseudoFixedFrame, otherBody.m_pseudoFixedFrame) &&
                DefinitionalObject.AreSameDefinition(m_shape, otherBody.m_shape) &&
                DefinitionalObject.AreSameDefinition(m_slowChangingAxesUpdateInterval, otherBody.m_slowChangingAxesUpdateInterval) &&
                DefinitionalObject.AreSameDefinition(m_trueEquatorMeanEquinoxFrame, otherBody.m_trueEquatorMeanEquinoxFrame) &&
                DefinitionalObject.AreSameDefinition(m_trueEquatorTrueEquinoxFrame, otherBody.m_trueEquatorTrueEquinoxFrame);
        }
        #endregion
    }
}
