using System;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// This is a concrete implementation of the <see cref="ICalculationContextStorageStrategy"/>
    /// interface that will return a relevant calculation context for the calling thread.
    /// <para>
    /// For each calling thread of this strategy a unique calculation context should be given
    /// access to the calling thread.
    /// </para>
    /// </summary>
    public class ThreadStaticCalculationContextStorageStrategy : ICalculationContextStorageStrategy
    {
        #region Fields

        /// <summary>
        /// Each thread that uses this strategy must have a unique calculation context asigned to it.
        /// This value must be reset if the storage strategy is changed from this implementation to
        /// another implementation.
        /// </summary>
        [ThreadStatic]
        private static CalculationContext ts_instance;

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Gets the calculation context associated with the thread that is calling this method.
        /// </summary>
        /// <returns>Returns the calculation context for the calling thread.</returns>
        public CalculationContext GetContext()
        {
            // A ThreadStatic field is initialized only on the thread that runs the static
            // initializer, so each thread fills its own slot lazily on first use.
            if (ts_instance == null)
            {
                // Every thread that has not called SetContext starts from
                // CalculationContext.DefaultForNewContexts.
                ts_instance = CalculationContext.DefaultForNewContexts;
            }

            return ts_instance;
        }

        /// <summary>
        /// This can be used to replace the current calculation context with a different one, for the current thread.
        /// </summary>
        /// <param name="context">The the default <see cref="CalculationContext"/> to use.</param>
        public void SetContext(CalculationContext context)
        {
            // Affects only the calling thread. Passing null makes the next GetContext on this
            // thread fall back to DefaultForNewContexts.
            ts_instance = context;
        }

        #endregion Public Methods
    }
}
