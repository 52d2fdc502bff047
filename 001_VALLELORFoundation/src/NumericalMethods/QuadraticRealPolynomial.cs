/*
 * Represents a real quadratic and finds its real roots. The instance members read the coefficients
 * back from the base polynomial and hand them to the static overloads. RealRoots handles each zero
 * coefficient as its own case. Otherwise it uses a formula that avoids cancellation, with
 * AddWithCancellationCheck turning nearly cancelled sums into zero.
 */
using System.Diagnostics.Contracts;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <threadsafety static="true" instance="false" />
    /// 
    public class QuadraticRealPolynomial : Advanced.RealPolynomial
    {
        public double A
        {
            get { return this[2]; }
        }

        public double B
        {
            get { return this[1]; }
        }

        public double C
        {
            get { return this[0]; }
        }

        /// <summary>
        /// The coefficients are passed to the base as {a, b, c}, and A, B and C read them back
        /// through indices 2, 1 and 0.
        /// </summary>
        public QuadraticRealPolynomial(double a, double b, double c)
            : base(new double[] { a, b, c })
        {
        }

		[Pure]
        public double[] RealRoots()
        {
            return RealRoots(A, B, C);
        }

		[Pure]
        public double Discriminant()
        {
            return Discriminant(A, B, C);
        }

		[Pure]
        public static double Discriminant(double a, double b, double c)
        {
            return b * b - 4 * a * c;
        }

		[Pure]
        public static double[] RealRoots(double a, double b, double c)
        {
            if (a == 0)
            {
                // Special case; no quadratic term.
                if (b == 0)
                {
                    // Another special case--no linear term either.
                    // and no real roots.
                    return new double[0];
                }

                // With a zero the equation is linear, so b = 2, c = -4 gives the single root 2.
                return new[] { -c / b };
            }

            if (b == 0)
            {
                // The sign of the solution is determined by the sign of -c / a.
                if (c == 0)
                {
                    // With b and c both zero the equation is a·x² = 0, returned as two zero roots.
                    return new double[2];
                }

                double absoluteC = System.Math.Abs(c);
                double absoluteA = System.Math.Abs(a);

                // When |c| is below 1e-14 of |a|, c is treated as zero and the double root at zero
                // is returned.
                if (absoluteC < absoluteA && absoluteC / absoluteA < _Tolerance)
                {
                    return new double[2];
                }

                // When |a| is below 1e-14 of |c|, no roots are returned.
                if (absoluteC > absoluteA && absoluteA / absoluteC < _Tolerance)
                {
                    return new double[0];
                }

                double ratio = -c / a;
                if (ratio < 0)
                {
                    return new double[0];
                }
                else
                {
                    // For a = 1, c = -4 the ratio is 4, giving the roots -2 and 2.
                    double root = System.Math.Sqrt(ratio);
                    return new[] { -root, root };
                }
            }
            else
            {
                // For quadratics with a trivial solution,
                // c is 0.
                if (c == 0)
                {
                    double solution = -b / a;
                    if (solution < 0)
                    {
                        // With c zero the equation factors as x(a·x + b), so a = 1, b = 3 gives
                        // {-3, 0}.
                        return new[] { solution, 0.0 };
                    }
                    else
                    {
                        return new[] { 0.0, solution };
                    }
                }

                double bSquared = b * b;
                double fAC = 4 * a * c;

                // If b² and 4ac nearly cancel, the discriminant becomes zero and one repeated root
                // results, not a negative value.
                double discriminant = AddWithCancellationCheck(bSquared, -fAC, _Tolerance);
                if (discriminant < 0)
                {
                    return new double[0];
                }

                // Adding sqrt(D) with the sign of b keeps like signs together. For a = 1, b = -3,
                // c = 2: D = 1, q = 2, and the roots are c/q = 1 and q/a = 2.
                double q = -.5 * AddWithCancellationCheck(b, System.Math.Sign(b) * System.Math.Sqrt(discriminant), _Tolerance);

                // From numerical recipes, sorting is not necesary.
                if (b > 0.0)
                {
                    return new[] { q / a, c / q };
                }

                return new[] { c / q, q / a };
            }
        }

		[Pure]
        private static double AddWithCancellationCheck(double left, double right, double tolerance)
        {
            var sum = left + right;
            // The sum is forced to zero only when the operands differ in sign and the sum is under
            // tolerance times the larger magnitude.
            if (System.Math.Sign(left) != System.Math.Sign(right) &&
                System.Math.Abs(sum / System.Math.Max(System.Math.Abs(left), System.Math.Abs(right))) < tolerance)
            {
                // Subtraction of roughly equivalent large values has caused too much cancellation.
                return 0.0;
            }

            return sum;
        }

        private static readonly double _Tolerance = 0.00000000000001;
    }
}
