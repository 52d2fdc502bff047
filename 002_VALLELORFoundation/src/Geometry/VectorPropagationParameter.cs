using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A Vector whose position that can be determined from the state of a <see cref="SpacecraftPropagator"/>.
    /// </summary>
    public sealed class VectorPropagationParameter : Vector, IPartialDifferentiable, IEquatableDefinition
    {
        /// <summary>
        /// Constructs an instance of this vector.  All properties of this vector must be set prior to First usage.
        /// </summary>
        public VectorPropagationParameter()
        {
            // Without axes the vector defaults to the Earth inertial axes taken from the current
            // context.
            m_axes = CentralBodiesFacet.GetFromContext().Earth.InertialFrame.Axes;
        }

        /// <summary>
        /// Constructs an instance of this vector.  <see cref="PropagationStateParameter"/> must be set prior to First usage.
        /// </summary>
        /// <param name="axes">The axes that this vector is defined in.</param>
        public VectorPropagationParameter(Axes axes)
        {
            m_axes = axes;
        }

        /// <summary>
        /// A convenience Copy constructor used to initialize a new instance with the same parameters as an existing instance.
        /// </summary>
        /// <param name="existingInstance">An existing instance to be used as the source of the copy.</param>
        /// <param name="context">The copy context used by the containing object. If this instance is not potentially
        /// part of a containing/owning object, this parameter may be null.</param>
        private VectorPropagationParameter(VectorPropagationParameter existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The context maps shared references so that a copied object graph keeps pointing at
            // its own copies.
            m_axes = context.UpdateReference(existingInstance.m_axes);
            m_parameter = context.UpdateReference(existingInstance.m_parameter);
        }

        /// <summary>
        /// Makes a functionally equivalent clone of this instance.
        /// </summary>
        /// <param name="context">The copy context used by the containing object. If this instance is not potentially
        /// part of a containing/owning object, this parameter may be null.</param>
        /// <returns>The clone.</returns>
        public override object Clone(CopyContext context)
        {
            return new VectorPropagationParameter(this,
                                                  context);
        }

        /// <summary>
        /// Enumerates the dependencies of the object being defined by a subclass.
        /// </summary>
        /// <param name="enumerator">The enumerator to use when visiting object being
        /// defined.</param>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_axes);
        }

        /// <summary>
        /// Computes a value to be returned from GetDefinitionHashCode().
        /// </summary>
        /// <returns>The hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            // The constant seed keeps this type's hash distinct from other vectors built from the
            // same axes and parameter.
            return HashCode.Combine(131421428,
                GetDefinitionHashCode(m_axes),
                GetDefinitionHashCode(m_parameter));
        }


        /// <summary>
        /// Checks if two instances have the same definition.
        /// </summary>
        /// <param name="other">The other vector to check.</param>
        /// <returns>True if this object and the other have the same definition.</returns>
        protected override bool CheckForSameDefinition(Vector other)
        {
            // Identity alone defines sameness, so two separately built vectors with equal settings
            // are never the same definition.
            return ReferenceEquals(this, other);
        }

        /// <summary>
        /// Get an evaluator of a propagation parameter.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> in which to register the new evaluator.</param>
        /// <returns>An evaluator initialized by this method.</returns>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // The group reuses an evaluator for the same parameter and axes, so
            // ConfigureIndicesOnEvaluator can reach the instance made here.
            return group.CreateEvaluator(CreateEvaluator, m_parameter, m_axes);
        }

        private IntegratedEvaluator CreateEvaluator(EvaluatorGroup group, PropagationStateParameter parameter, Axes axes)
        {
            // The default indices hold a single empty array, so Evaluate would fail on index 0
            // until SetIndices supplies real ones.
            return new IntegratedEvaluator(group, parameter, axes, new Motion<int[]>(new[] { new int[0] }));
        }

        /// <summary>
        /// Get an evaluator on a VectorPropagationParameter and also set the indices after instantiation.        
        /// </summary>
        /// <param name="group">The EvaluatorGroup registry in which to register the evaluator.</param>
        /// <param name="vector">The VectorPropagationParameter on which to construct the evaluator.</param>
        /// <param name="stateInputIndices">Array index into the array of state information that the evaluator contains.</param>
        public static void ConfigureIndicesOnEvaluator(EvaluatorGroup group, VectorPropagationParameter vector, Motion<int[]> stateInputIndices)
        {
            // Same factory and keys as GetEvaluator, so this fetches the group's shared evaluator
            // and sets its indices in place.
            var evaluator = group.CreateEvaluator(vector.CreateEvaluator, vector.m_parameter, vector.m_axes);
            evaluator.SetIndices(stateInputIndices);
        }

        /// <summary>
        /// Gets an evaluator for the scalars partial derivatives with respect to the specified variables.
        /// </summary>
        /// <param name="independentVariables">The independent variables with respect to which to take partial derivatives.</param>
        /// <param name="group">The <see cref="EvaluatorGroup"/> in which to create the evaluator.</param>
        /// <returns>The evaluator.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="group"/> or <paramref name="independentVariables"/> are null.</exception>
        public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(IList<IPartialDifferentiable> independentVariables,
            EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (independentVariables == null)
                throw new ArgumentNullException("independentVariables");

            return group.CreateEvaluator(CreatePartialEvaluator, independentVariables);
        }

        private PartialDerivativesEvaluator CreatePartialEvaluator(EvaluatorGroup group,
            IList<IPartialDifferentiable> independentVariables)
        {
            // The vector does not depend on any independent variable here, so all partials are
            // zero.
            return PartialDerivativesFixed.CreatePartialDerivativesWithRespectToNothing(this).GetPartialDerivativesEvaluator(independentVariables, group);
        }

        /// <summary>
        /// Gets or sets the axes that this vector is in. It must not change over the
        /// domain of the propagation and must be set before First usage.
        /// </summary>
        /// <value>The integration axes.</value>
        public Axes IntegrationAxes
        {
            get
            {
                return m_axes;
            }
            set
            {
                ThrowIfFrozen();
                m_axes = value;
            }
        }

        /// <summary>
        /// Gets or sets the parameter whose value is inside the state being propagated. It must not change over the
        /// domain of the propagation.
        /// </summary>
        /// <value>The state parameter.</value>
        public PropagationStateParameter StateParameter
        {
            get
            {
                return m_parameter;
            }
            set
            {
                ThrowIfFrozen();
                m_parameter = value;
            }
        }

        /// <summary>
        /// Gets the dimension of this vector.  
        /// </summary>
        /// <value>The dimension of this vector.  Always 3.</value>
        public int Dimension
        {
            get
            {
                // Fixed at three because Evaluate always builds a Cartesian from three state
                // elements.
                return 3;
            }
        }

        // The state element that this vector is based on.
        private PropagationStateParameter m_parameter = PropagationStateParameter.DefaultInstance;

        private Axes m_axes;

        private sealed class IntegratedEvaluator : VectorEvaluator
        {
            private ParameterEvaluator<PropagationEvaluationInformation> m_stateEvaluator;
            private readonly TimeIntervalCollection<Axes> m_axes;
            private Motion<int[]> m_indices;

            /// <summary>
            /// Gets the intervals over which this evaluator requests data from its callback.
            /// </summary>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get
                {
                    return m_axes;
                }
            }

            /// <summary>
            /// Gets a value indicating whether this instance is thread safe. All methods and properties
            /// on this instance are thread safe if and only if this property is true.
            /// </summary>
            public override bool IsThreadSafe
            {
                get
                {
                    return m_stateEvaluator.IsThreadSafe;
                }
            }

            /// <summary>
            /// Gets a value indicating whether this instance is based on a time varying value. If false, 
            /// IsSameForAllTimes implies that evaluator will always return same value for any date.
            /// </summary>
            public override bool IsTimeVarying
            {
                get
                {
                    return true;
                }
            }
    
            public IntegratedEvaluator(EvaluatorGroup group, PropagationStateParameter parameter, Axes axes, Motion<int[]> indices)
            {
                m_stateEvaluator = parameter.GetEvaluator(group);
                // The axes are reported as constant over all time, in line with the rule that they
                // must not change during propagation.
                m_axes = CreateConstantDefinedIn(axes);
                m_indices = indices;
            }

            /// <summary>
            /// Initializes this instance using copy semantics with the information from another instance.            
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy data from into this instance.</param>
            /// <param name="context">The context for the copy.</param>        
            public IntegratedEvaluator(IntegratedEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The nested evaluator is copied by reference first and then remapped through the
                // context by UpdateEvaluatorReferences.
                m_stateEvaluator = existingInstance.m_stateEvaluator;
                m_axes = context.UpdateReference(existingInstance.m_axes);
                // The index motion is shared with the source, not copied.
                m_indices = existingInstance.m_indices;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates references to nested evaluators.
            /// </summary>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_stateEvaluator = context.UpdateReference(m_stateEvaluator);
            }

            /// <summary>
            /// Evaluates the vector at a given time.
            /// </summary>
            /// <param name="date">The <see cref="JulianDate"/> at which to sample the vector.</param>
            /// <returns>The vector's position at the specified time, expressed in the specified axes.</returns>
            public override Cartesian Evaluate(JulianDate date)
            {
                var state = m_stateEvaluator.Evaluate(date).State;
                // Indices at order 0 pick the x, y and z slots of the position out of the
                // propagated state array.
                return new Cartesian(state[m_indices[0][0]],
                                     state[m_indices[0][1]],
                                     state[m_indices[0][2]]);
            }

            /// <summary>
            /// Efficiently evaluates multiple derivatives at once by, for instance, 
            /// recycling intermediate variables.  Derivatives are returned in ascending order.
            /// </summary>
            /// <param name="date">The <see cref="JulianDate"/> at which to sample the vector.</param>
            /// <param name="order">The maximum order of derivative to evaluate.  Cannot exceed the value of
            /// the <see cref="IEvaluator.AvailableDerivatives"/> property.</param>
            /// <returns>The value of the vector and its subsequent derivatives, in order.</returns>        
            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                var state = m_stateEvaluator.Evaluate(date).State;
                // Orders above those the indices cover are clamped, so fewer derivatives may be
                // returned than asked for.
                order = Math.Min(order, m_indices.Order);
                var cartesian = new Cartesian[order+1];
                for (int i = 0; i < cartesian.Length; i++)
                {
                    // Each derivative order has its own three state slots, e.g. order 1 reads the
                    // velocity entries.
                    cartesian[i] = new Cartesian(state[m_indices[i][0]], state[m_indices[i][1]], state[m_indices[i][2]]);
                }

                return new Motion<Cartesian>(cartesian);
            }

            /// <summary>
            /// Returns a value indicating if the motion is defined at the given date.
            /// </summary>
            /// <param name="date">The Julian Date for which to check if the time status is known.</param>
            /// <returns>
            /// A value indicating if the time status is known.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return m_stateEvaluator.IsAvailable(date);
            }

            /// <summary>
            /// Returns the active intervals covering all times when this callback contains a valid value, among those
            /// times specified by consideredIntervals.
            /// </summary>
            /// <param name="consideredIntervals">The times of interest.</param>
            /// <returns>The interval collection.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_stateEvaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Creates an instance of this IClonable with all of its properties referring to the same objects as
            /// properties on this instance, even if they too are clonable.
            /// </summary>
            /// <param name="context">The copy context.</param>
            /// <returns>The shallow clone.</returns>
            public override object Clone(CopyContext context)
            {
                return new IntegratedEvaluator(this, context);
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources
            /// </summary>
            /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_stateEvaluator.Dispose();
                }
            }
            
            /// <summary>
            /// Get a threadsafe wrapper of this evaluator.
            /// </summary>
            /// <returns>A threadsafe version of this evaluator.</returns>
            public override IEvaluator GetCachingWrapper()
            {
                // Returns itself with no wrapping; thread safety depends on the state evaluator,
                // as IsThreadSafe reports.
                return this;
            }

            /// <summary>
            /// Sets the indicies for a particular vector evaluator, used when creating a custom vector to evaluate.            
            /// </summary>
            /// <param name="indices">The indices to use when evaluating the vector.</param>
            internal void SetIndices(Motion<int[]> indices)
            {
                m_indices = indices;
            }
        }
    }
}
