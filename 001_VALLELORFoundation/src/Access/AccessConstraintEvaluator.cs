using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <include file='AccessQueryEvaluatorDocs.xml' path='//Member[@name="Class"]/node()' />
    public abstract class AccessConstraintEvaluator : MotionEvaluator<double>
    {
        #region Constants

        /// <summary>
        /// The default tolerance of the evaluator.
        /// </summary>
        protected static readonly double DefaultTolerance = 1e-08;

        #endregion

        #region Overridden Methods
        /// <include file='AccessQueryEvaluatorDocs.xml' path='//Member[@name="GetCachingWrapper"]/node()' />
        public override IEvaluator GetCachingWrapper()
        {
            // The caching wrapper is built around this instance rather than a copy.
            return new CachingAccessConstraintEvaluator(this);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the allowable tolerance in the calculation result before iterations stop (-1 to 1)
        /// </summary>
        public double Tolerance
        {
            get
            {
                return m_tolerance;
            }
            protected set
            {
                // Zero and negative values throw. The setter is protected, so only subclasses can
                // change the tolerance.
                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException("value", PropertyInvalidException.PropertyMustBePositive);
                }
                m_tolerance = value;
            }
        }
        /// <summary>
        /// The tolerance stays at 1e-8 until a subclass sets it.
        /// </summary>
        private double m_tolerance = DefaultTolerance;

        #endregion

        #region Protected Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessConstraintEvaluator"/> class.
        /// </summary>
        protected AccessConstraintEvaluator()
        {
        }

        /// <summary>
        /// Copies an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The context for initializing this instance.</param>
        protected AccessConstraintEvaluator(AccessConstraintEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The tolerance is copied along with the base state, so a copy keeps any value a
            // subclass has set.
            m_tolerance = existingInstance.m_tolerance;
        }

        #endregion

        #region QueryFunction - derived methods
        /// <summary>
        /// Determines if the constraint is satisfied at the specified date.
        /// Returns true if the value of the evaluator is greater than or equal to zero.
        /// Some constraints can chose to override this method to use tolerances dependent on angular rates or timing
        /// </summary>
        /// <param name="date"> The julian date to check constraint at.</param>
        /// <returns> True if constraint is satisfied, otherwise false.</returns>
        public virtual bool IsSatisfied(JulianDate date)
        {
            // Zero counts as satisfied, so the boundary itself is inside the satisfied region.
            return Evaluate(date) >= 0;
        }
 
        #endregion

        #region Query evaluation

        /// <summary>
        /// Obtains an evaluator useful for determining if data made by this evaluator is satisfied 
        /// (e.g. constrained to an interval) via a <see cref="AccessQueryConstraintEvaluator"/>. 
        /// Evaluators returned by this function should not applied as a floating point 
        /// function via <see cref="MotionEvaluator{double}.Evaluate(JulianDate)"/>.
        /// </summary>
        /// <param name="inputTimeObserver">The time observer to use for evaluations.</param>
        /// <param name="constraint">The access constraint this constraint is created from.</param>
        /// <param name="requiredTimeObserver">The time observer to use when required, or the inputTimeObserver otherwise.</param>
        /// <param name="group">The evaluator group to retrieve information about other evaluators for this evaluator.</param>
        /// <returns> An evaluator which is usable for computing intervals within a query.</returns>
        public AccessEvaluator GetQueryEvaluator(IServiceProvider inputTimeObserver, AccessConstraint constraint, IServiceProvider requiredTimeObserver, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // The query evaluator is created through the group, like the constraint's own
            // evaluator.
            return group.CreateEvaluator(CreateQueryEvaluator, inputTimeObserver, constraint, requiredTimeObserver);
        }

        private AccessEvaluator CreateQueryEvaluator(EvaluatorGroup group, IServiceProvider inputTimeObserver, AccessConstraint constraint, IServiceProvider requiredTimeObserver)
        {
            // The constraint's Sampling is passed in here, so step changes made earlier, for
            // example in BuildQueryEvaluator, take effect.
            return new AccessQueryConstraintEvaluator(group, inputTimeObserver, constraint, this, requiredTimeObserver, constraint.Sampling);
        }
        #endregion
    }
}
