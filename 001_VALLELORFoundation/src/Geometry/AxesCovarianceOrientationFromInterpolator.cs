/*
 * Supplies an Axes whose orientation is read from a covariance size-and-orientation interpolator.
 * GetEvaluator checks that the interpolator and its DefinedInAxes are set, then has the evaluator
 * group call CreateEvaluator, which wraps the interpolator's own evaluator in the nested
 * OrientationEvaluator. That evaluator passes availability, thread-safety and time-variation
 * questions through to the interpolator's evaluator. On each evaluation it turns the covariance
 * motion into a unit-quaternion motion: the conjugated rotation plus the inverted rotation
 * derivatives.
 */
using System;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Creates an <see cref="Axes"/> instance based on a <see
    /// cref="Covariance3By3SizeAndOrientationInterpolator"/>.
    /// </summary>
    internal class AxesCovarianceOrientationFromInterpolator : Axes
    {
        /// <summary>
        /// Source of all orientation data; it may be null until set, but GetEvaluator refuses to
        /// build an evaluator while it is null.
        /// </summary>
        private Covariance3By3SizeAndOrientationInterpolator m_interpolator;
        /// <summary>
        /// Gets or sets the orientation interpolator that has the orientation information about
        /// this instance.
        /// </summary>
        public Covariance3By3SizeAndOrientationInterpolator Interpolator
        {
            get
            {
                return m_interpolator;
            }
            set
            {

                // Once the object is frozen the interpolator can no longer be swapped.
                ThrowIfFrozen();
                m_interpolator = value;
            }
        }
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public AxesCovarianceOrientationFromInterpolator()
        {
        }

        /// <summary>
        /// Creates a new clone copy of this instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to be copied.</param>
        /// <param name="context">Contains information about data structures that have already been cloned</param>
        protected AxesCovarianceOrientationFromInterpolator(
            AxesCovarianceOrientationFromInterpolator existingInstance,
            CopyContext context)
            : base(existingInstance, context)
        {
            // The reference goes through the copy context, so an interpolator that was already
            // cloned elsewhere in the same copy is reused rather than duplicated.
            m_interpolator = context.UpdateReference(existingInstance.m_interpolator);
        }

        /// <summary>
        /// Creates a new instance from the specified orientation interpolator.
        /// </summary>
        /// <param name="interpolator">The orientation interpolator that has the orientation
        /// information about this instance.</param>
        public AxesCovarianceOrientationFromInterpolator(
            Covariance3By3SizeAndOrientationInterpolator interpolator)
        {
            m_interpolator = interpolator;
        }
        
        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new AxesCovarianceOrientationFromInterpolator(this, context);
        }
        /// <inheritdoc />
        protected override bool CheckForSameDefinition(Axes other)
        {
            AxesCovarianceOrientationFromInterpolator conv =
                other as AxesCovarianceOrientationFromInterpolator;
                // Two instances match only when both are this type and their interpolators have
                // the same definition.
                return conv != null && AreSameDefinition(m_interpolator, conv.m_interpolator);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The interpolator is the only input to this hash, which keeps it consistent with
            // CheckForSameDefinition; the fixed constant is mixed in with it.
            return HashCode.Combine(
                1921606516,
                GetDefinitionHashCode(m_interpolator));
        }

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfAxesDerivedObject(
            DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_interpolator);
        }

        /// <inheritdoc />
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // Both checks run before the group is asked for an evaluator, so a missing
            // interpolator or defined-in axes is reported by property name.
            if (m_interpolator == null)
            {
                throw new PropertyInvalidException("Interpolator",
                    PropertyInvalidException.PropertyCannotBeNull);
            }
            if (m_interpolator.DefinedInAxes == null)
            {
                throw new PropertyInvalidException("Interpolator.DefinedInAxes",
                    PropertyInvalidException.PropertyCannotBeNull);
            }
            // The group is given the factory and passes a group back into it, so the
            // interpolator's evaluator is built in that group too.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // The defined-in axes are read here, once, and do not change for the life of the
            // evaluator.
            return new OrientationEvaluator(m_interpolator.GetEvaluator(group),
                m_interpolator.DefinedInAxes);
        }

        private class OrientationEvaluator : AxesEvaluator
        {
            private MotionEvaluator<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>
                m_interpolator;
            private TimeIntervalCollection<Axes> m_definedIn;

            /// <inheritdoc />
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return m_definedIn; }
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                get { return m_interpolator.IsTimeVarying; }
            }

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                get { return m_interpolator.IsThreadSafe; }
            }


            /// <summary>
            /// Creates a new instance.
            /// </summary>
            /// <param name="interpolator">The interpolator.</param>
            /// <param name="definedIn"> The defined-in axes.</param>
            public OrientationEvaluator(MotionEvaluator<Covariance3By3SizeAndOrientation,
                Covariance3By3Derivative> interpolator,
                Axes definedIn)
            {
                m_interpolator = interpolator;
                // The defined-in axes are stored as a constant interval collection, so
                // DefinedInIntervals hands back the same collection each time.
                m_definedIn = CreateConstantDefinedIn(definedIn);
            }

            /// <summary>
            /// Creates a new instance as a copy of the <paramref name="existingInstance" />.
            /// </summary>
            /// <param name="existingInstance">The existing instance.</param>
            /// <param name="context">Contains information about data structures that have already been
            /// cloned</param>
            private OrientationEvaluator(OrientationEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The defined-in collection is mapped through the context, while the interpolator
                // evaluator is first copied as is and then remapped by UpdateEvaluatorReferences;
                // it must be assigned before that call, which reads it.
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                m_interpolator = existingInstance.m_interpolator;

                UpdateEvaluatorReferences(context);
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_interpolator.IsAvailable(date);
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(
                TimeIntervalCollection consideredIntervals)
            {
                return m_interpolator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_interpolator= context.UpdateReference(m_interpolator);
            }

            /// <inheritdoc />
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate time, int order)
            {
                // The requested order is passed on unchanged; the result's own Order may differ
                // and is what the loop below checks.
                Motion<Covariance3By3SizeAndOrientation,
                    Covariance3By3Derivative> motion = m_interpolator.Evaluate(time, order);

                // Counts the leading rotation derivatives that are defined, stopping at the first
                // undefined one. For example, with motion.Order 2, motion[1] defined and motion[2]
                // undefined, order2 ends at 2 and one derivative is kept; with motion.Order 0 the
                // loop never runs and none are kept.
                int order2 = 1;
                while (order2 <= motion.Order &&
                    !motion[order2].RotationDerivative.IsUndefined)
                {
                    ++order2;
                }

                // The array has order2 - 1 entries, one for each defined derivative of order 1 and
                // up.
                Cartesian[] orderArray = new Cartesian[order2 - 1];
                for (int i = 1; i < order2; ++i)
                {
                    orderArray[i - 1] = motion[i].RotationDerivative.Invert();
                }

                // Conjugating the unit quaternion gives the reverse rotation; the inverted
                // derivatives are stored to go with it.
                return new Motion<UnitQuaternion, Cartesian>(
                    motion.Value.Rotation.Conjugate(), orderArray);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new OrientationEvaluator(this, context);
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Only the interpolator evaluator is released, and only when managed resources
                    // are being disposed.
                    m_interpolator.Dispose();
                }
            }
        }
    }
}
