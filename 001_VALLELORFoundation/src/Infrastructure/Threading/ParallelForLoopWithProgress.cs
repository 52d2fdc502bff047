/*
 * Runs a callback for each integer in [start, stop) across the calculation's threads and gives
 * each item its own progress tracker. Workers share the next unclaimed index and take chunks from
 * it under a lock until the range runs out or the tracker asks for cancellation. When more than
 * one thread runs, each worker uses its own copy of the parameter and disposes it at the end.
 */
using System;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    internal class ParallelForLoopWithProgress<TParameter>
        : ThreadedCalculation where TParameter : class
    {
        private int m_start;
        private int m_stop;
        private TParameter m_parameter;
        private ITrackCalculationProgress m_tracker;
        private BodyCallbackWithProgress<TParameter> m_callback;
        private const int ChunksPerThread = 50;
        private int m_chunkSize;
        private const int MinimumChunkSize = 1;
        private ITrackCalculationProgress[] m_itemProgress;

        private int m_nextChunkStart;

        private object m_lockObj = new object();

        public ParallelForLoopWithProgress(int start, int stop, TParameter parameter,
            ITrackCalculationProgress tracker, BodyCallbackWithProgress<TParameter> callback)
        {
            m_start = start;
            m_stop = stop;
            m_parameter = parameter;
            m_tracker = tracker;
            m_callback = callback;

            m_nextChunkStart = m_start;

            // We need to make sure the chunk size is never below the minimum.
            m_chunkSize = (stop - start)/(NumberOfThreads*ChunksPerThread);
            // With 10000 items and 4 threads, the division gives 10000/(4*50) = 50 items per
            // chunk; with 100 items it gives 0, which is raised to 1.
            if (m_chunkSize < MinimumChunkSize)
            {
                m_chunkSize = MinimumChunkSize;
            }
            int itemCount = stop - start;
            // Indexed by i - start. With a null tracker every entry stays null, and the callback
            // receives null.
            m_itemProgress = new ITrackCalculationProgress[itemCount];

            if (tracker != null)
            {
                AverageSubCalculationProgress progress = new AverageSubCalculationProgress(tracker);

                for (int i = 0; i < m_itemProgress.Length; i++)
                {
                    m_itemProgress[i] = progress.ForSubCalculation(1);    
                }
            }            
        }

        /// <summary>
        /// Runs the loop for a thread.
        /// </summary>
        protected override void ExecuteWorker(int threadNumber)
        {
            TParameter parameter = m_parameter;
            if (NumberOfThreads > 1)
            {
                // When several threads run, every worker, the first included, copies the
                // parameter, so no callback works on the caller's original.
                parameter = CopyForAnotherThread.Copy(parameter);
            }

            try
            {
                bool done = false;
                while (!done && (m_tracker == null || !m_tracker.CancellationPending))
                {
                    int start;
                    int stop;
                    lock (m_lockObj)
                    {
                        start = m_nextChunkStart;
                        stop = start + m_chunkSize;
                        // The chunk that reaches stop is clamped to it, and this worker stops
                        // after running it.
                        if (stop >= m_stop)
                        {
                            stop = m_stop;
                            done = true;
                        }

                        m_nextChunkStart = stop;
                    }

                    // Other workers may already have claimed the rest, which leaves this worker an
                    // empty chunk and ends its loop.
                    if (start < m_stop)
                    {
                        for (int i = start; i < stop; ++i)
                        {
                            if (m_tracker != null && m_tracker.CancellationPending)
                            {
                                // This leaves only the current chunk; the outer loop condition
                                // sees the same cancellation and stops.
                                break;
                            }
                            m_callback(parameter, i, m_itemProgress[i - m_start]);
                        }
                    }
                    else
                    {
                        done = true;
                    }
                }
            }
            finally
            {
                // Only per-thread copies are disposed; the caller's original parameter is left as
                // it was.
                if (!ReferenceEquals(parameter, m_parameter))
                {
                    if (parameter is IDisposable)
                    {
                        ((IDisposable) parameter).Dispose();
                    }
                }
            }
        }
    }
}
