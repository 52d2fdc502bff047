using System;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Celestial;

namespace VALLELOR.Foundation.Celestial
{
	/// <summary>
	/// Coefficients for the IAU Earth orientation model.
	/// </summary>
	public sealed class IauOrientationParameters : IEquatable<IauOrientationParameters>
	{
		private double m_rightAscension;
		private double m_declination;
		private double m_rotation;
		private double m_rotationRate;

		/// <summary>
		/// Gets the right ascension of positive flow.
		/// </summary>
		public double RightAscension
		{
			get { return m_rightAscension; }
		}

		/// <summary>
		/// Gets the declination of positive flow.
		/// </summary>
		public double Declination
		{
			get { return m_declination; }
		}

		/// <summary>
		/// Gets the position angle of the prime meridian.
		/// </summary>
		public double Rotation
		{
			get { return m_rotation; }
		}

		/// <summary>
		/// Gets the rate of rotation about the celestial pole used to determine the rotation angle.
		/// </summary>
		public double RotationRate
		{
			get { return m_rotationRate; }
		}

		/// <summary>
		/// Creates a new instance
		/// </summary>
		public IauOrientationParameters(double rightAscension, double declination, double rotation, double rotationRate)
		{
			m_rightAscension = rightAscension;
			m_declination = declination;
			m_rotation = rotation;
			m_rotationRate = rotationRate;
		}

		/// <inheritdoc />
		public bool Equals(IauOrientationParameters other)
		{
			// Equality compares right ascension, declination and rotation only, and the hash uses
			// the same three fields.
			return other != null &&
				other.m_rotation == m_rotation &&
				other.m_rightAscension == m_rightAscension &&
				other.m_declination == m_declination;
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// The as-cast yields null for other types, so the result is false.
			IauOrientationParameters parameters = obj as IauOrientationParameters;
			return parameters != null && Equals(parameters);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return m_rightAscension.GetHashCode()
				 ^ m_declination.GetHashCode()
				 ^ m_rotation.GetHashCode();
		}

		/// <inheritdoc />
		public static bool operator ==(IauOrientationParameters left, IauOrientationParameters right)
		{
			// Two nulls compare equal; a null left operand with a non-null right operand compares
			// unequal.
			return ReferenceEquals(left, right) ||
				   (!ReferenceEquals(left, null) && left.Equals(right));
		}

		/// <inheritdoc />
		public static bool operator !=(IauOrientationParameters left, IauOrientationParameters right)
		{
			return !(left == right);
		}
	}
}
