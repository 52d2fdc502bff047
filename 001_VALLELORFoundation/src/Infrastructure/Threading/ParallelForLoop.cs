/*
 * Runs a callback over every index of a range on several threads, handing out fixed-size chunks of
 * indices from a shared cursor under a lock. Each worker claims a chunk, runs the callback for
 * each index in it, then adds the chunk's size to a shared total for progress. Workers stop when
 * the range is used up, when execution should stop, or when the tracker asks to cancel. With more
 * than one thread, each worker uses and later disposes its own copy of the parameter.
 */
using System;
using System.Threading;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// Runs a callback for each index of [start, stop) on the threads of the threading policy.
    /// Threads claim chunks of indices in turn; each works on its own copy of the parameter.
    /// </summary>
    internal class ParallelForLoop<TParameter> : ThreadedCalculation where TParameter : class
    {
        private const int ChunksPerThread = 50;
        private const int MinimumChunkSize = 1;

        private readonly int m_start;
        private readonly int m_stop;
        private readonly TParameter m_parameter;
        private readonly ITrackCalculationProgress m_tracker;
        private readonly BodyCallback<TParameter> m_callback;
        private readonly int m_chunkSize;
        private readonly object m_lockObj = new object();
        private int m_nextChunkStart;
        private int m_completed;
        private int m_lastReported = -1;

        public ParallelForLoop(int start, int stop, TParameter parameter,
            ITrackCalculationProgress tracker, BodyCallback<TParameter> callback)
        {
            m_start = start;
            m_stop = stop;
            m_parameter = parameter;
            m_tracker = tracker;
            m_callback = callback;
            m_nextChunkStart = start;
            // Aims for about fifty chunks per thread: 1000 indices on 4 threads gives 1000 / 200 =
            // 5 per chunk, while 10 indices gives 0, raised to 1.
            m_chunkSize = Math.Max(MinimumChunkSize, (stop - start) / (NumberOfThreads * ChunksPerThread));
        }

        protected override void ExecuteWorker(int threadNumber)
        {
            // A single thread can use the caller's parameter because nothing else touches it.
            TParameter parameter = NumberOfThreads > 1 ? CopyForAnotherThread.Copy(m_parameter) : m_parameter;
            try
            {
                while (ContinueExecution && (m_tracker == null || !m_tracker.CancellationPending))
                {
                    int start;
                    int stop;
                    lock (m_lockObj)
                    {
                        start = m_nextChunkStart;
                        // Once the cursor reaches the end, every later claim gets start equal to
                        // the end, so each worker breaks out of the loop.
                        stop = Math.Min(start + m_chunkSize, m_stop);
                        m_nextChunkStart = stop;
                    }
                    if (start >= m_stop)
                    {
                        break;
                    }
                    for (int i = start; i < stop; ++i)
                    {
                        m_callback(parameter, i);
                    }
                    ReportProgress(stop - start);
                }
            }
            finally
            {
                IDisposable disposable = parameter as IDisposable;
                // Only a per-thread copy is disposed; the caller's parameter stays with the
                // caller.
                if (disposable != null && !ReferenceEquals(parameter, m_parameter))
                {
                    disposable.Dispose();
                }
            }
        }

        private void ReportProgress(int itemsDone)
        {
            if (m_tracker == null)
            {
                return;
            }
            int total = m_stop - m_start;
            int completed = Interlocked.Add(ref m_completed, itemsDone);
            // The product is taken in long so 100 times a large count cannot overflow: 37 of 200
            // gives 18.
            int percent = total <= 0 ? 100 : (int)(100L * completed / total);
            // A thread may add its items first but reach this lock after a thread holding a higher
            // total, so the lower percent is dropped here.
            lock (m_lockObj)
            {
                // Reports go out in increasing order, once per percentage.
                if (percent <= m_lastReported)
                {
                    return;
                }
                m_lastReported = percent;
                m_tracker.ReportProgress(percent, null);
            }
        }
    }
}
