using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// An access constraint that measures the minimum or maximum value of the height of a
    /// constrained link's location above the centrally orbiting body.
    /// </summary>
    /// <remarks>
    /// To add a height above horizon constraint for two stations to an existing access computation, see
    /// <see cref="AccessConstraintCollectionExtensionMethods.Add(VALLELOR.Foundation.DefinitionalObjectCollection{VALLELOR.Foundation.Access.Constraints.MinimumMaximumAccessConstraint}, VALLELOR.Foundation.Platforms.Station, VALLELOR.Foundation.Platforms.Station, VALLELOR.Foundation.Celestial.CentralBody, double, double)"/>.
    /// </remarks>
    public class HeightAboveHorizonConstraint
        : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        /// <summary>
        /// This constant is not read anywhere in this class; the definition hash uses its own seed
        /// instead.
        /// </summary>
        private const int TypeHashCode = 841139248;
		VALLELOR.Foundation.Celestial.CentralBody m_centralBody;
        IServiceProvider m_constrainedLink;
        LinkRole m_constrainedLinkEnd;

        /// <summary>
        /// Get and set the central body constraint.
        /// </summary>
        public VALLELOR.Foundation.Celestial.CentralBody CentralBody
        {
            get { return m_centralBody; }
            set { ThrowIfFrozen(); m_centralBody = value; }
        }

        /// <summary>
        /// Gets and sets the point to be constrained.
        /// </summary>
        public IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set { ThrowIfFrozen(); m_constrainedLink = value; }
        }

        /// <summary>
        /// Gets and sets the link to be constrained (start or stop point).
        /// </summary>
        public LinkRole ConstrainedLinkEnd
        {
            get { return m_constrainedLinkEnd; }
            set { ThrowIfFrozen(); m_constrainedLinkEnd = value; }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="HeightAboveHorizonConstraint"/> class. 
        /// <see cref="MinimumMaximumAccessConstraint.MinimumValue"/> and <see cref="MinimumMaximumAccessConstraint.MaximumValue"/> are initialized to 0 and infinity, respectively. Thus, the min constraint is disabled.
        /// </summary>
        public HeightAboveHorizonConstraint()
            : this(null, LinkRole.Start, (VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext().Earth), null, null)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="HeightAboveHorizonConstraint"/> class. 
        /// <see cref="MinimumMaximumAccessConstraint.MaximumValue"/> is initialized to infinity. Thus, the max constraint is disabled.
        /// </summary>
        /// <param name="centralBody">The central body to use in this constraint.</param>
        /// <param name="minimumValue">The minimum value for the constraint constructed.</param>
        public HeightAboveHorizonConstraint(VALLELOR.Foundation.Celestial.CentralBody centralBody, double minimumValue)
            : this(null, LinkRole.Start, centralBody, minimumValue, null)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="HeightAboveHorizonConstraint"/> class. 
        /// <see cref="MinimumMaximumAccessConstraint.MaximumValue"/> is initialized to infinity. Thus, the max constraint is disabled.
        /// </summary>
		/// <param name="constrainedLink">The link to be constrained.</param>
		/// <param name="constrainedLinkEnd">The end of the link to be constrained.</param>
        /// <param name="centralBody">The central body to use in this constraint.</param>
        /// <param name="minimumValue">The minimum value for the constraint constructed.</param>
        public HeightAboveHorizonConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, VALLELOR.Foundation.Celestial.CentralBody centralBody, double minimumValue)
            : this(constrainedLink, constrainedLinkEnd, centralBody, minimumValue, null)
        {
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="HeightAboveHorizonConstraint"/> class. 
		/// Uses link start. <see cref="MinimumMaximumAccessConstraint.MaximumValue"/> is initialized to infinity.
        /// </summary>
        /// <param name="minimumValue">The minimum value for the constraint constructed.</param>
		public HeightAboveHorizonConstraint(double minimumValue)
            : this(null, LinkRole.Start, (VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext().Earth), minimumValue, null)
		{
		}

        /// <summary>
        /// Creates a new instance of the <see cref="HeightAboveHorizonConstraint"/> class. 
		/// Uses link start. <see cref="MinimumMaximumAccessConstraint.MaximumValue"/> is initialized to infinity.
        /// </summary>
        /// <param name="minimumValue">The minimum value for the constraint constructed.</param>
		/// <param name="constrainedLink">The link to be constrained.</param>
		/// <param name="constrainedLinkEnd">The end of the link to be constrained.</param>
		public HeightAboveHorizonConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, double minimumValue)
            : this(constrainedLink, constrainedLinkEnd, (VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext().Earth), minimumValue, null)
		{
		}
        
        /// <summary>
        /// Creates a new instance of the <see cref="HeightAboveHorizonConstraint"/> class. 
        /// </summary>
        /// <param name="centralBody">The central body to use in this constraint.</param>
        /// <param name="minimumValue">The minimum value for the constraint constructed.</param>
        /// <param name="maximumValue">The maximum value for the constraint constructed.</param>
        public HeightAboveHorizonConstraint(VALLELOR.Foundation.Celestial.CentralBody centralBody, double minimumValue, double maximumValue)
            : this(null, LinkRole.Start, centralBody, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="HeightAboveHorizonConstraint"/> class. 
        /// </summary>
		/// <param name="constrainedLink">The link to be constrained.</param>
		/// <param name="constrainedLinkEnd">The end of the link to be constrained.</param>
		/// <param name="centralBody">The central body to use in this constraint.</param>
		/// <param name="minimumValue">The minimum value for the constraint constructed.</param>
		/// <param name="maximumValue">The maximum value for the constraint constructed.</param>
		public HeightAboveHorizonConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, VALLELOR.Foundation.Celestial.CentralBody centralBody, double minimumValue, double maximumValue)
            : this(constrainedLink, constrainedLinkEnd, centralBody, (double?)minimumValue, (double?)maximumValue)
		{
		}
		
        /// <summary>
        /// Creates a new instance of the <see cref="HeightAboveHorizonConstraint"/> class. 
		/// Uses link start.
        /// </summary>
        /// <param name="minimumValue">The minimum value for the constraint constructed.</param>
        /// <param name="maximumValue">The maximum value for the constraint constructed.</param>
        public HeightAboveHorizonConstraint(double minimumValue, double maximumValue)
            : this(null, LinkRole.Start, (VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext().Earth), minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="HeightAboveHorizonConstraint"/> class. 
		/// Uses link start.
        /// </summary>
		/// <param name="constrainedLink">The link to be constrained.</param>
		/// <param name="constrainedLinkEnd">The end of the link to be constrained.</param>
        /// <param name="minimumValue">The minimum value for the constraint constructed.</param>
        /// <param name="maximumValue">The maximum value for the constraint constructed.</param>
        public HeightAboveHorizonConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, double minimumValue, double maximumValue)
            : this(constrainedLink, constrainedLinkEnd, (VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext().Earth), minimumValue, maximumValue)
        {
        }

		/// <summary>
		/// All public constructors funnel here; the central body may be null at this point and is
		/// only checked when the evaluator is built.
		/// </summary>
		HeightAboveHorizonConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, VALLELOR.Foundation.Celestial.CentralBody centralBody, double? minimumValue, double? maximumValue)
        {
			// Evaluation order 18 places this ahead of the range rate constraint's 22.
			EvaluationOrder = 18;
			m_constrainedLink = constrainedLink;
			m_constrainedLinkEnd = constrainedLinkEnd;
			m_centralBody = centralBody;
            if (minimumValue.HasValue)
                MinimumValue = minimumValue.Value;
            if (maximumValue.HasValue)
                MaximumValue = maximumValue.Value;
        }

        /// <summary>
        /// Initializes a new HeightAboveHorizonConstraint as a copy of an existing one.
        /// </summary>
        /// <param name="existingInstance">The HeightAboveHorizonConstraint to duplicate.</param>
        /// <param name="context">The CopyContext for the copy operation.</param>
        public HeightAboveHorizonConstraint(HeightAboveHorizonConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Central body and link are both remapped so a copy refers to copied objects where the
            // context has them.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        /// <summary>
        /// Returns a copy of this height above horizon constraint.
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new HeightAboveHorizonConstraint(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(this.m_constrainedLink);
            // The central body is listed as a dependency because the horizon axes are built from
            // it.
            enumerator.Enumerate(this.m_centralBody);
        }

        /// <summary>
        /// Computes the current definition hash code for the
        /// MinimumMaximumAccessConstraint-derived portion of this object.
        /// </summary>
        /// <returns>The definition hash code</returns>
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // Link, link end and central body all feed the hash, matching the three fields
            // compared in CheckForSameDefinition.
            return HashCode.Combine(-2038707562,
                DefinitionalObject.GetDefinitionHashCode(this.m_constrainedLink),
                this.m_constrainedLinkEnd.GetHashCode(),
                DefinitionalObject.GetDefinitionHashCode(this.m_centralBody));
        }

        /// <summary>
        /// Builds the evaluator that analyzes the height above horizon of a link end.
        /// </summary>
        /// <param name="builder">The builder to use to construct the evaluator.</param>
        /// <param name="group">The group for the evaluator being built.</param>
        /// <exception cref="ArgumentNullException"><paramref name="builder"/> or <paramref name="group"/>
        /// is null.</exception>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            // Unlike the range rate constraint, a null group is rejected here before any work is
            // done.
            if (group == null)
                throw new ArgumentNullException("group");
            if (builder == null)
                throw new ArgumentNullException("builder");
            // Fails early because the north-east-down axes in CreateEvaluator cannot be built
            // without a central body.
            if (m_centralBody == null)
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);

            VectorDisplacement displacement = AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(this);

            // Only checked when both bounds are enabled, so a one-sided constraint never throws
            // here.
            if (IsMaximumEnabled && IsMinimumEnabled && (MaximumValue < MinimumValue))
            {
                throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);
            }

            if (IsMinimumEnabled)
            {
                AccessConstraintEvaluator minEval = group.CreateEvaluator<AccessConstraintEvaluator, bool, VectorDisplacement>(CreateEvaluator, true, displacement);
                builder.AddConstraintFunction(minEval);
            }

            if (IsMaximumEnabled)
            {
                AccessConstraintEvaluator maxEval = group.CreateEvaluator<AccessConstraintEvaluator, bool, VectorDisplacement>(CreateEvaluator, false, displacement);
                builder.AddConstraintFunction(maxEval);
            }
        }


        /// <summary>
        /// The displacement is observed in north-east-down axes at its initial point, so Z points
        /// down at that point and minus Z is the height above the local horizon plane.
        /// </summary>
        AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMin, VectorDisplacement displacement)
        {
            // The axes are built from the CentralBody property, which BuildQueryEvaluator has
            // already checked for null.
            Axes northEastDown = new AxesNorthEastDown(CentralBody, displacement.InitialPoint);
			VectorEvaluator drEval = GeometryTransformer.ObserveVector(displacement, northEastDown, group);
            return new Evaluator(group, this, isMin, drEval);
        }

        /// <summary>
        /// Determines whether another MinimumMaximumAccessConstraint is the same as this one.
        /// </summary>
        /// <param name="other">The other MinimumMaximumAccessConstraint.</param>
        /// <returns>Whether the arguments are the same.</returns>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            HeightAboveHorizonConstraint otherPlatformConstraint = other as HeightAboveHorizonConstraint;
            return otherPlatformConstraint != null &&
               DefinitionalObject.AreSameDefinition(m_centralBody, otherPlatformConstraint.m_centralBody) &&
               DefinitionalObject.AreSameDefinition(m_constrainedLink, otherPlatformConstraint.m_constrainedLink) &&
               m_constrainedLinkEnd == otherPlatformConstraint.m_constrainedLinkEnd;
        }

        /// <summary>
        /// Turns the displacement in north-east-down axes into a height value; a displacement of
        /// (100, 0, -50) gives a height of 50.
        /// </summary>
        sealed class Evaluator
            :MinMaxThresholdEvaluator
        {
            private MotionEvaluator<Cartesian> m_evaluator;
            Evaluator<JulianDate> m_sampling;

            public override bool IsThreadSafe
            {
                get { return m_evaluator.IsThreadSafe && (m_sampling == null || m_sampling.IsThreadSafe); }
            }

            public override bool IsTimeVarying
            {
                get { return (m_evaluator.IsTimeVarying || (m_sampling != null && m_sampling.IsTimeVarying)); }
            }

            public Evaluator(EvaluatorGroup group, HeightAboveHorizonConstraint constraint, bool isMinimum, MotionEvaluator<Cartesian> motionEval)
                : base(constraint, isMinimum)
            {
                m_evaluator = motionEval;

                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                {
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(constraint,
                        AccessConstraintSampling.StandardMaximumMotionPerSample, group);
                }
            }

            Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                m_sampling = existingInstance.m_sampling;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                m_sampling = context.UpdateReference(m_sampling);
            }

            /// <summary>
            /// Only the value is returned whatever order is asked for; no derivatives are computed.
            /// </summary>
            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                return new Motion<double>(new double[] { Evaluate(x) });
            }

            public override double Evaluate(JulianDate x)
            {
                // Requests order 1 but uses only the position, so the derivative is computed and
                // discarded.
                return GetConstraintValueFromFunctionValue(-m_evaluator.Evaluate(x, 1).Value.Z);
            }

            /// <summary>
            /// Falls back to the given time when no sampling evaluator exists or it is unavailable.
            /// </summary>
            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                if ((m_sampling != null) && m_sampling.IsAvailable(x))
                    return m_sampling.Evaluate(x);
                return x;
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Disposes only when called from Dispose; the sampling evaluator may be null.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_evaluator.Dispose();
                    if (m_sampling != null)
                        m_sampling.Dispose();
                }
            }
        }
    }
}
