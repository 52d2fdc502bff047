using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A covariance that is the same at all times with respect to its orientation frame.
    /// </summary>
    /// <remarks>
    /// <img src="../images/ConstantCovariance3By3.png" alt="ConstantCovariance3By3 Image" />
    /// </remarks>
    public class ConstantCovariance3By3 :
        DynamicCovariance3By3
    {
        /// <summary>
        /// Standard deviations along the three orientation axes; they never change with time, only
        /// the orientation of those axes can.
        /// </summary>
        Cartesian m_sigmas;
        /// <summary>
        /// Null after the parameterless constructor until SetOrientationAxes is called; the
        /// two-argument GetEvaluator rejects that state.
        /// </summary>
        Axes m_axes;

        /// <summary>
        /// Gets the orientation of this covariance matrix.
        /// </summary>
        public override Axes OrientationAxes
        {
            get { return m_axes; }
        }

        /// <summary>
        /// Gets or sets the standard deviations of the covariance.
        /// </summary>
        public Cartesian Sigmas
        {
            get { return m_sigmas; }
            set
            {
                ThrowIfFrozen();
                m_sigmas = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantCovariance3By3"/> class with all
        /// standard deviations equal to zero.
        /// </summary>
        public ConstantCovariance3By3()
        {
            m_sigmas = Cartesian.Zero;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantCovariance3By3"/> class with
        /// the given standard deviations and orientation.
        /// </summary>
        /// <param name="standardDeviations">The standard deviations of the covariance.</param>
        /// <param name="orientationAxes">The orientation of this covariance matrix.</param>
        public ConstantCovariance3By3(Cartesian standardDeviations, Axes orientationAxes)
        {
            m_sigmas = standardDeviations;
            m_axes = orientationAxes;
        }

        /// <summary>
        /// Constructor to create a copy.
        /// </summary>
        /// <param name="existingInstance">Instance to clone.</param>
        /// <param name="context">Defines which objects (if any) are to be cloned along with this instance.</param>
        protected ConstantCovariance3By3(ConstantCovariance3By3 existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_sigmas = existingInstance.m_sigmas;
            // The axes go through the copy context, so the copy refers to the original axes or a
            // cloned one as the context decides.
            m_axes = context.UpdateReference(existingInstance.m_axes);
        }

        /// <summary>
        /// Creates a copy of the current instance.
        /// </summary>
        /// <returns>The newly created object that is a copy of the current instance.</returns>
        /// <param name="context">Defines which objects (if any) are to be cloned along with this instance.</param>
        public override object Clone(CopyContext context)
        {
            return new ConstantCovariance3By3(this, context);
        }

        /// <summary>
        /// Determines whether the definition of this instance is the same as the definition of another instance.
        /// </summary>
        /// <remarks>This method does not check base types or interfaces.</remarks>
        /// <returns>True if the definitions are the same; otherwise, false.</returns>
        /// <param name="other">The instance to compare to this instance.</param>
        public override bool CheckForSameDefinition(DynamicCovariance3By3 other)
        {
            ConstantCovariance3By3 otherTyped = other as ConstantCovariance3By3;

            // The sigmas must match exactly, with no tolerance, and the axes are compared by
            // definition rather than by reference.
            return otherTyped != null &&
                DefinitionalObject.AreSameDefinition(m_axes, otherTyped.m_axes) &&
                m_sigmas == otherTyped.m_sigmas;
        }

        /// <summary>
        /// This method is used to compute to the definition hash code for objects derived
        /// from <see cref="DynamicCovariance3By3"/>.
        /// </summary>
        /// <returns>The definition hash code for the current state of this instance.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForDynamicCovariance3By3DerivedObject()
        {
            // Hashes the same two fields that CheckForSameDefinition compares, so equal
            // definitions give equal hash codes; the constant keeps this type apart from other
            // covariances.
            return HashCode.Combine(
                578029554,
                DefinitionalObject.GetDefinitionHashCode(m_axes),
            m_sigmas.GetHashCode());
        }

        /// <summary>
        /// Returns all dependencies for objects derived from <see cref="DynamicCovariance3By3"/>.
        /// </summary>
        /// <param name="enumerator">
        /// The enumerator that is used to enumerate dependencies created by
        /// <see cref="M:VALLELOR.Foundation.Infrastructure.DependencyObject.CreateDependencyEnumerator"/>.
        /// </param>
        protected override void EnumerateDependenciesOfDynamicCovariance3By3DerivedObject(
            DependencyEnumerator enumerator)
        {
            // Only the axes are a dependency; the sigmas are plain values held by this instance.
            enumerator.Enumerate(m_axes);
        }

        /// <summary>
        /// Gets an evaluator for the covariance.
        /// </summary>
        /// <param name="group">The evaluator group.</param>
        /// <returns>An evaluator.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is null.</exception>
        public override Covariance3By3Evaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            // Data from this evaluator is expressed in the covariance's own orientation axes.
            return group.CreateEvaluator(CreateEvaluator, OrientationAxes);
        }

        /// <summary>
        /// Gets an evaluator for the covariance.
        /// </summary>
        /// <param name="definedIn">The axes that this evaluator will be used to compute data in.</param>
        /// <param name="group">The evaluator group.</param>
        /// <returns>An evaluator.</returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="definedIn"/> is null.-or-
        ///     <paramref name="group"/> is null.
        /// </exception>
        public override Covariance3By3Evaluator GetEvaluator(Axes definedIn, EvaluatorGroup group)
        {
            if (definedIn == null)
            {
                throw new ArgumentNullException("definedIn");
            }

            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            if (m_axes == null)
            {
                throw new PropertyInvalidException("OrientationAxes", PropertyInvalidException.PropertyCannotBeNull);
            }

            return group.CreateEvaluator(CreateEvaluator, definedIn);
        }

        Covariance3By3Evaluator CreateEvaluator(EvaluatorGroup group, Axes definedIn)
        {
            // The evaluator pairs the fixed sigmas with the rotation between the orientation axes
            // and definedIn, so only the orientation varies with time.
            return new CovarianceEvaluator(m_sigmas, (new AxesInAxes(definedIn, OrientationAxes)).GetEvaluator(group), definedIn);
        }

        /// <summary>
        /// Sets the <see cref="OrientationAxes"/> property.
        /// </summary>
        /// <remarks>
        /// This method is provided instead of a simple setter property to prevent JavaScript API users from accidentally setting
        /// the axes of a constant covariance.  A constant covariance's covariance must refer to the axes by reference and not copy.
        /// </remarks>
        /// <param name="orientationAxes">The orientation of this covariance matrix.</param>
        public void SetOrientationAxes(Axes orientationAxes)
        {
            // Fails once frozen, like the Sigmas setter.
            ThrowIfFrozen();
            m_axes = orientationAxes;
        }

        /// <summary>
        /// Evaluates a covariance whose size is fixed and whose orientation follows an axes
        /// evaluator, so availability, time variation and thread safety all come from that
        /// evaluator.
        /// </summary>
        private class CovarianceEvaluator :
            Covariance3By3Evaluator
        {
            Cartesian m_sigmas;
            AxesEvaluator m_bodyToDefined;
            Axes m_definedIn;

            public override Axes DefinedIn
            {
                get { return m_definedIn; }
            }

            public override bool IsTimeVarying
            {
                get { return m_bodyToDefined.IsTimeVarying; }
            }

            public override bool IsThreadSafe
            {
                get { return m_bodyToDefined.IsThreadSafe; }
            }

            public CovarianceEvaluator(Cartesian sigmas, AxesEvaluator bodyToDefined, Axes definedIn)
            {
                m_sigmas = sigmas;
                m_bodyToDefined = bodyToDefined;
                m_definedIn = definedIn;
            }

            private CovarianceEvaluator(CovarianceEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_sigmas = existingInstance.m_sigmas;
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                m_bodyToDefined = existingInstance.m_bodyToDefined;

                // The axes evaluator is first copied by reference and then passed through the
                // context here, so a context that clones evaluators replaces it.
                UpdateEvaluatorReferences(context);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_bodyToDefined.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_bodyToDefined.GetAvailabilityIntervals(consideredIntervals);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_bodyToDefined = context.UpdateReference(m_bodyToDefined);
            }

            public override Motion<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> Evaluate(JulianDate x, int order)
            {
                Motion<UnitQuaternion, Cartesian> bodyToDefined = m_bodyToDefined.Evaluate(x, order);
                // The order is raised to at least what the rotation supplied, so no rotation
                // derivative is dropped.
                order = Math.Max(order, bodyToDefined.Order);

                Covariance3By3SizeAndOrientation value =
                    new Covariance3By3SizeAndOrientation(m_sigmas, bodyToDefined.Value);
                Covariance3By3Derivative[] derivatives = new Covariance3By3Derivative[order];

                int i = 0;
                // Size derivatives are always zero because the sigmas are constant; orientation
                // derivative i+1 comes from rotation entry i+1.
                for (; i < bodyToDefined.Order; ++i)
                {
                    derivatives[i] = new Covariance3By3Derivative(Cartesian.Zero, bodyToDefined[i + 1], i + 1);
                }

                // Past what the rotation supplied, the orientation derivative is
                // Cartesian.Undefined while the size derivative stays zero. Example: requested
                // order 3 with a rotation of order 1 gives one known rate and two undefined
                // entries.
                for (; i < order; ++i)
                {
                    derivatives[i] = new Covariance3By3Derivative(Cartesian.Zero, Cartesian.Undefined, i + 1);
                }

                return new Motion<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>(value, derivatives);
            }

            public override object Clone(CopyContext context)
            {
                return new CovarianceEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The evaluator owns the axes evaluator it was given and disposes it along
                    // with itself.
                    m_bodyToDefined.Dispose();
                }
            }
        }
    }
}
