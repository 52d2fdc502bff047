using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Diagnostics;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// An implementation of a curve mapping.  This implementation mostly uses the discrete approach of sampling the curve
    /// for continous curves.
    /// </summary>
    /// <threadsafety>
    /// <para>Instances of <see cref="EllipsoidDiscretePlanarProjectionMapping" /> are immutable and therefore thread safe.</para>
    /// <para>It is safe to call all instance members from multiple threads concurrently.  </para> </threadsafety>
    internal class EllipsoidDiscretePlanarProjectionMapping : ICurveMappingStrategy
    {
        private Cartesian m_centroid;
        private UnitCartesian m_centroidDirection;
        private UnitQuaternion m_northEastDown;
        private Ellipsoid m_shape;
        /// <summary>
        /// The angular step for sampling curves into discrete points. The constructor always
        /// replaces this initial value.
        /// </summary>
        private double m_granularity = 0.5 * Constants.RadiansPerDegree;

        /// <summary>
        /// Initializes a new instance of the <see cref="EllipsoidDiscretePlanarProjectionMapping" /> class.
        /// </summary>
        /// <param name="fixedCentroid">The fixed centroid.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="granularity">The granularity.</param>
        public EllipsoidDiscretePlanarProjectionMapping(Cartesian fixedCentroid, Ellipsoid shape, double granularity)
        {
            m_shape = shape;
            m_granularity = granularity;
            m_centroid = fixedCentroid;
            // The unit direction from the origin through the centroid, used as the zero-angle
            // reference.
            m_centroidDirection = m_centroid.Normalize();
            // Offsets from the centroid are rotated into this local frame at the centroid before
            // the map direction is taken.
            m_northEastDown = m_shape.NorthEastDownTransformation(m_centroid);
        }

        /// <summary>
        /// Converts the map.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>
        /// The converted map.
        /// </returns>
        public Rectangular ConvertToMap(Cartographic point)
        {
            return FixedToPolar(m_shape.CartographicToCartesian(point));
        }

        /// <summary>
        /// Converts from map.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>
        /// The convert back to the initial state.
        /// </returns>
        /// <exception cref="NotSupportedException">This method is not supported.</exception>
        public Cartographic ConvertFromMap(Rectangular point)
        {
            throw new NotSupportedException();
        }

        private Rectangular FixedToPolar(Cartesian fixedPoint)
        {
            // Angle between the centroid and the converted point.
            double cosTheta = m_centroidDirection.Dot(m_shape.SurfaceProjection(fixedPoint).Normalize());
            // Rounding can push the dot product slightly outside [-1, 1], where Math.Acos returns
            // NaN. The checks below replace that with 0 or π.
            double theta = Math.Acos(cosTheta);
            if (cosTheta > 1.0)
            {
                theta = 0.0;
            }
            else if (cosTheta < -1.0)
            {
                theta = Math.PI;
            }

            // Angle between a1 and the converted point.
            // This angle should be consistent between frames given the same centroid.
            Cartesian ts = fixedPoint.Subtract(m_centroid).Rotate(m_northEastDown);
            // Only the first two local components set the direction on the map. The radius is the
            // central angle theta in radians. Example: a point 10° from the centroid, offset only
            // along local X, maps to about (0.1745, 0).
            double isoscelesOpposite = Math.Sqrt(ts.X * ts.X + ts.Y * ts.Y);
            Rectangular polarPoint;
            if (isoscelesOpposite > Constants.Epsilon08)
            {
                double multiplier = theta / isoscelesOpposite;
                polarPoint = new Rectangular(multiplier * ts.X, multiplier * ts.Y);
            }
            else
            {
                // With almost no horizontal offset the direction is undefined, so the point is
                // placed on the X axis at radius theta.
                polarPoint = new Rectangular(theta, 0.0);
            }

            return polarPoint;
        }

        /// <inheritdoc />
        public bool Equals(ICurveMappingStrategy mapping)
        {
            EllipsoidDiscretePlanarProjectionMapping that = mapping as EllipsoidDiscretePlanarProjectionMapping;
            // Derived fields are compared too, all with exact floating-point equality.
            return (that != null) &&
                   m_granularity == that.m_granularity &&
                   m_centroid.Equals(that.m_centroid) &&
                   m_centroidDirection.Equals(that.m_centroidDirection) &&
                   m_northEastDown.Equals(that.m_northEastDown) &&
                   m_shape.Equals(that.m_shape);
        }

        /// <summary>
        /// Converts the surface curve to a mapped curve.
        /// </summary>
        /// <param name="curve">The curve.</param>
        /// <returns>The converted curve.</returns>
        public EllipsoidMappedCurve ConvertSurfaceCurve(EllipsoidSurfaceCurve curve)
        {
            return new EllipsoidSimpleMappedCurve(this, curve, curve.GetDiscretePoints(m_granularity));
        }

        /// <summary>
        /// Suggests the ray for boundary intersection.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>The suggested ray.</returns>
        public UnitRectangular SuggestRayForBoundaryIntersection(Rectangular point)
        {
            // At the map origin there is no direction back to the centre, so a fixed unit Y ray is
            // used. Elsewhere the ray points from the point toward the origin.
            if (point.EqualsEpsilon(Rectangular.Zero, Constants.Epsilon08))
            {
                return UnitRectangular.UnitY;
            }

            return point.Multiply(-1.0).Normalize();
        }
    }
}
