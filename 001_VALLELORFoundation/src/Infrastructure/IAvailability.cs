using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// An object that can give valid data only at some dates.
    /// </summary>
    public interface IAvailability
    {
        /// <summary>
        /// Gets whether valid data is available at the date.
        /// </summary>
        /// <param name="date">The date to check.</param>
        bool IsAvailable(JulianDate date);

        /// <summary>
        /// Gets the intervals, within the considered intervals, over which valid data is available.
        /// </summary>
        /// <param name="consideredIntervals">The intervals to consider.</param>
        TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals);
    }
}
