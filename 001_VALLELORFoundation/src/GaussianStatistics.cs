/*
 * Provides Gaussian statistics: the error function, its complement and their inverses, and the
 * chance that a standard normal vector of a given dimension lies within a given number of sigmas
 * of the origin. Every error-function value comes from ErfChebyshev, which evaluates the
 * complementary error function for non-negative arguments; the other routines build on it by
 * symmetry. The inverse routines refine a rational first guess with ErfChebyshev-based steps.
 * MultiDimensionalStandardDeviationFactor inverts MultiDimensionalConfidenceIntervals by
 * bisection.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// Gaussian statistical routines.
    /// </summary>
    public static class GaussianStatistics
    {
        #region Error function

        /// <summary>
        /// Computes the error function of a number.
        /// 2 / sqrt(PI) * integration from 0 to x of exp(-t * t) dt
        /// </summary>
        /// <param name="x">Number</param>
        /// <returns>Error function</returns>
        public static double ErrorFunction(double x)
        {
            if (x == 0.0)
            {
                return 0.0;
            }
            else if (x > 0)
            {
                // ErfChebyshev returns erfc(x) for x >= 0, so erf(x) = 1 - erfc(x).
                return 1.0 - ErfChebyshev(x);
            }
            else
            {
                // Odd symmetry: erf(x) = -erf(-x) = erfc(-x) - 1, which keeps ErfChebyshev's
                // argument non-negative.
                return ErfChebyshev(-x) - 1;
            }
        }

        /// <summary>
        /// Computes the complementary error function of a number.
        /// </summary>
        /// <param name="x">Input number</param>
        /// <returns>Error function</returns>
        public static double ComplementaryErrorFunction(double x)
        {
            return 1.0 - ErrorFunction(x);
        }

        /// <summary>
        /// Computes the inverse complementary error function of a number.
        /// </summary>
        /// <param name="p">Input number</param>
        /// <returns>Error function</returns>
        public static double InverseComplementaryErrorFunction(double p)
        {
            // The complementary error function only spans the open range (0, 2), so the ends map
            // to infinities and 1 maps to 0 without iterating.
            if (p >= 2.0)
            {
                return Double.NegativeInfinity;
            }
            else if (p <= 0.0)
            {
                return Double.PositiveInfinity;
            }
            else if (p == 1.0)
            {
                return 0.0;
            }

            // Folds p into (0, 1); the sign is restored at the end because erfc(-x) = 2 - erfc(x).
            double q = p < 1.0 ? p : 2.0 - p;
            // For q near 0, t grows like the square root of -2 ln(q/2), which drives the rational
            // first guess below.
            double t = Math.Sqrt(-2.0 * Math.Log(q / 2.0));
            double v = -0.70711 * ((2.30753 + t * 0.27061) / (1 + t * (0.99229 + t * 0.04481)) - t);

            // Two refinement steps, each using the residual e between erfc(v) and q and a
            // correction term of -v * e in the denominator.
            for (int n = 0; n < 2; n++)
            {
                var e = ComplementaryErrorFunction(v) - q;
                v = v + e / (1.12837916709551257 * Math.Exp(-(v * v)) - v * e);
            }

            // For p >= 1 the folded solution is negated; for example p = 1.5 solves with q = 0.5
            // and returns the negative of that root.
            return p >= 1.0 ? -v : v;
        }

        /// <summary>
        /// Computes the inverse error function of a number.
        /// </summary>
        /// <param name="p">Input number</param>
        /// <returns>Error function</returns>
        public static double InverseErrorFunction(double p)
        {
            // erf(x) = 1 - erfc(x), so p = 0 becomes erfc input 1 and returns 0.
            return InverseComplementaryErrorFunction(1.0 - p);
        }

        /// Erf1(z) for 0<=z<=infinity where absolute error <= 1.2E-7
        /// Use Chebyshev fitting (see Numerical Recipes in C, 2Ed, pg 175.  Also see
        /// http://www.netlib.org/specfun/erf)
        private static double ErfChebyshev(double z)
        {
            // Maps z in [0, infinity) onto t in (0, 1]; the caller must pass z >= 0.
            double t = 2.0 / (2.0 + z);
            // Rescales t onto (-2, 2], the variable the Clenshaw recurrence below works in.
            double ty = 4 * t - 2;
            double d = 0.0;
            double dd = 0.0;
            // Clenshaw recurrence from the last coefficient down to index 1; index 0 is added with
            // half weight afterwards.
            for (int n = s_chebCoefs.Length - 1; n > 0; n--)
            {
                double tmp2 = d;
                d = ty * d - dd + s_chebCoefs[n];
                dd = tmp2;
            }
            double tmp = (s_chebCoefs[0] + ty * d) * 0.5 - dd;
            // For z = 0, t = 1 and the result is erfc(0), close to 1.
            double ans = t * Math.Exp(-z * z + tmp);

            return ans;
        }

        #endregion

        /// <summary>
        /// Returns P(chi &lt;= sigmas) for a chi distribution with the given dimension. Example:
        /// dimension 2, sigmas 1 gives 1 - exp(-0.5), about 0.3935.
        /// </summary>
        public static double MultiDimensionalConfidenceIntervals(int dimension, double sigmas)
        {
            if(dimension < 1)
            {
                throw new ArgumentOutOfRangeException("dimension", CoreLocalization.DimensionMustBeAtLeastOne);
            }

            if(sigmas < 0.0)
            {
                throw new ArgumentOutOfRangeException("sigmas", CoreLocalization.ValueCannotBeNegativeExceptionMessage);
            }

            // Zero sigmas encloses no probability, and returning early skips the series below.
            if(sigmas == 0.0)
            {
                return 0.0;
            }

            // Integer division drops the remainder: 5 / 2 * 2 = 4, so 5 is odd.
            bool dIsOdd = (dimension / 2 * 2) != dimension;
            double sigmaSquared = sigmas * sigmas;
            double e1 = 0.0;
            double e2 = Math.Exp(-sigmaSquared / 2.0);

            if(dIsOdd)
            {
                e1 = ErrorFunction(sigmas / Math.Sqrt(2.0));

                // Builds sigmas + sigmas^3/3 + sigmas^5/(3*5) + ... with one term per odd power
                // below dimension; dimension 1 leaves the sum at 0, giving plain erf(sigmas / sqrt
                // 2).
                double sum = 0.0;
                int i = 1;
                double factorial = 1.0;
                double sigma = sigmas;
                while(i < dimension)
                {
                    sum += sigma / factorial;
                    sigma *= sigmaSquared;
                    i += 2;
                    factorial *= i;
                }
                sum *= Math.Sqrt(0.6366197723675814);

                e2 *= sum;
            }
            else
            {
                e1 = 1.0;

                // Builds 1 + s^2/2 + s^4/(2*4) + ..., which equals the sum of (s^2/2)^k / k! for k
                // below dimension / 2.
                double sum = 1.0;
                int i = 2;
                double factorial = 2.0;
                double sigma = sigmaSquared;
                while(i < dimension)
                {
                    sum += sigma / factorial;
                    sigma *= sigmaSquared;
                    i += 2;
                    factorial *= i;
                }

                e2 *= sum;
            }

            return e1 - e2;
        }

        /// <summary>
        /// Finds the sigmas at which MultiDimensionalConfidenceIntervals reaches the probability.
        /// </summary>
        public static double MultiDimensionalStandardDeviationFactor(int dimension, double probability)
        {
            if(dimension < 1)
            {
                throw new ArgumentOutOfRangeException("dimension", CoreLocalization.DimensionMustBeAtLeastOne);
            }

            if(probability < 0.0 || probability > 1.0)
            {
                throw new ArgumentOutOfRangeException("probability", CoreLocalization.ProbabilityOutOfRange);
            }

            // One dimension has a closed form through the inverse error function, so no search is
            // needed.
            if(dimension == 1)
            {
                return Math.Sqrt(2.0) * InverseErrorFunction(probability);
            }

            if(probability == 0.0)
            {
                return 0.0;
            }

            const int maximumIterations = 50;
            double sigmas = 1.0;
            double s1 = 0.0;
            // The search bracket is [0, 8.4] and the first trial is 1.0, so answers above 8.4
            // cannot be reached.
            double s2 = 8.4;
            int iteration = 0;
            double confidenceIntervals = MultiDimensionalConfidenceIntervals(dimension, sigmas);
            double diff = confidenceIntervals - probability;
            while(Math.Abs(diff) > 0.0000001 && iteration < maximumIterations)
            {
                // The enclosed probability rises with sigmas, so overshooting lowers the upper
                // bound and undershooting raises the lower one.
                if(diff > 0.0)
                {
                    s2 = sigmas;
                }
                else
                {
                    s1 = sigmas;
                }

                sigmas = 0.5 * (s1 + s2);
                confidenceIntervals = MultiDimensionalConfidenceIntervals(dimension, sigmas);
                diff = confidenceIntervals - probability;
                ++iteration;
            }

            // Returns the last midpoint tried, even if 50 iterations run out before the 1e-7
            // tolerance is met.
            return sigmas;
        }

        /// <summary>
        /// Chebyshev coefficients for erf.
        /// </summary>
        private static readonly double[] s_chebCoefs =
                                         {
                                             /*0*/ -1.3026537197817094, /*1*/ 0.6419697923564902, /*2*/
                                             0.019476473204185836,
                                             /*3*/ -0.00956151478680863, /*4*/ -0.000946595344482036, /*5*/
                                             0.000366839497852761,
                                             /*6*/ 4.2523324806907e-5, /*7*/ -2.0278578112534e-5, /*8*/
                                             -1.624290004647e-6,
                                             /*9*/ 1.30365583558e-6, /*10*/ 1.5626441722e-8, /*11*/
                                             -8.5238095915e-8, /*12*/ 6.529054439e-9,
                                             /*13*/ 5.059343495e-9, /*14*/ -9.91364156e-10, /*15*/
                                             -2.27365122e-10, /*16*/ 9.6467911e-11,
                                             /*17*/ 2.394038e-12, /*18*/ -6.886027e-12, /*19*/ 8.94487e-13, /*20*/
                                             3.13092e-13, /*21*/ -1.12708e-13,
                                             /*22*/ 3.81e-16, /*23*/ 7.106e-15, /*24*/ -1.523e-15, /*25*/
                                             -9.4e-17, /*26*/ 1.21e-16, /*27*/ -2.8e-17
                                         };
    }
}
