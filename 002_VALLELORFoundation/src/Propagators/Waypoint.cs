using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Propagators;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// Small class that represents a waypoint of the object.  Each waypoint has a time, geodetic location,
    /// and the object's ground speed and rate of climb.
    /// </summary>
    public class Waypoint : IEquatable<Waypoint>
    {
        private readonly JulianDate m_date;
        private readonly Cartographic m_location;
        private readonly double m_groundSpeed;
        private readonly double m_rateOfClimb;

        /// <summary>
        /// Gets the time of this waypoint.
        /// </summary>
        public JulianDate Date
        {
            get { return m_date; }
        }

        /// <summary>
        /// Gets the geodetic location of this waypoint.
        /// </summary>
        public Cartographic Location
        {
            get { return m_location; }
        }
        

        /// <summary>
        /// Gets the ground speed, in meters/second, at this waypoint.
        /// </summary>
        public double GroundSpeed
        {
            get { return m_groundSpeed; }
        }

        /// <summary>
        /// Gets the rate of climb, in meters/second, at this waypoint.
        /// </summary>
        public double RateOfClimb
        {
            get { return m_rateOfClimb; }
        }

        /// <summary>
        /// Creates a new waypoint with a specified time, location, speed and rate.
        /// </summary>
        /// <param name="date">The date and time of this waypoint.</param>
        /// <param name="location">The geodetic location of this waypoint.</param>
        /// <param name="groundSpeed">The ground speed of the object at this waypoint (in meters/second).</param>
        /// <param name="rateOfClimb">The rate of climb of the object at this waypoint (in meters/second)</param>
        public Waypoint(JulianDate date, Cartographic location, double groundSpeed, double rateOfClimb)
        {
            m_date = date;
            m_location = location;
            m_groundSpeed = groundSpeed;
            m_rateOfClimb = rateOfClimb;
        }

        /// <summary>
        /// Creates a new waypoint calculated from the location, ground speed, and previous waypoint for this waypoint.
        /// </summary>
        /// <param name="previousWaypoint">The previous waypoint.</param>
        /// <param name="shape">The shape (ellipsoid) of the earth.</param>
        /// <param name="location">The location.</param>
        /// <param name="groundSpeed">The ground speed.</param>
        public Waypoint(Waypoint previousWaypoint, Ellipsoid shape, Cartographic location, double groundSpeed)
        {            
            m_location = location;
            m_groundSpeed = groundSpeed;
            // The duration comes from the geodesic surface distance between the previous location
            // and this one, so the ellipsoid must match the one used for the previous waypoint.
            EllipsoidGeodesic path = new EllipsoidGeodesic(shape, previousWaypoint.Location, location);
            // Both the previous and the new ground speed feed the duration, so a change in speed
            // between waypoints is reflected in the elapsed time.
            double duration = WaypointPropagator.DetermineDuration(
                                path.SurfaceDistance, previousWaypoint.GroundSpeed, groundSpeed);
            // The date is derived from the previous waypoint. Chaining waypoints therefore
            // accumulates time from the first explicitly dated one.
            m_date = previousWaypoint.Date + Duration.FromSeconds(duration);
            // Positive when climbing and negative when descending. The final climb rate follows
            // from this height change over the computed duration, starting from the previous rate.
            double heightDiff = location.Height - previousWaypoint.Location.Height;
            m_rateOfClimb = WaypointPropagator.DetermineFinalVelocity(heightDiff, duration, previousWaypoint.RateOfClimb);
        }

        #region Equality Operators
        /// <summary>
        /// Determines whether the specified <see cref="Waypoint"/> is equal to this
        /// instance.
        /// </summary>
        /// <param name="other">The other waypoint.</param>
        /// <returns>true if the waypoints are equivalent; otherwise false.</returns>
        public bool Equals(Waypoint other)
        {
            if (other != null) {
                // Dates are compared with IsIdentical rather than ==, so the time standard must
                // match as well as the instant. Doubles use exact equality, which means NaN speeds
                // never compare equal.
                if (other.m_date.IsIdentical(m_date) && other.m_location == m_location &&
                    other.m_groundSpeed == m_groundSpeed && other.m_rateOfClimb == m_rateOfClimb) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to this
        /// instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>true if the waypoints are equivalent; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            Waypoint other = obj as Waypoint;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
        public override int GetHashCode()
        {
            // XOR of the field hashes stays consistent with Equals because every field that Equals
            // compares is included here.
            return m_date.GetHashCode() ^ m_location.GetHashCode() ^ m_groundSpeed.GetHashCode() ^ m_rateOfClimb.GetHashCode();
        }

        /// <summary>
        /// Determines whether the two waypoints are equal.
        /// </summary>
        /// <param name="left">The left waypoint.</param>
        /// <param name="right">The right waypoint.</param>
        /// <returns>true if the two waypoints are the same; false otherwise.</returns>
        public static bool operator ==(Waypoint left, Waypoint right)
        {
            // The null check comes first so that comparing against null never calls Equals on a
            // null reference; two nulls are equal.
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether the two waypoints are not equal.
        /// </summary>
        /// <param name="left">The left waypoint.</param>
        /// <param name="right">The right waypoint.</param>
        /// <returns>true if the two waypoints are not the same; false otherwise.</returns>
        public static bool operator !=(Waypoint left, Waypoint right)
        {
            // Mirrors operator == so that != is always its exact negation, including when either
            // side is null.
            if (ReferenceEquals(left, null))
            {
                return !ReferenceEquals(right, null);
            }
            return !left.Equals(right);
        }
        #endregion
    }
}
