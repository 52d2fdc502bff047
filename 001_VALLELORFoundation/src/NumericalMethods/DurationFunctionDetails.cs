using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// A class to collect the information required to explore and report features in a function of Duration.
    /// The Function's behavior at any particular window of time is defined relative to the previous window, 
    /// the current window, and the next window, where the DurationFunctionExplorer determines the next window.
    /// </summary>
    public class DurationFunctionDetails
    {
        /// <summary>
        /// This is the explorer to which this functionDetails is added.  This is set when
        /// the function is added to the explorer.
        /// </summary>
        public DurationFunctionExplorer Explorer
        {
            get { return m_explorer; }
            internal set { m_explorer = value; }
        }

        /// <summary>
        /// The simple, continuous function to sample to find extrema/crossings.
        /// </summary>
        public DurationSimpleFunction Function
        {
            get { return m_function; }
            set { m_function = value; }
        }

        /// <summary>
        /// The collection of function value threshold crossings to find.
        /// </summary>
        public DurationFunctionThresholdCollection Thresholds
        {
            get { return m_thresholds; }
        }

        /// <summary>
        /// The allowable tolerance in the Y direction in the solution for all extrema uncovered
        /// by this instance of DurationFunctionDetails.
        /// </summary>
        public double ExtremumValueTolerance
        {
            get { return m_extremumYTolerance; }
            set { m_extremumYTolerance = value; }
        }

        /// <summary>
        /// The convergence criteria to use when searching for function extrema for this
        /// instance of DurationFunctionDetails.
        /// </summary>
        public ConvergenceCriteria ExtremumConvergenceCriteria
        {
            get { return m_convergenceCriteria; }
            set { m_convergenceCriteria = value; }
        }

        /// <summary>
        /// The current value of the function f(x) such that the x corresponds to the value
        /// retrieved by CurrentDuration of the explorer to
        /// which this functionDetails is added.
        /// </summary>
        public double CurrentValue
        {
            get { return m_current; }
        }

        /// <summary>
        /// Whether the CurrentValue property is valid.
        /// </summary>
        public bool CurrentValueIsValid
        {
            get { return m_currentIsValid; }
        }

        /// <summary>
        /// The previous value of the function f(x) such that the x corresponds to the value
        /// retrieved by PreviousDuration of the explorer to
        /// which this functionDetails is added.
        /// </summary>
        public double PreviousValue
        {
            get { return m_previous; }
        }

        /// <summary>
        /// Whether the PreviousValue property is valid.
        /// </summary>
        public bool PreviousValueIsValid
        {
            get { return m_previousIsValid; }
        }

        /// <summary>
        /// The previous previous value of the function f(x) such that the x corresponds to the value
        /// retrieved by PreviousPreviousDuration of the explorer to
        /// which this functionDetails is added.
        /// </summary>
        public double PreviousPreviousValue
        {
            get { return m_previousPrevious; }
        }

        /// <summary>
        /// Whether the PreviousPreviousValue property is valid.
        /// </summary>
        public bool PreviousPreviousValueIsValid
        {
            get { return m_previousPreviousIsValid; }
        }

        /// <summary>
        /// Create a new instance of DurationFunctionDetails.
        /// </summary>
        public DurationFunctionDetails()
            : this(null)
        {
        }

        /// <summary>
        /// Create a new instance of DurationFunctionDetails.
        /// </summary>
        /// <param name="function">The simple, continuous function whose extrema/crossings to find.</param>
        public DurationFunctionDetails(DurationSimpleFunction function)
        {
            // Function may be null here, but it must be set before Step invokes it. Extremum
            // tolerance defaults to 0 and convergence to Variable.
            m_function = function;
            m_thresholds = new DurationFunctionThresholdCollection();
            m_extremumYTolerance = 0.0;
            m_convergenceCriteria = ConvergenceCriteria.Variable;
        }

        /// <summary>
        /// Reset this DurationFunctionDetails.
        /// </summary>
        internal void Reset()
        {
            // Only the flags are cleared. Old values stay but are ignored until new samples mark
            // them valid.
            m_currentIsValid = false;
            m_previousIsValid = false;
            m_previousPreviousIsValid = false;
        }

        /// <summary>
        /// Step forward to a new Duration.
        /// </summary>
        /// <param name="next">The Duration to step to.</param>
        internal void Step(Duration next)
        {
            // Shift
            this.m_previousPrevious = this.m_previous;
            // The shift runs from the oldest slot forward. Reversing it would copy the current
            // value into all three slots.
            this.m_previousPreviousIsValid = this.m_previousIsValid;

            // Shift
            this.m_previous = this.m_current;
            this.m_previousIsValid = this.m_currentIsValid;

            // Evaluate
            this.m_current = this.m_function.Invoke(next);
            this.m_currentIsValid = true;

            // Explorer must already be set, as it is once this is added to an explorer. It is
            // notified of the sample before any findings from it are added.
            this.m_explorer.OnFunctionSampled(this, next, this.m_current);

            // After a Reset, the first sample checks nothing. The second checks crossings and the
            // start point, and extremum checks begin with the third.
            this.CheckForThresholdCrossings();
            this.CheckForExtremum();
            this.CheckForStartPointExtremum();
        }

        private void CheckForThresholdCrossings()
        {
            // A crossing needs two valid samples.
            if (!m_currentIsValid || !m_previousIsValid)
                return;

            Duration prevX = this.m_explorer.PreviousDuration;
            double prevY = this.m_previous;
            Duration valueX = this.m_explorer.CurrentDuration;
            double valueY = this.m_current;

            foreach (var threshold in this.m_thresholds)
            {
                this.CheckForThresholdCrossing(null, threshold, prevX, prevY, valueX, valueY);
            }
        }

        private void CheckForThresholdCrossing(DurationFunctionExtremumFound extremumFinding, DurationFunctionThresholdDetails threshold, 
                                               Duration previousX, double previousY, Duration currentX, double currentY)
        {
            // extremumFinding is null for crossings seen between ordinary samples. It holds the
            // extremum when called from FindPreciseExtremum.
            if (threshold.IsCrossed(previousY, currentY))
            {
                var thresholdCrossingIndication = new DurationFunctionThresholdCrossingIndicated(m_explorer, this, threshold, extremumFinding,
                                                                               previousX, previousY, currentX, currentY);
                this.m_explorer.Findings.Add(thresholdCrossingIndication);
                // Unless crossings are refined here, only the indication is recorded.
                if (this.m_explorer.FindAllCrossingsPrecisely)
                    thresholdCrossingIndication.FindPreciseCrossing();
            }
        }

        private void CheckForExtremum()
        {
            if (!m_currentIsValid || !m_previousIsValid || !m_previousPreviousIsValid)
                return;

            // Three equal samples are a flat stretch, not an extremum.
            if (m_current == m_previous && m_current == m_previousPrevious)
                return;

            // The middle sample is a minimum when it is at or below both neighbours and a maximum
            // when it is at or above both. Ties count, so 1, 1, 2 indicates one. Example: 3, 1, 2
            // indicates a minimum at the middle.
            if ((m_previousPrevious >= m_previous && m_current >= m_previous) ||
                (m_previousPrevious <= m_previous && m_current <= m_previous))
            {
                // Found an extremum.
                DurationFunctionExplorer explorer = this.Explorer;

                var extremumIndicated = new DurationFunctionExtremumIndicated(explorer, this,
                    explorer.PreviousPreviousDuration, m_previousPrevious,
                    explorer.PreviousDuration, m_previous,
                    explorer.CurrentDuration, m_current);
                explorer.Findings.Add(extremumIndicated);
                if (explorer.FindAllExtremaPrecisely)
                    extremumIndicated.FindPreciseExtremum();
                else if (explorer.ExploreExtremaToFindCrossings)
                {
                    ExtremumType extremumType = extremumIndicated.ExtremumType;
                    foreach (var threshold in this.m_thresholds)
                    {
                        // && binds tighter than ||, so each extremum type is paired with its own
                        // test. A maximum sampled below a threshold, or a minimum above one, may
                        // hide a crossing the samples missed, so only then is it refined.
                        if (extremumType == ExtremumType.Maximum && threshold.IsValueBelowThreshold(m_previous) ||
                            extremumType == ExtremumType.Minimum && threshold.IsValueAboveThreshold(m_previous))
                        {
                            extremumIndicated.FindPreciseExtremum();
                            break;
                        }
                    }
                }
            }
        }

        private void CheckForStartPointExtremum()
        {
            // Runs only on the second sample after a Reset, when exactly current and previous are
            // valid.
            if (!this.m_explorer.ReportExtremaAtEndpoints ||
                !m_currentIsValid || !m_previousIsValid || m_previousPreviousIsValid)
            {
                return;
            }
            // Equal first two samples give no start-point extremum.
            if (this.m_current == this.m_previous)
                return;

            // The first point fills both the left and middle slots of the indication.
            var extremumFound = new DurationFunctionExtremumFound(
                new DurationFunctionExtremumIndicated(m_explorer, this,
                m_explorer.PreviousDuration, m_previous,
                m_explorer.PreviousDuration, m_previous, // This is the temporary test for the first point, treat it as if it were an explored point.
                m_explorer.CurrentDuration, m_current) { IsEndpointExtremum = true }, // This is the first point.
                m_explorer.PreviousDuration, m_previous);

            this.Explorer.Findings.Add(extremumFound);
        }

        internal void CheckForStopPointExtremum()
        {
            // Uses the last two samples, with the last point in both the middle and right slots.
            // Equal final samples give no extremum.
            if (!this.m_explorer.ReportExtremaAtEndpoints || 
                !m_currentIsValid || !m_previousIsValid)
            {
                return;
            }
            if (m_current == m_previous)
                return;

            var extremumFound = new DurationFunctionExtremumFound(
                new DurationFunctionExtremumIndicated(m_explorer, this,
                m_explorer.PreviousDuration, m_previous,
                m_explorer.CurrentDuration, m_current,
                m_explorer.CurrentDuration, m_current) { IsEndpointExtremum = true }, // This is the last point.
                m_explorer.CurrentDuration, m_current);

            this.Explorer.Findings.Add(extremumFound);
        }

        internal DurationFunctionThresholdCrossingFound FindPreciseCrossing(DurationFunctionThresholdCrossingIndicated indication, Duration leftX, double leftY, Duration rightX, double rightY)
        {
            // The search runs in seconds from leftX, so leftX is 0. It works on the function minus
            // the threshold, so the root is the crossing. Example: leftY 5, rightY -3 and
            // threshold 2 give bracket values 3 and -5.
            double yThreshold = indication.Threshold.Value;
            // The solution type is cast by numeric value, so the two enums must keep matching
            // values.
            var crossingFinder = new BrentFindRoot(
                (double x) =>
                {
                    // x is represented in seconds.
                    Duration duration = Duration.FromSeconds(x);
                    return this.m_function(leftX + duration) - yThreshold;
                },
                indication.Explorer.CrossingDurationTolerance.TotalSeconds, indication.Threshold.ValueTolerance,
                (BrentSolutionType)indication.Threshold.SolutionType,
                indication.Threshold.ConvergenceCriteria);
            crossingFinder.SetInitialBracketingPoints(0.0, leftY - yThreshold, (rightX - leftX).TotalSeconds, rightY - yThreshold);
            crossingFinder.FindRoot(100); // 100 iterations is much larger than would ever be necessary, but it guarantees convergence.
            // The threshold is added back so the reported value is on the function's own scale.
            var crossingFound = new DurationFunctionThresholdCrossingFound(indication, leftX + Duration.FromSeconds(crossingFinder.Root), crossingFinder.Value + yThreshold);
            Explorer.Findings.Add(crossingFound);
            return crossingFound;
        }

        internal DurationFunctionExtremumFound FindPreciseExtremum(DurationFunctionExtremumIndicated indication, Duration leftX, double leftY, Duration middleX, double middleY, Duration rightX, double rightY)
        {
            // Here x is seconds from middleX, so the middle sample sits at 0, the left one is
            // negative and the right one positive.
            var extremumFinder = new BrentFindExtremum(
                (double x) =>
                {
                    // x is represented in seconds.
                    Duration duration = Duration.FromSeconds(x);
                    return this.m_function(middleX + duration);
                },
                indication.Explorer.ExtremumDurationTolerance.TotalSeconds, this.ExtremumValueTolerance,
                m_convergenceCriteria);
            extremumFinder.SetInitialBracketingPoints((leftX - middleX).TotalSeconds, leftY, 0.0, middleY, (rightX - middleX).TotalSeconds, rightY);
            extremumFinder.FindExtremum(100); // 100 iterations is much larger than would ever be necessary, but it guarantees convergence.
            var extremumFound = new DurationFunctionExtremumFound(indication, middleX + Duration.FromSeconds(extremumFinder.Extremum), extremumFinder.Value);
            Explorer.Findings.Add(extremumFound);

            // Look for threshold crossings between this extremum and each
            // of the reference points.
            ExtremumType extremumType = indication.ExtremumType;
            foreach (var threshold in this.m_thresholds)
            {
                // If a threshold lies beyond the middle sample in the extremum's direction, all
                // three samples were on one side of it, so sampling found no crossing. Each half
                // around the refined extremum is checked instead. Example: maximum samples 4, 7, 5
                // with threshold 8 and a refined peak of 9 give one crossing on each side.
                if ((extremumType == ExtremumType.Maximum && threshold.Value > middleY) ||
                    (extremumType == ExtremumType.Minimum && threshold.Value < middleY))
                {
                    this.CheckForThresholdCrossing(extremumFound, threshold, leftX, leftY, extremumFound.ExtremumDuration, extremumFound.ExtremumValue);
                    this.CheckForThresholdCrossing(extremumFound, threshold, extremumFound.ExtremumDuration, extremumFound.ExtremumValue, rightX, rightY);
                }
            }

            return extremumFound;
        }

        private DurationFunctionExplorer m_explorer;
        private DurationSimpleFunction m_function;
        private DurationFunctionThresholdCollection m_thresholds;
        private double m_extremumYTolerance;
        private ConvergenceCriteria m_convergenceCriteria;

        private double m_current;
        private bool m_currentIsValid;
        private double m_previous;
        private bool m_previousIsValid;
        private double m_previousPrevious;
        private bool m_previousPreviousIsValid;
    }
}
