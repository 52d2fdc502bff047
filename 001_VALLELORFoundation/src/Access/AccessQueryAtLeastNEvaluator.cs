/*
 * Decides whether at least N of a set of access sub-queries hold, either at a single date or
 * across time intervals, where each sub-query gives access, no access or unknown. The constructor
 * builds one child evaluator per sub-query, ordered by evaluation order, and each evaluation walks
 * that list, stopping early once the answer is settled. The interval form tallies satisfied and
 * unknown counts per span and drops spans from further evaluation once they are decided. The
 * evaluator itself reports unlimited availability and disposes its children.
 */
using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Access;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// <p class="Warning">This API is for infrastructure only and is not intended for direct use.</p>
    /// </summary>
    internal sealed class AccessQueryAtLeastNEvaluator : AccessEvaluator
    {
        /// <summary>
        /// Child evaluators, ordered as sorted in the constructor, so cheaper queries run first and
        /// can end a loop early.
        /// </summary>
        private List<AccessEvaluator> _evaluators;
        /// <summary>
        /// Required number of satisfied sub-queries; zero means access always exists.
        /// </summary>
        private int _n;

        public override bool IsThreadSafe => EvaluatorHelper.EvaluatorCollectionIsThreadSafe(_evaluators);

        public override bool IsTimeVarying => true;

        public AccessQueryAtLeastNEvaluator(EvaluatorGroup group, AccessQueryAtLeastN atLeastN, IServiceProvider timeObserver)
        {
            AccessQuery[] queries = new AccessQuery[atLeastN.Queries.Count];
            atLeastN.Queries.CopyTo(queries, 0);
            Array.Sort(queries, (first, second) => first.GetEvaluationOrder().CompareTo(second.GetEvaluationOrder())); // sort by evaluation order
            _n = atLeastN.N;
            _evaluators = new List<AccessEvaluator>(queries.Length);
            for (int i = 0; i < queries.Length; ++i)
                _evaluators.Add(queries[i].GetEvaluator(timeObserver, group));
        }

        /// <summary>
        /// Copies the list itself, then remaps each entry through the copy context so the clone
        /// refers to copied child evaluators rather than the originals.
        /// </summary>
        public AccessQueryAtLeastNEvaluator(AccessQueryAtLeastNEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            _n = existingInstance._n;
            _evaluators = new List<AccessEvaluator>(existingInstance._evaluators);
            UpdateEvaluatorReferences(context);
        }

        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            EvaluatorHelper.UpdateCollectionReferences(_evaluators, context);
        }

        public override AccessClassification Evaluate(JulianDate date)
        {
            if (_n == 0)
                return AccessClassification.AccessExists;

            // we evaluate the queries in order from easiest to hardest, and keep track of how many have definitively passed.
            // if we get to the point where there are not enough errors remaining to get to N passing queries, then we've determined the result is FALSE
            // if instead we reach N passed + unknown queries, we've determined the result is UNKNOWN
            int passCount = 0;
            int failCount = 0;
            int unknownCount = 0;
            // Stops once N have passed, or once failures exceed Count - N so that N passes are out
            // of reach; with 5 evaluators and N = 3, three failures end the loop.
            for (int i = 0; i < _evaluators.Count && (passCount < _n && failCount < _evaluators.Count - _n + 1); ++i)
            {
                AccessEvaluator evaluator = _evaluators[i];
                AccessClassification result = evaluator.Evaluate(date);
                if (result == AccessClassification.AccessExists)
                    ++passCount;
                else if (result == AccessClassification.AccessUnknown)
                    ++unknownCount;
                else
                    ++failCount;
            }

            // Unknowns count toward a possible pass, so 2 passes plus 1 unknown with N = 3 gives
            // AccessUnknown rather than NoAccess.
            if (passCount >= _n)
                return AccessClassification.AccessExists;
            else if (passCount + unknownCount >= _n)
                return AccessClassification.AccessUnknown;
            else
                return AccessClassification.NoAccess;
        }

        public override AccessClassification EvaluateIgnoringAvailability(JulianDate date)
        {
            if (_n == 0)
                return AccessClassification.AccessExists;

            // unlike the other evaluators, we evaluate all of the subqueries ignoring availability, 
            // because it is possible that they are not available during this time while we are, and we are to evaluate ignoring availability
            int passCount = 0;
            int failCount = 0;
            for (int i = 0; i < _evaluators.Count && passCount < _n; ++i)
            {
                AccessEvaluator evaluator = _evaluators[i];
                AccessClassification result = evaluator.EvaluateIgnoringAvailability(date);
                // Here, anything other than AccessExists counts as a failure, so this form returns
                // only AccessExists or NoAccess.
                if (result == AccessClassification.AccessExists)
                    ++passCount;
                else
                    ++failCount;
            }

            if (passCount >= _n)
                return AccessClassification.AccessExists;
            else
                return AccessClassification.NoAccess;
        }

        public override AccessQueryResult Evaluate(TimeIntervalCollection consideredIntervals, ITrackCalculationProgress tracker)
        {
            if (_n == 0)
                return new AccessQueryResult(consideredIntervals, TimeIntervalCollection.Empty);

            // Works on a copy so the caller's collection is untouched while decided spans are
            // removed below.
            consideredIntervals = new TimeIntervalCollection(consideredIntervals);
            // Each considered span starts with zero satisfied and zero unknown.
            TimeIntervalCollection<Counts> accumulatedIntervals = consideredIntervals.AddData(new Counts());
            AverageSubCalculationProgress averageProgressTracker = new AverageSubCalculationProgress(tracker);
            // Each child gets an equal-weight share of the overall progress.
            ITrackCalculationProgress[] progressTrackers = new ITrackCalculationProgress[_evaluators.Count];
            for (int i = 0; i < _evaluators.Count; ++i)
                progressTrackers[i] = averageProgressTracker.ForSubCalculation(1);

            // Later children are evaluated only over spans still undecided, so the loop ends early
            // once every span is settled or cancellation is requested.
            for (int r = 0; r < _evaluators.Count && !consideredIntervals.IsEmpty && !averageProgressTracker.CancellationPending; ++r)
            {
                AccessEvaluator evaluator = _evaluators[r];
                ITrackCalculationProgress progressTracker = progressTrackers[r];
                // A cancelled child run makes the whole evaluation return null.
                AccessQueryResult result = evaluator.Evaluate(consideredIntervals, progressTracker);
                if (averageProgressTracker.CancellationPending)
                    return null;

                // The intersected span is added back with a new Counts object carrying the
                // satisfied count plus one, instead of the existing object being changed in place.
                TimeIntervalCollection<Counts> satisfactionIntersections = accumulatedIntervals.Intersect(result.SatisfactionIntervals);
                foreach (TimeInterval<Counts> interval in satisfactionIntersections)
                {
                    Counts updatedCounts = new Counts();
                    updatedCounts.Satisfied = interval.Data.Satisfied + 1;
                    updatedCounts.Unknown = interval.Data.Unknown;
                    accumulatedIntervals.Add(interval.ChangeData(updatedCounts));

                    // Reaching N passes settles the span as satisfied, so no later child needs to
                    // evaluate it.
                    if (updatedCounts.Satisfied >= _n)
                        consideredIntervals.RemoveLeavingEndpoints(interval.RemoveData());
                }

                TimeIntervalCollection<Counts> unknownIntersecions = accumulatedIntervals.Intersect(result.UnknownIntervals);
                foreach (TimeInterval<Counts> interval in unknownIntersecions)
                {
                    Counts updatedCounts = new Counts();
                    updatedCounts.Satisfied = interval.Data.Satisfied;
                    updatedCounts.Unknown = interval.Data.Unknown + 1;
                    accumulatedIntervals.Add(interval.ChangeData(updatedCounts));
                    
                    // Failures so far are the children processed (r + 1) minus those that
                    // satisfied or were unknown; e.g. after 3 children with 0 satisfied and 1
                    // unknown, fails = 2.
                    int fails = (r + 1) - updatedCounts.Satisfied - updatedCounts.Unknown;
                    // More than Count - N failures means even counting unknowns N cannot be
                    // reached, so the span is dropped from consideration.
                    if (fails > _evaluators.Count - _n)
                        consideredIntervals.RemoveLeavingEndpoints(interval.RemoveData());
                }
            }

            AccessQueryResult queryResult = new AccessQueryResult();
            // Spans with N satisfied become satisfaction intervals, spans reaching N only with
            // unknowns become unknown intervals, and the rest appear in neither, meaning no
            // access.
            foreach (TimeInterval<Counts> interval in accumulatedIntervals)
            {
                if (interval.Data.Satisfied >= _n)
                    queryResult.SatisfactionIntervals.Add(interval.RemoveData());
                else if (interval.Data.Satisfied + interval.Data.Unknown >= _n)
                    queryResult.UnknownIntervals.Add(interval.RemoveData());
            }

            // The final 100 percent report is sent only when a tracker exists and no cancellation
            // is pending; otherwise the result is null.
            if (tracker != null)
            {
                if (tracker.CancellationPending)
                    queryResult = null;
                else
                    tracker.ReportProgress(100, null);
            }

            return queryResult;
        }

        /// <summary>
        /// Availability is always the whole timeline; the children's own availability is not taken
        /// into account here.
        /// </summary>
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return TimeIntervalCollection.Infinite;
        }

        public override bool IsAvailable(JulianDate date)
        {
            return true;
        }

        public override object Clone(CopyContext context)
        {
            return new AccessQueryAtLeastNEvaluator(this, context);
        }

        /// <summary>
        /// Child evaluators are disposed with this one only on the explicit dispose path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (AccessEvaluator evaluator in _evaluators)
                    evaluator.Dispose();
            }
        }

        /// <summary>
        /// Running tallies for one time span: how many children processed so far were satisfied
        /// there and how many were unknown.
        /// </summary>
        private class Counts
        {
            public int Satisfied;
            public int Unknown;
        }
    }
}
