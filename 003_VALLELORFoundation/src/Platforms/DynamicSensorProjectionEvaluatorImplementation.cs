using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// Computes a sensor's projection onto an ellipsoid at each time. It combines a pointing frame
    /// that changes over time with a field of view that can also change over time.
    /// </summary>
    internal sealed class DynamicSensorProjectionEvaluatorImplementation : SensorProjectionEvaluator
    {
        #region Private Fields

        /// <summary>
        ///   The pointing orientation evaluator.
        /// </summary>
        private ReferenceFrameEvaluator m_evaluator;

        /// <summary>
        ///   The fov volume evaluator.
        /// </summary>
        private DynamicSensorFieldOfViewEvaluator m_fovVolumeEvaluator;

        private readonly Ellipsoid m_shape;
        private readonly SensorProjectionOptions m_projectionOptions;
        #endregion Private Fields

        #region Public Properties

        /// <summary>
        ///   Gets a value indicating whether this instance is thread safe.
        /// </summary>
        /// <value><c>True</c> if this instance is thread safe; otherwise, <c>false</c>.</value>
        /// <remarks>
        ///   Only those evaluators for which this property returns <see langword = "true" /> can be evaluated on multiple
        ///   threads.
        ///   Evaluators which do not support multiple threads can only be evaluated on the thread in which they were
        ///   constructed.
        /// </remarks>
        public override bool IsThreadSafe
        {
            get { return m_evaluator.IsThreadSafe && m_fovVolumeEvaluator.IsThreadSafe; }
        }

        /// <summary>
        ///   Gets a value indicating whether the value returned by this function will vary through the function's domain.
        /// </summary>
        /// <remarks>
        ///   If this function will always return the same value, not matter what its input, this property returns <see langword="false" />.
        /// </remarks>
        public override bool IsTimeVarying
        {
            get { return m_evaluator.IsTimeVarying || m_fovVolumeEvaluator.IsTimeVarying; }
        }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="DynamicSensorProjectionEvaluatorImplementation" /> class.
        /// </summary>
        /// <param name="evaluator">The pointing orientation evaluator.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="fieldOfViewVolumeEvaluator">The fov volume evaluator.</param>
        /// <param name="projectionOptions">The projection options.</param>
        internal DynamicSensorProjectionEvaluatorImplementation(ReferenceFrameEvaluator evaluator, Ellipsoid shape,
                                                                DynamicSensorFieldOfViewEvaluator fieldOfViewVolumeEvaluator,
                                                                SensorProjectionOptions projectionOptions)
        {
            m_evaluator = evaluator;
            m_shape = shape;
            m_fovVolumeEvaluator = fieldOfViewVolumeEvaluator;
            if (projectionOptions != null)
            {
                // The options are cloned so that later changes to the caller's object do not alter
                // this evaluator's projections. When no options are given, the field stays null
                // and null is passed on to GetProjection.
                m_projectionOptions = (SensorProjectionOptions)projectionOptions.Clone(new CopyContext());
            }
        }

        #endregion Constructors

        #region Constructors - Copy Constructor

        /// <summary>
        ///   Initializes a new instance of the <see cref="DynamicSensorProjectionEvaluatorImplementation" /> class
        ///   as a clone of an existing instance.
        /// </summary>
        /// <param name = "existingInstance">An existing instance of the class from which to clone state.</param>
        /// <param name = "context">The context in which the clone operation is being performed.</param>
        /// <exception cref="ArgumentNullException">existingInstance is a null reference.</exception>
        private DynamicSensorProjectionEvaluatorImplementation(DynamicSensorProjectionEvaluatorImplementation existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The evaluators are copied and then remapped through the context by
            // UpdateEvaluatorReferences below. The shape and options are remapped directly.
            m_evaluator = existingInstance.m_evaluator;
            m_shape = context.UpdateReference(existingInstance.m_shape);
            m_fovVolumeEvaluator = existingInstance.m_fovVolumeEvaluator;
            m_projectionOptions = context.UpdateReference(existingInstance.m_projectionOptions);
            UpdateEvaluatorReferences(context);
        }

        #endregion Constructors - Copy Constructor

        #region Methods

        /// <summary>
        ///   Requests this object to clean up any references to evaluators it contains to ensure it references the newest evaluators.
        /// </summary>
        /// <param name="context">The context read for copying. This maintains a relationship of those objects which have already been copied.</param>
        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluator = context.UpdateReference(m_evaluator);
            m_fovVolumeEvaluator = context.UpdateReference(m_fovVolumeEvaluator);
        }

        /// <summary>
        ///   Evaluates the function at date.
        /// </summary>
        /// <param name = "date">The date.</param>
        /// <returns>The projection of the sensor.</returns>
        public override SensorProjection Evaluate(JulianDate date)
        {
            // An unavailable pointing frame gives an empty projection rather than an exception.
            // The field-of-view evaluator's availability is not checked here.
            if (!m_evaluator.IsAvailable(date))
            {
                return new SensorProjection();
            }

            // Get the current orientation of the frame containing the sensorIdentifier.
            KinematicTransformation pointingOrientation = m_evaluator.Evaluate(date, 0);
            SensorFieldOfView volume = m_fovVolumeEvaluator.Evaluate(date);

            // A time with no field of view also gives an empty projection.
            return volume == null ? new SensorProjection() : volume.GetProjection(m_shape, pointingOrientation, m_projectionOptions);
        }

        /// <summary>
        ///   Gets a value indicating whether a value is defined at the specified date.
        /// </summary>
        /// <param name="date">The requested date.</param>
        /// <returns>Whether the value exists.</returns>
        public override bool IsAvailable(JulianDate date)
        {
            // We have a value if the transformation for the sensorIdentifier is set.
            // The volume could be false if no volume is set.
            return m_evaluator.IsAvailable(date) &&
                   m_fovVolumeEvaluator.IsAvailable(date);
        }

        /// <summary>
        /// Gets the availability intervals for this instance based on the consideredIntervals and the invervals
        /// for which each of the evaluators that this instance wraps are available.
        /// </summary>
        /// <param name="consideredIntervals">The intervals to consider in this calculation.</param>
        /// <returns>The intersection of all wrapped intervals and the consideredIntervals.</returns>
        /// <remarks>Only the intervals directly wrapped by this instance are considered.  Multiple indirection may be encounterd when
        ///  wrapping other evaluators that themselves perform an availablility calculation.</remarks>
        public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // Each evaluator is asked about the full considered intervals, and the results are
            // intersected. Time survives only where both are available.
            return m_evaluator.GetAvailabilityIntervals(consideredIntervals).Intersect(m_fovVolumeEvaluator.GetAvailabilityIntervals(
                consideredIntervals));
        }

        #region ICloneable Members

        /// <summary>
        ///   Creates a cloned copy of this object.
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new DynamicSensorProjectionEvaluatorImplementation(this, context);
        }

        #endregion ICloneable Members

        #region IFunction<JulianDate,SensorProjection> Methods

        /// <summary>
        ///   Gets a new evaluator that wraps this evaluator, but also caches values internally. This wrapper can be used to optimize
        ///   evaluators that are expensive to evaluator or who will benefit from local work buffers to decrease unneeded allocations.
        /// </summary>
        /// <returns>An evaluator that wraps this evaluator but performs caching of values.</returns>
        public override IEvaluator GetCachingWrapper()
        {
            // The caching wrapper calls back into this instance, so it shares these evaluators
            // rather than copying them.
            return new CachingSensorProjectionEvaluator(this);
        }

        #endregion IFunction<JulianDate,SensorProjection> Methods

        #region IDisposable Methods

        // Protected implementation of Dispose pattern.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both evaluators are assumed non-null here; the constructor does not check either
                // one.
                m_evaluator.Dispose();
                m_fovVolumeEvaluator.Dispose();
            }
        }

        #endregion IDisposable Methods

        #endregion Methods
    }
}
