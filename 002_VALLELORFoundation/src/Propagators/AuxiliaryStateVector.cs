using System;
using System.Globalization;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.Time;


namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// Represents a user-defined Cartesian vector that is computed during propagation.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <see cref="AuxiliaryStateVector" /> instances are used to perform numerical integration
    /// of an acceleration vector to populate an <see cref="AuxiliaryStateVector" /> of higher order
    /// during a numerical propagation.
    /// </para>
    /// </remarks>
    public class AuxiliaryStateVector : AuxiliaryStateElement
    {
        /// <summary>
        /// Gets or sets the <see cref="Vector"/> representing the ordered value of the <see cref="AuxiliaryStateElement"/>.
        /// </summary>
        public Vector AuxiliaryVector
        {
            get
            {
                return m_vector;
            }
            set
            {
                ThrowIfFrozen();
                m_vector = value;
            }
        }

        /// <summary>
        /// The dimension of the state.
        /// </summary>
        /// <value>An integer representing the dimension (3).</value>
        public override int Dimension
        {
            get { return 3; }
        }

        /// <summary>
        /// The order of the <see cref="AuxiliaryStateElement"/>, indicating the number of integrals.
        /// </summary>
        /// <value>An integer representing the auxiliary order.</value>
        public override int Order
        {
            get
            {
                return m_order;
            }
            set
            {
                ThrowIfFrozen();
                m_order = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuxiliaryStateVector"/> class.
        /// </summary>
        public AuxiliaryStateVector()
        {
            // The default name embeds the hash code so separately created vectors tend to get
            // different identifications, and thus distinct definitions.
            Identification = "AuxiliaryStateVector" + GetHashCode().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuxiliaryStateVector"/> class with the specified <see cref="Vector"/> value.
        /// </summary>
        /// <param name="value">The value.</param>
        public AuxiliaryStateVector(Vector value)
        {
            m_vector = value;
            // Same default naming as the parameterless constructor.
            Identification = "AuxiliaryStateVector" + GetHashCode().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Protected copy constructor for derived classes that support Clone.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The <see cref="CopyContext"/> to utilize when performing the copy operation.</param>
        protected AuxiliaryStateVector(AuxiliaryStateVector existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_order = existingInstance.m_order;
            // The vector goes through the context so a shared vector maps to the single cloned
            // instance.
            m_vector = context.UpdateReference(existingInstance.m_vector);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance using the specified context.
        /// </summary>
        /// <param name="context">The <see cref="CopyContext"/> to utilize when performing the copy operation.</param>
        /// <returns>A cloned instance, unique from but equivalent to the current instance.</returns>
        public override object Clone (CopyContext context)
        {
            return new AuxiliaryStateVector(this, context);
        }

        /// <summary>
        /// Guarantees that the dependency enumerator is called on vectors this object depends on.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> with information about the outer enumeration process.</param>
        protected override void EnumerateDependenciesOfAuxiliaryStateElementDerivedObject(VALLELOR.Foundation.Infrastructure.DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_vector);
        }

        /// <summary>
        /// Computes the hash code for this definitional object as currently configured.
        /// </summary>
        /// <returns>A hashcode for this object.</returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // The constant seed separates this type's hashes from others that combine the same
            // fields.
            return HashCode.Combine(837208531, m_order.GetHashCode(), DefinitionalObject.GetDefinitionHashCode(m_vector));
        }

        /// <summary>
        /// Checks whether eventual derived class is in the same definition as another element.
        /// </summary>
        /// <param name="other">The other <see cref="AuxiliaryStateElement"/>.</param>
        /// <returns>Whether the two are in the same definition.</returns>
        protected override bool CheckForSameDefinition(AuxiliaryStateElement other)
        {
            AuxiliaryStateVector otherCopy = other as AuxiliaryStateVector;
            return otherCopy != null &&
                m_order == otherCopy.m_order &&
                DefinitionalObject.AreSameDefinition(m_vector, otherCopy.m_vector);
        }

        #region Converter

        /// <summary>
        /// Creates an <see cref="AuxiliaryStateElementConverter"/> representing the conversion between the state and an
        /// array of individual state values.
        /// </summary>
        /// <param name="auxiliaryIndices">The indices of the particular state elements in my state.</param>
        /// <returns>A converter for this <see cref="AuxiliaryStateVector"/>.</returns>
        public override AuxiliaryStateElementConverter GetConverter(int[] auxiliaryIndices)
        {
            // A missing vector is rejected when the converter is created, not later during
            // conversion.
            if (m_vector == null)
            {
                throw new PropertyInvalidException("AuxiliaryVector", PropertyInvalidException.PropertyCannotBeNull);
            }
            return new AuxiliaryConverter(this.Identification, auxiliaryIndices, m_order);
        }

        private class AuxiliaryConverter : AuxiliaryStateElementConverter
        {
            private readonly int m_order;

            public override int Order
            {
                get { return m_order; }
            }

            public override int Dimension
            {
                get { return 3; }
            }

            public override Type TypeOfOutput
            {
                get { return typeof(Cartesian); }
            }

            public override bool IsThreadSafe
            {
                get { return true; }
            }

            public AuxiliaryConverter(string name, int[] indices, int order)
                : base(name, indices)
            {
                m_order = order;
            }

            private AuxiliaryConverter(AuxiliaryConverter existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_order = existingInstance.m_order;
            }

            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            public override Motion<T> ConvertState<T>(double[] auxiliaryState)
            {
                if (typeof(T)!=typeof(Cartesian))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ModelsLocalization.StateOutputIncorrectType, this.Identification, typeof(Cartesian)));
                }
                else
                {
                    // One Cartesian per level from the value up to the m_order-th derivative.
                    // Order 2 needs 3 entries and 9 indices.
                    Cartesian[] cart = new Cartesian[m_order + 1];
                    int k = 0;
                    for (int i = 0; i <= m_order; i++)
                    {
                        // Consumes three consecutive entries of AuxiliaryIndices per level, in X,
                        // Y, Z order.
                        cart[i] = new Cartesian(auxiliaryState[AuxiliaryIndices[k]], auxiliaryState[AuxiliaryIndices[k + 1]], auxiliaryState[AuxiliaryIndices[k + 2]]);
                        k = k + 3;
                    }
                    // The cast goes through object because Motion<Cartesian> cannot convert
                    // directly to Motion<T>. The type check above guarantees T is Cartesian.
                    return (Motion<T>)(object)new Motion<Cartesian>(cart);
                }
            }

            public override object Clone(CopyContext context)
            {
                return new AuxiliaryConverter(this,context);
            }
        }

        #endregion

        #region Evaluator

        /// <summary>
        /// Creates an instance of the <see cref="AuxiliaryStateElementEvaluator"/> class that will compute
        /// the auxiliary state of this object at a specified time.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> to manage this evaluator.</param>
        /// <param name="auxiliaryIndices">The indices of the particular state elements in my state.</param>
        /// <returns>An evaluator for the auxiliary state of this object.</returns>
        public override AuxiliaryStateElementEvaluator GetEvaluator(EvaluatorGroup group, int[] auxiliaryIndices)
        {
            if (m_vector == null)
            {
                throw new PropertyInvalidException("AuxiliaryVector", PropertyInvalidException.PropertyCannotBeNull);
            }
            // The group builds the evaluator through this callback, which lets it manage evaluator
            // creation and sharing.
            return group.CreateEvaluator(this.CreateEvaluator);
        }

        private AuxiliaryStateElementEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // The vector is read when the group invokes the callback.
            return new AuxiliaryEvaluator(m_vector.GetEvaluator(group), m_order);
        }


        private class AuxiliaryEvaluator : AuxiliaryStateElementEvaluator
        {
            private VectorEvaluator m_eval;
            private readonly int m_order;

            public override bool IsThreadSafe
            {
                // Thread safety and time variation are those of the wrapped vector evaluator.
                get { return m_eval.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_eval.IsTimeVarying; }
            }

            public AuxiliaryEvaluator(VectorEvaluator eval, int order)
            {
                m_eval = eval;
                m_order = order;
            }

            protected AuxiliaryEvaluator(AuxiliaryEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_order = existingInstance.m_order;
                m_eval = existingInstance.m_eval;
                // Replaces the shared wrapped evaluator with its counterpart from the copy
                // context.
                UpdateEvaluatorReferences(context);
            }

            public override void ComputeAuxiliary(JulianDate time, PropagationStateArray auxiliaryArray)
            {
                Motion<Cartesian> cartState = m_eval.Evaluate(time, m_order);
                int j = 0;
                // Writes 3 × (Order + 1) consecutive values starting at index 0, using the order
                // actually returned by the vector evaluator.
                for (int i = 0; i <= cartState.Order; i++)
                {
                    auxiliaryArray[j] = cartState[i].X;
                    j++;
                    auxiliaryArray[j] = cartState[i].Y;
                    j++;
                    auxiliaryArray[j] = cartState[i].Z;
                    j++;
                }
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_eval = context.UpdateReference(m_eval);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_eval.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_eval.GetAvailabilityIntervals(consideredIntervals);
            }

            public override object Clone(CopyContext context)
            {
                return new AuxiliaryEvaluator(this,context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The wrapped evaluator is owned by this evaluator and is disposed with it.
                    m_eval.Dispose();
                }
            }
        }

        #endregion

        private Vector m_vector; 
        private int m_order;
    }
}
