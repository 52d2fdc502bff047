using System;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A symmetric 6 by 6 matrix, such as the covariance of a position and velocity. Only the
    /// lower triangle is held; Mij and Mji are the same element.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct Matrix6By6Symmetric : IEquatable<Matrix6By6Symmetric>
    {
        // The lower triangle row by row: M11; M21, M22; M31, M32, M33; ...
        private readonly double[] m_lower;

        private Matrix6By6Symmetric(double[] lower)
        {
            m_lower = lower;
        }

        /// <summary>Forms a symmetric matrix from its lower triangle, row by row.</summary>
        public static Matrix6By6Symmetric FromLowerTriangular(double m11, double m21, double m22, double m31, double m32, double m33, double m41, double m42, double m43, double m44, double m51, double m52, double m53, double m54, double m55, double m61, double m62, double m63, double m64, double m65, double m66)
        {
            return new Matrix6By6Symmetric(new[] { m11, m21, m22, m31, m32, m33, m41, m42, m43, m44, m51, m52, m53, m54, m55, m61, m62, m63, m64, m65, m66 });
        }

        /// <summary>Forms a symmetric matrix from its upper triangle, row by row.</summary>
        public static Matrix6By6Symmetric FromUpperTriangular(double m11, double m12, double m13, double m14, double m15, double m16, double m22, double m23, double m24, double m25, double m26, double m33, double m34, double m35, double m36, double m44, double m45, double m46, double m55, double m56, double m66)
        {
            // Element (i, j) of the upper triangle is element (j, i) of the lower one.
            return new Matrix6By6Symmetric(new[] { m11, m12, m22, m13, m23, m33, m14, m24, m34, m44, m15, m25, m35, m45, m55, m16, m26, m36, m46, m56, m66 });
        }

        /// <summary>Gets the element of the given row and column, both from 0 to 5.</summary>
        public double this[int row, int column]
        {
            get
            {
                if (row < 0 || row > 5)
                {
                    throw new ArgumentOutOfRangeException("row");
                }
                if (column < 0 || column > 5)
                {
                    throw new ArgumentOutOfRangeException("column");
                }
                if (column > row)
                {
                    int swap = row;
                    row = column;
                    column = swap;
                }
                return m_lower == null ? 0.0 : m_lower[row * (row + 1) / 2 + column];
            }
        }

        /// <summary>Gets the element of row 1, column 1.</summary>
        public double M11 { get { return this[0, 0]; } }
        /// <summary>Gets the element of row 2, column 1.</summary>
        public double M21 { get { return this[1, 0]; } }
        /// <summary>Gets the element of row 2, column 2.</summary>
        public double M22 { get { return this[1, 1]; } }
        /// <summary>Gets the element of row 3, column 1.</summary>
        public double M31 { get { return this[2, 0]; } }
        /// <summary>Gets the element of row 3, column 2.</summary>
        public double M32 { get { return this[2, 1]; } }
        /// <summary>Gets the element of row 3, column 3.</summary>
        public double M33 { get { return this[2, 2]; } }
        /// <summary>Multiplies each element by a scalar.</summary>
        public Matrix6By6Symmetric Multiply(double scalar)
        {
            var result = new double[21];
            for (int i = 0; i < 21; i++)
            {
                result[i] = m_lower == null ? 0.0 : m_lower[i] * scalar;
            }
            return new Matrix6By6Symmetric(result);
        }

        /// <summary>Multiplies a matrix by a scalar.</summary>
        public static Matrix6By6Symmetric operator *(Matrix6By6Symmetric left, double right)
        {
            return left.Multiply(right);
        }

        /// <summary>Multiplies a matrix by a scalar.</summary>
        public static Matrix6By6Symmetric operator *(double left, Matrix6By6Symmetric right)
        {
            return right.Multiply(left);
        }

        /// <inheritdoc/>
        public bool Equals(Matrix6By6Symmetric other)
        {
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j <= i; j++)
                {
                    if (this[i, j] != other[i, j])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Matrix6By6Symmetric && Equals((Matrix6By6Symmetric)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j <= i; j++)
                {
                    hash = hash * 31 + this[i, j].GetHashCode();
                }
            }
            return hash;
        }

        /// <summary>Returns all the elements row by row, separated by ", ".</summary>
        public override string ToString()
        {
            return new Matrix6By6(this).ToString();
        }
    }
}
