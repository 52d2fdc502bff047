using System;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Flags describing which ends of a time interval are included and whether it is empty.
    /// </summary>
    [Flags]
    internal enum TimeIntervalCharacteristics
    {
        /// <summary>Both ends are included.</summary>
        Closed = 0,

        /// <summary>The start is not included.</summary>
        StartExcluded = 1,

        /// <summary>The stop is not included.</summary>
        StopExcluded = 2,

        /// <summary>The interval holds no date.</summary>
        Empty = 4,
    }
}
