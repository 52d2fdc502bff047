/*
 * Holds the IAU-76 precession angles as an immutable value and turns them into an orientation.
 * Precession keeps zeta, z, theta and mean obliquity and compares by value.
 * MeanEquatorMeanEquinoxAxes wraps a set of initial axes. Its GetEvaluator has the group build an
 * Evaluator, which takes the Earth precession model from the current CentralBodiesFacet, evaluates
 * the angles at a date and combines three elementary rotations into a quaternion expressed in the
 * initial axes. Availability, thread safety and time variation all pass through from the
 * precession-model evaluator.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Represents the classical 3-2-3 IAU-76 precession angles.
    /// </summary>
    public sealed class Precession: IEquatable<Precession>
    {
        /// <summary>
        /// These are set only in the constructor and have no setters, so an instance never changes
        /// and its hash stays stable. Only zeta, z and theta feed the rotation below; mean
        /// obliquity takes part only in equality and hashing.
        /// </summary>
        private readonly Double m_zeta;
        private readonly Double m_z;
        private readonly Double m_theta;
        private readonly Double m_meanObliquity;

        public Double Zeta
        {
            get { return m_zeta; }
        }

        public Double Z
        {
            get { return m_z; }
        }

        public Double Theta
        {
            get { return m_theta; }
        }

        public Double MeanObliquity
        {
            get { return m_meanObliquity; }
        }

        public Precession(Double zeta, Double z, Double theta, Double meanObliquity)
        {
            m_zeta = zeta;
            m_z = z;
            m_theta = theta;
            m_meanObliquity = meanObliquity;
        }

        public bool Equals(Precession other)
        {
            // Uses double ==, so an instance holding a NaN angle is not equal to itself, while 0.0
            // and -0.0 compare equal.
            return m_zeta == other.m_zeta && m_z == other.m_z && m_theta == other.m_theta && m_meanObliquity == other.m_meanObliquity;
        }

        public override bool Equals(object obj)
        {
            Precession precession = obj as Precession;
            // The as cast yields null for any other type, so such objects compare unequal instead
            // of throwing.
            return !ReferenceEquals(precession, null) && Equals(precession);
        }

        public override int GetHashCode()
        {
            // Combines the four field hashes with XOR, so instances that are equal under Equals
            // get equal hashes.
            return m_zeta.GetHashCode() ^ m_z.GetHashCode() ^ m_theta.GetHashCode() ^ m_meanObliquity.GetHashCode();
        }

        public static bool operator ==(Precession left, Precession right)
        {
            // Equals(Precession) throws when other is null, so null operands are handled here
            // first.
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(Precession left, Precession right)
        {
            return !(left == right);
        }
    }

    //
    // This class creates axes that convert from a mean equator and equinox at a date to
    // the mean equator and equinox at a reference epoch. The technique is described in
    // Montenbruck and Gill on pages 21-22.
    //
    // Note that this class is internal because it does not really define anything. It
    // performs an operation from one set of axes to another. If it were changed to also have
    // a "FromIcrf" state, then it could be made public.
    //
    internal class MeanEquatorMeanEquinoxAxes : Axes
    {
        public MeanEquatorMeanEquinoxAxes(Axes initialAxes)
        {
            // The wrapped axes serve as the frame the evaluator reports in, and they drive
            // definition hashing, definition comparison, dependency enumeration and freezing.
            m_initialAxes = initialAxes;
        }

        protected MeanEquatorMeanEquinoxAxes(MeanEquatorMeanEquinoxAxes existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The copy context may replace the wrapped axes with their counterpart in the copied
            // graph.
            m_initialAxes = context.UpdateReference(existingInstance.m_initialAxes);
        }

        public override object Clone(CopyContext context)
        {
            return new MeanEquatorMeanEquinoxAxes(this, context);
        }

        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_initialAxes);
        }
        
        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The constant seed separates this type's hash from other axes that wrap the same
            // initial axes. Like CheckForSameDefinition, it depends only on the initial axes.
            return HashCode.Combine(1092455193, DefinitionalObject.GetDefinitionHashCode(m_initialAxes));
        }

        #region GetEvaluator

        /// <summary>
        /// Returns an <see cref="AxesEvaluator"/> that evaluates the orientation of this axes.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> which will contain the evaluator created by the object.</param>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator<AxesEvaluator>(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator(group, m_initialAxes);
        }

        //
        // Note that this class is primarily here to convert from one motion, IAU-76 precession,
        // into orientation.
        //
        private sealed class Evaluator : AxesEvaluator
        {
            /// <summary>
            /// This comes from the Earth's precession model, not from the wrapping axes' own state.
            /// </summary>
            private MotionEvaluator<Precession> m_evaluator;
            private Axes m_definedIn;

            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get
                {
                    // The orientation is always reported relative to the initial axes, with one
                    // frame covering all time.
                    return CreateConstantDefinedIn(m_definedIn);
                }
            }

            public override bool IsThreadSafe
            {
                get { return m_evaluator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            public Evaluator(EvaluatorGroup group, Axes definedIn)
            {
                m_definedIn = definedIn;
                // The facet is read when the evaluator is built, so the precession model in force
                // at that moment is the one used for every later evaluation.
                m_evaluator = CentralBodiesFacet.GetFromContext().Earth.PrecessionModel.GetEvaluator(group);
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                    
                // The original reference is copied first, and UpdateEvaluatorReferences then lets
                // the context substitute the evaluator it maps to.
                m_evaluator = existingInstance.m_evaluator;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            public override UnitQuaternion Evaluate(JulianDate date)
            {
                // compute the precession rotation
                Precession precession = m_evaluator.Evaluate(date);

                // Each angle becomes a rotation about a single axis. Zeta and z are negated and
                // theta is not. If all three angles are zero, every rotation is the identity and
                // Evaluate returns the identity quaternion.
                ElementaryRotation r1 = new ElementaryRotation(AxisIndicator.Third, -precession.Zeta);
                ElementaryRotation r2 = new ElementaryRotation(AxisIndicator.Second, precession.Theta);
                ElementaryRotation r3 = new ElementaryRotation(AxisIndicator.Third, -precession.Z);


                // The conjugate of a unit quaternion is its inverse, so this returns the reverse
                // of the r3·r2·r1 product.
                return (new UnitQuaternion(r3) * r2 * r1).Conjugate();
            }

            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate x, int order)
            {
                UnitQuaternion quaternion = Evaluate(x);

                // Precession rates are not computed. For order 2, the result holds two
                // angular-rate entries left at their default values. For order 0 or any negative
                // order, the result holds an empty array.
                if (order > 0)
                {
                    Cartesian[] angularRate = new Cartesian[order];
                    return new Motion<UnitQuaternion, Cartesian>(quaternion, angularRate);
                }
                return new Motion<UnitQuaternion, Cartesian>(quaternion, new Cartesian[0]);

            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Only a disposing call releases the precession-model evaluator that this
                    // evaluator holds.
                    m_evaluator.Dispose();
                }
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Availability is exactly that of the precession model. This axes adds no limits
                // of its own.
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }
        }

        #endregion

        protected override bool CheckForSameDefinition(Axes other)
        {
            MeanEquatorMeanEquinoxAxes axes = other as MeanEquatorMeanEquinoxAxes;
            // Two instances have the same definition only when both are this type and their
            // wrapped axes have the same definition.
            return (axes != null) && DefinitionalObject.AreSameDefinition(m_initialAxes, axes.m_initialAxes);
        }

        protected override void FreezeAggregatedObjects()
        {
            // Freezing this axes also freezes the initial axes it wraps, so the frame cannot
            // change afterwards.
            m_initialAxes.Freeze();
        }

        #region fields

        private Axes m_initialAxes;

        #endregion
    }
}
