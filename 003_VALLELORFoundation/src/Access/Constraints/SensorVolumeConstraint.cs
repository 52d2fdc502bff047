using System;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// Computes when a platform is within the sensor volume of a sensor by evaluating whether or not
    /// a radial vector is inside of a sensor volume on the constrained platform.
    /// </summary>
    /// <seealso cref="AccessConstraint">AccessConstraint Class Details</seealso>
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "This class name doesn't collide with the Core.GeometryAndMath.Shapes namespace.")]
    public class SensorVolumeConstraint : AccessConstraint, ILinkConstraint
    {
        #region Constants

        /// <summary>
        /// hashcode that identifies this type (calculated with Hash)
        /// </summary>
        private const int TypeHashCode = -406626682;

        #endregion //Constants
        
        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of this class without setting constrained and constraining objects.  
        /// </summary>
        public SensorVolumeConstraint()
        {
        }

        /// <summary>
        /// Initializes a new instance of this class with the given constrained and constraining objects.
        /// </summary>
        /// <param name="constrainedLink">
        /// The object that contains the sensor and is constrained by this constraint.
        /// </param>
        /// <param name="constrainedLinkEnd">
        /// The link role on constrained link to which this constraint is being applied.
        /// </param>
        public SensorVolumeConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd)
        {
            // The constrained and constraining objects are set here, and this constructor also
            // sets the evaluation order; the parameterless constructor leaves it at its default.
            EvaluationOrder = 100;
            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = constrainedLinkEnd;
        }

        #endregion //Constructors and Destructor
        
        #region Properties

        private double m_tolerance = 1.0e-10;
        /// <summary>
        /// Gets or sets a tolerance value used in the intervals search mechanism. When the
        /// difference in the evaluation of two sides of a boundary crossed
        /// by the radial vector falls below this tolerance, the crossing is located. This value
        /// must be greater than 0.0 (zero). Default value is 1.0e-10.
        /// </summary>
        /// <seealso cref="VALLELOR.Foundation.Access.Constraints.AccessConstraintEvaluator.Tolerance"/>
        public double Tolerance
        {
            get { return m_tolerance; }
            // Like the other setters, this one throws once the object is frozen.
            set { ThrowIfFrozen(); m_tolerance = value; }
        }

        private IServiceProvider m_constrainedLink;
        /// <summary>
        /// Gets or sets the object that contains the sensor and is constrained by this constraint.
        /// </summary>
        public IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set { ThrowIfFrozen(); m_constrainedLink = value; }
        }

        private LinkRole m_constrainedLinkEnd;
        /// <summary>
        /// Gets or sets which end of the object being constrained is constrained by this constraint.
        /// </summary>
        public LinkRole ConstrainedLinkEnd
        {
            get { return m_constrainedLinkEnd; }
            set { ThrowIfFrozen(); m_constrainedLinkEnd = value; }
        }

        #endregion //Properties

        #region ICopyable Implementation

        /// <summary>
        /// Constructor for internal use in copying instances.
        /// </summary>
        /// <param name="existingInstance">an existing instance to be copied</param>
        /// <param name="context">the copy context to use when copying the instance</param>
        protected SensorVolumeConstraint(SensorVolumeConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_tolerance = existingInstance.m_tolerance;
            // The link is remapped through the copy context so that a copied graph points at the
            // copied link where one exists.
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        /// <summary>
        /// Returns a new object that is a copy of this instance
        /// </summary>
        /// <param name="context">the copy context to use when copying the instance</param>
        public override object Clone(CopyContext context)
        {
            return new SensorVolumeConstraint(this, context);
        }

        #endregion //ICopyable Implementation

        #region DefinitionalObject Overrides

        /// <summary>
        /// Derived class implementation of <see cref="DefinitionalObject.EnumerateDependencies"/>.
        /// </summary>
        /// <param name="enumerator">
        /// See the description of this parameter on the overridden <see cref="DefinitionalObject.EnumerateDependencies"/>
        /// method.
        /// </param>
        protected override void EnumerateDependenciesOfAccessConstraintDerivedObject(
            DependencyEnumerator enumerator)
        {
            // The constrained and constraining object, if present.
            enumerator.EnumerateAnyObject(m_constrainedLink);
        }

        /// <summary>
        /// Derived class implementation of <see cref="DefinitionalObject.ComputeCurrentDefinitionHashCode"/>.
        /// </summary>
        /// <returns>
        /// See the description of the return value on the overridden
        /// <see cref="DefinitionalObject.ComputeCurrentDefinitionHashCode"/> method.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCodeForAccessConstraintDerivedObject()
        {
            // The constant seeds the hash for this type. Tolerance is included, so changing it
            // changes the definition hash in the same way that CheckForSameDefinition compares it.
            return HashCode.Combine(-661338641,
                GetDefinitionHashCode(m_constrainedLink),
                m_constrainedLinkEnd.GetHashCode(),
                m_tolerance.GetHashCode());
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// <see cref="AccessConstraint.BuildQueryEvaluator"/>.
        /// </summary>
        /// <seealso cref="AccessConstraint.BuildQueryEvaluator"/>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if(builder == null)
                throw new ArgumentNullException("builder");

            // Tolerance is checked at build time, not in the setter, so a non-positive value is
            // reported only when evaluators are built. Zero is rejected as well.
            if (m_tolerance <= 0.0)
                throw new PropertyInvalidException("Tolerance", PropertyInvalidException.PropertyMustBePositive);

            // The constrained end is resolved through the helper from ConstrainedLink and
            // ConstrainedLinkEnd, so it can be either end of the link.
            IServiceProvider constrainedObject = AccessConstraintHelper.GetConstrainedLinkEnd(this);
            IKinematicStateService constrainedKinematicState = constrainedObject.GetService(
                typeof (IKinematicStateService)) as IKinematicStateService;
            // Its reference-frame axes define the sensor axes, so a missing kinematic state
            // service stops the build before any evaluator is made.
            if (constrainedKinematicState == null)
            {
                throw new ServiceNotAvailableException(
                    typeof (IKinematicStateService),
                    constrainedObject);
            }

            VectorDisplacement displacement = AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(this);
            IDynamicFieldOfViewService dynamicSensorVolume =
                constrainedObject.GetService(typeof(IDynamicFieldOfViewService)) as IDynamicFieldOfViewService;
            IFieldOfViewService sensorVolume =
                constrainedObject.GetService(typeof(IFieldOfViewService)) as IFieldOfViewService;

            // A dynamic field of view takes precedence when the object offers both services. A
            // static one is used only when no dynamic service exists, and having neither is an
            // error.
            if (dynamicSensorVolume != null)
            {
                SensorFieldOfView fovAtOneInstant =
                    dynamicSensorVolume.FieldOfViewVolume.GetRepresentativeFieldOfView();

                // One evaluator per enclosure function is built only when a representative field
                // of view exists and function sampling suggestions are wanted. Otherwise a single
                // evaluator takes the minimum over every boundary at each date and gives no real
                // sampling suggestion.
                if (fovAtOneInstant != null && this.Sampling.UseFunctionSamplingSuggestion)
                {
                    EnclosureDescriptionCollection enclosureFunctions =
                        fovAtOneInstant.GetEnclosureDescriptions();

                    // The count is fixed here from the representative field of view; each
                    // DynamicEvaluator later checks the live count against it.
                    for (int i = 0; i < enclosureFunctions.Count; ++i)
                    {
                        AccessConstraintEvaluator evaluator =
                            group.CreateEvaluator<AccessConstraintEvaluator,
                                VectorDisplacement,
                                Axes,
                                DynamicSensorFieldOfView,
                                int,
                                int>(CreateDynamicEvaluator,
                                displacement,
                                constrainedKinematicState.ReferenceFrame.Axes,
                                dynamicSensorVolume.FieldOfViewVolume,
                                i,
                                enclosureFunctions.Count);

                        builder.AddConstraintFunction(evaluator);
                    }
                }
                else
                {
                    AccessConstraintEvaluator evaluator =
                        group.CreateEvaluator<AccessConstraintEvaluator,
                            VectorDisplacement,
                            Axes,
                            DynamicSensorFieldOfView>(CreateDynamicOnePointEvaluator,
                            displacement,
                            constrainedKinematicState.ReferenceFrame.Axes,
                            dynamicSensorVolume.FieldOfViewVolume);

                    builder.AddConstraintFunction(evaluator);
                }
            }
            else if (sensorVolume != null)
            {
                EnclosureDescriptionCollection enclosureFunctions =
                    sensorVolume.FieldOfViewVolume.GetEnclosureDescriptions();

                // Each enclosure function becomes its own constraint function, so the builder
                // combines the boundaries and the static Evaluator sees only one.
                foreach (EnclosureDescription enclosureFunction in enclosureFunctions)
                {
                    AccessConstraintEvaluator evaluator =
                        group.CreateEvaluator<AccessConstraintEvaluator, VectorDisplacement, Axes, RealValuedScalarFunction<Cartesian>, EnclosureFunctionType>(
                        CreateEvaluator,
                        displacement,
                        constrainedKinematicState.ReferenceFrame.Axes,
                        enclosureFunction.Function,
                        enclosureFunction.FunctionType);

                    builder.AddConstraintFunction(evaluator);
                }
            }
            else
            {
                throw new ServiceNotAvailableException(
                    typeof(IFieldOfViewService),
                    constrainedObject);
            }
        }

        #endregion //Public Methods

        #region Methods

        /// <summary>
        /// Implementation of <see cref="DefinitionalObject.CheckForSameDefinition"/>.
        /// </summary>
        /// <param name="other">The same value as the <paramref name="other"/> parameter passed to the base-class version of the method.</param>
        /// <returns>The same return value as the base-class version of the method.</returns>
        protected override bool CheckForSameDefinition(AccessConstraint other)
        {
            SensorVolumeConstraint that = other as SensorVolumeConstraint;
            // The fields compared here must match those hashed in
            // ComputeCurrentDefinitionHashCodeForAccessConstraintDerivedObject, so that objects
            // with the same definition hash equally.
            return that != null &&
                   this.m_tolerance == that.m_tolerance &&
                   DefinitionalObject.AreSameDefinition(this.m_constrainedLink, that.m_constrainedLink) &&
                   this.m_constrainedLinkEnd == that.m_constrainedLinkEnd;
        }

        private AccessConstraintEvaluator CreateEvaluator(
            EvaluatorGroup group,
            VectorDisplacement displacement,
            Axes sensorAxes,
            RealValuedScalarFunction<Cartesian> evaluationFunction,
            EnclosureFunctionType enclosureFunctionType)
        {
            VectorEvaluator displacementVectorInSensorAxes = GeometryTransformer.ObserveVector(displacement, sensorAxes, group);
            // The same observed vector is shared across the evaluators built for each enclosure
            // function, so caching avoids recomputing it once per boundary at the same date.
            group.ForceEvaluatorToBeCached(displacementVectorInSensorAxes);
            return new Evaluator(Tolerance, displacementVectorInSensorAxes, evaluationFunction, enclosureFunctionType);
        }

        private AccessConstraintEvaluator CreateDynamicOnePointEvaluator(
            EvaluatorGroup group,
            VectorDisplacement displacement,
            Axes sensorAxes,
            DynamicSensorFieldOfView dynamicFieldOfView)
        {
            VectorEvaluator displacementVectorInSensorAxes = GeometryTransformer.ObserveVector(displacement, sensorAxes, group);
            DynamicSensorFieldOfViewEvaluator dynamicFovEvaluator = dynamicFieldOfView.GetEvaluator(group);
            return new DynamicOnePointEvaluator(this, Tolerance, displacementVectorInSensorAxes, dynamicFovEvaluator);
        }

        private AccessConstraintEvaluator CreateDynamicEvaluator(
            EvaluatorGroup group,
            VectorDisplacement displacement,
            Axes sensorAxes,
            DynamicSensorFieldOfView dynamicFieldOfView,
            int enclosureFunctionIndex,
            int numberOfEnclosureFunctions)
        {
            VectorEvaluator displacementVectorInSensorAxes =
                GeometryTransformer.ObserveVector(displacement, sensorAxes, group);
            // The displacement and field-of-view evaluators are cached for the same reason: each
            // per-index DynamicEvaluator evaluates them at the same dates.
            group.ForceEvaluatorToBeCached(displacementVectorInSensorAxes);
            DynamicSensorFieldOfViewEvaluator dynamicFovEvaluator =
                dynamicFieldOfView.GetEvaluator(group);
            // Each per-index DynamicEvaluator evaluates the whole field of view at the same dates,
            // so the cached result is reused rather than rebuilt once per index.
            group.ForceEvaluatorToBeCached(dynamicFovEvaluator);
            return new DynamicEvaluator(
                Tolerance,
                    displacementVectorInSensorAxes,
                        dynamicFovEvaluator,
                    enclosureFunctionIndex,
                    numberOfEnclosureFunctions);
        }

        /// <summary>
        /// Provides an estimate for the next sampling time when nearing a cone-angle boundary.
        /// </summary>
        /// <param name="date">current time</param>
        /// <param name="function">radial vector to cone-angle boundary</param>
        /// <param name="relativeMotion">relative motion of radial vector along constrained platform</param>
        /// <returns>next suggested sample time</returns>
        private static JulianDate GetConeAngleSampleSuggestion(JulianDate date, RealValuedScalarFunction<Cartesian> function, Motion<Cartesian> relativeMotion)
        {
            // The enclosure function is applied to the position, so its absolute value is the
            // angle to the cone boundary in radians; the sign only tells inside from outside and
            // does not affect step size.
            double relativeRate = Math.Abs(function.Invoke(relativeMotion.Value));
            double radiansPerSample;

            // A rate above the standard maximum motion per sample means the boundary can be
            // crossed within one standard step, so the step is held at that maximum rather than
            // grown with the rate.
            if (relativeRate > AccessConstraintSampling.StandardMaximumMotionPerSample) // Very fast: Use the full singularity safe step.
            {
                radiansPerSample = AccessConstraintSampling.StandardMaximumMotionPerSample;
            }
            else
            {
                // cap the sampling at 6 degrees and a min prevent extremely high sampling near the boundries
                double maximumMotionPerSample =
                    Math.Min(Math.PI / 30.0, AccessConstraintSampling.StandardMaximumMotionPerSample);
                // This floor applies only when the standard maximum is below 0.017, so it keeps
                // very small standard steps from forcing dense sampling near the boundary.
                if (maximumMotionPerSample < 0.017) // approx 1 degree
                    maximumMotionPerSample = 0.017;

                // Below pi/30 the rate is slower than the cap allows, so the capped step alone is
                // used. For example, a rate of 0.05 with a cap of 0.1047 gives 0.1047.
                if (relativeRate < Math.PI / 30.0) // Very Slow: Just use the singularity safe step size for the general case.
                    radiansPerSample = maximumMotionPerSample;
                else // In between: use the larger of the relative rate and the capped step.
                    radiansPerSample = Math.Max(relativeRate, maximumMotionPerSample);
            }

            return AccessConstraintSampling.GetNextStepFromRelativeMotion(date, relativeMotion, radiansPerSample);
        }

        #region SensorVolumeConstraint Evaluator

        /// <summary>
        /// Evaluator that does the actual evaluation of the SensorVolumeConstraint.
        /// </summary>
        private sealed class Evaluator : AccessConstraintEvaluator
        {
            private VectorEvaluator m_displacementVectorInSensorAxes;
            private RealValuedScalarFunction<Cartesian> m_enclosureFunction;
            private EnclosureFunctionType m_enclosureFunctionType;

            #region Constructor and Clone

            /// <summary>
            /// Initializes a new instance of this class with the tolerance used in the interval
            /// search mechanism.
            /// </summary>
            public Evaluator(
                double tolerance,
                VectorEvaluator displacementVectorInSensorAxes,
                RealValuedScalarFunction<Cartesian> evaluationFunction,
                EnclosureFunctionType enclosureFunctionType)
            {
                this.m_enclosureFunction = evaluationFunction;
                this.m_enclosureFunctionType = enclosureFunctionType;
                m_displacementVectorInSensorAxes = displacementVectorInSensorAxes;
                Tolerance = tolerance;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The enclosure function is remapped through the copy context, while the vector
                // evaluator is remapped afterward by UpdateEvaluatorReferences.
                m_enclosureFunction = context.UpdateReference(existingInstance.m_enclosureFunction);
                m_enclosureFunctionType = existingInstance.m_enclosureFunctionType;
                m_displacementVectorInSensorAxes = existingInstance.m_displacementVectorInSensorAxes;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// <see cref="MotionEvaluator{TMotion}.UpdateEvaluatorReferences"/>
            /// </summary>
            /// <param name="context"><see cref="MotionEvaluator{TMotion}.UpdateEvaluatorReferences"/></param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_displacementVectorInSensorAxes = context.UpdateReference(m_displacementVectorInSensorAxes);
            }

            /// <summary>
            /// Returns a new object that is a copy of this instance.
            /// </summary>
            /// <param name="context">the copy context to use when copying the instance</param>
            /// <returns>The new <see cref="ICopyable.Clone">clone</see>.</returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            #endregion // Constructor and Clone

            #region Public Methods

            /// <summary>
            /// Evaluates the constraint at the specified time and calculates the requested derivatives.
            /// </summary>
            /// <param name="date">Time at which to evaluate this function.</param>
            /// <param name="order">The number of terms in the resulting Motion(of double).</param>
            /// <returns>
            /// A <see cref="Motion&lt;Double&gt;">Motion(of double)</see> object representing the value of
            /// this function at the specified time.
            /// </returns>
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // Only the value is returned, whatever order is asked for, so the result carries
                // no derivatives.
                return new Motion<double>(Evaluate(date));
            }

            /// <summary>
            /// Gets the value at the given date by calculating the angle between the radial vector and the 
            /// boundary defined by the cone clock of the cone angle of a rectangular grid.
            /// </summary>
            /// <param name="date">Time at which to evaluate the angle.</param>
            /// <seealso cref="Evaluator.Tolerance"/>
            /// <returns>
            /// The angle for the sampled direction and the specified cone clock and cone angle.
            /// </returns>
            public override double Evaluate(JulianDate date)
            {
                return m_enclosureFunction.Invoke(m_displacementVectorInSensorAxes.Evaluate(date));
            }

            /// <summary>
            /// Does some calculations to estimate the state of the constraint at the next
            /// sample point.
            /// </summary>
            /// <param name="date">the time at which the last evaluation has been done.</param>
            /// <returns>A suggested on which to sample.</returns>
            public override JulianDate GetNextSampleSuggestion(JulianDate date)
            {
                // Order 1 is requested so that the motion carries a first derivative for the rate
                // used in the step estimate.
                Motion<Cartesian> relativeMotion = m_displacementVectorInSensorAxes.Evaluate(date, 1);

                switch (m_enclosureFunctionType)
                {
                    case EnclosureFunctionType.ConeAngle:
                        return GetConeAngleSampleSuggestion(date, m_enclosureFunction, relativeMotion);
                    // Boundaries other than cone-angle ones use half the standard maximum motion
                    // per sample, a fixed angular step with no rate scaling.
                    default:
                        return
                            AccessConstraintSampling.GetNextStepFromRelativeMotion(
                                date,
                                relativeMotion,
                                AccessConstraintSampling.StandardMaximumMotionPerSample / 2.0);
                }
            }

            #endregion // Public Methods

            #region MotionEvaluator Overrides

            /// <summary>
            /// Gets whether or not this evaluator can be correctly evaluated on multiple threads simultaneously.
            /// </summary>
            /// <value>
            /// <see cref="Evaluator.IsThreadSafe"/>.
            /// </value>
            public override bool IsThreadSafe
            {
                get { return m_displacementVectorInSensorAxes.IsThreadSafe; }
            }

            /// <summary>
            /// Gets whether or not this <see cref="MotionEvaluator{TMotion}"/> varies with respect to time.
            /// </summary>
            /// <value>
            /// <see cref="Evaluator.IsTimeVarying"/>.
            /// </value>
            public override bool IsTimeVarying
            {
                get { return m_displacementVectorInSensorAxes.IsTimeVarying; }
            }

            /// <summary>
            /// Determines when this <see cref="MotionEvaluator{TMotion}">evaluator</see> can be evaluated.
            /// </summary>
            /// <param name="consideredIntervals">
            /// the intervals over which this <see cref="MotionEvaluator{TMotion}">evaluator</see> will be valid.
            /// </param>
            /// <returns>
            /// the intervals over which this <see cref="MotionEvaluator{TMotion}">evaluator</see> is valid, intersected with the
            /// <paramref name="consideredIntervals">Considered Interval</paramref>.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_displacementVectorInSensorAxes.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Query whether this <see cref="MotionEvaluator{TMotion}"/> is available on a particular
            /// <paramref name="date">date</paramref>.
            /// </summary>
            /// <param name="date">the date about which to query the evaluator</param>
            /// <returns>
            /// true if the evaluator <see cref="MotionEvaluator{TMotion}"/> is available on the
            /// <paramref name="date">given date</paramref>; otherwise, false
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return m_displacementVectorInSensorAxes.IsAvailable(date);
            }

            #endregion // MotionEvaluator Overrides

            #region Disposal

            /// <summary>
            /// Releases the unmanaged resources used by an instance of the Evaluator class and
            /// optionally releases the managed resources.
            /// </summary>
            /// <param name="disposing">true to release both managed and unmanaged resources;
            /// false to release only unmanaged resources.</param>
            /// <seealso cref="Dispose() Dispose Method"/>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (m_displacementVectorInSensorAxes != null)
                        m_displacementVectorInSensorAxes.Dispose();
                }
            }
            #endregion // Disposal
        } // Evaluator

        /// <summary>
        /// Evaluator that does the actual evaluation of the SensorVolumeConstraint when
        /// it is attached to a <see cref="VALLELOR.Foundation.Geometry.Shapes.DynamicSensorFieldOfView"/>
        /// and we only want to sample one instance of the FOV (for optimization reasons).
        /// </summary>
        private sealed class DynamicOnePointEvaluator : AccessConstraintEvaluator
        {
            private VectorEvaluator m_displacementVectorInSensorAxes;
            private DynamicSensorFieldOfViewEvaluator m_fovEvaluator;
            private readonly bool m_throwOnGetNextSampleSuggestion;

            #region Constructor and Clone

            /// <summary>
            /// Initializes a new instance of this class with the tolerance used in the interval
            /// search mechanism.
            /// </summary>
            public DynamicOnePointEvaluator(
                SensorVolumeConstraint constraint,
                double tolerance,
                VectorEvaluator displacementVectorInSensorAxes,
                DynamicSensorFieldOfViewEvaluator fovEvaluator)
            {
                Tolerance = tolerance;
                m_displacementVectorInSensorAxes = displacementVectorInSensorAxes;
                m_fovEvaluator = fovEvaluator;
                // The flag is copied from the constraint at construction, so changing Sampling
                // afterward does not affect evaluators already built.
                m_throwOnGetNextSampleSuggestion = constraint.Sampling.UseFunctionSamplingSuggestion;
            }

            private DynamicOnePointEvaluator(DynamicOnePointEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_displacementVectorInSensorAxes = existingInstance.m_displacementVectorInSensorAxes;
                m_fovEvaluator = existingInstance.m_fovEvaluator;
                m_throwOnGetNextSampleSuggestion = existingInstance.m_throwOnGetNextSampleSuggestion;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// <see cref="MotionEvaluator{TMotion}.UpdateEvaluatorReferences"/>
            /// </summary>
            /// <param name="context"><see cref="MotionEvaluator{TMotion}.UpdateEvaluatorReferences"/></param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_displacementVectorInSensorAxes = context.UpdateReference(m_displacementVectorInSensorAxes);
                m_fovEvaluator = context.UpdateReference(m_fovEvaluator);
            }

            /// <summary>
            /// Returns a new object that is a copy of this instance.
            /// </summary>
            /// <param name="context">the copy context to use when copying the instance</param>
            /// <returns>The new <see cref="ICopyable.Clone">clone</see>.</returns>
            public override object Clone(CopyContext context)
            {
                return new DynamicOnePointEvaluator(this, context);
            }

            #endregion // Constructor and Clone

            #region Public Methods

            /// <summary>
            /// Evaluates the constraint at the specified time and calculates the requested derivatives.
            /// </summary>
            /// <param name="date">Time at which to evaluate this function.</param>
            /// <param name="order">The number of terms in the resulting Motion(of double).</param>
            /// <returns>
            /// A <see cref="Motion&lt;Double&gt;">Motion(of double)</see> object representing the value of
            /// this function at the specified time.
            /// </returns>
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                return new Motion<double>(Evaluate(date));
            }

            /// <summary>
            /// Gets the value at the given date.
            /// </summary>
            /// <param name="date">Time at which to evaluate the angle.</param>
            /// <seealso cref="Evaluator.Tolerance"/>
            /// <returns>
            /// The angle for the sampled direction and the specified cone clock and cone angle.
            /// </returns>
            public override double Evaluate(JulianDate date)
            {
                Cartesian cartesian = m_displacementVectorInSensorAxes.Evaluate(date);
                SensorFieldOfView fovAtDate = m_fovEvaluator.Evaluate(date);
                EnclosureDescriptionCollection enclosureFunctions = fovAtDate.GetEnclosureDescriptions();
                // The value is the minimum over all enclosure functions, so one negative boundary
                // makes the whole result negative. With an empty collection the loop never runs
                // and double.MaxValue is returned.
                double minimum = double.MaxValue;
                for (int i = 0; i < enclosureFunctions.Count; ++i)
                {
                    double functionValue = enclosureFunctions[i].Function.Invoke(cartesian);
                    minimum = Math.Min(functionValue, minimum);
                }
                return minimum;
            }

            /// <summary>
            /// Does some calculations to estimate the state of the constraint at the next
            /// sample point.
            /// </summary>
            /// <param name="date">the time at which the last evaluation has been done.</param>
            /// <returns>A suggested on which to sample.</returns>
            public override JulianDate GetNextSampleSuggestion(JulianDate date)
            {
                // Set from UseFunctionSamplingSuggestion at construction. When no representative
                // field of view was available, the builder chose this evaluator, so a caller that
                // still expects function-based suggestions gets an exception. Otherwise the date
                // is returned unchanged, which offers no step of its own.
                if (m_throwOnGetNextSampleSuggestion)
                {
                    throw new InvalidOperationException(PlatformsLocalization.RepresentativeSensorRequired);
                }
                return date;
            }

            #endregion // Public Methods

            #region MotionEvaluator Overrides

            /// <summary>
            /// Gets whether or not this evaluator can be correctly evaluated on multiple threads simultaneously.
            /// </summary>
            /// <value>
            /// <see cref="Evaluator.IsThreadSafe"/>.
            /// </value>
            public override bool IsThreadSafe
            {
                get { return m_displacementVectorInSensorAxes.IsThreadSafe && m_fovEvaluator.IsThreadSafe; }
            }

            /// <summary>
            /// Gets whether or not this <see cref="MotionEvaluator{TMotion}"/> varies with respect to time.
            /// </summary>
            /// <value>
            /// <see cref="Evaluator.IsTimeVarying"/>.
            /// </value>
            public override bool IsTimeVarying
            {
                get { return m_displacementVectorInSensorAxes.IsTimeVarying || m_fovEvaluator.IsTimeVarying; }
            }

            /// <summary>
            /// Determines when this <see cref="MotionEvaluator{TMotion}">evaluator</see> can be evaluated.
            /// </summary>
            /// <param name="consideredIntervals">
            /// the intervals over which this <see cref="MotionEvaluator{TMotion}">evaluator</see> will be valid.
            /// </param>
            /// <returns>
            /// the intervals over which this <see cref="MotionEvaluator{TMotion}">evaluator</see> is valid, intersected with the
            /// <paramref name="consideredIntervals">Considered Interval</paramref>.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Both the displacement and the field of view must be available, so the two sets
                // of intervals are intersected.
                return m_displacementVectorInSensorAxes.GetAvailabilityIntervals(consideredIntervals)
                    .Intersect(m_fovEvaluator.GetAvailabilityIntervals(consideredIntervals));
            }

            /// <summary>
            /// Query whether this <see cref="MotionEvaluator{TMotion}"/> is available on a particular
            /// <paramref name="date">date</paramref>.
            /// </summary>
            /// <param name="date">the date about which to query the evaluator</param>
            /// <returns>
            /// true if the evaluator <see cref="MotionEvaluator{TMotion}"/> is available on the
            /// <paramref name="date">given date</paramref>; otherwise, false
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return m_displacementVectorInSensorAxes.IsAvailable(date) && m_fovEvaluator.IsAvailable(date);
            }

            #endregion // MotionEvaluator Overrides

            #region Disposal

            /// <summary>
            /// Releases the unmanaged resources used by an instance of the Evaluator class and
            /// optionally releases the managed resources.
            /// </summary>
            /// <param name="disposing">true to release both managed and unmanaged resources;
            /// false to release only unmanaged resources.</param>
            /// <seealso cref="Dispose() Dispose Method"/>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (m_displacementVectorInSensorAxes != null)
                        m_displacementVectorInSensorAxes.Dispose();

                    if (m_fovEvaluator != null)
                        m_fovEvaluator.Dispose();
                }
            }
            #endregion // Disposal
        } // DynamicOnePointEvaluator

            /// <summary>
        /// Evaluator that does the actual evaluation of the SensorVolumeConstraint when
        /// it is attached to a <see cref="VALLELOR.Foundation.Geometry.Shapes.DynamicSensorFieldOfView"/>.
        /// </summary>
        private sealed class DynamicEvaluator : AccessConstraintEvaluator
        {
            private VectorEvaluator m_displacementVectorInSensorAxes;
            private DynamicSensorFieldOfViewEvaluator m_fovEvaluator;
            private int m_enclosureFunctionIndex;
            private int m_numberOfEnclosureFunctions;

            #region Constructor and Clone

            /// <summary>
            /// Initializes a new instance of this class with the tolerance used in the interval
            /// search mechanism.
            /// </summary>
            public DynamicEvaluator(
                double tolerance,
                VectorEvaluator displacementVectorInSensorAxes,
                DynamicSensorFieldOfViewEvaluator fovEvaluator,
                int enclosureFunctionIndex,
                int numberOfEnclosureFunctions)
            {
                this.Tolerance = tolerance;
                m_displacementVectorInSensorAxes = displacementVectorInSensorAxes;
                m_fovEvaluator = fovEvaluator;
                m_enclosureFunctionIndex = enclosureFunctionIndex;
                m_numberOfEnclosureFunctions = numberOfEnclosureFunctions;
            }

            private DynamicEvaluator(DynamicEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_displacementVectorInSensorAxes = existingInstance.m_displacementVectorInSensorAxes;
                m_fovEvaluator = existingInstance.m_fovEvaluator;
                m_enclosureFunctionIndex = existingInstance.m_enclosureFunctionIndex;
                m_numberOfEnclosureFunctions = existingInstance.m_numberOfEnclosureFunctions;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// <see cref="MotionEvaluator{TMotion}.UpdateEvaluatorReferences"/>
            /// </summary>
            /// <param name="context"><see cref="MotionEvaluator{TMotion}.UpdateEvaluatorReferences"/></param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_displacementVectorInSensorAxes = context.UpdateReference(m_displacementVectorInSensorAxes);
                m_fovEvaluator = context.UpdateReference(m_fovEvaluator);
            }

            /// <summary>
            /// Returns a new object that is a copy of this instance.
            /// </summary>
            /// <param name="context">the copy context to use when copying the instance</param>
            /// <returns>The new <see cref="ICopyable.Clone">clone</see>.</returns>
            public override object Clone(CopyContext context)
            {
                return new DynamicEvaluator(this, context);
            }

            #endregion // Constructor and Clone

            #region Public Methods

            /// <summary>
            /// Evaluates the constraint at the specified time and calculates the requested derivatives.
            /// </summary>
            /// <param name="date">Time at which to evaluate this function.</param>
            /// <param name="order">The number of terms in the resulting Motion(of double).</param>
            /// <returns>
            /// A <see cref="Motion&lt;Double&gt;">Motion(of double)</see> object representing the value of
            /// this function at the specified time.
            /// </returns>
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                return new Motion<double>(Evaluate(date));
            }

            /// <summary>
            /// Gets the value at the given date.
            /// </summary>
            /// <param name="date">Time at which to evaluate the angle.</param>
            /// <seealso cref="Evaluator.Tolerance"/>
            /// <returns>
            /// The angle for the sampled direction and the specified cone clock and cone angle.
            /// </returns>
            public override double Evaluate(JulianDate date)
            {
                SensorFieldOfView fovAtDate = m_fovEvaluator.Evaluate(date);
                EnclosureDescriptionCollection enclosureFunctions = fovAtDate.GetEnclosureDescriptions();
                // The evaluator was built for one index within a count taken from the
                // representative field of view. If the field of view at this date has a different
                // number of enclosure functions, that index no longer refers to the same boundary,
                // so evaluation stops here instead of indexing the wrong function or going out of
                // range.
                if (enclosureFunctions.Count != m_numberOfEnclosureFunctions)
                    throw new InvalidOperationException(PlatformsLocalization.EnclosureDescriptionCountMismatch);
                EnclosureDescription enclosureFunctionDescription = enclosureFunctions[m_enclosureFunctionIndex];
                Cartesian cartesian = m_displacementVectorInSensorAxes.Evaluate(date);
                return enclosureFunctionDescription.Function.Invoke(cartesian);
            }

            /// <summary>
            /// Does some calculations to estimate the state of the constraint at the next
            /// sample point.
            /// </summary>
            /// <param name="date">the time at which the last evaluation has been done.</param>
            /// <returns>A suggested on which to sample.</returns>
            public override JulianDate GetNextSampleSuggestion(JulianDate date)
            {
                SensorFieldOfView fovAtDate = m_fovEvaluator.Evaluate(date);
                EnclosureDescriptionCollection enclosureFunctions = fovAtDate.GetEnclosureDescriptions();
                // This is the same count check as in Evaluate, so the sampling suggestion always
                // reads the same boundary that is being evaluated.
                if (enclosureFunctions.Count != m_numberOfEnclosureFunctions)
                    throw new InvalidOperationException(PlatformsLocalization.EnclosureDescriptionCountMismatch);
                EnclosureDescription enclosureFunctionDescription = enclosureFunctions[m_enclosureFunctionIndex];
                Motion<Cartesian> relativeMotion = m_displacementVectorInSensorAxes.Evaluate(date, 1);
                switch (enclosureFunctionDescription.FunctionType)
                {
                    case EnclosureFunctionType.ConeAngle:
                        return GetConeAngleSampleSuggestion(date, enclosureFunctionDescription.Function, relativeMotion);
                    default:
                        return
                            AccessConstraintSampling.GetNextStepFromRelativeMotion(
                                date,
                                relativeMotion,
                                AccessConstraintSampling.StandardMaximumMotionPerSample / 2.0);
                }
            }

            #endregion // Public Methods

            #region MotionEvaluator Overrides

            /// <summary>
            /// Gets whether or not this evaluator can be correctly evaluated on multiple threads simultaneously.
            /// </summary>
            /// <value>
            /// <see cref="Evaluator.IsThreadSafe"/>.
            /// </value>
            public override bool IsThreadSafe
            {
                get { return m_displacementVectorInSensorAxes.IsThreadSafe && m_fovEvaluator.IsThreadSafe; }
            }

            /// <summary>
            /// Gets whether or not this <see cref="MotionEvaluator{TMotion}"/> varies with respect to time.
            /// </summary>
            /// <value>
            /// <see cref="Evaluator.IsTimeVarying"/>.
            /// </value>
            public override bool IsTimeVarying
            {
                get { return m_displacementVectorInSensorAxes.IsTimeVarying || m_fovEvaluator.IsTimeVarying; }
            }

            /// <summary>
            /// Determines when this <see cref="MotionEvaluator{TMotion}">evaluator</see> can be evaluated.
            /// </summary>
            /// <param name="consideredIntervals">
            /// the intervals over which this <see cref="MotionEvaluator{TMotion}">evaluator</see> will be valid.
            /// </param>
            /// <returns>
            /// the intervals over which this <see cref="MotionEvaluator{TMotion}">evaluator</see> is valid, intersected with the
            /// <paramref name="consideredIntervals">Considered Interval</paramref>.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_displacementVectorInSensorAxes.GetAvailabilityIntervals(consideredIntervals)
                    .Intersect(m_fovEvaluator.GetAvailabilityIntervals(consideredIntervals));
            }

            /// <summary>
            /// Query whether this <see cref="MotionEvaluator{TMotion}"/> is available on a particular
            /// <paramref name="date">date</paramref>.
            /// </summary>
            /// <param name="date">the date about which to query the evaluator</param>
            /// <returns>
            /// true if the evaluator <see cref="MotionEvaluator{TMotion}"/> is available on the
            /// <paramref name="date">given date</paramref>; otherwise, false
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return m_displacementVectorInSensorAxes.IsAvailable(date) && m_fovEvaluator.IsAvailable(date);
            }

            #endregion // MotionEvaluator Overrides

            #region Disposal

            /// <summary>
            /// Releases the unmanaged resources used by an instance of the Evaluator class and
            /// optionally releases the managed resources.
            /// </summary>
            /// <param name="disposing">true to release both managed and unmanaged resources;
            /// false to release only unmanaged resources.</param>
            /// <seealso cref="Dispose() Dispose Method"/>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (m_displacementVectorInSensorAxes != null)
                        m_displacementVectorInSensorAxes.Dispose();

                    if (m_fovEvaluator != null)
                        m_fovEvaluator.Dispose();
                }
            }
            #endregion // Disposal
        } // DynamicEvaluator

        #endregion //SensorVolumeConstraint Evaluator

        #endregion //Methods
    }
}
