using System;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// <see cref="Axes"/> whose rotation from their reference <see cref="Axes"/> varies linearly with time.  
    /// </summary>
    public class AxesLinearRate
        : Axes
    {
        /// <summary>
        /// Each field is read by the copy constructor, the definition hash, CheckForSameDefinition
        /// and the evaluator. A new field has to be added to all four, or copies and definition
        /// comparison will disagree.
        /// </summary>
        private Axes m_referenceAxes;
        private JulianDate m_epoch;
        private UnitQuaternion m_initialRotation;
        private UnitCartesian m_spinAxis;
        private double m_initialRotationalVelocity;
        private double m_constantRotationalAcceleration;

        /// <summary>
        /// The reference <see cref="Axes"/> about which these axes rotate.  The rotation rotates
        /// from the view of this object to the view of the reference.
        /// </summary>
        public Axes ReferenceAxes
        {
            get
            {
                return this.m_referenceAxes;
            }
            set
            {
                // Every setter calls ThrowIfFrozen first, so a frozen instance keeps its
                // definition.
                this.ThrowIfFrozen();
                this.m_referenceAxes = value;
            }
        }

        /// <summary>
        /// The time at which <see cref="ReferenceAxes"/> and <see cref="InitialRotation"/> are defined.
        /// </summary>
        public JulianDate ReferenceEpoch
        {
            get
            {
                return this.m_epoch;
            }
            set
            {
                this.ThrowIfFrozen();
                this.m_epoch = value;
            }
        }

        /// <summary>
        /// The rotation from <see cref="ReferenceAxes"/> at the <see cref="ReferenceEpoch"/>.
        /// </summary>
        public UnitQuaternion InitialRotation
        {
            get
            {
                return this.m_initialRotation;
            }
            set
            {
                this.ThrowIfFrozen();
                this.m_initialRotation = value;
            }
        }

        /// <summary>
        /// The axis around which these axes rotate.
        /// </summary>
        public UnitCartesian SpinAxis
        {
            get
            {
                return this.m_spinAxis;
            }
            set
            {
                this.ThrowIfFrozen();
                this.m_spinAxis = value;
            }
        }

        /// <summary>
        /// The rate at which the angle around <see cref="SpinAxis"/> increases at the reference epoch,
        /// measured in radians per second.
        /// </summary>
        public double InitialRotationalVelocity
        {
            get
            {
                return this.m_initialRotationalVelocity;
            }
            set
            {
                this.ThrowIfFrozen();
                this.m_initialRotationalVelocity = value;
            }
        }

        /// <summary>
        /// Gets or sets the rotational acceleration.  
        /// </summary>
        public double RotationalAcceleration
        {
            get
            {
                return m_constantRotationalAcceleration;
            }
            set
            {
                ThrowIfFrozen();
                m_constantRotationalAcceleration = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AxesLinearRate()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesLinearRate"/> class.
        /// </summary>
        /// <param name="referenceAxes">The axes around which these axes rotate.</param>
        /// <param name="epoch">The epoch of the initial rotation.</param>
        /// <param name="initialRotation">The initial rotations.</param>
        /// <param name="spinAxis">The axis around which these axes rotate.</param>
        /// <param name="initialRotationalVelocity">The rate at which angles increase.</param>
        /// <param name="rotationalAcceleration">The rotational acceleration.</param>
        public AxesLinearRate(Axes referenceAxes, JulianDate epoch, UnitQuaternion initialRotation, UnitCartesian spinAxis, double initialRotationalVelocity,
            double rotationalAcceleration)
        {
            // No argument is checked here. A null reference axes is only reported when an
            // evaluator is built.
            m_referenceAxes = referenceAxes;
            m_epoch = epoch;
            m_initialRotation = initialRotation;
            m_spinAxis = spinAxis;
            m_initialRotationalVelocity = initialRotationalVelocity;
            m_constantRotationalAcceleration = rotationalAcceleration;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesLinearRate" /> class as a clone of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to be cloned.</param>
        /// <param name="context">
        /// The CopyContext instance managing the complex copy operation.  If null, a new CopyContext
        /// will be created using CopyContext::CopyContext().
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected AxesLinearRate(AxesLinearRate existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Only the reference axes go through the copy context, so a deep copy can substitute
            // its own copy of them. The remaining fields are assigned directly.
            m_referenceAxes = context.UpdateReference(existingInstance.m_referenceAxes);
            m_epoch = existingInstance.m_epoch;
            m_initialRotation = existingInstance.m_initialRotation;
            m_spinAxis = existingInstance.m_spinAxis;
            m_initialRotationalVelocity = existingInstance.m_initialRotationalVelocity;
            m_constantRotationalAcceleration = existingInstance.m_constantRotationalAcceleration;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="AxesLinearRate" /> class as a clone of
        /// an existing instance.
        /// </summary>
        /// <param name="context">
        /// The CopyContext instance managing the complex copy operation.  If null, a new CopyContext
        /// will be created using CopyContext::CopyContext().
        /// </param>
        /// <returns>The new instanece of <see cref="AxesLinearRate"/>.</returns>
        public override object Clone(CopyContext context)
        {
            return new AxesLinearRate(this, context);
        }

        /// <summary>
        /// Enumerates all dependencies of this object, notifying the dependency enumerator
        /// of each reference.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            // The reference axes are the only dependency, since the other fields are plain values.
            enumerator.Enumerate(this.m_referenceAxes);
        }

        /// <summary>
        /// Computes the current hash code of this object definition.  This should use <c>DefinitionalObject.GetDefinitionHashCode</c>
        /// for any defining references to additional complex objects.  Note that the hash code and the comparison of
        /// definitions via CheckForSameDefintion must remain logically consistent.
        /// </summary>
        /// <returns>the hash code</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // Must cover the same fields as CheckForSameDefinition, because instances that compare
            // as the same definition need equal hash codes. The reference axes enter through their
            // definition hash, matching AreSameDefinition, not through their object identity.
            return HashCode.Combine(358592934, this.m_constantRotationalAcceleration.GetHashCode(), this.m_epoch.GetHashCode(), this.m_initialRotation.GetHashCode(), this.m_initialRotationalVelocity.GetHashCode(), DefinitionalObject.GetDefinitionHashCode(this.m_referenceAxes), this.m_spinAxis.GetHashCode());
        }

        /// <summary>
        /// Checks if this object has the same definition as another object.  Note that this must 
        /// remain logically consistent with ComputeCurrentDefinitionHashCode.
        /// </summary>
        /// <param name="other">the other object to check for an identical definition</param>
        /// <returns>True if the other objects are of the same type and have identical definitions,
        /// other than possibly the ObjectIdentifierString; otherwise, false.</returns>
        protected override bool CheckForSameDefinition(Axes other)
        {
            AxesLinearRate axesLinearRate = other as AxesLinearRate;

            // Doubles are compared exactly, so axes that differ only by round-off are different
            // definitions. The type test makes any other Axes subclass compare unequal.
            return axesLinearRate != null && m_epoch.IsIdentical(axesLinearRate.m_epoch) && m_initialRotation.Equals(axesLinearRate.m_initialRotation) && m_spinAxis == axesLinearRate.m_spinAxis
                    && m_initialRotationalVelocity == axesLinearRate.m_initialRotationalVelocity && m_constantRotationalAcceleration == axesLinearRate.m_constantRotationalAcceleration &&
                AreSameDefinition(m_referenceAxes, axesLinearRate.m_referenceAxes);
        }

        /// <summary>
        /// Gets an AxesEvaluator for computing the orientation of these axes.
        /// </summary>
        /// <param name="group">The evaluator group to which the evaluator
        /// belongs.</param>
        /// <returns>The evaluator.</returns>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // A null group throws at once, before any evaluator is requested.
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            // The group receives the factory rather than a finished evaluator, so the group
            // decides when CreateEvaluator runs.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Properties can be set in any order, so the null check for the reference axes waits
            // until an evaluator is built.
            if (this.m_referenceAxes == null)
            {
                throw new PropertyInvalidException("ReferenceAxes", PropertyInvalidException.PropertyCannotBeNull);
            }

            // The evaluator gets the current values rather than this object. Later changes to an
            // unfrozen instance do not reach an evaluator that already exists.
            return new Evaluator(m_referenceAxes, m_epoch, m_initialRotation, m_spinAxis, m_initialRotationalVelocity, m_constantRotationalAcceleration);
        }

        /// <summary>
        /// Rotates about the spin axis by angle = w0*dt + a*dt*dt/2, applied on top of the initial
        /// rotation.
        /// </summary>
        private class Evaluator : AxesEvaluator
        {
            private Axes m_referenceAxes;
            private JulianDate m_epoch;
            private UnitQuaternion m_initialRotation;
            private UnitCartesian m_spinAxis;
            private double m_initialRotationalVelocity;
            private double m_constantRotationalAcceleration;

            /// <summary>
            /// Gets the time intervals on which the data of this evaluator is available.
            /// </summary>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get
                {
                    // Defined wherever the reference axes are defined, because the constant values
                    // add no limits of their own.
                    return AxesEvaluator.CreateConstantDefinedIn(this.m_referenceAxes);
                }
            }

            /// <summary>
            /// Gets a value indicating whether the Evaluate function on this evaluator is 
            /// thread safe.  If false, instances must not call Evaluate simultaneously on 
            /// multiple threads.
            /// </summary>
            /// <value>True, always.</value>
            public override bool IsThreadSafe
            {
                // Evaluate only reads fields assigned at construction, so concurrent calls do not
                // interfere.
                get { return true; }
            }

            /// <summary>
            /// Gets a value indicating whether this evaluator is a time-varying evaluator.  If
            /// not, every call to Evaluate will return the same value and there
            /// will be only a single available interval.  If true, a system must be prepared
            /// to perform a full evaluation of the center for every call to Evaluate and the
            /// data may be available on a time interval subset.
            /// </summary>
            /// <value>True, always.</value>
            public override bool IsTimeVarying
            {
                get { return true; }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Evaluator"/> class.
            /// </summary>
            /// <param name="referenceAxes">The reference axes.</param>
            /// <param name="epoch">Epoch value.</param>
            /// <param name="initialRotation">Initial rotation.</param>
            /// <param name="spinAxis">Spin axis.</param>
            /// <param name="initialRotationalVelocity">Initial rotational velocity.</param>
            /// <param name="constantRotationalAcceleration">Constant rotational acceleration.</param>
            public Evaluator(Axes referenceAxes, JulianDate epoch, UnitQuaternion initialRotation, UnitCartesian spinAxis, double initialRotationalVelocity, double constantRotationalAcceleration)
            {
                // Every field is assigned only here or in the copy constructor and never changed
                // afterwards.
                m_referenceAxes = referenceAxes;
                m_epoch = epoch;
                m_initialRotation = initialRotation;
                m_spinAxis = spinAxis;
                m_initialRotationalVelocity = initialRotationalVelocity;
                m_constantRotationalAcceleration = constantRotationalAcceleration;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Evaluator" /> class as a clone of an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to be cloned.</param>
            /// <param name="context">
            /// The CopyContext instance managing the complex copy operation.  If null, a new CopyContext
            /// will be created using CopyContext::CopyContext().
            /// </param>
            [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            public Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_referenceAxes = context.UpdateReference(existingInstance.m_referenceAxes);
                m_epoch = existingInstance.m_epoch;
                m_initialRotation = existingInstance.m_initialRotation;
                m_spinAxis = existingInstance.m_spinAxis;
                m_initialRotationalVelocity = existingInstance.m_initialRotationalVelocity;
                m_constantRotationalAcceleration = existingInstance.m_constantRotationalAcceleration;
            }

            /// <summary>
            /// Updates the references to other held external instances.
            /// </summary>
            /// <param name="context">The context.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            /// <summary>
            /// Creates a new instance of the <see cref="Evaluator" /> class as a clone of
            /// an existing instance.
            /// </summary>
            /// <param name="context">
            /// The CopyContext instance managing the complex copy operation.  If null, a new CopyContext
            /// will be created using CopyContext::CopyContext().
            /// </param>
            /// <returns>The new instanece of <see cref="Evaluator"/>.</returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Evaluates the orientation of these axes.
            /// </summary>
            /// <param name="date">The date at which to evaluate the axes.</param>
            /// <returns>The orientation.</returns>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                // Seconds since the epoch. The value is negative before the epoch, and the same
                // formula then runs the motion backwards.
                double deltaT = (date - this.m_epoch).TotalSeconds;

                double initialAngularVelocity = m_initialRotationalVelocity;
                // Despite its name, this holds a*dt, the change in angular velocity since the
                // epoch, in radians per second.
                double constantAngularAcceleration = m_constantRotationalAcceleration * deltaT;

                // The spin axis is rotated by the initial rotation before the incremental rotation
                // is built about it.
                UnitCartesian axis = m_spinAxis.Rotate(this.m_initialRotation);
                // Average velocity times elapsed time, w0*dt + a*dt*dt/2. With w0 = 0.1, a = 0.02
                // and dt = 10 s the angle is (0.1 + 0.1) * 10 = 2 rad. At dt = 0 the angle is 0
                // and the result is the initial rotation.
                double angle = (initialAngularVelocity + constantAngularAcceleration / 2) * deltaT;

                AngleAxisRotation angleAxisRotation = new AngleAxisRotation(angle, axis);
                UnitQuaternion deltaRotation = new UnitQuaternion(angleAxisRotation);

                // The increment is composed on the left of the initial rotation. Quaternion
                // products do not commute, so swapping the operands gives a different orientation.
                return deltaRotation * m_initialRotation;
            }

            /// <summary>
            /// Evaluates the orientation and its derivatives of these axes.
            /// </summary>
            /// <param name="date">The date at which to evaluate the axes.</param>
            /// <param name="order">The order to which to evaluate the derivatives.</param>
            /// <returns>A motion holding the rotation, the angular velocity and the angular acceleration.</returns>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate date, int order)
            {
                double deltaT = (date - this.m_epoch).TotalSeconds;

                double angularVelocity = m_initialRotationalVelocity;
                double angularAcceleration = m_constantRotationalAcceleration * deltaT;
                // The angular acceleration is constant: a times the spin axis, the same at every
                // date.
                Cartesian angularAccelerationAngularVelocityBiProduct = m_constantRotationalAcceleration * m_spinAxis;

                // The angular velocity at the date is w0 + a*dt. With the numbers above that is
                // 0.1 + 0.02 * 10 = 0.3 rad/s.
                double deltaAngularVelocity = angularVelocity + angularAcceleration;
                Cartesian angularVelocityCartesian = deltaAngularVelocity * m_spinAxis;

                UnitCartesian axis = m_spinAxis.Rotate(this.m_initialRotation);

                // Uses the same angle formula as the single-result Evaluate. The two must stay
                // identical so both overloads report the same orientation.
                double angle = (angularVelocity + angularAcceleration / 2) * deltaT;

                AngleAxisRotation angleAxisRotation = new AngleAxisRotation(angle, axis);
                UnitQuaternion deltaRotation = new UnitQuaternion(angleAxisRotation);

                return new Motion<UnitQuaternion, Cartesian>(deltaRotation * m_initialRotation, angularVelocityCartesian, angularAccelerationAngularVelocityBiProduct);
            }

            /// <summary>
            /// Releases any resources held by this instance.
            /// </summary>
            /// <param name="disposing">If true, releases resources, if false, no action.</param>
            protected override void Dispose(bool disposing)
            {
            }

            /// <summary>
            /// Checks if the evaluator has data on all intervals in the <paramref name="consideredIntervals"/>.
            /// </summary>
            /// <param name="consideredIntervals">The intervals of interest.</param>
            /// <returns>The available intervals, which are always infinite.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // The closed-form model gives a value at every date, so the whole timeline is
                // reported whatever intervals are asked for.
                return TimeIntervalCollection.Infinite;
            }

            /// <summary>
            /// Checks if data is available at the specified date and time.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>True if the data is available at <paramref name="date"/>, false otherwise.</returns>
            public override bool IsAvailable(JulianDate date)
            {
                // True for every date, consistent with the infinite availability above.
                return true;
            }
        }
    }
}
