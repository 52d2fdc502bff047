using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// Transforms the state vector consisting of position, velocity, and auxiliary parameters into vectors of motions that
    /// can be processed by the numerical integrator.
    /// </summary>
    /// <remarks>
    /// This class applies the meter-kilogram-second (mks) unit system to all of its physical
    /// properties and results.
    /// </remarks>
    internal sealed class PropagationStateManager : DependentVariableDerivatives
    {
        //Initial Epoch and Initial Conditions
        private double[] m_initialState;
        private JulianDate m_epoch;
        private int m_auxiliaryDimension;

        // Evaluators for propagation 
        private ParameterizedEvaluator2<PropagationEvaluationInformation, PropagationStage, bool> m_derivatives;
        private ParameterizedEvaluator1<PropagationEvaluationInformation, bool> m_auxiliary;
        private List<int[]> m_updateIndices;
        private List<PropagationStateCorrectionEvaluator> m_correctorEvals;
        private List<int[]> m_correctorStateIndices;
        private List<IUpdatePriorToStep> m_updaters;

        /// <summary>
        /// Gets the initial epoch of the state
        /// </summary>
        public JulianDate InitialEpoch
        {
            get
            {
                return m_epoch;
            }
        }

        public double[] InitialState
        {
            get { return m_initialState; }
        }

        public int AuxiliaryDimension
        {
            get { return m_auxiliaryDimension; }
        }

        /// <inheritdoc />
        public override bool IsThreadSafe
        {
            get
            {
                // The manager is thread safe only when every evaluator it owns, including each
                // corrector and updater, says so.
                return m_derivatives.IsThreadSafe && m_auxiliary.IsThreadSafe
                    && EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_correctorEvals)
                    && EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_updaters);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationStateManager"/> class.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> that will contain the evaluators created by the objects owned by this instance.</param>
        /// <param name="stateParameter">The parameter to be used in the <see cref="PropagationEvaluationInformation.State"/> property in the evaluation information
        /// passed to the evaluators.</param>
        /// <param name="phaseParameter">The parameter to be used in the <see cref="PropagationProfileEvaluationInformation.Stage"/> property in the evaluation information
        /// passed to the evaluators. This parameter is only used to choose which evaluator to use in cases where specific evaluates exist for
        /// individual stages, and does not affect state changes during propagation.
        /// </param>
        /// <param name="epoch">The epoch of the initial state.</param>
        /// <param name="initialState">The initial state.</param>
        /// <param name="orders">The order of the motion of each element in the state vector.</param>
        /// <param name="converter">The <see cref="PropagationStateConverter"/> that will perform the conversions between
        /// the motion and <see langword="double"/> representations of the state vector.</param>
        /// <param name="derivatives">The evaluator that computes derivatives of the state.</param>
        /// <param name="auxiliary">The evaluator that computes auxiliary information.</param>
        /// <param name="correctors">The state correctors in the order they should be evaluated.</param>
        /// <param name="updaters">The state updaters (motion evaluators) in the order they should be evaluated.</param>
        /// <param name="updateIndices">The indices of which elements in the state vector are associated with
        /// each element of the <paramref name="updaters"/> collection.</param>
        internal PropagationStateManager(EvaluatorGroup group, PropagationStateParameter stateParameter,
            PropagationStageParameter phaseParameter, JulianDate epoch, double[] initialState, int[] orders,
            PropagationStateConverter converter, Evaluator<bool> derivatives, Evaluator<bool> auxiliary,
            List<PropagationStateCorrector> correctors, List<IUpdatePriorToStep> updaters,
            List<int[]> updateIndices)

            : base(orders)
        {
            m_epoch = epoch;
            m_initialState = initialState;
            m_auxiliaryDimension = converter.AuxiliaryDimension;

            // Derivatives are parameterized on both state and stage, so one evaluator can act
            // differently at a propagation step and before a step; auxiliary values depend on
            // state only.
            m_derivatives = group.Parameterize(derivatives, stateParameter, phaseParameter, ParameterAction.Range);
            m_auxiliary = group.Parameterize(auxiliary, stateParameter, ParameterAction.Range);
            m_updaters = updaters;
            m_updateIndices = updateIndices;

            m_correctorEvals = new List<PropagationStateCorrectionEvaluator>();

            for (int i = 0; i < correctors.Count; i++)
            {
                m_correctorEvals.Add(correctors[i].GetCorrectionEvaluator(group));
            }

            // Index lists must be built after every corrector evaluator exists, because the
            // identifications come from the evaluators, not the correctors. An identification with
            // no matching state element throws here rather than during propagation.
            m_correctorStateIndices = CreateCorrectorIndices(converter.StateElements, correctors, m_correctorEvals);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationStateManager"/> class.
        /// </summary>
        /// <param name="existingInstance">An existing instance to clone.</param>
        /// <param name="context">The <see cref="VALLELOR.Foundation.Infrastructure.CopyContext" /> instance controlling the copy procedure.</param>
        internal PropagationStateManager(PropagationStateManager existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_epoch = existingInstance.m_epoch;
            m_auxiliaryDimension = existingInstance.m_auxiliaryDimension;

            m_derivatives = existingInstance.m_derivatives;
            m_auxiliary = existingInstance.m_auxiliary;
            // The lists are new, but their entries are still the source's evaluators until
            // UpdateEvaluatorReferences swaps them through the copy context, so that call has to
            // come after every list is filled.
            m_correctorEvals = new List<PropagationStateCorrectionEvaluator>(existingInstance.m_correctorEvals);
            m_updaters = new List<IUpdatePriorToStep>(existingInstance.m_updaters);

            m_correctorStateIndices = new List<int[]>();
            for (int i = 0; i < existingInstance.m_correctorStateIndices.Count; i++)
            {
                m_correctorStateIndices.Add(new int[existingInstance.m_correctorStateIndices[i].Length]);
                for (int j = 0; j < m_correctorStateIndices[i].Length; j++)
                {
                    m_correctorStateIndices[i][j] = existingInstance.m_correctorStateIndices[i][j];
                }
            }

            m_updateIndices = new List<int[]>();
            for (int i = 0; i < existingInstance.m_updateIndices.Count; i++)
            {
                m_updateIndices.Add(new int[existingInstance.m_updateIndices[i].Length]);
                for (int j = 0; j < m_updateIndices[i].Length; j++)
                {
                    m_updateIndices[i][j] = existingInstance.m_updateIndices[i][j];
                }
            }

            // The initial state is cloned so that UpdateInitialConditions on the copy, which
            // writes into the array in place, cannot change the source instance.
            m_initialState = (double[])existingInstance.m_initialState.Clone();

            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Updates the initial conditions.
        /// </summary>
        /// <param name="newEpoch">The new epoch.</param>
        /// <param name="newInitialConditions">The new initial conditions.</param>
        public void UpdateInitialConditions(JulianDate newEpoch, double[] newInitialConditions)
        {
            m_epoch = newEpoch;
            // The new values are copied into the existing array, so newInitialConditions must be
            // at least as long as the current initial state, and callers that hold InitialState
            // see the change.
            newInitialConditions.CopyTo(m_initialState, 0);
        }

        #region DependentVariableDerivatives

        /// <inheritdoc />
        public override void AddDerivatives(double x, double[] y, DerivativeMode mode, double[] derivativeArray)
        {
            // Evaluate the user-specified forces
            JulianDate date = m_epoch.AddSeconds(x);
            // The derivative evaluator receives derivativeArray itself and adds to it; the
            // kinematic terms below are added on top of whatever it wrote, so they must not be
            // cleared after this call.
            PropagationEvaluationInformation data = new PropagationEvaluationInformation(mode, m_epoch, x, y, derivativeArray);
            m_derivatives.Evaluate(date , data, PropagationStage.PropagationStep);

            // offset of order in derivativeArray, which will have an extra element (or more) at the end
            int index = 0;
            for (int i = 0; i < this.Orders.Length; i++)
            {
                int n = this.Orders[i];
                if (n > 1)
                {
                    // Orders has one entry per slot, counting down within each component's block:
                    // {2, 1} for position and velocity, {3, 2, 1} with acceleration. Every slot
                    // above order 1 gets the next slot's value added, so position picks up
                    // velocity; the order-1 slot holds the highest derivative, which the
                    // derivative evaluator wrote.
                    derivativeArray[index] += y[index + 1];
                }

                index++;
            }
        }

        #endregion

        /// <summary>
        /// Computes any auxiliary variable values that have been defined.  Auxiliary variables can be independently
        /// computed values, but cannot be integrated and should have no impact on the integration.
        /// </summary>
        /// <param name="time">The current time of the state.</param>
        /// <param name="state">The current state at date <paramref name="time" />.</param>
        /// <param name="derivativeArray">The array that contains the values of the state derivatives, if there are any.</param>
        /// <remarks>
        /// The <see paramref="time"/> parameter is specified instead of just an elapsed time from the initial epoch so that
        /// the state, <see paramref="time"/>, and values stored by the propagator can all be cleanly synchronized to ensure
        /// they are in the ocrrect order.
        /// </remarks>
        public void ComputeAuxiliaryVariableValues(JulianDate time, double[] state, double[] derivativeArray)
        {
            PropagationEvaluationInformation data = new PropagationEvaluationInformation(DerivativeMode.Normal, m_epoch, m_epoch.SecondsDifference(time), state, derivativeArray);
            m_auxiliary.Evaluate(time, data);
        }

        /// <summary>
        /// Perform any tasks specified by the PropagationStateUpdater instances needed so that integration
        /// can do the integration, which may include updates to Derivatives.
        /// </summary>
        /// <param name="time">The current time of the state.</param>
        /// <param name="state">The state right before a step is performed.</param>
        /// <remarks>
        /// This method may evaluate derivative evaluators and state updaters through the group introduced in
        /// the constructor to change the initial conditions. It is important to not evaluate derivatives
        /// through other means because those evaluates would become inappropriately parameterized when the
        /// derivative evaluators and state updaters are evaluated using the group.
        /// </remarks>
        public void UpdatePriorToPropagationStep(JulianDate time, double[] state)
        {
            // The derivative array is a fresh zeroed buffer that is thrown away; only changes the
            // updaters make to state are kept.
            PropagationEvaluationInformation data = new PropagationEvaluationInformation(DerivativeMode.Normal, m_epoch, m_epoch.SecondsDifference(time), state, new double[state.Length]);

            // Derivatives are updated before the state updaters run, and both go through the
            // parameterized evaluators so that the group parameters receive this state.
            UpdateDerivatives(time, data);
            RunStateUpdaters(time, data);
        }

        #region Private Methods

        private void UpdateDerivatives(JulianDate time, PropagationEvaluationInformation data)
        {
            m_derivatives.Evaluate(time, data, PropagationStage.UpdatePriorToStep);
        }

        private void RunStateUpdaters(JulianDate time, PropagationEvaluationInformation data)
        {
            for (int i = 0; i < m_updaters.Count; i++)
            {
                // Updater i sees only the state slots listed in m_updateIndices[i], so the two
                // lists have to stay the same length and in the same order.
                m_updaters[i].UpdatePriorToStep(time, new PropagationStateArray(data.State, m_updateIndices[i]));
            }
        }

        public void CorrectAfterStep(JulianDate previousTime, JulianDate nextTime, double[] prevState, double[] postState, double[] derivativeCorrections)
        {
            // Derivative corrections are zeroed first so each corrector starts from nothing; a
            // null array means no derivative corrections are wanted.
            if (derivativeCorrections != null)
            {
                for (int i = 0; i < derivativeCorrections.Length; i++)
                {
                    derivativeCorrections[i] = 0.0;
                }
            }

            List<PropagationStateArray> corrections = new List<PropagationStateArray>();
            List<PropagationStateArray> correctedState = new List<PropagationStateArray>();
            // Every corrector is evaluated against the uncorrected post-step state before any
            // correction is applied, so one corrector's result cannot influence another's.
            for (int i = 0; i < m_correctorEvals.Count; i++)
            {
                PropagationStateArray prevArray = new PropagationStateArray(prevState, m_correctorStateIndices[i]);
                correctedState.Add(new PropagationStateArray(postState, m_correctorStateIndices[i]));
                PropagationStateArray? corrArray = null;
                if (derivativeCorrections != null)
                {
                    corrArray = new PropagationStateArray(derivativeCorrections, m_correctorStateIndices[i]);
                }

                corrections.Add(m_correctorEvals[i].CorrectAfterStep(
                    new PropagationStepInformation(previousTime, nextTime, prevArray, correctedState[i]), corrArray));
            }

            // The second pass writes the corrected states into postState through the index views.
            for (int i = 0; i < m_correctorEvals.Count; i++)
            {
                for (int j = 0; j < corrections[i].Length; j++)
                {
                    PropagationStateArray stateArray = correctedState[i];
                    stateArray[j] = corrections[i][j];
                }
            }
        }

        private void UpdateEvaluatorReferences(CopyContext context)
        {
            m_derivatives = context.UpdateReference(m_derivatives);
            m_auxiliary = context.UpdateReference(m_auxiliary);
            EvaluatorHelper.UpdateCollectionReferences(m_correctorEvals, context);
            EvaluatorHelper.UpdateCollectionReferences(m_updaters, context);
        }

        #endregion

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <returns>A deep copy of this instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new PropagationStateManager(this, context);
        }

        //
        // A state element needs to exist for every identification of every corrector.
        //
        private List<int[]> CreateCorrectorIndices(IList<PropagationStateElementConverter> stateOutputs, List<PropagationStateCorrector> correctors, List<PropagationStateCorrectionEvaluator> correctionEvals)
        {
            List<List<Motion<int[]>>> stateElements = new List<List<Motion<int[]>>>();
            for (int i = 0; i < correctors.Count; i++)
            {
                stateElements.Add(new List<Motion<int[]>>());
                for (int j = 0; j < correctionEvals[i].Identifications.Count; j++)
                {
                    stateElements[i].Add(new Motion<int[]>());
                }
            }

            for (int i = 0; i < correctionEvals.Count; i++)
            {
                for (int j = 0; j < correctionEvals[i].Identifications.Count; j++)
                {
                    bool found = false;
                    for (int k = 0; k < stateOutputs.Count; k++)
                    {
                        // The loop does not stop at the first match, so when an identification
                        // appears more than once, the last matching state element wins.
                        if (correctionEvals[i].Identifications[j] == stateOutputs[k].Identification)
                        {
                            found = true;
                            stateElements[i][j] = stateOutputs[k].StateIndices;
                        }
                    }

                    if (!found)
                    {
                        throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, ModelsLocalization.CorrectingNonexistentStateElement, correctionEvals[i].Identifications[j]));
                    }
                }
            }

            List<int[]> indices = new List<int[]>();
            for (int i = 0; i < stateElements.Count; i++)
            {
                indices.Add(ListOfMotionArrayIndicesToIntegerArrayIndices(stateElements[i]));
            }

            return indices;
        }

        private static int[] ListOfMotionArrayIndicesToIntegerArrayIndices(List<Motion<int[]>> motionList)
        {
            int max = 0;
            for (int j = 0; j < motionList.Count; j++)
            {
                // The length of every Motion entry is taken from its zeroth-order entry. An
                // element of order 1 with 3 components contributes (1+1)*3 = 6 indices.
                max += (motionList[j].Order + 1) * motionList[j][0].Length;
            }

            int[] indices = new int[max];
            int count = 0;
            for (int j = 0; j < motionList.Count; j++)
            {
                for (int k = 0; k < motionList[j].Order + 1; k++)
                {
                    for (int l = 0; l < motionList[j][0].Length; l++)
                    {
                        // Indices are laid out element by element, each grouped by order from
                        // value upward, matching the order of the corrector's identifications.
                        indices[count] = motionList[j][k][l];
                        count++;
                    }
                }
            }

            return indices;
        }
    }
}
