using System.Collections.Generic;

using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Interpolates tabulated values with a Lagrange polynomial.
    /// </summary>
    public class LagrangePolynomialApproximation : InterpolationAlgorithm
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public LagrangePolynomialApproximation()
        { }

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">The context to use when copying.</param>
        protected LagrangePolynomialApproximation(LagrangePolynomialApproximation existingInstance, CopyContext context)
            : base(existingInstance, context)
        { }

        /// <summary>
        /// Gets a value indicating whether the methods on this instance are safe to call from multiple threads simultaneously.
        /// </summary>
        public override bool IsThreadSafe
        {
            // No instance state is read or written during interpolation, and every call allocates
            // its own buffers, so concurrent calls share no data.
            get { return true; }
        }

        /// <summary>
        /// Gets the number of derivatives the tabulated data must provide for this algorithm.
        /// </summary>
        public override int OrderRequired
        {
            // Only values are required; any derivatives present in the table are still used by
            // Interpolate.
            get { return 0; }
        }

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        /// <param name="context">The context to use when copying this instance.</param>
        /// <returns>The copy.</returns>
        public override object Clone(CopyContext context)
        {
            return new LagrangePolynomialApproximation(this, context);
        }

        /// <summary>
        /// Gets the number of data points needed to interpolate with the specified degree.
        /// </summary>
        /// <param name="degree">The degree of interpolation.</param>
        /// <param name="inputOrder">The number of derivatives available in the tabulated data.</param>
        /// <returns>The number of data points required.</returns>
        public override int GetRequiredDataPoints(int degree, int inputOrder)
        {
            // n points fix a polynomial of degree n - 1, so degree 4 needs 5 points. Tabulated
            // derivatives do not reduce the count.
            return degree + 1;
        }

        /// <summary>
        /// Interpolates a value at <paramref name="x"/> using the points from
        /// <paramref name="startIndex"/> through <paramref name="length"/> points.
        /// </summary>
        /// <param name="x">The independent value at which to interpolate.</param>
        /// <param name="xTable">The tabulated independent values.</param>
        /// <param name="yTable">The tabulated dependent values, with derivatives.</param>
        /// <param name="yStride">The number of dependent values per derivative order.</param>
        /// <param name="inputOrder">The number of derivatives available in <paramref name="yTable"/>.</param>
        /// <param name="outputOrder">The number of derivatives to produce.</param>
        /// <param name="startIndex">The index of the first point to use.</param>
        /// <param name="length">The number of points to use.</param>
        /// <returns>The interpolated values and derivatives.</returns>
        public override double[] Interpolate(double x, double[] xTable, double[] yTable, int yStride, int inputOrder, int outputOrder, int startIndex, int length)
        {
            // The degree comes from the number of points actually passed, not from any degree the
            // caller requested.
            int degree = length - 1;
            // Slot 0 holds the basis value and each further slot one derivative beyond the highest
            // tabulated order. The count is capped at degree + 1 because higher derivatives of the
            // polynomial are zero. Example: inputOrder 0, outputOrder 2 and 5 points give min(3,
            // 5) = 3.
            int coefficientCount = System.Math.Min(System.Math.Max(1, outputOrder - inputOrder + 1), degree + 1);
            var result = new double[yStride * (outputOrder + 1)];
            int rowLength = yStride * (inputOrder + 1);
            int lastIndex = startIndex + length - 1;
            // The basis index must stay first in this list. The recursion appends the indices it
            // excludes and uses element 0 as the node whose basis polynomial it builds.
            var reservedIndices = new List<int>();

            for (int i = startIndex; i <= lastIndex; i++)
            {
                reservedIndices.Add(i);
                var coefficients = new double[coefficientCount];
                coefficients[0] = 1.0;
                LagrangeInterpolateCoefficients(x, xTable, startIndex, lastIndex, reservedIndices, coefficients);
                // The list held only i, so removing element 0 leaves it empty for the next point.
                reservedIndices.RemoveAt(0);

                // Orders the table supplies are interpolated directly: each tabulated order at
                // point i is weighted by the basis value at x.
                int order = 0;
                for (; order <= inputOrder && order <= outputOrder; order++)
                {
                    for (int j = 0; j < yStride; j++)
                        result[j + yStride * order] += coefficients[0] * yTable[i * rowLength + j + yStride * order];
                }

                // Higher derivatives than the table provides come from the derivatives of the basis polynomials.
                for (int c = 1; c < coefficients.Length; c++)
                {
                    for (int j = 0; j < yStride; j++)
                        result[yStride * order + j] += coefficients[c] * yTable[i * rowLength + j + yStride * inputOrder];
                    // Order continues from the first loop, so slot c produces order inputOrder +
                    // c, taken from the highest tabulated order. Orders beyond the cap stay 0,
                    // which is exact for a polynomial of this degree.
                    order++;
                }
            }
            return result;
        }

        private static void LagrangeInterpolateCoefficients(double x, double[] xTable, int startIndex, int lastIndex,
            List<int> reservedXIndices, double[] coefficients)
        {
            for (int i = startIndex; i <= lastIndex; i++)
            {
                bool reserved = false;
                for (int j = 0; j < reservedXIndices.Count && !reserved; j++)
                {
                    if (i == reservedXIndices[j])
                        reserved = true;
                }

                if (reserved)
                    continue;

                // Each extra derivative order adds a recursion level over the remaining points, so
                // the cost grows quickly with the number of derivative orders and points.
                var derivativeCoefficients = new double[coefficients.Length - 1];
                if (derivativeCoefficients.Length > 0)
                {
                    derivativeCoefficients[0] = 1.0;
                    reservedXIndices.Add(i);
                    LagrangeInterpolateCoefficients(x, xTable, startIndex, lastIndex, reservedXIndices, derivativeCoefficients);
                    reservedXIndices.RemoveAt(reservedXIndices.Count - 1);
                }

                // Two equal x values in the window make this denominator zero, which yields
                // infinite or NaN results; no exception is thrown.
                double denominator = xTable[reservedXIndices[0]] - xTable[i];
                // Product rule: slot 0 multiplies in (x - x_k) / (x_i - x_k), while slot k + 1
                // adds derivatives of the product that omits x_k's factor, divided by the same
                // denominator.
                coefficients[0] *= (x - xTable[i]) / denominator;
                for (int k = 0; k < derivativeCoefficients.Length; k++)
                    coefficients[k + 1] += derivativeCoefficients[k] / denominator;
            }
        }
    }
}
