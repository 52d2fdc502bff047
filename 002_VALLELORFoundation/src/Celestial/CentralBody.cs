using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Represents a celestial body.
    /// </summary>
    public abstract class CentralBody : DefinitionalObject, IThreadAware, ICloneWithContext, IServiceProvider, IOrientationAxesService, ILocationPointService, IKinematicStateService
    {
        #region Properties
        /// <summary>
        /// Gets or sets the unique name used to identify the body. 
        /// </summary>
        public abstract string Name { get; set; }

        /// <summary>
        /// Gets or sets the kinematic point that represents the central body's center of mass.
        /// </summary>
        public abstract Point CenterOfMassPoint { get; set; }

        /// <summary>Gets or sets the central body's axis-aligned reference frame which rotates with the central body.</summary>
        public abstract ReferenceFrame FixedFrame { get; set; }

        /// <summary>Gets or sets the central body's nearly-inertial reference frame.</summary>
        public abstract ReferenceFrame InertialFrame { get; set; }

        /// <summary>Gets or sets the reference frame that describes the central body's principal axes.</summary>
        public abstract ReferenceFrame PrincipalFrame { get; set; }

        /// <summary>Gets or sets the central body's shape.</summary>
        public abstract Ellipsoid Shape { get; set; }

        /// <summary>
        /// Gets whether this instance or any embedded object is capable of evaluation by multiple threads
        /// at the same time. When <see langword="false" />, evaluation of this instance and any dependent objects
        /// should be coordinated so that multiple threads do not attempt to evaluate it or its embedded members
        /// at the same time.
        /// </summary>
        public virtual bool IsThreadSafe
        {
            // Derived bodies whose members cannot be evaluated concurrently should override this
            // to return false.
            get { return true; }
        } 
        #endregion

        #region Properties (IService)

        /// <summary>
        /// The body is located at its center of mass and oriented by its fixed frame, so the
        /// service members expose those.
        /// </summary>
        Point ILocationPointService.LocationPoint
        {
            get { return CenterOfMassPoint; }
        }

        Axes IOrientationAxesService.OrientationAxes
        {
            // This reads FixedFrame each time it is called, so it follows any later replacement of
            // the frame.
            get { return FixedFrame.Axes; }
        }

        ReferenceFrame IKinematicStateService.ReferenceFrame
        {
            get { return FixedFrame; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        protected CentralBody()
        {
        }

        /// <summary>
        /// Constructs a new instance as a copy of the specified instance.
        /// </summary>
        /// <param name="existingInstance">Instance to copy.</param>
        /// <param name="context">The context of this cloning operation.</param>
        protected CentralBody(CentralBody existingInstance, CopyContext context) : base(existingInstance, context)
        {
        } 
        #endregion

        #region Methods
        /// <summary>Determines whether this instance has the same definition as the specified instance.</summary>
        /// <returns>
        /// Returns <see langword="true" /> if the parameter specifies an object whose definition matches
        /// that of this instance.
        /// </returns>
        /// <param name="other">Object to compare to this instance.</param>
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            // A non-CentralBody or a null argument never matches; anything else is left to the
            // derived type's comparison.
            CentralBody otherCBody = other as CentralBody;
            return otherCBody != null && CheckForSameDefinition(otherCBody);
        }

        /// <summary>
        /// Finds and returns a boolean that indicates whether a specified <see cref="CentralBody" />
        /// instance is equivalent to this instance.
        /// </summary>
        /// <param name="other">If this method returns <see langword="true" />, this is another object that
        ///  is equal to this instance; otherwise <see langword="null" />.</param>
        /// <returns>
        /// <see langword="true" /> if this instance is equivalent to <paramref name="other" />; otherwise
        /// <see langword="false" />.
        /// </returns>
        protected abstract bool CheckForSameDefinition(CentralBody other);

        /// <summary>
        /// Enumerates the direct dependencies that this object has on other objects.
        /// </summary>
        /// <param name="enumerator">Collects and processes dependencies.</param>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // Sealed so that every derived body reports its dependencies through the abstract
            // hook.
            EnumerateDependenciesOfCentralBodyDerivedObject(enumerator);
        }

        /// <summary>
        /// Gets the hash code based on this instance's runtime property values.
        /// </summary>
        /// <returns>The hash code of this instance based on runtime properties.</returns>
        protected sealed override int ComputeCurrentDefinitionHashCode()
        {
            // Sealed for the same reason; derived bodies supply the hash through the abstract
            // hook.
            return ComputeCurrentDefinitionHashCodeForCentralBodyDerivedObject();
        }

        /// <summary>
        /// Enumerates all direct dependencies that this object has on other objects.
        /// </summary>
        /// <param name="enumerator">Collects and processes dependencies.</param>
        protected abstract void EnumerateDependenciesOfCentralBodyDerivedObject(DependencyEnumerator enumerator);

        /// <summary>
        /// Gets the hash code based on this instance's runtime property values.
        /// </summary>
        /// <returns>The hash code of this instance based on runtime properties.</returns>
        protected abstract int ComputeCurrentDefinitionHashCodeForCentralBodyDerivedObject();

        /// <summary>
        /// Resets the origin of all of the children <see cref="Point"/> and <see cref="Axes" /> to the parent's origin.
        /// </summary>
        public abstract void SynchronizeOrigins();

        /// <summary>
        /// Returns the specified point's latitude, longitude, and altitude above and latitude,longitude relative to this central body's shape. The specified point's time derivatives describe its motion relative to this central body. 
        /// </summary>
        /// <remarks>
        /// This method add convenience over ObservePoint for cases that require the 
        /// motion of a point specified in cartographic coordinates with resepect to a 
        /// central body's ellipsoid frame (<see cref="CentralBody.FixedFrame" />).
        /// </remarks>
        /// <param name="point">The point whose coordinates we wish to observe.</param>
        /// <returns>An evaluator that computes the specified point's coordinates including time derivatives if they are non-zero.</returns>
        public MotionEvaluator<Cartographic> ObserveCartographicPoint(Point point)
        {
            // The temporary group is disposed when the method returns, so the returned evaluator
            // is not tied to a caller-managed group.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
                return ObserveCartographicPoint(point, group);
        }

        /// <summary>
        /// Returns the specified point's latitude, longitude, and altitude above and latitude,longitude relative to this central body's shape. The specified point's time derivatives describe its motion relative to this central body. 
        /// </summary>
        /// <remarks>
        /// This method add convenience over ObservePoint for cases that require the 
        /// motion of a point specified in cartographic coordinates with resepect to a 
        /// central body's ellipsoid frame (<see cref="CentralBody.FixedFrame" />).
        /// </remarks>
        /// <param name="point">The point whose coordinates we wish to observe.</param>
        /// <param name="group">The EvaluatorGroup which will manage the returned evaluator. If this evaluator is null the returned evaluator
        /// will need to have the UpdateEvaluatorReferences methods called on it if cloned before using or the Evaluate methods may throw.</param>
        /// <returns>An evaluator that computes the specified point's coordinates including time derivatives if they are non-zero.</returns>
        public MotionEvaluator<Cartographic> ObserveCartographicPoint(Point point, EvaluatorGroup group)
        {
            // Unlike the documentation suggests, a null group is rejected here rather than
            // accepted.
            if (group == null)
                throw new ArgumentNullException("group");

            // The group can reuse an existing evaluator for the same point instead of building a
            // new one.
            return group.CreateEvaluator<MotionEvaluator<Cartographic>, Point>(CreateObserveCartographicPointEvaluator, point);
        }

        /// <summary>
        /// The point is first observed in the fixed frame and then converted to cartographic
        /// coordinates on the body's shape.
        /// </summary>
        private MotionEvaluator<Cartographic> CreateObserveCartographicPointEvaluator(EvaluatorGroup group, Point point)
        {
            PointEvaluator internalEvaluator = GeometryTransformer.ObservePoint(point, this.FixedFrame, group);
            // The Shape value is captured now; replacing Shape later does not affect this
            // evaluator.
            return new ObserveCartographicPointEvaluator(internalEvaluator, this.Shape);
        }

        /// <summary>
        /// Wraps a fixed-frame point evaluator and converts each result to latitude, longitude and
        /// height on the ellipsoid.
        /// </summary>
        private sealed class ObserveCartographicPointEvaluator : MotionEvaluator<Cartographic>
        {
            private PointEvaluator m_evaluator;
            private Ellipsoid m_shape;

            /// <inheritdoc />
            public override bool IsThreadSafe { get { return m_evaluator.IsThreadSafe; } }

            /// <inheritdoc />
            public override bool IsTimeVarying { get { return m_evaluator.IsTimeVarying; } }

            public ObserveCartographicPointEvaluator(PointEvaluator internalEvaluator, Ellipsoid shape)
            {
                m_evaluator = internalEvaluator;
                m_shape = shape;
            }

            private ObserveCartographicPointEvaluator(ObserveCartographicPointEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The inner evaluator is remapped by UpdateEvaluatorReferences below, and the
                // shape through the context.
                m_evaluator = existingInstance.m_evaluator;
                m_shape = context.UpdateReference(existingInstance.m_shape);
                UpdateEvaluatorReferences(context);
            }

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            /// <inheritdoc />
            public override Cartographic Evaluate(JulianDate date)
            {
                Cartesian cart = m_evaluator.Evaluate(date);
                // The conversion depends on the evaluated point being expressed in the fixed
                // frame.
                return m_shape.CartesianToCartographic(cart);
            }

            /// <inheritdoc />
            public override Motion<Cartographic> Evaluate(JulianDate x, int order)
            {
                var eval = m_evaluator.Evaluate(x, order);
                // The order is passed through, so the derivatives returned are those of the
                // cartographic coordinates.
                return m_shape.CartesianToCartographic(eval, order);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new ObserveCartographicPointEvaluator(this, context);
            }

            /// <summary>
            /// Releases the unmanaged resources used by the evaluator and optionally releases the managed resources.
            /// </summary>
            /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2215:DisposeMethodsShouldCallBaseClassDispose")]
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The inner evaluator is owned by this wrapper and is disposed with it.
                    m_evaluator.Dispose();
                }
            }

            #region Evaluator Methods

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                // Availability is the inner evaluator's; the shape conversion adds no limits of
                // its own.
                return m_evaluator.IsAvailable(date);
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            #endregion  
        }

        /// <summary>
        /// Returns a new <see cref="AzimuthElevationRange"/> representing the azimuth and elevation 
        /// with resepect to this central body's <see cref="CentralBody.FixedFrame" />.
        /// </summary>
        /// <param name="displacementVector">The vector with respect to this central body's
        /// <see cref="CentralBody.FixedFrame" /> that describes the observation direction.</param>
        /// <returns>An evaluator that computes the specified point's azimuth and elevation including time derivatives if they are non-zero.</returns>
        public MotionEvaluator<AzimuthElevationRange> GetAzimuthElevationRangeEvaluator(VectorDisplacement displacementVector)
        {
            // A temporary group is used and disposed here, as in ObserveCartographicPoint.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
                return GetAzimuthElevationRangeEvaluator(displacementVector, group);
        }

        /// <summary>
        /// Returns a new <see cref="AzimuthElevationRange"/> representing the azimuth and elevation with resepect to
        /// this central body's <see cref="CentralBody.FixedFrame" />.
        /// </summary>
        /// <param name="vector">The vector with respect to this central body's
        /// <see cref="CentralBody.FixedFrame" /> that describes the observation direction.</param>
        /// <param name="observingPoint">The point relative to this central body's 
        /// <see cref="CentralBody.FixedFrame" /> from which the vector's coordinates are observed.</param>
        /// <returns>An evaluator that computes the specified point's azimuth and elevation including time derivatives if they are non-zero.</returns>
        public MotionEvaluator<AzimuthElevationRange> GetAzimuthElevationRangeEvaluator(Vector vector, Point observingPoint)
        {
            // Same pattern, with a separately given observing point.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
                return GetAzimuthElevationRangeEvaluator(vector, observingPoint, group);
        }

        /// <summary>
        /// Returns a new <see cref="AzimuthElevationRange"/> representing the azimuth and elevation 
        /// with resepect to this central body's <see cref="CentralBody.FixedFrame" />.
        /// </summary>
        /// <param name="displacementVector">The vector with respect to this central body's
        /// <see cref="CentralBody.FixedFrame" /> that describes the observation direction.</param>
        /// <param name="group">The EvaluatorGroup which will manage the returned evaluator. If this evaluator is null the returned evaluator
        /// will need to have the UpdateEvaluatorReferences methods called on it if cloned before using or the Evaluate methods may throw.</param>
        /// <returns>An evaluator that computes the specified point's azimuth and elevation including time derivatives if they are non-zero.</returns>
        public MotionEvaluator<AzimuthElevationRange> GetAzimuthElevationRangeEvaluator(VectorDisplacement displacementVector, EvaluatorGroup group)
        {
            // The displacement's initial point is used as the observer, so the topographic frame
            // is centred where the vector starts. A null displacementVector throws here, before
            // the group is checked.
            Point observingPoint = displacementVector.InitialPoint;
            return GetAzimuthElevationRangeEvaluator(displacementVector, observingPoint, group);
        }

        /// <summary>
        /// Returns a new <see cref="AzimuthElevationRange"/> representing the azimuth and elevation with resepect to
        /// this central body's <see cref="CentralBody.FixedFrame" />.
        /// </summary>
        /// <param name="vector">The vector with respect to this central body's
        /// <see cref="CentralBody.FixedFrame" /> that describes the observation direction.</param>
        /// <param name="observingPoint">The point relative to this central body's 
        /// <see cref="CentralBody.FixedFrame" /> from which the vector's coordinates are observed.</param>
        /// <param name="group">The EvaluatorGroup which will manage the returned evaluator. If this evaluator is null the returned evaluator
        /// will need to have the UpdateEvaluatorReferences methods called on it if cloned before using or the Evaluate methods may throw.</param>
        /// <returns>An evaluator that computes the specified point's azimuth and elevation including time derivatives if they are non-zero.</returns>
        public MotionEvaluator<AzimuthElevationRange> GetAzimuthElevationRangeEvaluator(Vector vector, Point observingPoint, EvaluatorGroup group)
        {
            // A null group throws, even though the parameter documentation describes null.
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator<MotionEvaluator<AzimuthElevationRange>, Vector, Point>(CreateAzimuthElevationRangeEvaluator, vector, observingPoint);
        }

        private MotionEvaluator<AzimuthElevationRange> CreateAzimuthElevationRangeEvaluator(EvaluatorGroup group, Vector vector, Point observingPoint)
        {
            // North-east-down axes at the observing point on this body give the topographic frame
            // in which azimuth and elevation are measured.
            Axes localAxesTopographic = new AxesNorthEastDown(this, observingPoint);
            // The vector is re-expressed in those local axes, so the result depends on both the
            // vector and the observer's motion.
            VectorEvaluator evalOfVectorInTopographic = GeometryTransformer.ObserveVector(vector, localAxesTopographic, group);

            return new AzimuthElevationRangeEvaluator(evalOfVectorInTopographic);
        }

        /// <summary>
        /// Converts a vector given in north-east-down axes into azimuth, elevation and range.
        /// </summary>
        private sealed class AzimuthElevationRangeEvaluator : MotionEvaluator<AzimuthElevationRange>
        {
            private VectorEvaluator m_vectorInTopographic;

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                get { return m_vectorInTopographic.IsThreadSafe;}
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                get { return m_vectorInTopographic.IsTimeVarying; }
            }

            public AzimuthElevationRangeEvaluator(VectorEvaluator vectorInTopographic)
            {
                m_vectorInTopographic = vectorInTopographic;
            }

            private AzimuthElevationRangeEvaluator(AzimuthElevationRangeEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // Remapped through the context by the call below.
                m_vectorInTopographic = existingInstance.m_vectorInTopographic;
                UpdateEvaluatorReferences(context);
            }

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_vectorInTopographic = context.UpdateReference(m_vectorInTopographic);
            }

            /// <inheritdoc />
            public override AzimuthElevationRange Evaluate(JulianDate date)
            {
                Cartesian cart = m_vectorInTopographic.Evaluate(date);
                // The conversion assumes the components are in north-east-down axes as built
                // above.
                return AzimuthElevationRange.FromCartesian(cart);
            }

            /// <inheritdoc />
            public override Motion<AzimuthElevationRange> Evaluate(JulianDate x, int order)
            {
                Motion<Cartesian> eval = m_vectorInTopographic.Evaluate(x, order);
                // Derivatives up to the order are converted together with the value.
                return AzimuthElevationRange.ConvertMotion(eval, order);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new AzimuthElevationRangeEvaluator(this, context);
            }

            /// <summary>Releases the unmanaged resources used by the evaluator and optionally releases the managed resources.</summary>
            /// <param name="disposing">
            /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The vector evaluator is owned here and is disposed with this evaluator.
                    m_vectorInTopographic.Dispose();
                }
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_vectorInTopographic.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_vectorInTopographic.IsAvailable(date);
            }
        }

        /// <summary>
        /// Tries to get an object from the central body with the specified service type. 
        /// </summary>
        /// <remarks>
        /// By default this implementation of CetralBody will check if the service type is implemented by
        /// itself and it will return itself. The derived classes should check if any additional service
        /// types are supported allongside this service type. State overriden classes need to call this 
        /// function for services of this type it could not fullfill.
        /// </remarks>
        /// <param name="serviceType"> A service which can be of any type derived from <see cref="IService"/> . </param>
        /// <returns>An object that provides service of specified <paramref name="serviceType"/> if such service is available; otherwise,  null.</returns>
        /// <exception cref="ArgumentNullException"> The  <paramref name="serviceType"/> is null. .</exception>
        public virtual object GetService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");

            // The check uses the runtime type, so any interface or base that the concrete body
            // implements is served by the body itself.
            if (serviceType.IsAssignableFrom(this.GetType()))
                return this;

            // Null means the service is not supported; derived overrides may add services before
            // falling back to this method.
            return null;
        }

        #endregion

    }
}
