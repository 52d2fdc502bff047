using System;

using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A vector computed by differentiating the <see cref="AngularVelocity"/> <see cref="Vector"/> along
    /// the <see cref="RotatingAxes"/> with respect to the <see cref="ReferenceAxes"/>.
    /// </summary>
    public class VectorAngularAcceleration : Vector
    {
        /// <summary>
        /// Holds the rotating axes exposed as RotatingAxes.
        /// </summary>
        private Axes m_axes;
        private Axes m_referenceAxes;

        #region Construction and Destruction

        /// <summary>
        /// Creates a new default instance.
        /// </summary>
        public VectorAngularAcceleration()
        { }

        /// <summary>
        /// Creates a new instance using the specified parameters.
        /// </summary>
        /// <param name="rotatingAxes">The rotating axes.</param>
        /// <param name="referenceAxes">The reference axes.</param>
        public VectorAngularAcceleration(Axes rotatingAxes, Axes referenceAxes)
        {
            // Neither axes is checked for null here; a missing axes is only rejected when an
            // evaluator is created.
            m_axes = rotatingAxes;
            m_referenceAxes = referenceAxes;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the rotating axes whose angular acceleration along the <see cref="ReferenceAxes"/>
        /// to compute.
        /// </summary>
        /// <value>
        /// The rotating axes.
        /// </value>
        /// <exception cref="System.InvalidOperationException">The object's definition is frozen.</exception>
        public Axes RotatingAxes
        {
            get { return m_axes; }
            set
            {
                // The check comes before the assignment, so a frozen definition keeps its axes
                // when the setter throws.
                ThrowIfFrozen();
                m_axes = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference axes used to compute the angular acceleration of the <see cref="RotatingAxes"/>.
        /// </summary>
        /// <value>
        /// The reference axes.
        /// </value>
        /// <exception cref="System.InvalidOperationException">The object's definition is frozen.</exception>
        public Axes ReferenceAxes
        {
            get { return m_referenceAxes; }
            set
            {
                // The check comes before the assignment, so a frozen definition keeps its axes
                // when the setter throws.
                ThrowIfFrozen();
                m_referenceAxes = value;
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">The copy context.</param>
        protected VectorAngularAcceleration(VectorAngularAcceleration existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Both axes are remapped through the context, so a copy made together with its axes
            // refers to the copied axes.
            m_axes = context.UpdateReference(existingInstance.m_axes);
            m_referenceAxes = context.UpdateReference(existingInstance.m_referenceAxes);
        }

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        /// <param name="context">The context to use when copying this instance.</param>
        /// <returns>The copy.</returns>
        public override object Clone(CopyContext context)
        {
            return new VectorAngularAcceleration(this, context);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Enumerates all dependendencies (other <see cref="IEquatableDefinition"/> objects required to completely define
        /// this object) in the <paramref name="enumerator"/>.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            // Both axes define this vector, so both must be enumerated for dependency tracking to
            // see changes to either.
            enumerator.Enumerate(m_axes);
            enumerator.Enumerate(m_referenceAxes);
        }

        /// <summary>
        /// Overriden in subclasses to return a hash code based on the values set on the instance.
        /// </summary>
        /// <returns>A hash code computed from all values on the instance that participate in definition
        /// equivalence checks.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            // Must use the same fields as CheckForSameDefinition, namely the two axes, so that
            // equal definitions give equal hash codes.
            return HashCode.Combine(-2027795570, GetDefinitionHashCode(m_axes), GetDefinitionHashCode(m_referenceAxes));
        }

        /// <summary>
        /// Checks for definition equivalence with another object.  This method is not called unless object
        /// types are the same.  It is important to still call (and obey) the definition check in the
        /// base class.
        /// </summary>
        /// <param name="other">The other object instance.</param>
        /// <returns><b>true</b> if they have equal definitions; <b>false</b> otherwise.</returns>
        protected override bool CheckForSameDefinition(Vector other)
        {
            VectorAngularAcceleration otherVector = other as VectorAngularAcceleration;
            // The axes are compared position by position, so a vector with rotating and reference
            // axes swapped counts as a different definition.
            return otherVector != null &&
                   AreSameDefinition(m_axes, otherVector.m_axes) &&
                   AreSameDefinition(m_referenceAxes, otherVector.m_referenceAxes);
        }

        #endregion

        #region Evaluation Methods

        /// <summary>
        /// Gets an evaluator which computes the result as an efficient function of time.
        /// </summary>
        /// <param name="group">The group of evaluators to which this evaluator belongs.</param>
        /// <returns>
        /// The evaluator.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="group"/> is null.</exception>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            // The group calls CreateEvaluator, so missing axes are reported when the evaluator is
            // built, not when the vector is configured.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Both axes must be set before an evaluator can be built; each one missing is reported
            // under its own property name.
            if (m_axes == null)
                throw new PropertyInvalidException("RotatingAxes", PropertyInvalidException.PropertyCannotBeNull);

            if (m_referenceAxes == null)
                throw new PropertyInvalidException("ReferenceAxes", PropertyInvalidException.PropertyCannotBeNull);

            return new Evaluator(group, this);
        }

        private sealed class Evaluator : VectorEvaluator
        {
            private AxesEvaluator m_axes;

            /// <summary>
            /// The frame information comes straight from the axes transformation.
            /// </summary>
            public override Time.TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return m_axes.DefinedInIntervals; }
            }

            public override bool IsThreadSafe
            {
                get { return m_axes.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_axes.IsTimeVarying; }
            }

            public Evaluator(EvaluatorGroup group, VectorAngularAcceleration vector)
            {
                // The transformation goes from the reference axes to the rotating axes, and its
                // derivatives carry the angular velocity and acceleration read below. Swapping the
                // arguments changes the result.
                m_axes = GeometryTransformer.GetAxesTransformation(vector.ReferenceAxes, vector.RotatingAxes, group);
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The copy first shares the original's axes evaluator, then remaps it through the
                // context.
                m_axes = existingInstance.m_axes;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_axes = context.UpdateReference(m_axes);
            }

            /// <summary>
            /// Returns a copy of this evaluator.
            /// </summary>
            /// <param name="context">The context to use when making the copy.</param>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            public override Cartesian Evaluate(Time.JulianDate date)
            {
                var motion = m_axes.Evaluate(date, 2);
                // The axes may return fewer orders than requested. Without a second derivative
                // there is no acceleration, so this throws rather than returning a partial value.
                if (motion.Order < 2)
                    throw new DataUnavailableException(CoreLocalization.AxesAccelerationInfoNotFound);

                // Index 0 of the axes motion is the rotation, 1 the angular velocity and 2 the
                // angular acceleration, so the second derivative is this vector's value.
                return motion.SecondDerivative;
            }

            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            public override Motion<Cartesian> Evaluate(Time.JulianDate date, int order)
            {
                // Add 2 for angular rates plus angular acceleration value.
                var motion = m_axes.Evaluate(date, order + 2);
                // Fewer than two derivatives means even the acceleration itself is unavailable, so
                // no result at any order can be formed.
                if (motion.Order < 2)
                    throw new DataUnavailableException(CoreLocalization.AxesAccelerationInfoNotFound);

                // Our motion value is one lower than the angular acceleration or a user may have requested a higher order
                // than even what the angular acceleration evaluator can provide.
                order = System.Math.Min(order, motion.Order - 2);

                // Example: order 1 requested and the axes return order 3, so the result holds axes
                // derivatives 2 and 3. If the axes return only order 2, order drops to 0 and only
                // the acceleration is returned.
                var motionArray = new Cartesian[order + 1];

                for (int i = 0; i <= order; i++)
                    motionArray[i] = motion[i + 2];

                return new Motion<Cartesian>(motionArray);
            }

            public override bool IsAvailable(Time.JulianDate date)
            {
                return m_axes.IsAvailable(date);
            }

            public override Time.TimeIntervalCollection GetAvailabilityIntervals(Time.TimeIntervalCollection consideredIntervals)
            {
                return m_axes.GetAvailabilityIntervals(consideredIntervals);
            }

            protected override void Dispose(bool disposing)
            {
                // Disposes the axes evaluator obtained in the constructor; the null check covers
                // an evaluator whose field was never set.
                if (disposing && m_axes != null)
                    m_axes.Dispose();
            }
        }
        #endregion
    }
}
