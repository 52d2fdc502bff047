using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Rotates from an initial axes about the Z axis by the nutation in longitude
    /// at the date.
    /// </summary>
    internal class MeanEclipticTrueEquinoxAxes : Axes
    {
        /// <summary>
        /// Only the dependency and definition identity; the evaluator never reads these axes for
        /// the rotation, it only reports them as the frame it is defined in.
        /// </summary>
        private readonly Axes m_initialAxes;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeanEclipticTrueEquinoxAxes"/> class.
        /// </summary>
        /// <param name="initialAxes">The axes that we will rotate from.</param>
        public MeanEclipticTrueEquinoxAxes(Axes initialAxes)
        {
            m_initialAxes = initialAxes;
        }

        #region Copying

#pragma warning disable IDE0060

        /// <summary>
        /// Initializes a new instance of the <see cref="MeanEclipticTrueEquinoxAxes"/> class
        /// as a duplicate of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The item that should be duplicated.</param>
        /// <param name="context">Tracks the replacement of ancestor objects as part of a hierarchical copy operation
        /// of which this instance is a child.</param>
        protected MeanEclipticTrueEquinoxAxes(MeanEclipticTrueEquinoxAxes existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Remapped through the copy context so a hierarchical copy points at the copied
            // initial axes rather than the original.
            m_initialAxes = context.UpdateReference(existingInstance.m_initialAxes);
        }

#pragma warning restore IDE0060

        /// <summary>
        /// Duplicates the current instance.
        /// </summary>
        /// <param name="context">
        /// Tracks the replacement of ancestor objects as part of a hierarchical copy operation of which this instance is a child.
        /// </param>
        /// <returns>A copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new MeanEclipticTrueEquinoxAxes(this, context);
        }

        #endregion

        #region DefinitionalObject Implementation

        /// <summary>
        /// Enumerates all dependencies of this instance.
        /// </summary>
        /// <param name="enumerator">The enumerator that is examining this object for dependencies.</param>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_initialAxes);
        }

        /// <summary>
        /// Computes the hash code for this instance based on its current definition.
        /// </summary>
        /// <returns>The hash code for this instance.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The fixed seed keeps this type's hash apart from other axes types that wrap the same
            // initial axes.
            return HashCode.Combine(664272379, GetDefinitionHashCode(m_initialAxes));
        }

        #endregion

        #region Evaluator Creation

        /// <summary>
        /// Creates an object to evaluate this instance.
        /// </summary>
        /// <remarks>This method is typically called automatically to create the evaluator returned by the
        /// <see cref="Axes.GetEvaluator()"/> method when no custom evaluator group is specified.  If you specify
        /// a custom evaluator group, you can create the evaluators directly by calling this method rather
        /// than using the <see cref="Axes.GetEvaluator(EvaluatorGroup)"/> overload that takes an
        /// <see cref="EvaluatorGroup"/> as a parameter.  By calling this method directly, you can manage
        /// the evaluators yourself and are responsible for disposing them when they are no longer needed.</remarks>
        /// <param name="group">The evaluator group that can be used to optimized the evaluator creation.
        /// Typically you will use the return value of
        /// <see cref="EvaluatorGroup.TakeAutoDisposalOwnership()"/> for this value.</param>
        /// <returns>The evaluator.</returns>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new System.ArgumentNullException("group");
            }

            // Going through the group lets evaluators be shared and disposed with the group
            // instead of each caller owning one.
            return group.CreateEvaluator<AxesEvaluator>(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator(group, m_initialAxes);
        }

        #endregion

        #region DefinitionalObject Overrides

        /// <include file='../../../Patterns/DefinitionalObject.cs.doc' path='docs/AreSameDefinition[@name="Parameter"]/*' />
        protected override bool CheckForSameDefinition(Axes other)
        {
            MeanEclipticTrueEquinoxAxes otherD = other as MeanEclipticTrueEquinoxAxes;

            // Two instances define the same axes only when both are this type and their initial
            // axes match by definition.
            return otherD != null && AreSameDefinition(m_initialAxes, otherD.m_initialAxes);
        }

        /// <include file='../../../Patterns/DefinitionalObject.cs.doc' path='docs/Freeze/*' />
        protected override void FreezeAggregatedObjects()
        {
            // The initial axes must freeze with this object, since the hash and definition
            // comparison depend on them.
            m_initialAxes.Freeze();
        }

        #endregion
        /// <summary>
        /// Builds a pure Z rotation by the nutation in longitude, so its availability, thread
        /// safety and time variation all come from the Earth nutation evaluator.
        /// </summary>
        private sealed class Evaluator : AxesEvaluator
        {
            private Axes m_definedIn;

            private MotionEvaluator<Nutation> m_evaluator;
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return CreateConstantDefinedIn(m_definedIn); }
            }
            public override bool IsThreadSafe
            {
                // Reports the nutation evaluator's thread safety, since that is the only state
                // used during evaluation.
                get { return m_evaluator.IsThreadSafe; }
            }
            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }
            public Evaluator(EvaluatorGroup group, Axes definedIn)
            {
                m_definedIn = definedIn;
                // The nutation model comes from the central bodies in the current context, so the
                // same axes can rotate differently under another context.
                m_evaluator = CentralBodiesFacet.GetFromContext().Earth.NutationModel.GetEvaluator(group);
            }

#pragma warning disable IDE0060

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                // The shared reference is copied first and then remapped, so a copy only reuses
                // the nutation evaluator when the context keeps it.
                m_evaluator = existingInstance.m_evaluator;
                UpdateEvaluatorReferences(context);
            }

#pragma warning restore IDE0060

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                Nutation nutation = m_evaluator.Evaluate(date);
                ElementaryRotation PN = new ElementaryRotation(AxisIndicator.Z, nutation.Longitude);
                return new UnitQuaternion(PN);
            }
            /// <summary>
            /// The rotation is treated as constant over time; derivative slots are allocated but
            /// left at their default values.
            /// </summary>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate x, int order)
            {
                Nutation nutation = m_evaluator.Evaluate(x);
                ElementaryRotation PN = new ElementaryRotation(AxisIndicator.Z, nutation.Longitude);

                // A non-positive order gets an empty derivative array, so a negative order never
                // reaches the array allocation.
                if (order > 0)
                {
                    Cartesian[] derivatives = new Cartesian[order];
                    return new Motion<UnitQuaternion, Cartesian>(new UnitQuaternion(PN), derivatives);
                }
                return new Motion<UnitQuaternion, Cartesian>(new UnitQuaternion(PN), new Cartesian[0]);
            }
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // This evaluator disposes the nutation evaluator it created, so the group must
                    // not hand the same instance to other owners.
                    m_evaluator.Dispose();
                }
            }
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }
            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }
        }
    }
}
