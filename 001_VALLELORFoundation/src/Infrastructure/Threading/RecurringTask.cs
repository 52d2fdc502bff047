namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// A task that a <see cref="RecurringTaskScheduler"/> runs once per period.
    /// </summary>
    public delegate void RecurringTask();
}
