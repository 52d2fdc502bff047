using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Infrastructure.Threading;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// An access evaluator that corresponds to an <see cref="AccessConstraint"/>.
    /// </summary>
    internal sealed class AccessQueryConstraintEvaluator : AccessEvaluator, ICachingEvaluator
    {
        /// <summary>
        /// The underlying constraint evaluator. It works in the constraint-required observer's
        /// time, which can differ from the input observer's time.
        /// </summary>
        private AccessConstraintEvaluator m_evaluator;
        private IJulianDateFunctionSampler m_sampler;

        private Duration m_timeTolerance;
        /// <summary>
        /// This is the interval cache, kept in constraint-required time. It stays null until the
        /// first interval query. ClearCache empties it but leaves it non-null.
        /// </summary>
        private TimeIntervalCollection m_previouslyConsideredIntervals;
        /// <summary>
        /// These are the satisfaction intervals found so far within the cached intervals, in the
        /// same time frame.
        /// </summary>
        private TimeIntervalCollection m_previousSatisfactionIntervals;
        /// <summary>
        /// The adjuster maps input-observer time to constraint-required time, and the unadjuster
        /// maps back. Both stay null unless a link constraint uses different input and required
        /// observers.
        /// </summary>
        private LinkDelayEvaluator m_timeAdjuster;
        private LinkDelayEvaluator m_timeUnadjuster;

        #region Constructor

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="group">The group of evaluators to optimize this one with.</param>
        /// <param name="inputTimeObserver">The object that the function will take its time input from.</param>
        /// <param name="constraint">The constraint that this evaluator corresponds to.</param>
        /// <param name="evaluator">The approach for performing the constraint calculations.</param>
        /// <param name="constraintRequiredTimeObserver">
        /// The object who's time the constraint evaluation is done in, used when querying for 
        /// access across multiple intervals, since AccessConstraints have a single time observer,
        /// but queries can happen across multiple interval sets.
        /// </param>
        /// <param name="sampling">Instance that generates the function sampling strategy used when determining when a constraint changes state.</param>
        public AccessQueryConstraintEvaluator(EvaluatorGroup group, IServiceProvider inputTimeObserver,
            AccessConstraint constraint, AccessConstraintEvaluator evaluator,
            IServiceProvider constraintRequiredTimeObserver, JulianDateFunctionSampling sampling)
        {
            // A null observer defaults to the constrained object, or to the participant at the
            // constrained link end. For any other kind of constraint the default is null.
            IServiceProvider defaultObserver = GetDefaultTimeObserver(constraint);
            if (inputTimeObserver == null)
            {
                inputTimeObserver = defaultObserver;
            }
            if (constraintRequiredTimeObserver == null)
            {
                constraintRequiredTimeObserver = defaultObserver;
            }

            // A single-object constraint can only be evaluated in its own object's time. Any other
            // observer throws.
            ISingleObjectConstraint singleObjectConstraint = constraint as ISingleObjectConstraint;
            ILinkConstraint linkConstraint = constraint as ILinkConstraint;
            if (singleObjectConstraint != null)
            {
                if (!ReferenceEquals(constraintRequiredTimeObserver, singleObjectConstraint.ConstrainedObject))
                {
                    throw new InvalidOperationException(CoreLocalization.SingleObjectRequiredObserverInvalid);
                }
                if (!ReferenceEquals(inputTimeObserver, singleObjectConstraint.ConstrainedObject))
                {
                    throw new InvalidOperationException(CoreLocalization.SingleObjectTimeObserverInvalid);
                }
            }
            else if (linkConstraint != null)
            {
                IServiceProvider linkObject = linkConstraint.ConstrainedLink;
                ILinkService linkService = LinkHelper.GetLinkService(linkObject);
                LinkRole linkEnd = linkConstraint.ConstrainedLinkEnd;
                LinkRole oppositeLinkEnd = LinkHelper.GetOppositeLinkEnd(linkEnd);
                IServiceProvider linkEndParticipant = LinkHelper.GetParticipantByRole(linkService, linkEnd);
                IServiceProvider oppositeEndParticipant = LinkHelper.GetParticipantByRole(linkService, oppositeLinkEnd);

                // For a link constraint, each observer must be one of the link's two participants.
                if (!ReferenceEquals(constraintRequiredTimeObserver, linkEndParticipant) &&
                    !ReferenceEquals(constraintRequiredTimeObserver, oppositeEndParticipant))
                {
                    throw new InvalidOperationException(CoreLocalization.LinkRequiredObserverInvalid);
                }
                if (!ReferenceEquals(inputTimeObserver, linkEndParticipant) &&
                    !ReferenceEquals(inputTimeObserver, oppositeEndParticipant))
                {
                    throw new InvalidOperationException(CoreLocalization.LinkTimeObserverInvalid);
                }
                // When the observers differ, dates must cross the link delay. With a transmitter
                // input, the adjuster offsets to reception time and the unadjuster undoes it.
                // Otherwise the directions are reversed.
                if (!ReferenceEquals(inputTimeObserver, constraintRequiredTimeObserver))
                {
                    if (LinkHelper.GetRoleOfParticipant(linkService, inputTimeObserver) == LinkRole.Transmitter)
                    {
                        m_timeAdjuster = linkService.GetOffsetToReceptionTimeEvaluator(group);
                        m_timeUnadjuster = linkService.GetOffsetToTransmissionTimeEvaluator(group);
                    }
                    else
                    {
                        m_timeAdjuster = linkService.GetOffsetToTransmissionTimeEvaluator(group);
                        m_timeUnadjuster = linkService.GetOffsetToReceptionTimeEvaluator(group);
                    }
                }
            }

            m_evaluator = evaluator;
            // The sampler is built for this evaluator. The finder pairs it with this evaluator or
            // a per-thread copy of it.
            m_sampler = sampling.GetFunctionSampler(m_evaluator);
            m_timeTolerance = sampling.Tolerance;
        }

        private static IServiceProvider GetDefaultTimeObserver(AccessConstraint constraint)
        {
            ISingleObjectConstraint singleObjectConstraint = constraint as ISingleObjectConstraint;
            ILinkConstraint linkConstraint = constraint as ILinkConstraint;
            if (singleObjectConstraint != null)
            {
                return singleObjectConstraint.ConstrainedObject;
            }
            if (linkConstraint != null)
            {
                IServiceProvider linkObject = linkConstraint.ConstrainedLink;
                LinkRole linkEnd = linkConstraint.ConstrainedLinkEnd;
                return LinkHelper.GetParticipantByRole(linkObject, linkEnd);
            }
            return null;
        }

        #endregion Constructor

        #region Copying

        /// <summary>
        /// A copying constructor.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">The context being used to copy instances.</param>
        private AccessQueryConstraintEvaluator(AccessQueryConstraintEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The cache fields are not copied, so a clone starts with an empty cache. The shared
            // references are then remapped through the context.
            m_evaluator = existingInstance.m_evaluator;
            m_sampler = existingInstance.m_sampler;
            m_timeTolerance = existingInstance.m_timeTolerance;
            m_timeAdjuster = existingInstance.m_timeAdjuster;
            m_timeUnadjuster = existingInstance.m_timeUnadjuster;
            UpdateEvaluatorReferences(context);
        }

        #endregion Copying

        #region Implementation

        /// <summary>
        /// Gets whether this object is thread safe.
        /// </summary>
        public override bool IsThreadSafe
        {
            // This is false because interval queries read and grow the cache fields without
            // locking.
            get { return false; }
        }

        /// <summary>
        /// Gets whether this object can return different values at different calls to 
        /// <see cref="Function{TIn}.Evaluate"/>, even if the input does not change.  
        /// </summary>
        public override bool IsTimeVarying
        {
            // The result can change with time if the constraint or either delay evaluator can.
            get { return (m_evaluator != null && m_evaluator.IsTimeVarying) || (m_timeAdjuster != null && m_timeAdjuster.IsTimeVarying) || (m_timeUnadjuster != null && m_timeUnadjuster.IsTimeVarying); }
        }

        /// <summary>
        /// Evaluates this object at the requested date.
        /// </summary>
        /// <param name="date">The date to evaluate the object at.</param>
        /// <returns>The result.</returns>
        public override AccessClassification Evaluate(JulianDate date)
        {
            // The date is in input-observer time. It is shifted to the constraint-required
            // observer first. If the delay is unavailable, the result is AccessUnknown and no
            // exception is thrown.
            if (m_timeAdjuster != null)
            {
                if (!m_timeAdjuster.IsAvailable(date))
                {
                    return AccessClassification.AccessUnknown;
                }

                date = m_timeAdjuster.AdjustDate(date, false);
            }

            if (!m_evaluator.IsAvailable(date))
            {
                return AccessClassification.AccessUnknown;
            }

            return m_evaluator.IsSatisfied(date)
                ? AccessClassification.AccessExists
                : AccessClassification.NoAccess;
        }

        /// <summary>
        /// Evaluates this object at the requested date without checking the availability 
        /// of the required model data.
        /// </summary>
        /// <param name="date">The date to evaluate the object at.</param>
        /// <returns>
        /// The result computed assuming the required data is available.
        /// </returns>
        public override AccessClassification EvaluateIgnoringAvailability(JulianDate date)
        {
            // The shift is still applied so that this agrees with Evaluate in the same time frame.
            if (m_timeAdjuster != null)
            {
                date = m_timeAdjuster.AdjustDate(date, false);
            }

            return m_evaluator.IsSatisfied(date)
                ? AccessClassification.AccessExists
                : AccessClassification.NoAccess;
        }

        /// <summary>
        /// Evaluates this object across the requested intervals.
        /// </summary>
        /// <param name="consideredIntervals"> The <see cref="TimeIntervalCollection"/> of dates the access evaluation must be performed for. </param>
        /// <param name="tracker">An <see cref="ITrackCalculationProgress"/> instance to track the progress of this method.</param>
        /// <returns> The intervals during which access exists and the intervals during which access is unknown, or null if the calculation was cancelled. </returns>
        public override AccessQueryResult Evaluate(TimeIntervalCollection consideredIntervals, ITrackCalculationProgress tracker)
        {
            // For a constant result, one sample at J2000 stands for every time. Here the cache and
            // the tracker are never touched.
            if (!IsTimeVarying)
            {
                switch (Evaluate(TimeConstants.J2000))
                {
                    case AccessClassification.NoAccess:
                        return new AccessQueryResult(TimeIntervalCollection.Empty, TimeIntervalCollection.Empty);
                    case AccessClassification.AccessExists:
                        return new AccessQueryResult(consideredIntervals, TimeIntervalCollection.Empty);
                    case AccessClassification.AccessUnknown:
                        return new AccessQueryResult(TimeIntervalCollection.Empty, consideredIntervals);
                    default:
                        throw new UnsupportedCaseException();
                }
            }

            // An empty request still reports full progress, so that progress listeners complete.
            if (consideredIntervals.IsEmpty)
            {
                if (tracker != null)
                {
                    tracker.ReportProgress(100, null);
                }

                return new AccessQueryResult(TimeIntervalCollection.Empty, TimeIntervalCollection.Empty);
            }

            AccessQueryResult result;
            // A null resource in a using statement is allowed and is simply not disposed. The
            // adjustment cache lives only for this query.
            using (m_timeAdjuster != null ? m_timeAdjuster.PushAdjustmentCache() : null)
            {
                TimeIntervalCollection availIntervals;
                if (m_timeAdjuster == null)
                {
                    availIntervals = m_evaluator.GetAvailabilityIntervals(consideredIntervals);
                }
                else
                {
                    // Availability of the evaluator is in constraint time. The adjuster maps it
                    // back to the input dates whose shifted times land inside it.
                    TimeIntervalCollection availableForAnyInput = m_evaluator.GetAvailabilityIntervals(TimeIntervalCollection.Infinite);
                    availIntervals = m_timeAdjuster.GetAvailability(consideredIntervals, availableForAnyInput);
                }

                // Unavailable intervals stay in input-observer time. They are returned unchanged
                // even after the satisfaction intervals are shifted back.
                TimeIntervalCollection unavailableIntervals = new TimeIntervalCollection(consideredIntervals);
                unavailableIntervals.Remove(availIntervals);

                // From here on, consideredIntervals holds only available times. With an adjuster
                // they are in constraint time, the same frame as the cache.
                consideredIntervals = availIntervals.Intersect(consideredIntervals);
                if (m_timeAdjuster != null)
                {
                    consideredIntervals = m_timeAdjuster.AdjustIntervals(consideredIntervals, true);
                }


                // Remove intervals that are the same as the previous range, possibly extended.
                TimeIntervalCollection needConsideration;
                // Only the parts not already searched are recomputed. The endpoints left by
                // RemoveLeavingEndpoints become zero-length intervals, which are dropped below
                // when the cache already contains that instant.
                if (m_previouslyConsideredIntervals != null)
                {
                    needConsideration = new TimeIntervalCollection(consideredIntervals);
                    needConsideration.RemoveLeavingEndpoints(m_previouslyConsideredIntervals);

                    for (int i = 0; i < needConsideration.Count; i++)
                    {
                        TimeInterval consideration = needConsideration[i];
                        if (consideration.Start == consideration.Stop && m_previouslyConsideredIntervals.Contains(consideration.Start))
                        {
                            needConsideration.RemoveAt(i);
                            // Stepping back after RemoveAt keeps the element that shifted into
                            // slot i from being skipped.
                            --i;
                        }
                    }
                }
                else
                {
                    needConsideration = consideredIntervals;
                }

                TimeIntervalCollection intersections;
                if (needConsideration.Count > 0)
                {
                    ConstraintThreadCalculation calculation = new ConstraintThreadCalculation(needConsideration,
                                                                                              m_evaluator, m_sampler,
                                                                                              m_timeTolerance, tracker);
                    // With one interval or one thread, the work runs on the caller's thread and
                    // the finder may parallelize inside the interval. Otherwise whole intervals
                    // are spread across threads.
                    if (needConsideration.Count == 1 || calculation.NumberOfThreads == 1)
                    {
                        calculation.MultithreadSubCalculations = true;
                        calculation.ExecuteInOneThread();
                    }
                    else
                    {
                        calculation.Start();
                    }

                    // Result blocks until every worker has finished.
                    intersections = calculation.Result;
                }
                else
                {
                    // Everything was already cached, so progress is simply reported complete.
                    if (tracker != null)
                    {
                        tracker.ReportProgress(100, null);
                    }

                    intersections = new TimeIntervalCollection();
                }

                result = new AccessQueryResult(intersections, unavailableIntervals);
                if (tracker != null && tracker.CancellationPending)
                {
                    result = null;
                }
                else if (m_previouslyConsideredIntervals != null)
                {
                    // Cached satisfaction, clipped to this request, is merged with the newly found
                    // intervals. The cache then grows by the newly searched span.
                    result.SatisfactionIntervals.Add(m_previousSatisfactionIntervals.Intersect(consideredIntervals));

                    m_previouslyConsideredIntervals.Add(needConsideration);
                    m_previousSatisfactionIntervals.Add(intersections);
                }
                else
                {
                    // Copies are taken so that later Adds to the cache never alter the result
                    // returned here.
                    m_previouslyConsideredIntervals = new TimeIntervalCollection(needConsideration);
                    m_previousSatisfactionIntervals = new TimeIntervalCollection(intersections);
                }

                // Check to see if we have been asked to cancel before continuing on.
                if (tracker != null && tracker.CancellationPending)
                {
                    result = null;
                }

                // Satisfaction intervals are shifted back into input-observer time.
                if (m_timeUnadjuster != null && result != null)
                {
                    result = new AccessQueryResult(m_timeUnadjuster.AdjustIntervals(result.SatisfactionIntervals, true), unavailableIntervals);
                }
            }

            return result;
        }

        /// <summary>
        /// Updates all references to <see cref="Evaluator{Type}"/> instances
        /// after they have been updated during a copying procedure.
        /// </summary>
        /// <param name="context">The context being used to update instances.</param>
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluator = context.UpdateReference(m_evaluator);
            m_sampler = context.UpdateReference(m_sampler);
            m_timeAdjuster = context.UpdateReference(m_timeAdjuster);
            m_timeUnadjuster = context.UpdateReference(m_timeUnadjuster);
        }

        /// <summary>
        /// Determines if this object is able to give a valid, logically connected result
        /// for the given date.  Typically, the result will also not require extrapolation.
        /// </summary>
        /// <param name="date">The date to consider.</param>
        /// <returns>True if this object can be evaluated at the given time; otherwise false.</returns>
        public override bool IsAvailable(JulianDate date) 
        { 
            // Availability is handled by returning AccessUnknown from Evaluate.
            return true;
        }

        /// <summary>
        /// Gets the intervals when this object is able to give a valid, logically connected 
        /// result, intersected with a given set of intervals.  Typically, the result will 
        /// also not require extrapolation.
        /// </summary>
        /// <param name="consideredIntervals">The intervals to intersect with the time intervals when this object is available.</param>
        /// <returns>An intersection of the given intervals and the availability intervals.</returns>
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // Availability is handled by returning AccessUnknown from Evaluate.
            return TimeIntervalCollection.Infinite;
        }

        /// <summary>
        /// Creates an exact copy, using the given context to guide what gets shared or deep
        /// copied.
        /// </summary>
        /// <param name="context">
        /// The context being used to guide what should be shared and what should be deep copied.
        /// </param>
        /// <returns>The copy.</returns>
        public override object Clone(CopyContext context)
        {
            return new AccessQueryConstraintEvaluator(this, context);
        }

        /// <summary>
        /// Disposes of any resources being held that should be explicitly freed by calling the
        /// Dispose method.  Is called by the client when they are fully done using the
        /// instance so that we can cleanly release any unmanaged resources.
        /// </summary>
        /// <param name="disposing">
        /// May be set to true by the client to clean up both managed and unmanaged
        /// references or false to only clean up unmanaged references.  If true, the client
        /// must call Dispose on all member variables that are themselves IDisposable
        /// instances.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_evaluator.Dispose();
                if (m_timeAdjuster != null)
                {
                    m_timeAdjuster.Dispose();
                }
                if (m_timeUnadjuster != null)
                {
                    m_timeUnadjuster.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets an evaluator that, instead of having new results calculated, returns prior results. If the cached values are not sufficent to satisfy the needs of this usage,
        /// perhaps because new data has been provided to the service or perhaps because a different resolution of result is required for a new kind of operation, the returned
        /// evaluator will update its cached values to include previously reported values plus the ones just calculated.
        /// </summary>
        /// <returns>
        /// An evaluator that returns the calculated values this evaluator has returned in the past, calculating again and caching new values if the existing ones are insufficient
        /// to satisfy the needs of this instance.
        /// </returns>
        public override IEvaluator GetCachingWrapper()
        {
            // The evaluator caches interval results itself, so it serves as its own caching
            // wrapper.
            return this;
        }

        /// <summary>
        /// Clears any results cached for this instance. Future uses of a caching evaluator returned from a call to <see cref="GetCachingWrapper"/> will calculate new results
        /// as opposed to using cached values.
        /// </summary>
        public void ClearCache()
        {
            // The collections stay non-null, so the next query takes the cached path with nothing
            // cached.
            if (m_previouslyConsideredIntervals != null)
            {
                m_previouslyConsideredIntervals.Clear();
            }
            if (m_previousSatisfactionIntervals != null)
            {
                m_previousSatisfactionIntervals.Clear();
            }
        }

        /// <summary>
        /// This spreads the intervals across worker threads. Each worker claims the next
        /// unprocessed index until none remain.
        /// </summary>
        private class ConstraintThreadCalculation : ThreadedCalculation
        {
            private TimeIntervalCollection m_intervals;
            private ITrackCalculationProgress[] m_subCalculationProgress;
            private AccessConstraintEvaluator m_evaluator;
            private IJulianDateFunctionSampler m_sampler;
            private Duration m_timeTolerance;

            /// <summary>
            /// Gets the resulting intervals during which this instance evaluated to true.
            /// </summary>
            public TimeIntervalCollection Result { get { WaitUntilDone(); return m_result; } }
            private TimeIntervalCollection m_result = new TimeIntervalCollection();

            /// <summary>
            /// Starting at -1 makes the first Interlocked.Increment return index 0.
            /// </summary>
            private int m_currentIndex = -1;

            /// <summary>
            /// Initializes a new instance for the given intervals.
            /// </summary>
            public ConstraintThreadCalculation(TimeIntervalCollection intervals, AccessConstraintEvaluator evaluator,
                                               IJulianDateFunctionSampler sampler, Duration timeTolerance,
                                               ITrackCalculationProgress tracker)
            {
                m_intervals = intervals;
                m_evaluator = evaluator;
                m_sampler = sampler;
                m_timeTolerance = timeTolerance;

                // Progress is weighted by interval length in seconds, for example 3600 for an
                // hour. Zero-length or reversed intervals get weight 1 so they still count toward
                // completion.
                if (tracker != null)
                {
                    AverageSubCalculationProgress progress = new AverageSubCalculationProgress(tracker);
                    m_subCalculationProgress = new ITrackCalculationProgress[m_intervals.Count];
                    for (int i = 0; i < m_intervals.Count; ++i)
                    {
                        double duration = m_intervals[i].ToDuration().TotalSeconds;
                        if (duration <= 0)
                        {
                            duration = 1;
                        }
                        m_subCalculationProgress[i] = progress.ForSubCalculation(duration);
                    }
                }
            }

            protected override void ExecuteWorker(int threadNumber)
            {
                bool cleanupFunction = false;
                bool cleanupSampler = false;

                Function<JulianDate, double> function = null;
                IJulianDateFunctionSampler sampler = null;

                try
                {
                    function = m_evaluator;
                    sampler = m_sampler;

                    // With several threads, each worker uses its own copies of a function or
                    // sampler that is not thread-safe. One CopyForAnotherThread serves both copies
                    // so they share copied dependencies. A null copy means the object cannot be
                    // copied, and the worker throws.
                    if (NumberOfThreads > 1)
                    {
                        CopyForAnotherThread copy = null;
                        if (!function.IsThreadSafe)
                        {
                            copy = new CopyForAnotherThread();
                            function = copy.UpdateReference(function);

                            if (function == null)
                            {
                                throw new InvalidOperationException(CoreLocalization.FunctionNotThreadSafeOrCopyable);
                            }
                            // Only copies are disposed in the finally block. The originals belong
                            // to the owning evaluator.
                            cleanupFunction = true;
                        }

                        if (sampler != null && !sampler.IsThreadSafe)
                        {
                            if (copy == null)
                            {
                                copy = new CopyForAnotherThread();
                            }
                            sampler = copy.UpdateReference(sampler);

                            if (sampler == null)
                            {
                                throw new InvalidOperationException(CoreLocalization.SamplingStrategyNotThreadSafeOrCopyable);
                            }
                            cleanupSampler = true;
                        }
                    }

                    // We'll use a finder to do the work.  Avoid multithreading sub-calculations if we have already
                    // partitioned our work across all available threads.
                    TimeIntervalFinder constraintFinder = new TimeIntervalFinder();
                    // The finder locates the intervals by comparing the function against zero,
                    // within ValueTolerance and TimeTolerance.
                    constraintFinder.ConstraintValue = 0;
                    constraintFinder.Sampler = sampler;
                    constraintFinder.Function = function;
                    // Nested multithreading only happens when this calculation has a single
                    // thread, so the machine's threads are not oversubscribed.
                    constraintFinder.MultithreadFindIntervals = NumberOfThreads == 1;
                    constraintFinder.ValueTolerance = m_evaluator.Tolerance;
                    constraintFinder.TimeTolerance = m_timeTolerance;

                    int index;
                    // The atomic increment hands each index to exactly one worker. Checking
                    // ContinueExecution stops claiming work after cancellation.
                    while ((index = System.Threading.Interlocked.Increment(ref m_currentIndex)) < m_intervals.Count && ContinueExecution)
                    {
                        TimeInterval interval = m_intervals[index];
                        JulianDate start = interval.Start;
                        JulianDate stop = interval.Stop;
                        bool firstInclusive = interval.IsStartIncluded;
                        bool lastInclusive = interval.IsStopIncluded;

                        ITrackCalculationProgress progress = m_subCalculationProgress == null ? null : m_subCalculationProgress[index];

                        // A reversed interval yields nothing but still completes its share of
                        // progress.
                        if (start > stop)
                        {
                            if (progress != null) progress.ReportProgress(100, null);
                            continue;
                        }

                        TimeIntervalCollection current;
                        // A single instant is evaluated directly instead of through the finder.
                        // The result keeps the interval's own start inclusion.
                        if (start == stop)
                        {
                            if (((AccessConstraintEvaluator)function).IsSatisfied(start))
                            {
                                current = new TimeIntervalCollection(new TimeInterval(start, start, firstInclusive, firstInclusive));
                            }
                            else
                            {
                                current = new TimeIntervalCollection();
                            }
                            if (progress != null) progress.ReportProgress(100, null);
                        }
                        else
                        {
                            current = constraintFinder.FindIntervals(start, firstInclusive, stop, lastInclusive, progress);
                        }

                        if (current.Count > 0)
                        {
                            if (!firstInclusive && current[0].Start == start)
                            {
                                current.Add(new TimeInterval(interval.Start, start, false, true));
                            }
                            if (!lastInclusive && current[current.Count - 1].Stop == stop)
                            {
                                current.Add(new TimeInterval(stop, interval.Stop, true, false));
                            }

                            // Workers add results concurrently, so the shared collection is
                            // locked.
                            lock (m_result)
                            {
                                m_result.Add(current);
                            }
                        }
                    }
                }
                finally
                {
                    // Clean up copies we may have created.
                    if (cleanupFunction && function != null)
                    {
                        function.Dispose();
                    }
                    if (cleanupSampler && sampler != null)
                    {
                        IDisposable disposable = sampler as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                }
            }

        }

        #endregion // Implementation
    }
}
