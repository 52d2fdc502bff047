using System;
using System.Collections.Generic;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// A quartic polynomial a x^4 + b x^3 + c x^2 + d x + e.
    /// </summary>
    public static class QuarticRealPolynomial
    {
        /// <summary>
        /// Gets the real roots of a x^4 + b x^3 + c x^2 + d x + e in ascending order, a repeated
        /// root once for each multiplicity found. With a zero the cubic's roots are returned.
        /// </summary>
        public static double[] RealRoots(double a, double b, double c, double d, double e)
        {
            if (a == 0.0)
                return CubicRealPolynomial.RealRoots(b, c, d, e);

            // Monic form, then the depressed quartic y^4 + p y^2 + q y + r with x = y - B/4.
            double B = b / a, C = c / a, D = d / a, E = e / a;
            double shift = B / 4.0;
            double B2 = B * B;
            double p = C - 3.0 * B2 / 8.0;
            double q = D - B * C / 2.0 + B2 * B / 8.0;
            double r = E - B * D / 4.0 + B2 * C / 16.0 - 3.0 * B2 * B2 / 256.0;

            var roots = new List<double>(4);
            double scale = Math.Max(1.0, Math.Max(Math.Abs(p), Math.Max(Math.Abs(q), Math.Abs(r))));
            if (Math.Abs(q) <= 1e-14 * scale)
            {
                // Biquadratic: y^2 = z with z^2 + p z + r = 0.
                foreach (double z in QuadraticRealPolynomial.RealRoots(1.0, p, r))
                {
                    if (z > 0.0)
                    {
                        double y = Math.Sqrt(z);
                        roots.Add(-y - shift);
                        roots.Add(y - shift);
                    }
                    else if (z >= -1e-14 * scale)
                    {
                        // y = 0 is a double root of y^2 = z.
                        roots.Add(-shift);
                        roots.Add(-shift);
                    }
                }
            }
            else
            {
                // Ferrari: with m the largest root of the resolvent cubic, which is positive, the
                // quartic splits into y^2 +- s y + (p/2 + m -+ q/(2s)) with s = sqrt(2m).
                double[] resolvent = CubicRealPolynomial.RealRoots(1.0, p, p * p / 4.0 - r, -q * q / 8.0);
                double m = double.NegativeInfinity;
                foreach (double root in resolvent)
                    m = Math.Max(m, root);
                if (m > 0.0)
                {
                    double s = Math.Sqrt(2.0 * m);
                    double t = q / (2.0 * s);
                    foreach (double y in QuadraticRealPolynomial.RealRoots(1.0, s, p / 2.0 + m - t))
                        roots.Add(y - shift);
                    foreach (double y in QuadraticRealPolynomial.RealRoots(1.0, -s, p / 2.0 + m + t))
                        roots.Add(y - shift);
                }
            }

            // A few Newton steps on the original polynomial remove the rounding of the reduction.
            for (int i = 0; i < roots.Count; ++i)
                roots[i] = Polish(a, b, c, d, e, roots[i]);
            roots.Sort();
            return roots.ToArray();
        }

        private static double Polish(double a, double b, double c, double d, double e, double x)
        {
            for (int iteration = 0; iteration < 4; ++iteration)
            {
                double f = (((a * x + b) * x + c) * x + d) * x + e;
                double df = ((4.0 * a * x + 3.0 * b) * x + 2.0 * c) * x + d;
                if (f == 0.0 || df == 0.0)
                    break;
                double next = x - f / df;
                double fNext = (((a * next + b) * next + c) * next + d) * next + e;
                if (double.IsNaN(next) || Math.Abs(fNext) >= Math.Abs(f))
                    break;
                x = next;
            }
            return x;
        }
    }
}
