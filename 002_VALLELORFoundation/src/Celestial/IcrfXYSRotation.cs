/*
 * Works out the celestial pole coordinates X and Y and the quantity s for a date, the Earth
 * rotation angle, and the rotation matrix built from X, Y and s. X, Y and s come from a shared
 * interpolated table when the date lies inside its span, otherwise from
 * IcrfXYSDataFromDeltaEpsilonPsi.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    internal static class IcrfXYSRotation
    {
        public static double[] ComputeXYSInRadians(JulianDate date)
        {
            // Both bounds are strict, so a date equal to the reference epoch or the last date uses
            // the fallback.
            if (m_interpolated.ReferenceEpoch < date && date < m_interpolated.LastDate)
                return m_interpolated.ComputeXYS(date);

            return IcrfXYSDataFromDeltaEpsilonPsi.ComputeXYS(date);
        }

        public static double ComputeEarthRotationAngle(JulianDate date)
        {
            // IERS conventions 2003 section 5.4.4.
            JulianDate dateUT1 = date.ToTimeStandard(TimeStandard.UniversalTime1);

            int julianDay = dateUT1.Day;

            JulianDate j2000 = TimeConstants.J2000;
            int diffFromJ2000 = julianDay - j2000.Day;
            double fractionalSeconds = dateUT1.SecondsOfDay / TimeConstants.SecondsPerDay;

            // Whole days and the day fraction are kept apart, so the result is in turns rather
            // than radians.
            double ERA = 0.7790572732640 + fractionalSeconds + 0.00273781191135448 * (diffFromJ2000 + fractionalSeconds);
            // The remainder keeps only the fractional turn: 1.25 turns gives 0.25, which is π/2
            // radians. A negative total gives a negative angle.
            return (ERA % 1) * Constants.TwoPi;
        }

        internal static Matrix3By3 ComputeXYSRotation(double x, double y, double s)
        {
            // IERS conventions 2003 section 5.4.1
            double a = 1.0 / (1 + System.Math.Sqrt(1 - x * x - y * y));

            Matrix3By3 first = new Matrix3By3(
                1 - a * x * x, -a * x * y, x,
                -a * x * y, 1 - a * y * y, y,
                -x, -y, 1 - a * (x * x + y * y));

            ElementaryRotation second = new ElementaryRotation(AxisIndicator.Third, s);

            // The third-axis rotation by s is combined after the matrix from X and Y.
            return first.Multiply(second);
        }

        /// <summary>
        /// A single table is created with the type and shared by every caller.
        /// </summary>
        private static IcrfXYSDataInterpolated m_interpolated = new IcrfXYSDataInterpolated(); 
    }
}
