using System;
using System.Threading;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// Encapsulates the desired threading policy for the current thread. If the current
    /// thread does not have a specific policy set, the global default policy is used.
    /// </summary>
    public static class ThreadingPolicy
    {
        private class Properties
        {
            /// <summary>
            /// The number of threads to use in threading operations.
            /// </summary>
            public int NumberOfThreads;

            /// <summary>
            /// The source from which to get the threads.  This is only used if
            /// the <see cref="NumberOfThreads"/> is greater than one.
            /// </summary>
            public ThreadSource TheThreadSource;

            /// <summary>
            /// Create a new (empty) object.
            /// </summary>
            public Properties()
            {
            }

            /// <summary>
            /// Create a copy of an existing object.
            /// </summary>
            /// <param name="existingInstance">The object to copy.</param>
            public Properties(Properties existingInstance)
            {
                NumberOfThreads = existingInstance.NumberOfThreads;
                TheThreadSource = existingInstance.TheThreadSource;
            }
        }

        /// <summary>
        /// Each thread sees its own value of this field, starting as null. That is why
        /// GetProperties fills it lazily rather than through an initializer.
        /// </summary>
        [ThreadStatic]
        private static Properties ts_properties;

        /// <summary>
        /// This field is shared by all threads. Each thread copies it on first access, so later
        /// changes to it never reach threads that already hold a copy.
        /// </summary>
        private static Properties s_default;

        /// <summary>
        /// Gets or sets the number of threads to use.  If number of threads is greater
        /// than one, threads will be used.  The value must be greater than zero.
        /// </summary>
        public static int NumberOfThreads
        {
            get
            {
                return GetProperties().NumberOfThreads;
            }
            set
            {
                if(value <= 0)
                {
                    throw new ArgumentOutOfRangeException(CoreLocalization.NumberOfThreadsMustBeGreaterThanZero);
                }
                // This changes only the current thread's copy. Other threads and the default are
                // unaffected.
                GetProperties().NumberOfThreads = value;
            }
        }

        /// <summary>
        /// Gets or sets the source of threads (either from a thread pool or by
        /// creating a new thread).  This is only used when <see cref="NumberOfThreads"/> 
        /// is greater than one.
        /// </summary>
        public static ThreadSource ThreadSource
        {
            get
            {
                return GetProperties().TheThreadSource;
            }
            set
            {
                GetProperties().TheThreadSource = value;
            }
        }

        /// <summary>
        /// Configures the threading policy to use all logical processors present.
        /// </summary>
        public static void ConfigureToUseAllLogicalProcessors()
        {
            Properties properties = GetProperties();
            // Like every setter here, this changes only the current thread's policy.
            properties.NumberOfThreads = GetNumberOfLogicalProcessors();
        }

        /// <summary>
        /// Configures the threading policy to use only the current thread, thus preventing
        /// internal library calls from using any other threads.
        /// 
        /// This method is useful when external threads are being used, and it is undesirable
        /// to allow internal library calls to also try and use additional threads.
        /// </summary>
        public static void ConfigureToUseCurrentThreadOnly()
        {
            Properties properties = GetProperties();
            properties.NumberOfThreads = 1;
        }

        /// <summary>
        /// Sets the current threading policy to be the default, so that any threads not
        /// configured to a specific policy use the current threads policy.
        /// </summary>
        public static void UseCurrentAsDefault()
        {
            // The default is a copy, so later changes on this thread do not alter it. Threads that
            // already have properties keep their own values.
            s_default = new Properties(GetProperties());
        }

        /// <summary>
        /// Resets the current threads policy to the default.
        /// </summary>
        public static void ResetCurrentToDefault()
        {
            // The next access on this thread copies the default again.
            ts_properties = null;
        }

        /// <summary>
        /// Gets the thread static property for the current thread.  If none exists, first check 
        /// to see if a default has been set.  If none exists, create one based on the logical 
        /// processor count.
        /// </summary>
        /// <returns>The properties for the current thread.</returns>
        private static Properties GetProperties()
        {
            Properties properties = ts_properties;

            if (properties == null)
            {
                if (s_default == null)
                {
                    s_default = new Properties();
                    s_default.NumberOfThreads = GetNumberOfLogicalProcessors();
                    s_default.TheThreadSource = ThreadSource.ThreadPool;
                }

                // The thread gets a copy rather than the shared instance, so per-thread setters
                // never change the default.
                properties = new Properties(s_default);
                ts_properties = properties;
            }

            return properties;
        }         

        private static int GetNumberOfLogicalProcessors()
        {
            try
            {
                return Environment.ProcessorCount;
            }
            catch (Exception)
            {
                // Not available. Most likely due to security constraints.

                // Default to 2, to ensure threading is always available.
                return 2;
            }
        }
    }
}
