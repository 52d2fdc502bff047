using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// An angular <see cref="Scalar" /> quantity that lies between two <see cref="Vector" />
    /// quantities.  It is measured from the first to the second and is a value between 0 and 2 pi.
    /// </summary>
    public class ScalarAngleBetweenVectors : Scalar
    {
        /// <summary>
        /// Both vectors must be set before an evaluator is built. Null is allowed while the
        /// definition is being set up, and the setters only refuse changes once frozen.
        /// </summary>
        private Vector m_vectorOne;
        private Vector m_vectorTwo;

        #region Properties

        /// <summary>
        /// Gets or sets the first vector.
        /// </summary>
        /// <value>The first vector.</value>
        public Vector VectorOne
        {
            get { return m_vectorOne; }
            set
            {
                ThrowIfFrozen();
                m_vectorOne = value;
            }
        }

        /// <summary>
        /// Gets or sets the second vector.
        /// </summary>
        /// <value>The second vector.</value>
        public Vector VectorTwo
        {
            get { return m_vectorTwo; }
            set
            {
                ThrowIfFrozen();
                m_vectorTwo = value;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Constructs a new instance of the Scalar Angle Between Vectors class.  This is the default
        /// constructor so it does not have any vectors, these must be added later.
        /// </summary>
        public ScalarAngleBetweenVectors() { }

        /// <summary>
        /// Constructs a new instance of the Scalar Angle from first vector to second.
        /// </summary>
        /// <param name="one">The vector from which the angle is measured.</param>
        /// <param name="two">The vector to which the angle is measured.</param>
        public ScalarAngleBetweenVectors(Vector one, Vector two)
        {
            m_vectorOne = one;
            m_vectorTwo = two;
        }

        /// <summary>
        /// Protected copy constructor used for cloning.
        /// </summary>
        /// <param name="existingInstance">The Scalar Angle from first vector to second.</param>
        /// <param name="context">The context of the cloning operation.</param>
        protected ScalarAngleBetweenVectors(ScalarAngleBetweenVectors existingInstance, Infrastructure.CopyContext context)
            : base(existingInstance, context)
        {
            // Clone the references.  They must be given a new context.
            m_vectorOne = context.UpdateReference(existingInstance.m_vectorOne);
            m_vectorTwo = context.UpdateReference(existingInstance.m_vectorTwo);
        }

        #endregion

        #region ICloneable/IAdvanced Methods

        /// <summary>
        /// Creates and returns a cloned copy of this <see cref="ScalarAngleBetweenVectors "/> instance.
        /// </summary>
        /// <param name="context">The context of the cloning operation.</param>
        /// <returns>An object that is a copy of the this instance.</returns>
        public override object Clone(Infrastructure.CopyContext context)
        {
            return new ScalarAngleBetweenVectors(this, context);
        }

        #endregion

        #region Overridden DefinitionalObject<Scalar> Methods

        /// <summary>
        /// Enumerates the vector references of the scalar angle between two vecotrs.
        /// </summary>
        /// <param name="enumerator">The calblack to call with each reference.</param>
        protected override void EnumerateDependenciesOfScalarDerivedObject(Infrastructure.DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_vectorOne);
            enumerator.Enumerate(m_vectorTwo);
        }

        /// <summary>
        /// Computes a hash code using the property values of the instance.
        /// </summary>
        /// <returns>A hash code of this instance.</returns>
        /// <remarks><para>
        /// <see cref="ComputeCurrentDefinitionHashCodeForScalarDerivedObject"/> is called
        /// internally from <see cref="DefinitionalObject.GetDefinitionHashCode"/>.  The hash code is computed based
        /// on the current property values of this instance, which may change.  Accordingly, the hash
        /// code computed here should not be memoized.
        /// </para></remarks>
        protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            // start with a non-zero seed
            int seed = 639752236;

            // The seed keeps this type's hash apart from other types built on the same vectors.
            // Combine is order sensitive, so swapping the vectors changes the hash. This matches
            // CheckForSameDefinition, which compares one with one and two with two.
            return HashCode.Combine(seed,
                                    DefinitionalObject.GetDefinitionHashCode(m_vectorOne),
                                    DefinitionalObject.GetDefinitionHashCode(m_vectorTwo));
        }

        /// <summary>
        /// Compares the definitions of vectors since those are the only bits that are unique to this object.
        /// </summary>
        /// <param name="other">The other object against which to compare.</param>
        /// <returns>True if the two objects have the same definition.</returns>
        protected override bool CheckForSameDefinition(Scalar other)
        {
            ScalarAngleBetweenVectors otherAngle = other as ScalarAngleBetweenVectors;
            return otherAngle != null &&
                   DefinitionalObject.AreSameDefinition(m_vectorOne, otherAngle.m_vectorOne) &&
                   DefinitionalObject.AreSameDefinition(m_vectorTwo, otherAngle.m_vectorTwo);
        }

        #endregion

        #region Overridden DefinitionalObject<Scalar> Methods

        /// <summary>
        /// Gets an Evaluator for the Angle Between Vectors point.
        /// </summary>
        /// <param name="group">The group to which the evaluator should be added.</param>
        /// <returns>
        /// The newly created evaluator.
        /// </returns>
        /// <exception cref="PropertyInvalidException">Thrown if the evaluator cannot be created due to
        ///    incorrect property values.</exception>
        /// <exception cref="InvalidOperationException">Thrown if enough vectors are not found to create an evaluator.</exception>
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator<ScalarEvaluator>(CreateEvaluator);
        }

        private ScalarEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Properties are checked when the evaluator is built, not when they are set, so an
            // incomplete definition can exist until then.
            if (VectorOne == null)
                throw new PropertyInvalidException("VectorOne", PropertyInvalidException.PropertyCannotBeNull);

            if (VectorTwo == null)
                throw new PropertyInvalidException("VectorTwo", PropertyInvalidException.PropertyCannotBeNull);

            VectorEvaluator one = m_vectorOne.GetEvaluator(group);
            // The second vector is observed in the first vector's axes, so both evaluated
            // Cartesians are in one set of axes before they are compared.
            VectorEvaluator two = GeometryTransformer.Advanced.ObserveVectorInOtherVectorsAxes(VectorTwo, VectorOne, group);
            return new Evaluator(one, two);
        }

        #endregion

        #region Evaluator class

        /// <summary>
        /// A scalar angle between vectors evaluator that evaluates the angle of a secondary on the
        /// first vector's axes at all time intervals where the vectors are defined.
        /// </summary>
        private sealed class Evaluator : ScalarEvaluator
        {
            /// <summary>
            /// Availability is the intersection of the two vector evaluators. The angle is 0
            /// wherever either vector is shorter than 1e-12.
            /// </summary>
            private VectorEvaluator m_vectorOne;
            private VectorEvaluator m_vectorTwo;

            /// <summary>
            /// Thread safe only if both children are, and time varying if either one is.
            /// </summary>
            public override bool IsThreadSafe { get { return m_vectorOne.IsThreadSafe && m_vectorTwo.IsThreadSafe; } }
            public override bool IsTimeVarying { get { return m_vectorOne.IsTimeVarying || m_vectorTwo.IsTimeVarying; } }

            /// <summary>
            /// Initializes a new instance of the <see cref="Evaluator"/> class.
            /// </summary>
            /// <param name="one">The vector evaluator for the first vector.</param>
            /// <param name="two">The vector evaluator for the second vector.</param>
            public Evaluator(VectorEvaluator one, VectorEvaluator two)
            {
                m_vectorOne = one;
                m_vectorTwo = two;
            }

            /// <summary>
            /// Copy constructor for the Scalar Angle Between vectors evaluator.
            /// </summary>
            /// <param name="existingInstance">The existing AngleBetweenVectorsEvaluator.</param>
            /// <param name="context">The context of the cloning operation.</param>
            private Evaluator(Evaluator existingInstance, Infrastructure.CopyContext context)
                : base(existingInstance, context)
            {
                // by default do a shallow copy of vector evaluators - update its child reference.
                m_vectorOne = existingInstance.m_vectorOne;
                m_vectorTwo = existingInstance.m_vectorTwo;
                // The child references are copied first and then swapped through the context, as
                // the remarks on UpdateEvaluatorReferences require.
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the child evaluator references of this instance from its cloning context.
            /// </summary>
            /// <param name="context">The context of the cloning operation.</param>
            /// <remarks>
            /// <para>
            /// This method is called once immediately after cloning an Evaluator instance.  It should be
            /// overridden by derived Evaluators with any child Evaluator references they
            /// contain, passing each reference variable to context.UpdateReference().  Evaluators created
            /// with custom copy constructors should take a context as a parameter and call this
            /// method.
            /// </para>
            /// <para>
            /// UpdateEvaluatorReferences is called after all clone operations are complete, but before
            /// the context exits.  Therefore if a cloned object needs to make changes after it is
            /// resolved back with the original instance, it can do so in UpdateEvaluatorReferences.  For
            /// instance, a cloned Transition can reset its DisableIfDateRelationshipIsUnchangedFrom
            /// property to the transition being cloned if that transition exists in the context.
            /// </para>
            /// </remarks>
            public override void UpdateEvaluatorReferences(Infrastructure.CopyContext context)
            {
                m_vectorOne = context.UpdateReference(m_vectorOne);
                m_vectorTwo = context.UpdateReference(m_vectorTwo);
            }

            /// <summary>
            /// Gets the value for the observed scalar.
            /// </summary>
            /// <param name="date">The time at which to evaluate the Angle Between Vectors.</param>
            /// <returns>The Angle between the vectors in radians.</returns>
            public override double Evaluate(JulianDate date)
            {
                Cartesian vecOne = m_vectorOne.Evaluate(date);
                Cartesian vecTwo = m_vectorTwo.Evaluate(date);

                // if one of our vectors is zero, or near zero 
                if (vecOne.Magnitude < 1e-12 ||
                    vecTwo.Magnitude < 1e-12)
                {
                    // A zero vector has no direction, so the angle is reported as 0 instead of
                    // normalizing a near-zero magnitude.
                    return 0.0;
                }

                UnitCartesian unitVecOne = vecOne.Normalize();
                UnitCartesian unitVecTwo = vecTwo.Normalize();

                // create the axes with the first vector as the first axis, and the second vector as the
                // second axis if vectorTwo is not parallel to vectorOne
                OrthonormalBasis vecBase;
                // A squared cross magnitude at or below 1e-15 means the unit vectors are parallel
                // or opposite. They cannot fix a second axis, so the basis is built from the first
                // vector alone.
                if (unitVecTwo.Cross(unitVecOne).MagnitudeSquared > 1e-15)
                    vecBase = new OrthonormalBasis(unitVecOne, unitVecTwo);

                // otherwise create the axes with the first vector as the first axis
                else vecBase = new OrthonormalBasis(unitVecOne);

                // z is the component of vector two along vector one, and x is its component along
                // the basis's third axis.
                double z = unitVecTwo.Dot(vecBase.FirstAxis);
                double x = unitVecTwo.Dot(vecBase.ThirdAxis);

                // Atan2 returns values in (-pi, pi]. ZeroToTwoPi lifts negative values, so -pi/2
                // becomes 3pi/2 and the angle stays between 0 and 2 pi.
                return Trig.ZeroToTwoPi(Math.Atan2(x, z));
            }

            /// <summary>
            /// Gets the value and derivatives for the observed scalar.
            /// </summary>
            /// <param name="date">The time at which to evaluate the Angle Between Vectors.</param>
            /// <param name="order">Thee desired number of derivatives.</param>
            /// <returns>The Angle between the vectors Motion in radians.</returns>
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // At most two derivatives are computed. Any higher requested order is clamped to
                // 2.
                order = Math.Min(order, 2);
                Motion<Cartesian> vecMotionOne = m_vectorOne.Evaluate(date, order);
                Motion<Cartesian> vecMotionTwo = m_vectorTwo.Evaluate(date, order);

                // The children may return fewer derivatives than asked for, and the result never
                // holds more than the shortest child supplied. For example, a request for 2 where
                // one child gives only 1 yields the value and the first derivative.
                order = Math.Min(order, Math.Min(vecMotionOne.Order, vecMotionTwo.Order));

                // if one of our vectors is zero, or near zero
                Cartesian zeroVectorOne = vecMotionOne.Value;
                Cartesian zeroVectorTwo = vecMotionTwo.Value;
                if (zeroVectorOne.Magnitude < 1e-12 ||
                   zeroVectorTwo.Magnitude < 1e-12)
                {
                    // Only the value 0 is returned here, with no derivatives, even when order is
                    // above zero.
                    return new Motion<double>(new double[1]);
                }

                // convert to unit cartesian motion in the high order so the derivatives are correct
                Motion<UnitCartesian, Cartesian> unitVecMotionOne = UnitCartesian.ConvertMotion(vecMotionOne, order);
                // The rate formulas below need derivatives of the unit vectors, not of the raw
                // vectors, so both motions are converted to the clamped order first.
                Motion<UnitCartesian, Cartesian> unitVecMotionTwo = UnitCartesian.ConvertMotion(vecMotionTwo, order);

                UnitCartesian unitVecOne = unitVecMotionOne.Value;
                UnitCartesian unitVecTwo = unitVecMotionTwo.Value;

                // create the axes with the first vector as the first axis, and the second vector as the
                // second axis if vectorTwo is not parallel to vectorOne
                OrthonormalBasis vecBase;
                // This is the same parallel test as in the value-only Evaluate. Both paths must
                // build the basis the same way, or the value and its derivatives would refer to
                // different axes.
                if (unitVecTwo.Cross(unitVecOne).MagnitudeSquared > 1e-15)
                    vecBase = new OrthonormalBasis(unitVecOne, unitVecTwo);

                // otherwise create the axes with the first vector as the first axis
                else vecBase = new OrthonormalBasis(unitVecOne);

                // The derivatives are projected onto the inverted second axis of the basis.
                Cartesian secondVector = vecBase.SecondAxis.Invert();

                double z = unitVecTwo.Dot(vecBase.FirstAxis);
                double x = unitVecTwo.Dot(vecBase.ThirdAxis);

                // After clamping, the length is order + 1, so the array holds at most the value,
                // the rate and the acceleration.
                double[] derivatives = new double[order + 1];
                derivatives[0] = Trig.ZeroToTwoPi(Math.Atan2(x, z));

                if (order > 0)
                {
                    Cartesian secondVectorDeriv = unitVecMotionTwo.FirstDerivative;
                    Cartesian firstVectorDeriv = unitVecMotionOne.FirstDerivative;

                    Cartesian crossSec = unitVecTwo.Cross(secondVectorDeriv);
                    Cartesian crossFirst = unitVecOne.Cross(firstVectorDeriv);

                    double crossSecDeriv = crossSec.Dot(secondVector);
                    double crossFirstDeriv = crossFirst.Dot(secondVector);

                    // For a unit vector u, u × u' is its angular velocity perpendicular to u. Each
                    // one is projected onto the inverted second axis, and the difference is the
                    // rate of the angle from vector one to vector two.
                    derivatives[1] = crossSecDeriv - crossFirstDeriv;

                    if (order > 1)
                    {
                        Cartesian deriv = unitVecTwo.Cross(unitVecMotionTwo.SecondDerivative);
                        Cartesian deriv2 = unitVecOne.Cross(unitVecMotionOne.SecondDerivative);

                        crossSecDeriv = deriv.Dot(secondVector);
                        crossFirstDeriv = deriv2.Dot(secondVector);

                        // For a unit vector, the rate of u × u' is u × u'', because u' × u' is
                        // zero. Projected on the same axis, this gives the second derivative with
                        // that axis held fixed; the turning of that axis adds n'·(ω₂ − ω₁).
                        derivatives[2] = crossSecDeriv - crossFirstDeriv;
                        Cartesian normal = unitVecOne.Cross(unitVecTwo);
                        if (normal.MagnitudeSquared > 1e-15)
                        {
                            Cartesian normalRate = firstVectorDeriv.Cross(unitVecTwo) + unitVecOne.Cross(secondVectorDeriv);
                            derivatives[2] += UnitCartesian.ConvertMotion(new Motion<Cartesian>(normal, normalRate), 1).FirstDerivative.Dot(crossSec - crossFirst);
                        }
                    }
                }

                return new Motion<double>(derivatives);
            }

            /// <summary>
            /// Creates and returns a cloned copy of this instance.
            /// </summary>
            /// <param name="context">The context of the cloning operation.</param>
            /// <returns>An object that is a copy of this instance.</returns>
            public override object Clone(Infrastructure.CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Releases unmanaged resources and, if disposing is true, managed resources.
            /// </summary>
            /// <param name="disposing">True if managed objects should be disposed; otherwise, false.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_vectorOne.Dispose();
                    // This evaluator owns both child evaluators and disposes them with itself.
                    m_vectorTwo.Dispose();
                }
            }

            /// <summary>
            /// Gets a list of <see cref="TimeInterval" />s for which this evaluator is available.
            /// </summary>
            /// <param name="consideredIntervals">
            /// The <see cref="TimeIntervalCollection" /> representing the time intervals over which
            /// the availability intervals are computed.
            /// </param>
            /// <returns>
            /// A Collection of intervals where this evaluator is available.
            /// </returns>
            /// <remarks>
            /// <para>
            /// This method computes a list of time intervals <i>I</i> such that for all
            /// values of <i>t</i>:</para>
            /// <code>
            /// IsAvailable(t) == I.Contains(t)
            /// </code>
            /// <para>
            /// It is used during a calculation to compute intervals over which an object should be
            /// treated as defined.
            /// </para>
            /// </remarks>
            /// <seealso cref="IsAvailable"/>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                TimeIntervalCollection intervalsOne = m_vectorOne.GetAvailabilityIntervals(consideredIntervals);
                TimeIntervalCollection intervalsTwo = m_vectorTwo.GetAvailabilityIntervals(consideredIntervals);

                // Only times where both vectors are available count. IsAvailable below applies the
                // same rule to a single date.
                return intervalsOne.Intersect(intervalsTwo);
            }

            /// <summary>
            /// Gets a value indicating whether this evaluator has all of the data needed to evaluate
            /// the scalar at the specified date.
            /// </summary>
            /// <returns>True if this evaluator has all of the data needed to evaluate
            /// the scalar at the specified date; otherwise, false.</returns>
            /// <remarks>
            /// For availability intervals, this is equivalent to
            /// <code>
            /// identity.GetAvailabilityIntervals().ContainsDate(date)
            /// </code>
            /// but IsAvailable may be implemented more efficiently than GetAvailabilityIntervals.
            /// </remarks>
            public override bool IsAvailable(JulianDate date)
            {
                return m_vectorOne.IsAvailable(date) && m_vectorTwo.IsAvailable(date);
            }
        }
        #endregion
    }
}
