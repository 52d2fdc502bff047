using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Platforms;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// Access constraint that constraints total angular rates (in radians / second) for attitude
    /// modeled based on line of sight.
    /// </summary>
    /// <threadsafety>
    /// This type is completely thread safe and its members can be called concurrently (except the Clone functionality)
    /// from multiple threads without any synchronization.
    /// </threadsafety>
    /// <seealso cref="AccessConstraint" />
    /// <seealso cref="Link" />
    public class TotalAngularRateConstraint : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        private const int TypeHashCode = 1017543466;

        private IServiceProvider m_constrainedLink;
        private LinkRole m_constrainedLinkEnd;

        /// <summary>
        /// Gets or sets the end of the link to which this constraint applies.
        /// </summary>
        /// <value>The service provider for the end of the link to which this constraint applies.</value>
        /// <exception cref="ObjectFrozenException">Property cannot be set because the instance is frozen.</exception>
        /// <seealso cref="ConstrainedLinkEnd" />
        public IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set
            {
                ThrowIfFrozen();
                m_constrainedLink = value;
            }
        }

        /// <summary>
        /// Gets or sets the position of the constrained link the corresponds to ConstrainedLink.
        /// </summary>
        /// <value>The position within a link for the modeled link.</value>
        /// <exception cref="ObjectFrozenException">Property cannot be set because the instance is frozen.</exception>
        /// <see cref="ConstrainedLink" />
        public LinkRole ConstrainedLinkEnd
        {
            get { return m_constrainedLinkEnd; }
            set
            {
                ThrowIfFrozen();
                m_constrainedLinkEnd = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TotalAngularRateConstraint" /> class for a given link by using
        /// default parameter values.
        /// </summary>
        public TotalAngularRateConstraint()
            : this(null, LinkRole.Transmitter, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TotalAngularRateConstraint" /> class.
        /// </summary>
        /// <param name="minimumValue">The minimum total angular rate in radians / second.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumValue" /> is negative.</exception>
        public TotalAngularRateConstraint(double minimumValue)
            : this(null, LinkRole.Transmitter, minimumValue, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TotalAngularRateConstraint" /> class.
        /// </summary>
        /// <param name="constrainedLink">The service provider for the end of the link to which this constraint applies.</param>
        /// <param name="constrainedLinkEnd">The position within a link for the modeled link.
        /// <paramref name="constrainedLink" /> corresponds to this position.</param>
        /// <param name="minimumValue">The minimum total angular rate in radians / second.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumValue" /> is negative.</exception>
        public TotalAngularRateConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, double minimumValue)
            : this(constrainedLink, constrainedLinkEnd, minimumValue, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TotalAngularRateConstraint" /> class.
        /// </summary>
        /// <param name="minimumValue">The minimum total angular rate in radians / second.</param>
        /// <param name="maximumValue">The maximum total angular rate in radians / second.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumValue" /> is negative or 
        /// greater than <paramref name="maximumValue" />.</exception>
        public TotalAngularRateConstraint(double minimumValue, double maximumValue)
            : this(null, LinkRole.Transmitter, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TotalAngularRateConstraint" /> class.
        /// </summary>
        /// <param name="constrainedLink">The service provider for the end of the link to which this constraint applies.</param>
        /// <param name="constrainedLinkEnd">The position within a link for the modeled link.
        /// <paramref name="constrainedLink" /> corresponds to this position.</param>
        /// <param name="minimumValue">The minimum total angular rate in radians / second.</param>
        /// <param name="maximumValue">The maximum total angular rate in radians / second.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumValue" /> is negative or 
        /// greater than <paramref name="maximumValue" />.</exception>
        public TotalAngularRateConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, 
                                          double minimumValue, double maximumValue)
            : this(constrainedLink, constrainedLinkEnd, (double?)minimumValue, (double?)maximumValue)
        {
        }

        /// <summary>
        /// All public constructors funnel here. Null limits are left unassigned and keep the base
        /// defaults.
        /// </summary>
        private TotalAngularRateConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd,
                                           double? minimumValue, double? maximumValue)
        {
            // Fixes this constraint's position among the others in a query.
            // GroundSampleDistanceConstraint uses 20.
            EvaluationOrder = 18;

            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = constrainedLinkEnd;

            if (minimumValue != null)
                MinimumValue = (double)minimumValue;

            if (maximumValue != null)
                MaximumValue = (double)maximumValue;
        }

        #region Clone
        /// <summary>
        /// Initializes a new <see cref="TotalAngularRateConstraint" /> instance as a
        /// copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance being used as the basis for the new <see cref="TotalAngularRateConstraint" />
        /// instance.</param>
        /// <param name="context">The mapping of the copied instances within the object
        /// graph being copied.</param>
        public TotalAngularRateConstraint(TotalAngularRateConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        /// <summary>
        /// Returns a new instance of <see cref="TotalAngularRateConstraint"/>
        /// that is a copy of this instance.
        /// </summary>
        /// <param name="context">The mapping of the copied instances within the object
        /// graph being copied.</param>
        /// <returns>The new <see cref="TotalAngularRateConstraint" /> instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new TotalAngularRateConstraint(this, context);
        }
        #endregion

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(m_constrainedLink);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            return HashCode.Combine(-256522963,
                                    DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                                    m_constrainedLinkEnd.GetHashCode());
        }

        /// <summary>
        /// Builds the evaluators that calculate values that are then used to perform this
        /// query on the linkinfo collected.
        /// If the constraint provides information that would allow the user to construct
        /// the coarse query screen more effectively (e.g. the limit of the range), the builder can
        /// be used to provide this information.
        /// </summary>
        /// <param name="builder">The <see cref="ConstraintQueryBuilder" /> that will contain informatoin
        /// about the query being performed.</param>
        /// <param name="group">The <see cref="EvaluatorGroup" /> for which the function should evaluate any contributions.</param>
        /// <seealso cref="AccessConstraint.ShouldUseCoarseStepForQueryStart" />
        /// <seealso cref="ConstraintQueryBuilder"/>
        /// <exception cref="ArgumentNullException"><paramref name="group" /> is null.</exception>
        /// <threadsafety>
        /// This member is safe to call from any thread. Value providers are executed in
        /// a thread safe way by the query routines. However, it is possible that this member
        /// is called from within the evaluator of another constraint within the same query so
        /// care should be taken in the providers to avoid locking that could lead to deadlocks.
        /// </threadsafety>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (builder == null)
                throw new ArgumentNullException("builder");

            var link = this.GetConstrainedLinkEnd();
            // The constrained end must provide IKinematicStateService, because its reference
            // frame's axes are where the line of sight is observed.
            var kinematicState = link.GetService(typeof (IKinematicStateService)) as IKinematicStateService;
            if (kinematicState == null)
                throw new ServiceNotAvailableException(typeof (IKinematicStateService), link);

            // The line-of-sight displacement for this link and end. The rate is computed from this
            // vector.
            VectorDisplacement displacement = this.GetDisplacementVectorForLinkConstraint();

            // Max below min is rejected only at build time, not when the limits are set.
            if (IsMaximumEnabled && IsMinimumEnabled)
            {
                if (MaximumValue < MinimumValue)
                    throw new PropertyInvalidException("MaximumValue",
                                                       PlatformsLocalization.MaximumCannotBeLessThanMinimum);
            }
            if (IsMinimumEnabled)
            {
                // A negative minimum is rejected at build time. The maximum is not checked for
                // sign.
                if (MinimumValue < 0)
                    throw new PropertyInvalidException("MinimumValue",
                                                       PlatformsLocalization.MinimumCannotBeLessThanZero);

                AccessConstraintEvaluator evaluator =
                    group.CreateEvaluator<AccessConstraintEvaluator, bool, VectorDisplacement, Axes>(
                        CreateEvaluator, true, displacement, kinematicState.ReferenceFrame.Axes);
                // Unlike the ground sample distance constraint, no participant is passed with the
                // function.
                builder.AddConstraintFunction(evaluator);
            }
            if (IsMaximumEnabled)
            {
                AccessConstraintEvaluator evaluator =
                    group.CreateEvaluator<AccessConstraintEvaluator, bool, VectorDisplacement, Axes>(
                        CreateEvaluator, false, displacement, kinematicState.ReferenceFrame.Axes);
                builder.AddConstraintFunction(evaluator);
            }
        }

        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group,
                                                          bool isMin, VectorDisplacement displacement, Axes axes)
        {
            // Observing the vector in the constrained end's axes means the rate includes the
            // rotation of those axes, not only the motion of the target.
            VectorEvaluator vectorEval = GeometryTransformer.ObserveVector(displacement, axes, group);

            return new Evaluator(group, this, isMin, vectorEval);
        }

        /// <summary>
        /// Evaluates the constraint against <paramref name="other" /> and returns true if it represents the
        /// same constraint.
        /// </summary>
        /// <param name="other">The other constraint to compare against.</param>
        /// <returns>
        /// True if the constraint is the same as this one.
        /// </returns>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            TotalAngularRateConstraint union = other as TotalAngularRateConstraint;
            return (
                union != null &&
                    DefinitionalObject.AreSameDefinition(m_constrainedLink, union.m_constrainedLink) &&
                    m_constrainedLinkEnd == union.m_constrainedLinkEnd);
        }

        /// <summary>
        /// Threshold function for the angular rate of the line of sight, in radians per second.
        /// </summary>
        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            VectorEvaluator m_evaluator;
            Evaluator<JulianDate> m_sampling;

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                // Thread safe only when the vector evaluator is, and the sampling evaluator too
                // when present.
                get { return m_evaluator.IsThreadSafe && (m_sampling == null || m_sampling.IsThreadSafe); }
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying || (m_sampling != null && m_sampling.IsTimeVarying); }
            }

            public Evaluator(EvaluatorGroup group, TotalAngularRateConstraint constraint, bool isMinimum, 
                VectorEvaluator vectorEval)
                : base(constraint, isMinimum)
            {
                m_evaluator = vectorEval;
                // m_sampling stays null unless sampling suggestions are enabled, so every use
                // checks for null.
                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                {
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(
                        constraint,
                        AccessConstraintSampling.StandardMaximumMotionPerSample,
                        group);
                }
            }

            #region Clone
            /// <summary>
            /// Copy constructor used by derived classes to clone existing instances.
            /// </summary>
            /// <param name="existingInstance">The existing instance being cloned.</param>
            /// <param name="context">The context for an in-progress copy operation.</param>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                // Copied as-is, then replaced with their copies by UpdateEvaluatorReferences.
                m_sampling = existingInstance.m_sampling;
                UpdateEvaluatorReferences(context);
            }

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                m_sampling = context.UpdateReference(m_sampling);
            }
            #endregion

            /// <inheritdoc />
            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                // Only the value is returned. No derivatives are supplied for any order.
                return new Motion<double>(new[] { Evaluate(x) });
            }

            /// <inheritdoc />
            public override double Evaluate(JulianDate x)
            {
                // Order 1 is needed to get the vector's first derivative for the rate.
                Motion<Cartesian> m = m_evaluator.Evaluate(x, 1);

                Cartesian vector = m.Value;
                // The angular rate is |r x r'| / |r|^2. For example, r = (1000, 0, 0) and r' = (0,
                // 10, 0) give 10000 / 1e6 = 0.01 rad/s.
                double num = vector.Cross(m.FirstDerivative).Magnitude;
                double den = vector.MagnitudeSquared;

                // A zero-length vector always makes the cross product zero, so this check also
                // avoids 0/0 and returns a rate of 0.
                if (num == 0)
                    return GetConstraintValueFromFunctionValue(0);
                // Infinite over infinite would give NaN, so it is treated as a rate of 0.
                if (double.IsInfinity(num) && double.IsInfinity(den))
                    return GetConstraintValueFromFunctionValue(0);
                return GetConstraintValueFromFunctionValue(num/den);
            }

            /// <inheritdoc />
            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {  
                // Returning the same date means there is no suggestion.
                if (m_sampling != null && m_sampling.IsAvailable(x))
                    return m_sampling.Evaluate(x);
                return x;  
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Availability follows only the vector evaluator.
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Both owned evaluators are disposed here. m_sampling may be null.
                    m_evaluator.Dispose();
                    if (m_sampling != null)
                        m_sampling.Dispose();
                }
            }
        }
    }
}
