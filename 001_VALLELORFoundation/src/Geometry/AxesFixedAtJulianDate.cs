using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    ///     Defines a set of <see cref="Axes" /> by fixing a specific axes with respect to another at a given date.
    /// </summary>
    public class AxesFixedAtJulianDate : Axes
    {
        private Axes m_fixedAxes;
        private Axes m_fixedWithRespectTo;
        private JulianDate m_fixedAt;

        /// <summary>
        ///     Gets or sets the axes to be fixed.
        /// </summary>
        /// <value>The axes to be fixed.</value>
        /// <exception cref="DefinitionalObjectFrozenException">
        ///     <see cref="DefinitionalObject.IsFrozen" /> is <see langword="true" />.
        /// </exception>
        public Axes FixedAxes
        {
            get { return m_fixedAxes; }
            set
            {
                ThrowIfFrozen();
                m_fixedAxes = value;
            }
        }

        /// <summary>
        ///     Gets or sets the axes with respect to which the axes is to be fixed.
        /// </summary>
        /// <value>The axes to fix at.</value>
        /// <exception cref="DefinitionalObjectFrozenException">
        ///     <see cref="DefinitionalObject.IsFrozen" /> is <see langword="true" />.
        /// </exception>
        public Axes FixedWithRespectTo
        {
            get { return m_fixedWithRespectTo; }
            set
            {
                ThrowIfFrozen();
                m_fixedWithRespectTo = value;
            }
        }

        /// <summary>
        ///     Gets or sets the <see cref="JulianDate" /> at which the orientation of the axes is fixed.
        /// </summary>
        /// <value>The date at which the axes orientation is fixed.</value>
        /// <exception cref="DefinitionalObjectFrozenException">
        ///     <see cref="DefinitionalObject.IsFrozen" /> is <see langword="true" />.
        /// </exception>
        public JulianDate FixedAt
        {
            get { return m_fixedAt; }
            set
            {
                ThrowIfFrozen();
                m_fixedAt = value;
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="AxesFixedAtJulianDate" /> class.
        /// </summary>
        public AxesFixedAtJulianDate()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="AxesFixedAtJulianDate" /> class.
        /// </summary>
        /// <param name="fixedAxes">The axes to be fixed.</param>
        /// <param name="fixedWithRespectTo">The axes with respect to which the axes is to be fixed.</param>
        /// <param name="fixedAt">The date at which the orientation of the axes is fixed.</param>
        public AxesFixedAtJulianDate(Axes fixedAxes, Axes fixedWithRespectTo, JulianDate fixedAt)
        {
            m_fixedAxes = fixedAxes;
            m_fixedWithRespectTo = fixedWithRespectTo;
            m_fixedAt = fixedAt;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="AxesFixedAtJulianDate" /> class as a copy of an existing
        ///     instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        ///     An object that keeps track of references to avoid infinite recursion as the
        ///     object hierarchy is copied.
        /// </param>
        protected AxesFixedAtJulianDate(AxesFixedAtJulianDate existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_fixedAxes = context.UpdateReference(existingInstance.m_fixedAxes);
            m_fixedWithRespectTo = context.UpdateReference(existingInstance.m_fixedWithRespectTo);
            // The date is not a definitional object, so it is copied as is and not remapped
            // through the context.
            m_fixedAt = existingInstance.m_fixedAt;
        }

        /// <summary>
        ///     Creates a copy of the current instance.
        /// </summary>
        /// <param name="context">
        ///     An object that keeps track of references to avoid infinite recursion as the
        ///     object hierarchy is copied.
        /// </param>
        /// <returns>A copy of the current instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new AxesFixedAtJulianDate(this, context);
        }

        /// <summary>
        ///     Enumerates the dependencies of this <see cref="AxesFixedAtJulianDate" />.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator.</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="enumerator" /> is <see langword="null" />.
        /// </exception>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            // FixedAt is not enumerated because it is a value. It still takes part in the hash and
            // CheckForSameDefinition.
            enumerator.Enumerate(m_fixedAxes);
            enumerator.Enumerate(m_fixedWithRespectTo);
        }

        /// <summary>
        ///     Computes the hash code of the current definition of this <see cref="AxesFixedAtJulianDate" />.
        /// </summary>
        /// <returns>The computed hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            return HashCode.Combine(
                1492598765,
                DefinitionalObject.GetDefinitionHashCode(m_fixedAxes),
                DefinitionalObject.GetDefinitionHashCode(m_fixedWithRespectTo),
                m_fixedAt.GetHashCode());
        }

        /// <summary>
        ///     Checks for equivalent definition to <paramref name="other" />.
        /// </summary>
        /// <param name="other">The other instance to check against.</param>
        /// <returns><see langword="true" /> if the specified <paramref name="other" /> is of the same type and has the same mutable definition
        /// as this instance, <see langword="false" /> otherwise.</returns>
        protected override bool CheckForSameDefinition(Axes other)
        {
            var castedOther = other as AxesFixedAtJulianDate;
            // The date is compared first, so differing dates return false before the axes
            // definitions are compared.
            return castedOther != null && m_fixedAt.IsIdentical(castedOther.m_fixedAt)
                   && DefinitionalObject.AreSameDefinition(m_fixedAxes, castedOther.m_fixedAxes)
                   && DefinitionalObject.AreSameDefinition(m_fixedWithRespectTo, castedOther.m_fixedWithRespectTo);
        }

        /// <summary>
        ///     Gets the transformation evaluator used by this axes.
        /// </summary>
        /// <param name="group">The evaluator group to use.</param>
        /// <returns>The evaluator.</returns>
        /// <exception cref="PropertyInvalidException">
        ///     <see cref="FixedAxes" /> is <see langword="null"/>.
        /// </exception>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null) {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Only FixedAxes is required. When FixedWithRespectTo is null, the orientation of
            // FixedAxes is taken relative to whatever axes its own evaluator is defined in.
            if (m_fixedAxes == null) {
                throw new PropertyInvalidException("FixedAxes", PropertyInvalidException.PropertyCannotBeNull);
            }

            AxesEvaluator transformEvaluator;
            if (m_fixedWithRespectTo == null) {
                transformEvaluator = m_fixedAxes.GetEvaluator(group);
            }
            else {
                transformEvaluator = GeometryTransformer.GetAxesTransformation(
                    m_fixedWithRespectTo, m_fixedAxes, group);
            }

            // The transformation is evaluated only once, here, and is not kept by the returned
            // evaluator, so the group is told to stop tracking it.
            group.ForgetDependency(transformEvaluator);

            // The orientation is sampled only at FixedAt. The resulting axes carry this one
            // rotation at every date.
            UnitQuaternion epoch = transformEvaluator.Evaluate(m_fixedAt);

            TimeInterval<Axes> evalInterval = transformEvaluator.DefinedInIntervals.FindIntervalContainingDate(m_fixedAt);
            // The date must fall inside one of the transformation's defined-in intervals, because
            // those axes become the parent of the fixed offset.
            if (evalInterval == null) {
                throw new DataUnavailableException(CoreLocalization.NotDefinedAtFixedAtJulianDate);
            }

            // The offset is anchored to the axes the quaternion was computed in at FixedAt, so the
            // rotation and its parent axes match.
            Axes axesFixedAt = evalInterval.Data;
            var axesFixedOffset = new AxesFixedOffset(axesFixedAt, epoch);
            return axesFixedOffset.GetEvaluator(group);
        }
    }
}
