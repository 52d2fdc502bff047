using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// Defines a state transition matrix (Phi) which maps state deviations for state variables
    /// from time t to time t+dt, or stated another way, defines how state deviations change
    /// with time. Conceptually, this class is designed to handle <see cref="PropagationState"/>s
    /// instances with a single <see cref="PropagationStateArray"/> instance, where the state array
    /// contains all of the <see cref="StateParameter"/>s and the <see cref="ConsiderParameter"/>s each
    /// record the dependencies of the state array on the solve-for and consider parameters. This is
    /// not an architectural requirement for state transition matrices, it is simply a convention
    /// that is useful for understanding the specific state transition matrices defined here within
    /// the context of the overall propagation framework.
    /// Also defines the propagation constants, the initial state transition matrix and the
    /// initial consider transition matrix.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A <see cref="StateTransitionMatrix"/> is frequently integrated along with the propagation
    /// of other propagation state elements, such as the propagation state vector or various decorations
    /// such as the fuel mass. However, the distinction between the state transition matrix and these
    /// other elements is that they are rarely used to define closure models. Instead, the state
    /// transition matrix is used primarily as a part of the process of defining the uncertainty
    /// models for an object. It is actually used in this way to define reachability during maneuver
    /// planning (using delta-V uncertainty), collision avoidance (Pc computation), and of course
    /// the Estimation component libraries (covariance computation). The 'close loop' between maneuver
    /// estimation and maneuver planning (performing maneuver estimation, predicting uncertainties, and
    /// assessing the accuracy of these predictions by including the maneuvers into the estimate)
    /// requires that we be able to compute the state transition matrix over the course of a maneuver;
    /// on this basis, although there are very few closure models that require this propagation state
    /// element type, this class is used through the definition of a variety of maneuver models.
    /// </para>
    /// <para>
    /// The state transition matrix can be defined in terms of only <see cref="StateParameter"/>s,
    /// only <see cref="ConsiderParameter"/>s, or both. State parameters are used in the same way as
    /// <see cref="PropagationStateVector"/> state parameters. The corresponding
    /// <see cref="StateDerivative"/> must be specified for these elements which must be of type
    /// <see cref="IPartialDifferentiable"/>, e.g. any property of a <see cref="DefinitionalObject"/>
    /// that implements <see cref="IPartialDifferentiable"/>. They can be added to the instance
    /// by calling <see cref="AddStateParameter"/>. Consider parameters are more flexible; they can
    /// be any element of type <see cref="IPartialDifferentiable"/> with non-zero dimension, and can
    /// be added to the instance by calling <see cref="AddConsiderParameter"/>.
    /// </para>
    /// <para>
    /// The state transition matrix propagates partial derivatives over time; at a given <see cref="JulianDate"/>
    /// instance, the state transition matrix Phi represents the partial derivatives of the <see cref="StateParameter"/>s
    /// with respect to the state parameters at a previous time. Conceptually, the instance maintains a
    /// square array with length <see cref="Dimension"/>, where the first <see cref="StateDimension"/> rows
    /// and columns correspond to the set of state parameters <see cref="StateParameter"/>s in the array, and
    /// the remaining rows and columns correspond to consider parameters. Given the matrix Phi(t) and a
    /// previous Phi(t-dt), this defines how a perturbation of the state variables at time t-dt propagate
    /// forward to time t.
    /// </para>
    /// <para>
    /// <see cref="StateTransitionMatrix"/> instances are used in the context of a
    /// <see cref="PropagationState"/>. Together, these elements provide a useful way of defining uncertainties
    /// associated with a <see cref="PropagationDefinition"/> using the machinery and models that are already
    /// defined. In addition to calculating Phi, extracting matrices <see cref="IntegrationDynamicMatrix"/>,
    /// <see cref="InitialStateTransitionMatrix"/>, and <see cref="InitialConsiderTransitionMatrix"/>
    /// enables the calculation of uncertainty metrics like covariance and delta-V uncertainty over time.
    /// See <see cref="ComputingStateTransitionMatrices"/> and the rest of the <see cref="Propagators"/> for
    /// details on how to use this class for that purpose.
    /// </para>
    /// <para>
    /// Instances of <see cref="StateTransitionMatrix"/> can also be added to a <see cref="PropagationDefinition"/>
    /// to be integrated alongside other propagation state elements such as a <see cref="PropagationStateVector"/>.
    /// The complexity of state transition matrices can make it challenging to understand how to integrate this
    /// element and the best practices associated with it, but several coding examples demonstrate how to
    /// do this this and use the results. Of particular relevance are <strong>Computing State Transition
    /// Matrix During Maneuver</strong> and <strong>Maneuver Estimation Using State Transition Matrix</strong>
    /// as they show how to add <see cref="StateTransitionMatrix"/> instances to the propagation framework
    /// using maneuver models and demonstrate some of the ways that the array is used to support capconversion
    /// processes. When this class is integrated along with other elements, all of the inputs are
    /// gathered into the same <see cref="PropagationStateArray"/> and all of the closures updated at once.
    /// Notice that it is not necessary to manage the propagation state array manually in order to gain
    /// this 'packaging' of the inputs; instead, propagators can be configured to take parameters not as
    /// a single integer but as an array of integers, corresponding to the indices of the input. This
    /// also allows multiple propagators to be defined along with some outside caching process to
    /// efficiently reuse the computations, which is the approach use by most closures models in the
    /// <see cref="Maneuvers"/> that support propagation of the state transition matrix.
    /// </para>
    /// </remarks>
    public class StateTransitionMatrix
        : PropagationStateElement
    {
        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        public StateTransitionMatrix()
        {
            m_matrix = new DynamicMatrixPropagationParameter();
            m_stateParameters = new List<IPartialDifferentiable>();
            m_stateDerivatives = new List<IPartialDifferentiable>();
            m_considerParameters = new List<IPartialDifferentiable>();
            m_transitionType = TransitionType.EpochTransition;
            // The hash code suffix gives a default identification per instance; GetConverter and
            // GetDerivatives require it to be non-empty.
            Identification = "StateTransitionMatrix" + (this.GetHashCode()).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copy constructor used when cloning an existing instance to copy its configuration.
        /// </summary>
        /// <param name="existingInstance"> Instance from which to copy.</param>
        /// <param name="context">The clone operation context.</param>
        protected StateTransitionMatrix(StateTransitionMatrix existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_dimensionConsider = existingInstance.m_dimensionConsider;
            m_dimensionState = existingInstance.m_dimensionState;
            m_initialConsiderMatrix = context.UpdateReference(existingInstance.m_initialConsiderMatrix);
            m_initialStateMatrix = context.UpdateReference(existingInstance.m_initialStateMatrix);
            m_transitionType = existingInstance.m_transitionType;
            m_considerParameters= context.UpdateReference(existingInstance.m_considerParameters);
            // When the context did not remap the list it comes back as the same reference, so a
            // fresh copy is made to keep the clone from sharing and mutating the source's list.
            if (ReferenceEquals(m_considerParameters, existingInstance.m_considerParameters))
            {
                m_considerParameters = new List<IPartialDifferentiable>(existingInstance.m_considerParameters);
            }

            m_stateDerivatives = context.UpdateReference(existingInstance.m_stateDerivatives);
            if (ReferenceEquals(m_stateDerivatives, existingInstance.m_stateDerivatives))
            {
                m_stateDerivatives = new List<IPartialDifferentiable>(existingInstance.m_stateDerivatives);
            }

            m_stateParameters = context.UpdateReference(existingInstance.m_stateParameters);
            if (ReferenceEquals(m_stateParameters, existingInstance.m_stateParameters))
            {
                m_stateParameters = new List<IPartialDifferentiable>(existingInstance.m_stateParameters);
            }
            
            m_matrix = context.UpdateReference(existingInstance.m_matrix);
            if (ReferenceEquals(m_matrix, existingInstance.m_matrix))
            {
                // The integrated matrix is cloned unless the context already mapped it, so a clone
                // never resizes the source's matrix.
                m_matrix = (DynamicMatrixPropagationParameter) existingInstance.m_matrix.Clone(context);
            }
        }

        #region Properties

        /// <summary>
        /// Gets the order of the propagation state element. As an example, if this PropagationStateElement
        /// is a simple DynamicMatrix, then order = 1. If it is the jerk of an acceleration model,
        /// order = 3.
        /// </summary>
        /// <value>The order of the propagation state element.</value>
        public override int Order
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets the length of the array described by this <see cref="StateTransitionMatrix"/>.
        /// </summary>
        /// <value>The length of the array described by this <see cref="StateTransitionMatrix"/>.</value>
        public override int Dimension
        {
            // Number of flattened entries; e.g. 6 state and 2 consider give 8 * 8 = 64.
            get { return LinearDimension * LinearDimension; }
        }

        /// <summary>
        /// Gets the number of rows and columns in the square matrix.
        /// </summary>
        /// <value> The number of rows and columns in the square matrix. </value>
        public int LinearDimension
        {
            get { return m_dimensionState + m_dimensionConsider; }
        }

        /// <summary>
        /// Gets the dimension of the state component.
        /// </summary>
        /// <value>
        /// The dimension of the state component.
        /// </value>
        public int StateDimension
        {
            get { return m_dimensionState; }
            private set
            {
                ThrowIfFrozen();
                m_dimensionState = value;
                // Both row and column dimensions are reset on every change so the integrated
                // matrix stays square with side StateDimension + ConsiderDimension.
                m_matrix.RowDimension = LinearDimension;
                m_matrix.ColumnDimension = LinearDimension;
            }
        }

        /// <summary>
        /// Gets the number of state parameters defined for this state transition matrix.
        /// </summary>
        /// <value>
        /// The number of state parameters defined for this state transition matrix.
        /// </value>
        public int NumberOfStateParameters
        {
            get { return m_stateParameters.Count; }
        }

        /// <summary>
        /// Gets the dimension of the consider component.
        /// </summary>
        /// <value>
        /// The dimension of the consider component.
        /// </value>
        public int ConsiderDimension
        {
            get { return m_dimensionConsider; }
            private set
            {
                ThrowIfFrozen();
                m_dimensionConsider = value;
                m_matrix.RowDimension = LinearDimension;
                m_matrix.ColumnDimension = LinearDimension;
            }
        }

        /// <summary>
        /// Gets the number of consider parameters defined for this state transition matrix.
        /// </summary>
        /// <value>
        /// The number of consider parameters defined for this state transition matrix.
        /// </value>
        public int NumberOfConsiderParameters
        {
            get { return m_considerParameters.Count; }
        }

        /// <summary>
        /// Gets or sets how the state transition matrix should be updated as part
        /// of the integration process. Transition type EpochTransition indicates that the state transition
        /// matrix is to be propagated normally; Identity indicates that the state transition matrix is
        /// to be 'reset' to the identity matrix at the beginning of the step, to avoid accumulating
        /// integration errors into the STM which is not appropriate for stiff systems.
        /// </summary>
        /// <value>
        /// How the state transition matrix should be updated as part of the integration process.
        /// </value>
        /// <exception cref="InvalidOperationException">This <see cref="StateTransitionMatrix"/> instance
        /// is <see cref="DefinitionalObject.IsFrozen">frozen</see>.</exception>
        public TransitionType TransitionType
        {
            get { return m_transitionType; }
            set
            {
                ThrowIfFrozen();
                m_transitionType = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="PropagationStateParameter"/> that can be integrated to provide an
        /// instance of the type of this matrix.
        /// </summary>
        /// <value>
        /// A <see cref="PropagationStateParameter"/> that can be integrated to provide an
        /// instance of the type of this matrix.
        /// </value>
        public override PropagationStateParameter StateParameter
        {
            get { return m_matrix.StateParameter; }
            set { m_matrix.StateParameter = value; }
        }


        /// <summary>
        /// Gets the dynamic matrix propagation parameter used internally to integrate this propagation state element.
        /// </summary>
        /// <value>
        /// The dynamic matrix propagation parameter used internally to 
        /// integrate this propagation state element.
        /// </value>
        public DynamicMatrix IntegrationDynamicMatrix
        {
            get { return m_matrix; }
        }

        /// <summary>
        /// Gets or sets the initial state transition matrix, as a sub-matrix (if this member has been set).
        /// If null, then this is assumed to the identity matrix.
        /// </summary>
        /// <value> The initial state transition matrix, as a sub-matrix (if this member has been set).</value>
        public Matrix InitialStateTransitionMatrix
        {
            get { return m_initialStateMatrix; }
            set
            {
                ThrowIfFrozen();
                m_initialStateMatrix = value;
            }
        }

        /// <summary>
        /// Gets or sets the initial consider parameter transition matrix, as a sub-matrix (if this member has been set).
        /// If null, then this is assumed to the identity matrix.
        /// </summary>
        /// <value> The initial consider parameter consider parameter transition matrix, as a sub-matrix (if this member
        /// has been set).</value>
        public Matrix InitialConsiderTransitionMatrix
        {
            get { return m_initialConsiderMatrix; }
            set
            {
                ThrowIfFrozen();
                m_initialConsiderMatrix = value;
            }
        }

        #endregion

        /// <summary>
        /// Clones this <see cref="StateTransitionMatrix"/> instance via a
        /// <see cref="StateTransitionMatrix(StateTransitionMatrix,CopyContext)"/>
        /// constructor
        /// </summary>
        /// <returns>A clone of this instance. </returns>
        public override object Clone(CopyContext context)
        {
            return new StateTransitionMatrix(this, context);
        }

        /// <summary>
        /// Enumerates all objects that this instance depends on, except for those that
        /// are the <see cref="DefinitionalObject.Parent"/> of this instance or are reachable by
        /// calling the <see cref="DefinitionalObject.Parent"/> of any object
        /// that is enumerated by this method. The content of the enumeration must be the same
        /// so long as the value of the <see cref="DefinitionalObject.IsFrozen"/> property is
        /// unchanged. Implementors are expected to call the appropriate method on the passed
        /// <see cref="DependencyEnumerator"/> instance to enumerate their specific dependencies.
        /// </summary>
        /// <param name="enumerator">
        /// The enumerator to which to add this instance's dependencies. Null values in the enumeration are allowed.
        /// </param>
        protected override void EnumerateDependenciesOfPropagationStateElementDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObjectCollection(m_considerParameters);
            enumerator.Enumerate(m_initialConsiderMatrix);
            enumerator.Enumerate(m_initialStateMatrix);
            enumerator.Enumerate(m_matrix);
            enumerator.EnumerateAnyObjectCollection(m_stateDerivatives);
            enumerator.EnumerateAnyObjectCollection(m_stateParameters);
        }

        /// <summary>
        /// Computes the hash code for this instance, based on the values of its properties that
        /// would be validated by a call to <see cref="DefinitionalObject.CheckForSameDefinition"/>.
        /// Called by <see cref="DefinitionalObject.GetDefinitionHashCode"/> and so will only be
        /// called when this instance is <see cref="DefinitionalObject.IsFrozen">frozen</see>.
        /// </summary>
        /// <returns>The computed hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // Includes every field compared by CheckForSameDefinition so equal definitions always
            // hash alike.
            return HashCode.Combine(-15877287, m_dimensionConsider.GetHashCode(), m_dimensionState.GetHashCode(),
                                    GetDefinitionHashCode(m_initialConsiderMatrix),
                                    GetDefinitionHashCode(m_initialStateMatrix),
                                    GetDefinitionHashCode(m_matrix),
                                    m_transitionType.GetHashCode(),
                                    GetCollectionHashCode(m_considerParameters),
                                    GetCollectionHashCode(m_stateDerivatives),
                                    GetCollectionHashCode(m_stateParameters));
        }

        /// <summary>
        /// Determines whether this instance has the same definition as a specified object.
        /// Called by <see cref="DefinitionalObject.AreSameDefinition"/> and so will only be
        /// called when the instances' hash codes, supplied by calls to
        /// <see cref="DefinitionalObject.GetDefinitionHashCode(System.Int32)"/>, are the same.
        /// </summary>
        /// <param name="other">The object to compare to the current object.</param>
        /// <returns>Whether this instance has the same definition as the specified object.</returns>
        protected override bool CheckForSameDefinition(PropagationStateElement other)
        {
            StateTransitionMatrix stm = other as StateTransitionMatrix;
            return stm != null && m_dimensionConsider == stm.m_dimensionConsider
                   && m_dimensionState == stm.m_dimensionState
                   && AreSameDefinition(m_initialConsiderMatrix, stm.m_initialConsiderMatrix)
                   && AreSameDefinition(m_initialStateMatrix, stm.m_initialStateMatrix)
                   && AreSameDefinition(m_matrix, stm.m_matrix)
                   && AreSameDefinition(m_transitionType, stm.m_transitionType)
                   && CollectionItemsAreSameDefinition(m_considerParameters, stm.m_considerParameters)
                   && CollectionItemsAreSameDefinition(m_stateDerivatives, stm.m_stateDerivatives)
                   && CollectionItemsAreSameDefinition(m_stateParameters, stm.m_stateParameters);
        }

        /// <summary>
        /// Freezes all objects that are aggregated by this instance and will not themselves be
        /// enumerated by calls to <see cref="DefinitionalObject.EnumerateDependencies"/>.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method is just called by <see cref="DefinitionalObject.Freeze"/> after
        /// this instance has been frozen but before the aggregated objects are enumerated.
        /// Since the aggregated objects must themselves be frozen, they would always be
        /// enumerated after a call to <c>Freeze</c>.  By overriding this method, we can
        /// just freeze them here, and this instance won't be considered frozen until its
        /// aggregates are too.  Implementors of this abstract class in .NET 4.0 may consider
        /// using Lazy&lt;T&gt; or annotating the items with FreezeDepthAttribute instead.
        /// </para>
        /// <para>
        /// In the overriding class, do not call this method directly.  It will be called when appropriate
        /// because you participate in the aggregate objects' initialization.
        /// </para>
        /// </remarks>
        protected override void FreezeAggregatedObjects()
        {
            // Only the matrix is frozen here; the other members are reached through dependency
            // enumeration.
            m_matrix.Freeze();
        }

        #region State Parameter Management

        /// <summary>
        /// Adds a state parameter as part of the state component of this state transition matrix. 
        /// The corresponding state derivative must also be provided, along with a dimension
        /// sizer function that will return the dimension of the state parameters that could
        /// be added to the SolveForArray whenever this dimension sizer function is evaluated.
        /// (These dimension sizers will be evaluated many times as this object is used, hence
        /// they are needed rather than static dimension values).
        ///</summary>
        /// <remarks>
        /// <para>
        /// The order in which the state parameters are added to this instance is very pertinent.  The state
        /// component of the array is based on this order, so the array elements that are defined by certain
        /// state parameters are influenced by when they were added.  The resulting arrays can help with later
        /// state parameter manipulations.
        /// </para>
        /// <para>
        /// <see cref="StateParameter"/> instances added to this <see cref="StateTransitionMatrix"/> must implement
        /// <see cref="IPartialDifferentiable"/> so that the partial derivatives from the state transition matrix
        /// can be converted from the rates of other closures to the rates for
        /// <see cref="StateParameter"/>s. This process is automatic for custom closure models so long
        /// as those models return the correct partial derivatives for a given instance.
        /// </para>
        /// </remarks>
        /// <param name="stateParameter"> The state parameter to be added. Must not be null.</param>
        /// <param name="stateDerivative"> The state derivative corresponding to the state parameter. Must not be null.</param>
        /// <exception cref="ArgumentNullException">when stateParameter or stateDerivative is null</exception>
        /// <exception cref="InvalidOperationException">This <see cref="StateTransitionMatrix"/> instance
        /// is <see cref="DefinitionalObject.IsFrozen">frozen</see>.</exception>
        /// <exception cref="InvalidOperationException">when stateParameter.Dimension does not equal stateDerivative.Dimension</exception>
        /// <exception cref="InvalidOperationException">when indexOfStateParameter says that stateParameter is already in the collection of state parameters in the state transition matrix</exception>
        public void AddStateParameter(IPartialDifferentiable stateParameter, IPartialDifferentiable stateDerivative)
        {
            if (stateParameter == null)
                throw new ArgumentNullException("stateParameter");
            if (stateDerivative == null)
                throw new ArgumentNullException("stateDerivative");
            if (stateParameter.Dimension != stateDerivative.Dimension)
                throw new InvalidOperationException(ModelsLocalization.StateParameterAndDerivativeDimensionMismatch);
            // Uniqueness is by reference, so two equal but distinct parameter objects are both
            // accepted.
            if (IndexOfStateParameter(stateParameter) >= 0)
                throw new InvalidOperationException(ModelsLocalization.StateParametersMustBeUnique);

            // Parameters and derivatives are appended together so their indices always stay
            // paired; RemoveStateParameterAt removes both at the same index.
            m_stateParameters.Add(stateParameter);
            m_stateDerivatives.Add(stateDerivative);

            // Goes through the setter, which checks frozen state and resizes the matrix to
            // LinearDimension squared, only after the lists were changed; when frozen it throws
            // after the lists were already modified.
            StateDimension += stateParameter.Dimension;
        }
        
        /// <summary>
        /// Gets the state parameter stored at the specified index, in the order of the array as it was when
        /// these state parameters were added.
        /// </summary>
        /// <param name="index">index of which state parameter to examine.</param>
        /// <returns>state parameter at the specified index.</returns>
        public IPartialDifferentiable GetStateParameter(int index)
        {
            return m_stateParameters[index];
        }

        /// <summary>
        /// Returns the index of a state parameter within the STM, according to the array ordering.
        /// Returns a negative number if the specified state parameter is not in the state component of the array.
        /// </summary>
        /// <param name="stateParameter">state parameter to query.</param>
        /// <returns>index of stateParameterin this array.</returns>
        public int IndexOfStateParameter(IPartialDifferentiable stateParameter)
        {
            for (int i = 0; i < m_stateParameters.Count; i++)
            {
                if (ReferenceEquals(stateParameter, m_stateParameters[i]))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Removes the state parameter at the specified index from the state transition matrix.
        /// </summary>
        /// <remarks>
        /// The order in which the remaining state parameters are added to this instance is very pertinent.  The state
        /// component of the array is based on this order, so the array elements that are defined by certain
        /// state parameters are influenced by when they were added.
        /// </remarks>
        /// <param name="index">index in this array to remove. Valid values are 0 - <see cref="NumberOfStateParameters"/>-1,
        /// inclusive.</param>
        /// <exception cref="InvalidOperationException">This <see cref="StateTransitionMatrix"/> instance
        /// is <see cref="DefinitionalObject.IsFrozen">frozen</see>.</exception>
        public void RemoveStateParameterAt(int index)
        {
            IPartialDifferentiable removedStateParameter = m_stateParameters[index];
            m_stateParameters.RemoveAt(index);
            m_stateDerivatives.RemoveAt(index);
            // Uses the dimension of the removed parameter read before removal; an out-of-range
            // index throws from the list before anything changes.
            StateDimension -= removedStateParameter.Dimension;
        }

        /// <summary>
        /// Gets the state derivative stored at the specified index, in the order of the array as it was when
        /// these state parameters were added.
        /// </summary>
        /// <param name="index">index of which state derivative to examine.</param>
        /// <returns>state derivative at the specified index.</returns>
        public IPartialDifferentiable GetStateDerivative(int index)
        {
            return m_stateDerivatives[index];
        }

        /// <summary>
        /// Get the index of a state derivative within the STM, according to the array ordering.  Returns a negative number
        /// if the specified state derivative is not in the array.
        /// </summary>
        /// <param name="stateDerivative">state derivative to query.</param>
        /// <returns>index of stateDerivative in this array.</returns>
        public int IndexOfStateDerivative(IPartialDifferentiable stateDerivative)
        {
            for (int i = 0; i < m_stateDerivatives.Count; i++)
            {
                if (ReferenceEquals(stateDerivative, m_stateDerivatives[i]))
                    return i;
            }
            return -1;
        }

        #endregion

        #region Consider Parameter Management

        /// <summary>
        /// Adds a consider parameter as part of the consider component of this state transition matrix.
        /// </summary>
        /// <remarks>
        /// The order in which the consider parameters are added to this instance is very pertinent.  The consider
        /// component of the array is based on this order, so the array elements that are defined by certain
        /// consider parameters are influenced by when they were added.
        /// </remarks>
        /// <param name="considerParameter">The consider parameter to be added. Must not be null.</param>
        /// <exception cref="ArgumentNullException">when considerParameter is null.</exception>
        /// <exception cref="InvalidOperationException">This <see cref="StateTransitionMatrix"/> instance
        /// is <see cref="DefinitionalObject.IsFrozen">frozen</see>.</exception>
        /// <exception cref="InvalidOperationException">when indexOfConsiderParameter says that the considerParameter already exists in the collection</exception>
        public void AddConsiderParameter(IPartialDifferentiable considerParameter)
        {
            if (considerParameter == null)
                throw new ArgumentNullException("considerParameter");
            if (IndexOfConsiderParameter(considerParameter) >= 0)
                throw new InvalidOperationException(ModelsLocalization.ConsiderParametersMustBeUnique);

            m_considerParameters.Add(considerParameter);
            // Consider dimension grows by the parameter's dimension at the time it is added; later
            // changes to that dimension are not tracked.
            ConsiderDimension += considerParameter.Dimension;
        }

        /// <summary>
        /// Gets the consider parameter stored at the specified index, in the order of the array as it was when
        /// these consider parameters were added.
        /// </summary>
        /// <param name="index">index of which consider parameter to examine.</param>
        /// <returns>consider parameter at the specified index.</returns>
        public IPartialDifferentiable GetConsiderParameter(int index)
        {
            return m_considerParameters[index];
        }

        /// <summary>
        /// Returns the index of a consider parameter within the STM, according to the array ordering.
        /// Returns a negative number if the specified consider parameter is not in the state.Consider component of the array.
        /// </summary>
        /// <param name="considerParameter">consider parameter to query.</param>
        /// <returns>index of considerParameter in this array.</returns>
        public int IndexOfConsiderParameter(IPartialDifferentiable considerParameter)
        {
            for (int i = 0; i < m_considerParameters.Count; i++)
            {
                if (ReferenceEquals(considerParameter, m_considerParameters[i]))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Removes the consider parameter at the specified index from the state transition matrix.
        /// </summary>
        /// <remarks>
        /// The order in which the remaining consider parameters are added to this instance is very pertinent.  The consider
        /// component of the array is based on this order, so the array elements that are defined by certain
        /// consider parameters are influenced by when they were added.
        /// </remarks>
        /// <param name="index">index in this array to remove. Valid values are 0 - <see cref="NumberOfConsiderParameters"/>-1,
        /// inclusive.</param>
        /// <exception cref="InvalidOperationException">This <see cref="StateTransitionMatrix"/> instance
        /// is <see cref="DefinitionalObject.IsFrozen">frozen</see>.</exception>
        public void RemoveConsiderParameterAt(int index)
        {
            IPartialDifferentiable removedConsiderParameter = m_considerParameters[index];
            m_considerParameters.RemoveAt(index);
            // Same ordering as the add path: the list changes first, then the setter checks frozen
            // state and resizes.
            ConsiderDimension -= removedConsiderParameter.Dimension;
        }

        #endregion

        #region Static Methods - Covariance Helpers

        /// <summary>
        /// Computes the covariance as a function of time for a given state transition matrix array.
        /// </summary>
        /// <param name="initialCovariance">The initial covariance specified at time t_0.</param>
        /// <param name="stateTransitionMatrices">State transition matrices specified at each time t_n == t_0 + dt_n.</param>
        /// <param name="transitionType">Specifies how the transition matrices are to be interpreted.</param>
        /// <returns>An array of covariances over time for the provided state transition matrices.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the initialCovariance is not a
        /// square matrix, or when stateTransitionMatrices is empty, or any of the state transition matrix dimensions
        /// do not match that of the initial covariance.
        /// </exception>
        public static DateMotionCollection<Matrix> PopulateCovarianceCollection(Matrix initialCovariance,
                                                                      DateMotionCollection<Matrix> stateTransitionMatrices,
                                                                      TransitionType transitionType)
        {
            int rows = initialCovariance.RowDimension;
            int cols = initialCovariance.ColumnDimension;
            if (rows != cols)
                throw new InvalidOperationException(ModelsLocalization.CovarianceMatrixMustBeSquare);
            // An empty collection throws; a single matrix yields only the initial covariance.
            if (stateTransitionMatrices.Count < 1)
                throw new InvalidOperationException(ModelsLocalization.EmptyStateTransitionMatrixCollection);

            DateMotionCollection<Matrix> collectionOfCovariances = new DateMotionCollection<Matrix>();
            // The first entry is a copy of the initial covariance at the first date, and matrix 0
            // is never applied, so the first transition matrix is assumed to be at t_0.
            collectionOfCovariances.Add(stateTransitionMatrices.Dates[0], new DenseMatrix(initialCovariance));
            for (int i = 1; i < stateTransitionMatrices.Count; i++)
            {
                Matrix stm = stateTransitionMatrices.Values[i];
                // Each matrix must be square with the covariance's size; a mismatch throws with
                // the offending index.
                if (rows != stm.RowDimension || cols != stm.ColumnDimension)
                    throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture,
                                                                      ModelsLocalization.
                                                                          CollectionContainsMatrixWithIncorrectDimension,
                                                                      "stateTransitionMatrices", i));

                Matrix result;
                // EpochTransition matrices each map from t_0, so every covariance is built from
                // the initial one; otherwise each matrix covers one step and is chained onto the
                // previous covariance.
                if (transitionType == TransitionType.EpochTransition)
                    result = stm * initialCovariance * stm.Transpose();
                else
                    result = stm * collectionOfCovariances.Values[i - 1] * stm.Transpose();

                collectionOfCovariances.Add(stateTransitionMatrices.Dates[i], result);
            }

            return collectionOfCovariances;
        }

        #endregion

        #region Converter Methods

        /// <summary>
        /// Gets a <see cref="PropagationStateElementConverter"/> instance for this propagation state element.
        /// </summary>
        /// <remarks>
        /// Requirements! This instance must have a StateDimension that is positive
        /// (StateTransitionMatrix must have >= 1 StateParameters specified). It is also necessary
        /// that LinearDimension == StateDimension + ConsiderDimension, which it should if
        /// the user always used AddStateParameter and AddConsiderParameter methods and didn't
        /// (for instance) directly change the m_dimensionState or m_dimensionConsider members.
        /// </remarks>
        /// <param name="group">The <see cref="EvaluatorGroup"/> that is requesting the converter so
        /// that it will not be unnecessarily duplicated in the event that the group already
        /// has an appropriate converter for this closure model. Must not be null.</param>
        /// <param name="stateInputIndices">An object that describes where values pulled from the
        /// <see cref="PropagationState"/> should be located when written into the
        /// <see cref="PropagationStateArray"/>. Must be compatible with this instance.</param>
        /// <returns>A <see cref="PropagationStateElementConverter"/> instance for this
        /// <see cref="PropagationStateElement"/> or, if the parameter state type for the element
        /// has independent converters, for the element and the closures that compute stepping
        /// arrays from the propagation state.</returns>
        /// <exception cref="PropertyInvalidException">if the <see cref="PropagationStateElement.Identification"/>
        /// is an invalid value or if the <see cref="InitialStateTransitionMatrix"/> or
        /// the <see cref="InitialConsiderTransitionMatrix"/> are configured with incompatible dimensions.</exception>
        /// <exception cref="InvalidOperationException">If no state parameters have been added to this instance.</exception>
        public override PropagationStateElementConverter GetConverter(EvaluatorGroup group, Motion<int[]> stateInputIndices)
        {
            if (Identification == null || (Identification.Length == 0))
                throw new PropertyInvalidException("Identification", PropertyInvalidException.PropertyMustBeSet);

            if (m_initialStateMatrix != null)
            {
                // Checks run before ConfigureIndicesOnEvaluator so a bad configuration throws
                // without touching the evaluator group.
                if (m_initialStateMatrix.RowDimension != m_dimensionState)
                    throw new PropertyInvalidException("InitialStateTransitionMatrix", ModelsLocalization.InvalidInitialStateTransitionMatrixRowDimension);
                if (m_initialStateMatrix.ColumnDimension != m_dimensionState)
                    throw new PropertyInvalidException("InitialStateTransitionMatrix", ModelsLocalization.InvalidInitialStateTransitionMatrixColumnDimension);
            }
            if (m_initialConsiderMatrix != null)
            {
                // Rows must equal the state dimension, not the consider dimension: this block maps
                // consider parameters into state deviations.
                if (m_initialConsiderMatrix.RowDimension != m_dimensionState)
                    throw new PropertyInvalidException("InitialConsiderTransitionMatrix", ModelsLocalization.InvalidInitialConsiderTransitionMatrixRowDimension);
                if (m_initialConsiderMatrix.ColumnDimension != m_dimensionConsider)
                    throw new PropertyInvalidException("InitialConsiderTransitionMatrix", ModelsLocalization.InvalidInitialConsiderTransitionMatrixColumnDimension);
            }

            // At least one state parameter is needed; a consider-only matrix is rejected here and
            // in GetDerivatives and GetStateUpdater.
            if (m_stateParameters.Count == 0)
                throw new InvalidOperationException(ModelsLocalization.NoStateParametersAddedToStateTransitionMatrix);

            // Since the initial matrix is in terms of the StateParameters and ConsiderParameters, only call the method below now that
            // we're sure that we're not going to throw an exception due to incompatible dimensions
            DynamicMatrixPropagationParameter.ConfigureIndicesOnEvaluator(group, m_matrix, stateInputIndices); 

            // Starts from identity so any block not supplied, including the whole
            // consider-to-consider corner and the state rows when no initial state matrix is set,
            // stays identity or zero.
            DenseMatrix initial = DenseMatrix.Identity(LinearDimension, LinearDimension);
            if (m_initialStateMatrix != null)
                initial.SetMatrix(0, m_dimensionState, 0, m_dimensionState, m_initialStateMatrix);
            if (m_initialConsiderMatrix != null)
                initial.SetMatrix(0, m_dimensionState, m_dimensionState, LinearDimension - m_dimensionState, m_initialConsiderMatrix);

            return new MatrixStateElementConverter(Identification, stateInputIndices, new Motion<Matrix>(initial));
        }

        #endregion

        #region Evaluator Methods

        /// <summary>
        /// Gets the <see cref="IUpdatePriorToStep"/> instance that can correct a
        /// PropagationStateArray before it is used with a StepperScheduler to
        /// ensure the validity of the propagation solution. The dimension of the state array
        /// held by this element is the same as the one being validated.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> that is requesting the evaluator so
        /// that it will not be unnecessarily duplicated.</param>
        /// <returns>an IUpdatePriorToStep that can be used in the <see cref="StepperScheduler"/>
        /// to validate a propagation state array.
        /// If TransitionType is not Identity, or if the derived class has no state arrays that
        /// should be part of the state array that is validated, then this should return null.</returns>
        /// <exception cref="PropertyInvalidException">when no state parameters have been added to this instance</exception>
        public override IUpdatePriorToStep GetStateUpdater(EvaluatorGroup group)
        {
            // Only Identity needs a per-step reset; EpochTransition lets Phi accumulate from the
            // initial epoch, so null means no updater.
            if (m_transitionType == TransitionType.EpochTransition)
                return null;

            if (m_stateParameters.Count == 0)
                throw new PropertyInvalidException(ModelsLocalization.NoStateParametersInStateTransitionMatrix);

            return group.CreateEvaluator<IUpdatePriorToStep>(CreateUpdater);

        }

        private IUpdatePriorToStep CreateUpdater(EvaluatorGroup group)
        {
            // Captures LinearDimension when the updater is created; parameters added afterwards do
            // not resize an existing updater.
            return new Updater(LinearDimension);
        }

        /// <summary>
        /// A simple evaluator that sets the STM to identity.
        /// </summary>
        private class Updater : IUpdatePriorToStep
        {
            private int m_dim;

            /// <summary>
            /// Gets a value indicating whether this instance is safe to evaluate on multiple concurrent threads.
            /// </summary>
            public bool IsThreadSafe
            {
                get { return false; }
            }

            /// <summary>
            /// Initializes a new instance of the Updater.
            /// </summary>
            /// <param name="linearDimension">The linear dimension of the STM</param>
            public Updater(int linearDimension)
            {
                m_dim = linearDimension;
            }

            /// <summary>
            /// Copy constructor used when cloning an existing instance to copy its configuration. 
            /// </summary>
            /// <param name="existingInstance">The <see cref="Updater"/> instance to copy.</param>
            /// <param name="context">The copy context.</param>
            private Updater(Updater existingInstance, CopyContext context)
            {
                m_dim = existingInstance.m_dim;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Clones this instance through the copy constructor <see cref="Updater(Updater,CopyContext)"/>. 
            /// </summary>
            /// <param name="context">The <see cref="CopyContext"/> to use when cloning to avoid cloning already-cloned instances.</param>
            /// <returns>The object that is the clone of this instance.</returns>
            public object Clone(CopyContext context)
            {
                return new Updater(this, context);
            }

            /// <summary>
            /// Updates the references to other <see cref="Function{TIn,TOut}"/> instances that this
            /// <see cref="Function{TIn,TOut}"/> utilizes for caching purposes. Must be overridden in
            /// derived classes that have such references.
            /// </summary>
            /// <param name="context">The <see cref="CopyContext"/> to use to update the references.</param>
            public void UpdateEvaluatorReferences(CopyContext context)
            {
                // Do nothing, this evaluator has no references
            }

            /// <summary>
            /// Resets the state transition matrix held in the state array to the identity matrix.
            /// </summary>
            /// <param name="time">The time of the step about to be taken.</param>
            /// <param name="state">The state array whose first <c>dimension * dimension</c> elements
            /// are set to the identity matrix, row by row.</param>
            public void UpdatePriorToStep(JulianDate time, PropagationStateArray state)
            {
                // Overwrites the first m_dim * m_dim entries of the state array with identity in
                // row-major order, the same layout AddDerivatives writes, so the element's block
                // is assumed to start at index 0 of the array it receives.
                for (int i = 0; i < m_dim; i++)
                {
                    for (int j = 0; j < m_dim; j++)
                    {
                        if (i == j)
                            state[i * m_dim + j] = 1.0;
                        else
                            state[i * m_dim + j] = 0.0;
                    }
                }
            }

            /// <summary>
            /// Gets a new <c>IUpdatePriorToStep</c> that also implements <see cref="IEvaluator"/>. It does
            /// not necessarily implement <see cref="IUpdatePriorToStep"/> directly but its
            /// <see cref="IEvaluator.GetUnderlyingEvaluatorInstance"/> method returns a <c>IUpdatePriorToStep</c> that does.
            /// Its methods automatically ensure that the <c>IUpdatePriorToStep</c> has been configured appropriately
            /// for the given time.
            /// </summary>
            /// <remarks>
            /// This method may not be required for <c>IUpdatePriorToStep</c> instances that do not
            /// implement <see cref="IEvaluator"/>, such as <see cref="Integration.DataProvider"/>.
            /// </remarks>
            /// <returns>A <c>IUpdatePriorToStep</c> evaluator instance that ensures the <c>IUpdatePriorToStep</c>
            /// is configured properly</returns>
            public IEvaluator GetCachingWrapper()
            {
                // No benefit of caching because we don't do any memory allocations during the evaluations, and that's the most costly part of each individual evaluation
                return this;
            }

            /// <summary>
            /// Disposes of all disposable resources used by this instance.
            /// It is strongly suggested that implementers design their <c>GetCachingWrapper</c>
            /// method so most access is through the caching wrapper to ease lifetime management concerns.
            /// Thus, within the caching wrapper, it is appropriate to call
            /// this method directly when cleaning up because you know you are the outer-level
            /// user, no one else is using you.  All classes derived from this should make sure their
            /// caching wrapper calls this method when its Dispose is called.
            /// </summary>
            public void Dispose()
            {
            }

            #region IAvailability Members

            /// <summary>
            /// Determines whether the method <c>Evaluate</c> will provide a reasonable solution for the given date,
            /// or if it will return a value even though the value may be out-of-bounds or otherwise unusual.
            /// this is really only used by interpolators.  Implementors are strongly urged to return false
            /// for a date that is outside an object's <code>AvailabilityInterval</code>, because the object's
            /// <code>Evaluate</code> method
            /// is required to return a value anyway.
            /// </summary>
            /// <param name="date">JulianDate to interrogate.</param>
            /// <returns>true if evaluating the function at the date provided will return a reasonable result.</returns>
            public bool IsAvailable(JulianDate date)
            {
                return true;
            }

            /// <summary>
            /// Gets the intersection of the availability intervals of all time-systems that this
            /// object depends upon with the specified consideredIntervals instance.
            /// </summary>
            /// <remarks>Availability is really only a concern for EOP-related time-systems.</remarks>
            /// <param name="consideredIntervals">The time intervals that should be considered while
            /// determining availability.</param>
            /// <returns>The intersection of the availability intervals of all time-systems that this
            /// object directly uses with the specified consideredIntervals.  The dates in the returned
            /// interval or outside the consideredIntervals.</returns>
            public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return consideredIntervals;
            }

            #endregion
        }

        /// <summary>
        /// Get the partial derivatives for this <see cref="StateTransitionMatrix"/> via a
        /// <see cref="PropagationStateElementEvaluator"/>.  The indices dictacted by <code>stateInputIndices</code>
        /// are dealt with differently.  These indices are the ones that actually tell the derivative function
        /// to return values corresponding to our closure model's state array, which is part
        /// of the whole solved for array, along with all the other state parameters being integrated by
        /// the high-level propagator.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> that is requesting the
        /// <see cref="PropagationStateElementEvaluator"/> so that it will not be unnecessarily
        /// duplicated.</param>
        /// <returns>A <see cref="PropagationStateElementEvaluator"/> that is capable of providing
        /// derivative information tailored for this instance.</returns>
        /// <exception cref="PropertyInvalidException">when the <see cref="PropagationStateElement.Identification"/> is not set</exception>
        /// <exception cref="InvalidOperationException">when no state parameters have been added to this instance</exception>
        public override PropagationStateElementEvaluator GetDerivatives(EvaluatorGroup group)
        {
            if (Identification == null || Identification.Length == 0)
                throw new PropertyInvalidException("Identification", PropertyInvalidException.PropertyMustBeSet);
            if (m_stateParameters.Count == 0)
                throw new InvalidOperationException(ModelsLocalization.NoStateParametersInStateTransitionMatrix);

            return group.CreateEvaluator(CreateEvaluator);
        }

        private PropagationStateElementEvaluator CreateEvaluator(EvaluatorGroup group)
        {

            DynamicMatrixEvaluator eval = m_matrix.GetEvaluator(group);
            // Order is all state parameters then all consider parameters, which fixes the column
            // layout of Phi: state columns first, consider columns after.
            IList<IPartialDifferentiable> generalizedState = new IPartialDifferentiable[m_stateParameters.Count + m_considerParameters.Count];

            int cnt = 0;
            int i;
            for (i = 0; i < m_stateParameters.Count; i++)
            {
                generalizedState[cnt] = m_stateParameters[i];
                cnt++;
            }

            int j;
            for (j = 0; j < m_considerParameters.Count; j++)
            {
                generalizedState[cnt] = m_considerParameters[j];
                cnt++;
            }

            // For each xdot we must have the partial derivative setup with respect to each element of the
            // generalized state (i.e. the state parameters and the consider parameters).
            List<PartialDerivativesEvaluator> derivPartials = new List<PartialDerivativesEvaluator>();
            for (int k = 0; k < m_stateDerivatives.Count; k++)
            {
                // One partials evaluator per state derivative, in the same order, so index i in
                // m_derivPartials always pairs with index i in m_stateDerivatives.
                derivPartials.Add(m_stateDerivatives[k].GetPartialDerivativesEvaluator(generalizedState, group));
            }

            return new DerivativeEvaluator(eval, m_stateDerivatives, generalizedState, derivPartials, LinearDimension);
        }


        private class DerivativeEvaluator : PropagationStateElementEvaluator
        {
            private readonly int m_dimensionLinear;

            private DynamicMatrixEvaluator m_currentPhi;

            private List<IPartialDifferentiable> m_stateDerivatives;

            private IList<IPartialDifferentiable> m_generalizedState;

            private List<PartialDerivativesEvaluator> m_derivPartials;

            /// <summary>
            /// Constructs an instance based around the specified arguments.
            /// </summary>
            /// <param name="currentMatrix">Evaluator to use when computing the current instantaneous matrix</param>
            /// <param name="stateDerivatives">State derivatives affiliated with this matrix</param>
            /// <param name="generalizedState">Ordered parameter set contain state parameters and consider parameters</param>
            /// <param name="derivPartials">Derivative evaluators that correspond to each of the generalized state parameters.</param>
            /// <param name="dimension">Leading dimension of the square matrix that this evaluator evaluates.</param>
            public DerivativeEvaluator(DynamicMatrixEvaluator currentMatrix, List<IPartialDifferentiable> stateDerivatives,
                                       IList<IPartialDifferentiable> generalizedState,
                                       List<PartialDerivativesEvaluator> derivPartials, int dimension)
            {
                m_currentPhi = currentMatrix;
                // Copies the list so later Add/Remove calls on the element do not change an
                // evaluator that has already been built.
                m_stateDerivatives = new List<IPartialDifferentiable>(stateDerivatives);
                m_generalizedState = generalizedState;
                m_derivPartials = derivPartials;
                m_dimensionLinear = dimension;
            }

            /// <summary>
            /// Copy constructor used when cloning an existing instance to copy its configuration. 
            /// </summary>
            /// <param name="existingInstance">The <see cref="DerivativeEvaluator"/> instance to copy.</param>
            /// <param name="context">The copy context.</param>
            public DerivativeEvaluator(DerivativeEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_currentPhi = existingInstance.m_currentPhi;
                m_stateDerivatives = context.UpdateReference(existingInstance.m_stateDerivatives);
                m_generalizedState = context.UpdateReference(existingInstance.m_generalizedState);
                // New list so UpdateEvaluatorReferences can replace entries without touching the
                // source instance's list.
                m_derivPartials = new List<PartialDerivativesEvaluator>(existingInstance.m_derivPartials);
                m_dimensionLinear = existingInstance.m_dimensionLinear;

                // Must come after every field is copied, since it rewrites m_currentPhi and the
                // partial evaluators through the context.
                UpdateEvaluatorReferences(context);
            }

            #region Overrides of Function<JulianDate,PropagationStateArray>

            /// <summary>
            /// Clones this instance through the copy constructor <see cref="DerivativeEvaluator(DerivativeEvaluator,CopyContext)"/>. 
            /// </summary>
            /// <param name="context">The <see cref="CopyContext"/> to use when cloning to avoid cloning already-cloned instances.</param>
            /// <returns>The object that is the clone of this instance.</returns>
            public override object Clone(CopyContext context)
            {
                return new DerivativeEvaluator(this, context);
            }

            /// <summary>
            /// Updates the references to other evaluator instances that this one may utilize
            /// for caching purposes. Must be overridden in derived classes that have such references,
            /// though only <strong>after</strong> they call the base class implementation.
            /// </summary>
            /// <param name="context">The <see cref="CopyContext"/> to use to update the references.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_currentPhi = context.UpdateReference(m_currentPhi);
                EvaluatorHelper.UpdateCollectionReferences(m_derivPartials, context);
            }

            #region IDisposable Members

            /// <summary>
            /// Disposes of all disposable resources used by this instance.
            /// It is strongly suggested that implementers design their <c>GetCachingWrapper</c>
            /// method so most access is through the caching wrapper to ease lifetime management concerns.
            /// Thus, within the caching wrapper, it is appropriate to call
            /// this method directly when cleaning up because you know you are the outer-level
            /// user, no one else is using you.  All classes derived from this should make sure their
            /// caching wrapper calls this method when its Dispose is called.
            /// </summary>
            /// <param name="disposing"> true when called by managed code in Dispose. false when
            /// called by the runtime from inside finalizer and should not reference other objects;
            /// </param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Partial evaluators are disposed on both paths by the helper; the matrix
                    // evaluator only when disposing from managed code.
                    m_currentPhi.Dispose();
                }

                EvaluatorHelper.Dispose(m_derivPartials, disposing);
            }

            #endregion

            #region Overrides of PropertyStateElementEvaluator

            /// <summary>
            /// Adds the PropagationStateElement's derivatives vector to the given array. The vector will
            /// be appropriate for advancing the derived class instance's updater propagation state array
            /// from step J to J+1. The Popagator will call this routine for each propagation state element
            /// as its numerical integrator advances.
            /// </summary>
            /// <param name="time">The time at which to evaluate this model. Providing this parameter helps
            /// with the efficient management of epoch-based times.</param>
            /// <param name="mode">A flag indicating to the evaluator that it should not utilize caching
            /// because the same evaluator will be called with a different date and should not use
            /// the cached results. While a caching instance can be shared among the later and earlier
            /// passes of a usual integration method, it is unsafe to share evaluators among different
            /// processes that integrate and compute derivatives concurrently. Using this flag
            /// allows Integrator instances to notify the caching layer when it is performing
            /// a multi-pass integration so that it can avoid possible cache conflicts even as it
            /// improves performance when a shared evaluator is being used with a single-threaded,
            /// single-pass integrator.</param>
            /// <param name="derivativeArray">The PropagationStateArray for for this entire integration step.</param>
            public override void AddDerivatives(JulianDate time, DerivativeMode mode, PropagationStateArray derivativeArray)
            {
                // AlwaysReturnNull leaves the derivative array untouched for this element.
                if (mode == DerivativeMode.AlwaysReturnNull)
                    return;

                // Allocated per call so the consider rows start at zero, holding the consider
                // block of Phi constant over the step.
                DenseMatrix eval = new DenseMatrix(m_dimensionLinear, m_dimensionLinear);

                Matrix currentPhi = m_currentPhi.Evaluate(time);
                // dXdot_i / dX_j
                int dxdotCount = 0;
                for (int i = 0; i < m_stateDerivatives.Count; i++)
                {
                    IPartialDifferentiable xdot = m_stateDerivatives[i];
                    PartialDerivativesEvaluator partial = m_derivPartials[i];

                    // Found by reference and by summed dimensions over the generalized state, so a
                    // derivative object that was also added as a state or consider parameter takes
                    // the copy branch instead of the chain rule; for dimensions 6 then 1, the
                    // second entry starts at row 6.
                    int startingRowToUse = BeginningIndexOfPartialsRepresentedInArray(m_stateDerivatives[i], m_generalizedState);
                    if (startingRowToUse >= 0)
                    {
                        // If the xdot's dependent variable is a state parameter, then the partials derivative
                        // of the model is just the current state transition matrix since this is a one to 
                        // one mapping for a state parameter.
                        for (int h = 0; h < xdot.Dimension; h++)
                        {
                            for (int w = 0; w < m_dimensionLinear; w++)
                            {
                                // Copies whole rows of the current Phi because d(x)/dt for a state
                                // parameter listed among the generalized state is itself a state
                                // slot, so its row of dPhi/dt equals the matching row of Phi; row
                                // startingRowToUse runs through the parameter's dimension in step
                                // with dxdotCount.
                                eval[dxdotCount, w] = currentPhi[startingRowToUse, w];
                            }

                            dxdotCount++;
                            startingRowToUse++;
                        }
                    }
                    else
                    {
                        // Otherwise, we must use the chain rule to propagate the state transition matrix
                        Matrix ans = partial.Evaluate(time);

                        // In addition, we must pad this matrix so that it lines up with our current STM with
                        // respect to state width and consider width.
                        DenseMatrix partials = PadPartialDerivativeResults(ans, partial.IndependentVariables);

                        // Chain rule: the partials of xdot with respect to the generalized state,
                        // padded to LinearDimension columns, times Phi gives the xdot.Dimension
                        // rows of dPhi/dt for this derivative.
                        Matrix dxdotWRTx = partials * currentPhi;
                        // Rows are written at dxdotCount, which advances by each derivative's
                        // dimension in the order derivatives were added, so row blocks only line
                        // up with Phi's state rows because AddStateParameter keeps the two lists
                        // in step.
                        eval.SetMatrix(dxdotCount, xdot.Dimension, 0, m_dimensionLinear, dxdotWRTx);

                        dxdotCount += xdot.Dimension;
                    }
                }

                // Flattens row-major into the derivative array, matching the i * dim + j layout
                // that the identity Updater writes; rows past StateDimension (the consider rows)
                // stay zero because eval starts zeroed and only state-derivative rows are filled.
                for (int row = 0; row < m_dimensionLinear; row++)
                {
                    for (int col = 0; col < m_dimensionLinear; col++)
                    {
                        derivativeArray[row * m_dimensionLinear + col] = eval[row, col];
                    }
                }
            }

            private int BeginningIndexOfPartialsRepresentedInArray(IPartialDifferentiable partial, IList<IPartialDifferentiable> arrayOfPartials)
            {
                int beginIndex = 0;
                for (int i = 0; i < arrayOfPartials.Count; i++)
                {
                    if (ReferenceEquals(partial, arrayOfPartials[i]))
                        return beginIndex;

                    beginIndex += arrayOfPartials[i].Dimension;
                }
                // -1 signals the derivative is not itself in the generalized state, which sends
                // AddDerivatives to the chain rule branch.
                return -1;
            }

            private DenseMatrix PadPartialDerivativeResults(Matrix results, IList<IPartialDifferentiable> withRespectTo)
            {
                DenseMatrix paddedResult = new DenseMatrix(results.RowDimension, m_dimensionLinear);

                // wPartial counts the independent variables matched so far.
                // generalized tracks the column in the padded result and gIndex the column in the results matrix.
                int wPartial = 0;
                int generalized = 0;
                int gIndex = 0;
                // Walks the generalized state in order and expects IndependentVariables to be a
                // subsequence in that same order; an independent variable out of order or absent
                // from the generalized state is never matched, and every later one is skipped too.
                for (int i = 0; i < m_generalizedState.Count; i++)
                {
                    // Matches with Equals here, unlike the reference matching used elsewhere in
                    // this file, so the comparison follows whatever Equals the parameter types
                    // define.
                    if (wPartial < withRespectTo.Count && Equals(m_generalizedState[i], withRespectTo[wPartial]))
                    {
                        wPartial++;
                        for (int row = 0; row < paddedResult.RowDimension; row++)
                        {
                            for (int width = 0; width < m_generalizedState[i].Dimension; width++)
                            {
                                // gIndex only advances on a match, so the result columns are read
                                // packed while the padded columns leave zero gaps for unmatched
                                // parameters; for generalized dimensions 6,1,1 with partials
                                // against the first and third only, result columns 0-5 and 6 land
                                // in padded columns 0-5 and 7.
                                paddedResult[row, generalized + width] = results[row, gIndex + width];
                            }
                        }

                        generalized += m_generalizedState[i].Dimension;
                        gIndex += m_generalizedState[i].Dimension;
                    }
                    else
                    {
                        // An unmatched parameter gets zero columns, meaning xdot is taken not to
                        // depend on it.
                        generalized += m_generalizedState[i].Dimension;
                    }
                }

                return paddedResult;
            }

            /// <summary>
            /// Determines whether the method <see cref="PropagationStateElementEvaluator.AddDerivatives(JulianDate,DerivativeMode,PropagationStateArray)"/> 
            /// will provide a reasonable solution
            /// for the given date, or if it will return zeros or null or otherwise unusual results. This is
            /// really only used by interpolators and ISupportsAvailabilityQueries uses like autogeneration.
            /// </summary>
            /// <remarks>
            /// It is strongly encouraged that implementors return false for dates
            /// that are outside the evaluator's <see cref="IAvailability.GetAvailabilityIntervals"/>,
            /// because the object's derivatives method can be expected to return null then anyway.
            /// </remarks>
            /// <param name="date">The date to check.</param>
            /// <returns>true if evaluating the function at the date provided will return a reasonable result.</returns>
            public override bool IsAvailable(JulianDate date)
            {
                // Available only where the matrix evaluator and every partial evaluator are
                // available.
                return m_currentPhi.IsAvailable(date) && EvaluatorHelper.IsAvailable(date, m_derivPartials);
            }

            /// <summary>
            /// Gets the intersection of the availability intervals of all time-systems that this instance depends
            /// upon with the actual availability of this instance's evaluation, intersected with the
            /// specified <paramref name="consideredIntervals"/> instance.
            /// </summary>
            /// <remarks>
            /// The returned interval must encapsulate those dates that this object can reasonably evaluate
            /// at any given time via a call to <see cref="PropagationStateElementEvaluator.AddDerivatives(JulianDate,DerivativeMode,PropagationStateArray)"/>.
            /// </remarks>
            /// <param name="consideredIntervals">The time intervals that should be reported within the available
            /// time intervals.</param>
            /// <returns>the intersection of the availability intervals of all time-systems that this
            /// object directly uses with the provided <paramref name="consideredIntervals"/>.  The dates in the returned
            /// interval or outside those specified in the <paramref name="consideredIntervals"/> parameter.
            /// Must return a <see cref="TimeIntervalCollection"/> instance that contains zero or more
            /// <see cref="TimeInterval"/> instances that are listed most-recent to most-distant (e.g. sorted in ascending order).
            /// The <see cref="TimeInterval"/> instances cannot overlap or abut.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_currentPhi.GetAvailabilityIntervals(consideredIntervals).Intersect(EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_derivPartials));
            }

            /// <summary>
            /// Gets a value indicating whether this instance is safe to evaluate on multiple
            /// concurrent threads; that is, whether it is safe to call <see cref="PropagationStateElementEvaluator.AddDerivatives(JulianDate,DerivativeMode,PropagationStateArray)"/>
            /// to evaluate the span of values it supports on multiple
            /// threads at once unless external synchronization is used.
            /// </summary>
            /// <value>
            /// Whether this evaluator is safe to evaluate on multiple concurrent threads.
            /// </value>
            public override bool IsThreadSafe
            {
                get { return m_currentPhi.IsThreadSafe && EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_derivPartials); }
            }

            /// <summary>
            /// Gets a value indicating whether the result of this evaluator changes with time.
            /// </summary>
            /// <value>
            /// Whether the current matrix or any of the partial derivative evaluators vary with time.
            /// </value>
            public override bool IsTimeVarying
            {
                get { return m_currentPhi.IsTimeVarying || EvaluatorHelper.EvaluatorCollectionIsTimeVarying(m_derivPartials); }
            }

            #endregion
            #endregion
        }

        #endregion

        #region Private Variables

        private DynamicMatrixPropagationParameter m_matrix;

        // State info
        private int m_dimensionState;
        private List<IPartialDifferentiable> m_stateParameters;
        private List<IPartialDifferentiable> m_stateDerivatives;

        // Consider info
        private int m_dimensionConsider;
        private List<IPartialDifferentiable> m_considerParameters;

        private Matrix m_initialStateMatrix;
        private Matrix m_initialConsiderMatrix;

        private TransitionType m_transitionType;

        #endregion
    }
}
