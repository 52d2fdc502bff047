/*
 * Defines axes whose orientation relative to a reference axes never changes, and builds an
 * evaluator that reports that orientation. The definition holds the reference axes and a unit
 * quaternion, and the copy, dependency, hash and definition-equality members all work from those
 * two. Two instances count as the same when their offsets are equal and their reference axes have
 * the same definition. GetEvaluator hands the group a private factory, and the nested Evaluator it
 * builds returns the stored quaternion at every date with zero rates, is available at every date,
 * and builds its defined-in intervals from the reference axes.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Axes at a fixed rotation from reference axes: the rotation takes the reference axes to these.
    /// </summary>
    public class AxesFixedOffset : Axes
    {
        /// <summary>
        /// The axes this rotation is measured from; it is reported as a dependency and passed to
        /// the evaluator for its defined-in intervals.
        /// </summary>
        private Axes m_referenceAxes;
        private UnitQuaternion m_fixedOffset;

        /// <summary>Initializes axes at the given rotation from the reference axes.</summary>
        public AxesFixedOffset(Axes referenceAxes, UnitQuaternion fixedOffset)
        {
            m_referenceAxes = referenceAxes;
            m_fixedOffset = fixedOffset;
        }

        /// <summary>Initializes a copy of another instance.</summary>
        protected AxesFixedOffset(AxesFixedOffset existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Passed through the copy context so a deep copy can point at the copied reference
            // axes; the offset is taken over unchanged.
            m_referenceAxes = context.UpdateReference(existingInstance.m_referenceAxes);
            m_fixedOffset = existingInstance.m_fixedOffset;
        }

        /// <inheritdoc/>
        public override object Clone(CopyContext context)
        {
            return new AxesFixedOffset(this, context);
        }

        /// <inheritdoc/>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_referenceAxes);
        }

        /// <inheritdoc/>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // Mixes a fixed constant with the reference axes' definition hash and the offset's
            // hash, so a change to either gives a new definition hash.
            return HashCode.Combine(1336470457, GetDefinitionHashCode(m_referenceAxes), m_fixedOffset.GetHashCode());
        }

        /// <inheritdoc/>
        protected override bool CheckForSameDefinition(Axes other)
        {
            // A null or any other Axes type fails the cast and compares as different; the
            // reference axes are compared by definition, not by identity.
            AxesFixedOffset conv = other as AxesFixedOffset;
            return conv != null &&
                   m_fixedOffset == conv.m_fixedOffset &&
                   AreSameDefinition(m_referenceAxes, conv.m_referenceAxes);
        }

        /// <inheritdoc/>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // The group calls CreateEvaluator to build the evaluator rather than this method
            // constructing it directly.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator(m_referenceAxes, m_fixedOffset);
        }

        private sealed class Evaluator : AxesEvaluator
        {
            private Axes m_referenceAxes;
            private readonly UnitQuaternion m_fixedOffset;

            public Evaluator(Axes referenceAxes, UnitQuaternion fixedOffset)
            {
                m_referenceAxes = referenceAxes;
                m_fixedOffset = fixedOffset;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_referenceAxes = context.UpdateReference(existingInstance.m_referenceAxes);
                m_fixedOffset = existingInstance.m_fixedOffset;
            }

            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return CreateConstantDefinedIn(m_referenceAxes); }
            }

            public override bool IsThreadSafe
            {
                get { return true; }
            }

            public override bool IsTimeVarying
            {
                get { return false; }
            }

            /// <summary>
            /// Holds no evaluators of its own, only the reference axes definition, so there is
            /// nothing to remap.
            /// </summary>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            public override UnitQuaternion Evaluate(JulianDate date)
            {
                return m_fixedOffset;
            }

            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate date, int order)
            {
                // A fixed rotation: every angular derivative up to the order is zero.
                Cartesian[] derivatives = new Cartesian[Math.Max(order, 0)];
                // With order 2 the array holds two zero entries, for the first and second
                // derivatives; a negative order gives an empty array, so only the rotation is
                // returned.
                for (int i = 0; i < derivatives.Length; i++)
                {
                    derivatives[i] = Cartesian.Zero;
                }
                return new Motion<UnitQuaternion, Cartesian>(m_fixedOffset, derivatives);
            }

            public override bool IsAvailable(JulianDate date)
            {
                // The rotation does not depend on the date, so every date is available, in line
                // with the infinite availability intervals below.
                return true;
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return TimeIntervalCollection.Infinite;
            }

            public override IEvaluator GetCachingWrapper()
            {
                // A constant has nothing to cache.
                return this;
            }

            protected override void Dispose(bool disposing)
            {
            }
        }
    }
}
