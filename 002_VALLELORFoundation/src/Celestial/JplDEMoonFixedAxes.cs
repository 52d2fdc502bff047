using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Moon Fixed Axes according to a JPL DE file.
    /// </summary>
    [Serializable]
    internal class JplDEMoonFixedAxes : Axes
    {
        /// <summary>
        /// Only the DE403, DE405 and DE421 types, and types derived from them, get a libration
        /// evaluator; the constructor rejects any other JplDE type.
        /// </summary>
        private JplDE m_jplInstance;
        private Axes m_inertialAxes;

        public JplDEMoonFixedAxes(Axes inertialAxes, JplDE jplInstance)
        {
            m_inertialAxes = inertialAxes;

            // Any ephemeris that is not a DE403, DE405 or DE421, or derived from one of them, is
            // rejected here.
            if (!(jplInstance is JplDE403 || jplInstance is JplDE405 || jplInstance is JplDE421))
                throw new ArgumentException(ModelsLocalization.JplDEInstanceOfWrongType, "jplInstance");

            m_jplInstance = jplInstance;
        }

        /// <summary>
        /// Initializes a new instance as a clone of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance that is being cloned.</param>
        /// <param name="context">The context in which the cloning operation is being performed.</param>
        protected JplDEMoonFixedAxes(JplDEMoonFixedAxes existingInstance, CopyContext context) : base(existingInstance, context)
        {
            // Both references go through the copy context so a deep copy can redirect them to
            // copied instances while a shallow copy keeps sharing them.
            m_jplInstance = context.UpdateReference(existingInstance.m_jplInstance);
            m_inertialAxes = context.UpdateReference(existingInstance.m_inertialAxes);
        }

        /// <summary>
        /// Both aggregated objects are reported so that a change to either one invalidates anything
        /// built from these axes.
        /// </summary>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_jplInstance);
            enumerator.Enumerate(m_inertialAxes);
        }

        /// <summary>
        /// The type constant keeps the hash apart from other axes types that happen to wrap the
        /// same inertial axes and ephemeris.
        /// </summary>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            return HashCode.Combine(
                610564099,
                DefinitionalObject.GetDefinitionHashCode(m_inertialAxes),
                DefinitionalObject.GetDefinitionHashCode(m_jplInstance)
            );
        }

        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        /// <summary>
        /// Dispatch is on the runtime type, so a subclass of one of the listed ephemerides uses
        /// the libration model it inherits.
        /// </summary>
        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            MotionEvaluator<EulerSequence> libration = null;
            if (m_jplInstance is JplDE403)
                libration = ((JplDE403)m_jplInstance).GetMoonLibrationModel().GetEvaluator(group);
            else if (m_jplInstance is JplDE405)
                libration = ((JplDE405)m_jplInstance).GetMoonLibrationModel().GetEvaluator(group);
            else if (m_jplInstance is JplDE421)
                libration = ((JplDE421)m_jplInstance).GetMoonLibrationModel().GetEvaluator(group);

            // The resulting orientation is expressed relative to the inertial axes given at
            // construction.
            return new Evaluator(libration, m_inertialAxes);
        }

        /// <summary>
        /// Two instances match only when both the inertial axes and the ephemeris have the same
        /// definition.
        /// </summary>
        protected override bool CheckForSameDefinition(Axes other)
        {
            JplDEMoonFixedAxes castedOther = other as JplDEMoonFixedAxes;

            return (castedOther != null &&
                    DefinitionalObject.AreSameDefinition(m_inertialAxes, castedOther.m_inertialAxes) &&
                    DefinitionalObject.AreSameDefinition(m_jplInstance, castedOther.m_jplInstance));
        }

        /// <summary>
        /// Freezing these axes also freezes the objects they depend on, so their definition cannot
        /// change afterwards.
        /// </summary>
        protected override void FreezeAggregatedObjects()
        {
            m_inertialAxes.Freeze();
            m_jplInstance.Freeze();
        }

        /// <summary>
        /// Provides a new copy of the instance.
        /// </summary>
        /// <param name="context">The context that specifies how to copy references to other objects.</param>
        public override object Clone(CopyContext context)
        {
            return new JplDEMoonFixedAxes(this, context);
        }

        /// <summary>
        /// Turns the Moon libration Euler angles into an orientation quaternion and an angular
        /// velocity.
        /// </summary>
        private sealed class Evaluator : AxesEvaluator
        {
            private MotionEvaluator<EulerSequence> m_librationEvaluator;
            private Axes m_definedIn;

            /// <summary>
            /// Gets the intervals for which this Axes is defined with respect to some other axes.
            /// </summary>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return CreateConstantDefinedIn(m_definedIn); }
            }

            /// <summary>
            /// Gets whether calling the Evaluate method from multiple threads simultaneously will result in any thread contention.
            /// </summary>
            public override bool IsThreadSafe
            {
                // Thread safety and time variation are taken from the libration evaluator, since
                // this wrapper adds no state of its own.
                get { return m_librationEvaluator.IsThreadSafe; }
            }

            /// <summary>
            /// Gets whether this evaluator will ever produce different values if it is given the same date at different times.
            /// </summary>
            public override bool IsTimeVarying
            {
                get { return m_librationEvaluator.IsTimeVarying; }
            }

            public Evaluator(MotionEvaluator<EulerSequence> librationEvaluator, Axes definedIn)
            {
                m_librationEvaluator = librationEvaluator;
                m_definedIn = definedIn;
            }

            /// <summary>
            /// Constructs the instance for cloning.
            /// </summary>
            /// <param name="existingInstance">The existing instance that is being cloned.</param>
            /// <param name="context">The context in which the cloning operation is being performed.</param>
            private Evaluator(Evaluator existingInstance, CopyContext context) : base(existingInstance, context)
            {
                // The libration evaluator is copied as is here and only redirected by
                // UpdateEvaluatorReferences, which the constructor calls at its end.
                m_librationEvaluator = existingInstance.m_librationEvaluator;
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);

                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates references to other evaluators according to the provided copy context.
            /// </summary>
            /// <param name="context">The context that specifies how to copy evaluator references.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_librationEvaluator = context.UpdateReference(m_librationEvaluator);
            }

            /// <summary>
            /// Evaluates the function for the specified date and returns only the value.
            /// </summary>
            /// <param name="date">The time at which to evaluate the function.</param>
            /// <returns>The value of the function at the specified date.</returns>
            /// <remarks>Calling this method is equivalent to calling <code>Evaluate(date, 0).Value</code>.</remarks>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                EulerSequence theta = m_librationEvaluator.Evaluate(date);
                return new UnitQuaternion(theta);
            }

            /// <summary>
            /// Evaluates the function for the specified date.
            /// </summary>
            /// <param name="x">The time at which to evaluate the function.</param>
            /// <param name="order">
            /// The number of time derivatives to compute. For example, 0 means to evaluate the value only, 1 means to evaluate the value
            /// and the first time-derivative, 2 means to evaluate the value and the first and second time-derivatives, etc.
            /// </param>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate x, int order)
            {
                // Order 1 is always requested because the angular velocity needs the Euler angle
                // rates, whatever order the caller asked for.
                Motion<EulerSequence> m = m_librationEvaluator.Evaluate(x, 1);
                // The second and third Euler angles are the only ones the rate mapping matrix
                // needs.
                double psiI = m.Value.SecondRotation.Angle;
                double zI = m.Value.ThirdRotation.Angle;
                UnitQuaternion quaternion = new UnitQuaternion(m.Value);

                Cartesian angularVelocity;
                // If the libration source gives back no derivative, the angular velocity is
                // reported as zero.
                if (m.Order > 0)
                {
                    angularVelocity = new Cartesian(m.FirstDerivative.FirstRotation.Angle,
                        m.FirstDerivative.SecondRotation.Angle,
                        m.FirstDerivative.ThirdRotation.Angle);

                    // Maps the three Euler angle rates onto body-frame angular velocity; its
                    // columns are the rotation axes of the first, second and third rotations, seen
                    // in body axes.
                    Matrix3By3 e = new Matrix3By3
                        (Math.Sin(zI)*Math.Sin(psiI), Math.Cos(zI), 0,
                            Math.Cos(zI)*Math.Sin(psiI), -1*Math.Sin(zI), 0,
                            Math.Cos(psiI), 0, 1);
                    // Rotating by the conjugate expresses the body-frame angular velocity in the
                    // inertial axes.
                    angularVelocity = e.Multiply(angularVelocity).Rotate(quaternion.Conjugate());
                }
                else
                    angularVelocity = Cartesian.Zero;

                // Only the first derivative is ever filled, so callers asking for order 2 or more
                // get fewer derivatives than requested.
                return new Motion<UnitQuaternion, Cartesian>(quaternion, new[] {angularVelocity});
            }

            /// <summary>
            /// Creates a exact copy of this instance.
            /// </summary>
            /// <param name="context">The context that specifies how to copy references to other objects.</param>
            /// <returns>The newly created copy.</returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The libration evaluator is owned by this evaluator and is released together
                    // with it.
                    m_librationEvaluator.Dispose();
                }
            }

            /// <summary>
            /// Returns the set of time intervals for which this evaluator can provide data.
            /// </summary>
            /// <param name="consideredIntervals">A set of time intervals over which to evaluate the availability of this evaluator.</param>
            /// <returns>
            /// An interval collection specifying the times when data is available. The set of times is equal to those within the provided
            /// <paramref name="consideredIntervals"/> minus any gaps in which data is not available.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_librationEvaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Gets whether this evaluator can provide data for the specified time.
            /// </summary>
            /// <param name="date">The date on which to perform the check.</param>
            public override bool IsAvailable(JulianDate date)
            {
                return m_librationEvaluator.IsAvailable(date);
            }
        }
    }
}
