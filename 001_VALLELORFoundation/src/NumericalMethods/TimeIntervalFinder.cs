using System;
using System.Threading;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Infrastructure.Threading;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Represents an algorithm to determine the intervals over which a function of time meets a constraint over a period
    /// of time, via a numerical methods approach.
    /// </summary>
    public class TimeIntervalFinder
    {
        /// <summary>
        /// The time dependent function.
        /// </summary>
        private Function<JulianDate, double> m_function;

        /// <summary>
        /// The constraint value of interest that the Function aspires to achieve.
        /// </summary>
        private double m_constraintValue;

        /// <summary>
        /// The nominal interval by which to sample the Function when performing analysis.
        /// </summary>
        private Duration m_samplingInterval;

        /// <summary>
        /// The sampler used to determine the dates at which to sample the Function, if any.
        /// </summary>
        private IJulianDateFunctionSampler m_sampler;

        /// <summary>
        /// The tolerance for convergence on a desired time value, such as an instant in time the function 
        /// value crosses the constraint value.
        /// </summary>
        private Duration m_timeTolerance = Duration.FromSeconds(0.005);

        /// <summary>
        /// The tolerance for convergence on a desired function value.
        /// </summary>
        private double m_valueTolerance = 0.00000001;

        /// <summary>
        /// When true and the threading policy allows more than one thread, FindIntervals splits the
        /// period into chunks that run in parallel.
        /// </summary>
        private bool m_multithreadFindIntervals = true;

        /// <summary>
        /// A Function{JulianDate, double} representing the function of time algorithms will evaluate.
        /// </summary>
        public Function<JulianDate, double> Function
        {
            get
            {
                return m_function;
            }
            set
            {
                m_function = value;
            }
        }

        /// <summary>
        /// The numerical value of interest that the function attempts to achieve in order for a time interval to meet the constraint.
        /// </summary>
        public double ConstraintValue
        {
            get
            {
                return m_constraintValue;
            }
            set
            {
                m_constraintValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the nominal interval by which to sample the Function when performing analysis.
        /// </summary>
        /// <value>Defaults to once a minute.</value>
        /// <remarks>
        /// <para>
        /// If you have specific knowledge about your function evaluator, you can specify a smaller sampling
        /// interval so as to increase the algorithm efficiency. You can also specify a larger interval to more quickly 
        /// find intervals that are large, if your function is somewhat smooth. If you specify a sampling interval that
        /// is too large, you may not find short duration intervals within which your constraint is satisfied.
        /// </para>
        /// <para>
        /// Alternatively you may leave this at the default. This would be logical for cases where your function evaluator 
        /// does not have a nicely defined sampling rate or when optimum efficiency is not required.
        /// </para>
        /// </remarks>
        public Duration SamplingInterval
        {
            get
            {
                return m_samplingInterval;
            }
            set
            {
                m_samplingInterval = value;
            }
        }

        /// <summary>
        /// If this property has a value, this property will be used to determine what dates to sample the function, instead
        /// of the property <see cref="SamplingInterval"/>.
        /// </summary>
        public IJulianDateFunctionSampler Sampler
        {
            get
            {
                return m_sampler;
            }
            set
            {
                m_sampler = value;
            }
        }

        /// <summary>
        /// Gets or sets the tolerance for convergence on the time or instance in which the desired value
        /// is reached.
        /// </summary>
        /// <value>Defaults to 5 milliseconds.</value>
        /// <exception cref="ArgumentOutOfRangeException" accessor="set">
        /// The exception is thrown if value <see cref="Duration.TotalSeconds"/> is not positive.
        /// </exception>
        /// <remarks>
        /// <para>
        /// This property defines the level of accuracy in the analysis results.
        /// Results are accurate to, at most, this value. The accuracy to which
        /// this property can be set will be limited by <see cref="IJulianDateFunctionSampler"/>.
        /// </para>
        /// </remarks>
        public Duration TimeTolerance
        {
            get
            {
                return m_timeTolerance;
            }
            set
            {
                if (value.TotalSeconds <= 0d)
                {
                    throw new ArgumentOutOfRangeException("value", PropertyInvalidException.PropertyMustBePositive);
                }

                m_timeTolerance = value;
            }
        }

        /// <summary>
        /// Gets or sets the tolerance for convergence on a value, such as crossing a specific value threshold defined
        /// within the function.
        /// </summary>
        /// <value>Default value of 1E-08.</value>
        /// <exception cref="ArgumentOutOfRangeException" accessor="set">
        /// The exception is thrown if value is not positive.
        /// </exception>
        /// <remarks>
        /// <para>
        /// This is used only for function extrema and crossings against the value specified in 
        /// <see cref="JulianDateFunctionThresholdDetails.Value"/>.
        /// </para>
        /// <para>
        /// The analysis associated with this property is slower than with a fixed setting of the 
        /// <see cref="IJulianDateFunctionSampler"/>, however it is much faster than simply setting the sampling interval to the 
        /// time tolerance and is best suited for complex functions where the sampling is unknown.
        /// </para>
        /// </remarks>
        public double ValueTolerance
        {
            get
            {
                return m_valueTolerance;
            }
            set
            {
                if (value <= 0d)
                {
                    throw new ArgumentOutOfRangeException("value", PropertyInvalidException.PropertyMustBePositive);
                }

                m_valueTolerance = value;
            }
        }

        /// <summary>
        /// Gets or sets if multiple threads are used during <see cref="FindIntervals(JulianDate, JulianDate)"/>.
        /// </summary>
        public bool MultithreadFindIntervals
        {
            get { return m_multithreadFindIntervals; }
            set { m_multithreadFindIntervals = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeIntervalFinder"/> class.
        /// </summary>
        /// <param name="function">An <see cref="Function{JulianDate, Double}"/> that represents the function of time to evaluate.</param>
        /// <param name="constraintValue">The value of a numeric type, containing the constraint value against which the function will
        /// be evaluated.</param>
        /// <param name="samplingInterval">A <see cref="Duration"/> that represents the time between which samples are taken.</param>
        public TimeIntervalFinder(Function<JulianDate, double> function, double constraintValue, Duration samplingInterval)
        {
            // Function may be null here, as the default constructor passes it. It must be set
            // before FindIntervals, which evaluates it.
            m_function = function;
            m_constraintValue = constraintValue;
            m_samplingInterval = samplingInterval;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeIntervalFinder"/> class.
        /// </summary>
        /// <param name="function">An <see cref="Function{JulianDate, Double}"/> that represents the function of time to evaluate.</param>
        /// <param name="constraintValue">The value of a numeric type, containing the constraint value against which the function will
        /// be evaluated.</param>
        public TimeIntervalFinder(Function<JulianDate, double> function, double constraintValue)
            : this(function, constraintValue, Duration.FromSeconds(60))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeIntervalFinder"/> class.
        /// </summary>
        public TimeIntervalFinder()
            : this(null, 0.0)
        {
        }

        /// <summary>
        /// Analyzes the algorithm settings and Function and evaluates the Function's instantaneous values over 
        /// the defined time period. The constraint is evaluated at intervals based on the value of the 
        /// <see cref="SamplingInterval"/> property, which defaults to once per minute.
        /// </summary>
        /// <param name="start">A value of type JulianDate that represents the start time of the interval.</param>
        /// <param name="stop">A value of type JulianDate that represents the stop time of the interval.</param>
        /// <returns>A time interval, or collection of time intervals, stating when the constraint is satisfied. If
        /// the settings or Function are unsuitable for analysis, an interval of length 0 may be returned instead.</returns>
        public TimeIntervalCollection FindIntervals(JulianDate start, JulianDate stop)
        {
            return FindIntervals(start, stop, null);
        }

        /// <summary>
        /// Analyzes the algorithm settings and Function and evaluates the Function's instantaneous values over
        /// the defined time period. The constraint is evaluated at intervals based on the value of the
        /// <see cref="SamplingInterval"/> property, which defaults to once per minute.
        /// </summary>
        /// <param name="start">A value of type <see cref="JulianDate"/> that represents the start time of the period over which
        /// Function will be evaluated.</param>
        /// <param name="stop">A value of type <see cref="JulianDate"/> that represents the stop time of the period over which
        /// Function will be evaluated.</param>
        /// <param name="tracker">An interface for tracking the progress of the calculation.</param>
        /// <returns>A time interval, or collection of time intervals, stating when the constraint is satisfied. If
        /// the settings or Function are unsuitable for analysis, an interval of length 0 may be returned instead.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The <paramref name="start"/> time
        /// is greater than the <paramref name="stop"/> time.</exception>
        public TimeIntervalCollection FindIntervals(JulianDate start, JulianDate stop, ITrackCalculationProgress tracker)
        {
            return FindIntervals(start, true, stop, true, tracker);
        }

        /// <summary>
        /// Analyzes the algorithm settings and Function and evaluates the Function's instantaneous values over 
        /// the defined time period. The constraint is evaluated at intervals based on the value of the 
        /// <see cref="SamplingInterval"/> property, which defaults to once per minute.
        /// </summary>
        /// <param name="start">A value of type <see cref="JulianDate"/> that represents the start time of the period over which
        /// Function will be evaluated.</param>
        /// <param name="isStartIncluded">A value of type Boolean indicating whether or not the start time should be considered
        /// within the interval.</param>
        /// <param name="stop">A value of type <see cref="JulianDate"/> that represents the stop time of the period over which
        /// Function will be evaluated.</param>
        /// <param name="isStopIncluded">A value of type Boolean indicating whether or not the stop time should be considered
        /// within the interval.</param>
        /// <returns>A time interval, or collection of time intervals, stating when the constraint is satisfied. If
        /// the settings or Function are unsuitable for analysis, an interval of length 0 may be returned instead.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The <paramref name="start"/> time
        /// is greater than the <paramref name="stop"/> time.</exception>
        public TimeIntervalCollection FindIntervals
        (
            JulianDate start,
            bool isStartIncluded,
            JulianDate stop,
            bool isStopIncluded)
        {
            return FindIntervals(start, isStartIncluded, stop, isStopIncluded, null);
        }

        /// <summary>
        /// Analyzes the algorithm settings and Function and evaluates the Function's instantaneous values over
        /// the defined time period. The constraint is evaluated at intervals based on the value of the
        /// <see cref="SamplingInterval"/> property, which defaults to once per minute.
        /// </summary>
        /// <param name="start">A value of type <see cref="JulianDate"/> that represents the start time of the period over which
        /// Function will be evaluated.</param>
        /// <param name="isStartIncluded">A value of type Boolean indicating whether or not the start time should be considered
        /// within the interval.</param>
        /// <param name="stop">A value of type <see cref="JulianDate"/> that represents the stop time of the period over which
        /// Function will be evaluated.</param>
        /// <param name="isStopIncluded">A value of type Boolean indicating whether or not the stop time should be considered
        /// within the interval.</param>
        /// <param name="tracker">An interface for tracking the progress of the calculation.</param>
        /// <returns>A time interval, or collection of time intervals, stating when the constraint is satisfied. If
        /// the settings or Function are unsuitable for analysis, an interval of length 0 may be returned instead.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The <paramref name="start"/> time
        /// is greater than the <paramref name="stop"/> time.</exception>
        public TimeIntervalCollection FindIntervals
        (
            JulianDate start,
            bool isStartIncluded,
            JulianDate stop,
            bool isStopIncluded,
            ITrackCalculationProgress tracker)
        {
            // Make sure the times are in the right format for our calculation.
            if (start.Standard.ArithmeticSafeStandard != null)
            {
                // Start moves to its arithmetic-safe standard and stop moves to start's standard,
                // so the interval and the chunk arithmetic use one time standard. The check is by
                // reference, so equal but distinct standard objects still convert.
                start = start.ToTimeStandard(start.Standard.ArithmeticSafeStandard);
            }
            if (!ReferenceEquals(start.Standard, stop.Standard))
            {
                stop = stop.ToTimeStandard(start.Standard);
            }

            TimeInterval interval = new TimeInterval(start, stop, isStartIncluded, isStopIncluded);
            // Progress is adapted only when the caller gives a tracker; otherwise null flows down
            // to the explorer.
            ProgressAdapter finderTracker = tracker == null ? null : new ProgressAdapter(this, interval, tracker);

            // A fresh ThreadData is made per call, so the explorer's tolerances and callbacks
            // reflect the property values at this call.
            ThreadData data = new ThreadData();
            data.Function = m_function;
            data.Sampler = m_sampler;

            int numberOfThreads = ThreadingPolicy.NumberOfThreads;
            // Single-thread path. Any failure, including one from the function itself, is wrapped
            // in ThreadException.
            if (!MultithreadFindIntervals || numberOfThreads == 1)
            {
                try
                {
                    return EvaluateInterval(interval, data, finderTracker);
                }
                catch (System.Exception e)
                {
                    throw new ThreadException(e);
                }
            }

            TimeIntervalCollection satisfactionIntervals = new TimeIntervalCollection();
            // Five chunks per thread. Example: 4 threads give 20 chunks, so a 10-hour period
            // becomes 30-minute chunks.
            int chunks = numberOfThreads * 5;
            Duration durationPerChunk = interval.ToDuration() / chunks;

            ThreadedCalculation.For<ThreadData>
            (
                0,
                chunks,
                data,
                finderTracker,
                delegate(ThreadData threadData, int i, ITrackCalculationProgress chunkTracker)
                {
                    JulianDate chunkIntervalStart;
                    bool chunkIntervalStartIsIncluded;
                    // Only the first chunk keeps the caller's start inclusion, and only the last
                    // keeps the stop inclusion. Inner boundaries are closed on both sides, so
                    // neighbouring chunks both include the shared instant.
                    if (i == 0)
                    {
                        chunkIntervalStart = interval.Start;
                        chunkIntervalStartIsIncluded = isStartIncluded;
                    }
                    else
                    {
                        // Each boundary is computed from interval.Start rather than accumulated,
                        // so rounding does not build up across chunks.
                        chunkIntervalStart = interval.Start + durationPerChunk * i;
                        chunkIntervalStartIsIncluded = true;
                    }

                    JulianDate chunkIntervalEnd;
                    bool chunkIntervalEndIsIncluded;
                    if (i == chunks - 1)
                    {
                        // The last chunk ends at interval.Stop itself, so rounding in
                        // durationPerChunk cannot drop or overshoot the end.
                        chunkIntervalEnd = interval.Stop;
                        chunkIntervalEndIsIncluded = isStopIncluded;
                    }
                    else
                    {
                        chunkIntervalEnd = interval.Start + durationPerChunk * (i + 1);
                        chunkIntervalEndIsIncluded = true;
                    }

                    TimeInterval chunkInterval = new TimeInterval(chunkIntervalStart, chunkIntervalEnd, chunkIntervalStartIsIncluded, chunkIntervalEndIsIncluded);

                    TimeIntervalCollection chunkResult = EvaluateInterval(chunkInterval, threadData, chunkTracker);
                    
                    if (chunkResult.Count > 0)
                    {
                        // Chunks finish concurrently and in any order, so the shared collection is
                        // locked while each chunk's results are added.
                        Monitor.Enter(satisfactionIntervals);
                        try
                        {
                            satisfactionIntervals.Add(chunkResult);
                        }
                        finally
                        {
                            Monitor.Exit(satisfactionIntervals);
                        }
                    }
                }
            );

            return satisfactionIntervals;
        }

        /// <summary>
        /// Finds the satisfied subintervals of one interval. The explorer is built on first use for
        /// a ThreadData and reset on later uses, so each ThreadData copy must be used by one thread
        /// at a time.
        /// </summary>
        private TimeIntervalCollection EvaluateInterval(
            TimeInterval interval,
            ThreadData threadData,
            ITrackCalculationProgress tracker)
        {
            if (threadData.Explorer == null)
            {
                threadData.Explorer = new JulianDateFunctionExplorer();

                threadData.Explorer.FindAllCrossingsPrecisely = true;
                threadData.Explorer.ExploreExtremaToFindCrossings = true;
                threadData.Explorer.ExtremumDateTolerance = m_timeTolerance;
                threadData.Explorer.CrossingDateTolerance = m_timeTolerance;
                if (threadData.Sampler != null)
                {
                    // A sampler takes precedence over SamplingInterval.
                    threadData.Explorer.SampleSuggestionCallback = threadData.Sampler.GetNextSample;
                }
                else
                {
                    // Fixed stepping. m_samplingInterval is read at each call, not captured.
                    threadData.Explorer.SampleSuggestionCallback = delegate(JulianDate evaluationIntervalStart, JulianDate evaluationIntervalStop, JulianDate lastSample)
                    {
                        return lastSample + m_samplingInterval;
                    };
                }

                // Registers the function with ConstraintValue as its threshold. That first
                // threshold gets the same value tolerance and Either criteria as the extremum
                // search.
                JulianDateFunctionDetails details = threadData.Explorer.Functions.Add(new JulianDateSimpleFunction(threadData.Function.Evaluate), ConstraintValue);
                details.ExtremumValueTolerance = m_valueTolerance;
                details.ExtremumConvergenceCriteria = ConvergenceCriteria.Either;
                details.Thresholds[0].ValueTolerance = m_valueTolerance;
                details.Thresholds[0].ConvergenceCriteria = ConvergenceCriteria.Either;
            }
            else
            {
                threadData.Explorer.Reset();
            }

            JulianDate start = interval.Start;
            if (!interval.IsStartIncluded)
            {
                // Open ends are nudged inward by 2e-10 s so the excluded instant itself is not
                // explored.
                start = start.AddSeconds(2e-10);
            }

            JulianDate stop = interval.Stop;
            if (!interval.IsStopIncluded)
            {
                stop = stop.SubtractSeconds(2e-10);
            }

            TimeIntervalCollection satisfactionIntervals = new TimeIntervalCollection();
            JulianDate intervalStart = interval.Start;
            bool intervalStartIsIncluded = interval.IsStartIncluded;
            bool intervalIsOpen = false;

            // An interval too short to survive the nudging leaves stop <= start. Then nothing is
            // explored, and only the midpoint test below applies.
            if (stop > start)
            {
                EventHandler<JulianDateThresholdCrossingFoundEventArgs> handler = delegate(object sender, JulianDateThresholdCrossingFoundEventArgs e)
                {
                    // A finding whose Slope equals 0 opens a satisfied interval at the crossing;
                    // any other finding closes the one begun at intervalStart. If the first
                    // finding closes, the interval runs from interval.Start with that end's own
                    // inclusion.
                    if (e.Finding.Slope == 0)
                    {
                        intervalStart = e.Finding.CrossingDate;
                        intervalStartIsIncluded = true;
                        intervalIsOpen = true;
                    }
                    else
                    {
                        satisfactionIntervals.Add(new TimeInterval(
                                                            intervalStart, e.Finding.CrossingDate,
                                                            intervalStartIsIncluded, true));

                        intervalIsOpen = false;
                    }
                };

                JulianDateFunctionExplorer explorer = threadData.Explorer;
                // The handler is attached only for this Explore call and removed in finally, so a
                // reused explorer never raises events into an earlier call's closure.
                explorer.ThresholdCrossingFound += handler;
                try
                {
                    explorer.Explore(start, stop, tracker);
                }
                finally
                {
                    explorer.ThresholdCrossingFound -= handler;
                }
            }

            // An interval that was opened but not closed runs to the end and keeps the end's
            // inclusion.
            if (intervalIsOpen)
            {
                satisfactionIntervals.Add(
                    new TimeInterval(
                        intervalStart, interval.Stop,
                        intervalStartIsIncluded, interval.IsStopIncluded));
            }
            // The test interval satisfies the constraint, but the tail data is equal to the constraint, so there
            // are no subintervals.
            else if (satisfactionIntervals.Count == 0 && threadData.Function.Evaluate(interval.Start + interval.ToDuration() / 2.0) >= ConstraintValue)
            {
                // With no crossings, one sample at the midpoint decides the whole interval. A
                // value equal to ConstraintValue counts as satisfied.
                satisfactionIntervals.Add(interval);
            }

            return satisfactionIntervals;
        }

        /// <summary>
        /// Clone copies Function and Sampler through the context but not Explorer, so each copy
        /// builds its own explorer. IsThreadSafe is false because Explorer holds mutable state.
        /// </summary>
        private class ThreadData : IThreadAware, ICloneWithContext
        {
            public Function<JulianDate, double> Function;
            public IJulianDateFunctionSampler Sampler;
            public JulianDateFunctionExplorer Explorer;

            public bool IsThreadSafe
            {
                get { return false; }
            }

            public object Clone(CopyContext context)
            {
                ThreadData result = new ThreadData();
                context.AddObjectMapping(this, result);
                result.Function = context.UpdateReference(Function);
                result.Sampler = context.UpdateReference(Sampler);
                return result;
            }
        }

        /// <summary>
        /// Maps percent progress onto elapsed time over the whole interval; for example, 25 percent
        /// of a 4-hour interval reports 1 hour. It forwards the percent computed by
        /// TimeIntervalFinderProgress, not the raw input.
        /// </summary>
        private class ProgressAdapter : ITrackCalculationProgress
        {
            private TimeIntervalFinder m_timeIntervalFinder;
            private TimeInterval m_interval;
            private ITrackCalculationProgress m_overallOperation;

            public bool CancellationPending
            {
                // Tolerates a null overall tracker by reporting no cancellation.
                get { return m_overallOperation != null && m_overallOperation.CancellationPending; }
            }

            public ProgressAdapter(TimeIntervalFinder timeIntervalFinder, TimeInterval interval, ITrackCalculationProgress overallOperation)
            {
                m_timeIntervalFinder = timeIntervalFinder;
                m_interval = interval;
                m_overallOperation = overallOperation;
            }

            public void ReportProgress(int percentProgress, object additionalInformation)
            {
                if (m_overallOperation != null)
                {
                    TimeIntervalFinderProgress finderProgress = new TimeIntervalFinderProgress(
                        m_timeIntervalFinder,
                        m_interval.Start, m_interval.Stop,
                        m_interval.ToDuration() * (percentProgress / 100d));

                    m_overallOperation.ReportProgress(finderProgress.PercentComplete, finderProgress);
                }
            }
        }
    }
}
