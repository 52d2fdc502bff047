using System;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Operations on the bit patterns of doubles.
    /// </summary>
    internal static class FloatingPoint
    {
        /// <summary>Gets the 64-bit pattern of a double.</summary>
        public static long DoubleToInt64Bits(double value)
        {
            return BitConverter.DoubleToInt64Bits(value);
        }

        /// <summary>Gets the double with a 64-bit pattern.</summary>
        public static double Int64BitsToDouble(long value)
        {
            return BitConverter.Int64BitsToDouble(value);
        }

        /// <summary>
        /// Gets the double next to <paramref name="x"/> in the direction of <paramref name="toward"/>;
        /// <paramref name="toward"/> itself when the two are equal, NaN when either is NaN.
        /// </summary>
        public static double NextAfter(double x, double toward)
        {
            if (double.IsNaN(x) || double.IsNaN(toward))
                return double.NaN;
            if (x == toward)
                return toward;
            if (x == 0.0)
                return toward > 0.0 ? double.Epsilon : -double.Epsilon;

            long bits = BitConverter.DoubleToInt64Bits(x);
            // Moving away from zero raises the magnitude; toward zero lowers it.
            if ((x < toward) == (x > 0.0))
                ++bits;
            else
                --bits;
            return BitConverter.Int64BitsToDouble(bits);
        }
    }
}
