using System;
using System.Collections.ObjectModel;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Provides access to the values contained in the JPL Development Ephemeris (DE)
    /// binary files.  See Notes for class <see cref="JplDEFile"/>.
    /// </summary>
    /// <remarks>
    /// 	<para>You must specify a source of the ephemeris data when constructing a class instance.  You can do this
    /// in one of the following ways
    /// (for simplicity, only the method of passing <see cref="JplDE421"/>-derived classes are shown below,
    /// however each method below applies equally to any classes deriving from <see cref="JplDE"/>):
    /// 		<list type="bullet">
    /// 			<item>
    /// 				<description>
    /// Provide the filename of the JPL binary ephemeris file to the constructor. (constructor
    /// <see cref="JplDE421.JplDE421(string)"/>).
    /// </description>
    /// 			</item>
    /// 			<item>
    /// 				<description>
    /// Create a derived class of <see cref="StreamFactory"/> and pass an instance of this
    /// class to the constructor that accepts a stream factory (constructor
    /// <see cref="JplDE421.JplDE421(StreamFactory)"/>).
    /// </description>
    /// 			</item>
    /// 			<item>
    /// 				<description>
    /// Create an instance of the class <see cref="JplDEFile"/>
    /// then pass that instance to the constructor that accepts a <see cref="JplDEFile"/>
    /// (constructor <see cref="JplDE421.JplDE421(JplDEFile)"/>).
    /// </description>
    /// 			</item>
    /// 		</list>
    ///   </para>
    ///   <example>
    ///   This example demonstrates retrieving the position vector of the Jupiter barycenter 
    /// with respect to the Earth-Moon barycenter using a JPL-DE421-sourced ephemeris class.
    /// <code lang="CS" title="Example">
    /// // The name of the Jpl ephemeris file.
    /// string filename = "JPLEPH.421";
    /// 
    /// // Create a class instance.
    /// using (JplDE421 de421 = new JplDE421(filename))
    /// {
    ///     CentralBodiesFacet bodies = new CentralBodiesFacet();
    ///     bodies.UseInCurrentContext();
    ///     de421.UseForCentralBodyPositions(bodies);
    ///     
    ///     JulianDate date = new JulianDate(2455500.0);
    ///     
    ///     Cartesian jupiterPosition = bodies.Earth.Position.GetValue(date,
    ///         bodies.Jupiter.Position);
    /// }
    /// </code>
    ///   </example>
    /// </remarks>
    /// <seealso href="http://ssd.jpl.nasa.gov/?ephemerides">JPL Ephemerides and Documentation</seealso>
    public abstract class JplDE : DefinitionalObject
    {
        /// <summary>
        /// The ephemeris file is the only state this class holds, so it alone feeds the definition
        /// hash, the sameness check, dependency enumeration and freezing below.
        /// </summary>
        private readonly JplDEFile m_file;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE"/> class.
        /// </summary>
        /// <param name="fileName">
        /// The filename providing the binary content that provides the discrete ephemeris-state values.
        /// </param>
        protected JplDE(string fileName)
        {
            m_file = new JplDEFile(fileName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE"/> class.
        /// </summary>
        /// <param name="streamFactory">A <see cref="StreamFactory"/> object for creating streams to the
        /// data containing the JPL-DE binary data.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="streamFactory"/> is <see langword="null"/>.</exception>
        protected JplDE(StreamFactory streamFactory)
        {
            m_file = new JplDEFile(streamFactory);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE"/> class.
        /// </summary>
        /// <param name="file">The file containing the raw data from the Jpl ephemeris.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="file"/> is <see langword="null"/>.</exception>
        protected JplDE(JplDEFile file)
        {
            m_file = file;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JplDE"/> class,
        /// copied from an existing instance of the <see cref="JplDE"/> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance from which to create a new instance.</param>
        /// <param name="context">The context during this copy operation, which tells
        /// us how to properly deal with references during the process.</param>
        protected JplDE(JplDE existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The copy context decides whether the copy shares the existing file or gets its own
            // copy, so several objects that refer to one file stay consistent after a deep copy.
            m_file = context.UpdateReference(existingInstance.m_file);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the three 84-character headers for this file.
        /// </summary>
        /// <remarks>
        /// 	<para>
        /// Some files have no headers.  In these cases, modified versions of the first
        /// two headers are fabricated; clients should not rely on seeing this!
        /// </para>
        /// </remarks>
        /// <seealso cref="InitialEpoch"/>
        /// <seealso cref="FinalEpoch"/>
        /// <seealso cref="KilometersPerAstronomicalUnit"/>
        /// <seealso cref="EarthMoonMassRatio"/>
        /// <seealso cref="SpeedOfLight"/>
        /// <seealso cref="PlanetaryEphemerisNumber"/>
        /// <seealso cref="LunarEphemerisNumber"/>
        public ReadOnlyCollection<string> Titles
        {
            get { return m_file.Titles; }
        }

        /// <summary>
        /// Gets the number of the planetary ephemeris in the file.
        /// </summary>
        /// <value>The number of the planetary ephemeris in the file.</value>
        /// <seealso cref="Titles"/>
        /// <seealso cref="InitialEpoch"/>
        /// <seealso cref="FinalEpoch"/>
        /// <seealso cref="KilometersPerAstronomicalUnit"/>
        /// <seealso cref="EarthMoonMassRatio"/>
        /// <seealso cref="SpeedOfLight"/>
        /// <seealso cref="LunarEphemerisNumber"/>
        public int PlanetaryEphemerisNumber
        {
            // The file stores every constant as a double, so the ephemeris number is truncated to
            // an integer here.
            get { return (int)m_file.GetConstantValue("DENUM"); }
        }

        /// <summary>
        /// Gets the number of the lunar ephemeris in the file.
        /// </summary>
        /// <value>The number of the lunar ephemeris in the file.</value>
        /// <seealso cref="Titles"/>
        /// <seealso cref="InitialEpoch"/>
        /// <seealso cref="FinalEpoch"/>
        /// <seealso cref="KilometersPerAstronomicalUnit"/>
        /// <seealso cref="EarthMoonMassRatio"/>
        /// <seealso cref="SpeedOfLight"/>
        /// <seealso cref="PlanetaryEphemerisNumber"/>
        public int LunarEphemerisNumber
        {
            get { return (int)m_file.GetConstantValue("LENUM"); }
        }

        /// <summary>
        /// Gets the velocity of light in km/sec.
        /// </summary>
        /// <value>
        /// The velocity of light in km/sec.
        /// </value>
        /// <seealso cref="Titles"/>
        /// <seealso cref="InitialEpoch"/>
        /// <seealso cref="FinalEpoch"/>
        /// <seealso cref="KilometersPerAstronomicalUnit"/>
        /// <seealso cref="EarthMoonMassRatio"/>
        /// <seealso cref="PlanetaryEphemerisNumber"/>
        /// <seealso cref="LunarEphemerisNumber"/>
        public double SpeedOfLight
        {
            get { return m_file.GetConstantValue("CLIGHT"); }
        }

        /// <summary>
        /// Gets the number of kilometers per astronomical unit (AU).
        /// </summary>
        /// <value>
        /// The number of kilometers per astronomical unit (AU).
        /// </value>
        /// <seealso cref="Titles"/>
        /// <seealso cref="InitialEpoch"/>
        /// <seealso cref="FinalEpoch"/>
        /// <seealso cref="EarthMoonMassRatio"/>
        /// <seealso cref="SpeedOfLight"/>
        /// <seealso cref="PlanetaryEphemerisNumber"/>
        /// <seealso cref="LunarEphemerisNumber"/>
        public double KilometersPerAstronomicalUnit
        {
            get { return m_file.GetConstantValue("AU"); }
        }

        /// <summary>
        /// Gets the ratio of Earth mass to lunar mass in this file.
        /// </summary>
        /// <value>
        /// The ratio of Earth mass to lunar mass in this file.
        /// </value>
        /// <seealso cref="Titles"/>
        /// <seealso cref="InitialEpoch"/>
        /// <seealso cref="FinalEpoch"/>
        /// <seealso cref="KilometersPerAstronomicalUnit"/>
        /// <seealso cref="SpeedOfLight"/>
        /// <seealso cref="PlanetaryEphemerisNumber"/>
        /// <seealso cref="LunarEphemerisNumber"/>
        public double EarthMoonMassRatio
        {
            get { return m_file.GetConstantValue("EMRAT"); }
        }

        /// <summary>
        /// Gets the initial epoch of the saved ephemeris ranges.
        /// </summary>
        /// <value>
        /// The initial epoch of the saved ephemeris ranges.
        /// </value>
        /// <seealso cref="Titles"/>
        /// <seealso cref="FinalEpoch"/>
        /// <seealso cref="KilometersPerAstronomicalUnit"/>
        /// <seealso cref="EarthMoonMassRatio"/>
        /// <seealso cref="SpeedOfLight"/>
        /// <seealso cref="PlanetaryEphemerisNumber"/>
        /// <seealso cref="LunarEphemerisNumber"/>
        public JulianDate InitialEpoch
        {
            get { return m_file.InitialEpoch; }
        }

        /// <summary>
        /// Gets the final epoch of the saved ephemeris ranges.
        /// </summary>
        /// <value>
        /// The final epoch of the saved ephemeris ranges.
        /// </value>
        /// <seealso cref="Titles"/>
        /// <seealso cref="InitialEpoch"/>
        /// <seealso cref="KilometersPerAstronomicalUnit"/>
        /// <seealso cref="EarthMoonMassRatio"/>
        /// <seealso cref="SpeedOfLight"/>
        /// <seealso cref="PlanetaryEphemerisNumber"/>
        /// <seealso cref="LunarEphemerisNumber"/>
        public JulianDate FinalEpoch
        {
            get { return m_file.FinalEpoch; }
        }

        /// <summary>
        /// Gets the DE File associated with this instance.
        /// </summary>
        /// <value>
        /// The DE File associated with this instance.
        /// </value>
        public JplDEFile File
        {
            get { return m_file; }
        }
        #endregion

        /// <summary>
        /// Computes the definition hash code for this instance's definition, using only the properties
        /// defined in this instance or in classes derived from this instance.  This method will be
        /// called by <see cref="DefinitionalObject.ComputeCurrentDefinitionHashCode()"/>, which will
        /// add in the definitions from properties of this class and its base classes.  This method
        /// will be called only during the freezing process, so it need not worry about thread-safety.
        /// </summary>
        /// <returns>the definition hash code for this instance's definition, using only the properties
        /// defined in this instance or in classes derived from this instance.</returns>
        protected abstract int ComputeCurrentDefinitionHashCodeForJplDEDerivedObject();

        /// <summary>
        /// Determines if the specified instance is defined exactly the same as this instance, using only
        /// the properties defined in this instance or in classes derived from this instance.  This method
        /// will be called by <see cref="DefinitionalObject.CheckForSameDefinition"/>, which will include
        /// the comparison logic from properties of this class and its base classes.  The
        /// <see cref="DefinitionalObject.CheckForSameDefinition"/> method guarantees that it will only be
        /// called if the <paramref name="other"/> instance is frozen.  Because of this guarantee, it is
        /// safe to use <see cref="DefinitionalObject.AreSameDefinition(IEquatableDefinition, object)"/>
        /// to compare property values.  This method is, however, required to be thread-safe.
        /// </summary>
        /// <param name="other">The instance to compare with this one, using only the properties
        ///     defined in this instance or in classes derived from this instance.</param>
        /// <returns><see langword="true"/> if <paramref name="other"/> is defined the same
        ///     as this instance, using only the properties defined in this instance or in classes
        ///     derived from this instance.</returns>
        /// <seealso cref="DefinitionalObject.CheckForSameDefinition"/>
        protected abstract bool CheckForSameDefinition(JplDE other);

        /// <summary>
        /// Enumerates any aggregate objects from this instance's class or derived classes.  This method
        /// is guaranteed to be called no more than once (per unique property value) over the lifetime
        /// of this instance.  It will not be called after the instance has been frozen.
        /// <para />
        /// This method is also responsible for calling the base class's
        /// <see cref="DefinitionalObject.EnumerateDependencies"/> functionality.  It should do this by
        /// forwarding on the <paramref name="enumerator"/> to that base class.
        /// </summary>
        /// <param name="enumerator">The enumerator that collects dependent objects.</param>
        /// <seealso cref="DefinitionalObject.EnumerateDependencies">
        /// DefinitionalObject.EnumerateDependencies(DependencyEnumerator enumerator)</seealso>
        protected abstract void EnumerateDependenciesOfJplDEDerivedObject(DependencyEnumerator enumerator);

        #region DefinitionalObject overrides

        #region Freeze methods

        /// <summary>
        /// Computes the definition hash code for this instance's definition, using all the properties
        /// defined in this instance class and any base classes.  This method will be called only during the
        /// freezing process, so it need not worry about thread-safety. This method is guaranteed to
        /// produce the same value as
        /// <see cref="DefinitionalObject.ComputeDefinitionHashCode()"/> when the instance is frozen.
        /// </summary>
        /// <returns>the definition hash code for this instance's definition.</returns>
        protected sealed override int ComputeCurrentDefinitionHashCode()
        {
            // The derived part comes first and the file second; both must take part, or two
            // ephemerides reading different files could hash alike.
            return HashCode.Combine(
                ComputeCurrentDefinitionHashCodeForJplDEDerivedObject(),
                GetDefinitionHashCode(m_file));
        }

        /// <summary>
        /// Determines if the specified instance is defined exactly the same as this instance, using all
        /// the properties defined in this instance class and any base classes.  If this instance is not
        /// frozen, this method returns <see langword="false"/> unless the given
        /// <paramref name="other"/> reference is the exact same as this instance.  The
        /// <see cref="CheckForSameDefinition"/> method guarantees that it will only be called if the
        /// <paramref name="other"/> instance is frozen.  Because of this guarantee, it is safe to use
        /// <see cref="DefinitionalObject.AreSameDefinition(IEquatableDefinition, object)"/> to compare
        /// property values.  This method is, however, required to be thread-safe.
        /// </summary>
        /// <param name="other">The instance to compare with this one, or
        ///     <see langword="null"/> to compare to no instance.</param>
        /// <returns><see langword="true"/> if <paramref name="other"/> is defined the same
        ///     as this instance, using all the properties defined in this instance class
        ///     and any base classes.</returns>
        /// <seealso cref="DefinitionalObject.CheckForSameDefinition"/>
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            // A null or non-JplDE argument gives false before the file comparison, so the derived
            // check only ever sees a JplDE.
            JplDE otherJplDE = other as JplDE;
            // The file is compared before the derived check, so a derived class need only compare
            // its own properties.
            return (otherJplDE != null 
                && (AreSameDefinition(m_file, otherJplDE.m_file))
                && CheckForSameDefinition(otherJplDE));
        }
        #endregion

        #region Dependency methods

        /// <summary>
        /// Enumerates any aggregate objects.  Aggregate objects are objects that
        /// <b>do not</b> derive from <see cref="DefinitionalObject"/>, but are nevertheless
        /// relevant to the definition of this instance.  This method is guaranteed to be
        /// called no more than once over the lifetime of this instance.  It will not be
        /// called after the instance has been frozen.  This implementation enumerates the
        /// ephemeris file and then the dependencies of the derived class.
        /// </summary>
        /// <param name="enumerator">The enumerator that collects dependent objects.</param>
        /// <seealso cref="DefinitionalObject.EnumerateDependencies">
        /// DefinitionalObject.EnumeratedDependencies(DependencyEnumerator enumerator)</seealso>
        /// <seealso cref="DependencyEnumerator.Enumerate{T}(T)"/>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // The file is enumerated before the derived class gets the enumerator, matching the
            // order used when freezing.
            enumerator.Enumerate(m_file);

            EnumerateDependenciesOfJplDEDerivedObject(enumerator);
        }

        /// <summary>
        /// When this instance is frozen, this method is called internally a single time to
        /// ensure that instances of objects that are referred to by this instance, but don't
        /// derive from <see cref="DefinitionalObject"/> are themselves frozen.
        /// </summary>
        /// <seealso cref="DefinitionalObject.EnumerateDependencies"/>
        /// <seealso cref="DefinitionalObject.FreezeAggregatedObjects"/>
        protected sealed override void FreezeAggregatedObjects()
        {
            // The file is frozen first, so a derived class freezing its own objects can rely on a
            // frozen file.
            m_file.Freeze();
            FreezeJplDEAggregatedObject();
        }

        /// <summary>
        /// When this instance is frozen, this method is called internally a single time, after the
        /// ephemeris file has been frozen, so that derived classes can freeze objects they refer to
        /// that don't derive from <see cref="DefinitionalObject"/>.  The default implementation does nothing.
        /// </summary>
        /// <seealso cref="DefinitionalObject.EnumerateDependencies"/>
        /// <seealso cref="DefinitionalObject.FreezeAggregatedObjects"/>
        protected virtual void FreezeJplDEAggregatedObject()
        {
        }
        #endregion

        #endregion

        /// <summary>
        /// Gets the gravitational parameter for the specified central body.
        /// </summary>
        /// <param name="centralBody">
        /// The central body whose gravitational parameter is to be retrieved.
        /// </param>
        /// <returns>
        /// The value of the gravitational parameter, in the native units of the ephemeris file
        /// (astronomical units cubed per day squared).
        /// </returns>
        public double GetGravitationalParameterNative(JplDECentralBody centralBody)
        {
            // The file holds the Sun's value as "GMS" and only the combined Earth-Moon value as "GMB".
            // The Earth and Moon values are split from the combined value using the Earth-Moon mass ratio.
            if (centralBody == JplDECentralBody.Sun)
                return File.GetConstantValue("GMS");
            // Earth and Moon share the "GMB" path because the file holds only their combined
            // value.
            if (centralBody == JplDECentralBody.Moon || centralBody == JplDECentralBody.Earth)
            {
                double combinedGravitationalParameter = File.GetConstantValue("GMB");

                // With mass ratio R = M_earth / M_moon, GM_moon = GMB / (1 + R). For example, GMB
                // = 82 and R = 81 give a Moon value of 1.
                double moonGravitationalParameter = combinedGravitationalParameter / (1.0 + EarthMoonMassRatio);
                if (centralBody == JplDECentralBody.Moon)
                    return moonGravitationalParameter;
                // The Earth value is the Moon value times the ratio; in the example above that is
                // 81, and the two parts sum back to GMB.
                return moonGravitationalParameter * EarthMoonMassRatio;
            }

            // Other bodies use keys "GM1", "GM2" and so on, so enum value 0 maps to "GM1". This
            // relies on the enum order matching the file's key numbering.
            int centralBodyIndex = (int)centralBody + 1;
            return File.GetConstantValue("GM" + centralBodyIndex);
        }

        /// <summary>
        /// Gets the gravitational parameter for the specified central body.
        /// </summary>
        /// <param name="centralBody">
        /// The central body whose gravitational parameter is to be retrieved.
        /// </param>
        /// <returns>
        /// The converted value of the gravitational parameter, in units of meters cubed per second squared.
        /// </returns>
        public double GetGravitationalParameter(JplDECentralBody centralBody)
        {
            // The native units are AU^3/day^2. Multiplying by (km per AU)^3 gives km^3/day^2, 1e9
            // gives m^3/day^2, and dividing by 86400^2 = 7.46496e9 gives m^3/s^2.
            double kilometersPerAstronomicalUnitCubed =
                KilometersPerAstronomicalUnit * KilometersPerAstronomicalUnit * KilometersPerAstronomicalUnit;
            // 1e9 converts cubic kilometers to cubic meters; 7.46496e9 is the number of seconds per day, squared.
            return GetGravitationalParameterNative(centralBody) * kilometersPerAstronomicalUnitCubed * 1e9 / 7.46496e9;
        }

        /// <summary>
        /// Gets the specified JplDECenterOfMassPoint.
        /// </summary>
        /// <param name="centralBody">
        /// The central body enumeration from which to get the center of mass point.
        /// </param>
        /// <returns>
        /// The center of mass point for the given central body in this ephemeris file.
        /// </returns>
        public JplDECenterOfMassPoint GetCenterOfMassPoint(JplDECentralBody centralBody)
        {
            // A new point is made on every call; points for the same body are matched by
            // definition, not by reference.
            return new JplDECenterOfMassPoint(this, centralBody);
        }

        /// <summary>
        /// Gets a nutation evaluator based on this JPL-derived ephemeris data.
        /// </summary>
        /// <returns>The earth nutation model based on the JPL-derived ephemeris.</returns>
        public NutationModel GetEarthNutationModel()
        {
            return new JplNutation(this);
        }

        #region JplNutation class
        /// <summary>
        /// Wrapper class for the earth nutation model based on external JPL-derived values.
        /// </summary>
        private class JplNutation : NutationModel
        {
            private readonly JplDE m_de;

            public JplNutation(JplDE de)
            {
                // Only the ephemeris is held here; the file evaluator is made per evaluator group
                // in CreateEvaluator.
                m_de = de;
            }

            protected JplNutation(JplNutation existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_de = context.UpdateReference(existingInstance.m_de);
            }

            public override object Clone(CopyContext context)
            {
                return new JplNutation(this, context);
            }

            protected override void EnumerateDependenciesOfNutationModelDerivedObject(DependencyEnumerator enumerator)
            {
                enumerator.Enumerate(m_de);
            }

            protected override int ComputeCurrentDefinitionHashCodeForNutationModelDerivedObject()
            {
                // The fixed seed keeps this hash apart from other nutation models that also wrap
                // the same ephemeris.
                return HashCode.Combine(
                    906103486,
                    GetDefinitionHashCode(m_de));
            }

            public override MotionEvaluator<Nutation> GetEvaluator(EvaluatorGroup group)
            {
                if (group == null)
                    throw new ArgumentNullException("group");

                // The group may reuse an evaluator it has already made, so CreateEvaluator is
                // passed as a method rather than called directly.
                return group.CreateEvaluator(CreateEvaluator);
            }

            private MotionEvaluator<Nutation> CreateEvaluator(EvaluatorGroup group)
            {
                // The file supplies only the two nutation angles, which are read from indices 0
                // and 1 below; the third component is computed.
                JplDEFileEvaluator evaluator = m_de.File.GetEvaluator(JplDEDataIndex.Nutation, group);
                return new JplDENutationEvaluator(evaluator);
            }

            protected override bool CheckForSameDefinition(NutationModel other)
            {
                JplNutation otherAsJplDE = other as JplNutation;
                return (otherAsJplDE != null && AreSameDefinition(m_de, otherAsJplDE.m_de));
            }
        }

        /// <summary>
        /// Evaluator of the earth nutation based on external JPL-derived values.
        /// </summary>
        private sealed class JplDENutationEvaluator : MotionEvaluator<Nutation>
        {
            private JplDEFileEvaluator m_evaluator;

            /// <summary>
            /// The epoch is JD 2451545.0 in Terrestrial Time, the date from which t is counted in
            /// Julian centuries.
            /// </summary>
            private static readonly JulianDate s_fundamentalEpoch = new JulianDate(2451545, 0.0,
                TimeStandard.TerrestrialTime);
            /// <summary>
            /// These are polynomial coefficients in arcseconds, for powers t^0 through t^4 of
            /// centuries from the epoch. The first term is 125.04455501 degrees converted to
            /// arcseconds.
            /// </summary>
            private static readonly double[] s_omega = { Constants.ArcSecondsPerRadian/
                    Constants.DegreesPerRadian*125.04455501, -6962890.2665, 7.4722, 0.007702, -0.00005939 };

            public override bool IsThreadSafe
            {
                get { return m_evaluator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            public JplDENutationEvaluator(JplDEFileEvaluator evaluator)
            {
                m_evaluator = evaluator;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="JplDENutationEvaluator"/> class,
            /// copied from an existing instance of the <see cref="JplDENutationEvaluator"/>
            /// class.
            /// </summary>
            /// <param name="existingInstance">The existing instance from which to create a new instance.</param>
            /// <param name="context">The context during this copy operation, which tells
            /// us how to properly deal with references during the process.</param>
            public JplDENutationEvaluator(JplDENutationEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The reference is copied before UpdateEvaluatorReferences runs, because that
                // method reads m_evaluator and replaces it through the context.
                m_evaluator = existingInstance.m_evaluator;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            public override object Clone(CopyContext context)
            {
                return new JplDENutationEvaluator(this, context);
            }

            public override Nutation Evaluate(JulianDate date)
            {
                // The file values are used as they come; only the computed angle is scaled, from
                // arcseconds to radians.
                double[] rValues = m_evaluator.Evaluate(date);

                double t = ComputeT(date);
                // This is Horner form of c0 + c1*t + c2*t^2 + c3*t^3 + c4*t^4, evaluated in
                // arcseconds.
                double omega = s_omega[0] + t *
                    (s_omega[1] + t * (s_omega[2] + t * (s_omega[3] + t * s_omega[4])));
                omega *= Constants.RadiansPerArcSecond;

                return new Nutation(rValues[0], rValues[1], omega);
            }

            public override Motion<Nutation> Evaluate(JulianDate date, int order)
            {
                Motion<double[]> motion = m_evaluator.Evaluate(date, order);

                double t = ComputeT(date);
                double omega = s_omega[0] + t *
                    (s_omega[1] + t * (s_omega[2] + t * (s_omega[3] + t * s_omega[4])));
                omega *= Constants.RadiansPerArcSecond;

                // The computed angle is given up to the second derivative only, and never above
                // what the file evaluator returned, so the result may have a lower order than
                // requested.
                order = Math.Min(2, motion.Order);

                var result = new Nutation[order + 1];
                result[0] = new Nutation(motion[0][0], motion[0][1], omega);

                if (order > 0)
                {
                    // This is the first time derivative, in arcseconds per Julian century: c1 +
                    // 2*c2*t + 3*c3*t^2 + 4*c4*t^3. It and the per-day file rates alongside it
                    // are turned into rates per second.
                    double secondsPerCentury = TimeConstants.SecondsPerDay * TimeConstants.DaysPerJulianCentury;
                    omega = s_omega[1] + t * (2.0 * s_omega[2] + t * (3.0 * s_omega[3] + t * 4.0 * s_omega[4]));
                    result[1] = new Nutation(motion[1][0] / TimeConstants.SecondsPerDay, motion[1][1] / TimeConstants.SecondsPerDay,
                        omega * Constants.RadiansPerArcSecond / secondsPerCentury);

                    if (order > 1)
                    {
                        // This is the second time derivative: 2*c2 + 6*c3*t + 12*c4*t^2, in
                        // arcseconds per century squared; all are turned into per second squared.
                        omega = 2.0 * s_omega[2] + t * (6.0 * s_omega[3] + t * 12.0 * s_omega[4]);
                        result[2] = new Nutation(motion[2][0] / (TimeConstants.SecondsPerDay * TimeConstants.SecondsPerDay),
                            motion[2][1] / (TimeConstants.SecondsPerDay * TimeConstants.SecondsPerDay),
                            omega * Constants.RadiansPerArcSecond / (secondsPerCentury * secondsPerCentury));
                    }
                }

                return new Motion<Nutation>(result);
            }

            /// <summary>
            /// computes the number of julian centuries past the fundamental Julian date.
            /// </summary>
            private static double ComputeT(JulianDate date)
            {
                // For example, a date 36525 days after the epoch gives t = 1.
                return date.Subtract(s_fundamentalEpoch).TotalDays / TimeConstants.DaysPerJulianCentury;
            }

            #region MotionEvaluator<> Overrides

            /// <summary>
            /// Releases unmanaged resources and performs other cleanup operations before the
            /// evaluator is reclaimed by garbage collection.
            /// </summary>
            /// <param name="disposing">
            /// <see langword="true"/> to release both managed and unmanaged resources;
            /// <see langword="false"/> to release only unmanaged resources.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // This evaluator owns the file evaluator it wraps, so disposing it disposes
                    // that evaluator too.
                    m_evaluator.Dispose();
                }
            }

            #region Availability methods

            /// <summary>
            /// Determines whether the evaluator is available at the given date and time.
            /// </summary>
            /// <param name="date">Julian date to test availability.</param>
            /// <returns>
            /// true if the evaluator is available for evaluation at julianDate; otherwise, false.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }

            /// <summary>
            /// Returns a list of availability intervals for the evaluator.
            /// </summary>
            /// <param name="consideredIntervals">Intervals to use to determine restrictions on availability.</param>
            /// <returns>
            /// A collection of ranges describing when this evaluator is defined.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection
                consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }
            #endregion
            #endregion
        }
        #endregion

        #region JplLibrationModel class
        /// <summary>
        /// Wrapper class for the Libration model based on external JPL-derived values.
        /// </summary>
        internal class JplLibrationModel : LibrationModel
        {
            /// <summary>
            /// This model holds the file directly rather than the ephemeris object, so its hash and
            /// sameness check depend only on the file.
            /// </summary>
            private readonly JplDEFile m_jpl;

            public JplLibrationModel(JplDEFile jpl)
            {
                m_jpl = jpl;
            }

            protected JplLibrationModel(JplLibrationModel existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_jpl = context.UpdateReference(existingInstance.m_jpl);
            }

            public override object Clone(CopyContext context)
            {
                return new JplLibrationModel(this, context);
            }

            protected override void EnumerateDependenciesOfLibrationModelDerivedObject(DependencyEnumerator enumerator)
            {
                enumerator.Enumerate(m_jpl);
            }

            protected override int ComputeCurrentDefinitionHashCodeForLibrationModelDerivedObject()
            {
                // The fixed seed keeps this hash apart from other libration models that wrap the
                // same file.
                return HashCode.Combine(
                    1703376913,
                    GetDefinitionHashCode(m_jpl));
            }

            public override MotionEvaluator<EulerSequence> GetEvaluator(EvaluatorGroup group)
            {
                if (group == null)
                    throw new ArgumentNullException("group");

                return group.CreateEvaluator(CreateEvaluator);
            }

            private MotionEvaluator<EulerSequence> CreateEvaluator(EvaluatorGroup group)
            {
                JplDEFileEvaluator evaluator = m_jpl.GetEvaluator(JplDEDataIndex.Libration, group);
                return new JplDELibrationEvaluator(evaluator);
            }

            protected override bool CheckForSameDefinition(LibrationModel other)
            {
                JplLibrationModel otherAsJplDE = other as JplLibrationModel;
                return (otherAsJplDE != null && AreSameDefinition(m_jpl, otherAsJplDE.m_jpl));
            }
        }

        /// <summary>
        /// Wrapper class for the evaluator of the Libration evaluator based on external JPL-derived values.
        /// </summary>
        internal sealed class JplDELibrationEvaluator : MotionEvaluator<EulerSequence>
        {
            private JplDEFileEvaluator m_evaluator;

            public override bool IsThreadSafe
            {
                get { return m_evaluator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            public JplDELibrationEvaluator(JplDEFileEvaluator evaluator)
            {
                m_evaluator = evaluator;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="JplDELibrationEvaluator"/> class,
            /// copied from an existing instance of the <see cref="JplDELibrationEvaluator"/>
            /// class.
            /// </summary>
            /// <param name="existingInstance">The existing instance from which to create a new instance.</param>
            /// <param name="context">The context during this copy operation, which tells
            /// us how to properly deal with references during the process.</param>
            public JplDELibrationEvaluator(JplDELibrationEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            public override EulerSequence Evaluate(JulianDate date)
            {
                double[] rValues = m_evaluator.Evaluate(date);
                // The three file values are used as the angles of a Z-X-Z Euler sequence, in that
                // order.
                return new EulerSequence(rValues[0], rValues[1], rValues[2], EulerSequenceIndicator.ZXZ);
            }

            public override Motion<EulerSequence> Evaluate(JulianDate date, int order)
            {
                Motion<double[]> motion = m_evaluator.Evaluate(date, order);
                // The result has the order the file evaluator returned, which may be lower than
                // the one requested.
                var result = new EulerSequence[motion.Order + 1];
                result[0] = new EulerSequence(motion[0][0], motion[0][1], motion[0][2], EulerSequenceIndicator.ZXZ);

                for (int i = 1; i <= motion.Order; ++i)
                {
                    // Derivative order i is per day^i, so it is divided by seconds per day i times
                    // to make it per second^i.
                    double secondsPerDayToOrder = Math.Pow(TimeConstants.SecondsPerDay, i);
                    result[i] = new EulerSequence( motion[i][0] / secondsPerDayToOrder,
                                                    motion[i][1] / secondsPerDayToOrder,
                                                    motion[i][2] / secondsPerDayToOrder,
                                                    EulerSequenceIndicator.ZXZ);
                }

                return new Motion<EulerSequence>(result);
            }

            public override object Clone(CopyContext context)
            {
                return new JplDELibrationEvaluator(this, context);
            }

            #region MotionEvaluator<> Overrides

            /// <summary>
            /// Releases unmanaged resources and performs other cleanup operations before the
            /// evaluator is reclaimed by garbage collection.
            /// </summary>
            /// <param name="disposing">
            /// <see langword="true"/> to release both managed and unmanaged resources;
            /// <see langword="false"/> to release only unmanaged resources.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_evaluator.Dispose();
                }
            }

            #region Availability methods

            /// <summary>
            /// Determines whether the evaluator is available at the given date and time.
            /// </summary>
            /// <param name="date">Julian date to test availability.</param>
            /// <returns>
            /// true if the evaluator is available for evaluation at julianDate; otherwise, false.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }

            /// <summary>
            /// Returns a list of availability intervals for the evaluator.
            /// </summary>
            /// <param name="consideredIntervals">Intervals to use to determine restrictions on availability.</param>
            /// <returns>
            /// A collection of ranges describing when this evaluator is defined.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection
                consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }
            #endregion
            #endregion
        }
        #endregion

        /// <summary>
        /// Sets the center of mass points of the Sun, Earth and Moon in the given facet to
        /// points computed from this ephemeris.
        /// </summary>
        /// <param name="centralBodies">The facet whose central bodies are updated.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="centralBodies"/> is <see langword="null"/>.</exception>
        public void UseForCentralBodyPositions(CentralBodiesFacet centralBodies)
        {
            if (centralBodies == null)
                throw new ArgumentNullException("centralBodies");

            // Each body's origins are synchronized right after its point is replaced, so the
            // body's frames follow the new center of mass.
            centralBodies.Sun.CenterOfMassPoint = new JplDECenterOfMassPoint(this, JplDECentralBody.Sun);
            centralBodies.Sun.SynchronizeOrigins();
            centralBodies.Earth.CenterOfMassPoint = new JplDECenterOfMassPoint(this, JplDECentralBody.Earth);
            centralBodies.Earth.SynchronizeOrigins();
            centralBodies.Moon.CenterOfMassPoint = new JplDECenterOfMassPoint(this, JplDECentralBody.Moon);
            centralBodies.Moon.SynchronizeOrigins();
        }
    }
}
