using System;
using System.Collections.Generic;

using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Base class for algorithms that interpolate tabulated values and, optionally, their derivatives.
    /// </summary>
    public abstract class InterpolationAlgorithm : IThreadAware, ICloneWithContext
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        protected InterpolationAlgorithm()
        { }

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">The context to use when copying.</param>
        protected InterpolationAlgorithm(InterpolationAlgorithm existingInstance, CopyContext context)
        {
            // The mapping is registered before any derived constructor copies its fields, so later
            // UpdateReference calls on the same context can map the original to this copy. A null
            // context skips mapping.
            if (context != null)
                context.AddObjectMapping(existingInstance, this);
        }

        /// <summary>
        /// Gets a value indicating whether the methods on this instance are safe to call from multiple threads simultaneously.
        /// </summary>
        public abstract bool IsThreadSafe { get; }

        /// <summary>
        /// Gets the number of derivatives the tabulated data must provide for this algorithm.
        /// </summary>
        public abstract int OrderRequired { get; }

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        /// <param name="context">The context to use when copying this instance.</param>
        /// <returns>The copy.</returns>
        public abstract object Clone(CopyContext context);

        /// <summary>
        /// Gets the number of data points needed to interpolate with the specified degree.
        /// </summary>
        /// <param name="degree">The degree of interpolation.</param>
        /// <param name="inputOrder">The number of derivatives available in the tabulated data.</param>
        /// <returns>The number of data points required.</returns>
        public abstract int GetRequiredDataPoints(int degree, int inputOrder);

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
        public abstract double[] Interpolate(double x, double[] xTable, double[] yTable, int yStride, int inputOrder, int outputOrder, int startIndex, int length);

        /// <summary>
        /// Interpolates a value at <paramref name="x"/> using all points in the table.
        /// </summary>
        /// <param name="x">The independent value at which to interpolate.</param>
        /// <param name="xTable">The tabulated independent values.</param>
        /// <param name="yTable">The tabulated dependent values, with derivatives.</param>
        /// <param name="yStride">The number of dependent values per derivative order.</param>
        /// <param name="inputOrder">The number of derivatives available in <paramref name="yTable"/>.</param>
        /// <param name="outputOrder">The number of derivatives to produce.</param>
        /// <returns>The interpolated values and derivatives.</returns>
        public double[] Interpolate(double x, double[] xTable, double[] yTable, int yStride, int inputOrder, int outputOrder)
        {
            // Uses every point, from index 0 for xTable.Length points; xTable must not be null.
            return Interpolate(x, xTable, yTable, yStride, inputOrder, outputOrder, 0, xTable.Length);
        }

        /// <summary>
        /// Interpolates a value at <paramref name="x"/> using all points in the table.
        /// </summary>
        /// <param name="x">The independent value at which to interpolate.</param>
        /// <param name="xTable">The tabulated independent values.</param>
        /// <param name="yTable">The tabulated dependent values, with derivatives.</param>
        /// <param name="yStride">The number of dependent values per derivative order.</param>
        /// <param name="inputOrder">The number of derivatives available in <paramref name="yTable"/>.</param>
        /// <param name="outputOrder">The number of derivatives to produce.</param>
        /// <returns>The interpolated values and derivatives.</returns>
        [Obsolete("Use the Interpolate overload taking double[] instead.")]
        public virtual double[] Interpolate(double x, IList<double> xTable, IList<double> yTable, int yStride, int inputOrder, int outputOrder)
        {
            // The point count comes from xTable.Count, and the call goes through the IList
            // overload, which may copy the data first.
            return Interpolate(x, xTable, yTable, yStride, inputOrder, outputOrder, 0, xTable.Count);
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
        [Obsolete("Use the Interpolate overload taking double[] instead.")]
        public virtual double[] Interpolate(double x, IList<double> xTable, IList<double> yTable, int yStride, int inputOrder, int outputOrder, int startIndex, int length)
        {
            // Arrays passed as IList are used directly; any other list is copied into a new array
            // on every call, which costs time proportional to the table size.
            double[] xArray = xTable as double[];
            double[] yArray = yTable as double[];
            if (xArray == null)
            {
                xArray = new double[xTable.Count];
                xTable.CopyTo(xArray, 0);
            }
            if (yArray == null)
            {
                yArray = new double[yTable.Count];
                yTable.CopyTo(yArray, 0);
            }
            return Interpolate(x, xArray, yArray, yStride, inputOrder, outputOrder, startIndex, length);
        }

        /// <summary>
        /// Interpolates a value at <paramref name="x"/> using as many points around it as the
        /// specified <paramref name="degree"/> requires.
        /// </summary>
        /// <param name="x">The independent value at which to interpolate.</param>
        /// <param name="xTable">The tabulated independent values, in increasing order.</param>
        /// <param name="yTable">The tabulated dependent values, with derivatives.</param>
        /// <param name="degree">The degree of interpolation.</param>
        /// <param name="yStride">The number of dependent values per derivative order.</param>
        /// <param name="inputOrder">The number of derivatives available in <paramref name="yTable"/>.</param>
        /// <param name="outputOrder">The number of derivatives to produce.</param>
        /// <returns>The interpolated values and derivatives.</returns>
        public double[] InterpolateWithDegree(double x, double[] xTable, double[] yTable, int degree, int yStride, int inputOrder, int outputOrder)
        {
            // Array.BinarySearch needs xTable sorted in increasing order. A negative result is the
            // bitwise complement of the index of the first element larger than x.
            int index = Array.BinarySearch(xTable, x);
            if (index < 0)
            {
                // After complementing, index is the first sample above x. Past the end it equals
                // Length and is clamped to the last sample. Example: table {0, 1, 2} with x = 5
                // gives ~3, then 3, then 2.
                index = ~index;
                if (index >= xTable.Length)
                    index = xTable.Length - 1;
            }
            else if (outputOrder <= inputOrder)
            {
                // The value lies exactly on a tabulated point, so copy the tabulated values.
                var result = new double[(outputOrder + 1) * yStride];
                // yTable is row-major: each sample holds yStride values for every order from 0 to
                // inputOrder. Example: yStride 3, inputOrder 1, index 4 gives a row offset of 24,
                // so order 1 with j = 2 reads element 29.
                int rowOffset = yStride * (inputOrder + 1) * index;
                for (int order = 0; order <= outputOrder; order++)
                {
                    for (int j = 0; j < yStride; j++)
                    {
                        int offset = order * yStride + j;
                        result[offset] = yTable[rowOffset + offset];
                    }
                }
                return result;
            }

            // Reached when x lies between samples, or when x hits a sample exactly but more
            // derivatives are asked than the table holds; in that case index is the matching
            // sample itself.
            int first = 0;
            int last = xTable.Length - 1;
            // The algorithm decides how many points the degree needs, and degree is recomputed
            // from that count so the window below holds exactly that many points. For Lagrange
            // this leaves degree unchanged.
            int requiredPoints = GetRequiredDataPoints(degree, inputOrder);
            degree = requiredPoints - 1;
            int available = last - first + 1;
            // With fewer samples than the window needs, the whole table is used and the effective
            // degree is lower than requested.
            if (available >= degree + 1)
            {
                // Starting degree / 2 + 1 below the first sample above x puts about half of the
                // points on each side of x. Example: index 10 with degree 4 gives points 7 through
                // 11.
                int sampleStart = index - degree / 2 - 1;
                if (sampleStart < first)
                    sampleStart = first;
                int sampleStop = sampleStart + degree;
                // Near the end of the table the window slides left so it still holds degree + 1
                // points rather than being cut short.
                if (sampleStop > last)
                {
                    sampleStop = last;
                    sampleStart = sampleStop - degree;
                    if (sampleStart < first)
                        sampleStart = first;
                }
                first = sampleStart;
                last = sampleStop;
            }
            // Length counts both ends inclusively: first 7 and last 11 give 5 points.
            int length = last - first + 1;
            return Interpolate(x, xTable, yTable, yStride, inputOrder, outputOrder, first, length);
        }

        /// <summary>
        /// Interpolates a value at <paramref name="x"/> using as many points around it as the
        /// specified <paramref name="degree"/> requires.
        /// </summary>
        /// <param name="x">The independent value at which to interpolate.</param>
        /// <param name="xTable">The tabulated independent values, in increasing order.</param>
        /// <param name="yTable">The tabulated dependent values, with derivatives.</param>
        /// <param name="degree">The degree of interpolation.</param>
        /// <param name="yStride">The number of dependent values per derivative order.</param>
        /// <param name="inputOrder">The number of derivatives available in <paramref name="yTable"/>.</param>
        /// <param name="outputOrder">The number of derivatives to produce.</param>
        /// <returns>The interpolated values and derivatives.</returns>
        [Obsolete("Use the overload of InterpolateWithDegree taking double[] instead.")]
        public double[] InterpolateWithDegree(double x, IList<double> xTable, IList<double> yTable, int degree, int yStride, int inputOrder, int outputOrder)
        {
            // Same window selection as the array overload. A negative search result is treated as
            // the complement of the insertion point.
            int index = CollectionAlgorithms.BinarySearch(xTable, x);
            if (index < 0)
            {
                index = ~index;
                if (index >= xTable.Count)
                    index = xTable.Count - 1;
            }
            else if (outputOrder <= inputOrder)
            {
                // The value lies exactly on a tabulated point, so copy the tabulated values.
                var result = new double[(outputOrder + 1) * yStride];
                int rowOffset = yStride * (inputOrder + 1) * index;
                for (int order = 0; order <= outputOrder; order++)
                {
                    for (int j = 0; j < yStride; j++)
                    {
                        int offset = order * yStride + j;
                        result[offset] = yTable[rowOffset + offset];
                    }
                }
                return result;
            }

            int first = 0;
            int last = xTable.Count - 1;
            int requiredPoints = GetRequiredDataPoints(degree, inputOrder);
            degree = requiredPoints - 1;
            int available = last - first + 1;
            if (available >= degree + 1)
            {
                int sampleStart = index - degree / 2 - 1;
                if (sampleStart < first)
                    sampleStart = first;
                int sampleStop = sampleStart + degree;
                if (sampleStop > last)
                {
                    sampleStop = last;
                    sampleStart = sampleStop - degree;
                    if (sampleStart < first)
                        sampleStart = first;
                }
                first = sampleStart;
                last = sampleStop;
            }
            int length = last - first + 1;
            // The arguments are lists, so this resolves to the IList overload, which copies
            // non-array lists into arrays before interpolating.
            return Interpolate(x, xTable, yTable, yStride, inputOrder, outputOrder, first, length);
        }
    }
}
