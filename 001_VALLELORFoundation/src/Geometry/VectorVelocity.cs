using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using Math = System.Math;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Computes the velocity of a <see cref="Point"/> with respect to a <see cref="ReferenceFrame"/>, expressed
    /// in the axes of the reference frame.
    /// </summary>
    public class VectorVelocity
        : Vector
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorVelocity"/> class.
        /// </summary>
        public VectorVelocity()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorVelocity"/> class.
        /// </summary>
        /// <param name="point">The point for which velocity will be computed.</param>
        /// <param name="frame">The frame in which the velocity will be expressed, and with respect to which the velocity
        /// will be determined.</param>
        /// <remarks>If the given point or frame is <see langword="null"/>, creating the evaluator will throw a 
        /// <see cref="PropertyInvalidException"/>.</remarks>
        public VectorVelocity(Point point, ReferenceFrame frame)
        {
            // Neither argument is checked here. A null point or frame is reported only when the
            // evaluator is created.
            m_point = point;
            m_frame = frame;
        }

        #endregion

        #region ICloneWithContext Members

        /// <summary>
        /// Called by <see cref="DefinitionalObject.Clone"/> to finish copying.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">Passed to the copy constructor.</param>
        protected VectorVelocity(VectorVelocity existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Each reference is resolved through the context, so a copied point or frame from the
            // same copy operation is used instead of the original.
            m_point = context.UpdateReference(existingInstance.m_point);
            m_frame = context.UpdateReference(existingInstance.m_frame);
        }

        /// <summary>
        /// Called by the Clone methods to finish copying.
        /// </summary>
        /// <param name="context">Passed to the copy constructor.</param>
        public override object Clone(CopyContext context)
        {
            return new VectorVelocity(this, context);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the point for which velocity will computed.
        /// </summary>
        public Point Point
        {
            get { return m_point; }
            // Both setters throw once the object is frozen.
            set { ThrowIfFrozen(); m_point = value; }
        }

        /// <summary>
        /// Gets or sets the frame in which the velocity will be expressed, and with respect to which 
        /// the velocity will be determined.
        /// </summary>
        public ReferenceFrame ReferenceFrame
        {
            get { return m_frame; }
            set { ThrowIfFrozen(); m_frame = value; }
        }
        #endregion

        #region Vector Members

        /// <summary>
        /// Enumerate the objects that the current object directly depends on.
        /// </summary>
        /// <param name="enumerator">The enumerator to use to enumerate objects</param>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_point);
            enumerator.Enumerate(m_frame);
        }

        /// <summary>
        /// Computes the hash code of the current definition of the object,
        /// assuming properties of referenced objects do not change.
        /// </summary>    
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            // The hash covers exactly the point and frame, the same members CheckForSameDefinition
            // compares, so equal definitions hash equally.
            return HashCode.Combine(
                421708453,
                DefinitionalObject.GetDefinitionHashCode(m_point),
                DefinitionalObject.GetDefinitionHashCode(m_frame));
        }

        /// <summary>
        /// Determines if another vector implementation instance's definition is the same as the vector implementation instance.
        /// </summary>
        /// <param name="other">The other vector instance to compare to.</param>
        /// <returns>
        ///  <c>true</c> if the definition of the other object is the same as the current instance object.
        /// </returns>
        protected override bool CheckForSameDefinition(Vector other)
        {
            var otherVector = other as VectorVelocity;
            // The "as" cast also accepts subclasses of VectorVelocity. Any other vector type is
            // never the same definition.
            return otherVector != null
                && DefinitionalObject.AreSameDefinition(m_point, otherVector.m_point)
                && DefinitionalObject.AreSameDefinition(m_frame, otherVector.m_frame);
        }

        /// <summary>
        /// Returns an evaluator that computes numerical values for the velocity of a <see cref="Point"/> 
        /// with respect to a <see cref="ReferenceFrame"/>, expressed
        /// in the axes of the reference frame.
        /// </summary>
        /// <param name="group">The group instance through which <see cref="EvaluatorGroup.CreateEvaluator{T}"/> is called.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="group"/> is <see langword="null"/>.</exception>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            // Validation is deferred to CreateEvaluator, which runs when the group creates the
            // evaluator.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // These are the null checks that the constructor remarks refer to.
            if (m_point == null) { throw new PropertyInvalidException("Point", PropertyInvalidException.PropertyCannotBeNull); }
            if (m_frame == null) { throw new PropertyInvalidException("ReferenceFrame", PropertyInvalidException.PropertyCannotBeNull); }

            return new Evaluator(group, this);
        }

        #region Evaluator Implementation

        private sealed class Evaluator : VectorEvaluator
        {
            PointEvaluator m_positionVector;
            readonly Axes m_definedIn;

            public Evaluator(EvaluatorGroup group, VectorVelocity vector)
            {
                // The point's position is observed in the frame; velocity is then the first
                // derivative of that motion.
                m_positionVector = GeometryTransformer.ObservePoint(vector.Point, vector.ReferenceFrame, group);
                // The axes are captured when the evaluator is created, so later changes to the
                // definition do not affect an existing evaluator.
                m_definedIn = vector.ReferenceFrame.Axes;
            }

            #region Copy Constructor

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The position evaluator is copied as a reference here and then replaced through
                // UpdateEvaluatorReferences below.
                m_positionVector = existingInstance.m_positionVector;
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_positionVector = context.UpdateReference(m_positionVector);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            #endregion

            #region VectorEvaluator Members

            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return CreateConstantDefinedIn(m_definedIn); }
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                // Velocity is always first derivative of position.
                var posVelocity = m_positionVector.Evaluate(date, 1);

                // Order 0 means only position was returned, so there is no velocity to give.
                if (posVelocity.Order < 1)
                {
                    throw new DataUnavailableException(CoreLocalization.VectorVelocityInfoNotFound);
                }

                return posVelocity[1];
            }

            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                // Velocity is always first derivative of position.
                var posVelocity = m_positionVector.Evaluate(date, order + 1);

                if (posVelocity.Order < 1)
                {
                    throw new DataUnavailableException(CoreLocalization.VectorVelocityInfoNotFound);
                }

                // Clamps to what was returned. For example, if order 2 is requested but position
                // comes back with Order 2, the order becomes 1, and the result holds the velocity
                // and acceleration from posVelocity[1] and posVelocity[2].
                order = Math.Min(order, posVelocity.Order - 1);

                var result = new Cartesian[order + 1];

                for (int i = 0; i <= order; ++i)
                {
                    result[i] = posVelocity[i + 1];
                }

                return new Motion<Cartesian>(result);
            }

            /// <summary>
            /// Thread safety and time variation are passed through from the position evaluator,
            /// since the velocity is computed only from it.
            /// </summary>
            public override bool IsThreadSafe { get { return m_positionVector.IsThreadSafe; } }

            public override bool IsTimeVarying { get { return m_positionVector.IsTimeVarying; } }


            public override bool IsAvailable(JulianDate date)
            {
                return m_positionVector.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_positionVector.GetAvailabilityIntervals(consideredIntervals);
            }

            #endregion

            protected override void Dispose(bool disposing)
            {
                // Guards against a position evaluator that was never set.
                if (disposing && m_positionVector != null)
                {
                    m_positionVector.Dispose();
                }
            }
        }

        #endregion

        #endregion

        #region Fields

        Point m_point;
        ReferenceFrame m_frame;

        #endregion
    }
}
