using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// A simple implementation of <see cref="AccessConstraint"/> that is always satisfied.
    /// </summary>
    /// <remarks>
    /// This class is useful when all you want to track is whether a link is active or not.
    /// </remarks>
    public class AlwaysSatisfiedLinkConstraint : AccessConstraint, ILinkConstraint
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AlwaysSatisfiedLinkConstraint"/> class.
        /// </summary>
        public AlwaysSatisfiedLinkConstraint()
        {
            // int.MinValue puts this constraint ahead of all others in the ascending sort by
            // evaluation order.
            EvaluationOrder = int.MinValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlwaysSatisfiedLinkConstraint"/> class.
        /// </summary>
        /// <param name="link"> The <see cref="ILink"/> to check access over.</param>
        public AlwaysSatisfiedLinkConstraint(IServiceProvider link)
            : this()
        {
            // The link end keeps its default LinkRole until it is set.
            m_constrainedLink = link;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The context for copying the instance.</param>
        protected AlwaysSatisfiedLinkConstraint(AlwaysSatisfiedLinkConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The link is remapped through the context rather than cloned. The link end is a plain
            // value and is copied as is.
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        #endregion

        #region ILinkConstraint Methods
        /// <summary>
        /// Gets or sets the <see cref="ILink" /> that this constraint is checked against.
        /// </summary>
        /// <remarks>
        /// All positions, in the case of unmoving links, or propagators, in the case of moving links, for this link end should return DataAvailability.Full for all dates in order to use this constraint.
        /// </remarks>
        public IServiceProvider ConstrainedLink
        {
            get
            {
                return m_constrainedLink;
            }
            set
            {
                ThrowIfFrozen();
                m_constrainedLink = value;
            }
        }

        private IServiceProvider m_constrainedLink;

        /// <summary>
        /// Gets or sets the link end that is affected by this constraint.
        /// </summary>
        public LinkRole ConstrainedLinkEnd
        {
            get
            {
                return m_constrainedLinkEnd;
            }
            set
            {
                ThrowIfFrozen();
                m_constrainedLinkEnd = value;
            }
        }

        private LinkRole m_constrainedLinkEnd;
        #endregion

        #region DefinitionalObject Overrides

        #region DefinitionalObject Update Methods

        /// <include file='DefinitionalObjectDocs.xml' path='//Member[@name="Clone"]/node()' />
        public override object Clone(CopyContext context)
        {
            return new AlwaysSatisfiedLinkConstraint(this, context);
        }

        /// <include file='DefinitionalObjectDocs.xml' path='//Member[@name="EnumerateDependencies"]/node()' />
        protected override void EnumerateDependenciesOfAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(m_constrainedLink);
        }

        #endregion

        #region Hashing Methods

        /// <inheritdoc/>
        protected override int ComputeCurrentDefinitionHashCodeForAccessConstraintDerivedObject()
        {
            // The constant seed keeps this type's hash apart from other constraint types that have
            // equal field hashes.
            return HashCode.Combine(-317451914,
                DefinitionalObject.GetDefinitionHashCode(m_constrainedLink), m_constrainedLinkEnd.GetHashCode());
        }

        #endregion

        #endregion

        #region AccessQuery-Derived Methods

        #region AccessQuery Evaluation Methods

        /// <include file='AccessQueryDocs.xml' path='//Member[@name="BuildQueryEvaluator"]/node()' />
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            // The value never changes, so the largest possible steps let the sampler cover any
            // interval in one step.
            Sampling.MaximumStep = Duration.MaxValue;
            Sampling.DefaultStep = Duration.MaxValue;
            builder.AddConstraintFunction(group.CreateEvaluator(CreateEvaluator));
        }

        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return  new Evaluator();
        }
        #endregion

        #region AccessQuery Definition Determination

        /// <include file='DefinitionalObjectDocs.xml' path='//Member[@name="CheckForSameDefinition"]/node()' />
        protected override bool CheckForSameDefinition(AccessConstraint other)
        {
            AlwaysSatisfiedLinkConstraint otherConstraint = other as AlwaysSatisfiedLinkConstraint;
            return otherConstraint != null &&
                DefinitionalObject.AreSameDefinition(m_constrainedLink, otherConstraint.m_constrainedLink) &&
                m_constrainedLinkEnd == otherConstraint.m_constrainedLinkEnd;
        }

        #endregion

        #endregion

        #region Evaluator Class

        private sealed class Evaluator : AccessConstraintEvaluator
        {
            public override bool IsThreadSafe
            {
                get
                {
                    // The evaluator holds no state, so it reports itself as usable from several
                    // threads.
                    return true;
                }
            }

            public  override bool IsTimeVarying
            {
                get
                {
                    // The result is the same at every date, which lets callers skip resampling.
                    return false;
                }
            }

            public override double Evaluate(JulianDate date)
            {
                // 1.0 is at least 0, so IsSatisfied always returns true for this evaluator.
                return 1.0;
            }

            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                return new Motion<double>(1.0);
            }

            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                // JulianDate.MaxValue tells the sampler that no further samples are needed.
                return JulianDate.MaxValue;
            }

            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // The evaluator is available for all time, whatever intervals are passed in.
                return TimeIntervalCollection.Infinite;
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            public override object Clone(CopyContext context)
            {
                return this; // It doesn't matter which instance we use since they all evaluate the same way (perpetually 1.0);
            }

            protected override void Dispose(bool disposing)
            {
            }
        }
        #endregion
    }
}
