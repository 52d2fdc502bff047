using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A vector of constant direction and magnitude.
    /// </summary>
    public class VectorFixed : Vector
    {
        private Axes m_axes;
        private Cartesian m_motion;

        /// <summary>
        /// Gets or sets the axes that the vector components are defined in.
        /// </summary>
        public Axes DefinedInAxes
        {
            get { return m_axes; }
            set
            {
                // Setters throw once the object is frozen. Both properties feed the definition
                // hash and the equality check below, so they must not change after freezing.
                ThrowIfFrozen();
                m_axes = value;
            }
        }

        /// <summary>
        /// Gets or sets the vector components.
        /// </summary>
        public Cartesian Components
        {
            get { return m_motion; }
            set
            {
                ThrowIfFrozen();
                m_motion = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorFixed"/> class with no defined axes.
        /// </summary>
        public VectorFixed()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorFixed"/> class.
        /// </summary>
        /// <param name="axes">The axes.</param>
        /// <param name="components">The components.</param>
        public VectorFixed(Axes axes, Cartesian components)
        {
            m_axes = axes;
            m_motion = components;
        }

        /// <summary>
        /// Makes a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The object to copy.</param>
        /// <param name="context">Contains a mapping of <see cref="ICloneWithContext"/> instances to their copies.</param>
        protected VectorFixed(VectorFixed existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The axes go through the copy context, so the copy refers to the axes' copy when they
            // were cloned in the same context.
            m_axes = context.UpdateReference(existingInstance.m_axes);
            m_motion = existingInstance.m_motion;
        }

        /// <summary>
        /// Creates an exact copy of this instance.
        /// </summary>
        /// <param name="context">Contains mapping of original instances to copies of them.</param>
        /// <returns>
        /// A copy of the object the method is called on.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new VectorFixed(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies of the object derived from <see cref="Vector" />.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            // Only the axes are enumerated as a dependency; the components are not.
            enumerator.Enumerate(m_axes);
        }

        /// <summary>
        /// Computes the definition hash code for the object derived from <see cref="Vector" />.
        /// </summary>
        /// <returns>The hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            // Combines the same two fields that CheckForSameDefinition compares, so objects with
            // the same definition get the same hash.
            return HashCode.Combine(731062914,
                DefinitionalObject.GetDefinitionHashCode(m_axes),
                m_motion.GetHashCode());
        }

        /// <summary>
        ///   Checks for same definition for the object derived from <see cref="Vector" />.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// True if the values in the <paramref name="other" /> object match; otherwise false.
        /// </returns>
        protected override bool CheckForSameDefinition(Vector other)
        {
            VectorFixed otherObj = other as VectorFixed;
            // Equal only to another VectorFixed with equal components and axes of the same
            // definition.
            return (otherObj != null && m_motion == otherObj.m_motion &&
                    DefinitionalObject.AreSameDefinition(m_axes, otherObj.m_axes));
        }

        /// <summary>
        /// Creates a new Evaluator.
        /// </summary>
        /// <param name="group">The evaluator group used to create the evaluator.</param>
        /// <returns>The new evaluator.</returns>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            return group.CreateEvaluator<VectorEvaluator>(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // A null axes value is accepted while the object is being built. It is rejected only
            // here, when an evaluator is requested.
            if (m_axes == null)
                throw new PropertyInvalidException("DefinedInAxes", PropertyInvalidException.PropertyCannotBeNull);
            // The evaluator keeps the axes and components current at this call. Assigning the
            // properties afterwards does not change its results.
            return new Evaluator(m_axes, m_motion);
        }

        private sealed class Evaluator : VectorEvaluator
        {
            private Axes m_axes;
            private Cartesian m_motion;

            public override bool IsTimeVarying
            {
                // Always false, because the result never depends on the date.
                get { return false; }
            }

            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return CreateConstantDefinedIn(m_axes); }
            }

            public override bool IsThreadSafe
            {
                // The fields are set only in constructors and Evaluate only reads them, so
                // concurrent calls do not interfere.
                get { return true; }
            }

            public Evaluator(Axes axes, Cartesian motion)
            {
                m_axes = axes;
                m_motion = motion;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                 m_axes = context.UpdateReference(existingInstance.m_axes);
                 m_motion = existingInstance.m_motion;
                 UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Holds no other evaluators, so there are no references to update.
            /// </summary>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                return m_motion;
            }

            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                // The array has order + 1 entries. Index 0 holds the components and higher entries
                // keep the element default, because a fixed vector does not change. Order must be
                // 0 or more.
                Cartesian[] result = new Cartesian[order + 1];
                result[0] = m_motion;
                return new Motion<Cartesian>(result);
            }

            protected override void Dispose(bool disposing)
            {
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // A constant vector is available at every time, so the considered intervals are
                // ignored.
                return TimeIntervalCollection.Infinite;
            }

            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }

            public override IEvaluator GetCachingWrapper()
            {
                return this;
            }
        }
    }
}
