using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Represents a vector that is the normalized version of another vector.
    /// </summary>
    public class VectorNormalized : Vector
    {
        /// <summary>
        /// May be null until an evaluator is created. CreateEvaluator reports the null.
        /// </summary>
        private Vector m_vector;

        /// <summary>
        /// Gets or sets the vector to be normalized.
        /// </summary>
        public Vector VectorToNormalize
        {
            get { return m_vector; }
            set
            {
                // Changes are rejected once this object is frozen.
                ThrowIfFrozen();
                m_vector = value;
            }
        }

        /// <summary>
        /// Initializes a new instance without a vector to normalize.
        /// </summary>
        public VectorNormalized()
        {
        }

        /// <summary>
        /// Constructor that accepts a default vector.
        /// </summary>
        /// <param name="vectorToNormalize">The vector to normalize.</param>
        public VectorNormalized(Vector vectorToNormalize)
        {
            m_vector = vectorToNormalize;
        }

        /// <summary>
        /// Constructor that accepts a normalized direction in a specified axes.
        /// </summary>
        /// <param name="axes">The axes the normalized direction is relative to.</param>
        /// <param name="direction">The Cartesian direction to normalize.</param>
        public VectorNormalized(Axes axes, UnitCartesian direction)
            : this(new VectorFixed(axes, direction))
        {}

        /// <summary>
        /// Constructor that accepts a direction in a specified axes.
        /// </summary>
        /// <param name="axes">The axes the normalized direction is relative to.</param>
        /// <param name="direction">The Cartesian direction to normalize.</param>
        public VectorNormalized(Axes axes, Cartesian direction)
            : this(axes, new UnitCartesian(direction))
        {}

        #region ICloneableWithContext Members

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The object to be copied.</param>
        /// <param name="context">The context of the copy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="context" /> is <see langword="null" />.</exception>
        protected VectorNormalized(VectorNormalized existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Goes through the context, so a vector shared elsewhere in the copied graph maps to a
            // single copy.
            m_vector = context.UpdateReference(existingInstance.m_vector);
        }

        /// <summary>
        /// Creates a new instance that is an exact copy of this instance.
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new VectorNormalized(this, context);
        }

        #endregion

        /// <summary>
        /// Enumerates the dependencies of this object.
        /// </summary>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_vector);
        }

        #region Equality members
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            // The constant seed keeps this type's hash apart from other vector types built on the
            // same inner vector.
            return HashCode.Combine(-356098297, DefinitionalObject.GetDefinitionHashCode(m_vector));
        }

        protected override bool CheckForSameDefinition(Vector other)
        {
            VectorNormalized vectorNormalized = other as VectorNormalized;
            return (vectorNormalized != null && Vector.AreSameDefinition(m_vector, vectorNormalized.m_vector));
        }
        #endregion

        /// <summary>
        /// Retrieves an evaluator that can be used to efficiently evaluate this instance at a sequence of dates.
        /// </summary>
        /// <param name="group">The evaluator group the evaluator should be a part of.</param>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new System.ArgumentNullException("group");
            }

            // The group is handed the factory and supplies itself as the argument to
            // CreateEvaluator.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            if (m_vector == null)
            {
                // A missing vector is reported when the evaluator is created, not when the
                // property is set.
                throw new PropertyInvalidException("VectorToNormalize", PropertyInvalidException.PropertyCannotBeNull);
            }

            VectorEvaluator vector = m_vector.GetEvaluator(group);

            return new Evaluator(vector);
        }

        #region private class Evaluator
        /// <summary>
        /// Yields the direction of the inner vector. It passes through the inner evaluator's
        /// defined-in axes, availability and thread safety unchanged.
        /// </summary>
        private sealed class Evaluator : VectorEvaluator
        {
            private VectorEvaluator m_vector;

            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return m_vector.DefinedInIntervals; }
            }

            public override bool IsThreadSafe
            {
                get { return m_vector.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_vector.IsTimeVarying; }
            }

            public Evaluator(VectorEvaluator vector)
            {
                m_vector = vector;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_vector = existingInstance.m_vector;

                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_vector = context.UpdateReference(m_vector);
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                Cartesian value = m_vector.Evaluate(date);

                // A zero vector has no direction, so Undefined is returned instead of normalizing
                // a zero length.
                if (value == Cartesian.Zero)
                {
                    return Cartesian.Undefined;
                }

                return (Cartesian)value.Normalize();
            }

            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            public override Motion<Cartesian> Evaluate(JulianDate x, int order)
            {
                Motion<Cartesian> motion = m_vector.Evaluate(x, order);

                if (motion.Value == Cartesian.Zero)
                {                                     
                    // Uses the order the inner evaluator actually supplied, which may be below the
                    // requested order. For example, a request for order 2 that returns order 1
                    // gives two Undefined entries.
                    order = motion.Order;

                    Cartesian[] undefinedMotion = new Cartesian[order + 1];
                    for (int i = 0; i <= order; i++)
                    {
                        undefinedMotion[i] = Cartesian.Undefined;
                    }

                    return new Motion<Cartesian>(undefinedMotion);
                }

                // The conversion may lower the order again, so the array below is sized from the
                // unit motion's order.
                Motion<UnitCartesian, Cartesian> unit = UnitCartesian.ConvertMotion(motion, order);
                order = unit.Order;

                Cartesian[] directionMotion = new Cartesian[order + 1];
                // Only element 0 is the unit vector itself. Elements 1 to order are the
                // derivatives of that unit vector.
                directionMotion[0] = (Cartesian)unit.Value;
                for (int i = 1; i <= order; i++)
                {
                    directionMotion[i] = unit[i];
                }

                return new Motion<Cartesian>(directionMotion);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The inner evaluator is owned here and disposed with this one.
                    m_vector.Dispose();
                }
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_vector.GetAvailabilityIntervals(consideredIntervals);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_vector.IsAvailable(date);
            }
        }
        #endregion
    }
}
