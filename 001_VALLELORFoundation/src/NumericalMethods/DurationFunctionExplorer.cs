using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Samples functions of a <see cref="Duration"/> and reports their threshold crossings and
    /// local extrema, found roughly between samples or precisely.
    /// </summary>
    public class DurationFunctionExplorer
    {
        private readonly DurationFunctionCollection m_functions;
        private DurationSampleSuggestionCallback m_sampleSuggestionCallback;
        private bool m_findAllCrossings;
        private bool m_findAllExtrema;
        private bool m_exploreExtremaToFindCrossings = true;
        private bool m_reportExtremaAtEndpoints = true;
        private Duration m_extremumDurationTolerance = Duration.FromSeconds(0.005);
        private Duration m_crossingDurationTolerance = Duration.FromSeconds(0.005);
        private Duration m_currentDuration;
        private Duration m_previousDuration;
        private Duration m_previousPreviousDuration;
        private readonly DynamicallyGrowingList<DurationFunctionFinding> m_currentStepFindings = new DynamicallyGrowingList<DurationFunctionFinding>();

        /// <summary>Initializes a new instance with no functions.</summary>
        public DurationFunctionExplorer()
        {
            m_functions = new DurationFunctionCollection(this);
        }

        /// <summary>Raised when a function crosses a threshold between two samples.</summary>
        public event EventHandler<DurationThresholdCrossingIndicatedEventArgs> ThresholdCrossingIndicated;

        /// <summary>Raised when three samples indicate a local extremum.</summary>
        public event EventHandler<DurationExtremumIndicatedEventArgs> LocalExtremumIndicated;

        /// <summary>Raised when a threshold crossing has been found precisely.</summary>
        public event EventHandler<DurationThresholdCrossingFoundEventArgs> ThresholdCrossingFound;

        /// <summary>Raised when a local extremum has been found precisely.</summary>
        public event EventHandler<DurationExtremumFoundEventArgs> LocalExtremumFound;

        /// <summary>Raised each time a function is sampled.</summary>
        public event EventHandler<DurationFunctionSampledEventArgs> FunctionSampled;

        /// <summary>Gets the functions to explore.</summary>
        public DurationFunctionCollection Functions
        {
            get { return m_functions; }
        }

        /// <summary>Gets or sets the callback that chooses the next sample in <see cref="Explore"/>.</summary>
        public DurationSampleSuggestionCallback SampleSuggestionCallback
        {
            get { return m_sampleSuggestionCallback; }
            set { m_sampleSuggestionCallback = value; }
        }

        /// <summary>Gets or sets whether every indicated crossing is found precisely.</summary>
        public bool FindAllCrossingsPrecisely
        {
            get { return m_findAllCrossings; }
            set { m_findAllCrossings = value; }
        }

        /// <summary>Gets or sets whether every indicated extremum is found precisely.</summary>
        public bool FindAllExtremaPrecisely
        {
            get { return m_findAllExtrema; }
            set { m_findAllExtrema = value; }
        }

        /// <summary>Gets or sets whether extrema that may hide two crossings are explored to find them.</summary>
        public bool ExploreExtremaToFindCrossings
        {
            get { return m_exploreExtremaToFindCrossings; }
            set { m_exploreExtremaToFindCrossings = value; }
        }

        /// <summary>Gets or sets whether the first and last samples are reported as extrema.</summary>
        public bool ReportExtremaAtEndpoints
        {
            get { return m_reportExtremaAtEndpoints; }
            set { m_reportExtremaAtEndpoints = value; }
        }

        /// <summary>Gets or sets the tolerance of precisely found extrema.</summary>
        public Duration ExtremumDurationTolerance
        {
            get { return m_extremumDurationTolerance; }
            set { m_extremumDurationTolerance = value; }
        }

        /// <summary>Gets or sets the tolerance of precisely found crossings.</summary>
        public Duration CrossingDurationTolerance
        {
            get { return m_crossingDurationTolerance; }
            set { m_crossingDurationTolerance = value; }
        }

        /// <summary>Gets the latest sample.</summary>
        public Duration CurrentDuration
        {
            get { return m_currentDuration; }
        }

        /// <summary>Gets the sample before the latest.</summary>
        public Duration PreviousDuration
        {
            get { return m_previousDuration; }
        }

        /// <summary>Gets the sample two before the latest.</summary>
        public Duration PreviousPreviousDuration
        {
            get { return m_previousPreviousDuration; }
        }

        internal DynamicallyGrowingList<DurationFunctionFinding> Findings
        {
            get { return m_currentStepFindings; }
        }

        internal void OnThresholdCrossingIndicated(DurationFunctionThresholdCrossingIndicated finding)
        {
            var handler = ThresholdCrossingIndicated;
            if (handler != null)
                handler(this, new DurationThresholdCrossingIndicatedEventArgs(finding));
        }

        internal void OnLocalExtremumIndicated(DurationFunctionExtremumIndicated finding)
        {
            var handler = LocalExtremumIndicated;
            if (handler != null)
                handler(this, new DurationExtremumIndicatedEventArgs(finding));
        }

        internal void OnThresholdCrossingFound(DurationFunctionThresholdCrossingFound finding)
        {
            var handler = ThresholdCrossingFound;
            if (handler != null)
                handler(this, new DurationThresholdCrossingFoundEventArgs(finding));
        }

        internal void OnLocalExtremumFound(DurationFunctionExtremumFound finding)
        {
            var handler = LocalExtremumFound;
            if (handler != null)
                handler(this, new DurationExtremumFoundEventArgs(finding));
        }

        internal void OnFunctionSampled(DurationFunctionDetails function, Duration x, double y)
        {
            var handler = FunctionSampled;
            if (handler != null)
                handler(this, new DurationFunctionSampledEventArgs(function, x, y));
        }

        /// <summary>
        /// Explores the functions from <paramref name="start"/> to <paramref name="stop"/>, taking
        /// samples from <see cref="SampleSuggestionCallback"/> and raising the events of each step.
        /// </summary>
        public void Explore(Duration start, Duration stop, ITrackCalculationProgress tracker)
        {
            if (m_functions.Count == 0)
                throw new PropertyInvalidException("Functions", CoreLocalization.MustExplorerAtLeastOneFunction);
            if (SampleSuggestionCallback == null)
                throw new PropertyInvalidException("SampleSuggestionCallback", PropertyInvalidException.PropertyCannotBeNull);
            if (stop <= start)
                throw new ArgumentException(CoreLocalization.StopMustBeAfterStart, "stop");

            Reset();
            double totalSeconds = (stop - start).TotalSeconds;
            DateTime nextProgressUpdate = DateTime.UtcNow;
            bool cancelled = false;
            Duration next;
            for (Duration sample = start; sample < stop; sample = next)
            {
                Step(sample);

                if (tracker != null)
                {
                    cancelled = tracker.CancellationPending;
                    if (cancelled)
                        break;

                    if (DateTime.UtcNow >= nextProgressUpdate)
                    {
                        Duration complete = sample - start;
                        int percent = (int)(complete.TotalSeconds * 100.0 / totalSeconds);
                        tracker.ReportProgress(percent, new DurationFunctionExplorerProgress(this, start, stop, complete, percent));
                        nextProgressUpdate = DateTime.UtcNow.AddMilliseconds(100);
                    }
                }

                next = SampleSuggestionCallback(start, stop, sample);
                if (next == sample)
                    throw new InvalidOperationException(CoreLocalization.SamplingStepTooSmall);
            }

            if (!cancelled && (tracker == null || !tracker.CancellationPending))
            {
                Step(stop);

                m_currentStepFindings.Clear();
                foreach (DurationFunctionDetails function in Functions)
                    function.CheckForStopPointExtremum();
                foreach (DurationFunctionFinding finding in m_currentStepFindings)
                    finding.Raise();

                if (tracker != null)
                    tracker.ReportProgress(100, new DurationFunctionExplorerProgress(this, start, stop, stop - start, 100));
            }
        }

        /// <summary>Samples every function at <paramref name="next"/> and raises the events of this step.</summary>
        public void Step(Duration next)
        {
            m_previousPreviousDuration = m_previousDuration;
            m_previousDuration = m_currentDuration;
            m_currentDuration = next;

            m_currentStepFindings.Clear();
            foreach (DurationFunctionDetails function in Functions)
                function.Step(next);
            foreach (DurationFunctionFinding finding in m_currentStepFindings)
                finding.Raise();
        }

        /// <summary>Forgets all samples, so the next step starts a new exploration.</summary>
        public void Reset()
        {
            foreach (DurationFunctionDetails function in Functions)
                function.Reset();
        }
    }
}
