using System;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>Represents a constraint defining the permissible elevation
    /// angle for the first link end as seen from the second link end
    /// of a link-based access node.
    /// </summary>
    /// 
    /// <remarks>
    /// <para>
    /// This type is not thread safe.
    /// </para>
    /// </remarks>
    /// 
    /// <threadsafety static="true" instance="false"/>
    public class ElevationAngleConstraint : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        private const int TypeHashCode = -108666805;
        private const int ConstraintEvaluationOrder = 20;

        /// <summary>Gets or sets the central body whose surface is the
        /// reference plane for the measurement of elevation.
        /// The default is <see cref="CentralBodiesFacet.Earth"/>.
        /// </summary>
        /// <exception cref="DefinitionalObjectFrozenException">
        /// The value cannot be changed because it is frozen.
        /// </exception>
        public CentralBody CentralBody
        {
            // The property can hold null. That case is rejected only when BuildQueryEvaluator
            // runs.
            get { return m_centralBody; }
            set
            {
                // Changes are blocked once the definition is frozen, since the central body feeds
                // the definition hash.
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        /// <summary>Gets or sets the link to which the constraint is applied.
        /// </summary>
        /// <exception cref="DefinitionalObjectFrozenException">
        /// The value cannot be changed because it is frozen.
        /// </exception>
        public IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set
            {
                ThrowIfFrozen();
                m_constrainedLink = value;
            }
        }

        /// <summary>Gets or sets the end of the linked access node to
        /// which this constraint applies.
        /// </summary>
        /// <exception cref="DefinitionalObjectFrozenException">
        /// The value cannot be changed because it is frozen.
        /// </exception>
        public LinkRole ConstrainedLinkEnd
        {
            get { return m_constrainedLinkEnd; }
            set
            {
                ThrowIfFrozen();
                m_constrainedLinkEnd = value;
            }
        }

        /// <summary>Initializes a new instance of the <see cref="ElevationAngleConstraint"/> class.
        /// </summary>
        /// <remarks>
        /// The order in which the child constraint is ordered is
        /// <see cref="AccessConstraintEvaluationOrder.AngularConstraint"/>.
        /// </remarks>
        public ElevationAngleConstraint()
            : this(null, 0, CentralBodiesFacet.GetFromContext().Earth, 0.0, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElevationAngleConstraint"/> class
        /// with an initial minimum value.
        /// </summary>
        /// <param name="centralBody">The central body used to create the local tangent
        /// space relative to which the elevation is measured.</param>
        /// <param name="minimumValue">The initial minimum elevation angle.</param>
        /// <remarks>
        /// The order in which the child constraint is ordered is
        /// <see cref="AccessConstraintEvaluationOrder.AngularConstraint"/>.
        /// </remarks>
        public ElevationAngleConstraint(CentralBody centralBody, double minimumValue)
            : this(null, 0, centralBody, minimumValue, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElevationAngleConstraint"/> class
        /// with an initial minimum value.
        /// </summary>
        /// <param name="minimumValue">The initial minimum elevation angle.</param>
        /// <remarks>
        /// The order in which the child constraint is ordered is
        /// <see cref="AccessConstraintEvaluationOrder.AngularConstraint"/>.
        /// </remarks>
        public ElevationAngleConstraint(double minimumValue)
            : this(null, 0, CentralBodiesFacet.GetFromContext().Earth, minimumValue, null)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ElevationAngleConstraint"/> class
        /// with an initial minimum and maximum value.
        /// </summary>
        /// <param name="centralBody">The central body used to create the local tangent
        /// space relative to which the elevation is measured.</param>
        /// <param name="minimumValue">The initial minimum elevation angle.</param>
        /// <param name="maximumValue">The initial maximum elevation angle.</param>
        /// <remarks>
        /// The order in which the child constraint is ordered is
        /// <see cref="AccessConstraintEvaluationOrder.AngularConstraint"/>.
        /// </remarks>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification="The called method has validation")]
        public ElevationAngleConstraint(CentralBody centralBody, double minimumValue, double maximumValue)
            : this(null, 0, centralBody, minimumValue, maximumValue)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ElevationAngleConstraint"/> class
        /// with an initial minimum and maximum value.
        /// </summary>
        /// <param name="minimumValue">The initial minimum elevation angle.</param>
        /// <param name="maximumValue">The initial maximum elevation angle.</param>
        /// <remarks>
        /// The order in which the child constraint is ordered is
        /// <see cref="AccessConstraintEvaluationOrder.AngularConstraint"/>.
        /// </remarks>
        public ElevationAngleConstraint(double minimumValue, double maximumValue)
            : this(null, 0, CentralBodiesFacet.GetFromContext().Earth, minimumValue, maximumValue)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ElevationAngleConstraint"/> class.
        /// </summary>
        /// <param name="constrainedLink">The link to check.</param>
        /// <param name="constrainedLinkEnd">The end of the link for this constraint.</param>
        /// <param name="minimumValue">The initial minimum elevation angle.</param>
        /// <remarks>
        /// See the <seealso cref="ConstrainedLink"/> and <seealso cref="ConstrainedLinkEnd"/>
        /// properties for uses of this overload and other constructors.
        /// The order in which the child constraint is ordered is
        /// <see cref="AccessConstraintEvaluationOrder.AngularConstraint"/>.
        /// </remarks>
        public ElevationAngleConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, double minimumValue)
            : this(constrainedLink, constrainedLinkEnd, CentralBodiesFacet.GetFromContext().Earth, minimumValue)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ElevationAngleConstraint"/> class.
        /// </summary>
        /// <param name="constrainedLink">The link to check.</param>
        /// <param name="constrainedLinkEnd">The end of the link for this constraint.</param>
        /// <param name="centralBody">The central body used to create the local tangent
        /// space relative to which the elevation is measured.</param>
        /// <param name="minimumValue">The initial minimum elevation angle.</param>
        /// <remarks>
        /// See the <seealso cref="ConstrainedLink"/> and <seealso cref="ConstrainedLinkEnd"/>
        /// properties for uses of this overload and other constructors.
        /// The order in which the child constraint is ordered is
        /// <see cref="AccessConstraintEvaluationOrder.AngularConstraint"/>.
        /// </remarks>
        public ElevationAngleConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, CentralBody centralBody, double minimumValue)
            : this(constrainedLink, constrainedLinkEnd, centralBody, minimumValue, null)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ElevationAngleConstraint"/> class.
        /// </summary>
        /// <param name="constrainedLink">The link to check.</param>
        /// <param name="constrainedLinkEnd">The end of the link for this constraint.</param>
        /// <param name="centralBody">The central body used to create the local tangent
        /// space relative to which the elevation is measured.</param>
        /// <param name="minimumValue">The initial minimum elevation angle.</param>
        /// <param name="maximumValue">The initial maximum elevation angle.</param>
        /// <remarks>
        /// See the <seealso cref="ConstrainedLink"/> and <seealso cref="ConstrainedLinkEnd"/>
        /// properties for uses of this overload and other constructors.
        /// The order in which the child constraint is ordered is
        /// <see cref="AccessConstraintEvaluationOrder.AngularConstraint"/>.
        /// </remarks>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification="The called method has validation")]
        public ElevationAngleConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, CentralBody centralBody, double minimumValue, double maximumValue)
            : this(constrainedLink, constrainedLinkEnd, centralBody, (double?)minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// All public constructors end here. A null minimum or maximum leaves that limit at the
        /// base class default rather than setting it, so unset limits are not enabled through these
        /// setters.
        /// </summary>
        private ElevationAngleConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, CentralBody centralBody, double? minimumValue, double? maximumValue)
        {
            // The evaluation order is fixed at construction. Callers may reassign it afterwards
            // through the inherited property.
            EvaluationOrder = ConstraintEvaluationOrder;

            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = constrainedLinkEnd;
            m_centralBody = centralBody;

            if (minimumValue.HasValue)
                MinimumValue = minimumValue.Value;
            if (maximumValue.HasValue)
                MaximumValue = maximumValue.Value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElevationAngleConstraint"/> class
        /// as a copy of an existing value.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The copy context passed to Clone.</param>
        protected ElevationAngleConstraint(ElevationAngleConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Reference-type members go through the copy context so that shared objects are
            // remapped consistently in a deep copy. The link end is a value and is copied
            // directly.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElevationAngleConstraint"/> class
        /// as a copy of an existing value.
        /// </summary>
        /// <param name="context">The copy context.</param>
        /// <returns>The copied type.</returns>
        public override object Clone(CopyContext context)
        {
            return new ElevationAngleConstraint(this, context);
        }

        /// <summary>
        /// Gets the dependencies of this instance.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            // Both the link and the central body are reported as dependencies, matching the
            // members used in the hash code and in CheckForSameDefinition.
            enumerator.EnumerateAnyObject(m_constrainedLink);
            enumerator.Enumerate(m_centralBody);
        }

        /// <summary>
        /// Computes the definition hash code for this DefinitionalObject.
        /// </summary>
        /// <returns>The computed definition hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // The definition hash combines the same three members that CheckForSameDefinition
            // compares, so definitions that compare the same also hash the same. The minimum and
            // maximum values are handled by the base class.
            return HashCode.Combine(-1169692241,
                                    DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                                    m_constrainedLinkEnd.GetHashCode(),
                                    DefinitionalObject.GetDefinitionHashCode(m_centralBody));
        }

        /// <summary>Populates a ConstraintQueryBuilder with the appropriate
        /// constraints for this ElevationAngleConstraint and its values
        /// on this constraint.</summary>
        /// <param name="builder">Constraint query builder to populate.</param>
        /// <param name="group">The EvaluatorGroup to use when constructing
        /// constraints.</param>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            // Argument checks come before property checks, so a null group or builder is reported
            // ahead of any invalid configuration.
            if (group == null)
                throw new ArgumentNullException("group");
            if (builder == null)
                throw new ArgumentNullException("builder");

            // The central body is checked here rather than in the setter, because the property may
            // legitimately hold null until the query is built.
            if (m_centralBody == null)
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);
            if (ConstrainedLink == null)
                throw new PropertyInvalidException("ConstrainedLink", PropertyInvalidException.PropertyCannotBeNull);

            // The displacement is resolved from this constraint's link and link end after the null
            // checks, because it reads ConstrainedLink. It is computed even when neither limit is
            // enabled.
            VectorDisplacement displacementFromReceiverToTransmitter = AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(this);

            // The ordering check runs only when both limits are enabled. A single enabled limit is
            // never compared against the disabled one's stored value.
            if (IsMaximumEnabled && IsMinimumEnabled && MaximumValue < MinimumValue)
                throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);

            if (IsMinimumEnabled)
            {
                // Elevation is bounded to [-pi/2, pi/2] radians, so a minimum below -pi/2 can
                // never be a real limit and is rejected before any evaluator is built.
                if (MinimumValue < -Constants.HalfPi)
                    throw new PropertyInvalidException("MinimumValue", PlatformsLocalization.ElevationCannotBeLessThanNinety);

                // The minimum and maximum each get their own evaluator through the group, keyed on
                // the isMinimum flag and the shared displacement vector. Passing true here selects
                // the minimum side.
                AccessConstraintEvaluator minEval = group.CreateEvaluator<AccessConstraintEvaluator, Boolean, VectorDisplacement>(
                    CreateEvaluator, true, displacementFromReceiverToTransmitter);
                builder.AddConstraintFunction(minEval);
            }

            if (IsMaximumEnabled)
            {
                // Likewise a maximum above pi/2 radians is rejected. Exactly pi/2 is still
                // allowed.
                if (MaximumValue > Constants.HalfPi)
                    throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.ElevationCannotBeGreaterThanNinety);

                // Passing false selects the maximum side. Both evaluators share one displacement
                // vector, so they measure the same link geometry.
                AccessConstraintEvaluator maxEval = group.CreateEvaluator<AccessConstraintEvaluator, Boolean, VectorDisplacement>(
                    CreateEvaluator, false, displacementFromReceiverToTransmitter);
                builder.AddConstraintFunction(maxEval);
            }
        }

        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMinimum, VectorDisplacement displacement)
        {
            // The central body supplies the local tangent frame in which elevation is measured, so
            // this uses the CentralBody property at build time.
            MotionEvaluator<AzimuthElevationRange> motionEval = CentralBody.GetAzimuthElevationRangeEvaluator(displacement, group);
            return new Evaluator(this, isMinimum, motionEval);
        }

        /// <summary>Returns whether the current instance is a similar definition to
        /// the other object. This method does not compare type information, it only
        /// compares definitional values such as Offset.
        /// </summary>
        /// <param name="other">Other object to compare.</param>
        /// <returns>True if the constraints match.</returns>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            ElevationAngleConstraint otherElevConstraint = other as ElevationAngleConstraint;
            // Type is checked with a cast here, so a subclass instance can match this constraint
            // when its three members agree.
            return otherElevConstraint != null &&
                   DefinitionalObject.AreSameDefinition(m_centralBody, otherElevConstraint.m_centralBody) &&
                   DefinitionalObject.AreSameDefinition(m_constrainedLink, otherElevConstraint.m_constrainedLink) &&
                   m_constrainedLinkEnd == otherElevConstraint.m_constrainedLinkEnd;
        }

        /// <summary>
        /// Provides values for the ElevationAngleConstraint constraint.
        /// </summary>
        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            private MotionEvaluator<AzimuthElevationRange> m_evaluator;

            /// <summary>Gets whether the current evaluator inputs threadsafe (but not state-threadsafe) access to internal data.</summary>
            public override bool IsThreadSafe
            {
                // Thread safety and time variance are taken entirely from the wrapped motion
                // evaluator, because this wrapper holds no other state beyond the base class.
                get { return m_evaluator.IsThreadSafe; }
            }

            /// <summary>Gets whether the current evaluator's values are not
            /// always the same.</summary>
            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            /// <summary>
            /// Takes ownership of the motion evaluator, which it disposes in Dispose.
            /// </summary>
            public Evaluator(ElevationAngleConstraint constraint, bool isMinimum, MotionEvaluator<AzimuthElevationRange> motionEval)
                : base(constraint, isMinimum)
            {
                m_evaluator = motionEval;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The inner evaluator is copied and then remapped through the copy context, so
                // clones within one copy share the updated evaluator instead of the original.
                m_evaluator = existingInstance.m_evaluator;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            /// <summary>
            /// Evaluates the this instance with the specified value.
            /// </summary>
            /// <param name="date">The independent variable for the function.</param>
            /// <param name="order">The highest motion derivative desired in the returned <see cref="Motion{T}" />.</param>
            /// <returns>The motion of the function at the given value.</returns>
            /// <remarks>
            /// The return value is only valid until the next call to <see cref="Evaluate(JulianDate,int)" />.
            /// </remarks>
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // Only the zeroth-order value is returned, whatever order is requested. Callers
                // asking for derivatives get a motion holding just the constraint value.
                return new Motion<double>(Evaluate(date));
            }

            /// <summary>
            /// Evaluates the this instance at the specified value.
            /// </summary>
            /// <param name="x">The value at which to evaluate this instance.</param>
            /// <returns>
            /// The value of the function at the specified value.
            /// </returns>
            public override double Evaluate(JulianDate x)
            {
                // The raw elevation from the azimuth-elevation-range motion is mapped by the base
                // class into the threshold form used for the minimum or maximum check. Which side
                // applies depends on the isMinimum flag given at construction.
                return GetConstraintValueFromFunctionValue(m_evaluator.Evaluate(x).Elevation);
            }

            /// <summary>
            /// Computes a time that will sample a change in the underlying function such
            /// that the CrossingsSearch will find zero crossings that reflect the change
            /// in this function.
            /// </summary>
            /// <param name="x">The current position.</param>
            /// <returns>The position at which to next sample this function.</returns>
            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                // Elevation rate is needed here, so first-order motion is requested. The evaluator
                // may return a lower order, and that case is handled below.
                Motion<AzimuthElevationRange> motion = m_evaluator.Evaluate(x, 1);

                // If we don't have a first order motion, then we can't do sampling based on d(Elevation)/dt
                if (motion.Order < 1)
                    return x;

                // Now we need to find the change in time needed to accommodate the StandardMaximumMotionPerSample.
                // Our goal is to solve: AngleMotionPerSecond * deltaT = StandardMaximumMotionPerSample, or deltaT = StandardMaximumMotionPerSample / AngleMotionPerSecond.
                // However, that doesn't account for AngleMotionPerSecond == 0, which would give us division by zero.
                // Thus we do a range check of the result, and if the deltaT calculated is too big, we simply return JulianDate.MaxValue.

                double deltaT = Math.Abs(AccessConstraintSampling.StandardMaximumMotionPerSample / motion[1].Elevation);
                // deltaT is the absolute value of the standard maximum motion per sample divided
                // by the elevation rate, so the sign of the rate does not matter. For example, a
                // rate of 0.002 rad/s and a maximum motion of 0.01 rad give a 5 second step. A
                // zero rate makes the division yield positive infinity, which fails the comparison
                // and returns JulianDate.MaxValue instead of overflowing Duration.FromSeconds.
                return deltaT < Duration.MaxValue.TotalSeconds ? x + Duration.FromSeconds(deltaT) : JulianDate.MaxValue;
            }

            /// <summary>
            /// Availability is the wrapped evaluator's availability. Intervals where azimuth,
            /// elevation and range cannot be computed are excluded from the search.
            /// </summary>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            public override Boolean IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }

            public override Object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Performs the actual release of managed and unmanaged resources associated with this instance.
            /// </summary>
            /// <param name="disposing">If true this call is from an explicit Dispose; otherwise it's from a finalizer.</param>
            [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "The base method has no default implementation, but may be overriden by a specific type to perform required dispose behavior.")]
            protected override void Dispose(bool disposing)
            {
                // Disposing this evaluator disposes the wrapped motion evaluator, so that
                // evaluator must not be shared with another owner that outlives this one.
                m_evaluator.Dispose();
            }
        }

        CentralBody m_centralBody;
        IServiceProvider m_constrainedLink;
        LinkRole m_constrainedLinkEnd;
    }
}
