using System;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// Extension to the <c>Platform</c> type containing a field of view for a sensor mounted on a platform.
    /// </summary>
    public class FieldOfViewExtension : ObjectExtension, IFieldOfViewService, IFieldOfViewProjectionService, IFieldOfViewEnclosureService
    {
        /// <summary>
        /// Null is a legal stored state; methods that build evaluators from this field check it and
        /// throw first.
        /// </summary>
        private SensorFieldOfView m_fovVolume;      // Null is allowable.

        /// <summary>
        /// Gets or sets the <seealso cref="VALLELOR.Foundation.Geometry.Shapes.SensorFieldOfView"/> volume with respect to the
        /// platform.
        /// </summary>
        public SensorFieldOfView FieldOfViewVolume
        {
            get { return m_fovVolume; }
            // Once the extension is frozen the volume can no longer be replaced.
            set { ThrowIfFrozen(); m_fovVolume = value; }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <c>FieldOfViewExtension</c> class.
        /// </summary>
        public FieldOfViewExtension()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <c>FieldOfViewExtension</c> class.
        /// </summary>
        /// <param name="fieldOfView">The field of view volume of type <seealso cref="VALLELOR.Foundation.Geometry.Shapes.SensorFieldOfView"/>.</param>
        public FieldOfViewExtension(SensorFieldOfView fieldOfView)
        {
            m_fovVolume = fieldOfView;
        }
        #endregion

        #region ICloneable

        /// <summary>
        /// Initializes a new instance of the <c>FieldOfViewExtension</c> class as a copy
        /// of an existing object.
        /// </summary>
        /// <param name="existingInstance">The existing object to be copied.</param>
        /// <param name="context">The <see cref="VALLELOR.Foundation.Infrastructure.CopyContext"/> object to keep track of the copied
        /// object's references(pointers). Can't be null.</param>
        protected FieldOfViewExtension(FieldOfViewExtension existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The volume goes through the copy context, so a deep copy that also copies the volume
            // points at that copy.
            m_fovVolume = context.UpdateReference(existingInstance.m_fovVolume);
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new FieldOfViewExtension(this, context);
        }
        #endregion

        #region DefinitionalObject Overrides

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfObjectExtensionDerivedObject(DependencyEnumerator enumerator)
        {   
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject()
        {
            // The seed constant separates this type's hash from other extensions holding the same
            // volume.
            return HashCode.Combine(249631315,
                                    GetDefinitionHashCode(m_fovVolume));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(ObjectExtension other)
        {
            // Instances of other extension types never compare as the same definition.
            FieldOfViewExtension otherAsThis = other as FieldOfViewExtension;
            return (otherAsThis != null) &&
                AreSameDefinition(m_fovVolume, otherAsThis.m_fovVolume);
        }
        #endregion

        #region IFieldOfViewService Implementation
        /// <summary>
        /// Fixed-volume variant: only the point moves, so thread safety, time variation and
        /// availability all come from the point evaluator alone.
        /// </summary>
        private sealed class PointIsInFieldOfViewEvaluator :
            Evaluator<bool>
        {
            private PointEvaluator m_evaluator;
            private SensorFieldOfView m_volume;

            public override bool IsThreadSafe
            {
                get { return m_evaluator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            public PointIsInFieldOfViewEvaluator(SensorFieldOfView volume, PointEvaluator evaluator)
            {
                m_volume = volume;
                m_evaluator = evaluator;
            }

            private PointIsInFieldOfViewEvaluator(PointIsInFieldOfViewEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The volume is an ordinary object rather than an evaluator, so it is remapped
                // here instead of in UpdateEvaluatorReferences.
                m_volume = context.UpdateReference(existingInstance.m_volume);
                m_evaluator = existingInstance.m_evaluator;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            public override bool Evaluate(JulianDate x)
            {
                Cartesian point = m_evaluator.Evaluate(x);
                // No null check is needed here because the factory refuses to build this evaluator
                // when the volume is null.
                return m_volume.Encloses(point);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            public override object Clone(CopyContext context)
            {
                return new PointIsInFieldOfViewEvaluator(this, context);
            }

            /// <inheritdoc />
            public override IEvaluator GetCachingWrapper()
            {  
                return new CachingEvaluator<bool>(this);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Only the point evaluator is disposed; the volume is not an evaluator and is
                    // shared with the extension.
                    m_evaluator.Dispose();
                }
            }            
        }

        /// <summary>
        /// Returns an evaluator of whether the supplied point is within the field of view.
        /// The point will be transformed into the platform's reference frame, if necessary.
        /// </summary>
        /// <param name="point">The point that is being evaluated against the field of view.</param>
        /// <param name="group">An <see cref="VALLELOR.Foundation.Infrastructure.EvaluatorGroup"/> that updates cached values on each time step.
        /// Can't be null.</param>
        /// <returns>An Evaluator of whether the supplied point is within the field of view.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is a null reference.</exception>
        /// <exception cref="PropertyInvalidException">The <see cref="FieldOfViewVolume"/>
        /// <see cref="SensorFieldOfView"/> is null.</exception>
        /// <exception cref="InvalidOperationException"> Method cannot be called until the extension has been included in
        /// the Extensions collection of a Platform.</exception>
        public Evaluator<bool> GetPointIsInFieldOfViewEvaluator(Point point, EvaluatorGroup group)
        {
            // The owner must be checked first because building the evaluator needs the owning
            // platform's reference frame.
            if (Owner == null)
            {
                throw new InvalidOperationException(PlatformsLocalization.MustBeAddedToPlatformBeforeEvaluated);
            }            
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // A missing volume is reported here, before the group's factory callback runs.
            if (FieldOfViewVolume == null)
            {
                throw new PropertyInvalidException("FieldOfViewVolume", PropertyInvalidException.PropertyCannotBeNull);
            }

            // Creating through the group lets repeated requests with the same point share one
            // cached evaluator.
            return
                group.CreateEvaluator<Evaluator<bool>, Point>(
                    CreatePointIsInFieldOfViewEvaluator,
                    point);
        }

        /// <summary>
        /// Returns an evaluator of whether the supplied point is within the field of view.
        /// The point will be transformed into the platform's reference frame, if necessary.
        /// </summary>
        /// <param name="point">The point that is being evaluated against the field of view.</param>
        /// <returns>An Evaluator of whether the supplied point is within the field of view.</returns>
        /// <exception cref="PropertyInvalidException">The <see cref="FieldOfViewVolume"/>
        /// <see cref="SensorFieldOfView"/> is null.</exception>
        /// <exception cref="InvalidOperationException"> Method cannot be called until the extension has been included in
        /// the Extensions collection of a Platform.</exception>
        public Evaluator<bool> GetPointIsInFieldOfViewEvaluator(Point point)
        {
            // The scoped group exists only for this call; the returned evaluator outlives it.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetPointIsInFieldOfViewEvaluator(point, group);
            }
        }

        /// <summary>
        /// Creates a PointIsInFieldOfViewEvaluator by observing the supplied point in reference frame of the platform.
        /// </summary>
        /// <param name="group">EvaluatorGroup used for caching purposes.</param>
        /// <param name="point">Point to be observed.</param>
        /// <returns>An evaluator to calculate the supplied point relative to field of view in the
        /// reference frame of the platform.</returns>
        private Evaluator<bool> CreatePointIsInFieldOfViewEvaluator(EvaluatorGroup group, Point point)
        {
            // The volume is read once, so the evaluator keeps the instance that was current when
            // it was built.
            SensorFieldOfView volume = FieldOfViewVolume;

            // What reference frame should we use.
            IKinematicStateService kinematicService = Owner.GetService<IKinematicStateService>();
            ReferenceFrame targetFrame = kinematicService.ReferenceFrame;

            PointEvaluator pointEvaluator = GeometryTransformer.ObservePoint(point, targetFrame, group);
            return new PointIsInFieldOfViewEvaluator(volume, pointEvaluator);
        }
        #endregion

        #region IFieldOfViewProjectionService Implementation

        /// <summary>
        /// Returns an evaluator that returns a projection of the sensor's field of view onto a <see cref="CentralBody"/>.
        /// </summary>
        /// <param name="centralBody">The central body to calculate the sensor's field of view projection against.</param>
        /// <returns>An <see cref="SensorProjectionEvaluator"/>.</returns>
        /// <exception cref="InvalidOperationException">Method cannot be called until the extension has been included in
        /// the Extensions collection of a Platform.</exception>
        public SensorProjectionEvaluator GetSensorProjectionEvaluator(CentralBody centralBody)
        {
            // A typed local makes the call resolve to the options overload rather than the group
            // overload.
            SensorProjectionOptions projectionOptions = null;
            return GetSensorProjectionEvaluator(centralBody, projectionOptions);
        }

        /// <summary>
        /// Returns an evaluator that returns a projection of the sensor's field of view onto a <see cref="CentralBody"/>.
        /// </summary>
        /// <param name="centralBody">The central body to calculate the sensor's field of view projection against.</param>
        /// <param name="projectionOptions">A set of options that specify how the projection should be performed. Can be null
        /// (optional)</param>
        /// <returns>An <see cref="SensorProjectionEvaluator"/>.</returns>
        /// <exception cref="InvalidOperationException">Method cannot be called until the extension has been included in
        /// the Extensions collection of a Platform.</exception>
        public SensorProjectionEvaluator GetSensorProjectionEvaluator(CentralBody centralBody, SensorProjectionOptions projectionOptions)
        {
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetSensorProjectionEvaluator(centralBody, projectionOptions, group);
            }
        }

        /// <summary>
        /// Returns an evaluator that returns a projection of the sensor's field of view onto a <see cref="CentralBody"/>.
        /// </summary>
        /// <param name="centralBody">The central body to calculate the sensor's field of view projection against.</param>
        /// <param name="group">An <see cref="VALLELOR.Foundation.Infrastructure.EvaluatorGroup"></see> that controls caching of interpolated values in the evaluator.</param>
        /// <returns>An <see cref="SensorProjectionEvaluator"/>.</returns>
        /// <exception cref="PropertyInvalidException">The <see cref="FieldOfViewVolume"/>
        /// <see cref="SensorFieldOfView"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is null.</exception>
        /// <exception cref="InvalidOperationException">Method cannot be called until the extension has been included in
        /// the Extensions collection of a Platform.</exception>
        public SensorProjectionEvaluator GetSensorProjectionEvaluator(CentralBody centralBody, EvaluatorGroup group)
        {
            return GetSensorProjectionEvaluator(centralBody, null, group);
        }

        /// <summary>
        /// Returns an evaluator that returns a projection of the sensor's field of view onto a <see cref="CentralBody"/>.
        /// </summary>
        /// <param name="centralBody">The central body to calculate the sensor's field of view projection against.</param>
        /// <param name="projectionOptions">A set of options that specify how the projection should be performed. Can be null
        /// (optional)</param> 
        /// <param name="group">An <see cref="VALLELOR.Foundation.Infrastructure.EvaluatorGroup"></see> that controls caching of interpolated values in the evaluator.</param>
        /// <returns>An <see cref="SensorProjectionEvaluator"/>.</returns>
        /// <exception cref="PropertyInvalidException">The <see cref="FieldOfViewVolume"/>
        /// <see cref="SensorFieldOfView"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is null.
        /// -or- <paramref name="centralBody"/> is null.</exception>
        /// <exception cref="InvalidOperationException">Method cannot be called until the extension has been included in
        /// the Extensions collection of a Platform.</exception>
        public SensorProjectionEvaluator GetSensorProjectionEvaluator(CentralBody centralBody, SensorProjectionOptions projectionOptions, EvaluatorGroup group)
        {
            // Owner and volume are checked before the arguments.
            if (Owner == null)
            {
                throw new InvalidOperationException(PlatformsLocalization.MustBeAddedToPlatformBeforeEvaluated);
            }
                
            if (FieldOfViewVolume == null)
            {
                throw new PropertyInvalidException("FieldOfViewVolume", PropertyInvalidException.PropertyCannotBeNull);
            }

            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            if (centralBody == null)
            {
                throw new ArgumentNullException("centralBody");
            }

            return group.CreateEvaluator<SensorProjectionEvaluator, CentralBody, SensorProjectionOptions>(
                CreateSensorProjectionEvaluator,
                centralBody,
                projectionOptions);
        }


        /// <summary>
        /// Creates an <see cref="SensorProjectionEvaluator"/> by observing the platform from the reference
        /// frame of <paramref name="centralBody"/>.
        /// </summary>
        /// <param name="group">Evaluator group used for caching purposes.</param>
        /// <param name="centralBody">The central body to project the field of view onto.</param>
        /// <param name="projectionOptions">Options that specify how the projection should be performed.</param>
        /// <returns>An evaluator to calculate the intersection points for the provided central body.</returns>
        private SensorProjectionEvaluator CreateSensorProjectionEvaluator(EvaluatorGroup group, CentralBody centralBody, SensorProjectionOptions projectionOptions)
        {
            // What reference frame should we use.
            IKinematicStateService kinematicService = Owner.GetService<IKinematicStateService>();
            ReferenceFrame platformFrame = kinematicService.ReferenceFrame;

            // Built from the body's fixed frame to the platform frame so the volume and the body's
            // ellipsoid share one frame.
            ReferenceFrameEvaluator frameTransformation = GeometryTransformer.GetReferenceFrameTransformation(
                    centralBody.FixedFrame,
                    platformFrame,
                    group);
            Ellipsoid bodyShape = centralBody.Shape;
            return new SensorProjectionEvaluatorImplementation(
                frameTransformation, bodyShape, FieldOfViewVolume, projectionOptions);
        }
        #endregion

        /// <inheritdoc/>
        public override object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }
            // Any interface or base type this class implements resolves to this instance.
            if (serviceType.IsAssignableFrom(GetType()))
            {
                return this;
            }
            return base.GetService(serviceType);
        }
    }
}
