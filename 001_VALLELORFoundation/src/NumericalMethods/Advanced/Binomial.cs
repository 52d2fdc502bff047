using System.Diagnostics.CodeAnalysis;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Class for computing values associated with binomials.
    /// </summary>
    /// <threadsafety static="true" instance="true" />
    [SuppressMessage("Microsoft.Design", "CA1052:StaticHolderTypesShouldBeSealed", Justification = "This is an internal not public class, so this really doesn't matter.")]
    internal static class Binomial
    {
        /// <summary>
        /// Computes the binomial coefficient B(n, k)
        /// </summary>
        /// <param name="n">The first binomial parameter.</param>
        /// <param name="k">The second binomial parameter.</param>
        /// <returns>The binomial coefficient relating to n and k.</returns>
        public static double BinomialCoefficient(int n, int k)
        {
            // Computes n! / (k! (n - k)!) in doubles. For example, n = 5 and k = 2 give 120 / 2 /
            // 6 = 10. Expects 0 <= k <= n. Because n! is formed first, the result overflows to
            // infinity once n exceeds 170, even when the coefficient itself would fit.
            double result = 1.0;

            for (int nValue = n; nValue > 0; --nValue)
                result *= nValue;
            for (int kValue = k; kValue > 0; --kValue)
                result /= kValue;
            for (int nMinusKValue = n - k; nMinusKValue > 0; --nMinusKValue)
                result /= nMinusKValue;

            return result;
        }
    }
}
