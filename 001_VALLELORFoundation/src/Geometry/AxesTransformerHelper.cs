/*
 * Finds, for each span of time, a path that links two axes through the axes each one is defined
 * in. ComputeTransformationChainsInternal holds start chains rooted at the source axes and end
 * chains rooted at the target axes, each tagged with the span of time it holds over.
 * FollowDefinedInChain lengthens every chain by one parent axes per step. Where a start chain and
 * an end chain meet over a span, the pair is recorded as an AxesTransformationChain for that span.
 */
using System.Collections.Generic;

using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    internal static class AxesTransformerHelper
    {
        public static TimeIntervalCollection<AxesTransformationChain> ComputeTransformationChains(
            EvaluatorGroup group,
            Axes from,
            Axes to)
        {
            return group.CallAndMemoize(ComputeTransformationChainsInternal, from, to);
        }

        private static TimeIntervalCollection<AxesTransformationChain> ComputeTransformationChainsInternal(
            EvaluatorGroup group,
            Axes from,
            Axes to)
        {
            TimeIntervalCollection<AxesTransformationChain> transformationChains =
                new TimeIntervalCollection<AxesTransformationChain>();

            TimeInterval<Chain> startAxes =
                new TimeInterval<Chain>(JulianDate.MinValue, JulianDate.MaxValue, new Chain(from));

            TimeInterval<Chain> endAxes =
                new TimeInterval<Chain>(JulianDate.MinValue, JulianDate.MaxValue, new Chain(to));

            TimeIntervalCollection<Chain> processingStarts =
                new TimeIntervalCollection<Chain>(startAxes);

            // Each pass of this loop is one depth on the start side. The inner loop restarts the
            // end chains at the target and climbs them one level at a time until they run out or
            // every start span has been matched.
            while (processingStarts != null && processingStarts.Count > 0)
            {
                TimeIntervalCollection<Chain> processingEnds =
                    new TimeIntervalCollection<Chain>(endAxes);

                while (processingEnds != null && processingEnds.Count > 0)
                {
                    // search segments that match start/end axes.
                    TimeIntervalCollection<Chain> intersectionForrewardTransitions =
                        processingStarts.Intersect(processingEnds);

                    if (!intersectionForrewardTransitions.IsEmpty)
                    {
                        foreach (TimeInterval<Chain> intersection in intersectionForrewardTransitions)
                        {
                            Chain startChains = intersection.Data;

                            TimeIntervalCollection<Chain> intervals = 
                                processingEnds.Intersect(intersection);

                            // Pairs the start chain with the end chain that covers the same span;
                            // AxesTransformationChain receives the end side first.
                            Chain endChains = intervals[0].Data;

                            AxesTransformationChain combinedLinkMaker =
                                new AxesTransformationChain(
                                    endChains,
                                    startChains);

                            transformationChains.Add(
                                intersection.ChangeData(combinedLinkMaker));
                        }

                        // Matched spans leave the start set, so later and longer chains can fill
                        // only the times that are still unmatched. Once no start span is left, the
                        // inner loop stops, and the next call to FollowDefinedInChain returns an
                        // empty collection, which ends the outer loop.
                        processingStarts.Remove(intersectionForrewardTransitions);
                        if (processingStarts.Count == 0)
                        {
                            break;
                        }
                    }

                    processingEnds = FollowDefinedInChain(processingEnds, group);
                }

                processingStarts = FollowDefinedInChain(processingStarts, group);
            }

            return transformationChains;
        }

        /// <summary>
        /// Example: a chain [A] over all time, where A is defined in B until t and in C after t,
        /// becomes [A, B] up to t and [A, C] after t. A chain whose End has no defined-in intervals
        /// yields nothing; when no chain yields anything, the empty result ends the loops above.
        /// </summary>
        private static TimeIntervalCollection<Chain> FollowDefinedInChain(
            TimeIntervalCollection<Chain> intervals,
            EvaluatorGroup group)
        {
            TimeIntervalCollection<Chain> rewardChains =
                new TimeIntervalCollection<Chain>();

            for (int j = 0; j < intervals.Count; j++)
            {
                TimeInterval<Chain> transformationInterval = intervals[j];
                Chain currentChain = transformationInterval.Data;

                AxesEvaluator endAxesEvaluator = currentChain.End.GetEvaluator(group);
                // The evaluator is used only to read DefinedInIntervals, so it is dropped from the
                // group's dependency list and not tied to whatever is being built.
                group.ForgetDependency(endAxesEvaluator);

                TimeIntervalCollection<Axes> definedInPath =
                    endAxesEvaluator.DefinedInIntervals;

                TimeIntervalCollection<Axes> subIntersections =
                    definedInPath.Intersect(transformationInterval.RemoveData());

                foreach (TimeInterval<Axes> futureTimeInterval in subIntersections)
                {
                    Axes axesTo = futureTimeInterval.Data;

                    Chain updatedTransformations =
                        new Chain(
                            currentChain,
                            axesTo);

                    rewardChains.Add(
                        futureTimeInterval.ChangeData(updatedTransformations));
                }
            }

            return rewardChains;
        }

        /// <summary>
        /// An ordered path of axes from the chain's root to End. Equality and the hash code look
        /// only at End, compared by definition, so two chains that reach the same axes by different
        /// paths are equal.
        /// </summary>
        internal class Chain : List<Axes>
        {
            public Axes End
            {
                get
                {
                    return this[this.Count - 1];
                }
            }

            public Chain(Axes axes)
            {
                this.Add(axes);
            }

            /// <summary>
            /// Copies the existing path and appends one axes, which leaves the existing chain
            /// unchanged.
            /// </summary>
            public Chain(
                Chain existingChain,
                Axes newAxes)
                : base(existingChain)
            {
                this.Add(newAxes);
            }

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
