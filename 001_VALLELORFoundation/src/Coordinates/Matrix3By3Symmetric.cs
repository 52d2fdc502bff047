using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A symmetric 3 by 3 matrix, such as a position covariance: Mij and Mji are the same element.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct Matrix3By3Symmetric : IEquatable<Matrix3By3Symmetric>
    {
        private readonly double m_m11, m_m21, m_m22, m_m31, m_m32, m_m33;

        private Matrix3By3Symmetric(double m11, double m21, double m22, double m31, double m32, double m33)
        {
            m_m11 = m11;
            m_m21 = m21;
            m_m22 = m22;
            m_m31 = m31;
            m_m32 = m32;
            m_m33 = m33;
        }

        /// <summary>
        /// Initializes a symmetric matrix from the symmetric part of a matrix, (M + Mᵀ) / 2: a
        /// symmetric matrix is kept as it is.
        /// </summary>
        public Matrix3By3Symmetric(Matrix3By3 matrix)
            : this(matrix.M11, 0.5 * (matrix.M21 + matrix.M12), matrix.M22,
                   0.5 * (matrix.M31 + matrix.M13), 0.5 * (matrix.M32 + matrix.M23), matrix.M33)
        {
        }

        /// <summary>Forms a symmetric matrix from its lower triangle, row by row.</summary>
        public static Matrix3By3Symmetric FromLowerTriangular(double m11, double m21, double m22, double m31, double m32, double m33)
        {
            return new Matrix3By3Symmetric(m11, m21, m22, m31, m32, m33);
        }

        /// <summary>Forms a symmetric matrix from the lower triangle of a matrix; the upper one is ignored.</summary>
        public static Matrix3By3Symmetric FromLowerTriangular(Matrix3By3 matrix)
        {
            return new Matrix3By3Symmetric(matrix.M11, matrix.M21, matrix.M22, matrix.M31, matrix.M32, matrix.M33);
        }

        /// <summary>Forms a symmetric matrix from its upper triangle, row by row.</summary>
        public static Matrix3By3Symmetric FromUpperTriangular(double m11, double m12, double m13, double m22, double m23, double m33)
        {
            return new Matrix3By3Symmetric(m11, m12, m22, m13, m23, m33);
        }

        /// <summary>Gets the element of row 1, column 1.</summary>
        public double M11 { get { return m_m11; } }
        /// <summary>Gets the element of row 1, column 2.</summary>
        public double M12 { get { return m_m21; } }
        /// <summary>Gets the element of row 1, column 3.</summary>
        public double M13 { get { return m_m31; } }
        /// <summary>Gets the element of row 2, column 2.</summary>
        public double M22 { get { return m_m22; } }
        /// <summary>Gets the element of row 2, column 3.</summary>
        public double M23 { get { return m_m32; } }
        /// <summary>Gets the element of row 3, column 3.</summary>
        public double M33 { get { return m_m33; } }

        /// <summary>
        /// Decomposes this matrix into eigenvectors and eigenvalues: the eigenvalues, in increasing
        /// order, on the diagonal of <see cref="Coordinates.EigenDecomposition.Values"/>, and the
        /// unit eigenvectors as the matching columns of <see cref="Coordinates.EigenDecomposition.Vectors"/>,
        /// which form a proper rotation (determinant +1).
        /// </summary>
        public EigenDecomposition EigenDecomposition()
        {
            // Cyclic Jacobi rotations drive the off-diagonal elements to zero.
            var a = new double[3, 3]
            {
                { m_m11, m_m21, m_m31 },
                { m_m21, m_m22, m_m32 },
                { m_m31, m_m32, m_m33 },
            };
            var v = new double[3, 3] { { 1.0, 0.0, 0.0 }, { 0.0, 1.0, 0.0 }, { 0.0, 0.0, 1.0 } };
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = a[0, 1] * a[0, 1] + a[0, 2] * a[0, 2] + a[1, 2] * a[1, 2];
                double diagonal = a[0, 0] * a[0, 0] + a[1, 1] * a[1, 1] + a[2, 2] * a[2, 2];
                if (off <= 1e-32 * diagonal || off == 0.0)
                {
                    break;
                }
                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (a[p, q] == 0.0)
                        {
                            continue;
                        }
                        double theta = (a[q, q] - a[p, p]) / (2.0 * a[p, q]);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1.0));
                        if (theta == 0.0)
                        {
                            t = 1.0;
                        }
                        double c = 1.0 / Math.Sqrt(t * t + 1.0);
                        double s = t * c;
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p];
                            double akq = a[k, q];
                            a[k, p] = c * akp - s * akq;
                            a[k, q] = s * akp + c * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k];
                            double aqk = a[q, k];
                            a[p, k] = c * apk - s * aqk;
                            a[q, k] = s * apk + c * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p];
                            double vkq = v[k, q];
                            v[k, p] = c * vkp - s * vkq;
                            v[k, q] = s * vkp + c * vkq;
                        }
                    }
                }
            }

            // Sort the eigenvalues in increasing order, with their columns.
            int[] order = { 0, 1, 2 };
            Array.Sort(new[] { a[0, 0], a[1, 1], a[2, 2] }, order);
            var columns = new Cartesian[3];
            for (int i = 0; i < 3; i++)
            {
                int j = order[i];
                columns[i] = new Cartesian(v[0, j], v[1, j], v[2, j]);
            }
            if (columns[0].Cross(columns[1]).Dot(columns[2]) < 0.0)
            {
                columns[2] = columns[2].Invert();
            }
            return new EigenDecomposition(
                columns[0].X, columns[1].X, columns[2].X,
                columns[0].Y, columns[1].Y, columns[2].Y,
                columns[0].Z, columns[1].Z, columns[2].Z,
                a[order[0], order[0]], a[order[1], order[1]], a[order[2], order[2]]);
        }

        /// <summary>Multiplies each element by a scalar.</summary>
        public Matrix3By3Symmetric Multiply(double scalar)
        {
            return new Matrix3By3Symmetric(m_m11 * scalar, m_m21 * scalar, m_m22 * scalar, m_m31 * scalar, m_m32 * scalar, m_m33 * scalar);
        }

        /// <summary>Multiplies a matrix by a scalar.</summary>
        public static Matrix3By3Symmetric operator *(Matrix3By3Symmetric left, double right)
        {
            return left.Multiply(right);
        }

        /// <summary>Multiplies a matrix by a scalar.</summary>
        public static Matrix3By3Symmetric operator *(double left, Matrix3By3Symmetric right)
        {
            return right.Multiply(left);
        }

        /// <inheritdoc/>
        public bool Equals(Matrix3By3Symmetric other)
        {
            return m_m11 == other.m_m11 && m_m21 == other.m_m21 && m_m22 == other.m_m22 &&
                   m_m31 == other.m_m31 && m_m32 == other.m_m32 && m_m33 == other.m_m33;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Matrix3By3Symmetric && Equals((Matrix3By3Symmetric)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return new Matrix3By3(this).GetHashCode();
        }

        /// <summary>Returns all the elements row by row, separated by ", ".</summary>
        public override string ToString()
        {
            return new Matrix3By3(this).ToString();
        }
    }
}
