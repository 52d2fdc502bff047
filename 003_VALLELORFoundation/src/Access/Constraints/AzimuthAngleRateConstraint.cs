using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    ///   constraint on the azimuth angular rate of a link segment of a platform.
    /// </summary>
    /// <remarks>
    ///   Units are in seconds for time and radians for angle.
    /// </remarks>
    public class AzimuthAngleRateConstraint : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        #region Private Constants

        private const int TypeHashCode = -730292875;
        #endregion

        #region Private Fields

        private CentralBody m_centralBody;
        private IServiceProvider m_constrainedLink;
        private LinkRole m_constrainedLinkEnd;
        #endregion

        #region Public Properties

        /// <summary>
        ///   Gets or sets the central body for the angle-rate calculation.
        /// </summary>
        /// <remarks>
        ///   This property must be set before adding this constraint to a <see cref="Analysis"/> and can't be null.
        /// </remarks>
        public CentralBody CentralBody
        {
            get
            {
                return m_centralBody;
            }

            set
            {
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        /// <summary>
        ///   Gets or sets the constrained link.
        /// </summary>
        /// <remarks>
        ///   This link must be in the <see cref="Analysis"/> this constraint is added to and can't be null.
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

        /// <summary>
        ///   Gets or sets the <see cref="LinkRole"/> for which to constrain the angular rate on.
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

        #endregion

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="AzimuthAngleRateConstraint"/> class.
        /// </summary>
        /// <remarks>
        ///   bounds are inclusive.
        /// </remarks>
        public AzimuthAngleRateConstraint()
            : this(null, LinkRole.Transmitter, CentralBodiesFacet.GetFromContext().Earth, null, null)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="AzimuthAngleRateConstraint"/> class for a given maximum value.
        /// </summary>
        /// <param name="centralBody">The central body to compute the angle-rate relative to.</param>
        /// <param name="maximumValue">Sets the <see cref="MaximumValue" />.</param>
        public AzimuthAngleRateConstraint(CentralBody centralBody, double maximumValue)
            : this(null, LinkRole.Transmitter, centralBody, null, maximumValue)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="AzimuthAngleRateConstraint"/> class for a given maximum value and with a particular
        ///   constrained link.
        /// </summary>
        /// <param name="constrainedLink">Sets the <see cref="ConstrainedLink"/>.</param>
        /// <param name="constrainedLinkEnd">Sets a value indicating whether the start or end of the link is constrained.</param>
        /// <param name="centralBody">The central body to compute the angle-rate relative to.</param>
        /// <param name="maximumValue">Sets the <see cref="MaximumValue" />.</param>
        public AzimuthAngleRateConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, CentralBody centralBody, double maximumValue)
            : this(constrainedLink, constrainedLinkEnd, centralBody, null, maximumValue)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="AzimuthAngleRateConstraint"/> class for a given maximum value.
        /// </summary>
        /// <param name="maximumValue">Sets the <see cref="MaximumValue" />.</param>
        public AzimuthAngleRateConstraint(double maximumValue)
            : this(null, LinkRole.Transmitter, CentralBodiesFacet.GetFromContext().Earth, null, maximumValue)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="AzimuthAngleRateConstraint"/> class for a given maximum value and with a particular
        ///   constrained link.
        /// </summary>
        /// <param name="constrainedLink">Sets the <see cref="ConstrainedLink"/>.</param>
        /// <param name="constrainedLinkEnd">Sets a value indicating whether the start or end of the link is constrained.</param>
        /// <param name="maximumValue">Sets the <see cref="MaximumValue" />.</param>
        public AzimuthAngleRateConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, double maximumValue)
            : this(constrainedLink, constrainedLinkEnd, CentralBodiesFacet.GetFromContext().Earth, null, maximumValue)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="AzimuthAngleRateConstraint"/> class for a given set of minimum and maximum bounds.
        /// </summary>
        /// <param name="centralBody">The central body to compute the angle-rate relative to.</param>
        /// <param name="minimumValue">Sets the <see cref="MinimumValue" />.</param>
        /// <param name="maximumValue">Sets the <see cref="MaximumValue" />.</param>
        public AzimuthAngleRateConstraint(CentralBody centralBody, double minimumValue, double maximumValue)
            : this(null, LinkRole.Transmitter, centralBody, minimumValue, maximumValue)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="AzimuthAngleRateConstraint"/> class for a given set of minimum and maximum bounds
        ///   and with a particular constrained link.
        /// </summary>
        /// <param name="constrainedLink">Sets the <see cref="ConstrainedLink"/>.</param>
        /// <param name="constrainedLinkEnd">Sets a value indicating whether the start or end of the link is constrained.</param>
        /// <param name="centralBody">The central body to compute the angle-rate relative to.</param>
        /// <param name="minimumValue">Sets the <see cref="MinimumValue" />.</param>
        /// <param name="maximumValue">Sets the <see cref="MaximumValue" />.</param>
        public AzimuthAngleRateConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, CentralBody centralBody, double minimumValue,
                                          double maximumValue)
            : this(constrainedLink, constrainedLinkEnd, centralBody, (double?) minimumValue, (double?) maximumValue)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="AzimuthAngleRateConstraint"/> class for a given set of minimum and maximum bounds.
        /// </summary>
        /// <param name="minimumValue">Sets the <see cref="MinimumValue" />.</param>
        /// <param name="maximumValue">Sets the <see cref="MaximumValue" />.</param>
        public AzimuthAngleRateConstraint(double minimumValue, double maximumValue)
            : this(null, LinkRole.Transmitter, CentralBodiesFacet.GetFromContext().Earth, minimumValue, maximumValue)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="AzimuthAngleRateConstraint"/> class for a given set of minimum and maximum bounds
        ///   and with a particular constrained link.
        /// </summary>
        /// <param name="constrainedLink">Sets the <see cref="ConstrainedLink"/>.</param>
        /// <param name="constrainedLinkEnd">Sets a value indicating whether the start or end of the link is constrained.</param>
        /// <param name="minimumValue">Sets the <see cref="MinimumValue" />.</param>
        /// <param name="maximumValue">Sets the <see cref="MaximumValue" />.</param>
        public AzimuthAngleRateConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, double minimumValue, double maximumValue)
            : this(constrainedLink, constrainedLinkEnd, CentralBodiesFacet.GetFromContext().Earth, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Every public constructor funnels into this one. The bounds are nullable so that a bound
        /// left out keeps the default the base class gives it, rather than being overwritten.
        /// </summary>
        private AzimuthAngleRateConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, CentralBody centralBody,
                                           double? minimumValue, double? maximumValue)
        {
            // Places this constraint among the others in the analysis's evaluation sequence.
            // Changing the number changes when it is checked relative to other constraints.
            EvaluationOrder = 22;
            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = constrainedLinkEnd;
            m_centralBody = centralBody;
            // Only bounds actually supplied are assigned. Setting MinimumValue or MaximumValue
            // here may also enable that bound in the base class.
            if (minimumValue != null)
            {
                MinimumValue = minimumValue.Value;
            }
            if (maximumValue != null)
            {
                MaximumValue = maximumValue.Value;
            }
        }

        #endregion

        #region Constructors - Copy Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AzimuthAngleRateConstraint"/> class
        ///   as a clone of an existing instance.
        /// </summary>
        /// <param name="existingInstance">An existing instance of the class from which to clone state.</param>
        /// <param name="context">The context in which the clone operation is being performed.</param>
        /// <exception cref="ArgumentNullException">existingInstance is a null  reference.</exception>
        protected AzimuthAngleRateConstraint(AzimuthAngleRateConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // UpdateReference makes the clone point at the copy of the body and link when the same
            // context has already copied them. The link end is an enum, so it is copied by value.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        #endregion

        #region Methods

        #region ICloneable Members

        /// <summary>
        ///   Creates a cloned copy of this object.
        /// </summary>
        /// <param name="context">The context in which the clone operation is being performed.</param>
        /// <returns>A cloned copy of this object.</returns>
        public override object Clone(CopyContext context)
        {
            return new AzimuthAngleRateConstraint(this, context);
        }

        #endregion

        #region DefinitionalObject Overrides

        /// <summary>
        ///   Calculates the dependencies of an object derived from MinMaximumAccessConstraint.
        /// </summary>
        /// <remarks>
        ///   This method should enumerate each definitional object used to define this object.
        ///   Methods such as <see cref="DependencyEnumerator.EnumerateAnyObject(object)" />,
        ///   <see cref="DependencyEnumerator.EnumerateWeak(IDefinitionalObject)" /> and
        ///   <see cref="DependencyEnumerator.Enumerate(object[])" /> can be used.
        /// </remarks>
        /// <param name="enumerator">The enumerator being used to enumerate the dependencies.</param>
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            // The link is typed only as IServiceProvider and may not be a definitional object, so
            // it goes through EnumerateAnyObject rather than Enumerate.
            enumerator.EnumerateAnyObject(m_constrainedLink);

            enumerator.Enumerate(m_centralBody);
        }

        /// <summary>
        ///   Computes the current definition hash code for an object derived from MinMaximumAccessConstraint.
        /// </summary>
        /// <returns>The newly computed definition hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // The seed keeps this type's hashes apart from other constraints'. The combined fields
            // must stay the same set that CheckForSameDefinition compares, or equal definitions
            // could hash differently.
            return HashCode.Combine(-1797162397, DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                m_constrainedLinkEnd.GetHashCode(), DefinitionalObject.GetDefinitionHashCode(m_centralBody));
        }

        #endregion

        /// <summary>
        ///   Builds an evaluator that calculates the azimuth-angle-rate constraint function.
        /// </summary>
        /// <param name="builder">
        ///   The constraint query builder.  This object is used to report constraint definitions back to the caller.
        /// </param>
        /// <param name="group">The evaluator group to use when creating new evaluators.</param>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            // The central body is checked before the displacement is built, because
            // CreateEvaluator later asks it for the azimuth evaluator.
            if (m_centralBody == null)
            {
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);
            }

            if (ConstrainedLink == null)
            {
                throw new PropertyInvalidException("ConstrainedLink", PropertyInvalidException.PropertyCannotBeNull);
            }

            // The displacement depends on ConstrainedLink and ConstrainedLinkEnd, so it has to
            // come after the null checks above.
            var vectorDisplacement = AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(this);

            // An inverted range is rejected only when both bounds are enabled; a single bound has
            // nothing to be compared against.
            if (IsMaximumEnabled && IsMinimumEnabled && MaximumValue < MinimumValue)
            {
                throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);
            }

            // Each enabled bound registers its own constraint function, told apart by the isMin
            // flag. If neither bound is enabled, nothing is added and the constraint has no
            // effect.
            if (IsMinimumEnabled)
            {
                // The group is given the factory method and its arguments rather than a finished
                // evaluator, so it controls how the evaluator is created.
                var evaluator = group.CreateEvaluator(CreateEvaluator, true, vectorDisplacement);

                builder.AddConstraintFunction(evaluator);
            }

            if (IsMaximumEnabled)
            {
                var evaluator = group.CreateEvaluator(CreateEvaluator, false, vectorDisplacement);

                builder.AddConstraintFunction(evaluator);
            }
        }

        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMin, VectorDisplacement displacementVector)
        {
            // The azimuth is measured in the central body's frame along the link displacement. Its
            // time derivative is what the evaluator compares against the bounds.
            var azimuthElevationEvaluator = CentralBody.GetAzimuthElevationRangeEvaluator(displacementVector, group);

            return new Evaluator(group, this, isMin, azimuthElevationEvaluator);
        }

        /// <summary>
        ///   Checks whether this instance has the same definition as the "other" instance.
        /// </summary>
        /// <param name="other">The object to compare against.</param>
        /// <returns>Whether this instance has the same definition as the "other" instance.</returns>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            var constraint = other as AzimuthAngleRateConstraint;
            // Compares the same three fields that the definition hash code combines.
            return constraint != null && AreSameDefinition(m_centralBody, constraint.m_centralBody) &&
                   AreSameDefinition(m_constrainedLink, constraint.m_constrainedLink) &&
                   m_constrainedLinkEnd == constraint.m_constrainedLinkEnd;
        }

        #endregion

        #region Evaluator Class

        /// <summary>
        /// Evaluates one bound of the azimuth rate. Which bound it is comes from the isMinimum flag
        /// passed to the base class.
        /// </summary>
        private sealed class Evaluator : MinimumMaximumAccessConstraint.MinMaxThresholdEvaluator
        {
            #region Private Fields

            private MotionEvaluator<AzimuthElevationRange> m_evaluator;
            private Evaluator<JulianDate> m_sampling;
            #endregion

            #region Public Properties

            /// <summary>
            /// Gets whether or not this evaluator is time varying.
            /// </summary>
            public override bool IsTimeVarying
            {
                get
                {
                    // Time varying if either the motion evaluator or the optional sampling
                    // evaluator varies with time.
                    return m_evaluator.IsTimeVarying || (m_sampling != null && m_sampling.IsTimeVarying);
                }
            }

            /// <summary>
            /// Gets whether or not this evaluator is thread safe.
            /// </summary>
            public override bool IsThreadSafe
            {
                get
                {
                    // A missing sampling evaluator does not make this evaluator unsafe; only the
                    // ones actually held are checked.
                    return m_evaluator.IsThreadSafe && (m_sampling == null || m_sampling.IsThreadSafe);
                }
            }

            #endregion

            #region Constructor

            public Evaluator(EvaluatorGroup group, AzimuthAngleRateConstraint constraint, bool isMinimum, MotionEvaluator<AzimuthElevationRange> motionEval)
                : base(constraint, isMinimum)
            {
                m_evaluator = motionEval;

                // The sampling evaluator exists only when function sampling suggestions are used.
                // Otherwise it stays null, and every member that touches it checks for null first.
                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                {
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(constraint,
                                                                                                 AccessConstraintSampling.
                                                                                                     StandardMaximumMotionPerSample,
                                                                                                 group);
                }
            }

            #endregion

            #region Copy constructor
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The fields are copied first, then remapped through the context, so that shared
                // evaluators are not duplicated.
                m_evaluator = existingInstance.m_evaluator;
                m_sampling = existingInstance.m_sampling;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            ///   Requests this object to clean up any references to evaluators it contains to ensure it references the newest evaluators.
            /// </summary>
            /// <param name="context">The context read for copying. This maintains a relationship of those objects which have already been copied.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                m_sampling = context.UpdateReference(m_sampling);
            }
            #endregion

            #region Methods

            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                // The order argument is ignored. Order 1 is requested because the azimuth rate is
                // the first derivative of azimuth (radians per second). Only the constraint value
                // itself is returned, with no derivatives.
                return new Motion<double>(new[] { GetConstraintValueFromFunctionValue(m_evaluator.Evaluate(x, 1).FirstDerivative.Azimuth) });
            }

            public override double Evaluate(JulianDate x)
            {
                return GetConstraintValueFromFunctionValue(m_evaluator.Evaluate(x, 1).FirstDerivative.Azimuth);
            }

            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                // If there is no sampling evaluator, or it is not available at x, returning x
                // itself means no step is suggested.
                if (m_sampling != null && m_sampling.IsAvailable(x))
                {
                    return m_sampling.Evaluate(x);
                }

                return x;
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Availability comes from the azimuth motion alone; the sampling evaluator does
                // not narrow it.
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }

            #endregion

            #region ICloneable Implementation
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }
            #endregion

            #region IDisposable Implementation
            // Protected implementation of Dispose pattern.
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The motion evaluator is always present, so it is disposed without a null
                    // check; the sampling evaluator may be null.
                    m_evaluator.Dispose();

                    if (m_sampling != null)
                    {
                        m_sampling.Dispose();
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}
