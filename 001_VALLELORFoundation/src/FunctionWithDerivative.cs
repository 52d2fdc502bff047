using System;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// Base class for functions that evaluate a dependent variable from an independent variable,
    /// where the derivatives of the dependent variable have their own type.
    /// </summary>
    /// <typeparam name="TIndependent">The type of the independent variable of the function.</typeparam>
    /// <typeparam name="TDependent">The type of the dependent variable of the function.</typeparam>
    /// <typeparam name="TDependentDerivative">The type of the derivatives of the dependent variable.</typeparam>
    public abstract class Function<TIndependent, TDependent, TDependentDerivative> : IThreadAware,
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
        protected Function(Function<TIndependent, TDependent, TDependentDerivative> existingInstance, CopyContext context)
        {
            // A null context is tolerated here. The copy is then made without recording a mapping.
            if (context != null)
            {
                context.AddObjectMapping(existingInstance, this);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// When overridden in a derived class, returns a Boolean flag indicating whether or not evaluating the Function is a thread-safe operation.
        /// </summary>
        public abstract bool IsThreadSafe { get; }

        /// <summary>
        /// Evaluates the function at the specified value of the independent variable.
        /// </summary>
        /// <returns>The value of the function.</returns>
        /// <param name="x">The value of the independent variable.</param>
        public abstract TDependent Evaluate(TIndependent x);

        /// <summary>
        /// Evaluates the function and its derivatives up to the specified order.
        /// </summary>
        /// <returns>The value of the function and its derivatives.</returns>
        /// <param name="x">The value of the independent variable.</param>
        /// <param name="order">The order of derivative of the function value.</param>
        public abstract Motion<TDependent, TDependentDerivative> Evaluate(TIndependent x, int order);

        /// <summary>
        /// Creates a duplicate copy of this instance.
        /// </summary>
        /// <param name="context">Contains information about data structures that have already been cloned</param>
        /// <returns>An independent replica of this instance.</returns>
        public abstract object Clone(CopyContext context);

        /// <summary>
        /// Suggests the next sample in a series.
        /// </summary>
        /// <param name="x">The next value of the independent variable.</param>
        /// <returns>The given value or a modified version.</returns>
        public virtual TIndependent GetNextSampleSuggestion(TIndependent x)
        {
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
            // Same dispose pattern as the single-derivative Function base.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
