using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
	/// <summary>
	/// Represents a rotation about a single axis. This structure has value semantics - it can be compared, assigned, etc.
	/// </summary>
	[CSToJavaImmutableValueType]
	public struct ElementaryRotation : IEquatable<ElementaryRotation>
	{
		#region Properties

		/// <summary>
		/// Gets the axis about which to rotate.
		/// </summary>
		public AxisIndicator Axis
		{
			get { return m_axis; }
		}

		/// <summary>
		/// Both fields are readonly, so an instance never changes after construction.
		/// default(ElementaryRotation) has an angle of zero.
		/// </summary>
		private readonly AxisIndicator m_axis;

		/// <summary>
		/// Gets the angle of rotation in radians
		/// </summary>
		public double Angle
		{
			get { return m_angle; }
		}

		private readonly double m_angle;

		#endregion

		#region Constructor

		/// <summary>
		/// Creates a new instance of the <see cref="ElementaryRotation"/> type
		/// </summary>
		/// <param name="axis">The axis.</param>
		/// <param name="angle">The angle.</param>
		public ElementaryRotation(AxisIndicator axis, double angle)
		{
			// The angle is stored unnormalized, so 0 and 2PI give distinct values for the same
			// rotation.
			m_axis = axis;
			m_angle = angle;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns the inverse (transpose) of this instance.
		/// </summary>
		public ElementaryRotation Invert()
		{
			// A rotation about a single axis is undone by the same axis with the negated angle,
			// which equals the transpose of its matrix.
			return new ElementaryRotation(this.Axis, -this.Angle);
		}

		/// <summary>
		/// Multiplies the specified scalar.
		/// </summary>
		/// <param name="scalar">The scalar.</param>
		public ElementaryRotation Multiply(double scalar)
		{
			// This scales only the angle. For example, 0.5 times a 90-degree rotation about Third
			// is a 45-degree rotation about Third.
			return new ElementaryRotation(m_axis, m_angle * scalar);
		}

		/// <summary>
		/// Multiplies the specified rotation.
		/// </summary>
		/// <param name="rotation">The rotation.</param>
		/// <returns>A 3x3 matrix that combines both rotations.</returns>
		public Matrix3By3 Multiply(ElementaryRotation rotation)
		{
			// The argument becomes a matrix and this rotation is applied on the left, so a * b is
			// the matrix of a times the matrix of b. The order matters.
			Matrix3By3 matrix = new Matrix3By3(rotation);
			return Multiply(matrix);
		}

		/// <summary>
		/// Multiplies the specified quaternion
		/// </summary>
		/// <param name="quaternion">The quaternion.</param>
		public UnitQuaternion Multiply(UnitQuaternion quaternion)
		{
			// A quaternion encodes a rotation by theta through cos(theta/2) and sin(theta/2). Only
			// the scalar and one axis component are nonzero, so each output component below has
			// two terms instead of four. A zero angle returns the input components unchanged.
			double halfAngle = m_angle * 0.5;
			double cos = Math.Cos(halfAngle);
			double sin = Math.Sin(halfAngle);

			double qw = quaternion.W;
			double qx = quaternion.X;
			double qy = quaternion.Y;
			double qz = quaternion.Z;

			switch (m_axis)
			{
				case AxisIndicator.First:
					{
						return new UnitQuaternion(cos * qw - sin * qx, cos * qx + sin * qw, cos * qy + sin * qz, cos * qz - sin * qy);
					}
				case AxisIndicator.Second:
					{
						return new UnitQuaternion(cos * qw - sin * qy, cos * qx - sin * qz, cos * qy + sin * qw, cos * qz + sin * qx);
					}
				case AxisIndicator.Third:
					{
						return new UnitQuaternion(cos * qw - sin * qz, cos * qx + sin * qy, cos * qy - sin * qx, cos * qz + sin * qw);
					}
				default:
					throw new UnsupportedCaseException(CoreLocalization.RotationUsesIncorrectAxis);
			}
		}

		/// <summary>
		/// Multiplies the specified rotation by this object's rotation and return the equivalent 3x3 matrix.
		/// </summary>
		/// <param name="matrix">A 3x3 matrix.</param>
		/// <returns>A 3x3 equivalent to the product of the multiplication of the two rotations.</returns>
		public Matrix3By3 Multiply(Matrix3By3 matrix)
		{
			// Each case is the elementary matrix times the argument, computing only the two rows
			// that change. First uses [[1,0,0],[0,c,s],[0,-s,c]], Second uses
			// [[c,0,-s],[0,1,0],[s,0,c]] and Third uses [[c,s,0],[-s,c,0],[0,0,1]]. Example: Third
			// at 90 degrees applied to the identity gives rows (0,1,0), (-1,0,0) and (0,0,1).
			double cos = Math.Cos(m_angle);
			double sin = Math.Sin(m_angle);

			switch (m_axis)
			{
				case AxisIndicator.First:
					{
						return new Matrix3By3(
							matrix.M11, matrix.M12, matrix.M13,
							(cos * matrix.M21) + (sin * matrix.M31), (cos * matrix.M22) + (sin * matrix.M32), (cos * matrix.M23) + (sin * matrix.M33),
							(cos * matrix.M31) - (sin * matrix.M21), (cos * matrix.M32) - (sin * matrix.M22), (cos * matrix.M33) - (sin * matrix.M23));
					}
				case AxisIndicator.Second:
					{
						return new Matrix3By3(
							(cos * matrix.M11) - (sin * matrix.M31), (cos * matrix.M12) - (sin * matrix.M32), (cos * matrix.M13) - (sin * matrix.M33),
							matrix.M21, matrix.M22, matrix.M23,
							(cos * matrix.M31) + (sin * matrix.M11), (cos * matrix.M32) + (sin * matrix.M12), (cos * matrix.M33) + (sin * matrix.M13));
					}
				case AxisIndicator.Third:
					{
						return new Matrix3By3(
							(cos * matrix.M11) + (sin * matrix.M21), (cos * matrix.M12) + (sin * matrix.M22), (cos * matrix.M13) + (sin * matrix.M23),
							(cos * matrix.M21) - (sin * matrix.M11), (cos * matrix.M22) - (sin * matrix.M12), (cos * matrix.M23) - (sin * matrix.M13),
							matrix.M31, matrix.M32, matrix.M33);
					}
				default:
					throw new UnsupportedCaseException(CoreLocalization.RotationUsesIncorrectAxis);
			}
		}

		#endregion

		#region Operators

		/// <summary>
		/// Multiplication operator.
		/// </summary>
		/// <param name="rotation">The rotation.</param>
		/// <param name="scalar">The scalar.</param>
		public static ElementaryRotation operator *(ElementaryRotation rotation, double scalar)
		{
			return rotation.Multiply(scalar);
		}

		/// <summary>
		/// Multiplication operator.
		/// </summary>
		/// <param name="scalar">The scalar.</param>
		/// <param name="rotation">The rotation.</param>
		public static ElementaryRotation operator *(double scalar, ElementaryRotation rotation)
		{
			return rotation.Multiply(scalar);
		}

		/// <summary>
		/// Multiplies the specified elementary rotation with the quaternion.
		/// </summary>
		/// <param name="rotation">The rotation.</param>
		/// <param name="quaternion">The quaternion.</param>
		public static UnitQuaternion operator *(ElementaryRotation rotation, UnitQuaternion quaternion)
		{
			return rotation.Multiply(quaternion);
		}

		/// <summary>
		/// Multiplies the specified elementary rotation with the 3x3 matrix.
		/// </summary>
		/// <param name="rotation">The rotation.</param>
		/// <param name="matrix">The matrix.</param>
		/// <returns>A 3x3 equivalent to the product of the multiplication of the two rotations.</returns>
		public static Matrix3By3 operator *(ElementaryRotation rotation, Matrix3By3 matrix)
		{
			return rotation.Multiply(matrix);
		}

		/// <summary>
		/// Multiplication operator.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		public static Matrix3By3 operator *(ElementaryRotation left, ElementaryRotation right)
		{
			return left.Multiply(right);
		}

		#endregion

		#region Value Semantics
		/// <summary>
		/// Determines whether the specified Object is equal to this instance. An object is equal to this instance if
		/// it is of the same type and has the same property values as this instance.
		/// </summary>
		/// <param name="obj">The Object to compare with this instance.</param>
		/// <returns>true if obj is equal to this instance, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			return obj is ElementaryRotation
				&& this.Equals((ElementaryRotation)obj);
		}

		/// <summary>
		/// Determines whether this instance and another specified <see cref="ElementaryRotation"/> instance
		/// have the same property values, within the specified epsilon tolerance.
		/// </summary>
		/// <param name="other">The other instance with which to compare this instance.</param>
		/// <param name="epsilon">The epsilon by which to compare.</param>
		/// <returns>true if the axes are equal and the angles are equal within <paramref name="epsilon"/>; otherwise, false.</returns>
		public bool EqualsEpsilon(ElementaryRotation other, double epsilon)
		{
			// The comparison is strict, so an epsilon of zero never matches. Angles are compared
			// directly, so 0 and 2PI are not equal here.
			return Math.Abs(this.Angle - other.Angle) < epsilon && this.Axis.Equals(other.Axis);
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>An hash code for this instance.</returns>
		public override int GetHashCode()
		{
			// Equals compares exactly, so equal instances hash alike. Instances that are equal
			// only within an epsilon need not hash alike.
			return m_axis.GetHashCode() ^ m_angle.GetHashCode();
		}

		/// <summary>
		/// Gets a string form of this object.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder(80);

			builder.Append(m_axis.ToString());
			builder.Append(", ");
			// The decimal separator follows the current culture, so this text is for display
			// rather than for parsing back.
			builder.Append(m_angle.ToString(CultureInfo.CurrentCulture));

			return builder.ToString();
		}

		/// <summary>
		/// Computes if the two given values have the same property values.
		/// </summary>
		/// <param name="left">The left-hand side value to test.</param>
		/// <param name="right">The right-hand side value to test.</param>
		/// <returns>
		/// True if all properties in both values are equal or if they are otherwise considered by the type to be the same value.
		/// </returns>
		public static bool operator ==(ElementaryRotation left, ElementaryRotation right)
		{
			return left.Equals(right);
		}

		/// <summary>
		/// Computes if the two given values do not have all the same property values.
		/// </summary>
		/// <param name="left">The left-hand side value to test.</param>
		/// <param name="right">The right-hand side value to test.</param>
		/// <returns>
		/// True if any property value in the specified Instances differ or if they are otherwise considered by the type to be not the same value.
		/// </returns>
		public static bool operator !=(ElementaryRotation left, ElementaryRotation right)
		{
			return !left.Equals(right);
		}

		/// <summary>
		/// Determines whether the specified <see cref="ElementaryRotation"/> instance is equal to this instance
		/// </summary>
		/// <param name="other">The <see cref="ElementaryRotation"/> instance to compare with this instance.</param>
		/// <returns>true if the property values in <paramref name="other"/> are equal to those in this instance; otherwise, false.</returns>
		public bool Equals(ElementaryRotation other)
		{
			// This is an exact double comparison. Use EqualsEpsilon to allow for rounding
			// differences.
			return other.Axis == this.Axis
				&& other.Angle == this.Angle;
		}
		#endregion
	}
}
