using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Scalar that is the magnitude of another vector.
    /// </summary>
    public class VectorMagnitude : Scalar
    {
        /// <summary>
        /// May be null until an evaluator is requested; CreateEvaluator rejects a null vector at
        /// that point.
        /// </summary>
        private Vector m_vector;

        /// <summary>
        /// Gets or sets the dependent vector.
        /// </summary>
        /// <value>
        /// The other vector object to get the magnitude from.
        /// </value>
        /// <remarks>
        /// This definitional portion of the object can only be set when the instance
        /// is not frozen.  <see cref="DefinitionalObject.IsFrozen"/> for more details.
        /// </remarks>
        /// <exception cref="InvalidOperationException">
        /// Thrown when attempting to set this property on an instance that
        /// indicates it is frozen (<see cref="DefinitionalObject.IsFrozen"/>).
        /// </exception>
        public Vector Vector
        {
            get { return m_vector; }
            set
            {
                // The frozen check runs before assignment, so a frozen instance keeps its vector
                // when the setter throws.
                ThrowIfFrozen();
                m_vector = value;
            }
        }

        /// <summary>
        /// Creates a new magnitude of a vector.
        /// </summary>
        public VectorMagnitude()
        {
        }

        /// <summary>
        /// Creates a new magnitude of a vector.
        /// </summary>
        /// <param name="vector">The vector to retrieve the magnitude from.</param>
        public VectorMagnitude(Vector vector)
        {
            m_vector = vector;
        }

        /// <summary>
        /// Creates a new instance of an object as a copy of another instance of the same derived type.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        /// The context being used to copy this object and all of its referenced objects.
        /// </param>
        protected VectorMagnitude(VectorMagnitude existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Maps the vector through the copy context, so a vector copied in the same operation
            // is shared rather than duplicated.
            m_vector = context.UpdateReference(existingInstance.m_vector);
        }

        /// <summary>
        /// Creates a new instance that is a copy of this <see cref="Scalar"/>.
        /// </summary>
        /// <param name="context">
        /// The context being used to copy this object and all of its referenced objects.
        /// </param>
        /// <returns>
        /// A new scalar that is a copy of this scalar.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new VectorMagnitude(this, context);
        }

        /// <summary>
        /// Enumerates all dependencies required for this <see cref="DefinitionalObject"/>.
        /// </summary>
        /// <remarks>
        /// This method will be called any time that an object needs to know all
        /// other objects it depends on. For example, this is used to generate
        /// a list of satellites that need computed before this instance can be computed.
        /// Each dependency should be added using <see cref="DependencyEnumerator.Enumerate{T}(T)"/>.
        /// </remarks>
        /// <param name="enumerator">
        /// The enumerator to add visited dependencies to.
        /// </param>
        protected override void EnumerateDependenciesOfScalarDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_vector);
        }

        /// <summary>
        /// Computes a hash code for the current object's definition.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method is intended to be overridden by subclasses when <see
        /// cref="DefinitionalObject.ComputeDefinitionHashCode"/> is not appropriate.  <see
        /// cref="DefinitionalObject.GetDefinitionHashCode"/> for a complete description of the
        /// given definition.
        /// </para>
        /// </remarks>
        /// <returns>
        /// A hash code based on the fundamental properties of the current type
        /// that distinguishes its definition from others.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            // The fixed seed is combined with the vector's definition hash, so this type hashes
            // apart from other types built on the same vector.
            return HashCode.Combine(313970175,
                GetDefinitionHashCode(m_vector));
        }

        /// <summary>
        /// Checks the derived object for object equality.
        /// </summary>
        /// <remarks>
        /// This method should compare only the derived objects definition and ignore any
        /// differences in the base class.
        /// </remarks>
        /// <param name="other">The instance to compare to.</param>
        /// <returns><code>true</code> if the specified object is the same definition as the current object; otherwise, <code>false</code>.</returns>
        protected override bool CheckForSameDefinition(Scalar other)
        {
            // The "as" cast yields null for any other scalar type, so those never compare as the
            // same definition.
            VectorMagnitude val = other as VectorMagnitude;
            return val != null &&
                   AreSameDefinition(m_vector, val.m_vector);
        }

        /// <summary>
        /// Returns an <see cref="ScalarEvaluator"/> instance that evaluates the scalar.
        /// </summary>
        /// <param name="group">The group of evaluators to join.</param>
        /// <returns>
        /// An evaluator instance that evaluates the scalar at a given time.
        /// </returns>
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            // The evaluator is created through the group, with CreateEvaluator passed as the
            // factory.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private ScalarEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // A null vector is accepted by the setter and constructors and is only rejected here.
            if (m_vector == null)
                throw new PropertyInvalidException("Vector", PropertyInvalidException.PropertyCannotBeNull);

            VectorEvaluator vectorEvaluator = m_vector.GetEvaluator(group);

            return new Evaluator(vectorEvaluator);
        }

        private sealed class Evaluator : ScalarEvaluator
        {
            private VectorEvaluator m_evaluator;

            public override bool IsThreadSafe
            {
                // This evaluator's only state is the vector evaluator, so its thread safety and
                // time variation follow from it.
                get { return m_evaluator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            public Evaluator(VectorEvaluator vectorEvaluator)
            {
                m_evaluator = vectorEvaluator;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                // Remaps the copied reference to the vector evaluator's counterpart in the copy
                // context.
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            public override double Evaluate(JulianDate date)
            {
                return m_evaluator.Evaluate(date).Magnitude;
            }

            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                // Only value, rate and acceleration are computed, so no more than order 2 is
                // requested. If the vector evaluator returns fewer derivatives, the order is
                // reduced to match. For example, a request for 3 with only order 1 returned gives
                // a two-element result.
                Motion<Cartesian> value = m_evaluator.Evaluate(x, Math.Min(order, 2));
                order = Math.Min(order, value.Order);
                double[] motion = new double[order + 1];

                double valueRate;

                // Magnitude
                double magnitude = value.Value.Magnitude;
                motion[0] = magnitude;

                if (order > 0)
                {
                    // First derivative
                    if (magnitude == 0.0)
                    {
                        motion[1] = double.NaN;
                        if (order > 1)
                            motion[2] = double.NaN;
                    }
                    else
                    {
                        UnitCartesian unitVector = value.Value.Normalize();
                        Cartesian velocity = value[1];
                        // The rate of the length is the velocity projected on the unit direction.
                        // For example, r = (3, 4, 0) and v = (1, 0, 0) give |r| = 5, a unit vector
                        // of (0.6, 0.8, 0) and a rate of 0.6.
                        double dot = velocity.Dot(unitVector);
                        valueRate = dot;
                        motion[1] = valueRate;

                        if (order > 1)
                        {
                            // Second derivative
                            Cartesian acceleration = value[2];
                            // The acceleration along the direction, plus the perpendicular part of
                            // the velocity squared divided by the length. Continuing the example
                            // with a = 0: (1 − 0.36) / 5 = 0.128.
                            valueRate = acceleration.Dot(unitVector) + (velocity.MagnitudeSquared - dot * dot) / magnitude;
                            motion[2] = valueRate;
                        }
                    }
                }

                return new Motion<double>(motion);
            }

            /// <summary>
            /// Creates a new instance that is a copy of this evaluator.
            /// </summary>
            /// <param name="context">The context being used to copy this evaluator and all of its referenced evaluators.</param>
            /// <returns>A copy of this evaluator instance.</returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                // The vector evaluator is disposed only on the explicit Dispose path.
                if (disposing)
                    m_evaluator.Dispose();
            }

            /// <summary>
            /// Returns times when the values are defined in a collection of <see cref="VALLELOR.Foundation.Time.TimeInterval"/> instances.
            /// </summary>
            /// <param name="consideredIntervals">The time span considered when determining the values availability.</param>
            /// <returns>A collection of times when the values are defined in the <paramref name="consideredIntervals"/>.</returns>
            public override VALLELOR.Foundation.Time.TimeIntervalCollection GetAvailabilityIntervals(VALLELOR.Foundation.Time.TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Checks if the values are available for the date.
            /// </summary>
            /// <param name="date">The date to check availability at.</param>
            /// <returns><code>true</code> if the values are available. Otherwise <code>false</code>.</returns>
            public override bool IsAvailable(VALLELOR.Foundation.Time.JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }
        }
    }
}
