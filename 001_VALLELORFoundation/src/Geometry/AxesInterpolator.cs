using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Defines orientation as a function of time by interpolating orientation data.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <see cref="Axes.GetEvaluator"/> returns an evaluator of type <see cref="AxesEvaluator"/>
    /// that can be used for evaluation.
    /// </para>
    /// <para>
    /// The orientation can be set either by using the data and degree constructors, which create the
    /// <see cref="Interpolator"/> property, or by setting the <see cref="Interpolator"/>
    /// property directly.
    /// </para>
    /// </remarks>
    /// <seealso cref="ReferenceFrame"/>
    public class AxesInterpolator : Axes
    {
        private RotationalMotionInterpolator m_interpolator;
        private Axes m_referenceAxes;

        #region Properties

        /// <summary>
        /// Gets or sets the reference axes relative to which the output motion will be observed.
        /// </summary>
        /// <exception cref="ObjectFrozenException">Thrown when <see cref="Axes.Freeze"/> has previously been called on this object.</exception>
        public Axes ReferenceAxes
        {
            get { return m_referenceAxes; }
            // ThrowIfFrozen runs before the assignment, so a frozen instance never changes. The
            // definition hash and comparison read these fields.
            set { ThrowIfFrozen(); m_referenceAxes = value; }
        }

        /// <summary>
        /// Gets or sets the orientation interpolator.
        /// </summary>
        /// <value>
        /// The <see cref="RotationalMotionInterpolator"/> that is evaluated to obtain orientation values.
        /// </value>
        /// <exception cref="ObjectFrozenException">Thrown when <see cref="Axes.Freeze"/> has previously been called on this object.</exception>
        public RotationalMotionInterpolator Interpolator
        {
            get { return m_interpolator; }
            // Frozen instances reject the new interpolator before any field changes.
            set { ThrowIfFrozen(); m_interpolator = value; }
        }

        #endregion // Properties

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance with no reference axes and no interpolator.
        /// </summary>
        [SuppressMessage("VALLELOR.DisposalChecker", "Spurious warning.")]
        public AxesInterpolator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesInterpolator"/> class by interpolating
        /// input data using built-in interpolation algorithms.
        /// </summary>
        /// <param name="referenceAxes">The reference axes relative to which the output motion will be computed.</param>
        /// <param name="algorithmType">The interpolation algorithm to use.</param>
        /// <param name="degree">The degree of <paramref name="algorithmType"/>.</param>
        /// <param name="data">The data to interpolate.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="algorithmType"/> is
        /// <see cref="InterpolationAlgorithmType.Linear"/> and <paramref name="degree"/> is not 1.</exception>
        [SuppressMessage("VALLELOR.DisposalChecker", "Spurious warning.")]
        public AxesInterpolator(Axes referenceAxes, InterpolationAlgorithmType algorithmType, int degree,
                                DateMotionCollection<UnitQuaternion, Cartesian> data)
            : this(referenceAxes, GetInterpolationAlgorithm(algorithmType), degree, data, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesInterpolator"/> class by interpolating
        /// input data using built-in interpolation algorithms.
        /// </summary>
        /// <param name="referenceAxes">The reference axes relative to which the output motion will be computed.</param>
        /// <param name="algorithmType">The interpolation algorithm to use.</param>
        /// <param name="degree">The degree of <paramref name="algorithmType"/>.</param>
        /// <param name="data">The data to interpolate.</param>
        /// <param name="segmentBoundaryTimes">A collection of dates at which to compute a new interpolation polynomial.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="algorithmType"/> is
        /// <see cref="InterpolationAlgorithmType.Linear"/> and <paramref name="degree"/> is not 1.</exception>
        [SuppressMessage("VALLELOR.DisposalChecker", "Spurious warning.")]
        public AxesInterpolator(Axes referenceAxes, InterpolationAlgorithmType algorithmType, int degree,
                                DateMotionCollection<UnitQuaternion, Cartesian> data, IList<JulianDate> segmentBoundaryTimes)
            : this(referenceAxes, GetInterpolationAlgorithm(algorithmType), degree, data, segmentBoundaryTimes)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesInterpolator"/> class by interpolating
        /// input data using custom interpolation algorithms.
        /// </summary>
        /// <param name="referenceAxes">The reference axes relative to which the output motion will be computed.</param>
        /// <param name="interpolationAlgorithm">The interpolation algorithm to use.</param>
        /// <param name="degree">The degree of <paramref name="interpolationAlgorithm"/>.</param>
        /// <param name="data">The data to interpolate.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="interpolationAlgorithm"/> is a
        /// <see cref="LinearApproximation"/> and <paramref name="degree"/> is not 1.</exception>
        [SuppressMessage("VALLELOR.DisposalChecker", "Spurious warning.")]
        public AxesInterpolator(Axes referenceAxes, InterpolationAlgorithm interpolationAlgorithm, int degree,
                                DateMotionCollection<UnitQuaternion, Cartesian> data)
            : this(referenceAxes, CreateInterpolator(interpolationAlgorithm, degree, data, null))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesInterpolator"/> class by interpolating
        /// input data using custom interpolation algorithms.
        /// </summary>
        /// <param name="referenceAxes">The reference axes relative to which the output motion will be computed.</param>
        /// <param name="interpolationAlgorithm">The interpolation algorithm to use.</param>
        /// <param name="degree">The degree of <paramref name="interpolationAlgorithm"/>.</param>
        /// <param name="data">The data to interpolate.</param>
        /// <param name="segmentBoundaryTimes">A collection of dates at which to compute a new interpolation polynomial.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="interpolationAlgorithm"/> is a
        /// <see cref="LinearApproximation"/> and <paramref name="degree"/> is not 1.</exception>
        [SuppressMessage("VALLELOR.DisposalChecker", "Spurious warning.")]
        public AxesInterpolator(Axes referenceAxes, InterpolationAlgorithm interpolationAlgorithm, int degree,
                                DateMotionCollection<UnitQuaternion, Cartesian> data, IList<JulianDate> segmentBoundaryTimes)
            : this(referenceAxes, CreateInterpolator(interpolationAlgorithm, degree, data, segmentBoundaryTimes))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesInterpolator"/> class using the specified values.
        /// </summary>
        /// <param name="referenceAxes">The reference axes relative to which the output motion will be computed.</param>
        /// <param name="interpolator">The orientation interpolator.</param>
        [SuppressMessage("VALLELOR.DisposalChecker", "Spurious warning.")]
        public AxesInterpolator(Axes referenceAxes, RotationalMotionInterpolator interpolator)
        {
            // Nothing is validated here. Null reference axes or a null interpolator are allowed
            // until an evaluator is requested, and then CreateEvaluator throws.
            m_referenceAxes = referenceAxes;
            m_interpolator = interpolator;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesInterpolator"/> class
        /// from another value.
        /// </summary>
        protected AxesInterpolator(AxesInterpolator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Both references go through the copy context. Objects shared within one cloned graph
            // stay shared in the copy and are not duplicated per owner.
            m_interpolator = context.UpdateReference(existingInstance.m_interpolator);
            m_referenceAxes = context.UpdateReference(existingInstance.m_referenceAxes);
        }

        private static InterpolationAlgorithm GetInterpolationAlgorithm(InterpolationAlgorithmType algorithmType)
        {
            // Each call returns a new algorithm instance, so interpolators built from the same
            // enum value share no algorithm object.
            switch (algorithmType)
            {
                case InterpolationAlgorithmType.Lagrange:
                    return new LagrangePolynomialApproximation();
                case InterpolationAlgorithmType.Hermite:
                    return new HermitePolynomialApproximation();
                case InterpolationAlgorithmType.Linear:
                    return new LinearApproximation();
                default:
                    // Any enum value other than the three listed throws, including values cast
                    // from arbitrary integers.
                    throw new VALLELOR.Foundation.UnsupportedCaseException();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "The interpolationAlgorithm is checked before being dereferenced.")]
        private static RotationalMotionInterpolator CreateInterpolator(InterpolationAlgorithm interpolationAlgorithm, int degree,
                                DateMotionCollection<UnitQuaternion, Cartesian> data, IList<JulianDate> segmentBoundaryTimes)
        {
            // The `is` test is false for null, so a null algorithm skips this check and goes
            // straight to RotationalMotionInterpolator. Subclasses of LinearApproximation are held
            // to degree 1 as well. Degrees for the other algorithms are not checked here.
            if ((interpolationAlgorithm is LinearApproximation) && (degree != 1))
                throw new ArgumentOutOfRangeException("degree", CoreLocalization.LinearDegreeOutOfRange);

            // The segment boundary times may be null, which is what the four-argument constructors
            // pass.
            return new RotationalMotionInterpolator(interpolationAlgorithm, degree, data, segmentBoundaryTimes);
        }

        #endregion // Constructors and Destructor

        #region Object Overrides

        /// <summary>
        /// Method that creates a new instance of this type that is copy of this instance.
        /// </summary>
        [SuppressMessage("VALLELOR.DisposalChecker", "Spurious warning.")]
        public override object Clone(CopyContext context)
        {
            return new AxesInterpolator(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies of this axes: the interpolator and the reference axes.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator that this method should enumerate dependencies upon.</param>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            // Both dependencies are enumerated even if they are null. These are the same two
            // fields that the hash and the definition comparison use.
            enumerator.Enumerate(m_interpolator);
            enumerator.Enumerate(m_referenceAxes);
        }

        /// <summary>
        /// Computes the definition hash code for the data in this instance.
        /// </summary>
        /// <returns>The hash code based solely on the data in this instance.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // It must be a constant number to ensure the hash codes are correct across executions.
            return HashCode.Combine(1852523904,
                DefinitionalObject.GetDefinitionHashCode(m_interpolator),
                DefinitionalObject.GetDefinitionHashCode(m_referenceAxes));
        }

        /// <summary>
        /// Checks if this instance of a class that derives from this definitional class
        /// is the same definition as <paramref name="other"/>.
        /// </summary>
        /// <param name="other">The definitional object with which to compare.</param>
        protected override bool CheckForSameDefinition(Axes other)
        {
            // A subclass of AxesInterpolator also passes this cast and is compared only on these
            // two fields.
            AxesInterpolator axesInterpolator = other as AxesInterpolator;

            if (axesInterpolator == null)
                return false;

            // The interpolators are compared by definition, not by reference, so equal data held
            // in separate objects still matches.
            if (!DefinitionalObject.AreSameDefinition(m_interpolator, axesInterpolator.m_interpolator))
                return false;

            if (!DefinitionalObject.AreSameDefinition(m_referenceAxes, axesInterpolator.m_referenceAxes))
                return false;

            return true;
        }

        #endregion // Object Overrides

        #region Axes Overrides

        /// <summary>
        /// Gets an <see cref="AxesEvaluator"/> that computes the orientation.
        /// </summary>
        /// <param name="group">The group to which to add shared resources, if applicable.</param>
        /// <returns>The evaluator that is created.</returns>
        /// <exception cref="PropertyInvalidException">
        /// Thrown when the <see cref="Interpolator"/> property is null or
        /// the <see cref="ReferenceAxes" /> property is null.
        /// </exception>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            // Property validation is in CreateEvaluator, so a missing interpolator or missing
            // reference axes is reported only when the group actually builds the evaluator.
            return group.CreateEvaluator<AxesEvaluator>(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            if (m_interpolator == null)
                throw new PropertyInvalidException("Interpolator", PropertyInvalidException.PropertyCannotBeNull);

            if (m_referenceAxes == null)
                throw new PropertyInvalidException("ReferenceAxes", PropertyInvalidException.PropertyCannotBeNull);

            // The definition objects are handed over. The evaluator builds the interpolator's
            // evaluator in this same group.
            return new AxesInterpolator.Evaluator(group, m_referenceAxes, m_interpolator);
        }

        #endregion // Axes Overrides

        private sealed class Evaluator : AxesEvaluator
        {
            private MotionEvaluator<UnitQuaternion, Cartesian> m_interpolator;
            private Axes m_referenceAxes;

            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                // The orientation is always defined in the reference axes, over the whole time
                // line.
                get { return CreateConstantDefinedIn(m_referenceAxes); }
            }

            public override bool IsThreadSafe
            {
                // Thread safety depends only on the interpolator evaluator, since this class adds
                // no mutable state during evaluation.
                get { return m_interpolator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_interpolator.IsTimeVarying; }
            }

            #region Constructors and Destructor

            [SuppressMessage("VALLELOR.DisposalChecker", "Spurious warning.  Disposed in Dispose method.")]
            public Evaluator(EvaluatorGroup group, Axes referenceAxes, RotationalMotionInterpolator interpolator)
            {
                m_referenceAxes = referenceAxes;
                // The interpolator evaluator is created in the same group, so it is shared and
                // copied along with the rest of the group. This class owns it for disposal.
                m_interpolator = interpolator.GetEvaluator(group);
            }

            /// <summary>
            /// Initializes a new instance of the object from another instance of the object.
            /// </summary>
            /// <param name="existingInstance">The existing instance from which to initialize the new instance.</param>
            /// <param name="context">The context for resolving references.</param>
            private Evaluator(AxesInterpolator.Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_referenceAxes = context.UpdateReference(existingInstance.m_referenceAxes);
                // The old reference is copied first, then UpdateEvaluatorReferences maps it to the
                // copy in the context. Reversing these two steps would leave the copy pointing at
                // the original evaluator.
                m_interpolator = existingInstance.m_interpolator;
                UpdateEvaluatorReferences(context);
            }

            #endregion // Constructors and Destructor

            #region Evaluator Overrides

            /// <summary>
            /// Updates references to other evaluators to match the copy generated by the <see cref="EvaluatorGroup"/>.
            /// </summary>
            [SuppressMessage("VALLELOR.DisposalChecker", "Spurious warning.  Ownership maintained by the context.")]
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                // The copy context maps the old evaluator to its copy, so the cloned evaluator
                // does not share state with the original.
                m_interpolator = context.UpdateReference(m_interpolator);
            }

            /// <summary>
            /// Method that creates a new instance of this type that is copy of this instance.
            /// </summary>
            [SuppressMessage("VALLELOR.DisposalChecker", "Spurious warning.")]
            public override object Clone(CopyContext context)
            {
                return new AxesInterpolator.Evaluator(this, context);
            }

            /// <summary>
            /// Computes the orientation of the current axes
            /// relative to the reference axes as a <see cref="UnitQuaternion"/>.
            /// </summary>
            /// <param name="date">The date of the evaluation operation.</param>
            /// <returns>
            /// The orientation of the current axes as a <see cref="UnitQuaternion"/>.
            /// </returns>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                // The interpolated quaternion is returned as is. It is already relative to the
                // reference axes, and no further rotation is applied.
                return m_interpolator.Evaluate(date);
            }

            /// <summary>
            /// Computes the orientation and its derivatives up to the requested order
            /// of the current axes relative to the reference axes.
            /// </summary>
            /// <param name="date">The date for evaluation.</param>
            /// <param name="order">The derivative order at which to evaluate.</param>
            /// <returns>The orientation and its derivatives.</returns>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate date, int order)
            {
                // Derivative support up to `order` is whatever the interpolator evaluator provides
                // for the given degree and data.
                return m_interpolator.Evaluate(date, order);
            }

            /// <summary>
            /// Determines if the current axes is available at a particular date.
            /// </summary>
            /// <param name="date">The date to test for availability.</param>
            /// <returns>True if data is available for this evaluator at the specified date; otherwise false.</returns>
            public override bool IsAvailable(JulianDate date)
            {
                // Availability follows the interpolated data's span; the reference axes are not
                // consulted.
                return m_interpolator.IsAvailable(date);
            }

            /// <summary>
            /// Returns portions of a collection of intervals in which the evaluator has available data.
            /// </summary>
            /// <param name="consideredIntervals">The considered intervals.</param>
            /// <returns>Portions of a collection of intervals in which the evaluator has available data.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_interpolator.GetAvailabilityIntervals(consideredIntervals);
            }

            #endregion // Evaluator Overrides

            #region IDisposable

            /// <summary>
            /// Releases the resources used by the <see cref="AxesInterpolator.Evaluator"/> instance.
            /// </summary>
            /// <param name="disposing">True when called from Dispose, in which case the underlying interpolator evaluator is disposed.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The interpolator evaluator is disposed only on the disposing path;
                    // Dispose(false) releases nothing.
                    m_interpolator.Dispose();
                }
            }

            #endregion // IDisposable
        }
    }
}
