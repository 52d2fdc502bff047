using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A 3 by 3 matrix of doubles, Mij being the element of row i and column j.
    /// </summary>
    /// <remarks>
    /// A rotation's matrix takes coordinates in the original axes to coordinates in the rotated
    /// axes: its rows are the rotated axes expressed in the original ones.
    /// </remarks>
    [CSToJavaImmutableValueType]
    public struct Matrix3By3 : IEquatable<Matrix3By3>
    {
        private readonly double m_m11, m_m12, m_m13;
        private readonly double m_m21, m_m22, m_m23;
        private readonly double m_m31, m_m32, m_m33;

        /// <summary>Initializes a matrix from its elements, row by row.</summary>
        public Matrix3By3(double m11, double m12, double m13,
                          double m21, double m22, double m23,
                          double m31, double m32, double m33)
        {
            m_m11 = m11;
            m_m12 = m12;
            m_m13 = m13;
            m_m21 = m21;
            m_m22 = m22;
            m_m23 = m23;
            m_m31 = m31;
            m_m32 = m32;
            m_m33 = m33;
        }

        /// <summary>Initializes the rotation matrix of a unit quaternion.</summary>
        public Matrix3By3(UnitQuaternion rotation)
        {
            double w = rotation.W, x = rotation.X, y = rotation.Y, z = rotation.Z;
            double xx = x * x, yy = y * y, zz = z * z;
            double xy = x * y, xz = x * z, yz = y * z;
            double wx = w * x, wy = w * y, wz = w * z;
            m_m11 = 1.0 - 2.0 * (yy + zz);
            m_m12 = 2.0 * (xy + wz);
            m_m13 = 2.0 * (xz - wy);
            m_m21 = 2.0 * (xy - wz);
            m_m22 = 1.0 - 2.0 * (xx + zz);
            m_m23 = 2.0 * (yz + wx);
            m_m31 = 2.0 * (xz + wy);
            m_m32 = 2.0 * (yz - wx);
            m_m33 = 1.0 - 2.0 * (xx + yy);
        }

        /// <summary>Initializes the rotation matrix of an angle-axis rotation.</summary>
        public Matrix3By3(AngleAxisRotation rotation)
            : this(new UnitQuaternion(rotation))
        {
        }

        /// <summary>Initializes the rotation matrix of a rotation about one axis.</summary>
        public Matrix3By3(ElementaryRotation rotation)
        {
            double c = Math.Cos(rotation.Angle);
            double s = Math.Sin(rotation.Angle);
            switch (rotation.Axis)
            {
                case AxisIndicator.First:
                    this = new Matrix3By3(1.0, 0.0, 0.0, 0.0, c, s, 0.0, -s, c);
                    break;
                case AxisIndicator.Second:
                    this = new Matrix3By3(c, 0.0, -s, 0.0, 1.0, 0.0, s, 0.0, c);
                    break;
                case AxisIndicator.Third:
                    this = new Matrix3By3(c, s, 0.0, -s, c, 0.0, 0.0, 0.0, 1.0);
                    break;
                default:
                    throw new UnsupportedCaseException(CoreLocalization.RotationUsesIncorrectAxis);
            }
        }

        /// <summary>
        /// Initializes the rotation matrix of an Euler sequence: the first rotation is applied first,
        /// so the matrix is third × second × first.
        /// </summary>
        public Matrix3By3(EulerSequence sequence)
            : this(new Matrix3By3(sequence.ThirdRotation).Multiply(new Matrix3By3(sequence.SecondRotation)).Multiply(new Matrix3By3(sequence.FirstRotation)))
        {
        }

        /// <summary>Initializes a matrix equal to a symmetric one.</summary>
        public Matrix3By3(Matrix3By3Symmetric matrix)
            : this(matrix.M11, matrix.M12, matrix.M13, matrix.M12, matrix.M22, matrix.M23, matrix.M13, matrix.M23, matrix.M33)
        {
        }

        private Matrix3By3(Matrix3By3 matrix)
        {
            this = matrix;
        }

        /// <summary>Gets the element of row 1, column 1.</summary>
        public double M11 { get { return m_m11; } }
        /// <summary>Gets the element of row 1, column 2.</summary>
        public double M12 { get { return m_m12; } }
        /// <summary>Gets the element of row 1, column 3.</summary>
        public double M13 { get { return m_m13; } }
        /// <summary>Gets the element of row 2, column 1.</summary>
        public double M21 { get { return m_m21; } }
        /// <summary>Gets the element of row 2, column 2.</summary>
        public double M22 { get { return m_m22; } }
        /// <summary>Gets the element of row 2, column 3.</summary>
        public double M23 { get { return m_m23; } }
        /// <summary>Gets the element of row 3, column 1.</summary>
        public double M31 { get { return m_m31; } }
        /// <summary>Gets the element of row 3, column 2.</summary>
        public double M32 { get { return m_m32; } }
        /// <summary>Gets the element of row 3, column 3.</summary>
        public double M33 { get { return m_m33; } }

        /// <summary>Gets the element of the given row and column, both from 0 to 2.</summary>
        public double this[int row, int column]
        {
            get
            {
                switch (row * 3 + column)
                {
                    case 0: return m_m11;
                    case 1: return m_m12;
                    case 2: return m_m13;
                    case 3: return m_m21;
                    case 4: return m_m22;
                    case 5: return m_m23;
                    case 6: return m_m31;
                    case 7: return m_m32;
                    case 8: return m_m33;
                }
                throw new ArgumentOutOfRangeException(row < 0 || row > 2 ? "row" : "column");
            }
        }

        /// <summary>Forms the diagonal matrix of the given diagonal elements.</summary>
        public static Matrix3By3 DiagonalMatrix(double m11, double m22, double m33)
        {
            return new Matrix3By3(m11, 0.0, 0.0, 0.0, m22, 0.0, 0.0, 0.0, m33);
        }

        /// <summary>Forms the diagonal matrix whose diagonal is the given vector.</summary>
        public static Matrix3By3 DiagonalMatrix(Cartesian diagonal)
        {
            return DiagonalMatrix(diagonal.X, diagonal.Y, diagonal.Z);
        }

        /// <summary>
        /// Forms the matrix [v]× which, multiplied by a vector u, gives v × u.
        /// </summary>
        public static Matrix3By3 CrossProductEquivalentMatrix(Cartesian vector)
        {
            return new Matrix3By3(0.0, -vector.Z, vector.Y,
                                  vector.Z, 0.0, -vector.X,
                                  -vector.Y, vector.X, 0.0);
        }

        /// <summary>Gets the transpose.</summary>
        public Matrix3By3 Transpose()
        {
            return new Matrix3By3(m_m11, m_m21, m_m31, m_m12, m_m22, m_m32, m_m13, m_m23, m_m33);
        }

        /// <summary>Gets the inverse, through the adjugate and the determinant.</summary>
        public Matrix3By3 Invert()
        {
            double c11 = m_m22 * m_m33 - m_m23 * m_m32;
            double c12 = m_m23 * m_m31 - m_m21 * m_m33;
            double c13 = m_m21 * m_m32 - m_m22 * m_m31;
            double det = m_m11 * c11 + m_m12 * c12 + m_m13 * c13;
            double f = 1.0 / det;
            return new Matrix3By3(
                c11 * f, (m_m13 * m_m32 - m_m12 * m_m33) * f, (m_m12 * m_m23 - m_m13 * m_m22) * f,
                c12 * f, (m_m11 * m_m33 - m_m13 * m_m31) * f, (m_m13 * m_m21 - m_m11 * m_m23) * f,
                c13 * f, (m_m12 * m_m31 - m_m11 * m_m32) * f, (m_m11 * m_m22 - m_m12 * m_m21) * f);
        }

        /// <summary>Multiplies this matrix by another (this × other).</summary>
        public Matrix3By3 Multiply(Matrix3By3 other)
        {
            return new Matrix3By3(
                m_m11 * other.m_m11 + m_m12 * other.m_m21 + m_m13 * other.m_m31,
                m_m11 * other.m_m12 + m_m12 * other.m_m22 + m_m13 * other.m_m32,
                m_m11 * other.m_m13 + m_m12 * other.m_m23 + m_m13 * other.m_m33,
                m_m21 * other.m_m11 + m_m22 * other.m_m21 + m_m23 * other.m_m31,
                m_m21 * other.m_m12 + m_m22 * other.m_m22 + m_m23 * other.m_m32,
                m_m21 * other.m_m13 + m_m22 * other.m_m23 + m_m23 * other.m_m33,
                m_m31 * other.m_m11 + m_m32 * other.m_m21 + m_m33 * other.m_m31,
                m_m31 * other.m_m12 + m_m32 * other.m_m22 + m_m33 * other.m_m32,
                m_m31 * other.m_m13 + m_m32 * other.m_m23 + m_m33 * other.m_m33);
        }

        /// <summary>Multiplies this matrix by the matrix of an elementary rotation (this × rotation).</summary>
        public Matrix3By3 Multiply(ElementaryRotation rotation)
        {
            return Multiply(new Matrix3By3(rotation));
        }

        /// <summary>Multiplies this matrix by a column vector.</summary>
        public Cartesian Multiply(Cartesian vector)
        {
            return new Cartesian(
                m_m11 * vector.X + m_m12 * vector.Y + m_m13 * vector.Z,
                m_m21 * vector.X + m_m22 * vector.Y + m_m23 * vector.Z,
                m_m31 * vector.X + m_m32 * vector.Y + m_m33 * vector.Z);
        }

        /// <summary>Multiplies each element by a scalar.</summary>
        public Matrix3By3 Multiply(double scalar)
        {
            return new Matrix3By3(m_m11 * scalar, m_m12 * scalar, m_m13 * scalar,
                                  m_m21 * scalar, m_m22 * scalar, m_m23 * scalar,
                                  m_m31 * scalar, m_m32 * scalar, m_m33 * scalar);
        }

        /// <summary>Adds another matrix, element by element.</summary>
        public Matrix3By3 Add(Matrix3By3 other)
        {
            return new Matrix3By3(m_m11 + other.m_m11, m_m12 + other.m_m12, m_m13 + other.m_m13,
                                  m_m21 + other.m_m21, m_m22 + other.m_m22, m_m23 + other.m_m23,
                                  m_m31 + other.m_m31, m_m32 + other.m_m32, m_m33 + other.m_m33);
        }

        /// <summary>Subtracts another matrix, element by element.</summary>
        public Matrix3By3 Subtract(Matrix3By3 other)
        {
            return Add(other.Multiply(-1.0));
        }

        /// <summary>Multiplies two matrices.</summary>
        public static Matrix3By3 operator *(Matrix3By3 left, Matrix3By3 right)
        {
            return left.Multiply(right);
        }

        /// <summary>Multiplies a matrix by a column vector.</summary>
        public static Cartesian operator *(Matrix3By3 left, Cartesian right)
        {
            return left.Multiply(right);
        }

        /// <summary>Multiplies a matrix by a scalar.</summary>
        public static Matrix3By3 operator *(double left, Matrix3By3 right)
        {
            return right.Multiply(left);
        }

        /// <summary>Subtracts one matrix from another.</summary>
        public static Matrix3By3 operator -(Matrix3By3 left, Matrix3By3 right)
        {
            return left.Subtract(right);
        }

        /// <summary>Tells whether two matrices are exactly equal.</summary>
        public static bool operator ==(Matrix3By3 left, Matrix3By3 right)
        {
            return left.Equals(right);
        }

        /// <summary>Tells whether two matrices differ.</summary>
        public static bool operator !=(Matrix3By3 left, Matrix3By3 right)
        {
            return !left.Equals(right);
        }

        /// <inheritdoc/>
        public bool Equals(Matrix3By3 other)
        {
            return m_m11 == other.m_m11 && m_m12 == other.m_m12 && m_m13 == other.m_m13 &&
                   m_m21 == other.m_m21 && m_m22 == other.m_m22 && m_m23 == other.m_m23 &&
                   m_m31 == other.m_m31 && m_m32 == other.m_m32 && m_m33 == other.m_m33;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Matrix3By3 && Equals((Matrix3By3)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < 9; i++)
            {
                hash = hash * 31 + this[i / 3, i % 3].GetHashCode();
            }
            return hash;
        }

        /// <summary>Returns the elements row by row, separated by ", ".</summary>
        public override string ToString()
        {
            var builder = new StringBuilder(200);
            for (int i = 0; i < 9; i++)
            {
                if (i > 0)
                {
                    builder.Append(", ");
                }
                builder.Append(this[i / 3, i % 3].ToString(CultureInfo.CurrentCulture));
            }
            return builder.ToString();
        }
    }
}
