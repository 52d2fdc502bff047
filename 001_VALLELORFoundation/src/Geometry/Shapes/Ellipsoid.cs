using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Geometry.Shapes
{
	/// <summary>
	/// A mathematical quadratic hypersurface with three semiaxes.  Assumes an ellipsoid oriented in 3D cartesian space that is centered at (0,0,0).
	/// </summary>
	public class Ellipsoid
		: IEquatableDefinition
	{
		#region Ellipsoid fields

		private readonly Cartesian m_semiaxisLengths = new Cartesian(1.0, 1.0, 1.0);

		// Several values are precomputed for efficiency.
		private readonly Cartesian m_oneOverSemiaxisLengths = new Cartesian(1.0, 1.0, 1.0);
		private readonly Cartesian m_semiaxisLengthsSquared = new Cartesian(1.0, 1.0, 1.0);
		private readonly Cartesian m_oneOverSemiaxisLengthsSquared = new Cartesian(1.0, 1.0, 1.0);

		/// <summary>
		/// The default gives CenterTolerance = sqrt(0.1) ≈ 0.316. The constructors taking
		/// tolerances overwrite it.
		/// </summary>
		private readonly double m_centerToleranceSquared = 0.1;
		private readonly double m_centerTolerance;
		private readonly double m_surfaceTolerance = 0.001;

		//Surface returned by the Surface property.  Sets this ellipsoid as the creator.
		private readonly EllipsoidSurface m_surface;

		/// <summary>
		/// Static flags passed by ref: a null slot means "not requested". Callees write a slot only
		/// when it already has a value, or write null to it, so these statics keep their state.
		/// </summary>
		private static Nullable<Cartesian> nullCartesian = null;
		/// <summary>
		/// Means "requested". Every caller copies it into a local before passing it by ref, so the
		/// static itself is never assigned.
		/// </summary>
		private static Nullable<Cartesian> nonNullCartesian = new Cartesian();
		private static Nullable<Cartographic> nullCartographic = null;

		// Gauss-Legendre abscissas and weights used by the ten point quadrature.
		private static readonly double[] abscissas =
			{ 0.14887433898163, 0.43339539412925, 0.67940956829902, 0.86506336668898, 0.97390652851717, 0.0 };
		private static readonly double[] weights =
			{ 0.29552422471475, 0.26926671930999, 0.21908636251598, 0.14945134915058, 0.066671344308684, 0.0 };

        #endregion

        #region Public properties
        internal EllipsoidSurface Surface { get { return m_surface; } }

		/// <summary>
		/// The semiaxis lengths of the ellipsoid, in the frame specific to this class.
		/// </summary>
		public Cartesian SemiaxisLengths { get { return m_semiaxisLengths; } }

		/// <summary>
		/// The <see cref="Shapes.EllipsoidType"/> of this ellipsoid. 
		/// </summary>
		public EllipsoidType EllipsoidType
		{
			get
			{
				// Exact floating-point equality. Axes differing by any rounding fall through to
				// Scalene.
				if (m_semiaxisLengths.X == m_semiaxisLengths.Y && m_semiaxisLengths.Y == m_semiaxisLengths.Z)
				{
					return EllipsoidType.Sphere;
				}

				// Two equal axes give Oblate when the remaining axis is shorter and Prolate when
				// it is longer. Example: (6378137, 6378137, 6356752.3) is Oblate; (2, 1, 1) is
				// Prolate.
				if (m_semiaxisLengths.X == m_semiaxisLengths.Y && m_semiaxisLengths.X > m_semiaxisLengths.Z)
				{
					return EllipsoidType.OblateSpheroid;
				}

				// After the Sphere test, the <= branches only see a strictly longer third axis.
				if (m_semiaxisLengths.X == m_semiaxisLengths.Y && m_semiaxisLengths.X <= m_semiaxisLengths.Z)
				{
					return EllipsoidType.ProlateSpheroid;
				}

				if (m_semiaxisLengths.Y == m_semiaxisLengths.Z && m_semiaxisLengths.Y > m_semiaxisLengths.X)
				{
					return EllipsoidType.OblateSpheroid;
				}

				if (m_semiaxisLengths.Y == m_semiaxisLengths.Z && m_semiaxisLengths.Y <= m_semiaxisLengths.X)
				{
					return EllipsoidType.ProlateSpheroid;
				}

				if (m_semiaxisLengths.Z == m_semiaxisLengths.X && m_semiaxisLengths.Z > m_semiaxisLengths.Y)
				{
					return EllipsoidType.OblateSpheroid;
				}

				if (m_semiaxisLengths.Z == m_semiaxisLengths.X && m_semiaxisLengths.Z <= m_semiaxisLengths.Y)
				{
					return EllipsoidType.ProlateSpheroid;
				}

				return EllipsoidType.Scalene;
			}
		}

		/// <summary>
		/// Allowed distance from the center of the ellipsoid to a position that can still be considered at the center, in meters
		/// </summary>
		public double CenterTolerance { get { return m_centerTolerance; } }

		/// <summary>
		/// Allowed distance from the surface of the ellipsoid to a position that can still be considered at the surface, in meters
		/// </summary>
		public double SurfaceTolerance { get { return m_surfaceTolerance; } }

		/// <summary>
		/// The greatest semiaxial radius of this ellipsoid.  In meters.
		/// </summary>
		public double SemimajorAxisLength { get { return Math.Max(m_semiaxisLengths.X, Math.Max(m_semiaxisLengths.Y, m_semiaxisLengths.Z)); } }

		/// <summary>
		/// Gets the semiminor axis length, which equals the shortest semiaxis length of this <see cref="Ellipsoid" />.
		/// </summary>
		public double SemiminorAxisLength { get { return Math.Min(m_semiaxisLengths.X, Math.Min(m_semiaxisLengths.Y, m_semiaxisLengths.Z)); } }

		/// <summary>
		/// Computes the volume of this ellipsoid, equal to 4/3 * (π * A * B * C)
		/// </summary>
		public double Volume { get { return (4.0 * Math.PI * m_semiaxisLengths.X * m_semiaxisLengths.Y * m_semiaxisLengths.Z) / 3.0; } }
		#endregion

		/// <summary>
		/// Identifies if the specified position is inside, on, or outside the surface of this ellipsoid.
		/// </summary>
		/// <param name="point">The position to test</param>
		/// <returns>The value &gt; 0.0 for points enclosed, = 0.0 for points on the surface, and &lt; 0.0 for points external to the surface</returns>
		internal double Enclosure(Cartesian point)
		{
			// Positive inside, zero on the surface, negative outside; this is the reverse sign of
			// NormSquared − 1.
			return 1.0 - NormSquared(point);
		}

		/// <summary>
		/// Indicates whether the specified position is enclosed by this ellipsoid.
		/// </summary>
		/// <param name="point">The position to test</param>
		/// <returns>True if the position lies inside the surface</returns>
		internal bool Encloses(Cartesian point)
		{
			// Points exactly on the surface are not enclosed.
			return Enclosure(point) > 0.0;
		}

		#region Ellipsoid constructors

		/// <summary>
		/// Constructs a unit <see cref="Ellipsoid" /> with the given <paramref name="centerTolerance" /> and <paramref name="surfaceTolerance" /> of 1.0.
		/// </summary>
		/// <param name="centerTolerance"> (in meters) </param>
		/// <param name="surfaceTolerance"> (in meters) </param>
		/// <exception name="ArgumentOutOfRangeException">If the center tolerance is zero or negative, or the surface tolerance is zero or negative </exception>
		public Ellipsoid(double centerTolerance, double surfaceTolerance) : this(1.0, 1.0, 1.0, centerTolerance, surfaceTolerance)
		{ }
		/// <summary>
		/// Construts a unit <see cref="Ellipsoid" /> with the default tolerances and a scale of 1.0
		/// </summary>
		public Ellipsoid() : this(1.0, 1.0, 1.0)
		{ }

		/// <summary>
		/// Constructs an arbitrarily-shaped <see cref="Ellipsoid" /> with the given scaling values and tolerances.
		/// </summary>
		/// <param name="x">  </param>
		/// <param name="y">  </param>
		/// <param name="z">  </param>
		/// <param name="centerTolerance"> (in meters) </param>
		/// <param name="surfaceTolerance"> (in meters) </param>
		/// <exception name="ArgumentOutOfRangeException">If <paramref name="x" /> or <paramref name="y" /> or <paramref name="z" /> are <c>zero</c> or negative.</exception>
		public Ellipsoid(double x, double y, double z, double centerTolerance, double surfaceTolerance)
			: this(x, y, z)
		{
			// Runs after the chained constructor, so invalid axes are reported before invalid
			// tolerances.
			CheckTolerances(centerTolerance, surfaceTolerance);

			m_centerTolerance = centerTolerance;
			m_centerToleranceSquared = centerTolerance * centerTolerance;

			m_surfaceTolerance = surfaceTolerance;
		}

		/// <summary>
		/// Constructs an arbitrarily-shaped <see cref="Ellipsoid" /> with the given scaling values and the default tolerances.
		/// </summary>
		/// <param name="x">  </param>
		/// <param name="y">  </param>
		/// <param name="z">  </param>
		/// <exception name="ArgumentOutOfRangeException"><paramref name="x" /> or <paramref name="y" /> or <paramref name="z" /> are 
		/// <c>zero</c> or negative.</exception>
		public Ellipsoid(double x, double y, double z)
		{
			if (x <= 0.0)
			{
				throw new ArgumentOutOfRangeException("x");
			}

			if (y <= 0.0)
			{
				throw new ArgumentOutOfRangeException("y");
			}

			if (z <= 0.0)
			{
				throw new ArgumentOutOfRangeException("z");
			}

			m_semiaxisLengths = new Cartesian(x, y, z);
			m_oneOverSemiaxisLengths = new Cartesian(1.0 / m_semiaxisLengths.X, 1.0 / m_semiaxisLengths.Y, 1.0 / m_semiaxisLengths.Z);
			m_semiaxisLengthsSquared = new Cartesian(m_semiaxisLengths.X * m_semiaxisLengths.X, m_semiaxisLengths.Y * m_semiaxisLengths.Y, m_semiaxisLengths.Z * m_semiaxisLengths.Z);
			m_oneOverSemiaxisLengthsSquared = new Cartesian(1.0 / m_semiaxisLengthsSquared.X, 1.0 / m_semiaxisLengthsSquared.Y, 1.0 / m_semiaxisLengthsSquared.Z);
			m_surface = new EllipsoidSurface(this);

			// Derived from the default squared value. Constructors taking tolerances chain here
			// first and then overwrite both center fields.
			m_centerTolerance = Math.Sqrt(m_centerToleranceSquared);
		}

		/// <summary>
		/// Constructs an arbitrarily-shaped <see cref="Ellipsoid" /> with the given scaling values and tolerances.
		/// </summary>
		/// <param name="semiaxisLengths"> The X, Y, and Z semiaxis lengths </param>
		/// <param name="centerTolerance"> (in meters) </param>
		/// <param name="surfaceTolerance"> (in meters) </param>
		/// <exception name="ArgumentOutOfRangeException"><paramref name="semiaxisLengths" />.<see cref="VALLELOR.Foundation.Coordinates.Cartesian.X"/> or 
		/// <paramref name="semiaxisLengths" />.<see cref="VALLELOR.Foundation.Coordinates.Cartesian.Y"/> or 
		/// <paramref name="semiaxisLengths" />.<see cref="VALLELOR.Foundation.Coordinates.Cartesian.Z"/> are 
		/// <c>zero</c> or negative.
		/// </exception>
		public Ellipsoid(Cartesian semiaxisLengths, double centerTolerance, double surfaceTolerance)
			: this(semiaxisLengths.X, semiaxisLengths.Y, semiaxisLengths.Z, centerTolerance, surfaceTolerance) { }

		/// <summary>
		/// Constructs an arbitrarily-shaped <see cref="Ellipsoid" /> with the given scaling values and the default tolerances.
		/// </summary>
		/// <param name="semiaxisLengths"> The X, Y, and Z semiaxis lengths </param>
		/// <exception name="ArgumentOutOfRangeException"><paramref name="semiaxisLengths" />.<see cref="VALLELOR.Foundation.Coordinates.Cartesian.X"/> or 
		/// <paramref name="semiaxisLengths" />.<see cref="VALLELOR.Foundation.Coordinates.Cartesian.Y"/> or 
		/// <paramref name="semiaxisLengths" />.<see cref="VALLELOR.Foundation.Coordinates.Cartesian.Z"/> are 
		/// <c>zero</c> or negative.
		/// </exception>
		public Ellipsoid(Cartesian semiaxisLengths) : this(semiaxisLengths.X, semiaxisLengths.Y, semiaxisLengths.Z) { }

		/// <summary>
		/// Constructs an prolate or oblate <see cref="Ellipsoid" /> with the given scaling values and tolerances, where the polar and equatorial radii correspond to the X, Y, and Z axes of its coordinate system.
		/// </summary>
		/// <param name="equatorialRadius"> The equatorial radius </param>
		/// <param name="polarRadius"> The polar radius </param>
		/// <param name="polarAxis">The cartesian axis defining the orientation of and distance from the polar axis</param>
		/// <param name="centerTolerance">  (in meters) </param>
		/// <param name="surfaceTolerance">  (in meters) </param>
		/// <exception name="ArgumentOutOfRangeException"><paramref name="equatorialRadius" /> or
		/// <paramref name="polarRadius" />
		/// are <c>zero</c> or negative.
		/// </exception>
		public Ellipsoid(double equatorialRadius, double polarRadius, AxisIndicator polarAxis, double centerTolerance, double surfaceTolerance)
			: this(equatorialRadius, polarRadius, polarAxis)
		{
			CheckTolerances(centerTolerance, surfaceTolerance);

			m_centerTolerance = centerTolerance;
			m_centerToleranceSquared = centerTolerance * centerTolerance;

			m_surfaceTolerance = surfaceTolerance;
		}

		/// <summary>
		/// Constructs an prolate or oblate <see cref="Ellipsoid" /> with the given scaling values and the default tolerances, where the polar and equatorial radii correspond to the X, Y, and Z axes of its coordinate system.
		/// </summary>
		/// <param name="equatorialRadius"> The equatorial radius </param>
		/// <param name="polarRadius"> The polar radius </param>
		/// <param name="polarAxis"> An axis indicator </param>
		/// <exception name="ArgumentOutOfRangeException"><paramref name="equatorialRadius" /> or
		/// <paramref name="polarRadius" />
		/// are <c>zero</c> or negative.
		/// </exception>
		public Ellipsoid(double equatorialRadius, double polarRadius, AxisIndicator polarAxis)
		{
			double x;
			double y;
			double z;

			switch (polarAxis)
			{
				case AxisIndicator.First:
					x = polarRadius;
					y = equatorialRadius;
					z = equatorialRadius;
					break;
				case AxisIndicator.Second:
					x = equatorialRadius;
					y = polarRadius;
					z = equatorialRadius;
					break;
				case AxisIndicator.Third:
					x = equatorialRadius;
					y = equatorialRadius;
					z = polarRadius;
					break;
				default:
					// An unknown AxisIndicator throws before any radius is checked.
					throw new UnsupportedCaseException();
			}

			// The exception names the axis the radius was placed on (x, y or z), not
			// equatorialRadius or polarRadius.
			if (x <= 0.0)
			{
				throw new ArgumentOutOfRangeException("x");
			}

			if (y <= 0.0)
			{
				throw new ArgumentOutOfRangeException("y");
			}

			if (z <= 0.0)
			{
				throw new ArgumentOutOfRangeException("z");
			}

			m_semiaxisLengths = new Cartesian(x, y, z);
			m_oneOverSemiaxisLengths = new Cartesian(1.0 / m_semiaxisLengths.X, 1.0 / m_semiaxisLengths.Y, 1.0 / m_semiaxisLengths.Z);
			m_semiaxisLengthsSquared = new Cartesian(m_semiaxisLengths.X * m_semiaxisLengths.X, m_semiaxisLengths.Y * m_semiaxisLengths.Y, m_semiaxisLengths.Z * m_semiaxisLengths.Z);
			m_oneOverSemiaxisLengthsSquared = new Cartesian(1.0 / m_semiaxisLengthsSquared.X, 1.0 / m_semiaxisLengthsSquared.Y, 1.0 / m_semiaxisLengthsSquared.Z);
			m_surface = new EllipsoidSurface(this);
			m_centerTolerance = Math.Sqrt(m_centerToleranceSquared);
		}

		/// <summary>
		/// Constructs a sphere <see cref="Ellipsoid" /> with the given radius
		/// </summary>
		/// <param name="radius"> </param>
		/// <exception name="ArgumentOutOfRangeException"> If <paramref name="radius" /> is <c>zero</c> or negative. </exception>
		public Ellipsoid(double radius) : this(radius, radius, radius) { }
		#endregion

		/// <summary>
		/// Determines if the definitions of this instance and a specified object are considered "same".
		/// </summary>
		/// <param name="other">
		/// An object to compare with this instance.
		/// </param>
		/// <returns>
		/// True if the definitions of this instance and <paramref name="other" /> are deemed
		/// to be "same" given the level of differences allowed by the implementing class. If <paramref name="other" /> is null (Nothing in Visual Basic),
		/// the method always returns false.
		/// </returns>
		public bool IsSameDefinition(Ellipsoid other)
		{
			// Exact equality on every field, tolerances included. The same axes with different
			// tolerances are not the same definition.
			return (other != null
					&& m_centerTolerance == other.m_centerTolerance
					&& m_centerToleranceSquared == other.m_centerToleranceSquared
					&& m_oneOverSemiaxisLengths == other.m_oneOverSemiaxisLengths
					&& m_oneOverSemiaxisLengthsSquared == other.m_oneOverSemiaxisLengthsSquared
					&& m_semiaxisLengths == other.m_semiaxisLengths
					&& m_semiaxisLengthsSquared == other.m_semiaxisLengthsSquared
					&& m_surfaceTolerance == other.m_surfaceTolerance);
		}

		bool IEquatableDefinition.IsSameDefinition(Object other)
		{
			return IsSameDefinition(other as Ellipsoid);
		}

		/// <summary>
		/// Returns a hash code for this object definition.
		/// </summary>
		/// <returns> The hash code </returns>
		public int GetDefinitionHashCode()
		{
			return HashCode.Combine(m_semiaxisLengths.GetHashCode(), m_centerTolerance.GetHashCode(), m_surfaceTolerance.GetHashCode());
		}

		#region Public functions
		/// <summary>
		/// Indicates whether or not the given position is considered to be at the center of the ellipsoid, using the tolerance set during construction.
		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		public bool IsAtCenter(Cartesian position) { return (Scale(position).MagnitudeSquared < m_centerToleranceSquared); }

		/// <summary>
		/// Indicates whether or not the given position is considered to be at the surface of the ellipsoid, using the tolerance set during construction.
		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		public bool IsAtSurface(Cartesian position)
		{
			// (1 + t)² − 1 = 2t + t² is the change in NormSquared for a radial offset of
			// SurfaceTolerance at the semimajor length. Example: 0.001 m on a 6378137 m axis gives
			// t ≈ 1.57e-10 and a band of about 3.1e-10.
			double relativeTolerance = SurfaceTolerance / SemimajorAxisLength;
			double surfaceTolerance = 2.0 * relativeTolerance + (relativeTolerance * relativeTolerance);

			return (Math.Abs(NormSquared(position) - 1.0) < surfaceTolerance);
		}

		/// <summary>
		/// Indicates whether or not the given position is considered to be at or beneath the surface of the ellipsoid, using the tolerance set during construction.
		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		public bool IsAtOrBeneathSurface(Cartesian position)
		{
			double relativeTolerance = SurfaceTolerance / SemimajorAxisLength;
			double surfaceTolerance = 2.0 * relativeTolerance + (relativeTolerance * relativeTolerance);

			// One-sided test: every inside point passes, and outside points pass only within the
			// band.
			return (NormSquared(position) - 1.0 < surfaceTolerance);
		}

		/// <summary>
		/// Identifies if the specified position is above the surface of the <see cref="Ellipsoid"/>, below the surface, or at the surface.
		/// This is computed similarly to <see cref="Enclosure"/>
		/// </summary>
		/// <param name="position">The position to test the enclosure of</param>
		/// <returns>The value &lt; 1.0 for points enclosed, = 1.0 for points on the surface, and &gt; 1.0 for points external to the surface</returns>
		/// <seealso cref="Enclosure"/>
		/// <seealso cref="Encloses"/>
		/// <seealso cref="IsAtSurface"/>
		/// <seealso cref="IsAtOrBeneathSurface"/>
		public double NormSquared(Cartesian position) { return Scale(position).MagnitudeSquared; }

		/// <summary>
		/// Identifies if the specified position is above the surface of the <see cref="Ellipsoid"/>, below the surface, or at the surface.
		/// This is similar to / computed similarly to <see cref="Enclosure"/>
		/// </summary>
		/// <param name="position">The position to test the enclosure of</param>
		/// <returns>The value &lt; 1.0 for points enclosed, = 1.0 for points on the surface, and &gt; 1.0 for points external to the surface</returns>
		/// <seealso cref="NormSquared"/>
		/// <seealso cref="Enclosure"/>
		/// <seealso cref="Encloses"/>
		/// <seealso cref="IsAtSurface"/>
		/// <seealso cref="IsAtOrBeneathSurface"/>
		public double Norm(Cartesian position) { return Math.Sqrt(NormSquared(position)); }

		/// <summary>
		/// Computes the gradient of the ellipsoid function at the given position.
		/// </summary>
		/// <param name="position">The position</param>
		/// <returns>The gradient vector</returns>
		public Cartesian Gradient(Cartesian position)
		{
			// ScaleTwice gives (x/a², y/b², z/c²). Doubling makes it the gradient of x²/a² + y²/b²
			// + z²/c².
			return 2.0 * ScaleTwice(position);
		}

		/// <summary>
		/// Computes the points of tangency on this ellipsoid of the lines from a position that lie in the plane with the given normal.
		/// </summary>
		/// <param name="position">The observer position</param>
		/// <param name="normal">The normal of the plane containing the tangent lines</param>
		/// <returns>The tangent points, or an empty array if there are none.</returns>
		public Cartesian[] Tangents(Cartesian position, UnitCartesian normal)
		{
			Cartesian scaledPosition = Scale(position);
			double magnitudeSquared = scaledPosition.MagnitudeSquared;
			// Positions on or inside the surface have no tangent lines.
			if (magnitudeSquared <= 1.0)
			{
				return new Cartesian[0];
			}

			UnitCartesian first = scaledPosition.Normalize();
			double inverseMagnitude = 1.0 / Math.Sqrt(magnitudeSquared);

			// Planes stay planes under Scale, but their normals scale inversely. Descaling keeps
			// the normal perpendicular to the scaled plane.
			UnitCartesian second = Descale(normal).Normalize();
			// Distance of the scaled plane from the center. Beyond 1 the plane misses the unit
			// sphere.
			double planeDistance = scaledPosition.Dot(second);
			if (Math.Abs(planeDistance) > 1.0)
			{
				return new Cartesian[0];
			}

			UnitCartesian third = second.Cross(first).Normalize();
			// Tangent points from P satisfy first·c = 1/|P| (the polar plane) and second·c =
			// planeDistance (the given plane). center solves both with third·c = 0, the point of
			// their shared line nearest the origin. first and second are generally not orthogonal,
			// so the basis is inverted rather than transposed.
			Cartesian components = new Cartesian(inverseMagnitude, planeDistance, 0.0);
			Matrix3By3 basis = new Matrix3By3(first.X, first.Y, first.Z, second.X, second.Y, second.Z, third.X, third.Y, third.Z);
			Cartesian center = components.Rotate(basis.Invert());
			double centerMagnitudeSquared = center.MagnitudeSquared;
			if (centerMagnitudeSquared > 1.0)
			{
				return new Cartesian[0];
			}

			// Moving sqrt(1 − |center|²) both ways along the shared line reaches the unit sphere.
			// Descaling maps both points back.
			double offset = Math.Sqrt(1.0 - centerMagnitudeSquared);
			Cartesian firstTangent = Descale(center + offset * third);
			Cartesian secondTangent = Descale(center - offset * third);
			return new Cartesian[] { firstTangent, secondTangent };
		}

		/// <summary>
		/// Computes the points of tangency on this ellipsoid of the lines from a position that lie on a cone
		/// with the given axis and half angle.
		/// </summary>
		/// <param name="position">The cone apex position</param>
		/// <param name="axis">The cone axis</param>
		/// <param name="halfAngle">The cone half angle, in radians</param>
		/// <returns>The tangent points, or an empty array if there are none.</returns>
		public Cartesian[] Tangents(Cartesian position, UnitCartesian axis, double halfAngle)
		{
			Cartesian scaledPosition = Scale(position);
			double magnitudeSquared = scaledPosition.MagnitudeSquared;
			if (magnitudeSquared <= 1.0)
			{
				return new Cartesian[0];
			}

			UnitCartesian toCenter = position.Invert().Normalize();
			// Quick reject using the bounding sphere of radius SemimajorAxisLength. Inside that
			// sphere the ratio exceeds 1, Asin gives NaN and the comparison below is false, so
			// nothing is rejected.
			double angularRadius = Math.Asin(SemimajorAxisLength / position.Magnitude);
			if (axis.AngleBetween(toCenter) - angularRadius - halfAngle > 0.0)
			{
				return new Cartesian[0];
			}

			Matrix3By3 semiaxes = Matrix3By3.DiagonalMatrix(m_semiaxisLengths);
			Matrix3By3 cross = Matrix3By3.CrossProductEquivalentMatrix(axis);
			double sinHalfAngle = Math.Sin(halfAngle);
			double sinHalfAngleSquared = sinHalfAngle * sinHalfAngle;
			// crossᵀ·cross = I − axis·axisᵀ for a unit axis, so vᵀ·cone·v = cos²(h)·|v|² −
			// (axis·v)². This is zero exactly when v makes the half angle with the axis, on either
			// nappe of the double cone.
			Matrix3By3 cone = cross.Transpose() * cross - Matrix3By3.DiagonalMatrix(sinHalfAngleSquared, sinHalfAngleSquared, sinHalfAngleSquared);

			OrthonormalBasis basis = new OrthonormalBasis(scaledPosition.Normalize());
			Matrix3By3 rotation = new Matrix3By3(basis.FirstAxis.X, basis.FirstAxis.Y, basis.FirstAxis.Z,
												 basis.SecondAxis.X, basis.SecondAxis.Y, basis.SecondAxis.Z,
												 basis.ThirdAxis.X, basis.ThirdAxis.Y, basis.ThirdAxis.Z);

			// With rotation holding the basis axes as rows, v = semiaxes·rotationᵀ·u − position.
			// vᵀ·cone·v then expands to uᵀ·quadratic·u + linear·u + constant, which is what these
			// three terms are.
			Cartesian conePosition = cone * position;
			Matrix3By3 scaledRotation = rotation * semiaxes;
			Matrix3By3 scaledRotationTranspose = scaledRotation.Transpose();
			Matrix3By3 quadratic = scaledRotation * cone * scaledRotationTranspose;
			Cartesian linear = -2.0 * scaledRotation * conePosition;
			double constant = position.Dot(conePosition);
			double inverseMagnitudeSquared = 1.0 / magnitudeSquared;
			double remainder = 1.0 - inverseMagnitudeSquared;

			// Tangent points seen from the scaled position lie on the unit sphere with component
			// 1/|P| along P and sqrt(1 − 1/|P|²) across it; these are the x and w passed. Example:
			// scaled distance 2 gives x = 0.5 and w ≈ 0.866.
			UnitCartesian[] roots = QuadraticVectorExpression(quadratic, linear, constant, Math.Sqrt(inverseMagnitudeSquared), Math.Sqrt(remainder));
			if (roots.Length == 0)
			{
				return new Cartesian[0];
			}

			List<Cartesian> tangents = new List<Cartesian>();
			double cosHalfAngle = Math.Cos(halfAngle);
			Matrix3By3 inverseRotation = rotation.Transpose();
			foreach (UnitCartesian root in roots)
			{
				UnitCartesian tangentPoint = (inverseRotation * (Cartesian)root).Normalize();
				Cartesian scaledDirection = tangentPoint - scaledPosition;
				Cartesian direction = Descale(scaledDirection);
				// In scaled space the line of sight is tangent when (t − P)·t ≈ 0. coneError keeps
				// only the nappe the axis points into, rejecting the mirror cone that the
				// quadratic form also admits.
				double orthogonality = scaledDirection.Dot(tangentPoint);
				double coneError = axis.Dot(direction.Normalize()) - cosHalfAngle;
				if (Math.Abs(orthogonality) < 1.0e-4 && Math.Abs(coneError) < 1.0e-4)
				{
					tangents.Add(Descale(tangentPoint));
				}
			}

			// Remove duplicate directions.
			for (int i = tangents.Count - 1; i >= 0; i--)
			{
				bool removed = false;
				for (int j = i - 1; j >= 0 && !removed; j--)
				{
					double dot = tangents[i].Normalize().Dot(tangents[j].Normalize());
					double crossSquared = tangents[i].Normalize().Cross(tangents[j].Normalize()).MagnitudeSquared;
					// dot > 0 with sin² of the angle below 1e-5 (about 0.18°) counts as the same
					// direction from the center, and the later entry is removed.
					if (dot > 0.0 && Math.Abs(crossSquared) < 1.0e-5)
					{
						tangents.RemoveAt(i);
						removed = true;
					}
				}
			}

			return tangents.ToArray();
		}

		/// <summary>
		/// Indicates whether a sensor cone pointed at the center of a rotationally symmetric ellipsoid
		/// is tangent to the ellipsoid all around.
		/// </summary>
		/// <param name="sensorPosition">The sensor position</param>
		/// <param name="sensorHeading">The sensor heading</param>
		/// <param name="halfAngle">The sensor cone half angle, in radians</param>
		/// <returns>True if the cone is tangent to the ellipsoid all around</returns>
		public bool TangentTotal(Cartesian sensorPosition, UnitCartesian sensorHeading, double halfAngle)
		{
			Cartesian semiaxes = SemiaxisLengths;
			double surfaceTolerance = SurfaceTolerance;
			double centerTolerance = CenterTolerance;

			// Axes are compared within SurfaceTolerance in meters, unlike the exact equality used
			// by EllipsoidType.
			bool isSphere = Math.Abs(semiaxes.X - semiaxes.Y) < surfaceTolerance
							&& Math.Abs(semiaxes.X - semiaxes.Z) < surfaceTolerance
							&& Math.Abs(semiaxes.Y - semiaxes.Z) < surfaceTolerance;
			bool onXAxis = Math.Abs(semiaxes.Y - semiaxes.Z) < surfaceTolerance
						   && Math.Abs(sensorPosition.Y) < centerTolerance && Math.Abs(sensorPosition.Z) < centerTolerance;
			bool onYAxis = Math.Abs(semiaxes.X - semiaxes.Z) < surfaceTolerance
						   && Math.Abs(sensorPosition.X) < centerTolerance && Math.Abs(sensorPosition.Z) < centerTolerance;
			bool onZAxis = Math.Abs(semiaxes.X - semiaxes.Y) < surfaceTolerance
						   && Math.Abs(sensorPosition.X) < centerTolerance && Math.Abs(sensorPosition.Y) < centerTolerance;

			bool outside = Scale(sensorPosition).MagnitudeSquared > 1.0;
			// heading·p̂ is −1 when the sensor looks straight at the center. The allowed deviation
			// is CenterTolerance / SemimajorAxisLength.
			bool pointsAtCenter = Math.Abs(sensorHeading.Dot(sensorPosition.Normalize()) + 1.0) < centerTolerance / SemimajorAxisLength;

			double radius = 1.0;
			double alongAxis = 1.0;
			if (onXAxis || isSphere)
			{
				radius = semiaxes.Y;
				alongAxis = semiaxes.X;
			}
			else if (onYAxis)
			{
				radius = semiaxes.X;
				alongAxis = semiaxes.Y;
			}
			else if (onZAxis)
			{
				radius = semiaxes.X;
				alongAxis = semiaxes.Z;
			}

			bool result = false;
			if (isSphere || onXAxis || onYAxis || onZAxis)
			{
				if (outside && pointsAtCenter)
				{
					// sqrt(|p|² − alongAxis²) is the tangent-line length for a sphere, so
					// atan(radius / that) is its angular radius. Example: radius 1 seen from
					// distance 2 gives atan(1/√3) = 30°.
					double tangentAngle = Math.Atan(radius / Math.Sqrt(sensorPosition.Magnitude * sensorPosition.Magnitude - alongAxis * alongAxis));
					// The angular tolerance is the angle SurfaceTolerance subtends at distance
					// radius.
					result = Math.Abs(tangentAngle - halfAngle) < surfaceTolerance / radius;
				}
			}

			return result;
		}

		/// <summary>
		/// Compute the grazing altitude location between two cartographic locations.
		/// </summary>
		/// <param name="initial">A first <see cref="Cartographic" /> position </param>
		/// <param name="final">A second <see cref="Cartographic" /> position </param>
		/// <returns> The lowest position along the line between the two locations. </returns>
		public Cartographic GrazingAltitudeLocation(Cartographic initial, Cartographic final)
		{
			return ComputeGrazingAltitudeLocation(initial, final);
		}

		/// <summary>
		/// Compute the grazing altitude between two cartographic locations.
		/// </summary>
		/// <param name="initial">A first <see cref="Cartographic" /> position </param>
		/// <param name="final">A second <see cref="Cartographic" /> position </param>
		/// <returns> The grazing altitude, in meters </returns>
		public double GrazingAltitude(Cartographic initial, Cartographic final)
		{
			return GrazingAltitudeLocation(initial, final).Height;
		}

		/// <summary>
		/// Compute the grazing altitude location in a particular direction.
		/// </summary>
		/// <param name="location">An observer <see cref="Cartographic" /> position </param>
		/// <param name="direction"> A <see cref="VALLELOR.Foundation.Coordinates.UnitCartesian" /> in the observer cartesian frame </param>
		/// <returns> The closest <see cref="Cartographic" /> along the ray defined by the point position and direction. </returns>
		public Cartographic GrazingAltitudeLocation(Cartographic location, UnitCartesian direction)
		{
			Cartesian p = CartographicToCartesian(location);
			return ComputeGrazingAltitudeLocation(location, p, direction);
		}

		/// <summary>
		/// Compute the grazing altitude of a particular direction.
		/// </summary>
		/// <param name="location">An observer <see cref="Cartographic" /> position </param>
		/// <param name="direction"> A <see cref="VALLELOR.Foundation.Coordinates.UnitCartesian" /> direction, in meters </param>
		/// <returns> The smallest height along the line defined by the <see cref="Cartographic" /> position and direction. </returns>
		public double GrazingAltitude(Cartographic location, UnitCartesian direction)
		{
			return GrazingAltitudeLocation(location, direction).Height;
		}

		/// <summary>
		/// Compute both of the grazing position rays between a sensor and this ellipsoid.
		/// </summary>
		/// <param name="point">The observer position </param>
		/// <param name="direction">The specified heading (e.g., nadir is the normalized negative position)</param>
		public Cartesian[] GrazingAngleLocations(Cartesian point, UnitCartesian direction)
		{
			// ComputeGrazingAngleLocations returns zero or two pairs, or throws.
			KeyValuePair<double, Cartesian>[] pairs = ComputeGrazingAngleLocations(point, direction);

			// Return a new array with the locations
			if (pairs.Length == 2)
			{
				return new Cartesian[] { pairs[0].Value, pairs[1].Value }; 
			}
			else
			{
				return new Cartesian[0];
			}

		}

		/// <summary>
		/// Compute the grazing angles of a particular direction
		/// </summary>
		/// <param name="point">The observer position </param>
		/// <param name="direction">The specified heading (e.g., nadir is the normalized negative position)</param>
		/// <returns>The grazing angles, in radians, or an empty array if there are none</returns>
		public double[] GrazingAngles(Cartesian point, UnitCartesian direction)
		{
			KeyValuePair<double, Cartesian>[] pairs = ComputeGrazingAngleLocations(point, direction);

			// Return a new array with the angles
			if (pairs.Length == 0)
			{
				return new double[0]; 
			}
			else
			{
				// Keys are cosines between the direction and the lines of sight to the two points.
				// The first key is the larger, so the first angle is the smaller.
				return new double[] { Math.Acos(pairs[0].Key), Math.Acos(pairs[1].Key) }; 
			}
		}

		/// <summary>
		/// Compute the apparent angular size of a spheroid from observer location.
		/// </summary>
		/// <param name="point">The observer position </param>
		/// <returns>The grazing angles, in radians</returns>
		public double[] ApparentAngularSize(Cartesian point)
		{
			// Looking at the center, both angles are the apparent angular radius along the
			// extremes. Example: a sphere of radius R seen from 2R gives 30°.
			return GrazingAngles(point, point.Invert().Normalize());
		}

		/// <summary>
		/// Computes the intersections of a ray (line segment) with the surface of this ellipsoid.
		/// </summary>
		/// <param name="position">
		/// Position of a point at the ray origin
		/// </param>
		/// <param name="direction">
		/// Unit vector describing the direction of the ray
		/// </param>
		/// <returns>
		/// An array containing the zero, one, or two roots defining the intersection positions of the ray with the surface of
		/// this ellipsoid.
		/// </returns>
		public double[] Intersections(Cartesian position, UnitCartesian direction)
		{
			Cartesian pos = Scale(position);
			Cartesian dir = Scale(direction);
			// In scaled space |P + t·D|² = 1 gives D²t² + 2P·D·t + P² − 1 = 0. direction is unit
			// length unscaled, so each root is a distance in meters along it; negative roots lie
			// behind the origin.
			return QuadraticRealPolynomial.RealRoots(dir.MagnitudeSquared, 2.0 * pos.Dot(dir), pos.MagnitudeSquared - 1.0);
		}
		#endregion
		#region Projections

		/// <summary>
		/// Computes the position scaled by the geodetic surface normal defined by the position.
		/// </summary>
		/// <param name="position">
		/// The position
		/// </param>
		/// <returns></returns>
		public Cartesian RadialProjection(Cartesian position)
		{
			// Dividing by Norm keeps the direction from the center and makes NormSquared equal 1.
			return position / Norm(position);
		}

		/// <summary>
		/// This function projects a cartesian position onto the surface of the ellipsoid.
		/// </summary>
		/// <param name="position">
		/// The position
		/// </param>
		public Cartesian SurfaceProjection(Cartesian position)
		{
			// Project the vector to the surface of the ellipsoid.
			Cartesian pos = Scale(position);
			double x0 = pos.X * pos.X;
			double y0 = pos.Y * pos.Y;
			double z0 = pos.Z * pos.Z;
			double magSquared = x0 + y0 + z0;
			double scaleFactor = Math.Sqrt(1.0 / magSquared);
			Cartesian projectPositionOntoscaledPosition = scaleFactor * position;
			// The comparison uses the scaled norm. With the default 0.1, a point less than about
			// 0.32 of the way from center to surface takes the radial-projection branch; only the
			// exact center throws.
			if (magSquared >= m_centerToleranceSquared)
			{
				// Newton iteration for the multiplier k in
				// F = x^2 / (1 + k * a_x)^2 + y^2 / (1 + k * a_y)^2 + z^2 / (1 + k * a_z)^2 - 1 = 0,
				// where x, y, z are the scaled coordinates and a_x, a_y, a_z are the
				// inverse squared semiaxis lengths.

				Cartesian gradient = Gradient(projectPositionOntoscaledPosition);
				double r = position.Magnitude;
				// The surface point satisfies p − s = delta·s/a² = delta·gradient(s)/2. The
				// starting delta is therefore |p − s| / (|gradient|/2), with |p − s| estimated
				// from the radial projection as (1 − scaleFactor)·r.
				double delta = ((1.0 - scaleFactor) * r) / (0.5 * gradient.Magnitude);

				double F;
				double dF;
				double deltaDelta = 0.0;
				double inversesemiaxislengthsquaredx;
				double inversesemiaxislengthsquaredy;
				double inversesemiaxislengthsquaredz;
				do
				{
					// The first pass subtracts zero, so F and dF are evaluated at the starting
					// guess.
					delta -= deltaDelta;

					// Each factor is 1/(1 + delta/a_i²). The surface point is p_i times it, and F
					// measures that point's scaled norm minus one.
					inversesemiaxislengthsquaredx = 1.0 / (1.0 + (delta * m_oneOverSemiaxisLengthsSquared.X));
					inversesemiaxislengthsquaredy = 1.0 / (1.0 + (delta * m_oneOverSemiaxisLengthsSquared.Y));
					inversesemiaxislengthsquaredz = 1.0 / (1.0 + (delta * m_oneOverSemiaxisLengthsSquared.Z));

					double invDeltaPlusSemiaxisLengthSquared_x_Squared = inversesemiaxislengthsquaredx * inversesemiaxislengthsquaredx;
					double invDeltaPlusSemiaxisLengthSquared_y_Squared = inversesemiaxislengthsquaredy * inversesemiaxislengthsquaredy;
					double invDeltaPlusSemiaxisLengthSquared_z_Squared = inversesemiaxislengthsquaredz * inversesemiaxislengthsquaredz;

					double invDeltaPlusSemiaxisLengthSquared_x_Cubed = invDeltaPlusSemiaxisLengthSquared_x_Squared * inversesemiaxislengthsquaredx;
					double invDeltaPlusSemiaxisLengthSquared_y_Cubed = invDeltaPlusSemiaxisLengthSquared_y_Squared * inversesemiaxislengthsquaredy;
					double invDeltaPlusSemiaxisLengthSquared_z_Cubed = invDeltaPlusSemiaxisLengthSquared_z_Squared * inversesemiaxislengthsquaredz;

					F = (x0 * invDeltaPlusSemiaxisLengthSquared_x_Squared) + (y0 * invDeltaPlusSemiaxisLengthSquared_y_Squared)
						+ (z0 * invDeltaPlusSemiaxisLengthSquared_z_Squared) - 1.0;

					dF = -2.0 * ((x0 * invDeltaPlusSemiaxisLengthSquared_x_Cubed * m_oneOverSemiaxisLengthsSquared.X)
								 + (y0 * invDeltaPlusSemiaxisLengthSquared_y_Cubed * m_oneOverSemiaxisLengthsSquared.Y) + (z0 * invDeltaPlusSemiaxisLengthSquared_z_Cubed
										  * m_oneOverSemiaxisLengthsSquared.Z));

					// Newton step. The loop continues until |F| is at most 1e-12.
					deltaDelta = F / dF;
				} while (Math.Abs(F) > 1.0e-12);

				// Uses the factors from the last pass, at the delta that met the tolerance.
				return new Cartesian(position.X * inversesemiaxislengthsquaredx, position.Y * inversesemiaxislengthsquaredy,
									 position.Z * inversesemiaxislengthsquaredz);
			}
			else
			{
				if (!position.HasZeroMagnitude)
				{
					return projectPositionOntoscaledPosition;
				}
				else
				{
					throw new InvalidOperationException(CoreLocalization.PositionsNearCenterNotSupported);
				}
			}
		}

		/// <summary>
		///  This function projects an motion state onto the ellipsoid.
		/// </summary>
		/// <param name="motion"></param>
		/// <param name="order"></param>
		public Motion<Cartesian> SurfaceProjection(Motion<Cartesian> motion, int order)
		{
			// order is capped by the motion's own order. Below 1 gives position only, 1 adds
			// velocity, and 2 or more adds acceleration.
			order = Math.Min(motion.Order, order);

			if (order < 1)
			{
				Cartesian surface;
				SurfaceProjectionCartesian(motion.Value, nullCartesian, nullCartesian, out surface, ref nullCartesian, ref nullCartesian);
				return new Motion<Cartesian>(surface);
			}

			if (order >= 2)
			{
				Cartesian surface;
				Nullable<Cartesian> velocity = nonNullCartesian;
				Nullable<Cartesian> acceleration = nonNullCartesian;
				SurfaceProjectionCartesian(motion.Value, motion.FirstDerivative, motion.SecondDerivative, out surface, ref velocity, ref acceleration);
				return new Motion<Cartesian>(surface, velocity.Value, acceleration.Value);
			}

			Cartesian surfaceBasic;
			Nullable<Cartesian> velocityBasic = nonNullCartesian;
			SurfaceProjectionCartesian(motion.Value, motion.FirstDerivative, nullCartesian, out surfaceBasic, ref velocityBasic, ref nullCartesian);
			return new Motion<Cartesian>(surfaceBasic, velocityBasic.Value);
		}

		/// <summary>
		/// This function projects cartesian position, velocity, acceleration vectors onto the
		/// specified ellipsoid.  The surface position, velocity, and acceleration vectors are
		/// returned.  Velocity and acceleration are optional.  If not specified, they will
		/// not be computed.
		/// 
		/// This projection assumes that the point is in the same coordinate frame as this ellipsoid.
		/// </summary>
		private void SurfaceProjectionCartesian(Cartesian position, Nullable<Cartesian> velocity, Nullable<Cartesian> acceleration, out Cartesian surfacePosition, ref Nullable<Cartesian> surfaceVelocity, ref Nullable<Cartesian> surfaceAcceleration)
		{
			// Project the vector to the surface of the ellipsoid.
			Cartesian pos = Scale(position);
			double x0 = pos.X * pos.X;
			double y0 = pos.Y * pos.Y;
			double z0 = pos.Z * pos.Z;
			double magSquared = x0 + y0 + z0;
			double scaleFactor = Math.Sqrt(1.0 / magSquared);
			Cartesian projectPositionOntoscaledPosition = scaleFactor * position;
			if (magSquared >= m_centerToleranceSquared)
			{
				Cartesian gradient = Gradient(projectPositionOntoscaledPosition);
				double r = position.Magnitude;
				double delta = ((1.0 - scaleFactor) * r) / (0.5 * gradient.Magnitude);

				double F;
				double gradientSum;
				double dF;
				double deltaDelta = 0.0;
				double inversesemiaxislengthsquaredx;
				double inversesemiaxislengthsquaredy;
				double inversesemiaxislengthsquaredz;
				double invDeltaPlusSemiaxisLengthSquared_x_Squared;
				double invDeltaPlusSemiaxisLengthSquared_y_Squared;
				double invDeltaPlusSemiaxisLengthSquared_z_Squared;
				double invDeltaPlusSemiaxisLengthSquared_x_Cubed;
				double invDeltaPlusSemiaxisLengthSquared_y_Cubed;
				double invDeltaPlusSemiaxisLengthSquared_z_Cubed;
				do
				{
					delta -= deltaDelta;

					inversesemiaxislengthsquaredx = 1.0 / (1.0 + (delta * m_oneOverSemiaxisLengthsSquared.X));
					inversesemiaxislengthsquaredy = 1.0 / (1.0 + (delta * m_oneOverSemiaxisLengthsSquared.Y));
					inversesemiaxislengthsquaredz = 1.0 / (1.0 + (delta * m_oneOverSemiaxisLengthsSquared.Z));

					invDeltaPlusSemiaxisLengthSquared_x_Squared = inversesemiaxislengthsquaredx * inversesemiaxislengthsquaredx;
					invDeltaPlusSemiaxisLengthSquared_y_Squared = inversesemiaxislengthsquaredy * inversesemiaxislengthsquaredy;
					invDeltaPlusSemiaxisLengthSquared_z_Squared = inversesemiaxislengthsquaredz * inversesemiaxislengthsquaredz;

					invDeltaPlusSemiaxisLengthSquared_x_Cubed = invDeltaPlusSemiaxisLengthSquared_x_Squared * inversesemiaxislengthsquaredx;
					invDeltaPlusSemiaxisLengthSquared_y_Cubed = invDeltaPlusSemiaxisLengthSquared_y_Squared * inversesemiaxislengthsquaredy;
					invDeltaPlusSemiaxisLengthSquared_z_Cubed = invDeltaPlusSemiaxisLengthSquared_z_Squared * inversesemiaxislengthsquaredz;

					F = (x0 * invDeltaPlusSemiaxisLengthSquared_x_Squared) + (y0 * invDeltaPlusSemiaxisLengthSquared_y_Squared)
						+ (z0 * invDeltaPlusSemiaxisLengthSquared_z_Squared) - 1.0;

					gradientSum = (x0 * invDeltaPlusSemiaxisLengthSquared_x_Cubed * m_oneOverSemiaxisLengthsSquared.X)
								  + (y0 * invDeltaPlusSemiaxisLengthSquared_y_Cubed * m_oneOverSemiaxisLengthsSquared.Y) + (z0 * invDeltaPlusSemiaxisLengthSquared_z_Cubed
										   * m_oneOverSemiaxisLengthsSquared.Z);

					dF = -2.0 * gradientSum;

					deltaDelta = F / dF;
				} while (Math.Abs(F) > 1.0e-12);

				surfacePosition = new Cartesian(position.X * inversesemiaxislengthsquaredx, position.Y * inversesemiaxislengthsquaredy,
												position.Z * inversesemiaxislengthsquaredz);

				// Compute velocities
				if (velocity != null && surfaceVelocity != null)
				{
					// Derivatives are produced only when both the input derivative and the ref
					// slot carry a value; callers request one by passing a non-null slot.
					Cartesian unscaleVelocity = Scale(velocity.Value);
					double x0unscale_x0dot = (pos.X * unscaleVelocity.X) * invDeltaPlusSemiaxisLengthSquared_x_Squared;
					double y0unscale_y0dot = (pos.Y * unscaleVelocity.Y) * invDeltaPlusSemiaxisLengthSquared_y_Squared;
					double z0unscale_z0dot = (pos.Z * unscaleVelocity.Z) * invDeltaPlusSemiaxisLengthSquared_z_Squared;

					// Implicit differentiation of F(delta, p) = 0. ∂F/∂p·ṗ is 2·Σ
					// pos_i·vel_i·factor_i² in scaled terms and ∂F/∂delta is −2·gradientSum, so
					// adot is their ratio as written.
					double adot = (x0unscale_x0dot + y0unscale_y0dot + z0unscale_z0dot) / gradientSum;

					gradient = Gradient(surfacePosition);
					// Differentiating s_i = p_i·factor_i gives ṡ_i = factor_i·(ṗ_i −
					// adot·s_i/a_i²). s_i/a_i² is half the gradient at the surface point.
					double dot_vx = (velocity.Value.X - (adot * 0.5 * gradient.X)) * inversesemiaxislengthsquaredx;
					double dot_vy = (velocity.Value.Y - (adot * 0.5 * gradient.Y)) * inversesemiaxislengthsquaredy;
					double dot_vz = (velocity.Value.Z - (adot * 0.5 * gradient.Z)) * inversesemiaxislengthsquaredz;

					surfaceVelocity = new Cartesian(dot_vx, dot_vy, dot_vz);
					if (acceleration != null && surfaceAcceleration != null)
					{
						Cartesian unscaleAcceleration = Scale(acceleration.Value);

						double accelNumerator = ((pos.X * unscaleAcceleration.X) + (unscaleVelocity.X * unscaleVelocity.X)) * invDeltaPlusSemiaxisLengthSquared_x_Squared
												+ ((pos.Y * unscaleAcceleration.Y) + (unscaleVelocity.Y * unscaleVelocity.Y)) * invDeltaPlusSemiaxisLengthSquared_y_Squared
												+ ((pos.Z * unscaleAcceleration.Z) + (unscaleVelocity.Z * unscaleVelocity.Z)) * invDeltaPlusSemiaxisLengthSquared_z_Squared
												- 4.0 * adot * ((pos.X * unscaleVelocity.X * invDeltaPlusSemiaxisLengthSquared_x_Cubed * m_oneOverSemiaxisLengthsSquared.X)
																+ (pos.Y * unscaleVelocity.Y * invDeltaPlusSemiaxisLengthSquared_y_Cubed * m_oneOverSemiaxisLengthsSquared.Y)
																+ (pos.Z * unscaleVelocity.Z * invDeltaPlusSemiaxisLengthSquared_z_Cubed * m_oneOverSemiaxisLengthsSquared.Z))
												+ 3.0 * adot * adot
												* ((x0 * invDeltaPlusSemiaxisLengthSquared_x_Squared
													* invDeltaPlusSemiaxisLengthSquared_x_Squared
													* m_oneOverSemiaxisLengthsSquared.X
													* m_oneOverSemiaxisLengthsSquared.X)
												   + (y0 * invDeltaPlusSemiaxisLengthSquared_y_Squared
													  * invDeltaPlusSemiaxisLengthSquared_y_Squared
													  * m_oneOverSemiaxisLengthsSquared.Y
													  * m_oneOverSemiaxisLengthsSquared.Y)
												   + (z0 * invDeltaPlusSemiaxisLengthSquared_z_Squared
													  * invDeltaPlusSemiaxisLengthSquared_z_Squared
													  * m_oneOverSemiaxisLengthsSquared.Z
													  * m_oneOverSemiaxisLengthsSquared.Z));

						// Second derivative of delta, from differentiating the adot relation once
						// more.
						double accelFact = accelNumerator / gradientSum;

						Cartesian dot_vGradient = Gradient(surfaceVelocity.Value);

						// Second derivative of s_i = p_i·factor_i. adot·Gradient(ṡ) equals
						// 2·adot·ṡ_i/a_i², which gathers both product-rule cross terms.
						double dot_axdddot = (acceleration.Value.X - (adot * dot_vGradient.X)
											  - (accelFact * 0.5 * gradient.X))
											 * inversesemiaxislengthsquaredx;
						double dot_aydddot = (acceleration.Value.Y - (adot * dot_vGradient.Y)
											  - (accelFact * 0.5 * gradient.Y))
											 * inversesemiaxislengthsquaredy;
						double dot_azdddot = (acceleration.Value.Z - (adot * dot_vGradient.Z)
											  - (accelFact * 0.5 * gradient.Z))
											 * inversesemiaxislengthsquaredz;

						surfaceAcceleration = new Cartesian(dot_axdddot, dot_aydddot, dot_azdddot);
					}
				}
			}
			else
			{
				if (!position.HasZeroMagnitude)
				{
					surfacePosition = projectPositionOntoscaledPosition;
					// In this branch the derivative slots come back null, so a caller reading
					// their Value gets InvalidOperationException.
					surfaceVelocity = null;
					surfaceAcceleration = null;
				}
				else
				{
					throw new InvalidOperationException(CoreLocalization.PositionsNearCenterNotSupported);
				}
			}
		}

		/// <summary>
		/// This function projects a Cartographic position onto the specified ellipsoid.
		/// </summary>
		/// <param name="cartographic">
		/// The Cartographic position
		/// </param>
		public Cartesian SurfaceProjection(Cartographic cartographic)
		{
			Cartesian surfacePosition;
			SurfaceProjectionCartographic(cartographic, nullCartographic, nullCartographic, out surfacePosition,
										  ref nullCartesian, ref nullCartesian);
			return surfacePosition;
		}

		/// <summary>
		///  This function projects an cartographic motion state onto the ellipsoid.
		/// </summary>
		/// <param name="cartographicMotion"></param>
		/// <param name="order"></param>
		[CSToJavaRename("SurfaceProjectionCartographic")]
		public Motion<Cartesian> SurfaceProjection(Motion<Cartographic> cartographicMotion, int order)
		{
			order = Math.Min(cartographicMotion.Order, order);

			if (order < 1)
			{
				Cartesian surface;
				SurfaceProjectionCartographic(cartographicMotion.Value, nullCartographic, nullCartographic, out surface, ref nullCartesian, ref nullCartesian);
				return new Motion<Cartesian>(surface);
			}

			if (order >= 2)
			{
				Cartesian surface;
				Nullable<Cartesian> velocity = nonNullCartesian;
				Nullable<Cartesian> acceleration = nonNullCartesian;
				SurfaceProjectionCartographic(cartographicMotion.Value, cartographicMotion.FirstDerivative, cartographicMotion.SecondDerivative, out surface, ref velocity, ref acceleration);
				return new Motion<Cartesian>(surface, velocity.Value, acceleration.Value);
			}

			Cartesian surfaceBasic;
			Nullable<Cartesian> velocityBasic = nonNullCartesian;
			SurfaceProjectionCartographic(cartographicMotion.Value, cartographicMotion.FirstDerivative, nullCartographic, out surfaceBasic, ref velocityBasic, ref nullCartesian);
			return new Motion<Cartesian>(surfaceBasic, velocityBasic.Value);
		}

		/// <summary>
		/// This function projects the positions, velocities, and accelerations defined in a cartographic frame
		/// onto the surface of the ellipsoid
		/// </summary>
		private void SurfaceProjectionCartographic(Cartographic position, Nullable<Cartographic> velocity,
												   Nullable<Cartographic> acceleration, out Cartesian surfacePosition, ref Nullable<Cartesian> surfaceVelocity,
												   ref Nullable<Cartesian> surfaceAcceleration)
		{
			// Height is ignored; the result is the surface point whose geodetic normal matches the
			// latitude and longitude.
			Nullable<Cartesian> normalVelocity = surfaceVelocity == null ? nullCartesian : nonNullCartesian;
			Nullable<Cartesian> normalAcceleration = surfaceAcceleration == null ? nullCartesian : nonNullCartesian;

			UnitCartesian normal;
			SurfaceNormalMotionCartographic(position, velocity, acceleration, out normal, ref normalVelocity,
											ref normalAcceleration);

			SurfaceMotion(normal, normalVelocity, normalAcceleration, out surfacePosition, ref surfaceVelocity, ref surfaceAcceleration);
		}
		#endregion
		#region Map projections

		/// <summary>
		/// Converts a longitude and latitude on this ellipsoid to Universal Transverse Mercator coordinates.
		/// </summary>
		/// <param name="longitude">The longitude, in radians</param>
		/// <param name="latitude">The latitude, in radians</param>
		/// <returns>The Universal Transverse Mercator coordinates</returns>
		public UniversalTransverseMercator CartographicToUniversalTransverseMercator(double longitude, double latitude)
		{
			double zoneWidth = Trig.DegreesToRadians(6.0);
			longitude = Trig.NegativePiToPi(longitude);
			// floor(lon/6°) plus 31 gives the zone. Example: 10°E gives index 1, zone 32, central
			// meridian 9°.
			double zoneIndex = Math.Floor(longitude / zoneWidth);

			// Zone exceptions for southwest Norway and Svalbard.
			if (zoneIndex == 0.0 && longitude >= Trig.DegreesToRadians(3.0) && latitude > Trig.DegreesToRadians(56.0) && latitude < Trig.DegreesToRadians(64.0))
			{
				// Index 0 covers 0° to 6°E. From 3°E, between 56° and 64° latitude, it moves to
				// zone 32.
				zoneIndex++;
			}
			else if (zoneIndex == 1.0 && latitude > Trig.DegreesToRadians(72.0))
			{
				// Above 72°, index 1 goes to zone 31 below 9°E and to 33 otherwise. Index 3 splits
				// into 33 or 35 at 21°E, and index 5 into 35 or 37 at 33°E.
				zoneIndex = longitude < Trig.DegreesToRadians(9.0) ? zoneIndex - 1.0 : zoneIndex + 1.0;
			}
			else if (zoneIndex == 3.0 && latitude > Trig.DegreesToRadians(72.0))
			{
				zoneIndex = longitude < Trig.DegreesToRadians(21.0) ? zoneIndex - 1.0 : zoneIndex + 1.0;
			}
			else if (zoneIndex == 5.0 && latitude > Trig.DegreesToRadians(72.0))
			{
				zoneIndex = longitude < Trig.DegreesToRadians(33.0) ? zoneIndex - 1.0 : zoneIndex + 1.0;
			}

			// The central meridian follows the adjusted index, so deltaLongitude can exceed 3° in
			// the exception areas.
			double centralMeridian = zoneWidth * (zoneIndex + 0.5);
			double deltaLongitude = longitude - centralMeridian;

			// X is read as the equatorial semiaxis and Z as the polar one; Y is not used.
			double semimajor = m_semiaxisLengths.X;
			double semiminor = m_semiaxisLengths.Z;
			double semimajorSquared = m_semiaxisLengthsSquared.X;
			double semiminorSquared = m_semiaxisLengthsSquared.Z;
			double difference = semimajorSquared - semiminorSquared;
			double secondEccentricitySquared = difference / semiminorSquared;

			double cosLatitude = Math.Cos(latitude);
			double sinLatitude = Math.Sin(latitude);
			double tanLatitude = sinLatitude / cosLatitude;
			double deltaLongitudeSquared = deltaLongitude * deltaLongitude;
			double cosSquared = cosLatitude * cosLatitude;
			double sinSquared = sinLatitude * sinLatitude;
			double sinCos = sinLatitude * cosLatitude;
			double tanSquared = tanLatitude * tanLatitude;
			// a²/sqrt(a² − (a² − b²)·sin²φ) equals a/sqrt(1 − e²sin²φ), the prime-vertical radius.
			// eta is e'²·cos²φ.
			double radius = semimajorSquared / Math.Sqrt(semimajorSquared - difference * sinSquared);
			double eta = secondEccentricitySquared * cosSquared;
			double term = deltaLongitudeSquared * cosSquared;

			// Series evaluated from the highest order inward; each line is one order lower in term
			// = Δλ²·cos²φ, so the lines must stay in this order.
			double easting = term * (61.0 - tanSquared * (479.0 - tanSquared * (179.0 - tanSquared))) / 42.0;
			easting = term * (5.0 - tanSquared * (18.0 - tanSquared) + eta * (14.0 - 58.0 * tanSquared + eta * (13.0 - 64.0 * tanSquared + eta * (4.0 - 24.0 * tanSquared))) + easting) / 20.0;
			easting = term * (1.0 - tanSquared + eta + easting) / 6.0;
			// 0.9996 is the UTM scale factor on the central meridian.
			easting = deltaLongitude * radius * cosLatitude * 0.9996 * (1.0 + easting);

			double arcLength = ComputeMeridionalArcLength(latitude, semimajor, semiminor, sinCos, sinSquared);

			double northing = term * (1385.0 - tanSquared * (3111.0 - tanSquared * (543.0 - tanSquared))) / 56.0;
			northing = term * (61.0 - tanSquared * (58.0 - tanSquared) + eta * (270.0 - 330.0 * tanSquared + eta * (445.0 - 680.0 * tanSquared + eta * (324.0 - 600.0 * tanSquared + eta * (88.0 - 192.0 * tanSquared)))) + northing) / 30.0;
			northing = term * (5.0 - tanSquared + eta * (9.0 + 4.0 * eta) + northing) / 12.0;
			northing = radius * deltaLongitudeSquared * sinCos * (1.0 + northing) / 2.0;
			northing = 0.9996 * (arcLength + northing);

			int zone = (int)zoneIndex + 31;
			// Southern latitudes get the 10,000,000 m false northing. Latitude exactly 0 counts as
			// North.
			if (latitude < 0.0)
			{
				return new UniversalTransverseMercator(zone, PoleIndicator.South, 500000.0 + easting, 1.0e7 + northing);
			}

			// The 500,000 m false easting places the central meridian at the middle of the zone.
			return new UniversalTransverseMercator(zone, PoleIndicator.North, 500000.0 + easting, northing);
		}

		/// <summary>
		/// Converts cartographic coordinates on this ellipsoid to Universal Transverse Mercator coordinates.
		/// </summary>
		/// <param name="coordinates">The cartographic coordinates</param>
		/// <returns>The Universal Transverse Mercator coordinates</returns>
		public UniversalTransverseMercator CartographicToUniversalTransverseMercator(Cartographic coordinates)
		{
			return CartographicToUniversalTransverseMercator(coordinates.Longitude, coordinates.Latitude);
		}

		/// <summary>
		/// Converts Universal Transverse Mercator coordinates to cartographic coordinates on this ellipsoid.
		/// </summary>
		/// <param name="zone">The zone number</param>
		/// <param name="hemisphere">The hemisphere</param>
		/// <param name="easting">The easting, in meters</param>
		/// <param name="northing">The northing, in meters</param>
		/// <returns>The cartographic coordinates, with zero height</returns>
		public Cartographic UniversalTransverseMercatorToCartographic(int zone, PoleIndicator hemisphere, double easting, double northing)
		{
			double zoneWidth = Trig.DegreesToRadians(6.0);

			double semimajor = m_semiaxisLengths.X;
			double semiminor = m_semiaxisLengths.Z;
			double semimajorSquared = m_semiaxisLengthsSquared.X;
			double semiminorSquared = m_semiaxisLengthsSquared.Z;
			double difference = semimajorSquared - semiminorSquared;
			double eccentricitySquared = difference / semimajorSquared;
			double secondEccentricitySquared = difference / semiminorSquared;

			double arcLength = (hemisphere == PoleIndicator.South ? northing - 1.0e7 : northing) / 0.9996;
			// Starting guess: arc length divided by a.
			double footLatitude = arcLength / semimajor;
			double correction;
			do
			{
				double cosFoot = Math.Cos(footLatitude);
				double sinFoot = Math.Sin(footLatitude);
				double sinCosFoot = sinFoot * cosFoot;
				double sinSquaredFoot = sinFoot * sinFoot;
				double factor = 1.0 - eccentricitySquared * sinSquaredFoot;
				// Newton step on M(φ) − target. (1 − e²sin²φ)^(3/2) / ((1 − e²)·a) is 1 over the
				// meridional radius, which is dM/dφ. The 1e-11 rad stop is about 0.06 mm on a
				// 6378137 m axis.
				correction = (ComputeMeridionalArcLength(footLatitude, semimajor, semiminor, sinCosFoot, sinSquaredFoot) - arcLength)
							 * (factor * Math.Sqrt(factor)) / (1.0 - eccentricitySquared) / semimajor;
				footLatitude -= correction;
			} while (Math.Abs(correction) >= 1.0e-11);

			double cosLatitude = Math.Cos(footLatitude);
			double sinLatitude = Math.Sin(footLatitude);
			double tanLatitude = sinLatitude / cosLatitude;
			double cosSquared = cosLatitude * cosLatitude;
			double sinSquared = sinLatitude * sinLatitude;
			double tanSquared = tanLatitude * tanLatitude;
			double radius = semimajorSquared / Math.Sqrt(semimajorSquared - difference * sinSquared);
			double eta = secondEccentricitySquared * cosSquared;
			// Inverse of zone = index + 31, with the central meridian at the middle of the zone.
			// Example: zone 32 gives 6°·31.5 − 180° = 9°. The given zone is used as is; the Norway
			// and Svalbard exceptions are not reapplied.
			double centralMeridian = zoneWidth * (zone - 0.5) - Math.PI;
			double offsetEasting = easting - 500000.0;
			double ratio = offsetEasting / (radius * 0.9996);
			double ratioSquared = ratio * ratio;

			double longitude = ratioSquared * (61.0 + tanSquared * (662.0 + tanSquared * (1320.0 + 720.0 * tanSquared))) / 42.0;
			longitude = ratioSquared * (5.0 + tanSquared * (28.0 + 24.0 * tanSquared) + eta * (6.0 + 8.0 * tanSquared - eta * (3.0 - 4.0 * tanSquared + eta * (4.0 - 24.0 * tanSquared))) - longitude) / 20.0;
			longitude = ratioSquared * (1.0 + 2.0 * tanSquared + eta - longitude) / 6.0;
			longitude = centralMeridian + ratio * (1.0 - longitude) / cosLatitude;

			// nu/(1 + eta) equals the meridional radius.
			double meridionalRadius = radius / (1.0 + eta);

			double latitude = ratioSquared * (1385.0 + tanSquared * (3633.0 + tanSquared * (4095.0 + 1575.0 * tanSquared))) / 56.0;
			latitude = ratioSquared * (61.0 + tanSquared * (90.0 + 45.0 * tanSquared) + eta * (46.0 - tanSquared * (252.0 + 90.0 * tanSquared) - eta * (3.0 + tanSquared * (66.0 - 225.0 * tanSquared) - eta * (100.0 + 84.0 * tanSquared - eta * (88.0 - 192.0 * tanSquared)))) - latitude) / 30.0;
			latitude = ratioSquared * (5.0 + 3.0 * tanSquared + eta * (1.0 - 9.0 * tanSquared - 4.0 * eta) - latitude) / 12.0;
			// 1.9992 is 2 × 0.9996.
			latitude = footLatitude - tanLatitude * offsetEasting * ratio * (1.0 - latitude) / (1.9992 * meridionalRadius);

			return new Cartographic(longitude, latitude, 0.0);
		}

		/// <summary>
		/// Converts Universal Transverse Mercator coordinates to cartographic coordinates on this ellipsoid.
		/// </summary>
		/// <param name="coordinates">The Universal Transverse Mercator coordinates</param>
		/// <returns>The cartographic coordinates, with zero height</returns>
		public Cartographic UniversalTransverseMercatorToCartographic(UniversalTransverseMercator coordinates)
		{
			return UniversalTransverseMercatorToCartographic(coordinates.Zone, coordinates.Hemisphere, coordinates.Easting, coordinates.Northing);
		}

		/// <summary>
		/// Computes the length of the meridional arc from the equator to the given latitude.
		/// </summary>
		private double ComputeMeridionalArcLength(double latitude, double a, double b, double sc, double s2)
		{
			// Series in n = (a − b)/(a + b), truncated at n⁵.
			double n = (a - b) / (a + b);
			double n2 = n * n;
			double n3 = n * n2;
			double n4 = n2 * n2;
			double n5 = n * n4;
			double n3MinusN4 = n3 - n4;
			double oneMinusN = 1.0 - n;
			double first = a * oneMinusN * (1.0 + 5.0 * n2 / 4.0 + 81.0 * n4 / 64.0);
			double second = 3.0 * a * (n - n2 + 7.0 * n3MinusN4 / 8.0 + 55.0 * n5 / 64.0);
			double third = 15.0 * a * oneMinusN * (n2 + 3.0 * n4 / 4.0) / 4.0;
			double fourth = 35.0 * a * (n3MinusN4 + 11.0 * n5 / 16.0) / 24.0;
			double fifth = 315.0 * a * oneMinusN * n4 / 64.0;
			// Multiple-angle sine terms are expressed through sc = sinφcosφ and s2 = sin²φ, which
			// callers supply. At φ = 0, sc is 0 and so is the result.
			return first * latitude - sc * (second - third + 3.0 * fourth - fifth + 2.0 * s2 * (third - 8.0 * fourth + 5.0 * fifth + 4.0 * s2 * (2.0 * fourth - 3.0 * fifth * (1.0 - s2))));
		}

		/// <summary>
		/// Converts a longitude and latitude on this ellipsoid to Universal Polar Stereographic coordinates.
		/// </summary>
		/// <param name="longitude">The longitude, in radians</param>
		/// <param name="latitude">The latitude, in radians</param>
		/// <returns>The Universal Polar Stereographic coordinates</returns>
		public UniversalPolarStereographic CartographicToUniversalPolarStereographic(double longitude, double latitude)
		{
			double semimajor = m_semiaxisLengths.X;
			double semimajorSquared = m_semiaxisLengthsSquared.X;
			double semiminorSquared = m_semiaxisLengthsSquared.Z;
			double difference = semimajorSquared - semiminorSquared;
			double eccentricitySquared = difference / semimajorSquared;
			double eccentricity = Math.Sqrt(eccentricitySquared);
			double absoluteLatitude = Math.Abs(latitude);
			double sinLatitude = Math.Sin(absoluteLatitude);
			// 1.988 is 2 × 0.994, the UPS scale factor at the pole.
			double scale = 1.988 * semimajor * Math.Pow((1.0 - eccentricity) / (1.0 + eccentricity), eccentricity / 2.0) / Math.Sqrt(1.0 - eccentricitySquared);
			// Grid distance from the pole: 0 at the pole, growing toward the equator with tan(π/4
			// − |φ|/2).
			double distance = scale * Math.Pow((1.0 + eccentricity * sinLatitude) / (1.0 - eccentricity * sinLatitude), eccentricity / 2.0)
							  * Math.Tan((Constants.HalfPi - Math.Abs(absoluteLatitude)) / 2.0);
			double easting = distance * Math.Sin(longitude);
			double northing = distance * Math.Cos(longitude);

			// Grid north points away from longitude 0 in the north and toward it in the south,
			// hence the opposite northing signs. Example: longitude 0 in the north lies straight
			// below the origin.
			if (latitude < 0.0)
			{
				// The 2,000,000 m false easting and northing put the pole at the grid center.
				return new UniversalPolarStereographic(PoleIndicator.South, 2.0e6 + easting, 2.0e6 + northing);
			}

			return new UniversalPolarStereographic(PoleIndicator.North, 2.0e6 + easting, 2.0e6 - northing);
		}

		/// <summary>
		/// Converts cartographic coordinates on this ellipsoid to Universal Polar Stereographic coordinates.
		/// </summary>
		/// <param name="coordinates">The cartographic coordinates</param>
		/// <returns>The Universal Polar Stereographic coordinates</returns>
		public UniversalPolarStereographic CartographicToUniversalPolarStereographic(Cartographic coordinates)
		{
			return CartographicToUniversalPolarStereographic(coordinates.Longitude, coordinates.Latitude);
		}

		/// <summary>
		/// Converts Universal Polar Stereographic coordinates to cartographic coordinates on this ellipsoid.
		/// </summary>
		/// <param name="hemisphere">The hemisphere</param>
		/// <param name="easting">The easting, in meters</param>
		/// <param name="northing">The northing, in meters</param>
		/// <returns>The cartographic coordinates, with zero height</returns>
		public Cartographic UniversalPolarStereographicToCartographic(PoleIndicator hemisphere, double easting, double northing)
		{
			easting -= 2.0e6;
			northing -= 2.0e6;
			// At the grid center the longitude is undefined and 0 is reported.
			if (easting == 0.0 && northing == 0.0)
			{
				return new Cartographic(0.0, hemisphere == PoleIndicator.North ? Constants.HalfPi : -Constants.HalfPi, 0.0);
			}

			double semimajor = m_semiaxisLengths.X;
			double semimajorSquared = m_semiaxisLengthsSquared.X;
			double semiminorSquared = m_semiaxisLengthsSquared.Z;
			double difference = semimajorSquared - semiminorSquared;
			double eccentricitySquared = difference / semimajorSquared;
			double eccentricity = Math.Sqrt(eccentricitySquared);
			double eccentricityFourth = eccentricitySquared * eccentricitySquared;

			// Mirrors the forward sign conventions. atan2 is taken before the absolute values
			// below.
			double longitude = hemisphere == PoleIndicator.North ? Math.Atan2(easting, -northing) : Math.Atan2(easting, northing);
			easting = Math.Abs(easting);
			northing = Math.Abs(northing);
			// Divides by the |cos| or |sin| that belongs to the larger component, so the divisor
			// is never the small one. A zero component returns the other directly.
			double distance = easting == 0.0
								  ? northing
								  : northing == 0.0
										? easting
										: northing > easting
											  ? northing / Math.Abs(Math.Cos(longitude))
											  : easting / Math.Abs(Math.Sin(longitude));

			double scale = 1.988 * semimajor * Math.Pow((1.0 - eccentricity) / (1.0 + eccentricity), eccentricity / 2.0) / Math.Sqrt(1.0 - eccentricitySquared);
			// Conformal latitude from grid distance. The series below converts it to geodetic
			// latitude, nested in sin² like the arc-length series.
			double conformalLatitude = Constants.HalfPi - 2.0 * Math.Atan(distance / scale);

			double first = eccentricitySquared * (1.0 + eccentricitySquared * (2.5 + eccentricitySquared * (1.0 + 13.0 * eccentricitySquared / 30.0)) / 6.0) / 2.0;
			double second = eccentricityFourth * (7.0 + eccentricitySquared * (29.0 + 811.0 * eccentricitySquared / 48.0) / 5.0) / 48.0;
			double third = eccentricitySquared * eccentricityFourth * (7.0 / 3.0 + 81.0 * eccentricitySquared / 28.0) / 40.0;
			double fourth = 4279.0 * eccentricityFourth * eccentricityFourth / 161280.0;

			double cosConformal = Math.Cos(conformalLatitude);
			double sinConformal = Math.Sin(conformalLatitude);
			double sinSquared = sinConformal * sinConformal;
			double latitude = conformalLatitude + 2.0 * sinConformal * cosConformal
							  * (first + 2.0 * second + 3.0 * third + 4.0 * fourth
								 - 4.0 * sinSquared * (second + 4.0 * third + 10.0 * fourth - 4.0 * sinSquared * (third + 6.0 * fourth - 4.0 * fourth * sinSquared)));

			return new Cartographic(longitude, hemisphere == PoleIndicator.North ? latitude : -latitude, 0.0);
		}

		/// <summary>
		/// Converts Universal Polar Stereographic coordinates to cartographic coordinates on this ellipsoid.
		/// </summary>
		/// <param name="coordinates">The Universal Polar Stereographic coordinates</param>
		/// <returns>The cartographic coordinates, with zero height</returns>
		public Cartographic UniversalPolarStereographicToCartographic(UniversalPolarStereographic coordinates)
		{
			return UniversalPolarStereographicToCartographic(coordinates.Hemisphere, coordinates.Easting, coordinates.Northing);
		}
		#endregion
		#region Cartographic and cartesian conversions

		/// <summary>
		/// Converts a cartographic position on this ellipsoid to a cartesian position.
		/// </summary>
		/// <param name="cartographic">The cartographic position</param>
		/// <returns>The cartesian position</returns>
		public Cartesian CartographicToCartesian(Cartographic cartographic)
		{
			Cartesian cartesianPosition;
			CartographicToCartesian(cartographic, nullCartographic, nullCartographic, out cartesianPosition, ref nullCartesian, ref nullCartesian);
			return cartesianPosition;
		}

		/// <summary>
		/// Converts a cartographic motion on this ellipsoid to a cartesian motion.
		/// </summary>
		/// <param name="cartographicMotion">The cartographic motion</param>
		/// <param name="order">The number of derivatives to convert</param>
		/// <returns>The cartesian motion</returns>
		public Motion<Cartesian> CartographicToCartesian(Motion<Cartographic> cartographicMotion, int order)
		{
			order = Math.Min(cartographicMotion.Order, order);

			if (order < 1)
			{
				Cartesian position;
				CartographicToCartesian(cartographicMotion.Value, nullCartographic, nullCartographic, out position, ref nullCartesian, ref nullCartesian);
				return new Motion<Cartesian>(new Cartesian[] { position });
			}

			if (order >= 2)
			{
				Cartesian position;
				Nullable<Cartesian> velocity = nonNullCartesian;
				Nullable<Cartesian> acceleration = nonNullCartesian;
				CartographicToCartesian(cartographicMotion.Value, cartographicMotion.FirstDerivative, cartographicMotion.SecondDerivative, out position, ref velocity, ref acceleration);
				return new Motion<Cartesian>(new Cartesian[] { position, velocity.Value, acceleration.Value });
			}

			Cartesian positionBasic;
			Nullable<Cartesian> velocityBasic = nonNullCartesian;
			CartographicToCartesian(cartographicMotion.Value, cartographicMotion.FirstDerivative, nullCartographic, out positionBasic, ref velocityBasic, ref nullCartesian);
			return new Motion<Cartesian>(new Cartesian[] { positionBasic, velocityBasic.Value });
		}

		/// <summary>
		/// Converts a cartographic position, velocity and acceleration to cartesian ones.
		/// Velocity and acceleration are only computed when requested.
		/// </summary>
		private void CartographicToCartesian(Cartographic position, Nullable<Cartographic> velocity, Nullable<Cartographic> acceleration,
											 out Cartesian cartesianPosition, ref Nullable<Cartesian> cartesianVelocity, ref Nullable<Cartesian> cartesianAcceleration)
		{
			// Normal derivatives are requested exactly when the matching Cartesian derivative was
			// requested.
			Nullable<Cartesian> normalVelocity = cartesianVelocity.HasValue ? nonNullCartesian : nullCartesian;
			Nullable<Cartesian> normalAcceleration = cartesianAcceleration.HasValue ? nonNullCartesian : nullCartesian;

			UnitCartesian normal;
			SurfaceNormalMotionCartographic(position, velocity, acceleration, out normal, ref normalVelocity, ref normalAcceleration);

			Nullable<Cartesian> surfaceVelocity = cartesianVelocity.HasValue ? nonNullCartesian : nullCartesian;
			Nullable<Cartesian> surfaceAcceleration = cartesianAcceleration.HasValue ? nonNullCartesian : nullCartesian;

			Cartesian surfacePosition;
			SurfaceMotion(normal, normalVelocity, normalAcceleration, out surfacePosition, ref surfaceVelocity, ref surfaceAcceleration);

			double height = position.Height;
			// The surface point with the same geodetic normal, raised h along that normal.
			cartesianPosition = surfacePosition + height * normal;

			if (velocity.HasValue && cartesianVelocity.HasValue)
			{
				double heightRate = velocity.Value.Height;
				// Product rule on s + h·n.
				cartesianVelocity = surfaceVelocity + heightRate * normal + height * normalVelocity;

				if (acceleration.HasValue && cartesianAcceleration.HasValue)
				{
					double heightAcceleration = acceleration.Value.Height;
					// Second derivative of s + h·n; 2·ḣ·ṅ is the cross term.
					cartesianAcceleration = surfaceAcceleration + heightAcceleration * normal + 2.0 * heightRate * normalVelocity + height * normalAcceleration;
				}
			}
		}

		/// <summary>
		/// Converts a longitude and latitude to the cartesian position on the surface of this ellipsoid.
		/// </summary>
		/// <param name="longitude">The longitude, in radians</param>
		/// <param name="latitude">The latitude, in radians</param>
		/// <returns>The surface position</returns>
		public Cartesian CartographicToCartesian(double longitude, double latitude)
		{
			UnitCartesian normal = SurfaceNormal(longitude, latitude);
			// Descaling the normal and normalizing gives the unit-sphere point whose gradient is
			// parallel to it. Descaling again places the point on the surface. Height is not
			// involved.
			UnitCartesian direction = Descale(normal).Normalize();
			return Descale(direction);
		}

		/// <summary>
		/// Converts a cartesian position to a cartographic position on this ellipsoid.
		/// </summary>
		/// <param name="cartesian">The cartesian position</param>
		/// <returns>The cartographic position</returns>
		public Cartographic CartesianToCartographic(Cartesian cartesian)
		{
			Cartesian surface = SurfaceProjection(cartesian);
			UnitCartesian normal = SurfaceNormalMotion(surface);
			double x = normal.X;
			double y = normal.Y;
			double z = normal.Z;
			double xySquared = x * x + y * y;

			// Within about 1e-10 of a pole the longitude is undefined. It is reported as 0, and
			// height as the difference of distances from the center, which matches the normal
			// height there.
			if (xySquared < 1.0e-20)
			{
				double magnitude = cartesian.Magnitude;
				double poleLatitude = z >= 0.0 ? Constants.HalfPi : -Constants.HalfPi;
				double poleLongitude = 0.0;
				double poleHeight = magnitude - surface.Magnitude;
				return new Cartographic(poleLongitude, poleLatitude, poleHeight);
			}

			double longitude = Math.Atan2(y, x);
			// The normal, not the position, is used, so this is geodetic latitude.
			double latitude = Math.Asin(z);
			// Signed; negative below the surface.
			double height = (cartesian - surface).Dot(normal);
			return new Cartographic(longitude, latitude, height);
		}

		/// <summary>
		/// Converts a cartesian motion to a cartographic motion on this ellipsoid.
		/// </summary>
		/// <param name="cartesianMotion">The cartesian motion</param>
		/// <param name="order">The number of derivatives to convert</param>
		/// <returns>The cartographic motion</returns>
		public Motion<Cartographic> CartesianToCartographic(Motion<Cartesian> cartesianMotion, int order)
		{
			order = Math.Min(cartesianMotion.Order, order);

			if (order < 1)
			{
				return CartesianToCartographic(cartesianMotion.Value, nullCartesian, nullCartesian);
			}

			if (order >= 2)
			{
				return CartesianToCartographic(cartesianMotion.Value, cartesianMotion.FirstDerivative, cartesianMotion.SecondDerivative);
			}

			return CartesianToCartographic(cartesianMotion.Value, cartesianMotion.FirstDerivative, nullCartesian);
		}

		/// <summary>
		/// Converts a cartesian position, velocity and acceleration to a cartographic motion.
		/// </summary>
		private Motion<Cartographic> CartesianToCartographic(Cartesian position, Nullable<Cartesian> velocity, Nullable<Cartesian> acceleration)
		{
			Nullable<Cartesian> surfaceVelocity = velocity.HasValue ? nonNullCartesian : nullCartesian;
			Nullable<Cartesian> surfaceAcceleration = acceleration.HasValue ? nonNullCartesian : nullCartesian;

			Cartesian surface;
			// The surface point and its derivatives come first; the normal motion is derived from
			// them.
			SurfaceProjectionCartesian(position, velocity, acceleration, out surface, ref surfaceVelocity, ref surfaceAcceleration);

			Nullable<Cartesian> normalVelocity = surfaceVelocity.HasValue ? nonNullCartesian : nullCartesian;
			Nullable<Cartesian> normalAcceleration = surfaceAcceleration.HasValue ? nonNullCartesian : nullCartesian;

			UnitCartesian normal;
			SurfaceNormalMotionCartesian(surface, surfaceVelocity, surfaceAcceleration, out normal, ref normalVelocity, ref normalAcceleration);

			double x = normal.X;
			double y = normal.Y;
			double z = normal.Z;
			double xySquared = x * x + y * y;

			if (xySquared < 1.0e-20)
			{
				double magnitude = position.Magnitude;
				double poleLatitude = z >= 0.0 ? Constants.HalfPi : -Constants.HalfPi;
				// At a pole the longitude comes from the velocity's horizontal direction, or is 0
				// without a velocity.
				double poleLongitude = velocity.HasValue ? Math.Atan2(velocity.Value.Y, velocity.Value.X) : 0.0;
				double poleHeight = magnitude - surface.Magnitude;
				Cartographic poleCartographic = new Cartographic(poleLongitude, poleLatitude, poleHeight);

				if (!surfaceVelocity.HasValue)
				{
					return new Motion<Cartographic>(new Cartographic[] { poleCartographic });
				}

				double poleHeightRate = (velocity.Value - surfaceVelocity.Value).Dot(normal);
				// At a pole the horizontal speed over the distance from the center goes into the
				// longitude-rate slot, and the latitude rate is 0.
				double poleLongitudeRate = Math.Sqrt(velocity.Value.MagnitudeSquared - poleHeightRate * poleHeightRate) / magnitude;
				Cartographic poleVelocity = new Cartographic(poleLongitudeRate, 0.0, poleHeightRate);

				if (normalAcceleration.HasValue)
				{
					Cartesian poleNormalAcceleration = normalAcceleration.Value;
					double poleHeightAcceleration = (acceleration.Value - surfaceAcceleration.Value - poleHeight * poleNormalAcceleration).Dot(normal);
					// As for the rate, but the acceleration magnitude term goes into the latitude
					// slot and the longitude slot is 0.
					double poleLatitudeAcceleration = Math.Sqrt(acceleration.Value.MagnitudeSquared - poleHeightAcceleration * poleHeightAcceleration) / magnitude;
					Cartographic poleAcceleration = new Cartographic(0.0, poleLatitudeAcceleration, poleHeightAcceleration);
					return new Motion<Cartographic>(new Cartographic[] { poleCartographic, poleVelocity, poleAcceleration });
				}

				return new Motion<Cartographic>(new Cartographic[] { poleCartographic, poleVelocity });
			}

			double longitude = Math.Atan2(normal.Y, normal.X);
			double latitude = Math.Asin(normal.Z);
			double height = (position - surface).Dot(normal);
			Cartographic cartographic = new Cartographic(longitude, latitude, height);

			if (!surfaceVelocity.HasValue)
			{
				return new Motion<Cartographic>(new Cartographic[] { cartographic });
			}

			double xyMagnitude = Math.Sqrt(xySquared);
			Cartesian normalRate = normalVelocity.Value;
			// ṅ is perpendicular to n, so differentiating p = s + h·n and dotting with n leaves ḣ
			// = (ṗ − ṡ)·n.
			double heightRate = (velocity.Value - surfaceVelocity.Value).Dot(normal);
			// n_z = sin φ gives ṅ_z = cos φ·φ̇, and xyMagnitude is cos φ.
			double latitudeRate = normalRate.Z / xyMagnitude;
			// Derivative of atan2(n_y, n_x).
			double longitudeRate = (normal.X * normalRate.Y - normal.Y * normalRate.X) / xySquared;
			Cartographic cartographicVelocity = new Cartographic(longitudeRate, latitudeRate, heightRate);

			if (normalAcceleration.HasValue)
			{
				Cartesian normalSecondRate = normalAcceleration.Value;
				// From the second derivative of p = s + h·n. ṅ·n = 0 removes the 2·ḣ·ṅ term,
				// leaving ḧ = (p̈ − s̈ − h·n̈)·n.
				double heightAcceleration = (acceleration.Value - surfaceAcceleration.Value - height * normalSecondRate).Dot(normal);
				// From n̈_z = cos φ·φ̈ − sin φ·φ̇².
				double latitudeAcceleration = (normalSecondRate.Z + normal.Z * latitudeRate * latitudeRate) / xyMagnitude;
				// Differentiating λ̇ = (n_x·ṅ_y − n_y·ṅ_x)/cos²φ. The 2·n_z·ṅ_z·λ̇ term comes from
				// the derivative of cos²φ.
				double longitudeAcceleration = (normal.X * normalSecondRate.Y - normal.Y * normalSecondRate.X + 2.0 * normal.Z * normalRate.Z * longitudeRate) / xySquared;
				Cartographic cartographicAcceleration = new Cartographic(longitudeAcceleration, latitudeAcceleration, heightAcceleration);
				return new Motion<Cartographic>(new Cartographic[] { cartographic, cartographicVelocity, cartographicAcceleration });
			}

			return new Motion<Cartographic>(new Cartographic[] { cartographic, cartographicVelocity });
		}

		/// <summary>
		/// Computes the geodetic surface normal for the given longitude and latitude.
		/// </summary>
		/// <param name="longitude">The longitude, in radians</param>
		/// <param name="latitude">The latitude, in radians</param>
		/// <returns>The surface normal</returns>
		public static UnitCartesian SurfaceNormal(double longitude, double latitude)
		{
			double cosLongitude = Math.Cos(longitude);
			double sinLongitude = Math.Sin(longitude);
			double cosLatitude = Math.Cos(latitude);
			double sinLatitude = Math.Sin(latitude);
			// Depends only on the angles, not on the semiaxes.
			return new UnitCartesian(cosLatitude * cosLongitude, cosLatitude * sinLongitude, sinLatitude);
		}

		/// <summary>
		/// Computes the geodetic surface normal for the given cartographic position.
		/// </summary>
		/// <param name="position">The cartographic position</param>
		/// <returns>The surface normal</returns>
		public static UnitCartesian SurfaceNormal(Cartographic position)
		{
			return SurfaceNormal(position.Longitude, position.Latitude);
		}

		/// <summary>
		/// Computes the distance along the surface of this ellipsoid between two cartographic positions.
		/// </summary>
		/// <param name="first">The first position</param>
		/// <param name="second">The second position</param>
		/// <returns>The surface distance, in meters</returns>
		public double SurfaceDistance(Cartographic first, Cartographic second)
		{
			switch (EllipsoidType)
			{
				case EllipsoidType.Sphere:
					return SphericalArcLength(first, second);
				case EllipsoidType.OblateSpheroid:
				case EllipsoidType.ProlateSpheroid:
					double distance;
					double firstHeading;
					double secondHeading;
					double auxiliary;
					// Passes the longest and shortest semiaxes, whichever axes they lie on.
					EllipsoidGeodesic.VincentyInverseFormula(SemimajorAxisLength, SemiminorAxisLength, first.Longitude, first.Latitude,
															 second.Longitude, second.Latitude, out distance, out firstHeading, out secondHeading, out auxiliary);
					return distance;
				case EllipsoidType.Scalene:
					throw new UnsupportedCaseException(CoreLocalization.ScaleneEllipsoidNotModelled);
				default:
					throw new UnsupportedCaseException();
			}
		}

		/// <summary>
		/// Computes the position on the surface of this ellipsoid at the given heading and distance from an initial position.
		/// </summary>
		/// <param name="initial">The initial position</param>
		/// <param name="heading">The heading, in radians</param>
		/// <param name="distance">The surface distance, in meters</param>
		/// <returns>The final position, with zero height</returns>
		public Cartographic SurfacePosition(Cartographic initial, double heading, double distance)
		{
			switch (EllipsoidType)
			{
				case EllipsoidType.Sphere:
					return SphericalArc(initial, heading, distance);
				case EllipsoidType.OblateSpheroid:
				case EllipsoidType.ProlateSpheroid:
					double longitude;
					double latitude;
					double finalHeading;
					double auxiliary;
					EllipsoidGeodesic.VincentyDirectFormula(SemimajorAxisLength, SemiminorAxisLength, initial.Longitude, initial.Latitude,
															heading, distance, out longitude, out latitude, out finalHeading, out auxiliary);
					return new Cartographic(longitude, latitude, 0.0);
				case EllipsoidType.Scalene:
					throw new UnsupportedCaseException(CoreLocalization.ScaleneEllipsoidNotModelled);
				default:
					throw new UnsupportedCaseException();
			}
		}

		/// <summary>
		/// Computes the great circle distance between two positions on a sphere.
		/// </summary>
		private double SphericalArcLength(Cartographic first, Cartographic second)
		{
			// The second argument is the colatitude, π/2 − latitude.
			UnitCartesian firstDirection = new UnitCartesian(first.Longitude, Constants.HalfPi - first.Latitude);
			UnitCartesian secondDirection = new UnitCartesian(second.Longitude, Constants.HalfPi - second.Latitude);
			double cosAngle = firstDirection.Dot(secondDirection);
			// SemimajorAxisLength is the radius here; for a sphere all three semiaxes are equal.
			return SemimajorAxisLength * Math.Acos(cosAngle);
		}

		/// <summary>
		/// Computes the position at the end of a great circle arc on a sphere.
		/// </summary>
		private Cartographic SphericalArc(Cartographic point, double heading, double distance)
		{
			UnitCartesian start;
			UnitCartesian rotationAxis;
			// At the poles start × Z vanishes, so the rotation axis is built directly from the
			// heading.
			if (point.Latitude == Constants.HalfPi)
			{
				start = UnitCartesian.UnitZ;
				rotationAxis = new UnitCartesian(heading + Constants.HalfPi, Constants.HalfPi);
			}
			else if (point.Latitude == -Constants.HalfPi)
			{
				start = UnitCartesian.UnitZ.Invert();
				rotationAxis = new UnitCartesian(heading - Constants.HalfPi, Constants.HalfPi);
			}
			else
			{
				start = new UnitCartesian(point.Longitude, Constants.HalfPi - point.Latitude);
				UnitQuaternion headingRotation = new UnitQuaternion(new AngleAxisRotation(heading, start));
				// Axis perpendicular to start, turned by the heading about start. The arc is a
				// rotation of −distance/R about it.
				rotationAxis = start.Cross(UnitCartesian.UnitZ).Normalize().Rotate(headingRotation);
			}

			// Example: 6378137·π/2 m on a 6378137 m sphere is a 90° arc.
			double arcAngle = distance / SemimajorAxisLength;
			UnitQuaternion arcRotation = new UnitQuaternion(new AngleAxisRotation(-arcAngle, rotationAxis));
			UnitCartesian end = start.Rotate(arcRotation);
			Spherical spherical = new Spherical(end);
			// Clock is longitude and π/2 − Cone is latitude. Height is always 0.
			return new Cartographic(spherical.Clock, Constants.HalfPi - spherical.Cone, 0.0);
		}
		#endregion
		#region Surface normals

		/// <summary>
		/// Computes the surface normal and its derivatives from a cartographic position, velocity and acceleration.
		/// </summary>
		private static void SurfaceNormalMotionCartographic(Cartographic position, Nullable<Cartographic> velocity, Nullable<Cartographic> acceleration,
															out UnitCartesian normal, ref Nullable<Cartesian> normalVelocity, ref Nullable<Cartesian> normalAcceleration)
		{
			double longitude = position.Longitude;
			double latitude = position.Latitude;
			double cosLongitude = Math.Cos(longitude);
			double sinLongitude = Math.Sin(longitude);
			double cosLatitude = Math.Cos(latitude);
			double sinLatitude = Math.Sin(latitude);
			double cosLatCosLon = cosLatitude * cosLongitude;
			double cosLatSinLon = cosLatitude * sinLongitude;
			double sinLatSinLon = sinLatitude * sinLongitude;
			double sinLatCosLon = sinLatitude * cosLongitude;

			normal = new UnitCartesian(cosLatCosLon, cosLatSinLon, sinLatitude);

			if (velocity.HasValue && normalVelocity.HasValue)
			{
				double longitudeRate = velocity.Value.Longitude;
				double latitudeRate = velocity.Value.Latitude;
				// Partial derivatives of (cosφcosλ, cosφsinλ, sinφ) times the angular rates.
				normalVelocity = new Cartesian(-sinLatCosLon * latitudeRate - cosLatSinLon * longitudeRate,
											   -sinLatSinLon * latitudeRate + cosLatCosLon * longitudeRate,
											   cosLatitude * latitudeRate);

				if (acceleration.HasValue && normalAcceleration.HasValue)
				{
					double longitudeAcceleration = acceleration.Value.Longitude;
					double latitudeAcceleration = acceleration.Value.Latitude;
					double latitudeRateSquared = latitudeRate * latitudeRate;
					double crossRate = 2.0 * latitudeRate * longitudeRate;
					double rateSquared = latitudeRateSquared + longitudeRate * longitudeRate;
					// Second derivative of the same normal, including the centripetal and
					// cross-rate terms.
					normalAcceleration = new Cartesian(-cosLatCosLon * rateSquared - sinLatCosLon * latitudeAcceleration - cosLatSinLon * longitudeAcceleration + sinLatSinLon * crossRate,
													   -cosLatSinLon * rateSquared - sinLatSinLon * latitudeAcceleration + cosLatCosLon * longitudeAcceleration - sinLatCosLon * crossRate,
													   -sinLatitude * latitudeRateSquared + cosLatitude * latitudeAcceleration);
				}
			}
		}

		/// <summary>
		/// Computes the surface normal at a position on the surface of this ellipsoid.
		/// </summary>
		/// <param name="surfacePosition">The surface position</param>
		/// <returns>The surface normal</returns>
		public UnitCartesian SurfaceNormalMotion(Cartesian surfacePosition)
		{
			// ScaleTwice is half the gradient. Off the surface this gives the normal of the
			// concentric scaled ellipsoid through the point.
			return new UnitCartesian(ScaleTwice(surfacePosition));
		}

		/// <summary>
		/// Computes the surface normal motion for a motion along the surface of this ellipsoid.
		/// </summary>
		/// <param name="surfaceMotion">The surface motion</param>
		/// <param name="order">The number of derivatives to compute</param>
		/// <returns>The surface normal and its derivatives</returns>
		public Motion<UnitCartesian, Cartesian> SurfaceNormalMotion(Motion<Cartesian> surfaceMotion, int order)
		{
			order = Math.Min(surfaceMotion.Order, order);

			if (order < 1)
			{
				UnitCartesian normal;
				SurfaceNormalMotionCartesian(surfaceMotion.Value, nullCartesian, nullCartesian, out normal, ref nullCartesian, ref nullCartesian);
				return new Motion<UnitCartesian, Cartesian>(normal, new Cartesian[0]);
			}

			if (order >= 2)
			{
				UnitCartesian normal;
				Nullable<Cartesian> velocity = nonNullCartesian;
				Nullable<Cartesian> acceleration = nonNullCartesian;
				SurfaceNormalMotionCartesian(surfaceMotion.Value, surfaceMotion.FirstDerivative, surfaceMotion.SecondDerivative, out normal, ref velocity, ref acceleration);
				return new Motion<UnitCartesian, Cartesian>(normal, new Cartesian[] { velocity.Value, acceleration.Value });
			}

			UnitCartesian normalBasic;
			Nullable<Cartesian> velocityBasic = nonNullCartesian;
			SurfaceNormalMotionCartesian(surfaceMotion.Value, surfaceMotion.FirstDerivative, nullCartesian, out normalBasic, ref velocityBasic, ref nullCartesian);
			return new Motion<UnitCartesian, Cartesian>(normalBasic, new Cartesian[] { velocityBasic.Value });
		}

		/// <summary>
		/// Computes the surface normal and its derivatives from a surface position, velocity and acceleration.
		/// </summary>
		private void SurfaceNormalMotionCartesian(Cartesian surface, Nullable<Cartesian> surfaceVelocity, Nullable<Cartesian> surfaceAcceleration,
												  out UnitCartesian normal, ref Nullable<Cartesian> normalVelocity, ref Nullable<Cartesian> normalAcceleration)
		{
			Cartesian gradient = ScaleTwice(surface);
			if (!surfaceVelocity.HasValue || !normalVelocity.HasValue)
			{
				normal = new UnitCartesian(gradient);
				return;
			}

			// ScaleTwice is linear, so the gradient's derivatives are ScaleTwice of the surface
			// derivatives. ConvertMotion then differentiates the normalization.
			Cartesian gradientVelocity = ScaleTwice(surfaceVelocity.Value);
			if (surfaceAcceleration.HasValue && normalAcceleration.HasValue)
			{
				Cartesian gradientAcceleration = ScaleTwice(surfaceAcceleration.Value);
				Motion<UnitCartesian, Cartesian> secondOrder = UnitCartesian.ConvertMotion(new Motion<Cartesian>(new Cartesian[] { gradient, gradientVelocity, gradientAcceleration }), 2);
				normal = secondOrder.Value;
				normalVelocity = secondOrder.FirstDerivative;
				normalAcceleration = secondOrder.SecondDerivative;
				return;
			}

			Motion<UnitCartesian, Cartesian> firstOrder = UnitCartesian.ConvertMotion(new Motion<Cartesian>(new Cartesian[] { gradient, gradientVelocity }), 1);
			normal = firstOrder.Value;
			normalVelocity = firstOrder.FirstDerivative;
		}

		/// <summary>
		/// Computes the surface position and its derivatives from a surface normal and its derivatives.
		/// </summary>
		private void SurfaceMotion(Cartesian normal, Nullable<Cartesian> normalVelocity, Nullable<Cartesian> normalAcceleration,
								   out Cartesian position, ref Nullable<Cartesian> velocity, ref Nullable<Cartesian> acceleration)
		{
			Cartesian descaledNormal = Descale(normal);
			UnitCartesian direction = descaledNormal.Normalize();
			// position = S²·n/|S·n|. Its gradient S⁻²·position is parallel to n, and its scaled
			// norm is 1.
			position = Descale(direction);

			if (normalVelocity.HasValue && velocity.HasValue)
			{
				Cartesian descaledVelocity = Descale(normalVelocity.Value) / descaledNormal.Magnitude;
				double radialRate = direction.Dot(descaledVelocity);
				// Derivative of the unit vector direction: the rate's component along direction is
				// removed.
				Cartesian directionVelocity = descaledVelocity - radialRate * direction;
				velocity = Descale(directionVelocity);

				if (normalAcceleration.HasValue && acceleration.HasValue)
				{
					Cartesian descaledAcceleration = Descale(normalAcceleration.Value) / descaledNormal.Magnitude;
					// Second derivative of the normalized vector, built from the same pieces as
					// the first.
					Cartesian directionAcceleration = descaledAcceleration - 2.0 * radialRate * directionVelocity
													  - (direction.Dot(descaledAcceleration) + directionVelocity.Dot(descaledVelocity)) * direction;
					acceleration = Descale(directionAcceleration);
				}
			}
		}
		#endregion
		#region Transforms

		/// <summary>
		/// This function determines the 3 North-East-Down axes in terms of the two Earth axes.
		/// The state vectors must be rotated from the ICRF reference frame to an Earth fixed reference
		/// frame before calling this function.  This is typically only used in Cartesian (dynamic) targeting.
		/// </summary>
		/// <param name="surfacePosition">The surface position state vector of the object relative to the surface of the Earth in the Earth fixed reference frame.</param>
		public UnitQuaternion NorthEastDownTransformation(Cartesian surfacePosition)
		{
			// North East Down frame with respect to the Earth fixed frame
			UnitQuaternion transf = UpEastNorthTransformation(surfacePosition);
			ElementaryRotation rotation = new ElementaryRotation(AxisIndicator.Second, -Constants.HalfPi);
			return rotation.Multiply(transf);
		}

		/// <summary>
		/// This function determines the 3 Up-East-North axes in terms of the two Earth axes.  The
		/// Up-East-North frame is defined as the object's position vector (Up), a vector created
		/// by the cross product of Up and the ECEF z-axis (East, undefined at the poles), and
		/// then by the cross product of Up and East (North).  This function is typically only
		/// used in Cartesian targeting.
		/// </summary>
		/// <param name="surfacePosition">The position state vector of the object relative to the surface of the Earth in the Earth fixed reference frame.</param>
		public UnitQuaternion UpEastNorthTransformation(Cartesian surfacePosition)
		{
			// The basis is built from up and the Z axis, which are parallel at the poles.
			UnitCartesian up = SurfaceNormalMotion(surfacePosition);
			OrthonormalBasis basis = new OrthonormalBasis(up, UnitCartesian.UnitZ);
			return basis.Rotation;
		}
		#endregion
		#region Surface Area
		/// <summary>
		/// Compute the surface area of the ellipsoid between the given extents
		/// </summary>
		/// <param name="extent">The minimum/maximum longitude/latitude combination</param>
		public double ComputeSurfaceArea(CartographicExtent extent)
		{
			return ComputeSurfaceArea(extent.WestLongitude, extent.SouthLatitude, extent.EastLongitude, extent.NorthLatitude);
		}

		/// <summary>
		/// Compute the surface area of the ellipsoid between the given extents
		/// </summary>
		/// <param name="minLongitude">The minumum longitude, in radians</param>
		/// <param name="minLatitude">The minimum latitude, in radians</param>
		/// <param name="maxLongitude">The maximum longitude, in radians</param>
		/// <param name="maxLatitude">The maximum latitude, in radians</param>
		public double ComputeSurfaceArea(double minLongitude, double minLatitude, double maxLongitude, double maxLatitude)
		{
			double maxLong = maxLongitude;
			// For extents crossing the antimeridian, maxLong is raised by 2π until it is not below
			// minLongitude. Example: west 170°, east −170° becomes east 190°, a 20° span.
			while (maxLong < minLongitude)
			{
				maxLong += Constants.TwoPi;
			}

			EllipsoidType ellipsoidType = EllipsoidType;

			if (ellipsoidType == EllipsoidType.Sphere)
			{
				// Exact sphere area R²·Δλ·(sin φ₂ − sin φ₁). Abs removes the dependence on
				// latitude order.
				return Math.Abs(((m_semiaxisLengthsSquared.X) * (maxLong - minLongitude))
								* (Math.Sin(maxLatitude) - Math.Sin(minLatitude)));
			}

			else
			{
				double a2 = m_semiaxisLengths.X * m_semiaxisLengths.X;
				double b2 = m_semiaxisLengths.Y * m_semiaxisLengths.Y;
				double c2 = m_semiaxisLengths.Z * m_semiaxisLengths.Z;
				double a2b2 = a2 * b2;

				// Nested ten-point quadrature over latitude, then longitude. For a = b = c = R the
				// integrand is R²·cos φ, matching the sphere branch.
				return GaussLegendreQuad10(minLatitude, maxLatitude, (double lat) =>
					{
						double cosLat = Math.Cos(lat);
						return Math.Cos(lat) * GaussLegendreQuad10(minLongitude, maxLong, (double lon) =>
							{
								double cosLon = Math.Cos(lon);
								double sinLon = Math.Sin(lon);
								double sinLat = Math.Sin(lat);
								return Math.Sqrt((a2b2 * sinLat * sinLat) + (c2 * (((b2 * cosLon * cosLon) + (a2 * sinLon * sinLon)) * cosLat * cosLat)));
							});
					});
			}
		}

		#endregion
		#region Estimate Ellipsoid Height

		/// <summary>
		/// Computes an approximation of the height of a point at or near the ellipsoid.
		/// </summary>
		/// <param name="position">position, in this ellipsoid's fixed frame</param>
		/// <returns>the height above this ellipsoid, in meters</returns>
		public double ComputeApproximateHeight(Cartesian position)
		{
			switch (EllipsoidType)
			{
				case EllipsoidType.Sphere:
					double norm = position.Magnitude;
					// |p| − R is exact for a sphere.
					return norm - m_semiaxisLengths[0];
				case EllipsoidType.OblateSpheroid:

					// For an oblate spheroid, use a simpler closed-form approximation.
					double a = m_semiaxisLengths.Z / m_semiaxisLengths.X;
					// a is the polar-to-equatorial ratio, b = 1 − a² = e², and k = cos² of the
					// geocentric latitude. Z/sqrt(1 − e²·k) is the meridian-ellipse radius along
					// the line to the point, so height is measured along that line. Example: k = 1
					// gives X and k = 0 gives Z. X is read as equatorial and Z as polar.
					double b = (1.0 + a) * (1.0 - a);
					double p2 = (position.X * position.X) + (position.Y * position.Y);
					double p3 = p2 + (position.Z * position.Z);
					double k = p2 / p3;
					double norm2 = Math.Sqrt(p3);
					return norm2 - (m_semiaxisLengths.X * a) / Math.Sqrt(1.0 - b * k);

				default:
					// Scalene and prolate shapes use the full conversion.
					return CartesianToCartographic(position).Height;
			}
		}

		#endregion
		#region EllipsoidSeparationDistance

		/// <summary>
		/// Calculates the separation distance between this ellipsoid and the specified ellipsoid if they
		/// are non-intersecting.  If the ellipsoids intersect, a negative value corresponding to the maximal
		/// signed intersection value is returned.  Also indicates the closest respective points on both surfaces, in
		/// the local frames of each respective input ellipsoid.  All computations are done in this ellipsoid's frame.
		/// </summary>
		/// <param name="other">The other, non-null ellipsoid</param>
		/// <param name="centerPointsDisplacement">The displaceement of the other ellipsoid's center from this one, expressed in this frame</param>
		/// <param name="thisToOtherRotation">The rotation from this ellipsoid's frame to the other ellipsoid's frame</param>
		/// <param name="pointOnThisSurface">(out) A point on this ellipsoid's surface that is closest to the other ellipsoid</param>
		/// <param name="pointOnOtherSurface">(out) A point on the other ellipsoid's surface that is closest to this ellipsoid</param>
		public double EllipsoidSeparationDistance(Ellipsoid other, Cartesian centerPointsDisplacement, Matrix3By3 thisToOtherRotation, out Cartesian pointOnThisSurface, out Cartesian pointOnOtherSurface)
		{
			if (other.m_semiaxisLengths.Equals(Cartesian.Zero))
			{
				if (m_semiaxisLengths.Equals(Cartesian.Zero))
				{
					pointOnThisSurface = Cartesian.Zero;
					pointOnOtherSurface = Cartesian.Zero;
					return centerPointsDisplacement.Magnitude;
				}

				pointOnOtherSurface = Cartesian.Zero;
				return PointSeparationDistance(centerPointsDisplacement, out pointOnThisSurface);
			}

			if (m_semiaxisLengths.Equals(Cartesian.Zero))
			{
				pointOnThisSurface = Cartesian.Zero;
				// The roles swap: the displacement is negated and rotated so it runs from the
				// other center, expressed in the other frame.
				centerPointsDisplacement = thisToOtherRotation * (-centerPointsDisplacement);
				return other.PointSeparationDistance(centerPointsDisplacement, out pointOnOtherSurface);
			}

			// OtherToThis is taken as the transpose of thisToOtherRotation, which is its inverse
			// only for a pure rotation.
			EllipsoidSeparationParameters parameters = new EllipsoidSeparationParameters(this, other, centerPointsDisplacement, thisToOtherRotation);

			double result = EllipsoidSeparationDistance(parameters);

			pointOnThisSurface = parameters.ClosestPointOnThisEllipsoid;
			pointOnOtherSurface = parameters.ClosestPointOnOtherEllipsoid;

			return result;
		}

		/// <summary>
		/// Calculates the separation distance between this ellipsoid and the specified ellipsoid if they
		/// are non-intersecting.  If the ellipsoids intersect, a negative value corresponding to the maximal
		/// signed intersection value is returned.
		/// 
		/// All computations are performed in the local (scaled and rotated to axis_aligned) frame of this ellipsoid.
		/// </summary>
		/// <param name="other">The other, non-null ellipsoid </param>
		/// <param name="centerPointsDisplacement">The displacement of the other ellipsoid center from this one.  Expressed in this frame </param>
		/// <param name="thisToOtherRotation">The rotation from this ellipsoid's frame to the other ellipsoid's frame </param>
		/// <returns></returns>
		public double EllipsoidSeparationDistance(Ellipsoid other, Cartesian centerPointsDisplacement, Matrix3By3 thisToOtherRotation)
		{
			Cartesian pointOnThisSurface;
			Cartesian pointOnOtherSurface;
			return EllipsoidSeparationDistance(other, centerPointsDisplacement, thisToOtherRotation, out pointOnThisSurface,
											   out pointOnOtherSurface);
		}

		/// <summary>
		/// Performs an iterative separation distance computation between two ellipsoids.
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private double EllipsoidSeparationDistance(EllipsoidSeparationParameters parameters)
		{
			int terminaliterations = 3000;
			const double tolerance = 1.0e-4;

			double currentDist = ScaledEllipsoidToEllipsoidSeparation(parameters);

			Ellipsoid otherEllip = parameters.OtherEllipsoid;
			Cartesian otherDisplacement = parameters.DisplacementInOtherFrame;
			Cartesian thisDisplacement = parameters.DisplacementInThisFrame;

			Matrix3By3 thistoother = parameters.ThisToOther;
			Matrix3By3 othertothis = parameters.OtherToThis;

			// Overlap was detected, and the penetration estimate is returned without refinement.
			if (currentDist < 0.0)
			{
				return currentDist;
			}

			Cartesian lastClosestThisEllipsoidLocation = parameters.ClosestPointOnThisEllipsoid;
			int counter = 0;
			double lastResult;
			// Alternating projection: find the closest point on this surface to the other's
			// current point, then the closest point on the other to that. The loop stops when the
			// two half-step distances agree within 1e-4 or after 3000 passes.
			do
			{
				Cartesian thisPoint = parameters.ClosestPointOnThisEllipsoid;
				Cartesian otherPointInOtherFrame = parameters.ClosestPointOnOtherEllipsoid;

				Cartesian otherPointInThisFrame = (otherPointInOtherFrame * thistoother) + thisDisplacement;
				lastResult = PointSeparation(otherPointInThisFrame, ref thisPoint);

				Cartesian thisPointInOtherFrame = (thisPoint * othertothis) + otherDisplacement;

				currentDist = otherEllip.PointSeparation(thisPointInOtherFrame, ref otherPointInOtherFrame);

				parameters.ClosestPointOnThisEllipsoid = thisPoint;
				parameters.ClosestPointOnOtherEllipsoid = otherPointInOtherFrame;

				// After 100 passes, each pass also runs a cone search. The cone angle is how far
				// this ellipsoid's point moved since the previous pass.
				if (counter > 100)
				{
					double ang = thisPoint.Normalize().AngleBetween(lastClosestThisEllipsoidLocation.Normalize());

					currentDist = EllipsoidDirectSearch(currentDist, ang, parameters);
				}

				lastClosestThisEllipsoidLocation = parameters.ClosestPointOnThisEllipsoid;

				++counter;
			} while (counter < terminaliterations && Math.Abs(currentDist - lastResult) > tolerance);

			return currentDist;
		}

		/// <summary>
		/// Performs a direct search for the shortest distance between two ellipsoids separated by a non-intersecting positive
		/// distance and not aligned along a coordinate axis.
		/// </summary>
		private double EllipsoidDirectSearch(double distance, double coneAngle, EllipsoidSeparationParameters parameters)
		{
			int terminalIterations = 100;
			int numSamplesOnEachCone = 4;

			double deltaAngle = Constants.HalfPi;

			int iterations = 0;

			Cartesian[] tempPoints = new Cartesian[numSamplesOnEachCone];

			Cartesian dirToTry = new Cartesian(0.0, 0.0, 1.0);

			double currentDist = distance;

			Ellipsoid otherEllip = parameters.OtherEllipsoid;
			Cartesian thisDisplacement = parameters.DisplacementInThisFrame;

			Matrix3By3 thisToOther = parameters.ThisToOther;

			bool terminateCondition;

			do
			{
				Cartesian firstEllipPointNormal = parameters.ClosestPointOnThisEllipsoid;
				Cartesian tempVector = firstEllipPointNormal.Normalize();
				Cartesian tempVector2 = tempVector.Cross(dirToTry);

				UnitCartesian first;
				// Near the Z direction the cross product is too short to normalize, so the X axis
				// is used as the rotation axis.
				if (tempVector2.Magnitude < 1e-3)
				{
					first = UnitCartesian.UnitX;
				}
				else
				{
					first = tempVector2.Normalize();
				}

				// Four samples 90° apart (deltaAngle = π/2) on a cone of half angle coneAngle
				// around each current point, later radially projected to each surface.
				tempPoints[0] = tempVector.Rotate(new UnitQuaternion(new AngleAxisRotation(coneAngle, first))) * SemiminorAxisLength;

				Cartesian firstPointNormal = parameters.ClosestPointOnOtherEllipsoid;
				Cartesian tempVector3 = firstPointNormal.Normalize();
				Cartesian tempVector4 = tempVector3.Cross(dirToTry);
				UnitCartesian second;
				if (tempVector4.Magnitude < 1e-3)
				{
					second = UnitCartesian.UnitX;
				}
				else
				{
					second = tempVector4.Normalize();
				}

				Cartesian firstOtherPoint
					= tempVector3.Rotate(new UnitQuaternion(new AngleAxisRotation(coneAngle, second))) * otherEllip.SemiminorAxisLength;

				int count;
				for (count = 1; count < numSamplesOnEachCone; ++count)
				{
					double mult = count * deltaAngle;
					tempVector2 = tempPoints[0].Rotate(new UnitQuaternion(new AngleAxisRotation(mult, first)));
					tempPoints[count] = RadialProjection(tempVector2);
				}

				tempVector = tempPoints[0];
				tempPoints[0] = RadialProjection(tempVector);
				terminateCondition = false;

				// All 16 pairs are tried; the first pair closer than the current distance is kept
				// and the search restarts from it. A pass without improvement, or the 100th pass,
				// ends it.
				for (count = 0; !terminateCondition && count < numSamplesOnEachCone; ++count)
				{
					double mult = count * deltaAngle;
					tempVector3 = firstOtherPoint.Rotate(new UnitQuaternion(new AngleAxisRotation(mult, second)));

					Cartesian otherPointInOtherFrame = otherEllip.RadialProjection(tempVector3);

					for (int i = 0; !terminateCondition && i < numSamplesOnEachCone; ++i)
					{
						Cartesian point = otherPointInOtherFrame * thisToOther + thisDisplacement - tempPoints[i];
						var pointMag = point.Magnitude;

						if (pointMag < currentDist)
						{
							parameters.ClosestPointOnThisEllipsoid = tempPoints[i];
							parameters.ClosestPointOnOtherEllipsoid = otherPointInOtherFrame;
							currentDist = pointMag;
							terminateCondition = true;
						}
					}
				}

				++iterations;
			} while (terminateCondition && iterations < terminalIterations);

			return currentDist;
		}

		/// <summary>
		/// Computes the separation distance from a point to this ellipsoid. If the point is inside the ellipsoid,
		/// the distance is negative.
		/// </summary>
		/// <param name="centerToPoint">The position of the point relative to the center of this ellipsoid</param>
		/// <returns>The separation distance</returns>
		public double PointSeparationDistance(Cartesian centerToPoint)
		{
			Cartesian pointOnSurface;
			return PointSeparationDistance(centerToPoint, out pointOnSurface);
		}

		/// <summary>
		/// Computes the separation distance from a point to this ellipsoid. If the point is inside the ellipsoid,
		/// the distance is negative.  Also returns the closest point on the surface.
		/// </summary>
		/// <param name="centerToPoint">The position of the point relative to the center of this ellipsoid</param>
		/// <param name="pointOnSurface">(out) The closest point on the surface. </param>
		/// <returns>The separation distance</returns>
		public double PointSeparationDistance(Cartesian centerToPoint, out Cartesian pointOnSurface)
		{

			if (m_semiaxisLengths.Equals(Cartesian.Zero))
			{
				pointOnSurface = Cartesian.Zero;
				return centerToPoint.Magnitude;
			}

			//sampling a point on the surface in the same direction as the point
            if (centerToPoint != Cartesian.Zero)
            {
				pointOnSurface = RadialProjection(centerToPoint);
            }
            else
            {
				// At the exact center the search starts from the end of the X semiaxis.
				pointOnSurface = new Cartesian(m_semiaxisLengths.X, 0, 0);
            }
			return PointSeparation(centerToPoint, ref pointOnSurface);
		}

		/// <summary>
		/// Computes the signed separation of a point from this ellipsoid, refining the given surface point
		/// to the closest point on the surface.
		/// </summary>
		/// <param name="centerToPoint">The position of the point relative to the center of this ellipsoid</param>
		/// <param name="closestPointOnSurface">(in/out) The initial surface point, and then the closest point on the surface</param>
		/// <returns>The signed separation distance</returns>
		private double PointSeparation(Cartesian centerToPoint, ref Cartesian closestPointOnSurface)
		{
			int maximumIterations = 20;
			double tolerance = 1.0e-12;

			double normSquared = NormSquared(centerToPoint);
			double sign;
			if (normSquared < 1.0)
			{
				// Below 1e-6 scaled distance from the center, returns −SemimajorAxisLength and
				// leaves closestPointOnSurface as passed in.
				if (normSquared < tolerance)
				{
					return -1.0 * SemimajorAxisLength;
				}
				sign = -1.0;
			}
			else
			{
				sign = 1.0;
			}

			Cartesian offset = closestPointOnSurface - centerToPoint;
			double offsetMagnitude = offset.Magnitude;
			double semimajorSquared = SemimajorAxisLength * SemimajorAxisLength;
			double semiminorSquared = SemiminorAxisLength * SemiminorAxisLength;
			// The closest point is s_i = p_i/(1 + t·A²/a_i²), with A the semimajor length. For s
			// on the surface, s·(p − s) = t·A², which gives this starting t from the current
			// guess.
			double multiplier = sign * Math.Abs(closestPointOnSurface.Dot(offset) / semimajorSquared);

			double lowerBound;
			double upperBound;
			if (sign > 0.0)
			{
				lowerBound = 0.0;
				// Outside, t lies in [0, |p|/b]. At the upper bound every factor is at least 1 +
				// |p|/b, so the sum is at most (|p|/b)²/(1 + |p|/b)² < 1 and the root lies below
				// it.
				upperBound = Math.Sqrt(centerToPoint.Dot(centerToPoint) / semiminorSquared);
				if (multiplier < tolerance)
				{
					multiplier = upperBound / 2.0;
				}
			}
			else
			{
				upperBound = 0.0;
				// Inside, t lies in (−b²/A², 0]. At −b²/A² the factor for the shortest axis
				// reaches 0 and the function blows up; the 1e-12 keeps the bound just inside.
				lowerBound = 1.0e-12 - semiminorSquared / semimajorSquared;
				if (multiplier < lowerBound || multiplier > -tolerance)
				{
					multiplier = lowerBound / 2.0;
				}
			}

			// A guess equal to the point means it is already on the surface, so t = 0.
			if (offsetMagnitude > tolerance)
			{
				NewtonianSolver.NewtonianSolverResultType resultType;
				double[] result = NewtonianSolver.SolveForRoot(multiplier, lowerBound, upperBound,
															   new NewtonianSolver.NewtonianFunction(PointToEllipsoidFunction),
															   new NewtonianSolver.NewtonianFunction(PointToEllipsoidDerivative),
															   centerToPoint, tolerance, maximumIterations, out resultType);
				multiplier = result[0];
			}
			else
			{
				multiplier = 0.0;
			}

			closestPointOnSurface = new Cartesian(centerToPoint.X / (1.0 + multiplier * semimajorSquared / m_semiaxisLengthsSquared.X),
												  centerToPoint.Y / (1.0 + multiplier * semimajorSquared / m_semiaxisLengthsSquared.Y),
												  centerToPoint.Z / (1.0 + multiplier * semimajorSquared / m_semiaxisLengthsSquared.Z));
			// Negative for points inside.
			return sign * (centerToPoint - closestPointOnSurface).Magnitude;
		}

		/// <summary>
		/// The function whose root gives the multiplier of the closest surface point to a point.
		/// </summary>
		private double PointToEllipsoidFunction(double multiplier, object cartesian)
		{
			Cartesian point = (Cartesian)cartesian;
			double semimajorSquared = SemimajorAxisLength * SemimajorAxisLength;

			double factor = 1.0 + multiplier * semimajorSquared / m_semiaxisLengthsSquared.X;
			factor *= factor;
			double sum = point.X * point.X / m_semiaxisLengthsSquared.X / factor;

			factor = 1.0 + multiplier * semimajorSquared / m_semiaxisLengthsSquared.Y;
			factor *= factor;
			sum += point.Y * point.Y / m_semiaxisLengthsSquared.Y / factor;

			factor = 1.0 + multiplier * semimajorSquared / m_semiaxisLengthsSquared.Z;
			factor *= factor;
			sum += point.Z * point.Z / m_semiaxisLengthsSquared.Z / factor;

			return sum - 1.0;
		}

		/// <summary>
		/// The derivative of <see cref="PointToEllipsoidFunction"/> with respect to the multiplier.
		/// </summary>
		private double PointToEllipsoidDerivative(double multiplier, object cartesian)
		{
			Cartesian point = (Cartesian)cartesian;
			double semimajorSquared = SemimajorAxisLength * SemimajorAxisLength;

			double term = 1.0 + multiplier * semimajorSquared / m_semiaxisLengthsSquared.X;
			term *= term;
			term = point.X * point.X / m_semiaxisLengthsSquared.X / term;
			// d/dt of term_i is −2·term_i·(A²/a_i²)/(1 + t·A²/a_i²), which equals −2·term_i/(t +
			// a_i²/A²).
			double sum = -2.0 * term / (multiplier + m_semiaxisLengthsSquared.X / semimajorSquared);

			term = 1.0 + multiplier * semimajorSquared / m_semiaxisLengthsSquared.Y;
			term *= term;
			term = point.Y * point.Y / m_semiaxisLengthsSquared.Y / term;
			sum += -2.0 * term / (multiplier + m_semiaxisLengthsSquared.Y / semimajorSquared);

			term = 1.0 + multiplier * semimajorSquared / m_semiaxisLengthsSquared.Z;
			term *= term;
			term = point.Z * point.Z / m_semiaxisLengthsSquared.Z / term;
			return sum + -2.0 * term / (multiplier + m_semiaxisLengthsSquared.Z / semimajorSquared);
		}

		/// <summary>
		/// Computes an initial separation between the two ellipsoids in the scaled frame of this ellipsoid.
		/// A negative value indicates that the ellipsoids intersect.
		/// </summary>
		private double ScaledEllipsoidToEllipsoidSeparation(EllipsoidSeparationParameters parameters)
		{
			double separation = ScaledEllipsoidIntersect(parameters);
			if (separation >= 0.0)
			{
				separation = ScaledEllipsoid(parameters);
			}
			return separation;
		}

		/// <summary>
		/// Determines whether the center of this ellipsoid lies inside the other ellipsoid and, if so,
		/// estimates the penetration depth.
		/// </summary>
		private double ScaledEllipsoidIntersect(EllipsoidSeparationParameters parameters)
		{
			Matrix3By3 scaling;
			Matrix3By3 quadric = ScaledEllipsoidMatrixDefinition(parameters, out scaling);
			Cartesian displacement = parameters.DisplacementInThisFrame;
			Cartesian scaledDisplacement = displacement.ElementDivide(m_semiaxisLengths);

			// In this ellipsoid's scaled frame (a unit sphere), points x of the other surface
			// satisfy (x − d)ᵀQ(x − d) = 1. At the origin this gives dᵀQd, which exceeds 1 when
			// this center lies outside the other ellipsoid.
			double value = (scaledDisplacement * quadric).Dot(scaledDisplacement);
			if (value > 1.0)
			{
				if (displacement != Cartesian.Zero)
				{
					// No overlap detected from the centers: seed both closest points along the
					// center line and return 0, so ScaledEllipsoid computes the separation.
					parameters.ClosestPointOnThisEllipsoid = RadialProjection(displacement);
					parameters.ClosestPointOnOtherEllipsoid = parameters.OtherEllipsoid.RadialProjection(parameters.DisplacementInOtherFrame);
				}
				else
				{
					parameters.ClosestPointOnThisEllipsoid = new Cartesian(m_semiaxisLengths.X, 0.0, 0.0);
					parameters.ClosestPointOnOtherEllipsoid = new Cartesian(parameters.OtherEllipsoid.m_semiaxisLengths.X, 0.0, 0.0);
				}
				return 0.0;
			}

			value = Math.Sqrt(value);
			Cartesian deepestPoint;
			if (value > 1.0e-12)
			{
				// The line from the other center through this center meets the other surface at
				// d·(1 − 1/sqrt(dᵀQd)). Example: dᵀQd = 0.25 gives −d, beyond this center.
				double factor = 1.0 - 1.0 / value;
				deepestPoint = scaledDisplacement * factor;
			}
			else
			{
				// With coinciding centers the line has no direction. The eigenvector of the
				// largest eigenvalue, the other's shortest scaled semiaxis, is used at length
				// 1/sqrt(λ).
				EigenDecomposition decomposition = new Matrix3By3Symmetric(quadric).EigenDecomposition();
				Matrix3By3 eigenvalues = decomposition.Values;
				Matrix3By3 eigenvectors = decomposition.Vectors;
				double largest = eigenvalues.M11;
				int column = 0;
				if (eigenvalues.M22 > largest)
				{
					column = 1;
					largest = eigenvalues.M22;
				}
				if (eigenvalues.M33 > largest)
				{
					column = 2;
					largest = eigenvalues.M33;
				}
				largest = 1.0 / Math.Sqrt(largest);
				deepestPoint = new Cartesian(largest * eigenvectors[0, column], largest * eigenvectors[1, column], largest * eigenvectors[2, column]);
			}

			Cartesian surfacePoint;
			if (deepestPoint.Equals(Cartesian.Zero))
			{
				surfacePoint = displacement.Normalize();
			}
			else
			{
				// This ellipsoid's point is taken opposite the deepest point, on the unit sphere.
				Cartesian opposite = deepestPoint * -1.0;
				surfacePoint = opposite.Normalize();
			}

			surfacePoint *= scaling;
			deepestPoint *= scaling;
			// Penetration estimate: the negated distance between the two points after descaling.
			double separation = -(surfacePoint - deepestPoint).Magnitude;

			Cartesian deepestPointInOtherFrame = deepestPoint * parameters.OtherToThis + parameters.DisplacementInOtherFrame;
			parameters.ClosestPointOnOtherEllipsoid = parameters.OtherEllipsoid.RadialProjection(deepestPointInOtherFrame);
			parameters.ClosestPointOnThisEllipsoid = RadialProjection(surfacePoint);
			return separation;
		}

		/// <summary>
		/// Computes the matrix of the other ellipsoid expressed in the scaled frame of this ellipsoid.
		/// </summary>
		private Matrix3By3 ScaledEllipsoidMatrixDefinition(EllipsoidSeparationParameters parameters, out Matrix3By3 scaling)
		{
			// Returns S·Tᵀ·D⁻²·T·S, with S this ellipsoid's semiaxis diagonal, T = ThisToOther and
			// D the other's semiaxes. A scaled offset x' from the other center lies on its surface
			// when x'ᵀ·Q·x' = 1.
			scaling = Matrix3By3.DiagonalMatrix(m_semiaxisLengths);
			Matrix3By3 matrix = Matrix3By3.DiagonalMatrix(parameters.OtherEllipsoid.m_oneOverSemiaxisLengthsSquared);
			matrix *= parameters.ThisToOther;
			matrix = parameters.OtherToThis * matrix;
			matrix *= scaling;
			return scaling * matrix;
		}

		/// <summary>
		/// Computes the separation between the two ellipsoids in the scaled frame of this ellipsoid, where this ellipsoid is a unit sphere.
		/// </summary>
		private double ScaledEllipsoid(EllipsoidSeparationParameters parameters)
		{
			int maximumIterations = 20;
			double tolerance = 1.0e-12;

			Matrix3By3 scaling;
			Matrix3By3 quadric = ScaledEllipsoidMatrixDefinition(parameters, out scaling);
			Cartesian displacement = parameters.DisplacementInThisFrame;
			Cartesian otherPoint = parameters.ClosestPointOnOtherEllipsoid * parameters.OtherToThis + displacement;
			Cartesian scaledOtherPoint = new Cartesian(otherPoint.X * m_oneOverSemiaxisLengths.X, otherPoint.Y * m_oneOverSemiaxisLengths.Y, otherPoint.Z * m_oneOverSemiaxisLengths.Z);
			Cartesian scaledDisplacement = new Cartesian(displacement.X * m_oneOverSemiaxisLengths.X, displacement.Y * m_oneOverSemiaxisLengths.Y, displacement.Z * m_oneOverSemiaxisLengths.Z);

			double multiplier = Math.Abs((scaledOtherPoint - scaledDisplacement).Dot(scaledDisplacement));
			double lowerBound = 0.0;
			// The multiplier is searched in [0, |d|²] in scaled units.
			double upperBound = scaledDisplacement.Dot(scaledDisplacement);

			EigenDecomposition decomposition = new Matrix3By3Symmetric(quadric).EigenDecomposition();
			Matrix3By3 eigenvalues = decomposition.Values;
			Matrix3By3 eigenvectors = decomposition.Vectors;
			Cartesian lambda = new Cartesian(eigenvalues.M11, eigenvalues.M22, eigenvalues.M33);
			ScaledEllipsoidParameters solverParameters = new ScaledEllipsoidParameters(lambda, eigenvectors, scaledDisplacement);

			NewtonianSolver.NewtonianSolverResultType resultType;
			double[] result = NewtonianSolver.SolveForRoot(multiplier, lowerBound, upperBound,
														   new NewtonianSolver.NewtonianFunction(ScaledEllipsoidFunction),
														   new NewtonianSolver.NewtonianFunction(ScaledEllipsoidDerivative),
														   solverParameters, tolerance, maximumIterations, out resultType);
			multiplier = result[0];

			Matrix3By3 transform = Matrix3By3.DiagonalMatrix(multiplier * lambda.X / (1.0 + multiplier * lambda.X),
															 multiplier * lambda.Y / (1.0 + multiplier * lambda.Y),
															 multiplier * lambda.Z / (1.0 + multiplier * lambda.Z));
			transform = transform * eigenvectors.Transpose();
			transform = eigenvectors * transform;

			Cartesian scaledClosestPoint = scaledDisplacement * transform;
			Cartesian closestPoint = new Cartesian(scaledClosestPoint.X * m_semiaxisLengths.X, scaledClosestPoint.Y * m_semiaxisLengths.Y, scaledClosestPoint.Z * m_semiaxisLengths.Z);
			Cartesian surfacePoint = scaledClosestPoint.Normalize();
			surfacePoint = new Cartesian(surfacePoint.X * m_semiaxisLengths.X, surfacePoint.Y * m_semiaxisLengths.Y, surfacePoint.Z * m_semiaxisLengths.Z);

			// Positive when the candidate lies outside this ellipsoid's scaled unit sphere.
			double sign = scaledClosestPoint.Magnitude > 1.0 ? 1.0 : -1.0;
			double separation = sign * (closestPoint - surfacePoint).Magnitude;

			parameters.ClosestPointOnThisEllipsoid = RadialProjection(surfacePoint);
			Cartesian closestPointInOtherFrame = closestPoint * parameters.OtherToThis + parameters.DisplacementInOtherFrame;
			parameters.ClosestPointOnOtherEllipsoid = parameters.OtherEllipsoid.RadialProjection(closestPointInOtherFrame);
			return separation;
		}

		/// <summary>
		/// The function whose root gives the multiplier used by <see cref="ScaledEllipsoid"/>.
		/// </summary>
		private double ScaledEllipsoidFunction(double multiplier, object parameters)
		{
			ScaledEllipsoidParameters values = (ScaledEllipsoidParameters)parameters;
			Cartesian lambda = values.Lambda;
			Matrix3By3 unitary = values.Unitary;
			Cartesian d = values.D;

			double x = 1.0 + multiplier * lambda.X;
			x = lambda.X / (x * x);
			double y = 1.0 + multiplier * lambda.Y;
			y = lambda.Y / (y * y);
			double z = 1.0 + multiplier * lambda.Z;
			z = lambda.Z / (z * z);

			Matrix3By3 matrix = Matrix3By3.DiagonalMatrix(x, y, z);
			matrix = unitary * matrix * unitary.Transpose();
			return d.Dot(d * matrix) - 1.0;
		}

		/// <summary>
		/// The derivative of <see cref="ScaledEllipsoidFunction"/> with respect to the multiplier.
		/// </summary>
		private double ScaledEllipsoidDerivative(double multiplier, object parameters)
		{
			ScaledEllipsoidParameters values = (ScaledEllipsoidParameters)parameters;
			Cartesian lambda = values.Lambda;
			Matrix3By3 unitary = values.Unitary;
			Cartesian d = values.D;

			double x = 1.0 + multiplier * lambda.X;
			x = x * x * x;
			double y = 1.0 + multiplier * lambda.Y;
			y = y * y * y;
			double z = 1.0 + multiplier * lambda.Z;
			z = z * z * z;

			Matrix3By3 matrix = Matrix3By3.DiagonalMatrix(-2.0 * lambda.X * lambda.X / x, -2.0 * lambda.Y * lambda.Y / y, -2.0 * lambda.Z * lambda.Z / z);
			matrix = unitary * matrix * unitary.Transpose();
			return d.Dot(d * matrix);
		}

		/// <summary>
		/// Ten point Gauss-Legendre quadrature of a function between two limits.
		/// </summary>
		/// <param name="a">The lower limit</param>
		/// <param name="b">The upper limit</param>
		/// <param name="func">The function to integrate</param>
		/// <returns>The integral</returns>
		private static double GaussLegendreQuad10(double a, double b, RealValuedScalarFunction func)
		{
			// Maps [a, b] onto [−1, 1]. Each abscissa is used at ±, so five entries give ten nodes
			// and the trailing 0.0 is never read. The weights sum to 1, so f = 1 integrates to
			// 2·xl = b − a.
			double xm = 0.5 * (b + a);
			double xl = 0.5 * (b - a);
			int j;
			double res = 0.0;
			for (j = 0; j < 5; ++j)
			{
				double dx = xl * abscissas[j];
				res += weights[j] * (func(xm + dx) + func(xm - dx));
			}
			return res * xl;
		}
		#endregion

		#region Grazing Angle Computations

		/// <summary>
		/// Computes the grazing altitude location between two cartographic locations
		/// </summary>
		/// <param name="initialCartographic">Initial cartographic location</param>
		/// <param name="finalCartographic">Final cartographic location</param>
		/// <returns>The grazing altitude location</returns>
		private Cartographic ComputeGrazingAltitudeLocation(Cartographic initialCartographic, Cartographic finalCartographic)
		{
			// Conver the cartographics to cartesian
			Cartesian initialCartesian = CartographicToCartesian(initialCartographic);
			Cartesian finalCartesian = CartographicToCartesian(finalCartographic);

			Cartesian direction = finalCartesian - initialCartesian;

			// Coincident endpoints give no direction, so initial is returned unchanged.
			if (direction.HasZeroMagnitude)
			{
				return initialCartographic;
			}
			UnitCartesian unitDirection = direction.Normalize();

			// The ray is cast from the lower end toward the higher one. Equal heights start from
			// initial.
			if (initialCartographic.Height <= finalCartographic.Height)
			{
				return ComputeGrazingAltitudeLocation(initialCartographic, initialCartesian, unitDirection);
			}

			return ComputeGrazingAltitudeLocation(finalCartographic, finalCartesian, unitDirection.Invert());
		}

		/// <summary>
		/// Computes a grazing altitude from a location and direction
		/// </summary>
		/// <param name="location">An observer <see cref="Cartographic" /> position </param>
		/// <param name="p">An observer <see cref="Cartesian" /> position </param>
		/// <param name="direction">A <see cref="VALLELOR.Foundation.Coordinates.UnitCartesian" /> in the observer cartesian frame </param>
		/// <returns> The closest <see cref="Cartographic" /> along the ray defined by the point position and direction. </returns>
		private Cartographic ComputeGrazingAltitudeLocation(Cartographic location, Cartesian p, UnitCartesian direction)
		{
			UnitCartesian outward = SurfaceNormal(location);
			// A ray that does not descend relative to the geodetic normal at the observer never
			// gets lower, so the observer location itself is returned.
			if (direction.Dot(outward) >= 0.0)
			{
				return location;
			}

			bool intersects = !(Intersections(p, direction).Length == 0);

			// Compute the transformation from the scaled frame to the inertial frame.
			var uniPart = new OrthonormalBasis(Scale(direction).Normalize());
			var part0 = new Matrix3By3(uniPart.Rotation);
			var part1 = part0.Transpose();
			var part2 = SemiaxisLengths;
			var part3 = Matrix3By3.DiagonalMatrix(part2);
			var part4 = Matrix3By3.DiagonalMatrix(1.0 / part2.X, 1.0 / part2.Y, 1.0 / part2.Z);
			var part5 = Matrix3By3.CrossProductEquivalentMatrix(direction);
			var part6 = part0 * part4 * part5;
			var part7 = part6 * part3 * part1;
			var part8 = part6 * p * -1.0;
			// Candidates are surface points whose normal lies in the plane spanned by the ray
			// direction and the line from p to the point. x = 0 and w = 1 restrict them, in the
			// basis built on the scaled direction, to points whose normal is perpendicular to the
			// ray.
			var values = QuadraticVectorExpression(part7, part8, 0.0, 0.0, 1.0);

			// The solver is expected to give two or four candidates; any other count throws
			// ArithmeticException below. With four, the candidate most nearly along the ray wins.
			if (values.Length == 4)
			{
				// Check the numerator sign to determine lower than on surface or not.
				Cartesian maxPosition = Cartesian.Zero;
				double maxMinsum = double.NegativeInfinity;
				for (int i = 0; i < 4; ++i)
				{
					Cartesian ptry = part3 * part1 * values[i];
					UnitCartesian uTry = (ptry - p).Normalize();
					double numerator = uTry.Dot(direction);
					if (numerator > maxMinsum)
					{
						maxMinsum = numerator;
						maxPosition = ptry;
					}
				}

				// Compute the minimum grazing altitude.
				Cartographic cg = CartesianToCartographic(maxPosition);
				// Distance from p to the candidate times sqrt(1 − cos²) is the perpendicular
				// distance from the candidate to the ray. Example: 1000 m away at 60° off the ray
				// gives 1000·sin 60° ≈ 866 m.
				double h = ((maxPosition - p).Magnitude) * Math.Sqrt(1.0 - (maxMinsum * maxMinsum));
				// Negative when the line through p meets the ellipsoid. Any real root of
				// Intersections counts, including one behind p.
				h = intersects ? -h : h;
				return new Cartographic(cg.Longitude, cg.Latitude, h);
			}
			else if (values.Length == 2)
			{
				double scalar;
				double scalar2;

				Cartesian dval = part3 * part1 * values[0];
				var d = (dval - p).Normalize(out scalar);
				double d1 = d.Dot(direction);

				Cartesian dval2 = part3 * part1 * values[1];
				var d2 = (dval2 - p).Normalize(out scalar2);
				double d2_1 = d2.Dot(direction);
				
				if (d1 > d2_1)
				{
					Cartographic cd = CartesianToCartographic(dval);
					double h = (scalar) * Math.Sqrt(1.0 - d1 * d1);
					h = intersects ? -h : h;
					return new Cartographic(cd.Longitude, cd.Latitude, h);
				}
				else
				{
					Cartographic cd = CartesianToCartographic(dval2);
					double h = (scalar2) * Math.Sqrt(1.0 - d2_1 * d2_1);
					h = intersects ? -h : h;
					return new Cartographic(cd.Longitude, cd.Latitude, h);
				}
			}
			else
			{
				throw new ArithmeticException();
			}
		}

		/// <summary>
		/// Computes both grazing positions between an observer location and this ellipsoid given a particular observer heading
		/// </summary>
		/// <param name="p">Cartesian position of the observer</param>
		/// <param name="direction">A <see cref="VALLELOR.Foundation.Coordinates.UnitCartesian" /> in the observer cartesian frame</param>
		/// <returns></returns>
		private KeyValuePair<double, Cartesian>[] ComputeGrazingAngleLocations(Cartesian p, UnitCartesian direction)
		{
			// Observers inside have no horizon.
			if (Encloses(p))
			{
				return new KeyValuePair<double, Cartesian>[0]; 
			}

			// Compute the transformation from the scaled frame to the inertial frame.
			double mag;
			// mag is the scaled distance. Horizon points on the unit sphere have component 1/mag
			// along zaxis and sqrt(1 − 1/mag²) across it. The Max guards against a slightly
			// negative rounding result near the surface.
			UnitCartesian zaxis = Scale(p).Normalize(out mag);
			double recipmag = 1.0 / mag;
			double uuzaxissubtract = 1.0 - recipmag * recipmag;
			double uzaxiscalc = Math.Sqrt(Math.Max(uuzaxissubtract, 0.0));
			var uniPart = new OrthonormalBasis(zaxis);
            var part0 = new Matrix3By3(uniPart.Rotation);
            var part1 = part0.Transpose();
            var part2 = SemiaxisLengths;
            var part3 = Matrix3By3.DiagonalMatrix(part2);
			var part4 = Matrix3By3.DiagonalMatrix(1.0 / part2.X, 1.0 / part2.Y, 1.0 / part2.Z);
			var part5 = Matrix3By3.CrossProductEquivalentMatrix(direction);
            var part6 = part0 * part4 * part5;
            var part7 = part6 * part3 * part1;
            var part8 = part6 * p;
			// Same coplanarity condition as the grazing-altitude solver, with x and w set for the
			// horizon circle instead.
			var values = QuadraticVectorExpression(part7, -part8, 0.0, recipmag, uzaxiscalc);

			if (values.Length == 4)
            {
				// Find the maximum of maximum position.
				Cartesian maxPoint = Cartesian.Zero;
				Cartesian minPoint = Cartesian.Zero;
				double f2minMax = double.PositiveInfinity;
				double f2maxMin = double.NegativeInfinity;
				for (int i = 0; i < 4; ++i)
                {
					Cartesian ptryVar = part3 * part1 * values[i];
					Cartesian diffVar = ptryVar - p;
					double num;

                    if (!diffVar.HasZeroMagnitude)
                    {
						UnitCartesian diffVarUnit = diffVar.Normalize();
						num = diffVarUnit.Dot(direction);
                    }
                    else
                    {
						// A candidate coinciding with p has no line of sight and is scored as
						// cosine 0.
						num = 0.0;
                    }

					if (num > f2maxMin)
                    {
						f2maxMin = num;
						maxPoint = ptryVar;
					}

					if (num < f2minMax)
                    {
						f2minMax = num;
						minPoint = ptryVar;
					}
				}
				// First pair: the largest cosine (smallest angle). Second pair: the smallest
				// cosine.
				return new KeyValuePair<double, Cartesian>[] { new KeyValuePair<double, Cartesian>(f2maxMin, maxPoint), new KeyValuePair<double, Cartesian>(f2minMax, minPoint) };
			}
			else if (values.Length == 2)
            {
				double f2;
				double f2second;

				// Find the maximum of maximum position.
				Cartesian dval = part3 * part1 * values[0];
				{
					Cartesian diffVar = dval - p;
					double num;

					if (!diffVar.HasZeroMagnitude)
					{
						UnitCartesian diffVarUnit = diffVar.Normalize();
						num = diffVarUnit.Dot(direction);
					}
					else
					{
						num = 0.0;
					}

					f2 = num;
				}
				
				// Find the maximum of maximum position.
				Cartesian dval2 = part3 * part1 * values[1];
				{
					Cartesian diffVar = dval2 - p;
					double num;

					if (!diffVar.HasZeroMagnitude)
					{
						UnitCartesian diffVarUnit = diffVar.Normalize();
						num = diffVarUnit.Dot(direction);
					}
					else
					{
						num = 0.0;
					}

					f2second = num;
				}

				if (f2 > f2second)
                {
					return new KeyValuePair<double, Cartesian>[] { new KeyValuePair<double, Cartesian>(f2, dval), new KeyValuePair<double, Cartesian>(f2second, dval2) };
				}
				else
                {
					return new KeyValuePair<double, Cartesian>[] { new KeyValuePair<double, Cartesian>(f2second, dval2), new KeyValuePair<double, Cartesian>(f2, dval) };
				}
				
			}
			else if (values.Length == 0)
			{
				return new KeyValuePair<double, Cartesian>[0]; 
			}
			else
            {
				// A solver result of one or three vectors is not handled and throws.
				throw new ArithmeticException();
            }
		}

		#endregion

		/// <summary>
		/// Solves the vector-valued quadratic expression A u^2 + b u + c for unit vectors u of the form
		/// [x, w * cos, w * sin], where A is a 3x3 matrix, b a 3-dim vector and c a constant.
		/// </summary>
		/// <param name="A">The coefficient matrix of the quadratic expression.</param>
		/// <param name="b">The coefficient vector of the linear portion of the expression.</param>
		/// <param name="c">The constant term that appears in the expression.</param>
		/// <param name="x">Coefficient for the instances of [1 0 0]T in the expression.</param>
		/// <param name="w">Coefficient for the instances of [0 0 1]T in the expression.</param>
		/// <returns>The solutions, or an empty array if there are none.</returns>
		private UnitCartesian[] QuadraticVectorExpression(Matrix3By3 A, Cartesian b, double c, double x, double w)
		{
			double x2 = x * x;
			double w2 = w * w;

			// With u = [x, w·c, w·s] and s² = 1 − c², uᵀAu + b·u + c expands to a·c² + b1·c + c1 +
			// s·(e·c + g) = 0. The A33 share of s² moves into a and c1.
			double a = (A.M22 - A.M33) * w2;
			double b1 = w * ((x * AddWithCancellationCheck(A.M12, A.M21, 1.0e-15)) + b.Y);
			double c1 = ((A.M11 * x2) + (A.M33 * w2)) + (x * b.X) + c;

			double e = w2 * AddWithCancellationCheck(A.M23, A.M32, 1.0e-15);
			double g = w * ((x * AddWithCancellationCheck(A.M13, A.M31, 1.0e-15)) + b.Z);

			// Without sine terms the equation is a quadratic in the cosine. Each real root gives
			// two vectors, one per sine sign, so two or four vectors come back.
			if (e == 0.0 && g == 0.0)
			{
				// Without the cross terms this reduces to a quadratic. When that vanishes too, every
				// cosine is a solution, as seen along a line of symmetry, and cosine 1 stands for all.
				double[] roots = a == 0.0 && b1 == 0.0 && c1 == 0.0 ? new[] { 1.0 } : QuadraticRealPolynomial.RealRoots(a, b1, c1);

				if (roots.Length == 0)
				{
					return new UnitCartesian[0];
				}

				List<UnitCartesian> first = new List<UnitCartesian>();
				double root0 = roots[0];
				// A root outside [−1, 1] is clamped to a zero sine rather than dropped.
				double sqrt1 = Math.Sqrt(Math.Max(1.0 - (root0 * root0), 0.0));
				first.Add(new UnitCartesian(x, w * root0, w * -sqrt1));
				first.Add(new UnitCartesian(x, w * root0, w * sqrt1));
			
				if (roots.Length == 2)
				{
					double root1 = roots[1];
					double sqrt2 = Math.Sqrt(Math.Max(1.0 - (root1 * root1), 0.0));
					first.Add(new UnitCartesian(x, w * root1, w * -sqrt2));
					first.Add(new UnitCartesian(x, w * root1, w * sqrt2));
				}

				return first.ToArray();
			}
			else
			{
				// Otherwise solve the equivalent quartic.
				double g2 = g * g;
				double e2 = e * e;
				double a2 = a * a;
				double em3 = g * e;
				// Moving s·(e·c + g) to the other side and squaring with s² = 1 − c² gives a
				// quartic in the cosine alone. Here q, r, s, t and u are its coefficients from c⁴
				// down to the constant; this s is not the sine.
				double q = a2 + e2;
				double r = 2.0 * ((b1 * a) + em3);
				double s = (2.0 * c1 * a) + (b1 * b1) - e2 + g2;
				double t = 2.0 * ((c1 * b1) - em3);
				double u = c1 * c1 - g2;

				// If every coefficient above the constant is zero, the quartic is degenerate and
				// no vector is returned, whatever u is.
				if (q == 0.0 && r == 0.0 && s == 0.0 && t == 0.0)
				{
					return new UnitCartesian[0];
				}

				double[] thirdreal = QuarticRealPolynomial.RealRoots(q, r, s, t, u);
				
				if (thirdreal.Length == 0)
				{
					return new UnitCartesian[0];
				}

				List<UnitCartesian> sec = new List<UnitCartesian>();
				for (int j = 0; j < thirdreal.Length; ++j)
				{
					double thirdrootj = thirdreal[j];
					double rootj2 = thirdrootj * thirdrootj;
					double sineSquared = Math.Max(1.0 - rootj2, 0.0);
					double sqrt3 = Math.Sqrt(sineSquared);
					double num;
					// a·c² has the sign of a, since c² ≥ 0. The branches add the two like-signed
					// terms first, so the final checked addition is the one where cancellation can
					// occur.
					if ((Math.Sign(a) == Math.Sign(c1)))
					{
						num = AddWithCancellationCheck(a * rootj2 + c1, b1 * thirdrootj, 1.0e-12);
					}
					else if (Math.Sign(c1) == Math.Sign(b1 * thirdrootj))
					{
						num = AddWithCancellationCheck(a * rootj2, b1 * thirdrootj + c1, 1.0e-12);
					}
					else
					{
						num = AddWithCancellationCheck(a * rootj2 + b1 * thirdrootj, c1, 1.0e-12);
					}
					double denom = AddWithCancellationCheck(e * thirdrootj, g, 1.0e-15);
					double numdenom = num * denom;
					// Squaring loses the sign of the sine. The sign of num·denom picks which of
					// ±sqrt(1 − c²) to keep, so each real root normally yields one vector.
					if (numdenom < 0.0)
					{
						sec.Add(new UnitCartesian(x, w * thirdrootj, w * sqrt3));
					}
					else if (numdenom > 0.0)
					{
						sec.Add(new UnitCartesian(x, w * thirdrootj, w * -sqrt3));
					}
					else if (sqrt3 != 0.0)
					{
						// When the product is exactly zero, both sine signs are emitted, and ++j
						// then skips the next root in thirdreal.
						sec.Add(new UnitCartesian(x, w * thirdrootj, w * -sqrt3));
						sec.Add(new UnitCartesian(x, w * thirdrootj, w * sqrt3));
						++j;
					}
					else
					{
						// Reached only with c = ±1, where the sine is zero and both signs give the
						// same vector, so one is added.
						sec.Add(new UnitCartesian(x, w * thirdrootj, w * sqrt3));
					}
				}

				return sec.ToArray();
			}
		}

		#region Helpers

		private void CheckTolerances(double centerTolerance, double surfaceTolerance)
		{
			if (centerTolerance <= 0.0)
			{
				throw new ArgumentOutOfRangeException("centerTolerance", PropertyInvalidException.PropertyMustBePositive);
			}

			if (surfaceTolerance <= 0.0)
			{
				throw new ArgumentOutOfRangeException("surfaceTolerance", PropertyInvalidException.PropertyMustBePositive);
			}
		}

		private Cartesian Descale(Cartesian vector)
		{
			return new Cartesian(vector.X * m_semiaxisLengths.X, vector.Y * m_semiaxisLengths.Y, vector.Z * m_semiaxisLengths.Z);
		}

		private Cartesian Scale(Cartesian vector)
		{
			// Maps the ellipsoid onto the unit sphere. Descale is its inverse, and ScaleTwice
			// applies it twice, giving half the gradient.
			return new Cartesian(vector.X * m_oneOverSemiaxisLengths.X, vector.Y * m_oneOverSemiaxisLengths.Y, vector.Z * m_oneOverSemiaxisLengths.Z);
		}

		private Cartesian ScaleTwice(Cartesian vector)
		{
			return new Cartesian(vector.X * m_oneOverSemiaxisLengthsSquared.X, vector.Y * m_oneOverSemiaxisLengthsSquared.Y, vector.Z * m_oneOverSemiaxisLengthsSquared.Z);
		}

		/// <summary>
		/// Adds two values, returning zero when they cancel to within the given relative tolerance.
		/// </summary>
		private double AddWithCancellationCheck(double left, double right, double tolerance)
		{
			double sum = left + right;
			// Treats a sum of opposite-signed values as zero when it is below tolerance times the
			// larger magnitude. Example: 1.0 + (−1.0 + 1e-16) with tolerance 1e-15 returns 0.
			// Math.Sign(0) is 0, so a single zero operand never triggers this.
			if (Math.Sign(left) != Math.Sign(right) && Math.Abs(sum / Math.Max(Math.Abs(left), Math.Abs(right))) < tolerance)
			{
				return 0.0;
			}
			return sum;
		}

		#endregion

		/// <summary>
		/// Eigen data of the scaled quadric and the scaled displacement, handed to the root-solver
		/// callbacks.
		/// </summary>
		private struct ScaledEllipsoidParameters
		{
			private Matrix3By3 m_unitary;
			private Cartesian m_d;
			private Cartesian m_lambda;

			public Matrix3By3 Unitary { get { return m_unitary; } }

			public Cartesian D { get { return m_d; } }

			public Cartesian Lambda { get { return m_lambda; } }

			public ScaledEllipsoidParameters(Cartesian lambda, Matrix3By3 unitary, Cartesian d)
			{
				m_lambda = lambda;
				m_unitary = unitary;
				m_d = d;
			}
		}

		/// <summary>
		/// Working state for the separation search; each stage rewrites the closest points in
		/// place.
		/// </summary>
		private class EllipsoidSeparationParameters
		{
			private Ellipsoid m_thisEllip;
			private Ellipsoid m_otherEllip;
			private Cartesian m_displacementInFrameThis;
			private Cartesian m_displacementInFrameOther;
			private Matrix3By3 m_thisToOther;
			private Matrix3By3 m_otherToThis;
			private Cartesian m_closestPointThisEllipThisFrame;
			private Cartesian m_closestPointOtherEllipOtherFrame;

			public Ellipsoid OtherEllipsoid
			{
				get { return m_otherEllip; }
				set { m_otherEllip = value; }
			}

			public Cartesian DisplacementInThisFrame
			{
				get { return m_displacementInFrameThis; }
				set { m_displacementInFrameThis = value; }
			}

			public Cartesian DisplacementInOtherFrame
			{
				get { return m_displacementInFrameOther; }
				set { m_displacementInFrameOther = value; }
			}

			public Cartesian ClosestPointOnThisEllipsoid
			{
				get { return m_closestPointThisEllipThisFrame; }
				set { m_closestPointThisEllipThisFrame = value; }
			}

			public Cartesian ClosestPointOnOtherEllipsoid
			{
				get { return m_closestPointOtherEllipOtherFrame; }
				set { m_closestPointOtherEllipOtherFrame = value; }
			}

			public Matrix3By3 ThisToOther
			{
				get { return m_thisToOther; }
				set { m_thisToOther = value; }
			}

			public Matrix3By3 OtherToThis
			{
				get { return m_otherToThis; }
				set { m_otherToThis = value; }
			}

			public EllipsoidSeparationParameters(Ellipsoid thisEllip, Ellipsoid otherEllip, Cartesian displacementInThisFrame, Matrix3By3 thisToOther)
			{
				m_thisEllip = thisEllip;
				m_otherEllip = otherEllip;
				m_displacementInFrameThis = displacementInThisFrame;
				m_thisToOther = thisToOther;
				// Transpose used as the inverse rotation.
				m_otherToThis = thisToOther.Transpose();
				// This center as seen from the other center, expressed in the other frame.
				m_displacementInFrameOther = m_thisToOther.Multiply(-1.0 * displacementInThisFrame);
			}
		}
	}
}
