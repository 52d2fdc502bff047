namespace VALLELOR.Foundation.Geometry
{
    using VALLELOR.Foundation.NumericalMethods;
    using VALLELOR.Foundation.NumericalMethods.Advanced;
    using System.Collections.Generic;
    using VALLELOR.Foundation.Time;
    using VALLELOR.Foundation.Coordinates;
    using VALLELOR.Foundation.Infrastructure;
    using System;

    /// <summary>
    /// A <see cref="Vector"/> that represents a vector field defined as a
    /// spline interpolating sample data with respect to <see cref="JulianDate"/>.
    /// </summary>
    public class VectorInterpolator : Vector
    {
        #region Fields

        /// <summary>
        /// Holds the samples and the interpolation settings. Evaluation reads values only from this
        /// object, so building an evaluator requires it to be non-null.
        /// </summary>
        private TranslationalMotionInterpolator m_interpolator;
        /// <summary>
        /// These axes only label the output. They are reported as the defined-in axes for all time
        /// and play no part in the interpolation itself.
        /// </summary>
        private Axes m_axes;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the collection of segments defining the vector field.
        /// </summary>
        /// <value>The collection of segments defining the vector field.</value>
        /// <exception cref="System.InvalidOperationException">Instance has already been frozen. If this instance has not been frozen, no exception will be thrown in this situation.</exception>
        public TranslationalMotionInterpolator Interpolator
        {
            get
            {
                return m_interpolator;
            }
            set
            {
                ThrowIfFrozen();
                m_interpolator = value;
            }
        }

        /// <summary>
        /// Gets or sets the axes in which the interpolation is defined.
        /// </summary>
        /// <value>The axes in which this vector is defined.</value>
        /// <exception cref="InvalidOperationException">Instance has already been frozen. If this instance has not been frozen, no exception will be thrown in this situation.</exception>
        public Axes DefinedInAxes
        {
            get
            {
                return m_axes;
            }
            set
            {
                ThrowIfFrozen();
                m_axes = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorInterpolator"/> class.
        /// </summary>
        /// <remarks>This method is typically called by the deserializer. In this case the 
        /// properties of Instance will be initialized by the deserializer.</remarks>
        public VectorInterpolator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorInterpolator"/> class.
        /// </summary>
        /// <param name="algorithmType">The type of interpolation to use.</param>
        /// <param name="degree">The degree of the interpolation.</param>
        /// <param name="data">The discrete data sample of motion keyed to time.  Each point in the data sample may have its own degree of derivative.</param>
        /// <param name="definedInAxes">The axes in which the interpolation is defined.</param>
        /// <remarks>One of the 3 constructors which accept data sample with a degree of derivative has to be used in order to import
        /// external ephimerides of real objects.</remarks>
        public VectorInterpolator(Axes definedInAxes, InterpolationAlgorithmType algorithmType, 
            int degree, DateMotionCollection<Cartesian> data)
            : this(definedInAxes, GetInterpolationAlgorithm(algorithmType), degree, data)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorInterpolator"/> class.
        /// </summary>
        /// <param name="algorithmType">The type of interpolation to use.</param>
        /// <param name="degree">The degree of the interpolation.</param>
        /// <param name="data">The discrete data sample of motion keyed to time.  Each point in the data sample may have its own degree of derivative.</param>
        /// <param name="segmentBoundaryTimes">Boundary times between segment of fitted curve.</param>
        /// <param name="definedInAxes">The axes in which the interpolation is defined.</param>
        /// <remarks>One of the 3 constructors which accept data sample with a degree of derivative has to be used in order to import
        /// external ephimerides of real objects.</remarks>
        public VectorInterpolator(Axes definedInAxes, InterpolationAlgorithmType algorithmType, 
            int degree, DateMotionCollection<Cartesian> data, IList<JulianDate> segmentBoundaryTimes)
            : this(definedInAxes, GetInterpolationAlgorithm(algorithmType), degree, data, segmentBoundaryTimes)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorInterpolator"/> class.
        /// </summary>
        /// <param name="interpolationAlgorithm">The type of interpolation to use.</param>
        /// <param name="degree">The degree of the interpolation.</param>
        /// <param name="data">The discrete data sample of motion keyed to time.  Each point in the data sample may have its own degree of derivative.</param>
        /// <param name="definedInAxes">The axes in which the interpolation is defined.</param>
        /// <remarks>One of the 3 constructors which accept data sample with a degree of derivative has to be used in order to import
        /// external ephimerides of real objects.</remarks>
        public VectorInterpolator(Axes definedInAxes, InterpolationAlgorithm interpolationAlgorithm, 
            int degree, DateMotionCollection<Cartesian> data)
            : this(definedInAxes, CreateInterpolator(interpolationAlgorithm, degree, data, null))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorInterpolator"/> class.
        /// </summary>
        /// <param name="interpolationAlgorithm">The type of interpolation to use.</param>
        /// <param name="degree">The degree of the interpolation.</param>
        /// <param name="data">The discrete data sample of motion keyed to time.  Each point in the data sample may have its own degree of derivative.</param>
        /// <param name="segmentBoundaryTimes">Boundary times between segment of fitted curve.</param>
        /// <param name="definedInAxes">The axes in which the interpolation is defined.</param>
        /// <remarks>One of the 3 constructors which accept data sample with a degree of derivative has to be used in order to import
        /// external ephimerides of real objects.</remarks>
        public VectorInterpolator(Axes definedInAxes, InterpolationAlgorithm interpolationAlgorithm, 
            int degree, DateMotionCollection<Cartesian> data, IList<JulianDate> segmentBoundaryTimes)
            : this(definedInAxes, CreateInterpolator(interpolationAlgorithm, degree, data, segmentBoundaryTimes))
        {
        }

        #region CopyConstructor
        /// <summary>
        /// Initializes a new instance of the <see cref="VectorInterpolator"/> class
        /// as a clone of an existing instance.
        /// </summary>
        /// <param name="existingInstance">the existing instance to clone.</param>
        /// <param name="context">The <see cref="CopyContext"/> instance controlling the cloning operation.</param>
        /// <remarks>
        /// This constructor supports the Clone method and would not typically be called from user code.
        /// </remarks>
        protected VectorInterpolator(VectorInterpolator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Both references are remapped through the copy context, so the clone may share or
            // replace the interpolator according to the context.
            m_axes = context.UpdateReference(existingInstance.m_axes);
            m_interpolator = context.UpdateReference(existingInstance.m_interpolator);
        }
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="VectorInterpolator"/> class.
        /// </summary>
        /// <param name="interpolator">The interpolator for the vector values.</param>
        /// <param name="definedInAxes">The axes in which the interpolation is defined.</param>
        public VectorInterpolator(Axes definedInAxes, TranslationalMotionInterpolator interpolator)
        {
            // Nothing is validated here. Null arguments are reported only when an evaluator is
            // created.
            m_axes = definedInAxes;
            m_interpolator = interpolator;
        }

        /// <summary>
        /// Convert our interpolation enum to a concrete implementation of an InterpolationAlgorithm.
        /// </summary>
        /// <param name="algorithmType">The type of interpolation.</param>
        /// <returns>An interpolation algorithm.</returns>
        private static InterpolationAlgorithm GetInterpolationAlgorithm(InterpolationAlgorithmType algorithmType)
        {
            // Each call creates a new algorithm instance. Any value outside the three handled
            // cases, such as an integer cast to the enum, throws UnsupportedCaseException.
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

        /// <summary>
        /// Chek and create interpolator and throw exception if inconsistent.
        /// </summary>
        /// <param name="interpolationAlgorithm">The interpolation algorithm type to use.</param>
        /// <param name="degree">The degree of the interpolation.</param>
        /// <param name="data">The data sample of positions expected to evolve smoothly over time.</param>
        /// <param name="segmentBoundaryTimes">The times at which each segment of the trajectory begins (with the last two dates being the start and stop times of the entire trajectory).</param>
        /// <returns>Interpolator instance</returns>
        private static TranslationalMotionInterpolator CreateInterpolator(
            InterpolationAlgorithm interpolationAlgorithm, int degree, DateMotionCollection<Cartesian> data, IList<JulianDate> segmentBoundaryTimes)
        {
            // The degree is checked only for linear approximation, which must have degree exactly
            // 1. For the other algorithms the degree is passed on without being checked here.
            if (interpolationAlgorithm is LinearApproximation && degree != 1)
                throw new ArgumentOutOfRangeException("degree", CoreLocalization.LinearDegreeOutOfRange);

            // The constructors that take no segment boundaries reach this point with
            // segmentBoundaryTimes set to null.
            return new TranslationalMotionInterpolator(interpolationAlgorithm, degree, data, segmentBoundaryTimes);
        }
        #endregion

        #region Cloning

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <param name="context">The <see cref="CopyContext"/> instance controlling the cloning operation.</param>
        /// <returns>
        /// A deep copy of this instance (unless otherwise documented by a specific type).
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new VectorInterpolator(this, context);
        }

        #endregion

        #region IPointChild Members

        /// <summary>
        /// Enumerates the objects that are referenced to by this instance.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> used to enumerate referenced objects.</param>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_axes);
            enumerator.Enumerate(m_interpolator);
        }

        #endregion

        #region DefinitionalObject Members

        /// <summary>
        /// Computes the hash code of the current state of the object's definition.
        /// This hash code may be the same for objects that are not exactly the same instance but are still
        /// definitionally the same (for example, two arrows that have the same points at their
        /// head and tail, only clone copies of eachother, etc.)
        /// </summary>
        /// <returns>The hash code of the object's definition.</returns>
        /// <remarks>
        /// It is important that each derived class choose a different starting seed when computing its
        /// definitional hash code.  The simplest way is to start with an integer literal that is different across
        /// all derived implementations.
        /// </remarks>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject() 
        {
            // The interpolator's definition hash is combined here, while equality compares it by
            // reference. The two stay consistent because the same reference always yields the same
            // hash.
            return HashCode.Combine(22045162,
                DefinitionalObject.GetDefinitionHashCode(m_axes),
                DefinitionalObject.GetDefinitionHashCode(m_interpolator));               
        }


        /// <summary>
        /// Test whether another instance is definitionally equivalent to this one. For simplicity sake, we may
        /// assume that the generic 'object' parameter is of the same type as this instance (it may never
        /// be null since the framework will check this).
        /// </summary>
        /// <param name="other">Other instance to test.</param>
        /// <returns>
        /// A value of true if the other instance is definitionally equivalent to this one.
        /// </returns>
        protected override bool CheckForSameDefinition(Vector other)
        {
            // The interpolator is compared by reference identity. Two instances built from
            // identical sample data are the same definition only if they share one interpolator
            // object.
            var otherVector = other as VectorInterpolator;
            return otherVector != null &&
                ReferenceEquals(m_interpolator, otherVector.m_interpolator) &&
                DefinitionalObject.AreSameDefinition(m_axes, otherVector.m_axes);
        }
        #endregion

        #region IEvaluatable<VectorEvaluator> Members

        /// <summary>
        /// Gets a new instance of an evaluator that is capable of computing the value of this instance. 
        /// This method always returns a new instance of the Evaluator that is not thread safe. 
        /// Multi-threaded clients should create separate evaluators for each thread.
        /// </summary>
        /// <param name="group">The grouping that is to contain the created evaluator and any dependent evaluators. No caching is performed if this parameter is <c>null</c>.</param>
        /// <returns>An evaluator that is capable of computing the value of this instance. This may require evaluating the value of dependent objects.</returns>
        /// <exception cref="PropertyInvalidException">
        /// At least one properties of the instance are invalid.Please see the err msg for actual propetry name.
        /// </exception>
        /// <exception cref="InformationNotAvailableException">
        /// This method is never expected to throw this exception. If it is thrown, this indicates a bug.
        /// </exception>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // A null interpolator or null axes are reported at evaluator creation, naming the
            // public property involved.
            if (m_interpolator == null)
                throw new PropertyInvalidException("Interpolator", PropertyInvalidException.PropertyCannotBeNull);
            if (m_axes == null)
                throw new PropertyInvalidException("DefinedInAxes", PropertyInvalidException.PropertyCannotBeNull);
            return new Evaluator(group, m_axes, m_interpolator);
        }

        /// <summary>
        /// Forwards every evaluation and availability query to the interpolator's evaluator. The
        /// axes are only reported, never applied.
        /// </summary>
        private sealed class Evaluator : VectorEvaluator
        {
            #region // Properties / Fields
            private MotionEvaluator<Cartesian> m_interpolator;
            private readonly Axes m_axes;


            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                // Reports the same axes for all time, independent of where the samples make the
                // vector available.
                get { return CreateConstantDefinedIn(m_axes); }
            }

            public override bool IsThreadSafe
            {
                get { return m_interpolator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_interpolator.IsTimeVarying; }
            }
            #endregion

            public Evaluator(EvaluatorGroup group, Axes axes, TranslationalMotionInterpolator interpolator)
            {
                m_axes = axes;
                // The interpolator's evaluator is created in the same group as this evaluator.
                m_interpolator = interpolator.GetEvaluator(group);
            }
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The axes are readonly, so they can only be remapped here.
                // UpdateEvaluatorReferences remaps the interpolator evaluator alone.
                m_axes = context.UpdateReference(existingInstance.m_axes);
                m_interpolator = existingInstance.m_interpolator;
                UpdateEvaluatorReferences(context);
            }
            #region IEvaluatable<VectorEvaluator> Members

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_interpolator = context.UpdateReference(m_interpolator);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_interpolator.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_interpolator.GetAvailabilityIntervals(consideredIntervals);
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                return m_interpolator.Evaluate(date);
            }

            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                // The order is passed through without clamping, so callers get whatever order the
                // interpolator's evaluator returns.
                return m_interpolator.Evaluate(date, order);
            }
            #endregion

            #region IDisposable Members

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Only the interpolator evaluator is disposed; the axes are not owned by this
                    // evaluator.
                    m_interpolator.Dispose();
                }
            }
            #endregion
        }
        #endregion
    }
}
