using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Represents a hermite polynomial interpolator.
    /// </summary>
    /// <threadsafety instance="true" static="true"/>
    public class HermitePolynomialApproximation : InterpolationAlgorithm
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
        public HermitePolynomialApproximation() : base() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="existingInstance">
        /// Existing instance to copy.
        /// </param>
        /// <param name="context">
        /// The context for copying.
        /// </param>
        protected HermitePolynomialApproximation(HermitePolynomialApproximation existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new HermitePolynomialApproximation(this, context);
        }

        /// <summary>
        /// Gets the number of data points that are required to perform an interpolation with a given interpolation degree.
        /// </summary>
        /// <param name="degree">
        /// Desired interpolation degree.
        /// </param>
        /// <param name="inputOrder">
        /// Order for the dependent variable (<paramref name="yTable" />) for this interpolation type. Values are required for
        /// <paramref name="inputOrder" /> + 1 derivatives of <paramref name="yTable" />.
        /// </param>
        /// <returns>
        /// The required data points.
        /// </returns>
        public override int GetRequiredDataPoints(int degree, int inputOrder)
        {
            // Each point supplies inputOrder + 1 conditions (value and derivatives), so degree + 1
            // conditions need ceil((degree + 1) / (inputOrder + 1)) points, never fewer than two.
            // Example: degree 5 with inputOrder 1 gives 3; degree 1 with inputOrder 2 gives 2.
            return System.Math.Max((int)System.Math.Ceiling((degree + 1.0) / (inputOrder + 1.0)), 2);
        }

        /// <summary>
        /// Performs a hermite interpolation with the specified coordinates using the specified interpolation order.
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
        /// <paramref name="inputOrder" /> + 1 derivatives of <paramref name="yTable" />.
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
        /// <param name="length">
        /// Length of the array (<paramref name="xTable" />) to use when
        /// interpolating, starting at <paramref name="startIndex" />
        /// </param>
        /// <returns>
        /// The interpolated results at the desired order.
        /// </returns>
        public override double[] Interpolate(double x, double[] xTable, double[] yTable, int yStride, int inputOrder, int outputOrder, int startIndex, int length)
        {
            //my result.
            double[] result;

            //the set of zIndices used
            int[] zIndices;

            //total number of available coefficients
            double[] coefficients;

            //temporary calculation variables
            int loopIndex, loopIndex2, coeffIndex, coeffOffset, zIndexTopPos;
            double tempTerm;

            int highestOrderConvergedOn;

            // Same layout as the result of the linear interpolator: one block of yStride values
            // per order, order 0 first.
            result = new double[yStride * (outputOrder + 1)];

            //the indices available for interpolation
            zIndices = new int[length * (inputOrder + 1)];
            // Each point is repeated inputOrder + 1 times, giving the repeated nodes of Hermite
            // divided differences. Example: startIndex 4, length 2, inputOrder 1 gives {4, 4, 5,
            // 5}.
            for (loopIndex = 0; loopIndex < length; loopIndex++)
            {
                for (loopIndex2 = 0; loopIndex2 < inputOrder + 1; loopIndex2++)
                {
                    zIndices[loopIndex * (inputOrder + 1) + loopIndex2] = startIndex + loopIndex;
                }
            }

            //total number of coefficients.
            coeffOffset = yStride * zIndices.Length * (zIndices.Length + 1) / 2;
            // n nodes give a divided-difference triangle of n(n + 1) / 2 entries, stored per state
            // one after another. Example: n = 4 gives 10 entries per state.
            coefficients = new double[coeffOffset];

            //fill the list with coefficients.
            highestOrderConvergedOn = FillCoefficientList(coefficients, zIndices, xTable, yTable, yStride, inputOrder);

            // Orders above highestOrderConvergedOn are never summed and stay zero in the result.
            for (loopIndex = 0; loopIndex <= System.Math.Min(highestOrderConvergedOn, outputOrder); loopIndex++)
            {
                // Newton form: term k is coefficient k times the product of (x - z_j) for j < k.
                // Terms of degree below loopIndex have a zero loopIndex-th derivative, so the sum
                // starts at loopIndex.
                for (loopIndex2 = loopIndex; loopIndex2 <= highestOrderConvergedOn; loopIndex2++)
                {
                    // A fresh, empty list is the recursion's scratch area; the recursion leaves it
                    // empty again.
                    tempTerm = CalculateCoefficientTerm(x, zIndices, xTable, loopIndex, loopIndex2, new List<int>());

                    // Column k of the packed triangle starts at k*n - k(k - 1)/2, and its top
                    // entry is the Newton coefficient. Example: n = 4 gives column starts 0, 4, 7,
                    // 9.
                    zIndexTopPos = loopIndex2 * (1 - loopIndex2) / 2 + zIndices.Length * loopIndex2;

                    for (int state = 0; state < yStride; state++)
                    {
                        // Start of this state's triangle within coefficients.
                        coeffIndex = state * zIndices.Length * (zIndices.Length + 1) / 2;
                        result[state + loopIndex * yStride] += coefficients[coeffIndex + zIndexTopPos] * tempTerm;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fills a coefficient list based upon an input table
        /// </summary>
        /// <param name="coefficients">Coefficient list</param>
        /// <param name="zIndices">Indices for the lookups</param>
        /// <param name="xTable">Table containing the independent variable values.</param>
        /// <param name="yTable">Table containing the dependent variable values.</param>
        /// <param name="yStride">Describes how the data (<paramref name="yTable" />) is separated by state index. The state index specifies the
        /// element offset within the data to get a particular state value. <paramref name="yStride" /> specifies how large the derivative
        /// state information is within the interpolation arrays.  For example, accessing v1[3], is actually accessing index<br/>
        /// `3 * yStride` being returned rather than '3' within the array.</param>
        /// <param name="inputOrder">
        /// Order for the dependent variable (<paramref name="yTable" />) for this interpolation type.
        /// </para><para>Values are required for
        /// <paramref name="inputOrder" /> + 1 derivatives of <paramref name="yTable" />.
        /// </param>
        /// <returns>Highest derivative to calculate</returns>
        static private int FillCoefficientList(double[] coefficients, int[] zIndices, double[] xTable, double[] yTable, int yStride, int inputOrder)
        {
            //the last valid index for anything.
            int lastIndex;

            //get max index
            lastIndex = 0;

            // lastIndex is the highest column holding a nonzero entry in any state. A state's
            // columns above its own highest nonzero one are zero, so summing them adds nothing.
            for (int state = 0; state < yStride; state++)
            {
                //temporary value for calculations. the difference between the top of newton's traingle and the new value
                double tempTerm;

                //index of the top of newton's triange... fun calculation to determine it !!!!
                int tableTopPos;

                //loop indices
                int loopIndex, loopIndex2;
                bool valueCaptured;

                //the offset in the coefficient index to get to this index.
                int offset = state * zIndices.Length * (zIndices.Length + 1) / 2;

                //set the functional values of the coefficients.
                for (loopIndex = 0; loopIndex < zIndices.Length; loopIndex++)
                {
                    // Column 0 holds the function values at each node; repeated nodes read the
                    // same value.
                    int index = zIndices[loopIndex] * yStride * (inputOrder + 1) + state;
                    coefficients[offset + loopIndex] = yTable[index];
                }

                //loop through the remaining container elements, and build out the "triangle" of coeffcients.
                for (loopIndex = 1; loopIndex < zIndices.Length; loopIndex++)
                {
                    loopIndex2 = 0;

                    //position in the table representing the "top" of the sub-triangle we are generating. If some zero terms are encountered
                    //(due to repeated values), this index does not change, as we're just "skipping" that calculation.
                    tableTopPos = loopIndex * (1 - loopIndex) / 2 + zIndices.Length * loopIndex;
                    // Records whether this column holds any nonzero entry.
                    valueCaptured = false;

                    // Column loopIndex has n - loopIndex entries.
                    while (loopIndex2 < zIndices.Length - loopIndex)
                    {
                        //get the term difference's x values
                        double curLookupX0 = xTable[zIndices[loopIndex2]];
                        // The two nodes of this difference lie loopIndex apart in the node list,
                        // which is nondecreasing, so xTable must increase over the points used.
                        double curLookupX1 = xTable[zIndices[loopIndex2 + loopIndex]];
                        
                        //calculate the term's new value.
                        if ((curLookupX1 - curLookupX0) <= 0)
                        {
                            //get the functional value.
                            //scale the coefficient by the factorial of the order
                            int index = zIndices[loopIndex2] * yStride * (inputOrder + 1) + yStride * loopIndex + state;
                            // Nodes loopIndex apart coincide only within one point's repeats, so
                            // loopIndex <= inputOrder and the yStride * loopIndex offset reads
                            // that point's loopIndex-th derivative.
                            tempTerm = yTable[index];
                            // Repeated nodes take the derivative over loopIndex!. Example: a first
                            // derivative of 3 gives 3 / 1! = 3; a second derivative of 4 gives 4 /
                            // 2! = 2.
                            coefficients[offset + tableTopPos + loopIndex2] = tempTerm / Factorial(loopIndex);

                            //do not increment the table top pos, however.
                            loopIndex2++;
                        }
                        else
                        {
                            //1 offset to the top, -1 to slide over one to the next position in that array. All others come from previous elements
                            //in the solution.
                            int topPos = (loopIndex - 1) * (2 - loopIndex) / 2 + zIndices.Length * (loopIndex - 1);

                            // Usual recurrence: difference of two neighbouring entries of the
                            // previous column, divided below by the spread of the outer nodes.
                            tempTerm = coefficients[offset + topPos + loopIndex2 + 1] - coefficients[offset + topPos + loopIndex2];
                            coefficients[offset + tableTopPos + loopIndex2] = tempTerm / (curLookupX1 - curLookupX0);
                            loopIndex2++;
                        }

                        //we have a non-zero term to operate on.
                        valueCaptured = valueCaptured || (tempTerm != 0);
                    }

                    // Only a column with a nonzero entry raises the index that ends the evaluation
                    // loop.
                    if (valueCaptured)
                    {
                        lastIndex = System.Math.Max(lastIndex, loopIndex);
                    }
                }
            }

            // Highest Newton term index that Interpolate sums.
            return lastIndex;
        }

        /// <summary>
        /// Calculates a coefficient term for terms of the form: (x - x0)*(x - x1)*(x - x2)...Solution includes support for derivatives.
        /// </summary>
        /// <param name="x">Point at which to evaluate</param>
        /// <param name="zIndices">Ordered set of indices to use</param>
        /// <param name="xTable">Table of x values</param>
        /// <param name="derivOrder">Desired derivative order. 0 is the value.</param>
        /// <param name="termOrder">Number of terms to include in the calculation for polynomial order. Polynomial is out to termOrder - 1</param>
        /// <param name="reservedIndices">The set of indices reserved for the actual polynomial calculation. Passed as a work area to avoid allocation."</param>
        /// <returns>The coefficient term</returns>
        private static double CalculateCoefficientTerm(double x, int[] zIndices, double[] xTable, int derivOrder, int termOrder, List<int> reservedIndices)
        {
            // Derivatives use the product rule: each unreserved factor is dropped in turn and the
            // rest is differentiated one order lower. Example: d/dx[(x - a)(x - b)] = (x - b) + (x
            // - a).
            double term = 0.0;

            if (derivOrder > 0)
            {
                //recursive call for derivative
                for (int loopIndex = 0; loopIndex < termOrder; loopIndex++)
                {
                    // Reserving the dropped index keeps one chain from dropping the same factor
                    // twice. Chains are ordered, so the k-th derivative counts each set of dropped
                    // factors k! times: the second derivative of (x - a)(x - b) is 2, from
                    // dropping a then b and b then a.
                    bool foundIndexReserved = false;

                    //determine if index is reserved
                    for (int resevedIndex = 0; resevedIndex < reservedIndices.Count && !foundIndexReserved; resevedIndex++)
                    {
                        if (loopIndex == reservedIndices[resevedIndex])
                        {
                            foundIndexReserved = true;
                        }
                    }

                    //unreserved, therefore look up the array index.
                    if (!foundIndexReserved)
                    {
                        //add this to the reserved list.
                        reservedIndices.Add(loopIndex);

                        //go up 1 derivative order
                        term += CalculateCoefficientTerm(x, zIndices, xTable, derivOrder - 1, termOrder, reservedIndices);

                        //restore the reserved index list.
                        reservedIndices.RemoveAt(reservedIndices.Count - 1);
                    }
                }

                return term;
            }

            //base term calc.
            term = 1.0;

            //calculate the term
            for (int loopIndex = 0; loopIndex < termOrder; loopIndex++)
            {
                //determine if index is reserved
                bool foundIndexReserved = false;
                for (int resevedIndex = 0; resevedIndex < reservedIndices.Count && !foundIndexReserved; resevedIndex++)
                {
                    if (loopIndex == reservedIndices[resevedIndex])
                    {
                        foundIndexReserved = true;
                    }
                }

                //unreserved, therefore look up the array index.
                if (!foundIndexReserved)
                {
                    //find the xValue.
                    int index = zIndices[loopIndex];
                    // Product of the factors left over; with termOrder 0 or every index reserved
                    // the result is 1.
                    term *= x - xTable[index];
                }
            }

            return term;
        }

        /// <summary>
        /// Returns 1 for 0 and 1.
        /// </summary>
        private static int Factorial(int num)
        {
            int result = 1;

            for(int loopIndex = 2; loopIndex <= num; loopIndex++)
            {
                result *= loopIndex;
            }

            return result;
        }
    }
}
