using System;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Holds an orthonormal basis for use in frame computations. 
    /// </summary>
    public class OrthonormalBasis
    {
        private readonly UnitCartesian m_first;
        private readonly UnitCartesian m_second;
        private readonly UnitCartesian m_third;

        /// <summary>
        /// Gets the first axis of the basis.
        /// </summary>
        public UnitCartesian FirstAxis
        {
            get { return m_first; }
        }

        /// <summary>
        /// Gets the second axis of the basis.
        /// </summary>
        public UnitCartesian SecondAxis
        {
            get { return m_second; }
        }

        /// <summary>
        /// Gets the third axis of the basis.
        /// </summary>
        public UnitCartesian ThirdAxis
        {
            get { return m_third; }
        }

        /// <summary>
        /// Gets the rotation that defines this basis relative to the reference frames axes.
        /// </summary>
        public UnitQuaternion Rotation
        {
            get
            {
                // Rows are the basis axes, so the matrix maps reference-frame components into
                // basis components.
                var matrix = new Matrix3By3(
                    m_first.X, m_first.Y, m_first.Z,
                    m_second.X, m_second.Y, m_second.Z,
                    m_third.X, m_third.Y, m_third.Z);

                return new UnitQuaternion(matrix);
            }
        }

        /// <summary>
        /// Constructs a new instance of <see cref="OrthonormalBasis"/>.
        /// </summary>
        /// <param name="direction">A unit <see cref="Cartesian"/> instance.</param>
        public OrthonormalBasis(UnitCartesian direction) : this(direction, direction.MostOrthogonalAxis) { }

        /// <summary>
        /// Constructs a new instance of <see cref="OrthonormalBasis"/>.
        /// </summary>
        /// <param name="principal">The principal direction to be aligned with.</param>
        /// <param name="reference">A reference direction to enable computation of an orthonormal basis.</param>
        public OrthonormalBasis(UnitCartesian principal, UnitCartesian reference)
        {
            // Principal is used as given and is taken to be unit length.
            m_first = principal;
            // The reference must not be parallel to the principal, or this cross product is zero.
            // Example: principal X and reference Y give second −Z and third Y, a right-handed set.
            m_second = reference.Cross(m_first).Normalize();
            // First and second are orthonormal, so this cross product is already unit apart from
            // round-off.
            m_third = m_first.Cross(m_second).Normalize();
        }

        /// <summary>
        /// Returns a string representation of <see cref="OrthonormalBasis"/>.
        /// </summary>
        /// <returns>The string representation.</returns>
        public override string ToString()
        {
            // 80 is only an initial capacity; the builder grows if needed.
            var builder = new StringBuilder(80);
            builder.Append(m_first.ToString()); builder.Append(" ; ");
            builder.Append(m_second.ToString()); builder.Append(" ; ");
            builder.Append(m_third.ToString());
            return builder.ToString();
        }
    }
}
