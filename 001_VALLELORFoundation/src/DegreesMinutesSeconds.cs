using System;

using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// Represents an angle in revolutions, degrees, minutes, and seconds.  On construction, excess seconds,
    /// minutes, and degrees are carried into the next larger component, and the components are adjusted so
    /// that each is zero or the same sign; that is, degrees cannot be -43 while minutes are +30.
    /// </summary>
    [CSToJavaImmutableValueType]
    [CSToJavaExcludeBase("IComparable")]
    public struct DegreesMinutesSeconds : IComparable<DegreesMinutesSeconds>, IComparable, IEquatable<DegreesMinutesSeconds>
    {
        private readonly int m_revolutions;
        private readonly int m_degrees;
        private readonly int m_minutes;
        private readonly double m_seconds;

        #region Properties

        /// <summary>
        /// Gets the number of full revolutions.
        /// </summary>
        public int Revolutions
        {
            get
            {
                return m_revolutions;
            }
        }

        /// <summary>
        /// Gets the degrees of the angle.
        /// </summary>
        public int Degrees
        {
            get
            {
                return m_degrees;
            }
        }

        /// <summary>
        /// Gets the minutes of the angle.
        /// </summary>
        public int Minutes
        {
            get
            {
                return m_minutes;
            }
        }

        /// <summary>
        /// Gets the seconds of the angle.
        /// </summary>
        public double Seconds
        {
            get
            {
                return m_seconds;
            }
        }
        #endregion

        #region Construction

        /// <summary>
        /// Constructs an angle given an initial revolutions, degrees, minutes, and seconds.
        /// </summary>
        /// <param name="revolutions">The initial number of complete revolutions comprising the angle.</param>
        /// <param name="degrees">The initial degrees comprising the angle.</param>
        /// <param name="minutes">The initial minutes comprising the angle.</param>
        /// <param name="seconds">The initial seconds comprising the angle.</param>
        public DegreesMinutesSeconds(int revolutions, int degrees, int minutes, double seconds)
        {
            // Carries run from the smallest unit up, so seconds carried into minutes can carry on
            // into degrees and revolutions. The cast and integer division truncate toward zero, so
            // the remainder keeps the sign of the input. Example: 125.5 seconds gives 2 minutes
            // 5.5 seconds; -125.5 seconds gives -2 minutes -5.5 seconds.
            if (seconds >= 60.0 || seconds <= -60.0)
            {
                int carryMinutes = (int)(seconds / 60.0);
                minutes += carryMinutes;
                seconds -= (60 * carryMinutes);
            }
            if (minutes >= 60 || minutes <= -60)
            {
                int carryDegrees = minutes / 60;
                degrees += carryDegrees;
                minutes -= (60 * carryDegrees);
            }
            // Example: 725 degrees gives 725 / 360 = 2 revolutions and 725 - 720 = 5 degrees.
            if (degrees >= 360 || degrees <= -360)
            {
                int carryRevolutions = degrees / 360;
                revolutions += carryRevolutions;
                degrees -= (360 * carryRevolutions);
            }

            // Convert -1 revolutions and 90 degrees to -270 degrees.
            if (revolutions < 0 && degrees > 0)
            {
                // After the carries, each component is smaller in magnitude than one unit of the
                // next larger component. Borrowing a single unit is therefore enough to align a
                // pair's signs, and the total angle is unchanged. Pairs are aligned from the
                // largest unit down, so a changed degrees value is seen by the minutes checks that
                // follow.
                revolutions += 1;
                degrees -= 360;
            }
            // Convert 1 revolution and -90 degrees to 270 degrees.
            if (revolutions > 0 && degrees < 0)
            {
                revolutions -= 1;
                degrees += 360;
            }
            // Convert -1 degrees and 30 minutes to -30 minutes.
            if (degrees < 0 && minutes > 0)
            {
                degrees += 1;
                minutes -= 60;
            }
            // Convert 1 degree and -30 minutes to 30 minutes.
            if (degrees > 0 && minutes < 0)
            {
                degrees -= 1;
                minutes += 60;
            }
            // Convert -1 minutes and 30 seconds to -30 seconds.
            if (minutes < 0 && seconds > 0.0)
            {
                minutes += 1;
                seconds -= 60.0;
            }
            // Convert 1 minute and -30 seconds to 30 seconds.
            if (minutes > 0 && seconds < 0.0)
            {
                minutes -= 1;
                seconds += 60.0;
            }

            // A zero component between two others of opposite sign is not covered by the pairwise
            // checks above. Align every component to the sign of the largest nonzero one, borrowing
            // from the smallest unit up so that a borrow can pass through zero components.
            int sign = revolutions != 0 ? Math.Sign(revolutions) : degrees != 0 ? Math.Sign(degrees) : Math.Sign(minutes);
            if (sign > 0 && seconds < 0.0)
            {
                minutes -= 1;
                seconds += 60.0;
            }
            if (sign < 0 && seconds > 0.0)
            {
                minutes += 1;
                seconds -= 60.0;
            }
            if (sign > 0 && minutes < 0)
            {
                degrees -= 1;
                minutes += 60;
            }
            if (sign < 0 && minutes > 0)
            {
                degrees += 1;
                minutes -= 60;
            }
            if (sign > 0 && degrees < 0)
            {
                revolutions -= 1;
                degrees += 360;
            }
            if (sign < 0 && degrees > 0)
            {
                revolutions += 1;
                degrees -= 360;
            }

            m_revolutions = revolutions;
            m_degrees = degrees;
            m_minutes = minutes;
            m_seconds = seconds;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Adds the value of the given angle to this angle.
        /// </summary>
        /// <param name="add"> The angle to add.</param>
        /// <returns> A new angle whose value is the sum of this value and that of the given angle.</returns>
        public DegreesMinutesSeconds Add(DegreesMinutesSeconds add)
        {
            // Adding component by component can push any component out of range or mix signs, so
            // the constructor renormalizes. Example: 0°50' + 0°20' gives 70 minutes, stored as
            // 1°10'.
            return new DegreesMinutesSeconds(
                Revolutions + add.Revolutions,
                Degrees + add.Degrees,
                Minutes + add.Minutes,
                Seconds + add.Seconds);
        }

		/// <summary>
		/// Subtracts the value of the given angle from this angle.
		/// </summary>
		/// <param name="minuend"> The angle to subtract.</param>
		/// <returns> A new angle whose value is this value, 'T', minus that of the given angle, 'V', such that: T - V = D.</returns>
		public DegreesMinutesSeconds Subtract(DegreesMinutesSeconds minuend)
		{
			// Example: 1°10' - 0°20' gives 1° and -10', which the constructor stores as 0°50'.
			return new DegreesMinutesSeconds(
                Revolutions - minuend.Revolutions,
                Degrees - minuend.Degrees,
                Minutes - minuend.Minutes,
                Seconds - minuend.Seconds);
		}

        /// <summary>
        /// Multiplies this angle by the given scalar.
        /// </summary>
        /// <param name="scalar"> The value by which to scale this angle.</param>
        /// <returns> A new angle whose value is the product of this value and the given scalar.</returns>
        public DegreesMinutesSeconds Multiply(double scalar)
        {
            // Scaled as a whole angle in radians because the integer components cannot hold a
            // fractional result. The round trip can add floating-point rounding to Seconds.
            return Trig.RadiansToDegreesMinutesSeconds(Trig.DegreesMinutesSecondsToRadians(this) * scalar);
        }
        #endregion

        #region Operators

        /// <summary>
        /// Computes a new angle that is the result of addition of a DegreesMinutesSeconds angle by a DegreesMinutesSeconds; Cf. DegreesMinutesSeconds.Add().
        /// </summary>
        /// <param name="left"> The left-hand argument to the operator.</param>
        /// <param name="right"> The right-hand argument to the operator.</param>
        /// <returns> A new angle whose value is the sum of the left-hand and right-hand side.</returns>
        public static DegreesMinutesSeconds operator +(DegreesMinutesSeconds left, DegreesMinutesSeconds right)
        {
            return left.Add(right);
        }

        /// <summary>
        /// Computes a new angle that is the result of scalar subtraction between a DegreesMinutesSeconds and a DegreesMinutesSeconds angle; Cf. DegreesMinutesSeconds.Subtract().
        /// </summary>
        /// <param name="left"> The left-hand argument to the operator.</param>
        /// <param name="right"> The right-hand argument to the operator.</param>
        /// <returns> A new angle whose value is the difference of the left-hand and right-hand side.</returns>
        public static DegreesMinutesSeconds operator -(DegreesMinutesSeconds left, DegreesMinutesSeconds right)
        {
            return left.Subtract(right);
        }

        /// <summary>
        /// Computes a new angle that is the result of scalar multiplication between the DegreesMinutesSeconds angle left and the scalar right; Cf. DegreesMinutesSeconds.Multiply().
        /// </summary>
        /// <param name="left"> The left-hand argument to the operator.</param>
        /// <param name="right"> The right-hand argument to the operator.</param>
        /// <returns> A new angle whose value is the product of the left-hand and right-hand side.</returns>
        public static DegreesMinutesSeconds operator *(DegreesMinutesSeconds left, double right)
        {
            return left.Multiply(right);
        }

        /// <summary>
        /// Computes whether the left-hand side DegreesMinutesSeconds is equal to the right-hand side DegreesMinutesSeconds; Cf. DegreesMinutesSeconds.Equals().
        /// </summary>
        /// <param name="left"> The left-hand argument to the operator.</param>
        /// <param name="right"> The right-hand argument to the operator.</param>
        /// <returns> True if left and right are equal, and false otherwise. </returns>
        public static bool operator ==(DegreesMinutesSeconds left, DegreesMinutesSeconds right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Computes whether the left-hand side DegreesMinutesSeconds is not equal to the right-hand side DegreesMinutesSeconds; Cf. DegreesMinutesSeconds.Equals().
        /// </summary>
        /// <param name="left"> The left-hand argument to the operator.</param>
        /// <param name="right"> The right-hand argument to the operator.</param>
        /// <returns> False if left and right are equal, and true otherwise. </returns>
        public static bool operator !=(DegreesMinutesSeconds left, DegreesMinutesSeconds right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Computes whether the left-hand side DegreesMinutesSeconds value is less than the right-hand side; Cf. DegreesMinutesSeconds.CompareTo().
        /// </summary>
        /// <param name="left"> The left-hand argument to the operator.</param>
        /// <param name="right"> The right-hand argument to the operator.</param>
        /// <returns> True if the left argument if less than the right, false otherwise. </returns>
        public static bool operator <(DegreesMinutesSeconds left, DegreesMinutesSeconds right)
        {
            return left.CompareTo(right) < 0;
        }

        /// <summary>
        /// Computes whether the left-hand side DegreesMinutesSeconds value is greater than the right-hand side; Cf. DegreesMinutesSeconds.CompareTo().
        /// </summary>
        /// <param name="left"> The left-hand argument to the operator.</param>
        /// <param name="right"> The right-hand argument to the operator.</param>
        /// <returns> True if the left argument if greater than the right, false otherwise. </returns>
        public static bool operator >(DegreesMinutesSeconds left, DegreesMinutesSeconds right)
        {
            return left.CompareTo(right) > 0;
        }

        /// <summary>
        /// Computes whether the left-hand side DegreesMinutesSeconds value is less than or equal to the right-hand side; Cf. DegreesMinutesSeconds.CompareTo().
        /// </summary>
        /// <param name="left"> The left-hand argument to the operator.</param>
        /// <param name="right"> The right-hand argument to the operator.</param>
        /// <returns> True if the left argument if less than or equal the right, false otherwise. </returns>
        public static bool operator <=(DegreesMinutesSeconds left, DegreesMinutesSeconds right)
        {
            return left.CompareTo(right) <= 0;
        }

        /// <summary>
        /// Computes whether the left-hand side DegreesMinutesSeconds value is greater than or equal the right-hand side; Cf. DegreesMinutesSeconds.CompareTo().
        /// </summary>
        /// <param name="left"> The left-hand argument to the operator.</param>
        /// <param name="right"> The right-hand argument to the operator.</param>
        /// <returns> True if the left argument if greater than or equal the right, false otherwise. </returns>
        public static bool operator >=(DegreesMinutesSeconds left, DegreesMinutesSeconds right)
        {
            return left.CompareTo(right) >= 0;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Calculates the hashcode of &apos;this&apos; data-member.
        /// </summary>
        /// <returns> The hashcode of this class.</returns>
        public override int GetHashCode()
        {
            return Revolutions.GetHashCode() ^ Degrees.GetHashCode() ^ Minutes.GetHashCode() ^ Seconds.GetHashCode();
        }

        /// <summary>
        /// Checks whether the provided <see cref="DegreesMinutesSeconds"/> (other) is equal to this instance.
        /// </summary>
        /// <param name="other"> The other <see cref="DegreesMinutesSeconds"/> to which to compare to.</param>
        /// <returns> True if &apos;other&apos; is equal to the current instance.</returns>
        public bool Equals(DegreesMinutesSeconds other)
        {
            // Revolutions, degrees and minutes must match exactly, while seconds match within
            // 1e-10. Values that differ only by a carry across a component boundary, such as
            // 0°0'59.99999999999" and 0°1'0", therefore compare unequal.
            return EqualsEpsilon(other, 1e-10);
        }

        /// <summary>
        /// Compares the other <see cref="DegreesMinutesSeconds"/> to this instance within the provided epsilon.
        /// </summary>
        /// <param name="other">The other DegreesMinutesSeconds to compare.</param>
        /// <param name="epsilon">The epsilon by which to compare the 'seconds' portions of this DegreesMinutesSeconds
        /// to the 'seconds' portion of the provided DegreesMinutesSeconds.</param>
        /// <returns>True if all components (revolutions, degrees, and minutes) are equal between this and the
        /// provided DegreesMinutesSeconds, and the 'seconds' are within the provided epsilon.</returns>
        public bool EqualsEpsilon(DegreesMinutesSeconds other, double epsilon)
        {
            return m_revolutions == other.Revolutions &&
                m_degrees == other.Degrees &&
                m_minutes == other.Minutes &&
                Math.Abs(m_seconds - other.Seconds) < epsilon;
        }

        /// <summary>
        /// Checks whether the provided <see cref="Object"/> (o) is equal to this instance.
        /// </summary>
        /// <param name="obj">The object with which to make the comparison.</param>
        /// <returns>true if the Object is an instance of DegreesMinutesSeconds and represents the same value; otherwise, false.</returns> 
        public override bool Equals(object obj)
        {
            // Null and boxed values of any other type give false.
            return (obj is DegreesMinutesSeconds) && Equals((DegreesMinutesSeconds)obj);
        }
        #endregion

        #region IComparable

        /// <summary>
        /// Determines whether &apos;this&apos; comes before the provided DegreesMinutesSeconds obj.
        /// </summary>
        /// <param name="obj"> The object to which to compare &apos;this&apos;.</param>
        /// <returns> -1 if &apos;this&apos; is less than &apos;obj&apos;, 0 if they are the same, and 1 if &apos;this&apos; is greater than &apos;obj&apos;.</returns>
        [CSToJavaExclude("The T in Comparable<T> in Java prevents having an Object overload.")]
        public int CompareTo(object obj)
        {
            // Null sorts before every value, while an object of another type throws rather than
            // returning an order.
            if (obj == null)
            {
                return 1;
            }
            if (!(obj is DegreesMinutesSeconds))
            {
                throw new ArgumentTypeInvalidException("obj");
            }
            return CompareTo((DegreesMinutesSeconds)obj);
        }

        /// <summary>
        ///  Determines whether &apos;this&apos; comes before the provided DegreesMinutesSeconds value.
        /// </summary>
        /// <param name="other"> The value to which to compare &apos;this&apos;.</param>
        /// <returns> -1 if &apos;this&apos; is less than &apos;other&apos;, 0 if they are the same, and 1 if &apos;this&apos; is greater than &apos;other&apos;.</returns>
        public int CompareTo(DegreesMinutesSeconds other)
        {
            // Compares from the largest unit down, relying on the constructor's carrying and sign
            // alignment so that a larger component outranks all smaller ones. Seconds are compared
            // exactly here, without the epsilon used by Equals.
            if (Revolutions != other.Revolutions)
            {
                return Revolutions.CompareTo(other.Revolutions);
            }
            if (Degrees != other.Degrees)
            {
                return Degrees.CompareTo(other.Degrees);
            }
            if (Minutes != other.Minutes)
            {
                return Minutes.CompareTo(other.Minutes);
            }
            return Seconds.CompareTo(other.Seconds);
        }

        #endregion
    }
}
