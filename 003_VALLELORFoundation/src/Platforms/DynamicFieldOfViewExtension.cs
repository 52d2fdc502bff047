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
    public class DynamicFieldOfViewExtension : ObjectExtension, IDynamicFieldOfViewService, IFieldOfViewProjectionService, IFieldOfViewEnclosureService
    {
        /// <summary>
        /// Null is a legal stored state; every method that builds an evaluator from this field
        /// checks it first and throws rather than deferring the failure to evaluation time.
        /// </summary>
        private DynamicSensorFieldOfView m_fovVolume;      // Null is allowable.

        /// <summary>
        /// Gets or sets the <seealso cref="VALLELOR.Foundation.Geometry.Shapes.DynamicSensorFieldOfView"/> volume with respect to the
        /// platform.
        /// </summary>
        public DynamicSensorFieldOfView FieldOfViewVolume
        {
            get { return m_fovVolume; }
            // Once the extension is frozen the volume can no longer be replaced, so evaluators
            // built from a frozen extension keep seeing the same volume definition.
            set { ThrowIfFrozen(); m_fovVolume = value; }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <c>DynamicFieldOfViewExtension</c> class.
        /// </summary>
        public DynamicFieldOfViewExtension()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <c>DynamicFieldOfViewExtension</c> class.
        /// </summary>
        /// <param name="fieldOfView">The field of view volume of type <seealso cref="VALLELOR.Foundation.Geometry.Shapes.DynamicSensorFieldOfView"/>.</param>
        public DynamicFieldOfViewExtension(DynamicSensorFieldOfView fieldOfView)
        {
            m_fovVolume = fieldOfView;
        }
        #endregion

        #region ICloneable

        /// <summary>
        /// Initializes a new instance of the <c>DynamicFieldOfViewExtension</c> class as a copy
        /// of an existing object.
        /// </summary>
        /// <param name="existingInstance">The existing object to be copied.</param>
        /// <param name="context">The <see cref="VALLELOR.Foundation.Infrastructure.CopyContext"/> object to keep track of the copied
        /// object's references(pointers). Can't be null.</param>
        protected DynamicFieldOfViewExtension(DynamicFieldOfViewExtension existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The volume goes through the copy context rather than being assigned directly, so a
            // deep copy that also copies the volume points at that copy, and a shared volume stays
            // shared.
            m_fovVolume = context.UpdateReference(existingInstance.m_fovVolume);
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new DynamicFieldOfViewExtension(this, context);
        }
        #endregion

        #region DefinitionalObject Overrides

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfObjectExtensionDerivedObject(DependencyEnumerator enumerator)
        {
            // The volume is reported as a dependency, so changes to the volume's definition are
            // seen as changes to this extension.
            enumerator.Enumerate(m_fovVolume);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject()
        {
            // The seed constant keeps this type's hash distinct from other extensions holding an
            // equal volume; the volume contributes through its definition hash, so a null volume
            // is also hashed.
            return HashCode.Combine(-1521101072,
                                    GetDefinitionHashCode(m_fovVolume));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(ObjectExtension other)
        {
            // Instances of other extension types never compare as the same definition, even if
            // they hold an equal volume.
            DynamicFieldOfViewExtension otherAsThis = other as DynamicFieldOfViewExtension;
            return (otherAsThis != null) &&
                AreSameDefinition(m_fovVolume, otherAsThis.m_fovVolume);
        }
        #endregion

        #region IDynamicFieldOfViewService Implementation
        /// <summary>
        /// Combines a point observed in the platform frame with the time-varying volume at the same
        /// instant. Both inner evaluators must agree before any answer is given, so availability is
        /// the intersection of the two.
        /// </summary>
        private sealed class PointIsInFieldOfViewEvaluator :
            Evaluator<bool>
        {
            private PointEvaluator m_evaluator;
            private DynamicSensorFieldOfViewEvaluator m_volumeEvaluator;

            public override bool IsThreadSafe
            {
                // Thread safety requires both inner evaluators to be thread safe, because one call
                // to Evaluate touches both.
                get { return m_evaluator.IsThreadSafe && m_volumeEvaluator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                // Time-varying if either input moves, since a fixed point can still enter and
                // leave a moving volume.
                get { return m_evaluator.IsTimeVarying || m_volumeEvaluator.IsTimeVarying; }
            }

            public PointIsInFieldOfViewEvaluator(DynamicSensorFieldOfViewEvaluator volumeEvaluator, PointEvaluator evaluator)
            {
                m_volumeEvaluator = volumeEvaluator;
                m_evaluator = evaluator;
            }

            private PointIsInFieldOfViewEvaluator(PointIsInFieldOfViewEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The fields are first copied as-is and then remapped through the context, so a
                // copy can reuse or replace each inner evaluator according to the context.
                m_volumeEvaluator = existingInstance.m_volumeEvaluator; ;
                m_evaluator = existingInstance.m_evaluator;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                m_volumeEvaluator = context.UpdateReference(m_volumeEvaluator);
            }

            public override bool Evaluate(JulianDate x)
            {
                Cartesian point = m_evaluator.Evaluate(x);
                SensorFieldOfView volume = m_volumeEvaluator.Evaluate(x);
                // The volume evaluator may yield null at some times; that case is reported as "not
                // enclosed" instead of throwing, which is the documented false result.
                return (volume == null) ? false : volume.Encloses(point);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date) && m_volumeEvaluator.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Only times when both the point and the volume can be evaluated are available; an
                // empty result from either side gives an empty collection.
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals).Intersect(m_volumeEvaluator.GetAvailabilityIntervals(consideredIntervals));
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
                // Both inner evaluators are owned here and released together; managed disposal is
                // skipped on the finalizer path.
                if (disposing)
                {
                    m_evaluator.Dispose();
                    m_volumeEvaluator.Dispose();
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
        /// <returns>An Evaluator of whether the supplied point is within the field of view.
        /// The result of the evaluator will be false when the field of view is not available.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is a null reference.</exception>
        /// <exception cref="PropertyInvalidException">The <see cref="FieldOfViewVolume"/>
        /// <see cref="DynamicSensorFieldOfView"/> is null.</exception>
        /// <exception cref="InvalidOperationException"> Method cannot be called until the extension has been included in
        /// the Extensions collection of a Platform.</exception>
        public Evaluator<bool> GetPointIsInFieldOfViewEvaluator(Point point, EvaluatorGroup group)
        {
            // The owner must be checked first because building the evaluator needs the owning
            // platform's kinematic reference frame.
            if (Owner == null)
            {
                throw new InvalidOperationException(PlatformsLocalization.MustBeAddedToPlatformBeforeEvaluated);
            }            
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // This check runs now, on the caller's thread, so a missing volume surfaces here
            // rather than inside the group's factory callback.
            if (FieldOfViewVolume == null)
            {
                throw new PropertyInvalidException("FieldOfViewVolume", PropertyInvalidException.PropertyCannotBeNull);
            }

            // Creating through the group lets repeated requests with the same point share one
            // cached evaluator within that group.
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
        /// <returns>An Evaluator of whether the supplied point is within the field of view.
        /// The result of the evaluator will be false when the field of view is not available.</returns>
        /// <exception cref="PropertyInvalidException">The <see cref="FieldOfViewVolume"/>
        /// <see cref="DynamicSensorFieldOfView"/> is null.</exception>
        /// <exception cref="InvalidOperationException"> Method cannot be called until the extension has been included in
        /// the Extensions collection of a Platform.</exception>
        public Evaluator<bool> GetPointIsInFieldOfViewEvaluator(Point point)
        {
            // The scoped group exists only for this call; the returned evaluator outlives it and
            // is not cached across separate calls.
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
            // What reference frame should we use.
            IKinematicStateService kinematicService = Owner.GetService<IKinematicStateService>();
            // The point is tested in the platform's own frame because the volume is defined with
            // respect to the platform.
            ReferenceFrame targetFrame = kinematicService.ReferenceFrame;

            PointEvaluator pointEvaluator = GeometryTransformer.ObservePoint(point, targetFrame, group);
            DynamicSensorFieldOfViewEvaluator volumeEvaluator = FieldOfViewVolume.GetEvaluator(group);
            return new PointIsInFieldOfViewEvaluator(volumeEvaluator, pointEvaluator);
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
            // A typed local is used so the call resolves to the options overload rather than the
            // group overload; a bare null would be ambiguous between them.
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
        /// <see cref="DynamicSensorFieldOfView"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is null.</exception>
        /// <exception cref="InvalidOperationException">Method cannot be called until the extension has been included in
        /// the Extensions collection of a Platform.</exception>
        public SensorProjectionEvaluator GetSensorProjectionEvaluator(CentralBody centralBody, EvaluatorGroup group)
        {
            // Null options are allowed and mean the projection's defaults.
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
        /// <see cref="DynamicSensorFieldOfView"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is null.
        /// -or- <paramref name="centralBody"/> is null.</exception>
        /// <exception cref="InvalidOperationException">Method cannot be called until the extension has been included in
        /// the Extensions collection of a Platform.</exception>
        public SensorProjectionEvaluator GetSensorProjectionEvaluator(CentralBody centralBody, SensorProjectionOptions projectionOptions, EvaluatorGroup group)
        {
            // Owner and volume are checked before arguments, so a misconfigured extension reports
            // that condition even when a null group or body is also passed.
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

            // Body and options together key the cached evaluator inside the group.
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
            DynamicSensorFieldOfViewEvaluator sensorVolumeEvaluator = FieldOfViewVolume.GetEvaluator(group);

            // What reference frame should we use.
            IKinematicStateService kinematicService = Owner.GetService<IKinematicStateService>();
            ReferenceFrame platformFrame = kinematicService.ReferenceFrame;

            // Built from the body's fixed frame to the platform frame so the sensor volume can be
            // intersected with the body's ellipsoid in a common frame.
            ReferenceFrameEvaluator frameTransformation = GeometryTransformer.GetReferenceFrameTransformation(
                    centralBody.FixedFrame,
                    platformFrame,
                    group);
            Ellipsoid bodyShape = centralBody.Shape;
            return new DynamicSensorProjectionEvaluatorImplementation(
                frameTransformation, bodyShape, sensorVolumeEvaluator, projectionOptions);
        }
        #endregion

        /// <inheritdoc/>
        public override object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }
            // Any requested interface or base type this class implements resolves to this
            // instance; other requests fall through to the base lookup.
            if (serviceType.IsAssignableFrom(GetType()))
            {
                return this;
            }
            return base.GetService(serviceType);
        }
    }
}
