using System;
using System.Collections.Generic;
using System.Globalization;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// The <see cref="NumericalPropagatorDefinition"/> defines how to build a <see cref="NumericalPropagator"/>.
    /// </summary>
    public class NumericalPropagatorDefinition : DefinitionalObject
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the epoch for this propagator.
        /// </summary>
        /// <value>The epoch to use to convert elapsed time values to a <see cref="JulianDate"/>.</value>
        /// <exception cref="InvalidOperationException">The value is set for a frozen
        /// <see cref="NumericalPropagatorDefinition"/> instance.</exception>
        public JulianDate Epoch
        {
            get { return m_epoch; }
            set
            {
                ThrowIfFrozen();
                m_epoch = value;
            }
        }

        /// <summary>
        /// Gets or sets the integrator to use when propagating the trajectory.
        /// </summary>
        /// <value>The integrator.</value>
        /// <exception cref="InvalidOperationException">The value is set for a frozen
        /// <see cref="NumericalPropagatorDefinition"/> instance.</exception>
        public NumericalIntegrator Integrator
        {
            get { return m_integrator; }
            set
            {
                ThrowIfFrozen();
                m_integrator = value;
            }
        }

        /// <summary>
        /// Gets or sets the state parameter.
        /// </summary>
        /// <value>The parameter containing the state/time used to evaluate any <see cref="Evaluator{T}"/> used in
        /// the definition.</value>
        /// <exception cref="InvalidOperationException">The value is set for a frozen
        /// <see cref="NumericalPropagatorDefinition"/> instance.</exception>
        public PropagationStateParameter StateParameter
        {
            get { return m_stateParameter; }
            set
            {
                ThrowIfFrozen();
                m_stateParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets the phase parameter.
        /// </summary>
        /// <value>The phase to used to evaluate any <see cref="Evaluator{T}"/> used in the definition.</value>
        public PropagationStageParameter PhaseParameter
        {
            get { return m_phaseParameter; }
            set
            {
                ThrowIfFrozen();
                m_phaseParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the computation of the initial conditions is performed at the time of creation,
        /// which adds a method call to the creation time.
        /// </summary>
        public bool ComputeInitialConditionsOnCreation
        {
            get { return m_computeInitialConditions; }
            set { m_computeInitialConditions = value; }
        }

        /// <summary>
        /// Gets the collection of all state elements that need to be propagated. If the desired result is that
        /// the position and velocity be created after the integration of the velocity, as is the common
        /// desire of users, the two state elements should be arranged in <see cref="ICollection{PropagationStateElement}"/>
        /// in the order indicating this intention.
        /// </summary>
        public ICollection<PropagationStateElement> IntegrationElements
        {
            get { return m_elements; }
        }

        /// <summary>
        /// Gets a collection of auxiliary elements which compute fields required for the propagation process.
        /// These elements are meant to store useful derived values that do not need to be integrated, but cannot
        /// merely be computed rapidly afterwards by evaluator.
        /// </summary>
        public ICollection<AuxiliaryStateElement> AuxiliaryElements
        {
            get { return m_auxiliary; }
        }

        /// <summary>
        /// Gets a collection of correctors which are used to check or modify the state after each state has been
        /// computed.
        /// </summary>
        public ICollection<PropagationStateCorrector> StateCorrectors
        {
            get { return m_correctors; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a new, immutable, numerical propagator instance containing allocated resources for propagating
        /// a trajectory.
        /// </summary>
        /// <returns>NumericalPropagator.</returns>
        /// <exception cref="PropertyInvalidException">
        /// </exception>
        public NumericalPropagator CreatePropagator()
        {
            return CreatePropagator(false);
        }

        /// <summary>
        /// Creates a new, immutable, numerical propagator instance containing allocated resources for propagating
        /// a trajectory.
        /// </summary>
        /// <param name="includeIntegrationInfo">if set to <c>true</c>, numeric integration information will
        /// be included in the propagator's report, if available.</param>
        /// <returns>NumericalPropagator.</returns>
        /// <exception cref="PropertyInvalidException">
        /// </exception>
        public NumericalPropagator CreatePropagator(bool includeIntegrationInfo)
        {
            return CreatePropagator(includeIntegrationInfo, new EvaluatorGroup());
        }

        /// <summary>
        /// Creates a new, immutable, numerical propagator instance containing allocated resources for propagating
        /// a trajectory.
        /// </summary>
        /// <param name="group">The group for the evaluators.</param>
        /// <returns>NumericalPropagator.</returns>
        /// <exception cref="PropertyInvalidException">
        /// </exception>
        public NumericalPropagator CreatePropagator(EvaluatorGroup group)
        {
            return CreatePropagator(false, group);
        }

        /// <summary>
        /// Creates a new, immutable, numerical propagator instance containing allocated resources for propagating
        /// a trajectory.
        /// </summary>
        /// <param name="includeIntegrationInfo">if set to <c>true</c>, numeric integration information will
        /// be included in the propagator's report, if available.</param>
        /// <param name="group">The group for the evaluators.</param>
        /// <returns>NumericalPropagator.</returns>
        /// <exception cref="PropertyInvalidException">
        /// </exception>
        public NumericalPropagator CreatePropagator(bool includeIntegrationInfo, EvaluatorGroup group)
        {
            // Checked first, because InitializeIntegrator clones the integrator.
            if (Integrator == null)
            {
                throw new PropertyInvalidException("Integrator", PropertyInvalidException.PropertyCannotBeNull);
            }

            // The converter from the state manager is used to lay out both the adaptive weights
            // and the integrator's initial state. All three must come from the same layout.
            PropagationStateConverter converter;
            PropagationStateManager manager = GetStateManager(group, out converter);
            double[] weights = GetAdaptiveWeights(converter);
            NumericalIntegrator integrator = InitializeIntegrator(manager, weights);
            // The integrator already holds the manager and its initial state at elapsed time 0.
            return new NumericalPropagator(integrator,
                                           manager,
                                           includeIntegrationInfo,
                                           converter,
                                           this.m_computeInitialConditions);
        }

        /// <summary>
        /// Creates a new, immutable, numerical propagator instance that does not compute auxiliary state.
        /// </summary>
        /// <returns>NumericalPropagator.</returns>
        public NumericalPropagator CreatePropagatorWithoutComputingAuxiliaryState()
        {
            return CreatePropagatorWithoutComputingAuxiliaryState(false);
        }

        /// <summary>
        /// Creates a new, immutable, numerical propagator instance that does not compute auxiliary state.
        /// </summary>
        /// <param name="includeIntegrationInfo">if set to <c>true</c>, numeric integration information will
        /// be included in the propagator's report, if available.</param>
        /// <returns>NumericalPropagator.</returns>
        public NumericalPropagator CreatePropagatorWithoutComputingAuxiliaryState(bool includeIntegrationInfo)
        {
            return CreatePropagatorWithoutComputingAuxiliaryState(includeIntegrationInfo, new EvaluatorGroup());
        }

        /// <summary>
        /// Creates a new, immutable, numerical propagator instance that does not compute auxiliary state.
        /// </summary>
        /// <param name="group">The group for the evaluators.</param>
        /// <returns>NumericalPropagator.</returns>
        public NumericalPropagator CreatePropagatorWithoutComputingAuxiliaryState(EvaluatorGroup group)
        {
            return CreatePropagatorWithoutComputingAuxiliaryState(false, group);
        }

        /// <summary>
        /// Creates a new, immutable, numerical propagator instance that does not compute auxiliary state.
        /// </summary>
        /// <param name="includeIntegrationInfo">if set to <c>true</c>, numeric integration information will
        /// be included in the propagator's report, if available.</param>
        /// <param name="group">The group for the evaluators.</param>
        /// <returns>NumericalPropagator.</returns>
        public NumericalPropagator CreatePropagatorWithoutComputingAuxiliaryState(bool includeIntegrationInfo, EvaluatorGroup group)
        {
            if (Integrator == null)
            {
                throw new PropertyInvalidException("Integrator", PropertyInvalidException.PropertyCannotBeNull);
            }

            PropagationStateConverter converter;
            PropagationStateManager manager = GetStateManager(group, out converter);
            double[] weights = GetAdaptiveWeights(converter);
            NumericalIntegrator integrator = InitializeIntegrator(manager, weights);
            // Passing false means initial conditions are never computed at creation here, whatever
            // ComputeInitialConditionsOnCreation is set to.
            return new NumericalPropagator(integrator,
                                           manager,
                                           includeIntegrationInfo,
                                           converter,
                                           false);
        }

        /// <summary>
        /// Works on a clone of the configured integrator. That way each propagator gets its own
        /// integrator state, and the definition's integrator is neither re-bound to this manager
        /// nor re-initialized.
        /// </summary>
        private NumericalIntegrator InitializeIntegrator(PropagationStateManager manager, double[] weights)
        {
            NumericalIntegrator integrator = (NumericalIntegrator)m_integrator.Clone(new CopyContext());
            integrator.SystemOfEquations = manager;
            // Only adaptive integrators take per-slot weights. For other integrators, the weights
            // computed by the caller are ignored.
            AdaptiveNumericalIntegrator adaptiveIntegrator = integrator as AdaptiveNumericalIntegrator;
            if (adaptiveIntegrator != null)
            {
                adaptiveIntegrator.AdaptiveWeights = weights;
            }
            // Integration starts at elapsed time 0, which is measured from Epoch. This call must
            // come after SystemOfEquations is set.
            integrator.Initialize(0.0, manager.InitialState);
            return integrator;
        }

        /// <summary>
        /// Gets the state manager created according to the specifications in this definition. 
        /// </summary>
        /// <returns>PropagationStateManager.</returns>
        internal PropagationStateManager GetStateManager()
        {
            EvaluatorGroup group = new EvaluatorGroup();
            return GetStateManager(group);
        }

        /// <summary>
        /// Gets the state manager created according to the specifications in this definition.
        /// </summary>
        /// <param name="group">The group for the evaluators.</param>
        /// <returns>PropagationStateManager.</returns>
        internal PropagationStateManager GetStateManager(EvaluatorGroup group)
        {
            PropagationStateConverter unused;
            return GetStateManager(group, out unused);
        }

        /// <summary>
        /// Gets the state manager created according to the specifications in this definition.
        /// </summary>
        /// <param name="group">The group for the evaluators.</param>
        /// <param name="converter">The converter.</param>
        /// <returns>PropagationStateManager.</returns>
        private PropagationStateManager GetStateManager(EvaluatorGroup group, out PropagationStateConverter converter)
        {
            // An unset epoch would leave elapsed time with no reference. The default JulianDate is
            // treated as unset.
            if (Epoch == default(JulianDate))
            {
                throw new PropertyInvalidException("Epoch", PropertyInvalidException.PropertyMustBeSet);
            }

            // A propagator with nothing to integrate cannot be built. Auxiliary elements and
            // correctors alone are not enough.
            if (m_elements.Count == 0)
            {
                throw new InvalidOperationException(PropertyInvalidException.PropertyCannotHaveZeroElements);
            }

            // This runs before any index is assigned, so a duplicate identification fails before
            // any evaluator is created.
            ThrowIfInvalidID();
            int lastDerivativeIndex;
            int totalInputDimension;
            int totalOutputDimension;
            List<int[]> stateOutputIndices;
            List<Motion<int[]>> numericalIndices = CreatePropagationStateElementIndices(out lastDerivativeIndex, out totalInputDimension, out totalOutputDimension, out stateOutputIndices);

            int totalAuxilliaryDimension;
            List<int[]> auxIndices = CreateAuxiliaryStateElementIndices(lastDerivativeIndex, out totalAuxilliaryDimension);

            converter = new PropagationStateConverter(group,
                                                      m_elements,
                                                      numericalIndices,
                                                      m_auxiliary,
                                                      auxIndices,
                                                      lastDerivativeIndex,
                                                      totalInputDimension,
                                                      totalOutputDimension,
                                                      totalAuxilliaryDimension,
                                                      stateOutputIndices);

            // The evaluators receive copies of the element lists. Later Add or Remove calls on
            // this definition therefore do not change an evaluator that has already been built.
            DerivativeEvaluator derivativesEvaluator = group.CreateEvaluator(CreateDerivativeEvaluator, new List<PropagationStateElement>(m_elements), stateOutputIndices);

            // Create auxiliary element evaluators.
            AuxiliaryEvaluator auxilliaryEvaluator = group.CreateEvaluator(CreateAuxiliaryEvaluator, new List<AuxiliaryStateElement>(m_auxiliary), auxIndices);

            // For each state element that provides a state updater, store the updater and its flattened
            // indices for later inclusion in the manager.
            List<IUpdatePriorToStep> updaters = new List<IUpdatePriorToStep>();
            List<int[]> updaterIndices = new List<int[]>();
            IUpdatePriorToStep updater;
            Motion<int[]> indexMotion;
            int order;
            int dimension;
            int[] flatIndices;
            int i, j;

            // Relies on numericalIndices[k] being the entry for m_elements[k]. Both were built by
            // walking m_elements in the same order.
            for (int k = 0; k < m_elements.Count; k++)
            {
                updater = m_elements[k].GetStateUpdater(group);
                if (updater != null)
                {
                    updaters.Add(updater);
                    indexMotion = numericalIndices[k];
                    order = indexMotion.Order;
                    dimension = indexMotion.Value.Length;
                    // Flattens the element's indices row by row, by derivative order. Entry i *
                    // dimension + j is component j of order i. For example, Dimension 3 with Order
                    // 1 gives {0,1,2, 3,4,5} when those are the slots. When an output-only row
                    // exists and the motion's Order counts it, that row is included too.
                    flatIndices = new int[(order + 1) * dimension];
                    for (i = 0; i <= order; i++)
                    {
                        for (j = 0; j < dimension; j++)
                        {
                            flatIndices[i * dimension + j] = indexMotion[i][j];
                        }
                    }
                    updaterIndices.Add(flatIndices);
                }
            }
            
            double[] initialState = GetInitialState(converter);
            int[] orders = GetOrders(converter);
            // We need to create the manager. It evaluates the derivatives.
            return new PropagationStateManager(group,
                                               m_stateParameter,
                                               m_phaseParameter,
                                               m_epoch,
                                               initialState,
                                               orders,
                                               converter,
                                               derivativesEvaluator,
                                               auxilliaryEvaluator,
                                               new List<PropagationStateCorrector>(m_correctors),
                                               updaters,
                                               updaterIndices);
        }

        /// <summary>
        /// Builds the per-slot derivative order array in the same component-grouped layout as the
        /// input indices. Each component's block counts down from Order to 1. For example,
        /// Dimension 3 and Order 2 give [2,1,2,1,2,1]. The array is sized to StateInputDimension,
        /// so that value must equal the sum of Dimension * Order over the elements, or the writes
        /// run past the end.
        /// </summary>
        private static int[] GetOrders(PropagationStateConverter entries)
        {
            int[] orderArray = new int[entries.StateInputDimension];
            int k = 0;
            for (int i = 0; i < entries.StateElements.Count; i++)
            {
                for (int j = 0; j < entries.StateElements[i].Dimension; j++)
                {
                    for (int ordLoop = entries.StateElements[i].Order; ordLoop >= 1; ordLoop--)
                    {
                        orderArray[k++] = ordLoop;
                    }
                }
            }
            return orderArray;
        }

        /// <summary>
        /// Copies each element's initial values for orders 0..Order-1 into the slots named by its
        /// StateIndices. A reported highest-derivative row is not copied, because the array covers
        /// only the input side. Any input slot not named by an index stays at 0.
        /// </summary>
        internal static double[] GetInitialState(PropagationStateConverter entries)
        {
            double[] initialState = new double[entries.StateInputDimension];
            for (int i = 0; i < entries.StateElements.Count; i++)
            {
                for (int ordLoop = 0; ordLoop < entries.StateElements[i].Order; ordLoop++)
                {
                    double[] values = entries.StateElements[i].InitialState[ordLoop];
                    for (int j = 0; j < entries.StateElements[i].Dimension; j++)
                    {
                        int index = entries.StateElements[i].StateIndices[ordLoop][j];
                        initialState[index] = values[j];
                    }
                }
            }

            return initialState;
        }

        /// <summary>
        /// Places each element's adaptive weights in the same slots as its initial state, so weight
        /// i applies to state entry i. As with the initial state, only the first Order rows of the
        /// weight motion are read.
        /// </summary>
        internal static double[] GetAdaptiveWeights(PropagationStateConverter entries)
        {
            double[] weights = new double[entries.StateInputDimension];

            for (int i = 0; i < entries.StateElements.Count; i++)
            {
                Motion<double[]> motion = entries.StateElements[i].AdaptiveWeights;
                for (int j = 0; j < entries.StateElements[i].Order; j++)
                {
                    for (int k = 0; k < entries.StateElements[i].Dimension; k++)
                    {
                        int index = entries.StateElements[i].StateIndices[j][k];
                        weights[index] = motion[j][k];
                    }
                }
            }

            return weights;
        }
        #endregion

        #region Definition Implementation
        /// <inheritdoc />
        /// <exception cref="NotSupportedException">Cloning the <see cref="IntegrationElements"/> or the <see cref="AuxiliaryElements"/> and the <see cref="StateCorrectors"/>
        /// requires that the concrete types of those objects be public, concrete types that include public default constructors.
        /// Since there are one or more concrete types that do not support cloning.  To implement cloning on such a type, override
        /// the DefinitionalObjectCollection InstantiateCollectionItem method to create a new instance of the concrete object.
        /// </exception>
        protected NumericalPropagatorDefinition(NumericalPropagatorDefinition existingInstance,
                                                CopyContext context)
            : base(existingInstance, context)
        {
            // If the context already maps the collection to a copy, that copy is used. Otherwise
            // the collection is cloned, so the new definition never shares a mutable collection
            // with the source.
            m_auxiliary = context.UpdateReference(existingInstance.m_auxiliary);
            if (ReferenceEquals(m_auxiliary, existingInstance.m_auxiliary))
            {
                m_auxiliary =
                    (DefinitionalObjectCollection<AuxiliaryStateElement>)existingInstance.m_auxiliary.Clone(context);
            }
            m_correctors = context.UpdateReference(existingInstance.m_correctors);
            if (ReferenceEquals(m_correctors, existingInstance.m_correctors))
            {
                m_correctors =
                    (DefinitionalObjectCollection<PropagationStateCorrector>)existingInstance.m_correctors.Clone(
                        context);
            }
            m_elements = context.UpdateReference(existingInstance.m_elements);
            if (ReferenceEquals(m_elements, existingInstance.m_elements))
            {
                m_elements =
                    (DefinitionalObjectCollection<PropagationStateElement>)existingInstance.m_elements.Clone(context);
            }
            m_epoch = existingInstance.m_epoch;
            m_computeInitialConditions = existingInstance.m_computeInitialConditions;
            // The integrator and parameters are only remapped, not cloned, so they may be shared
            // with the source. This is why the integrator is cloned when a propagator is created.
            m_integrator = context.UpdateReference(existingInstance.m_integrator);
            m_phaseParameter = context.UpdateReference(existingInstance.m_phaseParameter);
            m_stateParameter = context.UpdateReference(existingInstance.m_stateParameter);
        }

        /// <summary>
        /// Makes an exact copy or clone of this <see cref="NumericalPropagatorDefinition" />.
        /// </summary>
        /// <param name="context">The copy context.  This holds information on any other instances that may be being copied
        /// by the current operation.  It is used to allow the implementation to correctly update any
        /// references to objects that are pending a copy.</param>
        /// <returns>The object that was copied.</returns>
        /// <exception cref="NotSupportedException">Cloning the <see cref="IntegrationElements"/> or the <see cref="AuxiliaryElements"/> and the <see cref="StateCorrectors"/>
        /// requires that the concrete types of those objects be public, concrete types that include public default constructors.
        /// Since there are one or more concrete types that do not support cloning.  To implement cloning on such a type, override
        /// the DefinitionalObjectCollection InstantiateCollectionItem method to create a new instance of the concrete object.
        /// </exception>
        public override object Clone(CopyContext context)
        {
            return new NumericalPropagatorDefinition(this, context);
        }

        /// <inheritdoc />
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_auxiliary);
            enumerator.Enumerate(m_correctors);
            enumerator.Enumerate(m_elements);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // Hash arithmetic may overflow, and unchecked lets it wrap around instead of throwing.
            unchecked
            {
                return HashCode.Combine(1376726374,
                                        GetDefinitionHashCode(m_auxiliary),
                                        GetDefinitionHashCode(m_correctors),
                                        GetDefinitionHashCode(m_elements),
                                        m_epoch.GetHashCode(),
                                        m_computeInitialConditions.GetHashCode(),
                                        GetDefinitionHashCode(m_integrator),
                                        GetDefinitionHashCode(m_phaseParameter),
                                        GetDefinitionHashCode(m_stateParameter));
            }
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(DefinitionalObject other)
        {
            NumericalPropagatorDefinition that = other as NumericalPropagatorDefinition;
            if (that == null)
            {
                return false;
            }

            // The epoch is compared with IsIdentical to match the hash code, which uses the
            // epoch's own hash.
            return
                AreSameDefinition(m_auxiliary, that.m_auxiliary) &&
                AreSameDefinition(m_correctors, that.m_correctors) &&
                AreSameDefinition(m_elements, that.m_elements) &&
                m_epoch.IsIdentical(that.m_epoch) &&
                m_computeInitialConditions == that.m_computeInitialConditions &&
                AreSameDefinition(m_integrator, that.m_integrator) &&
                AreSameDefinition(m_phaseParameter, that.m_phaseParameter) &&
                AreSameDefinition(m_stateParameter, that.m_stateParameter);
        }

        /// <inheritdoc />
        protected override void FreezeAggregatedObjects()
        {
            // Only the three collections are frozen. The integrator and the parameters are not
            // frozen here.
            m_auxiliary.Freeze();
            m_correctors.Freeze();
            m_elements.Freeze();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds a state element to the propagator.
        /// </summary>
        /// <param name="stateElement">The state element.</param>
        public void Add(PropagationStateElement stateElement)
        {
            m_elements.Add(stateElement);
        }

        /// <summary>
        /// Adds an auxiliary element to the propagator.
        /// </summary>
        /// <param name="auxiliaryElement">The auxiliary element.</param>
        public void Add(AuxiliaryStateElement auxiliaryElement)
        {
            m_auxiliary.Add(auxiliaryElement);
        }

        /// <summary>
        /// Adds a state corrector to the propagator.
        /// </summary>
        /// <param name="corrector">The corrector.</param>
        public void Add(PropagationStateCorrector corrector)
        {
            m_correctors.Add(corrector);
        }

        /// <summary>
        /// Removes a state element from the propagator, if it exists.
        /// </summary>
        /// <param name="stateElement">The state element.</param>
        /// <returns><c>true</c> if the state element was removed, <c>false</c> otherwise.</returns>
        public bool Remove(PropagationStateElement stateElement)
        {
            return m_elements.Remove(stateElement);
        }

        /// <summary>
        /// Removes an auxiliary element from the propagator, if it exists.
        /// </summary>
        /// <param name="auxiliaryElement">The auxiliary element.</param>
        /// <returns><c>true</c> if the auxiliary element was removed, <c>false</c> otherwise.</returns>
        public bool Remove(AuxiliaryStateElement auxiliaryElement)
        {
            return m_auxiliary.Remove(auxiliaryElement);
        }

        /// <summary>
        /// Removes a corrector from the propagator, if it exists.
        /// </summary>
        /// <param name="corrector">The corrector.</param>
        /// <returns><c>true</c> if the corrector was removed, <c>false</c> otherwise.</returns>
        public bool Remove(PropagationStateCorrector corrector)
        {
            return m_correctors.Remove(corrector);
        }

        private DerivativeEvaluator CreateDerivativeEvaluator(EvaluatorGroup group,
                                                              List<PropagationStateElement> elements,
                                                              List<int[]> stateOutputIndices)
        {
            List<PropagationStateElementEvaluator> derivatives = new List<PropagationStateElementEvaluator>();
            List<int[]> indices = new List<int[]>();
            // An element with no derivative evaluator is left out. Its output indices are skipped
            // along with it, so derivatives[n] stays paired with indices[n].
            for (int i = 0; i < elements.Count; i++)
            {
                PropagationStateElementEvaluator eval = elements[i].GetDerivatives(group);
                if (eval != null)
                {
                    derivatives.Add(eval);
                    indices.Add(stateOutputIndices[i]);
                }
            }
            return new DerivativeEvaluator(group, derivatives, indices, m_stateParameter);
        }

        private AuxiliaryEvaluator CreateAuxiliaryEvaluator(EvaluatorGroup group,
                                                          List<AuxiliaryStateElement> auxiliary,
                                                          List<int[]> auxiliaryIndices)
        {
            List<AuxiliaryStateElementEvaluator> derivatives = new List<AuxiliaryStateElementEvaluator>();
            List<int[]> indices = new List<int[]>();
            // Every auxiliary element must supply an evaluator. There is no null filter here,
            // unlike the derivative case.
            for (int j = 0; j < auxiliary.Count; j++)
            {
                AuxiliaryStateElementEvaluator eval = auxiliary[j].GetEvaluator(group, auxiliaryIndices[j]);
                derivatives.Add(eval);
                indices.Add(auxiliaryIndices[j]);
            }
            return new AuxiliaryEvaluator(group, derivatives, indices, m_stateParameter);
        }

        /// <summary>
        /// Lays out the state array for the integrated elements. The input side holds, for each
        /// element in turn, Dimension * Order slots. Within one element the slots are grouped by
        /// component, not by derivative order. For example, an element with Dimension 3 and Order 2
        /// that starts at slot 0 takes slots 0..5. Component 0 uses slots 0 and 1, component 1 uses
        /// 2 and 3, and component 2 uses 4 and 5. So elementIndices[0] is {0,2,4} and
        /// elementIndices[1] is {1,3,5}. Any change to this ordering must also change GetOrders,
        /// which assumes the same grouping.
        /// </summary>
        private List<Motion<int[]>> CreatePropagationStateElementIndices(out int lastDerivativeIndex, out int totalInputDimension, out int totalOutputDimension, out List<int[]> stateOutputIndices)
        {
            // First, do an initial pass over the declared elements to compute lastDerivativeIndex,
            // which represents the one-past-the-highest index in the state array.
            lastDerivativeIndex = 0;
            foreach (PropagationStateElement element in m_elements)
            {
                // After this loop, lastDerivativeIndex equals the total input size. Output-only
                // slots and auxiliary slots are placed from here on, so they never overlap the
                // integrated slots.
                lastDerivativeIndex += element.Dimension * element.Order;
            }

            // Now generate a numeric index for each of the elements being integrated, along with
            // the set of state output indices used in the computation of the derivative vector.
            List<Motion<int[]>> numericalIndices = new List<Motion<int[]>>();
            totalInputDimension = 0;
            totalOutputDimension = 0;
            stateOutputIndices = new List<int[]>();
            foreach (PropagationStateElement element in m_elements)
            {
                // This is one less than the element's first input slot. It is the base used below
                // to find each component's highest integrated slot.
                int weightIndex = totalInputDimension - 1;
                // When the highest derivative is also reported, the element gets one extra row of
                // indices. That row sits past the input side, so it adds to the array length but
                // not to the input dimension.
                int trueOrder = element.IncludeHighestDerivativeInOutput ? element.Order + 1 : element.Order;
                int[][] elementIndices = new int[trueOrder][];
                for (int i = 0; i < element.Order; i++)
                {
                    elementIndices[i] = new int[element.Dimension];
                }

                // Fill in the numeric indices that go on the input side.
                for (int j = 0; j < element.Dimension; j++)
                {
                    for (int derivativeLoop = 0;
                         derivativeLoop < element.Order;
                         derivativeLoop++)
                    {
                        elementIndices[derivativeLoop][j] =
                            totalInputDimension++;
                    }
                }

                // Fill in the numeric indices that go on the output side.
                if (element.IncludeHighestDerivativeInOutput)
                {
                    elementIndices[element.Order] = new int[element.Dimension];
                    for (int j = 0; j < element.Dimension; j++)
                    {
                        // These slots come from the shared counter past the input side, not from
                        // totalInputDimension. Two elements that both report their highest
                        // derivative therefore get consecutive blocks there, in element order.
                        elementIndices[element.Order][j] = lastDerivativeIndex++;
                    }
                }

                numericalIndices.Add(new Motion<int[]>(elementIndices));

                // Now generate the array of state output indices. These indicate which entries in
                // the derivative array need to be updated, detailing the actual outputs from the
                // derivative computation.
                int[] indices = new int[element.Dimension];
                for (int j = 0; j < element.Dimension; j++)
                {
                    // This selects the last slot of each component's block. That is the slot for
                    // the highest integrated order, where the derivative result is written. With
                    // Dimension 3, Order 2 and a first slot of 0, weightIndex is -1 and the
                    // indices are 1, 3 and 5. With Order 1 and a first slot of s, they are s, s+1,
                    // s+2 and so on.
                    indices[j] = weightIndex + (j + 1) * element.Order;
                }

                // The output dimension counts one value per component, whatever the order. For
                // example, two elements of Dimension 3 give 6.
                totalOutputDimension += element.Dimension;
                stateOutputIndices.Add(indices);
            }
            return numericalIndices;
        }

        /// <summary>
        /// Gives each auxiliary element a contiguous block of Dimension * (Order + 1) slots,
        /// starting at lastDerivativeIndex. That value already includes any reported
        /// highest-derivative slots. For example, with lastDerivativeIndex 6 and an auxiliary
        /// element of Dimension 2 and Order 0, the element gets slots 6 and 7, and the total
        /// auxiliary dimension is 2. With no auxiliary elements the list is empty and the total is
        /// 0.
        /// </summary>
        private List<int[]> CreateAuxiliaryStateElementIndices(int lastDerivativeIndex, out int totalAuxiliaryDimension)
        {
            List<int[]> updaterIndices = new List<int[]>();
            int counter = lastDerivativeIndex;
            foreach (AuxiliaryStateElement element in m_auxiliary)
            {
                int[] indices = new int[element.Dimension * (element.Order + 1)];
                for (int i = 0; i < indices.Length; i++)
                {
                    indices[i] = counter++;
                }
                updaterIndices.Add(indices);
            }
            totalAuxiliaryDimension = counter - lastDerivativeIndex;

            return updaterIndices;
        }

        /// <summary>
        /// Identifications must be unique across state elements and auxiliary elements together.
        /// The shared list makes an auxiliary element that reuses a state element's ID fail. The
        /// error message reports the first repeated ID. Two null IDs also count as a repeat,
        /// because List.Contains finds null.
        /// </summary>
        private void ThrowIfInvalidID()
        {
            string id = null;
            bool brokenRules = false;
            List<string> ids = new List<string>();
            foreach (PropagationStateElement element in m_elements)
            {
                id = element.Identification;
                brokenRules = ids.Contains(id);
                if (brokenRules)
                {
                    break;
                }
                ids.Add(id);
            }

            // The auxiliary pass is skipped once a repeat has been found, so that id still holds
            // the offending value for the message.
            if (!brokenRules)
            {
                foreach (AuxiliaryStateElement element in m_auxiliary)
                {
                    id = element.Identification;
                    brokenRules = ids.Contains(id);
                    if (brokenRules)
                    {
                        break;
                    }
                    ids.Add(id);
                }
            }

            if (brokenRules)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ModelsLocalization.ElementIDInvalid, id));
            }
        }

        private class DerivativeEvaluator : Evaluator<bool>
        {
            private List<int[]>                                                  m_indices;
            private List<PropagationStateElementEvaluator>                       m_derivatives;
            private ParameterEvaluator<PropagationEvaluationInformation>             m_dataEval;

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                get
                {
                    return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_derivatives) &&
                        m_dataEval.IsThreadSafe;
                }
            }

            public override bool IsTimeVarying
            {
                get
                {
                    return EvaluatorHelper.EvaluatorCollectionIsTimeVarying(m_derivatives) || m_dataEval.IsTimeVarying;
                }
            }
            public DerivativeEvaluator(EvaluatorGroup group, 
                                       List<PropagationStateElementEvaluator> derivatives, 
                                       List<int[]> indices, 
                                       PropagationStateParameter parameter)
            {
                m_derivatives = derivatives;
                m_indices = indices;
                m_dataEval = parameter.GetEvaluator(group);
            }

            /// <inheritdoc />
            protected DerivativeEvaluator(DerivativeEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_indices = context.UpdateReference(existingInstance.m_indices);
                // The list is copied so that updating references for the copy does not replace
                // entries in the source evaluator's list.
                m_derivatives = new List<PropagationStateElementEvaluator>(existingInstance.m_derivatives);
                m_dataEval = existingInstance.m_dataEval;
                UpdateEvaluatorReferences(context);
            }
            
            /// <summary>
            /// Each element evaluator writes only through a view limited to its own output indices
            /// in the shared derivative array. That shared array comes from the state parameter's
            /// current evaluation information.
            /// </summary>
            public override bool Evaluate(JulianDate date)
            {
                PropagationEvaluationInformation info = m_dataEval.Evaluate(date);
                double[] flattenedDerivatives = info.Derivatives;
                for (int i = 0; i < m_derivatives.Count; i++)
                {
                    PropagationStateArray stateArray = new PropagationStateArray(flattenedDerivatives, m_indices[i]);
                    m_derivatives[i].AddDerivatives(date, info.DerivativeMode, stateArray);
                }
                return true;
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_dataEval = context.UpdateReference(m_dataEval);
                EvaluatorHelper.UpdateCollectionReferences(m_derivatives, context);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return EvaluatorHelper.IsAvailable(date, m_derivatives) && m_dataEval.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_derivatives).Intersect(
                    m_dataEval.GetAvailabilityIntervals(consideredIntervals));
            }

            public override object Clone(CopyContext context)
            {
                return new DerivativeEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                EvaluatorHelper.Dispose(m_derivatives, disposing);

                if (disposing)
                {
                    m_dataEval.Dispose();
                }
            }
        }

        private class AuxiliaryEvaluator : Evaluator<bool>
        {
            private List<int[]>                                                  m_indices;
            private List<AuxiliaryStateElementEvaluator>                         m_auxEvals;
            private ParameterEvaluator<PropagationEvaluationInformation>         m_dataEval;

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                get
                {
                    return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_auxEvals) &&
                        m_dataEval.IsThreadSafe;
                }
            }

            public override bool IsTimeVarying
            {
                get
                {
                    return EvaluatorHelper.EvaluatorCollectionIsTimeVarying(m_auxEvals) || m_dataEval.IsTimeVarying;
                }
            }
            public AuxiliaryEvaluator(EvaluatorGroup group, 
                                      List<AuxiliaryStateElementEvaluator> derivatives, 
                                      List<int[]> indices, 
                                      PropagationStateParameter parameter)
            {
                m_auxEvals = derivatives;
                m_indices = indices;
                m_dataEval = parameter.GetEvaluator(group);
            }

            /// <inheritdoc />
            protected AuxiliaryEvaluator(AuxiliaryEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_indices = context.UpdateReference(existingInstance.m_indices);
                // The list is copied so that updating references for the copy does not replace
                // entries in the source evaluator's list.
                m_auxEvals = new List<AuxiliaryStateElementEvaluator>(existingInstance.m_auxEvals);
                m_dataEval = existingInstance.m_dataEval;
                UpdateEvaluatorReferences(context);
            }
            
            /// <summary>
            /// Auxiliary values are written into the shared state array at each element's auxiliary
            /// slots.
            /// </summary>
            public override bool Evaluate(JulianDate date)
            {
                double[] state = m_dataEval.Evaluate(date).State;
                
                for (int i = 0; i < m_auxEvals.Count; i++)
                {
                    PropagationStateArray stateArray = new PropagationStateArray(state, m_indices[i]);
                    m_auxEvals[i].ComputeAuxiliary(date, stateArray);
                }
                return true;
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                EvaluatorHelper.UpdateCollectionReferences(m_auxEvals, context);
                m_dataEval = context.UpdateReference(m_dataEval);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return EvaluatorHelper.IsAvailable(date, m_auxEvals) && m_dataEval.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_auxEvals).Intersect(
                    m_dataEval.GetAvailabilityIntervals(consideredIntervals));
            }

            public override object Clone(CopyContext context)
            {
                return new AuxiliaryEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                EvaluatorHelper.Dispose(m_auxEvals, disposing);

                if (disposing)
                {
                    m_dataEval.Dispose();
                }
            }
        }
        #endregion
        private JulianDate m_epoch;
        private NumericalIntegrator m_integrator;
        private DefinitionalObjectCollection<PropagationStateElement> m_elements;
        private DefinitionalObjectCollection<PropagationStateCorrector> m_correctors;
        private DefinitionalObjectCollection<AuxiliaryStateElement> m_auxiliary;
        private PropagationStateParameter m_stateParameter = PropagationStateParameter.DefaultInstance;
        private PropagationStageParameter m_phaseParameter = PropagationStageParameter.DefaultInstance;
        private bool m_computeInitialConditions;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericalPropagatorDefinition" /> class.
        /// </summary>
        public NumericalPropagatorDefinition()
        {
            m_elements = new DefinitionalObjectCollection<PropagationStateElement>();
            m_auxiliary = new DefinitionalObjectCollection<AuxiliaryStateElement>();
            m_correctors = new DefinitionalObjectCollection<PropagationStateCorrector>();
            // New definitions compute initial conditions at creation unless this is turned off.
            m_computeInitialConditions = true;
        }
    }
}
