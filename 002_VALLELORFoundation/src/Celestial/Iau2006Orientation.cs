using System;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
	/// <summary>
	/// IAU World Wide model for body fixed orientations.
	/// </summary>
	/// <remarks>
	/// See:  http://www.iau-wgcca.org/reports.html.
	/// Seidelmann, P.K. et al. (2007) "Report of the IAU/IAG Working Group on cartographic coordinates and rotational elements: 2006."
	/// Celestial Mechanics and Dynamical Astronomy.
	/// </remarks>
	public static class Iau2006Orientation
	{
		/// <summary>
		/// Computes the parameters, based off of the input date, for the Sun's orientation.
		/// </summary>
		/// <param name="date">The date to compute the values for.</param>
		/// <returns>The alpha, delta, W and rate of change for W at the given date.</returns>
		public static IauOrientationParameters ComputeSun(JulianDate date)
		{
			// Time is measured from J2000 on the Terrestrial Time scale. W grows linearly with the
			// number of days elapsed.
			Duration duration = date.ToTimeStandard(TimeStandard.TerrestrialTime) - TimeConstants.J2000;

			double alpha = (286.13 * Constants.RadiansPerDegree);
			double delta = (63.87 * Constants.RadiansPerDegree);
			double W = (84.176 + 14.1844 * duration.TotalDays) * Constants.RadiansPerDegree;
			// The W rate is converted from degrees per day to radians per second. For example,
			// 14.1844 / 86400 gives about 1.6417e-4 degrees per second.
			double wdot = (14.1844 / TimeConstants.SecondsPerDay * Constants.RadiansPerDegree);

			return new IauOrientationParameters(alpha, delta, W, wdot);
		}

		/// <summary>
		/// Computes the parameters, based off of the input date, for the Moon's orientation.
		/// </summary>
		/// <param name="date">The date to compute the values for.</param>
		/// <returns>The alpha, delta, W and rate of change for W at the given date.</returns>
		public static IauOrientationParameters ComputeMoon(JulianDate date)
		{
			// These bodies use the IAU 2000 values unchanged. Only the Sun and Jupiter are
			// computed separately in this class.
			return Iau2000Orientation.ComputeMoon(date);
		}

		/// <summary>
		/// Computes the parameters, based off of the input date, for the Mercury's orientation.
		/// </summary>
		/// <param name="date">The date to compute the values for.</param>
		/// <returns>The alpha, delta, W and rate of change for W at the given date.</returns>
		public static IauOrientationParameters ComputeMercury(JulianDate date)
		{
			return Iau2000Orientation.ComputeMercury(date);
		}

		/// <summary>
		/// Computes the parameters, based off of the input date, for the Venus's orientation.
		/// </summary>
		/// <param name="date">The date to compute the values for.</param>
		/// <returns>The alpha, delta, W and rate of change for W at the given date.</returns>
		public static IauOrientationParameters ComputeVenus(JulianDate date)
		{
			return Iau2000Orientation.ComputeVenus(date);
		}

		/// <summary>
		/// Computes the parameters, based off of the input date, for the Mars's orientation.
		/// </summary>
		/// <param name="date">The date to compute the values for.</param>
		/// <returns>The alpha, delta, W and rate of change for W at the given date.</returns>
		public static IauOrientationParameters ComputeMars(JulianDate date)
		{
			return Iau2000Orientation.ComputeMars(date);
		}

		/// <summary>
		/// Computes the parameters, based off of the input date, for the Jupiter's orientation.
		/// </summary>
		/// <param name="date">The date to compute the values for.</param>
		/// <returns>The alpha, delta, W and rate of change for W at the given date.</returns>
		public static IauOrientationParameters ComputeJupiter(JulianDate date)
		{
			double d = (date.ToTimeStandard(TimeStandard.TerrestrialTime) - TimeConstants.J2000).TotalDays;
			// T is in Julian centuries and feeds the pole terms. W uses days, d, directly.
			double T = d / TimeConstants.DaysPerJulianCentury;

			// These are the periodic arguments ja to je, each in radians, and they drive the small
			// sine and cosine corrections to the pole.
			double ja = (99.360714 + 4850.4046 * T) * Constants.RadiansPerDegree;
			double jb = (175.895369 + 1191.9605 * T) * Constants.RadiansPerDegree;
			double jc = (300.323162 + 262.5475 * T) * Constants.RadiansPerDegree;
			double jd = (114.012305 + 6070.2476 * T) * Constants.RadiansPerDegree;
			double je = (49.511251 + 64.3 * T) * Constants.RadiansPerDegree;

			double alpha = (268.056595 - 0.006499 * T + 0.000117 * Math.Sin(ja) + 0.000938 * Math.Sin(jb) +
				0.001432 * Math.Sin(jc) + 0.000030 * Math.Sin(jd) + 0.002150 * Math.Sin(je)) * Constants.RadiansPerDegree;

			double delta = (64.495303 + 0.002413 * T + 0.000050 * Math.Cos(ja) + 0.000404 * Math.Cos(jb) +
				0.000617 * Math.Cos(jc) - 0.000013 * Math.Cos(jd) + 0.000926 * Math.Cos(je)) * Constants.RadiansPerDegree;

			double W = (284.95 + 870.5360000 * d) * Constants.RadiansPerDegree;
			// The rate is constant, so wdot ignores the periodic pole terms.
			double wdot = (870.5360000 / TimeConstants.SecondsPerDay * Constants.RadiansPerDegree);

			return new IauOrientationParameters(alpha, delta, W, wdot);
		}

		/// <summary>
		/// Computes the parameters, based off of the input date, for the Saturn's orientation.
		/// </summary>
		/// <param name="date">The date to compute the values for.</param>
		/// <returns>The alpha, delta, W and rate of change for W at the given date.</returns>
		public static IauOrientationParameters ComputeSaturn(JulianDate date)
		{
			return Iau2000Orientation.ComputeSaturn(date);
		}

		/// <summary>
		/// Computes the parameters, based off of the input date, for the Uranus's orientation.
		/// </summary>
		/// <param name="date">The date to compute the values for.</param>
		/// <returns>The alpha, delta, W and rate of change for W at the given date.</returns>
		public static IauOrientationParameters ComputeUranus(JulianDate date)
		{
			return Iau2000Orientation.ComputeUranus(date);
		}

		/// <summary>
		/// Computes the parameters, based off of the input date, for the Neptune's orientation.
		/// </summary>
		/// <param name="date">The date to compute the values for.</param>
		/// <returns>The alpha, delta, W and rate of change for W at the given date.</returns>
		public static IauOrientationParameters ComputeNeptune(JulianDate date)
		{
			return Iau2000Orientation.ComputeNeptune(date);
		}
	}
}
