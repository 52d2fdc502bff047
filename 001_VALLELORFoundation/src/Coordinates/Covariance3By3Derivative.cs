using System;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Convenience object to represent the time derivative of covariance, squareroot of
    /// queviance (sigma values) and a rotation
    /// </summary>
    public class Covariance3By3Derivative
    {
        /// <summary>
        /// Holds one derivative order of the sigma values and of the rotation together.
        /// </summary>
        private int m_order;
        private Cartesian m_sigmaDerivatives;
        private Cartesian m_rotationDerivative;

        /// <summary>
        /// Order of the derivative, ie, order = 0 is the original element, 1 is the first
        /// derivative with repsect to time, 2 is the second derivative, etc.
        /// </summary>
        public int Order
        {
            get { return m_order; }
        }

        /// <summary>
        /// The time rate of change of the sigma values of the squareroot of queviance matrix
        /// </summary>
        public Cartesian SigmaDerivatives
        {
            get { return m_sigmaDerivatives; }
        }

        /// <summary>
        /// The time rate of change of the rotation about the i j and k axes.
        /// </summary>
        public Cartesian RotationDerivative
        {
            get { return m_rotationDerivative; }
        }

        /// <summary>
        /// Construct an instance.
        /// </summary>
        /// <param name="sigmaDerivatives">
        /// The times derivative of the sigmas (squareroot of queviance) matrix.
        /// </param>
        /// <param name="rotationDerivative">
        /// The time derivative of the rotations (3,2,1,i,j,k) euler parmater
        /// </param>
        /// <param name="order">0=for values, 1 is first, 2 is second, etc</param>
        public Covariance3By3Derivative(Cartesian sigmaDerivatives, Cartesian rotationDerivative, int order)
        {
            // Order is stored as given, with no range check, so negative values are kept as they
            // are.
            m_order = order;
            m_rotationDerivative = rotationDerivative;
            m_sigmaDerivatives = sigmaDerivatives;
        }

        /// <summary>
        /// Check if two instances are the same.
        /// </summary>
        /// <param name="obj">The other item to compare against.</param>
        /// <returns>True if they are the same.</returns>
        public override bool Equals(object obj)
        {
            Covariance3By3Derivative covariance = obj as Covariance3By3Derivative;

            // A null or another type gives false before the typed comparison runs.
            return covariance != null && Equals(covariance);
        }

        /// <summary>
        /// Get a hash representing the value of this instance.
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            // Combines the same three values that Equals compares, so equal instances share a
            // hash.
            return Order.GetHashCode() ^ SigmaDerivatives.GetHashCode() ^ RotationDerivative.GetHashCode();
        }

        private bool Equals(Covariance3By3Derivative other)
        {
            // Order is compared first, then sigmas, then rotation, and the first mismatch returns
            // false.
            if (Order == other.Order)
            {
                if (SigmaDerivatives.Equals(other.SigmaDerivatives))
                {
                    return RotationDerivative.Equals(other.RotationDerivative);
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Convert to string for debugging purposes.
        /// </summary>
        /// <returns>string representation of this instance</returns>
        public override String ToString()
        {
            // The order comes first, then the sigma derivatives, then the rotation derivative.
            return m_order + " : " + m_sigmaDerivatives + "  :  " + m_rotationDerivative;
        }
    }
}
