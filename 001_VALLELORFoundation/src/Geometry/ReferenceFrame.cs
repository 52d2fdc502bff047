using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A reference frame is the basis for measurement within the universe.  All measurements must have
    /// an associated reference frame with respect to which the measurement is made.  The frame
    /// has an <see cref="Origin"/> and an orientation as defined by its <see cref="Axes"/>.
    /// </summary>
    public sealed class ReferenceFrame : DefinitionalObject
    {
        private Point m_origin;
        private Axes m_axes;

        /// <summary>
        /// Gets or sets the point in space where this reference frame is located.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Value cannot be set if this instance is <see cref="DefinitionalObject.Freeze()">frozen</see>.
        /// </exception>
        public Point Origin
        {
            get { return m_origin; }
            set
            {
                ThrowIfFrozen();
                m_origin = value;
            }
        }

        /// <summary>
        /// Gets or sets the axes or orientation of this reference frame.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Value cannot be set if this instance is <see cref="DefinitionalObject.Freeze()">frozen</see>.
        /// </exception>
        public Axes Axes
        {
            get { return m_axes; }
            set
            {
                ThrowIfFrozen();
                m_axes = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceFrame"/> class.
        /// </summary>
        public ReferenceFrame()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceFrame"/> class.
        /// </summary>
        /// <param name="origin">
        /// The point where this reference frame is located.  The <see cref="Origin"/>.
        /// </param>
        /// <param name="axes">
        /// The axes (orientation) of the frame.  The <see cref="Axes"/>.
        /// </param>
        public ReferenceFrame(Point origin, Axes axes)
        {
            // Assigned through the properties, so the frozen check applies here as it does to any
            // later change.
            Origin = origin;
            Axes = axes;
        }

        /// <summary>
        /// Copy constructor for this object.
        /// </summary>
        /// <param name="existingInstance">
        /// The existing object that is being copied.
        /// </param>
        /// <param name="context">
        /// Context for the copy.
        /// </param>
        private ReferenceFrame(ReferenceFrame existingInstance, CopyContext context)
            :
            base(existingInstance, context)
        {
            // UpdateReference lets the copy context map origin and axes to the objects it uses for
            // the copy.
            m_origin = context.UpdateReference(existingInstance.m_origin);
            m_axes = context.UpdateReference(existingInstance.m_axes);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="context">
        /// Context for the copy.
        /// </param>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new ReferenceFrame(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies of this object.
        /// </summary>
        ///
        /// <param name="enumerator">
        /// Called back once for each dependency.
        /// </param>
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // Axes are enumerated before origin, the same order used in the hash below.
            enumerator.Enumerate(m_axes);
            enumerator.Enumerate(m_origin);
        }

        /// <summary>
        /// Computes the hash code for definition.
        /// </summary>
        ///
        /// <returns>
        /// A hash code for this instance.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // A type-specific seed is combined with axes and then origin. Swapping the two would
            // change the hash.
            return HashCode.Combine(0x3935a679, GetDefinitionHashCode(m_axes), GetDefinitionHashCode(m_origin));
        }

        /// <summary>
        /// Checks if this definitional instance has the same definition as another.
        /// </summary>
        /// <param name="other">
        /// The other instance of this definitional instance type to check.
        /// </param>
        ///
        /// <returns>
        /// true if both instances are equal; false otherwise.
        /// </returns>
        protected override sealed bool CheckForSameDefinition(DefinitionalObject other)
        {
            ReferenceFrame castedOther = other as ReferenceFrame;

            return
                other != null &&
                AreSameDefinition(m_origin, castedOther.m_origin) &&
                AreSameDefinition(m_axes, castedOther.m_axes);
        }
        
        /// <summary>
        /// Gets an evaluator that is valid for the current state of the <see cref="ReferenceFrame"/>
        /// instance.  The evaluator will be bound to this instance and will remain unchanged even
        /// if this instance changes.  To calculate the value of the reference frame, pass the evaluator
        /// a <see cref="JulianDate"/> instance and use the resulting <see cref="ReferenceFrameValues"/> object.
        /// This overload only allows access to evaluators that have an unlimited lifetime.  For short-lived
        /// evaluators, use the <see cref="GetEvaluator(EvaluatorGroup)"/>.
        /// </summary>
        /// <returns>
        /// An evaluator bound to the current state of this instance.
        /// </returns>
        public ReferenceFrameEvaluator GetEvaluator()
        {
            // The scoped group is disposed on return, so this overload serves only evaluators that
            // may outlive their group, as the summary states.
            using (ScopedEvaluatorGroup scopedEvaluatorGroup = new ScopedEvaluatorGroup())
            {
                return GetEvaluator(scopedEvaluatorGroup);
            }
        }

        /// <summary>
        /// Gets an evaluator that is valid for the current state of the <see cref="ReferenceFrame"/>
        /// instance.  The evaluator will be bound to this instance and will remain unchanged even
        /// if this instance changes.  To calculate the value of the reference frame, pass the evaluator
        /// a <see cref="JulianDate"/> instance and use the resulting <see cref="ReferenceFrameValues"/> object.
        /// The evaluator returned from this method uses shared resources from the <see cref="group"/> and
        /// generally can be more efficient and should be preferred unless the evaluator being created has
        /// a need to exist indefinitely.
        /// </summary>
        /// <param name="group">
        /// The <see cref="EvaluatorGroup"/> that should be used for sharing of evaluators that also include this object
        /// as a dependency.
        /// </param>
        /// <returns>
        /// An evaluator bound to the current state of this instance.
        /// </returns>
        public ReferenceFrameEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator(CreateEvaluator);
        }

        private ReferenceFrameEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Null checks wait until evaluator creation because properties may be set in any order
            // after construction.
            if (m_axes == null)
            {
                throw new PropertyInvalidException("Axes", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (m_origin == null)
            {
                throw new PropertyInvalidException("Origin", PropertyInvalidException.PropertyCannotBeNull);
            }

            // Chains stop at the root frame, on the root point with the root axes. Any other frame
            // on the root point is defined in the root frame, with its origin at zero there at all
            // times.
            Point origin = m_origin is PointRoot && !m_axes.IsSameDefinition(Axes.Root)
                ? new PointFixedOffset(new ReferenceFrame(m_origin, Axes.Root), Cartesian.Zero) : m_origin;

            // The origin evaluator is always built.
            PointEvaluator originEvaluator = origin.GetEvaluator(group);
            
            AxesEvaluator axesEvaluator = null;
            // No axes transformation is built for the root frame, which ends every chain and is
            // never evaluated, and null is passed on in its place.
            if (!(origin is PointRoot))
            {
                axesEvaluator = GeometryTransformer.Advanced.GetTransformationFromPointsAxes(origin, m_axes, group);
            }

            ReferenceFrameEvaluator result = new ReferenceFrameEvaluator(originEvaluator, axesEvaluator);
            return result;
        }
    }
}
