using System;
using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// An analytic representation of a cubic, or order 3, polynomial. This class is immutable.
    /// </summary>
    /// <remarks>The coefficients of the cubic polynomial are stored internally and the root calculation is performed analytically.</remarks>
    public class CubicRealPolynomial : RealPolynomial
    {
        #region Properties

        /// <summary>
        /// Gets the a-coefficient, which ordinarily corresponds to x-cubed.
        /// </summary>
        public double A
        {
            get { return this[3]; }
        }

        /// <summary>
        /// Gets the b-coefficient, which ordinarily corresponds to x-squared.
        /// </summary>
        public double B
        {
            get { return this[2]; }
        }

        /// <summary>
        /// Gets the c-coefficient, which ordinarily corresponds to x.
        /// </summary>
        public double C
        {
            get { return this[1]; }
        }

        /// <summary>
        /// Gets the d-coefficient.
        /// </summary>
        public double D
        {
            get { return this[0]; }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of class with the provided coefficients.
        /// </summary>
        /// <param name="a">The a coefficient, which ordinarily corresponds to x-cubed.</param>
        /// <param name="b">The b coefficient, which ordinarily corresponds to x-squared.</param>
        /// <param name="c">The c coefficient, which ordinarily corresponds to x.</param>
        /// <param name="d">the d coefficient.</param>
        public CubicRealPolynomial(double a, double b, double c, double d)
            : base(new[] { a, b, c, d })
        {}

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Calculates the real roots of a polynomial in the form:
        /// Ax^3 + Bx^2 + Cx + D = 0.
        /// </summary>
        /// <remarks>
        /// The roots of this polynomial are calculated analytically. This method will return up to 3 real roots.
        /// </remarks>
        /// <returns>Returns the set of calculated real roots.</returns>
        public double[] RealRoots()
        {
            return RealRoots(A, B, C, D);
        }

        /// <summary>
        /// Calculates the number and type of the roots of a cubic function in the form
        /// Ax^3 + Bx^2 + Cx + D = 0. If the discriminant is positive, the roots are real and unique.
        /// If the discriminant is zero, the roots are real with at least one duplicate. If the discriminant is negative,
        /// the roots are complex.
        /// </summary>
        /// <returns>Returns the calulated discriminant.</returns>
        public double Discriminant()
        {
            return Discriminant(A, B, C, D);
        }

        /// <summary>
        /// Calculates the number and type of the roots of a cubic function in the form
        /// ax^3 + bx^2 + cx + d = 0. If the discriminant is positive, the roots are real and unique.
        /// If the discriminant is zero, the roots are real with at least one duplicate. If the discriminant is negative,
        /// the roots are complex.
        /// </summary>
        /// <param name="a">The x-cubed coefficient.</param>
        /// <param name="b">The x-squared coefficient.</param>
        /// <param name="c">The x coefficient.</param>
        /// <param name="d">The constant coefficient.</param>
        /// <returns>Returns the calulated discriminant.</returns>
        public static double Discriminant(double a, double b, double c, double d)
        {
            // Example: (x - 1)(x - 2)(x - 3) = x^3 - 6x^2 + 11x - 6 gives 7128 + 4356 - 972 -
            // 10508 = 4. That is positive, so the three roots are distinct.
            double aSquared = a * a;
            double bSquared = b * b;
            double cSquared = c * c;
            double dSquared = d * d;

            // NOTE: Other implementations of the discriminant use opposite coefficients for
            //       c and d. This has no affect on the return of this function and is simply
            //       preferance.
            return 18.0 * a * b * c * d + bSquared * cSquared - 27.0 * aSquared * dSquared - 4.0 * (a * cSquared * c + bSquared * b * d);
        }

        /// <summary>
        /// Calculates the real roots of a polynomial of the form
        /// ax^3 + bx^2 + cx + d = 0.
        /// </summary>
        /// <remarks>
        /// The roots of this polynomial are calculated analytically. This method will return up to 3 real roots.
        /// </remarks>
        /// <param name="a">The x-cubed coefficient.</param>
        /// <param name="b">The x-squared coefficient.</param>
        /// <param name="c">The x coefficient.</param>
        /// <param name="d">The constant coefficient.</param>
        /// <returns>Returns the set of calculated real roots.</returns>
        public static double[] RealRoots(double a, double b, double c, double d)
        {
            // With no cubic term the equation is quadratic, so the result has as many entries as
            // the quadratic solver returns, which may be fewer than three.
            if (a == 0.0)
            {
                return QuadraticRealPolynomial.RealRoots(b, c, d);
            }

            if (b == 0.0)
            {
                if (c == 0.0)
                {
                    if (d == 0.0)
                    {
                        // Only a is nonzero, so ax^3 = 0 has a triple root at zero; a new
                        // double[3] already holds three zeros.
                        return new double[3];
                    }

                    // Equation is of the form ax^3 + d = 0
                    // Form is equivalent to: x = CubeRoot(-d / a).
                    double y = -d / a;
                    double root = FloatingPointComparison.CubeRoot(y);
                    return new[] { root };
                }

                // b is zero but c and d are not, so there is no zero root to factor out and the
                // general solver is needed.
                if (d != 0.0)
                {
                    return ComputeRealRoots(a, 0.0, c, d);
                }

                // Equation is of the form ax^3 + cx = 0
                // Form is equivilent to: x(ax^2 + c) = 0

                // To determine the roots, the relationship x(ax^2 + c) = x((a^.5x)^2 + c) = 0
                // is employed. By knowing the values in the parenthesis, the a, b and c parameters
                // of an analytic quadratic solver can be constructed, generating x(quad) = 0.
                double[] quad = QuadraticRealPolynomial.RealRoots(a, 0, c);

                // The factor ax^2 + c has no real roots when a and c share a sign, leaving x = 0
                // as the only real root; a new double[1] holds that zero.
                if (quad.Length == 0)
                {
                    return new double[1];
                }

                // The roots of ax^2 + c are plus and minus sqrt(-c/a), so zero sits between them.
                // Example: a = 1, c = -4 gives { -2, 0, 2 }.
                return new[] { quad[0], 0.0, quad[1] };

            }

            if (c == 0.0)
            {
                // b and d are nonzero here, so the general solver is needed.
                if (d != 0.0)
                {
                    return ComputeRealRoots(a, b, 0.0, d);
                }

                // Equation is of the form ax^3 + bx^2 = 0
                // Form is equivilent to: x^2(ax + b) = 0
                double x = -b / a;

                // The root at zero is duplicated.
                if (x < 0.0)
                {
                    return new[] { x, 0.0, 0.0 };
                }

                return new[] { 0.0, 0.0, x };
            }

            if (d != 0.0)
            {
                return ComputeRealRoots(a, b, c, d);
            }

            // Equation is of the form ax^3 + bx^2 + cx = 0

            // This form is equivalent to x(ax^2 + bx + c) = 0
            // By knowing the values in the parenthesis, the a, b and c parameters of an
            // analytic quadratic solver can be constructed, generating: x(quad) = 0.
            double[] roots = QuadraticRealPolynomial.RealRoots(a, b, c);
            // The quadratic factor has no real roots, so x = 0 is the only real root.
            if (roots.Length == 0)
            {
                return new double[1];
            }

            // Both quadratic roots are at or below zero, so zero goes last; if roots[1] is zero
            // the result holds zero twice.
            if (roots[1] <= 0.0)
            {
                return new[] { roots[0], roots[1], 0.0 };
            }

            // Both quadratic roots are at or above zero, so zero goes first.
            if (roots[0] >= 0.0)
            {
                return new[] { 0.0, roots[0], roots[1] };
            }

            // The quadratic roots straddle zero, so zero goes in the middle.
            return new[] { roots[0], 0.0, roots[1] };
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Calculates the real roots of a polynomial of the form
        /// ax^3 + bx^2 + cx + d = 0.
        /// </summary>
        /// <remarks>
        /// This method calculates the roots of a polynomial of the form ax^3 + bx^2 + cx + d = 0, where
        /// a and d are not 0. When the discriminant is negative a single real root is returned; otherwise
        /// three real roots are returned in ascending order.
        /// </remarks>
        /// <param name="a">The x-cubed coefficient.</param>
        /// <param name="b">The x-squared coefficient.</param>
        /// <param name="c">The x coefficient.</param>
        /// <param name="d">The constant coefficient.</param>
        /// <returns>Returns the set of calculated real roots.</returns>
        private static double[] ComputeRealRoots(double a, double b, double c, double d)
        {
            // The cubic is handled as ax^3 + 3(b/3)x^2 + 3(c/3)x + d, so the one-third
            // coefficients are used throughout.
            double bThird = b / 3.0;
            double cThird = c / 3.0;
            double aTimesCThird = a * cThird;
            double bThirdTimesD = bThird * d;
            double bThirdSquared = bThird * bThird;
            double cThirdSquared = cThird * cThird;
            double delta1 = a * cThird - bThirdSquared;
            double delta2 = a * d - bThird * cThird;
            double delta3 = bThird * d - cThirdSquared;
            // This value is one 27th of what Discriminant returns, and it has the same sign.
            // Example: for x^3 - 6x^2 + 11x - 6 it is 4/27, against 4 from Discriminant.
            double discriminant = 4.0 * delta1 * delta3 - delta2 * delta2;

            if (discriminant < 0.0)
            {
                // One real root.
                bool useLeadingCoefficient = bThirdSquared * bThirdTimesD >= aTimesCThird * cThirdSquared;

                double scaleCoefficient;
                double cBar;
                double dBar;
                if (useLeadingCoefficient)
                {
                    scaleCoefficient = a;
                    cBar = delta1;
                    dBar = -2.0 * bThird * delta1 + a * delta2;
                }
                else
                {
                    scaleCoefficient = d;
                    cBar = delta3;
                    dBar = -d * delta2 + 2.0 * cThird * delta3;
                }

                // The sign makes signedRoot match the sign of -dBar, so sum adds two magnitudes
                // instead of subtracting them.
                double sign = dBar < 0.0 ? -1.0 : 1.0;
                double signedRoot = -sign * System.Math.Abs(scaleCoefficient) * System.Math.Sqrt(-discriminant);
                double sum = -dBar + signedRoot;
                double p = FloatingPointComparison.CubeRoot(sum / 2.0);
                // When dBar contributes nothing, sum equals signedRoot and q is taken as -p
                // instead of dividing cBar by p.
                double q = sum == signedRoot ? -p : -cBar / p;
                // When cBar is positive, the reduced root comes from the quotient form rather than
                // from the sum p + q.
                double reduced = cBar <= 0.0 ? p + q : -dBar / (p * p + q * q + cBar);

                if (useLeadingCoefficient)
                {
                    return new[] { (reduced - bThird) / a };
                }

                return new[] { -d / (reduced + cThird) };
            }

            // Three real roots.
            double cBarA = delta1;
            double dBarA = -2.0 * bThird * delta1 + a * delta2;
            double cBarD = delta3;
            double dBarD = -d * delta2 + 2.0 * cThird * delta3;

            double squareRootOfDiscriminant = System.Math.Sqrt(discriminant);
            double halfSquareRootOf3 = System.Math.Sqrt(3.0) / 2.0;

            // Atan2 lies in [-pi, pi], so after dividing by 3 and taking the absolute value theta
            // lies in [0, pi/3].
            double theta = System.Math.Abs(System.Math.Atan2(a * squareRootOfDiscriminant, -dBarA) / 3.0);
            double scale = 2.0 * System.Math.Sqrt(-cBarA);
            double cosine = System.Math.Cos(theta);
            double first = scale * cosine;
            double second = scale * (-cosine / 2.0 - halfSquareRootOf3 * System.Math.Sin(theta));
            // Picks one of the two trigonometric candidates and turns it into the root beta =
            // numeratorLarge / a, which is solved from the a side.
            double numeratorLarge = first + second > 2.0 * bThird ? first - bThird : second - bThird;
            double denominatorLarge = a;
            double beta = numeratorLarge / denominatorLarge;

            theta = System.Math.Abs(System.Math.Atan2(d * squareRootOfDiscriminant, -dBarD) / 3.0);
            scale = 2.0 * System.Math.Sqrt(-cBarD);
            cosine = System.Math.Cos(theta);
            first = scale * cosine;
            second = scale * (-cosine / 2.0 - halfSquareRootOf3 * System.Math.Sin(theta));
            double numeratorSmall = -d;
            // Picks the matching candidate from the d side; that root is betac = -d /
            // denominatorSmall.
            double denominatorSmall = first + second < 2.0 * cThird ? first + cThird : second + cThird;
            double betac = numeratorSmall / denominatorSmall;

            // e, f and g are the coefficients of (denominatorLarge x -
            // numeratorLarge)(denominatorSmall x - numeratorSmall), whose roots are beta and
            // betac. dif is the third root, derived from that quadratic and the cubic's
            // coefficients.
            double e = denominatorLarge * denominatorSmall;
            double f = -numeratorLarge * denominatorSmall - denominatorLarge * numeratorSmall;
            double g = numeratorLarge * numeratorSmall;
            double dif = (cThird * f - bThird * g) / (-bThird * f + cThird * e);

            // The branches below sort beta, betac and dif into ascending order; equal values may
            // appear in any of these arrangements.
            if (beta <= dif)
            {
                // Note that 2 or 3 roots may be at the same location.
                if (beta > betac)
                {
                    return new[] { betac, beta, dif };
                }

                if (dif <= betac)
                {
                    return new[] { beta, dif, betac };
                }

                return new[] { beta, betac, dif };
            }

            if (beta <= betac)
            {
                return new[] { dif, beta, betac };
            }

            if (dif <= betac)
            {
                    return new[] { dif, betac, beta };
            }

            return new[] { betac, dif, beta };
        }

        #endregion Private Methods
    }
}
