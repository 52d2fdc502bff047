using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Represents the orientation of the True Equator True Equinox reference frame.
    /// </summary>
    internal class TrueEquatorTrueEquinoxAxes : Axes
    {
        /// <summary>
        /// The axes whose definition is used as this frame's parent: the evaluator reports them as
        /// DefinedIn, and they take part in hashing, equality, freezing and dependency enumeration.
        /// </summary>
        private Axes m_initialAxes;

        /// <summary>
        /// Constructor which allows the user to create a TrueEquatorTrueEquinoxAxes instance with the respect to the given Axes.
        /// </summary>
        /// <param name="initialAxes">The Axes in which the new axes instance will be specified.</param>
        public TrueEquatorTrueEquinoxAxes(Axes initialAxes)
        {
            // No null check is made here; a null value would only fail later, in Freeze or in the
            // hash.
            m_initialAxes = initialAxes; 
        }

        #region Protected methods

        /// <summary>Initializes a new instance as a copy of an existing instance.</summary>
        /// <param name="existingInstance">The existing instance to copy from.</param>
        /// <param name="context">The object to which we are copying.</param>
        protected TrueEquatorTrueEquinoxAxes(TrueEquatorTrueEquinoxAxes existingInstance, CopyContext context) :
            base(existingInstance, context)
        {
            // UpdateReference lets a copy made within one CopyContext share the clone of the
            // parent axes rather than the original.
            m_initialAxes = context.UpdateReference(existingInstance.m_initialAxes);  
        }

        /// <summary>
        /// Gets a copy of the TrueEquatorTrueEquinoxAxes instance.
        /// </summary>
        /// <param name="context">A context which has already been used to copy some objects.</param>
        /// <returns>Copy of the TrueEquatorTrueEquinoxAxes instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new TrueEquatorTrueEquinoxAxes(this, context);
        }

        /// <summary>
        /// The parent axes are this object's only dependency, so changing them changes the
        /// definition.
        /// </summary>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_initialAxes); 
        }

        /// <summary>
        /// The fixed constant tags the hash to this type, so two axes types with the same parent
        /// still hash differently.
        /// </summary>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            int hash = HashCode.Combine(1142536228, GetDefinitionHashCode(m_initialAxes));

            return hash;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            // The group hands back its existing evaluator for this definition where it has one,
            // and calls CreateEvaluator only when it does not.
            return group.CreateEvaluator(CreateEvaluator);
        }

        AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator(group, m_initialAxes);
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(Axes other)
        {
            // Only another TrueEquatorTrueEquinoxAxes can match, and only when its parent axes
            // have the same definition.
            TrueEquatorTrueEquinoxAxes otherAxes = other as TrueEquatorTrueEquinoxAxes;

            return (otherAxes != null)
                && AreSameDefinition(m_initialAxes, otherAxes.m_initialAxes);
        }

        /// <inheritdoc />
        protected override void FreezeAggregatedObjects()
        {
            // Freezing this object also freezes the parent axes, so the definition cannot change
            // through them afterwards.
            m_initialAxes.Freeze();
        }

        #endregion

        #region EvaluatorImplementation

        /// <summary>
        /// Gives the orientation as a single rotation about the first axis by the true obliquity,
        /// which is the mean obliquity plus the nutation in obliquity.
        /// </summary>
        private sealed class Evaluator : AxesEvaluator
        {
            private Axes m_definedIn;
            /// <summary>
            /// The precession and nutation evaluators come from the Earth models of the current
            /// context, not from the axes definition.
            /// </summary>
            private MotionEvaluator<Precession> m_precessionEvaluator;
            private MotionEvaluator<Nutation> m_nutationEvaluator;

            /// <inheritdoc />
            public override TimeIntervalCollection<Axes> DefinedInIntervals { get { return CreateConstantDefinedIn(m_definedIn); } }

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                // This evaluator has no mutable state of its own, so thread safety depends only on
                // the two wrapped evaluators.
                get
                {
                    // It's only the underlying evaluators we need to check on.
                    return ((Function<JulianDate, Precession>)m_precessionEvaluator).IsThreadSafe 
                        && ((Function<JulianDate, Nutation>)m_nutationEvaluator).IsThreadSafe;
                }
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                // The orientation is constant only when neither the precession nor the nutation
                // model changes with time.
                get { return m_precessionEvaluator.IsTimeVarying || m_nutationEvaluator.IsTimeVarying; }
            }

            /// <summary>
            /// Constructs a new instance.
            /// </summary>
            /// <param name="group">The evaluator group.</param>
            /// <param name="definedIn">The axes in which the OrientationOfAxes evaluator in defined.</param>
            public Evaluator(EvaluatorGroup group, Axes definedIn)
            {
                m_definedIn = definedIn;
                // The models are read from CentralBodiesFacet when the evaluator is built, so
                // later changes to the context do not reach an existing evaluator.
                m_precessionEvaluator = CentralBodiesFacet.GetFromContext().Earth.PrecessionModel.GetEvaluator(group);
                m_nutationEvaluator = CentralBodiesFacet.GetFromContext().Earth.NutationModel.GetEvaluator(group);
            }

            #region Protected methods

            /// <summary>
            /// Constructs a duplicate of the evaluator.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy.</param>
            /// <param name="context">A context which has already been used to copy some objects.</param>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                // These first take the original evaluators, and UpdateEvaluatorReferences then
                // swaps in their copies from the context.
                m_precessionEvaluator = existingInstance.m_precessionEvaluator;
                m_nutationEvaluator = existingInstance.m_nutationEvaluator;
                // Copied evaluators must be remapped through the context, or the clone would share
                // the original's evaluators.
                UpdateEvaluatorReferences(context);
            }

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_precessionEvaluator = context.UpdateReference(m_precessionEvaluator);
                m_nutationEvaluator = context.UpdateReference(m_nutationEvaluator);
            }

            #endregion

            #region Methods
            /// <inheritdoc />
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                Precession precession = ((Function<JulianDate, Precession>)m_precessionEvaluator).Evaluate(date);
                Nutation nutation = ((Function<JulianDate, Nutation>)m_nutationEvaluator).Evaluate(date);
                // Both angles come from the same date; the rotation is about the first axis only.
                var pn = new ElementaryRotation(AxisIndicator.First, precession.MeanObliquity + nutation.Obliquity);
                return new UnitQuaternion(pn);
            }

            /// <inheritdoc />
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate x, int order)
            {
                Precession precession = ((Function<JulianDate, Precession>)m_precessionEvaluator).Evaluate(x);
                Nutation nutation = ((Function<JulianDate, Nutation>)m_nutationEvaluator).Evaluate(x);
                // Same rotation as the single-date overload; the derivative request only affects
                // the length of the velocity array.
                ElementaryRotation pn = new ElementaryRotation(AxisIndicator.First, precession.MeanObliquity + nutation.Obliquity);

                if (order > 0)
                {
                    // The array has one entry per requested derivative order, and each entry is
                    // left as the default Cartesian value.
                    Cartesian[] angularVelocities = new Cartesian[order]; 

                    return new Motion<UnitQuaternion, Cartesian>(
                        new UnitQuaternion(pn),
                        angularVelocities);
                }

                // An order of zero or below returns the rotation with an empty derivative array.
                return new Motion<UnitQuaternion, Cartesian>(new UnitQuaternion(pn), new Cartesian[0]);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>Releases the unmanaged resources used by the evaluator and optionally releases the managed resources.</summary>
            /// <param name="disposing">
            /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
            /// </param>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2215:DisposeMethodsShouldCallBaseClassDispose")]
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Both wrapped evaluators are owned by this evaluator and are disposed with
                    // it.
                    m_nutationEvaluator.Dispose();
                    m_precessionEvaluator.Dispose();
                }
            } 

            #endregion

            #region EvaluatorMembers

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // A date is usable only where both models have data, hence the intersection.
                return m_nutationEvaluator.GetAvailabilityIntervals(consideredIntervals)
                    .Intersect(m_precessionEvaluator.GetAvailabilityIntervals(consideredIntervals));

            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_nutationEvaluator.IsAvailable(date) && m_precessionEvaluator.IsAvailable(date);
            } 

            #endregion
        }

        #endregion
    }
}
