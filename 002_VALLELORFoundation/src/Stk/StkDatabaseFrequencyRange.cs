namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// A frequency range used by a satellite, as read from the frequency file of a satellite database.
    /// </summary>
    public class StkDatabaseFrequencyRange
    {
        /// <summary>
        /// Gets or sets the low end of the range, as given in the database file.
        /// </summary>
        public double LowFrequency { get; set; }

        /// <summary>
        /// Gets or sets the high end of the range, as given in the database file.
        /// </summary>
        public double HighFrequency { get; set; }
    }
}
