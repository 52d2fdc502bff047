namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Merges the data of two overlapping intervals into the data of their intersection.
    /// </summary>
    /// <typeparam name="T">The type of the data of the intervals.</typeparam>
    /// <param name="leftData">The data of the first interval.</param>
    /// <param name="rightData">The data of the second interval.</param>
    /// <returns>The merged data.</returns>
    public delegate T MergeTimeIntervalDataCallback<T>(T leftData, T rightData);
}
