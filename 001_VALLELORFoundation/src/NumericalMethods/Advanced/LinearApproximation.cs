using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Represents a linear interpolator for arbitrary data.
    /// </summary>
    /// <threadsafety instance="true" static="true"/>
    public class LinearApproximation : InterpolationAlgorithm
    {
        /// <inheritdoc />
        public override bool IsThreadSafe
        {
            // Interpolate keeps no per-call state in fields and works only on its arguments and on
            // arrays it allocates itself.
            get { return true; }
        }

        /// <inheritdoc />
        public override int OrderRequired 
        {
            get { return 0; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public LinearApproximation() : base() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="existingInstance">
        /// Existing instance to copy.
        /// </param>
        /// <param name="context">
        /// The context for copying.
        /// </param>
        protected LinearApproximation(LinearApproximation existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new LinearApproximation(this, context);
        }

        /// <summary>
        /// Gets the number of data points that are required to perform an interpolation with a given interpolation degree.
        /// </summary>
        /// <param name="degree">
        /// Desired interpolation degree.
        /// </param>
        /// <param name="inputOrder">
        /// Order for the dependent variable for this interpolation type. Values are required for
        /// <paramref name="inputOrder" /> + 1 derivatives of the dependent variable. If <paramref name="inputOrder" /> = 0
        /// then only the dependent variable will be considered for this interpolation type.
        /// </param>
        /// <returns>
        /// The required data points.
        /// </returns>
        public override int GetRequiredDataPoints(int degree, int inputOrder)
        {
            //should have been an interpolator of degree one.
            if(degree != 1)
            {
                // Any degree other than one is rejected rather than quietly reduced, so a caller
                // asking for a higher-degree fit learns it cannot be met here.
                throw new System.InvalidOperationException(CoreLocalization.LinearInterpolatorIsDegreeOne); 
            }

            // A straight line is fixed by exactly two points whatever inputOrder is; inputOrder
            // only widens each row of yTable.
            return 2;
        }

        /// <summary>
        /// Performs a linear interpolation with the specified coordinates.
        /// </summary>
        /// <param name="x">The independent variable value to interpolate.</param>
        /// <param name="x0">The independent variable value corresponding to the first dependent (<paramref name="y0" />) value.</param>
        /// <param name="y0">The dependent variable value corresponding to the first independent (<paramref name="x0" />) value.</param>
        /// <param name="x1">The independent variable value corresponding to the second dependent  (<paramref name="y1" />) value.</param>
        /// <param name="y1">The dependent variable value corresponding to the second independent (<paramref name="x1" />) value.</param>
        /// <returns>The interpolated data.</returns>
        /// <exception cref="System.InvalidOperationException">
        ///     <paramref name="x0" /> and <paramref name="x1" /> cannot be equal.
        /// </exception>
        public static double Interpolate(double x, double x0, double y0, double x1, double y1)
        {
            // Equal abscissas would make the denominator below zero. The comparison is exact, so
            // nearly equal values pass and can give very large results.
            if (x1 == x0)
            {
                throw new System.InvalidOperationException(CoreLocalization.LinearApproximationX0MustNotEqualX1);
            }

            // Two-point form rearranged as ((y1 - y0)x + x1*y0 - x0*y1) / (x1 - x0). Example: x0 =
            // 0, y0 = 1, x1 = 2, y1 = 5, x = 1 gives (4 + 2 - 0) / 2 = 3.
            double numerator = (y1 - y0) * x + (x1 * y0) - (x0 * y1);
            double denominator = x1 - x0;
            return numerator / denominator;
        }

        /// <summary>
        /// Performs a linear interpolation with the specified coordinates using the specified interpolation order.
        /// </summary>
        /// <param name="x">The independent variable value to interpolate.</param>
        /// <param name="xTable">Table containing the independent variable values.</param>
        /// <param name="yTable">Table containing the dependent variable values.</param>
        /// <param name="yStride">Describes how the data (<paramref name="yTable" />) is separated by state index. The state index specifies the
        /// element offset within the data to get a particular state value. <paramref name="yStride" /> specifies how large the derivative
        /// state information is within the interpolation arrays.  For example, accessing v1[3], is actually accessing index<br/>
        /// `3 * yStride` being returned rather than '3' within the array.</param>
        /// <param name="inputOrder">
        /// Order for the dependent variable (<paramref name="yTable" />) for this interpolation type.
        /// </para><para>Values are required for
        /// <paramref name="inputOrder" /> + 1 derivatives of <paramref name="yTable" />. If <paramref name="inputOrder" /> = 0
        /// then only <paramref name="yTable" /> will be considered for this interpolation type.
        /// </param>
        /// <param name="outputOrder">
        /// </para><para>Order for which the result should be returned. Results are returned for
        /// <paramref name="outputOrder" /> + 1 derivatives of <paramref name="yTable" />. If <paramref name="outputOrder" />
        /// is less than requested, a result will still be returned normally. If <paramref name="outputOrder" /> is greater
        /// than the order being provided, a result will still be returned, with the orders beyond the available input orders
        /// being zero.
        /// </param>
        /// <param name="startIndex">
        /// Start index to use when interpolating the data found in <paramref name="yTable" />.
        /// </para><para>This is the index of the first value within
        /// the arrays (<paramref name="xTable" /> and <paramref name="yTable" />) to use when
        /// performing the interpolation.
        /// </param>
        /// <param name="length">Length of the array (<paramref name="xTable" />) to use when
        /// interpolating, starting at <paramref name="startIndex" />. A linear
        /// interpolation only requires 2 data points, and the <paramref name="startIndex" /> must not exceed the bounds of the supplied table,
        /// since it would require that much data to be found.
        /// </param>
        /// <returns>
        /// The interpolated results at the desired order.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        ///     <paramref name="length" /> is greater than 2 -OR- <paramref name="startIndex" /> is out of bounds with respect to
        ///     <paramref name="xTable" /> -OR- <paramref name="yStride" /> is less than or equal zero.
        /// </exception>
        public override double[] Interpolate(double x, double[] xTable, double[] yTable, int yStride, int inputOrder, int outputOrder, int startIndex, int length)
        {
            // Local variable declaration
            int loopIndex, minOrder;
            int offset;

            //grab some values
            double x0, x1, y0, y1;

            //the result array
            double[] result;

            //special cases
            if (length > 2)
            {
                // Only startIndex and startIndex + 1 are ever read, so no more than two points may
                // be passed.
                throw new System.ArgumentOutOfRangeException("length", CoreLocalization.LinearInterpolatorRequiresTwoElements);
            }
            // startIndex must leave room for the second point: for a table of 5 entries it can be
            // at most 3.
            if (startIndex > xTable.Length - 2)
            {
                throw new System.ArgumentOutOfRangeException("startIndex", CoreLocalization.LinearInterpolatorStartIndexOutOfBounds);
            }
            // yStride sizes the result and every step through yTable, so it must be at least one.
            if (yStride <= 0)
            {
                throw new System.ArgumentOutOfRangeException("yStride", CoreLocalization.LinearInterpolatoryStrideOutOfRange);
            }

            // One block of yStride values per output order, order 0 first. Example: yStride 3 and
            // outputOrder 1 give 6 entries, values at 0..2 and first derivatives at 3..5.
            result = new double[ (outputOrder + 1) * yStride];

            //lookup my x values
            x0 = xTable[startIndex];
            // x need not lie between x0 and x1; outside them the line is extrapolated.
            x1 = xTable[startIndex+1];

            //difference methods, have to take minimum of what is being requested
            minOrder = System.Math.Min(inputOrder, outputOrder);

            //minorder : the order to be calculated diretly.
            for (loopIndex = 0; loopIndex <= minOrder; loopIndex++)
            {
                //calculate my offset
                offset = startIndex * yStride * (inputOrder + 1);

                // Each data point owns a row of yStride * (inputOrder + 1) values, grouped by
                // order and then by state. Example: yStride 3 and inputOrder 1 give rows of 6, and
                // point k's first derivative of state 2 sits at 6k + 3 + 2.
                for (int state = 0; state < yStride; state++)
                {
                    //look up the Y values
                    y0 = yTable[offset + (loopIndex) * yStride];
                    // The second point's entry lies one full row further on. offset grows by one
                    // per state, so offset + loopIndex * yStride picks the state within the order
                    // block.
                    y1 = yTable[offset + yStride * (inputOrder + 1 + loopIndex)];

                    //skip to the next data row
                    offset++;

                    //linear interpolation
                    result[state + (loopIndex) * yStride] = Interpolate(x, x0, y0, x1, y1);
                }
            }

            //finite difference
            if(outputOrder > inputOrder)
            {
                // reset
                offset = startIndex * yStride * (inputOrder + 1) + yStride * inputOrder;

                //inputOrder+1 is purposeful: it will never deal with a case where inputOrder is -1. Even though
                //this code would work correctly.
                for (int state = 0; state < yStride; state++)
                {
                    //look up the Y values.
                    y0 = yTable[offset];
                    // offset points at the highest supplied order of the first point; this is the
                    // same entry one row later, so their difference over the interval gives the
                    // next order up. Example: inputOrder 0 with values 1 and 5 over x from 0 to 2
                    // gives a slope of 2.
                    y1 = yTable[offset + yStride * (inputOrder + 1)];
                    // loopIndex is inputOrder + 1 here, left over from the loop above, so the
                    // slope lands in the block just past the interpolated orders. It is constant
                    // across the interval and does not depend on x.
                    result[state + loopIndex * yStride] = (y1 - y0) / (xTable[startIndex + 1] - xTable[startIndex]);

                    //skip to the next data row
                    offset++;
                }
                // From here on the blocks are orders that cannot be derived from two points.
                loopIndex++;

                //finite difference requires more space than what's provided and we don't have to do it.
                if(outputOrder > (inputOrder + 1))
                {
                    // Orders two or more above the input are zero, matching a straight-line model
                    // of the highest supplied order. A freshly allocated array is already zero, so
                    // this writes the documented value explicitly.
                    for(int resultIndex = loopIndex * yStride; resultIndex < result.Length; resultIndex++)
                    {
                        result[resultIndex] = 0.0;
                    }
                }
            }

            return result;
        }
    }
}
