using System;
using System.Globalization;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// A state element representing a scalar in the form of <see cref="Motion{T}">Motion</see><see cref="double"/>.
    /// </summary>
    public class PropagationScalar : PropagationStateElement
    {
        #region Fields

        /// <summary>
        /// The element holds a single scalar, so each order of the state takes exactly one slot of
        /// the raw state array.
        /// </summary>
        private const int s_scalarStateDimension = 1;

        /// <summary>
        /// Each instance owns its parameter. The copy constructor clones it when the context does
        /// not map it, so copies never share one.
        /// </summary>
        private readonly ScalarPropagationParameter m_scalar;
        private Scalar m_rate;

        /// <summary>
        /// Null means no weights were given. Reading AdaptiveWeights then fills in ones and stores
        /// them.
        /// </summary>
        private Nullable<Motion<double>> m_weights; //Optional
        /// <summary>
        /// Null until it is set through InitialState or the params constructor. Order, GetConverter
        /// and GetDerivatives throw while it is null.
        /// </summary>
        private Nullable<Motion<double>> m_initialState; //required

        #endregion

        #region Properties

        /// <summary>
        /// Gets the dimension of the state.
        /// </summary>
        public override Int32 Dimension
        {
            get { return s_scalarStateDimension; }
        }

        /// <summary>
        /// Gets the order of the object. (Reflects both the state generation and the structure of the state)
        /// </summary>
        /// <exception cref="PropertyInvalidException">
        ///   The <see cref="PropertyInvalidException" /> exception is thrown when:
        /// <para>
        /// <see cref="InitialState"/> was not set.
        /// </para>
        /// </exception>
        /// <remarks>
        /// The <see cref="Order"/> property depends on the <see cref="InitialState"/> property.
        /// It is dependent upon the <see cref="InitialState"/> being set.
        /// </remarks>
        public override Int32 Order
        {
            get
            {
                if (null == m_initialState)
                    throw new PropertyInvalidException("InitialState", PropertyInvalidException.PropertyMustBeSet);
                // Order counts the stored values, including the base value. An initial state of
                // value and rate has motion order 1, so Order is 2.
                return m_initialState.Value.Order + 1;
            }
        }

        /// <summary>
        /// Specifies or gets the initial condition of the <see cref="PropagationScalar"/> used during forward integration.
        /// </summary>
        /// <exception cref="PropertyInvalidException">
        ///   The <see cref="PropertyInvalidException" /> exception is thrown when
        ///   <para>
        ///   <see cref="Order" /> is called and <see cref="InitialState" /> was not set
        ///   </para>
        ///   <para>
        ///   <see cref="GetConverter" /> is called and <see cref="InitialState" /> was not set
        ///   </para>
        ///   <para>
        ///   <see cref="GetConverter" /> is called and <see cref="AdaptiveWeights"/> was specified and the order is invalid
        ///   </para>
        ///   <para>
        ///   <see cref="GetDerivatives" /> is called and the order is invalid
        ///   </para>
        /// </exception>
        public Motion<double> InitialState
        {
            // Reading before any value is set throws InvalidOperationException from
            // Nullable.Value, not PropertyInvalidException.
            get { return m_initialState.Value; }
            set
            {
                ThrowIfFrozen();
                m_initialState = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="Motion{Double}"/> object used to store the weights of the integrator.
        /// </summary>
        /// <exception cref="PropertyInvalidException">
        ///   The <see cref="PropertyInvalidException" /> exception is thrown when
        ///   <para>
        ///   <see cref="GetConverter"/> is called and <see cref="InitialState" /> was not set
        ///   </para>
        ///   <para>
        ///   <see cref="GetConverter"/> is called and the order is invalid
        ///   </para>
        /// </exception>
        /// <remarks>
        /// If no weights were specified, a weight of one is used for each value and derivative.
        /// <see cref="AdaptiveWeights"/> must be of the same order as <see cref="InitialState"/>.
        /// </remarks>
        public Motion<double> AdaptiveWeights
        {
            get
            {
                if (!m_weights.HasValue)
                {//set to one
                    // Order reads the initial state, so this throws when none is set. For example,
                    // a state (5.0, 0.1) gives Order 2 and default weights (1.0, 1.0), whose
                    // motion order 1 matches the initial state as GetConverter requires.
                    Double[] temp = new Double[Order];
                    for (int i = 0; i < Order; i++)
                        temp[i] = 1.0;
                    // Storing the defaults makes m_weights non-null from here on. The definition
                    // hash, equality and GetConverter then treat them as explicitly set weights.
                    m_weights = new Motion<double>(temp);
                }
                return m_weights.Value;
            }
            set
            {
                ThrowIfFrozen();
                m_weights = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="Scalar"/> representing the value of this element during integration.
        /// </summary>
        public Scalar IntegrationValue
        {
            get { return m_scalar; }
        }

        /// <summary>
        /// Gets or sets the scalar defining the derivative of this element with respect to time.
        /// </summary>
        /// <exception cref="PropertyInvalidException">
        ///   The <see cref="PropertyInvalidException" /> exception is thrown when
        ///   <para>
        ///   <see cref="GetConverter" /> is called and <see cref="ScalarDerivative" /> was not set.
        ///   </para>
        ///   <para>
        ///   <see cref="GetDerivatives" /> is called and <see cref="ScalarDerivative" /> was not set.
        ///   </para>
        /// </exception>
        public Scalar ScalarDerivative
        {
            get { return m_rate; }
            set
            {
                ThrowIfFrozen();
                m_rate = value;
            }
        }

        /// <summary>
        /// Gets or sets the propagation state parameter used to track the results of integration.
        /// </summary>
        public override PropagationStateParameter StateParameter
        {
            get { return m_scalar.StateParameter; }
            set
            {
                m_scalar.StateParameter = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a default <see cref="PropagationScalar"/>.
        /// </summary>
        public PropagationScalar()
        {
            // Identification is "PropagationScalar" followed by the hash code in invariant
            // culture, such as "PropagationScalar12345". It names the converter and appears in
            // type-mismatch errors.
            Identification = "PropagationScalar" + GetHashCode().ToString(CultureInfo.InvariantCulture);
            m_scalar = new ScalarPropagationParameter();
        }

        /// <summary>
        /// Creates a <see cref="PropagationScalar"/> from an initial value.
        /// </summary>
        /// <param name="initialValues">Initial position value and rates</param>
        public PropagationScalar(params double[] initialValues)
        {
            m_scalar = new ScalarPropagationParameter();
            // Each argument is one order, so new PropagationScalar(5.0, 0.1) means a value of 5.0
            // with a rate of 0.1.
            m_initialState = new Motion<double>(initialValues);
            Identification = "PropagationScalar" + GetHashCode().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a <see cref="PropagationScalar"/> from an existing instance.
        /// Used in the cloning process
        /// </summary>
        protected PropagationScalar(PropagationScalar existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The initial state and weights are nullable value types and are copied as values.
            // Only the reference members go through the context.
            m_initialState = existingInstance.m_initialState;
            m_rate = context.UpdateReference(existingInstance.m_rate);
            m_weights = existingInstance.m_weights;
            m_scalar = context.UpdateReference(existingInstance.m_scalar);
            // When the context leaves the parameter unmapped, it is cloned so the copy gets its
            // own parameter instead of sharing this one's.
            if (ReferenceEquals(m_scalar, existingInstance.m_scalar))
                m_scalar = (ScalarPropagationParameter)existingInstance.m_scalar.Clone(context);
        }

        /// <summary>
        /// Copies the <see cref="PropagationScalar"/> using a <see cref="CopyContext" />.
        /// </summary>
        /// <param name="context">The context of the copy</param>
        /// <returns>A new copy of the <see cref="PropagationScalar"/></returns>
        public override object Clone(CopyContext context)
        {
            return new PropagationScalar(this, context);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Enumerates a list of the objects that this PropagationScalar depends up.
        /// </summary>
        protected override void EnumerateDependenciesOfPropagationStateElementDerivedObject(DependencyEnumerator enumerator)
        {
            // The initial state and weights are plain values, so only the rate and the parameter
            // are enumerated as dependencies.
            enumerator.Enumerate(m_rate);
            enumerator.Enumerate(m_scalar);
        }

        /// <summary>
        /// Computes a hash code based on the definition of this object.
        /// </summary>
        /// <returns>Hash code</returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            return HashCode.Combine(
                65655893,
                HashCode.GetHashCode(m_initialState),
                DefinitionalObject.GetDefinitionHashCode(m_rate),
                DefinitionalObject.GetDefinitionHashCode(m_scalar),
                HashCode.GetHashCode(m_weights));
        }

        /// <summary>
        /// Verifies if the specified object has the same definition as this one.
        /// </summary>
        /// <param name="other">The other object to compare with</param>
        /// <returns><c>true</c> if the two objects have the same definition; otherwise <c>false</c></returns>
        protected override bool CheckForSameDefinition(PropagationStateElement other)
        {
            PropagationScalar otherAsPropagationScalar = other as PropagationScalar;
            if (otherAsPropagationScalar == null)
                return false;
            return DefinitionalObject.AreSameDefinition(m_initialState, otherAsPropagationScalar.m_initialState) &&
                   DefinitionalObject.AreSameDefinition(m_rate, otherAsPropagationScalar.m_rate) &&
                   DefinitionalObject.AreSameDefinition(m_scalar, otherAsPropagationScalar.m_scalar) &&
                   DefinitionalObject.AreSameDefinition(m_weights, otherAsPropagationScalar.m_weights);
        }

        /// <summary>
        /// Freezes the the objects this one depends on.
        /// </summary>
        protected override void FreezeAggregatedObjects()
        {
            m_scalar.Freeze();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Retreives a ElementConverter that can format the indexed state to this PropagationState
        /// </summary>
        /// <param name="group">The evaluator group</param>
        /// <param name="stateInputIndices">Indices for inputs into this state element.  This can be used by the PropagationStateElement
        /// to create evaluators with access to these inputs into the state array.</param>
        /// <returns>A PropagationStateElementConverter</returns>
        /// <exception cref="PropertyInvalidException">
        ///   The <see cref="PropertyInvalidException" /> exception is thrown when
        ///   <para>
        ///   <see cref="InitialState" /> was not set
        ///   </para>
        ///   <para>
        ///   Necessary evaluators were not specified.
        ///   </para>
        /// </exception>
        public override PropagationStateElementConverter GetConverter(EvaluatorGroup group, Motion<int[]> stateInputIndices)
        {
            if (null == m_initialState)
                throw new PropertyInvalidException("InitialState", PropertyInvalidException.PropertyMustBeSet);
            // The checks run in a fixed order: initial state first, then the derivative, then the
            // weight order. The first missing item decides which exception is thrown.
            if (null == ScalarDerivative)
                throw new PropertyInvalidException("ScalarDerivative", PropertyInvalidException.PropertyCannotBeNull);
            // Weights must have the same motion order as the initial state. For example, an
            // initial state (5.0, 0.1) needs exactly two weights.
            if (m_weights != null)
                if (m_weights.Value.Order != m_initialState.Value.Order)
                    throw new PropertyInvalidException("AdaptiveWeights", ModelsLocalization.WeightsOrderInconsistent);

            int[] ecefPositionQuaternionSpinIndices;
            ecefPositionQuaternionSpinIndices = new int[stateInputIndices.Order + 1];
            for (int i = 0; i < ecefPositionQuaternionSpinIndices.Length; i++)
                ecefPositionQuaternionSpinIndices[i] = stateInputIndices[i][0]; //first dimension, index 0
            ScalarPropagationParameter.ConfigureIndicesOnEvaluator(group, m_scalar,
                new Motion<int>(ecefPositionQuaternionSpinIndices));

            // This tests the field, not the property, so default ones are passed only if
            // AdaptiveWeights was read earlier. Otherwise the converter is built without weights.
            if (m_weights.HasValue)
                return
                    new PropagationConverter(
                        Identification,
                        stateInputIndices, m_initialState.Value, m_weights.Value);
            
            return
                new PropagationConverter(
                    Identification,
                    stateInputIndices, m_initialState.Value);
        }

        /// <summary>
        /// Retreives a <see cref="PropagationStateElementEvaluator"/> that calculates the initial derivatives to the indexed state
        /// in this PropagationStateElement
        /// </summary>
        /// <param name="group">The evaluator group</param>
        /// <returns>A PropagationStateElementEvaluator</returns>
        /// <exception cref="PropertyInvalidException">
        ///   The <see cref="PropertyInvalidException" /> exception is thrown when
        ///   <para>
        ///   <see cref="InitialState" /> was not set
        ///   </para>
        ///   <para>
        ///   Necessary evaluators were not specified.
        ///   </para>
        /// </exception>
        public override PropagationStateElementEvaluator GetDerivatives(EvaluatorGroup group)
        {
            if (null == m_initialState)
                throw new PropertyInvalidException("InitialState", PropertyInvalidException.PropertyMustBeSet);
            if (null == ScalarDerivative)
                throw new PropertyInvalidException("ScalarDerivative", PropertyInvalidException.PropertyCannotBeNull);
            if (m_weights != null)
                if (m_weights.Value.Order != m_initialState.Value.Order)
                    throw new PropertyInvalidException("AdaptiveWeights", ModelsLocalization.WeightsOrderInconsistent);
            // The same validation as GetConverter runs before the evaluator is built, so the
            // callback can rely on ScalarDerivative being set.
            return group.CreateEvaluator(CreateEvaluator);
        }

        PropagationStateElementEvaluator CreateEvaluator(EvaluatorGroup group)
        {
           
            //required by all evaluators
            ScalarEvaluator ecefPositionRate = ScalarDerivative.GetEvaluator(group);

            // The rate evaluator comes from ScalarDerivative in the same group, and the state
            // evaluator wraps it.
            return new ScalarStateEvaluator(ecefPositionRate);
        }

        #endregion

        #region Protected Internal Classes

        private class PropagationConverter : PropagationStateElementConverter
        {
            #region Fields

            #endregion

            #region Constructors

            /// <summary>
            /// Used only by Clone. The base copies all converter state, and this class adds no
            /// fields of its own.
            /// </summary>
            private PropagationConverter(
               PropagationConverter existingInstance,
               CopyContext context)
                : base(existingInstance, context)
            {
            }

            private static readonly Type s_typeOfOutput = TypeOf<double>();

            private static Type TypeOf<T>()
            {// Used internally to support calling reflection on COM object
                return typeof(T);
            }

            private static Motion<double[]> ConvertInitialState(Motion<double> initialState)
            {
                // Each order becomes its own single-element array, so (5.0, 0.1) becomes {{5.0},
                // {0.1}}. Weights pass through here too and take the same shape.
                double[][] output = new double[initialState.Order + 1][];
                for (int i = 0; i <= initialState.Order; ++i)
                {
                    output[i] = new double[1];
                    output[i][0] = initialState[i];
                }
                return new Motion<double[]>(output);
            }

            public PropagationConverter(string name, Motion<int[]> indices, Motion<double> initialState)
                : base(name, indices, ConvertInitialState(initialState))
            {
            }

            public PropagationConverter(string name, Motion<int[]> indices, Motion<double> initialState, Motion<double> weights)
                : base(name, indices, ConvertInitialState(initialState), ConvertInitialState(weights))
            {
            }

            #endregion

            #region PropagationStateElement Overrides

            /// <summary>
            /// Gets the type of individual state element exposed to outer-most layers of the state propagators
            /// (like the PropagationIntegrator or specific engine wrappers)
            /// </summary>
            public override Type TypeOfOutput
            {
                get
                {
                    return s_typeOfOutput;
                }
            }

            /// <summary>
            /// Gets the dimension of the state element
            /// </summary>
            public override int Dimension
            {
                get
                {
                    return s_scalarStateDimension;
                }
            }

            #endregion

            #region PropagationStateElementConverter Overrides

            /// <summary>
            /// Convert the state element from the raw state (all of the system state) to the quantity being evaluated
            /// </summary>
            /// <typeparam name="T">Type of the output expected</typeparam>
            /// <param name="state">Current System State</param>
            /// <returns>The element being evaluated at the time of the state specified</returns>
            public override Motion<T> ConvertState<T>(double[] state)
            {
                // T must be exactly double. Any other type throws instead of being converted.
                if (typeof(T) != TypeOfOutput)
                    throw new InvalidOperationException(
                        String.Format(CultureInfo.CurrentCulture,
                        ModelsLocalization.StateOutputIncorrectType,
                        Identification, TypeOfOutput));

                int i;
                double[] output = new double[StateIndices.Order + 1];
                // One value is read per order, from the raw index stored for that order. Indices
                // {{3}, {4}} yield a motion of state[3] and state[4].
                for (i = 0; i <= StateIndices.Order; i++)
                    output[i] = state[StateIndices[i][0]];

                // The cast goes through object because Motion<double> cannot be converted to
                // Motion<T> directly. The type check above guarantees that T is double.
                return (Motion<T>)(Object)new Motion<double>(output);
            }

            /// <summary>
            /// Returns the class's state element from the wider-based state parameter that contains all elements in the form of <see cref="Motion{T}">Motion</see>>
            /// </summary>
            /// <param name="overallState">Overall state which contains all elements in a propagator</param>
            /// <returns>The state element</returns>
            public override Motion<Double[]> GetElementFromState(double[] overallState)
            {
                int i;
                double[][] newInitialConditions = new double[StateIndices.Order + 1][];
                // Same layout as ConvertInitialState: one single-element array per order, taken
                // from this element's slots.
                for (i = 0; i <= StateIndices.Order; i++)
                    newInitialConditions[i] = new double[] { overallState[StateIndices[i][0]] };

                return new Motion<double[]>(newInitialConditions);
            }

            /// <summary>
            /// Adjusts the initial conditions to reflect structural information (<see cref="PropagationStateElement"/> may call
            /// this several times, adjusting with increasing orders as additional structural information as specified).
            /// </summary>
            /// <typeparam name="T">Type of object being specified back into the </typeparam>
            /// <param name="initialState">The initial conditions for the State</param>
            /// <param name="newInitialConditions">The new initial conditions to be specified back</param>
            /// <returns>true if all have been adjusted, false if more are available.</returns>
            public override bool AdjustStateWithType<T>(
                double[] initialState, Motion<T> newInitialConditions)
            {
                // Writes no more than Order entries and no more than the orders supplied. Extra
                // orders in the input are ignored.
                for( int i=0; i < Order && i <= newInitialConditions.Order; ++i)
                {
                	object val = newInitialConditions[i];
                    // Each entry is boxed and then tested, so a non-double T throws on the first
                    // entry and leaves the rest unwritten.
                    if (val is Double)
                    	initialState[StateIndices[i][0]] = (Double)val;
                    else
                    	throw new InvalidOperationException(String.Format(
							CultureInfo.CurrentCulture,
							ModelsLocalization.StateOutputIncorrectType,
							Identification, typeof(Double)));
                }

                // Returns true only when exactly orders 0 through Order-1 were supplied; fewer
                // means later calls may add more. With Order 2, an input of motion order 1
                // completes the element.
                return newInitialConditions.Order == Order - 1;
            }

            /// <summary>
            /// Adjusts the initial conditions to reflect structural information (<see cref="PropagationStateElement"/> may call
            /// this several times, adjusting with increasing orders as additional structural information as specified).
            /// </summary>
            /// <param name="overallRawState">The initial conditions for the State</param>
            /// <param name="stateElementValues">State element values</param>
            /// <returns><c>true</c> if all have been adjusted, <c>false</c> if more are available.</returns>
            public override bool AdjustStateFromElement(double[] overallRawState, Motion<double[]> stateElementValues)
            {
                // Same bounds and completion rule as AdjustStateWithType, with no type check
                // because the values are already doubles.
                for (int i = 0; i < Order && i <= stateElementValues.Order; ++i)
                    overallRawState[StateIndices[i][0]] = stateElementValues[i][0];

                return stateElementValues.Order == Order - 1;
            }

            /// <summary>
            /// Copies the converter using a <see cref="CopyContext" />.
            /// </summary>
            /// <param name="context">The context of the copy</param>
            /// <returns>A new copy of the converter</returns>
            public override object Clone(CopyContext context)
            {
                return new PropagationConverter(this, context);
            }
            #endregion
        }

        #endregion

        #region Protected Internal Classes

        private class ScalarStateEvaluator : PropagationStateElementEvaluator
        {
            #region Fields
            /// <summary>
            /// The evaluator for the time derivative of the scalar. Thread safety, time variation
            /// and availability all follow it.
            /// </summary>
            private ScalarEvaluator m_flowRate;
            #endregion

            #region Properties

            /// <summary>
            /// Gets an indication of whether or not the Evaluator is valid for use on multiple treads simultaneously.
            /// </summary>
            public override Boolean IsThreadSafe
            {
                get { return m_flowRate.IsThreadSafe; }
            }

            /// <summary>
            /// Gets an indication of whether or not the evaluator may return different values for a request for two uniquely specified
            /// dates, x1 and x2. Length is an example of a <c>non</c> time-varying evaluator.
            /// </summary>
            /// <returns>
            /// <c>true</c> if the evaluator is time-varying; otherwise, <c>false</c>.
            /// </returns>
            public override Boolean IsTimeVarying
            {
                get { return m_flowRate.IsTimeVarying; }
            }

            #endregion

            #region Constructors

            /// <summary>
            /// Protected constructor exposed for cloning purposes.
            /// </summary>
            /// <param name="existingInstance">The instance from which to create the new instance.</param>
            /// <param name="context">The copy context to use for translating references.</param>
            protected ScalarStateEvaluator(ScalarStateEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The shared reference is copied first and then remapped, so the copy uses a
                // cloned rate evaluator when the context has one.
                m_flowRate = existingInstance.m_flowRate;

                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Creates a new instance with the specified parameters
            /// </summary>
            /// <param name="flowRate">The evaluator from which time derivatives are obtained</param>
            public ScalarStateEvaluator(ScalarEvaluator flowRate)
            {
                 m_flowRate = flowRate;
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Adds the derivatives to the derivative array
            /// </summary>
            /// <param name="x">Point in time to evaluate at</param>
            /// <param name="mode">Mode at which to evaluate in.  When set to <see cref="DerivativeMode.StateOnly" />, no derivative is added.</param>
            /// <param name="derivativeArray">The derivative array to add to (this array is initially populated with the current state derivatives)</param>
            public override void AddDerivatives(JulianDate x, DerivativeMode mode, PropagationStateArray derivativeArray)
            {
                if (mode != DerivativeMode.StateOnly)
                {
                    double velocity = m_flowRate.Evaluate(x);
                    // Only slot 0 of this element's derivative array is written, with the rate of
                    // the value. In StateOnly mode nothing is written and the array keeps its
                    // prior contents.
                    derivativeArray[0] = velocity;
                }
            }

            /// <summary>
            /// Updates references to evaluators during a copy operation.
            /// </summary>
            /// <param name="context">The copy context to use for translating references.</param>
            /// <remarks>
            /// <para>
            /// Derived classes generally will not override this method.  It exists for use during a Copy operation.
            /// This method is functionally offered during the copy process, rather than a constructor) since the evaluators
            /// themselves may have been cloned during the copy operation.
            /// </para>
            /// </remarks>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_flowRate = context.UpdateReference(m_flowRate);
            }

            /// <summary>
            /// Determines whether a evaluation of a function can be performed for a given date.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>
            /// <see langword="true" /> if the specified date is available; otherwise, <see langword="false" />.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return m_flowRate.IsAvailable(date);
            }

            /// <summary>
            /// Gets the date/time intervals where a evaluation of a function can be performed.
            /// </summary>
            /// <param name="consideredIntervals">The considered intervals.</param>
            /// <returns>
            /// A <see cref="TimeIntervalCollection" />
            /// indicating times where a evaluation of a function with respect to a moving 
            /// central body can be performed.
            /// </returns>
            /// <exception cref="ArgumentNullException">
            ///   The <see cref="ArgumentNullException" /> exception is thrown when
            ///   <list type="bullet">
            ///     <item>
            ///       <description><paramref name="consideredIntervals" /> is <see langword="null" />.</description>
            ///     </item>
            ///   </list>
            ///   </exception>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_flowRate.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Copies the evaluator using a <see cref="CopyContext" />.
            /// </summary>
            /// <param name="context">The context of the copy</param>
            /// <returns>A new copy of the evaluator</returns>
            public override object Clone(CopyContext context)
            {
                return new ScalarStateEvaluator(this, context);
            }
            #endregion

            #region Dispose support

            /// <summary>
            /// Releases unmanaged resources and performs other cleanup operations before the
            /// <see cref="ScalarStateEvaluator" /> is reclaimed by garbage collection.
            /// </summary>
            /// <param name="disposing">A value of true if managed resources should be cleaned up</param>
            protected override void Dispose(Boolean disposing)
            {
                if (disposing)
                {
                    // The rate evaluator is disposed only on an explicit Dispose call, not during
                    // finalization.
                    m_flowRate.Dispose();
                }
            }

            #endregion
        }

        #endregion
    }
}
