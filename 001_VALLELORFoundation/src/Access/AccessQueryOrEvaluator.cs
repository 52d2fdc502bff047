/*
 * Combines child access evaluators with a logical OR. Access exists where any child is satisfied.
 * It is unknown where some child is unknown and none is satisfied, and absent elsewhere. The
 * constructor builds the children in ascending evaluation order and flattens nested OR evaluators
 * into one list. The interval method runs the children in turn, removing spans already satisfied
 * from what later children are asked about. The point methods stop at the first child that reports
 * access. Thread safety and time variation are taken from the children.
 */
using System.Collections.Generic;
using System;
using System.Text;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    internal sealed class AccessQueryOrEvaluator : AccessEvaluator
    {
        private List<AccessEvaluator> evaluators;

        public override bool IsThreadSafe
        {
            get { return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(evaluators); }
        }

        public override bool IsTimeVarying
        {
            get { return EvaluatorHelper.EvaluatorCollectionIsTimeVarying(evaluators); }
        }

        public AccessQueryOrEvaluator(EvaluatorGroup group, AccessQueryOr or, IServiceProvider timeObserver)
        {
            AccessQuery[] queries = new AccessQuery[or.Queries.Count];
            or.Queries.CopyTo(queries, 0);
            // Children end up ordered ascending by GetEvaluationOrder, which is also the order the
            // interval method narrows the search in.
            Array.Sort(queries,
                delegate(AccessQuery first, AccessQuery second)
                {
                    return first.GetEvaluationOrder().CompareTo(second.GetEvaluationOrder());
                });

            evaluators = new List<AccessEvaluator>(queries.Length);
            foreach (AccessQuery query in queries)
            {
                AccessEvaluator evaluator = query.GetEvaluator(timeObserver, group);
                // Built children go through AddSubEvaluator, so for sub-queries A and (B | C) the
                // child list becomes A, B, C.
                AddSubEvaluator(evaluator);
            }
        }

        // Adds the evaluator, unless it is itself an AccessQueryOrEvaluator, in which case it
        // recursively ensures any AccessQueryOrEvaluators in *its* sub-evaluators are "promoted"
        // to being sub-evaluators of this.
        private void AddSubEvaluator(AccessEvaluator evaluator)
        {
            // A nested OR evaluator is not kept itself; its children are added recursively in
            // their existing order.
            AccessQueryOrEvaluator orEvaluator = evaluator as AccessQueryOrEvaluator;
            
            if (orEvaluator != null)
            {
                foreach (AccessEvaluator subEvaluator in orEvaluator.evaluators)
                {
                    AddSubEvaluator(subEvaluator);
                }
            }
            else
            {
                evaluators.Add(evaluator);
            }
        }

        private AccessQueryOrEvaluator(AccessQueryOrEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The new instance shares the same child list contents until they are remapped through
            // the context.
            evaluators = new List<AccessEvaluator>(existingInstance.evaluators);
            UpdateEvaluatorReferences(context);
        }

        public override void UpdateEvaluatorReferences(
            CopyContext context)
        {
            EvaluatorHelper.UpdateCollectionReferences(evaluators, context);
        }

        public override AccessQueryResult Evaluate(TimeIntervalCollection consideredIntervals, ITrackCalculationProgress tracker)
        {
            AccessQueryResult result = new AccessQueryResult();
            // This working copy is narrowed after each child.
            TimeIntervalCollection reducedConsideredIntervals = new TimeIntervalCollection(consideredIntervals);
            AverageSubCalculationProgress averageTracker = new AverageSubCalculationProgress(tracker);
            ITrackCalculationProgress[] iterationTrackers = new ITrackCalculationProgress[evaluators.Count];
            for (int i = 0; i < evaluators.Count; i++)
            {
                iterationTrackers[i] = averageTracker.ForSubCalculation(1);
            }

            // The loop ends early if the averaged tracker reports cancellation. A cancellation on
            // the caller's tracker after a child returns null at once.
            for (int i = 0; i < evaluators.Count && !averageTracker.CancellationPending; ++i)
            {
                ITrackCalculationProgress iterationTracker = iterationTrackers[i];

                AccessEvaluator evaluator = evaluators[i];
                AccessQueryResult evaluatorResult = evaluator.Evaluate(reducedConsideredIntervals, iterationTracker);
                if (tracker != null && tracker.CancellationPending)
                {
                    return null;
                }

                result.SatisfactionIntervals.Add(evaluatorResult.SatisfactionIntervals);
                result.UnknownIntervals.Add(evaluatorResult.UnknownIntervals);

                // For example, with considered interval [0,10] and a first child satisfied on
                // [2,5], the next child is asked only about what remains of [0,10] outside [2,5].
                reducedConsideredIntervals.RemoveLeavingEndpoints(result.SatisfactionIntervals);
            }

            if (tracker != null)
            {
                if (tracker.CancellationPending)
                {
                    return null;
                }
                
                tracker.ReportProgress(100, null);
            }

            // A span satisfied by one child and unknown for another counts as satisfied, so
            // satisfied spans are cut out of the unknown ones.
            result.UnknownIntervals.Remove(result.SatisfactionIntervals);
            return result;
        }

        public override AccessClassification Evaluate(JulianDate date)
        {
            // For example, results NoAccess, Unknown, Exists return AccessExists at the third
            // child. Results NoAccess, Unknown end as AccessUnknown. With no children the result
            // is NoAccess.
            AccessClassification result = AccessClassification.NoAccess;

            foreach (AccessEvaluator evaluator in evaluators)
            {
                AccessClassification evaluatorResult = evaluator.Evaluate(date);
                if (evaluatorResult == AccessClassification.AccessExists)
                {
                    return AccessClassification.AccessExists;
                }
                else if (evaluatorResult == AccessClassification.AccessUnknown)
                {
                    result = evaluatorResult;
                }
            }

            return result;
        }

        public override AccessClassification EvaluateIgnoringAvailability(JulianDate date)
        {
            // Only AccessExists counts here, so the result is AccessExists or NoAccess.
            AccessClassification result = AccessClassification.NoAccess;

            foreach (AccessEvaluator evaluator in evaluators)
            {
                AccessClassification evaluatorResult = evaluator.EvaluateIgnoringAvailability(date);
                if (evaluatorResult == AccessClassification.AccessExists)
                {
                    return AccessClassification.AccessExists;
                }
            }

            return result;
        }

        public override bool IsAvailable(JulianDate date)
        {
            return true;
        }

        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // Availability is not restricted at this level, matching IsAvailable.
            return TimeIntervalCollection.Infinite;
        }

        public override object Clone(CopyContext context)
        {
            return new AccessQueryOrEvaluator(this, context);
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

        public override string ToString()
        {
            // Children whose strings are A and B give "(A | B)". No children give "()".
            StringBuilder str = new StringBuilder();
            str.Append("(");
            foreach (AccessEvaluator evaluator in evaluators)
            {
                if (str.Length > 1)
                {
                    str.Append(" | ");
                }
                str.Append(evaluator.ToString());
            }
            str.Append(")");
            return str.ToString();
        }
    }
}
