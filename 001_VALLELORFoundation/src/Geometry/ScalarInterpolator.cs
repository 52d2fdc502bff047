using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A scalar value which evaluates to the interpolated value from a set of <see cref="JulianDate"/> <see cref="Scalar"/> pairs.
    /// </summary>
    /// <remarks>
    /// This is both a mathematical operation represented by the <see cref="ScalarInterpolator"/>
    /// class itself and a symbolic operation represented by <see cref="SymbolicScalarVisitor{T}.Interpolator"/>
    /// method of the <see cref="SymbolicScalarVisitor{T}"/>, for which concrete implementations are:
    /// <see cref="SymbolicScalarToEvaluatorVisitor"/>.
    /// </remarks>
    public class ScalarInterpolator : Scalar
    {
        /// <summary>
        /// This stays null until it is set through a constructor or the property. It is only
        /// checked when an evaluator is created.
        /// </summary>
        DoubleMotionInterpolator m_interpolator;

        /// <summary>
        /// Gets or sets the <see cref="DoubleMotionInterpolator"/> for this instance.
        /// </summary>
        /// <value> The <see cref="DoubleMotionInterpolator"/> for this instance.  The default value is <see langword="null"/>.  </value>
        /// <exception cref="InvalidOperationException">
        /// This instance is <see cref="DefinitionalObject{T}.Freeze">Frozen</see> and its
        /// properties may not be changed.
        /// </exception>
        public DoubleMotionInterpolator Interpolator
        {
            get { return m_interpolator; }
            set
            {
                ThrowIfFrozen();
                m_interpolator = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarInterpolator"/> class.
        /// </summary>
        public ScalarInterpolator()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ScalarInterpolator"/> with the specified algorithm, degree and data.
        /// </summary>
        /// <param name="algorithmType">The type of algorithm to use for interpolation.</param>
        /// <param name="degree">
        /// The degree of interpolation performed.  For example, lagrangian order eight interpolation would use eight
        /// data points to produce the evaluated value.
        /// </param>
        /// <param name="data">
        /// The collection of data points for interpolation.  This collection can not be changed by the <see cref="DoubleMotionInterpolator"/>.
        /// </param>
        public ScalarInterpolator(InterpolationAlgorithmType algorithmType, int degree, DateMotionCollection<double> data)
            : this(GetInterpolationAlgorithm(algorithmType), degree, data)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ScalarInterpolator"/> with the specified algorithm, degree, data and
        /// segment boundary times.
        /// </summary>
        /// <param name="algorithmType">The type of algorithm to use for interpolation.</param>
        /// <param name="degree">
        /// The degree of interpolation performed.  For example, lagrangian order eight interpolation would use eight
        /// data points to produce the evaluated value.
        /// </param>
        /// <param name="data">
        /// The collection of data points for interpolation.  This collection can not be changed by the <see cref="DoubleMotionInterpolator"/>.
        /// </param>
        /// <param name="segmentBoundaryTimes">
        /// An optional list of <see cref="JulianDate"/>s that represents the times in the data series between which
        /// the data should be interpolated.  If no list is specified, then the interpolation will consider the
        /// entire dataset a single segment.
        /// </param>
        public ScalarInterpolator(InterpolationAlgorithmType algorithmType, int degree, DateMotionCollection<double> data,
            IList<JulianDate> segmentBoundaryTimes)
            : this(GetInterpolationAlgorithm(algorithmType), degree, data, segmentBoundaryTimes)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ScalarInterpolator"/> with the specified algorithm, degree and data.
        /// </summary>
        /// <param name="interpolationAlgorithm">The type of algorithm to use for interpolation.</param>
        /// <param name="degree">
        /// The degree of interpolation performed.  For example, lagrangian order eight interpolation would use eight
        /// data points to produce the evaluated value.
        /// </param>
        /// <param name="data">
        /// The collection of data points for interpolation.  This collection can not be changed by the <see cref="DoubleMotionInterpolator"/>.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="interpolationAlgorithm"/> is a <see cref="LinearApproximation"/> and
        /// <paramref name="degree"/> is not one.
        /// </exception>
        public ScalarInterpolator(InterpolationAlgorithm interpolationAlgorithm, int degree, DateMotionCollection<double> data)
            : this(CreateInterpolator(interpolationAlgorithm, degree, data, null))
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ScalarInterpolator"/> with the specified algorithm, degree, data and
        /// segment boundary times.
        /// </summary>
        /// <param name="interpolationAlgorithm">The type of algorithm to use for interpolation.</param>
        /// <param name="degree">
        /// The degree of interpolation performed.  For example, lagrangian order eight interpolation would use eight
        /// data points to produce the evaluated value.
        /// </param>
        /// <param name="data">
        /// The collection of data points for interpolation.  This collection can not be changed by the <see cref="DoubleMotionInterpolator"/>.
        /// </param>
        /// <param name="segmentBoundaryTimes">
        /// An optional list of <see cref="JulianDate"/>s that represents the times in the data series between which
        /// the data should be interpolated.  If no list is specified, then the interpolation will consider the
        /// entire dataset a single segment.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="interpolationAlgorithm"/> is a <see cref="LinearApproximation"/> and
        /// <paramref name="degree"/> is not one.
        /// </exception>
        public ScalarInterpolator(InterpolationAlgorithm interpolationAlgorithm, int degree, DateMotionCollection<double> data,
            IList<JulianDate> segmentBoundaryTimes)
            : this(CreateInterpolator(interpolationAlgorithm, degree, data, segmentBoundaryTimes))
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ScalarInterpolator"/> with the specified interpolator.
        /// </summary>
        /// <param name="interpolator">
        /// A fully initialized <see cref="DoubleMotionInterpolator"/> instance.
        /// </param>
        public ScalarInterpolator(DoubleMotionInterpolator interpolator)
        {
            // The interpolator is stored as given, with no validation. A null value is reported
            // only by CreateEvaluator.
            m_interpolator = interpolator;
        }

        #region Copy Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarInterpolator"/> class,
        /// as an exact copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        /// Contains information about the object being copied and tracks reference updates
        /// so discontiguous objects which reference each other may be copied correctly.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="context"/> argument is <see langword="null"/>.
        /// </exception>
        #endregion
        protected ScalarInterpolator(ScalarInterpolator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The interpolator goes through the copy context, so copied graphs share one copied
            // interpolator.
            m_interpolator = context.UpdateReference(existingInstance.m_interpolator);
        }

        #region Static helper methods

        /// <summary>
        /// Each call returns a new algorithm instance. An enum value with no case here throws
        /// before any interpolator is built.
        /// </summary>
        static InterpolationAlgorithm GetInterpolationAlgorithm(InterpolationAlgorithmType algorithmType)
        {
            switch (algorithmType)
            {
                case InterpolationAlgorithmType.Lagrange:
                    return new LagrangePolynomialApproximation();
                case InterpolationAlgorithmType.Hermite:
                    return new HermitePolynomialApproximation();
                case InterpolationAlgorithmType.Linear:
                    return new LinearApproximation();
                default:
                    throw new UnsupportedCaseException();
            }
        }

        static DoubleMotionInterpolator CreateInterpolator(InterpolationAlgorithm interpolationAlgorithm,
            int degree, DateMotionCollection<double> data, IList<JulianDate> segmentBoundaryTimes)
        {
            // Linear interpolation accepts only degree one. Degree 2 with a LinearApproximation
            // throws, including when Linear was chosen through InterpolationAlgorithmType.
            if (interpolationAlgorithm is LinearApproximation && degree != 1)
            {
                throw new ArgumentOutOfRangeException("degree", CoreLocalization.LinearDegreeOutOfRange);
            }

            // segmentBoundaryTimes is null when a constructor without boundary times is used, and
            // the data is then treated as one segment.
            return new DoubleMotionInterpolator(interpolationAlgorithm, degree, data, segmentBoundaryTimes);
        }

        #endregion

        /// <inheritDoc />
        public override object Clone(CopyContext context)
        {
            return new ScalarInterpolator(this, context);
        }

        /// <inheritDoc />
        #region Other members

        protected override void EnumerateDependenciesOfScalarDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_interpolator);
        }

        protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            // The definition hash depends only on the interpolator's definition.
            return HashCode.Combine(1473179411,
                DefinitionalObject.GetDefinitionHashCode(m_interpolator));
        }

        protected override bool CheckForSameDefinition(Scalar other)
        {
            var scalarInterpolated = other as ScalarInterpolator;
            // Two instances share a definition only when they hold the very same interpolator
            // object. Equal but separate interpolators do not count.
            return scalarInterpolated != null && ReferenceEquals(m_interpolator, scalarInterpolated.m_interpolator);
        }

        #endregion

        /// <inheritDoc />
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator(CreateEvaluator);
        }

        ScalarEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // The check is made here because the property may be unset or set to null at any time
            // before evaluation.
            if (m_interpolator == null)
            {
                throw new PropertyInvalidException("Interpolator", PropertyInvalidException.PropertyCannotBeNull);
            }

            // The interpolator's evaluator is taken from the same group, so it shares that group's
            // evaluators.
            return new Evaluator(group, m_interpolator);
        }

        /// <summary>
        /// Return value for GetEvaluate.
        /// </summary>
        private sealed class Evaluator : ScalarEvaluator
        {
            MotionEvaluator<double> m_interpolator;

            #region Evaluator Properties

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                get { return m_interpolator.IsThreadSafe; }
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                get { return m_interpolator.IsTimeVarying; }
            }

            #endregion

            #region Constructor

            /// <summary>
            /// Wraps the motion evaluator from the interpolator and forwards every call to it.
            /// </summary>
            public Evaluator(EvaluatorGroup group, DoubleMotionInterpolator interpolator)
            {
                m_interpolator = interpolator.GetEvaluator(group);
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The reference is copied first and then remapped through the context by
                // UpdateEvaluatorReferences.
                m_interpolator = existingInstance.m_interpolator;

                UpdateEvaluatorReferences(context);
            }

            #endregion

            #region Evaluator Members

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_interpolator = context.UpdateReference(m_interpolator);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new ScalarInterpolator.Evaluator(this, context);
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_interpolator.IsAvailable(date);
            }

            /// <inheritdoc />
            public override Time.TimeIntervalCollection GetAvailabilityIntervals(Time.TimeIntervalCollection consideredIntervals)
            {
                return m_interpolator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <inheritdoc />
            public override double Evaluate(JulianDate date)
            {
                return m_interpolator.Evaluate(date);
            }

            /// <inheritdoc />
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                return m_interpolator.Evaluate(date, order);
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                // The wrapped evaluator is disposed only on an explicit dispose, not from a
                // finalizer.
                if (disposing)
                {
                    m_interpolator.Dispose();
                }
            }
            #endregion
        }
    }
}
