using System;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// An interface for classes which should have their <see cref="IUpdatePriorToStep.UpdatePriorToStep"/> method called before 
    /// any propagation step is taken.
    /// </summary>
    public interface IUpdatePriorToStep : IEvaluator, IAvailability, IThreadAware, ICloneWithContext, IDisposable
    {
        /// <summary>
        /// This method is called prior to any propagation steps to the given date.  
        /// </summary>
        /// <param name="date">The date for which the state is about to be propagated.</param>
        /// <param name="state">The state about to be propagated.</param>
        void UpdatePriorToStep(JulianDate date, PropagationStateArray state);
    }
}
