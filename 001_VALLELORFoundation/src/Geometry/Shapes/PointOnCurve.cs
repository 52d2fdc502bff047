using System;
using System.Diagnostics;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Represents a point along a <see cref="Curve"/>, specified as either an 
    /// arc distance from the start point of the <see cref="Curve"/> or as a fraction 
    /// of the overall length of the <see cref="Curve"/>.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct PointOnCurve
    {
        /// <summary>
        /// The three values are stored as given. Nothing checks that the fraction, arc distance and
        /// point describe the same place.
        /// </summary>
        private readonly double m_fraction;
        private readonly double m_arcDistance;
        private readonly Cartesian m_point;

        /// <summary>
        /// Gets the fraction of the overall length of the <see cref="Curve"/>.
        /// </summary>
        public double Fraction
        {
            get
            {
                return m_fraction;
            }
        }

        /// <summary>
        /// Gets the arc distance of the point from the start of the <see cref="Curve"/>.
        /// </summary>        
        public double ArcDistance
        {
            get
            {
                return m_arcDistance;
            }
        }

        /// <summary>
        /// Gets the algebraic coordinates of the point on the <see cref="Curve"/>.
        /// </summary>
        public Cartesian Point
        {
            get
            {
                return m_point;
            }
        }

        /// <summary>
        /// Defines a new instance of the <see cref="PointOnCurve"/> structure.
        /// </summary>
        /// <param name="fraction">The fraction of the overall length of the <see cref="Curve"/>.</param>
        /// <param name="arcDistance">The arc distance of the point from the start of the <see cref="Curve"/>.</param>
        /// <param name="point">The algebraic coordinates of the point on the <see cref="Curve"/>.</param>
        public PointOnCurve(double fraction, double arcDistance, Cartesian point)
        {
            m_fraction = fraction;
            m_arcDistance = arcDistance;
            m_point = point;
        }

        /// <inheritdoc/>
        [DebuggerStepThrough]
        public override bool Equals(object obj)
        {
            if (obj is PointOnCurve)
            {
                PointOnCurve pointOnCurve = (PointOnCurve)obj;

                // All three values must match exactly. Double.Equals treats NaN as equal to NaN,
                // so two points with NaN fractions compare equal here, and through == as well.
                return (Fraction.Equals(pointOnCurve.Fraction) && ArcDistance.Equals(pointOnCurve.ArcDistance) && Point.Equals(pointOnCurve.Point));
            }
            return false;
        }

        /// <inheritdoc/>
        /// <returns>True, if the two values are the same; otherwise, false.</returns>
        [DebuggerStepThrough]
        public static bool operator ==(PointOnCurve left, PointOnCurve right)
        {
            return left.Equals(right);
        }

        /// <inheritdoc/>
        /// <returns>True, if the two values are different; otherwise, false.</returns>
        [DebuggerStepThrough]
        public static bool operator !=(PointOnCurve left, PointOnCurve right)
        {
            return !left.Equals(right);
        }

        /// <inheritdoc/>
        [DebuggerStepThrough]
        public override int GetHashCode()
        {
            // XOR gives equal values equal hashes, but equal fraction and arc distance cancel each
            // other. For example, 0.5 and 0.5 give 0, leaving only the point's hash.
            return m_fraction.GetHashCode() ^ m_arcDistance.GetHashCode() ^ m_point.GetHashCode();
        }
    }
}
