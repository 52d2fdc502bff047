using System.Diagnostics.Contracts;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Access
{
    public partial class LinkInstantaneous
    {
        /// <summary>
        /// Evaluates the link delay of an instantaneous link.
        /// </summary>
        private sealed class ZeroDurationEvaluator : LinkDelayEvaluator
        {
            #region IEvaluator Members

            /// <summary>
            /// Create a Cloned (deep) copy of this object.
            /// </summary>
            /// <param name="context">Cloning context object.</param>
            /// <returns>Cloned (deep) copy of this object.</returns>
            /// 
            /// <remarks>
            /// Do not invoke this method directly.  It is intended to be
            /// invoked by the object's Clone method.
            /// </remarks>
            /// 
            public override object Clone(CopyContext context)
            {
                // The evaluator has no fields, so the same instance can stand in for any clone.
                return this;
            }

            /// <summary>
            /// Gets whether this evaluator is thread safe.
            /// </summary>
            /// 
            [Pure]
            public override bool IsThreadSafe
            {
                // No mutable state, so concurrent Evaluate calls cannot interfere.
                get { return true; }
            }

			/// <summary>
			/// Gets whether this evaluator is time varying.
			/// </summary>
			/// 
			[Pure]
			public override bool IsTimeVarying
			{
				// The result is the same zero for every date.
				get { return false;}
			}

			/// <summary>
            /// Tell the evaluator that all referenced evaluators have been cloned independently
            /// in a DeepClone operation.
            /// </summary>
            /// <param name="context">Cloning context object.</param>
            /// 
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            /// <summary>
            /// Returns an evaluator that provides the same functionality as this
            /// evaluator potentially being more efficient due to caching.
            /// </summary>
            /// 
            public override IEvaluator GetCachingWrapper()
            {
                // There is nothing to cache, so the evaluator stands as its own wrapper.
                return this;
            }

            /// <summary>
            /// Return a boolean indicating whether the IEvaluator hierarchy rooted
            /// at this object is available at the instant indicated by 'date'.
            /// </summary>
            /// 
            /// <param name="date">Time instant.</param>
            /// 
            /// <returns>True if this evaluator hierarchy is available, false otherwise.</returns>
            /// 
            public override bool IsAvailable(JulianDate date)
            {
                // Available at every date; it adds no date restriction of its own.
                return true;
            }

            /// <summary>
            /// Returns the time the given TimeIntervalCollection is availabile given the
            /// current constraints. 
            /// </summary>
            /// <param name="consideredIntervals">The time to consider within.</param>
            /// <param name="finalPointAvailability">The time this constraint will allow.</param>
            /// <returns>
            /// 'finalPointAvailability'.
            /// </returns>
            public override TimeIntervalCollection GetAvailability(TimeIntervalCollection consideredIntervals, TimeIntervalCollection finalPointAvailability)
            {
                // Imposes no constraint: the availability passed in is returned unchanged.
                return finalPointAvailability;
            }

            /// <summary>
            /// Determines when this evaluator is analytically available.
            /// </summary>
            public override TimeIntervalCollection GetAvailabilityIntervals
                (TimeIntervalCollection consideredIntervals)
            {
                // Analytically available over all time, whatever intervals are considered.
                return TimeIntervalCollection.Infinite;
            }
            #endregion


            /// <summary>
            /// Calculates the link delay, which is always zero.
            /// </summary>
            public override Duration Evaluate(JulianDate date)
            {
                // A default-constructed Duration is the zero delay of an instantaneous link.
                return new Duration();
            }

            /// <summary>
            /// Releases managed and unmanaged contents of evaluator.
            /// </summary>
            /// <param name="disposing">Dispose object contents.</param>
            protected override void Dispose(bool disposing)
            {
            }
        }
    }
}
