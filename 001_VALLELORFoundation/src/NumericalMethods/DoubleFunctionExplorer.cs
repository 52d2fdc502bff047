using System;
using System.Collections.Generic;
using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Finds critical points in an indeterminate number of functions of double-precision values.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Incremental Method</b>
    /// </para>
    /// <para>
    /// A "function" is a <see cref="DoubleFunctionCollection"/> of one or more delegates that 
    /// map an external independent <see cref="double"/> variable into a result that is also 
    /// a <see cref="double"/>. The function is sampled at discrete steps of the independent
    /// variable. These step values are not known a priori, as they can be inserted interactively
    /// when sampling interesting events occur or according to a 
    /// <see cref="DoubleSampleSuggestionCallback">DoubleSampleSuggestionCallback</see> delegate that
    /// determines the next step based on the current step. The climax of a function are its
    /// local <see cref="ExtremumType">extrema</see>, defined
    /// as local maxima and local minima, and it's 
    /// <see cref="DoubleThresholdCrossingFinder">threshold crossings</see> where the function's value 
    /// rises above or falls below a specified threshold. Threshold crossings which coincide with local
    /// minima or maxima are called <see cref="DoubleOscillatoryCrossingFinder">oscillatory crossings</see>,
    /// since a function which crosses its threshold there would have a minimum of its absolute value
    /// exactly equal to the threshold. Combinations of extrema and crossings may also be of interest,
    /// for example the second (crossing) step occurring between consecutive first and third (extrema) 
    /// steps in the data set {(-1,1),(0,-1),(1,1),(2,0),(3,1)}, such as could result from dividing the
    /// trigonometric cosine function by 2 and recentering it at (1,-0.5).
    /// </para>
    /// <para>
    /// No assumptions about a function's smoothness are made when locating the critical points,
    /// so an internal process-of-elimination heuristic is used to guide the step values.
    /// An initial sample, the <paramref name="start"/> variable, is examined for
    /// zero slopes, and the <see cref="SampleSuggestionCallback"/> delegate is called to
    /// suggest the exploration's next sample, or step. When the new, higher sample is examined, the
    /// following actions occur:
    /// </para>
    /// <list type="bullet">
    /// <item>
    /// <description>The higher (recent) sample's slope is compared to the lower (older) sample
    /// slope. If the older slope is zero and the recent is either positive or negative, then the
    /// exploration just passed the older sample's value and indicates an extremum has occurred.
    /// See <see cref="DoubleExtremumFinder"/> for more details.</description>
    /// </item>
    /// <item>
    /// <description>A second slope is estimated between the sample just before the 
    /// lower (older) slope sample and the higher sample. This slope measures the behavior
    /// "between steps" found on sample steps. The sign of this estimated slope determines
    /// whether a threshold was crossed in either direction. The exact crossing value can
    /// be estimated using a third slope between the lower sample and the between-steps sample.
    /// See <see cref="DoubleThresholdCrossingFinder"/> for more details.</description>
    /// </item>
    /// </list>
    /// <para>
    /// The exploration continues as long as the internal process-of-elimination algorithm
    /// indicates that there <i>might</i> be an as-yet-undiscovered extremum or 
    /// threshold crossing not between steps, and an as-yet-undiscovered zero slope in 
    /// the functions it is exploring. Although this is a limited guarantee, it is
    /// nevertheless useful in finding features of interest. The algorithm consults
    /// the public <see cref="ExploreExtremaToFindCrossings"/> property to determine whether
    /// to explore extrema between steps for additional crossings not detected between
    /// steps, a costly and rarely specified stipulation. The provided constant suggestion
    /// algorithms of <see cref="O:DoubleSampleSuggestionAlgorithm.ConstantStepCount(double,double,int)">ConstantStepCount</see> and
    /// <see cref="O:DoubleSampleSuggestionAlgorithm.ConstantStepSize(double,double,double)">ConstantStepSize</see> methods
    /// require extrema information to be discovered between
    /// steps since they are not predictive of crossing frequency; the provided 
    /// <see cref="DoubleSampleSuggestionAlgorithm.AdaptiveFiftyFifty(double,double,double,double,double,double)">AdaptiveFiftyFifty</see>
    /// method is predictive of crossing frequency (the reciprocal of its wavelength) when the function
    /// behaves nicely (cosine-like), and therefore does not require extrema information to be discovered
    /// between its initial steps.
    /// </para>
    /// <para>
    /// After a function has completed exploring, its <see cref="ExtremumVariableTolerance">Extremum Variable Tolerance</see> and
    /// <see cref="CrossingVariableTolerance">Crossing Variable Tolerance</see> properties indicate the level of exactness to which extrema and crossings
    /// are <i>found</i>.
    /// </para>
    /// <para>
    /// <b>Catastrophes and Indiscernible Events</b>
    /// </para>
    /// <para>
    /// In theory, only forward, point-wise linear motion occurs on uniformly continuous functions. The function
    /// values move continuously through zero slope on local extrema with no repetition, and monotonically
    /// gravitate towards the threshold of crossings. Uniform continuity is an ideal stipulation for
    /// mathematical smoothness, and its satisfaction requires intensive computations that 
    /// are time- and costly to perform, especially in a general case where the function's
    /// delegates can be arbitrary. Therefore, no attempt to discern unmodeled catastrophes or indistinct events is made
    /// when searching for critical points of functions, and only forward, point-wise-linear motion modeling
    /// is supported. "Catastrophes" are discontinuities in a function's mathematical model of linear-forward-motion. For example,
    /// if a function is uniformly continuous (and therefore mathematically smooth),
    /// near its extrema and crossings it will always exhibit a "through-n-back"
    /// behavior in its sampled values. A function with these local behaviors may be reasonable for the
    /// functions that it simulates, for example the trigonometric cosine function. An example of a likely result of a function
    /// simulated by point-wise-linear-forward motion is illustrated by the series of
    /// steps {(0,0),(1,1),(2,4),(3,8),(4,4),(5,2),(6,1),(7,0),(8,1)}. This series appears to be a
    /// minimum occurring at some catastrophe between 3 and 4, with increasing and decreasing maxima on
    /// either side of it (parabolas opening right or left respectively). Another example is the
    /// series {(0,0),(1,1),(2,4),(3,8),(4,2),(5,2),(6,4),(7,0),(8,-1)}, which appears to be a
    /// maximum occurring at some catastrophe between 3 and 5, with too slow of an increasing maximum on
    /// the left (a parabola opening right with a smaller "latus rectum" than the other side) and a too
    /// fast (or bouncing) decreasing maximum on the right (a parabola opening left halfway between the
    /// latus rectum and directrix). In either case, the choice to use these models is indicated for the
    /// given exploration, at the exploration step, since no conclusions on indiscernible behavior are
    /// made regardless of the mathematical soundness of the model.
    /// </para>
    /// </remarks>
    public class DoubleFunctionExplorer
    {
        /// <summary>
        /// Initializes a new exploration object.
        /// </summary>
        public DoubleFunctionExplorer()
        {
            // The collection is created once with this explorer and never replaced, so Functions
            // always returns the same instance.
            m_functions = new DoubleFunctionCollection(this);
        }

        #region Events

        /// <summary>
        /// Occurs when a threshold crossing is indicated on any of the explored functions.
        /// </summary>
        public event EventHandler<DoubleThresholdCrossingIndicatedEventArgs> ThresholdCrossingIndicated;

        /// <summary>
        /// Occurs when a local extremum is indicated on any of the explored functions.
        /// </summary>
        public event EventHandler<DoubleExtremumIndicatedEventArgs> LocalExtremumIndicated;

        /// <summary>
        /// Occurs when the precise details of a threshold crossing, including time, are computed.
        /// </summary>
        public event EventHandler<DoubleThresholdCrossingFoundEventArgs> ThresholdCrossingFound;

        /// <summary>
        /// Occurs when the precise details of a local extremum, including time, are computed.
        /// </summary>
        public event EventHandler<DoubleExtremumFoundEventArgs> LocalExtremumFound;

        /// <summary>
        /// Occurs when a function is sampled during an exploration.
        /// </summary>
        public event EventHandler<DoubleFunctionSampledEventArgs> FunctionSampled;

        /// <summary>
        /// Each raiser copies the event to a local before the null check, so a handler removed
        /// between the check and the call cannot leave a null delegate to invoke.
        /// </summary>
        internal void OnThresholdCrossingIndicated(DoubleFunctionThresholdCrossingIndicated finding)
        {
            EventHandler<DoubleThresholdCrossingIndicatedEventArgs> handlers = ThresholdCrossingIndicated;
            if (handlers != null)
                handlers(this, new DoubleThresholdCrossingIndicatedEventArgs(finding));
        }

        internal void OnThresholdCrossingFound(DoubleFunctionThresholdCrossingFound finding)
        {
            // Same local-copy pattern as the raiser above.
            EventHandler<DoubleThresholdCrossingFoundEventArgs> handlers = ThresholdCrossingFound;
            if (handlers != null)
                handlers(this, new DoubleThresholdCrossingFoundEventArgs(finding));
        }

        internal void OnLocalExtremumIndicated(DoubleFunctionExtremumIndicated finding)
        {
            // Same local-copy pattern as the raisers above.
            EventHandler<DoubleExtremumIndicatedEventArgs> handlers = LocalExtremumIndicated;
            if (handlers != null)
                handlers(this, new DoubleExtremumIndicatedEventArgs(finding));
        }

        internal void OnLocalExtremumFound(DoubleFunctionExtremumFound finding)
        {
            // Same local-copy pattern as the raisers above.
            EventHandler<DoubleExtremumFoundEventArgs> handlers = LocalExtremumFound;
            if (handlers != null)
                handlers(this, new DoubleExtremumFoundEventArgs(finding));
        }

        internal void OnFunctionSampled(DoubleFunctionDetails function, double x, double y)
        {
            // Same local-copy pattern as the raisers above.
            EventHandler<DoubleFunctionSampledEventArgs> handlers = FunctionSampled;
            if (handlers != null)
                handlers(this, new DoubleFunctionSampledEventArgs(function, x, y));
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the <see cref="DoubleFunctionCollection"/> of functions that 
        /// are sampled during the exploration.
        /// </summary>
        public DoubleFunctionCollection Functions
        {
            get { return m_functions; }
        }

        /// <summary>
        /// Gets or sets the delegate used to suggest the next sample to take.
        /// </summary>
        /// <remarks>
        /// The delegate is called with the start and stop from the exploration, as well as the current
        /// sample. The delegate must return a valid next sample that doesn't exceed start or stop, and
        /// is far enough away from the current sample to be distinguishable at floating-point precision.
        /// </remarks>
        public DoubleSampleSuggestionCallback SampleSuggestionCallback
        {
            get { return m_sampleSuggestionCallback; }
            set { m_sampleSuggestionCallback = value; }
        }

        /// <summary>
        /// Gets or sets whether to report crossings more precisely in terms of an algorithm
        /// to pin down all crossings to a significantly more refined tolerance than the
        /// ExtremumVariableTolerance.
        /// </summary>
        public bool FindAllCrossingsPrecisely
        {
            get { return m_findAllCrossings; }
            set { m_findAllCrossings = value; }
        }

        /// <summary>
        /// Gets or sets whether to report extrema more precisely in terms of an algorithm
        /// to pin down all extrema to a significantly more refined tolerance than the
        /// ExtremumVariableTolerance.
        /// </summary>
        public bool FindAllExtremaPrecisely
        {
            get { return m_findAllExtrema; }
            set { m_findAllExtrema = value; }
        }

        /// <summary>
        /// Gets or sets whether to explore extrema between steps for additional crossings
        /// not detected between steps. ExtremumVariableTolerance is the precision to which
        /// this exploration occurs.
        /// </summary>
        public bool ExploreExtremaToFindCrossings
        {
            get { return m_exploreExtremaToFindCrossings; }
            set { m_exploreExtremaToFindCrossings = value; }
        }

        /// <summary>
        /// Gets or sets whether to report extrema detected on either end of the exploration.
        /// </summary>
        public bool ReportExtremaAtEndpoints
        {
            get { return m_reportExtremaAtEndpoints; }
            set { m_reportExtremaAtEndpoints = value; }
        }

        /// <summary>
        /// Gets or sets the variable tolerance required to consider the
        /// variables in two adjacent trios as zero, thereby concluding an 
        /// extremum is present somewhere between them.
        /// </summary>
        public double ExtremumVariableTolerance
        {
            get { return m_extremumVariableTolerance; }
            set { m_extremumVariableTolerance = value; }
        }

        /// <summary>
        /// Gets or sets the <b>Variable</b> tolerance required to consider potential minima
        /// and maxima within a threshold crossing search as acceptable for
        /// pinching down a crossing to an exact variable.
        /// </summary>
        public double CrossingVariableTolerance
        {
            get { return m_crossingVariableTolerance; }
            set { m_crossingVariableTolerance = value; }
        }
        #endregion

        #region Operations
        /// <summary>
        /// Explores the provided interval of time, sampling at a 
        /// <see cref="SampleSuggestionCallback">suggested rate</see>.
        /// </summary>
        /// <param name="start">The variable at which to start exploring, inclusively.</param>
        /// <param name="stop">The variable at which to stop exploring, inclusively.</param>
        /// <exception cref="PropertyInvalidException">Thrown if no functions have been added to the exploration.</exception>
        /// <exception cref="PropertyInvalidException">Thrown if SampleSuggestionCallback is null.</exception>
        /// <exception cref="ArgumentException">Thrown if the stop variable is before the start variable.</exception>
        /// <exception cref="InvalidOperationException">Thrown if the SampleSuggestionCallback returns an invalid sample suggestion.</exception>
        public void Explore(double start, double stop)
        {
            Explore(start, stop, null);
        }

        /// <summary>
        /// Explores the provided interval of time, sampling at a 
        /// <see cref="SampleSuggestionCallback">suggested rate</see>.
        /// </summary>
        /// <param name="start">The variable at which to start exploring, inclusively.</param>
        /// <param name="stop">The variable at which to stop exploring, inclusively.</param>
        /// <param name="tracker">Tracks the progress and provides a mechanism for cancellation.</param>
        /// <exception cref="PropertyInvalidException">Thrown if no functions have been added to the exploration.</exception>
        /// <exception cref="PropertyInvalidException">Thrown if SampleSuggestionCallback is null.</exception>
        /// <exception cref="ArgumentException">Thrown if the stop variable is before the start variable.</exception>
        /// <exception cref="InvalidOperationException">Thrown if the SampleSuggestionCallback returns an invalid sample suggestion.</exception>
        public void Explore(double start, double stop, ITrackCalculationProgress tracker)
        {
            // All three checks run before Reset, so a rejected call leaves the previous
            // exploration's step state untouched.
            if (Functions.Count == 0)
                throw new PropertyInvalidException("Functions", CoreLocalization.MustExplorerAtLeastOneFunction);

            if (SampleSuggestionCallback == null)
                throw new PropertyInvalidException("SampleSuggestionCallback", PropertyInvalidException.PropertyCannotBeNull);

            // Equal start and stop are rejected as well, because totalLength below would be zero
            // and the progress percentage divides by it.
            if (stop <= start)
                throw new ArgumentException(CoreLocalization.StopMustBeAfterStart, "stop");

            // Clears the step history of this explorer and of every function, so the first sample
            // of this run is never compared with samples from an earlier run.
            Reset();

            double totalLength = stop - start;
            // The report time starts at now, so the first step always produces a progress report
            // when a tracker is given.
            DateTime reportTime = DateTime.UtcNow;
            bool userCanceled = false;

            double nextValue;
            // The loop only runs while value < stop. A suggestion at or past stop ends it, and
            // stop itself is then sampled once after the loop, so the last sample is always
            // exactly stop.
            for (double value = start; value < stop; value = nextValue)
            {
                Step(value);

                if (tracker != null)
                {
                    // Cancellation is checked after each step and before the next suggestion is
                    // requested, so a canceled run never calls the callback again.
                    userCanceled = tracker.CancellationPending;
                    if (userCanceled)
                        break;

                    // Reports are throttled to at most one every 100 ms; steps taken in between
                    // report nothing.
                    if (DateTime.UtcNow >= reportTime)
                    {
                        double lengthComplete = value - start;
                        // Percentage of the interval covered so far, truncated: start 10, stop 20,
                        // value 15 gives (5 * 100) / 10 = 50.
                        int progress = (int)((lengthComplete * 100) / totalLength);
                        tracker.ReportProgress(progress, new DoubleFunctionExplorerProgress(this, start, stop, lengthComplete, progress));
                        reportTime = DateTime.UtcNow.AddMilliseconds(100.0);
                    }
                }

                nextValue = SampleSuggestionCallback(start, stop, value);
                // Only a suggestion identical to the current value is rejected. Without this check
                // the loop would step the same value forever.
                if (nextValue == value)
                    throw new InvalidOperationException(CoreLocalization.SamplingStepTooSmall);
            }

            // Cancellation is checked again because it can be requested after the last check
            // inside the loop. A canceled run skips the stop sample, the endpoint check and the
            // 100% report.
            if (!userCanceled && (tracker == null || tracker.CancellationPending == false))
            {
                Step(stop);

                // The findings of Step(stop) were already raised inside Step, so the list is
                // cleared to raise only what the endpoint check adds.
                m_currentStepFindings.Clear();
                foreach (DoubleFunctionDetails function in Functions)
                { function.CheckForStopPointExtremum(); }
                // Findings are raised only after every function has been checked, in function
                // order.
                foreach (DoubleFunctionFinding finding in m_currentStepFindings)
                { finding.Raise(); }

                if (tracker != null)
                {
                    // The final report always says 100, whatever the last throttled report said.
                    tracker.ReportProgress(100, new DoubleFunctionExplorerProgress(this, start, stop, (stop - start), 100));
                }
            }
        }

        /// <summary>
        /// Takes one step in the data sampling, with the data being sampled in all the
        /// functions owned internally.
        /// </summary>
        /// <param name="next">The independent variable value of the next sample.</param>
        public void Step(double next)
        {
            // Unlike StepInteractively, this raises each finding's event immediately, in the order
            // returned.
            IEnumerable<DoubleFunctionFinding> findings = StepInteractively(next);
            foreach (DoubleFunctionFinding finding in findings)
            { finding.Raise(); }
        }

        /// <summary>
        /// Takes one step in the data sampling, with the data being sampled in all the
        /// functions owned internally, while deferring the raising of the events to
        /// the caller.
        /// </summary>
        /// <param name="next">The independent variable value of the next sample.</param>
        /// <returns>A list of all the findings discovered during the step, in the order of
        /// the functions in the explorer.</returns>
        public IEnumerable<DoubleFunctionFinding> StepInteractively(double next)
        {
            //make the new sample the current step
            //advance the old current step to the previous step
            //advance the old previous step to the previous previous step
            m_previousPreviousVariable = m_previousVariable;
            // Validity flags shift together with their values. After Reset, the first step leaves
            // both older slots invalid and the second leaves only the oldest invalid; all three
            // are valid from the third step on. The oldest slot is assigned first so it is not
            // overwritten before it is copied.
            m_previousPreviousIsValid = m_previousIsValid;
            m_previousVariable = m_currentVariable;
            m_previousIsValid = m_currentIsValid;
            m_currentVariable = next;
            m_currentIsValid = true;

            // Cleared before the functions step, so the returned findings belong to this step
            // only.
            m_currentStepFindings.Clear();

            //tell all the functions to automatically operate on
            //the next steps in line
            foreach (DoubleFunctionDetails function in Functions)
            { function.Step(next); }

            // This returns the explorer's own list, not a copy. The next step clears it, so
            // callers must consume the findings before stepping again.
            return Findings;
        }

        /// <summary>
        /// Marks this exploration object, and all its functions, as ready to restart
        /// exploring without any previous knowledge of their functions.  Note that the options
        /// and reporting delegates are maintained.
        /// </summary>
        public void Reset()
        {
            // Only the validity flags are cleared; the stale variable values stay but are not
            // meant to be read while their flag is false. Options, callback and event handlers are
            // not touched.
            m_currentIsValid = false;
            m_previousIsValid = false;
            m_previousPreviousIsValid = false;

            foreach (DoubleFunctionDetails function in Functions)
            { function.Reset(); }
        }
        #endregion

        #region Step Properties
        /// <summary>
        /// Gets the independent variable value of the current step.
        /// </summary>
        public double CurrentVariable
        {
            get { return m_currentVariable; }
        }

        /// <summary>
        /// Gets whether the current step holds a valid value.
        /// </summary>
        public bool CurrentVariableIsValid
        {
            get { return m_currentIsValid; }
        }

        /// <summary>
        /// Gets the independent variable value of the previous step.
        /// </summary>
        public double PreviousVariable
        {
            get { return m_previousVariable; }
        }

        /// <summary>
        /// Gets whether the previous step holds a valid value.
        /// </summary>
        public bool PreviousVariableIsValid
        {
            get { return m_previousIsValid; }
        }

        /// <summary>
        /// Gets the independent variable value of the step before the previous step.
        /// </summary>
        public double PreviousPreviousVariable
        {
            get { return m_previousPreviousVariable; }
        }

        /// <summary>
        /// Gets whether the step before the previous step holds a valid value.
        /// </summary>
        public bool PreviousPreviousVariableIsValid
        {
            get { return m_previousPreviousIsValid; }
        }

        /// <summary>
        /// The list shared with StepInteractively and Explore; it is cleared at each step.
        /// </summary>
        internal DynamicallyGrowingList<DoubleFunctionFinding> Findings
        {
            get { return m_currentStepFindings; }
        }
        #endregion

        #region Fields
        DoubleFunctionCollection m_functions;
        DoubleSampleSuggestionCallback m_sampleSuggestionCallback;
        bool m_findAllCrossings;
        bool m_findAllExtrema;

        bool m_currentIsValid;
        double m_currentVariable;
        bool m_previousIsValid;
        double m_previousVariable;
        bool m_previousPreviousIsValid;
        double m_previousPreviousVariable;

        /// <summary>
        /// Both default to true, so endpoint extrema are reported and extrema are explored for
        /// crossings unless turned off.
        /// </summary>
        bool m_exploreExtremaToFindCrossings = true;
        bool m_reportExtremaAtEndpoints = true;

        /// <summary>
        /// Both tolerances default to 0.005 in units of the independent variable.
        /// </summary>
        double m_extremumVariableTolerance = 0.005;
        double m_crossingVariableTolerance = 0.005;

        DynamicallyGrowingList<DoubleFunctionFinding> m_currentStepFindings = new DynamicallyGrowingList<DoubleFunctionFinding>();
        #endregion
    }
}
