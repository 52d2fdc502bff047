namespace VALLELOR.Foundation.Geometry
{
    using System;
    using System.Collections.Generic;
    using VALLELOR.Foundation.Coordinates;
    using VALLELOR.Foundation.Infrastructure;
    using VALLELOR.Foundation.NumericalMethods;
    using VALLELOR.Foundation.NumericalMethods.Advanced;
    using VALLELOR.Foundation.Time;

    /// <summary>
    /// Describes a point whose motion is given by
    /// interpolation of given Cartesian coordinates.
    /// </summary>
    public class PointInterpolator : Point
    {
        #region Fields

        /// <summary>
        /// Either field may be null until it is set; CreateEvaluator rejects a null in either one.
        /// </summary>
        TranslationalMotionInterpolator m_interpolator;
        ReferenceFrame m_referenceFrame;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the TranslationalMotionInterpolator applied to this instance
        /// to interpolate the Cartesian coordinates.
        /// </summary>
        /// <exception cref="PropertyFrozenException">
        /// If this instance has been <see cref="DefinitionalObject.Freeze()">frozen</see>.
        /// </exception>
        public TranslationalMotionInterpolator Interpolator
        {
            get { return m_interpolator; }
            set
            {
                // Changes are refused once frozen, because the definition hash and equality depend
                // on this reference.
                ThrowIfFrozen();
                m_interpolator = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference frame of the Cartesian data.
        /// </summary>
        /// <exception cref="PropertyFrozenException">
        /// If this instance has been <see cref="DefinitionalObject.Freeze()">frozen</see>.
        /// </exception>
        public ReferenceFrame ReferenceFrame
        {
            get { return m_referenceFrame; }
            set
            {
                ThrowIfFrozen();
                m_referenceFrame = value;
            }
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="PointInterpolator"/> class.
        /// </summary>
        public PointInterpolator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointInterpolator"/> class.
        /// </summary>
        /// <param name="referenceFrame">The reference frame of the Cartesian data.</param>
        /// <param name="interpolatorType">The interpolator type to apply to this instance
        /// to interpolate the Cartesian coordinates.</param>
        /// <param name="degree">The polynomial degree of interpolation.</param>
        /// <param name="data">The data used to compute the interpolation.</param>
        [Obsolete("Use the constructor taking InterpolationAlgorithmType instead.")]
        public PointInterpolator(ReferenceFrame referenceFrame, PointInterpolatorType interpolatorType, int degree, DateMotionCollection<Cartesian> data)
            : this(referenceFrame, new TranslationalMotionInterpolator(GetInterpolationAlgorithm(interpolatorType, degree), degree, data))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointInterpolator"/> class.
        /// </summary>
        /// <param name="referenceFrame">The reference frame of the Cartesian data.</param>
        /// <param name="interpolatorType">The interpolator type to apply to this instance
        /// to interpolate the Cartesian coordinates.</param>
        /// <param name="degree">The polynomial degree of interpolation.</param>
        /// <param name="data">The data used to compute the interpolation.</param>
        /// <param name="segmentBoundaryTimes">A list of JulianDates describing where the
        /// data set is to be segmented.</param>
        [Obsolete("Use the constructor taking InterpolationAlgorithmType instead.")]
        public PointInterpolator(ReferenceFrame referenceFrame, PointInterpolatorType interpolatorType,
                                 int degree, DateMotionCollection<Cartesian> data, IList<JulianDate> segmentBoundaryTimes)
            : this(referenceFrame, new TranslationalMotionInterpolator(GetInterpolationAlgorithm(interpolatorType, degree), degree,
                                                                       data, segmentBoundaryTimes))
        {
        }

        /// <summary>
        /// Only the obsolete constructors use this overload.
        /// </summary>
        [Obsolete]
        static InterpolationAlgorithm GetInterpolationAlgorithm(PointInterpolatorType interpolator, int degree)
        {
            // Only Linear has its degree checked here, and it must be exactly 1. Lagrange and
            // Hermite accept any degree at this point.
            switch (interpolator)
            {
                case PointInterpolatorType.Lagrange: return new LagrangePolynomialApproximation();
                case PointInterpolatorType.Hermite: return new HermitePolynomialApproximation();
                case PointInterpolatorType.Linear:
                    if (degree == 1)
                    {
                        return new LinearApproximation();
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("degree", CoreLocalization.LinearDegreeOutOfRange);
                    }
                // Any enum value not listed above throws.
                default: throw new UnsupportedCaseException();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointInterpolator"/> class.
        /// </summary>
        /// <param name="referenceFrame">The reference frame of the Cartesian data.</param>
        /// <param name="algorithmType">The interpolation algorithm to use.</param>
        /// <param name="degree">The polynomial degree of interpolation.</param>
        /// <param name="data">The data used to compute the interpolation.</param>
        public PointInterpolator(ReferenceFrame referenceFrame, InterpolationAlgorithmType algorithmType,
                                 Int32 degree, DateMotionCollection<Cartesian> data)
            : this(referenceFrame, GetInterpolationAlgorithm(algorithmType), degree, data, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointInterpolator"/> class.
        /// </summary>
        /// <param name="referenceFrame">The reference frame of the Cartesian data.</param>
        /// <param name="algorithmType">The interpolation algorithm to use.</param>
        /// <param name="degree">The polynomial degree of interpolation.</param>
        /// <param name="data">The data used to compute the interpolation.</param>
        /// <param name="segmentBoundaryTimes">A list of JulianDates describing where the
        /// data set is to be segmented.</param>
        public PointInterpolator(ReferenceFrame referenceFrame, InterpolationAlgorithmType algorithmType,
                                 int degree, DateMotionCollection<Cartesian> data, IList<JulianDate> segmentBoundaryTimes)
            : this(referenceFrame, GetInterpolationAlgorithm(algorithmType), degree, data, segmentBoundaryTimes)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointInterpolator"/> class.
        /// </summary>
        /// <param name="referenceFrame">The reference frame of the Cartesian data.</param>
        /// <param name="interpolationAlgorithm">The interpolation algorithm to use.</param>
        /// <param name="degree">The polynomial degree of interpolation.</param>
        /// <param name="data">The data used to compute the interpolation.</param>
        public PointInterpolator(ReferenceFrame referenceFrame, InterpolationAlgorithm interpolationAlgorithm,
                                 int degree, DateMotionCollection<Cartesian> data)
            : this(referenceFrame, CreateInterpolator(interpolationAlgorithm, degree, data, null))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointInterpolator"/> class.
        /// </summary>
        /// <param name="referenceFrame">The reference frame of the Cartesian data.</param>
        /// <param name="interpolationAlgorithm">The interpolation algorithm to use.</param>
        /// <param name="degree">The polynomial degree of interpolation.</param>
        /// <param name="data">The data used to compute the interpolation.</param>
        /// <param name="segmentBoundaryTimes">A list of JulianDates describing where the
        /// data set is to be segmented.</param>
        public PointInterpolator(ReferenceFrame referenceFrame, InterpolationAlgorithm interpolationAlgorithm,
                                 int degree, DateMotionCollection<Cartesian> data, IList<JulianDate> segmentBoundaryTimes)
            : this(referenceFrame, CreateInterpolator(interpolationAlgorithm, degree, data, segmentBoundaryTimes))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointInterpolator"/> class
        /// using an existing <see cref="TranslationalMotionInterpolator"/>.
        /// </summary>
        /// <param name="referenceFrame">The reference frame of the Cartesian data.</param>
        /// <param name="interpolator">The interpolator.</param>
        public PointInterpolator(ReferenceFrame referenceFrame, TranslationalMotionInterpolator interpolator)
        {
            // The arguments are stored as given, with no null checks. A missing value shows up
            // only when an evaluator is created.
            m_referenceFrame = referenceFrame;
            m_interpolator = interpolator;
        }

        /// <summary>
        /// Initializes a new instance of the PointInterpolator class as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">Context for the copy operation.  This indicates which instances need to be mapped to new values.</param>
        protected PointInterpolator(PointInterpolator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // A reference is replaced by its mapped copy when the context maps it; otherwise it is
            // kept as is.
            m_referenceFrame = context.UpdateReference<ReferenceFrame>(existingInstance.m_referenceFrame);
            m_interpolator = context.UpdateReference<TranslationalMotionInterpolator>(existingInstance.m_interpolator);
        }
        #endregion

        #region Interpolation Algorithm Helpers
        /// <summary>
        /// Unlike the obsolete overload, this one accepts Linear without a degree;
        /// CreateInterpolator checks the degree afterwards.
        /// </summary>
        static InterpolationAlgorithm GetInterpolationAlgorithm(InterpolationAlgorithmType algorithmType)
        {
            switch (algorithmType)
            {
                case InterpolationAlgorithmType.Lagrange: return new LagrangePolynomialApproximation();
                case InterpolationAlgorithmType.Hermite: return new HermitePolynomialApproximation();
                case InterpolationAlgorithmType.Linear: return new LinearApproximation();
                default: throw new UnsupportedCaseException();
            }
        }

        static TranslationalMotionInterpolator CreateInterpolator(InterpolationAlgorithm interpolationAlgorithm,
                                                                  Int32 degree, DateMotionCollection<Cartesian> data,
                                                                  IList<JulianDate> segmentBoundaryTimes)
        {
            // This is a type test, so it also applies to subclasses of LinearApproximation. For
            // example, degree 2 with a linear algorithm throws.
            if (interpolationAlgorithm is LinearApproximation && degree != 1)
            {
                throw new ArgumentOutOfRangeException("degree", CoreLocalization.LinearDegreeOutOfRange);
            }

            // A null segmentBoundaryTimes, as passed by the four-argument constructors, requests
            // no segmentation.
            return new TranslationalMotionInterpolator(interpolationAlgorithm, degree, data, segmentBoundaryTimes);
        }

        #endregion

        #region Base Class Overrides

        /// <inheritdoc />
        public override Object Clone(CopyContext context)
        {
            return new PointInterpolator(this, context);
        }

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
        {
            // Both the frame and the interpolator are reported, so changes to either one are
            // tracked as dependencies.
            enumerator.Enumerate(m_referenceFrame);
            enumerator.Enumerate(m_interpolator);
        }

        /// <inheritdoc />
        protected override Int32 ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            // The hash uses each member's definition hash, so it stays consistent with the
            // equality check below.
            return HashCode.Combine(1470594943,
                                    DefinitionalObject.GetDefinitionHashCode(m_referenceFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_interpolator));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(Point other)
        {
            // The interpolator is compared by reference and the frame by definition. Two points
            // built on equal but separate interpolators therefore count as different definitions.
            PointInterpolator o = other as PointInterpolator;
            return o != null &&
                   ReferenceEquals(m_interpolator, o.m_interpolator) &&
                   // Check the definition of the IEquatable frame.
                   DefinitionalObject.AreSameDefinition(m_referenceFrame, o.m_referenceFrame);
        }
        #endregion

        #region Evaluator Methods

        /// <inheritdoc />
        public override PointEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator<PointEvaluator>(CreateEvaluator);
        }

        PointEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // These checks wait until an evaluator is requested, because both properties may be
            // set at any time before freezing.
            if (m_interpolator == null)
            {
                throw new PropertyInvalidException("Interpolator", PropertyInvalidException.PropertyCannotBeNull);
            }
            
            if (m_referenceFrame == null)
            {
                throw new PropertyInvalidException("ReferenceFrame", PropertyInvalidException.PropertyCannotBeNull);
            }

            // The evaluator captures the frame and interpolator as they are now. Later property
            // changes do not reach it.
            return new Evaluator(group, m_referenceFrame, m_interpolator);
        }
        #endregion

        #region Evaluator
        sealed class Evaluator : PointEvaluator
        {
            #region PointEvaluator Methods
            /// <inheritdoc />
            public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
            {
                // The point is expressed in one frame for all time.
                get { return CreateConstantDefinedIn(m_referenceFrame); }
            }

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                // Thread safety and time variation both follow the interpolator's evaluator.
                get { return m_interpolator.IsThreadSafe; }
            }

            /// <inheritdoc />
            public override Boolean IsTimeVarying
            {
                get { return m_interpolator.IsTimeVarying; }
            }
            #endregion

            #region Fields
            MotionEvaluator<Cartesian> m_interpolator;
            readonly ReferenceFrame m_referenceFrame;
            #endregion

            #region Initialization

            /// <summary>
            /// Initializes a new instance of the <see cref="PointInterpolator.Evaluator"/> class.
            /// </summary>
            /// <param name="group">The group.</param>
            /// <param name="referenceFrame">The reference frame.</param>
            /// <param name="interpolator">The interpolator.</param>
            public Evaluator(EvaluatorGroup group, ReferenceFrame referenceFrame,
                             TranslationalMotionInterpolator interpolator)
            {
                m_referenceFrame = referenceFrame;
                // The inner evaluator is created in the same group, so the group can share it with
                // other users.
                m_interpolator = interpolator.GetEvaluator(group);
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="PointInterpolator.Evaluator" /> class as a copy of an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy.</param>
            /// <param name="context">Context for the copy operation.  This indicates which instances need to be mapped to new values.</param>
            Evaluator(PointInterpolator.Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_referenceFrame = context.UpdateReference<ReferenceFrame>(existingInstance.m_referenceFrame);
                // The existing reference is copied first because UpdateEvaluatorReferences reads
                // this field to remap it.
                m_interpolator = existingInstance.m_interpolator;
                UpdateEvaluatorReferences(context);
            }
            #endregion

            #region Base Class Overrides

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_interpolator = context.UpdateReference(m_interpolator);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_interpolator.IsAvailable(date);
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_interpolator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <inheritdoc />
            public override Cartesian Evaluate(JulianDate date)
            {
                return m_interpolator.Evaluate(date);                
            }

            /// <inheritdoc />
            public override Motion<Cartesian> Evaluate(JulianDate date, Int32 order)
            {
                return m_interpolator.Evaluate(date, order);
            }

            /// <inheritdoc />
            protected override void Dispose(Boolean disposing)
            {
                if (disposing)
                {
                    // Only a disposing call releases the inner evaluator; a finalizer-path call
                    // does nothing.
                    m_interpolator.Dispose();
                }
            }
            #endregion
        }
        #endregion
    }
}
