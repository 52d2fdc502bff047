using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// Provides a thread that can be used to post tasks (via delegates or messages).
    /// </summary>
    public class MessageQueue : IDisposable
    {
        private readonly object m_lockObject;
        private readonly object m_startLockObj;
        /// <summary>
        /// The queue counts as stopped until a Start method clears this flag, and the worker sets
        /// it back when a finish item runs. Send and TerminateAndWait throw while it is true. Post
        /// does not check it, so items posted before a start wait in the queue and run once a
        /// worker starts.
        /// </summary>
        private volatile bool m_done = true;

        private int m_maximumQueueLength = int.MaxValue;
        private Queue<QueueArgs> m_Queue;

        abstract class QueueArgs
        {
            /// <summary>
            /// Only Send and TerminateAndWait create this handle, and they do so before enqueueing,
            /// so Signal after Run always finds it for callers that wait. Posted items leave it
            /// null.
            /// </summary>
            public ManualResetEvent m_waitHandle; 

            /// <summary>
            /// Set when Run throws, so Wait hands the failure to the waiting caller.
            /// </summary>
            public ExceptionDispatchInfo m_exception;

            abstract public void Run();

            public void Signal()
            {
                if (m_waitHandle != null)
                    m_waitHandle.Set();
            }

            /// <summary>
            /// Valid only after CreateWaitHandle.
            /// </summary>
            public void Wait()
            {
                m_waitHandle.WaitOne();
                if (m_exception != null)
                    m_exception.Throw();
            }

            public void CreateWaitHandle()
            {
                m_waitHandle = new ManualResetEvent(false);
            }
        }

        class DelegateArgs : QueueArgs
        {
            private Delegate m_delegate;
            private object[] m_args;

            /// <summary>
            /// Post and Send pass one state object, which C# wraps into a one-element array. The
            /// callback therefore always receives exactly one argument, even when it is null.
            /// </summary>
            public DelegateArgs(Delegate del, params object[] args)
            {
                m_delegate = del;
                m_args = args;
            }

            public override void Run()
            {
                m_delegate.DynamicInvoke(m_args);
            }
        }

        class MessageArgs : QueueArgs
        {
            private object m_message;
            private MessageQueue m_parent;

            public MessageArgs(object message, MessageQueue parent)
            {
                m_message = message;
                m_parent = parent;
            }
            
            public override void Run()
            {
                // The event is copied to a local so that an unsubscribe on another thread between
                // the null check and the call cannot leave a null delegate. A message with no
                // subscribers is consumed without effect.
                EventHandler<MessageEventArgs> del = m_parent.MessageReceived;
                if (del != null)
                    del(m_parent, new MessageEventArgs(m_message));
            }
        }

        class FinishArgs : QueueArgs
        {
            private MessageQueue m_parent;

            public FinishArgs(MessageQueue parent)
            {
                m_parent = parent;
            }

            /// <summary>
            /// Setting the flag ends both loops in Execute. Items behind this one in the same
            /// drained batch are not run but go back to the front of the shared queue. Items
            /// enqueued afterwards stay in the shared queue for a later start.
            /// </summary>
            public override void Run()
            {
                m_parent.m_done = true;
            }
        }

        /// <summary>
        /// Occurs when a message is received from this MessageQueue.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageReceived;

        /// <summary>
        /// Occurs when the queue is started. It is important to subscribe to this event 
        /// if you intend to start the queue using the ThreadPool, because you cannot guarantee when the queue
        /// will be started.
        /// </summary>
        public event EventHandler<EventArgs> MessageQueueStarted;

        /// <summary>
        /// Occurs when the queue is stopped.
        /// </summary>
        public event EventHandler<EventArgs> MessageQueueStopped;

        /// <summary>
        /// Gets or sets the maximum length the <see cref="MessageQueue"/> will allow before blocking 
        /// when posting queue items with the <see cref="Post(SendOrPostCallback, object)"/> 
        /// method. This call is required to ensure the queue does not grow in length without bound.
        /// The <see cref="int.MaxValue"/> is a valid value for this property indicating that the length 
        /// is only bound by the size of an int.
        /// </summary>
        /// <value>The maximum length the <see cref="MessageQueue"/> will allow.  The default is <see cref="int.MaxValue"/>.</value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// The value specified is less than or equal to zero.
        /// </exception>
        public int MaximumQueueLength
        {
            get { return m_maximumQueueLength; }
            set
            {
                if(value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", CoreLocalization.MaximumQueueLengthMustBePositive);
                }

                m_maximumQueueLength = value;
            }
        }

        /// <summary>
        /// Initializes a new <see cref="MessageQueue"/> instance.
        /// </summary>
        public MessageQueue()
        {
            m_lockObject = new object();
            m_startLockObj = new object();
            m_Queue = new Queue<QueueArgs>();
        }

        /// <summary>
        /// Starts the message queue in a new .NET <see href="http://msdn.microsoft.com/en-us/library/system.threading.threadpool(VS.85).aspx">thread pool</see> thread.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// The <see cref="MessageQueue"/> is currently running.
        /// </exception>
        public void StartInThreadPoolThread()
        {
            if(!m_done)
            {
                throw new InvalidOperationException(CoreLocalization.MessageQueueAlreadyStarted);
            }
            // The flag is cleared before the worker exists, so a second start fails at once and
            // Send works as soon as this call returns.
            m_done = false;
            // The lock is taken before the worker is queued and is released only inside
            // Monitor.Wait. Execute must take the same lock to pulse, so the pulse cannot be lost.
            // This call returns only after the MessageQueueStarted handlers have run on the
            // worker.
            lock (m_startLockObj)
            {
                // The worker installs this copy as its own CalculationContext.Instance rather than
                // sharing the caller's.
                System.Threading.ThreadPool.QueueUserWorkItem(Execute, (CalculationContext)CopyForAnotherThread.Copy(CalculationContext.Instance));
                Monitor.Wait(m_startLockObj);
            }
        }

        /// <summary>
        /// Starts the message queue in a new thread.  The new thread is named "MessageQueue thread".
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// The <see cref="MessageQueue"/> is currently running.
        /// </exception>
        public void StartInNewThread()
        {
            StartInNewThread("MessageQueue thread");
        }

        /// <summary>
        /// Starts the message queue in a new thread.
        /// </summary>
        /// <param name="name">Gives the new thread a name that is visible in a debugger.</param>
        /// <exception cref="InvalidOperationException">
        /// The <see cref="MessageQueue"/> is currently running.
        /// </exception>
        public void StartInNewThread(string name)
        {
            if(!m_done)
            {
                throw new InvalidOperationException(CoreLocalization.MessageQueueAlreadyStarted);
            }
            m_done = false;
            // Same start handshake as StartInThreadPoolThread.
            lock (m_startLockObj)
            {
                Thread thread = new Thread(Execute);
                thread.Name = name;
                thread.Start((CalculationContext)CopyForAnotherThread.Copy(CalculationContext.Instance));
                Monitor.Wait(m_startLockObj);
            }
        }

        /// <summary>
        /// Starts the message queue using the system configured thread creation policy.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// The <see cref="MessageQueue"/> is currently running.
        /// </exception>
        public void StartInAnotherThread()
        {
            if (ThreadingPolicy.ThreadSource == ThreadSource.ThreadPool)
                StartInThreadPoolThread();
            else
                StartInNewThread();
        }

        /// <summary>
        /// Starts the message queue in the same thread as the caller.
        /// </summary>
        /// <remarks>
        /// All commands are run in the order in which they are received.
        /// </remarks>
        /// <exception cref="InvalidOperationException">
        /// The <see cref="MessageQueue"/> is currently running.
        /// </exception>
        public void Start()
        {
            if(!m_done)
            {
                throw new InvalidOperationException(CoreLocalization.MessageQueueAlreadyStarted);
            }
            m_done = false;
            // The loop runs on the caller's thread with the caller's context, so this call does
            // not return until a finish item runs. That item must come from another thread or from
            // an item this queue is running.
            Execute(CalculationContext.Instance);
        }
            
        /// <summary>
        /// Executes a delegate in the MessageQueue's thread; blocks until completion.
        /// </summary>
        /// <param name="callbackMethod">The delegate to execute.</param>
        /// <param name="state">The argument to send to the delegate.</param>
        /// <exception cref="InvalidOperationException">
        /// The <see cref="MessageQueue"/> is not currently running.
        /// </exception>
        public void Send(SendOrPostCallback callbackMethod, object state)
        {
            if (m_done)
                throw new InvalidOperationException(CoreLocalization.MessageQueueNotRunning);
            DelegateArgs args = new DelegateArgs(callbackMethod, state);
            args.CreateWaitHandle();
            lock (m_lockObject)
            {
                // A sender waits while the queue holds more than MaximumQueueLength items. The
                // worker's PulseAll after each drain wakes it to check again.
                while (m_Queue.Count > MaximumQueueLength)
                    Monitor.Wait(m_lockObject);
                m_Queue.Enqueue(args);
                Monitor.Pulse(m_lockObject);
            }
            // Returns only after the worker has run this item and signalled it.
            args.Wait();
        }

        /// <summary>
        /// Posts a delegate to be executed in the MessageQueue's thread; asynchronous.
        /// </summary>
        /// <param name="callbackMethod">The delegate to execute.</param>
        /// <param name="state">The argument to send to the delegate.</param>
        public void Post(SendOrPostCallback callbackMethod, object state)
        {
            DelegateArgs args = new DelegateArgs(callbackMethod, state);
            lock (m_lockObject)
            {
                while (m_Queue.Count > MaximumQueueLength)
                    Monitor.Wait(m_lockObject);
                m_Queue.Enqueue(args);
                Monitor.Pulse(m_lockObject);
            }
        }

        /// <summary>
        /// Sends a message to this MessageQueue.
        /// </summary>
        /// <param name="message">The message to send.</param>
        /// <exception cref="InvalidOperationException">
        /// The <see cref="MessageQueue"/> is not currently running.
        /// </exception>
        public void Send(object message)
        {
            if(m_done)
            {
                throw new InvalidOperationException(CoreLocalization.MessageQueueNotRunning);
            }
            MessageArgs args = new MessageArgs(message, this);
            args.CreateWaitHandle();
            lock (m_lockObject)
            {
                while (m_Queue.Count > MaximumQueueLength)
                    Monitor.Wait(m_lockObject);
                m_Queue.Enqueue(args);
                Monitor.Pulse(m_lockObject);
            }
            args.Wait();
        }

        /// <summary>
        /// Posts an item to this MessageQueue.
        /// </summary>
        /// <param name="message">The item to send.</param>
        public void Post(object message)
        {

            MessageArgs args = new MessageArgs(message, this);

            lock (m_lockObject)
            {
                if (m_Queue.Count > MaximumQueueLength)
                {
                    Monitor.Wait(m_lockObject);

                    // compound constraint.  We don't want to wake this thread until we can
                    // asychronously post the message to the queue.
                    while (m_Queue.Count > MaximumQueueLength)
                    {
                        Monitor.PulseAll(m_lockObject);
                        Monitor.Wait(m_lockObject);
                    }
                }

                m_Queue.Enqueue(args);
                Monitor.Pulse(m_lockObject);
            }
        }

        /// <summary>
        /// Terminates execution of this MessageQueue.
        /// </summary>
        /// <remarks>
        /// It takes a while for the message queue to actually terminate, and hence has no guarrantee 
        /// that it will do so in any particular time. If you need to ensure a message queue has terminated,
        /// use <see cref="TerminateAndWait"/>
        /// </remarks>
        public void Terminate()
        {
            lock (m_lockObject)
            {
                // The finish item goes to the tail, so everything queued before it runs first.
                m_Queue.Enqueue(new FinishArgs(this));
                Monitor.Pulse(m_lockObject);
            }
        }

        /// <summary>
        /// Terminates execution of this MessageQueue, and waits for completion.
        /// </summary>
        public void TerminateAndWait()
        {
            // With no running worker the finish item would never be signalled and the wait below
            // would not return.
            if (m_done)
            {
                throw new InvalidOperationException(CoreLocalization.MessageQueueNotRunning);
            }
            FinishArgs args = new FinishArgs(this);
            args.CreateWaitHandle();
            lock (m_lockObject)
            {
                m_Queue.Enqueue(args);
                Monitor.Pulse(m_lockObject);
            }
            // Returns once the worker has set m_done. MessageQueueStopped handlers may still be
            // running on the worker at that point.
            args.Wait();
        }

        #region IDisposable Members

        /// <summary>
        /// Terminates the message queue thread.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Terminates the message queue thread (if applicable).
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose enqueues the finish item; with disposing false nothing
            // happens.
            if (disposing)
            {
                lock (m_lockObject)
                {
                    m_Queue.Enqueue(new FinishArgs(this));
                    Monitor.Pulse(m_lockObject);
                }
            }
        }

        /// <summary>
        /// Main MessageQueue thread.
        /// </summary>
        private void Execute(object calculationContext)
        {
            // Items are moved here under the lock and run outside it, so posters and senders are
            // not held up while an item runs.
            Queue<QueueArgs> localQueue = new Queue<QueueArgs>();

            // On a new thread this installs the copied context; from Start it reassigns the
            // caller's own instance.
            CalculationContext.Instance = (CalculationContext)calculationContext;

            lock (m_startLockObj)
            {
                EventHandler<EventArgs> del = MessageQueueStarted;
                if (del != null)
                {
                    del(this, new EventArgs());
                }
                Monitor.Pulse(m_startLockObj);
            }
            while (!m_done)
            {
                lock (m_lockObject)
                {
                    if (m_Queue.Count > 0)
                    {
                        while (m_Queue.Count > 0)
                        {
                            localQueue.Enqueue(m_Queue.Dequeue());
                        }
                    }
                    else
                    {
                        Monitor.Wait(m_lockObject);
                        while (m_Queue.Count > 0)
                        {
                            localQueue.Enqueue(m_Queue.Dequeue());
                        }
                    }

                    // some threads might be waiting for messages to complete and complicated 
                    // dependencies were THIS execute thread does not become free (done) until
                    // another queue that was waiting for one of the messages in our queue, so
                    // we should just wake all threads up at this point to make sure they have
                    // a chance to do some work (e.g., sync happens on this program).
                    Monitor.PulseAll(m_lockObject);
                }
                // m_done is checked per item so the batch stops as soon as a finish item has run.
                while (!m_done && localQueue.Count > 0)
                {
                    QueueArgs args = localQueue.Dequeue();
                    // A throwing item must not end the worker. The failure goes to a waiting
                    // sender through Wait.
                    try
                    {
                        args.Run();
                    }
                    catch (Exception e)
                    {
                        args.m_exception = ExceptionDispatchInfo.Capture(e);
                    }
                    // Signal follows Run, so a sender resumes only after its item has completed.
                    args.Signal();
                }
                // Items left behind a finish item keep their order ahead of the shared queue.
                if (localQueue.Count > 0)
                {
                    lock (m_lockObject)
                    {
                        foreach (QueueArgs rest in m_Queue)
                            localQueue.Enqueue(rest);
                        m_Queue = localQueue;
                        localQueue = new Queue<QueueArgs>();
                    }
                }
            }

            // This is raised on the worker thread after m_done is true again, so a handler can
            // start the queue again.
            EventHandler<EventArgs> handler= MessageQueueStopped;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
    }
}
