using System;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Explores a function to find extrema for a given date.  This object will track the details of
    /// the function segments bounding extrema.
    /// </summary>
    public class JulianDateFunctionDetails
    {
        private JulianDateFunctionExplorer m_explorer;
        private JulianDateSimpleFunction m_function;
        private JulianDateFunctionThresholdCollection m_thresholds;
        private double m_extremumYTolerance;
        private ConvergenceCriteria m_convergenceCriteria;
        private double m_current, m_previous, m_previousPrevious;
        private bool m_currentIsValid, m_previousIsValid, m_previousPreviousIsValid;

        /// <summary>
        /// Gets the explorer object that this function was added to.
        /// </summary>
        public JulianDateFunctionExplorer Explorer
        {
            get { return m_explorer; }
            internal set { m_explorer = value; }
        }

        /// <summary>
        /// Gets or sets the function this object explores.
        /// </summary>
        public JulianDateSimpleFunction Function
        {
            get { return m_function; }
            set { m_function = value; }
        }

        /// <summary>
        /// Gets a collection of thresholds setup for exploration.  Thresholds can be added, removed, or
        /// changed in the collection.
        /// </summary>
        public JulianDateFunctionThresholdCollection Thresholds
        {
            get { return m_thresholds; }
        }

        /// <summary>
        /// Gets or sets the tolerance that is used when finding extrema in value.
        /// </summary>
        public double ExtremumValueTolerance
        {
            get { return m_extremumYTolerance; }
            set { m_extremumYTolerance = value; }
        }

        /// <summary>
        /// Gets or sets how to converge on the extremum of the function.
        /// </summary>
        public ConvergenceCriteria ExtremumConvergenceCriteria
        {
            get { return m_convergenceCriteria; }
            set { m_convergenceCriteria = value; }
        }

        /// <summary>
        /// Gets the value of the function at the current point of the exploration.
        /// </summary>
        public double CurrentValue
        {
            get { return m_current; }
        }

        /// <summary>
        /// Gets whether the value of CurrentValue is valid.
        /// </summary>
        public bool CurrentValueIsValid
        {
            get { return m_currentIsValid; }
        }

        /// <summary>
        /// Gets the value of the function at the previous point of the exploration.
        /// </summary>
        public double PreviousValue
        {
            get { return m_previous; }
        }

        /// <summary>
        /// Gets whether the value of PreviousValue is valid.
        /// </summary>
        public bool PreviousValueIsValid
        {
            get { return m_previousIsValid; }
        }

        /// <summary>
        /// Gets the value of the function at the two-times-previous point of the exploration.
        /// </summary>
        public double PreviousPreviousValue
        {
            get { return m_previousPrevious; }
        }

        /// <summary>
        /// Gets whether the value of PreviousPreviousValue is valid.
        /// </summary>
        public bool PreviousPreviousValueIsValid
        {
            get { return m_previousPreviousIsValid; }
        }

        /// <summary>
        /// Explicitly constructs an object.  Function must be set before using the object.
        /// </summary>
        public JulianDateFunctionDetails()
            : this((JulianDateSimpleFunction) null)
        {
        }

        /// <summary>
        /// Explicitly constructs an object.
        /// </summary>
        /// <param name="function">Function to explore.</param>
        public JulianDateFunctionDetails(
            JulianDateSimpleFunction function)
        {
            m_function = function;
            m_thresholds = new JulianDateFunctionThresholdCollection();
            // Defaults are zero value tolerance and Variable convergence. Function may still be
            // null here and must be set before Step, which invokes it.
            m_extremumYTolerance = 0.0;
            m_convergenceCriteria = ConvergenceCriteria.Variable;
        }

        /// <summary>
        /// Clears only the validity flags. The old values stay readable but must not be relied on
        /// until the flags are set again.
        /// </summary>
        internal void Reset()
        {
            m_currentIsValid = false;
            m_previousIsValid = false;
            m_previousPreviousIsValid = false;
        }

        /// <summary>
        /// The shift order matters. previousPrevious must take previous before previous takes
        /// current, or the oldest sample is lost. Each validity flag moves with its value, so after
        /// Reset the first call has only current valid, the second adds previous, and only the
        /// third enables the three-point extremum test.
        /// </summary>
        internal void Step(JulianDate next)
        {
            m_previousPrevious = m_previous;
            m_previousPreviousIsValid = m_previousIsValid;

            m_previous = m_current;
            m_previousIsValid = m_currentIsValid;

            m_current = m_function.Invoke(next);
            m_currentIsValid = true;

            // Listeners see the sample before any crossing or extremum finding produced from it.
            m_explorer.OnFunctionSampled(this, next, m_current);

            CheckForThresholdCrossings();
            CheckForExtremum();
            CheckForStartPointExtremum();
        }

        private void CheckForThresholdCrossings()
        {
            // A crossing needs two valid samples, so nothing is checked on the first sample after
            // Reset.
            if (!m_currentIsValid || !m_previousIsValid)
            {
                return;
            }

            // These dates come from the explorer, not from the argument to Step, so the explorer
            // must already hold the date just sampled as CurrentDate and the one before as
            // PreviousDate.
            JulianDate previousJD = m_explorer.PreviousDate;
            double previousValue = m_previous;

            JulianDate currentJD = m_explorer.CurrentDate;
            double currentValue = m_current;

            foreach (JulianDateFunctionThresholdDetails threshold in m_thresholds)
            {
                // null marks a crossing between regular samples, as opposed to one found beside a
                // refined extremum.
                CheckForThresholdCrossing(null, threshold, previousJD, previousValue, currentJD, currentValue);
            }
        }

        private void CheckForThresholdCrossing(
            JulianDateFunctionExtremumFound extremumFinding,
            JulianDateFunctionThresholdDetails threshold,
            // left edge of bracket
            JulianDate previousX,
            double previousY,
            JulianDate currentX,
            double currentY)
        {
            if (threshold.IsCrossed(previousY, currentY))
            {
                JulianDateFunctionThresholdCrossingIndicated indication = new JulianDateFunctionThresholdCrossingIndicated(
                    m_explorer, this, threshold, extremumFinding, 
                    previousX, previousY, currentX, currentY);
                // The indication is added before any precise search, so it comes before its
                // refined crossing in Findings.
                m_explorer.Findings.Add(indication);

                if (m_explorer.FindAllCrossingsPrecisely)
                {
                    indication.FindPreciseCrossing();
                }
            }
        }

        private void CheckForExtremum()
        {
            if (!m_currentIsValid || !m_previousIsValid || !m_previousPreviousIsValid)
            {
                return;
            }

            // don't check the current because there could be two points with the extremum value.
            if (m_current == m_previous &&
                m_current == m_previousPrevious)
            {
                // Three equal samples pass both tests above, so without this a flat run would
                // report an extremum on every step.
                return;
            }

            // Flags previous as an extremum when it is no greater than both neighbours or no less
            // than both. Samples 3, 1, 2 pass the first test and 1, 3, 2 the second. A flat pair
            // beside a change also passes: 3, 2, 2 meets the first test and 2, 2, 3 does too, so a
            // plateau 3, 2, 2, 3 is reported on two consecutive steps. The kind of extremum is
            // read back from the indication, not from which test passed.
            if ((m_previousPrevious >= m_previous && m_current >= m_previous) || // max
                (m_previousPrevious <= m_previous && m_current <= m_previous)) // min
            {
                JulianDateFunctionExplorer explorer = Explorer;

                JulianDateFunctionExtremumIndicated indication = new JulianDateFunctionExtremumIndicated(
                    explorer, this,
                    explorer.PreviousPreviousDate, m_previousPrevious,
                    explorer.PreviousDate, m_previous,
                    explorer.CurrentDate, m_current);
                explorer.Findings.Add(indication);

                // When this is set, every extremum is refined, and the refinement also checks all
                // thresholds.
                if (explorer.FindAllExtremaPrecisely)
                {
                    indication.FindPreciseExtremum();
                }
                else if (explorer.ExploreExtremaToFindCrossings)
                {
                    ExtremumType extremumType = indication.ExtremumType;
                    foreach (JulianDateFunctionThresholdDetails threshold in m_thresholds)
                    {
                        // For a maximum, refinement is worth doing only when the sampled peak
                        // stays below some threshold, since the true peak between samples might
                        // still cross it. A minimum mirrors this. One refinement already checks
                        // every threshold, hence the break.
                        if (((extremumType == ExtremumType.Maximum) && threshold.IsValueBelowThreshold(m_previous)) ||
                            ((extremumType == ExtremumType.Minimum) && threshold.IsValueAboveThreshold(m_previous)))
                        {
                            indication.FindPreciseExtremum();
                            break;
                        }
                    }
                }
            }
        }

        private void CheckForStartPointExtremum()
        {
            // This passes only on the second sample after Reset, when current and previous are
            // valid but previousPrevious is not yet. The first sample is then reported as an
            // endpoint extremum. Left and middle of its bracket are both that point, since nothing
            // lies before it.
            if (!m_explorer.ReportExtremaAtEndpoints || !m_currentIsValid || !m_previousIsValid || m_previousPreviousIsValid)
            {
                return;
            }

            // Equal first two samples show no direction, so the start is neither a high nor a low.
            if (m_current == m_previous)
            {
                return;
            }

            JulianDateFunctionExtremumFound findExtremumAtStartPoint = new JulianDateFunctionExtremumFound(
                new JulianDateFunctionExtremumIndicated(
                    m_explorer, this,
                    m_explorer.PreviousDate, m_previous, m_explorer.PreviousDate, m_previous, m_explorer.CurrentDate, m_current)
                    {IsEndpointExtremum = true},
                m_explorer.PreviousDate,
                m_previous);
            Explorer.Findings.Add(findExtremumAtStartPoint);
        }

        internal void CheckForStopPointExtremum()
        {
            // Unlike the start check, this ignores previousPrevious, so it reports the last sample
            // whenever at least two valid samples exist and they differ. The bracket repeats the
            // last point as middle and right.
            if (!m_explorer.ReportExtremaAtEndpoints || !m_currentIsValid || !m_previousIsValid)
            {
                return;
            }

            if (m_current == m_previous)
            {
                return;
            }

            JulianDateFunctionExtremumFound findExtremumAtStopPoint = new JulianDateFunctionExtremumFound(
                new JulianDateFunctionExtremumIndicated(
                    m_explorer, this,
                    m_explorer.PreviousDate, m_previous, m_explorer.CurrentDate, m_current, m_explorer.CurrentDate, m_current)
                    {IsEndpointExtremum = true},
                m_explorer.CurrentDate,
                m_current);
            Explorer.Findings.Add(findExtremumAtStopPoint);
        }

        internal JulianDateFunctionThresholdCrossingFound FindPreciseCrossing(
            JulianDateFunctionThresholdCrossingIndicated indication,
            JulianDate leftX, double leftY, JulianDate rightX, double rightY)
        {
            double threshold = indication.Threshold.Value;

            // The unknown is seconds after leftX, and the function is shifted down by the
            // threshold so the crossing is its root. The SolutionType cast converts by numeric
            // value, so both enums must keep matching values.
            Advanced.BrentFindRoot finder = new BrentFindRoot(
                delegate(double x)
                    {
                        Duration timeStep = Duration.FromSeconds(x);
                        return m_function.Invoke(leftX + timeStep) - threshold;
                    }, indication.Explorer.CrossingDateTolerance.TotalSeconds, indication.Threshold.ValueTolerance,
                (BrentSolutionType) indication.Threshold.SolutionType, indication.Threshold.ConvergenceCriteria);

            // Example: a 120 s bracket with leftY 5, rightY 9 and threshold 7 starts the search on
            // [0, 120] with values -2 and +2.
            finder.SetInitialBracketingPoints(0, leftY-threshold, (rightX - leftX).TotalSeconds, rightY-threshold);
            // Caps the search at 100 iterations.
            finder.FindRoot(100);

            // finder.Value is the shifted function, so the threshold is added back to report the
            // actual function value at the crossing.
            JulianDateFunctionThresholdCrossingFound finding = new JulianDateFunctionThresholdCrossingFound(
                indication,
                leftX + Duration.FromSeconds(finder.Root),
                finder.Value + threshold);
            Explorer.Findings.Add(finding);
            return finding;
        }

        internal JulianDateFunctionExtremumFound FindPreciseExtremum(
            JulianDateFunctionExtremumIndicated indication, 
            JulianDate leftX, double leftY, 
            JulianDate middleX, double middleY, 
            JulianDate rightX, double rightY)
        {
            // The unknown is seconds from middleX, so the middle sample sits at zero. Example:
            // samples 60 s apart give the bracket -60, 0, +60.
            Advanced.BrentFindExtremum finder = new BrentFindExtremum(
                delegate(double x) {
                                       return m_function.Invoke(middleX + Duration.FromSeconds(x));
                                   }, indication.Explorer.ExtremumDateTolerance.TotalSeconds, ExtremumValueTolerance, m_convergenceCriteria);

            finder.SetInitialBracketingPoints(
                (leftX - middleX).TotalSeconds, leftY, 
                0, middleY, 
                (rightX - middleX).TotalSeconds, rightY);
            finder.FindExtremum(100);

            JulianDateFunctionExtremumFound finding = new JulianDateFunctionExtremumFound(
                indication, middleX + Duration.FromSeconds(finder.Extremum), finder.Value);
            Explorer.Findings.Add(finding);

            // check for crossing if we are crossing a threshold
            ExtremumType extremumType = indication.ExtremumType;
            // Thresholds beyond the sampled extremum value (above it for a maximum, below it for a
            // minimum) cannot appear in the sample-to-sample crossing check, because no sample
            // reaches them. The refined peak or trough may still reach them. Thresholds at or
            // inside the sampled value are not checked again here.
            foreach (JulianDateFunctionThresholdDetails threshold in m_thresholds)
            {
                if (((extremumType == ExtremumType.Maximum) && threshold.Value > middleY) ||
                    ((extremumType == ExtremumType.Minimum) && threshold.Value < middleY))
                {
                    // The bracket is split at the refined extremum, so a rise through the
                    // threshold and the fall back are found separately. Each crossing is linked to
                    // this extremum finding.
                    CheckForThresholdCrossing(finding, threshold, leftX, leftY, finding.ExtremumDate, finding.ExtremumValue);
                    CheckForThresholdCrossing(finding, threshold, finding.ExtremumDate, finding.ExtremumValue, rightX, rightY);
                }
            }

            return finding;
        }

    }

    /// <summary>
    /// Objects of this class are used as the event args of thresholdCrossingFoundEventHandler.
    /// </summary>
    public class DoubleThresholdCrossingFoundEventArgs : EventArgs
    {
        #region Private Data Members

        DoubleFunctionThresholdCrossingFound m_finding;
        #endregion

        /// <summary>
        /// Gets the result of the findings of intersection of a function with a threshold value.
        /// </summary>
        public DoubleFunctionThresholdCrossingFound Finding
        {
            get { return m_finding; }
        }

        /// <summary>
        /// Explicitly constructs an object.
        /// </summary>
        /// <param name="finding">The result of crossing a threshold value.</param>
        public DoubleThresholdCrossingFoundEventArgs(DoubleFunctionThresholdCrossingFound finding)
        {
            m_finding = finding;
        }
    }

    /// <summary>
    /// Explores a function to find extrema for a given variable.  This object will track the details of
    /// the function segments bounding extrema.
    /// </summary>
    public class DoubleFunctionDetails
    {
        private DoubleFunctionExplorer m_explorer;
        private DoubleSimpleFunction m_function;
        private DoubleFunctionThresholdCollection m_thresholds;
        private double m_extremumYTolerance;
        private ConvergenceCriteria m_convergenceCriteria;
        private double m_current, m_previous, m_previousPrevious;
        private bool m_currentIsValid, m_previousIsValid, m_previousPreviousIsValid;

        /// <summary>
        /// Gets the explorer object that this function was added to.
        /// </summary>
        public DoubleFunctionExplorer Explorer
        {
            get { return m_explorer; }
            internal set { m_explorer = value; }
        }
        
        /// <summary>
        /// Gets or sets the function this object explores.
        /// </summary>
        public DoubleSimpleFunction Function
        {
            get { return m_function; }
            set { m_function = value; }
        }

        /// <summary>
        /// Gets a collection of thresholds setup for exploration.  Thresholds can be added, removed, or
        /// changed in the collection.
        /// </summary>
        public DoubleFunctionThresholdCollection Thresholds
        {
            get { return m_thresholds; }
        }

        /// <summary>
        /// Gets or sets the tolerance that is used when finding extrema in value.
        /// </summary>
        public double ExtremumValueTolerance
        {
            get { return m_extremumYTolerance; }
            set { m_extremumYTolerance = value; }
        }

        /// <summary>
        /// Gets or sets how to converge on the extremum of the function.
        /// </summary>
        public ConvergenceCriteria ExtremumConvergenceCriteria
        {
            get { return m_convergenceCriteria; }
            set { m_convergenceCriteria = value; }
        }

        /// <summary>
        /// Gets the value of the function at the current point of the exploration.
        /// </summary>
        public double CurrentValue
        {
            get { return m_current; }
        }

        /// <summary>
        /// Gets whether the value of CurrentValue is valid.
        /// </summary>
        public bool CurrentValueIsValid
        {
            get { return m_currentIsValid; }
        }

        /// <summary>
        /// Gets the value of the function at the previous point of the exploration.
        /// </summary>
        public double PreviousValue
        {
            get { return m_previous; }
        }

        /// <summary>
        /// Gets whether the value of PreviousValue is valid.
        /// </summary>
        public bool PreviousValueIsValid
        {
            get { return m_previousIsValid; }
        }

        /// <summary>
        /// Gets the value of the function at the two-times-previous point of the exploration.
        /// </summary>
        public double PreviousPreviousValue
        {
            get { return m_previousPrevious; }
        }

        /// <summary>
        /// Gets whether the value of PreviousPreviousValue is valid.
        /// </summary>
        public bool PreviousPreviousValueIsValid
        {
            get { return m_previousPreviousIsValid; }
        }

        /// <summary>
        /// Explicitly constructs an object.  Function must be set before using the object.
        /// </summary>
        public DoubleFunctionDetails()
            : this((DoubleSimpleFunction) null)
        {
        }

        /// <summary>
        /// Explicitly constructs an object.
        /// </summary>
        /// <param name="function">Function to explore.</param>
        public DoubleFunctionDetails(
            DoubleSimpleFunction function)
        {
            m_function = function;
            m_thresholds = new DoubleFunctionThresholdCollection();
            m_extremumYTolerance = 0.0;
            m_convergenceCriteria = ConvergenceCriteria.Variable;
        }

        internal void Reset()
        {
            m_currentIsValid = false;
            m_previousIsValid = false;
            m_previousPreviousIsValid = false;
        }

        /// <summary>
        /// As in JulianDateFunctionDetails, each value and its flag move one slot back, so extremum
        /// tests start on the third sample after Reset.
        /// </summary>
        internal void Step(double next)
        {
            m_previousPrevious = m_previous;
            m_previousPreviousIsValid = m_previousIsValid;

            m_previous = m_current;
            m_previousIsValid = m_currentIsValid;

            m_current = m_function.Invoke(next);
            m_currentIsValid = true;

            m_explorer.OnFunctionSampled(this, next, m_current);

            CheckForThresholdCrossings();
            CheckForExtremum();
            CheckForStartPointExtremum();
        }

        private void CheckForThresholdCrossings()
        {
            if (!m_currentIsValid || !m_previousIsValid)
            {
                return;
            }

            // These variables come from the explorer, which must already hold the value just
            // sampled as CurrentVariable.
            double previousX = m_explorer.PreviousVariable;
            double previousY = m_previous;

            double currentX = m_explorer.CurrentVariable;
            double currentY = m_current;

            foreach (DoubleFunctionThresholdDetails threshold in m_thresholds)
            {
                CheckForThresholdCrossing(null, threshold,
                                          previousX, previousY,
                                          currentX, currentY);
            }
        }

        private void CheckForThresholdCrossing(
            DoubleFunctionExtremumFound extremumFinding,
            DoubleFunctionThresholdDetails threshold,
            // left edge of bracket
            double previousX,
            double previousY,
            double currentX,
            double currentY)
        {
            if (threshold.IsCrossed(previousY, currentY))
            {
                DoubleFunctionThresholdCrossingIndicated indication = new DoubleFunctionThresholdCrossingIndicated(
                    m_explorer, this, threshold, extremumFinding,
                    previousX, previousY, currentX, currentY);
                m_explorer.Findings.Add(indication);

                if (m_explorer.FindAllCrossingsPrecisely)
                {
                    indication.FindPreciseCrossing();
                }
            }
        }

        private void CheckForExtremum()
        {
            if (!m_currentIsValid || !m_previousIsValid || !m_previousPreviousIsValid)
            {
                return;
            }

            // don't check the current because there could be two points with the extremum value.
            if (m_current == m_previous &&
                m_current == m_previousPrevious)
            {
                // Three equal samples pass both tests below, so a flat run would otherwise report
                // an extremum on every step.
                return;
            }

            // Flags previous when it is no greater or no less than both neighbours. Samples 3, 1,
            // 2 or 1, 3, 2 flag the middle, and a flat pair beside a change flags it too.
            if ((m_previousPrevious >= m_previous && m_current >= m_previous) || // max
                (m_previousPrevious <= m_previous && m_current <= m_previous)) // min
            {
                DoubleFunctionExplorer explorer = Explorer;

                DoubleFunctionExtremumIndicated indication = new DoubleFunctionExtremumIndicated(
                    explorer, this,
                    explorer.PreviousPreviousVariable, m_previousPrevious,
                    explorer.PreviousVariable, m_previous,
                    explorer.CurrentVariable, m_current
                    );
                explorer.Findings.Add(indication);

                if (explorer.FindAllExtremaPrecisely)
                {
                    indication.FindPreciseExtremum();
                }
                else if (explorer.ExploreExtremaToFindCrossings)
                {
                    ExtremumType extremumType = indication.ExtremumType;
                    foreach (DoubleFunctionThresholdDetails threshold in m_thresholds)
                    {
                        // Refines only when a threshold lies beyond the sampled extremum. One
                        // refinement checks every threshold, hence the break.
                        if (((extremumType == ExtremumType.Maximum) && threshold.IsValueBelowThreshold(m_previous)) ||
                            ((extremumType == ExtremumType.Minimum) && threshold.IsValueAboveThreshold(m_previous)))
                        {
                            indication.FindPreciseExtremum();
                            break;
                        }
                    }
                }
            }
        }

        private void CheckForStartPointExtremum()
        {
            // True only on the second sample after Reset. The first sample is then reported as the
            // start endpoint.
            if (!m_explorer.ReportExtremaAtEndpoints || !m_currentIsValid || !m_previousIsValid || m_previousPreviousIsValid)
            {
                return;
            }

            if (m_current == m_previous)
            {
                return;
            }

            DoubleFunctionExtremumFound findExtremumAtStartPoint = new DoubleFunctionExtremumFound(
                new DoubleFunctionExtremumIndicated(m_explorer, this,
                    m_explorer.PreviousVariable, m_previous, m_explorer.PreviousVariable, m_previous, m_explorer.CurrentVariable, m_current)
                    {IsEndpointExtremum = true},
                m_explorer.PreviousVariable, m_previous);
            Explorer.Findings.Add(findExtremumAtStartPoint);
        }

        internal void CheckForStopPointExtremum()
        {
            // Reports the last sample as an endpoint whenever two valid samples exist and they
            // differ.
            if (!m_explorer.ReportExtremaAtEndpoints || !m_currentIsValid || !m_previousIsValid)
            {
                return;
            }

            if (m_current == m_previous)
            {
                return;
            }

            DoubleFunctionExtremumFound findExtremumAtStopPoint = new DoubleFunctionExtremumFound(
                new DoubleFunctionExtremumIndicated(
                    m_explorer, this,
                    m_explorer.PreviousVariable, m_previous, m_explorer.CurrentVariable, m_current, m_explorer.CurrentVariable, m_current)
                    {IsEndpointExtremum = true},
                m_explorer.CurrentVariable, m_current);
            Explorer.Findings.Add(findExtremumAtStopPoint);
        }

        internal DoubleFunctionThresholdCrossingFound FindPreciseCrossing(
            DoubleFunctionThresholdCrossingIndicated indication,
            double leftX, double leftY, double rightX, double rightY)
        {
            double threshold = indication.Threshold.Value;

            // The unknown is the distance from leftX, and the threshold is subtracted so the
            // crossing is a root. Example: leftX 2, rightX 5, leftY 5, rightY 9 and threshold 7
            // give the bracket [0, 3] with values -2 and +2.
            Advanced.BrentFindRoot finder = new BrentFindRoot(
                delegate(double x)
                    {
                        return m_function.Invoke(leftX + x) - threshold;
                    }, indication.Explorer.CrossingVariableTolerance, indication.Threshold.ValueTolerance,
                (BrentSolutionType) indication.Threshold.SolutionType, indication.Threshold.ConvergenceCriteria);
            finder.SetInitialBracketingPoints(0, leftY - threshold, rightX - leftX, rightY - threshold);
            finder.FindRoot(100);

            // Adds leftX and the threshold back to report the crossing in the caller's units.
            DoubleFunctionThresholdCrossingFound finding = new DoubleFunctionThresholdCrossingFound(
                indication,
                leftX + finder.Root,
                finder.Value + threshold);
            Explorer.Findings.Add(finding);
            return finding;
        }

        internal DoubleFunctionExtremumFound FindPreciseExtremum(
            DoubleFunctionExtremumIndicated indication,
            double leftX, double leftY,
            double middleX, double middleY,
            double rightX, double rightY)
        {
            // The unknown is the offset from middleX. Samples at 1, 1.5 and 2 give the bracket
            // -0.5, 0, 0.5.
            Advanced.BrentFindExtremum finder = new BrentFindExtremum(
                delegate(double x)
                    {
                        return m_function.Invoke(middleX + x);
                    }, indication.Explorer.ExtremumVariableTolerance, ExtremumValueTolerance, m_convergenceCriteria);

            finder.SetInitialBracketingPoints(
                leftX - middleX, leftY,
                0, middleY,
                rightX - middleX, rightY);
            finder.FindExtremum(100);

            DoubleFunctionExtremumFound finding = new DoubleFunctionExtremumFound(
                indication, middleX + finder.Extremum, finder.Value);
            Explorer.Findings.Add(finding);

            // check for crossing if we are crossing a threshold
            ExtremumType extremumType = indication.ExtremumType;
            // Only thresholds beyond the sampled extremum can be crossed by the refined one, so
            // each side of the refined point is checked separately.
            foreach (DoubleFunctionThresholdDetails threshold in m_thresholds)
            {
                if (((extremumType == ExtremumType.Maximum) && threshold.Value > middleY) ||
                    ((extremumType == ExtremumType.Minimum) && threshold.Value < middleY))
                {
                    CheckForThresholdCrossing(finding, threshold, leftX, leftY, finding.ExtremumVariable, finding.ExtremumValue);
                    CheckForThresholdCrossing(finding, threshold, finding.ExtremumVariable, finding.ExtremumValue, rightX, rightY);
                }
            }

            return finding;
        }
    }

    /// <summary>
    /// Objects of this class are used as the event args of extremumFoundEventHandler.
    /// </summary>
    public class DoubleExtremumFoundEventArgs : EventArgs
    {
        #region Private Data Members

        DoubleFunctionExtremumFound m_finding;

        #endregion

        /// <summary>
        /// Access the finding that was encountered.
        /// </summary>
        public DoubleFunctionExtremumFound Finding
        {
            get { return m_finding; }
        }

        /// <summary>
        /// Explicitly construct an instance of this class
        /// </summary>
        /// <param name="finding">Result of a found extremum.</param>
        public DoubleExtremumFoundEventArgs(DoubleFunctionExtremumFound finding)
        {
            m_finding = finding;
        }
    }
}
