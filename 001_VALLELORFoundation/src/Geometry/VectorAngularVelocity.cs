using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using System;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Represents the angular velocity of one set of axes relative to a reference axes.
    /// The framework uses the right-hand rule when discussing the sign of the angular velocity.
    /// </summary>
    /// <remarks>
    /// The framework always uses the right-hand rule when discussing the sign of the angular velocity.
    /// The right-hand rule states that when you point your right thumb along the angular velocity vector,
    /// the direction that the fingers curl is the direction of rotation.
    /// </remarks>
    public class VectorAngularVelocity : Vector
    {
        #region Fields

        /// <summary>
        /// Exposed as RotatingAxes; holds the axes whose rotation is measured against
        /// m_referenceAxes.
        /// </summary>
        private Axes m_axes;
        private Axes m_referenceAxes;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the axes.
        /// </summary>
        public Axes RotatingAxes
        {
            get { return m_axes; }
            // Checked before assigning, so a frozen instance keeps its axes.
            set { ThrowIfFrozen(); m_axes = value; }
        }

        /// <summary>
        /// Gets or sets the reference axes.
        /// </summary>
        public Axes ReferenceAxes
        {
            get { return m_referenceAxes; }
            set { ThrowIfFrozen(); m_referenceAxes = value; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorAngularVelocity"/> class.
        /// </summary>
        public VectorAngularVelocity()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorAngularVelocity"/> class.
        /// </summary>
        /// <param name="rotatingAxes">The rotating axes.</param>
        /// <param name="referenceAxes">The reference axes.</param>
        public VectorAngularVelocity(Axes rotatingAxes, Axes referenceAxes)
        {
            // Neither axes is checked for null here; a missing one is reported when an evaluator
            // is created.
            m_axes = rotatingAxes;
            m_referenceAxes = referenceAxes;
        }

        #region DeepCopy
        /// <summary>
        /// Initializes a new instance of the <see cref="VectorAngularVelocity"/> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">The context to use when copying the instance.</param>
        protected VectorAngularVelocity(VectorAngularVelocity existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Each axes goes through the context, which decides whether the copy shares it or gets
            // its own.
            m_axes = context.UpdateReference(existingInstance.m_axes);
            m_referenceAxes = context.UpdateReference(existingInstance.m_referenceAxes);
        }

        /// <summary>
        /// Creates a duplicate of this instance.
        /// </summary>
        /// <param name="context">A context object that indicates how copying should be done.
        /// Warning: Not all object copying will work properly with every possible CopyContext.
        /// Please see the documentation for the various CopyContext objects, such as CopyForAnotherThread.
        /// </param>
        /// <returns>A copy of this instance. The returned value
        /// is typed as object and can be cast back to what ever type of object is being copied.</returns>
        public override object Clone(CopyContext context)
        {
            return new VectorAngularVelocity(this, context);
        }

        /// <summary>
        /// Enumerate dependencies -- that is, component parts of this object that are also
        /// DefinitionalObjects -- for a type derived from Vector.
        /// </summary>
        /// <remarks>
        /// This method should call enumerator.Enumerate(item) once for each component part of this object.
        /// The ordering of the parts should not change once it has been defined for a class.
        /// In addition, if there are any important flags (beyond the definition)
        /// that should be used to differentiate between instances, these flags
        /// should also be enumerated with additional calls to enumerator.Enumerate
        /// </remarks>
        /// <param name="enumerator">The enumerator to use to enumerate dependencies.</param>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            // Rotating axes first, then reference. The hash and the definition comparison below
            // use the same pairing, and this order should stay fixed.
            enumerator.Enumerate(m_axes);
            enumerator.Enumerate(m_referenceAxes);
        }

        /// <summary>
        /// Computes the new definition hash code for this instance, which identifies the
        /// hash code for this instance, without considering anything except for the current
        /// hash code. For performance reasons, it is best to determine the hash code
        /// simply by combining the hash codes of everything that has been enumerated
        /// in EnumerateDependencies.
        /// </summary>
        /// <returns>An integer that can be used to combine with other hash codes.</returns>
        protected override int
            ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            // Combines the two axes in the same order as they are enumerated, and the combination
            // depends on that order. The leading integer is a fixed per-type seed.
            return HashCode.Combine(
                1777671921,
                GetDefinitionHashCode(m_axes),
                GetDefinitionHashCode(m_referenceAxes));
        }

        /// <summary>
        /// When overridden in a derived class, determines whether or not another <see cref="DefinitionalObject"/> is the same definition as this instance.
        /// </summary>
        /// <param name="other">The other definitional object to compare.</param>
        /// <returns><see langword="true"/> if the two definitional objects are the same, <see langword="false"/> otherwise.</returns>
        /// <remarks><paramref name="other"/> has already been guaranteed to be non-<see langword="null"/> by the base method.
        /// It also has been guaranteed to be a different instance than this instance -- that is, references are not equal.</remarks>
        protected override bool
            CheckForSameDefinition(Vector other)
        {
            var typed = other as VectorAngularVelocity;
            // Axes are compared in their roles, not interchangeably. An instance with rotating and
            // reference axes swapped is a different definition.
            return (typed != null) &&
                   AreSameDefinition(m_axes, typed.m_axes) &&
                   AreSameDefinition(m_referenceAxes, typed.m_referenceAxes);
        }

        #endregion

        #region VectorAngularVelocity.Evaluator

        /// <summary>
        /// Evaluates the angular velocity as the first derivative of the transformation between the
        /// two axes. It keeps no cache of its own and defers thread safety, time variation and
        /// availability to that transformation.
        /// </summary>
        private sealed class Evaluator : VectorEvaluator
        {
            #region Properties

            /// <inheritdoc />
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return m_axes.DefinedInIntervals; }
            }

            /// <summary>
            /// Gets a value indicating whether this instance is thread safe.
            /// If this instance is not safe, then it just needs to be cloned for thread-safety.
            /// </summary>
            /// <value>Indicates the thread safety of this instance.</value>
            public override bool IsThreadSafe
            {
                // Thread safety is taken from the transformation evaluator; this class adds no
                // mutable state of its own.
                get { return m_axes.IsThreadSafe; }
            }

            /// <summary>
            /// Determines if this evaluator ever changes with time.
            /// </summary>
            public override bool IsTimeVarying
            {
                get { return m_axes.IsTimeVarying; }
            }

            #endregion

            public Evaluator(EvaluatorGroup group, VectorAngularVelocity vector)
            {
                // The transformation runs from ReferenceAxes to RotatingAxes; its first derivative
                // is the angular velocity returned below.
                m_axes = GeometryTransformer.GetAxesTransformation(vector.ReferenceAxes,
                                                                   vector.RotatingAxes, group);
            }

            #region CopyMethods

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // Copied first so that UpdateEvaluatorReferences can pass it through the context,
                // which may replace it with a clone.
                m_axes = existingInstance.m_axes;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the evaluators found within this evaluator.
            /// </summary>
            /// <param name="context">The CopyContext to use to clone
            /// the dependent evaluators.</param>
            /// <remarks>
            /// This method is not thread-safe; it is called while the copy of this evaluator
            /// is being constructed.
            /// </remarks>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_axes = context.UpdateReference(m_axes);
            }

            /// <summary>
            /// Clones this instance so that it is thread-safe.
            /// </summary>
            /// <param name="context">The context that contains all of
            /// the required thread-safe evaluators and caches required to clone this instance.</param>
            /// <returns>The cloned object.</returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            #endregion

            /// <inheritdoc />
            public override Cartesian Evaluate(JulianDate date)
            {
                var data = m_axes.Evaluate(date, 1);
                // An order below 1 means the axes supplied orientation only, with no rate, so
                // there is no angular velocity to return.
                if (data.Order < 1)
                    throw new DataUnavailableException(CoreLocalization.AxesVelocityInfoNotFound);

                return data.FirstDerivative;
            }

            /// <inheritdoc />
            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                // The velocity's nth derivative is the transformation's derivative of order n + 1,
                // so one extra order is requested.
                var data = m_axes.Evaluate(date, order + 1);
                if (data.Order < 1)
                    throw new DataUnavailableException(CoreLocalization.AxesVelocityInfoNotFound);

                // Clamps to what was delivered. For example, order 2 asks for 3; if data.Order is
                // 2, order becomes 1 and the results hold data[1] and data[2].
                order = Math.Min(order, data.Order - 1);

                Cartesian[] results = new Cartesian[order + 1];
                // Shifted by one: result index i takes derivative i + 1 of the transformation.
                for (int i = 0; i <= order; ++i)
                    results[i] = data[i + 1];

                return new Motion<Cartesian>(results);
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_axes.IsAvailable(date);
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_axes.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Releases managed resources used by this class.  This method is called to manage the
            /// disposal of any resources that have been wrapped or encapsulated by a deriving class.
            /// No unmanaged resources are released in the base class implementation.
            /// </summary>
            /// <param name="disposing">Specifies the dispose type.  If true, then dispose
            /// of all the managed resources if no overriden finalize method is present on this type.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing && m_axes != null)
                {
                    // Disposing this evaluator also disposes the transformation evaluator it
                    // holds.
                    m_axes.Dispose();
                }
            }

            #region Fields

            private AxesEvaluator m_axes;

            #endregion
        }

        /// <summary>
        /// Returns an instance of an Evaluator used in computing the data contained in this instance.
        /// </summary>
        /// <param name="group">The group to use for caching.</param>
        /// <returns>An evaluator that computes the angular velocity vector.</returns>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // A null group throws before any evaluator is built.
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // The axes are checked only when an evaluator is built, so an instance may hold null
            // axes until then.
            if (m_axes == null)
                throw new PropertyInvalidException("RotatingAxes", PropertyInvalidException.PropertyCannotBeNull);

            if (m_referenceAxes == null)
                throw new PropertyInvalidException("ReferenceAxes", PropertyInvalidException.PropertyCannotBeNull);

            return new Evaluator(group, this);
        }

        #endregion
    }
}
