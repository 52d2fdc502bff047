using System;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// Base class for functions that evaluate a dependent variable from an independent variable.  For example, a function could evaluate the position of a spacecraft from time, f(t) = p(t).
    /// </summary>
    /// <typeparam name="TIndependent">The type of the independent variable of the function.</typeparam>
    /// <typeparam name="TDependent">The type of the dependent variable of the function.</typeparam>
    public abstract class Function<TIndependent, TDependent> : IThreadAware,
        ICloneWithContext, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Creates a new Function instance.
        /// </summary>
        protected Function()
        {
        }

        /// <summary>
        /// Creates a Function instance that is a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The Function instance to be copied.</param>
        /// <param name="context">Contains information about data structures that have already been cloned</param>
        protected Function(Function<TIndependent, TDependent> existingInstance, CopyContext context)
        {
            // Both arguments are needed to record the mapping from the original to this copy.
            if (existingInstance == null)
            {
                throw new ArgumentNullException("existingInstance");
            }
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            // The mapping is added in the base constructor, before any derived constructor body
            // runs. Later lookups of the original through the context during this copy therefore
            // find this instance.
            context.AddObjectMapping(existingInstance, this);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// When overridden in a derived class, returns a Boolean flag indicating whether or not evaluating the Function is a thread-safe operation.
        /// </summary>
        public abstract bool IsThreadSafe {get; }

        /// <summary>
        /// Evaluates the function at the specified time. 
        /// </summary>
        /// <returns>The value of the function at the given time.</returns>
        /// <param name="x">The value of the independent variable.</param>
        public abstract TDependent Evaluate(TIndependent x);

        /// <summary>
        /// Evaluates the specified order of derivative of the function at the specified 
        /// time. 
        /// </summary>
        /// <returns>The value of the function at the given time.</returns>
        /// <param name="x">The value of the independent variable.</param>
        /// <param name="order">The order of derivative of the function value (0 to 2)</param>
        public abstract Motion<TDependent> Evaluate(TIndependent x, int order);

        /// <summary>
        /// Creates a duplicate copy of this instance.
        /// </summary>
        /// <param name="context">Contains information about data structures that have already been cloned</param>
        /// <returns>An independent replica of this instance.</returns>
        public abstract object Clone(CopyContext context);
        
        /// <summary>
        /// Suggests the next sample in a series that can be used by Track as the endpoints of a
        /// sample interval will be objects that did not come from hitting this suggestion.  For
        /// example if you are sampling every hundred seconds and the end of the coverage of a
        /// reference frame is at 50 seconds, samples would be taken only at begin, begin+100, and
        /// end.  By using this method you would sample at begin, begin+100, end and then at
        /// end+50.
        /// </summary>
        /// <param name="x">The next time we actually hit can be used to generate a new time
        /// appropriate for this particular function.</param>
        /// <returns>The time hit or a modified version.</returns>
        public virtual TIndependent GetNextSampleSuggestion(TIndependent x)
        {
            // By default the given value is kept unchanged. Overrides may move it to a boundary
            // that a regular step would miss.
            return x;
        }

        /// <summary>
        /// Releases unmanaged and optionally managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged
        ///   resources; <c>false</c> to release only unmanaged resources.</param>
        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Standard dispose pattern: managed cleanup runs once here, and finalization is
            // suppressed so a derived finalizer does not repeat it.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
