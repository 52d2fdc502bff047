using System;
using System.Collections.Generic;
using System.Text;

using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Evaluator for an AND of access queries. The three lists are parallel: entry i of each
    /// link-delay list belongs to evaluator i, and a null entry means evaluator i runs with no
    /// delay adjustment. Evaluate indexes all three by the same i, so they must always have the
    /// same length.
    /// </summary>
    internal sealed class AccessQueryAndEvaluator : AccessEvaluator
    {
        private List<AccessEvaluator> m_evaluators;

        private List<LinkDelayEvaluator> m_observerToConstraintEvaluators;

        private List<LinkDelayEvaluator> m_constraintToObserverEvaluators;

        /// <summary>
        /// Thread-safe only if every sub-evaluator in all three lists is.
        /// </summary>
        public override bool IsThreadSafe
        {
            get
            {
                return
                    EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_evaluators) &&
                    EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_constraintToObserverEvaluators) &&
                    EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_observerToConstraintEvaluators);
            }
        }

        /// <summary>
        /// Time-varying if any sub-evaluator in any of the three lists is.
        /// </summary>
        public override bool IsTimeVarying
        {
            get
            {
                return
                    EvaluatorHelper.EvaluatorCollectionIsTimeVarying(m_evaluators) ||
                    EvaluatorHelper.EvaluatorCollectionIsTimeVarying(m_constraintToObserverEvaluators) ||
                    EvaluatorHelper.EvaluatorCollectionIsTimeVarying(m_observerToConstraintEvaluators);
            }
        }

        public AccessQueryAndEvaluator(List<AccessEvaluator> evaluators)
        {
            m_evaluators = evaluators;

            // Both link-delay lists are filled with nulls so they stay index-aligned with the
            // evaluators and no adjustment is applied to any of them.
            m_constraintToObserverEvaluators = new List<LinkDelayEvaluator>(m_evaluators.Count);
            m_observerToConstraintEvaluators = new List<LinkDelayEvaluator>(m_evaluators.Count);
            for (int i = 0; i < m_evaluators.Count; ++i)
            {
                m_constraintToObserverEvaluators.Add(null);
                m_observerToConstraintEvaluators.Add(null);
            }
        }

        /// <summary>
        /// The lists are stored as given, not copied, and Dispose disposes their contents. Lengths
        /// are not checked here, so callers must pass lists of equal length.
        /// </summary>
        public AccessQueryAndEvaluator(
            List<AccessEvaluator> evaluators,
            List<LinkDelayEvaluator> observerToConstraintEvaluators,
            List<LinkDelayEvaluator> constraintToObserverEvaluators)
        {
            m_evaluators = evaluators;
            m_constraintToObserverEvaluators = constraintToObserverEvaluators;
            m_observerToConstraintEvaluators = observerToConstraintEvaluators;
        }

        private AccessQueryAndEvaluator(AccessQueryAndEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The lists are copied so that UpdateEvaluatorReferences below replaces entries in the
            // clone's lists only, leaving the original's lists untouched.
            m_evaluators = new List<AccessEvaluator>(existingInstance.m_evaluators);
            m_constraintToObserverEvaluators = new List<LinkDelayEvaluator>(existingInstance.m_constraintToObserverEvaluators);
            m_observerToConstraintEvaluators = new List<LinkDelayEvaluator>(existingInstance.m_observerToConstraintEvaluators);
            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Runs the sub-evaluators in order, each over only the intervals the earlier ones left as
        /// satisfied or unknown, so evaluators placed later see less time. Returns null if
        /// cancellation is pending on the averaged tracker.
        /// </summary>
        public override AccessQueryResult Evaluate(TimeIntervalCollection consideredIntervals, ITrackCalculationProgress tracker)
        {
            // Copied because the collection is narrowed and mutated below. Without the copy, an
            // empty evaluator list would let the final Remove alter the caller's collection.
            consideredIntervals = new TimeIntervalCollection(consideredIntervals);
            TimeIntervalCollection unknownIntervals = new TimeIntervalCollection();

            AverageSubCalculationProgress average = null;
            ITrackCalculationProgress[] progressTrackers = null;
            if (tracker != null)
            {
                // Each sub-evaluator gets an equal weight of 1.0 in the averaged progress.
                average = new AverageSubCalculationProgress(tracker);
                progressTrackers = new ITrackCalculationProgress[m_evaluators.Count];
                for (int i = 0; i < m_evaluators.Count; ++i)
                {
                    progressTrackers[i] = average.ForSubCalculation(1.0);
                }
            }

            for (int i = 0; i < m_evaluators.Count && (average == null || !average.CancellationPending); ++i)
            {
                // A using statement accepts a null resource and then disposes nothing. Otherwise
                // the adjustment cache is pushed only while this sub-evaluator runs.
                using (m_observerToConstraintEvaluators[i] == null ? null : m_observerToConstraintEvaluators[i].PushAdjustmentCache())
                {
                    TimeIntervalCollection consideredAndAvailableIntervals;
                    TimeIntervalCollection notAvailableIntervals;
                    if (m_observerToConstraintEvaluators[i] != null)
                    {
                        // These intervals are in the constraint observer's frame of reference.
                        TimeIntervalCollection constraintAvailableIntervals = m_observerToConstraintEvaluators[i].GetAvailabilityIntervals(
                            consideredIntervals);
                        // Times where the link path is unavailable cannot be judged, so they are
                        // counted as unknown.
                        notAvailableIntervals = new TimeIntervalCollection(consideredIntervals);
                        notAvailableIntervals.Remove(constraintAvailableIntervals);
                        unknownIntervals.Add(notAvailableIntervals);

                        // These intervals are in the chain observer's frame.
                        consideredAndAvailableIntervals = constraintAvailableIntervals.Intersect(consideredIntervals);
                        consideredAndAvailableIntervals = m_observerToConstraintEvaluators[i].AdjustIntervals(
                            consideredAndAvailableIntervals, true);
                    }
                    else
                    {
                        consideredAndAvailableIntervals = consideredIntervals;
                        notAvailableIntervals = TimeIntervalCollection.Empty;
                    }
                    ITrackCalculationProgress tracker2 = (progressTrackers == null) ? null : progressTrackers[i];
                    // Skipped when nothing remains to consider or the caller has cancelled.
                    // consideredIntervals then stays as it was for the next evaluator.
                    if (!consideredAndAvailableIntervals.IsEmpty && (tracker == null || !tracker.CancellationPending))
                    {
                        AccessQueryResult queryResult = m_evaluators[i].Evaluate(
                            consideredAndAvailableIntervals, tracker2);

                        // If this combination has a CancellationPending, then it probably came from the average tracker.
                        if (average != null && average.CancellationPending)
                        {
                            // Callers must treat null as a cancelled result.
                            return null;
                        }

                        if (m_constraintToObserverEvaluators[i] != null)
                        {
                            // The constraint observer frame of reference is needed for the result.
                            queryResult = new AccessQueryResult(
                                m_constraintToObserverEvaluators[i].AdjustIntervals(queryResult.SatisfactionIntervals, false),
                                m_constraintToObserverEvaluators[i].AdjustIntervals(queryResult.UnknownIntervals, false));
                        }

                        // Eliminate satisfaction+unknown from consideration
                        consideredIntervals = new TimeIntervalCollection(queryResult.SatisfactionIntervals);
                        consideredIntervals.Add(queryResult.UnknownIntervals);
                        // Unavailable spans stay in consideration so they reach the final
                        // intersect and end as unknown rather than dropping out.
                        consideredIntervals.Add(notAvailableIntervals);

                        // In AND, we combine the unknown intervals
                        unknownIntervals.Add(queryResult.UnknownIntervals);
                    }
                    else if (tracker2 != null)
                    {
                        // A skipped sub-evaluator still reports completion so the averaged
                        // progress can reach 100.
                        tracker2.ReportProgress(100, null);
                    }
                }
            }

            // If this combination has a CancellationPending, then it probably came from the average tracker.
            if (average != null && average.CancellationPending)
            {
                return null;
            }

            // Intervals that would be marked both unknown and satisfaction need to 
            // be marked unknown, because another evaluator isn't satisfied. 
            unknownIntervals = unknownIntervals.Intersect(consideredIntervals);
            // Example: start [0,10]. Evaluator 1 is satisfied on [0,6] and unknown on [6,8], which
            // leaves [0,8] considered and [6,8] unknown. Evaluator 2, run over [0,8], is satisfied
            // on [0,5] only. The unknown [6,8] intersected with [0,5] is empty, so the result is
            // satisfied on [0,5].
            consideredIntervals.Remove(unknownIntervals);
            return new AccessQueryResult(consideredIntervals, unknownIntervals);
        }

        /// <summary>
        /// Point evaluation. Any NoAccess wins at once; otherwise any unavailable link or unknown
        /// result makes the answer AccessUnknown.
        /// </summary>
        public override AccessClassification Evaluate(JulianDate date)
        {
            AccessClassification combined = AccessClassification.AccessExists;

            for (int i = 0; i < m_evaluators.Count; ++i)
            {
                JulianDate adjustedDate;
                if (m_observerToConstraintEvaluators[i] == null)
                {
                    adjustedDate = date;
                }
                else
                {
                    if (!m_observerToConstraintEvaluators[i].IsAvailable(date))
                    {
                        // The loop continues rather than returning, because a later sub-evaluator
                        // may still give NoAccess, which outranks unknown.
                        combined = AccessClassification.AccessUnknown;
                        continue;
                    }
                    adjustedDate = m_observerToConstraintEvaluators[i].AdjustDate(date, false);
                }

                AccessClassification result = m_evaluators[i].Evaluate(adjustedDate);
                if (result == AccessClassification.NoAccess)
                {
                    return AccessClassification.NoAccess;
                }
                else if (result == AccessClassification.AccessUnknown)
                {
                    combined = result;
                }
            }
            return combined;
        }

        /// <summary>
        /// Unknown results are not tracked here, so the answer is AccessExists unless some
        /// sub-evaluator returns NoAccess.
        /// </summary>
        public override AccessClassification EvaluateIgnoringAvailability(JulianDate date)
        {
            AccessClassification combined = AccessClassification.AccessExists;

            for (int i = 0; i < m_evaluators.Count; ++i)
            {
                JulianDate adjustedDate;
                if (m_observerToConstraintEvaluators[i] != null)
                {
                    adjustedDate = m_observerToConstraintEvaluators[i].AdjustDate(date, false);
                }
                else
                {
                    adjustedDate = date;
                }

                AccessClassification result = m_evaluators[i].EvaluateIgnoringAvailability(adjustedDate);
                if (result == AccessClassification.NoAccess)
                {
                    return AccessClassification.NoAccess;
                }
            }
            return combined;
        }

        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            EvaluatorHelper.UpdateCollectionReferences(m_evaluators, context);
            EvaluatorHelper.UpdateCollectionReferences(m_constraintToObserverEvaluators, context);
            EvaluatorHelper.UpdateCollectionReferences(m_observerToConstraintEvaluators, context);
        }

        /// <summary>
        /// The composite is always reported available. Link-path unavailability is folded into the
        /// unknown intervals by Evaluate instead.
        /// </summary>
        public override bool IsAvailable(JulianDate date)
        {
            return true;
        }

        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            return TimeIntervalCollection.Infinite;
        }

        public override object Clone(CopyContext context)
        {
            return new AccessQueryAndEvaluator(this, context);
        }

        /// <summary>
        /// Disposes every sub-evaluator. Evaluator entries are assumed non-null; link-delay entries
        /// may be null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (AccessEvaluator evaluator in m_evaluators)
                {
                    evaluator.Dispose();
                }
                foreach (LinkDelayEvaluator evaluator in m_observerToConstraintEvaluators)
                {
                    if (evaluator != null)
                    {
                        evaluator.Dispose();
                    }
                }
                foreach (LinkDelayEvaluator evaluator in m_constraintToObserverEvaluators)
                {
                    if (evaluator != null)
                    {
                        evaluator.Dispose();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A query to combine multiple queries using boolean logic.
    /// </summary>
    public sealed class AccessQueryAnd : AccessQuery, ICompositeAccessQuery
    {
        /// <summary>
        /// Gets the subqueries that are combined by this query.
        /// </summary>
        public AccessQueryCollection Queries
        {
            get { return m_queries; }
        }
        private AccessQueryCollection m_queries = new AccessQueryCollection();

        /// <summary>
        /// Default constructor. Queries must be added.
        /// </summary>
        public AccessQueryAnd()
        {
        }

        /// <summary>
        /// Construct using two queries as the starting point.
        /// </summary>
        /// <param name="first">The first query, for easy chaining.</param>
        /// <param name="second">The second query, for easy chaining.</param>
        public AccessQueryAnd(AccessQuery first, AccessQuery second)
        {
            m_queries.Add(first);
            m_queries.Add(second);
        }

        /// <summary>
        /// Construct using an enumerable collection of queries as the starting point.
        /// </summary>
        /// <param name="queries">The queries to add to the collection.</param>
        public AccessQueryAnd(IEnumerable<AccessQuery> queries)
        {
            m_queries.AddRange(queries);
        }

        /// <summary>
        /// Construct using an array of queries as the starting point.
        /// </summary>
        /// <param name="queries">The queries to add to the collection.</param>
        public AccessQueryAnd(params AccessQuery[] queries)
        {
            m_queries.AddRange(queries);
        }

        /// <summary>
        /// UpdateReference returns the same collection when the context has no mapping for it.
        /// Cloning in that case keeps the copy from sharing a mutable query collection with the
        /// original.
        /// </summary>
        private AccessQueryAnd(AccessQueryAnd existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_queries = context.UpdateReference(existingInstance.m_queries);
            if (ReferenceEquals(m_queries, existingInstance.m_queries))
            {
                m_queries = (AccessQueryCollection)existingInstance.m_queries.Clone(context);
            }
        }

        /// <summary>
        /// Enumerates the child dependencies of this definitional object.
        /// </summary>
        /// <param name="enumerator">The enumerator to be called with each child dependency encountered.
        /// Invoke this enumerator with <c>null</c> to enumerate the child dependencies.</param>
        protected override void EnumerateDependenciesOfAccessQueryDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_queries);
        }

        /// <summary>
        /// Computes the hashcode of this definitional object based on its current state.
        /// </summary>
        /// <returns>The definitional hashcode of this instance at the time of this method call.</returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            return HashCode.Combine(-955263577, GetDefinitionHashCode(m_queries));
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="context">The context being used to control the cloning of this object.</param>
        /// <returns>A new instance that is a clone of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new AccessQueryAnd(this, context);
        }

        /// <summary>
        /// Called to force all referenced objects to be frozen when this instance is frozen.
        /// </summary>
        protected override void FreezeAggregatedObjects()
        {
            m_queries.Freeze();
        }

        /// <summary>
        /// Checks whether the given <see cref="AccessQuery"/> has the same settings as this instance.
        /// </summary>
        /// <param name="other">When this method returns true, the other <see cref="AccessQuery"/> instance to
        /// compare to.</param>
        /// <returns><c>True</c> if the AcessQuerys have the same settings; <c>False</c> otherwise.</returns>
        protected override bool CheckForSameDefinition(AccessQuery other)
        {
            // Order-sensitive: the same subqueries in a different order are not the same
            // definition.
            AccessQueryAnd typedObject = other as AccessQueryAnd;
            bool isSame = typedObject != null && m_queries.Count == typedObject.m_queries.Count;
            for (int i = 0; isSame && i < m_queries.Count; ++i)
            {
                AccessQuery ourQuery = m_queries[i];
                AccessQuery theirQuery = typedObject.m_queries[i];
                isSame = DefinitionalObject.AreSameDefinition(ourQuery, theirQuery);
            }

            return isSame;
        }

        /// <summary>
        /// A number corresponding to the amount of effort required to evaluate this query. Simpler queries have
        /// lower values. This is used when constructing evaluators from an
        /// <see cref="AccessQueryAnd"/>. For instance, if you had the query "SensorFoV And LineOfSight", then
        /// you probably want to evaluate the LineOfSight first because it is easier to calculate.
        /// </summary>
        /// <returns>An approximation of how costly (aka slow) this access query is to evaluate.</returns>
        public override int GetEvaluationOrder()
        {
            // Sorted ascending so the cheapest query counts in full and each costlier one counts
            // half as much as the one before; integer division truncates. Example: orders 80, 10,
            // 40 sort to 10, 40, 80 and give 10 + 40/2 + 80/4 = 50.
            AccessQuery[] queryArray = new AccessQuery[Queries.Count];
            Queries.CopyTo(queryArray, 0);
            Array.Sort(queryArray, (first, second) =>
            {
                return first.GetEvaluationOrder().CompareTo(second.GetEvaluationOrder());
            });

            int i = 1;
            int combined = 0;
            foreach (AccessQuery query in queryArray)
            {
                combined += query.GetEvaluationOrder() / i;
                i *= 2;
            }

            return combined;
        }

        /// <summary>
        /// Converts this query to Disjunctive Normal Form. Queries in DNF contain no AccessQueryOrs 
        /// inside the AccessQueryAnds.
        /// </summary>
        /// <returns>This instance if none of its subqueries needs to be reworked.  Otherwise
        /// an equivalent query with its subqueries ensured to be in DNF.</returns>
        public override AccessQuery ToDisjunctiveNormalForm()
        {
            List<AccessQueryOr> ors = new List<AccessQueryOr>();
            ICompositeAccessQuery calculate = null;
            List<AccessQuery> everythingElse = new List<AccessQuery>();

            bool requiresRework = false;

            foreach (AccessQuery query in m_queries)
            {
                AccessQuery dnfQuery = query.ToDisjunctiveNormalForm();
                AccessQueryAnd typedDnfQuery = dnfQuery as AccessQueryAnd;
                // A changed subquery, or a nested AND that needs flattening, forces a rebuild.
                if (!ReferenceEquals(dnfQuery, query) || typedDnfQuery != null)
                {
                    requiresRework = true;
                }
                AccessQueryOr typedQuery = dnfQuery as AccessQueryOr;
                ICompositeAccessQuery typedRecalculate = dnfQuery as ICompositeAccessQuery;
                if (typedQuery != null)
                {
                    requiresRework = true;
                    ors.Add(typedQuery);
                }
                else if (typedDnfQuery == null && calculate == null && typedRecalculate != null)
                {
                    requiresRework = true;
                    calculate = typedRecalculate;
                }
                else
                {
                    AddQuery(everythingElse, dnfQuery);
                }
            }

            // Returning this same instance is what CreateEvaluator checks with ReferenceEquals to
            // stop recursing.
            if (!requiresRework)
            {
                return this;
            }

            // Distributes the AND over the ORs. Example: (A | B) & (C | D) & E gives (E & A & C) |
            // (E & B & C) | (E & A & D) | (E & B & D).
            if (ors.Count > 0)
            {
                List<AccessQuery> queries = new List<AccessQuery>();
                Distributor distributed = new Distributor(everythingElse, ors);
                foreach (AccessQueryAnd dnf in distributed)
                {
                    if (calculate != null)
                    {
                        // Each product term gets its own clone of the composite, and each child
                        // gets its own clone of the term, so adding to Queries never alters a
                        // shared instance. The composite must also implement ICloneWithContext or
                        // the cast throws.
                        ICompositeAccessQuery calculateDistributed = (ICompositeAccessQuery)((ICloneWithContext)calculate).Clone(new CopyContext());
                        for (int i2 = 0; i2 < calculateDistributed.Queries.Count; ++i2)
                        {
                            AccessQueryAnd combination = (AccessQueryAnd)dnf.Clone(new CopyContext());
                            combination.Queries.Add(calculateDistributed.Queries[i2]);
                            calculateDistributed.Queries[i2] = combination.ToDisjunctiveNormalForm();
                        }
                        queries.Add((AccessQuery)calculateDistributed);
                    }
                    else
                    {
                        queries.Add(dnf.ToDisjunctiveNormalForm());
                    }
                }

                return new AccessQueryOr(queries);
            }
            else if (calculate != null)
            {
                ICompositeAccessQuery calculateDistributed = (ICompositeAccessQuery)((ICloneWithContext)calculate).Clone(new CopyContext());
                for (int i = 0; i < calculateDistributed.Queries.Count; ++i)
                {
                    // The remaining terms are ANDed into each child of a clone of the composite,
                    // so the composite held by this query is left unchanged.
                    AccessQueryAnd combination = new AccessQueryAnd(everythingElse);
                    combination.Queries.Add(calculateDistributed.Queries[i]);
                    calculateDistributed.Queries[i] = combination.ToDisjunctiveNormalForm();
                }
                return (AccessQuery)calculateDistributed;
            }

            // Reached when only flattening or rewritten subqueries required a rebuild; the result
            // holds no nested ANDs.
            return new AccessQueryAnd(everythingElse);
        }

        /// <summary>
        /// Flattens nested ANDs recursively, since A &amp; (B &amp; C) equals A &amp; B &amp; C.
        /// </summary>
        private void AddQuery(List<AccessQuery> collection, AccessQuery query)
        {
            AccessQueryAnd typedQuery = query as AccessQueryAnd;
            if (typedQuery != null)
            {
                foreach (AccessQuery subQuery in typedQuery.Queries)
                {
                    AddQuery(collection, subQuery);
                }
            }
            else
            {
                collection.Add(query);
            }
        }

        /// <summary>
        /// Constructs an access evaluator from this query.
        /// </summary>
        /// <param name="timeObserver">The observer providing the iteration times when this calculation should be performed.</param>
        /// <param name="group">
        /// The <see cref="EvaluatorGroup"/> in which to look for and store the existing/new evaluator.
        /// This is used so that the same evaluator Clone()-ed evaluators are shared.
        /// Using <c>null</c> means don't look for existing evaluators.
        /// </param>
        /// <returns>A thread-safe evaluator for use in multiple calculations.</returns>
        /// <remarks>
        /// If your link-oriented query requires a time observer, you must provide it to this method or it will fail by throwing
        /// an <see cref="ArgumentException"/> saying the time observer cannot be null.  You can use <see
        /// cref="AccessConstraint.LinkConstraintRequiresTimeObserver"/> to determining if you have link queries in your access
        /// query.  This method also throws InvalidOperationException if no path between link constrained objects can be
        /// found.
        /// </remarks>
        public override AccessEvaluator GetEvaluator(IServiceProvider timeObserver, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            // Creation goes through the group so an evaluator already made there for this query is
            // shared.
            return group.CreateEvaluator<AccessEvaluator, IServiceProvider>(CreateEvaluator, timeObserver);
        }
        private AccessEvaluator CreateEvaluator(EvaluatorGroup group, System.IServiceProvider timeObserver)
        {
            bool requiresObserver = false;

            // If DNF rewrote the query, the rewritten form builds the evaluator; otherwise the AND
            // itself is built below.
            AccessQuery dnf = ToDisjunctiveNormalForm();
            if (!ReferenceEquals(dnf, this))
            {
                return dnf.GetEvaluator(timeObserver, group);
            }

            LinkGraph linkGraph = new LinkGraph();

            // Create the link graph.
            for (int i = 0; i < Queries.Count; ++i)
            {
                AccessQuery query = Queries[i];
                // A NOT is unwrapped only to find the constrained object or link.
                AccessQueryNot notQuery = query as AccessQueryNot;
                if (notQuery != null)
                {
                    query = notQuery.InvertedQuery;
                }
                ILinkConstraint linkConstraint = query as ILinkConstraint;
                if (linkConstraint != null)
                {
                    linkGraph.AddLink(linkConstraint.ConstrainedLink);
                    // Once one link constraint needs an observer, the rest need not be checked.
                    if (!requiresObserver)
                    {
                        requiresObserver = AccessConstraint.LinkConstraintRequiresTimeObserver(linkConstraint, group);
                    }
                }
            }

            if (requiresObserver && timeObserver == null)
            {
                throw new ArgumentNullException(CoreLocalization.NullTimeObserver);
            }

            List<LinkDelayEvaluator> constraintToObserverEvaluators = new List<LinkDelayEvaluator>(Queries.Count);
            List<LinkDelayEvaluator> observerToConstraintEvaluators = new List<LinkDelayEvaluator>(Queries.Count);
            List<AccessEvaluator> evaluators = new List<AccessEvaluator>(Queries.Count);

            // Sort queries to improve performance of query evaluators.
            AccessQuery[] queryArray = new AccessQuery[Queries.Count];
            Queries.CopyTo(queryArray, 0);
            // Cheapest first, matching the narrowing in AccessQueryAndEvaluator.Evaluate, where
            // later evaluators run only over what earlier ones left. Array.Sort is unstable, so
            // queries with equal orders may come out in any order.
            Array.Sort(queryArray, (first, second) =>
            {
                return first.GetEvaluationOrder().CompareTo(second.GetEvaluationOrder());
            });

            for (int i = 0; i < queryArray.Length; ++i)
            {
                AccessQuery query = queryArray[i];
                AccessQueryNot notQuery = query as AccessQueryNot;
                if (notQuery != null)
                {
                    query = notQuery.InvertedQuery;
                }
                ISingleObjectConstraint singleObjectConstraint = query as ISingleObjectConstraint;
                ILinkConstraint linkConstraint = query as ILinkConstraint;

                System.IServiceProvider evaluatesFrom = timeObserver;
                LinkDelayEvaluator constraintToObserverEvaluator = null;
                LinkDelayEvaluator observerToConstraintEvaluator = null;
                // Without a time observer, no delay evaluators are built and each query is
                // evaluated from a null observer.
                if (timeObserver != null)
                {
                    if (singleObjectConstraint != null)
                    {
                        evaluatesFrom = singleObjectConstraint.ConstrainedObject;
                        // A constraint on the time observer itself needs no path. Direction is
                        // ignored in the search; a null path means the objects are not connected,
                        // and an empty path adds no delay.
                        if (linkGraph != null && !ReferenceEquals(timeObserver, singleObjectConstraint.ConstrainedObject))
                        {
                            LinkPath path = linkGraph.FindShortestPath(timeObserver, singleObjectConstraint.ConstrainedObject, LinkGraphDirection.Ignore);
                            if (path == null)
                            {
                                throw new InvalidOperationException(CoreLocalization.NoPathBetweenObservers);
                            }
                            if (path.Count != 0)
                            {
                                observerToConstraintEvaluator = new AddDelaysEvaluator(group, timeObserver, path);
                                // The same path object is reversed in place to build the opposite
                                // direction.
                                path.Reverse();
                                constraintToObserverEvaluator = new AddDelaysEvaluator(group, evaluatesFrom, path);
                            }
                        }
                    }
                    else if (linkConstraint != null)
                    {
                        if (linkConstraint.ConstrainedLink == null)
                        {
                            throw new PropertyInvalidException(
                                "ConstrainedLink",
                                PropertyInvalidException.PropertyCannotBeNull);
                        }
                        ILinkService linkService = LinkHelper.GetLinkService(linkConstraint.ConstrainedLink);
                        evaluatesFrom = linkService.Transmitter;
                        if (linkGraph != null)
                        {
                            LinkPath path = linkGraph.FindShortestPath(timeObserver, linkService.Transmitter, LinkGraphDirection.Ignore);
                            if (path == null)
                            {
                                throw new InvalidOperationException(CoreLocalization.NoPathBetweenObservers);
                            }
                            // If the path to the transmitter ends with the constrained link
                            // itself, the constraint is evaluated from the receiver. That final
                            // hop is dropped, so the delays cover only the hops from the observer
                            // to the receiver.
                            if (path.Count > 0 && ReferenceEquals(linkService, path[path.Count - 1]))
                            {
                                evaluatesFrom = linkService.Receiver;
                                path.RemoveAt(path.Count - 1);
                            }
                            if (path.Count != 0)
                            {
                                observerToConstraintEvaluator = new AddDelaysEvaluator(group, timeObserver, path);
                                path.Reverse();
                                constraintToObserverEvaluator = new AddDelaysEvaluator(group, evaluatesFrom, path);
                            }
                        }
                    }
                    else
                    {
                        // Neither a single-object nor a link constraint: evaluated from the time
                        // observer with no delay.
                        constraintToObserverEvaluator = null;
                        observerToConstraintEvaluator = null;
                        evaluatesFrom = timeObserver;
                    }
                }

                // Built from queryArray[i], not the unwrapped query, so a NOT keeps its inversion.
                AccessEvaluator queryEvaluator = queryArray[i].GetEvaluator(evaluatesFrom, group);
                evaluators.Add(queryEvaluator);
                // All three lists receive exactly one entry per query, keeping them index-aligned.
                constraintToObserverEvaluators.Add(constraintToObserverEvaluator);
                observerToConstraintEvaluators.Add(observerToConstraintEvaluator);
            }

            return new AccessQueryAndEvaluator(evaluators, observerToConstraintEvaluators, constraintToObserverEvaluators);
        }

        /// <summary>
        /// Returns a string representation of this query.
        /// </summary>
        /// <returns>A string representation of this query.</returns>
        public override string ToString()
        {
            // Produces "(A & B & C)". An AND with no subqueries gives "()".
            StringBuilder builder = new StringBuilder();
            builder.Append("(");
            for (int i = 0; i < m_queries.Count; ++i)
            {
                if (i != 0)
                {
                    builder.Append(" & ");
                }
                builder.Append(m_queries[i].ToString());
            }
            builder.Append(")");
            return builder.ToString();
        }


        /// <summary>
        /// Enumerates the cross product of one choice from each OR, each ANDed with all the other
        /// terms. Terms are produced lazily as the caller iterates.
        /// </summary>
        private class Distributor : IEnumerable<AccessQueryAnd>
        {
            List<AccessQuery> m_everythingElse;

            List<AccessQueryOr> m_ors;

            public Distributor(List<AccessQuery> everythingElse, List<AccessQueryOr> ors)
            {
                m_everythingElse = everythingElse;
                // Empty ORs are removed because Queries[counters[i]] would fail on them.
                m_ors = new List<AccessQueryOr>(ors);
                m_ors.RemoveAll(or => or.Queries.Count == 0);
            }

            public IEnumerator<AccessQueryAnd> GetEnumerator()
            {
                // counters works like an odometer. counters[i] picks the child of m_ors[i], and
                // counters[0] turns fastest.
                int[] counters = new int[m_ors.Count];

                List<AccessQuery> pieces = new List<AccessQuery>(m_everythingElse.Count + m_ors.Count);
                pieces.AddRange(m_everythingElse);
                for (int i = 0; i < m_ors.Count; ++i)
                {
                    pieces.Add(null);
                }

                // The first everythingElse.Count slots stay fixed; only the OR slots change
                // between terms.
                int startIndex = m_everythingElse.Count;

                // With no ORs left, nothing is yielded.
                if (counters.Length == 0)
                {
                    yield break;
                }

                while (true)
                {
                    for (int i = 0; i < m_ors.Count; ++i)
                    {
                        pieces[startIndex + i] = m_ors[i].Queries[counters[i]];
                    }

                    yield return new AccessQueryAnd(pieces);

                    // Carry: an index that reaches its OR's count resets all lower indexes to 0
                    // and increments the next one. Example with ORs of 2 and 3 children: (0,0),
                    // (1,0), (0,1), (1,1), (0,2), (1,2); the carry past the last OR then ends the
                    // loop after 6 terms.
                    counters[0]++;
                    int j = 0;
                    while (counters[j] >= m_ors[j].Queries.Count)
                    {
                        ++j;
                        if (j >= counters.Length)
                        {
                            break;
                        }
                        for (int i = 0; i < j; ++i)
                        {
                            counters[i] = 0;
                        }
                        counters[j]++;
                    }

                    if (j >= counters.Length)
                    {
                        break;
                    }
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
