using System;
using System.Linq;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// An <see cref="MinimumMaximumAccessConstraint"/> applied to the linear range between a constraint subject
    /// and another connected object.
    /// </summary>
    public class RangeConstraint : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        #region Range Constraint Definition

        /// <summary>
        /// May be null, as the parameterless and minimum-only constructors leave it; in that case
        /// the link to measure is left to AccessConstraintHelper.
        /// </summary>
        private IServiceProvider m_constrainedLink;
        /// <summary>
        /// Defaults to LinkRole.Transmitter in every public constructor; only a property assignment
        /// selects the receiver end.
        /// </summary>
        private LinkRole m_constrainedLinkEnd;

        /// <summary>
        /// Gets or sets the instance responsible for providing the <see cref="ILinkService"/> for the constraint.
        /// This instance must provide <see cref="ILinkService.LinkDegreesOfFreedom"/> with a 
        /// <see cref="LinkDegreesOfFreedom.CanProvideLines"/> generator in order for the evaluator to return valid
        /// motion.
        /// </summary>
        public IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set
            {
                // Freezing blocks changes once the constraint's definition may have been hashed or
                // compared.
                ThrowIfFrozen();
                m_constrainedLink = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to measure the range to the transmitter (<see cref="LinkRole.Transmitter"/>) or
        /// receiver (<see cref="LinkRole.Receiver"/>) object exposing the <see cref="ILinkService"/> for the constraint.
        /// </summary>
        public LinkRole ConstrainedLinkEnd
        {
            get { return m_constrainedLinkEnd; }
            set
            {
                // The link end is part of the definition hash, so it follows the same frozen rule
                // as the link.
                ThrowIfFrozen();
                m_constrainedLinkEnd = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new <see cref="RangeConstraint"/> instance.
        /// </summary>
        public RangeConstraint()
            : this(null, null, null, LinkRole.Transmitter)
        {
        }
        /// <summary>
        /// Initializes a new <see cref="RangeConstraint"/> instance.
        /// </summary>
        /// <param name="minimumValue">
        /// Specifies the value for the <see cref="MinimumMaximumAccessConstraint.MinimumValue"/> property.
        /// This value will also set the <see cref="MinimumMaximumAccessConstraint.IsMinimumEnabled"/> property to <c>true</c>.
        /// </param>
        public RangeConstraint(double minimumValue)
            : this(null, minimumValue, null, LinkRole.Transmitter)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="RangeConstraint"/> instance.
        /// </summary>
        /// <param name="constrainedLink">
        /// Specifies the value for the <see cref="ConstrainedLink"/> property.
        /// </param>
        /// <param name="minimumValue">
        /// Specifies the value for the <see cref="MinimumMaximumAccessConstraint.MinimumValue"/> property.
        /// This value will also set the <see cref="MinimumMaximumAccessConstraint.IsMinimumEnabled"/> property to <c>true</c>.
        /// </param>
        public RangeConstraint(IServiceProvider constrainedLink, double minimumValue)
            : this(constrainedLink, minimumValue, null, LinkRole.Transmitter)
        {
        }
        /// <summary>
        /// Initializes a new <see cref="RangeConstraint"/> instance.
        /// </summary>
        /// <param name="minimumValue">
        /// Specifies the value for the <see cref="MinimumMaximumAccessConstraint.MinimumValue"/> property.
        /// This value will also set the <see cref="MinimumMaximumAccessConstraint.IsMinimumEnabled"/> property to <c>true</c>.
        /// </param>
        /// <param name="maximumValue">
        /// Specifies the value for the <see cref="MinimumMaximumAccessConstraint.MaximumValue"/> property.
        /// This value will also set the <see cref="MinimumMaximumAccessConstraint.IsMaximumEnabled"/> property to <c>true</c>.
        /// </param>
        public RangeConstraint(double minimumValue, double maximumValue)
            : this(null, minimumValue, maximumValue, LinkRole.Transmitter)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="RangeConstraint"/> instance.
        /// </summary>
        /// <param name="constrainedLink">
        /// Specifies the value for the <see cref="ConstrainedLink"/> property.
        /// </param>
        /// <param name="minimumValue">
        /// Specifies the value for the <see cref="MinimumMaximumAccessConstraint.MinimumValue"/> property.
        /// This value will also set the <see cref="MinimumMaximumAccessConstraint.IsMinimumEnabled"/> property to <c>true</c>.
        /// </param>
        /// <param name="maximumValue">
        /// Specifies the value for the <see cref="MinimumMaximumAccessConstraint.MaximumValue"/> property.
        /// This value will also set the <see cref="MinimumMaximumAccessConstraint.IsMaximumEnabled"/> property to <c>true</c>.
        /// </param>
        public RangeConstraint(IServiceProvider constrainedLink, double minimumValue, double maximumValue)
            : this(constrainedLink, minimumValue, maximumValue, LinkRole.Transmitter)
        {
        }

        /// <summary>
        /// Nullable bounds let each public overload turn on only the limits it was given; a null
        /// bound leaves MinimumValue or MaximumValue, and its enabled flag, at the base default.
        /// </summary>
        private RangeConstraint(IServiceProvider constrainedLink, double? minimumValue, double? maximumValue,
            LinkRole end)
        {
            // Fixes where this constraint runs among others in the query; the meaning of 20 is set
            // by the base class.
            EvaluationOrder = 20;

            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = end;

            // Assigning MinimumValue also enables the minimum, as the constructor docs state, so
            // passing no value keeps the limit off.
            if (minimumValue != null)
                MinimumValue = minimumValue.Value;
            if (maximumValue != null)
                MaximumValue = maximumValue.Value;
        }
        #endregion

        #region Cloning
        /// <summary>
        /// Initializes a new <see cref="RangeConstraint"/> instance that is a deep copy, or clone, of an existing instance.
        /// </summary>
        /// <param name="existingInstance">
        /// The <see cref="RangeConstraint"/> instance to clone.
        /// </param>
        /// <param name="context">
        /// The context for the cloning operation.
        /// </param>
        protected RangeConstraint(RangeConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The link goes through the copy context so a shared link maps to the same clone; the
            // enum end is a value and is copied directly.
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        /// <summary>
        /// Initializes a new <see cref="RangeConstraint"/> instance that is a deep copy, or clone, of this instance.  All
        /// members will be copied recursively.  If member objects themselves are cloneable, they will also be cloned.
        /// If a context is passed in and a particular member will be cloned, the context will be consulted to see 
        /// if the member has already been cloned.  If so, cloning of that member is skipped and a reference to the
        /// already-clone object will be used.  
        /// </summary>
        /// <param name="context">
        /// Stores information about the objects that have been cloned so far.  If <c>null</c> is passed in,
        /// a new <see cref="CopyContext"/> will be created.
        /// </param>
        /// <returns>
        /// Returns a deep copy, or clone, of this object.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new RangeConstraint(this, context);
        }
        #endregion

        #region Dependencies and Cloning
        /// <summary>
        /// Enumerates all of the dependencies of the object passed into this method. The dependencies are enumerated via the
        /// methods on the <see cref="DependencyEnumerator"/> class.
        /// </summary>
        /// <param name="enumerator">
        /// The object enumerator.
        /// </param>
        /// <seealso cref="DependencyCollector"/>
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            // EnumerateAnyObject is used because the link is typed only as IServiceProvider and
            // may be null.
            enumerator.EnumerateAnyObject(m_constrainedLink);
        }

        /// <summary>
        /// Not used by the hash below, which uses its own literal constant.
        /// </summary>
        private const int TypeHashCode = -1623868260;
        /// <summary>
        /// When overridden in a derived class, computes the current definitional hash code for this object.  That is, the hash
        /// code for the current state of this object, not accounting for the possibility for a hash code change in the future due
        /// to a public property change.
        /// </summary>
        /// <remarks>
        /// This method is called only when needed by <see cref="DefinitionalObject.DefinitionHashCode"/>, whose documentation should be
        /// consulted for important details regarding hash codes.  Furthermore, it is recommended that all directly derived 
        /// classes of <see cref="EvaluatorConstraint"/> or <see cref="CompositeEvaluatorConstraint"/> call this method to combine their fields
        /// into a hash code.  Use the utility method <see cref="HashCode.Combine(int,int,int,int,int,int,object,object,object,object,object)" /> 
        /// or <see cref="HashCode.Combine(int,int)" /> to combine together hash codes from the fields that contribute 
        /// to this object's definitional equality.  This method will always be called on an object before 
        /// that object has ever been hashed, but that might occur in a different thread, so <see cref="DefinitionHashCodes.NoDefinitionHashCode"/>
        /// should be avoided where possible.  If it is needed due to no other information being available, 
        /// or any subsequent changes in the object or its dependencies, the same result should be returned.  
        /// The result should also have the same value on every computer, so <see cref="Object.GetHashCode"/> cannot be directly called 
        /// because it may give different results on different computers.
        /// </remarks>
        /// <returns>
        /// The definitional hash code of this object.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // Uses the definition hash of the link rather than its identity, so two links with the
            // same definition give the same code.
            return HashCode.Combine(-1267020036, DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                m_constrainedLinkEnd.GetHashCode());
        }

        #endregion

        #region Constraint Building
        /// <summary>
        /// Builds the evaluator constraints based on the subject object. This method calls <see cref="ConstraintQueryBuilder.AddConstraintFunction"/> on 
        /// the query builders to specify the constraints.
        /// </summary>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            // The group is not null-checked here; a null group fails later at CreateEvaluator.
            if (builder == null)
                throw new ArgumentNullException("builder");

            // The displacement is resolved once and shared by both the minimum and the maximum
            // evaluator.
            VectorDisplacement displacement =
                AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(this);

            // The order check runs only when both limits are on; a single limit may hold any value
            // at this point.
            if ((IsMaximumEnabled && IsMinimumEnabled) && MaximumValue < MinimumValue)
                throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);

            if (IsMinimumEnabled)
            {
                // Negative minimums are rejected because a range magnitude is never below zero;
                // the maximum gets no such check.
                if (MinimumValue < 0)
                    throw new PropertyInvalidException("MinimumValue", PlatformsLocalization.MinimumCannotBeLessThanZero);
                // Each enabled limit adds its own evaluator; true marks the minimum side, and the
                // group may reuse an evaluator made with the same arguments.
                AccessConstraintEvaluator evaluator = group.CreateEvaluator(CreateEvaluator, true, displacement);
                builder.AddConstraintFunction(evaluator);
            }
            if (IsMaximumEnabled)
            {
                AccessConstraintEvaluator evaluator = group.CreateEvaluator(CreateEvaluator, false, displacement);
                builder.AddConstraintFunction(evaluator);
            }
        }

        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMin, 
            VectorDisplacement displacement)
        {
            // The displacement is taken as a plain Vector so its motion can be evaluated; the
            // constraint value is the magnitude of that vector.
            var vectorEval = ((Vector)displacement).GetEvaluator(group);
            Evaluator<JulianDate> timeSampler = null;
            // Time suggestions are built only on request; otherwise timeSampler stays null and the
            // evaluator returns the input time as its suggestion.
            if (Sampling.UseFunctionSamplingSuggestion)
            {
                // Both limits are passed even when one is disabled, so the sampler also steps
                // toward the default value of a limit that is off.
                var timeSampling = new TimeSamplingRange
                                   {
                                       MaximumRange = MaximumValue,
                                       MinimumRange = MinimumValue,
                                       RangeTolerance = Math.Min(MinimumTolerance, MaximumTolerance),
                                       DisplacementVector = displacement
                                   };
                timeSampler = timeSampling.GetEvaluator(group);
            }

            return new Evaluator(group, this, isMin, vectorEval, timeSampler);
        }
        #endregion

        #region ObjectComparison

        /// <summary>
        /// When overridden in a derived class, returns <c>true</c> if this object has the same definition as the given object.
        /// This method is only called after it has been verified that the objects are on the same hash chain by comparing their
        /// <see cref="MinimumMaximumAccessConstraint.DefinitionHashCode"/> and their <see cref="DefinitionalObject.DefinitionInfo"/>.  
        /// </summary>
        /// <param name="other">
        /// The other object to compare for equality.  This parameter will not be null, and will be of the same derived type as this object.
        /// The base method checks this and returns <c>false</c> if it is not true.
        /// </param>
        /// <returns>
        /// True if the objects have the same definition, false if otherwise.
        /// </returns>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            // Relies on the base class ensuring the same derived type; returns false instead of
            // throwing if the cast fails.
            RangeConstraint otherObj = other as RangeConstraint;
            if (otherObj == null)
                return false;

            // Compares the same two fields that are hashed, so equal definitions always share a
            // hash code.
            return DefinitionalObject.AreSameDefinition(m_constrainedLink, otherObj.m_constrainedLink) &&
                m_constrainedLinkEnd == otherObj.m_constrainedLinkEnd;
        }

        #endregion
        #region Evaluator

        /// <summary>
        /// Reports the link range as the constraint function; MinMaxThresholdEvaluator turns it
        /// into a value measured against the minimum or maximum.
        /// </summary>
        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            private VectorEvaluator m_evaluator;
            private Evaluator<JulianDate> m_sampling;
            private double m_rateSign;

            public override bool IsThreadSafe
            {
                // Thread-safe only when the range source and any sampler both are; a null sampler
                // adds no restriction.
                get { return m_evaluator.IsThreadSafe && (m_sampling == null || m_sampling.IsThreadSafe); }
            }

            public override bool IsTimeVarying
            {
                // A sampler that changes with time also makes the whole evaluator time-varying.
                get { return m_evaluator.IsTimeVarying || (m_sampling != null && m_sampling.IsTimeVarying); }
            }

            public Evaluator(EvaluatorGroup group, RangeConstraint constraint, bool isMinimum,
                VectorEvaluator vectorEval, Evaluator<JulianDate> timeSampler)
                : base(constraint, isMinimum)
            {
                m_evaluator = vectorEval;
                m_sampling = timeSampler;
                m_rateSign = isMinimum ? 1.0 : -1.0;
            }

            private Evaluator(Evaluator existingInstance,
                CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                m_sampling = existingInstance.m_sampling;
                m_rateSign = existingInstance.m_rateSign;
                // Clones both child evaluators through the context so a copy never shares
                // evaluators with the original.
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                m_sampling = context.UpdateReference(m_sampling);
            }

            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                Motion<Cartesian> cart = m_evaluator.Evaluate(x, order);
                // The vector source may return fewer derivatives than requested, so the output
                // array is sized to what is actually available, at most the value and its rate.
                order = Math.Min(Math.Min(order, cart.Order), 1);
                double[] constraintValues = new double[order + 1];
                constraintValues[0] = GetConstraintValueFromFunctionValue(cart.Value.Magnitude);
                // The rate of the range is r.v/|r|, with the sign the threshold gives the value.
                if (order == 1)
                    constraintValues[1] = m_rateSign * cart.Value.Dot(cart[1]) / cart.Value.Magnitude;
                return new Motion<double>(constraintValues);
            }

            public override double Evaluate(JulianDate x)
            {
                double value = m_evaluator.Evaluate(x).Magnitude;
                return GetConstraintValueFromFunctionValue(value);
            }

            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                // Returning x itself means no suggestion, both when sampling is off and when the
                // sampler cannot evaluate at x.
                if (m_sampling == null || !m_sampling.IsAvailable(x))
                    return x;

                return m_sampling.Evaluate(x);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Availability follows only the range vector; the sampler's availability is
                // handled separately in GetNextSampleSuggestion.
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

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // m_evaluator is always set by the constructor, so it is disposed without a
                    // null check; the sampler is optional.
                    m_evaluator.Dispose();
                    if (m_sampling != null)
                        m_sampling.Dispose();
                }
            }
        }

        #endregion
    }
}
