using System;
using System.Globalization;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// Converts between the overall state vector of a propagator and the state vector for a specific type of element
    /// of a propagator, such as the acceleration element or an attitude element.  For example, converts between an
    /// overall state of position, velocity, mass flow rate, tank pressure, tank temperature, moment of inertia, angular 
    /// velocity, and angular momentum to an element of angular velocity and angular acceleration.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Each element to derive from <see cref="PropagationStateElementConverter"/> needs to provide a specific constructor to
    /// define the type of information that is being converted.  This constructor needs to at least take the
    /// type of information this element is propagating, an indication of which elements in the overall
    /// state vector to use, the initial state of the element, and any scaling (adaptive weight) to place on the
    /// element during the numerical integration convergence.
    /// </para>
    /// </remarks>
    public abstract class PropagationStateElementConverter : IThreadAware, ICloneWithContext
    {
        /// <summary>
        /// Set once at construction and copied as-is by the copy constructor; derived converters
        /// are matched across states through this value.
        /// </summary>
        readonly string m_identification;
        /// <summary>
        /// Indices into the overall state per order of motion; a negative entry marks a quantity
        /// the overall state does not carry.
        /// </summary>
        readonly Motion<int[]> m_inputIndices;
        readonly Motion<double[]> m_initialState;
        /// <summary>
        /// Left unset until first read of AdaptiveWeights, or assigned by the weighted constructor
        /// or the protected setter.
        /// </summary>
        Motion<double[]>? m_weights;

        /// <summary>
        /// Converts the current state of the overall raw state vector into a motion that contains the state for
        /// the propagator element.
        /// </summary>
        /// <typeparam name="T">Type of the motion for the state of this element of the propagator that was defined in this 
        /// instance's constructor. </typeparam>
        /// <param name="overallState">Overall state array of the propagator.</param>
        /// <returns>A motion containing the state of the element of the propagator.</returns>
        /// <remarks>
        /// The type of the requested state, <paramref name="T"/>, must match the type the original converter
        /// returns in <see cref="TypeOfOutput"/>.
        /// </remarks>
        public abstract Motion<T> ConvertState<T>(double[] overallState);

        /// <summary>
        /// Converts the current state of the overall raw state vector into a motion that contains the state for
        /// the propagator element.
        /// </summary>
        /// <param name="overallState">Overall state array of the propagator.</param>
        /// <returns>A motion containing the state of the element of the propagator.</returns>
        public abstract Motion<double[]> GetElementFromState(double[] overallState);

        /// <summary>
        /// Adjusts the current state of the overall raw state vector given a value for the propagator element state.
        /// </summary>
        /// <typeparam name="T">Type of the motion for the state of this element of the propagator that was defined in this 
        /// instance's constructor. </typeparam>
        /// <param name="overallRawState">Overall state array of the propagator.  The elements of this array should
        /// be adjusted to correspond to <paramref name="newStateElement"/>.</param>
        /// <param name="newStateElement">New motion for the state of this element.</param>
        /// <returns><see langword="true"/> if the element exists within the overall state and <paramref name="overallRawState"/>
        /// was adjusted; <see langword="false"/> if the overall raw state does not contain the element of the state.</returns>
        /// <remarks>
        /// The type of the element state, <paramref name="T"/>, must match the type the original converter
        /// returns in <see cref="TypeOfOutput"/>.
        /// </remarks>
        public abstract bool AdjustStateWithType<T>(double[] overallRawState, Motion<T> newStateElement);

        /// <summary>
        /// Adjusts the current state of the overall raw state vector given a value for the propagator element state.
        /// </summary>
        /// <param name="overallRawState">Overall state array of the propagator.  The elements of this array should
        /// be adjusted to correspond to <paramref name="stateElementValues"/>.</param>
        /// <param name="stateElementValues">Motion for the state of this element.</param>
        /// <returns><see langword="true"/> if the element exists within the overall state and <paramref name="overallRawState"/>
        /// was adjusted; <see langword="false"/> if the overall raw state does not contain the element of the state.</returns>
        public abstract bool AdjustStateFromElement(double[] overallRawState, Motion<double[]> stateElementValues);

        #region ICloneWithContext Members

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="context">Context for resolving references of objects are cloning.</param>
        /// <returns>A new object that a deep clone of all the instance's data.</returns>
        /// <returns>
        /// A deep clone of the instance.  When implementing <see cref="ICloneWithContext.Clone"/> on classes that are derived from
        /// <see cref="PropagationStateElementConverter"/>, the actual type of the object being cloned should be created.  For example:
        /// <code>
        /// public override object Clone( CopyContext context )
        /// {
        ///    return new MyPropagationStateElementConverter(this, context);
        /// }
        /// </code>
        /// where <c>MyPropagationStateElementConverter</c> derives from <see cref="PropagationStateElementConverter"/>.
        /// </returns>
        public abstract object Clone( CopyContext context );

        #endregion

        #region IThreadAware Members

        /// <summary>
        /// Gets whether this instance of the converter can be used in a thread-safe way or not.
        /// </summary>
        public bool IsThreadSafe
        {
            // Always reports true here; derived converters cannot override this since the property
            // is not virtual.
            get { return true; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the unique identification for this propagation state element converter.  The identifier is
        /// used for mapping values from one set of <see cref="PropagationState"/> to another set.
        /// </summary>
        public string Identification
        {
            get { return m_identification; }
        }

        /// <summary>
        /// Gets the indices of the parent overall vector's state elements to use in converting to this propagation element.
        /// The indices are motion-dependent and the length of the motion is parallel to the motion available
        /// in <see cref="InitialState"/>.  The length of the indices for each motion is of a fixed size and indicates the
        /// dimensionality of the converted vector.
        /// </summary>
        /// <remarks>
        /// A negative value indicates an index that is not available (such as the radius of curvature in position and velocity for a
        /// particle that cannot have primary moment of inertia).
        /// </remarks>
        public Motion<int[]> StateIndices
        {
            get { return m_inputIndices; }
        }

        /// <summary>
        /// Gets the initial state used to nondimensionalize this state element in the overall state.  The motion
        /// may be of any order.  Higher orders of motion are used first.  If a specific order of state
        /// is not available in this motion, the highest order that is available is used.
        /// </summary>
        /// <returns>The initial state motion for this element.</returns>
        /// <remarks>
        /// Note that the returned motion does not need to be of the same order as the overall element of state
        /// provided by <see cref="ConvertState{T}"/>.  When the element converter returns a motion with a different
        /// order than the initial state motion, the initial state will be used as necessary and the missing values of the 
        /// initial state will be filled in with zeroes.
        /// </remarks>
        public Motion<double[]> InitialState
        {
            get { return m_initialState; }
        }

        /// <summary>
        /// Gets the order of <see cref="InitialState"/>.
        /// </summary>
        public virtual int Order
        {
            // Order counts the value plus its derivatives, so an initial state of motion order 1
            // (value and first derivative) gives 2.
            get { return InitialState.Order + 1; }
        }

        /// <summary>
        /// Gets the weights to be placed on each element of this state during numerical integration.  This
        /// is useful in cases where one or more states may be of lower dimensionality compared to others,
        /// hence placing a weight will ensure the convergence is based on the overall change to all states and not
        /// only those that are of higher dimensionality.
        /// </summary>
        /// <returns>The adaptive weight motion.  The returned motion will be one order less than the
        /// motion returned from <see cref="ConvertState{T}(double[])"/>, where the number of elements in
        /// the weights is the same as the number of elements of the state of the propagator.</returns>
        public Motion<double[]> AdaptiveWeights
        {
            get
            {
                // By allowing m_weights to be unset, the unit weights are only constructed
                // when they are actually requested.
                if (!m_weights.HasValue)
                {
                    // Create a motion that contains unit weights for all elements.
                    double[][] motion = new double[Order][];
                    // Builds Order rows of Dimension ones, e.g. Order 2 and Dimension 3 gives two
                    // rows of {1, 1, 1}.
                    for (int i = 0; i < Order; i++)
                    {
                        motion[i] = new double[Dimension];
                        for (int j = 0; j < Dimension; j++)
                            motion[i][j] = 1.0;
                    }
                    // Cached so later reads return the same motion without rebuilding it.
                    m_weights = new Motion<double[]>(motion);
                }

                return m_weights.Value;
            }
            protected set
            {
                // The setter requires a motion order one less than Order, matching the rows built
                // by the getter's default.
                if (value.Order != Order - 1)
                    throw new InvalidOperationException(
                        String.Format(CultureInfo.CurrentCulture, ModelsLocalization.IncorrectOrder, Order - 1, value.Order));

                // Only the value row's length is checked against Dimension; derivative rows are
                // not checked.
                if (value.Value.Length != Dimension)
                    throw new InvalidOperationException( String.Format(CultureInfo.CurrentCulture, 
                        ModelsLocalization.IncorrectDimension, Dimension, value.Value.Length));

                // Replaces any cached unit weights built earlier by the getter.
                m_weights = value;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationStateElementConverter"/> class given an initial
        /// motion of this element's state.
        /// </summary>
        /// <param name="identification">Unique identification used to match correct converters to the given state.</param>
        /// <param name="stateIndices">Indices into the overall state vector to use for this state.</param>
        /// <param name="initialState">Initial motion used to non dimensionalize the state of the state element.</param>
        protected PropagationStateElementConverter( string identification, Motion<int[]> stateIndices,
            Motion<double[]> initialState )
        {
            m_identification = identification;
            m_inputIndices = stateIndices;
            m_initialState = initialState;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationStateElementConverter"/> class given an initial
        /// motion of this element's state and weighting values to place on the state during numerical integration.
        /// </summary>
        /// <param name="identification">Unique identification used to match correct converters to the given state.</param>
        /// <param name="stateIndices">Indices into the overall state vector to use for this state.</param>
        /// <param name="initialState">Initial motion used to non dimensionalize the state of the state element.</param>
        /// <param name="weights">Weights to use for the element of state during numerical integration.</param>
        protected PropagationStateElementConverter( string identification, Motion<int[]> stateIndices,
            Motion<double[]> initialState, Motion<double[]> weights )
            : this( identification, stateIndices, initialState )
        {
            // The weights passed here skip the order and dimension checks made by the protected
            // setter.
            m_weights = weights;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationStateElementConverter"/> class based
        /// on an existing instance; provided for copy constructors of derived classes.
        /// </summary>
        /// <param name="existingInstance">The existing instance to use when populating members of
        /// a new clone of the instance.</param>
        /// <param name="context">The context to use when updating references and tracking objects already cloned
        /// for this operation.</param>
        /// <remarks>
        /// If a copy constructor on a derived class has other members to populate, it must pass
        /// the <paramref name="existingInstance"/> and <paramref name="context"/> parameters
        /// to a copy constructor of its base class to ensure proper functioning of reference
        /// updates.
        /// </remarks>
        protected PropagationStateElementConverter( PropagationStateElementConverter existingInstance,
            CopyContext context )
        {
            // Registered before copying fields so references back to the existing instance resolve
            // to this clone.
            context.AddObjectMapping( existingInstance, this );

            m_identification = existingInstance.m_identification;
            // Indices, initial state and weights are taken over as the same motions rather than
            // passed through the context.
            m_inputIndices = existingInstance.m_inputIndices;
            m_initialState = existingInstance.m_initialState;
            m_weights = existingInstance.m_weights;
        }

        #region Overrides

        /// <summary>
        /// Gets the dimension of the numerically integrated state element of the propagator.
        /// </summary>
        public abstract int Dimension
        {
            get;
        }

        /// <summary>
        /// Gets the <see cref="Type"/> representing the type of the output returned from <see cref="ConvertState{T}(double[])"/>.
        /// </summary>
        /// <value>The <see cref="Type"/> of the output returned from <see cref="ConvertState{T}(double[])"/>.</value>
        public abstract Type TypeOfOutput
        {
            get;
        }
        #endregion
    }
}
