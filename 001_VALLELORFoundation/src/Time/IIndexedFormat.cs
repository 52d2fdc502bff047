namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// A format (such as a time standard) identified by a small, unique index, which
    /// <see cref="FormatConverter{TValue,TFormat}"/> uses to look up its conversions.
    /// </summary>
    public interface IIndexedFormat
    {
        /// <summary>Gets the index of the format.</summary>
        int Index { get; }
    }
}
