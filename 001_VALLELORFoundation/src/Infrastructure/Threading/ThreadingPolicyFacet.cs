/*
 * Defines two obsolete facets that carry a thread count and a thread-pool flag and translate them
 * to and from the static ThreadingPolicy settings. GetFromContext reads ThreadingPolicy into a
 * constant facet, and UseInCurrentContext writes a facet's values back. The processor-based
 * subclass fixes its count at construction.
 */
using System;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    [Obsolete("Please use ThreadingPolicy instead.")]
    public abstract class ThreadingPolicyFacet : CalculationContextFacet
    {
        private bool m_useThreadPool = true;

        public bool UseThreadPool
        {
            get { return m_useThreadPool; }
            set { m_useThreadPool = value; }
        }

        public abstract Int32 NumberOfThreads { get; }

        public override bool IsThreadSafe { get { return true; } }

        protected ThreadingPolicyFacet() : base()
        {
        }

        protected ThreadingPolicyFacet(ThreadingPolicyFacet existingInstance, CopyContext context) : base(existingInstance, context)
        {
        }

        private static int s_facetId = VALLELOR.Foundation.Infrastructure.CalculationContext.GetNextFacetId();

        public static ThreadingPolicyFacet GetFromContext()
        {
            // Only ThreadSource.ThreadPool maps to true; any other source reads as false.
            return new ConstantThreadingPolicyFacet(ThreadingPolicy.NumberOfThreads)
            {
                UseThreadPool = ThreadingPolicy.ThreadSource == ThreadSource.ThreadPool
            };
        }

        public override void UseInCurrentContext()
        {
            ThreadingPolicy.NumberOfThreads = NumberOfThreads;
            // False always maps back to Dedicated, so a source other than ThreadPool or Dedicated
            // becomes Dedicated after a read-then-apply round trip.
            ThreadingPolicy.ThreadSource = UseThreadPool ? ThreadSource.ThreadPool : ThreadSource.Dedicated;
        }
    }

    [Obsolete("Please use ThreadingPolicy instead.")]
    public class NumberOfProcessorsThreadingPolicyFacet : ThreadingPolicyFacet
    {
        Int32 m_numberOfProcessors;
        public override Int32 NumberOfThreads
        {
            get { return m_numberOfProcessors; }
        }

        public NumberOfProcessorsThreadingPolicyFacet() : base()
        {
            // The count is read once and stored.
            m_numberOfProcessors = NumberOfProcessors();
        }

        protected NumberOfProcessorsThreadingPolicyFacet(NumberOfProcessorsThreadingPolicyFacet existingInstance, CopyContext context) : base(existingInstance, context)
        {
            if (existingInstance == null)
            {
                throw new ArgumentNullException("existingInstance");
            }

            // Copies keep the stored count instead of querying the processor count again.
            m_numberOfProcessors = existingInstance.m_numberOfProcessors;
        }

        private static Int32 NumberOfProcessors()
        {
            try
            {
                return Environment.ProcessorCount;
            }
            catch(Exception)
            {
                // Any exception from reading the processor count falls back to 2 threads.
                return 2;
            }
        }

        public override object  Clone(CopyContext context)
        {
 	        return new NumberOfProcessorsThreadingPolicyFacet(this, context);
        }
    }
}
