/*
 * Fits a position and velocity at one epoch to a list of timed Cartesian positions in metres,
 * under a two-body orbit model. The constructor seeds the state from Mathematical.Initial3. It
 * then repeats least-squares refits with Get_Next, each followed by Get_Sigma, which measures the
 * RMS position residual and sets or clears the YeZhi flag on every point. Get_Next skips flagged
 * points, so the two calls must alternate in that order. Afterwards the constructor stores sigma,
 * a propagated table for all observation times and Kepler elements at the epoch.
 */
using System;
using System.Diagnostics.Contracts;
using System.ComponentModel;
using VALLELOR.Foundation;

namespace Basic_Astrodynamics
{
    //初轨确定
    public class Initial_Orbit_Determination
    {
        //高精度初轨确定
        public Initial_Orbit_Determination(BindingList<Cartesian_CGI> Cartesian_BindingList)
        {
            int nSize = Cartesian_BindingList.Count;

            double[] x_mjd = new double[nSize];
            double[,] rrr = new double[3, nSize];

            for (int i = 0; i < nSize; i++)
            {
                x_mjd[i] = Cartesian_BindingList[i].Mjd_UTCG;
                rrr[0, i] = Cartesian_BindingList[i].X_Metre;
                rrr[1, i] = Cartesian_BindingList[i].Y_Metre;
                rrr[2, i] = Cartesian_BindingList[i].Z_Metre;
            }

            ////用短弧初轨确定法进行初轨确定
            int nCentralTime = nSize / 2;
            double[] ele = new double[10];
            // Initial3 starts from the middle observation (index 4 of 9 points) and may move it
            // through the ref argument, so the epoch is read from x_mjd only after the call.
            // Position components are read from ele indices 0, 3 and 6, and velocity from 1, 4 and
            // 7.
            Mathematical.Initial3(x_mjd, rrr, nSize, 3, ref nCentralTime, ref ele);
            m_Mjd_UTCG_Epoch0 = x_mjd[nCentralTime];
            m_R0 = new Matrix(new double[] { ele[0], ele[3], ele[6] });
            m_V0 = new Matrix(new double[] { ele[1], ele[4], ele[7] });
            
            // Each pass first copies R1/V1 into R0/V0, so R1/V1 must hold the seed; otherwise the
            // first pass would start from the fields' initial matrices.
            m_R1 = new Matrix(new double[] { ele[0], ele[3], ele[6] });
            m_V1 = new Matrix(new double[] { ele[1], ele[4], ele[7] });

            double landa1, landa2;

            int times_max = 20;

            //通过迭代获取最新轨道根数R1，V1
            for (int iii = 0; iii < nSize; iii++)
            {
                // All points start unflagged so the first Get_Next uses every observation; the
                // caller's list items keep whatever flags the last Get_Sigma call sets.
                Cartesian_BindingList[iii].YeZhi = false;
            }

            do
            {
                // k is an instance field starting at 0, so K ends as the number of passes run, at
                // most 20.
                k++;

                m_R0[0, 0] = m_R1[0, 0];
                m_R0[1, 0] = m_R1[1, 0];
                m_R0[2, 0] = m_R1[2, 0];

                m_V0[0, 0] = m_V1[0, 0];
                m_V0[1, 0] = m_V1[1, 0];
                m_V0[2, 0] = m_V1[2, 0];

                // Get_Next assigns new matrices to R1/V1, so R0/V0 still hold this pass's starting
                // state for the comparison below.
                Get_Next(Cartesian_BindingList, m_Mjd_UTCG_Epoch0, m_R0, m_V0, ref m_R1, ref m_V1);
                // Flags the outliers of this fit, so the next pass leaves them out.
                Get_Sigma(m_Mjd_UTCG_Epoch0, m_R1, m_V1, Cartesian_BindingList);

                // Both values are squared changes, so the 0.0001 limit means about 0.01 m in
                // position and 0.01 m/s in velocity; the loop ends once both are at or below it,
                // or after 20 passes.
                landa1 = Math.Pow((m_R0[0, 0] - m_R1[0, 0]), 2) + Math.Pow((m_R0[1, 0] - m_R1[1, 0]), 2) + Math.Pow((m_R0[2, 0] - m_R1[2, 0]), 2);

                landa2 = Math.Pow((m_V0[0, 0] - m_V1[0, 0]), 2) + Math.Pow((m_V0[1, 0] - m_V1[1, 0]), 2) + Math.Pow((m_V0[2, 0] - m_V1[2, 0]), 2);

            } while ((landa1 > 0.0001 || landa2 > 0.0001) && k < times_max);

            //计算其均方根误差
            sigma = Get_Sigma(m_Mjd_UTCG_Epoch0, m_R0, m_V0, Cartesian_BindingList);


            // The closing Get_Sigma call, the table and the Kepler elements all use R0/V0, the
            // state at the start of the last pass; that call also rewrites every flag once more.
            double[] Dt_mjd_All = new double[nSize];
            for (int j = 0; j < nSize; j++)
            {
                Dt_mjd_All[j] = Cartesian_BindingList[j].Mjd_UTCG;
            }

            Orbit_Computer.RV1_2_RV2_TwoBody(m_Mjd_UTCG_Epoch0, m_R0, m_V0, Dt_mjd_All, ref m_xyz_dxdydz);

            Orbit_Computer.RV2Kepler(m_Mjd_UTCG_Epoch0, m_R0, m_V0, ref ele_Kepler);
        }

        //通过最小二乘法计算最新轨道根数
        public static void Get_Next(BindingList<Cartesian_CGI> Cartesian, double Mjd, Matrix R0,
                          Matrix V0, ref Matrix R1, ref Matrix V1)
        {
            // Fits position_i = f_i·R1 + g_i·V1 on each axis by least squares over unflagged
            // points: a, b and c are Σfg, Σg² and Σf²; l, p and q are Σf·x, y, z; r, s and t are
            // Σg·x, y, z.
            double a = 0, c = 0, b = 0, l = 0, p = 0, q = 0, r = 0, s = 0, t = 0;

            double[] kepler = new double[10];

            Orbit_Computer.RV2Kepler(Mjd, R0, V0, ref kepler);


            // n (element 1 of the RV2Kepler output), |R0| and R0·V0 come from the starting state
            // once, so every point's f and g use the same reference orbit.
            double n = kepler[1];

            double r0 = R0.Module(0);
            double k = Matrix.Dot(R0, V0);

            int nSize = Cartesian.Count;

            double[] Diff_t1 = new double[nSize];
            double[] f = new double[nSize];
            double[] g = new double[nSize];

            for (int i = 0; i < nSize; i++)
            {
                if (Cartesian[i].YeZhi == false)
                {
                    // The offset is converted from days to seconds and is negative for points
                    // before the epoch.
                    Diff_t1[i] = (Cartesian[i].Mjd_UTCG - Mjd) * 86400;

                    double tao1 = Diff_t1[i];
                    double tf = 0;
                    double tg = 0;

                    Orbit_Computer.Get_fg_K(n, r0, k, tao1, ref tf, ref tg);

                    f[i] = tf;
                    g[i] = tg;

                    a = a + f[i] * g[i];
                    b = b + g[i] * g[i];
                    c = c + f[i] * f[i];

                    l = l + f[i] * Cartesian[i].X_Metre;
                    p = p + f[i] * Cartesian[i].Y_Metre;
                    q = q + f[i] * Cartesian[i].Z_Metre;

                    r = r + g[i] * Cartesian[i].X_Metre;
                    s = s + g[i] * Cartesian[i].Y_Metre;
                    t = t + g[i] * Cartesian[i].Z_Metre;
                }

            }

            R1 = new Matrix(3, 1);
            V1 = new Matrix(3, 1);

            // Cramer's rule on [c a; a b]·[R; V] = [l; r]. Example: f = 1, 1; g = 0, 1; x = 7, 9
            // give a = 1, b = 1, c = 2 and determinant 1, so R = 16 − 9 = 7 and V = 18 − 16 = 2.
            // With fewer than two unflagged points, or with proportional f and g, cb − a² is zero
            // and the results are NaN or infinite.
            R1[0, 0] = (b * l - a * r) / (c * b - a * a);
            R1[1, 0] = (b * p - a * s) / (c * b - a * a);
            R1[2, 0] = (b * q - a * t) / (c * b - a * a);
            V1[0, 0] = (c * r - a * l) / (c * b - a * a);
            V1[1, 0] = (c * s - a * p) / (c * b - a * a);
            V1[2, 0] = (c * t - a * q) / (c * b - a * a);
        }

        //计算均方根误差
        public static double Get_Sigma(double Mjd, Matrix R0, Matrix V0, BindingList<Cartesian_CGI> Cartesian)
        {
            // Each point is predicted by two-body propagation of the R0/V0 Kepler set to its own
            // time and is compared by position only.
            double sigma_i = 0d, dxyz_ = 0d;
            double[] kepler = new double[10];
            double[] kep2 = new double[10];

            Orbit_Computer.RV2Kepler(Mjd, R0, V0, ref kepler);

            int n = Cartesian.Count;

            for (int i = 0; i < n; i++)
            {

                Orbit_Computer.Kepler1_2_Kepler2_TwoBody(kepler, Cartesian[i].Mjd_UTCG, ref kep2);

                Matrix R0_Next = new Matrix(3, 1);
                Matrix V0_Next = new Matrix(3, 1);

                double aa = 0d;
                Orbit_Computer.Kepler2RV(kep2, ref aa, ref R0_Next, ref V0_Next);

                sigma_i = sigma_i + (R0_Next[0, 0] - Cartesian[i].X_Metre) * (R0_Next[0, 0] - Cartesian[i].X_Metre) + (R0_Next[1, 0] - Cartesian[i].Y_Metre) * (R0_Next[1, 0] - Cartesian[i].Y_Metre) + (R0_Next[2, 0] - Cartesian[i].Z_Metre) * (R0_Next[2, 0] - Cartesian[i].Z_Metre);
            }
            // The RMS covers every point, flagged or not: squared misses summing to 250 m² over 10
            // points give 5 m, and an empty list gives NaN.
            double sigma = Math.Sqrt(sigma_i / n);

            // Residuals are not stored, so this pass propagates again. It rewrites every flag, so
            // a previously flagged point is cleared once it fits.
            for (int i = 0; i < n; i++)
            {

                Orbit_Computer.Kepler1_2_Kepler2_TwoBody(kepler, Cartesian[i].Mjd_UTCG, ref kep2);

                Matrix R0_Next = new Matrix(3, 1);
                Matrix V0_Next = new Matrix(3, 1);

                double aa = 0d;
                Orbit_Computer.Kepler2RV(kep2, ref aa, ref R0_Next, ref V0_Next);

                dxyz_ = (R0_Next[0, 0] - Cartesian[i].X_Metre) * (R0_Next[0, 0] - Cartesian[i].X_Metre) +
                        (R0_Next[1, 0] - Cartesian[i].Y_Metre) * (R0_Next[1, 0] - Cartesian[i].Y_Metre) +
                        (R0_Next[2, 0] - Cartesian[i].Z_Metre) * (R0_Next[2, 0] - Cartesian[i].Z_Metre);

                // With sigma = 5 m, a point is flagged only if it misses by more than 50 m; a miss
                // of exactly 50 m stays unflagged.
                if (Math.Sqrt(dxyz_) > 10.0 * sigma)
                {
                    Cartesian[i].YeZhi = true;
                }
                else
                {
                    Cartesian[i].YeZhi = false;
                }
            }

            return sigma;
        }



        private double sigma;
        private double m_Mjd_UTCG_Epoch0;
        private double[] ele_Kepler = new double[10];


        private Matrix m_R0 = new Matrix(3, 1);
        private Matrix m_V0 = new Matrix(3, 1);

        private Matrix m_R1 = new Matrix(3, 1);
        private Matrix m_V1 = new Matrix(3, 1);

        private int k = 0;

        private double[,] m_xyz_dxdydz = new double[10000, 7];

        /// <summary>
        /// None of these setters recalculates anything; for example, assigning R0 leaves Sigma,
        /// Kepler_INS and this table unchanged.
        /// </summary>
        public double[,] Xyz_dxdydz
        {
            get { return m_xyz_dxdydz; }
            set { m_xyz_dxdydz = value; }
        }

        public double Sigma
        {
            get { return sigma; }
            set { sigma = value; }
        }

        public double[] Kepler_INS
        {
            get { return ele_Kepler; }
            set { ele_Kepler = value; }
        }

        public double Mjd_UTCG_Epoch0
        {
            get { return m_Mjd_UTCG_Epoch0; }
            set { m_Mjd_UTCG_Epoch0 = value; }
        }

        public Matrix R0
        {
            get { return m_R0; }
            set { m_R0 = value; }
        }

        public Matrix V0
        {
            get { return m_V0; }
            set { m_V0 = value; }
        }

        public Matrix R1
        {
            get { return m_R1; }
            set { m_R1 = value; }
        }

        public Matrix V1
        {
            get { return m_V1; }
            set { m_V1 = value; }
        }

        public int K
        {
            get { return k; }
            set { k = value; }
        }
    }
}
