using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Time;
 
namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// <para>A geometric scalar which is the dihedral angle (in degrees) between two vectors projected on 
    /// a plane which has the given axis as its normal.</para>
    /// </summary>
    public class ScalarDihedralAngle : Scalar
    {
        /// <summary>
        /// Gets or sets the <see cref="Vector"/> from which the angle is measured.
        /// </summary>
        /// <value>
        /// The <see cref="Vector"/> from which the angle is measured.
        /// </value>
        public Vector VectorFrom
        {
            get { return m_vectorFrom; }
            set
            {
                // Frozen instances cannot be changed; the setters throw instead.
                ThrowIfFrozen();
                m_vectorFrom = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Vector"/> to which the angle is measured.
        /// </summary>
        /// <value>
        /// The <see cref="Vector"/> to which the angle is measured.
        /// </value>
        public Vector VectorTo
        {
            get { return m_vectorTo; }
            set
            {
                ThrowIfFrozen();
                m_vectorTo = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Vector"/> upon which the <see cref="VectorFrom"/> and <see cref="VectorTo"/> are projected,
        /// the axis defines the plane and the structure of the dihedral angle.  Upon this axis the right-hand-rule applies.
        /// </summary>
        /// <value>
        /// The <see cref="Vector"/> upon which the <see cref="VectorFrom"/> and <see cref="VectorTo"/> are projected.
        /// </value>
        public Vector VectorAxis
        {
            get { return m_axis; }
            set
            {
                ThrowIfFrozen();
                m_axis = value;
            }
        }

        private Vector m_vectorFrom;
        private Vector m_vectorTo;
        private Vector m_axis;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarDihedralAngle"></see> class.
        /// </summary>
        public ScalarDihedralAngle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarDihedralAngle"></see> class.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="axis">The axis.</param>
        public ScalarDihedralAngle(Vector from, Vector to, Vector axis)
        {
            m_vectorFrom = from;
            m_vectorTo = to;
            m_axis = axis;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarDihedralAngle"/> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">The context.</param>
        protected ScalarDihedralAngle(ScalarDihedralAngle existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Copying through the context keeps vectors that are shared with other copied objects
            // shared in the copy.
            m_axis = context.UpdateReference(existingInstance.m_axis);
            m_vectorFrom = context.UpdateReference(existingInstance.m_vectorFrom);
            m_vectorTo = context.UpdateReference(existingInstance.m_vectorTo);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="context">An instance of <see cref="VALLELOR.Foundation.Infrastructure.CopyContext"/> that allows the new copy
        /// to leverage the context when copying child objects. The context ensures that if multiple objects reference a common object
        /// that that single instance is copied such that the new object retains this relationship. Sharing the context is required
        /// for proper copies when the state of any objects has been <see cref="VALLELOR.Foundation.ICloneable.Freeze()">frozen</see>.
        /// Be sure to check that any object that calls this method is still valid to return pending whether or not
        /// the method can leverage the <paramref name="context"/>.</param>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new ScalarDihedralAngle(this, context);
        }

        /// <summary>
        /// Recursively enumerates all sub <see cref="ICloneable"/> objects that are considered a part of this object's
        /// definition. This is useful for making frozen copies of objects, see <see cref="ICloneable.Freeze"/>.
        /// </summary>
        /// <param name="enumerator">The enumerator that is responsible for keeping track of what objects
        /// are enumerated.</param>
        protected override void EnumerateDependenciesOfScalarDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_axis);
            enumerator.Enumerate(m_vectorFrom);
            enumerator.Enumerate(m_vectorTo);
        }

        /// <summary>
        /// Computes the definition hash code using the current state. The computed hash code is not
        /// cached and may return different values for a single instance as the instance's
        /// properties are changed.
        /// </summary>
        /// <returns>A hash code computed from properties that determine the overall
        /// definition/state of the instance.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            // The same three vectors are hashed here and compared in CheckForSameDefinition, so
            // equal definitions give equal hashes.
            return HashCode.Combine(1339194342, DefinitionalObject.GetDefinitionHashCode(m_axis), DefinitionalObject.GetDefinitionHashCode(m_vectorFrom), DefinitionalObject.GetDefinitionHashCode(m_vectorTo));
        }

        /// <summary>
        /// Checks for same definition.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>True if the definition is the same.</returns>
        protected override bool CheckForSameDefinition(Scalar other)
        {
            ScalarDihedralAngle castObject = other as ScalarDihedralAngle;
            return castObject != null &&
                    DefinitionalObject.AreSameDefinition(m_vectorFrom, castObject.m_vectorFrom) &&
                    DefinitionalObject.AreSameDefinition(m_vectorTo, castObject.m_vectorTo) &&
                    DefinitionalObject.AreSameDefinition(m_axis, castObject.m_axis);
        }


        /// <summary>
        /// Returns an evaluator.
        /// </summary>
        /// <param name="group">The group to use for ensuring thread safety and performance.</param>
        /// <returns>A <see cref="ScalarEvaluator"/> with a signed dihedral angle measurement.</returns>
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator<ScalarEvaluator>(CreateEvaluator);
        }

        private ScalarEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Null checks run when an evaluator is built, not at construction, so the vectors can
            // be set after the object is created. An instance with any vector unset cannot be
            // evaluated.
            if (m_axis == null)
                throw new PropertyInvalidException("VectorAxis", PropertyInvalidException.PropertyCannotBeNull);

            if (m_vectorFrom == null)
                throw new PropertyInvalidException("VectorFrom", PropertyInvalidException.PropertyCannotBeNull);

            if (m_vectorTo == null)
                throw new PropertyInvalidException("VectorTo", PropertyInvalidException.PropertyCannotBeNull);


            // From and to are observed in the axes of the axis vector, so all three are compared
            // in one set of axes. The axis itself is evaluated as it is.
            VectorEvaluator vectorFromEvaluator = GeometryTransformer.Advanced.ObserveVectorInOtherVectorsAxes(m_vectorFrom, m_axis, group);
            VectorEvaluator vectorToEvaluator = GeometryTransformer.Advanced.ObserveVectorInOtherVectorsAxes(m_vectorTo, m_axis, group);
            VectorEvaluator axisEvaluator = m_axis.GetEvaluator(group);
            return new Evaluator(vectorFromEvaluator, vectorToEvaluator, axisEvaluator);
        }

        private sealed class Evaluator : ScalarEvaluator
        {
            #region Construction

            public Evaluator(VectorEvaluator one, VectorEvaluator two, VectorEvaluator axis)
            {
                m_vectorFrom = one;
                m_vectorTo = two;
                m_axis = axis;
            }

            #endregion

            #region Overrides

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_vectorFrom = existingInstance.m_vectorFrom;
                m_vectorTo = existingInstance.m_vectorTo;
                m_axis = existingInstance.m_axis;

                // The references copied above are then swapped for their counterparts in the copy
                // context.
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_vectorFrom = context.UpdateReference(m_vectorFrom);
                m_vectorTo = context.UpdateReference(m_vectorTo);
                m_axis = context.UpdateReference(m_axis);
            }

            public override double Evaluate(JulianDate date)
            {
                Cartesian v1 = m_vectorFrom.Evaluate(date);
                Cartesian v2 = m_vectorTo.Evaluate(date);
                Cartesian axis = m_axis.Evaluate(date);

                // A vector shorter than 1e-12 has no usable direction, and normalizing it would
                // divide by nearly zero, so the angle is reported as 0 instead.
                if (v1.Magnitude < 1e-12 || 
                    v2.Magnitude < 1e-12 || 
                    axis.Magnitude < 1e-12)
                {
                    return 0;
                }
                else
                {
                    UnitCartesian unitV1 = v1.Normalize();
                    UnitCartesian unitV2 = v2.Normalize();
                    UnitCartesian unitAxis = axis.Normalize();

                    // The inputs are normalized first, so only their directions affect the angle,
                    // not their lengths.
                    return UnitCartesian.DihedralAngle(unitV1, unitV2, unitAxis);
                }
            }

            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // At most second derivatives are produced; higher requests are capped at 2.
                order = Math.Min(order, 2);

                Motion<Cartesian> v1 = m_vectorFrom.Evaluate(date, order);
                Motion<Cartesian> v2 = m_vectorTo.Evaluate(date, order);
                Motion<Cartesian> axis = m_axis.Evaluate(date, order);

                if (v1.Value.Magnitude < 1e-12 ||
                    v2.Value.Magnitude < 1e-12 ||
                    axis.Value.Magnitude < 1e-12)
                {
                    // The degenerate case returns only the value 0 with no derivatives, whatever
                    // order was requested.
                    return new Motion<double>(new double[1]);
                }
                else
                {
                    // The inputs may supply fewer derivatives than requested, and ConvertMotion
                    // needs each input to reach the chosen order. The order therefore drops to the
                    // smallest one supplied.
                    order = Math.Min(order, Math.Min(Math.Min(v1.Order, v2.Order), axis.Order));

                    Motion<UnitCartesian, Cartesian> v1Motion = UnitCartesian.ConvertMotion(v1, order);
                    Motion<UnitCartesian, Cartesian> v2Motion = UnitCartesian.ConvertMotion(v2, order);
                    Motion<UnitCartesian, Cartesian> axisMotion = UnitCartesian.ConvertMotion(axis, order);

                    return UnitCartesian.DihedralAngle(v1Motion, v2Motion, axisMotion, order);
                }
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_vectorFrom.Dispose();
                    m_vectorTo.Dispose();
                    m_axis.Dispose();
                }
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // The angle is defined only where all three vectors are available, hence the
                // intersection.
                return m_vectorFrom.GetAvailabilityIntervals(consideredIntervals)
                    .Intersect(m_vectorTo.GetAvailabilityIntervals(consideredIntervals)
                    .Intersect(m_axis.GetAvailabilityIntervals(consideredIntervals)));
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_vectorFrom.IsAvailable(date) &&
                       m_vectorTo.IsAvailable(date) && 
                       m_axis.IsAvailable(date);
            }
#endregion // Overrides

#region Data
            private VectorEvaluator m_vectorFrom;
            private VectorEvaluator m_vectorTo;
            private VectorEvaluator m_axis;
#endregion // Data

#region Properties

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                get
                {
                    // Thread safe only if all three vector evaluators are.
                    return m_vectorFrom.IsThreadSafe && m_vectorTo.IsThreadSafe && m_axis.IsThreadSafe;
                }
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                get
                {
                    // The angle varies in time if any of the three vectors does.
                    return m_vectorFrom.IsTimeVarying || m_vectorTo.IsTimeVarying || m_axis.IsTimeVarying;
                }
            }           
#endregion // Properties
        }

    }
}
