using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A vector that computes the acceleration of a given point relative to the reference frame of another point.
    /// </summary>
    /// <remarks>
    /// The defining properties are the <see cref="Point"/> whose acceleration is produced by the
    /// vector and the <see cref="ReferenceFrame"/>. The magnitude and direction of this vector is 
    /// defined relative to the <see cref="ReferenceFrame"/> of this instance. 
    /// </remarks>
    public class VectorAcceleration : Vector
    {
        private Point m_point;
        private ReferenceFrame m_frame;

        /// <summary>
        /// Gets and sets the point who acceleration this vector computes.
        /// </summary>
        /// <value>The point whose acceleration we will compute.</value>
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
        /// Gets and sets the reference frame in which to compute the acceleration of the <see cref="Point"/>.
        /// </summary>
        /// <value>The frame in which the acceleration of the point will be measured.</value>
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
        /// Initializes a new <see cref="VectorAcceleration"/> instance.
        /// </summary>
        public VectorAcceleration()
        {
        }

        /// <summary>
        /// Initializes a new <see cref="VectorAcceleration"/> instance.
        /// </summary>
        /// <param name="point">The point whose motion we will compute.</param>
        /// <param name="frame">The frame in which the motion of the point will be measured.</param>
        public VectorAcceleration(Point point, ReferenceFrame frame)
        {
            m_point = point;
            m_frame = frame;
        }

        /// <summary>
        /// Copy constructor for internal Clone() use.
        /// </summary>
        /// <param name="existingInstance">Existing instance to copy.</param>
        /// <param name="context">The <see cref="CopyContext"/> for this copy operation.</param>
        protected VectorAcceleration(VectorAcceleration existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_point = context.UpdateReference<Point>(existingInstance.m_point);
            m_frame = context.UpdateReference<ReferenceFrame>(existingInstance.m_frame);
        }

        /// <summary>
        /// Clones an instance of <see cref="VectorAcceleration"/>.
        ///</summary>
        /// <param name="context">The <see cref="CopyContext"/> that carries the copy context information.</param>
        public override object Clone(CopyContext context)
        {
            return new VectorAcceleration(this, context);
        }

        /// <summary>
        /// Used by the evaluators of this definition to enumerate the evaluator's dependencies.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> to use when enumerating the evaluator's dependencies.</param>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_point);
            enumerator.Enumerate(m_frame);
        }

        /// <summary>
        /// Returns the definition specific contribution to the HashCode generated for this object.
        /// </summary>
        /// <returns>This object's definition specific hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            return HashCode.Combine(
                -759520840,
                DefinitionalObject.GetDefinitionHashCode(m_point),
                DefinitionalObject.GetDefinitionHashCode(m_frame));
        }

        /// <summary>
        /// Checks to see if another <see cref="Vector"/> object
        /// has the same definition as the current instance.
        /// </summary>
        /// <param name="other">Instance to check for equivalent definition.</param>
        /// <returns>True if definitions are the same; false otherwise.</returns>
        protected override bool CheckForSameDefinition(Vector other)
        {
            VectorAcceleration compare = other as VectorAcceleration;
            return
                compare != null &&
                DefinitionalObject.AreSameDefinition(m_point, compare.m_point) &&
                DefinitionalObject.AreSameDefinition(m_frame, compare.m_frame);
        }

        /// <summary>
        /// Gets a <see cref="VectorEvaluator" /> that represents this <see cref="Vector" /> in <see cref="EvaluatorGroup" />.
        /// </summary>
        /// <param name="group">The evaluator group to obtain the evaluator from.</param>
        /// <returns>An evaluator representing the output of this instance.</returns>
        /// <exception cref="PropertyInvalidException">
        /// The property point or frame is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// The value specified for group is null.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The <see cref="EvaluatorGroup"/> associated with this method has been disposed.
        /// </exception>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // These checks run when an evaluator is built, not when properties are set.
            if (m_point == null)
            {
                throw new PropertyInvalidException("Point", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (m_frame == null)
            {
                throw new PropertyInvalidException("ReferenceFrame", PropertyInvalidException.PropertyCannotBeNull);
            }

            return new Evaluator(group, this);
        }

        private sealed class Evaluator : VectorEvaluator
        {
            private PointEvaluator m_positionVector;
            private readonly Axes m_definedIn;

            public override VALLELOR.Foundation.Time.TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return CreateConstantDefinedIn(m_definedIn); }
            }

            public override bool IsThreadSafe
            {
                get { return m_positionVector.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_positionVector.IsTimeVarying; }
            }

            public Evaluator(EvaluatorGroup group, VectorAcceleration vector)
            {
                // The second derivative of this observed position is what both Evaluate methods
                // return as the acceleration.
                m_positionVector = GeometryTransformer.ObservePoint(vector.Point, vector.ReferenceFrame, group);
                // The axes are captured once, so DefinedInIntervals reports this single set of
                // axes for all times.
                m_definedIn = vector.ReferenceFrame.Axes;
            }

            // Called by Clone, which has been fully documented in the parent class.  The context parameter here holds
            // the shared state from potentially other objects that helps us determine how to copy this instance.
            // See the CopyContext class for more on how it is used.
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_positionVector = existingInstance.m_positionVector;
                // The axes are remapped through the context, so a deep copy refers to the copied
                // axes.
                m_definedIn = context.UpdateReference<Axes>(existingInstance.m_definedIn);
                UpdateEvaluatorReferences(context);
            }

            // Called by the copy constructor to update references to other evaluators or definitional objects if this was a deep copy.
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_positionVector = context.UpdateReference(m_positionVector);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            public override Cartesian Evaluate(VALLELOR.Foundation.Time.JulianDate date)
            {
                // An acceleration needs at least two derivatives of position. With fewer,
                // DataUnavailableException is raised instead of reading a missing entry.
                Motion<Cartesian> derivatives = m_positionVector.Evaluate(date, 2);
                if (derivatives.Order < 2)
                {
                    throw new DataUnavailableException(CoreLocalization.VectorAcclerationInfoNotFound);
                }

                return derivatives.SecondDerivative;
            }

            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            public override Motion<Cartesian> Evaluate(Foundation.Time.JulianDate date, int order)
            {
                // Derivative k of the acceleration is derivative k+2 of position, so two extra
                // orders are requested. For example, order 1 asks for order 3. If the point
                // returns order 3, the result is acceleration and its first derivative; if it
                // returns only order 2, just the acceleration comes back.
                Motion<Cartesian> derivatives = m_positionVector.Evaluate(date, order+2);
                if (derivatives.Order < 2)
                {
                    throw new DataUnavailableException(CoreLocalization.VectorAcclerationInfoNotFound);
                }

                // The order is capped to what the position supplied, so the result may have a
                // lower order than requested.
                order = Math.Min(order, derivatives.Order - 2);

                var values = new Cartesian[order+1];
                for (int i = 0; i <= order; ++i)
                {
                    values[i] = derivatives[i + 2];
                }

                return new Motion<Cartesian>(values);
            }

            public override bool IsAvailable(VALLELOR.Foundation.Time.JulianDate date)
            {
                // Availability is exactly that of the observed point.
                return m_positionVector.IsAvailable(date);
            }

            public override VALLELOR.Foundation.Time.TimeIntervalCollection GetAvailabilityIntervals(VALLELOR.Foundation.Time.TimeIntervalCollection consideredIntervals)
            {
                return m_positionVector.GetAvailabilityIntervals(consideredIntervals);
            }

            protected override void Dispose(bool disposing)
            {
                // The observed point evaluator is owned by this one and is disposed with it.
                if (disposing && m_positionVector != null)
                    m_positionVector.Dispose();
            }
        }
    }
}
