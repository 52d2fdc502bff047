/*
 * Finds, for a pair of reference frames, the time intervals over which both can be expressed
 * through a common ancestor frame. Starting from each frame, it repeatedly extends chains along
 * the frame each chain's last frame is defined in, splitting by time. The two walks are compared
 * until their ends match. Results are memoized in the evaluator group per frame pair. Chains
 * compare equal by their last frame alone.
 */
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    internal static class ReferenceFrameTransformerHelper
    {
        /// <exception cref="TransformationMissingException">Unable to compute transform between reference frames.</exception>
        /// <returns>
        /// A <see cref="TimeInterval"/>-based list of reference frame transformation chains.  Individual intervals
        /// of the list correspond to intervals during which the data in both reference frames is available.
        /// </returns>
        public static TimeIntervalCollection<ReferenceFrameTransformationChain> ComputeTransformationChains(
            EvaluatorGroup group,
            ReferenceFrame from,
            ReferenceFrame to)
        {
            // The memoized call keys on from and to, so repeated requests for the same pair within
            // a group reuse the computed chains.
            return group.CallAndMemoize(ComputeTransformationChainsInternal, from, to);
        }

        private static TimeIntervalCollection<ReferenceFrameTransformationChain> ComputeTransformationChainsInternal(
            EvaluatorGroup group,
            ReferenceFrame from,
            ReferenceFrame to)
        {
            TimeIntervalCollection<ReferenceFrameTransformationChain> results = new TimeIntervalCollection<ReferenceFrameTransformationChain>();

            // Both walks start as one-frame chains covering all of time; later steps only narrow
            // these intervals.
            TimeInterval<Chain> fromInterval = new TimeInterval<Chain>(JulianDate.MinValue, JulianDate.MaxValue, new Chain(from));
            TimeInterval<Chain> toInterval = new TimeInterval<Chain>(JulianDate.MinValue, JulianDate.MaxValue, new Chain(to));

            // Each outer step lengthens every from-side chain by one parent frame. The loop ends
            // when no chain can be extended or when every from interval has been matched.
            for (TimeIntervalCollection<Chain> fromChains = new TimeIntervalCollection<Chain>(fromInterval);
                 fromChains != null && fromChains.Count > 0;
                 fromChains = FollowDefinedInChain(fromChains, group))
            {
                // The to-side walk restarts from the to frame on each outer step, so every depth
                // on one side is compared with every depth on the other. For example, with A and B
                // both defined in C, the pairs are [A]/[B], [A]/[B,C], [A,C]/[B], then
                // [A,C]/[B,C], which matches on C.
                for (TimeIntervalCollection<Chain> toChains = new TimeIntervalCollection<Chain>(toInterval);
                     toChains != null && toChains.Count > 0;
                     toChains = FollowDefinedInChain(toChains, group))
                {
                    // Because chain equality looks only at end frames, chains of different lengths
                    // match whenever they reach the same frame over overlapping time.
                    TimeIntervalCollection<Chain> commonChains = fromChains.Intersect(toChains);
                    if (!commonChains.IsEmpty)
                    {
                        foreach (TimeInterval<Chain> commonChain in commonChains)
                        {
                            Chain fromChain = commonChain.Data;
                            // The to-side chain for this interval is looked up separately, and the
                            // first overlapping entry is used.
                            TimeIntervalCollection<Chain> intersectingToChain = toChains.Intersect(commonChain);
                            Chain toChain = intersectingToChain[0].Data;
                            ReferenceFrameTransformationChain transformationInfo =
                                new ReferenceFrameTransformationChain(toChain, fromChain);

                            results.Add(commonChain.ChangeData(transformationInfo));
                        }

                        // Matched intervals are dropped so that later, longer chains cannot add a
                        // second result for the same time.
                        fromChains.Remove(commonChains);
                        if (fromChains.Count == 0)
                        {
                            break;
                        }
                    }
                }
            }

            return results;
        }

        private static TimeIntervalCollection<Chain> FollowDefinedInChain(TimeIntervalCollection<Chain> intervals,
                                                                          EvaluatorGroup group)
        {
            TimeIntervalCollection<Chain> results = new TimeIntervalCollection<Chain>();

            for (int i = 0; i < intervals.Count; ++i)
            {
                TimeInterval<Chain> currentInterval = intervals[i];
                Chain workingChain = currentInterval.Data;
                ReferenceFrame workingFrame = workingChain.End;

                ReferenceFrameEvaluator evaluator = workingFrame.GetEvaluator(group);
                // The evaluator is used here only to read its defined-in intervals.
                group.ForgetDependency(evaluator);
                TimeIntervalCollection<ReferenceFrame> definedInIntervals = evaluator.DefinedInIntervals;
                // Stripping the data gives a plain interval, so each parent frame applies only
                // within the time the current chain covers. For example, if [A] covers all time
                // and A is defined in C before t1 and in D after it, this produces [A,C] and [A,D]
                // on those two spans.
                TimeIntervalCollection<ReferenceFrame> intersectingDefinedInIntervals =
                    definedInIntervals.Intersect(currentInterval.RemoveData());

                foreach (TimeInterval<ReferenceFrame> definedInInterval in intersectingDefinedInIntervals)
                {
                    ReferenceFrame definedInFrame = definedInInterval.Data;
                    
                    Chain newChain = new Chain(workingChain, definedInFrame);
                    results.Add(definedInInterval.ChangeData(newChain));
                }
            }

            return results;
        }

        /// <summary>
        /// Holds an ordered path of frames, with the starting frame first. Both constructors add a
        /// frame, so a chain is never empty and End is always valid.
        /// </summary>
        internal class Chain
            : List<ReferenceFrame>
        {
            public ReferenceFrame End
            {
                get { return this[Count - 1]; }
            }

            /// <summary>
            /// Constructor for a chain where we'll be evaluating the provided <paramref name="frame" /> directly.
            /// </summary>
            public Chain(ReferenceFrame frame)
                : base()
            {
                Add(frame);
            }

            /// <summary>
            /// Constructor for a chain where we'll be evaluating the provided <paramref name="newFrame" /> indirectly
            /// by evaluating the frames in <paramref name="existingChain"/> then once the resulting reference
            /// frame is known evaluating  <paramref name="newFrame" />.
            /// </summary>
            public Chain(Chain existingChain, ReferenceFrame newFrame)
                : base(existingChain)
            {
                Add(newFrame);
            }

            /// <summary>
            /// Two chains are equal when their end frames share a definition, even if the paths
            /// leading there differ. Comparison with a non-Chain object falls back to the base
            /// equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                Chain other = obj as Chain;
                if (other != null)
                {
                    return End.IsSameDefinition(other.End);
                }

                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return End.GetHashCode();
            }
        }
    }
}
