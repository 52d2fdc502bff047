using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Axes which are computed using the orientation parameters consistent with the IAU,
    /// IAG Working Group on Cartographic Coordinates and Rotational Elements for a body
    /// at any instant in time.
    /// </summary>
    [Serializable]
    public class IauOrientationAxes : Axes
    {
        /// <summary>
        /// The function delegate is the whole definition of these axes.
        /// </summary>
        private ComputeIauOrientationParameters m_function;

        /// <summary>
        /// Gets or sets the orientation function
        /// </summary>
        /// <value>The orientation function</value>
        /// <remarks>
        /// This function describes the orientation of the body.  This can be
        /// the Earth, another planet, moon, comet or asteroid.  This property
        /// does not support objects which have been frozen.
        /// </remarks>
        public ComputeIauOrientationParameters OrientationFunction
        {
            get { return m_function; }
            set
            {
                ThrowIfFrozen();
                m_function = value;
            }
        }

        /// <summary>
        /// Creates a new instance from a IAU Orientation Function
        /// </summary>
        /// <param name="orientationFunction">The orientation function</param>
        public IauOrientationAxes(ComputeIauOrientationParameters orientationFunction)
        {
            m_function = orientationFunction;
        }

        /// <summary>
        /// Initializes a new instance as a clone of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance that is being cloned.</param>
        /// <param name="context">The context in which the cloning operation is being performed.</param>
        protected IauOrientationAxes(IauOrientationAxes existingInstance, CopyContext context) : base(existingInstance, context)
        {
            // The function delegate goes through the copy context like any other reference.
            m_function = context.UpdateReference(existingInstance.m_function);
        }

        /// <summary>
        /// Clones an instance of a IAU Orientation Axes
        /// </summary>
        /// <param name="context">The context that specifies how to copy references to other objects.</param>
        public override object Clone(CopyContext context)
        {
            return new IauOrientationAxes(this, context);
        }

        /// <summary>
        /// Enumerates all components of a IAU Orientation Axes.
        /// </summary>
        /// <param name="enumerator">The callback to invode with each referenced object</param>
        /// <remarks>This type does not directly reference any components</remarks>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        /// Computes the hash code representing the definition of the IAU Orientation Axes
        /// </summary>
        /// <returns>Hash code</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The type constant keeps the hash apart from other axes types that wrap an equal
            // function.
            return HashCode.Combine(2084237287, // unique to type
                DefinitionalObject.GetDefinitionHashCode(m_function));
        }

        /// <summary>
        /// Determines if the current Axes instance is the same as another instance
        /// </summary>
        /// <param name="other">The other instance for comparison</param>
        protected override bool CheckForSameDefinition(Axes other)
        {
            IauOrientationAxes castOther = other as IauOrientationAxes;
            // Functions are compared by delegate equality: the same method on the same target, and
            // not equal results.
            return castOther != null && m_function == castOther.m_function;
        }

        /// <summary>
        /// Gets an evaluator for orientation angles.
        /// </summary>
        /// <param name="group">The evaluator group within which to create the evaluator.</param>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        /// <summary>
        /// Each evaluator holds the function that is current when the evaluator is created; setting
        /// OrientationFunction later does not change evaluators that already exist.
        /// </summary>
        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new IauOrientationEvaluator(m_function);
        }

        /// <summary>
        /// Evaluates the Iau Orientation model
        /// </summary>
        private class IauOrientationEvaluator : AxesEvaluator
        {
            private ComputeIauOrientationParameters m_computeRotation;
            /// <summary>
            /// The reference frame is read from the central bodies held in the context each time an
            /// evaluator is built, so the context must be set up before that.
            /// </summary>
            private Axes m_definedIn = CentralBodiesFacet.GetFromContext().SolarSystemBarycenter.InertialFrame.Axes;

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
                // Reported as thread safe and always available on the assumption that the
                // orientation function holds no state and accepts any date.
                get { return true; }
            }

            /// <summary>
            /// Gets whether this evaluator will ever produce different values if it is given the same date at different times.
            /// </summary>
            public override bool IsTimeVarying
            {
                get { return true; }
            }

            /// <summary>
            /// Constructs a evaluator
            /// </summary>
            /// <param name="computeFunction">The orientation function</param>
            public IauOrientationEvaluator(ComputeIauOrientationParameters computeFunction)
            {
                m_computeRotation = computeFunction;
            }

            /// <summary>
            /// Constructs a evaluator
            /// </summary>
            /// <param name="existingInstance">The instance from which to copy</param>
            /// <param name="context">The context that specifies how to copy references to other objects.</param>
            public IauOrientationEvaluator(IauOrientationEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_computeRotation = context.UpdateReference(existingInstance.m_computeRotation);
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
            }

            /// <summary>
            /// Updates references to other evaluators according to the provided copy context.
            /// </summary>
            /// <param name="context">The context that specifies how to copy evaluator references.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            /// <summary>
            /// Releases any resources used by the class.
            /// </summary>
            /// <param name="disposing">Indicates whether resources are currently being disposed.</param>
            protected override void Dispose(bool disposing)
            {
            }

            /// <summary>
            /// Evaluates angles on the date
            /// </summary>
            /// <param name="date">The date on which to evaluate the quaternion</param>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                IauOrientationParameters parameters = m_computeRotation(date);
                // The pole direction sets the body's equator plane, and the rotation angle then
                // turns the prime meridian within that plane.
                Matrix3By3 sphericalRotation = RotationMtx(parameters.RightAscension, parameters.Declination);
                // Wrapping keeps the angle within 0 to 2π before the rotation is built, so angles
                // that have added up over many turns still give a proper rotation.
                double rotationAngle = Trig.ZeroToTwoPi(parameters.Rotation);
                Matrix3By3 rotation =
                    new Matrix3By3(
                        new AngleAxisRotation(rotationAngle,
                            UnitCartesian.UnitZ));
                // The spin is applied after the pole rotation, so the result is Rz(W) times the
                // pole matrix; swapping the factors gives the wrong axes.
                Matrix3By3 tempMatrix = rotation.Multiply(sphericalRotation);
                UnitQuaternion resultValue = new UnitQuaternion(tempMatrix);

                return resultValue;
            }

            /// <summary>
            /// Evaluates angles on the date
            /// </summary>
            /// <param name="date">The date on which to evaluate the Axes</param>
            /// <param name="order">The order of derivatives to return</param>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate date, int order)
            {
                IauOrientationParameters parameters = m_computeRotation(date);

                Matrix3By3 sphericalRotation = RotationMtx(parameters.RightAscension, parameters.Declination);
                double rotationAngle = Trig.ZeroToTwoPi(parameters.Rotation);

                Matrix3By3 rotation =
                    new Matrix3By3(new AngleAxisRotation(rotationAngle,
                        UnitCartesian.UnitZ));
                Matrix3By3 tempMatrix = rotation.Multiply(sphericalRotation);
                UnitQuaternion resultValue = new UnitQuaternion(tempMatrix);

                if (order == 0)
                    return new Motion<UnitQuaternion, Cartesian>(resultValue, new Cartesian[] {});

                // formula for angular rate is rate(1) along body Z axis rotated back to the inertial axis.  Order is important.
                Cartesian rates = tempMatrix.Transpose().Multiply(new Cartesian(0.0, 0.0, parameters.RotationRate));
                return new Motion<UnitQuaternion, Cartesian>(resultValue, new[] {rates});
            }

            /// <summary>
            /// Compute rotation matrix given orientation of body
            /// </summary>
            /// <param name="alpha">Right Ascension in radians</param>
            /// <param name="delta">Declination in radians</param>
            /// <returns>The rotational matrix</returns>
            private static Matrix3By3 RotationMtx(double alpha, double delta)
            {
                // Xa points at right ascension plus 90°, which is the ascending node of the body
                // equator on the reference equator. For alpha 0 it is (0, 1, 0).
                Cartesian Xa =
                    new Cartesian(Math.Cos(alpha + Constants.HalfPi), Math.Sin(alpha + Constants.HalfPi), 0.0);

                // Cos(delta) is the length of the pole's projection on the reference XY plane, so
                // Z comes out as a unit vector.
                double zProjection = Math.Cos(delta);

                //spin axis of target body
                Cartesian Z =
                    new Cartesian(zProjection*Math.Cos(alpha),
                        zProjection*Math.Sin(alpha), Math.Sin(delta));

                // Z cross Xa finishes a right-handed set; because Xa is at right angles to Z, Y is
                // already a unit vector.
                Cartesian Y = Z.Cross(Xa);

                // The rows are the body axes written in reference axes, so the matrix turns
                // reference vectors into body-frame vectors.
                Matrix3By3 RotMat =
                    new Matrix3By3(Xa.X, Xa.Y, Xa.Z, Y.X, Y.Y, Y.Z, Z.X,
                        Z.Y, Z.Z);

                return RotMat;
            }

            /// <summary>
            /// Creates a exact copy of this instance.
            /// </summary>
            /// <param name="context">The context that specifies how to copy references to other objects.</param>
            /// <returns>The newly created copy.</returns>
            public override object Clone(CopyContext context)
            {
                return new IauOrientationEvaluator(this, context);
            }

            /// <summary>
            /// Returns the time intervals that are available for this evaluator.
            /// </summary>
            /// <param name="consideredIntervals">The time intervals to compute the intersection with availability over.</param>
            /// <returns>
            /// The time intervals available for this evaluator.
            /// If <paramref name="consideredIntervals"/> is <see cref="TimeIntervalCollection.Infinite"/>
            /// all time intervals available for this evaluator are returned.
            /// Otherwise, only the intersection of the available time intervals and the <paramref name="consideredIntervals"/>
            /// is returned.
            /// </returns>
            /// <remarks>
            /// If the time interval returned by this function is null, it signifies that this
            /// evaluator is always available.
            /// In the case of a freezable <see cref="AxesEvaluator"/> this time interval becomes immutable.
            /// Any attempt to modify it will cause an exception to be thrown.
            /// </remarks>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return TimeIntervalCollection.Infinite;
            }

            /// <summary>
            /// Gets whether this evaluator can provide data for the specified time.
            /// </summary>
            /// <returns>Whether this evaluator can provide data for the specified time.</returns>
            /// <param name="date">The date on which to perform the check.</param>
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }
        }
    }
}
