using System;

namespace VALLELOR.Foundation.Celestial
{
	/// <summary>
	/// Constants and gravity values for the EGM96 earth gravity model.
	/// </summary>
	public static class EarthGravitationalModel1996
	{
		/// <summary>
		/// Gets the semimajor axis of the earth in meters.
		/// </summary>
		public static readonly double SemimajorAxis = 6.3781363e+6;

		/// <summary>
		/// Gets the gravitational parameter of the earth in meters cubed per second squared.
		/// </summary>
		public static readonly double GravitationalParameter = 3.986004415e+14;

		/// <summary>
		/// Gets the normalized value of j2.
		/// </summary>
		public static readonly double J2NormalizedValue = 0.000484165371736;

		/// <summary>
		/// Gets the normalized value of j3.
		/// </summary>
		public static readonly double J3NormalizedValue = -0.957254173792e-6;

		/// <summary>
		/// Gets the normalized value of j4.
		/// </summary>
		public static readonly double J4NormalizedValue = -0.539873863789e-6;

		/// <summary>
		/// Gets the unnormalized value of j2.
		/// </summary>
		public static readonly double J2UnnormalizedValue = EarthGravitationalModel1996.Unnormalize(EarthGravitationalModel1996.J2NormalizedValue, 2, 0);

		/// <summary>
		/// Gets the unnormalized value of j3.
		/// </summary>
		public static readonly double J3UnnormalizedValue = EarthGravitationalModel1996.Unnormalize(EarthGravitationalModel1996.J3NormalizedValue, 3, 0);

		/// <summary>
		/// Gets the unnormalized value of j4.
		/// </summary>
		public static readonly double J4UnnormalizedValue = EarthGravitationalModel1996.Unnormalize(EarthGravitationalModel1996.J4NormalizedValue, 4, 0);

		/// <summary>
		/// Convert a value to a normalized gravitational coefficient
		/// </summary>
		/// <param name="coefficient">The coefficient to normalize</param>
		/// <param name="degree">The degree of the coefficient</param>
		/// <param name="order">The order of the coefficient</param>
		public static double Normalize(double coefficient, int degree, int order)
		{
			// This is the inverse of Unnormalize: it divides by the same factor.
			return coefficient / NormalizationFactor(degree, order);
		}

		/// <summary>
		/// Convert a value to an unnormalized gravitational coefficient
		/// </summary>
		/// <param name="coefficient">The coefficient to unnormalize</param>
		/// <param name="degree">The degree of the coefficient</param>
		/// <param name="order">The order of the coefficient</param>
		public static double Unnormalize(double coefficient, int degree, int order)
		{
			return coefficient * NormalizationFactor(degree, order);
		}

		/// <summary>
		/// Gets the normalization factor for a coefficient of a given degree and order
		/// </summary>
		/// <param name="degree">The degree of the coefficient</param>
		/// <param name="order">The order of the coefficient</param>
		public static double NormalizationFactor(int degree, int order)
		{
			// The factor is 1 for zonal terms (order 0) and 2 otherwise.
			int delta = (order == 0) ? 1 : 2;
			double ratio = 1.0;

			// The product is (degree+order)!/(degree-order)!; for order 0 the loop is empty and
			// ratio stays 1.
			for (int i = degree - order + 1; i <= degree + order; ++i)
			{
				ratio *= i;
			}

			// Example: degree 2, order 0 gives sqrt(5) ≈ 2.236, so the unnormalized J2 is about
			// 0.000484165 × 2.236 ≈ 0.00108263.
			return Math.Sqrt((2 * degree + 1) * delta / ratio);
		}
	}
}
