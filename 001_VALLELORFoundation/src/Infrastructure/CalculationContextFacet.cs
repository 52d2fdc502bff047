/*
 * Abstract base for objects that report thread safety, clone through a CopyContext and apply
 * themselves to the current context; the copy constructor records the original-to-copy mapping
 * when a context is given.
 */
namespace VALLELOR.Foundation.Infrastructure
{
    public abstract class CalculationContextFacet : IThreadAware, ICloneWithContext
    {
        public abstract bool IsThreadSafe { get; }
        public abstract object Clone(CopyContext context);
        public abstract void UseInCurrentContext();

        protected CalculationContextFacet()
        {
        }

        protected CalculationContextFacet(CalculationContextFacet existingInstance, CopyContext context)
        {
            if (context != null)
            {
                context.AddObjectMapping(existingInstance, this);
            }
        }
    }
}
