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
            // Computes n! / (k! (n - k)!) in doubles. For example, n = 5 and k = 2 give 4 / 1 = 4,
            // then 4 * 5 / 2 = 10. Expects 0 <= k <= n. The factors are multiplied and divided in
            // turn, so each partial result is itself a binomial coefficient no larger than the
            // final one.
            double result = 1.0;

            for (int kValue = 1; kValue <= k; ++kValue)
                result = result * (n - k + kValue) / kValue;

            return result;
        }
    }
}
