using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A definition for an axes whereby +Z is aligned with the nadir (opposite the position), +Y is aligned with the
    /// component of the velocity perpendicular to the position, and +X completes the right-handed system.
    /// </summary>
    public class AxesVehicleVelocityLocalHorizontal : Axes
    {
        /// <summary>
        /// Both fields may be null until set; the evaluator factory throws if either is null when
        /// an evaluator is created.
        /// </summary>
        ReferenceFrame m_frame;
        Point m_point;

        /// <summary>
        /// Gets or sets the reference frame in which to track the Vehicle Velocity Local Horizontal axes.
        /// </summary>
        /// <exception cref="ObjectFrozenException">Thrown when attempting to set a property after this object 
        /// has been frozen.  Once an object is frozen, it may no longer be changed.</exception>
        public ReferenceFrame ReferenceFrame
        {
            get
            {
                return m_frame;
            }
            set
            {
                ThrowIfFrozen();

                m_frame = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Point"/> used to define the Vehicle Velocity Local Horizontal axes.
        /// </summary>
        /// <exception cref="ObjectFrozenException">Thrown when attempting to set a property after this object 
        /// has been frozen.  Once an object is frozen, it may no longer be changed.</exception>
        public Point Point
        {
            get
            {
                return m_point;
            }
            set
            {
                ThrowIfFrozen();

                m_point = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesVehicleVelocityLocalHorizontal"/> class.
        /// </summary>
        public AxesVehicleVelocityLocalHorizontal()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesVehicleVelocityLocalHorizontal"/> class based on a
        /// given reference frame and point.
        /// </summary>
        /// <param name="frame">The reference frame in which the point is observed.</param>
        /// <param name="point">The <see cref="Point"/> used to define the Vehicle Velocity Local Horizontal vectors.</param>
        public AxesVehicleVelocityLocalHorizontal(ReferenceFrame frame, Point point)
        {
            m_frame = frame;
            m_point = point;
        }

        #region Coping

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesVehicleVelocityLocalHorizontal"/> class based
        /// on an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to use when populating members of
        /// a new clone of the instance.</param>
        /// <param name="context">The context to use when updating references and tracking objects already cloned
        /// for this operation.</param>
        /// <remarks>
        /// If a copy constructor on a derived class has other members to populate, it must pass
        /// the <paramref name="existingInstance"/> and <paramref name="context"/> parameters
        /// to a copy constructor of its base class to ensure proper functioning of reference
        /// updates.
        /// </remarks>
        protected AxesVehicleVelocityLocalHorizontal(AxesVehicleVelocityLocalHorizontal existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Frame and point go through the context so a shared clone is reused when one was
            // already made.
            m_frame = context.UpdateReference(existingInstance.m_frame);
            m_point = context.UpdateReference(existingInstance.m_point);
        }

        /// <summary>
        /// Clones the instance.
        /// </summary>
        /// <param name="context">Context for resolving references of objects are cloning.</param>
        /// <returns>A new object that a deep clone of all the instance's data.</returns>
        /// <exception cref="AggregateException">Aggregate exception is thrown if any exception is encountered
        /// when updating object references through injected delegates.</exception>
        public override object Clone(CopyContext context)
        {
            return new AxesVehicleVelocityLocalHorizontal(this, context);
        }

        #region Equality and Hash Code

        /// <summary>
        /// Enumerates all definitional dependencies of this axes instance to the provided enumerator.
        /// </summary>
        /// <param name="enumerator">The enumerator that dependencies will be provided to.</param>
        /// <remarks>
        /// This method must enumerate only definitionally significant dependencies of objects derived
        /// from <see cref="Axes"/>.
        /// </remarks>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_frame);
            enumerator.Enumerate(m_point);
        }

        /// <summary>
        /// Computes the hash code based upon the current definition of the object.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The seed separates this axes type's hash from other axes built on the same frame and
            // point.
            return HashCode.Combine(-968792374,
                DefinitionalObject.GetDefinitionHashCode(m_frame),
                DefinitionalObject.GetDefinitionHashCode(m_point));
        }

        /// <summary>
        /// Determines whether this instance of the the object has the same definition as the provided
        /// instance of the object.
        /// </summary>
        /// <param name="other">The other instance to compare to this one.</param>
        /// <returns><see langword="true"/> if <paramref name="other"/> describes the same object;
        /// otherwise, <see langword="false"/>.</returns>
        protected override bool CheckForSameDefinition(Axes other)
        {
            AxesVehicleVelocityLocalHorizontal typedOther = other as AxesVehicleVelocityLocalHorizontal;

            return typedOther != null &&
                   DefinitionalObject.AreSameDefinition(m_frame, typedOther.m_frame) &&
                   DefinitionalObject.AreSameDefinition(m_point, typedOther.m_point);
        }

        #endregion

        #endregion

        #region Evaluators

        /// <summary>
        /// Gets the evaluator used to evaluate the instance.
        /// </summary>
        /// <param name="group">The evaluator group to contribute the evaluator to.</param>
        /// <returns>An <see cref="AxesEvaluator"/> that can be used to evaluate the instance.</returns>
        /// <remarks>
        /// The caller is responsible for <see cref="IDisposable.Dispose">disposing</see> of the
        /// evaluator when it is no longer needed.
        /// </remarks>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            // The group may hand back an existing evaluator for an equal definition instead of
            // calling CreateEvaluator.
            return group.CreateEvaluator<AxesEvaluator>(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Checked at evaluator creation rather than on set, so the properties may be filled in
            // any order before use.
            if (m_point == null)
                throw new PropertyInvalidException("Point", PropertyInvalidException.PropertyCannotBeNull);

            if (m_frame == null)
                throw new PropertyInvalidException("ReferenceFrame", PropertyInvalidException.PropertyCannotBeNull);

            // Create an evaluator for the frame's point.
            PointEvaluator pointEvaluator = GeometryTransformer.ObservePoint(m_point, m_frame, group);

            return new Evaluator(pointEvaluator);
        }

        private sealed class Evaluator : AxesEvaluator
        {
            PointEvaluator m_pointEvaluator;

            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get
                {
                    TimeIntervalCollection<Axes> intervals = new TimeIntervalCollection<Axes>();

                    // Each interval of the point's defining frame is re-expressed as that frame's
                    // axes, keeping the intervals unchanged.
                    foreach (TimeInterval<ReferenceFrame> interval in m_pointEvaluator.DefinedInIntervals)
                    {
                        ReferenceFrame frame = interval.Data;
                        intervals.Add(interval.ChangeData(frame.Axes));
                    }

                    return intervals;
                }
            }

            public override bool IsThreadSafe
            {
                get
                {
                    return m_pointEvaluator.IsThreadSafe;
                }
            }

            public override bool IsTimeVarying
            {
                get
                {
                    return m_pointEvaluator.IsTimeVarying;
                }
            }

            public Evaluator(PointEvaluator pointEvaluator)
            {
                m_pointEvaluator = pointEvaluator;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context) :
                    base(existingInstance, context)
            {
                m_pointEvaluator = existingInstance.m_pointEvaluator;

                // Rebinds the point evaluator to its clone within the same copy context.
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_pointEvaluator = context.UpdateReference(m_pointEvaluator);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            public override UnitQuaternion Evaluate(JulianDate date)
            {
                // Order 1 is requested because velocity is needed to fix the Y direction.
                Motion<Cartesian> motion = m_pointEvaluator.Evaluate(date, 1);

                // Fails when the point yields only position, since the axes cannot be built
                // without velocity.
                if (motion.Order < 1)
                {
                    throw new InvalidOperationException(ModelsLocalization.AxesVvlhRequiresPointWithVelocity);
                }

                Cartesian r = motion.Value;
                Cartesian v = motion[1];

                // A zero velocity leaves Y undefined, so it is rejected before normalizing.
                if (v.MagnitudeSquared == 0)
                {
                    throw new InvalidOperationException(ModelsLocalization.AxesVvlhRequiresPointWithVelocity);
                }

                UnitCartesian position = new UnitCartesian(r);
                UnitCartesian velocity = new UnitCartesian(v);

                // Aligns a principal axis with the position and constrains a second with the
                // velocity; the Y rotation below maps this onto +Z nadir and +Y along velocity.
                UnitQuaternion rotation = AlignedConstrained.GetMotion(position, velocity);
                // A rotation of minus a quarter turn about Y relabels the aligned axes into the
                // documented layout.
                ElementaryRotation fix = new ElementaryRotation(AxisIndicator.Y, -Constants.HalfPi);
                return fix.Multiply(rotation);
            }

            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate date, int order)
            {
                // One order more than requested is needed, since the rotation's nth derivative
                // uses position derivatives up to n+1.
                Motion<Cartesian> pointMotion = m_pointEvaluator.Evaluate(date, order + 1);

                if (pointMotion.Order < 1)
                {
                    throw new InvalidOperationException(ModelsLocalization.AxesVvlhRequiresPointWithVelocity);
                }

                Cartesian r = pointMotion.Value; // position
                Cartesian v = pointMotion[1]; // velocity

                if (v.MagnitudeSquared == 0)
                {
                    throw new InvalidOperationException(ModelsLocalization.AxesVvlhRequiresPointWithVelocity);
                }

                // The branch taken is the lowest of the requested order and what the point
                // supplied, so the result may hold fewer derivatives than asked for.
                if (order >= 2 && pointMotion.Order >= 3)
                {
                    Cartesian a = pointMotion[2]; // acceleration (and second derivative of the position)
                    Cartesian j = pointMotion[3]; // jerk (and third derivative of the position)

                    Motion<Cartesian> vectors1 = new Motion<Cartesian>(r, v, a);

                    Motion<Cartesian> vectors2 = new Motion<Cartesian>(v, a, j);

                    Motion<UnitQuaternion, Cartesian> rotation = AlignedConstrained.GetMotion(vectors1, vectors2, 2);
                    ElementaryRotation fix = new ElementaryRotation(AxisIndicator.Y, -Constants.HalfPi);
                    // Only the value gets the fixed rotation; the derivatives are passed through
                    // unchanged as the aligned rotation gave them.
                    return new Motion<UnitQuaternion, Cartesian>(fix.Multiply(rotation.Value), rotation.FirstDerivative, rotation.SecondDerivative);
                }
                else if (order >= 1 && pointMotion.Order >= 2)
                {
                    Cartesian a = pointMotion[2]; // acceleration (and second derivative of the position)

                    Motion<Cartesian> vectors1 = new Motion<Cartesian>(r, v);

                    Motion<Cartesian> vectors2 = new Motion<Cartesian>(v, a);

                    Motion<UnitQuaternion, Cartesian> rotation = AlignedConstrained.GetMotion(vectors1, vectors2, 1);
                    ElementaryRotation fix = new ElementaryRotation(AxisIndicator.Y, -Constants.HalfPi);
                    return new Motion<UnitQuaternion, Cartesian>(fix.Multiply(rotation.Value), rotation.FirstDerivative);
                }
                else
                {
                    Motion<Cartesian> vectors1 = new Motion<Cartesian>(r);
                    Motion<Cartesian> vectors2 = new Motion<Cartesian>(v);
                    Motion<UnitQuaternion, Cartesian> rotation = AlignedConstrained.GetMotion(vectors1, vectors2, 0);
                    ElementaryRotation fix = new ElementaryRotation(AxisIndicator.Y, -Constants.HalfPi);
                    return new Motion<UnitQuaternion, Cartesian>(fix.Multiply(rotation.Value));
                }
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_pointEvaluator.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_pointEvaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Releases unmanaged- and, optionally, managed resources.
            /// </summary>
            /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; 
            /// <see langword="false"/> to release only unmanaged resources.</param>
            protected override void Dispose(bool disposing)
            {
                // The point evaluator is disposed with this evaluator, so it must not be shared
                // with an owner that disposes it too.
                if (disposing)
                {
                    if (m_pointEvaluator != null)
                        m_pointEvaluator.Dispose();
                }
            }
        }

        #endregion
    }
}
