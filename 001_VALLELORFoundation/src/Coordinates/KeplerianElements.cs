using System;
using System.Globalization;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Coordinates
{
	/// <summary>
	/// Represents 6 quantities that uniquely define an orbit on a conic section: the semimajor axis, the eccentricity,
	/// the inclination, the right ascension of ascending node, the argument of periapsis, and
	/// the true anomaly. The data in an instance of <see cref="KeplerianElements"/>
	/// is calculated on construction and is then immutable even after changing the source data.
	/// </summary>
	/// <remarks>
	/// <para>
	/// With the exception of the singular cases where the eccentricity of the orbit is zero or
	/// one, and the inclination is either zero or PI, the six orbital parameters are each defined according
	/// to the standard formulas of orbital mechanics.
	/// </para>
	/// <para>
	/// In short, the formulas applied here are:
	/// </para>
	/// <code>
	/// <i>
	/// a = 1/(2/r - v*v/gravitationalParameter)<br/>
	/// e = sqrt(1-h*h/(a*gravitationalParameter))<br/>
	/// i = acos(hz/h)<br/>
	/// argOfP = asin(hz/(h*sin(i)) - atan2(r*v/h,rv-h*h/gravParam)  //or atan2 if e=0<br/>
	/// raOfAscNode = atan2(hx, -hy)<br/>
	/// trueAnomaly = atan2(rv/h, h*h/(r*gravParam)-1)  //or u-atan2(py/OrbRad(r,h),px/OrbRad(r,h)) if e=0<br/>
	/// </i>
	/// </code>
	/// <para>
	/// with h, the angular momentum, equal to cross(r,v), and hz as the angular momentum in the z-direction (i.e., the third element of the angular momentum vector).
	/// When the eccentricity is 0, argument of periapsis is set to 0.0 and the true anomaly is altered to equal the argument of latitude (u).
	/// If inclination is equal to 0 or pi along with the eccentricity, the right ascension of ascending node is set to zero and the true anomaly is altered to the
	/// true longitude of periapsis (capPi).
	/// </para>
	/// </remarks>
	public sealed class KeplerianElements : ICloneWithContext
	{
		#region Properties

		/// <summary>
		/// Gets the semimajor axis, a, of the orbit. The semimajor axis is
		/// positive for elliptical orbits and is negative for hyperbolic
		/// orbits.  Parabolic orbits have an infinite semimajor axis.
		/// This property readonly.
		/// </summary>
		public double SemimajorAxis
		{
			get { return m_semimajorAxis; }
		}

		/// <summary>
		/// Gets the eccentricity, e, of the orbit. The eccentricity is
		/// always non-negative.  Eccentricity value of zero is interpreted
		/// as circular orbit.  Eccentricity <see cref="Double.NaN"/> is
		/// interpreted as a parabola.
		/// This property readonly.
		/// </summary>
		public double Eccentricity
		{
			get { return m_eccentricity; }
		}

		/// <summary>
		/// Gets the inclination, i, of the orbit in radians, between
		/// zero and PI, inclusive.
		/// This property readonly.
		/// </summary>
		public double Inclination
		{
			get { return m_inclination; }
		}

		/// <summary>
		/// Gets the argument of periapsis, &omega;, in radians.
		/// This value is between zero and 2.0*PI.
		/// This property readonly.
		/// </summary>
		public double ArgumentOfPeriapsis
		{
			get { return m_argumentOfPeriapsis; }
		}

		/// <summary>
		/// Gets the right ascension of ascending node, &Omega;, in radians.
		/// This value is between zero and 2.0*PI.
		/// This property readonly.
		/// </summary>
		public double RightAscensionOfAscendingNode
		{
			get { return m_rightAscensionOfAscendingNode; }
		}

		/// <summary>
		/// Gets the true anomaly, v, of the satellite in radians.  This
		/// is the angle between the periapsis and the satellite as
		/// measured from the origin in the plane of the orbit.
		/// This value is between zero and 2.0*PI.
		/// This property readonly.
		/// </summary>
		public double TrueAnomaly
		{
			get { return m_trueAnomaly; }
		}

		/// <summary>
		/// Gets the gravitational parameter of the central body on which
		/// this orbit is based, &mu;, in units of meters cubed per second squared.
		/// This property readonly.
		/// </summary>
		public double GravitationalParameter
		{
			get { return m_gravitationalParameter; }
		}

		/// <summary>
		/// Gets the type of the orbit: circular, elliptical, hyperbolic or parabolic.
		/// Circular and parabolic are determined by the eccentricity tolerance in the constructor.
		/// A circular orbit (with near zero eccentricity) is still treated as elliptical.
		/// </summary>
		public OrbitType OrbitType
		{
			get { return m_type; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Creates an instance from orbit parameters.
		/// </summary>
		/// <param name="position">The position in a Cartesian frame.</param>
		/// <param name="velocity">The velocity in the same Cartesian frame as <paramref name="position"/>.</param>
		/// <param name="gravitationalParameter">The gravitational parameter, in meters cubed per seconds squared, of the
		/// central mass about which the orbit exists.</param>
		public KeplerianElements(Cartesian position, Cartesian velocity, double gravitationalParameter)
			: this(new ModifiedKeplerianElements(position, velocity, gravitationalParameter))
		{
		}

		/// <summary>
		/// Creates an instance from orbit parameters.
		/// </summary>
		/// <param name="motion">The motion in a Cartesian frame.</param>
		/// <param name="gravitationalParameter">The gravitational parameter, in meters cubed per seconds squared, of the
		/// central mass about which the orbit exists.</param>
		public KeplerianElements(Motion<Cartesian> motion, double gravitationalParameter)
			: this(motion.Value, motion.FirstDerivative, gravitationalParameter)
		{
		}

		/// <summary>
		/// Creates an instance from typed Delaunay elements.
		/// </summary>
		/// <param name="elements">The modified Kepler elements from which to initialize these conventional Kepler elements.</param>
		public KeplerianElements(DelaunayElements elements)
			: this(new ModifiedKeplerianElements(elements))
		{
		}

		/// <summary>
		/// Creates an instance from typed Equinoctial elements.
		/// </summary>
		/// <param name="elements">The modified Kepler elements from which to initialize these conventional Kepler elements.</param>
		public KeplerianElements(EquinoctialElements elements)
			: this(new ModifiedKeplerianElements(elements))
		{
		}

		/// <summary>
		/// Creates an instance from an explicit set of orbital elements.
		/// </summary>
		/// <param name="semimajorAxis">The semimajor axis, a, of the orbit. The semimajor axis must be
		/// positive and finite.</param>
		/// <param name="eccentricity">The eccentricity, e, of the orbit, from 0, inclusive, to 1, exclusive.</param>
		/// <param name="inclination">The inclination, i, of the orbit in radians, between
		/// zero and PI, inclusive.</param>
		/// <param name="argumentOfPeriapsis">The argument of periapsis, &omega;, in radians. This value is typically between zero and 2.0*PI.</param>
		/// <param name="rightAscensionOfAscendingNode">The right ascension of ascending node, &Omega;, in radians.
		/// This value is typically between zero and 2.0*PI.</param>
		/// <param name="trueAnomaly">The true anomaly of the orbit, in radians.
		/// This value is typically between zero and 2.0*PI.</param>
		/// <param name="gravitationalParameter">The gravitational parameter, &mu;, in meters cubed per seconds squared, of the
		/// central mass about which the orbit exists.</param>
		public KeplerianElements(double semimajorAxis, double eccentricity, double inclination, double argumentOfPeriapsis, double rightAscensionOfAscendingNode, double trueAnomaly, double gravitationalParameter)
		{
			if (eccentricity < 0.0 || eccentricity >= 1.0)
			{
				throw new ArgumentOutOfRangeException("eccentricity", CoreLocalization.EccentricityOutsideOfRange);
			}
			// A positive axis is required, so the negative axes of hyperbolic orbits never reach
			// the fields through this constructor.
			if (semimajorAxis <= 0.0)
			{
				throw new ArgumentOutOfRangeException("semimajorAxis", PropertyInvalidException.PropertyMustBePositive);
			}
			if (Double.IsInfinity(semimajorAxis))
			{
				throw new ArgumentOutOfRangeException("semimajorAxis", CoreLocalization.KeplerNotMeantForParabolicOrHyperbolic);
			}
			if (inclination < 0.0 || inclination > Math.PI)
			{
				throw new ArgumentOutOfRangeException("inclination", CoreLocalization.InclinationOutOfRange);
			}
			// A positive axis below 1.0E-8 m passes the checks above but is rejected here.
			// TimePastPeriapsisToMeanAnomaly uses the same floor, so an axis accepted here never
			// fails there.
			if (Math.Abs(semimajorAxis) < 1.0E-8)
			{
				throw new ArgumentOutOfRangeException(CoreLocalization.SemimajorAxisIsTooSmall);
			}

			// The angles and gravitational parameter are stored exactly as passed. Only the
			// inclination is range-checked, and nothing is wrapped into [0, 2PI).
			m_semimajorAxis = semimajorAxis;
			m_eccentricity = eccentricity;
			m_inclination = inclination;
			m_argumentOfPeriapsis = argumentOfPeriapsis;
			m_rightAscensionOfAscendingNode = rightAscensionOfAscendingNode;
			m_trueAnomaly = trueAnomaly;
			m_gravitationalParameter = gravitationalParameter;
			// A tolerance of zero gives the circular and parabolic bands described on the
			// tolerance constructors no width, so the type follows the given eccentricity alone.
			m_type = ModifiedKeplerianElements.ChooseOrbit(m_eccentricity, 0.0);
		}

		/// <summary>
		/// Creates an instance from orbit parameters.
		/// </summary>
		/// <param name="position">The position in a Cartesian frame.</param>
		/// <param name="velocity">The velocity in the same Cartesian frame as <paramref name="position"/>.</param>
		/// <param name="gravitationalParameter">The gravitational parameter, in meters cubed per seconds squared, of the
		/// central mass about which the orbit exists.</param>
		/// <param name="eccentricityTolerance">The tolerance to which to compare eccentricity to determine the orbit's type.
		/// This tolerance should be a small positive value or zero. Circular orbits will have zero eccentricity.
		/// Parabolic orbits will have eccentricity 1.0
		/// 
		/// The <see cref="OrbitType"/> is selected as follows:
		/// 
		/// eccentricity &lt; tolerance : <see cref="OrbitType.Circular"/>
		/// tolerance &le; eccentricity &lt; 1.0 - tolerance : <see cref="OrbitType.Elliptical"/>
		/// 1.0 - tolerance &le; eccentricity &le; 1.0 + tolerance : <see cref="OrbitType.Parabolic"/>
		/// eccentricity &gt; 1.0 + tolerance : <see cref="OrbitType.Hyperbolic"/>
		/// </param>
		/// <param name="inclinationTolerance">The tolerance to which to compare inclination to determine if it should be special cased.
		/// This tolerance should be a small positive value or zero. Specialized orbits with inclination equal to zero or pi
		/// (all vectors in the same plane) will wrap argument or periapsis around <see cref="TrueAnomaly"/> and update <see cref="RightAscensionOfAscendingNode"/>
		/// to make the reference axis clear.
		/// </param>
		public KeplerianElements(Cartesian position, Cartesian velocity, double gravitationalParameter, double eccentricityTolerance, double inclinationTolerance)
			: this(new ModifiedKeplerianElements(position, velocity, gravitationalParameter, eccentricityTolerance, inclinationTolerance))
		{
		}

		/// <summary>
		/// Creates an instance from orbit parameters.
		/// </summary>
		/// <param name="motion">The motion in a Cartesian frame.</param>
		/// <param name="gravitationalParameter">The gravitational parameter, in meters cubed per seconds squared, of the
		/// central mass about which the orbit exists.</param>
		/// <param name="eccentricityTolerance">The tolerance to which to compare eccentricity to determine the orbit's type.
		/// This tolerance should be a small positive value or zero. Circular orbits will have zero eccentricity.
		/// Parabolic orbits will have eccentricity 1.0
		/// 
		/// The <see cref="OrbitType"/> is selected as follows:
		/// 
		/// eccentricity &lt; tolerance : <see cref="OrbitType.Circular"/>
		/// tolerance &le; eccentricity &lt; 1.0 - tolerance : <see cref="OrbitType.Elliptical"/>
		/// 1.0 - tolerance &le; eccentricity &le; 1.0 + tolerance : <see cref="OrbitType.Parabolic"/>
		/// eccentricity &gt; 1.0 + tolerance : <see cref="OrbitType.Hyperbolic"/>
		/// </param>
		/// <param name="inclinationTolerance">The tolerance to which to compare inclination to determine if it should be special cased.
		/// This tolerance should be a small positive value or zero. Specialized orbits with inclination equal to zero or pi
		/// (all vectors in the same plane) will wrap argument or periapsis around <see cref="TrueAnomaly"/> and update <see cref="RightAscensionOfAscendingNode"/>
		/// to make the reference axis clear.
		/// </param>
		public KeplerianElements(Motion<Cartesian> motion, double gravitationalParameter, double eccentricityTolerance, double inclinationTolerance)
			: this(motion.Value, motion.FirstDerivative, gravitationalParameter, eccentricityTolerance, inclinationTolerance)
		{
		}

		/// <summary>
		/// Creates an instance from typed modified Kepler elements.
		/// </summary>
		/// <param name="modifiedKepler">The modified Kepler elements from which to initialize these conventional Kepler elements.</param>
		public KeplerianElements(ModifiedKeplerianElements modifiedKepler)
		{
			// This is checked before any member access, so a null argument reports its own name
			// instead of failing on the first property read.
			if (modifiedKepler == null)
			{
				throw new ArgumentNullException("modifiedKepler");
			}

			// Only circular and elliptical sources have a positive inverse semimajor axis. The
			// reciprocal below turns it into the positive axis the other members rely on.
			if (modifiedKepler.OrbitType != OrbitType.Circular && modifiedKepler.OrbitType != OrbitType.Elliptical)
			{
				throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, CoreLocalization.WrongOrbitType, OrbitType.Elliptical + " | " + OrbitType.Circular, modifiedKepler.OrbitType));
			}

			// The modified elements hold 1/a. For example, an inverse axis of 1.0E-7 per meter
			// gives a = 10,000,000 m.
			m_semimajorAxis = 1.0 / modifiedKepler.InverseSemimajorAxis;
			// The source derives eccentricity on demand rather than reading a field, so it is
			// evaluated once here and then kept.
			m_eccentricity = modifiedKepler.ComputeEccentricity();
			m_inclination = modifiedKepler.Inclination;
			m_argumentOfPeriapsis = modifiedKepler.ArgumentOfPeriapsis;
			m_rightAscensionOfAscendingNode = modifiedKepler.RightAscensionOfAscendingNode;
			m_trueAnomaly = modifiedKepler.TrueAnomaly;
			m_gravitationalParameter = modifiedKepler.GravitationalParameter;
			// The type is copied rather than recomputed, so any eccentricity tolerance used to
			// build the source still decides between circular and elliptical.
			m_type = modifiedKepler.OrbitType;
		}

		/// <summary>
		/// Creates an instance from typed delaunay elements.
		/// </summary>
		/// <param name="elements">The modified Kepler elements from which to initialize these conventional Kepler elements.</param>
		/// <param name="eccentricityTolerance">The tolerance to which to compare eccentricity to determine the orbit's type.
		/// This tolerance should be a small positive value or zero. Circular orbits will have zero eccentricity.
		/// Parabolic orbits will have eccentricity 1.0
		/// 
		/// The <see cref="OrbitType"/> is selected as follows:
		/// 
		/// eccentricity &lt; tolerance : <see cref="OrbitType.Circular"/>
		/// tolerance &le; eccentricity &lt; 1.0 - tolerance : <see cref="OrbitType.Elliptical"/>
		/// 1.0 - tolerance &le; eccentricity &le; 1.0 + tolerance : <see cref="OrbitType.Parabolic"/>
		/// eccentricity &gt; 1.0 + tolerance : <see cref="OrbitType.Hyperbolic"/>
		/// </param>
		/// <param name="inclinationTolerance">The tolerance to which to compare inclination to determine if it should be special cased.
		/// This tolerance should be a small positive value or zero. Specialized orbits with inclination equal to zero or pi
		/// (all vectors in the same plane) will wrap argument or periapsis around <see cref="TrueAnomaly"/> and update <see cref="RightAscensionOfAscendingNode"/>
		/// to make the reference axis clear.
		/// </param>
		public KeplerianElements(DelaunayElements elements, double eccentricityTolerance, double inclinationTolerance)
			: this(new ModifiedKeplerianElements(elements, eccentricityTolerance, inclinationTolerance))
		{
		}

		/// <summary>
		/// Creates an instance from typed equinoctial elements.
		/// </summary>
		/// <param name="elements">The modified Kepler elements from which to initialize these conventional Kepler elements.</param>
		/// <param name="eccentricityTolerance">The tolerance to which to compare eccentricity to determine the orbit's type.
		/// This tolerance should be a small positive value or zero. Circular orbits will have zero eccentricity.
		/// Parabolic orbits will have eccentricity 1.0
		/// 
		/// The <see cref="OrbitType"/> is selected as follows:
		/// 
		/// eccentricity &lt; tolerance : <see cref="OrbitType.Circular"/>
		/// tolerance &le; eccentricity &lt; 1.0 - tolerance : <see cref="OrbitType.Elliptical"/>
		/// 1.0 - tolerance &le; eccentricity &le; 1.0 + tolerance : <see cref="OrbitType.Parabolic"/>
		/// eccentricity &gt; 1.0 + tolerance : <see cref="OrbitType.Hyperbolic"/>
		/// </param>
		/// <param name="inclinationTolerance">The tolerance to which to compare inclination to determine if it should be special cased.
		/// This tolerance should be a small positive value or zero. Specialized orbits with inclination equal to zero or pi
		/// (all vectors in the same plane) will wrap argument or periapsis around <see cref="TrueAnomaly"/> and update <see cref="RightAscensionOfAscendingNode"/>
		/// to make the reference axis clear.
		/// </param>
		public KeplerianElements(EquinoctialElements elements, double eccentricityTolerance, double inclinationTolerance)
			: this(new ModifiedKeplerianElements(elements, eccentricityTolerance, inclinationTolerance))
		{
		}

		#endregion

		#region Clone

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="existingInstance">The existing instance.</param>
		/// <param name="context">Context that encapsulates the current copy operation.</param>
		private KeplerianElements(KeplerianElements existingInstance, CopyContext context)
		{
			// Every field is a double or an enum, so this field-by-field copy is complete and
			// needs nothing from the context.
			m_semimajorAxis = existingInstance.m_semimajorAxis;
			m_eccentricity = existingInstance.m_eccentricity;
			m_inclination = existingInstance.m_inclination;
			m_trueAnomaly = existingInstance.m_trueAnomaly;
			m_gravitationalParameter = existingInstance.m_gravitationalParameter;
			m_argumentOfPeriapsis = existingInstance.m_argumentOfPeriapsis;
			m_rightAscensionOfAscendingNode = existingInstance.m_rightAscensionOfAscendingNode;
			m_type = existingInstance.m_type;
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>A copy of this instance.</returns>
		public object Clone(CopyContext context)
		{
			return new KeplerianElements(this, context);
		}

		#endregion

		#region Methods

		#region Conversion

		/// <summary>
		/// Computes the Cartesian motion described by these orbital elements.
		/// </summary>
		/// <returns>The position and velocity corresponding to these elements.</returns>
		public Motion<Cartesian> ToCartesian()
		{
			// Nothing is cached. Each call rebuilds the modified elements from this instance and
			// converts them again.
			return new ModifiedKeplerianElements(this).ToCartesian();
		}

		#endregion

		#region Utility

		/// <summary>
		/// Calculates the eccentricity of an orbit.
		/// </summary>
		/// <param name="radiusPeriapsis">
		/// The half-length of the orbit's focal chord, or the radius at periapsis.
		/// </param>
		/// <param name="semimajorAxis">
		/// The semimajor axis.
		/// </param>
		/// <returns>
		/// The eccentricity of the orbit.
		/// </returns>
		public static double ComputeEccentricity(double radiusPeriapsis, double semimajorAxis)
		{
			// This is the inverse of ComputeRadiusOfPeriapsis. For example, rp = 7,000 km and a =
			// 10,000 km give e = 1 - 0.7 = 0.3. No argument is checked, and a zero axis yields an
			// infinite or NaN result.
			return 1.0 - radiusPeriapsis / semimajorAxis;
		}

		/// <summary>
		/// Calculates the radius of an orbit at the periapsis.  If the orbit is elliptical, the
		/// radius of periapsis is the same as the half-length of the orbit's focal chord.
		/// </summary>
		/// <param name="semimajorAxis">
		/// The semimajor axis.
		/// </param>
		/// <param name="eccentricity">
		/// The eccentricity.
		/// </param>
		/// <returns>
		/// The radius of the orbit at periapsis.
		/// </returns>
		public static double ComputeRadiusOfPeriapsis(double semimajorAxis, double eccentricity)
		{
			// Example: a = 10,000 km and e = 0.3 give rp = 7,000 km. With e = 0 the result is a
			// itself.
			return semimajorAxis * (1.0 - eccentricity);
		}

		/// <summary>
		/// Calculates the radius of an orbit at the apoapsis.
		/// </summary>
		/// <param name="semimajorAxis">
		/// The semimajor axis.
		/// </param>
		/// <param name="eccentricity">
		/// The eccentricity.
		/// </param>
		/// <returns>
		/// The radius of the orbit at apoapsis.
		/// </returns>
		public static double ComputeRadiusOfApoapsis(double semimajorAxis, double eccentricity)
		{
			// Example: a = 10,000 km and e = 0.3 give ra = 13,000 km, so ra + rp = 2a.
			return semimajorAxis * (1.0 + eccentricity);
		}

		#endregion

		#region Time-of-Flights

		/// <summary>
		/// Calculates time-of-flight between two true anomalies in the orbit.
		/// </summary>
		/// <param name="initialTrueAnomaly">
		/// The initial true anomaly, in radians.
		/// </param>
		/// <param name="finalTrueAnomaly">
		/// The final true anomaly, in radians.
		/// </param>
		/// <param name="semimajorAxis">
		/// The semimajor axis, in meters.  For hyperbolics, this value is negative.
		/// </param>
		/// <param name="eccentricity">
		/// The eccentricity.
		/// </param>
		/// <param name="gravitationalParameter">
		/// The gravitational parameter, &micro;, of the central mass, in meters cubed per seconds squared.
		/// </param>
		/// <returns>
		/// The time it takes the assumed partical to reach the final true anomaly given
		/// it is starting at the initial true anomaly.  This value is non-negative unless
		/// <paramref name="finalTrueAnomaly"/> is less than <paramref name="initialTrueAnomaly"/>.
		/// </returns>
		//
		// The time is calculated by finding the time past periapsis (using Kepler's Equation) for the initial anomaly,
		// and again at the final anomaly, and subtracting the former from the latter.
		//
		// Why does this calculate T(final) - T(initial)? The inputs of initial and final mean that it should make
		// sense to do final - initial, but inside this code, the variable time_* is determined as a time past the periapsis.
		// Thus, the ordering is to find the time past periapsis for both anomalies and then TOF = T(final) - T(initial).
		public static double ComputeTimeOfFlight(double initialTrueAnomaly, double finalTrueAnomaly, double semimajorAxis, double eccentricity, double gravitationalParameter)
		{
			// Only positive axes pass this check. Eccentricities of 1 or more pass the check below
			// but are rejected inside ComputeTimePastPeriapsis.
			if (semimajorAxis <= 0.0)
			{
				throw new ArgumentOutOfRangeException("semimajorAxis");
			}
			if (eccentricity < 0)
			{
				throw new ArgumentOutOfRangeException("eccentricity", CoreLocalization.EccentricityOutsideOfRange);
			}

			// Both times are measured from the same periapsis and keep the winding number of their
			// anomalies, so the difference is not reduced modulo the period.
			double timePastPeriInitial = ComputeTimePastPeriapsis(initialTrueAnomaly, semimajorAxis, eccentricity, gravitationalParameter);
			double timePastPeriFinal = ComputeTimePastPeriapsis(finalTrueAnomaly, semimajorAxis, eccentricity, gravitationalParameter);

			// Example: an initial anomaly of 0 and a final anomaly of 2PI give exactly one period.
			// Swapping them gives minus one period.
			return timePastPeriFinal - timePastPeriInitial;
		}

		/// <summary>
		/// Calculates time past the periapsis from the true anomaly.
		/// </summary>
		/// <param name="trueAnomaly">
		/// The true anomaly.
		/// </param>
		/// <param name="semimajorAxis">
		/// The semimajor axis.
		/// </param>
		/// <param name="eccentricity">
		/// The eccentricity.
		/// </param>
		/// <param name="gravitationalParameter">
		/// The gravitational parameter, &micro;, of the central mass, in meters cubed per seconds squared.
		/// </param>
		/// <returns>
		/// The time past the periapsis.
		/// </returns>
		public static double ComputeTimePastPeriapsis(double trueAnomaly, double semimajorAxis, double eccentricity, double gravitationalParameter)
		{
			if (eccentricity < 0.0 || eccentricity >= 1.0)
			{
				throw new ArgumentOutOfRangeException("eccentricity", CoreLocalization.EccentricityOutsideOfRange);
			}

			// Zero eccentricity is handled inside TrueAnomalyToMeanAnomaly, where the mean and
			// true anomalies coincide.
			double meanAnomaly = TrueAnomalyToMeanAnomaly(trueAnomaly, eccentricity);
			return ComputeTimePastPeriapsis(meanAnomaly, semimajorAxis, gravitationalParameter);
		}

		/// <summary>
		/// Calculates the time past the periapsis from the mean anomaly.
		/// </summary>
		/// <param name="meanAnomaly">
		/// The mean anomaly.
		/// </param>
		/// <param name="semimajorAxis">
		/// The semimajor axis.
		/// </param>
		/// <param name="gravitationalParameter">
		/// The gravitational parameter, &micro;, of the central mass, in meters cubed per seconds squared.
		/// </param>
		/// <returns>
		/// The time past the periapsis.
		/// </returns>
		public static double ComputeTimePastPeriapsis(double meanAnomaly, double semimajorAxis, double gravitationalParameter)
		{
			// t = M * sqrt(a^3/mu). For a = 7,000,000 m and mu = 3.986E14 m^3/s^2 the root is
			// about 927.6 s, so M = PI/2 gives about 1457 s. A negative axis gives NaN.
			return meanAnomaly * Math.Sqrt(semimajorAxis * semimajorAxis * semimajorAxis / gravitationalParameter);
		}

		/// <summary>
		/// Calculates the true anomaly from the time past periapsis.
		/// </summary>
		/// <param name="timePastPeriapsis">
		/// The time past periapsis.
		/// </param>
		/// <param name="semimajorAxis">
		/// The semimajor axis.
		/// </param>
		/// <param name="eccentricity">
		/// The eccentricity.
		/// </param>
		/// <param name="gravitationalParameter">
		/// The gravitational parameter, &micro;, of the central mass, in meters cubed per seconds squared.
		/// </param>
		/// <returns>
		/// The true anomaly.
		/// </returns>
		public static double TimePastPeriapsisToTrueAnomaly(double timePastPeriapsis, double semimajorAxis, double eccentricity, double gravitationalParameter)
		{
			if (eccentricity < 0.0 || eccentricity >= 1.0)
			{
				throw new ArgumentOutOfRangeException("eccentricity", CoreLocalization.EccentricityOutsideOfRange);
			}

			// The time becomes a mean anomaly first because only the mean anomaly grows linearly
			// with time. The eccentric and true anomalies follow from it.
			double meanAnomaly = TimePastPeriapsisToMeanAnomaly(timePastPeriapsis, semimajorAxis, gravitationalParameter);
			return MeanAnomalyToTrueAnomaly(meanAnomaly, eccentricity);
		}

		/// <summary>
		/// Calculates the mean anomaly from the time past periapsis.
		/// </summary>
		/// <param name="timePastPeriapsis">
		/// The time past periapsis.
		/// </param>
		/// <param name="semimajorAxis">
		/// The semimajor axis.
		/// </param>
		/// <param name="gravitationalParameter">
		/// The gravitational parameter, &micro;, of the central mass, in meters cubed per seconds squared.
		/// </param>
		/// <returns>
		/// The mean anomaly.
		/// </returns>
		public static double TimePastPeriapsisToMeanAnomaly(double timePastPeriapsis, double semimajorAxis, double gravitationalParameter)
		{
			// The floor also rules out zero and negative axes, which would divide by zero or take
			// the root of a negative number below.
			if (semimajorAxis < 1.0E-8)
			{
				throw new ArgumentOutOfRangeException("semimajorAxis", CoreLocalization.SemimajorAxisIsTooSmall);
			}

			// This is the inverse of ComputeTimePastPeriapsis: M = t * sqrt(mu/a^3). On the
			// 7,000,000 m orbit above, 1457 s gives about PI/2.
			return timePastPeriapsis * Math.Sqrt(gravitationalParameter / semimajorAxis / semimajorAxis / semimajorAxis);
		}

		/// <summary>
		/// Calculates the eccentric anomaly from time past the periapsis,
		/// by calculating the mean anomaly and the eccentric anomaly.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">
		/// This function only works for eccentric orbits. Therefore, <paramref name="eccentricity"/>
		/// must not be zero or one.
		/// </exception>
		/// <param name="timePastPeriapsis">
		/// The time past periapsis, in seconds.
		/// </param>
		/// <param name="semimajorAxis">
		/// The semimajor axis, in meters.
		/// </param>
		/// <param name="eccentricity">
		/// The eccentricity.
		/// </param>
		/// <param name="gravitationalParameter">
		/// The gravitational parameter, &micro;, of the central mass, in meters cubed per seconds squared.
		/// </param>
		/// <returns>
		/// The eccentric anomaly, in radians.
		/// </returns>
		public static double TimePastPeriapsisToEccentricAnomaly(double timePastPeriapsis, double semimajorAxis, double eccentricity, double gravitationalParameter)
		{
			// Unlike the other anomaly conversions, this one also rejects a circular orbit (e =
			// 0).
			if (eccentricity <= 0.0 || eccentricity >= 1.0)
			{
				throw new ArgumentOutOfRangeException("eccentricity", CoreLocalization.EccentricityOutsideOfRange);
			}

			if (semimajorAxis < 1.0E-8)
			{
				throw new ArgumentOutOfRangeException("semimajorAxis", CoreLocalization.SemimajorAxisIsTooSmall);
			}

			double meanAnomaly = TimePastPeriapsisToMeanAnomaly(timePastPeriapsis, semimajorAxis, gravitationalParameter);
			return MeanAnomalyToEccentricAnomaly(meanAnomaly, eccentricity);
		}

		#endregion

		#region Anomalies

		/// <summary>
		/// Converts true anomaly to mean anomaly, both in radians.
		/// </summary>
		/// <param name="trueAnomaly">
		/// The true anomaly, in radians.
		/// </param>
		/// <param name="eccentricity">
		/// The eccentricity.
		/// </param>
		/// <returns>
		/// The mean anomaly, in radians.
		/// </returns>
		public static double TrueAnomalyToMeanAnomaly(double trueAnomaly, double eccentricity)
		{
			if (eccentricity < 0 || eccentricity >= 1.0)
			{
				throw new ArgumentOutOfRangeException("eccentricity", CoreLocalization.EccentricityOutsideOfRange);
			}

			// This is an exact comparison. For e = 0 all three anomalies coincide, so the input is
			// returned with its winding number intact. Small nonzero eccentricities take the
			// general path.
			if (eccentricity == 0)
			{
				return trueAnomaly;
			}

			double eccentricAnomaly = TrueAnomalyToEccentricAnomaly(trueAnomaly, eccentricity);
			return EccentricAnomalyToMeanAnomaly(eccentricAnomaly, eccentricity);
		}

		/// <summary>
		/// Calculates the eccentric anomaly from the true anomaly.
		/// </summary>
		/// <param name="trueAnomaly">The true anomaly, in radians.
		/// </param>
		/// <param name="eccentricity">
		/// The eccentricity.
		/// </param>
		/// <returns>
		/// The eccentric anomaly, in radians.
		/// </returns>
		public static double TrueAnomalyToEccentricAnomaly(double trueAnomaly, double eccentricity)
		{
			if (eccentricity < 0.0 || eccentricity >= 1.0)
			{
				throw new ArgumentOutOfRangeException("eccentricity", CoreLocalization.EccentricityOutsideOfRange);
			}

			// compute multiples of two PI to add at the end to restore
			// winding number of original input
			double numberOfTwoPiAdjustments = Math.Floor(trueAnomaly / Constants.TwoPi);

			// wrap angle
			trueAnomaly = trueAnomaly - numberOfTwoPiAdjustments * Constants.TwoPi;

			// This uses the form without half angles: cos E = (e + cos v)/(1 + e cos v) and sin E
			// = sqrt(1 - e^2) sin v/(1 + e cos v). The shared divisor is positive for e < 1, so
			// atan2 can drop it. Here numerator carries the cosine and denominator the sine
			// argument. Example: v = PI/2 and e = 0.5 give atan2(0.866, 0.5) = PI/3.
			double numerator = Math.Cos(trueAnomaly) + eccentricity;
			double denominator = Math.Sin(trueAnomaly) * Math.Sqrt(1.0 - (eccentricity * eccentricity));

			// atan2 returns in [-PI, PI]
			double eccentricAnomaly = Math.Atan2(denominator, numerator);

			// compensate
			eccentricAnomaly = Trig.ZeroToTwoPi(eccentricAnomaly);
			if (trueAnomaly < 0.0)
			{
				eccentricAnomaly = eccentricAnomaly - Constants.TwoPi;
			}

			// restore winding number
			return eccentricAnomaly + numberOfTwoPiAdjustments * Constants.TwoPi;
		}

		/// <summary>
		/// Converts eccentric anomaly to mean anomaly, both in radians.
		/// </summary>
		/// <param name="eccentricAnomaly">
		/// The eccentric anomaly, in radians.
		/// </param>
		/// <param name="eccentricity">
		/// The eccentricity.
		/// </param>
		/// <returns>
		/// The mean anomaly, in radians.
		/// </returns>
		public static double EccentricAnomalyToMeanAnomaly(double eccentricAnomaly, double eccentricity)
		{
			if (eccentricity < 0 || eccentricity >= 1.0)
			{
				throw new ArgumentOutOfRangeException("eccentricity", CoreLocalization.EccentricityOutsideOfRange);
			}

			// compute multiples of two PI to add at the end to restore
			// winding number of original input
			double twoPIMultiples = Math.Floor(eccentricAnomaly / Constants.TwoPi);

			// wrap angle
			eccentricAnomaly = eccentricAnomaly - twoPIMultiples * Constants.TwoPi;

			// This is Kepler's equation, M = E - e sin E. Example: E = PI/2 and e = 0.1 give M =
			// 1.5708 - 0.1 = 1.4708.
			double meanAnomaly = eccentricAnomaly - eccentricity * Math.Sin(eccentricAnomaly);

			// restore winding number
			return meanAnomaly + twoPIMultiples * Constants.TwoPi;
		}

		/// <summary>
		/// Converts the mean anomaly to the true anomaly, both in radians.
		/// </summary>
		/// <param name="meanAnomaly">
		/// The mean anomaly, in radians.
		/// </param>
		/// <param name="eccentricity">
		/// The eccentricity.
		/// </param>
		/// <returns>
		/// The true anomaly, in radians.
		/// </returns>
		public static double MeanAnomalyToTrueAnomaly(double meanAnomaly, double eccentricity)
		{
			if (eccentricity < 0 || eccentricity >= 1.0)
			{
				throw new ArgumentOutOfRangeException("eccentricity", CoreLocalization.EccentricityOutsideOfRange);
			}

			double eccentricAnomaly = KeplerianElements.MeanAnomalyToEccentricAnomaly(meanAnomaly, eccentricity);
			return KeplerianElements.EccentricAnomalyToTrueAnomaly(eccentricAnomaly, eccentricity);
		}

		/// <summary>
		/// Calculates the eccentric anomaly from the mean anomaly,
		/// using Newton-Raphson iteration.
		/// </summary>
		/// <param name="meanAnomaly">
		/// The mean anomaly, in radians.
		/// </param>
		/// <param name="eccentricity">
		/// The eccentricity.
		/// </param>
		/// <returns>
		/// The eccentric anomaly, in radians.
		/// </returns>
		public static double MeanAnomalyToEccentricAnomaly(double meanAnomaly, double eccentricity)
		{
			if (eccentricity < 0 || eccentricity >= 1.0)
			{
				throw new ArgumentOutOfRangeException("eccentricity", CoreLocalization.EccentricityOutsideOfRange);
			}

			// compute multiples of two PI to add at the end to restore
			// winding number of original input
			double twoPIMultiples = Math.Floor(meanAnomaly / Constants.TwoPi);

			// wrap angle
			meanAnomaly = meanAnomaly - twoPIMultiples * Constants.TwoPi;

			// This is the starting guess for Newton's method. At M = 0 it is exactly E = 0, which
			// is the root.
			double eccAnomaly = meanAnomaly + eccentricity * Math.Sin(meanAnomaly) / (1.0 - Math.Sin(meanAnomaly + eccentricity) + Math.Sin(meanAnomaly));

			// Starting from Double.MaxValue makes the convergence test fail on entry, so at least
			// one Newton step always runs.
			double lastIterate = Double.MaxValue;

			// 50 is an arbitrary limit based on profiling; there are some obscure combinations of mean anomaly and eccentricity
			// that need more iterations than would be preferable for a realtime algorithm. Those are handled below.
			int i = 0;
			// The counter is declared outside the loop so the fallback below can tell an exhausted
			// loop from a converged one. Convergence means a step smaller than 1.0E-8 rad.
			for (; i < 50 && Math.Abs(lastIterate - eccAnomaly) > 1.0E-8; i++)
			{
				lastIterate = eccAnomaly;
				double numerator = lastIterate - eccentricity * Math.Sin(lastIterate) - meanAnomaly;
				// This is the derivative of E - e sin E - M. It is at least 1 - e, so for e < 1 it
				// is never zero.
				double denominator = 1.0 - (eccentricity * Math.Cos(lastIterate));
				eccAnomaly = lastIterate - (numerator / denominator);
			}

			// In some rare cases (e = 0.564, M = 90deg), the above iteration does not converge to the eccentric anomaly.
			// When the iteration runs out, fall back to a slower but robust root search of Kepler's equation.
			// There are few such points, so this does not noticeably affect performance.
			if (i >= 50)
			{
				// This is the same residual as in the Newton step. Its zero in the search interval
				// is the eccentric anomaly.
				DoubleSimpleFunction func = new DoubleSimpleFunction(delegate(double ecc)
				{
					return ecc - (eccentricity * Math.Sin(ecc)) - meanAnomaly;
				});

				DoubleFunctionExplorer explorer = new DoubleFunctionExplorer();
				explorer.ExploreExtremaToFindCrossings = true;
				explorer.FindAllCrossingsPrecisely = true;

				// The eccentric anomaly to mean anomaly functio is monatonic - always increasing - between each zero mean anomaly.
				// Thus, we can be smarter about how we step in our sample suggestions between zeros.
				explorer.SampleSuggestionCallback = delegate(double start, double stop, double lastSample) { return lastSample + Constants.HalfPi; };

				// We want to be very precise, so the tolerances are set pretty low, to make sure that we find the single zero.
				explorer.ExtremumVariableTolerance = 1E-8;
				explorer.CrossingVariableTolerance = 1E-8;

				DoubleFunctionDetails details = new DoubleFunctionDetails(func);
				{
					details.ExtremumValueTolerance = 1E-8;
				}
				explorer.Functions.Add(details);

				// A crossing of the threshold 0 is a root of Kepler's equation.
				details.Thresholds.Add(0.0).ValueTolerance = 1E-8;

				// M has been wrapped into [0, 2PI), so the residual is -M (at most 0) at E = 0 and
				// 2PI - M (positive) at E = 2PI. Because the residual is increasing, it crosses
				// zero once in this interval.
				double startInterval = 0.0;
				double endInterval = Constants.TwoPi;

				// NaN marks "not found". The handler below overwrites it with each crossing it
				// reports, so the last one reported is kept.
				eccAnomaly = double.NaN;

				explorer.ThresholdCrossingFound += delegate(object sender, DoubleThresholdCrossingFoundEventArgs e) { eccAnomaly = e.Finding.CrossingVariable; };

				explorer.Explore(startInterval, endInterval);

				// If the explorer reports no crossing, the conversion throws rather than returning
				// NaN.
				if (Double.IsNaN(eccAnomaly))
				{
					throw new InvalidOperationException(CoreLocalization.InvalidMeantoEccArgs);
				}
			}

			// restore winding number
			return eccAnomaly + twoPIMultiples * Constants.TwoPi;
		}

		/// <summary>
		/// Converts the eccentric anomaly to the true anomaly, both in radians.
		/// </summary>
		/// <param name="eccentricAnomaly">
		/// The eccentric anomaly, in radians.
		/// </param>
		/// <param name="eccentricity">
		/// The eccentricity.
		/// </param>
		/// <returns>
		/// The true anomaly, in radians.
		/// </returns>
		public static double EccentricAnomalyToTrueAnomaly(double eccentricAnomaly, double eccentricity)
		{
			if (eccentricity < 0.0 || eccentricity >= 1.0)
			{
				throw new ArgumentOutOfRangeException("eccentricity", CoreLocalization.EccentricityOutsideOfRange);
			}

			// compute multiples of two PI to add at the end to restore
			// winding number of original input
			double numberOfTwoPiAdjustments = Math.Floor(eccentricAnomaly / Constants.TwoPi);

			// wrap angle
			eccentricAnomaly = eccentricAnomaly - numberOfTwoPiAdjustments * Constants.TwoPi;

			// This is the inverse of the form in TrueAnomalyToEccentricAnomaly: cos v = (cos E -
			// e)/(1 - e cos E) and sin v = sqrt(1 - e^2) sin E/(1 - e cos E), with the positive
			// divisor dropped. Example: E = PI/3 and e = 0.5 give atan2(0.75, 0) = PI/2.
			double numerator = Math.Cos(eccentricAnomaly) - eccentricity;
			double denominator = Math.Sin(eccentricAnomaly) * Math.Sqrt(1.0 - (eccentricity * eccentricity));

			// atan2 returns in [-PI, PI]
			double trueAnomaly = Math.Atan2(denominator, numerator);

			// adjust from [-PI, PI] to [0, 2PI]
			trueAnomaly = Trig.ZeroToTwoPi(trueAnomaly);
			if (eccentricAnomaly < 0.0)
			{
				trueAnomaly = trueAnomaly - Constants.TwoPi;
			}

			// restore winding number
			return trueAnomaly + numberOfTwoPiAdjustments * Constants.TwoPi;
		}

		#endregion

		#region Semimajor Axis

		/// <summary>
		/// Converts the semimajor axis, a, to the period, &tau;.
		///
		/// 	a is semimajor axis, &tau; is period, &micro;, is gravitational parameter
		///
		/// 	&tau; = 2 PI sqrt(a^3 / &micro;)
		///
		/// </summary>
		/// <param name="semimajorAxis">
		/// The semimajor axis, in meters.  This value must not be negative.
		/// </param>
		/// <param name="gravitationalParameter">
		/// The gravitational parameter, &micro;, of the central mass, in meters cubed per seconds squared.
		/// </param>
		/// <returns>
		/// The period, in seconds.
		/// </returns>
		public static double SemimajorAxisToPeriod(double semimajorAxis, double gravitationalParameter)
		{
			// A zero axis is allowed and gives a zero period. A negative axis would take the root
			// of a negative number.
			if (semimajorAxis < 0.0)
			{
				throw new ArgumentOutOfRangeException("semimajorAxis", PropertyInvalidException.PropertyCannotBeNegative);
			}

			// Example: a = 7,000,000 m and mu = 3.986E14 m^3/s^2 give 2PI * 927.6, about 5828 s.
			return Constants.TwoPi * Math.Sqrt((semimajorAxis * semimajorAxis * semimajorAxis) / gravitationalParameter);
		}

		#endregion

		#region Matrices

		/// <summary>
		/// Gets a rotation matrix from the perifocal frame (the frame based on the orbit's plane
		/// and aligned with the periapsis with the third axis being identical to the angular momentum vector at
		/// periapsis) to the Cartesian frame. The perifocal frame is rotated 1. by the argument of periapsis (around
		/// the third axis) 2. by inclination (around the rotated first axis), 3. by right ascension (around
		/// the rotated third axis).
		/// </summary>
		/// <param name="argumentOfPeriapsis">
		/// The argument of periapsis, &omega;, in radians.
		/// This value is between zero and 2.0*PI.
		/// </param>
		/// <param name="inclination">
		/// The inclination, i, of the orbit in radians, between
		/// zero and PI, inclusive.
		/// </param>
		/// <param name="rightAscension">
		/// The right ascension of ascending node, &Omega;, in radians.
		/// This value is between zero and 2.0*PI.
		/// </param>
		/// <returns>
		/// A 3x3 transformation matrix.
		/// </returns>
		public static Matrix3By3 PerifocalToCartesianMatrix(double argumentOfPeriapsis, double inclination, double rightAscension)
		{
			// Only the inclination is bounded. The other two angles enter only through sine and
			// cosine, so values outside [0, 2PI) also work.
			if (inclination < 0d || inclination > Math.PI)
			{
				throw new ArgumentOutOfRangeException("inclination", CoreLocalization.InclinationOutOfRange);
			}

			double cosArgOfPeriapsis = Math.Cos(argumentOfPeriapsis);
			double sinArgOfPeriapsis = Math.Sin(argumentOfPeriapsis);

			double cosInclination = Math.Cos(inclination);
			double sinInclination = Math.Sin(inclination);

			double cosRightAscention = Math.Cos(rightAscension);
			double sinRightAscention = Math.Sin(rightAscension);

			// The columns are the perifocal axes expressed in the Cartesian frame. The third
			// column, (sin Omega sin i, -cos Omega sin i, cos i), is the orbit normal. With all
			// three angles zero the result is the identity.
			return new Matrix3By3(
				(cosRightAscention * cosArgOfPeriapsis - sinRightAscention * sinArgOfPeriapsis * cosInclination), (-cosRightAscention * sinArgOfPeriapsis - sinRightAscention * cosArgOfPeriapsis * cosInclination), (sinRightAscention * sinInclination),
				(sinRightAscention * cosArgOfPeriapsis + cosRightAscention * sinArgOfPeriapsis * cosInclination), (-sinRightAscention * sinArgOfPeriapsis + cosRightAscention * cosArgOfPeriapsis * cosInclination), (-cosRightAscention * sinInclination),
				(sinArgOfPeriapsis * sinInclination), (cosArgOfPeriapsis * sinInclination), cosInclination);
		}

		#endregion

		#region Orbital Parameters

		/// <summary>
		/// Calculates the mean anomaly, M, in radians.
		/// If the <see cref="OrbitType"/> is <see cref="OrbitType.Parabolic"/> or <see cref="OrbitType.Hyperbolic"/> then
		/// an exception is thrown.
		/// </summary>
		/// <returns>
		/// The mean anomaly, in radians.
		/// </returns>
		public double ComputeMeanAnomaly()
		{
			switch (m_type)
			{
				// For circular orbits the three anomalies are treated as equal. The stored true
				// anomaly is returned as is, even when a small eccentricity below the tolerance
				// was kept.
				case OrbitType.Circular:
					return m_trueAnomaly;
				case OrbitType.Elliptical:
					return KeplerianElements.TrueAnomalyToMeanAnomaly(m_trueAnomaly, m_eccentricity);
				default:
					throw new InvalidOperationException(CoreLocalization.EccentricityOutsideOfRange);
			}
		}

		/// <summary>
		/// Calculates the eccentric anomaly, E, in radians.
		/// If the <see cref="OrbitType"/> is <see cref="OrbitType.Parabolic"/> or <see cref="OrbitType.Hyperbolic"/> then
		/// an exception is thrown.
		/// </summary>
		/// <returns>
		/// The eccentric anomaly, in radians.
		/// This value is between zero and 2.0*PI.
		/// </returns>
		public double ComputeEccentricAnomaly()
		{
			switch (m_type)
			{
				case OrbitType.Circular:
					return m_trueAnomaly;
				case OrbitType.Elliptical:
					return KeplerianElements.TrueAnomalyToEccentricAnomaly(m_trueAnomaly, m_eccentricity);
				default:
					throw new InvalidOperationException(CoreLocalization.KeplerNotMeantForParabolicOrHyperbolic);
			}
		}

		/// <summary>
		/// Calculates the mean motion, n, in radians per second.
		/// </summary>
		/// <returns>
		/// The mean motion, in radians.
		/// </returns>
		public double ComputeMeanMotion()
		{
			if (m_type == OrbitType.Elliptical || m_type == OrbitType.Circular)
			{
				// n = sqrt(mu/a^3), in radians per second. The 7,000,000 m orbit above gives about
				// 0.001078 rad/s.
				return Math.Sqrt(m_gravitationalParameter / (m_semimajorAxis * m_semimajorAxis * m_semimajorAxis));
			}
			else
			{
				throw new InvalidOperationException(CoreLocalization.KeplerNotMeantForParabolicOrHyperbolic);
			}
		}

		/// <summary>
		/// Calculates the period of the satellite, &tau;, in seconds.
		/// For parabolic and hyperbolic orbits, an exception is thrown.
		/// </summary>
		/// <returns>
		/// The orbit's period.
		/// </returns>
		public double ComputePeriod()
		{
			if (m_type == OrbitType.Circular || m_type == OrbitType.Elliptical)
			{
				// This is the same formula as SemimajorAxisToPeriod, equal to 2PI divided by the
				// mean motion.
				return KeplerianElements.SemimajorAxisToPeriod(m_semimajorAxis, this.GravitationalParameter);
			}
			else
			{
				throw new InvalidOperationException(CoreLocalization.EccentricityOutsideOfRange);
			}
		}

		/// <summary>
		/// Calculates the radius at the apoapsis of the orbit.
		/// </summary>
		/// <returns>
		/// The radius of the orbit at apoapsis.
		/// </returns>
		public double ComputeRadiusOfApoapsis()
		{
			// Every constructor admits only circular or elliptical orbits, so no type check is
			// made here.
			return ComputeRadiusOfApoapsis(m_semimajorAxis, m_eccentricity);
		}

		/// <summary>
		/// Calculates the radius at the periapsis of the orbit.
		/// </summary>
		/// <returns>
		/// The radius of the orbit at periapsis.
		/// </returns>
		public double ComputeRadiusOfPeriapsis()
		{
			return ComputeRadiusOfPeriapsis(m_semimajorAxis, m_eccentricity);
		}

		#endregion

		#endregion

		#region Fields

		/// <summary>
		/// These fields are assigned only in constructors and exposed only through getters, which
		/// keeps an instance unchanged after construction.
		/// </summary>
		private double m_semimajorAxis;
		private double m_eccentricity;
		private double m_inclination;
		private double m_argumentOfPeriapsis;
		private double m_rightAscensionOfAscendingNode;
		private double m_trueAnomaly;
		private double m_gravitationalParameter;
		private OrbitType m_type;

		#endregion
	}
}
