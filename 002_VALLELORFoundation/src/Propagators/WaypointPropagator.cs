using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// The <see cref="WaypointPropagator"/> uses calculus for motion interpolation between
    /// a collection of point solutions.  Specifically, given a list of <see cref="Waypoint"/> 
    /// items, the <see cref="WaypointPropagator"/> will inspect the motion path to determine the 
    /// speed and velocity information for intermediary points along the path.  Regardless of the 
    /// order of motion specification, the <see cref="WaypointPropagator"/> will always provide the 
    /// second order motion derivative - acceleration.
    /// </summary>
    public class WaypointPropagator : CartesianOnePointPropagator
    {
        #region Nested type: OnePointEvaluator

        /// <summary>
        /// Evaluates by finding the single interpolator whose leg contains the date; every leg's
        /// interpolator is stateless after construction, so sharing the collection across clones
        /// and threads is what lets IsThreadSafe report true.
        /// </summary>
        private class OnePointEvaluator : MotionEvaluator<Cartesian>
        {
            private TimeInterval m_interval;
            private TimeIntervalCollection<GeodesicMotionInterpolator> m_intervals;

            public override bool IsThreadSafe
            {
                get { return true; }
            }

            public override bool IsTimeVarying
            {
                get { return true; }
            }

            /// <summary>
            /// The interval passed here is the full span from first to last waypoint, used only for
            /// availability; the per-leg intervals drive evaluation.
            /// </summary>
            public OnePointEvaluator(TimeIntervalCollection<GeodesicMotionInterpolator> intervals, TimeInterval interval)
            {
                m_intervals = intervals;
                m_interval = interval;
            }

            protected OnePointEvaluator(OnePointEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // Copies share or remap the leg collection through the copy context rather than
                // rebuilding interpolators, which would repeat the constant-acceleration check.
                m_intervals = context.UpdateReference(existingInstance.m_intervals);
                m_interval = context.UpdateReference(existingInstance.m_interval);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            public override object Clone(CopyContext context)
            {
                return new OnePointEvaluator(this, context);
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                // A date outside every leg yields null here and becomes a data-unavailable error
                // rather than an extrapolated value.
                TimeInterval<GeodesicMotionInterpolator> interval = m_intervals.FindIntervalContainingDate(date);
                if (interval == null)
                {
                    throw new DataUnavailableException();
                }

                GeodesicMotionInterpolator interpolator = interval.Data;
                return interpolator.InterpolateCartesianZeroOrder(date);
            }

            /// <summary>
            /// The requested order is not honoured: the result always carries position, velocity
            /// and acceleration, since each leg is modelled as constant acceleration.
            /// </summary>
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                return EvaluateOnePoint(date);

            }

            public Motion<Cartesian> EvaluateOnePoint(JulianDate date)
            {
                TimeInterval<GeodesicMotionInterpolator> interval = m_intervals.FindIntervalContainingDate(date);
                if (interval == null)
                {
                    throw new DataUnavailableException();
                }

                GeodesicMotionInterpolator interpolator = interval.Data;
                return interpolator.InterpolateCartesian(date);
            }

            protected override void Dispose(bool disposing)
            {
            }

            /// <summary>
            /// Availability is the whole waypoint span regardless of the intervals asked about.
            /// </summary>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return new TimeIntervalCollection(m_interval);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_interval.Contains(date);
            }
        }

        #endregion

        #region Nested type: GeodesicMotionInterpolator

        /// <summary>
        /// Models one leg between two consecutive waypoints as constant ground acceleration along
        /// the surface geodesic plus constant vertical acceleration in height.
        /// </summary>
        private class GeodesicMotionInterpolator
        {
            private TimeInterval m_interval;
            private Waypoint m_initial;
            private Waypoint m_final;
            private double m_groundAcceleration;
            private double m_heightAcceleration;
            private EllipsoidGeodesic m_geodesic;

            public GeodesicMotionInterpolator(Ellipsoid ellipsoid, Waypoint initial, Waypoint final)
            {
                // The leg duration divides both accelerations below, so two waypoints sharing a
                // date give a zero duration and infinite or undefined accelerations.
                m_interval = new TimeInterval(initial.Date, final.Date);
                m_initial = initial;
                m_final = final;

                double duration = m_interval.ToDuration().TotalSeconds;

                // Acceleration is the change in speed over the leg, e.g. ground speed rising from
                // 100 to 160 over 60 seconds gives 1 per second squared.
                m_groundAcceleration = (final.GroundSpeed - initial.GroundSpeed) / duration;
                m_heightAcceleration = (final.RateOfClimb - initial.RateOfClimb) / duration;
                m_geodesic = new EllipsoidGeodesic(ellipsoid, m_initial.Location, m_final.Location);

                double x;
                double speed;
                double height;
                double heightRate;
                // Re-integrating over the full duration must land on the geodesic length and the
                // final height; the waypoint speeds have to agree with the distances for that to
                // hold.
                Interpolate(duration, out x, out speed, out height, out heightRate);

                // Both distance and height must match within a thousandth of a unit, otherwise the
                // waypoints cannot be joined at constant acceleration and construction fails.
                const double c_tolerance = 1e-3;
                if (Math.Abs(x - m_geodesic.SurfaceDistance) > c_tolerance ||
                    Math.Abs(final.Location.Height - height) > c_tolerance)
                {
                    throw new ArithmeticException(ModelsLocalization.WaypointsAreNotConstantAcceleration);
                }
            }

            public Cartesian InterpolateCartesianZeroOrder(JulianDate date)
            {
                double x;
                double height;
                // The end dates use the stored waypoint values directly so the path passes exactly
                // through each waypoint, without rounding from the integration.
                if (date.Equals(m_interval.Start))
                {
                    x = 0;
                    double speed = m_initial.GroundSpeed;
                    height = m_initial.Location.Height;
                    double heightRate = m_initial.RateOfClimb;
                }
                else if (date.Equals(m_interval.Stop))
                {
                    x = m_geodesic.SurfaceDistance;
                    double speed = m_final.GroundSpeed;
                    height = m_final.Location.Height;
                    double heightRate = m_final.RateOfClimb;
                }
                else
                {
                    double time = (date - m_interval.Start).TotalSeconds;

                    double speed;
                    double heightRate;
                    Interpolate(time, out x, out speed, out height, out heightRate);
                }

                Cartesian location = m_geodesic.SurfaceMotion(x);
                UnitCartesian normal = m_geodesic.Ellipsoid.SurfaceNormalMotion(location);
                // Height is applied along the ellipsoid surface normal at the ground point, so the
                // result is the point at that height above the surface.
                Cartesian motion = (location) + (height * normal);
                return motion;
            }

            public Motion<Cartesian> InterpolateCartesian(JulianDate date)
            {
                double x;
                double speed;
                double height;
                double heightRate;

                if (date.Equals(m_interval.Start))
                {
                    x = 0;
                    speed = m_initial.GroundSpeed;
                    height = m_initial.Location.Height;
                    heightRate = m_initial.RateOfClimb;
                }
                else if (date.Equals(m_interval.Stop))
                {
                    x = m_geodesic.SurfaceDistance;
                    speed = m_final.GroundSpeed;
                    height = m_final.Location.Height;
                    heightRate = m_final.RateOfClimb;
                }
                else
                {
                    double time = (date - m_interval.Start).TotalSeconds;
                    Interpolate(time, out x, out speed, out height, out heightRate);
                }

                Motion<Cartesian> location = m_geodesic.SurfaceMotion(x, speed, m_groundAcceleration);
                // Second-order normal motion is needed because the normal turns as the ground
                // point moves, and its rate and acceleration enter the velocity and acceleration
                // below.
                Motion<UnitCartesian, Cartesian> n = m_geodesic.Ellipsoid.SurfaceNormalMotion(location, 2);
                UnitCartesian normal = n.Value;
                Cartesian normalRate = n[1];
                Cartesian normalAcceleration = n[2];

                Cartesian position = location.Value + (height * normal);
                // Product rule on position = ground + h·n: velocity = ground' + h'·n + h·n'.
                var cartesianVelocity = (location[1] + (heightRate * normal)) + (height * normalRate);
                // Second derivative of ground + h·n: ground'' + h''·n + 2·h'·n' + h·n'', with h''
                // the constant vertical acceleration.
                var cartesianAcceleration = (location[2] + (m_heightAcceleration * normal))
                                            + (2 * heightRate * normalRate) + (height * normalAcceleration);

                return new Motion<Cartesian>(position, cartesianVelocity, cartesianAcceleration);
            }

            /// <summary>
            /// Constant-acceleration kinematics: v = u + a·t and s = t·(u + a·t/2); e.g. u = 100, a
            /// = 1, t = 60 gives v = 160 and s = 7800.
            /// </summary>
            private void Interpolate(double duration, out double distance, out double groundSpeed, out double height, out double rateOfClimb)
            {
                double initGroundSpeed = m_initial.GroundSpeed;
                double delta = m_groundAcceleration * duration;
                groundSpeed = initGroundSpeed + delta;
                distance = duration * (initGroundSpeed + delta / 2);

                double initRateOfClimb = m_initial.RateOfClimb;
                delta = m_heightAcceleration * duration;
                rateOfClimb = initRateOfClimb + delta;
                height = m_initial.Location.Height + duration * (initRateOfClimb + delta / 2);
            }
        }

        #endregion

        private List<Waypoint> m_waypoints;
        private Ellipsoid m_ellipsoid;
        private ReferenceFrame m_referenceFrame;
        private TimeInterval m_interval;
        private TimeIntervalCollection<GeodesicMotionInterpolator> m_intervals = new TimeIntervalCollection<GeodesicMotionInterpolator>();

        /// <summary>
        /// Gets the interval defined by the <see cref="Propagator" />.
        /// </summary>
        public TimeInterval TimeInterval
        {
            get { return m_interval; }
        }

        /// <summary>
        /// Gets the <see cref="ReferenceFrame"/> instance in which all waypoints are defined.
        /// </summary>
        public ReferenceFrame ReferenceFrame
        {
            get { return m_referenceFrame; }
        }

        /// <summary>
        /// Gets the <see cref="Ellipsoid"/> instance upon which the waypoints are based.
        /// </summary>
        public Ellipsoid Ellipsoid
        {
            get { return m_ellipsoid; }
        }

        /// <summary>
        /// Gets the read-only collection of waypoints used in defining <see cref="WaypointPropagator"/>.
        /// </summary>
        public ReadOnlyCollection<Waypoint> Waypoints
        {
            // Wraps the internal list, so callers see later changes but cannot modify it through
            // this view.
            get { return new ReadOnlyCollection<Waypoint>(m_waypoints); }
        }

        /// <summary>
        /// Gets the intervals during which the <see cref="Propagator"/> has valid data.
        /// </summary>
        public TimeIntervalCollection AvailabilityIntervals
        {
            get { return new TimeIntervalCollection(m_interval); }
        }

        /// <summary>
        /// Performs a simple mathematical operation to estimate the final velocity for a given
        /// displacement, duration, and initial velocity.
        /// </summary>
        /// <param name="displacement">The total displacement for which the final velocity will be determined.</param>
        /// <param name="duration">The total duration during which the specified displacement takes place.</param>
        /// <param name="initialVelocity">The known initial velocity.</param>
        /// <returns>The estimated final velocity.</returns>
        public static double DetermineFinalVelocity(double displacement, double duration, double initialVelocity)
        {
            // given the displacement (s), an initial velocity (u) and a time (t), perform an algebraic calculation to determine the final velocity (v).
            // A = 2(s - ut) / t2
            // v = u + at
            double acceleration = 2 * ((displacement) - (initialVelocity * duration)) / (duration * duration);
            // Follows from s = t·(u + v)/2, so v = 2s/t − u; e.g. s = 7800, t = 60, u = 100 gives
            // v = 160. A zero duration divides by zero.
            return initialVelocity + (acceleration * duration);
        }

        /// <summary>
        /// Performs a simple mathematical operation to estimate the initial velocity for a given displacement,
        /// duration, and final velocity.
        /// </summary>
        /// <param name="displacement">The total displacement for which the initial velocity will be determined.</param>
        /// <param name="duration">The total duration during which the specified displacement takes place.</param>
        /// <param name="finalVelocity">The known final velocity.</param>
        /// <returns>The estimated initial velocity.</returns>
        public static double DetermineInitialVelocity(double displacement, double duration, double finalVelocity)
        {
            // The mirror of the final-velocity case: u = 2s/t − v, e.g. s = 7800, t = 60, v = 160
            // gives u = 100.
            double acceleration = 2 * ((finalVelocity * duration) - displacement) / (duration * duration);
            return finalVelocity - (acceleration * duration);
        }

        /// <summary>
        /// Performs a simple mathematical operation to estimate the duration of a displacement given the initial and final velocities.
        /// </summary>
        /// <param name="displacement">The total displacement for which the duration will be determined.</param>
        /// <param name="initialVelocity">The known initial velocity.</param>
        /// <param name="finalVelocity">The known final velocity.</param>
        /// <returns>The estimated duration of displacement.</returns>
        public static double DetermineDuration(double displacement, double initialVelocity, double finalVelocity)
        {
            // From s = t·(u + v)/2; e.g. s = 7800, u = 100, v = 160 gives 60. Speeds summing to
            // zero divide by zero.
            return 2 * displacement / (finalVelocity + initialVelocity);
        }

        #region Constructors, Definition Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="WaypointPropagator"/> class.
        /// If the two vehicles in <paramref name="waypoints"/> are far apart in geodesic distance
        /// or are significantly different in either time or in height above the earth,
        /// the computed velocity and acceleration will be inaccurate.  
        /// 
        /// As to which scenarios can be considered too extreme,
        /// any two consecutive waypoints that meet the following criteria may cause inaccurate
        /// interpolation of motion and therefore be considered an extreme motion path:
        /// 1.  One of the consecutive waypoints is polar and the other is not.
        /// 2.  The geodesic angular difference is more than roughly 50 degrees.
        /// 3.  The height of the first is more than five times larger than the height of the second.  Alternatively the height of the second is more than five times larger than the height of the first.
        /// 
        /// In these scenarios one may want to consider using more waypoints between the points in question to achiever more accurate motion interpolation. 
        /// By compromise, the parts of 3 Criteria have potential to be relaxed to be matched with the accurate level. The rounter small the
        /// difference of criteria is, the more accurate computed result could be obtained. But this will need to declare more waypoints.
        /// If your setup not work very well, you might in exchange for more waypoints.
        /// </summary>
        /// <param name="centralBody">The central body for which this body is the <see cref="Foundation.Geometry.ReferenceFrame"/>.</param>
        /// <param name="waypoints">The collection of waypoints describing the motion path.</param>
        public WaypointPropagator(CentralBody centralBody, IList<Waypoint> waypoints)
        {
            // A path needs at least one leg, so fewer than two waypoints are rejected.
            if (waypoints.Count < 2)
            {
                throw new ArgumentException(ModelsLocalization.WaypointsMustContainAtLeastTwoItems, "waypoints");
            }

            m_ellipsoid = centralBody.Shape;
            m_referenceFrame = centralBody.FixedFrame;

            // The caller's list is copied so later edits to it cannot desynchronise the waypoints
            // from the interpolators built here.
            m_waypoints = new List<Waypoint>(waypoints);

            List<Waypoint>.Enumerator e = m_waypoints.GetEnumerator();
            e.MoveNext();
            Waypoint next = e.Current;

            JulianDate start = next.Date;

            while (e.MoveNext())
            {
                // Each leg runs forward in list order, from prev to next; waypoints are expected
                // in ascending date order.
                Waypoint prev = next;
                next = e.Current;

                // Each leg is checked for constant-acceleration consistency here, so an
                // inconsistent pair fails the whole constructor.
                GeodesicMotionInterpolator interpolator = new GeodesicMotionInterpolator(m_ellipsoid, prev, next);
                TimeInterval<GeodesicMotionInterpolator> interpolatorInterval = new TimeInterval<GeodesicMotionInterpolator>(prev.Date, next.Date, interpolator);
                m_intervals.Add(interpolatorInterval);
            }

            JulianDate stop = next.Date;

            m_interval = new TimeInterval(start, stop);
        }

        /// <summary>
        /// <see cref="ICloneable.Clone" />
        /// </summary>
        /// <param name="context"> Contains the Copy method that updates references when copying the object.</param>
        protected WaypointPropagator(WaypointPropagator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_ellipsoid = context.UpdateReference(existingInstance.m_ellipsoid);
            m_interval = context.UpdateReference(existingInstance.m_interval);
            m_referenceFrame = context.UpdateReference(existingInstance.m_referenceFrame);
            m_waypoints = context.UpdateReference(existingInstance.m_waypoints);

            // Update our TimeIntervalCollection to the new copy. If it happened to return itself,
            // we do not want to modify the external object (the source of existingInstance), so we create a copy here.
            m_intervals = context.UpdateReference(existingInstance.m_intervals);
            // If the copy context hands back the same collection, a new one is made so the copy
            // never shares mutable state with its source.
            if (ReferenceEquals(m_intervals, existingInstance.m_intervals))
            {
                m_intervals = new TimeIntervalCollection<GeodesicMotionInterpolator>(existingInstance.m_intervals);
            }
        }

        #endregion

        #region Cloning Overrides

        /// <summary>
        /// <see cref="DefinitionalObject.Clone(Infrastructure.CopyContext)" />
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new WaypointPropagator(this, context);
        }

        /// <summary>
        /// <see cref="DefinitionalObject.EnumerateDependenciesOfDerivedObject(Infrastructure.DependencyEnumerator)" />
        /// </summary>
        protected override void EnumerateDependenciesOfCartesianOnePointPropagatorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_referenceFrame);
        }

        #endregion

        #region AreSameDefinition Methods

        /// <summary>
        /// Computes the hash code for the current definition.
        /// </summary>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // Combine hashcodes from each dependency...
            return HashCode.Combine(
                -2106264583,
                GetDefinitionHashCode(m_ellipsoid),
                GetDefinitionHashCode(m_interval),
                GetCollectionHashCode(m_intervals),
                GetDefinitionHashCode(m_referenceFrame),
                GetCollectionHashCode(m_waypoints)
                );
        }

        /// <summary>
        /// <see cref="DefinitionalObject.CheckForSameDefinition(DefinitionalObject)" />
        /// </summary>
        protected override bool CheckForSameDefinition(CartesianOnePointPropagator other)
        {
            return other is WaypointPropagator
                   && (AreSameDefinition(m_ellipsoid, ((WaypointPropagator)other).m_ellipsoid))
                   && (AreSameDefinition(m_interval, ((WaypointPropagator)other).m_interval))
                   && (CollectionItemsAreSameDefinition(m_intervals, ((WaypointPropagator)other).m_intervals))
                   && (AreSameDefinition(m_referenceFrame, ((WaypointPropagator)other).m_referenceFrame))
                   && (CollectionItemsAreSameDefinition(m_waypoints, ((WaypointPropagator)other).m_waypoints));
        }

        #endregion

        #region Propagator Method Overrides

        /// <summary>
        /// Gets an evaluator that computes the motion described by the waypoints.
        /// </summary>
        public override MotionEvaluator<Cartesian> GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            // The group caches the evaluator so repeated requests in one group share an instance.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private MotionEvaluator<Cartesian> CreateEvaluator(EvaluatorGroup group)
        {
            return new OnePointEvaluator(m_intervals, m_interval);
        }

        /// <summary>
        /// <see cref="CartesianOnePointPropagator.GetMotionReferenceFrame" />
        /// </summary>
        protected override ReferenceFrame GetMotionReferenceFrame()
        {
            return ReferenceFrame;
        }

        /// <summary>
        /// Determines whether the <see cref="Propagator"/> has data at a specified date.
        /// </summary>
        /// <param name="date">The date in question.</param>
        /// <returns>True if data is available, false otherwise.</returns>
        public bool IsAvailable(JulianDate date)
        {
            return m_interval.Contains(date);
        }

        #endregion
    }
}
