using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;
using System;
using System.Collections.Generic;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Event args for the <see cref="JulianDateFunctionExplorer.ThresholdCrossingIndicated"/> event.
    /// </summary>
    public class JulianDateThresholdCrossingIndicatedEventArgs : EventArgs
    {
        private JulianDateFunctionThresholdCrossingIndicated m_finding;

        /// <summary>
        /// Gets the indication that was reported.
        /// </summary>
        /// <value>The finding.</value>
        public JulianDateFunctionThresholdCrossingIndicated Finding
        {
            get { return m_finding; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JulianDateThresholdCrossingIndicatedEventArgs"/> class.
        /// </summary>
        /// <param name="finding">The finding.</param>
        public JulianDateThresholdCrossingIndicatedEventArgs(JulianDateFunctionThresholdCrossingIndicated finding)
        {
            m_finding = finding;
        }
    }

    /// <summary>
    /// Explores one or more functions whose independent variable can be represented by an VALLELOR.Foundation.Time.JulianDate.
    /// </summary>
    /// <seealso cref="VALLELOR.Foundation.NumericalMethods.DoubleFunctionExplorer"/>
    public class JulianDateFunctionExplorer
    {
        #region ThresholdCrossingIndicated

        /// <summary>
        /// Occurs when a threshold crossing (transition from a value on one side of the threshold
        /// to a value on the other side) is indicated between two samples. Because it is only
        /// indicated, this threshold crossing may or may not be close to a sample point.
        /// </summary>
        /// <seealso cref="JulianDateFunctionExplorer.ThresholdCrossingFound"/>
        /// <seealso cref="JulianDateFunctionExplorer.LocalExtremumIndicated"/>
        public event EventHandler<JulianDateThresholdCrossingIndicatedEventArgs> ThresholdCrossingIndicated;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null dereference. The other On... methods below follow the
        /// same pattern.
        /// </summary>
        internal void OnThresholdCrossingIndicated(JulianDateFunctionThresholdCrossingIndicated finding)
        {
            var handler = ThresholdCrossingIndicated;
            if (handler != null)
            {
                handler(this, new JulianDateThresholdCrossingIndicatedEventArgs(finding));
            }
        }

        #endregion

        #region LocalExtremumIndicated

        /// <summary>
        /// Occurs when a local peak (maximum) or valley (minimum) is indicated between two samples.
        /// Because it is only indicated, this local peak or valley may or may not be close to a sample point.
        /// </summary>
        public event EventHandler<JulianDateExtremumIndicatedEventArgs> LocalExtremumIndicated;

        internal void OnLocalExtremumIndicated(JulianDateFunctionExtremumIndicated finding)
        {
            var handler = LocalExtremumIndicated;
            if (handler != null)
            {
                handler(this, new JulianDateExtremumIndicatedEventArgs(finding));
            }
        }

        #endregion

        #region ThresholdCrossingFound

        /// <summary>
        /// Occurs when a threshold crossing (transition from a value on one side of the threshold
        /// to a value on the other side) is precisely identified at a particular sample point. This may
        /// have been reported automatically if the <see cref="JulianDateFunctionExplorer.FindAllCrossingsPrecisely"/>
        /// property was true, or may have been found using the <see cref="JulianDateFunctionExplorer.StepInteractively"/>
        /// method.
        /// 
        /// When a crossing is found precisely with the threshold exactly on a sample point:
        ///     1) It is possible that the function is tangent with the threshold,
        ///        meaning that it is touching the threshold but not crossing it.
        ///     2) It is is possible that the function has a discontinuity at that sample.
        /// 
        /// To resolve this ambiguity, it is necessary to examine additional samples around the
        /// threshold crossing to determine if it indeed crossed, or is a discontinuity.
        /// If there is one sample at precisely the threshold and the sample before the threshold crossing and the
        /// sample after could not be interpolated across the threshold, then this is a discontinuity. Otherwise the
        /// threshold was crossed cleanly and the sample at the threshold is simply "on the threshold".
        /// </summary>
        /// <seealso cref="JulianDateFunctionExplorer.ThresholdCrossingIndicated"/>
        /// <seealso cref="JulianDateFunctionExplorer.LocalExtremumFound"/>
        public event EventHandler<JulianDateThresholdCrossingFoundEventArgs> ThresholdCrossingFound;

        internal void OnThresholdCrossingFound(JulianDateFunctionThresholdCrossingFound finding)
        {
            var handler = ThresholdCrossingFound;
            if (handler != null)
            {
                handler(this, new JulianDateThresholdCrossingFoundEventArgs(finding));
            }
        }
        #endregion

        #region LocalExtremumFound

        /// <summary>
        /// Occurs when a local peak (maximum) or valley (minimum) is precisely identified at a particular sample point.
        /// 
        /// When a crossing is found precisely with the threshold exactly on a sample point:
        ///     1) It is possible that the function is tangent with the threshold,
        ///        meaning that it is touching the threshold but not crossing it.
        ///     2) It is is possible that the function has a discontinuity at that sample.
        /// 
        /// To resolve this ambiguity, it is necessary to examine additional samples around the
        /// threshold crossing to determine if it indeed crossed, or is a discontinuity.
        /// If there is one sample at precisely the threshold and the sample before the threshold crossing and the
        /// sample after could not be interpolated across the threshold, then this is a discontinuity. Otherwise the
        /// threshold was crossed cleanly and the sample at the threshold is simply "on the threshold".
        /// </summary>
        /// <seealso cref="JulianDateFunctionExplorer.LocalExtremumIndicated"/>
        /// <seealso cref="JulianDateFunctionExplorer.ThresholdCrossingFound"/>
        public event EventHandler<JulianDateExtremumFoundEventArgs> LocalExtremumFound;

        internal void OnLocalExtremumFound(JulianDateFunctionExtremumFound finding)
        {
            var handler = LocalExtremumFound;
            if (handler != null)
            {
                handler(this, new JulianDateExtremumFoundEventArgs(finding));
            }
        }
        #endregion

        #region FunctionSampled

        /// <summary>
        /// Occurs when the value of a function is sampled, that is, computed at a particular independent variable value.
        /// This is an advanced event that is not used in the vast majority of cases. The sample points for each function
        /// being explored normally do not matter on their own, but only on the overall shape of the function. This event
        /// gives insight into the sampling process in case the series of samples is interesting. For example, the series
        /// might be plotted on the output and watched later as the shape of the function changes.
        /// </summary>
        public event EventHandler<JulianDateFunctionSampledEventArgs> FunctionSampled;

        internal void OnFunctionSampled(JulianDateFunctionDetails function, JulianDate x, double y)
        {
            var handler = FunctionSampled;
            if (handler != null)
            {
                handler(this, new JulianDateFunctionSampledEventArgs(function, x, y));
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the double functions being explored for peaks, valleys, and thresholds.
        /// </summary>
        /// <value>The functions.</value>
        public JulianDateFunctionCollection Functions
        {
            get
            {
                return m_functions;
            }
        }

        /// <summary>
        /// Gets or sets the delegate used to suggest sampling steps when automatically running this explorer
        /// via the <see cref="JulianDateFunctionExplorer.Explore(JulianDate,JulianDate)"/> method.
        /// </summary>
        /// <value>The callback method to suggest samples for this explorer.</value>
        public JulianDateSampleSuggestionCallback SampleSuggestionCallback
        {
            get
            {
                return m_sampleSuggestionCallback;
            }
            set
            {
                m_sampleSuggestionCallback = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to precisely identify the crossing point of every threshold
        /// (event <see cref="JulianDateFunctionExplorer.ThresholdCrossingFound"/>) for every function.
        /// If true, samples are narrowed exactly to the crossing point and the threshold-crossing event is raised
        /// when that point is found. If false, this step is skipped and the
        /// threshold-crossing event only indicates that some crossing took place between two samples, but does not
        /// precisely identify the crossing point.
        /// </summary>
        /// <value><c>true</c> to find crossings precisely; otherwise, <c>false</c>.</value>
        public bool FindAllCrossingsPrecisely
        {
            get
            {
                return m_findAllCrossings;
            }
            set
            {
                m_findAllCrossings = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to precisely identify the peaks and valleys of every function
        /// (event <see cref="JulianDateFunctionExplorer.LocalExtremumFound"/>) . If true, samples are narrowed exactly to the peak or
        /// valley point and the extremum event is raised when that point is found. If false, this step is skipped
        /// and the local extremum event only indicates that a peak or valley took place between two samples,
        /// but does not precisely identify the peak or valley point.
        /// </summary>
        /// <value>
        ///   <c>true</c> to find all extrema precisely; otherwise, <c>false</c>.
        /// </value>
        public bool FindAllExtremaPrecisely
        {
            get
            {
                return m_findAllExtrema;
            }
            set
            {
                m_findAllExtrema = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use local extrema to help find crossings.
        /// This setting only applies when
        /// <see cref="JulianDateFunctionExplorer.FindAllCrossingsPrecisely"/> is true.
        /// Generally local extrema are used to help search for crossings. It they are not used, then a
        /// binary search is used to search for crossings. Because of this, <see cref="FindAllExtremaPrecisely"/>
        /// does not need to be true to ensure that crossings are located reliably. However there
        /// are several advanced cases when <see cref="FindAllExtremaPrecisely"/> may also need to be true.
        /// Use this setting only if requested to by VALLELOR support and the documentation describes
        /// the scenario.
        /// </summary>
        /// <value>
        ///   <c>true</c> to use local extrema to find crossings; otherwise, <c>false</c> and a binary search is used.
        /// </value>
        public bool ExploreExtremaToFindCrossings
        {
            get
            {
                return m_exploreExtremaToFindCrossings;
            }
            set
            {
                m_exploreExtremaToFindCrossings = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to report local extremum events at the endpoints of the series.
        /// When automatically exploring with the <see cref="JulianDateFunctionExplorer.Explore(JulianDate,JulianDate)"/>
        /// method, if a function is a peak or valley at either endpoint of the exploration interval, this
        /// setting determines whether to report the local extremum. Note that it is impossible to determine
        /// direction at the endpoints, so a value which is a peak by itself may, upon further investigation, 
        /// have occurred because the function was increasing at the end of the interval.
        /// </summary>
        /// <value><c>true</c> to report local extrema at the endpoints of the series; otherwise, <c>false</c>.</value>
        public bool ReportExtremaAtEndpoints
        {
            get
            {
                return m_reportExtremaAtEndpoints;
            }
            set
            {
                m_reportExtremaAtEndpoints = value;
            }
        }

        /// <summary>
        /// Gets or sets the date tolerance used to precisely determine local peaks and valleys.
        /// </summary>
        /// <value>The extremum tolerance.</value>
        public Duration ExtremumDateTolerance
        {
            get
            {
                return m_extremumDateTolerance;
            }
            set
            {
                m_extremumDateTolerance = value;
            }
        }

        /// <summary>
        /// Gets or sets the date tolerance used to precisely determine crossings of a threshold.
        /// </summary>
        /// <value>The crossing tolerance.</value>
        public Duration CrossingDateTolerance
        {
            get
            {
                return m_crossingDateTolerance;
            }
            set
            {
                m_crossingDateTolerance = value;
            }
        }

        /// <summary>
        /// Gets the current date being explored. This will always be valid if <see cref="JulianDateFunctionExplorer.CurrentDateIsValid"/>
        /// is true, and otherwise this value is undefined.
        /// </summary>
        /// <value>The current date.</value>
        public JulianDate CurrentDate
        {
            get { return m_currentDate; }
        }

        /// <summary>
        /// Gets a value indicating whether the current date is valid. This is true if at least one
        /// date has been explored and this exploration was not reset since.
        /// </summary>
        /// <value><c>true</c> if the current date is valid; otherwise, <c>false</c>.</value>
        public bool CurrentDateIsValid
        {
            get { return m_currentIsValid; }
        }

        /// <summary>
        /// Gets the date of the previously explored function value. This will always be valid if <see cref="JulianDateFunctionExplorer.PreviousDateIsValid"/>
        /// is true, and otherwise this value is undefined.
        /// </summary>
        /// <value>The previous date.</value>
        public JulianDate PreviousDate
        {
            get { return m_previousDate; }
        }

        /// <summary>
        /// Gets a value indicating whether the previously explored function value is valid. This is true if the
        /// function has been explored at least twice since the exploration was last reset.
        /// </summary>
        /// <value><c>true</c> if the previous date is valid; otherwise, <c>false</c>.</value>
        public bool PreviousDateIsValid
        {
            get { return m_previousIsValid; }
        }

        /// <summary>
        /// Gets the date of the function value explored before <see cref="JulianDateFunctionExplorer.PreviousDate"/>. This will
        /// always be valid if <see cref="JulianDateFunctionExplorer.PreviousPreviousDateIsValid"/> is true, and otherwise
        /// this value is undefined.
        /// </summary>
        /// <value>The previous date.</value>
        public JulianDate PreviousPreviousDate
        {
            get { return m_previousPreviousDate; }
        }

        /// <summary>
        /// Gets a value indicating whether the function value before the <see cref="JulianDateFunctionExplorer.PreviousDate"/> is valid. This is true if the
        /// function has been explored at least three times since the exploration was last reset.
        /// </summary>
        /// <value><c>true</c> if the previous date is valid; otherwise, <c>false</c>.</value>
        public bool PreviousPreviousDateIsValid
        {
            get { return m_previousPreviousIsValid; }
        }

        /// <summary>
        /// Gets the findings made since the last reset.
        /// </summary>
        /// <value>The findings.</value>
        internal DynamicallyGrowingList<JulianDateFunctionFinding> Findings
        {
            get { return m_currentStepFindings; }
        }

        #endregion

        #region Private Members

        private JulianDateFunctionCollection m_functions;
        private JulianDateSampleSuggestionCallback m_sampleSuggestionCallback;
        private bool m_findAllCrossings;
        private bool m_findAllExtrema;
        private bool m_currentIsValid;
        private JulianDate m_currentDate;
        private bool m_previousIsValid;
        private JulianDate m_previousDate;
        private bool m_previousPreviousIsValid;
        private JulianDate m_previousPreviousDate;
        /// <summary>
        /// Extrema are used to help locate crossings unless this is turned off.
        /// </summary>
        private bool m_exploreExtremaToFindCrossings = true;
        private bool m_reportExtremaAtEndpoints = true;
        /// <summary>
        /// Both tolerances default to 5 milliseconds.
        /// </summary>
        private Duration m_extremumDateTolerance = Duration.FromSeconds(0.005);
        private Duration m_crossingDateTolerance = Duration.FromSeconds(0.005);

        /// <summary>
        /// This single list is reused for every step. StepInteractively hands out this same
        /// instance, so its contents are replaced by the next Step, StepInteractively, Explore or
        /// endpoint check.
        /// </summary>
        DynamicallyGrowingList<JulianDateFunctionFinding> m_currentStepFindings = new DynamicallyGrowingList<JulianDateFunctionFinding>();
        #endregion

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public JulianDateFunctionExplorer()
        {
            // The collection is given this explorer so its functions can report findings and
            // samples back to it.
            m_functions = new JulianDateFunctionCollection(this);
        }

        /// <summary>
        /// Explores the functions of this explorer from a start date to a stop date, automatically
        /// using the <see cref="JulianDateFunctionExplorer.SampleSuggestionCallback"/> to choose sampling dates appropriate for the
        /// functions being tracked. While such callback methods are simple to create, consider using
        /// the pre-defined callbacks, such as
        /// <see cref="VALLELOR.Foundation.NumericalMethods.Advanced.JulianDateSampleSuggestionCallbacks.Constant"/>.
        /// 
        /// This method raises several events as it discovers crossings, relative maxima and minima, or 
        /// as it samples. See <see cref="JulianDateFunctionExplorer.ThresholdCrossingIndicated"/>, <see cref="JulianDateFunctionExplorer.LocalExtremumIndicated"/>,
        /// <see cref="JulianDateFunctionExplorer.ThresholdCrossingFound"/>, <see cref="JulianDateFunctionExplorer.LocalExtremumFound"/>, and <see cref="JulianDateFunctionExplorer.FunctionSampled"/>.
        /// </summary>
        /// <param name="start">The start date.</param>
        /// <param name="stop">The stop date.</param>
        public void Explore(JulianDate start, JulianDate stop)
        {
            Explore(start, stop, null);
        }

        /// <summary>
        /// Explores the functions of this explorer from a start date to a stop date, automatically
        /// using the <see cref="JulianDateFunctionExplorer.SampleSuggestionCallback"/> to choose sampling dates appropriate for the
        /// functions being tracked. While such callback methods are simple to create, consider using
        /// the pre-defined callbacks, such as
        /// <see cref="VALLELOR.Foundation.NumericalMethods.Advanced.JulianDateSampleSuggestionCallbacks.Constant"/>.
        /// 
        /// This method raises several events as it discovers crossings, relative maxima and minima, or 
        /// as it samples. See <see cref="JulianDateFunctionExplorer.ThresholdCrossingIndicated"/>, <see cref="JulianDateFunctionExplorer.LocalExtremumIndicated"/>,
        /// <see cref="JulianDateFunctionExplorer.ThresholdCrossingFound"/>, <see cref="JulianDateFunctionExplorer.LocalExtremumFound"/>, and <see cref="JulianDateFunctionExplorer.FunctionSampled"/>.
        /// </summary>
        /// <param name="start">The start date.</param>
        /// <param name="stop">The stop date.</param>
        /// <param name="tracker">A callback that tracks the progress and allows cancellation, or null to skip these features.</param>
        public void Explore(JulianDate start, JulianDate stop, ITrackCalculationProgress tracker)
        {
            // All checks run before Reset, so an invalid call leaves the state of an earlier
            // exploration untouched.
            if (m_functions.Count == 0)
            {
                throw new PropertyInvalidException("Functions", CoreLocalization.MustExplorerAtLeastOneFunction);
            }
            if (SampleSuggestionCallback == null)
            {
                throw new PropertyInvalidException("SampleSuggestionCallback", PropertyInvalidException.PropertyCannotBeNull);
            }
            // A zero-length or reversed interval is rejected. This also keeps totalSampleInterval
            // nonzero in the percentage division below.
            if (stop <= start)
            {
                throw new ArgumentException(CoreLocalization.StopMustBeAfterStart, "stop");
            }

            // Clears the previous and previous-previous samples of any earlier run, so the first
            // sample here is not compared with stale values.
            Reset();
            var totalSampleInterval = stop - start;
            // Starting at the current time makes the first sample report progress immediately.
            var nextProgressUpdate = DateTime.UtcNow;
            bool cancelled = false;
            // next is always assigned in the loop body before the loop increment reads it.
            JulianDate next;

            // Loop until the functions are exhausted
            for (var sample = start; sample < stop; sample = next)
            {
                // Do the step, and raise those events back immediately since we are tracking from scratch
                Step(sample);

                if (tracker != null)
                {
                    // Check for cancellation if there is a tracker
                    cancelled = tracker.CancellationPending;
                    if (cancelled)
                    {
                        break;
                    }

                    // Update progress if it is time
                    if (DateTime.UtcNow >= nextProgressUpdate)
                    {
                        var sampleInterval = sample - start;
                        // Truncates toward zero. For example, 6 hours into a 24-hour interval
                        // gives 25, and 6.9 hours gives 28. A value of 100 is only reported after
                        // the loop ends.
                        var percentIncludingEnd = (int) (sampleInterval * 100.0 / totalSampleInterval);

                        tracker.ReportProgress(
                            percentIncludingEnd,
                            new JulianDateFunctionExplorerProgress(this, start, stop, sampleInterval, percentIncludingEnd));

                        // Limits progress reports to one per 100 ms of wall-clock time, however
                        // small the sampling steps are.
                        nextProgressUpdate = DateTime.UtcNow.AddMilliseconds(100);
                    }
                }

                // Generate the next sample and check for lack of progress
                next = SampleSuggestionCallback(start, stop, sample);
                // A callback that returns the same date would loop forever, so that case fails
                // here. Only an exact repeat is tested.
                if (next == sample)
                {
                    throw new InvalidOperationException(CoreLocalization.SamplingStepTooSmall);
                }

                // Loop until we are at the end of the exploration range or cancelled
            }

            // If we reached this point via exhaustion of the search range and did not end because of cancellation:
            if (!cancelled && (tracker == null || !tracker.CancellationPending))
            {
                // Take a final step at the end of the series
                Step(stop);

                // Check for peaks and valleys at the endpoints
                m_currentStepFindings.Clear();
                foreach (var function in Functions)
                {
                    function.CheckForStopPointExtremum();
                }
                foreach (var finding in m_currentStepFindings)
                {
                    finding.Raise();
                }

                // Final progress update
                if (tracker != null)
                {
                    // A run that is cancelled never reports 100.
                    tracker.ReportProgress(
                        100,
                        new JulianDateFunctionExplorerProgress(this, start, stop, stop - start, 100));
                }
            }
        }

        /// <summary>
        /// Advances the exploration to a given date and raises the events for any findings made at that step.
        /// Typically users call <see cref="Explore(JulianDate, JulianDate)"/>
        /// and do not use <see cref="Step"/> or <see cref="StepInteractively"/>. Possible uses for this method are implementing cancellation
        /// in an automatic analysis (not cancellable with <see cref="Explore(JulianDate, JulianDate)"/>), or interleaving an analysis with multiple
        /// functions.
        /// </summary>
        /// <param name="next">The date to explore as the next sample.</param>
        public void Step(JulianDate next)
        {
            // All functions are stepped before any event is raised. Handlers therefore see the
            // explorer and every function already advanced to next.
            var findings = StepInteractively(next);

            // Automatically execute the user's callbacks for each finding
            foreach (var finding in findings)
            {
                // Raise() delivers each finding to the matching event on this explorer.
                finding.Raise();
            }
        }

        /// <summary>
        /// Advances the exploration to a given date and returns any findings immediately, (for advanced users only)
        /// instead of raising the events that come from exploration. Typically users call <see cref="Explore(JulianDate, JulianDate)"/>
        /// and do not use <see cref="Step"/> or <see cref="StepInteractively"/>. Possible uses for this method are implementing cancellation
        /// in an automatic analysis (not cancellable with <see cref="Explore(JulianDate, JulianDate)"/>), or interleaving an analysis with multiple
        /// functions,  or using extremely large numbers of functions where events are impractical.
        /// </summary>
        /// <param name="next">The date to explore as the next sample.</param>
        /// <returns>An enumerator that assigns indications and findings of peaks, valleys, and crossings, but raises no events.</returns>
        public IEnumerable<JulianDateFunctionFinding> StepInteractively(JulianDate next)
        {
            // Bump up the state for the one step behind and two steps behind
            m_previousPreviousDate = m_previousDate;
            m_previousPreviousIsValid = m_previousIsValid;

            m_previousDate = m_currentDate;
            m_previousIsValid = m_currentIsValid;

            // Save the current step including the value for each function
            m_currentDate = next;
            m_currentIsValid = true;

            // Cleared before the functions step, so the returned list holds only findings made at
            // this date.
            m_currentStepFindings.Clear();
            foreach (var function in Functions)
            {
                function.Step(next);
            }

            // Return the list of findings that the user can then raise if he likes
            return m_currentStepFindings;
        }

        /// <summary>
        /// Performs a hard reset of this exploration discarding all data.
        /// </summary>
        public void Reset()
        {
            // Only the flags are cleared. The date fields keep old values, which are undefined
            // while their flag is false.
            m_currentIsValid = false;
            m_previousIsValid = false;
            m_previousPreviousIsValid = false;
            foreach (var function in Functions)
            {
                function.Reset();
            }
        }
    }
}
