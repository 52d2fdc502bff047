using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Axes defined by three orthogonal vectors, namely Roll, Pitch, and Yaw.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The orientation of the axes vary with respect to the path of the object on which
    /// they are defined, unlike absolutely-fixed (<see cref="FixedAxes" />)
    /// and <see cref="RelativityCorrection">relativistically-fixed</see> axes.
    /// For most applications, these axes are attached to a locally-orbiting object.
    /// Use the <see cref="ReferenceFrame"/> and <see cref="Point"/> to specify
    /// where the axes are attached in the world.
    /// </para>
    /// <para>
    /// Notation:  V is the position of the object (Point) relative to the ReferenceFrame
    /// in the ReferenceFrame's axes, VDot is the first derivative of the position vector,
    /// and VDotDot is the second derivative of the position vector.
    /// </para>
    /// <para>
    /// Roll  - Parallel to V.
    /// </para>
    /// <para>
    /// Pitch - V cross VDot.  By this definition, Pitch is the unit vector in
    /// the direction of the angular momentum.
    /// </para>
    /// <para>
    /// Yaw   - Pitch cross Roll(=V).
    /// </para>
    /// </remarks>
    public class AxesLocalVerticalLocalHorizontal : Axes
    {
        private ReferenceFrame m_frame;
        private Point m_point;

        #region Properties

        /// <summary>
        /// Location where axes are defined.
        /// </summary>
        public ReferenceFrame ReferenceFrame
        {
            get { return m_frame; }
            // Setters throw once the object is frozen, so frame and point can change only before
            // then.
            set { ThrowIfFrozen(); m_frame = value; }
        }

        /// <summary>
        /// Point where axes are defined, relative position vector and velocity
        /// vector are computed with respect to this location.
        /// </summary>
        public Point Point
        {
            get { return m_point; }
            set { ThrowIfFrozen(); m_point = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes default instance.
        /// </summary>
        public AxesLocalVerticalLocalHorizontal()
        {
        }

        /// <summary>
        /// Initializes a new instance with the specified reference frame and point.
        /// </summary>
        /// <param name="frame">Location where axes are defined.</param>
        /// <param name="point">Point where axes are defined, relative position vector and velocity
        /// vector are computed with respect to this location.</param>
        public AxesLocalVerticalLocalHorizontal(ReferenceFrame frame, Point point)
            : this()
        {
            m_frame = frame;
            m_point = point;
        }
        #endregion

        #region ICloneable

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">Context for copying this AxesLocalVerticalLocalHorizontal.</param>
        protected AxesLocalVerticalLocalHorizontal(AxesLocalVerticalLocalHorizontal existingInstance,
            CopyContext context)
            : base(existingInstance, context)
        {
            m_frame = context.UpdateReference(existingInstance.m_frame);
            m_point = context.UpdateReference(existingInstance.m_point);
        }

        /// <summary>
        /// Creates a new object as a copy of the current instance.
        /// </summary>
        /// <param name="context">Context for copying an AxesLocalVerticalLocalHorizontal.</param>
        /// <returns>A new object that is a copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new AxesLocalVerticalLocalHorizontal(this, context);
        }
        #endregion

        #region Definition

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfAxesDerivedObject(
            DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_frame);
            enumerator.Enumerate(m_point);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The constant seed keeps this type's hash apart. Frame and point both contribute,
            // matching the two checks in CheckForSameDefinition.
            return HashCode.Combine(
                654056348,
                GetDefinitionHashCode(m_frame),
                GetDefinitionHashCode(m_point));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(Axes other)
        {
            AxesLocalVerticalLocalHorizontal otherLvlh = other as AxesLocalVerticalLocalHorizontal;
            return (otherLvlh != null && AreSameDefinition(m_frame, otherLvlh.m_frame) && AreSameDefinition(m_point, otherLvlh.m_point));
        }

        #endregion

        #region Evaluation

        /// <summary>
        /// Gets an AxesLocalVerticalLocalHorizontal evaluator that can be used to retrieve the orientation
        /// of this object as it varies over time.
        /// </summary>
        /// <param name="group">Shared set of evaluators that are used to compute intermediate motions.</param>
        /// <returns>An evaluator that can be used to efficiently evaluate this object.</returns>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // A null group throws ArgumentNullException before any property checks.
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator<AxesEvaluator>(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Frame and point are checked when an evaluator is created, not when they are set. A
            // default-constructed instance therefore throws PropertyInvalidException only here.
            if (m_frame == null)
                throw new PropertyInvalidException("ReferenceFrame", PropertyInvalidException.PropertyCannotBeNull);
            if (m_point == null)
                throw new PropertyInvalidException("Point", PropertyInvalidException.PropertyCannotBeNull);

            // The point is observed in the reference frame, so position and velocity are those of
            // the point relative to the frame, in the frame's axes, as the class remarks describe.
            PointEvaluator pointEvaluator = GeometryTransformer.ObservePoint(m_point, m_frame, group);
            return new Evaluator(pointEvaluator);
        }

        private sealed class Evaluator : AxesEvaluator
        {
            private PointEvaluator m_pointEvaluator;

            /// <summary>
            /// Gets the interval collection when this AxesEvaluator is defined.
            /// </summary>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                // The collection is rebuilt on every read, mapping each interval's reference frame
                // to that frame's axes.
                get
                {
                    TimeIntervalCollection<Axes> returnCollection = new TimeIntervalCollection<Axes>();

                    foreach (TimeInterval<ReferenceFrame> interval in m_pointEvaluator.DefinedInIntervals)
                    {
                        ReferenceFrame frame = interval.Data;
                        returnCollection.Add(interval.ChangeData(frame.Axes));
                    }

                    return returnCollection;
                }
            }

            /// <summary>
            /// Gets whether this evaluator is thread safe.
            /// </summary>
            /// <value>If true, this evaluator may be used concurrently by multiple threads;
            /// otherwise, it is not safe and should only be used by a single thread at a time.</value>
            public override bool IsThreadSafe
            {
                // Thread safety and time variation come from the point evaluator, because all
                // evaluation goes through it.
                get { return m_pointEvaluator.IsThreadSafe; }
            }

            /// <summary>
            /// Gets whether this AxesEvaluator is varying with respect to time.
            /// </summary>
            /// <value>If true, the this AxesEvaluator's value depends on the date argument passed to
            /// its Evaluate methods; otherwise, its value is constant for all dates.</value>
            public override bool IsTimeVarying
            {
                get { return m_pointEvaluator.IsTimeVarying; }
            }

            public Evaluator(PointEvaluator pointEvaluator)
            {
                m_pointEvaluator = pointEvaluator;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The point evaluator is assigned first and then exchanged for its copy through
                // the context. This is the same path UpdateEvaluatorReferences takes when
                // references are updated later.
                m_pointEvaluator = existingInstance.m_pointEvaluator;
                UpdateEvaluatorReferences(context);
            }

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_pointEvaluator = context.UpdateReference(m_pointEvaluator);
            }

            /// <summary>
            /// Creates a new object as a copy of the current instance.
            /// </summary>
            /// <param name="context">Context for copying an AxesEvaluator or its related objects.</param>
            /// <returns>A new object that is a copy of this instance.</returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Evaluates this AxesEvaluator at the specified date in this evaluator's IcrfCoordinateSystem.
            /// </summary>
            /// <param name="date">Date to evaluate.</param>
            /// <returns>The value of this AxesEvaluator at the specified date.</returns>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                // Evaluate the motion of the point (with velocity) so that it can be
                // converted to this before computing the axes.
                Motion<Cartesian> posVelMotion = m_pointEvaluator.Evaluate(date, 1);

                // The point evaluator may return fewer derivatives than requested. Without a
                // velocity the axes cannot be built, so that case throws, as does a zero velocity,
                // which gives no direction for the constraint.
                if (posVelMotion.Order < 1)
                {
                    throw new InvalidOperationException(
                        ModelsLocalization.AxesLvlhRequiresPointWithVelocity);
                }

                Cartesian position = posVelMotion.Value;             
                Cartesian velocity = posVelMotion[1];

                if (velocity.MagnitudeSquared == 0)
                {
                    throw new InvalidOperationException(
                        ModelsLocalization.AxesLvlhRequiresPointWithVelocity);
                }

                // The axes are aligned to the position and constrained by the velocity, then
                // turned a quarter turn about Y. The same half-pi rotation about Y appears in
                // every branch of the motion overload.
                UnitCartesian roll = new UnitCartesian(position);
                UnitCartesian yaw = new UnitCartesian(velocity);

                UnitQuaternion rollYawRotation = AlignedConstrained.GetMotion(roll, yaw);

                ElementaryRotation yawPitchRotation = new ElementaryRotation(
                    AxisIndicator.Y, Constants.HalfPi);

                return yawPitchRotation.Multiply(rollYawRotation);
            }

            /// <summary>
            /// Evaluates this AxesEvaluator at the specified data with respect to its motion type.
            /// </summary>
            /// <param name="date">Date to evaluate.</param>
            /// <param name="order">Number of derivatives to compute, e.g., 0 is position level, 1 is velocity level.</param>
            /// <returns>The position-velocity motion at the specified date.</returns>
            /// <exception cref="ArgumentOutOfRangeException"><paramref name="order"/> is less than 0.</exception>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate date, int order)
            {
                // Evaluate the motion of the point (with velocity) so that it can be
                // converted to this before computing the axes.
                Motion<Cartesian> posVelMotion = m_pointEvaluator.Evaluate(date, order + 1);

                if (posVelMotion.Order < 1)
                {
                    throw new InvalidOperationException(
                        ModelsLocalization.AxesLvlhRequiresPointWithVelocity);
                }

                Cartesian position = posVelMotion.Value;
                Cartesian velocity = posVelMotion[1];

                if (velocity.MagnitudeSquared == 0)
                {
                    throw new InvalidOperationException(
                        ModelsLocalization.AxesLvlhRequiresPointWithVelocity);
                }

                // Each branch takes the highest order the point supplied: order 2 needs jerk
                // (point order 3), and order 1 needs acceleration (point order 2). If the point
                // delivers less, a lower-order result is returned. Requests above 2 are capped at
                // 2.
                if (order >= 2 && posVelMotion.Order >= 3)
                {
                    Cartesian acceleration = posVelMotion[2];
                    Cartesian jerk = posVelMotion[3];

                    Motion<Cartesian> roll = new Motion<Cartesian>(position, velocity, acceleration);
                    Motion<Cartesian> yaw = new Motion<Cartesian>(velocity, acceleration, jerk);

                    Motion<UnitQuaternion, Cartesian> rollYawRotation =
                        AlignedConstrained.GetMotion(roll, yaw, 2);

                    ElementaryRotation yawPitchRotation = new ElementaryRotation(
                        AxisIndicator.Y, Constants.HalfPi);

                    return new Motion<UnitQuaternion, Cartesian>(yawPitchRotation.Multiply(rollYawRotation.Value),
                        rollYawRotation.FirstDerivative, rollYawRotation.SecondDerivative);
                }

                if (order >= 1 && posVelMotion.Order >= 2)
                {
                    Cartesian acceleration = posVelMotion[2];

                    Motion<Cartesian> roll = new Motion<Cartesian>(position, velocity);
                    Motion<Cartesian> yaw = new Motion<Cartesian>(velocity, acceleration);

                    Motion<UnitQuaternion, Cartesian> rollYawRotation =
                        AlignedConstrained.GetMotion(roll, yaw, 1);

                    ElementaryRotation yawPitchRotation = new ElementaryRotation(
                        AxisIndicator.Y, Constants.HalfPi);

                    return new Motion<UnitQuaternion, Cartesian>(yawPitchRotation.Multiply(rollYawRotation.Value),
                        rollYawRotation.FirstDerivative);
                }

                // order 0
                Motion<Cartesian> rollPosition = new Motion<Cartesian>(position);
                Motion<Cartesian> rollVelocity = new Motion<Cartesian>(velocity);
                Motion<UnitQuaternion, Cartesian> rollVelocityRotation =
                    AlignedConstrained.GetMotion(rollPosition, rollVelocity, 0);

                ElementaryRotation rollPitchRotation = new ElementaryRotation(
                    AxisIndicator.Y, Constants.HalfPi);

                return new Motion<UnitQuaternion, Cartesian>(
                    rollPitchRotation.Multiply(rollVelocityRotation.Value));
            }
            /// <summary>
            /// Indicates if the specified date is valid given the restrictions
            /// imposed by this evaluator
            /// </summary>
            /// <param name="date">Date to evaluate.</param>
            /// <returns>True if the specified date is valid, false otherwise</returns>
            public override bool IsAvailable(JulianDate date)
            {
                // Availability follows the point evaluator. The only added condition is a nonzero
                // velocity, which is checked at evaluation time.
                return m_pointEvaluator.IsAvailable(date);
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(
                TimeIntervalCollection consideredIntervals)
            {
                return m_pointEvaluator.GetAvailabilityIntervals(consideredIntervals);
            }
            protected override void Dispose(bool disposing)
            {
                // This evaluator disposes the point evaluator it was built with in
                // CreateEvaluator, along with itself.
                if (disposing && m_pointEvaluator != null)
                {
                    m_pointEvaluator.Dispose();
                }
            }
        }
        #endregion
    }
}
