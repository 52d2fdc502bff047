namespace VALLELOR.Foundation
{
    /// <summary>
    /// Receives the progress of a lengthy calculation and tells it whether to stop.
    /// </summary>
    public interface ITrackCalculationProgress
    {
        /// <summary>
        /// Gets whether the calculation should stop as soon as it can.
        /// </summary>
        bool CancellationPending { get; }

        /// <summary>
        /// Reports the progress of the calculation.
        /// </summary>
        /// <param name="percentProgress">The percentage of the calculation that is done, 0 to 100.</param>
        /// <param name="additionalInformation">More about the progress, or null.</param>
        void ReportProgress(int percentProgress, object additionalInformation);
    }
}
