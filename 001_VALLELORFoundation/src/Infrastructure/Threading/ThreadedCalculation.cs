using System;
using System.Threading;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// Represents a class that will execute an algorithm in parallel across
    /// a configurable number of threads.  The ThreadingPolicy at the time
    /// this object is constructed is used to configure the number of threads.
    /// The caller supplies a delegate to invoke by each thread, so if work can be
    /// easily partitioned across threads in a very deterministic fashion, then this
    /// class is a good choice.  The caller can Start threads and WaitUntilDone
    /// to synchronize with the threads.
    /// </summary>
    public abstract class ThreadedCalculation : IDisposable
    {
        /// <summary>Total number of threads to execute on.</summary>
        private int m_numThreads = ThreadingPolicy.NumberOfThreads;

        /// <summary>
        /// True while ExecuteInOneThread runs. In that case Execute leaves the caller's threading
        /// policy as it is when sub-calculations are multithreaded.
        /// </summary>
        private bool m_isSynchronous;

        /// <summary>Sequential unique ID assigned to each thread as it starts.</summary>
        private int m_nextThreadID;

        /// <summary>
        /// Workers are expected to poll this. It is set to false after any worker throws so the
        /// others can stop early. Start does not set it back to true.
        /// </summary>
        private bool m_continueExecution = true;

        /// <summary>Information, if any, set within the Caught exception handler</summary>
        private Exception m_exception;

        /// <summary>Waiter object used to quickly wait for threads to finish.</summary>
        private ManualResetEvent m_waiter;

        /// <summary>Number of threads which have successfully finished.</summary>
        private int m_numCompleted;
        
        /// <summary>
        /// When false, each worker restricts nested calculations to its own thread. When true,
        /// nested work uses the default threading policy.
        /// </summary>
        private bool m_multithreadSubCalculations;
        
        /// <summary>
        /// Initializes a new instance of the ThreadedCalculation class.
        /// </summary>
        protected ThreadedCalculation()
        {
        }

        /// <summary>
        /// The derived class must implement what the worker does.  For example, if you are
        /// computing pixel values row-by-row, the derived class would implement the loop
        /// that spans from MyMinimiumRow+threadNumber to MyMaximumRow with an increment by NumberOfThreads.
        /// A group of ThreadedCalculations can split up a task like [MyMinRow, MyMaxRow) between multiple
        /// threads.
        /// </summary>
        /// <param name="threadNumber">A zero-based number of the thread that was assigned to run this code.</param>
        protected abstract void ExecuteWorker(int threadNumber);

        /// <summary>
        /// The number of threads that will be executed when Start gets called.
        /// </summary>
        public int NumberOfThreads
        {
            get { return m_numThreads; }
        }
        
        /// <summary>Debug checkpoint for aborting worker execution</summary>
        public bool ContinueExecution
        {
            get { return m_continueExecution; }
            set { m_continueExecution = value; }
        }

        public bool MultithreadSubCalculations
        {
            get { return m_multithreadSubCalculations; }
            set
            {
                m_multithreadSubCalculations = value;
            }
        }

        /// <summary>
        /// A shortcut-C#-idiom for setting up a ParallelFor class
        /// with one parameter to pass around and then immediately
        /// calling Run, which runs and waits until complete.
        /// </summary>
        /// <typeparam name="TParameter">
        /// The type that will be passed around to all threads
        /// in the body callback.</typeparam>
        /// <param name="start">The 0-based start value for the iterator i in the body callback.</param>
        /// <param name="stop">
        /// The 0-based exclusive ending value for the iterator i in the body callback,
        /// such that [start,stop).</param>
        /// <param name="parameter">A parameter to pass to all of the threads.</param>
        /// <param name="tracker">accepts progress and cancel requests. Can be null.</param>
        /// <param name="body">Method to call repeatedly within all threads
        /// to perform a parallel calculation.</param>
        public static void For<TParameter>(int start, int stop, TParameter parameter,
            ITrackCalculationProgress tracker, BodyCallback<TParameter> body) where TParameter : class
        {
            // Runs synchronously. It returns only after every index in [start, stop) has been
            // handed out, or it rethrows a worker exception through WaitUntilDone.
            ParallelForLoop<TParameter> parallelLoop =
                new ParallelForLoop<TParameter>(start, stop, parameter, tracker, body);

            // In order to support debugging individual frames in unit tests, run in the current thread when
            // the number of threads is == 1
            if (parallelLoop.NumberOfThreads == 1)
            {
                parallelLoop.ExecuteInOneThread();
            }
            else
            {
                parallelLoop.Start();
            }
            // On the single-thread path this only rethrows a caught exception as a
            // ThreadException.
            parallelLoop.WaitUntilDone();
        }

        /// <summary>
        /// A shortcut-C#-idiom for setting up a ParallelFor class
        /// with two parameters to pass around and then immediately
        /// calling Run, which runs and waits until complete.
        /// </summary>
        /// <typeparam name="TParameter1">
        /// The type of the first parameter that will be passed around to all threads
        /// in the body callback.</typeparam>
        /// <typeparam name="TParameter2">
        /// The type of the second parameter that will be passed around to all threads
        /// in the body callback.</typeparam>
        /// <param name="start">The 0-based start value for the iterator i in the body callback.</param>
        /// <param name="stop">
        /// The 0-based exclusive ending value for the iterator i in the body callback,
        /// such that [start,stop).</param>
        /// <param name="parameter1">The first of two parameters to pass to all of the threads.</param>
        /// <param name="parameter2">The second of two parameters to pass to all of the threads.</param>
        /// <param name="tracker">accepts progress and cancel requests. Can be null.</param>
        /// <param name="body">Method to call repeatedly within all threads
        /// to perform a parallel calculation.</param>
        public static void For<TParameter1, TParameter2>(int start, int stop, TParameter1 parameter1,
            TParameter2 parameter2, ITrackCalculationProgress tracker,
            BodyCallback2<TParameter1, TParameter2> body)
            where TParameter1 : class
            where TParameter2 : class
        {
            // Both parameters are bundled into one class so the single-parameter loop can be
            // reused; the lambda unpacks them for each index.
            TwoParameterHolder<TParameter1, TParameter2> parameters =
                new TwoParameterHolder<TParameter1, TParameter2>(parameter1, parameter2);

            ParallelForLoop<TwoParameterHolder<TParameter1, TParameter2>> parallelLoop =
                new ParallelForLoop<TwoParameterHolder<TParameter1, TParameter2>>(
                    start, stop, parameters, tracker, (p, i) => body(p.Parameter1, p.Parameter2, i));
            if (parallelLoop.NumberOfThreads == 1)
            {
                parallelLoop.ExecuteInOneThread();
            }
            else
            {
                parallelLoop.Start();
            }
            parallelLoop.WaitUntilDone();
        }

        /// <summary>
        /// Same as the plain one-parameter For, except that the body also receives a per-index
        /// progress tracker.
        /// </summary>
        public static void For<TParameter>(int start, int stop, TParameter parameter,
            ITrackCalculationProgress tracker, BodyCallbackWithProgress<TParameter> body) where TParameter : class
        {
            ParallelForLoopWithProgress<TParameter> parallelLoop =
                new ParallelForLoopWithProgress<TParameter>(start, stop, parameter, tracker, body);

            // In order to support debugging individual frames in unit tests, run in the current thread when
            // the number of threads is == 1
            if (parallelLoop.NumberOfThreads == 1)
            {
                parallelLoop.ExecuteInOneThread();
            }
            else
            {
                parallelLoop.Start();
            }
            parallelLoop.WaitUntilDone();
        }

        /// <summary>
        /// Two-parameter form of the progress variant. The parameters are bundled into a holder as
        /// in the overload without progress.
        /// </summary>
        public static void For<TParameter1, TParameter2>(int start, int stop, TParameter1 parameter1, TParameter2 parameter2,
                                                  ITrackCalculationProgress tracker, BodyCallbackWithProgress2<TParameter1, TParameter2> body)
            where TParameter1 : class
            where TParameter2 : class
        {
            TwoParameterHolder<TParameter1, TParameter2> parameters = new TwoParameterHolder<TParameter1, TParameter2>(parameter1, parameter2);

            ParallelForLoopWithProgress<TwoParameterHolder<TParameter1, TParameter2>> parallelLoop =
                new ParallelForLoopWithProgress<TwoParameterHolder<TParameter1, TParameter2>>(
                    start, stop, parameters, tracker,
                    (p, i, callbackTracker) => body(p.Parameter1, p.Parameter2, i, callbackTracker));
            if (parallelLoop.NumberOfThreads == 1)
            {
                parallelLoop.ExecuteInOneThread();
            }
            else
            {
                parallelLoop.Start();
            }
            parallelLoop.WaitUntilDone();
        }

        /// <summary>
        /// Start the threads that perform the configured
        /// number of jobs.  This is an asynchronous operation so
        /// the calling thread will continue running after this call runs.
        /// </summary>
        public void Start()
        {
            // Start is asynchronous. Callers must call WaitUntilDone before reading results.
            m_isSynchronous = false;
            // The event is reused across runs. Reset makes WaitUntilDone block until the last
            // worker of this run signals.
            if (m_waiter == null)
            {
                m_waiter = new ManualResetEvent(false);
            }
            else
            {
                m_waiter.Reset();
            }

            // Completion counting restarts for this run; ThreadComplete compares the count with
            // m_numThreads.
            m_numCompleted = 0;
            m_nextThreadID = 0;

            // For either thread source, each worker gets its own copy of the caller's
            // CalculationContext. The copy is taken on the calling thread before the worker
            // starts.
            if (ThreadingPolicy.ThreadSource == ThreadSource.DotNetThreadPool)
            {
                for (int i = 0; i < m_numThreads; i++)
                {
                    // Get the next available thread from our thread pool.
                    // We will treat the Execute function as our entry point for a new thread.
                    // We pass along a transferable copy of the calculation context as our state object.
                    ThreadPool.QueueUserWorkItem(Execute,
                        CopyForAnotherThread.Copy(CalculationContext.Instance));
                }
            }
            else
            {
                for (int i = 0; i < m_numThreads; ++i)
                {
                    // Each new thread will call the Execute routine.
                    // This will use a copy of the CalculationContext from the main thread for its initial state.
                    CalculationContext taskState = CopyForAnotherThread.Copy(CalculationContext.Instance);
                    new Thread(Execute).Start(taskState);
                }
            }
        }

        /// <summary>
        /// Runs the single worker on the calling thread. m_numThreads is forced to 1 so
        /// ThreadComplete finishes after this one call, and it stays 1 for this instance
        /// afterwards.
        /// </summary>
        public void ExecuteInOneThread()
        {
            m_isSynchronous = true;

            m_numThreads = 1;

            // The current context itself is passed rather than a copy, because Execute assigns it
            // back on the same thread.
            Execute(CalculationContext.Instance);

            // Rethrows any exception caught in Execute as a ThreadException.
            WaitUntilDone();
        }

        /// <summary>
        /// Check if all threads have finished and if so, set the waiter.
        /// Need a separate flag to indicate that we are done because ManualResetEvent
        /// does not provide that capability.
        /// </summary>
        private void ThreadComplete()
        {
            // Only the last thread to finish sees the count equal m_numThreads, so Finish runs
            // once per run, on that thread.
            if (Interlocked.Increment(ref m_numCompleted) == m_numThreads)
            {
                Finish();
                // m_waiter is null until Start has run.
                if (m_waiter != null)
                {
                    m_waiter.Set();
                }
            }
            else if (m_exception != null)
            {
                // If one thread has caught an exception, stop the other threads
                m_continueExecution = false;
            }
        }

        /// <summary>
        /// Performs an arbitrary pre-existing calculation on the current thread after all threads have finished.
        /// This is useful for gathering results running on multiple threads onto a single thread.
        /// </summary>
        protected virtual void Finish()
        {
        }

        /// <summary>
        /// Returns 0, 1, 2, ... in the order threads reach this point, not the order in which they
        /// were queued.
        /// </summary>
        private int GetNextThreadID()
        {
            // All threads use this routine, so use Interlocked to increment it
            // so that we ensure unique IDs.
            return Interlocked.Increment(ref m_nextThreadID) - 1;
        }

        /// <summary>
        /// Derived class must implement ExecuteWorker.  It is called by each thread.
        /// In ExecuteWorker, the derived class must implement what the worker does.
        /// For example, if you are computing pixel values row-by-row,
        /// the derived class would implement the loop that spans from MyMinimiumRow+threadNumber
        /// to MyMaximumRow with an increment by NumberOfThreads.  A group of ThreadedCalculations can split up a task
        /// like [MyMinRow, MyMaxRow) between multiple threads.
        /// </summary>
        /// <param name="state">An object that was passed in from Start.</param>
        private void Execute(object state)
        {
            // The context copy is installed first; the threading policy is saved and changed only
            // after it is in place.
            CalculationContext.Instance = (CalculationContext)state;
            // The policy is saved here and restored in finally, so the thread leaves with the
            // settings it had on entry.
            int numberOfThreads = ThreadingPolicy.NumberOfThreads;
            ThreadSource threadSourceSaved = ThreadingPolicy.ThreadSource;
            if (!MultithreadSubCalculations)
            {
                ThreadingPolicy.ConfigureToUseCurrentThreadOnly();
            }
            else if (!m_isSynchronous)
            {
                // The subcalculations that we call need to also operate multi-threaded, so after making
                // sure that the context is set, ensure that the default threading is established.
                ThreadingPolicy.ResetCurrentToDefault();
            }

            int threadNumber = GetNextThreadID();

            try
            {
                ExecuteWorker(threadNumber);
            }
            catch (Exception e)
            {
                // The exception is kept and rethrown by WaitUntilDone. If several workers throw,
                // the last one stored is the one reported.
                m_exception = e;
                m_continueExecution = false;
            }
            finally
            {
                // Runs even on failure, so the completion count always reaches m_numThreads and
                // the waiter is released.
                ThreadComplete();

                ThreadingPolicy.NumberOfThreads = numberOfThreads;
                ThreadingPolicy.ThreadSource = threadSourceSaved;
            }
        }

        /// <summary>
        /// Blocks until all threads have finished and rethrows, wrapped,
        /// any exception that was caught in a worker.
        /// </summary>
        public void WaitUntilDone()
        {
            // Only wait on the waiter if the ExecuteInOneThread method is not used to run the threads.
            if (m_waiter != null)
            {
                // Blocks until the last worker calls Set in ThreadComplete.
                m_waiter.WaitOne();
            }

            if (m_exception != null)
            {
                // The worker's exception is wrapped, which keeps the original object and its stack
                // trace.
                throw new ThreadException(m_exception);
            }
        }
        
        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by this instance and optionally releases
        /// the managed resources.
        /// </summary>
        /// <param name="disposing">Indicates whether to release managed as well as unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_waiter != null)
                {
                    // Close releases the handle held by the ManualResetEvent.
                    m_waiter.Close();
                }
            }
        }

        /// <summary>
        /// A delegate that can represent any function that 
        /// takes two parameters of any type and which doesn't
        /// return anything.
        /// </summary>
        /// <typeparam name="TParameter1">Type of the first parameter.</typeparam>
        /// <typeparam name="TParameter2">Type of the second parameter.</typeparam>
        /// <param name="parameter1">The first parameter instance, of the most-derived type, passed to the delegate
        /// at runtime.</param>
        /// <param name="parameter2">The second parameter instance, of the most-derived type, passed to the delegate
        /// at runtime.</param>
        /// <param name="i">Iteration i that this body is being called for such that
        /// the parallel-for has at least covered [start,stop).</param>
        public delegate void BodyCallback2<TParameter1, TParameter2>(TParameter1 parameter1, TParameter2 parameter2, int i);

        /// <summary>
        /// A delegate that can represent any function that 
        /// takes two parameters of any type and which doesn't
        /// return anything.
        /// </summary>
        /// <typeparam name="TParameter1">Type of the first parameter.</typeparam>
        /// <typeparam name="TParameter2">Type of the second parameter.</typeparam>
        /// <param name="parameter1">The first parameter instance, of the most-derived type, passed to the delegate
        /// at runtime.</param>
        /// <param name="parameter2">The second parameter instance, of the most-derived type, passed to the delegate
        /// at runtime.</param>
        /// <param name="i">Iteration i that this body is being called for such that
        /// the parallel-for has at least covered [start,stop).</param>
        /// <param name="tracker">The tracker that this calculation can report its progress to.</param>
        public delegate void BodyCallbackWithProgress2<TParameter1, TParameter2>(TParameter1 parameter1, TParameter2 parameter2, int i, ITrackCalculationProgress tracker);

        /// <summary>
        /// A delegate that can represent any function that 
        /// takes one parameter of any type and which doesn't
        /// return anything.
        /// </summary>
        /// <typeparam name="TParameter">Type of the parameter.</typeparam>
        /// <param name="parameter">The parameter instance, of the most-derived type,
        /// passed to the delegate at runtime.</param>
        /// <param name="i">Iteration i that this body is being called for such that
        /// the parallel-for has at least covered [start,stop).</param>
        /// <param name="tracker">The tracker that this calculation can report its progress to.</param>
        public delegate void BodyCallbackWithProgress<TParameter>(TParameter parameter, int i, ITrackCalculationProgress tracker);

        /// <summary>
        /// A delegate that can represent any function that 
        /// takes one parameter of any type and which doesn't
        /// return anything.
        /// </summary>
        /// <typeparam name="TParameter">Type of the parameter.</typeparam>
        /// <param name="parameter">The parameter instance, of the most-derived type,
        /// passed to the delegate at runtime.</param>
        /// <param name="i">Iteration i that this body is being called for such that
        /// the parallel-for has at least covered [start,stop).</param>
        public delegate void BodyCallback<TParameter>(TParameter parameter, int i);
    }
}
