/*
 * Defines a point whose position over time comes from a CartesianParameter, expressed in a chosen
 * ReferenceFrame. Both settings can be changed until the object is frozen. Cloning passes each one
 * through the copy context, and definitional equality and hashing are built from the pair.
 * GetEvaluator gives the evaluator group a callback together with the parameter and frame, and the
 * group decides when to invoke it. The nested evaluator forwards evaluation, availability queries
 * and disposal to the parameter's own evaluator, and it reports the frame through a defined-in
 * collection built once.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Represents a set of Cartesian coordinates consisting of a Cartesian parameter and a reference frame in
    /// which it is defined.
    /// </summary>
    public class ParameterizedPoint : Point
    {
        /// <summary>
        /// Gets or sets the Reference frame property.
        /// </summary>
        public ReferenceFrame ReferenceFrame
        {
            get { return m_frame; }
            set
            {
                // The frozen check runs before the assignment, so a frozen point throws with its
                // frame unchanged.
                ThrowIfFrozen();
                m_frame = value;
            }
        }

        /// <summary>
        /// Gets or sets the cartesian parameter.
        /// </summary>
        public CartesianParameter Parameter
        {
            get { return m_parameter; }
            set
            {
                ThrowIfFrozen();
                m_parameter = value;
            }
        }

        #region Construction
        /// <summary>
        /// Initializes a new instance of the class from a vector in a given frame.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="referenceFrame">The reference frame.</param>
        public ParameterizedPoint(CartesianParameter parameter, ReferenceFrame referenceFrame)
        {
            m_parameter = parameter;
            m_frame = referenceFrame;
        }

        /// <summary>
        /// ParameterizedPoint constructor used during cloning operations.
        /// </summary>
        /// <param name="existingInstance">The original object that is being cloned.</param>
        /// <param name="context">Controls how the cloning operation is performed.</param>
        protected ParameterizedPoint(ParameterizedPoint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // UpdateReference lets the copy context decide whether the clone shares the original
            // frame and parameter or receives replacements for them.
            m_frame = context.UpdateReference(existingInstance.m_frame);
            m_parameter = context.UpdateReference(existingInstance.m_parameter);
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new ParameterizedPoint(this, context);
        }
        #endregion

        #region Equality
        /// <inheritdoc />
        protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
        {
            // Only the frame is enumerated as a dependency here; the parameter is not passed to
            // the enumerator.
            enumerator.Enumerate(m_frame);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            // The fixed seed is combined with the definition hashes of the parameter and the
            // frame, so points with the same definition produce the same hash.
            return HashCode.Combine(
                -819017563,
                DefinitionalObject.GetDefinitionHashCode(m_parameter),
                DefinitionalObject.GetDefinitionHashCode(m_frame));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(Point other)
        {
            // The parameter is compared by reference identity and the frame by definition, so two
            // distinct parameter instances never count as the same definition, even if they are
            // equivalent.
            ParameterizedPoint sameTypePoint = other as ParameterizedPoint;
            return sameTypePoint != null &&
                   ReferenceEquals(sameTypePoint.m_parameter, m_parameter) &&
                   AreSameDefinition(m_frame, sameTypePoint.m_frame);
        }
        #endregion

        #region Evaluator Implement

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is <see langword="null"/></exception>
        public override PointEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            // The group passes the parameter and frame given here into CreateEvaluator, so the
            // callback uses these arguments rather than reading the fields again.
            PointEvaluator cachedEvaluator =
                group.CreateEvaluator(
                    new EvaluatorGroup.Callback2<PointEvaluator, CartesianParameter, ReferenceFrame>(CreateEvaluator),
                    m_parameter,
                    m_frame);
            return cachedEvaluator;
        }

        private PointEvaluator CreateEvaluator(EvaluatorGroup group, CartesianParameter parameter, ReferenceFrame frame)
        {
            return new ParameterEvaluator(group, parameter, frame);
        }

        private sealed class ParameterEvaluator : PointEvaluator
        {
            public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
            {
                // Returns the collection built once in the constructor from the frame, rather than
                // building a new one on each call.
                get { return m_frame; }
            }

            public override bool IsThreadSafe
            {
                // Thread safety is inherited entirely from the wrapped parameter evaluator.
                get { return m_parameterEvaluator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                // Reports time-varying unconditionally, whatever the parameter evaluator reports.
                get { return true; }
            }

            public ParameterEvaluator(EvaluatorGroup group, CartesianParameter parameter, ReferenceFrame frame)
            {
                // The parameter evaluator is obtained from the same group, so it belongs to the
                // same evaluator set as this one.
                m_parameterEvaluator = parameter.GetEvaluator(group);
                m_frame = CreateConstantDefinedIn(frame);
            }

            public ParameterEvaluator(ParameterEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // We don't deep clone the parameter evaluator because it is allowed to be shared. 
                m_parameterEvaluator = existingInstance.m_parameterEvaluator;

                m_frame = context.UpdateReference(existingInstance.m_frame);
                // The shared parameter evaluator is copied first, then remapped through the
                // context so that a clone can point at a replacement that the context supplies.
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_parameterEvaluator = context.UpdateReference(m_parameterEvaluator);
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                // Only the zeroth-order value of the parameter's motion is returned.
                return m_parameterEvaluator.Evaluate(date).Value;
            }

            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                // The requested order is not passed on; the caller receives whatever motion the
                // parameter evaluator produces.
                return m_parameterEvaluator.Evaluate(date);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_parameterEvaluator.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(
                TimeIntervalCollection consideredIntervals)
            {
                return m_parameterEvaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            public override object Clone(CopyContext context)
            {
                return new ParameterEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The parameter evaluator is disposed only on an explicit dispose, not during
                    // finalization.
                    m_parameterEvaluator.Dispose();
                }
            }

            /// <summary>
            /// Returns itself rather than a caching wrapper.
            /// </summary>
            public override IEvaluator GetCachingWrapper()
            {
                // For PositionParameterized points, there is no need to cache, since everything
                // comes from the caching interval collection and cached position.
                return this;
            }

            /// <summary>
            /// The full namespace is needed because the name of this nested class,
            /// ParameterEvaluator, hides the generic Infrastructure type.
            /// </summary>
            private VALLELOR.Foundation.Infrastructure.ParameterEvaluator<Motion<Cartesian>> m_parameterEvaluator;
            private readonly TimeIntervalCollection<ReferenceFrame> m_frame;
        }
        #endregion

        #region Private Data
        private CartesianParameter m_parameter;
        private ReferenceFrame m_frame;
        #endregion
    }
}
