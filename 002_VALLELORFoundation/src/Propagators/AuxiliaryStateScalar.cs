using System;
using System.Globalization;

using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// Specifies details of an auxiliary state that is a function of time.
    /// </summary>
    public class AuxiliaryStateScalar : AuxiliaryStateElement
    {
        private Scalar m_scalar;
        private int m_order;

        /// <summary>
        /// Gets or sets the scalar function of time that provides the value of this auxiliary state element at a particular
        /// time. Must not be null.
        /// </summary>
        public Scalar AuxiliaryScalar
        {
            get { return m_scalar; }
            set
            {
                // Changes are rejected once the object is frozen, so a definition in use cannot
                // shift under its evaluators.
                ThrowIfFrozen();
                m_scalar = value;
            }
        }

        /// <summary>
        /// The dimension of this auxiliary object - 1.
        /// </summary>
        public override int Dimension
        {
            // One scalar is one dimension whatever the order; derivatives add state slots through
            // Order, not Dimension.
            get { return 1; }
        }

        /// <summary>
        /// Gets or sets the motion order, i.e. if this auxiliary state is a position with first derivative velocity and second derivative
        /// acceleration, this value should be set to 1 if the scalar supplies the velocity and to 2 if it supplies both the
        /// velocity and the acceleration. The default value is 0.
        /// </summary>
        public override int Order
        {
            get { return m_order; }
            set
            {
                // Order sets how many state slots are read and written, so it is frozen along with
                // the scalar.
                ThrowIfFrozen();
                m_order = value;
            }
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public AuxiliaryStateScalar()
        {
            // The hash code of this new instance is added so that default-built elements get
            // different identifications.
            Identification = "AuxiliaryStateScalar" + GetHashCode().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="value">The value to use.</param>
        public AuxiliaryStateScalar(Scalar value)
        {
            m_scalar = value;
            // Same naming scheme as the parameterless constructor.
            Identification = "AuxiliaryStateScalar" + GetHashCode().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Initializes a new instance as a clone (deep copy) of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to be cloned.</param>
        /// <param name="context">The context for the cloning operation.</param>
        protected AuxiliaryStateScalar(AuxiliaryStateScalar existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_order = existingInstance.m_order;
            // The scalar is mapped through the copy context so a deep clone can point at the
            // copied scalar rather than the original.
            m_scalar = context.UpdateReference(existingInstance.m_scalar);
        }

        /// <summary>
        /// Clones the current object and returns a new object with associated sub-objects filtered based on the context.
        /// </summary>
        /// <param name="context"> The context defining sub-objects to copy.</param>
        /// <returns> It returns a copy of current object.</returns>
        public override object Clone(CopyContext context)
        {
            return new AuxiliaryStateScalar(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies of this object.
        /// </summary>
        /// <param name="enumerator">A function that adds the dependencies to a list.</param>
        protected override void EnumerateDependenciesOfAuxiliaryStateElementDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_scalar);
        }

        /// <summary>
        /// Determines the hash code for the sub-class instance definition.
        /// </summary>
        /// <returns>The hash of the class instances which have the same definition.</returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // The seed and the order are combined with the scalar's definition hash so that
            // elements differing only in order hash differently.
            return HashCode.Combine(698055724,
                DefinitionalObject.GetDefinitionHashCode(m_scalar), m_order.GetHashCode());
        }

        /// <summary>
        /// Tests whether on not two sub-class instances are equal. In addition to the base-class tests,
        /// tests that both class instances have the same definition.
        /// </summary>
        /// <param name="other">The other class instance to compare with this class instance.</param>
        /// <returns> Returns true if both instances have the same definition for all parameters.
        /// It returns false if both instances differ in any parameter.</returns>
        protected override bool CheckForSameDefinition(AuxiliaryStateElement other)
        {
            // An element of another type is never the same definition, even if the base checks
            // pass.
            AuxiliaryStateScalar otherAuxScalar = other as AuxiliaryStateScalar;
            if (otherAuxScalar != null)
            {
                return
                    m_order == otherAuxScalar.m_order &&
                    DefinitionalObject.AreSameDefinition(m_scalar, otherAuxScalar.m_scalar);
            }
            return false;
        }

        /// <summary>
        /// Gets an object that allows the evaluation of the scalar at a single point in time.
        /// </summary>
        /// <param name="auxiliaryIndices">The indices of the auxiliary states for this converter.</param>
        /// <returns>An object that allows the converting a state to a converter object.</returns>
        /// <remarks>
        /// If the export function is called twice with the same parameters, it may or may not return the same instance of
        /// evaluator. In the simplest cases, a new instance is returned each time. In more complex cases, an existing instance
        /// may be returned if it is still valid, i.e. if the existing instance will return the same values for all the
        /// inputs that it has been used previously with.
        /// </remarks>
        public override AuxiliaryStateElementConverter GetConverter(Int32[] auxiliaryIndices)
        {
            // The check is made when the converter is requested, not when the property is set, so
            // a null scalar is reported only when it is used.
            if (m_scalar == null)
            {
                throw new PropertyInvalidException("AuxiliaryScalar", PropertyInvalidException.PropertyCannotBeNull);
            }

            // The converter gets only the name, indices and order, never the scalar, so it reads
            // values from the state array alone.
            return new AuxiliaryConverter(Identification, auxiliaryIndices, m_order);
        }

        /// <summary>
        /// Gets an object that allows the evaluation of the constant at a given point in time and caches the evaluator.
        /// </summary>
        /// <param name="group">The evaluator group in which to share information between evaluators.</param>
        /// <param name="auxiliaryIndices">The indices of the auxiliary states for this evaluator.</param>
        /// <returns>An object that allows the evaluation of this element at a particular time.</returns>
        /// <remarks>
        /// If the export function is called twice with the same parameters, it may or may not return the same instance of
        /// evaluator. In the simplest cases, a new instance is returned each time. In more complex cases, an existing instance
        /// may be returned if it is still valid, i.e. if the existing instance will return the same values for all the
        /// inputs that it has been used previously with.
        /// </remarks>
        public override AuxiliaryStateElementEvaluator GetEvaluator(EvaluatorGroup group, Int32[] auxiliaryIndices)
        {
            // Same null check as in GetConverter, so the evaluator path fails with the same
            // property error.
            if (m_scalar == null)
            {
                throw new PropertyInvalidException("AuxiliaryScalar", PropertyInvalidException.PropertyCannotBeNull);
            }

            // Creation goes through the group so evaluators in the same group can share one
            // instance rather than building duplicates.
            return group.CreateEvaluator<AuxiliaryStateElementEvaluator>(CreateEvaluator);
        }

        private AuxiliaryStateElementEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // The scalar's evaluator is made within the same group, so it shares cached work with
            // the rest of that group.
            return new AuxiliaryEvaluator(m_scalar.GetEvaluator(group), m_order);
        }

        #region Private Class - AuxiliaryConverter

        private class AuxiliaryConverter : AuxiliaryStateElementConverter
        {
            private int m_order;

            // The output of an AuxiliaryStateElementConverter object is hardcoded in "Motion<double>", therefore its TypeOfOutput always sets as type of "double".
            private static readonly Type s_typeOfOutput = TypeOf<double>();


            public override int Order { get { return m_order; } }
            public override int Dimension { get { return 1; } }
            public override Type TypeOfOutput { get { return s_typeOfOutput; } }
            /// <summary>
            /// Reports thread safety as true because ConvertState reads only the input array and
            /// fields set at construction.
            /// </summary>
            public override bool IsThreadSafe { get { return true; } }

            private static Type TypeOf<T>()
            {
                return typeof(T);
            }

            /// <summary>
            /// Constructs a new instance.
            /// </summary>
            /// <param name="name"> The name of the converter.</param>
            /// <param name="indices">Tand array of integers containing indices of states associated with this object's output.</param>
            /// <param name="order">The order of the motion (i.e. 1 = position+velocity).</param>
            public AuxiliaryConverter(string name, Int32[] indices, int order)
                : base(name, indices)
            {
                m_order = order;
            }

            /// <summary>
            /// Initializes a new instance as a clone (deep copy) of an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to be cloned.</param>
            /// <param name="context">The context for the cloning operation.</param>
            private AuxiliaryConverter(AuxiliaryConverter existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_order = existingInstance.m_order;
            }

            /// <summary>
            /// Evaluates the value using the auxiliary state within the propagation state array.
            /// </summary>
            /// <typeparam name="T">The type that this object should output.</typeparam>
            /// <param name="auxiliaryState">The set of arrays containing the propagation state.</param>
            /// <returns>The value of the expression for the given state.</returns>
            public override Motion<T> ConvertState<T>(double[] auxiliaryState)
            {
                // Only double output is built, so any other T is rejected here before the cast
                // through object below, which would otherwise fail at run time.
                if (typeof(T) != TypeOfOutput)
                {
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.CurrentCulture,
                            ModelsLocalization.StateOutputIncorrectType, Identification, TypeOfOutput));
                }

                // Order n needs n+1 slots: value plus n derivatives. Order 2 reads three entries,
                // value, first and second derivative, through AuxiliaryIndices[0..2], so the index
                // array must hold at least Order+1 entries.
                var result = new double[m_order + 1];

                for (int i = 0; i <= m_order; i++)
                {
                    result[i] = auxiliaryState[AuxiliaryIndices[i]];
                }
                // The boxing through object lets the Motion<double> be returned as Motion<T>; it
                // is valid only because the type check above has made T double.
                return (Motion<T>)(object)new Motion<double>(result);
            }

            /// <summary>
            /// Clones the current object and returns a new object with associated sub-objects filtered based on the context.
            /// </summary>
            /// <param name="context"> The context defining sub-objects to copy.</param>
            /// <returns> It returns a copy of current object. </returns>
            public override Object Clone(CopyContext context)
            {
                return new AuxiliaryConverter(this, context);
            }
        }

        #endregion

        #region Private Class - AuxiliaryEvaluator

        private class AuxiliaryEvaluator : AuxiliaryStateElementEvaluator
        {
            /// <summary>
            /// Evaluator used to return the scalar value.
            /// </summary>
            private ScalarEvaluator m_eval;

            /// <summary>
            /// Auxiliary state order
            /// </summary>
            private readonly int m_order;

            /// <summary>
            /// Gets a value indicating whether this auxiliary state evaluator can be used from multiple threads at the same time.
            /// </summary>
            public override bool IsThreadSafe
            {
                // Thread safety and time variation are those of the wrapped scalar evaluator,
                // since this class adds no state that changes.
                get { return m_eval.IsThreadSafe; }
            }

            /// <summary>
            /// Determines if the value for this element may change over time, or if it is always a constant. 
            /// </summary>
            public override bool IsTimeVarying
            {
                get { return m_eval.IsTimeVarying; }
            }

            /// <summary>
            /// Constructs a new instance to return the value of the given scalar.
            /// </summary>
            /// <param name="eval">The scalar that this will return the value for.</param>
            /// <param name="order">The order.</param>
            public AuxiliaryEvaluator(ScalarEvaluator eval, int order)
            {
                m_eval = eval;
                m_order = order;
            }

            /// <summary>
            /// Initializes a new instance as a clone (deep copy) of an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to be cloned.</param>
            /// <param name="context">The context for the cloning operation.</param>
            protected AuxiliaryEvaluator(AuxiliaryEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // All immutable values should just get copied by reference.
                m_eval = existingInstance.m_eval;
                m_order = existingInstance.m_order;

                // Update references if needed.
                UpdateEvaluatorReferences( context );
            }

            /// <summary>
            /// Computes the value of the auxiliary state at the given time.
            /// </summary>
            /// <param name="time">The time.</param>
            /// <param name="auxiliaryArray">
            /// On input, this array contains just the auxiliary state values at the specified
            /// time. On output, it must contain the current auxiliary state values at the specified
            /// time.
            /// </param>
            public override void ComputeAuxiliary(JulianDate time, PropagationStateArray auxiliaryArray)
            {
                // The scalar may return fewer derivatives than m_order asks for, so the loop below
                // follows evaluation.Order rather than m_order.
                Motion<double> evaluation = m_eval.Evaluate(time, m_order);

                int i = 0;

                // Entries are written from index 0 in order: value first, then each derivative,
                // matching the layout the converter reads back.
                for (int j = 0; j <= evaluation.Order; j++)
				{
					auxiliaryArray[i] = evaluation[j];
					i++;
				}					
            }

            /// <summary>
            /// Update ScalarEvaluator references based on the given context.
            /// </summary>
            /// <param name="context">The context that defines how to copy the instance and how to update its references.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_eval = context.UpdateReference(m_eval);
            }

            /// <summary>
            /// Gets a boolean indicating whether the given state information is available at the provided time.
            /// </summary>
            /// <param name="date">The time at which to evaluate.</param>
            /// <returns>True if the requested date is available. False if it is not.</returns>
            public override Boolean IsAvailable(JulianDate date)
            {
                return m_eval.IsAvailable( date );
            }

            /// <summary>
            /// Gets the collection of sub-intervals in the supplied consideredInterval containing all of the times at which
            /// this evaluator will have state information.
            /// </summary>
            /// <param name="consideredIntervals">The interval in which to find all available intervals.</param>
            /// <returns>
            /// The valid intervals between this evaluator will return valid state information.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_eval.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Clones the current object and returns a new object with associated sub-objects filtered based on the context.
            /// </summary>
            /// <param name="context"> The context defining sub-objects to copy.</param>
            /// <returns> It returns a copy of current object.</returns>
            public override object Clone(CopyContext context)
            {
                return new AuxiliaryEvaluator(this, context);
            }

            /// <summary>
            /// Releases resources and removes references that are held by this evaluator.
            /// </summary>
            /// <param name="disposing">
            /// Indicates whether resources and references that are referenced by other objects should be removed as well.
            /// </param>
            protected override void Dispose(Boolean disposing)
            {
                if (disposing)
                {
                    // The wrapped evaluator is owned by this one and is disposed only on an
                    // explicit dispose.
                    m_eval.Dispose();
                }
            }
        }

        #endregion
    }
}
