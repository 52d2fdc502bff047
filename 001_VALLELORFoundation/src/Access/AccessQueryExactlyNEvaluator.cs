/*
 * Classifies access as existing only when exactly n of a set of child access evaluators are
 * satisfied, both at a single date and across interval collections. The constructor builds the
 * children from the query's sub-queries in ascending evaluation order. The point methods count
 * child results for one date. The interval method tags every considered span with a running
 * Counts, raises it once per child, then classifies each span by the same rule. Cloning copies the
 * child list and remaps it through the CopyContext, and disposing disposes every child.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    internal sealed class AccessQueryExactlyNEvaluator : AccessEvaluator
    {
        // Helper class to keep track of how many constraints are satisfied within a time interval.
        private class Counts
        {
            /// <summary>
            /// Number of children whose satisfaction intervals have covered this span so far.
            /// </summary>
            public int Satisfied;
            /// <summary>
            /// Number of children that have reported this span as unknown so far.
            /// </summary>
            public int Unknown;

            public Counts()
            {
            }
        }

        private List<AccessEvaluator> evaluators;
        private int n;

        /// <summary>
        /// Reported as time-varying whatever the children report.
        /// </summary>
        public override bool IsTimeVarying
        {
            get { return true; }
        }

        public override bool IsThreadSafe
        {
            get { return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(evaluators); }
        }


        public AccessQueryExactlyNEvaluator(EvaluatorGroup group, AccessQueryExactlyN exactlyN, IServiceProvider timeObserver)
        {
            // Sub-queries are copied to an array and sorted ascending by GetEvaluationOrder, so
            // children are built and later run in that order.
            AccessQuery[] queries = new AccessQuery[exactlyN.Queries.Count];
            exactlyN.Queries.CopyTo(queries, 0);
            Array.Sort(queries,
                delegate(AccessQuery first, AccessQuery second)
                {
                    return first.GetEvaluationOrder().CompareTo(second.GetEvaluationOrder());
                });

            this.n = exactlyN.N;

            evaluators = new List<AccessEvaluator>(queries.Length);
            foreach (AccessQuery query in queries)
            {
                // One child per sub-query, each built with the same time observer and group.
                evaluators.Add(query.GetEvaluator(timeObserver, group));
            }
        }

        public AccessQueryExactlyNEvaluator(AccessQueryExactlyNEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            this.n = existingInstance.n;
            // The new instance starts with the same children and then has them remapped through
            // the context.
            this.evaluators = new List<AccessEvaluator>(existingInstance.evaluators);
            UpdateEvaluatorReferences(context);
        }

        public override void UpdateEvaluatorReferences(
            CopyContext context)
        {
            EvaluatorHelper.UpdateCollectionReferences(evaluators, context);
        }

        public override AccessClassification Evaluate(JulianDate date)
        {
            // For example, with n = 2 and child results Exists, Exists, Unknown, accessCount is 2
            // and unknownCount is 1. That is not AccessExists, because the unknown child could
            // make 3. Since 2 <= 2 and 2 + 1 >= 2, the result is AccessUnknown.
            int accessCount = 0;
            int unknownCount = 0;
            for (int i = 0; i < evaluators.Count; i++)
            {
                AccessEvaluator evaluator = evaluators[i];
                AccessClassification result = evaluator.Evaluate(date);
                if (result == AccessClassification.AccessExists)
                {
                    ++accessCount;
                }
                else if (result == AccessClassification.AccessUnknown)
                {
                    ++unknownCount;
                }
            }
            // With no children, n = 0 gives AccessExists and any n > 0 gives NoAccess.
            if (accessCount == this.n && unknownCount == 0)
            {
                return AccessClassification.AccessExists;
            }
            else if (accessCount <= this.n && accessCount + unknownCount >= this.n)
            {
                return AccessClassification.AccessUnknown;
            }

            // Either more than n are already satisfied, or even counting every unknown as
            // satisfied cannot reach n.
            return AccessClassification.NoAccess;
        }

        public override AccessClassification EvaluateIgnoringAvailability(JulianDate date)
        {
            // Only AccessExists results are counted, so the outcome is AccessExists or NoAccess,
            // never unknown.
            int accessCount = 0;

            for (int i = 0; i < evaluators.Count; i++)
            {
                AccessEvaluator evaluator = evaluators[i];
                AccessClassification result = evaluator.EvaluateIgnoringAvailability(date);
                if (result == AccessClassification.AccessExists)
                {
                    ++accessCount;
                }
            }

            if (accessCount == this.n)
            {
                return AccessClassification.AccessExists;
            }
            else
            {
                return AccessClassification.NoAccess;
            }
        }

        public override AccessQueryResult Evaluate(TimeIntervalCollection consideredIntervals, ITrackCalculationProgress tracker)
        {
            // Every considered span starts at zero satisfied and zero unknown.
            TimeIntervalCollection<Counts> resultCounts = consideredIntervals.AddData(new Counts());
            AverageSubCalculationProgress averageTracker = new AverageSubCalculationProgress(tracker);
            // One equally weighted sub-tracker is made per child, all before any child runs.
            ITrackCalculationProgress[] iterationTrackers = new ITrackCalculationProgress[evaluators.Count];
            for (int i = 0; i < evaluators.Count; i++)
            {
                iterationTrackers[i] = averageTracker.ForSubCalculation(1);
            }

            for (int i = 0; i < evaluators.Count; ++i)
            {
                AccessEvaluator evaluator = evaluators[i];
                ITrackCalculationProgress iterationTracker = iterationTrackers[i];

                AccessQueryResult conditionInterval = evaluator.Evaluate(consideredIntervals, iterationTracker);
                // Cancellation is checked after each child, and the whole result is then dropped
                // as null.
                if (averageTracker.CancellationPending)
                {
                    return null;
                }

                // Each piece of the current spans that lies inside this child's satisfaction
                // intervals is written back with Satisfied raised by one and Unknown unchanged. A
                // fresh Counts is built per piece instead of editing the shared data.
                TimeIntervalCollection<Counts> newSatisfiedCounts = resultCounts.Intersect(conditionInterval.SatisfactionIntervals);
                foreach (TimeInterval<Counts> satisfied in newSatisfiedCounts)
                {
                    resultCounts.Add(satisfied.ChangeData(new Counts { Satisfied = satisfied.Data.Satisfied + 1, Unknown = satisfied.Data.Unknown }));
                }

                // The same step is done for the child's unknown intervals, raising only Unknown.
                TimeIntervalCollection<Counts> newUnknownCounts = resultCounts.Intersect(conditionInterval.UnknownIntervals);
                foreach (TimeInterval<Counts> unknown in newUnknownCounts)
                {
                    resultCounts.Add(unknown.ChangeData(new Counts { Satisfied = unknown.Data.Satisfied, Unknown = unknown.Data.Unknown + 1 }));
                }
            }
            
            {
                AccessQueryResult result = new AccessQueryResult();
                // Spans that match neither branch are NoAccess and go into neither output
                // collection.
                foreach (TimeInterval<Counts> ti in resultCounts)
                {
                    if (ti.Data.Satisfied == n && ti.Data.Unknown == 0)
                    {
                        result.SatisfactionIntervals.Add(ti.RemoveData());
                    }
                    else if (ti.Data.Satisfied <= n && ti.Data.Satisfied + ti.Data.Unknown >= n)
                    {
                        result.UnknownIntervals.Add(ti.RemoveData());
                    }
                }
                // The tracker may be null; when it is set, a late cancellation still returns null,
                // and otherwise 100 is reported.
                if (tracker != null)
                {
                    if (tracker.CancellationPending)
                    {
                        result = null;
                    }
                    else
                    {
                        tracker.ReportProgress(100, null);
                    }
                }
                return result;
            }
        }

        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // Availability is not restricted at this level; IsAvailable likewise always returns
            // true.
            return TimeIntervalCollection.Infinite;
        }

        public override bool IsAvailable(JulianDate date)
        {
            return true;
        }

        public override object Clone(CopyContext context)
        {
            return new AccessQueryExactlyNEvaluator(this, context);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Children are disposed only when disposing is true.
                foreach (AccessEvaluator evaluator in evaluators)
                {
                    evaluator.Dispose();
                }
            }
        }
    }
}
