using System;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// Holds the two parameters of a two-parameter parallel loop, so they travel as one. A copy for
    /// another thread copies each parameter that is not thread safe.
    /// </summary>
    internal sealed class TwoParameterHolder<TParameter1, TParameter2> : IThreadAware, ICloneWithContext, IDisposable
        where TParameter1 : class
        where TParameter2 : class
    {
        private readonly TwoParameterHolder<TParameter1, TParameter2> m_original;

        public TwoParameterHolder(TParameter1 parameter1, TParameter2 parameter2)
        {
            Parameter1 = parameter1;
            Parameter2 = parameter2;
        }

        private TwoParameterHolder(TwoParameterHolder<TParameter1, TParameter2> existingInstance, CopyContext context)
        {
            context.AddObjectMapping(existingInstance, this);
            m_original = existingInstance;
            Parameter1 = context.UpdateReference(existingInstance.Parameter1);
            Parameter2 = context.UpdateReference(existingInstance.Parameter2);
        }

        /// <summary>The first parameter.</summary>
        public TParameter1 Parameter1 { get; private set; }

        /// <summary>The second parameter.</summary>
        public TParameter2 Parameter2 { get; private set; }

        /// <summary>
        /// Gets whether both parameters may be shared between threads.
        /// </summary>
        public bool IsThreadSafe
        {
            get { return IsSafe(Parameter1) && IsSafe(Parameter2); }
        }

        public object Clone(CopyContext context)
        {
            return new TwoParameterHolder<TParameter1, TParameter2>(this, context);
        }

        /// <summary>
        /// Disposes the parameters this copy made for its thread; shared ones are left alone.
        /// </summary>
        public void Dispose()
        {
            if (m_original == null)
            {
                return;
            }
            DisposeCopy(Parameter1, m_original.Parameter1);
            DisposeCopy(Parameter2, m_original.Parameter2);
        }

        private static bool IsSafe(object parameter)
        {
            IThreadAware threadAware = parameter as IThreadAware;
            return threadAware == null || threadAware.IsThreadSafe;
        }

        private static void DisposeCopy(object copy, object original)
        {
            IDisposable disposable = copy as IDisposable;
            if (disposable != null && !ReferenceEquals(copy, original))
            {
                disposable.Dispose();
            }
        }
    }
}
