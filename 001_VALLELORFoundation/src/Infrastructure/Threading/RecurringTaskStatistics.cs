/*
 * Holds the timing figures for one recurring task, with internally settable properties and a copy
 * constructor that takes a snapshot of another instance.
 */
using System.Diagnostics;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    [CSToJavaExclude("This class is implemented manually in Java to use ScheduledExecutorService.")]
    public class RecurringTaskStatistics
    {
        public RecurringTask Task { get; internal set; }
        public Duration Period { get; internal set; }
        public bool IsExecuting { get; internal set; }
        public long NextStart { get; internal set; }
        public long LastFinish { get; internal set; }
        public long TotalTicks { get; internal set; }
        public long TimesExecuted { get; internal set; }
        public Duration AverageExecutionTime
        {
            get
            {
                // Before any run, the average is zero rather than a division by zero.
                if (TimesExecuted == 0)
                {
                    return Duration.FromSeconds(0.0);
                }

                // TotalTicks is in Stopwatch timestamp units, so dividing by Stopwatch.Frequency
                // gives seconds; for example, 3 runs totalling 6 × Frequency ticks average 2
                // seconds.
                return Duration.FromSeconds(TotalTicks / (Stopwatch.Frequency * (double)TimesExecuted));
            }
        }

        internal RecurringTaskStatistics(RecurringTask task, Duration period)
        {
            IsExecuting = false;
            LastFinish = long.MinValue;
            // NextStart starts at the current Stopwatch timestamp, in the same units as
            // TotalTicks.
            NextStart = Stopwatch.GetTimestamp();
            Task = task;
            Period = period;
            TimesExecuted = 0;
            TotalTicks = 0;
        }

        internal RecurringTaskStatistics(RecurringTaskStatistics other)
        {
            IsExecuting = other.IsExecuting;
            LastFinish = other.LastFinish;
            NextStart = other.NextStart;
            Task = other.Task;
            Period = other.Period;
            TimesExecuted = other.TimesExecuted;
            TotalTicks = other.TotalTicks;
        }
    }
}
