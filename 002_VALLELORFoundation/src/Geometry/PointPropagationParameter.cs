using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A point whose position comes from a propagator's integrated state.
    /// </summary>
    public sealed class PointPropagationParameter :
        Point,
        IPartialDifferentiable
    {
        #region Fields
        /// <summary>
        /// Frame in which the integrated state's position values are interpreted.
        /// </summary>
        private ReferenceFrame m_frame;
        private PropagationStateParameter m_parameter = PropagationStateParameter.DefaultInstance;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PointPropagationParameter"/> class.
        /// </summary>
        public PointPropagationParameter()
        {            
            // Default frame is the inertial frame of the Earth from the current central-bodies
            // context, read once at construction.
            m_frame = CentralBodiesFacet.GetFromContext().Earth.InertialFrame;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointPropagationParameter"/> class with the specified frame.
        /// </summary>
        /// <param name="frame">The frame.</param>
        public PointPropagationParameter(ReferenceFrame frame)
        {
            m_frame = frame;
        }

        /// <summary>
        /// Frame and parameter are remapped through the copy context, so a copied graph refers to
        /// the copied frame and parameter when those were copied too.
        /// </summary>
        private PointPropagationParameter(PointPropagationParameter existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_frame = context.UpdateReference(existingInstance.m_frame);
            m_parameter = context.UpdateReference(existingInstance.m_parameter);
        }
        # endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the integration frame when this point prop frame is used during ODE integration.
        /// </summary>
        /// <value>The integration frame.</value>
        public ReferenceFrame IntegrationFrame
        {
            get { return m_frame; }
            set 
            { 
                // Changes are rejected once the object is frozen, because the definition hash
                // depends on this value.
                ThrowIfFrozen(); 
                m_frame = value; 
            }
        }

        /// <summary>
        /// Gets the dimension for this IPartialDifferentiable.
        /// </summary>      
        public int Dimension
        {
            get
            {
                return 3; // always assumed position.
            }
        }

        /// <summary>
        /// Gets or sets the <seealso cref="PropagationStateParameter"/> used by this evaluator.
        /// </summary>
        /// <value>The <seealso cref="PropagationStateParameter" /> used by this evaluator.</value>
        public PropagationStateParameter StateParameter
        {
            get { return m_parameter; }
            set
            {
                ThrowIfFrozen(); 
                m_parameter = value;
            }
        }
        #endregion // Properties

        #region Overrides
        /// <summary>
        /// Creates a clone of an existing instance.
        /// </summary>
        /// <param name="context">A context used to copy an existing instance.</param>
        /// <returns>
        /// Newly created instance that is a clone of <paramref name="context" />.
        /// </returns>
        public override Object Clone(CopyContext context)
        {
            return new PointPropagationParameter(this, context);
        }

        /// <summary>
        /// Enumerate objects that are dependencies of this instance.
        /// </summary>
        /// <param name="enumerator">Enumerator that accepts dependencies.</param>
        protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_frame);
        }

        /// <summary>
        /// Compute a hash code for this instance.
        /// </summary>
        /// <returns>
        /// Hash code of this instance.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            // The hash mixes frame and parameter, but sameness below is by reference only. Equal
            // hashes therefore never make two distinct instances the same definition.
            return HashCode.Combine(-1441628059,
                                    DefinitionalObject.GetDefinitionHashCode(m_frame),
                                    DefinitionalObject.GetDefinitionHashCode(m_parameter));
        }

        /// <summary>
        /// Check for calling object to be same as passed in object.
        /// </summary>
        /// <param name="other">Object to test for.</param>
        /// <returns>
        ///   <c>true</c> if both are Same; otherwise, <c>false</c>.
        /// </returns>
        protected override bool CheckForSameDefinition(Point other)
        {
            // Each instance is its own definition. Two points with the same frame and parameter
            // are still distinct, so each gets its own evaluator and its own indices.
            return ReferenceEquals(this, other);
        }

        /// <summary>
        /// Retrieves an evaluator for this point.
        /// </summary>
        /// <param name="group"> The evaluator group to use when creating a new evaluator.</param>
        public override PointEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // Parameter and frame are the group's keys, and they match the keys used in
            // ConfigureIndicesOnEvaluator.
            return
                group.CreateEvaluator<PointEvaluator, PropagationStateParameter, ReferenceFrame>
                    (CreateEvaluator, m_parameter, m_frame);
        }
        # endregion // Overrides

        #region CreateEvaluator
        private IntegratedEvaluator CreateEvaluator(EvaluatorGroup group, PropagationStateParameter parameter, ReferenceFrame frame)
        {
            // Default indices are a single empty array at order zero. Evaluating before indices
            // are set fails on index access, so ConfigureIndicesOnEvaluator must run first.
            return new IntegratedEvaluator(group, parameter, frame, new Motion<Int32[]>(new Int32[][] { new Int32[0] }));
        }

        /// <summary>
        /// Mechanism to allow indices of the state array to be configured on a new evaluator from the group.  This method should be called before any values are accessed from the evaluator.
        /// </summary>
        /// <param name="group">The group that will contain a newly created <see cref="PointPropagationParameter.IntegratedEvaluator"/>.</param>
        /// <param name="point">The point whose indices are desired to be change.</param>
        /// <param name="stateInputIndices">The set of indices for the position of the state.</param>
        public static void ConfigureIndicesOnEvaluator(EvaluatorGroup group, PointPropagationParameter point, Motion<Int32[]> stateInputIndices)
        {
            // Uses the same factory and keys as GetEvaluator, so when the group reuses evaluators
            // by key, the one configured here is the one GetEvaluator later returns.
            PointPropagationParameter.IntegratedEvaluator integratedEval =
                group.CreateEvaluator<PointPropagationParameter.IntegratedEvaluator, PropagationStateParameter, ReferenceFrame>(point.CreateEvaluator, point.m_parameter, point.IntegrationFrame);
            integratedEval.SetIndices(stateInputIndices);
        }
        #endregion // CreateEvaluator

        #region CreateVectorVelocity
        /// <summary>
        /// Creates a vector velocity of this point with respect to a reference frame.
        /// </summary>
        /// <param name="frame">
        /// An existing reference frame with respect to a vector velocity is created.
        /// </param>
        /// <returns>
        /// Vector velocity of this point with respect to <paramref name="frame" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="frame" /> is null.
        /// </exception>
        public override Vector CreateVectorVelocity(ReferenceFrame frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            // The returned vector can report partials against other vectors built the same way.
            return new VectorVelocityWithPartials(this, frame);
        }
        # endregion

        # region IPartialDifferentiable Members

        /// <summary>
        /// Gets a partial derivatives evaluator for this object.
        /// </summary>
        /// <param name="independentVariables">The independent variables with respect to which the partial derivatives are to be evaluated.</param>
        /// <param name="group">The evaluator group to use when creating a new evaluator.</param>
        /// <returns>A partial derivatives evaluator.</returns>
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

            // right now this ID returns zero partials and cannot construct partial terms.
            return group.CreateEvaluator<PartialDerivativesEvaluator, IList<IPartialDifferentiable>>(
                CreatePartialEvaluator, 
                independentVariables);
        }

        private PartialDerivativesEvaluator CreatePartialEvaluator(
            EvaluatorGroup group,
            IList<IPartialDifferentiable> independentVariables)
        {
            // Partials with respect to nothing: every entry against any variable list is zero,
            // whatever the list holds.
            return
                PartialDerivativesFixed.CreatePartialDerivativesWithRespectToNothing(
                    this).GetPartialDerivativesEvaluator(independentVariables, group);
        }
        # endregion

        #region IntegratedEvaluator

        private sealed class IntegratedEvaluator : PointEvaluator
        {
            private ParameterEvaluator<PropagationEvaluationInformation> m_stateEvaluator;
            private readonly TimeIntervalCollection<ReferenceFrame> m_frame;
            private Motion<Int32[]> m_indices;

            /// <summary>
            /// Defined in the single frame given at construction for all times.
            /// </summary>
            public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals { get { return m_frame; } }

            public override Boolean IsThreadSafe { get { return m_stateEvaluator.IsThreadSafe; } }

            /// <summary>
            /// Always time-varying, because the value is read from the propagated state at each
            /// date.
            /// </summary>
            public override Boolean IsTimeVarying { get { return true; } }

            /// <summary>
            /// Initializes a new instance of the IntegratedEvaluator class.
            /// </summary>
            /// <param name="group">The evaluator group to use when creating dependent evaluators (on the stack so it can be thread safe).</param>
            /// <param name="parameter">The specified state parameter.</param>
            /// <param name="frame">The frame this point is in.</param>
            /// <param name="indices">The indices to use when locating the positions.</param>
            public IntegratedEvaluator(EvaluatorGroup group, PropagationStateParameter parameter, ReferenceFrame frame, Motion<Int32[]> indices)
            {
                // Created through the group, so it shares the state evaluator that the group hands
                // to other users of the same parameter.
                m_stateEvaluator = parameter.GetEvaluator(group);
                m_frame = CreateConstantDefinedIn(frame);
                m_indices = indices;
            }

            public IntegratedEvaluator(IntegratedEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_stateEvaluator = existingInstance.m_stateEvaluator;
                m_frame = context.UpdateReference(existingInstance.m_frame);
                // The indices object is shared with the source rather than copied, so a later
                // SetIndices on either one does not affect the other's field, but changes to the
                // shared arrays are seen by both.
                m_indices = existingInstance.m_indices;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates any references this evaluator depends on using the current values of those objects.
            /// </summary>
            /// <param name="context">The copy context used when copying this evaluator.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_stateEvaluator = context.UpdateReference(m_stateEvaluator);
            }

            /// <summary>
            /// Calculates the result of the this evaluator for a particular date and time.
            /// </summary>
            /// <param name="date">The date the result is for.</param>
            /// <returns>The evaluated value.</returns>
            public override Cartesian Evaluate(JulianDate date)
            {
                // Only level zero of the indices is used: three state slots give x, y and z.
                Double[] state = m_stateEvaluator.Evaluate(date).State;
                return new Cartesian(state[m_indices[0][0]],
                                     state[m_indices[0][1]],
                                     state[m_indices[0][2]]);
            }

            /// <summary>
            /// Calculates the result of the this evaluator for a particular date and time.
            /// </summary>
            /// <param name="date">The date that the result is for.</param>
            /// <param name="order">The order of the motion derivative to compute.</param>
            /// <returns>The evaluated value and its derivatives.</returns>
            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                Double[] state = m_stateEvaluator.Evaluate(date).State;
                // Requested order is capped by the number of configured derivative levels.
                // Example: with levels [0,1,2] and [3,4,5], asking for order 2 returns position
                // from slots 0–2 and velocity from slots 3–5 only.
                order = System.Math.Min(order, m_indices.Order);
                Cartesian[] motion = new Cartesian[order + 1];
                for (Int32 i = 0; i < motion.Length; i++)
                {
                    // Each level must hold at least three indices that lie inside the state array,
                    // or the read throws.
                    motion[i] = new Cartesian(state[m_indices[i][0]],
                                              state[m_indices[i][1]],
                                              state[m_indices[i][2]]);
                }
                return new Motion<Cartesian>(motion);
            }

            /// <summary>
            /// Determines whether this evaluator can be evaluated on the specified date.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns><c>true</c> if this instance is available on the specified date; otherwise, <c>false</c>.</returns>
            public override Boolean IsAvailable(JulianDate date)
            {
                // Availability follows the propagation state alone; the frame is not consulted.
                return m_stateEvaluator.IsAvailable(date);
            }

            /// <summary>
            /// Gets the availability of this evaluator.
            /// </summary>
            /// <param name="consideredIntervals">The set of time intervals to consider for availability.</param>
            /// <returns>The intervals in which this indicator can be evaluated.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_stateEvaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Creates a clone of an existing instance.
            /// </summary>
            /// <param name="context">A context used to copy an existing instance.</param>
            /// <returns>Newly created instance that is a clone of <paramref name="context"/>.</returns>
            public override object Clone(CopyContext context)
            {
                return new IntegratedEvaluator(this, context);
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources
            /// </summary>
            /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
            protected override void Dispose(Boolean disposing)
            {
                if (disposing)
                {
                    // The state evaluator is disposed here even though it came from the group.
                    m_stateEvaluator.Dispose();
                }
            }

            /// <summary>
            /// Gets a cached wrapper for this evaluator.
            /// </summary>
            /// <returns>A cached wrapper for this evaluator, or this evaluator if caching has already been applied.</returns>
            public override IEvaluator GetCachingWrapper()
            {
                // Do not wrap this in a cached wrapper as it will create a cyclical relationship upon copy.
                return this;
            }

            /// <summary>
            /// Configures a state array containing this point.
            /// </summary>            
            /// <param name="indices">The indices.</param>
            internal void SetIndices(Motion<Int32[]> indices)
            {
                // Replaces the whole indices object. It takes effect on the next Evaluate call and
                // is not checked against the state length.
                m_indices = indices;
            }
        }
        #endregion // IntegratedEvaluator

    }
}
