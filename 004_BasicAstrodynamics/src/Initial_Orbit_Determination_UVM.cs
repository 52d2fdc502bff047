/*
 * Estimates a satellite's position and velocity at a single epoch from one ground station's
 * azimuth, elevation and range measurements, then derives orbital elements from that state. The
 * constructor does all the work through CGJS. It converts the measurements and builds a
 * line-of-sight frame for each point. A cubic fit of the true-of-date positions gives a starting
 * state. That state is then refined by weighted least squares, in which Get_FG, Get_A and the
 * weighting methods rebuild the shared f, g, A and W arrays on every pass. Results are read
 * afterwards through the properties.
 */
using System;

using Mytest;

namespace Basic_Astrodynamics
{
    public class Initial_Orbit_Determination_UVM
    {
        /// <summary>
        /// Refers to the caller's array itself, whose angle and range columns CGJS rescales in
        /// place.
        /// </summary>
        private double[,] m_Dots_TAER_Rad_Metre = null;
        int Actual_Num = 0;
        Facility fac = null;
        double[] m_Mjd_UTCG = null;
        //测站站心系坐标
        double[] m_Azimuth_Rad = null;
        double[] m_Elevation_Rad = null;
        double[] m_Range_Metre = null;
        double[] m_Range_Ae = null;
        //TAER-->XYZ_Tod
        double[] m_GMST_Rad = null;
        double[] m_LMST_Rad = null;
        double[] Xp = null;
        double[] Yp = null;
        /// <summary>
        /// Each observation time measured from the mid-span epoch, in units of EarthConstant.T.
        /// </summary>
        double[] m_Delta_Tau = null;
        //二体轨道根数计算
        double[] m_X_TOD_Ae = null;
        double[] m_Y_TOD_Ae = null;
        double[] m_Z_TOD_Ae = null;
        //求出的惯性系坐标
        double[,] m_xyz_dxdydz = null;

        //6个FG坐标的sin多项式拟合
        static int m = 4;//拟合的阶数
        /// <summary>
        /// Each array holds m fit coefficients, but only entries 0 and 1 are read later: position
        /// and rate at Delta_Tau = 0.
        /// </summary>
        double[] ax = new double[m];//X方向位置多项式系数
        double[] ay = new double[m];
        double[] az = new double[m];

        //多项式拟合求出的轨道根数及要素,单位Ae，Ae/tu
        double[] m_RV0_Ae = new double[6];

        //输出的轨道根数及要素,单位m，m/s
        double[] m_RV0 = new double[6];

        /// <summary>
        /// Midpoint of the first and last observation times. Both the epoch of the solved state and
        /// the time origin of Delta_Tau.
        /// </summary>
        double m_Mjd_UTCG_Ave = 0;
        double m_Mjd_UTCG_Epoch0 = 0;

        //迭代计算的次数
        int m_Count = 0;

        /// <summary>
        /// Radius, r·v and semi-major axis of the current state estimate, in Earth radii. Get_FG
        /// recomputes them on every pass.
        /// </summary>
        double r0, r0v0, a;
        double[,] R_Star = null;
        double[,] S_Star = null;
        double[,] Phi_Star = null;
        double[,] Rou_Star = null;
        double[,] A_Star = null;
        double[,] H_Star = null;
        double[] f = null;
        double[] g = null;
        /// <summary>
        /// Design matrix with three rows per observation (A_Star, H_Star, Rou_Star projections) and
        /// six columns for x, y, z, vx, vy, vz.
        /// </summary>
        double[,] A = null;

        /// <summary>
        /// G holds the measured projections and W one weight per row of A. Both use the same 3·i,
        /// 3·i+1, 3·i+2 row order.
        /// </summary>
        double[] G = null;
        double[] W = null;
        /// <summary>
        /// Per-component weights, shared by every observation and normalised so they sum to 1.
        /// </summary>
        double[] Wj = null;
        double[] S2j = null;
        double Sigma = 0;

        double position_error = 0;
        double velocity_error = 0;
        double[] dele = new double[6];
        double[] ele, elek, elem;


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="Datas_TAER">测量数据,需要按照一圈一次出入的原则分割,且至少要4天</param>
        /// <param name="Datas_Num">有多少组跟踪数据</param>
        /// <param name="LLA_Double">站心位置</param>
        public Initial_Orbit_Determination_UVM(double[,] Datas_TAER, int Datas_Num, double[] LLA_Double)
        {
            // Column 0 is read as MJD UTC, columns 1 and 2 as azimuth and elevation in degrees,
            // and column 3 as range in kilometres.
            CGJS(Datas_TAER, Datas_Num, LLA_Double);
        }
        public Initial_Orbit_Determination_UVM(double[,] Datas_TAER, int Datas_Num, Facility fac)
        {
            CGJS(Datas_TAER, Datas_Num, fac.LLA_Double);
        }
        /// <summary>
        /// Uses every row of the array as an observation.
        /// </summary>
        public Initial_Orbit_Determination_UVM(double[,] Datas_TAER, Facility fac)
        {
            CGJS(Datas_TAER, Datas_TAER.GetLength(0), fac.LLA_Double);
        }
        private void CGJS(double[,] Datas_TAER, int Num, double[] LLA_Double)
        {
            Actual_Num = Num;
            m_Mjd_UTCG = new double[Actual_Num];
            m_Azimuth_Rad = new double[Actual_Num];
            m_Elevation_Rad = new double[Actual_Num];
            m_Range_Metre = new double[Actual_Num];
            m_Range_Ae = new double[Actual_Num];
            m_Delta_Tau = new double[Actual_Num];
            m_GMST_Rad = new double[Actual_Num];
            m_LMST_Rad = new double[Actual_Num];
            Xp = new double[Actual_Num];
            Yp = new double[Actual_Num];
            m_X_TOD_Ae = new double[Actual_Num];
            m_Y_TOD_Ae = new double[Actual_Num];
            m_Z_TOD_Ae = new double[Actual_Num];
            m_xyz_dxdydz = new double[Actual_Num, 7];
            R_Star = new double[Actual_Num, 3];
            S_Star = new double[Actual_Num, 3];
            Phi_Star = new double[Actual_Num, 3];
            Rou_Star = new double[Actual_Num, 3];
            A_Star = new double[Actual_Num, 3];
            H_Star = new double[Actual_Num, 3];
            f = new double[Actual_Num];
            g = new double[Actual_Num];
            A = new double[Actual_Num * 3, 6];

            G = new double[Actual_Num * 3];
            W = new double[Actual_Num * 3];
            Wj = new double[3];
            S2j = new double[3];

            fac = new Facility(LLA_Double[0], LLA_Double[1], LLA_Double[2]);
            // The unit conversion below writes back into Datas_TAER, so the caller sees radians
            // and metres afterwards.
            m_Dots_TAER_Rad_Metre = Datas_TAER;
            for (int i = 0; i < Actual_Num; i++)
            {
                m_Mjd_UTCG[i] = m_Dots_TAER_Rad_Metre[i, 0];
                m_Dots_TAER_Rad_Metre[i, 1] = m_Dots_TAER_Rad_Metre[i, 1] * Mathematical.RadPerDeg;
                m_Dots_TAER_Rad_Metre[i, 2] = m_Dots_TAER_Rad_Metre[i, 2] * Mathematical.RadPerDeg;
                m_Dots_TAER_Rad_Metre[i, 3] = m_Dots_TAER_Rad_Metre[i, 3] * 1e3;
            }
            // Uses only the first and last rows. Example: times t0 and t0+4 days give an epoch of
            // t0+2, and a point at t0+1.5 then gets Delta_Tau = −43200/EarthConstant.T.
            m_Mjd_UTCG_Ave = (m_Mjd_UTCG[0] + m_Mjd_UTCG[Actual_Num - 1]) * 0.5;
            m_Mjd_UTCG_Epoch0 = m_Mjd_UTCG_Ave;
            for (int i = 0; i < Actual_Num; i++)
            {
                m_Delta_Tau[i] = (m_Mjd_UTCG[i] - m_Mjd_UTCG_Ave) * 86400 / EarthConstant.T;
                m_Azimuth_Rad[i] = m_Dots_TAER_Rad_Metre[i, 1];
                m_Elevation_Rad[i] = m_Dots_TAER_Rad_Metre[i, 2];
                m_Range_Metre[i] = m_Dots_TAER_Rad_Metre[i, 3];
                m_Range_Ae[i] = m_Range_Metre[i] / EarthConstant.R;
                //求LMST
                m_GMST_Rad[i] = TimeAngle.iau_GST94(m_Mjd_UTCG[i]);
                // Local sidereal angle is GMST plus the station's east longitude. Polar motion is
                // not applied.
                m_LMST_Rad[i] = m_GMST_Rad[i] + fac.Longitude_Rad;
                Xp[i] = 0;
                Yp[i] = 0;
                double[] TAER = new double[] { m_Azimuth_Rad[i], m_Elevation_Rad[i], m_Range_Metre[i] };
                double[] xyz_tod = new double[3]; ;
                // The converted station-frame vector goes to true-of-date coordinates in metres
                // and is divided by EarthConstant.R for the polynomial fit.
                ITRS.Aer_Facility_2_TrueOfDate(TAER, m_Mjd_UTCG[i], fac.LLA_Double, ref xyz_tod);
                m_X_TOD_Ae[i] = xyz_tod[0] / EarthConstant.R;
                m_Y_TOD_Ae[i] = xyz_tod[1] / EarthConstant.R;
                m_Z_TOD_Ae[i] = xyz_tod[2] / EarthConstant.R;
                //求ax向量
                R_Star[i, 0] = Math.Cos(m_LMST_Rad[i]) * Math.Cos(fac.Latitude_Rad);
                R_Star[i, 1] = Math.Sin(m_LMST_Rad[i]) * Math.Cos(fac.Latitude_Rad);
                R_Star[i, 2] = Math.Sin(fac.Latitude_Rad);
                S_Star[i, 0] = -Math.Sin(m_LMST_Rad[i]);
                S_Star[i, 1] = Math.Cos(m_LMST_Rad[i]);
                S_Star[i, 2] = 0;
                Phi_Star[i, 0] = -Math.Cos(m_LMST_Rad[i]) * Math.Sin(fac.Latitude_Rad);
                Phi_Star[i, 1] = -Math.Sin(m_LMST_Rad[i]) * Math.Sin(fac.Latitude_Rad);
                Phi_Star[i, 2] = Math.Cos(fac.Latitude_Rad);
                // Rou_Star is the unit line of sight: sinE·up + cosE·sinA·east + cosE·cosA·north.
                Rou_Star[i, 0] = Math.Sin(m_Elevation_Rad[i]) * R_Star[i, 0] + Math.Cos(m_Elevation_Rad[i]) * Math.Sin(m_Azimuth_Rad[i]) * S_Star[i, 0] + Math.Cos(m_Elevation_Rad[i]) * Math.Cos(m_Azimuth_Rad[i]) * Phi_Star[i, 0];
                Rou_Star[i, 1] = Math.Sin(m_Elevation_Rad[i]) * R_Star[i, 1] + Math.Cos(m_Elevation_Rad[i]) * Math.Sin(m_Azimuth_Rad[i]) * S_Star[i, 1] + Math.Cos(m_Elevation_Rad[i]) * Math.Cos(m_Azimuth_Rad[i]) * Phi_Star[i, 1];
                Rou_Star[i, 2] = Math.Sin(m_Elevation_Rad[i]) * R_Star[i, 2] + Math.Cos(m_Elevation_Rad[i]) * Math.Sin(m_Azimuth_Rad[i]) * S_Star[i, 2] + Math.Cos(m_Elevation_Rad[i]) * Math.Cos(m_Azimuth_Rad[i]) * Phi_Star[i, 2];
                // H_Star lies in the vertical plane through the line of sight and is perpendicular
                // to it.
                H_Star[i, 0] = Math.Cos(m_Elevation_Rad[i]) * R_Star[i, 0] - Math.Sin(m_Elevation_Rad[i]) * Math.Sin(m_Azimuth_Rad[i]) * S_Star[i, 0] - Math.Sin(m_Elevation_Rad[i]) * Math.Cos(m_Azimuth_Rad[i]) * Phi_Star[i, 0];
                H_Star[i, 1] = Math.Cos(m_Elevation_Rad[i]) * R_Star[i, 1] - Math.Sin(m_Elevation_Rad[i]) * Math.Sin(m_Azimuth_Rad[i]) * S_Star[i, 1] - Math.Sin(m_Elevation_Rad[i]) * Math.Cos(m_Azimuth_Rad[i]) * Phi_Star[i, 1];
                H_Star[i, 2] = Math.Cos(m_Elevation_Rad[i]) * R_Star[i, 2] - Math.Sin(m_Elevation_Rad[i]) * Math.Sin(m_Azimuth_Rad[i]) * S_Star[i, 2] - Math.Sin(m_Elevation_Rad[i]) * Math.Cos(m_Azimuth_Rad[i]) * Phi_Star[i, 2];
                // A_Star is horizontal and perpendicular to the line of sight. With Rou_Star and
                // H_Star it forms an orthonormal triad.
                A_Star[i, 0] = Math.Cos(m_Azimuth_Rad[i]) * S_Star[i, 0] - Math.Sin(m_Azimuth_Rad[i]) * Phi_Star[i, 0];
                A_Star[i, 1] = Math.Cos(m_Azimuth_Rad[i]) * S_Star[i, 1] - Math.Sin(m_Azimuth_Rad[i]) * Phi_Star[i, 1];
                A_Star[i, 2] = Math.Cos(m_Azimuth_Rad[i]) * S_Star[i, 2] - Math.Sin(m_Azimuth_Rad[i]) * Phi_Star[i, 2];
                //求FG
                G[i * 3] = fac.DeltaR * Math.Sin(m_Azimuth_Rad[i]);
                G[i * 3 + 1] = fac.R0 * Math.Cos(m_Elevation_Rad[i]) + fac.DeltaR * Math.Cos(m_Azimuth_Rad[i]) * Math.Sin(m_Elevation_Rad[i]);
                G[i * 3 + 2] = m_Range_Metre[i] + fac.R0 * Math.Sin(m_Elevation_Rad[i]) - fac.DeltaR * Math.Cos(m_Azimuth_Rad[i]) * Math.Cos(m_Elevation_Rad[i]);
                G[i * 3] = G[i * 3] / EarthConstant.R;
                G[i * 3 + 1] = G[i * 3 + 1] / EarthConstant.R;
                G[i * 3 + 2] = G[i * 3 + 2] / EarthConstant.R;
            }
            //求二体轨道根数
            Mathematical.Polyfit(m_Delta_Tau, m_X_TOD_Ae, Actual_Num, ax, m);
            Mathematical.Polyfit(m_Delta_Tau, m_Y_TOD_Ae, Actual_Num, ay, m);
            Mathematical.Polyfit(m_Delta_Tau, m_Z_TOD_Ae, Actual_Num, az, m);
            m_RV0_Ae[0] = ax[0];
            m_RV0_Ae[1] = ay[0];
            m_RV0_Ae[2] = az[0];
            m_RV0_Ae[3] = ax[1];
            m_RV0_Ae[4] = ay[1];
            m_RV0_Ae[5] = az[1];
            m_RV0[0] = ax[0] * EarthConstant.R;
            m_RV0[1] = ay[0] * EarthConstant.R;
            m_RV0[2] = az[0] * EarthConstant.R;
            m_RV0[3] = ax[1] * EarthConstant.R / EarthConstant.T;
            m_RV0[4] = ay[1] * EarthConstant.R / EarthConstant.T;
            m_RV0[5] = az[1] * EarthConstant.R / EarthConstant.T;
            //迭代计算,最多10次
            int count = 0;
            double Sigma_Temp = 0;
            Linear_Regression L = new Linear_Regression();
            // Each pass rebuilds f, g and A from the latest state and solves G ≈ A·x. It stops
            // when the standard deviation changes by less than 1e-10 relatively, or once count
            // reaches 10. That allows up to 11 regressions.
            while (true)
            {
                Get_FG();
                Get_A();
                // Only the first pass weights by residuals of the fitted starting state. Later
                // passes use the regression residuals.
                if (count == 0)
                {
                    GetFirstW();
                }
                // Sigma_Temp keeps the previous pass's value so the relative change can be tested
                // after Regress.
                Sigma_Temp = Sigma;
                L.Regress(G, A, W);
                //求标准差
                Sigma = L.StandardDeviation;
                // The solution takes the column order of A, so it is position then velocity in
                // Earth radii and radii per time unit. Get_FG reads it on the next pass.
                m_RV0_Ae = L.C;
                if (Math.Abs((Sigma_Temp - Sigma) / Sigma_Temp) < 1e-10 || count >= 10)
                {
                    break;
                }
                // Reweighting happens after the stop test, so the final regression uses the
                // weights from the pass before it.
                GetW(L.Residuals);
                count++;
            }
            m_RV0[0] = m_RV0_Ae[0] * EarthConstant.R;
            m_RV0[1] = m_RV0_Ae[1] * EarthConstant.R;
            m_RV0[2] = m_RV0_Ae[2] * EarthConstant.R;
            m_RV0[3] = m_RV0_Ae[3] * EarthConstant.R / EarthConstant.T;
            m_RV0[4] = m_RV0_Ae[4] * EarthConstant.R / EarthConstant.T;
            m_RV0[5] = m_RV0_Ae[5] * EarthConstant.R / EarthConstant.T;
            double[] Mjd_UTCG = new double[Actual_Num];
            for (int k = 0; k < Actual_Num; k++)
            {
                Mjd_UTCG[k] = m_Mjd_UTCG[k];
            }
            Matrix X1 = new Matrix(3, 1);
            Matrix X2 = new Matrix(3, 1);
            X1[0, 0] = m_RV0[0];
            X1[1, 0] = m_RV0[1];
            X1[2, 0] = m_RV0[2];
            X2[0, 0] = m_RV0[3];
            X2[1, 0] = m_RV0[4];
            X2[2, 0] = m_RV0[5];
            // Propagates the solved epoch state under two-body motion to every observation time.
            // Each row of m_xyz_dxdydz receives the result.
            Orbit_Computer.RV1_2_RV2_TwoBody(m_Mjd_UTCG_Epoch0, X1, X2, Mjd_UTCG, ref m_xyz_dxdydz);
            m_Count = count;
            // Elements come from L.C, which is in Earth-radius units, not from the metre values in
            // m_RV0.
            ele = Orbit_Computer.GetEle_Kepler_Sat(L.C);
            // elek is filled before ele[5] is overwritten below, so it keeps the anomaly exactly
            // as GetEle_Kepler_Sat returned it.
            elek = new double[7];
            elek[0] = m_Mjd_UTCG_Ave;
            elek[1] = ele[0];
            elek[2] = ele[1];
            elek[3] = ele[2];
            elek[4] = ele[3];
            elek[5] = ele[4];
            elek[6] = ele[5];
            // GetEle_Kepler_Sat ends with the true anomaly; the averaging reads the mean anomaly.
            ele[5] = Orbit_Computer.True_Anomaly2Mean_Anomaly(ele[1], ele[5]);
            double[] new_ele_c = Orbit_Computer.Ins2MeanKeplerEle(ele);
            elem = new double[7];
            elem[0] = m_Mjd_UTCG_Ave;
            elem[1] = new_ele_c[0];
            elem[2] = new_ele_c[1];
            elem[3] = new_ele_c[2];
            elem[4] = new_ele_c[3];
            elem[5] = new_ele_c[4];
            elem[6] = new_ele_c[5];
            // Square root of the trace of the position (0–2) and velocity (3–5) blocks of the
            // regression covariance. They stay in the regression's Earth-radius units.
            position_error = Math.Sqrt(L.VarianceMatrix[0, 0] + L.VarianceMatrix[1, 1] + L.VarianceMatrix[2, 2]);
            velocity_error = Math.Sqrt(L.VarianceMatrix[3, 3] + L.VarianceMatrix[4, 4] + L.VarianceMatrix[5, 5]);
        }
        /// <summary>
        /// Computes the f and g coefficients that map the epoch state to each observation time,
        /// with r(τ) = f·r0 + g·v0 in units where μ = 1.
        /// </summary>
        private void Get_FG()
        {
            r0 = Math.Sqrt(m_RV0_Ae[0] * m_RV0_Ae[0] + m_RV0_Ae[1] * m_RV0_Ae[1] + m_RV0_Ae[2] * m_RV0_Ae[2]);
            r0v0 = m_RV0_Ae[0] * m_RV0_Ae[3] + m_RV0_Ae[1] * m_RV0_Ae[4] + m_RV0_Ae[2] * m_RV0_Ae[5];
            // Vis-viva with μ = 1. Example: r0 = 1.1 and speed² = 1/1.1 give a = 1/(1.818 − 0.909)
            // = 1.1, a circular orbit. If speed² ≥ 2/r0, a is infinite or negative and
            // Math.Sqrt(a) yields NaN.
            a = 1 / (2.0 / r0 - (m_RV0_Ae[3] * m_RV0_Ae[3] + m_RV0_Ae[4] * m_RV0_Ae[4] + m_RV0_Ae[5] * m_RV0_Ae[5]));
            for (int i = 0; i < Actual_Num; i++)
            {
                double r, rv;
                double deltaV;
                // deltaV is used as the eccentric-anomaly change over Delta_Tau[i]. Here r is a(1
                // − cos deltaV), not a radius.
                deltaV = Orbit_Computer.GetDeltaE_Ae_3(a, r0, r0v0, m_Delta_Tau[i]);
                r = a * (1 - Math.Cos(deltaV));
                rv = Math.Sqrt(a) * Math.Sin(deltaV);
                f[i] = 1 - r / r0;
                // g written through Kepler's equation: √a·r0·sinΔE + a·(r0·v0)·(1 − cosΔE), which
                // equals Δτ − a^1.5·(ΔE − sinΔE).
                g[i] = rv * r0 + r * r0v0;
            }
        }
        /// <summary>
        /// Each row pair holds f and g times the same projection vector. As a result, A·x
        /// reproduces the projection of f·r0 + g·v0 onto that direction.
        /// </summary>
        private void Get_A()
        {
            for (int i = 0; i < Actual_Num; i++)
            {
                A[i * 3, 0] = f[i] * A_Star[i, 0];
                A[i * 3, 1] = f[i] * A_Star[i, 1];
                A[i * 3, 2] = f[i] * A_Star[i, 2];
                A[i * 3, 3] = g[i] * A_Star[i, 0];
                A[i * 3, 4] = g[i] * A_Star[i, 1];
                A[i * 3, 5] = g[i] * A_Star[i, 2];
                A[i * 3 + 1, 0] = f[i] * H_Star[i, 0];
                A[i * 3 + 1, 1] = f[i] * H_Star[i, 1];
                A[i * 3 + 1, 2] = f[i] * H_Star[i, 2];
                A[i * 3 + 1, 3] = g[i] * H_Star[i, 0];
                A[i * 3 + 1, 4] = g[i] * H_Star[i, 1];
                A[i * 3 + 1, 5] = g[i] * H_Star[i, 2];
                A[i * 3 + 2, 0] = f[i] * Rou_Star[i, 0];
                A[i * 3 + 2, 1] = f[i] * Rou_Star[i, 1];
                A[i * 3 + 2, 2] = f[i] * Rou_Star[i, 2];
                A[i * 3 + 2, 3] = g[i] * Rou_Star[i, 0];
                A[i * 3 + 2, 4] = g[i] * Rou_Star[i, 1];
                A[i * 3 + 2, 5] = g[i] * Rou_Star[i, 2];
            }
        }
        /// <summary>
        /// Sums the squared residuals of the fitted starting state separately for the A, H and
        /// line-of-sight rows, then sets weights from them.
        /// </summary>
        private void GetFirstW()
        {
            double dx = 0, dy = 0, dz = 0;
            double temp = 0;
            for (int i = 0; i < Actual_Num; i++)
            {
                temp = A[i * 3, 0] * m_RV0_Ae[0] + A[i * 3, 1] * m_RV0_Ae[1] + A[i * 3, 2] * m_RV0_Ae[2] + A[i * 3, 3] * m_RV0_Ae[3] + A[i * 3, 4] * m_RV0_Ae[4] + A[i * 3, 5] * m_RV0_Ae[5] - G[i * 3];
                dx += temp * temp;
                temp = A[i * 3 + 1, 0] * m_RV0_Ae[0] + A[i * 3 + 1, 1] * m_RV0_Ae[1] + A[i * 3 + 1, 2] * m_RV0_Ae[2] + A[i * 3 + 1, 3] * m_RV0_Ae[3] + A[i * 3 + 1, 4] * m_RV0_Ae[4] + A[i * 3 + 1, 5] * m_RV0_Ae[5] - G[i * 3 + 1];
                dy += temp * temp;
                temp = A[i * 3 + 2, 0] * m_RV0_Ae[0] + A[i * 3 + 2, 1] * m_RV0_Ae[1] + A[i * 3 + 2, 2] * m_RV0_Ae[2] + A[i * 3 + 2, 3] * m_RV0_Ae[3] + A[i * 3 + 2, 4] * m_RV0_Ae[4] + A[i * 3 + 2, 5] * m_RV0_Ae[5] - G[i * 3 + 2];
                dz += temp * temp;
            }
            // The divisor 3N − 6 counts three measurements per point minus six unknowns. At N = 2
            // it is zero.
            Sigma = Math.Sqrt((Wj[0] * dx + Wj[1] * dy + Wj[2] * dz) / (3 * Actual_Num - 6));
            // Each weight is proportional to the inverse squared-residual sum, normalised to total
            // 1. Example: sums 1, 2, 4 give weights 0.571, 0.286, 0.143. A zero sum makes the
            // weights NaN.
            temp = 1 / dx + 1 / dy + 1 / dz;
            Wj[0] = 1 / dx / temp;
            Wj[1] = 1 / dy / temp;
            Wj[2] = 1 / dz / temp;
            for (int i = 0; i < Actual_Num; i++)
            {
                W[i * 3] = Wj[0];
                W[i * 3 + 1] = Wj[1];
                W[i * 3 + 2] = Wj[2];
            }
        }
        /// <summary>
        /// Same weighting as GetFirstW, but the residuals come from the regression and are read in
        /// the 3·i row order of G.
        /// </summary>
        private void GetW(double[] dy)
        {
            double dx1 = 0, dy1 = 0, dz1 = 0;
            double temp;
            for (int i = 0; i < Actual_Num; i++)
            {
                dx1 += dy[i * 3] * dy[i * 3];
                dy1 += dy[i * 3 + 1] * dy[i * 3 + 1];
                dz1 += dy[i * 3 + 2] * dy[i * 3 + 2];
            }
            temp = 1 / dx1 + 1 / dy1 + 1 / dz1;
            Wj[0] = 1 / dx1 / temp;
            Wj[1] = 1 / dy1 / temp;
            Wj[2] = 1 / dz1 / temp;
            for (int i = 0; i < Actual_Num; i++)
            {
                W[i * 3] = Wj[0];
                W[i * 3 + 1] = Wj[1];
                W[i * 3 + 2] = Wj[2];
            }
        }
        /// <summary>
        /// Returns the square root of the quadratic form Jᵀ·S·J over six components. This is the
        /// propagated standard deviation of a quantity with gradient J.
        /// </summary>
        private double JSJ(double[] J, double[,] S)
        {
            double r = 0;
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    r += J[j] * S[i, j] * J[i];
                }
            }
            return Math.Sqrt(r);
        }

        #region VS提供属性
        public double Mjd_UTCG_Ave { get { return m_Mjd_UTCG_Ave; } }
        public double[] RV0_Ae { get { return m_RV0_Ae; } }
        public double[] RV0 { get { return m_RV0; } }
        public double[] ELEK { get { return elek; } }
        public double[] ELEM { get { return elem; } }
        public double PositionError { get { return position_error; } }
        public double VelocityError { get { return velocity_error; } }
        public double[] DELE { get { return dele; } }
        public int TrueCount { get { return Actual_Num; } }
        /// <summary>
        /// All results are computed in the constructor. Setting Mjd_UTCG or Count afterwards
        /// changes only what these getters return.
        /// </summary>
        public double[] Mjd_UTCG { get { return m_Mjd_UTCG; } set { m_Mjd_UTCG = value; } }
        public int Count { get { return m_Count; } set { m_Count = value; } }
        public double[,] xyz_dxdydz { get { return m_xyz_dxdydz; } }
        #endregion
    }
}
