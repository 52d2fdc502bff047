using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// Represents a vector in <see cref="NumericalPropagator">numerical propagation</see>.
    /// </summary>
    /// <seealso cref="PropagationBoolean"/>
    /// <seealso cref="PropagationScalar"/>
    public class PropagationVector : PropagationStateElement
    {
        /// <summary>
        /// Null means no weights were set. The AdaptiveWeights getter then fills this field lazily.
        /// </summary>
        private Nullable<Motion<double[]>> m_weights;
        private Nullable<Motion<Cartesian>> m_initialState;
        private VectorPropagationParameter m_vector;
        private Vector m_vectorRate;
        private Axes m_axes;

        #region Properties

        /// <summary>
        /// Gets the dimension of a <see cref="PropagationVector">propagation vector</see>, which is 3.
        /// </summary>
        public override int Dimension
        {
            get { return 3; }
        }

        /// <summary>
        /// Gets the order of the state, which is one greater than the <see cref="Order">order of the motion</see> of the <see cref="InitialState"/>.
        /// </summary>
        /// <exception cref="PropertyInvalidException">Thrown when the <see cref="InitialState"/> has not been set.</exception>
        public override int Order
        {
            get
            {
                // Order needs the initial state, so anything that reads Order, including the
                // AdaptiveWeights default, throws until it is set.
                if (m_initialState == null)
                    throw new PropertyInvalidException("InitialState", PropertyInvalidException.PropertyMustBeSet);

                // Example: an initial state of position and velocity (order 2) gives Order 3.
                return m_initialState.Value.Order + 1;
            }
        }

        /// <summary>
        /// Gets or sets the initial state of the propagation vector, where the length of the motion is equal to
        /// the order of the propagation vector state.  The remaining entries in the state will be initialized
        /// to zero.
        /// </summary>
        /// <exception cref="ChangeNotAllowedException">Thrown when trying to set the value on a frozen instance.</exception>
        public Motion<Cartesian> InitialState
        {
            // Reading Value while unset throws InvalidOperationException rather than the
            // PropertyInvalidException that Order uses.
            get { return m_initialState.Value; }
            set { ThrowIfFrozen(); m_initialState = value; }
        }

        /// <summary>
        /// Gets or sets the weights that will be used in <see cref="Numerics.AdaptiveStepSizeControllerOptions">adaptive step-size control</see>.
        /// </summary>
        /// <exception cref="ChangeNotAllowedException">Thrown when trying to set the value on a frozen instance.</exception>
        public Motion<double[]> AdaptiveWeights
        {
            get
            {
                if (!m_weights.HasValue)
                {
                    // The default is Order rows of Dimension (3) ones. With Order 3 that is 3×3
                    // ones. It is cached, so the first read fixes it.
                    double[][] values = new double[Order][];
                    for (int i = 0; i < Order; i++)
                    {
                        values[i] = new double[Dimension];
                        for (int j = 0; j < Dimension; j++)
                            values[i][j] = 1.0;
                    }
                    m_weights = new Motion<double[]>(values);
                }
                return m_weights.Value;
            }
            set { ThrowIfFrozen(); m_weights = new Nullable<Motion<double[]>>(value); }
        }

        /// <summary>
        /// Gets the vector that will accumulate values on each propagation step based on the derivatives of the state.
        /// The value is updated at the conclusion of each integration step to reflect the accumulated values over the course of that step.
        /// For example, a state of 6-element Cartesian state on a satellite will have position becoming accumulated into the
        /// <see cref="IntegrationValue"/> as it evolves.
        /// </summary>
        public Vector IntegrationValue
        {
            get { return m_vector; }
        }

        /// <summary>
        /// Gets or sets the derivative of the <see cref="IntegrationValue">vector being integrated</see> in the appropriate axes.  The dimension of this
        /// vector will be 3 for a true vector, but derivative of order up to one less than the Order.
        /// </summary>
        /// <exception cref="ChangeNotAllowedException">Thrown when trying to set the value on a frozen instance.</exception>
        public Vector VectorDerivative
        {
            get { return m_vectorRate; }
            set { ThrowIfFrozen(); m_vectorRate = value; }
        }

        /// <summary>
        /// Gets or sets the axes that the <see cref="VectorDerivative">vector to be integrated</see> is transformed into from its <see cref="VectorDerivative">native axes</see> prior to
        /// <see cref="IntegrationValue">integration</see> during each <see cref="PropagationStep">propagation step</see>.
        /// </summary>
        /// <exception cref="ChangeNotAllowedException">Thrown when trying to set the value on a frozen instance.</exception>
        public Axes PropagationAxes
        {
            get { return m_axes; }
            set { ThrowIfFrozen(); m_axes = value; }
        }

        /// <summary>
        /// Gets or sets the parameter that will be integrated and set on each propagation step.
        /// </summary>
        /// <exception cref="VALLELOR.Foundation.ChangeNotAllowedException">Thrown when trying to set the value on a frozen instance.</exception>
        public override PropagationStateParameter StateParameter
        {
            get { return m_vector.StateParameter; }
            // Forwards to the wrapped parameter without a frozen check here. Freezing the element
            // also freezes m_vector.
            set { m_vector.StateParameter = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationVector"/> class.
        /// The <see cref="PropagationStateElement.Identification">Identification</see> of the new instance will be generated by adding the hash code of the
        /// new instance to the string "PropagationVector". Other items must be set before using this instance.
        /// </summary>
        public PropagationVector()
        {
            // The identification varies with each instance's hash code, so two default vectors
            // normally have different identifications.
            Identification = "PropagationVector" + GetHashCode().ToString(CultureInfo.InvariantCulture);
            m_vector = new VectorPropagationParameter();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationVector"/> class with the specified initial state and
        /// <see cref="PropagationStateElement.Identification">Identification of</see> the
        /// new instance will be generated by adding the hash code of the
        /// new instance to the string "PropagationVector". This provides uniques across
        /// all <see cref="PropagationVector">propagation vectors</see>.
        /// </summary>
        /// <param name="initialValues">The initial state of the <see cref="PropagationVector"/>.  The order of the resulting propagation vector
        /// will be one greater than the length of this Motion.  The default propagation element value will be zero for each item above the initial
        /// state provided by this parameter.</param>
        public PropagationVector(params Cartesian[] initialValues)
        {
            m_vector = new VectorPropagationParameter();
            // The params array is wrapped as the motion: one Cartesian gives order 1, two give
            // order 2.
            m_initialState = new Motion<Cartesian>(initialValues);
            Identification = "PropagationVector" + GetHashCode().ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region Copying

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationVector"/> class as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance being copied.</param>
        /// <param name="context">The context of the requested copy.</param>
        protected PropagationVector(PropagationVector existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // UpdateReference lets the copy context substitute already-copied objects for axes and
            // the derivative vector.
            m_axes = context.UpdateReference(existingInstance.m_axes);
            m_initialState = existingInstance.m_initialState;
            m_vectorRate = context.UpdateReference(existingInstance.m_vectorRate);
            // Nullable motion values are assigned directly, with no per-element copy made here.
            m_weights = existingInstance.m_weights;

            // If the context has no mapping for the parameter it returns the same object. The
            // parameter is then cloned so the copy never shares its integration parameter with the
            // source.
            m_vector = context.UpdateReference(existingInstance.m_vector);
            if ((object)m_vector == (object)existingInstance.m_vector)
                m_vector = (VectorPropagationParameter)existingInstance.m_vector.Clone(context);
        }

        /// <summary>
        /// Returns a copy of the current instance.
        /// </summary>
        /// <param name="context">The context of the requested copy.</param>
        /// <returns>A copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new PropagationVector(this, context);
        }
        #endregion

        #region VALLELOR.Foundation.Infrastructure.DefinitionalObject

        /// <summary>
        /// Enumerates all the objects aggregated by this derived instance.
        /// </summary>
        /// <param name="enumerator">The dependancy enumerator to use to do the enumeration.</param>

        protected override void EnumerateDependenciesOfPropagationStateElementDerivedObject(DependencyEnumerator enumerator)
        {
            // The initial state and weights are values rather than definitional objects, so they
            // are compared and hashed but not enumerated.
            enumerator.Enumerate(m_axes);
            enumerator.Enumerate(m_vector);
            enumerator.Enumerate(m_vectorRate);
        }

        /// <summary>
        /// Defines the portion of the hash for the derived class, ignoring the base.
        /// </summary>
        /// <returns>Returns the hash for this specific type.</returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // The constant seeds the hash so this type's contribution differs from other element
            // types with similar fields.
            return HashCode.Combine(
                -1926105827,
                GetDefinitionHashCode(m_axes),
                HashCode.GetHashCode(m_initialState),
                GetDefinitionHashCode(m_vector),
                GetDefinitionHashCode(m_vectorRate),
                HashCode.GetHashCode(m_weights)
            );
        }

        /// <summary>
        /// Defines the portion of definition for the derived class. Base class is taken care of elsewhere.
        /// </summary>
        /// <param name="other">The other instance to which to compare.</param>
        /// <returns>Whether or not they define for an equivalent type to instantiate.</returns>
        protected override bool CheckForSameDefinition(PropagationStateElement other)
        {
            PropagationVector vector = other as PropagationVector;
            return (vector != null)
                && AreSameDefinition(m_axes, vector.m_axes)
                && AreSameDefinition(m_initialState, vector.m_initialState)
                && AreSameDefinition(m_vector, vector.m_vector)
                && AreSameDefinition(m_vectorRate, vector.m_vectorRate)
                && AreSameDefinition(m_weights, vector.m_weights);
        }

        /// <summary>
        /// Explicitly freezes any frozen aggregated objects that were not aggregated via <see cref="VALLELOR.Foundation.Infrastructure.DefinitionalObject.EnumerateDependencies"/>.
        /// </summary>
        protected override void FreezeAggregatedObjects()
        {
            m_vector.Freeze();
        }
        #endregion

        #region PropagationStateElement

        /// <summary>
        /// Gets a <see cref="PropagationStateElementConverter">state element converter</see> that converts back and forth between the <see cref="PropagationStateElement">propagation state element</see>
        /// and its time-dependent form.
        /// </summary>
        /// <returns>A <see cref="PropagationStateElementConverter">state element converter</see> that converts back and forth between the <see cref="PropagationStateElement">propagation state element</see>
        /// and its time-dependent form.</returns>
        /// <param name="group">The <see cref="EvaluatorGroup"/> to use to include the evaluators needed by this <see cref="PropagationStateElement"/>.</param>
        /// <param name="stateInputIndices">The array form of the propagation state indices to use for calculating the initial conditions.</param>
        /// <exception cref="NullReferenceException">Thrown when <paramref name="group"/> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="stateInputIndices"/> is null.</exception>
        /// <exception cref="PropertyInvalidException">Thrown when the <see cref="PropagationAxes"/> have not been set.</exception>
        /// <exception cref="PropertyInvalidException">Thrown when the <see cref="InitialState"/> has not been set.</exception>
        /// <exception cref="PropertyInvalidException">Thrown when the <see cref="VectorDerivative"/> has not been set.</exception>
        /// <exception cref="PropertyInvalidException">Thrown when the <see cref="AdaptiveWeights"/> order is inconsistent with <see cref="InitialState"/> order.</exception>
        public override PropagationStateElementConverter GetConverter(EvaluatorGroup group, Motion<int[]> stateInputIndices)
        {
            // Checks run in this order, so a vector with several unset properties reports
            // PropagationAxes first.
            if (m_axes == null)
                throw new PropertyInvalidException("PropagationAxes", PropertyInvalidException.PropertyCannotBeNull);
            if (m_initialState == null)
                throw new PropertyInvalidException("InitialState", PropertyInvalidException.PropertyMustBeSet);
            if (VectorDerivative == null)
                throw new PropertyInvalidException("VectorDerivative", PropertyInvalidException.PropertyCannotBeNull);
            // Weights are checked only when present. Without them the converter is built without
            // weights.
            if (m_weights != null)
            {
                if (m_weights.Value.Order != m_initialState.Value.Order)
                    throw new PropertyInvalidException("AdaptiveWeights", ModelsLocalization.WeightsOrderInconsistent);
            }

            // State indices are configured on the parameter before the converter is created.
            VectorPropagationParameter.ConfigureIndicesOnEvaluator(group, m_vector, stateInputIndices);
            return (m_weights != null)
                ? new CartesianStateElementConverter(Identification, stateInputIndices, m_initialState.Value, m_weights.Value)
                : new CartesianStateElementConverter(Identification, stateInputIndices, m_initialState.Value);
        }

        /// <summary>
        /// Gets a <see cref="PropagationStateElementEvaluator">derivative evaluator</see> that will add contributions to the derivatives.
        /// </summary>
        /// <returns>A <see cref="PropagationStateElementEvaluator">derivative evaluator</see> that will add contributions to the derivatives.</returns>
        /// <param name="group">The <see cref="EvaluatorGroup"/> to use to include the evaluators needed by this <see cref="PropagationStateElement"/>.</param>
        /// <exception cref="NullReferenceException">Thrown when <paramref name="group"/> is null.</exception>
        public override PropagationStateElementEvaluator GetDerivatives(EvaluatorGroup group)
        {
            // The group creates the evaluator through CreateEvaluator, so the derivative vector is
            // observed in the group's context.
            return group.CreateEvaluator<PropagationStateElementEvaluator>(CreateEvaluator);
        }
        #endregion

        private PropagationStateElementEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // The derivative vector is observed in the propagation axes, so the integrated values
            // are components in those axes.
            VectorEvaluator vectorRate = GeometryTransformer.ObserveVector(m_vectorRate, m_axes, group);
            return new VectorStateEvaluator(vectorRate);
        }

        #region VectorStateEvaluator

        /// <summary>
        /// Supplies the three rate components of the vector for each derivative evaluation.
        /// </summary>
        private class VectorStateEvaluator : PropagationStateElementEvaluator
        {
            private VectorEvaluator m_rate;

            public override bool IsThreadSafe
            {
                // Thread safety and time variation follow entirely from the wrapped rate
                // evaluator.
                get { return m_rate.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_rate.IsTimeVarying; }
            }

            public VectorStateEvaluator(VectorEvaluator rate)
            {
                m_rate = rate;
            }

            protected VectorStateEvaluator(VectorStateEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The source's rate evaluator is taken first and then remapped through the context
                // on the next call.
                m_rate = existingInstance.m_rate;

                UpdateEvaluatorReferences(context);
            }

            public override void AddDerivatives(JulianDate x, DerivativeMode mode, PropagationStateArray derivativeArray)
            {
                // In Newtonian mode this element contributes nothing and leaves the array
                // untouched.
                if (mode == DerivativeMode.Newtonian)
                    return;

                Cartesian cartesian = m_rate.Evaluate(x);
                // Writes indices 0–2 with the rate's X, Y and Z, replacing earlier values at those
                // indices rather than adding to them.
                derivativeArray[0] = cartesian.X;
                derivativeArray[1] = cartesian.Y;
                derivativeArray[2] = cartesian.Z;
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_rate = context.UpdateReference(m_rate);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_rate.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_rate.GetAvailabilityIntervals(consideredIntervals);
            }

            public override object Clone(CopyContext context)
            {
                return new VectorStateEvaluator(this, context);
            }

            [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This is the standard case.")]
            protected override void Dispose(bool disposing)
            {
                // The rate evaluator is disposed only on explicit disposal, because it is owned by
                // this evaluator.
                if (disposing)
                    m_rate.Dispose();
            }
        }
        #endregion
    }
}
