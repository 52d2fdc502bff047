using VALLELOR.Foundation;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;
using System;
using System.Diagnostics.CodeAnalysis;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// A propagator that integrates derivate quantities using a numerical integration process.
    /// </summary>
    /// <remarks>
    /// Unlike other <see cref="IAnalyticPropagator"/>s, NumericalPropagator only produces a meaningful state at the
    /// time for which the propagator is has been initialized (<see cref="CurrentTime"/>), as well as when executing a
    /// <see cref="Propagate(Duration)"/> or a <see cref="Propagate(Duration,int)"/> over a time interval by output
    /// it at its current time after integration.  <seealso cref="IAnalyticPropagator"/>s will produce results for
    /// any time within their <see cref="IValidity.ValidTime"/> allowing them to be used in calculations over time
    /// intervals other than just when it is Propagated.
    /// </remarks>
    public class NumericalPropagator : IThreadAware, ICloneWithContext
    {
        /// <summary>
        /// Occurs when a full step has been taken by the propagator.
        /// </summary>
        /// <remarks>
        /// If the <see cref="PropagationEventIndication"/> returned by the propagator is
        /// <see cref="PropagationEventIndication.StopPropagation"/>, then this event fires and
        /// the propagator halts processing.
        /// </remarks>
        public event EventHandler<PropagationEventArgs> StepTaken;

        /// <summary>
        /// Gets whether this instance is thread safe.
        /// </summary>
        /// <value>This type is not thread-safe.</value>
        public bool IsThreadSafe
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the current time of the propagator.
        /// </summary>
        /// <value>The current time of the propagator.</value>
        public JulianDate CurrentTime
        {
            get
            {
                return m_currentTime;
            }
        }

        /// <summary>
        /// Gets the current state of the propagator.
        /// </summary>
        /// <value>The current state of the propagator.</value>
        /// <remarks>The length of the array will be equal to the
        /// sum of <see cref="PropagationStateConverter.IndependentDimension"/>,
        /// <see cref="PropagationStateConverter.DerivativeDimension"/>,
        /// and <see cref="PropagationStateConverter.AuxiliaryDimension"/> of the
        /// <see cref="PropagationStateConverter"/> of this propagator.</remarks>
        public double[] CurrentState
        {
            get
            {
                // Returns a copy so callers cannot alter the propagator's internal state.
                return (double[])(m_currentState.Clone());
            }
        }
        /// <summary>
        /// MinValue makes the first progress check report immediately.
        /// </summary>
        private DateTime m_nextUpdate = DateTime.MinValue;

        /// <summary>
        /// Gets the initial date of the propagator.
        /// </summary>
        /// <value>The initial date of the propagator.</value>
        public JulianDate InitialEpoch
        {
            get
            {
                return m_manager.InitialEpoch;
            }
        }

        /// <summary>
        /// Gets the initial state of the propagator.
        /// </summary>
        /// <value>The initial state of the propagator.</value>
        public double[] InitialState
        {
            get
            {
                // A copy, as with CurrentState.
                return (double[])(m_manager.InitialState.Clone());
            }
        }

        /// <summary>
        /// Gets the integration step selection information.
        /// </summary>
        /// <value>The integration step selection information.</value>
        public StepSizeInformation StepSizeInformation
        {
            get
            {
                return m_integrator.StepSizeInformation;
            }
        }

        /// <summary>
        /// Gets the most recently used successful integration stepsize.
        /// </summary>
        /// <value>The most recently used successful integration stepsize.</value>
        /// <remarks>If the last step failed, this is still the stepsize used for the last successful integration.</remarks>
        public double CurrentStepSize
        {
            get
            {
                return m_integrator.CurrentStepSize;
            }
        }

        /// <summary>
        /// Gets the previously used successful integration stepsize.
        /// </summary>
        /// <value>The previously used successful integration stepsize.</value>
        /// <remarks>
        /// If the last step failed, this is the stepsize was used for the successful integration prior to the last one.
        /// If the last step succeeded, this is the stepsize used for the integration prior to the last one.
        /// </remarks>
        public double PreviousStepSize
        {
            get
            {
                return m_integrator.PreviousStepSize;
            }
        }

        /// <summary>
        /// Gets a property indicating whether numerical integration information should be included in the
        /// output state history.
        /// </summary>
        /// <value>Whether the information on integration and stepsize should be included in the output state history.</value>
        /// <remarks>
        /// If true, the <see cref="IntegrationSense"/> field of any steps in the output state history will have meaningful values.
        /// </remarks>
        public bool IncludeIntegratorInformationInOutput
        {
            get
            {
                return m_includeIntegrationInformation;
            }
        }

        /// <summary>
        /// Gets the propagation direction.
        /// </summary>
        /// <value>The requested integration sense, which affects the integrator direction.</value>
        public IntegrationSense PropagationDirection
        {
            get
            {
                return m_integrator.Direction;
            }
        }

        /// <summary>
        /// Gets the propagation state converter which define which outputs can be generated by
        /// methods in this propagator.
        /// </summary>
        /// <value>The <see cref="PropagationStateConverter"/>.</value>
        public PropagationStateConverter Converter
        {
            get
            {
                return m_converter;
            }
        }

        /// <summary>
        /// Internal constructor.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Should not need to validate internal code")]
        internal NumericalPropagator(NumericalIntegrator integrator, PropagationStateManager manager, bool includeInfo, PropagationStateConverter converter, bool computeInitialConditions)
        {
            m_integrator = integrator;
            m_manager = manager;
            m_includeIntegrationInformation = includeInfo;
            // The converter fixes the state layout. The integrator and manager fix the sizes of
            // the scratch arrays.
            m_currentTime = m_manager.InitialEpoch;
            m_currentState = new double[converter.TotalDimension];
            m_previousState = new double[converter.TotalDimension];
            m_converter = converter;
            m_derivativeCorrection = new double[integrator.InitialDependentVariableValues.Length];
            m_workingDerivs = new double[manager.InitialState.Length];
            // This runs last, after every array and the converter are assigned, because
            // ComputeAuxiliaryAndDerivatives uses them.
            this.Reset(m_manager.InitialState, computeInitialConditions);
        }

        /// <summary>
        /// Copy constructor used by Clone.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The <see cref="CopyContext"/> to utilize when performing the copy operation.</param>
        private NumericalPropagator(NumericalPropagator existingInstance, CopyContext context)
        {
            // The mapping is registered first so objects in the copied graph that refer back to
            // this propagator resolve to the clone.
            context.AddObjectMapping(existingInstance, this);
            m_nextUpdate = existingInstance.m_nextUpdate;
            m_currentTime = existingInstance.m_currentTime;
            m_previousTime = existingInstance.m_previousTime;
            m_currentState = new double[existingInstance.m_currentState.Length];
            m_previousState = new double[existingInstance.m_previousState.Length];
            for (int i = 0; i < m_currentState.Length; i++)
            {
                m_currentState[i] = existingInstance.m_currentState[i];
                m_previousState[i] = existingInstance.m_previousState[i];
            }
            m_derivativeCorrection = new double[existingInstance.m_derivativeCorrection.Length];
            for (int i = 0; i < m_derivativeCorrection.Length; i++)
            {
                m_derivativeCorrection[i] = existingInstance.m_derivativeCorrection[i];
            }
            m_integrator = context.UpdateReference(existingInstance.m_integrator);
            m_manager = context.UpdateReference(existingInstance.m_manager);
            m_includeIntegrationInformation = existingInstance.m_includeIntegrationInformation;
            m_workingDerivs = new double[existingInstance.m_workingDerivs.Length];
            for (int i = 0; i < m_workingDerivs.Length; i++)
            {
                m_workingDerivs[i] = existingInstance.m_workingDerivs[i];
            }
            m_converter = context.UpdateReference(existingInstance.m_converter);
            // The clone shares the delegate, so existing subscribers also receive the clone's step
            // events.
            this.StepTaken = existingInstance.StepTaken;
        }

        /// <summary>
        /// Deep clones this instance using the specified context.
        /// </summary>
        /// <param name="context">The context to utilize when performing the clone operation.</param>
        /// <returns>The new, cloned instance.</returns>
        public object Clone(CopyContext context)
        {
            return new NumericalPropagator(this, context);
        }

        /// <summary>
        /// Helper method to fire the StepTaken event.
        /// </summary>
        private PropagationEventIndication OnStepTaken(JulianDate previousDate, double[] previousState,
            JulianDate currentDate, double[] currentState, PropagationEventTrigger trigger, StepSizeInformation info)
        {
            if (this.StepTaken != null)
            {
                PropagationEventArgs eventArgs = new PropagationEventArgs(
                    previousDate, previousState, currentDate, currentState, trigger, info);
                this.StepTaken(this, eventArgs);
                return eventArgs.Indication;
            }
            return PropagationEventIndication.ContinuePropagation;
        }

        /// <summary>
        /// Resets the propagation using the current epoch and initial state.
        /// </summary>
        public void Reset()
        {
            this.Reset(m_manager.InitialState, true);
        }

        /// <summary>
        /// Resets the propagation using these initial conditions.
        /// </summary>
        /// <param name="newEpoch">The new initial epoch.</param>
        /// <param name="newInitialState">The new initial state.</param>
        public void Reset(JulianDate newEpoch, double[] newInitialState)
        {
            // Only as many values as the manager's initial state holds are taken. Extra entries
            // are ignored, and a shorter array throws IndexOutOfRangeException.
            double[] localState = new double[m_manager.InitialState.Length];
            for (int i = 0; i < m_manager.InitialState.Length; i++)
            {
                localState[i] = newInitialState[i];
            }
            m_manager.UpdateInitialConditions(newEpoch, localState);
            // The local copy decouples the stored conditions from the caller's array.
            this.Reset(localState, true);
        }

        /// <summary>
        /// Resets the state of the propagator using the initialize operations and the specified new state and epoch.
        /// </summary>
        /// <param name="newState">The new initial state.</param>
        /// <param name="resetInitialConditions">Whether the initial conditions should be computed.</param>
        private void Reset(double[] newState, bool resetInitialConditions)
        {
            m_currentTime = m_manager.InitialEpoch;
            m_manager.InitialState.CopyTo(m_currentState, 0);
            // The integrator restarts at independent value 0.0, which GetNextTimeFromIntegrator
            // treats as InitialEpoch.
            m_integrator.Initialize(0.0, newState);
            if (resetInitialConditions)
            {
                this.ComputeAuxiliaryAndDerivatives();
            }
        }

        /// <summary>
        /// Propagates the state of the propagator forward/backward to the specified time.
        /// </summary>
        /// <param name="propagationTime">The propagation time.</param>
        /// <returns>The propagated state at the <paramref name="propagationTime"/>.</returns>
        public double[] Propagate(Duration propagationTime)
        {
            ITrackCalculationProgress tracker = null;
            return this.Propagate(propagationTime, tracker);
        }

        /// <summary>
        /// Propagates the state of the propagator forward/backward to the specified time.
        /// </summary>
        /// <param name="propagationTime">The propagation time.</param>
        /// <param name="tracker">A tracker that will be notified as the progress changes.</param>
        /// <returns>The propagated state at the <paramref name="propagationTime"/>.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Merging this method with another results in less readable code")]
        public double[] Propagate(Duration propagationTime, ITrackCalculationProgress tracker)
        {
            StepSizeInformation info = default(StepSizeInformation);
            double stepSize = 0.0;
            int totalSteps = 0;
            if (this.m_includeIntegrationInformation)
            {
                info = m_integrator.StepSizeInformation;
                stepSize = m_integrator.CurrentStepSize;
            }

            // Absolute target, in integrator seconds since InitialEpoch. Example: integrator at
            // 120 s and propagationTime of -30 s gives a target of 90 s with backward integration.
            double finalSeconds = propagationTime.TotalSeconds + m_integrator.FinalIndependentVariableValue;
            // A zero duration counts as forward. The loop then never runs, because 120 < 120 is
            // false, and only the closing recomputation happens.
            if (propagationTime.TotalSeconds >= 0.0)
            {
                m_integrator.Direction = IntegrationSense.Forward;
            }
            else
            {
                m_integrator.Direction = IntegrationSense.Backward;
            }
            // Prime the manager and refresh the derivative and auxiliary parts of m_currentState
            // before stepping. Without this, a caller that changed the state since the last step
            // would see stale derivative entries.
            m_manager.UpdatePriorToPropagationStep(m_currentTime, m_integrator.FinalDependentVariableValues);
            m_manager.ComputeDerivatives(m_integrator.FinalIndependentVariableValue,
                m_integrator.FinalDependentVariableValues, m_workingDerivs);
            m_manager.ComputeAuxiliaryVariableValues(m_currentTime, m_currentState, m_workingDerivs);
            m_converter.CopyDerivativesToState(m_workingDerivs, m_currentState);
            PropagationEventIndication stepIndication = PropagationEventIndication.ContinuePropagation;
            while ((stepIndication == PropagationEventIndication.ContinuePropagation)
                && ((m_integrator.Direction == IntegrationSense.Forward && m_integrator.FinalIndependentVariableValue < finalSeconds)
                || (m_integrator.Direction == IntegrationSense.Backward && m_integrator.FinalIndependentVariableValue > finalSeconds)))
            {
                // compute is false, so intermediate steps skip derivative and auxiliary
                // evaluation. They are recomputed after the loop for the state that is returned.
                stepIndication = this.TakeStep(Double.MaxValue, false);
                if (this.m_includeIntegrationInformation)
                {
                    stepSize += m_integrator.CurrentStepSize;
                    totalSteps++;
                    // Flags are ORed, so info accumulates every condition reported by any step in
                    // this call.
                    info = info | m_integrator.StepSizeInformation;
                }

                if (tracker != null && DateTime.UtcNow >= m_nextUpdate)
                {
                    // Percentage of the target, measured from integrator time zero. Example: 45 s
                    // into a 90 s target reports 50.
                    tracker.ReportProgress((int)(m_integrator.FinalIndependentVariableValue * 100 / finalSeconds), null);
                    // Throttles reports to at most one every 100 ms of wall-clock time.
                    // m_nextUpdate persists between calls and clones.
                    m_nextUpdate = DateTime.UtcNow + TimeSpan.FromMilliseconds(100);
                }
            }
            // Steps are unbounded (Double.MaxValue), so the last one usually overshoots the
            // target. This repeats it with the exact length needed. It is skipped when a handler
            // stopped propagation, so the state stays where the handler stopped it.
            if ((stepIndication == PropagationEventIndication.ContinuePropagation)
                && m_integrator.FinalIndependentVariableValue != finalSeconds)
            {
                // Measured from the start of the last step, not its end, because Reintegrate
                // redoes that step. Example: a step from 80 s to 95 s with a 90 s target gives 10.
                double stepSizeNeeded = finalSeconds - m_integrator.InitialIndependentVariableValue;
                this.RestepPrivate(stepSizeNeeded);
            }
            else
            {
                this.ComputeAuxiliaryAndDerivatives();
            }

            double[] outputState = new double[m_currentState.Length];
            m_currentState.CopyTo(outputState, 0);
            if (tracker != null)
            {
                tracker.ReportProgress(100, null);
            }

            return outputState;
        }

        /// <summary>
        /// Propagates the state of the propagator forward/backward to the specified time, and returns a state 
        /// history containing the output.
        /// </summary>
        /// <param name="propagationTime">The propagation time.</param>
        /// <param name="outputSparsity">The sparsity of the output.</param>
        /// <returns>The state history containing the states from the propagation of this propagator.</returns>
        /// <remarks>
        /// The sparsity refers to the accuracy of the output, meaning the integrator iterates through multiple
        /// smaller steps before outputting its internal state for each step in the output propagationState history.
        /// By increasing this value, performance is improved because there are fewer, but less accurate output values, 
        /// meaning the output history is less accurate.  By decreasing the value, performance is degbraded, because
        /// many accurate output values. 
        /// The default value is idea for maintaining the advertised accuracy of a <see cref="NumericalPropagator"/>.
        /// A value of 1 represents one output for every internal step.
        /// The user can adjust this value to suit their purpose, but care should be taken to also increase
        /// the generation accuracy, in order to see the true benefit of the additional internal steps.
        /// </remarks>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="outputSparsity"/> must be at least one.</exception>
        public NumericalPropagationStateHistory Propagate(Duration propagationTime, int outputSparsity)
        {
            return this.Propagate(propagationTime, outputSparsity, null);
        }

        /// <summary>
        /// Propagates the state of the propagator forward/backward to the specified time, and returns a state 
        /// history containing the output.
        /// </summary>
        /// <param name="propagationTime">The propagation time.</param>
        /// <param name="outputSparsity">The sparsity of the output.</param>
        /// <param name="tracker">The tracker.</param>
        /// <returns>The state history containing the states from the propagation of this propagator.</returns>
        /// <remarks>
        /// The sparsity refers to the accuracy of the output, meaning the integrator iterates through multiple
        /// smaller steps before outputting its internal state for each step in the output propagationState history.
        /// By increasing this value, performance is improved because there are fewer, but less accurate output values, 
        /// meaning the output history is less accurate.  By decreasing the value, performance is degbraded, because
        /// many accurate output values. 
        /// The default value is idea for maintaining the advertised accuracy of a <see cref="NumericalPropagator"/>.
        /// A value of 1 represents one output for every internal step.
        /// The user can adjust this value to suit their purpose, but care should be taken to also increase
        /// the generation accuracy, in order to see the true benefit of the additional internal steps.
        /// </remarks>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="outputSparsity"/> must be at least one.</exception>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Merging this method with another results in less readable code")]
        public NumericalPropagationStateHistory Propagate(Duration propagationTime, int outputSparsity, ITrackCalculationProgress tracker)
        {
            if (outputSparsity < 1)
            {
                throw new ArgumentOutOfRangeException("outputSparsity", PropertyInvalidException.PropertyCannotBeLessThanOne);
            }
            double finalSeconds = propagationTime.TotalSeconds + m_integrator.FinalIndependentVariableValue;
            if (propagationTime.TotalSeconds >= 0.0)
            {
                m_integrator.Direction = IntegrationSense.Forward;
            }
            else
            {
                m_integrator.Direction = IntegrationSense.Backward;
            }
            NumericalPropagationStateHistory output = this.GetNewOutput(this.IncludeIntegratorInformationInOutput);
            // Starting at zero makes the first loop pass record the initial state.
            double stepsUntilOutput = 0.0;
            m_manager.UpdatePriorToPropagationStep(m_currentTime, m_integrator.FinalDependentVariableValues);
            m_manager.ComputeDerivatives(m_integrator.FinalIndependentVariableValue,
                m_integrator.FinalDependentVariableValues, m_workingDerivs);
            m_manager.ComputeAuxiliaryVariableValues(m_currentTime, m_currentState, m_workingDerivs);
            m_converter.CopyDerivativesToState(m_workingDerivs, m_currentState);
            // output the initial step
            PropagationEventIndication stepIndication = PropagationEventIndication.ContinuePropagation;
            while ((stepIndication == PropagationEventIndication.ContinuePropagation)
                && ((m_integrator.Direction == IntegrationSense.Forward && m_integrator.FinalIndependentVariableValue < finalSeconds)
                || (m_integrator.Direction == IntegrationSense.Backward && m_integrator.FinalIndependentVariableValue > finalSeconds)))
            {
                // The copy is needed because the next TakeStep overwrites m_currentState in place.
                double[] stateToOutput = (double[])(m_currentState.Clone());
                NumericalIntegrationInformation integrationInfo = null;
                if (this.m_includeIntegrationInformation)
                {
                    integrationInfo = new NumericalIntegrationInformation(m_integrator.StepSizeInformation,
                        m_integrator.CurrentStepSize);
                }

                if (stepsUntilOutput <= 0.0)
                {
                    output.Add(m_currentTime, stateToOutput, integrationInfo);
                    // With outputSparsity 3, the states before steps 0, 3, 6, ... are recorded.
                    stepsUntilOutput = outputSparsity;
                }
                if (tracker != null && DateTime.UtcNow >= m_nextUpdate)
                {
                    tracker.ReportProgress((int)(m_integrator.FinalIndependentVariableValue * 100 / finalSeconds), null);
                    m_nextUpdate = DateTime.UtcNow + TimeSpan.FromMilliseconds(100);
                }
                // compute is true here, unlike the non-history overload, so every recorded state
                // carries current derivative and auxiliary values.
                stepIndication = this.TakeStep(Double.MaxValue, true);
                stepsUntilOutput--;
            }

            // Unlike the other overload, this runs even when the last step landed exactly on the
            // target. The step is then reintegrated at its own length.
            if (stepIndication == PropagationEventIndication.ContinuePropagation)
            {
                double stepSizeNeeded = finalSeconds - m_integrator.InitialIndependentVariableValue;
                this.RestepPrivate(stepSizeNeeded);
            }
            double[] outputState = new double[m_currentState.Length];
            m_currentState.CopyTo(outputState, 0);
            if (tracker != null)
            {
                tracker.ReportProgress(100, null);
            }

            NumericalIntegrationInformation integrationInfoOut = null;
            if (this.m_includeIntegrationInformation)
            {
                integrationInfoOut = new NumericalIntegrationInformation(m_integrator.StepSizeInformation,
                    m_integrator.CurrentStepSize);
            }
            // The final state is always appended, whatever the sparsity count, so the history
            // always ends at the reached time.
            output.Add(m_currentTime, outputState, integrationInfoOut);
            return output;
        }

        /// <summary>
        /// Takes a step.
        /// </summary>
        /// <returns>An indication of whether propagation should continue.</returns>
        public PropagationEventIndication TakeStep()
        {
            return this.TakeStep(Double.MaxValue, true);
        }

        /// <summary>
        /// Takes a step no larger than the specified maximum step size.
        /// </summary>
        /// <param name="maxStepSize">The maximum allowable stepsize.</param>
        /// <returns>An indication of whether propagation should continue.</returns>
        public PropagationEventIndication TakeStep(double maxStepSize)
        {
            // The sign selects direction, and zero counts as backward. Only the magnitude is
            // passed on as the bound.
            m_integrator.Direction = maxStepSize > 0.0 ? IntegrationSense.Forward : IntegrationSense.Backward;
            return this.TakeStep(Math.Abs(maxStepSize),true);
        }

        /// <summary>
        /// Takes a step no larger than the specified maximum step size.
        /// </summary>
        /// <param name="maxStepSize">The maximum allowable stepsize.</param>
        /// <param name="compute">Whether to compute the current state of the propagator.</param>
        /// <returns>An indication of whether propagation should continue.</returns>
        private PropagationEventIndication TakeStep(double maxStepSize, bool compute)
        {
            // The manager is updated with the state at the start of the step, before the
            // integrator evaluates anything.
            m_manager.UpdatePriorToPropagationStep(m_currentTime, m_integrator.FinalDependentVariableValues);
            // If the bound is below the integrator's current step, integrate with the bound
            // directly. Otherwise let the integrator choose, then redo the step when the size it
            // took exceeds the bound.
            if (maxStepSize < m_integrator.CurrentStepSize)
            {
                m_integrator.Integrate(maxStepSize);
            }
            else
            {
                m_integrator.Integrate();
                if (m_integrator.PreviousStepSize > maxStepSize)
                {
                    m_integrator.Reintegrate(maxStepSize);
                }
            }
            JulianDate nextTime = this.GetNextTimeFromIntegrator();
            // The correction is computed from the step's start and end values. Multiple-step
            // integrators get it pushed into their saved derivatives so their history matches the
            // corrected state.
            m_manager.CorrectAfterStep(m_currentTime, nextTime, m_integrator.InitialDependentVariableValues,
                m_integrator.FinalDependentVariableValues, m_derivativeCorrection);
            MultipleStepIntegrator multIntegrator = m_integrator as MultipleStepIntegrator;
            if (multIntegrator != null)
            {
                multIntegrator.UpdateSavedDerivatives(m_derivativeCorrection);
            }
            // The previous time and state are captured before overwriting, because the event
            // reports both ends of the step.
            m_previousTime = m_currentTime;
            m_currentTime = nextTime;
            m_currentState.CopyTo(m_previousState, 0);

            // This copies only the dependent values into the front of the array. The derivative
            // and auxiliary entries are stale until ComputeAuxiliaryAndDerivatives runs.
            m_integrator.FinalDependentVariableValues.CopyTo(m_currentState, 0);
            if (compute)
            {
                this.ComputeAuxiliaryAndDerivatives();
            }
            // Returns the handler's indication. With no subscribers, propagation always continues.
            return OnStepTaken(m_previousTime, m_previousState, m_currentTime, m_currentState, PropagationEventTrigger.NewStep, m_integrator.StepSizeInformation);
        }

        /// <summary>
        /// Computes the propagator state at a new time, its propagated state based on re-integration.
        /// </summary>
        /// <remarks>
        /// This method does not take a step forward in time, it produces a re-evaluation of the propagator
        /// based on a new time step given to the integrator.
        /// </remarks>
        /// <param name="stepSize">The step size in seconds.</param>
        public PropagationEventIndication Restep(double stepSize)
        {
            // The sign sets direction, and zero counts as backward. Only the magnitude reaches
            // Reintegrate.
            m_integrator.Direction = stepSize > 0.0 ? IntegrationSense.Forward : IntegrationSense.Backward;
            return this.RestepPrivate(Math.Abs(stepSize));
        }

        /// <summary>
        /// Computes the propagator state at a new time.
        /// </summary>
        /// <remarks>
        /// This method does not take a step forward in time, it produces a re-evaluation of the propagator
        /// based on a new time step given to the integrator.
        /// </remarks>
        /// <param name="stepSize">The step size in seconds.</param>
        private PropagationEventIndication RestepPrivate(double stepSize)
        {
            // Redoes the last step from its start with the new size. Time therefore moves to start
            // plus stepSize, not current time plus stepSize.
            m_integrator.Reintegrate(stepSize);
            JulianDate nextTime = this.GetNextTimeFromIntegrator();
            m_manager.CorrectAfterStep(m_currentTime, nextTime, m_integrator.InitialDependentVariableValues,
                m_integrator.FinalDependentVariableValues, m_derivativeCorrection);
            MultipleStepIntegrator multIntegrator = m_integrator as MultipleStepIntegrator;
            if (multIntegrator != null)
            {
                multIntegrator.UpdateSavedDerivatives(m_derivativeCorrection);
            }
            m_previousTime = m_currentTime;
            m_currentTime = nextTime;
            m_currentState.CopyTo(m_previousState, 0);
            m_integrator.FinalDependentVariableValues.CopyTo(m_currentState, 0);
            // Always recomputed here, so a restep always leaves a complete state.
            this.ComputeAuxiliaryAndDerivatives();
            return OnStepTaken(m_previousTime, m_previousState, m_currentTime, m_currentState, PropagationEventTrigger.Restep, m_integrator.StepSizeInformation);
        }

        /// <summary>
        /// Computes the derivatives of the current propagator dependent variables at the last computed state.
        /// </summary>
        private void ComputeAuxiliaryAndDerivatives()
        {
            // Derivatives are computed first because the auxiliary computation reads
            // m_workingDerivs. Each part is skipped when its dimension is zero.
            if (m_converter.DerivativeDimension > 0)
            {
                m_manager.ComputeDerivatives(m_integrator.FinalIndependentVariableValue,
                    m_integrator.FinalDependentVariableValues, m_workingDerivs);
                m_converter.CopyDerivativesToState(m_workingDerivs, m_currentState);
            }
            if (m_converter.AuxiliaryDimension > 0)
            {
                m_manager.ComputeAuxiliaryVariableValues(m_currentTime, m_currentState, m_workingDerivs);
            }
        }

        /// <summary>
        /// Gets the next time.
        /// </summary>
        /// <returns>The next time from the integrator.</returns>
        private JulianDate GetNextTimeFromIntegrator()
        {
            // Integrator time is seconds since InitialEpoch, because Reset initializes the
            // integrator at 0.0.
            return m_manager.InitialEpoch.AddSeconds(m_integrator.FinalIndependentVariableValue);
        }

        /// <summary>
        /// Gets a new output history.
        /// </summary>
        /// <param name="includeInfo">Whether to include integrator information.</param>
        /// <returns>A new <see cref="NumericalPropagationStateHistory"/>.</returns>
        private NumericalPropagationStateHistory GetNewOutput(bool includeInfo)
        {
            return new NumericalPropagationStateHistory(m_converter, includeInfo);
        }

        private JulianDate m_currentTime;
        private JulianDate m_previousTime;
        private double[] m_previousState;
        private double[] m_currentState;
        private double[] m_derivativeCorrection;
        private NumericalIntegrator m_integrator;
        private PropagationStateManager m_manager;
        private bool m_includeIntegrationInformation;
        private double[] m_workingDerivs;
        private PropagationStateConverter m_converter;
    }
}
