/*
 * Projects a sensor's field of view onto an ellipsoid at a given date: the wrapped reference frame
 * evaluator supplies the sensor's transformation, which is passed with the shape and projection
 * options to the field of view's GetProjection. Availability, thread safety and time variation all
 * come from that one frame evaluator, and copies remap every reference through the CopyContext.
 */
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Platforms
{
    internal sealed class SensorProjectionEvaluatorImplementation : SensorProjectionEvaluator
    {
        private ReferenceFrameEvaluator m_evaluator;
        private readonly Ellipsoid m_shape;
        private readonly SensorFieldOfView m_fovVolume;
        private readonly SensorProjectionOptions m_projectionOptions;

        public override bool IsThreadSafe
        {
            get { return m_evaluator.IsThreadSafe; }
        }

        public override bool IsTimeVarying
        {
            get { return m_evaluator.IsTimeVarying; }
        }

        internal SensorProjectionEvaluatorImplementation(ReferenceFrameEvaluator evaluator, Ellipsoid shape, SensorFieldOfView fieldOfViewVolume, SensorProjectionOptions projectionOptions)
        {
            m_evaluator = evaluator;
            m_shape = shape;
            m_fovVolume = fieldOfViewVolume;
            // Keeps its own clone of the options, taken once at construction; null options stay
            // null and reach GetProjection as null.
            if (projectionOptions != null)
                m_projectionOptions = (SensorProjectionOptions)projectionOptions.Clone(new CopyContext());
        }

        private SensorProjectionEvaluatorImplementation(SensorProjectionEvaluatorImplementation existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_evaluator = existingInstance.m_evaluator;
            m_shape = context.UpdateReference(existingInstance.m_shape);
            m_fovVolume = context.UpdateReference(existingInstance.m_fovVolume);
            m_projectionOptions = context.UpdateReference(existingInstance.m_projectionOptions);
            // The evaluator reference is copied first and then remapped here, so copying and later
            // reference updates share one remapping path.
            UpdateEvaluatorReferences(context);
        }

        public override void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluator = context.UpdateReference(m_evaluator);
        }

        public override SensorProjection Evaluate(JulianDate date)
        {
            // Outside the frame evaluator's availability, a default SensorProjection is returned
            // instead of evaluating.
            if (!m_evaluator.IsAvailable(date))
                return new SensorProjection();

            // Order 0 asks only for the transformation itself, with no rates, since the projection
            // uses just the current pose.
            KinematicTransformation to = m_evaluator.Evaluate(date, 0);
            
            return m_fovVolume.GetProjection(m_shape, to, m_projectionOptions);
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
            return new SensorProjectionEvaluatorImplementation(this, context);
        }

        public override IEvaluator GetCachingWrapper()
        {
            return new CachingSensorProjectionEvaluator(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the frame evaluator is disposed; the shape, field of view and options are
                // not.
                m_evaluator.Dispose();
            }
        }
    }
}
