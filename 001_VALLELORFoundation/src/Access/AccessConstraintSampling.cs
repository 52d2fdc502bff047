using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Functions for sampling the values of <see cref="AccessConstraint"/> objects.
    /// </summary>
    public static class AccessConstraintSampling
    {
        /// <summary>
        /// Gets a standard value for the maximum motion that should be allowed across a single sample.
        /// This is the average value for Earth orbiters per second based on numerical tests.  This represents
        /// the radians of angular motion between two samples and can be used with the method
        /// <see cref="GetNextStepFromRelativeMotionEvaluator(System.IServiceProvider,System.IServiceProvider,double,EvaluatorGroup)"/>.
        /// </summary>
        public static readonly double StandardMaximumMotionPerSample = 0.34;

        /// <summary>
        /// Creates an evaluator that approximates how far in the future one must sample a curve to observe motion with a maximum angular motion
        /// between two samples. This evaluator is useful in determining sampling requirements for a <see cref="JulianDateFunctionSamplingStrategy"/>
        /// instance.
        /// </summary>
        /// <param name="constraint">The constraint for with sampling is being considered. This constraint's <see cref="ILinkConstraint.ConstrainedLink"/>
        /// property is used to determine the measured angular distance and the <see cref="ILinkConstraint.ConstrainedLinkEnd"/> determines the
        /// transmitter or received of the link for which the angular distance is measured.
        /// </param>
        /// <param name="maximumAngularMotion">The maximum angular motion that should be allowed across one sampling.</param>
        /// <param name="group">The group of evaluators to optimize this one with.</param>
        /// <returns>
        /// An evaluator that performs the calculations when the resulting properties are needed.
        /// </returns>
        public static Evaluator<JulianDate> GetNextStepFromRelativeMotionEvaluator(ILinkConstraint constraint, double maximumAngularMotion, EvaluatorGroup group)
        {
            // The constrained link end is the observer and the opposite end is the target.
            if (constraint == null)
            {
                throw new ArgumentNullException("constraint");
            }

            IServiceProvider link = constraint.ConstrainedLink;
            if (link == null)
            {
                throw new PropertyInvalidException("ConstrainedLink", PropertyInvalidException.PropertyCannotBeNull);
            }

            ILinkService linkService = link.GetService(typeof(ILinkService)) as ILinkService;
            if (linkService == null)
            {
                throw new ServiceNotAvailableException(typeof(ILinkService), link);
            }

            IServiceProvider transmitter = linkService.Transmitter;
            if (transmitter == null)
            {
                throw new PropertyInvalidException("Transmitter", PropertyInvalidException.PropertyCannotBeNull);
            }

            IServiceProvider receiver = linkService.Receiver;
            if (receiver == null)
            {
                throw new PropertyInvalidException("Receiver", PropertyInvalidException.PropertyCannotBeNull);
            }

            // For any role other than Transmitter, the receiver becomes the observer.
            IServiceProvider observer, target;
            if (constraint.ConstrainedLinkEnd == LinkRole.Transmitter)
            {
                observer = transmitter;
                target = receiver;
            }
            else
            {
                observer = receiver;
                target = transmitter;
            }

            return GetNextStepFromRelativeMotionEvaluator(observer, target, maximumAngularMotion, group);
        }

        /// <summary>
        /// Creates an evaluator that approximates how far in the future one must sample a curve to observe motion with a maximum angular motion
        /// between two samples. This evaluator is useful in determining sampling requirements for a <see cref="JulianDateFunctionSamplingStrategy"/>
        /// instance.
        /// </summary>
        /// <param name="observer">The observer from which the angular distance to the target is measured.</param>
        /// <param name="target">The target to which the angular distance is measured.</param>
        /// <param name="maximumAngularMotion">The maximum angular motion that should be allowed across one sampling.</param>
        /// <param name="group">The group of evaluators to optimize this one with.</param>
        /// <returns>
        /// An evaluator that performs the calculations when the resulting properties are needed.
        /// </returns>
        public static Evaluator<JulianDate> GetNextStepFromRelativeMotionEvaluator(IServiceProvider observer, IServiceProvider target, double maximumAngularMotion, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            if (observer == null)
            {
                throw new ArgumentNullException("observer");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // The observer contributes its kinematic reference frame and the target its location
            // point. Missing services or null properties throw rather than yield an evaluator.
            IKinematicStateService kinematicState = observer.GetService(typeof(IKinematicStateService)) as IKinematicStateService;
            if (kinematicState == null)
            {
                throw new ServiceNotAvailableException(typeof(IKinematicStateService), observer);
            }

            ILocationPointService locationPoint = target.GetService(typeof(ILocationPointService)) as ILocationPointService;
            if (locationPoint == null)
            {
                throw new ServiceNotAvailableException(typeof(ILocationPointService), target);
            }

            ReferenceFrame frame = kinematicState.ReferenceFrame;
            Point point = locationPoint.LocationPoint;

            if (frame == null)
            {
                throw new PropertyInvalidException("ReferenceFrame", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (point == null)
            {
                throw new PropertyInvalidException("LocationPoint", PropertyInvalidException.PropertyCannotBeNull);
            }

            return GetNextStepFromRelativeMotionEvaluator(frame, point, maximumAngularMotion, group);
        }

        /// <summary>
        /// Creates an evaluator that approximates how far in the future one must sample a curve to observe motion with a maximum angular motion
        /// between two samples. This evaluator is useful in determining sampling requirements for a <see cref="JulianDateFunctionSamplingStrategy"/>
        /// instance.
        /// </summary>
        /// <param name="observer">The observer from which the angular distance to the target is measured.</param>
        /// <param name="target">The target to which the angular distance is measured.</param>
        /// <param name="maximumAngularMotion">The maximum angular motion that should be allowed across one sampling.</param>
        /// <param name="group">The group of evaluators to optimize this one with.</param>
        /// <returns>
        /// An evaluator that performs the calculations when the resulting properties are needed.
        /// </returns>
        public static Evaluator<JulianDate> GetNextStepFromRelativeMotionEvaluator(ReferenceFrame observer, Point target, double maximumAngularMotion, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // Creation goes through the group, and the factory receives the frame, point and angle
            // as arguments.
            return group.CreateEvaluator<Evaluator<JulianDate>, ReferenceFrame, Point, double>(CreateNextStepFromRelativeMotionEvaluator, observer, target, maximumAngularMotion);
        }

        private static Evaluator<JulianDate> CreateNextStepFromRelativeMotionEvaluator(EvaluatorGroup group, ReferenceFrame thisFrame, Point otherPoint, double maximumAngularMotion)
        {
            if (thisFrame == null)
            {
                throw new ArgumentNullException("thisFrame");
            }
            if (otherPoint == null)
            {
                throw new ArgumentNullException("otherPoint");
            }

            return new NextStepFromRelativeMotionEvaluator(group, thisFrame, otherPoint, maximumAngularMotion);
        }

        /// <summary>
        /// This evaluates to the date at which the next sample should be taken.
        /// </summary>
        private sealed class NextStepFromRelativeMotionEvaluator : Evaluator<JulianDate>
        {
            private PointEvaluator m_evaluator;
            private double m_maximumAngularMotion;

            /// <summary>
            /// Thread safety and time variation follow the inner point evaluator.
            /// </summary>
            public override bool IsThreadSafe
            {
                get { return m_evaluator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            public NextStepFromRelativeMotionEvaluator(EvaluatorGroup group, ReferenceFrame frame, Point point, double maximumAngularMotion)
            {
                // This gives the target's position and motion as seen in the observer's frame.
                m_evaluator = GeometryTransformer.ObservePoint(point, frame, group);
                m_maximumAngularMotion = maximumAngularMotion;
            }

            private NextStepFromRelativeMotionEvaluator(NextStepFromRelativeMotionEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                m_maximumAngularMotion = existingInstance.m_maximumAngularMotion;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            public override JulianDate Evaluate(JulianDate date)
            {
                // Order 1 requests the first derivative, which the angular rate depends on.
                Motion<Cartesian> relativeMotion = m_evaluator.Evaluate(date, 1);

                return GetNextStepFromRelativeMotion(date, relativeMotion, m_maximumAngularMotion);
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
                return new NextStepFromRelativeMotionEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && m_evaluator != null)
                {
                    m_evaluator.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns how far in the future one must sample a curve in order to observe motion with a maximum angular motion
        /// between the two samples. Allowing up to 0.34 radians of angular motion per sample on an orbiting satellite shows
        /// the average of the earth north and south poles as an orbiting satellite, over the course of a day, only varies
        /// by approximately 10^(-12) radians in its average value.
        /// </summary>
        /// <param name="epoch">The date at which the motion is occurring.</param>
        /// <param name="relativeMotion">The current motion, from epoch to the to-be-determined time in the future.</param>
        /// <param name="maximumAngularMotion">The maximum angular motion that should be allowed across one sampling.</param>
        /// <returns>The time interval in the future in which to sample.</returns>
        /// <seealso cref="GetNextStepFromRelativeMotionEvaluator(System.IServiceProvider,System.IServiceProvider,double,EvaluatorGroup)"/>
        public static JulianDate GetNextStepFromRelativeMotion(JulianDate epoch, Motion<Cartesian> relativeMotion, double maximumAngularMotion)
        {
            // When the target nearly coincides with the observer, the direction is undefined. The
            // epoch is returned, meaning a zero step.
            double mag = relativeMotion.Value.Magnitude;
            if (mag < 1e-10)
            {
                return epoch;
            }

            // Without a derivative there is no rate, so again the epoch is returned.
            if (relativeMotion.Order < 1)
            {
                return epoch;
            }

            // For a unit vector, the magnitude of the first derivative is the angular rate in
            // radians per second.
            var directionMotion = UnitCartesian.ConvertMotion(relativeMotion, 1);
            double fd = directionMotion.FirstDerivative.Magnitude;

            // For example, 0.34 rad / 0.0011 rad/s gives about 309 s. A zero rate gives +infinity,
            // or NaN if the maximum motion is also zero. Either fails the comparison below and
            // returns JulianDate.MaxValue.
            double deltaT = maximumAngularMotion / fd;
            // This keeps the step within the range of Duration to prevent overflow.
            if (deltaT < Duration.MaxValue.TotalSeconds)
            {
                return epoch + Duration.FromSeconds(deltaT);
            }
            return JulianDate.MaxValue;
        }
    }
}
