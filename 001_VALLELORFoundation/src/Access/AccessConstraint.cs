using System;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Represents a <see cref="AccessQuery"/> consisting of a binary decision (e.g. satisfied = yes/no, true = yes/no).
    /// </summary>
    /// <remarks>
    /// <para>
    /// Constraints are used to define valid
    /// states of objects, and allow us to find when the constraint has been satisfied/pased (true)
    /// versus when the constraint is not satisfied/failed (false).
    /// </para>
    /// <para>
    /// Evaluation of queries can be performed by algorithms, from <see cref="GetEvaluator(IServiceProvider,EvaluatorGroup)"/>,
    /// which internally obtain an evaluator from an <see cref="EvaluatorGroup"/>.
    /// Since evaluators are obtained from evaluator groups, invoking <see cref="GetEvaluator(IServiceProvider,EvaluatorGroup)"/>
    /// is a thread-safe operation with respect to creating an evaluator. Actual calls to
    /// the evaluators functions must additionally be thread-safe see <see cref="AccessEvaluator.IsThreadSafe"/> and
    /// <see cref="AccessConstraintEvaluator.IsThreadSafe"/>.
    /// </para>
    /// <para>
    /// Constraints
    /// are themselves queries (<see cref="AccessQuery"/>), and are
    /// evaluated in the same way as other queries are (i.e.
    /// <see cref="GetEvaluator(IServiceProvider,EvaluatorGroup)"/> is
    /// used to obtain an evaluator from an evaluator group).
    /// The constraint itself is built from one or more
    /// <see cref="AccessConstraintEvaluator"/> instances,
    /// which provide more specific functionality (e.g. the tolerance
    /// parameter).
    /// </para>
    /// </remarks>
    public abstract class AccessConstraint : AccessQuery
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets how this access constraint applies when multiple access constraints are combined.
        /// </summary>
        /// <remarks>
        /// Indicates if this access constraint applies to each instance of a schedule object a <see cref="MultiTargetLinkConstraint">multitarget link constraint</see> is attached to, or if the access interval computed with this access constraint applies to the schedule.
        /// </remarks>
        public AccessConstraintApplicability Applicability
        {
            get
            {
                return m_applicability;
            }
            set
            {
                // A frozen constraint rejects changes. Every setter in this class uses the same
                // guard.
                ThrowIfFrozen();
                m_applicability = value;
            }
        }
        private AccessConstraintApplicability m_applicability;

        /// <summary>
        /// Gets or sets the order in which multiple constraints are evaluated.
        /// </summary>
        /// <remarks>
        /// The evaluation order is an advanced option. It is rare that report
        /// users need to update this property, so users should only use it when
        /// explicitly instructed by the documentation. Constraints will be
        /// sorted from lowest to highest evaluation order by
        /// <see cref="ConstraintPlan"/>. The evaluation order defaults to 100.
        /// </remarks>
        public int EvaluationOrder
        {
            [CSToJavaAddModifier("Virtual")]
            get
            {
                return m_evaluationOrder;
            }
            set
            {
                ThrowIfFrozen();
                m_evaluationOrder = value;
            }
        }
        /// <summary>
        /// The default is 100, and ConstraintPlan sorts in ascending order, so any smaller value
        /// runs ahead of constraints left at the default. AlwaysSatisfiedLinkConstraint uses
        /// int.MinValue so it runs first.
        /// </summary>
        private int m_evaluationOrder = 100;

        /// <summary>
        /// Gets details about how to sample the constraint when it needs to be sampled.
        /// </summary>
        /// <exclude/>
        public JulianDateFunctionSampling Sampling
        {
            get
            {
                return m_sampling;
            }
            internal set
            {
                ThrowIfFrozen();
                m_sampling = value;
            }
        }
        /// <summary>
        /// Each constraint starts with its own sampling object, so changing the steps on one does
        /// not affect another.
        /// </summary>
        private JulianDateFunctionSampling m_sampling = new JulianDateFunctionSampling();

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessConstraint"/> class.
        /// </summary>
        protected AccessConstraint()
        {
        }

        /// <summary>
        /// Initializes an instance identical to an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The context for this constructor.</param>
        protected AccessConstraint(AccessConstraint existingInstance, CopyContext context)
            : base (existingInstance, context)
        {
            m_applicability = existingInstance.m_applicability;
            m_evaluationOrder = existingInstance.m_evaluationOrder;
            // The context's mapping for the sampling object is used if it has one. When the same
            // reference comes back, it is cloned so the copy and the original do not share one
            // mutable sampling instance.
            m_sampling = context.UpdateReference(existingInstance.m_sampling);
            if (m_sampling == existingInstance.m_sampling)
            {
                m_sampling = (JulianDateFunctionSampling)existingInstance.m_sampling.Clone(context);
            }
        }
        #endregion

        #region DefinitionalObject Overrides

        #region DefinitionalObject Update Methods

        /// <include file='DefinitionalObjectDocs.xml' path='//Member[@name="ComputeCurrentDefinitionHashCode"]/node()' />
        protected sealed override int ComputeCurrentDefinitionHashCode()
        {
            // This method is sealed, so derived classes hash only their own state through the
            // abstract method. Applicability, sampling and evaluation order are always combined
            // here, and this set must match the fields compared in CheckForSameDefinition.
            return HashCode.Combine(ComputeCurrentDefinitionHashCodeForAccessConstraintDerivedObject(),
                m_applicability.GetHashCode(), DefinitionalObject.GetDefinitionHashCode(m_sampling), m_evaluationOrder.GetHashCode());
        }

        #endregion

        #endregion

        #region AccessQuery Overriden Methods

        #region AccessQuery Evaluation Determination

        /// <summary>
        /// Gets the evaluation order of the AccessQuery, lower numbers are evaluated first. This allows for
        /// efficiency in computing queries in varying orders.
        /// </summary>
        /// <returns>The evaluation order.</returns>
        [CSToJavaExclude("EvaluationOrder get method takes the place of this.")]
        public override int GetEvaluationOrder()
        {
            // Returning the property keeps this method and the property on one value.
            return EvaluationOrder;
        }

        #endregion

        #region AccessQuery Evaluation Methods

        /// <include file='AccessQueryDocs.xml' path='//Member[@name="GetEvaluator"]/node()' />
        public sealed override AccessEvaluator GetEvaluator(IServiceProvider timeObserver, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // Creation goes through the group, which can cache the evaluator there.
            return group.CreateEvaluator(CreateEvaluator, timeObserver);
        }

        /// <include file='AccessQueryDocs.xml' path='//Member[@name="CreateEvaluator"]/node()' />
        private AccessEvaluator CreateEvaluator(EvaluatorGroup group, IServiceProvider timeObserver)
        {
            ILinkConstraint linkConstraint = this as ILinkConstraint;
            bool linkConstraintRequiresTimeObserver = false;

            if (linkConstraint != null)
            {
                // Only link constraints can require a time observer. Other constraints accept a
                // null one.
                linkConstraintRequiresTimeObserver = LinkConstraintRequiresTimeObserver(linkConstraint, group);
            }

            if(linkConstraintRequiresTimeObserver && timeObserver == null)
            {
                throw new ArgumentNullException(CoreLocalization.NullTimeObserver);
            }

            ConstraintQueryBuilder queryBuilder = new ConstraintQueryBuilder();
            queryBuilder.InputTimeObserver = timeObserver;
            // The subclass fills the builder with one or more constraint evaluators and one
            // required time observer for each.
            BuildQueryEvaluator(queryBuilder, group);

            // Now process each one of these evaluators generating an access query evaluator
            // from it. The returned query evaluator will have the logical sense of "interval-in" even though
            // the constraint evalutor will have been "keep-in" or "keep-out".
            System.Collections.ObjectModel.ReadOnlyCollection<AccessConstraintEvaluator> constraintEvaluators = queryBuilder.Evaluators;
            System.Collections.ObjectModel.ReadOnlyCollection<IServiceProvider> requiredTimeObservers = queryBuilder.RequiredTimeObservers;
            System.Collections.Generic.List<AccessEvaluator> queryEvaluators = new System.Collections.Generic.List<AccessEvaluator>(constraintEvaluators.Count);
            for (int i = 0; i < constraintEvaluators.Count; i++)
            {
                // Evaluators and RequiredTimeObservers are read by the same index, so the builder
                // must keep them the same length and order.
                queryEvaluators.Add(constraintEvaluators[i].GetQueryEvaluator(timeObserver, this, requiredTimeObservers[i], group));
            }

            if (queryEvaluators.Count == 0)
            {
                // A subclass that added nothing to the builder is rejected here.
                throw new InvalidOperationException(CoreLocalization.ConstraintHasNoEvaluators);
            }
            if (queryEvaluators.Count == 1)
            {
                // A single evaluator is returned as is, without an AND wrapper.
                return queryEvaluators[0];
            }
            // Several evaluators are combined so that the constraint holds only where all of them
            // hold.
            return new AccessQueryAndEvaluator(queryEvaluators);
        }

        #endregion

        #region AccessQuery Definition Determination

        /// <include file='DefinitionalObjectDocs.xml' path='//Member[@name="CheckForSameDefinition"]/node()' />
        protected sealed override bool CheckForSameDefinition(AccessQuery other)
        {
            AccessConstraint otherConstraint = other as AccessConstraint;
            // A different type makes the cast null and the result false. The last call resolves to
            // the abstract AccessConstraint overload, not to this method, because its argument is
            // typed AccessConstraint.
            return otherConstraint != null &&
                m_applicability == otherConstraint.m_applicability &&
                m_evaluationOrder == otherConstraint.m_evaluationOrder &&
                DefinitionalObject.AreSameDefinition(m_sampling, otherConstraint.m_sampling) &&
                CheckForSameDefinition(otherConstraint);
        }

        #endregion

        #region AccessQuery Enumerate Dependencies

        /// <include file='DefinitionalObjectDocs.xml' path='//Member[@name="EnumerateDependencies"]/node()' />
        protected sealed override void EnumerateDependenciesOfAccessQueryDerivedObject(DependencyEnumerator enumerator)
        {
            // The base sampling dependency is enumerated before the subclass's own dependencies.
            enumerator.Enumerate(m_sampling);
            EnumerateDependenciesOfAccessConstraintDerivedObject(enumerator);
        }

        #endregion

        #region General AccessQuery Methods

        /// <include file='AccessQueryDocs.xml' path='//Member[@name="ToDisjunctiveNormalForm"]/node()' />
        public override AccessQuery ToDisjunctiveNormalForm()
        {
            // A single constraint is already a leaf of a disjunctive normal form, so it returns
            // itself.
            return this;
        }

        #endregion

        #endregion

        #region AccessConstraint-Specific Methods

        /// <summary>
        /// Computes a deterministic hash code which represents the state of this object at the
        /// time this method is called.
        /// </summary>
        /// <returns>A deterministic hash code representing the state of this object.</returns>
        /// <remarks>
        /// The hash used computed with this method may later differ the hash returned when computed after this object is frozen.
        /// However, throughout a single application session, <see cref="ComputeCurrentDefinitionHashCode"/>
        /// should always return the same result if called when <see cref="IsFrozen"/> is false.
        /// Serialization doesn't affect results either.
        /// </remarks>
        protected abstract int ComputeCurrentDefinitionHashCodeForAccessConstraintDerivedObject();

        /// <summary>
        /// Builds an evaluator for this constraint.
        /// </summary>
        /// <param name="builder">The builder to use to build the constraint.</param>
        /// <param name="group">The evaluator group for this evaluator.</param>
        public abstract void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group);

        /// <include file='DefinitionalObjectDocs.xml' path='//Member[@name="CheckForSameDefinition"]/node()' />
        protected abstract bool CheckForSameDefinition(AccessConstraint other);

        /// <include file='DefinitionalObjectDocs.xml' path='//Member[@name="EnumerateDependencies"]/node()' />
        protected abstract void EnumerateDependenciesOfAccessConstraintDerivedObject(DependencyEnumerator enumerator);

        /// <summary>
        /// Determines whether a link constraint apparently requires the time observer to correctly perform its evaluation.
        /// </summary>
        /// <param name="linkConstraint">The link constraint to check.</param>
        /// <param name="group">The evaluator group for this evaluator.</param>
        /// <returns>True if the link constraint may need the time observer, false if the time observer is definitely not needed.</returns>
        internal static bool LinkConstraintRequiresTimeObserver(ILinkConstraint linkConstraint, EvaluatorGroup group)
        {
            // The constrained link must provide ILinkService for the delay evaluators below.
            ILinkService linkAsLinkService = linkConstraint.ConstrainedLink.GetService(typeof(ILinkService)) as ILinkService;

            // We don't actually need all this just to figure out if the time observer is needed, but creating the evaluators
            // will cache them in the evaluator group, so there isn't really a lot of added overhead here.
            LinkDelayEvaluator delayEvaluator;
            // Transmitter uses the offset to transmission time. Every other role value uses the
            // offset to reception time.
            if (linkConstraint.ConstrainedLinkEnd == LinkRole.Transmitter)
            {
                delayEvaluator = linkAsLinkService.GetOffsetToTransmissionTimeEvaluator(group);
            }
            else // in all other cases assume it's the receiver we need to check.
            {
                delayEvaluator = linkAsLinkService.GetOffsetToReceptionTimeEvaluator(group);
            }

            // When the delay does not vary with time, its value at the start of availability
            // stands for all times. A zero delay means the observer is not needed.
            if (!delayEvaluator.IsTimeVarying)
            {
                TimeIntervalCollection availabilityIntervals = delayEvaluator.AvailabilityIntervals;
                return delayEvaluator.Evaluate(availabilityIntervals.Start) != Duration.FromSeconds(0);
            }

            // A time-varying delay is always treated as needing the observer.
            return true;
        }
        #endregion
    }
}
