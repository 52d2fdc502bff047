using System;
using System.Collections.Generic;

using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{  
    /// <summary>
    /// This central helper class offers convenience methods for various
    /// commonly occurring concerns.
    /// </summary>
    public static class EvaluatorHelper
    {
        /// <summary>
        /// Determines whether two lists are the same.
        /// </summary>
        /// <param name="left">The left collection.</param>
        /// <param name="right">The right collection.</param>
        /// <returns>True if collections are the same; otherwise, false.</returns>
        public static bool CollectionsAreSame<T>(IList<T> left, IList<T> right)
        {
            // Two null lists count as the same. A null list never matches a non-null one.
            if (left == null)
            {
                return right == null;
            }
        
            // The count check comes first, so the loop below never indexes past the end of right.
            if (right == null || left.Count != right.Count)
            {
                return false;
            }

            // Now the actual comparison of the values.
            EqualityComparer<T> equalityComparer = EqualityComparer<T>.Default;
            // The comparison is order sensitive, so [1, 2] and [2, 1] are not the same. The
            // default comparer treats two null elements as equal without throwing.
            for (int index = 0; index < left.Count; ++index)
            {
                if (!equalityComparer.Equals(left[index], right[index]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether all evaluators in a an Iterable are thread safe.
        /// </summary>
        public static bool EvaluatorCollectionIsThreadSafe<T>(this IList<T> collection) where T : IThreadAware
        {
            // A null collection counts as thread safe.
            if (collection != null)
            {
                foreach (T evaluator in collection)
                {
                    // Null entries are skipped, so a list holding only nulls counts as thread
                    // safe.
                    if (evaluator != null && !evaluator.IsThreadSafe)
                    {
                        return false;
                    }
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Determines whether an any evaluators in a collection are time-varying.
        /// </summary>
        public static bool EvaluatorCollectionIsTimeVarying<T>(this IList<T> collection) where T : IIsTimeVarying
        {
            // A null or empty collection counts as not time varying. Null entries are ignored.
            if (collection != null)
            {
                foreach (T evaluator in collection)
                {
                    if (evaluator != null && evaluator.IsTimeVarying)
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Determines whether an any evaluators in a collection are time-varying.
        /// </summary>
        public static bool TimeIntervalCollectionIsTimeVarying<T>(this TimeIntervalCollection<T> collection) where T : IIsTimeVarying
        {
            bool isTimeVarying = false;
            if (collection != null)
            {
                // A collection that is not infinite is reported as time varying without looking at
                // its data.
                if (!collection.IsInfinite)
                {
                    return true;
                }
                else
                {
                    // An infinite collection varies only if some interval's data varies.
                    foreach (TimeInterval<T> tI in collection)
                    {
                        T data = tI.Data;
                        if (data.IsTimeVarying)
                        {
                            isTimeVarying = true;
                            break;
                        }
                    }
                }
            }
            return isTimeVarying;
        }

        /// <summary>
        /// Determines whether all evaluators in a an Iterable are thread safe.
        /// </summary>
        public static bool EvaluatorCollectionIsThreadSafe<T>(this TimeIntervalCollection<T> collection) where T : IThreadAware
        {
            if (collection != null)
            {
                foreach (TimeInterval<T> tI in collection)
                {
                    // Null data is skipped when checking thread safety.
                    IThreadAware evaluator = tI.Data;
                    if (evaluator != null && !evaluator.IsThreadSafe)
                    {
                        return false;
                    }
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// This method is used during deep copy operations to replace references in a collection with other references
        /// which were passed into the CopyContext.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the collection.</typeparam>
        /// <param name="collection">The collection whose references to update.</param>
        /// <param name="context">The context object used for the copy operation.</param>
        public static void UpdateCollectionReferences<T>(this IList<T> collection, CopyContext context) where T : class
        {
            if (collection != null)
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    // References are replaced in place, so the list must be writable. A null list
                    // is left alone.
                    collection[i] = context.UpdateReference(collection[i]);
                }
            }
        }

        /// <summary>Gets the availability of this evaluator and given a TimeIntervalCollection.</summary>
        /// <returns>The intervals that any evaluator has available data.</returns>
        public static TimeIntervalCollection AvailabilityIntervals(IAvailability evaluator)
        {
            return AvailabilityIntervals(TimeIntervalCollection.Infinite, evaluator);
        }

        /// <summary>Gets the availability of this evaluator and given a TimeIntervalCollection.</summary>
        /// <param name="consideredIntervals">The time intervals to consider when calculating availability.</param>
        /// <returns>The intervals from consideredIntervals that any evaluator has available data.</returns>
        public static TimeIntervalCollection AvailabilityIntervals(TimeIntervalCollection consideredIntervals, IAvailability evaluator)
        {
            if (evaluator == null)
            {
                // A null evaluator adds no restriction. The result is then the infinite
                // collection, not consideredIntervals.
                return TimeIntervalCollection.Infinite;
            }
            return evaluator.GetAvailabilityIntervals(consideredIntervals);
        }

        /// <summary>Gets the availability of this evaluator and all evaluators in a given enumerable.</summary>
        /// <returns>The intervals that all evaluators in the enumerable have available data.</returns>
        public static TimeIntervalCollection AvailabilityIntervals<T>(IEnumerable<T> evaluators) where T : IAvailability
        {
            return AvailabilityIntervals(TimeIntervalCollection.Infinite, evaluators);
        }

        /// <summary>Gets the availability of this evaluator and all evaluators in a given enumerable.</summary>
        /// <param name="consideredIntervals">The time intervals to consider when calculating availability.</param>
        /// <returns>The intervals from consideredIntervals that all evaluators in the enumerable have available data.</returns>
        public static TimeIntervalCollection AvailabilityIntervals<T>(TimeIntervalCollection consideredIntervals, IEnumerable<T> evaluators) where T : IAvailability
        {
            if (evaluators == null)
            {
                return TimeIntervalCollection.Infinite;
            }
            IEnumerator<T> enumerator = evaluators.GetEnumerator();
            // An empty sequence gives the infinite collection, so it restricts nothing when
            // intersected by a caller.
            if (!enumerator.MoveNext())
            {
                return TimeIntervalCollection.Infinite;
            }
            T nextEval = enumerator.Current;
            // The first evaluator seeds the result and each later one narrows it. For example, [0,
            // 10] then [5, 20] gives [5, 10].
            TimeIntervalCollection availability = nextEval.GetAvailabilityIntervals(consideredIntervals);
            while (enumerator.MoveNext())
            {
                nextEval = enumerator.Current;
                availability = availability.Intersect(nextEval.GetAvailabilityIntervals(consideredIntervals));
            }
            return availability;
        }

        /// <summary>Gets the availability of this evaluator and all evaluators in a given enumerable.</summary>
        /// <returns>The intervals that all evaluators in the enumerable have available data.</returns>
        public static TimeIntervalCollection AvailabilityIntervals<T>(TimeIntervalCollection<T> evaluators) where T : IAvailability
        {
            return AvailabilityIntervals(TimeIntervalCollection.Infinite, evaluators);
        }

        /// <summary>Gets the availability of this evaluator and all evaluators in a given enumerable.</summary>
        /// <param name="consideredIntervals">The time intervals to consider when calculating availability.</param>
        /// <returns>The intervals from consideredIntervals that all evaluators in the enumerable have available data.</returns>
        public static TimeIntervalCollection AvailabilityIntervals<T>(TimeIntervalCollection consideredIntervals, TimeIntervalCollection<T> evaluators) where T : IAvailability
        {
            if (evaluators == null)
            {
                return TimeIntervalCollection.Infinite;
            }
            IEnumerator<TimeInterval<T>> enumerator = evaluators.GetEnumerator();
            if (!enumerator.MoveNext())
            {
                return TimeIntervalCollection.Infinite;
            }
            TimeInterval<T> nextInterval = enumerator.Current;
            // An interval with null data seeds the result with the infinite collection. Later
            // intervals with null data are skipped.
            TimeIntervalCollection availability = nextInterval.Data != null ? nextInterval.Data.GetAvailabilityIntervals(consideredIntervals) : TimeIntervalCollection.Infinite;
            while (enumerator.MoveNext())
            {
                nextInterval = enumerator.Current;
                if (nextInterval.Data != null)
                {
                    availability = availability.Intersect(nextInterval.Data.GetAvailabilityIntervals(consideredIntervals));
                }
            }
            return availability;
        }

        /// <summary>Determines whether an evaluator at a given date.</summary>
        /// <param name="date">The date to check.</param>
        /// <returns>True if all of the evaluators is null or available at the given time; otherwise, false.</returns>
        public static bool IsAvailable(JulianDate date, IAvailability evaluator)
        {
            // A null evaluator counts as available.
            return evaluator == null || evaluator.IsAvailable(date);
        }

        /// <summary>Determines whether an evaluator at a given date.</summary>
        /// <param name="date">The date to check.</param>
        /// <returns>True if all of the evaluators is null or available at the given time; otherwise, false.</returns>
        public static bool IsAvailable<T>(JulianDate date, IEnumerable<T> evaluators) where T:IAvailability
        {
            if (evaluators != null)
            {
                foreach (T evaluator in evaluators)
                {
                    // The check stops at the first unavailable evaluator. An empty sequence is
                    // available.
                    if (!evaluator.IsAvailable(date))
                    {
                        return false;
                    }
                }
                return true;
            }
            return true;
        }

        /// <summary>Determines whether an evaluator at a given date.</summary>
        /// <param name="date">The date to check.</param>
        /// <returns>True if all of the evaluators is null or available at the given time; otherwise, false.</returns>
        public static bool IsAvailable<T>(JulianDate date, TimeIntervalCollection<T> evaluators) where T : IAvailability
        {
            if (evaluators != null)
            {
                foreach (TimeInterval<T> tI in evaluators)
                {
                    // Intervals with null data are ignored and do not make the result false.
                    if (tI.Data != null)
                    {
                        if (!tI.Data.IsAvailable(date))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Disposes of a collection of items.
        /// </summary>
        /// <param name="collection">The collection of items to dispose.</param>
        /// <param name="disposing">True if disposing; otherwise, false.</param>
        public static void Dispose<T>(IEnumerable<T> collection, bool disposing) where T : IDisposable
        {
            // When disposing is false, nothing is done. When it is true, the collection must be
            // non-null.
            if (disposing)
            {
                foreach (T disposable in collection)
                {
                    // Items are disposed in order, so an exception from one leaves the later items
                    // undisposed.
                    disposable.Dispose();
                }
            }
        }
    }
}
