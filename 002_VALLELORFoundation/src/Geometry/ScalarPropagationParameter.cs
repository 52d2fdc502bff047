using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using System.Collections.Generic;
using System;
using VALLELOR.Foundation.Propagators.Advanced;

namespace VALLELOR.Foundation.Geometry
{
    internal sealed class ScalarPropagationParameter : Scalar, IPartialDifferentiable
    {
        public PropagationStateParameter StateParameter
        {
            get { return m_parameter; }
            set
            {
                ThrowIfFrozen();
                m_parameter = value;
            }
        }

        #region IPartialDifferentiable members
        /// <summary>
        /// Gets the number of dimensions of the independent variable on which this function is based. For example,
        /// if the Dimension is 3, then GetPartialDerivativesEvaluator() when passed an ordered list of 2 IPartialDifferentiable items,
        /// the result will have (2 x 3) == 6 independent variables.
        /// </summary>
        public int Dimension
        {
            // A single scalar contributes one independent variable.
            get { return 1; }
        }
        #endregion

        private PropagationStateParameter m_parameter = PropagationStateParameter.DefaultInstance;

        #region Constructors/Cloning/Freezable
        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarPropagationParameter"/> class.
        /// </summary>
        public ScalarPropagationParameter()
        {
            
        }

        /// <summary>
        /// Create a new instance of the <see cref="ScalarPropagationParameter"/> class from an existing
        /// instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance from which to initialize the new instance.</param>
        /// <param name="context">
        /// The copy context, which manages the copying of dependent objects.
        /// </param>
        private ScalarPropagationParameter(ScalarPropagationParameter existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_parameter = context.UpdateReference(existingInstance.m_parameter);
        }

        /// <summary>
        /// Creates an exact copy of this instance.
        /// </summary>
        /// <param name="context">
        /// The copy context, which manages the copying of dependent objects.
        /// </param>
        /// <returns>The copy.</returns>
        public override object Clone(CopyContext context)
        {
            return new ScalarPropagationParameter(this, context);
        }
        #endregion

        #region DefintionalObject
        /// <summary>
        /// Enumerates dependencies of this instance for the purpose of hash code and serialization support.
        /// </summary>
        /// <param name="enumerator">The enumerator to call once for each dependency.</param>
        protected override void EnumerateDependenciesOfScalarDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        /// When overridden in a derived class, computes a hash code based on the current property values of this instance.
        /// </summary>
        /// <returns>The computed hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            // Compute a unique code to help ensure this object isn't accidentally reused.
            const int constantClassCode = 0x0242C0FD;

            int hash = HashCode.Combine(
                constantClassCode, 
                DefinitionalObject.GetDefinitionHashCode(m_parameter));
            
            return hash;
        }

        /// <summary>
        /// Determines whether this definition parameters of the current object are the same as the definition parameters of the other object.
        /// </summary>
        /// <param name="other">The scalar to which to compare.</param>
        /// <returns>True if the current object has the same definition as the <paramref name="other"/> parameter or false if it doesn't.</returns>
        protected override bool CheckForSameDefinition(Scalar other)
        {
            // Equality is by identity, since each instance names one integrated state slot. Two
            // separate instances never count as the same definition.
            return ReferenceEquals(this, other);
        }
        #endregion

        /// <summary>
        /// Gets an evaluator for computing values.
        /// </summary>
        /// <param name="group">The evaluator group to which to attach the returned evaluator.</param>
        /// <returns>An evaluator for computing values.</returns>
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            return group.CreateEvaluator<IntegratedEvaluator,PropagationStateParameter>(CreateEvaluator, m_parameter);
        }

        private IntegratedEvaluator CreateEvaluator(EvaluatorGroup group, PropagationStateParameter parameter)
        {
            // The default index is state slot 0 with order 0. ConfigureIndicesOnEvaluator replaces
            // it with the real slots.
            var mi = new Motion<int>(new int[1]);
            return new IntegratedEvaluator(group, parameter, mi);
        }

        /// <summary>
        /// Configure the evaluator that will be requested by the caller, from this ScalarPropagationParameter instance,
        /// with custom indices.
        /// </summary>
        /// <param name="group">The evaluator group.</param>
        /// <param name="scalar">The scalar that will return an evaluator derived from this method.</param>
        /// <param name="stateInputIndices">The custom state indices that will the integrated values will be pulled from.</param>
        public static void ConfigureIndicesOnEvaluator(EvaluatorGroup group, ScalarPropagationParameter scalar,  Motion<int> stateInputIndices)
        {
            // The call goes through the group with the same factory and key, so it retrieves the
            // evaluator GetEvaluator already created and mutates its indices in place. It must run
            // before evaluation.
            var evaluator = group.CreateEvaluator<IntegratedEvaluator, PropagationStateParameter>(scalar.CreateEvaluator,
                                                                                                  scalar.m_parameter);
            evaluator.SetIndices(stateInputIndices);
        }

        #region IPartialDifferentiable
        
        /// <summary>
        /// Gets an evaluator that computes the partial derivatives of this object with respect to the given independentVariables.
        /// </summary>
        /// <param name="independentVariables">
        /// The independent variables with respect to which to compute the partial derivatives.
        /// </param>
        /// <param name="group">The evaluator group to which to attach the returned evaluator.</param>
        /// <returns>An evaluator for computing partial derivatives.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when independentVariables is null or when group is null.</exception>
        /// <exception cref="System.ArgumentException">Thrown any item of independentVariables is derived from <see cref="IPartialDifferentiable"/>
        /// in such a way that GetPartialDerivatives will never succeed for that item.</exception>
        public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            if (independentVariables == null)
            {
                throw new ArgumentNullException("independentVariables");
            }
            return group.CreateEvaluator<PartialDerivativesEvaluator, IList<IPartialDifferentiable>>(
                CreatePartialEvaluator, independentVariables);
        }

        private PartialDerivativesEvaluator CreatePartialEvaluator(EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
        {
            // The value is treated as having no dependence on any independent variable, so all
            // partial derivatives are zero.
            return PartialDerivativesFixed.CreatePartialDerivativesWithRespectToNothing(this).GetPartialDerivativesEvaluator(independentVariables, group);
        }
        #endregion

        private class IntegratedEvaluator : ScalarEvaluator
        {
            private ParameterEvaluator<PropagationEvaluationInformation> m_stateEvaluator;
            private Motion<int> m_indices;

            public override bool IsTimeVarying
            {
                get { return true; }
            }

            public override bool IsThreadSafe
            {
                get { return m_stateEvaluator.IsThreadSafe; }
            }

            public IntegratedEvaluator(EvaluatorGroup group, PropagationStateParameter parameter, Motion<int> index)
            {
                this.m_stateEvaluator = parameter.GetEvaluator(group);
                this.m_indices = index;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="IntegratedEvaluator" /> class as an exact copy of an existing instance.
            /// </summary>
            /// <paramref name="existingInstance">The existing instance to copy.</paramref>
            /// <paramref name="context">The copy context, which manages the copying of dependent objects.</paramref>
            protected IntegratedEvaluator(IntegratedEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The indices Motion is shared with the source, not copied.
                m_indices = existingInstance.m_indices;
                m_stateEvaluator = existingInstance.m_stateEvaluator;
                // The shared state evaluator reference is remapped to the clone's copy through the
                // context.
                UpdateEvaluatorReferences(context);
            }

            public override double Evaluate(JulianDate date)
            {
                return m_stateEvaluator.Evaluate(date).State[m_indices[0]];
            }

            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                double[] fullState = m_stateEvaluator.Evaluate(date).State;

                // The order is clamped to the number of configured index derivatives. Asking for
                // more returns fewer values rather than throwing.
                order = Math.Min(order, m_indices.Order);
                double[] output = new double[order + 1];

                // Slot i of the output is taken from state index m_indices[i]. For example,
                // indices {4, 9} with order 1 return {state[4], state[9]}.
                for (int i = 0; i < output.Length; i++)
                {
                    output[i] = fullState[m_indices[i]];
                }
                return new Motion<double>(output);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_stateEvaluator.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_stateEvaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_stateEvaluator = context.UpdateReference(m_stateEvaluator);
            }

            public override object Clone(CopyContext context)
            {
                return new IntegratedEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                // The state evaluator is disposed only on the managed path.
                if (disposing) 
                {
                    m_stateEvaluator.Dispose();
                }
            }

            /// <summary>
            /// No caching wrapper is used. The value is read directly from the state evaluator,
            /// which already caches the state.
            /// </summary>
            public override IEvaluator GetCachingWrapper()
            {
                return this;
            }

            internal void SetIndices(Motion<int> indices)
            {
                m_indices = indices;
            }
        }
    }
}
