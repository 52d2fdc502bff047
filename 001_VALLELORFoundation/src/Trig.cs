using System;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// A collection of static methods for trigonometry purposes.
    /// </summary>
    public static class Trig
    {
        /// <summary>
        /// The minimum difference between the angles provided in the <see cref="AreAnglesEquivalent"/>. 
        /// </summary>
        public static readonly double AngleEpsilon = 1e-07;

        /// <summary>
        /// Converts an angle measured in degrees to an approximately equivalent angle
        /// measured in radians.
        /// </summary>
        /// <param name="deg">The angle to convert in degrees.</param>
        /// <returns>The converted angle in radians.</returns>
        public static double DegreesToRadians(double deg)
        {
            return deg * Constants.RadiansPerDegree;
        }

        /// <summary>
        /// Converts an angle measured in radians to an approximately equivalent angle
        /// measured in degrees.
        /// </summary>
        /// <param name="angle">The angle to convert in radians.</param>
        /// <returns>The converted angle in degrees.</returns>
        public static double RadiansToDegrees(double angle)
        {
            return angle * Constants.DegreesPerRadian;
        }

        /// <summary>
        /// Converts an angle measured in degrees, minutes and seconds to an approximately equivalent angle
        /// measured in radians.
        /// </summary>
        /// <param name="revolutions">The whole number of revolutions in the angle.</param>
        /// <param name="degrees">The number of degrees in the angle, beyond the possible whole revolutions indicated by the first parameter.</param>
        /// <param name="minutes">The number of minutes in the angle, beyond the possible whole revolutions indicated by the first parameter.</param>
        /// <param name="seconds">The number of seconds in the angle, beyond the possible whole revolutions indicated by the first parameter.</param>
        /// <returns>The converted angle in radians.</returns>
        public static double DegreesMinutesSecondsToRadians(int revolutions, int degrees, int minutes, double seconds)
        {
            double degs;

            // Components are added, not signed as one value, so a negative angle needs every
            // component negative. For example, -30 degrees with 15 minutes gives -29.75 degrees,
            // not -30.25. Example: 1 revolution, 30 degrees, 15 minutes and 36 seconds give 360 +
            // 30 + 0.25 + 0.01 = 390.26 degrees.
            degs = (revolutions * Constants.DegreesPerRevolution);
            degs += (double)(degrees);
            if (minutes != 0)
            {
                degs += (minutes / Constants.MinutesPerDegree);
            }
            if (seconds != 0)
            {
                degs += (seconds / Constants.SecondsPerDegree);
            }

            return DegreesToRadians(degs);
        }

        /// <summary>
        /// Converts an angle measured in <see cref="DegreesMinutesSeconds"/> to an approximately equivalent angle
        /// measured in radians.
        /// </summary>
        /// <param name="dms">The angle to convert.</param>
        /// <returns>The converted angle in radians.</returns>
        public static double DegreesMinutesSecondsToRadians(DegreesMinutesSeconds dms)
        {
            double degs;

            degs = (dms.Revolutions * Constants.DegreesPerRevolution);
            degs += (double)(dms.Degrees);
            if (dms.Minutes != 0)
            {
                degs += (dms.Minutes / Constants.MinutesPerDegree);
            }
            if (dms.Seconds != 0)
            {
                degs += (dms.Seconds / Constants.SecondsPerDegree);
            }

            return DegreesToRadians(degs);
        }

        /// <summary>
        /// Converts an angle measured in radians to an approximately equivalent angle
        /// measured in degrees, minutes and seconds, broken into separate integer and
        /// floating point values for each of the three components.  The angle may be
        /// capable of extending multiple revolutions.
        /// </summary>
        /// <param name="radians">The angle in radians.</param>
        /// <returns>The converted rotation measured in <see cref="DegreesMinutesSeconds"/>.</returns>
        public static DegreesMinutesSeconds RadiansToDegreesMinutesSeconds(double radians)
        {
            // The cast truncates toward zero, so the components of a negative angle are all zero
            // or negative. Example: 7 rad, about 401.07 degrees, gives 1 revolution, 41 degrees, 4
            // minutes and about 13.64 seconds. -7 rad gives -1, -41, -4 and about -13.64.
            int revs = (int)(radians / Constants.TwoPi);
            double whatsLeft = radians - (revs * Constants.TwoPi);

            int degs = (int)RadiansToDegrees(whatsLeft);
            whatsLeft -= DegreesToRadians(degs);

            int mins = (int)(whatsLeft * (Constants.MinutesPerDegree * Constants.DegreesPerRadian));
            whatsLeft -= DegreesToRadians((double)mins / Constants.MinutesPerDegree);

            double secs = whatsLeft * (Constants.SecondsPerDegree * Constants.DegreesPerRadian);
            return new DegreesMinutesSeconds(revs, degs, mins, secs);
        }

        /// <summary>
        /// Converts an angle measuredin radians to an angle in the range [0, +2Pi).
        /// </summary>
        /// <param name="angle">The angle measured in radians.</param>
        /// <returns>An angle in the range [0, 2Pi)</returns>
        public static double ZeroToTwoPi(double angle)
        {
            // C# % keeps the sign of the dividend, so -1 stays -1 here and needs 2π added.
            double a = angle % Constants.TwoPi;

            if (a >= 0.0)
            {
                return a;
            }

            // The second % handles a tiny negative a whose sum with 2π rounds to exactly 2π. For
            // example, -1e-20 + 2π equals 2π in double, and the % brings it to 0, keeping the
            // result below 2π.
            return (a + Constants.TwoPi) % Constants.TwoPi;
        }

        /// <summary>
        /// Converts an angle measured in radians to an angle in the range [-PI, +PI].
        /// </summary>
        /// <param name="angle">The angle measured in radians.</param>
        /// <returns>An angle in the range [-PI, +PI].</returns>
        public static double NegativePiToPi(double angle)
        {
            // The result lies in (-π, π]. Exactly π is kept, because only values above π shift.
            // Example: 3π/2 becomes -π/2.
            double twoPi = ZeroToTwoPi(angle);

            if (twoPi > Constants.Pi)
            {
                return twoPi - Constants.TwoPi;
            }

            return twoPi;
        }

        /// <summary>
        /// Translates an angle so that it lies within a given range.
        /// </summary>
        /// <param name="minimum">The minimum acceptable value of the output.</param>
        /// <param name="maximum">The maximum acceptable value of the output.</param>
        /// <param name="angle">The angle to translate.</param>
        /// <param name="result">When this method returns, this value contains the angle translated to the specified range, if the translation was succesful.</param>
        /// <returns>
        ///   <c>true</c> if the angle was within the range or could be translated to the
        ///   range; otherwise <c>false</c>.
        /// </returns>
        /// <remarks>The input angle is allowed to pass through multiple cycles in order to
        /// find an angle contained in the interval.
        /// </remarks>
        public static bool TryPutAngleInRange(double minimum, double maximum, double angle, out double result)
        {
            // Both bounds are exclusive, so an angle landing exactly on the minimum or maximum
            // gives false. The angle moves only in whole 2π steps, so a range narrower than 2π can
            // be stepped over. For example, min 0, max 0.5 and angle 1 gives 1 - 2π, which is
            // below min, so the result is false. On false, result still holds the shifted angle.
            result = angle;

            if (result > minimum && result < maximum)
            {
                return true;
            }

            if (result > maximum)
            {
                do
                {
                    result -= Constants.TwoPi;
                }
                while (result > maximum);

                // After the loop result is at most maximum. This check catches a step that went
                // past minimum too.
                return result > minimum && result < maximum;
            }
            else if (result < minimum)
            {
                do
                {
                    result += Constants.TwoPi;
                }
                while (result < minimum);

                return result > minimum && result < maximum;
            }
            else
            {
                // An angle must be less than the maximumo and greater than the minimum.  Whenever it is not,
                // Subtract the max or add the min until it is.  If it equals the minimum or maximum, it's an 
                // invalid angle.
                return false;
            }
        }

        /// <summary>
        /// Determines if a particular angle lies between an interval, wrapping across angle discontinuities
        /// if neccessary.
        /// </summary>
        /// <param name="minimum">The minimum acceptable value of the output.</param>
        /// <param name="maximum">The maximum acceptable value of the output.</param>
        /// <param name="angle">The angle to check.</param>
        /// <returns>
        ///   <c>true</c> if the angle lies between the minimum and maximum, otherwise <c>false</c>.
        /// </returns>
        public static bool IsAngleInRange(double minimum, double maximum, double angle)
        {
            double dummy;
            return TryPutAngleInRange(minimum, maximum, angle, out dummy);
        }

        /// <summary>
        /// Translates an angle so that it lies within a given range.
        /// </summary>
        /// <param name="minimum">The minimum acceptable value of the output.</param>
        /// <param name="maximum">The maximum acceptable value of the output.</param>
        /// <param name="angle">The angle to translate.</param>
        /// <returns>A translated angle which is within the specified range.</returns>
        /// <remarks>The input angle is allowed to pass through multiple cycles in order to
        /// find an angle contained in the interval.
        /// </remarks>
        public static double PutAngleInRange(double minimum, double maximum, double angle)
        {
            double result;
            if (TryPutAngleInRange(minimum, maximum, angle, out result))
            {
                return result;
            }

            // Throws whenever no 2π shift lands strictly inside the range, including a landing
            // exactly on a bound.
            throw new ArgumentOutOfRangeException("angle", CoreLocalization.AngleNotInRange);
        }

        /// <summary>
        /// Computes the smallest angular span between the two provided -Pi to Pi angle values in radians.
        /// </summary>
        /// <param name="startAngle">The starting angle of the span.</param>
        /// <param name="stopAngle">The ending angle of the span.</param>
        /// <returns>The arc length between the two angles.</returns>
        public static double GetSmallSpan(double startAngle, double stopAngle)
        {
            // Any inputs are accepted; angles far apart only take more loop passes. The result
            // lies in [-π, π] and is positive when stop is ahead of start. Example: start 3 and
            // stop -3 move stop to -3 + 2π, about 3.283, giving about 0.283.
            while (stopAngle < startAngle - Constants.Pi)
            {
                stopAngle = stopAngle + Constants.TwoPi;
            }

            while (stopAngle > startAngle + Constants.Pi)
            {
                stopAngle = stopAngle - Constants.TwoPi;
            }

            return stopAngle - startAngle;
        }

        /// <summary>
        /// Determins whether the two given angles are roughly equaly (to within a provided tolerance) of each other.
        /// </summary>
        /// <param name="firstAngle">The angle to compare.</param>
        /// <param name="secondAngle">The angle to be compared to the first angle.</param>
        /// <param name="tolerance">The tolerance for equivilance.</param>
        /// <returns><c>true</c> if the angles are equivilant; otherwise <c>false</c>.</returns>
        public static bool AreAnglesEquivalent(double firstAngle, double secondAngle, double tolerance)
        {
            // The tolerance is strict, and the caller supplies it; AngleEpsilon is not applied
            // here. Example: 0.1 and 2π - 0.05 give a span of -0.15, so 0.15 is compared.
            return Math.Abs(GetSmallSpan(firstAngle, secondAngle)) < tolerance;
        }
    }
}
