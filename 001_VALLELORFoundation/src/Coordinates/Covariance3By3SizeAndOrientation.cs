using System;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// The Covariance3By3SizeAndOrientation (size and shape) combines a 3 by 3 symmetrical matrix into a 
    /// list of size and orientation attributes.
    /// </summary>
    public class Covariance3By3SizeAndOrientation
    {
        #region Properties

        /// <summary>
        /// Gets the Rotation of the Covariance3By3SizeAndOrientation.
        /// </summary>
        public UnitQuaternion Rotation
        {
            get
            {
                return m_rotation;
            }
        }

        /// <summary>
        /// Gets the Sigmas (size) of the Covariance3By3SizeAndOrientation.
        /// </summary>
        public Cartesian Sigmas
        {
            get
            {
                return m_sigmas;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3SizeAndOrientation"/> class.
        /// </summary>
        /// <param name="symmetricalMatrix">The symmetrical matrix.</param>
        [Obsolete("This constructor has been deprecated in favor of construction from a Matrix3By3Symmetric instead.")]
        public Covariance3By3SizeAndOrientation(Matrix3By3 symmetricalMatrix)
        {
            // Only the lower triangle of the given matrix is read.
            this.BuildRotationAndSigmas(Matrix3By3Symmetric.FromLowerTriangular(symmetricalMatrix));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3SizeAndOrientation"/> class.
        /// </summary>
        /// <param name="matrix">The symmetrical matrix.</param>
        public Covariance3By3SizeAndOrientation(Matrix3By3Symmetric matrix)
        {
            // Every matrix-based constructor ends here. The 6x6 ones pass only the lower triangle
            // of the upper-left 3x3 block, so velocity terms never reach the decomposition.
            BuildRotationAndSigmas(matrix);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3SizeAndOrientation"/> class.
        /// </summary>
        /// <param name="symmetricalMatrix">The 6x6 symmetrical matrix.</param>
        /// <remarks>Since a 6x6 covariance matrix has velocity components; these are truncated in this constructor - they are ignored.</remarks>
        public Covariance3By3SizeAndOrientation(Matrix6By6 symmetricalMatrix) : this(Matrix3By3Symmetric.FromLowerTriangular(symmetricalMatrix.M11, symmetricalMatrix.M21, symmetricalMatrix.M22, symmetricalMatrix.M31, symmetricalMatrix.M32, symmetricalMatrix.M33))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3SizeAndOrientation"/> class.
        /// </summary>
        /// <param name="matrix">The 6x6 symmetrical matrix.</param>
        /// <remarks>Since a 6x6 covariance matrix has velocity components; these are truncated in this constructor - they are ignored.</remarks>
        public Covariance3By3SizeAndOrientation(Matrix6By6Symmetric matrix) : this(Matrix3By3Symmetric.FromLowerTriangular(matrix.M11, matrix.M21, matrix.M22, matrix.M31, matrix.M32, matrix.M33))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3SizeAndOrientation"/> class.
        /// </summary>
        /// <param name="sigmas">The sigma values for this instance.</param>
        /// <param name="rotation">The rotation to apply for this instance.</param>
        public Covariance3By3SizeAndOrientation(Cartesian sigmas, UnitQuaternion rotation)
        {
            m_rotation = rotation;
            m_sigmas = sigmas;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the matrix described by this 3 by 3 size and orientation (covariance).  Not symmetrical!
        /// </summary>
        /// <returns>The matrix that is defined by the Size and Orientation instance.</returns>
        public Matrix3By3 ToMatrix3By3()
        {
            // Rebuilds R * diag(sigma²) * R⁻¹. Example: sigmas (3, 2, 1) with the identity
            // rotation give diag(9, 4, 1).
            Matrix3By3 rotationMatrix = new Matrix3By3(m_rotation);
            return rotationMatrix*Matrix3By3.DiagonalMatrix(m_sigmas.X*m_sigmas.X, m_sigmas.Y*m_sigmas.Y, m_sigmas.Z*m_sigmas.Z )*rotationMatrix.Invert();
        }

        /// <summary>
        /// Retrieves the symmetrical 3 by 3 matrix.
        /// </summary>
        /// <returns>The symmetrical matrix (only lower triangular is populated) that is defined by the 
        /// Size and Orientation instance.
        /// </returns>
        public Matrix3By3Symmetric ToMatrix3By3Symmetric()
        {
            // Keeps the lower triangle of the rebuilt matrix and discards the upper one.
            return Matrix3By3Symmetric.FromLowerTriangular(this.ToMatrix3By3());
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="Covariance3By3SizeAndOrientation"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with the current <see cref="Covariance3By3SizeAndOrientation"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="object"/> is equal to the current <see cref="Covariance3By3SizeAndOrientation"/>; 
        /// otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return obj is Covariance3By3SizeAndOrientation && Equals((Covariance3By3SizeAndOrientation)obj);
        }

        /// <summary>
        /// Serves as a hash function for a <see cref="Covariance3By3SizeAndOrientation"/>.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table. </returns>
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal instances hash equally.
            return Sigmas.GetHashCode() ^ Rotation.GetHashCode();
        }

        /// <summary>
        /// Returns a value indicating whether this instance is equal to the given instance.
        /// </summary>
        /// <param name="other">The other instance to test.</param>
        /// <returns>True if the instances are equal; otherwise, false.</returns>
        public bool Equals(Covariance3By3SizeAndOrientation other)
        {
            // Sigmas and rotation are compared exactly, with no tolerance.
            if (!Sigmas.Equals(other.Sigmas))
                return false;

            return Rotation.Equals(other.Rotation);
        }

        /// <summary>
        /// From a collection of Size And Orientation, construct.
        /// </summary>
        /// <param name="covarianceMatrices">The symmetrical matrices.</param>
        /// <returns>
        /// A collection of the Size and Orientation matrices that represent each of the symmetrical matrices in the input collection.
        /// </returns>
        [CSToJavaRename("ConstructDateMotionCollectionFromMatrix3By3Collection")]
        public static DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> ConstructDateMotionCollectionFromMatrixCollection(DateMotionCollection<Matrix3By3> covarianceMatrices)
        {
            DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> results = new DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>();
            // Dates and values are paired by index, and input order is kept.
            for (int i = 0; i < covarianceMatrices.Count; ++i)
            {
                Covariance3By3SizeAndOrientation matrix = new Covariance3By3SizeAndOrientation(new Matrix3By3Symmetric(covarianceMatrices.Values[i]));
                results.Add(covarianceMatrices.Dates[i], matrix);
            }
            return results;
        }

        /// <summary>
        /// From a 3 by 3 collection of <see cref="Matrix"/>, produce a collection of size and orientation <see cref="Covariance3By3SizeAndOrientation"/>.
        /// </summary>
        /// <param name="covarianceMatrices">The symmetrical matrices.</param>
        /// <returns>
        /// A collection of size and orientation matrices that represent each of the 3 by 3 symmetrical matrices.
        /// </returns>
        public static DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> ConstructDateMotionCollectionFromMatrixCollection(DateMotionCollection<Matrix> covarianceMatrices)
        {
            DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> results = new DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>();
            for (int i = 0; i < covarianceMatrices.Count; ++i)
            {
                Matrix temp = covarianceMatrices.Values[i];
                // Only the upper-left 3x3 block of each matrix is read.
                Matrix3By3 matrix = new Matrix3By3(temp[0,0], temp[0,1], temp[0,2]
                                                  ,temp[1,0], temp[1,1], temp[1,2]
                                                  ,temp[2,0], temp[2,1], temp[2,2]);
                Covariance3By3SizeAndOrientation so = new Covariance3By3SizeAndOrientation(new Matrix3By3Symmetric(matrix));
                results.Add(covarianceMatrices.Dates[i], so);
            }
            return results;
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Returns a <see cref="String" /> that represents the value of this instance.
        /// Note that "sigmas" is the Cartesian value of each radial effect (ie. radial(r), along-track(a), and cross-track(c)).
        /// </summary>
        /// <returns>A <see cref="String" /> that represents the value of this instance.</returns>
        public override string ToString()
        {
            return String.Concat(m_sigmas.ToString(), "  :  ", m_rotation.ToString());
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the rotation and sigmas.
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        internal void BuildRotationAndSigmas(Matrix3By3Symmetric matrix)
        {
            // Sigmas are square roots of the eigenvalues. Rounding can leave a slightly negative
            // eigenvalue, so it is clamped to 0 instead of giving NaN.
            EigenDecomposition eigenDecomp = matrix.EigenDecomposition();

            // X takes the eigenvalue in M33 and Z the one in M11, which reverses the
            // decomposition's order.
            m_sigmas = new Cartesian(Math.Sqrt(Math.Max(eigenDecomp.Values.M33, 0.0)),
                                     Math.Sqrt(Math.Max(eigenDecomp.Values.M22, 0.0)),
                                     Math.Sqrt(Math.Max(eigenDecomp.Values.M11, 0.0)));

            // The eigenvector columns are reordered the same way, so each rotation column goes
            // with its sigma. Swapping columns 1 and 3 flips the sign of the determinant. Negating
            // the new third column flips it back, so the matrix stays a proper rotation for the
            // quaternion.
            Matrix3By3 flipMatrix = eigenDecomp.Vectors;
            Matrix3By3 temp = new Matrix3By3(flipMatrix.M13, flipMatrix.M12, -flipMatrix.M11,
                                flipMatrix.M23, flipMatrix.M22, -flipMatrix.M21,
                                flipMatrix.M33, flipMatrix.M32, -flipMatrix.M31);

            m_rotation = new UnitQuaternion(temp);
        }
        #endregion

        /// <summary>
        /// The rotation
        /// </summary>
        private UnitQuaternion m_rotation;
        /// <summary>
        /// The sigmas
        /// </summary>
        private Cartesian m_sigmas;
    }
}
