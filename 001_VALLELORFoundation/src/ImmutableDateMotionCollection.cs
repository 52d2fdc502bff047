using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// An immutable collection of <see cref="JulianDate"/> values along with a corresponding collection of values
    /// of type <typeparamref name="T"/>.  This class cannot be modified once it is constructed.  It
    /// is similar to the <see cref="DateMotionCollection{T}"/> class except that the class
    /// is immutable.
    /// </summary>
    /// <typeparam name="T">A value type.</typeparam>
    public class ImmutableDateMotionCollection<T>
    {
        #region Fields

        /// <summary>
        /// Both fields are fixed at construction and never reassigned.
        /// </summary>
        IList<JulianDate> dates;
        Motion<IList<T>> motions;
        #endregion
        
        #region Public Properties

        /// <summary>
        /// Gets the number of entries in this collection.
        /// </summary>
        public int Count
        {
            get { return dates.Count; }
        }

        /// <summary>
        /// Gets the order of the motion.
        /// </summary>
        public int Order
        {
            get { return motions.Order; }
        }

        /// <summary>
        /// Gets the dates for which there are corresponding pieces of motion.
        /// </summary>
        public IList<JulianDate> Dates
        {
            get { return dates; }
        }

        /// <summary>
        /// Gets a list containing the motions that correspond to the dates in <see cref="Dates"/>.
        /// </summary>
        public IList<Motion<T>> Motions
        {
            // A new adapter is created on every get.
            get { return new DateMotionCollectionMotionAdapter<T>(motions); }
        }

        /// <summary>
        /// Gets a list of values at the specified <paramref name="index"/> and for all dates in <see cref="Dates"/>.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>A list of values.</returns>
        public IList<T> this[int index]
        {
            get { return motions[index]; }
        }

        /// <summary>
        /// Gets a list of values that correspond to the dates in <see cref="Dates"/>.
        /// </summary>
        public IList<T> Values
        {
            get { return motions.Value; }
        }

        /// <summary>
        /// Gets a list of first-derivative values that correspond to the dates in <see cref="Dates"/>.
        /// </summary>
        public IList<T> FirstDerivatives
        {
            // Index 1 holds data only when Order is at least 1, and index 2 only when Order is at
            // least 2.
            get { return motions[1]; }
        }

        /// <summary>
        /// Gets a list of second-derivative values that correspond to the dates in <see cref="Dates"/>.
        /// </summary>
        public IList<T> SecondDerivatives
        {
            get { return motions[2]; }
        }
        #endregion

        /// <summary>
        /// Each list, the value plus every derivative up to motions.Order, is wrapped in a
        /// ReadOnlyListSubset limited to the number of dates at this moment. The owning
        /// DateMotionCollection compares that Count to decide when to build a new view.
        /// </summary>
        internal ImmutableDateMotionCollection(List<JulianDate> dates, Motion<List<T>> motions)
        {
            this.dates = new ReadOnlyListSubset<JulianDate>(dates, dates.Count);
            // Order + 1 slots: index 0 for the value, then one per derivative.
            IList<T>[] motionList = new IList<T>[motions.Order + 1];
            for (int i = 0; i <= motions.Order; ++i)
            {
                motionList[i] = new ReadOnlyListSubset<T>(motions[i], dates.Count);
            }

            this.motions = new Motion<IList<T>>(motionList);
        }
    }
}
