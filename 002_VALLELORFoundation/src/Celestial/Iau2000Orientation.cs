using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Evaluates the IAU 2000 rotation model to compute the orientation of a celestial body at a particular <see cref="JulianDate"/>.
    /// </summary>
    public static class Iau2000Orientation
    {
        /// <summary>
        /// Computes the orientation of the Sun using the IAU 2000 rotation model.
        /// </summary>
        /// <param name="date">The date (TT) at which to evaluate the model.</param>
        /// <returns>The model parameters, suitable for passing to <see cref="IauOrientation"/>.</returns>
        public static IauOrientationParameters ComputeSun(JulianDate date)
        {
            // d is the elapsed time from J2000 in Terrestrial Time; the model's rates are in
            // degrees per day, so d.TotalDays is used directly.
            Duration d = date.ToTimeStandard(TimeStandard.TerrestrialTime) - TimeConstants.J2000;

            // The Sun's pole is fixed in this model, so right ascension and declination do not
            // depend on the date.
            double alpha0 = 286.13 * Constants.RadiansPerDegree;
            double delta0 = 63.87 * Constants.RadiansPerDegree;
            // W grows without limit and is not wrapped to one turn; after 1000 days it is 84.10 +
            // 14184.4 degrees before conversion to radians.
            double W = (84.10 + 14.1844 * d.TotalDays) * Constants.RadiansPerDegree;
            // The rate is converted from degrees per day to radians per second by dividing by the
            // seconds in a day.
            double W_dot = 14.1844 / TimeConstants.SecondsPerDay * Constants.RadiansPerDegree;

            return new IauOrientationParameters(alpha0, delta0, W, W_dot);
        }

        /// <summary>
        /// Computes the orientation of Mercury using the IAU 2000 rotation model.
        /// </summary>
        /// <param name="date">The date (TT) at which to evaluate the model.</param>
        /// <returns>The model parameters, suitable for passing to <see cref="IauOrientation"/>.</returns>
        public static IauOrientationParameters ComputeMercury(JulianDate date)
        {
            Duration d = date.ToTimeStandard(TimeStandard.TerrestrialTime) - TimeConstants.J2000;
            // t is in Julian centuries, used for the slow pole drift, while W uses days.
            double t = d.TotalDays / TimeConstants.DaysPerJulianCentury;

            double alpha0 = (281.01 - 0.033 * t) * Constants.RadiansPerDegree;
            double delta0 = (61.45 - 0.005 * t) * Constants.RadiansPerDegree;
            double W = (329.548 + 6.1385025 * d.TotalDays) * Constants.RadiansPerDegree;
            double W_dot = 6.1385025 / TimeConstants.SecondsPerDay * Constants.RadiansPerDegree;

            return new IauOrientationParameters(alpha0, delta0, W, W_dot);
        }

        /// <summary>
        /// Computes the orientation of Venus using the IAU 2000 rotation model.
        /// </summary>
        /// <param name="date">The date (TT) at which to evaluate the model.</param>
        /// <returns>The model parameters, suitable for passing to <see cref="IauOrientation"/>.</returns>
        public static IauOrientationParameters ComputeVenus(JulianDate date)
        {
            Duration d = date.ToTimeStandard(TimeStandard.TerrestrialTime) - TimeConstants.J2000;

            double alpha0 = 272.76 * Constants.RadiansPerDegree;
            double delta0 = 67.16 * Constants.RadiansPerDegree;
            // The negative rate gives retrograde rotation, so W decreases with time.
            double W = (160.20 - 1.4813688 * d.TotalDays) * Constants.RadiansPerDegree;
            double W_dot = -1.4813688 / TimeConstants.SecondsPerDay * Constants.RadiansPerDegree;

            return new IauOrientationParameters(alpha0, delta0, W, W_dot);
        }

        /// <summary>
        /// Computes the orientation of the Moon using the IAU 2000 rotation model.
        /// </summary>
        /// <param name="date">The date (TT) at which to evaluate the model.</param>
        /// <returns>The model parameters, suitable for passing to <see cref="IauOrientation"/>.</returns>
        public static IauOrientationParameters ComputeMoon(JulianDate date)
        {
            Duration d = date.ToTimeStandard(TimeStandard.TerrestrialTime) - TimeConstants.J2000;
            // T in Julian centuries feeds only the small linear pole terms; the periodic terms use
            // days.
            double T = d.TotalDays / TimeConstants.DaysPerJulianCentury;

            // These are the daily rates of the angles E1 to E13 in degrees per day. They are kept
            // as named values because W_dot needs the same rates in its derivative.
            double e1 = -0.0529921d;
            double e2 = -0.1059842d;
            double e3 = 13.0120009d;
            double e4 = 13.3407154d;
            double e5 = 0.9856003d;
            double e6 = 26.4057084d;
            double e7 = 13.064993d;
            double e8 = 0.3287146d;
            double e9 = 1.7484877d;
            double e10 = -0.1589763d;
            double e11 = 0.0036096d;
            double e12 = 0.1643573d;
            double e13 = 12.9590088d;

            // Each angle is a base value plus its rate times the days since J2000, converted to
            // radians before the sine or cosine is taken.
            double E1 = (125.045 + e1 * d.TotalDays) * Constants.RadiansPerDegree;
            double E2 = (250.089 + e2 * d.TotalDays) * Constants.RadiansPerDegree;
            double E3 = (260.008 + e3 * d.TotalDays) * Constants.RadiansPerDegree;
            double E4 = (176.625 + e4 * d.TotalDays) * Constants.RadiansPerDegree;
            double E5 = (357.529 + e5 * d.TotalDays) * Constants.RadiansPerDegree;
            double E6 = (311.589 + e6 * d.TotalDays) * Constants.RadiansPerDegree;
            double E7 = (134.963 + e7 * d.TotalDays) * Constants.RadiansPerDegree;
            double E8 = (276.617 + e8 * d.TotalDays) * Constants.RadiansPerDegree;
            double E9 = (34.226 + e9 * d.TotalDays) * Constants.RadiansPerDegree;
            double E10 = (15.134 + e10 * d.TotalDays) * Constants.RadiansPerDegree;
            double E11 = (119.743 + e11 * d.TotalDays) * Constants.RadiansPerDegree;
            double E12 = (239.961 + e12 * d.TotalDays) * Constants.RadiansPerDegree;
            double E13 = (25.053 + e13 * d.TotalDays) * Constants.RadiansPerDegree;

            double alpha0 = (269.9949 +
                            0.0031 * T -
                            3.8787 * Math.Sin(E1) -
                            0.1204 * Math.Sin(E2) +
                            0.0700 * Math.Sin(E3) -
                            0.0172 * Math.Sin(E4) +
                            0.0072 * Math.Sin(E6) -
                            0.0052 * Math.Sin(E10) +
                            0.0043 * Math.Sin(E13)) * Constants.RadiansPerDegree;
            double delta0 = (66.5392 +
                            0.0130 * T +
                            1.5419 * Math.Cos(E1) +
                            0.0239 * Math.Cos(E2) -
                            0.0278 * Math.Cos(E3) +
                            0.0068 * Math.Cos(E4) -
                            0.0029 * Math.Cos(E6) +
                            0.0009 * Math.Cos(E7) +
                            0.0008 * Math.Cos(E10) -
                            0.0009 * Math.Cos(E13)) * Constants.RadiansPerDegree;
            double W = (38.3213 +
                        13.17635815 * d.TotalDays -
                        1.4e-12 * d.TotalDays * d.TotalDays +
                        3.5610 * Math.Sin(E1) +
                        0.1208 * Math.Sin(E2) -
                        0.0642 * Math.Sin(E3) +
                        0.0158 * Math.Sin(E4) +
                        0.0252 * Math.Sin(E5) -
                        0.0066 * Math.Sin(E6) -
                        0.0047 * Math.Sin(E7) -
                        0.0046 * Math.Sin(E8) +
                        0.0028 * Math.Sin(E9) +
                        0.0052 * Math.Sin(E10) +
                        0.0040 * Math.Sin(E11) +
                        0.0019 * Math.Sin(E12) -
                        0.0044 * Math.Sin(E13)) * Constants.RadiansPerDegree;

            // W_dot is the time derivative of W term by term: d(sin E)/dt = cos E times the rate
            // of E in radians, and the quadratic term gives 2 * 1.4e-12 * d. The sign of each term must match
            // W, so changing a term in W requires the same change here.
            double W_dot = (13.17635815 -
                            1.4e-12 * (2.0 * d.TotalDays) +
                            (3.5610 * Math.Cos(E1) * e1 +
                            0.1208 * Math.Cos(E2) * e2 -
                            0.0642 * Math.Cos(E3) * e3 +
                            0.0158 * Math.Cos(E4) * e4 +
                            0.0252 * Math.Cos(E5) * e5 -
                            0.0066 * Math.Cos(E6) * e6 -
                            0.0047 * Math.Cos(E7) * e7 -
                            0.0046 * Math.Cos(E8) * e8 +
                            0.0028 * Math.Cos(E9) * e9 +
                            0.0052 * Math.Cos(E10) * e10 +
                            0.0040 * Math.Cos(E11) * e11 +
                            0.0019 * Math.Cos(E12) * e12 -
                            0.0044 * Math.Cos(E13) * e13) * Constants.RadiansPerDegree) / TimeConstants.SecondsPerDay * Constants.RadiansPerDegree;

            return new IauOrientationParameters(alpha0, delta0, W, W_dot);
        }

        /// <summary>
        /// Computes the orientation of Mars using the IAU 2000 rotation model.
        /// </summary>
        /// <param name="date">The date (TT) at which to evaluate the model.</param>
        /// <returns>The model parameters, suitable for passing to <see cref="IauOrientation"/>.</returns>
        public static IauOrientationParameters ComputeMars(JulianDate date)
        {
            Duration d = date.ToTimeStandard(TimeStandard.TerrestrialTime) - TimeConstants.J2000;
            double t = d.TotalDays / TimeConstants.DaysPerJulianCentury;

            double alpha0 = (317.68143 - 0.1061 * t) * Constants.RadiansPerDegree;
            double delta0 = (52.88650 - 0.0609 * t) * Constants.RadiansPerDegree;
            double W = (176.630 + 350.89198226 * d.TotalDays) * Constants.RadiansPerDegree;
            double W_dot = 350.89198226 / TimeConstants.SecondsPerDay * Constants.RadiansPerDegree;

            return new IauOrientationParameters(alpha0, delta0, W, W_dot);
        }

        /// <summary>
        /// Computes the orientation of Jupiter using the IAU 2000 rotation model.
        /// </summary>
        /// <param name="date">The date (TT) at which to evaluate the model.</param>
        /// <returns>The model parameters, suitable for passing to <see cref="IauOrientation"/>.</returns>
        public static IauOrientationParameters ComputeJupiter(JulianDate date)
        {
            Duration d = date.ToTimeStandard(TimeStandard.TerrestrialTime) - TimeConstants.J2000;
            double t = d.TotalDays / TimeConstants.DaysPerJulianCentury;

            double alpha0 = (268.05 - 0.009 * t) * Constants.RadiansPerDegree;
            double delta0 = (64.49 + 0.003 * t) * Constants.RadiansPerDegree;
            double W = (284.95 + 870.5366420 * d.TotalDays) * Constants.RadiansPerDegree;
            double W_dot = 870.536642 / TimeConstants.SecondsPerDay * Constants.RadiansPerDegree;

            return new IauOrientationParameters(alpha0, delta0, W, W_dot);
        }

        /// <summary>
        /// Computes the orientation of Saturn using the IAU 2000 rotation model.
        /// </summary>
        /// <param name="date">The date (TT) at which to evaluate the model.</param>
        /// <returns>The model parameters, suitable for passing to <see cref="IauOrientation"/>.</returns>
        public static IauOrientationParameters ComputeSaturn(JulianDate date)
        {
            Duration d = date.ToTimeStandard(TimeStandard.TerrestrialTime) - TimeConstants.J2000;
            double t = d.TotalDays / TimeConstants.DaysPerJulianCentury;

            double alpha0 = (40.589 - 0.036 * t) * Constants.RadiansPerDegree;
            double delta0 = (83.537 - 0.004 * t) * Constants.RadiansPerDegree;
            double W = (38.9 + 810.7939024 * d.TotalDays) * Constants.RadiansPerDegree;
            double W_dot = 810.7939024 / TimeConstants.SecondsPerDay * Constants.RadiansPerDegree;

            return new IauOrientationParameters(alpha0, delta0, W, W_dot);
        }

        /// <summary>
        /// Computes the orientation of Uranus using the IAU 2000 rotation model.
        /// </summary>
        /// <param name="date">The date (TT) at which to evaluate the model.</param>
        /// <returns>The model parameters, suitable for passing to <see cref="IauOrientation"/>.</returns>
        public static IauOrientationParameters ComputeUranus(JulianDate date)
        {
            Duration d = date.ToTimeStandard(TimeStandard.TerrestrialTime) - TimeConstants.J2000;

            double alpha0 = (257.311) * Constants.RadiansPerDegree;
            double delta0 = (-15.175) * Constants.RadiansPerDegree;
            // Negative rate: the model has Uranus rotating retrograde, and the pole declination is
            // negative.
            double W = (203.81 - 501.1600928 * d.TotalDays) * Constants.RadiansPerDegree;
            double W_dot = -501.1600928 / TimeConstants.SecondsPerDay * Constants.RadiansPerDegree;

            return new IauOrientationParameters(alpha0, delta0, W, W_dot);
        }

        /// <summary>
        /// Computes the orientation of Neptune using the IAU 2000 rotation model.
        /// </summary>
        /// <param name="date">The date (TT) at which to evaluate the model.</param>
        /// <returns>The model parameters, suitable for passing to <see cref="IauOrientation"/>.</returns>
        public static IauOrientationParameters ComputeNeptune(JulianDate date)
        {
            Duration d = date.ToTimeStandard(TimeStandard.TerrestrialTime) - TimeConstants.J2000;
            double t = d.TotalDays / TimeConstants.DaysPerJulianCentury;

            // N advances in Julian centuries, so its rate in W_dot is divided by the seconds in a
            // century.
            double N = (357.85 + 52.316 * t) * Constants.RadiansPerDegree;
            double alpha0 = (299.36 + 0.70 * Math.Sin(N)) * Constants.RadiansPerDegree;
            double delta0 = (43.46 - 0.51 * Math.Cos(N)) * Constants.RadiansPerDegree;
            double W = (253.18 + 536.3128492 * d.TotalDays - 0.48 * Math.Sin(N)) * Constants.RadiansPerDegree;
            // W_dot is the derivative of W: the linear rate per second, minus the derivative of
            // 0.48 sin N, which is 0.48 cos N times N's rate in radians per second.
            double W_dot = (536.3128492 / TimeConstants.SecondsPerDay - 0.48 * Math.Cos(N) * 52.316 * Constants.RadiansPerDegree / (TimeConstants.SecondsPerDay * TimeConstants.DaysPerJulianCentury)) *
                           Constants.RadiansPerDegree;

            return new IauOrientationParameters(alpha0, delta0, W, W_dot);
        }
    }
}
