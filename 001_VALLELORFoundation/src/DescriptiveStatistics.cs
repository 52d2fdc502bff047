using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics.Contracts;
using VALLELOR.Foundation;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// DescriptiveStatistics is a simple class to compute basic descriptive statistics
    /// for IList type of data items.  The class contains only static methods and is not
    /// meant to be instantiated.
    /// </summary>
    public static class DescriptiveStatistics
    {
        /// <summary>
        /// Compute the root mean square value of a list of data items.
        /// </summary>
        /// <param name="dataList">
        /// The IList&lt;double&gt; data items.
        /// </param>
        /// <returns> The rms, root mean squqre, value of the data items. </returns>
		[Pure]
        public static double RootMeanSquare(IList<double> dataList)
        {
            // Empty input throws rather than dividing by zero.
            if (dataList.Count == 0)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture,
									CoreLocalization.CollectionMustNotBeEmpty, "dataList"));
            }
            double sum = 0;
            foreach (double item in dataList)
            {
                double dataItem = item;
                sum += dataItem*dataItem;
            }
            // Example: {3, 4} gives sqrt((9 + 16) / 2), about 3.54.
            return Math.Sqrt(sum/dataList.Count);
        }

        /// <summary>
        /// Compute the arithmetic mean value of a list of data items.
        /// </summary>
        /// <param name="dataList">
        /// The IList&lt;double&gt; data items.
        /// </param>
        /// <returns> The mean value of the data items. </returns>
		[Pure]
        public static double Mean(IList<double> dataList)
        {
            if (dataList.Count == 0)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture,
									CoreLocalization.CollectionMustNotBeEmpty, "dataList"));
            }
            double sum = 0;
            foreach (double item in dataList)
            {
                double dataItem = item;
                sum += dataItem;
            }
            return sum/dataList.Count;
        }

        /// <summary>
        /// Compute the standard deviation of a list of data items.
        /// </summary>
        /// <param name="dataList">
        /// The IList&lt;double&gt; data items.
        /// </param>
        /// <returns> The standard deviation of the data items. </returns>
		[Pure]
        public static double StandardDeviation(IList<double> dataList)
        {
			double sum = 0;
            // Mean throws on an empty list, so this method never divides by a zero count.
            double mean = Mean(dataList);
            foreach (double item in dataList)
            {
                double dataItem = item;
                sum += (dataItem - mean)*(dataItem - mean);
            }

            // Population form, divided by n: {2, 4} gives mean 3 and sqrt(2 / 2) = 1.
            return Math.Sqrt(sum/dataList.Count);
        }

        /// <summary>
        /// Compute the standard deviation of a list of data items use
        /// n - 1 where n is the number of data items to normalize the
        /// sum of the squares of the differences.
        /// </summary>
        /// <param name="dataList">
        /// The IList&lt;double&gt; data items.
        /// </param>
        /// <returns>
        /// The standard deviation of the data items.
        /// </returns>
		[Pure]
        public static double StandardDeviationNMinusOne(IList<double> dataList)
        {
			double sum = 0;
            double mean = Mean(dataList);
            // A single item would divide by zero below; the population form returns 0 for it
            // instead.
            if (dataList.Count == 1)
            {
                return StandardDeviation(dataList);
            }
            foreach (double item in dataList)
            {
                double dataItem = item;
                sum += (dataItem - mean)*(dataItem - mean);
            }

            // Sample form, divided by n - 1: {2, 4} gives sqrt(2 / 1), about 1.414.
            return Math.Sqrt(sum/(dataList.Count - 1));
        }

        /// <summary>
        /// Compute the standard error of a list of data items, i.e.
        /// the standard deviation of the mean.
        /// </summary>
        /// <param name="dataList">
        /// The data items.
        /// </param>
        /// <returns>
        /// The standard error of the mean.
        /// </returns>
		[Pure]
        public static double StandardError(IList<double> dataList)
        {
            // With one item this is 0, since the n - 1 deviation falls back to 0.
            return StandardDeviationNMinusOne(dataList)/
                Math.Sqrt(dataList.Count);
        }

        /// <summary>
        /// Return a data item form a list as specified by the percentile,
        /// e.g. a percentile of 50% would return the item at the middle of the list.
        /// </summary>
        /// <typeparam name="T">The list type.</typeparam>
        /// <param name="dataList">The list of items.</param>
        /// <param name="percentile">Percentile value in range (0, 100].</param>
        /// <returns>The item at the given percentile in the list.</returns>
		[Pure]
        public static T Percentile<T>(IList<T> dataList, double percentile)
        {
            if (dataList.Count == 0)
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture,
									CoreLocalization.CollectionMustNotBeEmpty, "dataArray"));
            }
            // Percentile must lie in (0, 100]; both bounds are checked before the list is indexed.
            if (percentile <= 0)
            { 
                throw new ArgumentOutOfRangeException(CoreLocalization.PercentileOutOfRange);
            }
            if (percentile > 100)
            {
                throw new ArgumentOutOfRangeException(CoreLocalization.PercentileOutOfRange);
            }

            if (dataList.Count == 1)
            {
                return dataList[0];
            }

            int listIndex;
            // 100 maps straight to the last item without the formula.
            if (percentile == 100.0)
            {
                listIndex = dataList.Count - 1;
            }
            else if (percentile == 1.0)
            {
                // A percentile of exactly 1 follows the same formula as other values.
                listIndex = (int) Math.Floor(dataList.Count/100.0) - 1;
            }
            else
            {
                // Items are indexed in the order given, with no sorting here. Example: 10 items at
                // 50 gives floor(5) - 1 = 4, the fifth item; at 5 the index is -1 and is clamped
                // to 0.
                listIndex = (int) Math.Floor(percentile/100.0*dataList.Count) - 1;
            }

            if (listIndex < 0)
            {
                listIndex = 0;
            }
            else if (listIndex > dataList.Count - 1)
            {
                listIndex = dataList.Count - 1;
            }
            return dataList[listIndex];
        }
    }
}
