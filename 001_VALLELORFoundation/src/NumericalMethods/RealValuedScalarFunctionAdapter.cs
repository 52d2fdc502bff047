using System;

using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Adapts a RealValuedScalarFunction to be a <see cref="Function{T,T2}"/> whose value type is double.
    /// </summary>
    /// <typeparam name="T">The argument type of the function to adapt.  For an instance "function", this.Evaluate(x) is the same as function.Invoke(x).</typeparam>
    public class RealValuedScalarFunctionAdapter<T> : Function<T, double>
    {
        #region Properties

        /// <summary>
        /// Can be replaced through Function at any time, and each evaluation invokes whichever
        /// function is current.
        /// </summary>
        private RealValuedScalarFunction<T> m_function;
        /// <summary>
        /// Gets or sets the function that this adapter wraps.  Evaluating this adapter with "x", returns the value
        /// of function.Invoke(x).
        /// </summary>
        public RealValuedScalarFunction<T> Function
        {
            get { return m_function; }
            set { m_function = value; }
        }

        /// <summary>
        /// Gets that this instance is in fact thread safe assuming that the underlying function is also thread safe
        /// (this is a fair assumption since the underlying function was inherently multithreaded to begin with).
        /// </summary>
        public override bool IsThreadSafe
        {
            // Reports true without consulting the wrapped function.
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Constructs an instance of this class given a function that can be adapted.
        /// </summary>
        /// <param name="function">The function that will be wrapped in an adapter returned by this instance.</param>
        public RealValuedScalarFunctionAdapter(RealValuedScalarFunction<T> function)
        {
            // Not checked for null, so a null function fails at the first evaluation.
            m_function = function;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">Stores any objects already copied.</param>
        protected RealValuedScalarFunctionAdapter(RealValuedScalarFunctionAdapter<T> existingInstance, CopyContext context)
            : base(existingInstance, context)
        { 
            // The base copy runs first. The wrapped function is then mapped through the copy
            // context, so a clone refers to whatever the context maps the original function to.
            m_function = context.UpdateReference(existingInstance.m_function);
        }

        /// <summary>
        /// Gets the value of the function wrapped by this instance.  This returned value is really just
        /// the result of this.Function.Invoke(x).
        /// </summary>
        /// <param name="x">The argument for this scalar function.</param>
        /// <returns>The raw scalar value of this function.</returns>
        public override double Evaluate(T x)
        {
            return m_function.Invoke(x);
        }

        /// <summary>
        /// Always returns a motion whose order is 0 and whose zero-order value is the value that would be returned
        /// by <see cref="Evaluate(T)"/>.
        /// </summary>
        /// <param name="x">The argument for this scalar function.</param>
        /// <param name="order">The number of derivatives desired.  It is ignored since scalar functions adapted in this way
        /// cannot be further differentiated.</param>
        /// <returns>A motion whose order is 0 and whose zero-order value is the value that would be returned
        /// by <see cref="Evaluate(T)"/>.</returns>
        public override Motion<double> Evaluate(T x, int order)
        {
            // The requested order is ignored, and the motion always carries only the value.
            return new Motion<double>(m_function.Invoke(x));
        }

        /// <summary>
        /// Clones the given function to produce an exact function copy.
        /// </summary>
        /// <param name="context">Stores any objects already copied.</param>
        /// <returns>An exact copy of the function.</returns>
        public override object Clone(CopyContext context)
        {
            return new RealValuedScalarFunctionAdapter<T>(this, context);
        }

        /// <summary>
        /// Disposes of this object.
        /// </summary>
        /// <param name="disposing">Is the object being <see cref="IDisposable.Dispose"/>d.</param>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
