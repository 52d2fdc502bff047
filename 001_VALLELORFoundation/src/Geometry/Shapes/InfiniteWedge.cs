using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// An infinite cone whose axis intersects the z-axis at the apex and whose curved surface is defined
    /// by the positions of rotation around the z-axis where the point is at an angle of <see cref="HalfAngle"/>
    /// from the axis.
    /// </summary>
    internal class InfiniteWedge : PrimitiveSolid
    {
        /// <summary>
        /// Gets or sets the half angle of the cone.
        /// </summary>
        /// <value>The half angle of the cone.</value>
        public double HalfAngle 
        { 
            get
            { 
                return m_halfAngle; 
            }
            set
            {
                m_halfAngle = value;
            }
        }

        /// <summary>
        /// Gets or sets the unit vector along which the axis of the cone is aligned.
        /// </summary>
        /// <value>The unit cartesian vector along which the axis of the cone is aligned.</value>
        public UnitCartesian Axis 
        { 
            get
            { 
                return m_axis; 
            }
            set
            { 
                m_axis = value; 
            } 
        }

        /// <summary>
        /// Gets or sets the unit vector along which the axis of the XY-plane measurement is defined.
        /// </summary>
        /// <value>The unit cartesian vector along which the axis of the XY-plane measurement is aligned.</value>
        public UnitCartesian Normal 
        { 
            get
            {
                return m_normal; 
            }
            set
            { 
                m_normal = value; 
            }
        }

        /// <summary>
        /// Gets the value of the function for the given point.
        /// </summary>
        /// <param name="point">The Cartesian coordinate at which to evaluate the function.</param>
        /// <returns>The value of <see cref="RealValuedScalarFunction{Cartesian}.Evaluate"/> at the specified position.</returns>
        public override double Enclosure(Cartesian point)
        {
            // quad is the squared length of the part of the point that is neither along Axis nor
            // along Normal. This holds only when Axis and Normal are orthogonal unit vectors.
            double axis = point.Dot(m_axis);
            double normal = point.Dot(m_normal);
            double quad = point.MagnitudeSquared - axis * axis - normal * normal;

            // Rounding can make quad slightly negative. Clamping it to zero keeps Math.Sqrt from
            // returning NaN.
            double p = quad > 0.0 ? Math.Sqrt(quad) : 0.0;
            // The result is positive when the angle from Normal, ignoring the Axis component, is
            // below HalfAngle. With the defaults (π/2, Normal Z), (0, 1, -1) gives π/2 − 3π/4 =
            // −π/4, which is outside. A point with positive z is inside.
            return m_halfAngle - Math.Atan2(p, normal);
        }

        /// <summary>
        /// With these defaults the shape encloses the half-space of positive Z.
        /// </summary>
        private UnitCartesian m_axis = UnitCartesian.UnitX;
        private UnitCartesian m_normal = UnitCartesian.UnitZ;
        private double m_halfAngle = Constants.HalfPi;

        /// <summary>
        /// Initializes a new instance of the <see cref="InfiniteWedge"/> class.
        /// </summary>
        public InfiniteWedge() 
        {
        }
    }
}
