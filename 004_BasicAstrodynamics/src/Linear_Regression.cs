/*
 * Fits coefficients by weighted least squares. Regress sums the weighted normal equations over the
 * observations, inverts them with the private Gauss-Jordan routine, then derives the coefficients,
 * residuals, weighted standard deviation and scaled covariance. Only a successful Regress replaces
 * the stored results, so after a false return the properties still hold the previous fit, or null
 * and zero if there was none.
 */
using System;

namespace Mytest
{
    /// <summary>
    /// Weighted linear least squares Y ≈ X·C: rows of X are observations, columns the unknowns.
    /// </summary>
    public class Linear_Regression
    {
        private double[] m_C;
        private double[] m_Residuals;
        private double[,] m_V;
        private double m_StandardDeviation;

        /// <summary>Fitted coefficients.</summary>
        public double[] C { get { return m_C; } }

        /// <summary>Residuals Y - X·C, one per observation.</summary>
        public double[] Residuals { get { return m_Residuals; } }

        /// <summary>Covariance of the coefficients, σ²·(XᵀWX)⁻¹.</summary>
        public double[,] VarianceMatrix { get { return m_V; } }

        /// <summary>σ = sqrt(Σ w·r² / (N - M)).</summary>
        public double StandardDeviation { get { return m_StandardDeviation; } }

        /// <summary>
        /// Solves the normal equations (XᵀWX)·C = XᵀWY. Returns false when they are singular or
        /// there are no more observations than unknowns.
        /// </summary>
        public bool Regress(double[] Y, double[,] X, double[] W)
        {
            int N = X.GetLength(0), M = X.GetLength(1);
            // N - M divides the residual sum for σ², so at least one spare observation is needed;
            // a straight line (M = 2) needs three points, giving σ² = rss / 1.
            if (N <= M) return false;
            double[,] A = new double[M, M];
            double[] b = new double[M];
            // One pass over the observations accumulates A = XᵀWX and b = XᵀWY; Y and W must have
            // at least N entries.
            for (int k = 0; k < N; k++)
            {
                for (int i = 0; i < M; i++)
                {
                    double wx = W[k] * X[k, i];
                    b[i] += wx * Y[k];
                    for (int j = 0; j < M; j++) A[i, j] += wx * X[k, j];
                }
            }
            // The inverse serves twice: it gives C here and, after scaling, the covariance.
            double[,] V = Invert(A);
            if (V == null) return false;
            m_C = new double[M];
            for (int i = 0; i < M; i++)
                for (int j = 0; j < M; j++) m_C[i] += V[i, j] * b[j];
            m_Residuals = new double[N];
            double rss = 0;
            for (int k = 0; k < N; k++)
            {
                double y = 0;
                for (int j = 0; j < M; j++) y += X[k, j] * m_C[j];
                m_Residuals[k] = Y[k] - y;
                rss += W[k] * m_Residuals[k] * m_Residuals[k];
            }
            // Example: a weighted residual sum of 4 with N = 6 and M = 2 gives σ² = 1 and σ = 1.
            double sigma2 = rss / (N - M);
            m_StandardDeviation = Math.Sqrt(sigma2);
            for (int i = 0; i < M; i++)
                for (int j = 0; j < M; j++) V[i, j] *= sigma2;
            m_V = V;
            return true;
        }

        /// <summary>Gauss-Jordan inverse with partial pivoting; null if singular.</summary>
        private static double[,] Invert(double[,] A)
        {
            int n = A.GetLength(0);
            // Works on a copy, so the caller's matrix is left unchanged; inv starts as the
            // identity and receives every row operation applied to a.
            double[,] a = (double[,])A.Clone();
            double[,] inv = new double[n, n];
            for (int i = 0; i < n; i++) inv[i, i] = 1;
            for (int c = 0; c < n; c++)
            {
                int p = c;
                for (int r = c + 1; r < n; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                // Only an exactly zero pivot counts as singular; a tiny pivot still proceeds.
                if (a[p, c] == 0) return null;
                for (int j = 0; j < n; j++)
                {
                    double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t;
                    t = inv[c, j]; inv[c, j] = inv[p, j]; inv[p, j] = t;
                }
                double d = a[c, c];
                for (int j = 0; j < n; j++) { a[c, j] /= d; inv[c, j] /= d; }
                // Clears column c from every other row, above as well as below, so a ends as the
                // identity and inv as A⁻¹.
                for (int r = 0; r < n; r++)
                {
                    if (r == c || a[r, c] == 0) continue;
                    double f = a[r, c];
                    for (int j = 0; j < n; j++) { a[r, j] -= f * a[c, j]; inv[r, j] -= f * inv[c, j]; }
                }
            }
            return inv;
        }
    }
}
