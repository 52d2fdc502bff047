using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// These axes are obtained by rotating the X-Axis along a Principal Axis 
    /// to the Principal direction together with rotation around the Principal 
    /// to make the local X-Z plane coincident with the Principal-Reference plane. 
    /// </summary>
    /// <remarks>
    /// <para>
    /// The <see cref="PrincipalAxis"/> is aligned with the <see cref="Principal"/> vector and the
    /// <see cref="ReferenceAxis"/> is constrained to lie in the plane containing the
    /// <see cref="Principal"/> and <see cref="Reference"/> vectors.
    /// </para>
    /// </remarks>
    public class AxesAlignedConstrained : Axes
    {
        private Vector m_principal;
        private Vector m_reference;
        private AxisIndicator m_principalAxis;
        private AxisIndicator m_referenceAxis;

        /// <summary>
        /// Gets or sets a property representing a primary direction in space around which 
        /// to align the rotation of the first axis of this set of axes.
        /// </summary>
        /// <value>
        /// The default is a <c>null</c> reference.
        /// </value>
        public Vector Principal
        {
            get { return m_principal; }
            set
            {
                ThrowIfFrozen();
                m_principal = value;
            }
        }

        /// <summary>
        /// Gets or sets a second point that defines a direction constrained to
        /// the plane by <see cref="Principal"/> and the constrained direction. 
        /// </summary>
        /// <value>
        /// The default is a <c>null</c> reference.
        /// </value>
        public Vector Reference
        {
            get { return m_reference; }
            set
            {
                ThrowIfFrozen();
                m_reference = value;
            }
        }

        /// <summary>
        /// Gets or sets an indicator that chooses which of the object's axes is aligned with the
        /// <see cref="Principal"/> direction.
        /// </summary>
        public AxisIndicator PrincipalAxis
        {
            get { return m_principalAxis; }
            set
            {
                ThrowIfFrozen();
                m_principalAxis = value;
            }
        }

        /// <summary>
        /// Gets or sets an indicator that chooses which of the object's axes is constrained to be 
        /// in the plane containing the primary axis and the constrained direction.
        /// </summary>
        public AxisIndicator ReferenceAxis
        {
            get { return m_referenceAxis; }
            set
            {
                ThrowIfFrozen();
                m_referenceAxis = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesAlignedConstrained"/> class.
        /// </summary>
        public AxesAlignedConstrained()
        {
        }

        /// <summary>
        /// Creates an instance of this class when the aligned and constrained axes are known in space.
        /// This constructor assumes that the x-axis is the aligned axis and the z-axis is the constrained axis.
        /// </summary>
        /// <param name="principal">
        /// The direction that the X-axis is aligned with.
        /// </param>
        /// <param name="reference">
        /// The reference that defines the X-Z plane.
        /// </param>
        public AxesAlignedConstrained(Vector principal, Vector reference)
            : this(principal, AxisIndicator.First, reference, AxisIndicator.Third)
        {
        }

        /// <summary>
        /// Creates an instance of this class when the aligned and constrained axes are known in space.
        /// </summary>
        /// <param name="principal">
        /// The direction that the <paramref name="principalAxis"/> is aligned with.
        /// </param>
        /// <param name="principalAxis">
        /// The axis that is aligned with <paramref name="principal"/>.
        /// </param>
        /// <param name="reference">
        /// The reference that defines the plane containing <paramref name="principalAxis"/> and <paramref name="referenceAxis"/>.
        /// </param>
        /// <param name="referenceAxis">
        /// The axis that is constrained to the plane.
        /// </param>
        public AxesAlignedConstrained(Vector principal, AxisIndicator principalAxis, Vector reference, AxisIndicator referenceAxis)
        {
            m_principal = principal;
            m_reference = reference;
            m_principalAxis = principalAxis;
            m_referenceAxis = referenceAxis;

            // The check runs after the fields are assigned. The plane is fixed by the principal
            // axis plus one other axis, so a pair of equal indicators is rejected with
            // InvalidOperationException. The property setters do not repeat this check.
            if (m_principalAxis == m_referenceAxis)
            {
                throw new InvalidOperationException(CoreLocalization.AlignedAndConstrainedAxesCannotBeSame);
            }
        }

        /// <summary>
        /// Initializes a new <see cref="AxesAlignedConstrained"/> instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance from which to copy.</param>
        /// <param name="context">The <see cref="CopyContext"/> instance holding the context for the copy operation.</param>
        /// <remarks>This constructor performs a deep copy, so all properties which themselves are reference types are copied recursively.  
        /// However, this constructor does not recursively call the <see cref="DefinitionalObject.Freeze"/> method on dependent objects.</remarks>
        protected AxesAlignedConstrained(AxesAlignedConstrained existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Vectors are passed through the copy context, so vectors shared within one copy
            // operation are resolved consistently. Axis indicators are assigned directly.
            m_principal = context.UpdateReference(existingInstance.m_principal);
            m_principalAxis = existingInstance.m_principalAxis;
            m_reference = context.UpdateReference(existingInstance.m_reference);
            m_referenceAxis = existingInstance.m_referenceAxis;
        }

        /// <summary>
        /// Creates a deep copy of this instance, such that the new instance shares
        /// no child objects with this instance. Any dependencies on other objects
        /// is also cloned.
        /// </summary>
        /// <param name="context">The <see cref="CopyContext"/> object used to manage the copy operation.</param>
        /// <returns>
        /// The copy of this instance.  The dynamic type of the returned value will be the same as the instance on which
        /// this method is called.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new AxesAlignedConstrained(this, context);
        }

        /// <summary>
        /// Enumerates all of an <see cref="AxesAlignedConstrained"/> instance's dependencies.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> to use for the enumeration.</param>
        /// <remarks>This method enumerates the <see cref="Principal"/> and <see cref="Reference"/> properties.</remarks>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            // Only the two vectors are reported as dependencies. The axis indicators are plain
            // values held by this object.
            enumerator.Enumerate(m_principal);
            enumerator.Enumerate(m_reference);
        }

        /// <summary>
        /// Computes the hash code of this <see cref="AxesAlignedConstrained"/> instance.
        /// </summary>
        /// <returns>The hash code for this instance.</returns>
        /// <remarks>
        /// The hash code of an <see cref="AxesAlignedConstrained"/> instance is computed by combining
        /// the hash codes of the <see cref="Principal"/>, <see cref="Reference"/>,
        /// <see cref="PrincipalAxis"/>, and <see cref="ReferenceAxis"/> properties.
        /// </remarks>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The fixed leading constant is mixed into every hash of this type. Another Axes type
            // that hashes the same components therefore still tends to get a different value.
            return HashCode.Combine(
               2132545294,
               GetDefinitionHashCode(m_principal),
               GetDefinitionHashCode(m_reference),
               PrincipalAxis.GetHashCode(),
               ReferenceAxis.GetHashCode());
        }

        /// <summary>
        /// Retrieves the optimized <see cref="AxesEvaluator"/> for these axes from the provided <see cref="EvaluatorGroup"/>.
        /// If the evaluator does not exist in <paramref name="group"/> it will be created.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> to coordinate the creation of the <see cref="AxesEvaluator"/>.</param>
        /// <returns>
        /// The evaluator that can compute transformation matrices for this set of axes during propagation.
        /// If either the <see cref="Principal"/> or <see cref="Reference"/> are static (not time-varying), the returned evaluator
        /// is optimized such that it is no longer considered time-varying.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is <c>null</c>.</exception>
        /// <exception cref="VALLELOR.Foundation.Geometry.PropertyInvalidException"><see cref="Principal"/> or <see cref="Reference"/> properties is <c>null</c>.</exception>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // The group calls CreateEvaluator only when it needs to build a new evaluator. The
            // null checks on Principal and Reference happen there, not at this point.
            return group.CreateEvaluator(CreateEvaluator);
        }

        /// <summary>
        /// Creates the optimized <see cref="AxesEvaluator"/> for these axes from the provided <see cref="EvaluatorGroup"/>.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> to coordinate the creation of the <see cref="AxesEvaluator"/>.</param>
        /// <returns>
        /// The evaluator that can compute transformation matrices for this set of axes during propagation.
        /// If either the <see cref="Principal"/> or <see cref="Reference"/> are static (not time-varying), the returned evaluator
        /// is optimized such that it is no longer considered time-varying.
        /// </returns>
        /// <exception cref="VALLELOR.Foundation.Geometry.PropertyInvalidException"><see cref="Principal"/> or <see cref="Reference"/> properties is <c>null</c>.</exception>
        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Principal and Reference may stay null while the axes are being configured. They are
            // required only once an evaluator is built.
            if (Principal == null)
            {
                throw new PropertyInvalidException("Principal",
                    PropertyInvalidException.PropertyCannotBeNull);
            }
            if (Reference == null)
            {
                throw new PropertyInvalidException("Reference",
                    PropertyInvalidException.PropertyCannotBeNull);
            }
            // The evaluator reports itself as not time-varying only when neither the principal nor
            // the reference evaluator varies.
            return new Evaluator(group, this).SimplifyIfNotTimeVarying(group);
        }

        /// <summary>
        /// Computes the transformation from the principal direction to the reference.
        /// </summary>
        /// <param name="principal">The principal direction.</param>
        /// <param name="reference">The constraining direction.</param>
        /// <returns>The rotational transformation from aligned-constrained to the fixed frame.</returns>
        public static UnitQuaternion ComputeTransformation(Cartesian principal, Cartesian reference)
        {
            // The values are wrapped as motions with no derivatives and evaluated at order 0, and
            // only the rotation is kept. No indicator rotation is applied, so the result matches
            // principal = First and reference = Third.
            return
                ComputeTransformation(new Motion<Cartesian>(principal), new Motion<Cartesian>(reference), 0)
                    .Value;
        }

        /// <summary>
        /// Computes the transformation from the principal direction to the reference, that aligns the provided
        /// axes as well.
        /// </summary>
        /// <param name="principal">The principal direction.</param>
        /// <param name="principalAxis">The axis that <paramref name="principal"/> will be aligned following the transformation.</param>
        /// <param name="reference">The constraining direction.</param>
        /// <param name="referenceAxis">The axis that will lie in the plane of the principal and reference directions.</param>
        /// <returns>The rotational transformation from aligned-constrained to the fixed frame.</returns>
        public static UnitQuaternion ComputeTransformation(
            Cartesian principal, AxisIndicator principalAxis, Cartesian reference, AxisIndicator referenceAxis)
        {
            return
                ComputeTransformation(
                    new Motion<Cartesian>(principal), principalAxis, new Motion<Cartesian>(reference), referenceAxis, 0)
                    .Value;
        }

        /// <summary>
        /// Computes the transformation from the principal direction to the reference.
        /// </summary>
        /// <param name="principal">The principal direction.</param>
        /// <param name="reference">The constraining direction.</param>
        /// <param name="order">The number of derivatives to compute.  The minimum value is 0.</param>
        /// <returns>The rotational transformation from aligned-constrained to the fixed frame.</returns>
        public static Motion<UnitQuaternion, Cartesian> ComputeTransformation(Motion<Cartesian> principal, Motion<Cartesian> reference, int order)
        {
            // No axis-indicator rotation is applied here. GetRotationFromDefaultOrientation(First,
            // Third) returns Identity, so this overload equals the indicator overloads called with
            // First and Third.
            return AlignedConstrained.GetMotion(principal, reference, order);
        }

        /// <summary>
        /// Computes the transformation from the principal direction to the reference.
        /// </summary>
        /// <param name="principal">The principal direction.</param>
        /// <param name="reference">The constraining direction.</param>
        /// <param name="order">The number of derivatives to compute.  The minimum value is 0.</param>
        /// <returns>The rotational transformation from aligned-constrained to the fixed frame.</returns>
        public static Motion<UnitQuaternion, Cartesian> ComputeTransformation(
            Motion<UnitCartesian, Cartesian> principal, Motion<UnitCartesian, Cartesian> reference,
            int order)
        {
            return AlignedConstrained.GetMotion(principal, reference, order);
        }

        /// <summary>
        /// Computes the transformation from the principal direction to the reference.
        /// </summary>
        /// <param name="principal">The principal direction.</param>
        /// <param name="reference">The constraining direction.</param>
        /// <param name="principalAxis">The axis that <paramref name="principal"/> will be aligned following the transformation.</param>
        /// <param name="referenceAxis">The axis that will lie in the plane of the principal and reference directions.</param>
        /// <param name="order">The number of derivatives to compute.  The minimum value is 0.</param>
        /// <returns>The rotational transformation from aligned-constrained to the fixed frame.</returns>
        public static Motion<UnitQuaternion, Cartesian> ComputeTransformation(Motion<Cartesian> principal, AxisIndicator principalAxis , Motion<Cartesian> reference, AxisIndicator referenceAxis, int order)
        {
            // The indicator rotation is constant. It gets order default-valued rate entries so
            // Compose receives both motions at the same order.
            UnitQuaternion defaultOrientationRotation = GetRotationFromDefaultOrientation(principalAxis, referenceAxis);
            // The indicator rotation is the left operand of the composition, matching m_rotation *
            // aligned in Evaluator.Evaluate. Quaternion products depend on operand order.
            return RotationalTransformation.Compose(new Motion<UnitQuaternion, Cartesian>(defaultOrientationRotation, new Cartesian[order]),
                AlignedConstrained.GetMotion(principal, reference, order), order);
        }

        /// <summary>
        /// Computes the transformation from the principal direction to the reference.
        /// </summary>
        /// <param name="principal">The principal direction.</param>
        /// <param name="reference">The constraining direction.</param>
        /// <param name="principalAxis">The axis that <paramref name="principal"/> will be aligned following the transformation.</param>
        /// <param name="referenceAxis">The axis that will lie in the plane of the principal and reference directions.</param>
        /// <param name="order">The number of derivatives to compute.  The minimum value is 0.</param>
        /// <returns>The rotational transformation from aligned-constrained to the fixed frame.</returns>
        public static Motion<UnitQuaternion, Cartesian> ComputeTransformation(Motion<UnitCartesian, Cartesian> principal, AxisIndicator principalAxis, Motion<UnitCartesian, Cartesian> reference, AxisIndicator referenceAxis, int order)
        {
            UnitQuaternion defaultOrientationRotation = GetRotationFromDefaultOrientation(principalAxis, referenceAxis);
            return RotationalTransformation.Compose(new Motion<UnitQuaternion, Cartesian>(defaultOrientationRotation, new Cartesian[order]),
                AlignedConstrained.GetMotion(principal, reference, order), order);
        }

        /// <summary>
        /// Maps an indicator pair to a fixed rotation that is applied after the First/Third
        /// solution. When principal is First, every reference except Second falls through to
        /// Identity. The pair is not validated here.
        /// </summary>
        private static UnitQuaternion GetRotationFromDefaultOrientation(AxisIndicator principalAxis, AxisIndicator referenceAxis)
        {
            // start off with no rotation applied
            UnitQuaternion rotation = UnitQuaternion.Identity;

            // About 0.70711. A quaternion with two such components and the rest zero has length 1,
            // because 0.5 + 0.5 = 1.
            double sqrt2Over2 = Math.Sqrt(2.0) / 2.0;

            if (principalAxis == AxisIndicator.Second)
            {
                rotation = new UnitQuaternion(sqrt2Over2, 0.0, 0.0, -sqrt2Over2);

                if (referenceAxis == AxisIndicator.First)
                {
                    // The extra rotation is multiplied on the left of the base rotation for the
                    // Second principal axis.
                    rotation = new UnitQuaternion(sqrt2Over2, 0.0, sqrt2Over2, 0.0).Multiply(rotation);
                }
            }
            else if (principalAxis == AxisIndicator.Third)
            {
                rotation = new UnitQuaternion(sqrt2Over2, 0.0, sqrt2Over2, 0.0);

                if (referenceAxis == AxisIndicator.First)
                {
                    // Only the reference axis differs from the Third/Third case. The extra
                    // rotation is multiplied on the left of the shared base rotation.
                    rotation = new UnitQuaternion(0.0, 0.0, 0.0, -1.0).Multiply(rotation);
                }
                else if (referenceAxis == AxisIndicator.Second)
                {
                    rotation = new UnitQuaternion(sqrt2Over2, 0.0, 0.0, sqrt2Over2).Multiply(rotation);
                }
            }
            else if (principalAxis == AxisIndicator.First && referenceAxis == AxisIndicator.Second)
            {
                rotation = new UnitQuaternion(sqrt2Over2, sqrt2Over2, 0.0, 0.0);
            }

            return rotation;
        }

        /// <summary>
        /// Determines whether this instance has the same definition as another instance.
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <returns>
        ///   <c>true</c> if this instance has the same definition as the <paramref name="other"/> instance; otherwise, <c>false</c>.
        /// </returns>
        protected override bool CheckForSameDefinition(Axes other)
        {
            // The as cast also accepts derived types. Any other type, or null, compares unequal.
            AxesAlignedConstrained o = other as AxesAlignedConstrained;

            if (o == null)
            {
                return false;
            }

            // The cheap indicator comparisons run before the vector definition comparisons.
            if (m_principalAxis != o.m_principalAxis || m_referenceAxis != o.m_referenceAxis)
            {
                return false;
            }

            if(!AreSameDefinition(m_principal, o.m_principal))
            {
                return false;
            }

            if (!AreSameDefinition(m_reference, o.m_reference))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An <see cref="AxesEvaluator"/> that computes axes that are aligned and constrained to vectors.
        /// </summary>
        private sealed class Evaluator : AxesEvaluator
        {
            private VectorEvaluator m_principalEvaluator;
            private VectorEvaluator m_referenceEvaluator;
            private UnitQuaternion m_rotation;

            /// <summary>
            /// Gets a value indicating whether the value returned from the <see cref="Evaluate(JulianDate)"/> method
            /// changes as its argument changes.
            /// </summary>
            /// <value>
            /// <c>true</c> if the value of the <see cref="Evaluate(JulianDate)"/> method varies with the date
            /// argument; otherwise, <c>false</c>.
            /// </value>
            public override bool IsTimeVarying
            {
                // If either input varies with time, the orientation varies too.
                get { return m_principalEvaluator.IsTimeVarying || m_referenceEvaluator.IsTimeVarying; }
            }

            /// <summary>
            /// Gets the intervals over which the axes computed by this evaluator are defined.
            /// </summary>
            /// <value>The intervals of the principal evaluator.</value>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                // Only the principal evaluator's intervals are reported here.
                get { return m_principalEvaluator.DefinedInIntervals; }
            }

            /// <summary>
            /// Gets a value indicating whether this instance is thread safe.
            /// </summary>
            /// <value><c>true</c> if this instance is thread safe; otherwise, <c>false</c>.</value>
            public override bool IsThreadSafe
            {
                get
                {
                    return m_principalEvaluator.IsThreadSafe &&
                        m_referenceEvaluator.IsThreadSafe;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Evaluator"/> class.
            /// </summary>
            /// <param name="group">The group used to manage the creation of nested evaluators.</param>
            /// <param name="axes">The instance from which to retrieve property values.</param>
            public Evaluator(EvaluatorGroup group, AxesAlignedConstrained axes)
            {
                m_principalEvaluator = axes.Principal.GetEvaluator(group);
                // The reference is evaluated through a VectorInVectorsAxes built from Reference
                // and Principal, not through Reference's own evaluator.
                m_referenceEvaluator =
                    new VectorInVectorsAxes(axes.Reference, axes.Principal).GetEvaluator(
                        group);

                // The indicators are read once, when the evaluator is created. Changing
                // PrincipalAxis or ReferenceAxis later does not affect an evaluator that already
                // exists.
                m_rotation = GetRotationFromDefaultOrientation(axes.m_principalAxis, axes.m_referenceAxis);
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Evaluator"/> class as a copy of an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance from which to copy.</param>
            /// <param name="context">The <see cref="CopyContext"/> to use for the copy operation.</param>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The copy first shares the source's nested evaluators. UpdateEvaluatorReferences
                // then maps them through the context.
                m_principalEvaluator = existingInstance.m_principalEvaluator;
                m_referenceEvaluator = existingInstance.m_referenceEvaluator;
                m_rotation = existingInstance.m_rotation;

                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the evaluator references used by this instance based on the <see cref="CopyContext"/> provided.
            /// </summary>
            /// <param name="context">The <see cref="CopyContext"/> instance holding the context for the copy operation.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_principalEvaluator = context.UpdateReference(m_principalEvaluator);
                m_referenceEvaluator = context.UpdateReference(m_referenceEvaluator);
            }

            /// <summary>
            /// Gets a value indicating whether this evaluator can evaluate axes at the requested <see cref="JulianDate"/>.
            /// </summary>
            /// <param name="date">The date at which to evaluate the orientation of the axes.</param>
            /// <returns>
            /// <c>true</c> if both the principal and reference evaluators are available at the requested date;
            /// otherwise, <c>false</c>.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return m_principalEvaluator.IsAvailable(date) && m_referenceEvaluator.IsAvailable(date);
            }

            /// <summary>
            /// Gets a <see cref="TimeIntervalCollection"/> indicating the intervals during which the value
            /// produced by this evaluator is available.
            /// </summary>
            /// <param name="consideredIntervals">The intervals to consider.</param>
            /// <returns>
            /// The intersection of the availability intervals of the principal and reference evaluators
            /// within the <paramref name="consideredIntervals"/>.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // A date counts as available only when both inputs are available, so the two sets
                // are intersected.
                return m_principalEvaluator.GetAvailabilityIntervals(consideredIntervals).Intersect(m_referenceEvaluator.GetAvailabilityIntervals(consideredIntervals));
            }

            /// <summary>
            /// Returns the rotational transformation representing these axes evaluated at a given date.
            /// </summary>
            /// <param name="date">The date at which to evaluate the axes.</param>
            /// <returns>A quaternion that represents the transformation.</returns>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                Cartesian principal = m_principalEvaluator.Evaluate(date);
                Cartesian reference = m_referenceEvaluator.Evaluate(date);

                UnitQuaternion aligned =
                    ComputeTransformation(principal, reference);

                // With the default First/Third indicators, m_rotation is Identity and this returns
                // aligned unchanged.
                return m_rotation * aligned;
            }

            /// <summary>
            /// Returns the rotational transformation representing these axes evaluated at a given date and the given order of derivatives.
            /// </summary>
            /// <param name="x">The date at which to evaluate the axes.</param>
            /// <param name="order">The number of derivatives to compute.</param>
            /// <returns>A motion that represents the transformation of these axes at the given time <paramref name="x"/>.</returns>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate x, int order)
            {
                // Holds order default-valued rate entries so that Compose receives both motions at
                // the same order.
                Motion<UnitQuaternion, Cartesian> align = new Motion<UnitQuaternion, Cartesian>(
                    m_rotation, new Cartesian[order]);

                Motion<Cartesian> principal = m_principalEvaluator.Evaluate(x, order);
                Motion<Cartesian> reference = m_referenceEvaluator.Evaluate(x, order);

                Motion<UnitQuaternion, Cartesian> constraint = ComputeTransformation(principal, reference, order);

                return RotationalTransformation.Compose(align, constraint, order);
            }

            /// <summary>
            /// Creates a deep copy of this instance, such that the new instance shares
            /// no child objects with this instance. Any dependencies on other objects
            /// is also cloned.
            /// </summary>
            /// <param name="context">The <see cref="CopyContext"/> object used to manage the copy operation.</param>
            /// <returns>
            /// The copy of this instance.  The dynamic type of the returned value will be the same as the instance on which
            /// this method is called.
            /// </returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Disposes the evaluators in this class.
            /// </summary>
            /// <param name="disposing">
            /// <c>true</c> to release managed resources; <c>false</c> to release only native resources.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Both nested evaluators are disposed together with this evaluator.
                    m_principalEvaluator.Dispose();
                    m_referenceEvaluator.Dispose();
                }
            }
        }
    }
}
