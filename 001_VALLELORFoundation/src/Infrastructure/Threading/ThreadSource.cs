namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// Where threaded calculations get their threads from (see <see cref="ThreadingPolicy.ThreadSource"/>).
    /// </summary>
    public enum ThreadSource
    {
        /// <summary>Threads started by the calculation for its workers; message queues run on pool threads.</summary>
        ThreadPool,

        /// <summary>A new, dedicated thread for each worker and each message queue.</summary>
        Dedicated,

        /// <summary>Work items queued on the .NET thread pool.</summary>
        DotNetThreadPool
    }
}
