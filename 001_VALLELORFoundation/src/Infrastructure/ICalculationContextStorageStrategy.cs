namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Decides where the current <see cref="CalculationContext"/> is kept (for example, one per thread).
    /// </summary>
    public interface ICalculationContextStorageStrategy
    {
        /// <summary>
        /// Gets the current context.
        /// </summary>
        CalculationContext GetContext();

        /// <summary>
        /// Sets the current context.
        /// </summary>
        /// <param name="context">The new context.</param>
        void SetContext(CalculationContext context);
    }
}
