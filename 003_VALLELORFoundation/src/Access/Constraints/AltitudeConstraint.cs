using System;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using PropertyInvalidException = VALLELOR.Foundation.PropertyInvalidException;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    ///   An access constraint based on the altitude of the constrained object above the surface of a central body, measured 
    ///   along a normal from the surface of the central body.
    /// </summary>
    public class AltitudeConstraint : MinimumMaximumAccessConstraint, ISingleObjectConstraint
    {
        /// <summary>
        /// Declared but never read in the code shown here; the definition hash below mixes in its
        /// own seed constant instead.
        /// </summary>
        private const int TypeHashCode = 914548565;

        /// <summary>
        /// Can be null through the public setter; BuildQueryEvaluator rejects a null value with
        /// PropertyInvalidException, not at assignment time.
        /// </summary>
        private CentralBody m_centralBody;
        /// <summary>
        /// Must provide ILocationPointService when evaluators are built, or BuildQueryEvaluator
        /// throws ServiceNotAvailableException.
        /// </summary>
        private IServiceProvider m_constrainedObject;

        #region Public properties

        /// <summary>
        ///   Gets or sets the central body to use in the computation of the constrained object's altitude.
        /// </summary>
        /// <exception cref="PropertyInvalidException">
        ///   set - CentralBody is frozen.
        /// </exception>
        /// <inheritdoc />
        public CentralBody CentralBody
        {
            get { return m_centralBody; }

            set
            {
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        /// <summary>
        ///   Gets or sets the object whose altitude is subject to this constraint.
        /// </summary>
        /// <inheritdoc />
        public IServiceProvider ConstrainedObject
        {
            get { return m_constrainedObject; }

            set
            {
                ThrowIfFrozen();
                m_constrainedObject = value;
            }
        }

        #endregion

        #region Constructors
        
        /// <summary>
        ///   Constructs a new instance.
        /// </summary>
        public AltitudeConstraint()
            : this(null, CentralBodiesFacet.GetFromContext().Earth, null, null)
        {
        }

        /// <summary>
        ///   Constructs a constraint with the specified central body and maximum threshold value.
        /// </summary>
        /// <param name="centralBody">
        ///   The central body at which the constrained object's altitude is measured.
        /// </param>
        /// <param name="maximumValue">
        ///   The maximum altitude above the central body at which the object can "see" the target.
        /// </param>
        public AltitudeConstraint(CentralBody centralBody, double maximumValue)
            : this(null, centralBody, null, maximumValue)
        {
        }

        /// <summary>
        ///   Constructs a constraint with the specified constrained object, central body, and maximum threshold value.
        /// </summary>
        /// <param name="constrainedObject">
        ///   The object which is constrained by this constraint.
        /// </param>
        /// <param name="centralBody">
        ///   The central body at which the constrained object's altitude is measured.
        /// </param>
        /// <param name="maximumValue">
        ///   The maximum altitude above the central body at which the object can "see" the target.
        /// </param>
        public AltitudeConstraint(IServiceProvider constrainedObject, CentralBody centralBody, double maximumValue)
            : this(constrainedObject, centralBody, null, maximumValue)
        {
        }

        /// <summary>
        ///   Constructs an AltitudeConstraint with no minimum and the specified maximum value.
        /// </summary>
        /// <param name="maximumValue">The maximum altitude above the <see cref="VALLELOR.Foundation.Celestial.Earth"/> central body at which the object can "see" the target.</param>
        public AltitudeConstraint(double maximumValue)
            : this(null, CentralBodiesFacet.GetFromContext().Earth, null, maximumValue)
        {
        }

        /// <summary>
        ///   Constructs an AltitudeConstraint with no minimum and the specified maximum value.
        /// </summary>
        /// <param name="constrainedObject">The object being constrained.</param>
        /// <param name="maximumValue">The maximum altitude above the <see cref="VALLELOR.Foundation.Celestial.Earth"/> central body at which the object can "see" the target.</param>
        public AltitudeConstraint(IServiceProvider constrainedObject, double maximumValue)
            : this(constrainedObject, CentralBodiesFacet.GetFromContext().Earth, null, maximumValue)
        {
        }

        /// <summary>
        ///   Constructs a constraint with the specified central body, minimum threshold value and maximum threshold value.
        /// </summary>
        /// <param name="centralBody">
        ///   The central body at which the constrained object's altitude is measured.
        /// </param>
        /// <param name="minimumValue">
        ///   The minimum altitude above the central body at which the object can "see" the target.
        /// </param>
        /// <param name="maximumValue">
        ///   The maximum altitude above the central body at which the object can "see" the target.
        /// </param>
        public AltitudeConstraint(CentralBody centralBody, double minimumValue, double maximumValue)
            : this(null, centralBody, minimumValue, maximumValue)
        {
        }

        /// <summary>
        ///   Constructs a constraint with the specified constrained object, central body, minimum threshold value and maximum threshold value.
        /// </summary>
        /// <param name="constrainedObject">
        ///   The object which is constrained by this constraint.
        /// </param>
        /// <param name="centralBody">
        ///   The central body at which the constrained object's altitude is measured.
        /// </param>
        /// <param name="minimumValue">
        ///   The minimum altitude above the central body at which the object can "see" the target.
        /// </param>
        /// <param name="maximumValue">
        ///   The maximum altitude above the central body at which the object can "see" the target.
        /// </param>
        public AltitudeConstraint(IServiceProvider constrainedObject, CentralBody centralBody, double minimumValue, double maximumValue)
            : this(constrainedObject, centralBody, (double?)minimumValue, maximumValue)
        {
        }

        /// <summary>
        ///   Constructs an AltitudeConstraint with the specified minimum and maximum values.
        /// </summary>
        /// <param name="minimumValue">The minimum altitude above the <see cref="VALLELOR.Foundation.Celestial.Earth"/> central body at which the object can "see" the target.</param>
        /// <param name="maximumValue">The maximum altitude above the <see cref="VALLELOR.Foundation.Celestial.Earth"/> central body at which the object can "see" the target.</param>
        /// <remarks>
        ///   By default, the <see cref="VALLELOR.Foundation.Celestial.CentralBodiesFacet.Earth"/> central body will be used for the
        ///   constraint computation. Use an alternate constructor to set the central body for the constraint computation.
        /// </remarks>
        public AltitudeConstraint(double minimumValue, double maximumValue)
            : this(null, CentralBodiesFacet.GetFromContext().Earth, minimumValue, maximumValue)
        {
        }

        /// <summary>
        ///   Constructs an AltitudeConstraint with the specified minimum and maximum values.
        /// </summary>
        /// <param name="constrainedObject">The object being constrained.</param>
        /// <param name="minimumValue">The minimum altitude above the <see cref="VALLELOR.Foundation.Celestial.Earth"/> central body at which the object can "see" the target.</param>
        /// <param name="maximumValue">The maximum altitude above the <see cref="VALLELOR.Foundation.Celestial.Earth"/> central body at which the object can "see" the target.</param>
        /// <remarks>
        ///   By default, the <see cref="VALLELOR.Foundation.Celestial.CentralBodiesFacet.Earth"/> central body will be used for the
        ///   constraint computation. Use an alternate constructor to set the central body for the constraint computation.
        /// </remarks>
        public AltitudeConstraint(IServiceProvider constrainedObject, double minimumValue, double maximumValue)
            : this(constrainedObject, CentralBodiesFacet.GetFromContext().Earth, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// All public constructors funnel here; a null bound leaves the base class's minimum or
        /// maximum untouched, so only bounds passed as values get set.
        /// </summary>
        private AltitudeConstraint(IServiceProvider constrainedObject, CentralBody centralBody, double? minimumValue, double? maximumValue)
        {
            // Fixes this constraint's position among constraints; altitude runs at 18, before the
            // angle-out-of-plane constraint at 20.
            EvaluationOrder = 18;

            m_constrainedObject = constrainedObject;
            m_centralBody = centralBody;

            // Setting MinimumValue or MaximumValue goes through the base property setters, so any
            // enabling or checks they perform apply here too.
            if (minimumValue.HasValue)
                MinimumValue = minimumValue.Value;
            if (maximumValue.HasValue)
                MaximumValue = maximumValue.Value;
        }

        #endregion

        #region Baseline requirements

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance from which to initialize a new instance that is a copy of it; or null to leave the instance uninitialized (this is a prototype).</param>
        /// <param name="context">The <see cref="CopyContext"/> to use.</param>
        protected AltitudeConstraint(AltitudeConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The central body and constrained object are remapped through the copy context, so a
            // deep copy points at copied objects rather than the originals.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_constrainedObject = context.UpdateReference(existingInstance.m_constrainedObject);
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new AltitudeConstraint(this, context);
        }

        #endregion

        #region Derived class implementation - Minimum Maximum access constraint

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_centralBody);
            enumerator.EnumerateAnyObject(m_constrainedObject);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // The seed keeps this hash apart from other derived types that hash the same two
            // references.
            return HashCode.Combine(
                1547401828,
                DefinitionalObject.GetDefinitionHashCode(m_centralBody),
                DefinitionalObject.GetDefinitionHashCode(m_constrainedObject));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            // A constraint of another derived type never matches, even if it wraps the same
            // central body.
            var otherAltitudeConstraint = other as AltitudeConstraint;
            return otherAltitudeConstraint != null &&
                DefinitionalObject.AreSameDefinition(m_centralBody, otherAltitudeConstraint.m_centralBody) &&
                DefinitionalObject.AreSameDefinition(m_constrainedObject, otherAltitudeConstraint.m_constrainedObject);
        }

        #endregion

        /// <inheritdoc />
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (builder == null)
                throw new ArgumentNullException("builder");

            // Checked before the location lookup, so a missing central body is reported ahead of a
            // missing service.
            if (CentralBody == null)
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);

            // ConstrainedObject is not null-checked here; a null value fails on this call before
            // any evaluator is built.
            var locationService = ConstrainedObject.GetService(typeof(ILocationPointService)) as ILocationPointService;
            if (locationService == null)
                throw new ServiceNotAvailableException(typeof(ILocationPointService), ConstrainedObject);

            Point thisPoint = locationService.LocationPoint;

            // The order check runs only when both bounds are enabled; a lone bound may take any
            // value.
            if (IsMaximumEnabled && IsMinimumEnabled &&
                MaximumValue < MinimumValue)
            {
                throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);
            }

            // For optimization reasons create a min and max constraint so the evaluator does not have to compute the min/max every time it is evaluated
            // because it is done here.
            if (IsMinimumEnabled)
            {
                // One evaluator per enabled bound; with neither enabled, the builder receives no
                // function and altitude does not restrict access.
                var constraintEvaluator = group.CreateEvaluator(CreateEvaluator, true, thisPoint);
                builder.AddConstraintFunction(constraintEvaluator);
            }
            if (IsMaximumEnabled)
            {
                var constraintEvaluator = group.CreateEvaluator(CreateEvaluator, false, thisPoint);
                builder.AddConstraintFunction(constraintEvaluator);
            }
        }

        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMinimum, Point thisPoint)
        {
            // Yields the point's cartographic position on CentralBody; its Height is the altitude
            // measured along the surface normal.
            MotionEvaluator<Cartographic> motionEval = CentralBody.ObserveCartographicPoint(thisPoint, group);

            return new Evaluator(this, isMinimum, motionEval);
        }

        #region Nested type: Evaluator

        /// <summary>
        /// Compares the cartographic height against one threshold; the isMinimum flag passed to the
        /// base chooses which one.
        /// </summary>
        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            private MotionEvaluator<Cartographic> m_evaluator;

            public override bool IsThreadSafe
            {
                get { return m_evaluator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            public Evaluator(AltitudeConstraint constraint, bool isMinimum, MotionEvaluator<Cartographic> motionEval)
                : base(constraint, isMinimum)
            {
                m_evaluator = motionEval;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The shared reference is copied first, then swapped for the context's copy, so
                // cloned evaluators in one group keep sharing inner evaluators.
                m_evaluator = existingInstance.m_evaluator;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                // Only the value is produced, whatever order is requested; derivatives of the
                // altitude are not given.
                double[] value = new[] { Evaluate(x) };
                return new Motion<double>(value);
            }

            public override double Evaluate(JulianDate x)
            {
                Cartographic motion = GetMotion(x).Value;
                return GetConstraintValueFromFunctionValue(motion.Height);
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

            private Motion<Cartographic> GetMotion(JulianDate x)
            {
                // Order 1 is requested, but only the value (order 0) is read by Evaluate.
                return m_evaluator.Evaluate(x, 1);
            }

            protected override void Dispose(bool disposing)
            {
                m_evaluator.Dispose();
            }
        }

        #endregion
    }
}
