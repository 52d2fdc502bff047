using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// A series of dates, each with a value and its derivatives up to <see cref="Order"/>.
    /// </summary>
    /// <typeparam name="T">The type of the values and derivatives.</typeparam>
    public interface IDateMotionCollection<T>
    {
        /// <summary>Gets the number of entries.</summary>
        int Count { get; }

        /// <summary>Gets the highest order of derivative held.</summary>
        int Order { get; }

        /// <summary>Gets the dates of the entries.</summary>
        IList<JulianDate> Dates { get; }

        /// <summary>Gets the motions that correspond to <see cref="Dates"/>.</summary>
        IList<Motion<T>> Motions { get; }

        /// <summary>Gets the values that correspond to <see cref="Dates"/>.</summary>
        IList<T> Values { get; }

        /// <summary>Gets the values of the given order (0 for the values) for all dates.</summary>
        IList<T> this[int index] { get; }
    }
}
