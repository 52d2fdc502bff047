/*
 * Solves linear systems by factoring a matrix once in the constructor and then substituting. The
 * LU factorization handles square systems. The Householder QR factorization gives least-squares
 * solutions for tall matrices and least-norm solutions for wide ones. Each Solve first checks for
 * an exactly zero diagonal and throws if it finds one. The matrix overloads go through
 * SolveColumns, which solves one column of B at a time.
 */
using System;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// LU decomposition with partial pivoting of a square matrix, P A = L U, used to solve
    /// A x = b.
    /// </summary>
    internal sealed class LUDecomposition
    {
        /// <summary>
        /// Holds L strictly below the diagonal, with its unit diagonal implied, and U on and above
        /// it. Rows are stored in their pivoted order.
        /// </summary>
        private readonly double[][] m_lu;
        /// <summary>
        /// m_pivot[i] is the row of the input matrix that now sits at row i.
        /// </summary>
        private readonly int[] m_pivot;
        private readonly int m_n;

        /// <summary>Decomposes the square matrix <paramref name="matrix"/>.</summary>
        public LUDecomposition(DenseMatrix matrix)
        {
            m_n = matrix.RowDimension;
            m_lu = new double[m_n][];
            m_pivot = new int[m_n];
            for (int i = 0; i < m_n; ++i)
            {
                m_lu[i] = new double[m_n];
                for (int j = 0; j < m_n; ++j)
                    m_lu[i][j] = matrix[i, j];
                m_pivot[i] = i;
            }

            for (int k = 0; k < m_n; ++k)
            {
                // Picks the row with the largest magnitude in column k. The test is a strict >, so
                // on a tie the earlier row is kept.
                int p = k;
                for (int i = k + 1; i < m_n; ++i)
                {
                    if (Math.Abs(m_lu[i][k]) > Math.Abs(m_lu[p][k]))
                        p = i;
                }
                if (p != k)
                {
                    // Swaps whole row arrays and their pivot entries together, so Solve can apply
                    // the same permutation to b.
                    double[] row = m_lu[p]; m_lu[p] = m_lu[k]; m_lu[k] = row;
                    int index = m_pivot[p]; m_pivot[p] = m_pivot[k]; m_pivot[k] = index;
                }
                // Every entry in this column from k down is zero, so there is nothing to
                // eliminate. IsSingular will report this diagonal later.
                if (m_lu[k][k] == 0.0)
                    continue;
                for (int i = k + 1; i < m_n; ++i)
                {
                    // Stores the multiplier in the eliminated slot, which builds L in place. For
                    // example, [[1,2],[3,4]] swaps rows, giving multiplier 1/3 and row 2 − 4/3 =
                    // 2/3, so U is [[3,4],[0,2/3]].
                    double factor = m_lu[i][k] /= m_lu[k][k];
                    for (int j = k + 1; j < m_n; ++j)
                        m_lu[i][j] -= factor * m_lu[k][j];
                }
            }
        }

        /// <summary>Gets whether the matrix is singular.</summary>
        public bool IsSingular
        {
            get
            {
                // Uses an exact zero test, so nearly singular matrices still pass.
                for (int i = 0; i < m_n; ++i)
                {
                    if (m_lu[i][i] == 0.0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>Solves A x = b.</summary>
        public double[] Solve(double[] vectorB)
        {
            if (IsSingular)
                throw new InvalidOperationException("The matrix is singular.");

            var x = new double[m_n];
            // Applies P to b. With the example above and b = [5,11], this gives [11,5].
            for (int i = 0; i < m_n; ++i)
                x[i] = vectorB[m_pivot[i]];
            // Forward substitution through L needs no division because L has a unit diagonal. In
            // the example, x1 becomes 5 − 11/3 = 4/3.
            for (int i = 0; i < m_n; ++i)
            {
                for (int j = 0; j < i; ++j)
                    x[i] -= m_lu[i][j] * x[j];
            }
            // Back substitution through U. In the example, x1 = (4/3)/(2/3) = 2 and x0 = (11 −
            // 8)/3 = 1.
            for (int i = m_n - 1; i >= 0; --i)
            {
                for (int j = i + 1; j < m_n; ++j)
                    x[i] -= m_lu[i][j] * x[j];
                x[i] /= m_lu[i][i];
            }
            return x;
        }

        /// <summary>Solves A X = B, column by column.</summary>
        public DenseMatrix Solve(DenseMatrix matrixB)
        {
            return SolveColumns(matrixB, m_n, m_n, Solve);
        }

        /// <summary>
        /// rows is the length of each column read from B, and unknowns is the length of each
        /// solution. The one column buffer is refilled for every column, so solve must finish with
        /// it before returning.
        /// </summary>
        internal static DenseMatrix SolveColumns(DenseMatrix matrixB, int rows, int unknowns, Func<double[], double[]> solve)
        {
            var result = new DenseMatrix(unknowns, matrixB.ColumnDimension);
            var column = new double[rows];
            for (int j = 0; j < matrixB.ColumnDimension; ++j)
            {
                for (int i = 0; i < rows; ++i)
                    column[i] = matrixB[i, j];
                double[] x = solve(column);
                for (int i = 0; i < unknowns; ++i)
                    result[i, j] = x[i];
            }
            return result;
        }
    }

    /// <summary>
    /// Householder QR decomposition of a matrix, used to solve A x = b in the least-squares
    /// sense when A has more rows than columns, and for the least-norm solution when it has
    /// fewer.
    /// </summary>
    internal sealed class QRDecomposition
    {
        /// <summary>
        /// Holds the Householder vectors on and below the diagonal and R strictly above it. The
        /// diagonal of R is kept separately in m_diagonal.
        /// </summary>
        private readonly double[][] m_qr;
        private readonly double[] m_diagonal;
        private readonly int m_rows;
        private readonly int m_columns;
        private readonly bool m_transposed;

        /// <summary>Decomposes <paramref name="matrix"/>, or its transpose when it is wider than tall.</summary>
        public QRDecomposition(DenseMatrix matrix)
        {
            // A wide matrix is stored transposed, so the stored factor always has at least as many
            // rows as columns.
            m_transposed = matrix.RowDimension < matrix.ColumnDimension;
            m_rows = m_transposed ? matrix.ColumnDimension : matrix.RowDimension;
            m_columns = m_transposed ? matrix.RowDimension : matrix.ColumnDimension;
            m_qr = new double[m_rows][];
            for (int i = 0; i < m_rows; ++i)
            {
                m_qr[i] = new double[m_columns];
                for (int j = 0; j < m_columns; ++j)
                    m_qr[i][j] = m_transposed ? matrix[j, i] : matrix[i, j];
            }

            m_diagonal = new double[m_columns];
            for (int k = 0; k < m_columns; ++k)
            {
                double norm = 0.0;
                // Accumulates the norm of column k from row k down, using Hypot so that squares
                // cannot overflow.
                for (int i = k; i < m_rows; ++i)
                    norm = Hypot(norm, m_qr[i][k]);
                if (norm != 0.0)
                {
                    // Gives the norm the sign of the diagonal entry, so adding 1 below adds two
                    // like-signed values instead of cancelling.
                    if (m_qr[k][k] < 0.0)
                        norm = -norm;
                    for (int i = k; i < m_rows; ++i)
                        m_qr[i][k] /= norm;
                    // After scaling, the vector's leading entry lies between 1 and 2, and it
                    // serves as the divisor of the reflection.
                    m_qr[k][k] += 1.0;
                    for (int j = k + 1; j < m_columns; ++j)
                    {
                        double s = 0.0;
                        for (int i = k; i < m_rows; ++i)
                            s += m_qr[i][k] * m_qr[i][j];
                        // Reflects each later column with I − v vᵀ / v_k.
                        s = -s / m_qr[k][k];
                        for (int i = k; i < m_rows; ++i)
                            m_qr[i][j] += s * m_qr[i][k];
                    }
                }
                // R's diagonal is −norm. An all-zero column leaves 0 here, which IsFullRank treats
                // as rank deficient.
                m_diagonal[k] = -norm;
            }
        }

        /// <summary>Gets whether R, and so the matrix, has full rank.</summary>
        public bool IsFullRank
        {
            get
            {
                foreach (double d in m_diagonal)
                {
                    if (d == 0.0)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Solves A x = b: the least-squares solution when A is taller than wide, the least-norm
        /// solution when it is wider than tall.
        /// </summary>
        public double[] Solve(double[] vectorB)
        {
            if (!IsFullRank)
                throw new InvalidOperationException("The matrix is rank deficient.");

            if (!m_transposed)
            {
                // x = R^-1 Q^T b.
                var y = (double[])vectorB.Clone();
                // Only the first m_columns entries of Qᵀb are used by the back substitution below.
                ApplyQTranspose(y);
                var x = new double[m_columns];
                for (int k = m_columns - 1; k >= 0; --k)
                {
                    double s = y[k];
                    for (int j = k + 1; j < m_columns; ++j)
                        s -= m_qr[k][j] * x[j];
                    x[k] = s / m_diagonal[k];
                }
                return x;
            }
            else
            {
                // A^T = Q R, so A = R^T Q^T and the least-norm solution is x = Q R^-T b.
                var z = new double[m_rows];
                // Forward substitution with Rᵀ, reading R's upper triangle as m_qr[j][k].
                for (int k = 0; k < m_columns; ++k)
                {
                    double s = vectorB[k];
                    for (int j = 0; j < k; ++j)
                        s -= m_qr[j][k] * z[j];
                    z[k] = s / m_diagonal[k];
                }
                // The entries of z beyond m_columns stay zero, so Q z gives the solution of
                // smallest norm.
                ApplyQ(z);
                return z;
            }
        }

        /// <summary>Solves A X = B, column by column.</summary>
        public DenseMatrix Solve(DenseMatrix matrixB)
        {
            // In the transposed case each column of B has m_columns entries and each solution has
            // m_rows entries.
            return m_transposed
                ? LUDecomposition.SolveColumns(matrixB, m_columns, m_rows, Solve)
                : LUDecomposition.SolveColumns(matrixB, m_rows, m_columns, Solve);
        }

        private void ApplyQTranspose(double[] v)
        {
            for (int k = 0; k < m_columns; ++k)
                Reflect(k, v);
        }

        private void ApplyQ(double[] v)
        {
            // Q applies the reflections in the reverse of the order used by Qᵀ.
            for (int k = m_columns - 1; k >= 0; --k)
                Reflect(k, v);
        }

        private void Reflect(int k, double[] v)
        {
            // A zero leading entry marks a column whose norm was zero, and no reflection was built
            // for it.
            if (m_qr[k][k] == 0.0)
                return;
            double s = 0.0;
            for (int i = k; i < m_rows; ++i)
                s += m_qr[i][k] * v[i];
            s = -s / m_qr[k][k];
            for (int i = k; i < m_rows; ++i)
                v[i] += s * m_qr[i][k];
        }

        /// <summary>
        /// Scales by the larger magnitude before squaring. For example, with a = 3 and b = 4 the
        /// ratio is 0.75, giving 4·√1.5625 = 5.
        /// </summary>
        private static double Hypot(double a, double b)
        {
            double absA = Math.Abs(a), absB = Math.Abs(b);
            if (absA > absB)
            {
                double ratio = absB / absA;
                return absA * Math.Sqrt(1.0 + ratio * ratio);
            }
            if (absB == 0.0)
                return 0.0;
            double r = absA / absB;
            return absB * Math.Sqrt(1.0 + r * r);
        }
    }
}
