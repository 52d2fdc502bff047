using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A 6 by 6 matrix of doubles, Mij being the element of row i and column j, such as the
    /// covariance of a position and velocity.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct Matrix6By6 : IEquatable<Matrix6By6>
    {
        // Row by row; null for the default (zero) matrix.
        private readonly double[] m_elements;

        /// <summary>Initializes a matrix from its elements, row by row.</summary>
        public Matrix6By6(double m11, double m12, double m13, double m14, double m15, double m16,
                          double m21, double m22, double m23, double m24, double m25, double m26,
                          double m31, double m32, double m33, double m34, double m35, double m36,
                          double m41, double m42, double m43, double m44, double m45, double m46,
                          double m51, double m52, double m53, double m54, double m55, double m56,
                          double m61, double m62, double m63, double m64, double m65, double m66)
        {
            m_elements = new[]
                {
                    m11, m12, m13, m14, m15, m16,
                    m21, m22, m23, m24, m25, m26,
                    m31, m32, m33, m34, m35, m36,
                    m41, m42, m43, m44, m45, m46,
                    m51, m52, m53, m54, m55, m56,
                    m61, m62, m63, m64, m65, m66
                };
        }

        /// <summary>Initializes a matrix equal to a symmetric one.</summary>
        public Matrix6By6(Matrix6By6Symmetric matrix)
        {
            m_elements = new double[36];
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    m_elements[i * 6 + j] = matrix[i, j];
                }
            }
        }

        private Matrix6By6(double[] elements)
        {
            m_elements = elements;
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
                return m_elements == null ? 0.0 : m_elements[row * 6 + column];
            }
        }

        /// <summary>Gets the element of row 1, column 1.</summary>
        public double M11 { get { return this[0, 0]; } }
        /// <summary>Gets the element of row 1, column 2.</summary>
        public double M12 { get { return this[0, 1]; } }
        /// <summary>Gets the element of row 1, column 3.</summary>
        public double M13 { get { return this[0, 2]; } }
        /// <summary>Gets the element of row 1, column 4.</summary>
        public double M14 { get { return this[0, 3]; } }
        /// <summary>Gets the element of row 1, column 5.</summary>
        public double M15 { get { return this[0, 4]; } }
        /// <summary>Gets the element of row 1, column 6.</summary>
        public double M16 { get { return this[0, 5]; } }
        /// <summary>Gets the element of row 2, column 1.</summary>
        public double M21 { get { return this[1, 0]; } }
        /// <summary>Gets the element of row 2, column 2.</summary>
        public double M22 { get { return this[1, 1]; } }
        /// <summary>Gets the element of row 2, column 3.</summary>
        public double M23 { get { return this[1, 2]; } }
        /// <summary>Gets the element of row 2, column 4.</summary>
        public double M24 { get { return this[1, 3]; } }
        /// <summary>Gets the element of row 2, column 5.</summary>
        public double M25 { get { return this[1, 4]; } }
        /// <summary>Gets the element of row 2, column 6.</summary>
        public double M26 { get { return this[1, 5]; } }
        /// <summary>Gets the element of row 3, column 1.</summary>
        public double M31 { get { return this[2, 0]; } }
        /// <summary>Gets the element of row 3, column 2.</summary>
        public double M32 { get { return this[2, 1]; } }
        /// <summary>Gets the element of row 3, column 3.</summary>
        public double M33 { get { return this[2, 2]; } }
        /// <summary>Gets the element of row 3, column 4.</summary>
        public double M34 { get { return this[2, 3]; } }
        /// <summary>Gets the element of row 3, column 5.</summary>
        public double M35 { get { return this[2, 4]; } }
        /// <summary>Gets the element of row 3, column 6.</summary>
        public double M36 { get { return this[2, 5]; } }
        /// <summary>Gets the element of row 4, column 1.</summary>
        public double M41 { get { return this[3, 0]; } }
        /// <summary>Gets the element of row 4, column 2.</summary>
        public double M42 { get { return this[3, 1]; } }
        /// <summary>Gets the element of row 4, column 3.</summary>
        public double M43 { get { return this[3, 2]; } }
        /// <summary>Gets the element of row 4, column 4.</summary>
        public double M44 { get { return this[3, 3]; } }
        /// <summary>Gets the element of row 4, column 5.</summary>
        public double M45 { get { return this[3, 4]; } }
        /// <summary>Gets the element of row 4, column 6.</summary>
        public double M46 { get { return this[3, 5]; } }
        /// <summary>Gets the element of row 5, column 1.</summary>
        public double M51 { get { return this[4, 0]; } }
        /// <summary>Gets the element of row 5, column 2.</summary>
        public double M52 { get { return this[4, 1]; } }
        /// <summary>Gets the element of row 5, column 3.</summary>
        public double M53 { get { return this[4, 2]; } }
        /// <summary>Gets the element of row 5, column 4.</summary>
        public double M54 { get { return this[4, 3]; } }
        /// <summary>Gets the element of row 5, column 5.</summary>
        public double M55 { get { return this[4, 4]; } }
        /// <summary>Gets the element of row 5, column 6.</summary>
        public double M56 { get { return this[4, 5]; } }
        /// <summary>Gets the element of row 6, column 1.</summary>
        public double M61 { get { return this[5, 0]; } }
        /// <summary>Gets the element of row 6, column 2.</summary>
        public double M62 { get { return this[5, 1]; } }
        /// <summary>Gets the element of row 6, column 3.</summary>
        public double M63 { get { return this[5, 2]; } }
        /// <summary>Gets the element of row 6, column 4.</summary>
        public double M64 { get { return this[5, 3]; } }
        /// <summary>Gets the element of row 6, column 5.</summary>
        public double M65 { get { return this[5, 4]; } }
        /// <summary>Gets the element of row 6, column 6.</summary>
        public double M66 { get { return this[5, 5]; } }

        /// <summary>Gets the transpose.</summary>
        public Matrix6By6 Transpose()
        {
            var result = new double[36];
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    result[j * 6 + i] = this[i, j];
                }
            }
            return new Matrix6By6(result);
        }

        /// <summary>Multiplies this matrix by another (this × other).</summary>
        public Matrix6By6 Multiply(Matrix6By6 other)
        {
            var result = new double[36];
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < 6; k++)
                    {
                        sum += this[i, k] * other[k, j];
                    }
                    result[i * 6 + j] = sum;
                }
            }
            return new Matrix6By6(result);
        }

        /// <summary>Multiplies two matrices.</summary>
        public static Matrix6By6 operator *(Matrix6By6 left, Matrix6By6 right)
        {
            return left.Multiply(right);
        }

        /// <inheritdoc/>
        public bool Equals(Matrix6By6 other)
        {
            for (int i = 0; i < 36; i++)
            {
                if (this[i / 6, i % 6] != other[i / 6, i % 6])
                {
                    return false;
                }
            }
            return true;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Matrix6By6 && Equals((Matrix6By6)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < 36; i++)
            {
                hash = hash * 31 + this[i / 6, i % 6].GetHashCode();
            }
            return hash;
        }

        /// <summary>Returns the elements row by row, separated by ", ".</summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            for (int i = 0; i < 36; i++)
            {
                if (i > 0)
                {
                    builder.Append(", ");
                }
                builder.Append(this[i / 6, i % 6].ToString(CultureInfo.CurrentCulture));
            }
            return builder.ToString();
        }
    }
}
