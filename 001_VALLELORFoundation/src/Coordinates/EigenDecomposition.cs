using System;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Represents the vectors and values that result from the eigendecomposition 
    /// of a matrix.
    /// </summary>
    /// <remarks>
    /// The eigendecomposition of a matrix is a factorization of a square matrix in terms of its eigenvalues and eigenvectors.
    /// It can be used for breaking apart a matrix so that it is easy to multiply, or for factoring a matrix for compression.
    /// </remarks>
    public class EigenDecomposition : IEquatable<EigenDecomposition>
    {
        readonly Matrix3By3 m_vectors;
        readonly Matrix3By3 m_values;

        /// <summary>
        /// Gets the vectors of the eigendecomposition.
        /// </summary>
        public Matrix3By3 Vectors
        {
            get { return m_vectors; }
        }
        /// <summary>
        /// Gets the values of the eigendecomposition.
        /// </summary>
        public Matrix3By3 Values
        {
            get { return m_values; }
        }

        /// <summary>
        /// Creates an eigendecomposition from the matrix created from the 
        /// input values.
        /// </summary>
        /// <param name="vector11">The first row first column (1, 1) vector entry.</param>
        /// <param name="vector12">The first row second column (1, 2) vector entry.</param>
        /// <param name="vector13">The first row third column (1, 3) vector entry.</param>
        /// <param name="vector21">The second row first column (2, 1) vector entry.</param>
        /// <param name="vector22">The second row second column (2, 2) vector entry.</param>
        /// <param name="vector23">The second row third column (2, 3) vector entry.</param>
        /// <param name="vector31">The third row first column (3, 1) vector entry.</param>
        /// <param name="vector32">The third row second column (3, 2) vector entry.</param>
        /// <param name="vector33">The third row third column (3, 3) vector entry.</param>
        /// <param name="value11">The first row first column (1, 1) value entry.</param>
        /// <param name="value22">The second row second column (2, 2) value entry.</param>
        /// <param name="value33">The third row third column (3, 3) value entry.</param>
        internal EigenDecomposition( 
            double vector11, double vector12, double vector13, 
            double vector21, double vector22, double vector23,
            double vector31, double vector32, double vector33,
            double value11, double value22, double value33)
        {
            // Vector entries fill the rows in order, so vector12 is row 1, column 2. Eigenvalues
            // go on the diagonal and the off-diagonal value entries are zero.
            m_vectors = new Matrix3By3(vector11, vector12, vector13, vector21, vector22, vector23, vector31, vector32, vector33);
            m_values =  Matrix3By3.DiagonalMatrix(value11, value22, value33);
        }

        /// <summary>
        /// Creates an eigendecomposition from the matrices provided.
        /// </summary>
        /// <param name="eigenvectors">The vectors component of the eigendecomposition.</param>
        /// <param name="eigenValues">The values component of the eigendecomposition.</param>
        public EigenDecomposition(Matrix3By3 eigenvectors, Matrix3By3 eigenValues)
        {
            // Both matrices are stored as given. Nothing here requires Values to be diagonal or
            // relates the pair to a source matrix.
            m_vectors = eigenvectors;
            m_values = eigenValues;
        }

        /// <inheritdoc />
        public bool Equals(EigenDecomposition other)
        {
            // A null argument is never equal. Otherwise both matrices must compare equal under the
            // Matrix3By3 equality operator.
            return other != null && 
                   m_vectors == other.m_vectors && 
                   m_values == other.m_values;
        }
    
        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            EigenDecomposition eigenDecomposition = obj as EigenDecomposition;
            // An object of another type casts to null and compares unequal.
            return eigenDecomposition != null && Equals(eigenDecomposition);
        }

        ///<summary>
        ///Override of GetHashCode.  Returns the XOR value of all properties
        ///</summary>
        public override int GetHashCode()
        {
            // XOR is symmetric, so swapping Vectors and Values gives the same hash.
            return  m_vectors.GetHashCode() ^ 
                    m_values.GetHashCode();
        }

        /// <inheritdoc />
        public static bool operator == (EigenDecomposition left, EigenDecomposition right)
        {
            // Two nulls are equal, and a null left equals only a null right. A non-null left
            // defers to Equals, which handles a null right.
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);
        
            return left.Equals(right); 
        }

        /// <inheritdoc />
        public static bool operator != (EigenDecomposition left, EigenDecomposition right)
        {
            return !(left == right);
        }

    }
}
