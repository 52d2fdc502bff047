using System;
using VALLELOR.Foundation.Access.Constraints;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// A constraint applied to a scalar value.
    /// </summary>
    public class ScalarConstraint : MinimumMaximumAccessConstraint, ISingleObjectConstraint
    {
        /// <summary>
        /// TypeHashCode is not used here; the definition hash uses a separate literal seed.
        /// </summary>
        private const int TypeHashCode = -1874906686;
        private Scalar m_scalar;
        private IServiceProvider m_constrainedObject;

        /// <summary>
        /// Gets or sets the Scalar object this constraint applies to.
        /// </summary>
        public Scalar Scalar
        {
            get { return m_scalar; }
            set
            {
                ThrowIfFrozen();
                m_scalar = value;
            }
        }

        /// <summary>
        /// Gets or sets the object this constraint is evaluated for.
        /// The constrained object will commonly be a <see cref="Platform"/>, <see cref="IPlatformSensor"/>
        /// or <see cref="VALLELOR.Foundation.Celestial.CelestialBody"/>.
        /// </summary>
        /// <value>The constrained object for which violations are computed.</value>
        public IServiceProvider ConstrainedObject
        {
            get { return m_constrainedObject; }
            set
            {
                ThrowIfFrozen();
                m_constrainedObject = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarConstraint"/> class with
        /// a minimum value of <see cref="double.NegativeInfinity "/> and a maximum value of
        /// <see cref="double.PositiveInfinity "/>.
        /// </summary>
        public ScalarConstraint()
            : this(null, null, default(double?), default(double?))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarConstraint"/> class with
        /// the specified threshold values and a maximum value of <see cref="double.PositiveInfinity "/>.
        /// </summary>
        /// <param name="scalar">The scalar object.</param>
        /// <param name="minimumValue">The minimum constraint value.</param>
        public ScalarConstraint(Scalar scalar, double minimumValue)
            : this(null, scalar, minimumValue, default(double?))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarConstraint"/> class with
        /// the specified threshold values and a maximum value of <see cref="double.PositiveInfinity "/>.
        /// </summary>
        /// <param name="constrainedObject">The object subject to the constraint.</param>
        /// <param name="scalar">The scalar object.</param>
        /// <param name="minimumValue">The minimum constraint value.</param>
        public ScalarConstraint(IServiceProvider constrainedObject, Scalar scalar, double minimumValue)
            : this(constrainedObject, scalar, minimumValue, default(double?))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarConstraint"/> class with
        /// the specified threshold values.
        /// </summary>
        /// <param name="scalar">The scalar object.</param>
        /// <param name="minimumValue">The minimum constraint value.</param>
        /// <param name="maximumValue">The maximum constraint value.</param>
        public ScalarConstraint(Scalar scalar, double minimumValue, double maximumValue)
            : this(null, scalar, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarConstraint"/> class with
        /// the specified threshold values.
        /// </summary>
        /// <param name="constrainedObject">The object subject to the constraint.</param>
        /// <param name="scalar">The scalar object.</param>
        /// <param name="minimumValue">The minimum constraint value.</param>
        /// <param name="maximumValue">The maximum constraint value.</param>
        public ScalarConstraint(IServiceProvider constrainedObject, Scalar scalar, double minimumValue, double maximumValue)
            : this(constrainedObject, scalar, (double?)minimumValue, (double?)maximumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarConstraint"/> class with
        /// the specified threshold values.
        /// </summary>
        private ScalarConstraint(IServiceProvider constrainedObject, Scalar scalar, double? minimumValue, double? maximumValue)
        {
            // Scalar constraints use EvaluationOrder 20, a lower value than the surface distance
            // constraint's 35.
            EvaluationOrder = 20;
            m_constrainedObject = constrainedObject;
            m_scalar = scalar;
            // A bound left null keeps the base default, which the class summary gives as an
            // infinite bound on each side.
            if (minimumValue.HasValue)
                MinimumValue = minimumValue.Value;
            if (maximumValue.HasValue)
                MaximumValue = maximumValue.Value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarConstraint"/> class from an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy data from.</param>
        /// <param name="context">The context of the copy operation.</param>
        protected ScalarConstraint(ScalarConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Both references are remapped through the copy context, so a deep copy points at
            // copied scalar and object instances when they exist.
            m_scalar = context.UpdateReference(existingInstance.m_scalar);
            m_constrainedObject = context.UpdateReference(existingInstance.m_constrainedObject);
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new ScalarConstraint(this, context);
        }

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(m_constrainedObject);
            enumerator.Enumerate(m_scalar);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // The seed literal differs from TypeHashCode; the fields are hashed in the same order
            // they are compared in CheckForSameDefinition.
            return HashCode.Combine(1390566361,
                DefinitionalObject.GetDefinitionHashCode(m_constrainedObject),
                DefinitionalObject.GetDefinitionHashCode(m_scalar));
        }

        /// <inheritdoc />
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (builder == null)
                throw new ArgumentNullException("builder");
            // ConstrainedObject may be null here; only the scalar is required to build an
            // evaluator.
            if (m_scalar == null)
                throw new PropertyInvalidException("Scalar", PropertyInvalidException.PropertyCannotBeNull);
            // Inverted bounds are rejected before any evaluator is added. Negative bounds are
            // allowed, because a scalar may take any real value.
            if (IsMaximumEnabled &&
                IsMinimumEnabled &&
                MaximumValue < MinimumValue)
                throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);

            // Each enabled bound adds its own evaluator; if neither is enabled, nothing is added.
            if (IsMinimumEnabled)
            {
                AccessConstraintEvaluator evaluator = group.CreateEvaluator<AccessConstraintEvaluator, bool>(
                    CreateEvaluator, true);
                builder.AddConstraintFunction(evaluator);
            }

            if (IsMaximumEnabled)
            {
                AccessConstraintEvaluator evaluator = group.CreateEvaluator<AccessConstraintEvaluator, bool>(
                    CreateEvaluator, false);
                builder.AddConstraintFunction(evaluator);
            }
        }

        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMin)
        {
            // A fresh scalar evaluator is taken from the group for each call, so the minimum and
            // maximum evaluators may share it through the group.
            ScalarEvaluator evaluator = m_scalar.GetEvaluator(group);
            return new Evaluator(evaluator, this, isMin);
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            var scalarMotionType = other as ScalarConstraint;
            return scalarMotionType != null &&
                   DefinitionalObject.AreSameDefinition(m_scalar, scalarMotionType.m_scalar) &&
                   DefinitionalObject.AreSameDefinition(m_constrainedObject, scalarMotionType.m_constrainedObject);
        }

        #region Local Evaluator

        /// <summary>
        /// This evaluator passes the scalar's value through the base class sign convention; its
        /// availability and time dependence follow the scalar alone.
        /// </summary>
        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            private MotionEvaluator<double> m_evaluator;

            public override bool IsThreadSafe { get { return m_evaluator.IsThreadSafe; } }

            public override bool IsTimeVarying { get { return m_evaluator.IsTimeVarying; } }

            public Evaluator(ScalarEvaluator evaluator, MinimumMaximumAccessConstraint constraint, bool isMin)
                : base(constraint, isMin)
            {
                m_evaluator = evaluator;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;

                // The scalar evaluator is copied first and then remapped, so a cloned evaluator
                // uses the copied inner evaluator when the context has one.
                UpdateEvaluatorReferences(context);
            }

            /// <inheritdoc/>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            /// <inheritdoc />
            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                // Only the value is returned, whatever order is asked for; no derivatives are
                // passed through.
                return new Motion<double>(new[] { Evaluate(x) });
            }

            /// <inheritdoc />
            public override double Evaluate(JulianDate date)
            {
                var scalar = m_evaluator.Evaluate(date);

                // Return the value or its negative depending on whether or not this is a minimum threshold
                return GetConstraintValueFromFunctionValue(scalar);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                // The inner evaluator is disposed with this one, so this evaluator owns it once
                // constructed.
                if (disposing)
                    m_evaluator.Dispose();
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }
        }

        #endregion
    }
}
