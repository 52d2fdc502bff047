/*
 * Provides the root of the axes hierarchy: an axes object with no definition data and an evaluator
 * that can never produce a rotation. Every instance is treated as the same definition, copies are
 * the instance itself, and the evaluator reports itself unavailable at every date and throws if
 * asked to evaluate.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// The axes at the top of every chain of defined-in axes (<see cref="Axes.Root"/>): they are
    /// defined in no other axes, so they cannot be evaluated themselves.
    /// </summary>
    internal class AxesRoot : Axes
    {
        /// <inheritdoc/>
        public override object Clone(CopyContext context)
        {
            // Stateless, so every copy is this instance.
            return this;
        }

        /// <inheritdoc/>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            return group.CreateEvaluator(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator();
        }

        /// <inheritdoc/>
        protected override bool CheckForSameDefinition(Axes other)
        {
            // Any other AxesRoot counts as the same definition, since the type carries no state.
            return other is AxesRoot;
        }

        /// <inheritdoc/>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <inheritdoc/>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // Constant because there are no fields to mix in, which keeps all instances hashing
            // alike, as CheckForSameDefinition treats them all as equal.
            return 1432616303;
        }

        private sealed class Evaluator : AxesEvaluator
        {
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                // Defined in nothing, so the chains of defined-in axes stop here.
                get { return TimeIntervalCollection<Axes>.Empty; }
            }

            public override bool IsThreadSafe
            {
                get { return true; }
            }

            public override bool IsTimeVarying
            {
                get { return false; }
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            public override object Clone(CopyContext context)
            {
                // The evaluator has no fields, so the same instance serves as its own copy.
                return this;
            }

            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate date, int order)
            {
                // Always throws: there are no axes above these to give a rotation relative to,
                // which is also why IsAvailable returns false and the availability intervals are
                // empty.
                throw new InvalidOperationException(CoreLocalization.AxesRootNoTransformation);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return false;
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return TimeIntervalCollection.Empty;
            }

            protected override void Dispose(bool disposing)
            {
            }
        }
    }
}
