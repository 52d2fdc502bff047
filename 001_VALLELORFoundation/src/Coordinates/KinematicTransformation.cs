using System;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// The transformation of positions from one reference frame to another: the motion of the
    /// new frame's origin in the old frame, and the motion of the rotation from the old axes to the
    /// new ones, whose rates are expressed in the old axes.
    /// </summary>
    public struct KinematicTransformation
    {
        private readonly Motion<Cartesian> m_translational;
        private readonly Motion<UnitQuaternion, Cartesian> m_rotational;

        /// <summary>
        /// Initializes a transformation from the motion of the new origin and the motion of the rotation.
        /// </summary>
        public KinematicTransformation(Motion<Cartesian> translationalMotion, Motion<UnitQuaternion, Cartesian> rotationalMotion)
        {
            m_translational = translationalMotion;
            m_rotational = rotationalMotion;
        }

        /// <summary>Gets the position of the new frame's origin in the old frame.</summary>
        public Cartesian Translation
        {
            get { return m_translational.Value; }
        }

        /// <summary>Gets the rotation from the old axes to the new ones.</summary>
        public UnitQuaternion Rotation
        {
            get { return m_rotational.Value; }
        }

        /// <summary>Gets the angular velocity of the new axes, in the old axes.</summary>
        public Cartesian RotationalVelocity
        {
            get
            {
                if (m_rotational.Order < 1)
                {
                    throw new InvalidOperationException(CoreLocalization.DoesNotHaveRotationalVelocity);
                }
                return m_rotational.FirstDerivative;
            }
        }

        /// <summary>Transforms a position from the old frame to the new one.</summary>
        public Cartesian Transform(Cartesian position)
        {
            return (position - m_translational.Value).Rotate(m_rotational.Value);
        }

        /// <summary>Transforms the motion of a point from the old frame to the new one, with all its derivatives.</summary>
        public Motion<Cartesian> Transform(Motion<Cartesian> motion)
        {
            return Transform(motion, motion.Order);
        }

        /// <summary>
        /// Transforms the motion of a point from the old frame to the new one, up to the given
        /// order. Rates of the origin or of the rotation that are not held count as zero.
        /// </summary>
        public Motion<Cartesian> Transform(Motion<Cartesian> motion, int order)
        {
            order = Math.Max(0, Math.Min(order, motion.Order));
            var relative = new Cartesian[order + 1];
            for (int i = 0; i <= order; i++)
            {
                relative[i] = i <= m_translational.Order ? motion[i] - m_translational[i] : motion[i];
            }
            return RotationalTransformation.Transform(m_rotational, new Motion<Cartesian>(relative), order);
        }

        /// <summary>
        /// Gives the inverse transformation, from the new frame back to the old one, with as many
        /// derivatives as this one holds.
        /// </summary>
        public KinematicTransformation Invert()
        {
            // The old origin sits at -translation from the new one; seen in the new frame its
            // motion is the transformed motion of the old origin.
            int order = m_translational.Order;
            var oldOrigin = new Cartesian[order + 1];
            for (int i = 0; i <= order; i++)
            {
                oldOrigin[i] = Cartesian.Zero;
            }
            Motion<Cartesian> translation = Transform(new Motion<Cartesian>(oldOrigin), order);
            Motion<UnitQuaternion, Cartesian> rotation = RotationalTransformation.Invert(m_rotational, m_rotational.Order);
            return new KinematicTransformation(translation, rotation);
        }
    }
}
