using System;

using System.Diagnostics.Contracts;

using VALLELOR.Foundation.NumericalMethods;

using VALLELOR.Foundation;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// FloatingPointComparison performs several common floating point operations
    /// and comparisons.  There is no state associated with these methods and the
    /// class should not be instantiated.
    /// </summary>
    /// 
    /// <remarks>
    /// FloatingPointComparison is a static class and cannot be instantiated. It provides
    /// some useful operations for comparing and manipulating floating point numbers.  For
    /// example, methods are provided to compare floating point values in two ways:  floating
    /// point equality and equal to a specified number of significant digits.  For any pair
    /// of double precision floating point numbers, there is an incredibly small difference
    /// between the two numbers.  It is very unlikely that two results for the same equation
    /// performed on different machines results in identical floating point numbers.  To help
    /// with this, FloatingPointComparison defines methods that will only compare a given
    /// number of significant digits.  This allows the developer to ignore the tiny
    /// difference in a floating point number that is not meaningful in a calculation.
    /// </remarks>
    /// 
    public static class FloatingPointComparison
    {
        #region Equality Comparison

        /// <summary>
        /// Compare to double precision floating point numbers to N number of digits.
        /// </summary>
        /// 
        /// <remarks>
        /// This method is similar to the floating point equality method with the exception
        /// that two numbers are compared to the specified number of significant digits
        /// beyond the decimal point.  Note that while 0 is not greater than 0, this method will
        /// return true in this case, as 0.000000000 is accurate to 10 digits.
        /// </remarks>
        /// 
        /// <param name="x"> One number to compare. </param>
        /// <param name="y"> Second number to compare. </param>
        /// 
        /// <param name="significantDigits">
        /// The number of digits to compare.
        /// </param>
        /// 
        /// <returns> True if the numbers are equal to the given significance, and 
        /// false otherwise. </returns>
        /// 
        [Pure]
        public static bool EqualsSignificantDigits(
            double x,
            double y,
            int significantDigits)
        {
            // Allows one unit of difference in the last compared digit.
            return FloatingPointComparison.EqualsSignificantDigits(
                x,
                y,
                significantDigits,
                1);
        }

        /// <summary>
        /// Compare to double precision floating point numbers to N number of meaningful
        /// differing digits.
        /// </summary>
        /// 
        /// <param name="x"> One number to compare. </param>
        /// <param name="y"> Second number to compare. </param>
        /// 
        /// <param name="significantDigits">
        /// The number of digits to compare.
        /// </param>
        /// 
        /// <param name="maxDigitDifference">
        /// The maximum number of last digit differences that are considered meaningful in a
        /// comparison.
        /// </param>
        /// 
        /// <returns> True if the numbers are equal to the specified significance, otherwise
        /// false. </returns>
        /// 
        /// <remarks>
        /// This method is similar to the floating point equality method with the exception that
        /// two numbers are compared to the specified number of significant digits as well as
        /// specified allowable error.  For example, if significantDigits1 is 1 and
        /// significantDigits2 is 2, then the difference must be less than or equal to .02 to be
        /// considered equal.  If allowableErrorSign1 is 5 instead, then the difference can be
        /// up to .05.  Note that performing this method with two numbers equal to 0 will always
        /// return true because no digits are significant, and because no difference between
        /// zeros is always equal.  Also, if one number is zero, this method will always return
        /// false when it would be equal to this both numbers had very small unmathematical
        /// values.  This is because this method will compare numbers to see if they are equal
        /// <i>by magnitude</i>:  0.000123 and 0.0000666 are not close relative to the magnitudes
        /// of the numbers, and thus are considered unequal by this method, despite being close
        /// values mathematically.  See MathUtility.EqualsAbsolute to avoid this issue.
        /// </remarks>
        /// 
        [Pure]
        public static bool EqualsSignificantDigits(
            double x,
            double y,
            int significantDigits,
            int maxDigitDifference)
        {
            // Zero or negative significantDigits compares nothing and accepts any pair, including
            // NaN.
            if (significantDigits <= 0)
            {
                return true;
            }

            // Handled before the logarithms below, since Log10(0) is negative infinity.
            if (x == 0.0 && y == 0.0)
            {
                return true;
            }

            // When one side is exactly zero, the other must be below 10^-significantDigits in
            // magnitude; e.g. 3 digits accepts 0 against 0.0009 but not against 0.001.
            if (x == 0.0 &&
                Math.Abs(y) < Math.Pow(10.0, -(double)(significantDigits)))
            {
                return true;
            }

            if (y == 0.0 &&
                Math.Abs(x) < Math.Pow(10.0, -(double)(significantDigits)))
            {
                return true;
            }

            // Decimal exponent of each operand, e.g. 123.4 gives 2 and 0.05 gives -2.
            double order1 = Math.Floor(Math.Log10(Math.Abs(x)));
            double order2 = Math.Floor(Math.Log10(Math.Abs(y)));

            double toWhichOrderOfMag;

            // The larger exponent sets the scale, so the tolerance is relative to the bigger
            // magnitude.
            if (order1 >= order2)
            {
                toWhichOrderOfMag = order1 + 1;
            }
            else
            {
                toWhichOrderOfMag = order2 + 1;
            }

            // Example: 123.4 and 123.6 with 3 digits give exponent 2 and bound 10^(3 - 3) = 1, so
            // the difference 0.2 passes; with 4 digits the bound is 0.1 and it fails.
            // maxDigitDifference multiplies the bound.
            return Math.Abs(x - y) < maxDigitDifference
                * Math.Pow(10.0, toWhichOrderOfMag - significantDigits);
        }

        /// <summary>
        /// Determines whether two floating point numbers are equal to a specified number of
        /// significant digits or absolute error difference.
        /// </summary>
        /// 
        /// <remarks>
        /// EqualsSignificantDigitsOrAbsoluteError() compares to floating point values to see
        /// if they are equal to a specified degree of sensitivity.  
        /// EqualsSignificantDigitsOrAbsoluteError() returns true if the numbers are equal to
        /// the specified number of significant digits or absolute error, false otherwise.
        /// Please note that it only takes an equality comparison to the significant digits OR
        /// the absolute error to return true.
        /// </remarks>
        /// 
        /// <param name="x"> One number to compare. </param>
        /// <param name="y"> Other number to compare. </param>
        /// <param name="significantDigits"> Significant digits in comparison. </param>
        /// <param name="absoluteError"> Maximum absolute difference between values. </param>
        /// 
        /// <seealso cref="FloatingPointComparison.EqualsSignificantDigits(double, double, int)"/>
        /// 
        /// <returns> True if the numbers are equal to the given significance or absolute error,
        /// and false otherwise. </returns>
        /// 
        [Pure]
        public static bool EqualsSignificantDigitsOrAbsoluteError(
            double x,
            double y,
            int significantDigits,
            double absoluteError)
        {
            // The sign of absoluteError is ignored, and the absolute test is strict: a difference
            // equal to the bound fails it.
            double absoluteDifference = Math.Abs(x - y);
            // Either test alone is enough; the significant-digit test allows one unit of
            // last-digit difference.
            if (FloatingPointComparison.EqualsSignificantDigits(x, y, significantDigits) ||
                absoluteDifference < Math.Abs(absoluteError))
            {
                return true;
            }
            return false;
        }
        #endregion Equality Comparison

        #region Division

        /// <summary>
        /// Divide two floating point numbers such that the ratio returned
        /// is the largest double which when multiplied by the divisor 
        /// returns a value that is greater than or equal to the dividend.
        /// </summary>
        /// 
        /// <remarks>
        /// This method is a special case of a floor operation.  Using
        /// standard floating point division to perform a mathematical floor
        /// can cause rounding erros that result in an incorrect value.
        /// For example, computing double.Floor(2/0.7) when 2/0.7 evaluates to 2.0000000000000001
        /// resuts in 3.  To avoid rounding type errors with floating point
        /// division methods use this method.
        /// </remarks>
        /// 
        /// <param name="dividend"> Number to divide. </param>
        /// <param name="divisor"> Number to divide by. </param>
        /// 
        /// <returns> Quotient that when multiplied by the divisor yeilds a product
        /// that is greater than or equal to the dividend. </returns>
        /// 
        [Pure]
        public static double DivideRoundTripIsGreaterOrEqual(double dividend, double divisor)
        {
            double maxValue;
            // The quotient is stepped toward positive infinity for a non-negative divisor and
            // toward negative infinity otherwise, so each step raises the product.
            if (divisor >= 0)
            {
                maxValue = double.PositiveInfinity;
            }
            else
            {
                maxValue = double.NegativeInfinity;
            }

            // Get quotient by division and round it.
            double quotient = dividend/divisor;
            // Each value is passed through its 64-bit pattern and back before comparing.
            quotient = RemoveExtraPrecision(quotient);
            double products = quotient*divisor;
            products = RemoveExtraPrecision(products);

            // Steps one representable double at a time until quotient*divisor reaches the
            // dividend, so the product never ends below it.
            while (products < dividend)
            {
                // Moves toward the correct integer by 1 in the last
                // significand place.
                quotient = FloatingPoint.NextAfter(quotient, maxValue);
                products = quotient*divisor;
                products = RemoveExtraPrecision(products);
            }

            // Example: dividend 2 and divisor 0.7: if the quotient times 0.7 comes out below 2,
            // the quotient is nudged up until it does not.
            return quotient;
        }

        /// <summary>
        /// Divide two floating point numbers such that the ratio returned
        /// is the smallest double which when multiplied by the divisor 
        /// returns a value that is less than or equal to the dividend.
        /// </summary>
        /// 
        /// <remarks>
        /// This method is a special case of a floor operation.  Using
        /// standard floating point division to perform a mathematical floor
        /// can cause rounding erros that result in an incorrect value.
        /// For example, computing double.Floor(2/0.7) when 2/0.7 evaluates to 2.0000000000000001
        /// resuts in 3.  To avoid rounding type errors with floating point
        /// division methods use this method.
        /// </remarks>
        /// 
        /// <param name="dividend"> Number to divide. </param>
        /// <param name="divisor"> Number to divide by. </param>
        /// 
        /// <returns> Quotient that when multiplied by the divisor yeilds a product
        /// that is less than or equal to the dividend. </returns>
        /// 
        [Pure]
        public static double DivideRoundTripIsLessOrEqual(
            double dividend,
            double divisor)
        {
            double minValue;
            // Mirror image of DivideRoundTripIsGreaterOrEqual: each step lowers the product.
            if (divisor >= 0)
            {
                minValue = double.NegativeInfinity;
            }
            else
            {
                minValue = double.PositiveInfinity;
            }

            // Get quotient by division and round it.
            double quotient = (dividend/divisor);
            quotient = RemoveExtraPrecision(quotient);
            double products = quotient*divisor;
            products = RemoveExtraPrecision(products);

            // Stops at the first quotient whose product no longer exceeds the dividend.
            while (products > dividend)
            {
                // Moves toward the correct integer by 1 in the last
                // significand place.
                quotient = FloatingPoint.NextAfter(quotient, minValue);
                products = quotient*divisor;
                products = RemoveExtraPrecision(products);
            }

            return quotient;
        }

        /// <summary>
        /// This method returns the exact floating point number with double value passed in,
        /// if the double value is not a exactly floating-point number, the method will convert and 
        /// return a floating-point number that close to the double value.
        /// </summary>
        /// <param name="value">Input double number.</param>
        /// <returns>Floating-point number that is exactly or close to the input double number.</returns>
        ///
        [Pure]
        private static double RemoveExtraPrecision(double value)
        {
            // Round trip through the raw 64-bit representation of the value.
            long longValue = FloatingPoint.DoubleToInt64Bits(value);
            return FloatingPoint.Int64BitsToDouble(longValue);
        }

        #endregion Division

        /// <summary>
        /// Get the variable magnitude, e.g. returns the integer 6 if the
        /// variable to be measured is 123,456.
        /// </summary>
        /// <param name="var"> The variable whose magnitude will be measured.</param>
        /// <returns> Integer length of the variable's associated magnitude.</returns> 
        /// <remarks> Useful for determining significant digits in numeric variables.</remarks>
		[Pure]
        public static int GetVariableExponent(double var)
        {
            // Floor of log10 of the magnitude: 123,456 gives 5 and 0.05 gives -2.
            return (int)Math.Floor(Math.Log10(Math.Abs(var)));
        }

        /// <summary>
        /// Calculate the real cube root of the given argument, e.g.
        /// return the completely real cube root of negative numbers.
        /// </summary>
        /// <param name="x"> input double precision floating point value.</param>
        /// <returns> Result as a double precision floating point value.</returns>
		[Pure]
        public static double CubeRoot(double x)
        {
            // Math.Pow returns NaN for a negative base with a fractional exponent, so the sign is
            // taken off and put back: -8 gives -2.
            if (x >= 0)
            {
                return Math.Pow(x, 1.0/3.0);
            }
            return -Math.Pow(-x, 1.0/3.0);
        }
    }
}
