using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// An immutable collection of <see cref="JulianDate"/> values along with a corresponding motion history, with a first derivative
    /// of type <typeparamref name="T"/>.  There is assumed to be an additional ordered sibling of derivative motion that have a distinct type.  The zeroth order motion 
    /// and all higher-order motions are of type T, while the first
    /// derivative of motion is of type TDerivative.  This class cannot be modified once it is constructed.  It
    /// is similar to the <see cref="DateMotionCollectionWithDerivativeMeasure{T,TDerivative}"/> class except that the class
    /// is immutable.
    /// </summary>
    /// <typeparam name="T">The type of motion other than the first derivative.</typeparam>
    /// <typeparam name="TDerivative">The type of the first derivative of motion.</typeparam>
    public class ImmutableDateMotionCollection<T, TDerivative>
    {
        #region Fields

        /// <summary>
        /// The value list has type T, while every derivative list has type TDerivative.
        /// </summary>
        IList<JulianDate> dates;
        Motion<IList<T>, IList<TDerivative>> motions;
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
        public IList<Motion<T, TDerivative>> Motions
        {
            get { return new DateMotionCollectionMotionAdapter<T, TDerivative>(motions); }
        }

        /// <summary>
        /// Gets a list of values at the specified <paramref name="index"/> and for all dates in <see cref="Dates"/>.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>A list of values.</returns>
        public IList<TDerivative> this[int index]
        {
            // The indexer is typed for derivative lists; read zeroth-order values through Values.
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
        public IList<TDerivative> FirstDerivatives
        {
            get { return motions[1]; }
        }

        /// <summary>
        /// Gets a list of second-derivative values that correspond to the dates in <see cref="Dates"/>.
        /// </summary>
        public IList<TDerivative> SecondDerivatives
        {
            get { return motions[2]; }
        }
        #endregion

        /// <summary>
        /// Order 1..Order map to higherMotion[0..Order-1], so the array has Order entries, not
        /// Order + 1. Example: Order 2 gives higherMotion[0] for the first derivative and
        /// higherMotion[1] for the second.
        /// </summary>
        internal ImmutableDateMotionCollection(List<JulianDate> dates, Motion<List<T>, List<TDerivative>> motions)
        {
            this.dates = new ReadOnlyListSubset<JulianDate>(dates, dates.Count);
            IList<T> zeroOrder = new ReadOnlyListSubset<T>(motions.Value, dates.Count);
            IList<TDerivative>[] higherMotion = new IList<TDerivative>[motions.Order];
            for (int i = 0; i < motions.Order; ++i)
            {
                higherMotion[i] = new ReadOnlyListSubset<TDerivative>(motions[i + 1], dates.Count);
            }

            this.motions = new Motion<IList<T>, IList<TDerivative>>(zeroOrder, higherMotion);
        }
    }
}
