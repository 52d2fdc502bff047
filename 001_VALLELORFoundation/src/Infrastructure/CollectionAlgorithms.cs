using System;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// General utility methods for working with .NET collections: arrays, IList{T} and ICollection{T}.
    /// </summary>
    public static class CollectionAlgorithms
    {
        /// <summary>
        /// Returns the index of the specific item in a <see cref="IList{T}"/> using a binary search. If no such item is found, the bitwise complement of the index of the first element larger than that item is returned for all T types.
        /// </summary>
        /// <typeparam name="T">The type of elements in the collection.</typeparam>
        /// <param name="collection">The collection to search.</param>
        /// <param name="item">The item to locate.</param>
        /// <returns>The index of the specified item, or if the item is not found, the bitwise complement of the index of the first larger element.</returns>
        /// <remarks>
        /// <para>
        /// The collection of type T must be sorted prior to calling
        /// this method.  This method uses the <see cref="IComparable{T}.CompareTo"/> method of T as the basis
        /// for the comparison.
        /// </para>
        /// <para>
        /// The return value is the zero-based index of item in the sorted array,
        /// if item is found; otherwise, a negative number, which is the bitwise complement of the index of the first element larger than that item.
        /// </para>
        /// <para>
        /// The return of the binary search is the first time that a match is found so if an item is contained in the collection multiple
        /// times the search does not guarantee which index of those will be returned, but only that it will return an index of one of the matches.
        /// </para>
        /// </remarks>
        public static int BinarySearch<T>(IList<T> collection, T item)
        {
            return BinarySearch(collection, item, Comparer<T>.Default);
        }

        /// <summary>
        /// Returns the index of the specific item in a <see cref="IList{T}"/> using a binary search. If no such item is found, the bitwise complement of the index of the first element larger than that item is returned for all T types.
        /// </summary>
        /// <typeparam name="T">The type of elements in the collection.</typeparam>
        /// <param name="collection">The collection to search.</param>
        /// <param name="item">The item to locate.</param>
        /// <param name="comparer">The comparer to use to compare two items.</param>
        /// <returns>The index of the specified item, or if the item is not found, the bitwise complement of the index of the first larger element.</returns>
        /// <remarks>
        /// <para>
        /// The collection of type T must be sorted prior to calling
        /// this method.  This method uses <paramref name="comparer"/> as the basis
        /// for the comparison.
        /// </para>
        /// <para>
        /// The return value is the zero-based index of item in the sorted array,
        /// if item is found; otherwise, a negative number, which is the bitwise complement of the index of the first element larger than that item.
        /// </para>
        /// <para>
        /// The return of the binary search is the first time that a match is found so if an item is contained in the collection multiple
        /// times the search does not guarantee which index of those will be returned, but only that it will return an index of one of the matches.
        /// </para>
        /// </remarks>
        public static int BinarySearch<T>(IList<T> collection, T item, IComparer<T> comparer)
        {
            // The search range is inclusive at both ends. For an empty list the upper index starts
            // at -1, the loop never runs, and the result is ~0, which is -1.
            int lowerIndex = 0;
            int upperIndex = collection.Count - 1;

            while (lowerIndex <= upperIndex)
            {
                // Adding half the distance to the lower index avoids the overflow that (lower +
                // upper) / 2 could hit on very large lists. The shift halves the distance
                // correctly because lower <= upper inside the loop.
                int midpoint = lowerIndex + ((upperIndex - lowerIndex) >> 1);
                // The list element comes first, so a negative result means the element is smaller
                // than the item and the search moves right. A comparer that disagrees with the
                // list's sort order gives meaningless results.
                int comparison = comparer.Compare(collection[midpoint], item);

                if (comparison < 0)
                {
                    lowerIndex = midpoint + 1;
                }
                else if (comparison > 0)
                {
                    upperIndex = midpoint - 1;
                }
                else
                {
                    // With duplicates, this is whichever matching index the halving reaches first,
                    // not necessarily the first or last one.
                    return midpoint;
                }
            }
            // On a miss, lowerIndex is the insertion point, and ~lowerIndex is always negative.
            // Example: searching 25 in {10, 20, 30} ends with lowerIndex 2 and returns -3, and
            // ~(-3) gives 2 back. An item above every element returns ~Count.
            return ~lowerIndex;
        }

        /// <summary>
        /// Delegate which returns an integer based on the comparison of an item in a list and a matching item.
        /// </summary>
        /// <typeparam name="T1">The type of element in search collection.</typeparam>
        /// <typeparam name="T2">The type of element to search for.</typeparam>
        /// <param name="x">The item in the search collection to compare against the matching item.</param>
        /// <param name="y">The matching item used to during the comparison to determine if it is the correct item.</param>
        /// <returns>A value indicating the relative order of the objects being compared.
        /// The return value has the following meanings:
        /// LessThan 0 = x is less y.
        /// 0 = x equals y.
        /// GreaterThan 0 = x is greater y.
        /// </returns>
        public delegate int ComparisonOfDifferentTypes<T1, T2>(T1 x, T2 y);

        /// <summary>
        /// Returns the index of the a match item in a <see cref="IList{T}"/> using a binary search. If
        /// no such item is found, the bitwise complement of the index of the first element larger than that item is returned for all T types.
        /// </summary>
        /// <typeparam name="TListItem">The type of element in list the is searched.</typeparam>
        /// <typeparam name="TMatchItem">The type of element that is being searched for.</typeparam>
        /// <param name="collection">The collection to search.</param>
        /// <param name="item">The item to locate.</param>
        /// <param name="comparer">The method used to compare the item <paramref name="item"/> to the elements in the collection.</param>
        /// <returns>The index of the specified item, or if the item is not found, the bitwise complement of the index of the first larger element.</returns>
        /// <remarks>
        /// <para>
        /// The collection must be sorted prior to calling
        /// this method.
        /// </para>
        /// <para>
        /// The return value is the zero-based index of item in the sorted array,
        /// if item is found; otherwise, a negative number, which is the bitwise complement of the index of the first element larger than that item.
        /// </para>
        /// <para>
        /// The return of the binary search is the first time that a match is found so if an item is contained in the collection multiple
        /// times the search does not guarantee which index of those will be returned, but only that it will return an index of one of the matches.
        /// </para>
        /// </remarks>
        public static int BinarySearch<TListItem, TMatchItem>(IList<TListItem> collection, TMatchItem item, ComparisonOfDifferentTypes<TListItem, TMatchItem> comparer)
        {
            int lowerIndex = 0;
            int upperIndex = collection.Count - 1;
            // Same algorithm as the overload above. The delegate must take the list element first
            // and the match item second, and return a negative sign when the element sorts before
            // the item.
            while (lowerIndex <= upperIndex)
            {
                int midpoint = lowerIndex + ((upperIndex - lowerIndex) >> 1);
                int comparison = comparer(collection[midpoint], item);

                if (comparison < 0)
                {
                    lowerIndex = midpoint + 1;
                }
                else if (comparison > 0)
                {
                    upperIndex = midpoint - 1;
                }
                else
                {
                    return midpoint;
                }
            }
            // The same complement rule applies: ~result is the index at which the item would be
            // inserted.
            return ~lowerIndex;
        }

        /// <summary>
        /// Reverses the elements in a sequence.
        /// </summary>
        /// <typeparam name="T">The type of collection</typeparam>
        /// <param name="collection">A sequence of values to reverse.</param>
        public static void Reverse<T>(IList<T> collection)
        {
            // The loop stops when the indices meet, so an odd-length list keeps its middle element
            // in place. Empty and single-element lists are left unchanged. Example: 5 items swap
            // (0,4) and then (1,3).
            for (int front = 0, end = collection.Count - 1; front < end; ++front, --end)
            {
                T temp = collection[front];
                collection[front] = collection[end];
                collection[end] = temp;
            }
        }

        /// <summary>
        /// Creates a jagged array an initialized the items to 0.0.
        /// </summary>
        /// <param name="n">Number of rows to create.</param>
        /// <param name="m">Number of items in each row.</param>
        /// <returns>A jagged array of doubles initialized to 0.0.</returns>
        public static double[][] CreateJaggedDoubleArray(int n, int m)
        {
            // Each row is a separate array of m zeros. n = 0 returns an empty outer array, and a
            // negative n or m throws when the array is allocated.
            double[][] result = new double[n][];
            for (int i = 0; i < n; ++i)
            {
                result[i] = new double[m];
            }
            return result;
        }
    }
}
