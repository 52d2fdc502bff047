using System;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Collection of APIs for computing aligned and constrained kinematic vector motions.
    /// </summary>
    public static class AlignedConstrained
    {
        /// <summary>
        /// Computes the kinematic motion of the rotation from two input Cartesian motions.
        /// </summary>
        /// <param name="principal">The principal axis motion.</param>
        /// <param name="reference">The reference axis motion.</param>
        /// <param name="order">Dictates whether displacement only, velocity, or velocity and acceleration are computed.
        /// Valid values are 0, 1, and 2, respectively. If this value is 0, then the angular velocity and angular
        /// acceleration are not computed.</param>
        /// <returns>The rotation and optionally angular velocity and acceleration.</returns>
        public static Motion<UnitQuaternion, Cartesian> GetMotion(Motion<Cartesian> principal, Motion<Cartesian> reference, int order)
        {
            // choose max order based on motions
            order = Math.Min(order, principal.Order);
            // The order is capped by the derivatives both inputs actually carry.
            order = Math.Min(order, reference.Order);

            // Normalising carries the derivatives up to the capped order into unit-vector
            // derivatives.
            Motion<UnitCartesian, Cartesian> pUnit = UnitCartesian.ConvertMotion(principal, order);
            Motion<UnitCartesian, Cartesian> rUnit = UnitCartesian.ConvertMotion(reference, order);

            return GetMotion(pUnit, rUnit, order);
        }

        /// <summary>
        /// Computes the rotation from the principal axis to the aligned-constrained frame given 
        /// the primary and secondary input directions.
        /// </summary>
        /// <param name="principal">The principal alignment (e.g., position in orbit)</param>
        /// <param name="reference">The reference direction (e.g., velocity in orbit)</param>
        /// <returns>The quaternion rotation from the input frame to the aligned-constrained frame.</returns>
        public static UnitQuaternion GetMotion(UnitCartesian principal, UnitCartesian reference)
        {
            // Second axis = reference × principal, as in OrthonormalBasis, so both produce the
            // same frame for the same inputs.
            UnitCartesian two = ComputeUnitMotionOfSecondAxis(reference, principal);
            UnitCartesian three = ComputeUnitMotionOfThirdAxis(principal, two);
            
            UnitCartesian pUnit = principal;
            // Rows are the frame axes, matching the OrthonormalBasis.Rotation layout.
            UnitQuaternion qMotion = new UnitQuaternion(
                new Matrix3By3(
                    pUnit.X, pUnit.Y, pUnit.Z,
                    two.X, two.Y, two.Z,
                    three.X, three.Y, three.Z));
            return qMotion;
        }

        /// <summary>
        /// Computes the kinematic rotation between motions of the first axis and the second axis of an aligned constraint frame.
        /// </summary>
        /// <param name="principal">The principal axis motion.</param>
        /// <param name="reference">The reference axis motion.</param>
        /// <param name="order">Dictates whether displacement only, velocity, or velocity and acceleration are computed.
        /// Valid values are 0, 1, and 2, respectively. If this value is 0, then the angular velocity and angular
        /// acceleration are not computed.</param>
        /// <returns>The rotation and optionally angular velocity and acceleration.</returns>
        public static Motion<UnitQuaternion, Cartesian> GetMotion(Motion<UnitCartesian, Cartesian> principal, Motion<UnitCartesian, Cartesian> reference, int order)
        {
            // choose max order based on motions
            order = Math.Min(order, principal.Order);
            order = Math.Min(order, reference.Order);

            Motion<UnitCartesian, Cartesian> two = ComputeUnitMotionOfSecondAxis(reference, principal, order);
            Motion<UnitCartesian, Cartesian> three = ComputeUnitMotionOfThirdAxis(principal, two, order);

            UnitCartesian pUnitV = principal.Value;
            UnitCartesian sUnitV = two.Value;
            UnitCartesian tUnitV = three.Value;

            UnitQuaternion qMotionV = new UnitQuaternion(
                new Matrix3By3(
                    pUnitV.X, pUnitV.Y, pUnitV.Z,
                    sUnitV.X, sUnitV.Y, sUnitV.Z,
                    tUnitV.X, tUnitV.Y, tUnitV.Z));

            // Order 0
            if (order <= 0)
            {
                // Order 0 carries no rates, so the derivative array is empty.
                return new Motion<UnitQuaternion, Cartesian>(qMotionV, new Cartesian[] { });
            }

            Cartesian pU = principal.FirstDerivative;
            Cartesian sU = two.FirstDerivative;
            Cartesian tU = three.FirstDerivative;
            // Body-frame rates: each component is one axis's rate projected onto another, e.g. ωx
            // = ṡ·t.
            double omegaX = sU.Dot(tUnitV);
            double omegaY = tU.Dot(pUnitV);
            double omegaZ = pU.Dot(sUnitV);
            UnitQuaternion qInverse = qMotionV.Conjugate();

            // The body-frame rate is turned back into the input frame with the conjugate.
            Cartesian angularVelocity = (new Cartesian(omegaX, omegaY, omegaZ)).Rotate(qInverse);
            Cartesian angularAcceleration;
            if (order > 1)
            {
                Cartesian pUU = principal.SecondDerivative;
                Cartesian sUU = two.SecondDerivative;
                Cartesian tUU = three.SecondDerivative;

                double outTerm1XYZ = (sUU.Dot(tUnitV) + sU.Dot(tU)) + (omegaY * sU + omegaZ * tU).Dot(pUnitV);
                double outTerm2XYZ = (tUU.Dot(pUnitV) + tU.Dot(pU)) + (omegaX * pU + omegaZ * tU).Dot(sUnitV);
                double outTerm3XYZ = (pUU.Dot(sUnitV) + pU.Dot(sU)) + (omegaX * pU + omegaY * sU).Dot(tUnitV);
                angularAcceleration = new Cartesian(outTerm1XYZ, outTerm2XYZ, outTerm3XYZ).Rotate(qInverse);
                return new Motion<UnitQuaternion, Cartesian>(qMotionV, new Cartesian[] { angularVelocity, angularAcceleration });
            }
            return new Motion<UnitQuaternion, Cartesian>(qMotionV, new Cartesian[] { angularVelocity });
        }

        private static UnitCartesian ComputeUnitMotionOfSecondAxis(UnitCartesian rUnit, UnitCartesian pUnit)
        {
            Cartesian s2 = rUnit.Cross(pUnit);
            // Reference and principal are nearly parallel (|r×p| below about 3.2e-8). UnitY is
            // substituted, and the axis then no longer depends on the reference.
            if (s2.MagnitudeSquared < 1e-15)
            {
                s2 = UnitCartesian.UnitY;
            }
            return s2.Normalize();
        }

        private static Motion<UnitCartesian, Cartesian> ComputeUnitMotionOfSecondAxis(Motion<UnitCartesian, Cartesian> rUnitMotion, Motion<UnitCartesian, Cartesian> pUnitMotion, int order)
        {
            UnitCartesian pUnitV = pUnitMotion.Value;
            UnitCartesian rUnitV = rUnitMotion.Value;
            
            Cartesian two = rUnitV.Cross(pUnitV);
            if (two.MagnitudeSquared < 1e-15)
            {
                two = UnitCartesian.UnitY;
            }

            // With order 0 only the value is needed, so the derivatives are skipped.
            if (order < 1)
            {
                return UnitCartesian.ConvertMotion(new Motion<Cartesian>(two), order);
            }

            Cartesian pUnitU = pUnitMotion.FirstDerivative;
            Cartesian rUnitU = rUnitMotion.FirstDerivative;
            // Product rule: d(r×p) = ṙ×p + r×ṗ.
            Cartesian twoU = rUnitU.Cross(pUnitV) + rUnitV.Cross(pUnitU);
            if (order >= 2)
            {
                Cartesian pUnitUU = pUnitMotion.SecondDerivative;
                Cartesian rUnitUU = rUnitMotion.SecondDerivative;
                // Second derivative of a cross product: r̈×p + 2ṙ×ṗ + r×p̈.
                Cartesian twoUU = rUnitUU.Cross(pUnitV) + 2 * rUnitU.Cross(pUnitU) + rUnitV.Cross(pUnitUU);
                // ConvertMotion turns the raw cross-product motion into unit-vector motion up to
                // the order.
                return UnitCartesian.ConvertMotion(new Motion<Cartesian>(two, twoU, twoUU), order);
            }
            return UnitCartesian.ConvertMotion(new Motion<Cartesian>(two, twoU), order);
        }

        private static UnitCartesian ComputeUnitMotionOfThirdAxis(UnitCartesian firstUnit, UnitCartesian secondUnit)
        {
            return firstUnit.Cross(secondUnit).Normalize();
        }

        private static Motion<UnitCartesian, Cartesian> ComputeUnitMotionOfThirdAxis(Motion<UnitCartesian, Cartesian> firstUnitMotion, Motion<UnitCartesian, Cartesian> secondUnitMotion, int order)
        {
            UnitCartesian firstUnitV = firstUnitMotion.Value;
            UnitCartesian secondUnitV = secondUnitMotion.Value;
            Cartesian three = firstUnitV.Cross(secondUnitV);
            // First and second are orthonormal, so |first×second| is 1 up to round-off, and the
            // raw derivatives below stay consistent with the normalised value.
            UnitCartesian tV = three.Normalize();

            if (order < 1)
            {
                return UnitCartesian.ConvertMotion(new Motion<Cartesian>(tV), order);
            }

            Cartesian firstUnitU = firstUnitMotion.FirstDerivative;
            Cartesian secondUnitU = secondUnitMotion.FirstDerivative;

            Cartesian threeU = firstUnitU.Cross(secondUnitV) + firstUnitV.Cross(secondUnitU);
            if (order >= 2)
            {
                Cartesian firstUnitUU = firstUnitMotion.SecondDerivative;
                Cartesian secondUnitUU = secondUnitMotion.SecondDerivative;
                Cartesian threeUU = firstUnitUU.Cross(secondUnitV) + 2 * firstUnitU.Cross(secondUnitU) + firstUnitV.Cross(secondUnitUU);
                return UnitCartesian.ConvertMotion(new Motion<Cartesian>(tV, threeU, threeUU), order);
            }
            return UnitCartesian.ConvertMotion(new Motion<Cartesian>(tV, threeU), order);
        }
    }
}
