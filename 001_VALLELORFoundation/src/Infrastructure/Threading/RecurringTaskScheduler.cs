using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// Schedules recurring tasks to run at a frequency using a specified number of worker threads.
    /// </summary>
    [CSToJavaExclude("This class is implemented manually in Java to use ScheduledExecutorService.")]
    public class RecurringTaskScheduler : IDisposable
    {
        #region private members

        /// <summary>
        /// One slot per worker, sized once in the constructor. Start fills the slots and Stop
        /// clears them, so they hold null whenever the scheduler is stopped.
        /// </summary>
        private readonly Thread[] m_threads;
        private readonly ManualResetEvent[] m_stopWaitingEvents;
        private readonly List<RecurringTaskStatistics> m_tasks;
        /// <summary>
        /// Volatile so that workers see Stop's write on their next loop check without taking the
        /// lock.
        /// </summary>
        private volatile bool m_active;

        #endregion private members

        public bool IsRunning
        {
            get { return m_active; }
        }


        /// <summary>
        /// Gets the number of worker threads in the scheduler.
        /// </summary>
        /// <value>
        /// The number of worker threads in the scheduler.
        /// </value>
        public int NumberOfThreads
        {
            get { return m_threads.Length; }
        }


        /// <summary>
        /// Gets the number of tasks currently queued remaining to be executed.
        /// </summary>
        public int TaskCount
        {
            get
            {
                lock (m_tasks) { return m_tasks.Count; }
            }
        }


        /// <summary>
        /// Gets an enumerable collection of the tasks currently queued in this scheduler.
        /// </summary>
        public IEnumerable<RecurringTask> Tasks
        {
            get
            {
                lock (m_tasks)
                {
                    // Builds a new list under the lock, so callers enumerate a snapshot and never
                    // the live list.
                    return m_tasks.ConvertAll(delegate(RecurringTaskStatistics task)
                    {
                        return task.Task;
                    });
                }
            }
        }


        /// <summary>
        /// Stopwatch ticks per second. Multiplying a period in seconds by this gives a tick offset.
        /// For example, 2 s at 10,000,000 ticks/s is 20,000,000 ticks.
        /// </summary>
        private static readonly long s_secondsToTicks = Stopwatch.Frequency;
        /// <summary>
        /// Milliseconds per Stopwatch tick. At 10,000,000 ticks/s, 5,000,000 remaining ticks become
        /// 500 ms.
        /// </summary>
        private static readonly double s_ticksToMilliseconds = 1000.0/Stopwatch.Frequency;


        /// <summary>
        /// Initializes a new instance of the <see cref="RecurringTaskScheduler"/> class using the default
        /// number of worker threads.
        /// </summary>
        /// <seealso cref="ThreadingPolicy.NumberOfThreads"/>
        public RecurringTaskScheduler() : this(ThreadingPolicy.NumberOfThreads)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="RecurringTaskScheduler"/> class using the specified
        /// number of worker threads.
        /// </summary>
        /// <param name="numberOfThreads">
        /// The number of worker threads in the scheduler.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfThreads"/> is less than one.
        /// </exception>
        public RecurringTaskScheduler(int numberOfThreads)
        {
            if (numberOfThreads < 1)
            {
                throw new ArgumentOutOfRangeException(
                    "numberOfThreads",
                    CoreLocalization.NumberOfThreadsMustBeGreaterThanZero);
            }

            m_tasks = new List<RecurringTaskStatistics>();
            m_threads = new Thread[numberOfThreads];
            m_stopWaitingEvents = new ManualResetEvent[numberOfThreads];
        }


        /// <summary>
        /// Begins the process of starting the worker threads and scheduling recurring tasks to run.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// The scheduler has already been started.
        /// </exception>
        public void Start()
        {
            if (m_active)
            {
                throw new InvalidOperationException(
                    CoreLocalization.SchedulerAlreadyStarted);
            }
            lock (m_tasks)
            {
                foreach (RecurringTaskStatistics stat in m_tasks)
                {
                    // Every task becomes due at once when the scheduler starts. A claim that a
                    // worker still held when Stop ended it is released.
                    stat.NextStart = Stopwatch.GetTimestamp();
                    stat.IsExecuting = false;
                }
                m_active = true;
                for (int iThread = 0; iThread < m_threads.Length; iThread++)
                {
                    // Events are created anew on each start because Stop closes them and clears
                    // their slots.
                    m_stopWaitingEvents[iThread] = new ManualResetEvent(false);
                    m_threads[iThread] = new Thread(ThreadEntryPoint);
                    m_threads[iThread].IsBackground = true;
                    m_threads[iThread].Start(m_stopWaitingEvents[iThread]);
                }
            }
        }

        /// <summary>
        /// Begins the process of stopping the worker threads.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// The scheduler is not currently running.
        /// </exception>
        public void Stop()
        {
            if (!m_active)
            {
                throw new InvalidOperationException(
                    CoreLocalization.SchedulerIsNotRunning);
            }

            m_active = false;
            // Monitor.PulseAll must be called while holding the lock. m_active is cleared first,
            // so idle workers woken from Monitor.Wait see it and leave their loop.
            lock (m_tasks)
            {
                Monitor.PulseAll(m_tasks);
            }

            for (int iThread = 0; iThread < m_threads.Length; iThread++)
            {
                // Set cuts short a timed wait. Join comes before Close, so a worker never waits on
                // a closed handle. A task that is already running finishes before Join returns.
                m_stopWaitingEvents[iThread].Set();
                m_threads[iThread].Join();
                m_stopWaitingEvents[iThread].Close();
                m_stopWaitingEvents[iThread] = null;
                m_threads[iThread] = null;
            }
        }


        void IDisposable.Dispose()
        {
            // Stop throws when not running, so disposing a stopped scheduler does nothing.
            if (m_active)
            {
                Stop();
            }
        }

        /// <summary>
        /// Adds the specified task to the list of recurring tasks to run.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="task"/> is a null
        /// reference.</exception>
        public void AddTask(Duration period, RecurringTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            RecurringTaskStatistics stat = new RecurringTaskStatistics(task, period);
            lock (m_tasks)
            {
                m_tasks.Add(stat);
                // Pulse wakes one worker that is idle because no task was free. Setting the events
                // makes workers that are sleeping until a later start time rescan the list, since
                // the new task may be due sooner.
                Monitor.Pulse(m_tasks);
                if (m_active)
                {
                    for (int iThread = 0; iThread < m_threads.Length; iThread++)
                    {
                        m_stopWaitingEvents[iThread].Set();
                    }
                }
            }
        }

        /// <summary>
        /// If the specified task has been added to the list of recurring tasks to run, it will be removed
        /// and will no longer be scheduled to run.
        /// </summary>
        /// <param name="task">
        /// The task to remove from the list of tasks to run.
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="task"/> is a null
        /// reference.</exception>
        /// <exception cref="ArgumentException">The specified task does not exist in this scheduler.</exception>
        public RecurringTaskStatistics RemoveTask(RecurringTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            RecurringTaskStatistics ret;
            lock (m_tasks)
            {
                RecurringTaskStatistics index = m_tasks.Find(
                    delegate(RecurringTaskStatistics t) { return t.Task == task; });
                if ((index == null) || !m_tasks.Remove(index))
                {
                    throw new ArgumentException(
                        CoreLocalization.TaskNotInScheduler,
                        "task");
                }
                // Workers sleeping on a task's start time rescan, so none keeps sleeping for a
                // task that is gone.
                if (m_active)
                {
                    for (int iThread = 0; iThread < m_threads.Length; iThread++)
                    {
                        m_stopWaitingEvents[iThread].Set();
                    }
                }
                // The removed entry itself is returned, not a copy.
                ret = index;
            }
            return ret;
        }

        /// <summary>
        /// Returns a deep copy of the <see cref="RecurringTaskStatistics"/> object associated with the
        /// specified task within this scheduler.
        /// </summary>
        /// <param name="task">
        /// The <see cref="RecurringTask"/> who's statistical information should be returned.
        /// </param>
        /// <returns>
        /// A deep copy of the <see cref="RecurringTaskStatistics"/> object associated with the
        /// specified task within this scheduler.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="task"/> is a null
        /// reference.</exception>
        public RecurringTaskStatistics GetTaskData(RecurringTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            RecurringTaskStatistics ret;
            lock (m_tasks)
            {
                RecurringTaskStatistics task_data = m_tasks.Find(
                    delegate(RecurringTaskStatistics item) { return item.Task == task; });
                if (task_data == null)
                {
                    throw new ArgumentException(
                        CoreLocalization.TaskNotInScheduler,
                        "task");
                }
                // The copy is taken under the lock, so its fields are consistent with each other
                // and later runs do not change it.
                ret = new RecurringTaskStatistics(task_data);
            }
            return ret;
        }


        private void ThreadEntryPoint(object state)
        {
            ManualResetEvent stopWaitingEvent = (ManualResetEvent)state;
            long beforeTicks = 0;
            long afterTicks = 0;
            RecurringTaskStatistics next = null;
            while (m_active)
            {
                if (next != null)
                {
                    int waitMilliseconds = (int)((next.NextStart - Stopwatch.GetTimestamp())*
                        s_ticksToMilliseconds);
                    // A signal during the wait means the task list changed. The claim is released
                    // and the worker picks again rather than running a task that may have been
                    // removed or overtaken.
                    if ((waitMilliseconds > 0) && stopWaitingEvent.WaitOne(waitMilliseconds, false))
                    {
                        lock (m_tasks)
                        {
                            next.IsExecuting = false;
                        }
                        next = null;
                        continue;
                    }
                    beforeTicks = Stopwatch.GetTimestamp();
                    try
                    {
                        next.Task();
                    }
                    catch (Exception ex)
                    {
                        // A failing run is still counted and the task stays scheduled.
                        Trace.TraceError(ex.ToString());
                    }
                    afterTicks = Stopwatch.GetTimestamp();
                }
                lock (m_tasks)
                {
                    if (next != null)
                    {
                        next.TimesExecuted++;
                        // The next start advances from the previous scheduled start, not from the
                        // finish time. A run that overruns leaves a zero or negative wait, so the
                        // task runs again at once to catch up.
                        next.NextStart += (long)(next.Period.TotalSeconds*s_secondsToTicks);
                        next.IsExecuting = false;
                        next.TotalTicks += afterTicks - beforeTicks;
                        next.LastFinish = afterTicks;
                        next = null;
                    }

                    // Reset happens under the lock, before the scan. Any Set from AddTask or
                    // RemoveTask after this point comes after the scan and interrupts the coming
                    // wait. A Set before it is already reflected in the list being scanned.
                    stopWaitingEvent.Reset();

                    foreach (RecurringTaskStatistics task in m_tasks)
                    {
                        // IsExecuting is only changed under the lock, so two workers never claim
                        // the same task.
                        if (task.IsExecuting)
                        {
                            continue;
                        }
                        if ((next == null) || (next.NextStart > task.NextStart))
                        {
                            next = task;
                        }
                    }
                    if (next == null)
                    {
                        // No free task is available, so the worker sleeps until AddTask pulses or
                        // Stop pulses all. m_active is checked under the lock, so a pulse from Stop
                        // cannot be missed.
                        if (m_active)
                        {
                            Monitor.Wait(m_tasks);
                        }
                    }
                    else
                    {
                        next.IsExecuting = true;
                    }
                }
            }
        }
    }
}
