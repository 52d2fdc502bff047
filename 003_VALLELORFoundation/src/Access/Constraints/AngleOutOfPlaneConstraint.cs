using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using PropertyInvalidException = VALLELOR.Foundation.PropertyInvalidException;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// Constrains the minimum and maximum permissible angle between a link and a plane of the axes of one of its ends.
    /// </summary>
    /// <remarks>
    /// The <see cref="ConstrainedLink"/>'s end used for this constraint is specified by the <see cref="ILinkConstraint.ConstrainedLinkEnd"/> property.
    /// These limits are specified using the <see cref="MinimumMaximumAccessConstraint.MinimumValue"/> and <see cref="MinimumMaximumAccessConstraint.MaximumValue"/>
    /// properties. The <see cref="Derivative"/> property selects which derivative of the angle is constrained.
    /// </remarks>
    public class AngleOutOfPlaneConstraint : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        /// <summary>
        /// Defaults to the enum's default member; only XY, XZ and YZ are evaluated, and any other
        /// value throws at evaluation.
        /// </summary>
        private PlaneIndicator m_plane;
        private IServiceProvider m_constrainedLink;
        private LinkRole m_constrainedLinkEnd;
        private bool m_invert;
        /// <summary>
        /// Derivative order of the angle that is constrained; 0 constrains the angle itself.
        /// </summary>
        private int m_derivative;

        #region Public properties
        /// <summary>
        /// Gets or sets a value that specifies the plane out of which the angle is measured.
        /// </summary>
        /// <exception cref="PropertyInvalidException">
        ///   set - Plane is frozen.
        /// </exception>
        public PlaneIndicator Plane
        {
            get { return m_plane; }

            set
            {
                ThrowIfFrozen();
                m_plane = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that specifies if a positive elevation angle should be negated. 
        /// The default behavior is to measure positive elevation angle in the direction from +z towards -z.
        /// </summary>
        /// <exception cref="PropertyInvalidException">
        ///   set - Invert is frozen.
        /// </exception>
        public bool Invert
        {
            get { return m_invert; }

            set
            {
                ThrowIfFrozen();
                m_invert = value;
            }
        }

        /// <summary>
        /// Gets or sets the order of the derivative of the angle that is subject to this constraint.
        /// </summary>
        /// <exception cref="PropertyInvalidException">
        ///   set - Derivative is frozen.
        /// </exception>
        public int Derivative
        {
            get { return m_derivative; }

            set
            {
                ThrowIfFrozen();
                m_derivative = value;
            }
        }
        #endregion

        #region ILinkConstraint implementation

        /// <summary>
        /// Gets or sets the link whose angle out of plane is subject to this constraint.
        /// </summary>
        /// <exception cref="PropertyInvalidException">
        ///   set - ConstrainedLink is frozen.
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

        /// <summary>
        /// Gets or sets to which end of the link <see cref="ConstrainedLink"/> is applied.
        /// </summary>
        public LinkRole ConstrainedLinkEnd
        {
            get { return m_constrainedLinkEnd; }

            set
            {
                ThrowIfFrozen();
                m_constrainedLinkEnd = value;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Constructs an <see cref="AngleOutOfPlaneConstraint"/> specifying no minimum and maximum values.
        /// </summary>
        public AngleOutOfPlaneConstraint()
        {
            // Runs after the altitude constraint (order 18).
            EvaluationOrder = 20;
        }
        #endregion

        #region Baseline requirements

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance from which to initialize a new instance that is a copy of it; or null to leave the instance uninitialized (this is a prototype).</param>
        /// <param name="context">The <see cref="CopyContext"/> to use.</param>
        protected AngleOutOfPlaneConstraint(AngleOutOfPlaneConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_plane = existingInstance.m_plane;
            m_invert = existingInstance.m_invert;
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
            m_derivative = existingInstance.m_derivative;
        }
        #endregion

        #region Derived class implementation - Minimum Maximum access constraint

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            // Equality compares the link by definition and the plain settings by value; threshold
            // values are left to the base class.
            var angle = other as AngleOutOfPlaneConstraint;
            return
                angle != null &&
                DefinitionalObject.AreSameDefinition(m_constrainedLink, angle.m_constrainedLink) &&
                m_constrainedLinkEnd == angle.m_constrainedLinkEnd &&
                m_invert == angle.m_invert && m_plane == angle.m_plane && m_derivative == angle.m_derivative;
        }

        #endregion

        #region MinimumMaximumAccessConstraint implementation and related
        /// <inheritdoc />
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (builder == null)
                throw new ArgumentNullException("builder");

            // Only the link is checked here; a link end lacking IOrientationAxesService fails
            // later, when the evaluator is built.
            if (ConstrainedLink == null)
                throw new PropertyInvalidException(
                    "ConstrainedLink", PropertyInvalidException.PropertyCannotBeNull);

            // For optimization reasons create a min and max constraint so the evaluator does not have to compute the min/max every time it is evaluated
            // because it is done here.
            if (IsMinimumEnabled)
            {
                var constraintEvaluator = group.CreateEvaluator(CreateEvaluator, true);
                builder.AddConstraintFunction(constraintEvaluator);
            }
            if (IsMaximumEnabled)
            {
                var constraintEvaluator = group.CreateEvaluator(CreateEvaluator, false);
                builder.AddConstraintFunction(constraintEvaluator);
            }
        }

        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMinimum)
        {
            return new Evaluator(group, this, isMinimum);
        }
        #endregion

        #region Derived class implementation - Object

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new AngleOutOfPlaneConstraint(this, context);
        }

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(m_constrainedLink);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            return HashCode.Combine(1671089227, DefinitionalObject.GetDefinitionHashCode(m_constrainedLink), m_constrainedLinkEnd.GetHashCode(), m_derivative.GetHashCode(), m_invert.GetHashCode(), m_plane.GetHashCode());
        }
        #endregion

        #region Nested type: Evaluator
        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            private VectorEvaluator m_evaluator;
            private PlaneIndicator m_plane;
            private bool m_invert;
            private int m_derivative;
            private Evaluator<JulianDate> m_sampling;

            public override bool IsThreadSafe
            {
                get { return m_evaluator.IsThreadSafe && m_sampling.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            public Evaluator(EvaluatorGroup group, AngleOutOfPlaneConstraint constraint, bool isMinimum)
                : base(constraint, isMinimum)
            {
                VectorDisplacement vector = AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(constraint);
                IServiceProvider linkEnd = AccessConstraintHelper.GetConstrainedLinkEnd(constraint);
                // The vector is observed in this end's orientation axes, so the plane is a plane
                // of those axes.
                var orientationAxesService = linkEnd.GetService<IOrientationAxesService>();

                m_evaluator = GeometryTransformer.ObserveVector(vector, orientationAxesService.OrientationAxes, group);
                m_plane = constraint.Plane;
                m_invert = constraint.Invert;
                m_derivative = constraint.Derivative;

                // Gives the next suggested time so that relative motion between samples stays
                // below the standard maximum.
                m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(constraint, AccessConstraintSampling.StandardMaximumMotionPerSample, group);
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                m_plane = existingInstance.m_plane;
                m_invert = existingInstance.m_invert;
                m_derivative = existingInstance.m_derivative;
                m_sampling = existingInstance.m_sampling;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                m_sampling = context.UpdateReference(m_sampling);
            }

            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            public override double Evaluate(JulianDate date)
            {
                Motion<Cartesian> vector = m_evaluator.Evaluate(date, m_derivative);

                // The evaluator may return fewer orders than asked for; copying only what exists
                // keeps indexing within the returned motion.
                int derivative = Math.Min(m_derivative, vector.Order);

                switch (m_plane)
                {
                    // XY needs no change: elevation is already measured out of the XY plane.
                    case PlaneIndicator.XY:
                        break;

                    case PlaneIndicator.XZ:
                    {
                        var values = new Cartesian[derivative + 1];
                        for (int i = 0; i <= derivative; i++)
                            values[i] = new Cartesian(vector[i].X, vector[i].Z, vector[i].Y);
                        vector = new Motion<Cartesian>(values);
                        break;
                    }

                    case PlaneIndicator.YZ:
                    {
                        var values = new Cartesian[derivative + 1];
                        for (int i = 0; i <= derivative; i++)
                            values[i] = new Cartesian(vector[i].Y, vector[i].Z, vector[i].X);
                        vector = new Motion<Cartesian>(values);
                        break;
                    }

                    default:
                        throw new UnsupportedCaseException();
                }

                // Indexing at m_derivative, not the clamped value, assumes the converted motion
                // holds that order.
                double angle = AzimuthElevationRange.ConvertMotion(vector, m_derivative)[m_derivative].Elevation;
                // The sign is flipped by default, so the positive angle points from +z toward -z;
                // Invert keeps the raw elevation sign.
                if (!m_invert)
                    angle = -angle;

                return GetConstraintValueFromFunctionValue(angle);
            }

            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // Only the value is returned, whatever order is requested.
                double[] value = new[] { Evaluate(date) };
                return new Motion<double>(value);
            }

            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                // Where sampling is unavailable, returning x itself suggests no step ahead.
                if (m_sampling.IsAvailable(x))
                    return m_sampling.Evaluate(x);

                return x;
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
                    m_evaluator.Dispose();
                    // The sampling evaluator may be null, unlike m_evaluator, so it is checked
                    // before disposal.
                    if (m_sampling != null)
                        m_sampling.Dispose();
                }
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }
        }
        #endregion
    }
}
