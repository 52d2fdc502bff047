using System;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// Interface for propagating an object to a series of dates over a collection.
    /// </summary>
    /// <typeparam name="TCollection">Collection type wich is being filled.</typeparam>
    public interface IPropagateCollectionFromOnePoint<TCollection> : IThreadAware, ICloneWithContext
    {
        /// <summary>
        /// Creates a new collection in which to store results of the <see cref="EvaluateToCollection"/> method.
        /// </summary>
        /// <param name="size">Size of the new collection.</param>
        /// <returns>The created collection.</returns>
        TCollection CreateCollection(int size);

        /// <summary>
        /// Propagates this object to the specified date and stores it in the specified position in the collection.
        /// </summary>
        /// <param name="collection">Collection, where propagated value will be stored.</param>
        /// <param name="index">Index in the collection, where propagated value will be stored.</param>
        /// <param name="date">The date to propagate to.</param>
        void EvaluateToCollection(TCollection collection, int index, JulianDate date);
    }
}
