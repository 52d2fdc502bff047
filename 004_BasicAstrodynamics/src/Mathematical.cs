/*
 * Numeric helpers for tracking a moving point: a modulo, polynomial evaluation, least-squares
 * polynomial fitting on an orthogonal basis with an optional outlier pass, linear and bilinear
 * lookup, and a three-state Kalman filter. Initial and Initial3 fit each axis against scaled time
 * and read position, rate and second derivative at one sample, giving the state [x, vx, ax, y, vy,
 * ay, z, vz, az]. Kalman then advances that state per measurement, one axis at a time. Array
 * overloads copy into Matrix objects, call the Matrix version and copy back.
 */
using System;


namespace Basic_Astrodynamics
{
    public static class Mathematical
    {
        public const double Pi2 = 2 * Math.PI;
        public const double RadPerDeg = Math.PI / 180.0;
        /// <summary>
        /// Subtracts Y times the rounded quotient, then shifts by Y when the remainder's sign
        /// differs from Y's, so a nonzero result has Y's sign. Example: X = −7, Y = 3 gives n = −2,
        /// X = −1, then 2; X = 5, Y = 3 gives n = 2, X = −1, then 2. Convert.ToInt32 throws when
        /// the quotient is outside the int range or is infinite or NaN (Y = 0).
        /// </summary>
        public static double Mod(double X, double Y)
        {
            int n = Convert.ToInt32(X / Y);
            X = X - Y * n;
            if (X * Y < 0)
            {
                X = X + Y;
            }
            return X;
        }

        /// <summary>
        /// Horner evaluation of m coefficients in ascending power, p[0] being the constant.
        /// Example: p = {1, 2, 3}, x = 2 gives 3, then 2 + 3·2 = 8, then 1 + 8·2 = 17.
        /// </summary>
        public static double Polyval(double[] p, int m, double x)
        {
            double y;
            y = p[m - 1];
            for (int k = m - 2; k >= 0; k--)
                y = p[k] + y * x;
            return y;
        }

        /// <summary>
        /// Least-squares fit of m coefficients (degree m − 1) to the first n points, written to a
        /// in ascending power as Polyval reads them. With computeErr, dt needs three slots and gets
        /// the sum of squared residuals, the sum of absolute residuals and the largest absolute
        /// residual.
        /// </summary>
        public static void Polyfit(double[] x, double[] y, int n, double[] a, int m, double[] dt, bool computeErr)
        {
            // m is capped at n only locally; a caller's later use of its own m still reads m
            // entries of a.
            if (m > n)
                m = n;
            double[] A = new double[m];
            double[] B = new double[m];
            double[] C = new double[m];
            double[,] P = new double[m, m];
            double delt, yy;
            // A[i] and B[i] must exist before C[i], since basis polynomial i is built from them,
            // and P rows fill in this order for Get_P to read. With fewer distinct x values than
            // m, some basis polynomial is zero at every point and the divisions give NaN or
            // infinity.
            C[0] = Get_C(0, x, y, n, A, B, P);
            for (int i = 1; i < m; i++)
            {
                A[i] = Get_A(i, x, n, A, B, P);
                B[i] = Get_B(i, x, n, A, B, P);
                C[i] = Get_C(i, x, y, n, A, B, P);
            }
            // Converts from the orthogonal basis to powers of x: P[j, j − i] holds the x^i
            // coefficient of basis polynomial j, so a[i] sums it times C[j] over every j ≥ i.
            for (int i = 0; i < m; i++)
            {
                a[i] = 0;
                for (int j = i; j < m; j++)
                {
                    a[i] = a[i] + P[j, j - i] * C[j];
                }
            }
            if (computeErr)
            {
                dt[0] = 0;
                dt[1] = 0;
                dt[2] = 0;
                for (int i = 0; i < n; i++)
                {
                    yy = a[m - 1];
                    for (int j = m - 2; j >= 0; j--)
                    {
                        yy = a[j] + yy * x[i];
                    }
                    // Residual is fitted minus observed, evaluated by the same Horner step as
                    // Polyval.
                    delt = yy - y[i];
                    if (Math.Abs(delt) > dt[2])
                    {
                        dt[2] = Math.Abs(delt);
                    }
                    dt[0] = dt[0] + delt * delt;
                    dt[1] = dt[1] + Math.Abs(delt);
                }
            }
        }

        public static void Polyfit(double[] x, double[] y, int n, double[] a, int m)
        {
            double[] dt = null;
            Polyfit(x, y, n, a, m, dt, false);
        }

        /// <summary>
        /// When the flag is set, fits once, drops every point whose residual is more than 3·RMS, and
        /// refits on the survivors.
        /// </summary>
        public static void Polyfit(double[] x, double[] y, int n, double[] a, int m, bool yezhi)
        {
            double[] dt = new double[3];
            int nn, Num;
            double test;
            double[] x1 = new double[n];
            double[] y1 = new double[n];
            Polyfit(x, y, n, a, m, dt, true);
            // The RMS comes from the first fit, which always runs; without the flag that first fit
            // is the result.
            test = Math.Sqrt(dt[0] / n);
            if (yezhi)
            {
                nn = 0;
                Num = 0;
                for (int i = 0; i < n; i++)
                {
                    double yy = Polyval(a, m, x[i]);
                    // A residual exactly at 3·RMS is kept; if fewer survivors remain than m, the
                    // refit caps m at their count.
                    if (Math.Abs(y[i] - yy) <= 3 * test)
                    {
                        x1[Num] = x[i];
                        y1[Num] = y[i];
                        Num = Num + 1;
                    }
                }
                nn = Num;
                Polyfit(x1, y1, nn, a, m);
            }
        }

        /// <summary>
        /// Recurrence shift: sum of x·p_{k−1}² over sum of p_{k−1}² at the sample points.
        /// </summary>
        public static double Get_A(int k, double[] x, int n, double[] a, double[] b, double[,] P)
        {
            double A;
            double A1 = 0, A2 = 0;
            for (int j = 0; j < n; j++)
            {
                A1 = A1 + Get_P(k - 1, x[j], a, b, P) * Get_P(k - 1, x[j], a, b, P) * x[j];
                A2 = A2 + Get_P(k - 1, x[j], a, b, P) * Get_P(k - 1, x[j], a, b, P);
            }
            A = A1 / A2;
            return A;
        }

        /// <summary>
        /// Recurrence weight: sum of p_k² over sum of p_{k−1}².
        /// </summary>
        public static double Get_B(int k, double[] x, int n, double[] a, double[] b, double[,] P)
        {
            double C;
            double A1 = 0, A2 = 0;
            for (int j = 0; j < n; j++)
            {
                A1 = A1 + Get_P(k, x[j], a, b, P) * Get_P(k, x[j], a, b, P);
                A2 = A2 + Get_P(k - 1, x[j], a, b, P) * Get_P(k - 1, x[j], a, b, P);
            }
            C = A1 / A2;
            return C;
        }

        /// <summary>
        /// Coefficient of basis polynomial k in the fit: sum of p_k·y over sum of p_k².
        /// </summary>
        public static double Get_C(int k, double[] x, double[] y, int n, double[] a, double[] b, double[,] P)
        {
            double D;
            double A = 0, B = 0;
            for (int i = 0; i < n; i++)
            {
                A = A + Get_P(k, x[i], a, b, P) * y[i];
                B = B + Get_P(k, x[i], a, b, P) * Get_P(k, x[i], a, b, P);
            }
            D = A / B;
            return D;
        }

        /// <summary>
        /// Value at x of basis polynomial k from p_k = (x − a[k])·p_{k−1} − b[k−1]·p_{k−2}, p_0 =
        /// 1, p_1 = x − a[1]. Each call also writes row k of P with that polynomial's coefficients,
        /// leading power first. For k ≥ 2 the row is built from rows k − 1 and k − 2 before
        /// recursing, so those rows must already have been filled by earlier calls.
        /// </summary>
        public static double Get_P(int k, double x, double[] a, double[] b, double[,] P)
        {
            double p_k;
            if (k == 0)
            {
                P[0, 0] = 1;
                p_k = 1;
            }
            else if (k == 1)
            {
                P[1, 0] = 1;
                P[1, 1] = -a[1];
                p_k = (x - a[1]) * Get_P(0, x, a, b, P);
            }
            else
            {
                P[k, 0] = P[k - 1, 0];
                P[k, 1] = P[k - 1, 1] - a[k] * P[k - 1, 0];
                for (int i = 2; i < k + 1; ++i)
                    P[k, i] = P[k - 1, i] - a[k] * P[k - 1, i - 1] - b[k - 1] * P[k - 2, i - 2];
                p_k = (x - a[k]) * Get_P(k - 1, x, a, b, P) - b[k - 1] * Get_P(k - 2, x, a, b, P);
            }
            return p_k;
        }

        /// <summary>
        /// Same fit, then replaces P with the diagonal starting covariance 1e6, 1e4, 100 for
        /// position, rate and second derivative.
        /// </summary>
        public static void Initial(double[] Mjd, double[] X, int n0, int m, ref int n1, ref double[] X0, ref double[,] P)
        {
            Initial(Mjd, X, n0, m, ref n1, ref X0);
            P=new double[3,3]{{1000*1000,0,0},{0,10*1000,0},{0,0,100}};
        }
        /// <summary>
        /// Fits one coordinate over the first n0 samples and returns its value, first and second
        /// time derivatives at sample n1. Times are in days, centred on their mean and converted to
        /// seconds over EarthConstant.T; values are divided by EarthConstant.R. Buffers hold 10000
        /// samples, so larger n0 throws. Example: Mjd = {1.0, 1.5, 2.0} gives mean 1.5 and scaled
        /// times −0.5, 0, 0.5 days·86400/T.
        /// </summary>
        public static void Initial(double[] Mjd, double[] X, int n0, int m, ref int n1, ref double[] X0)
        {
            double Mjds = 0;
            double[] X00, y;
            double dtao;

            for (int i = 0; i < n0; i++)
            {
                Mjds = Mjds + Mjd[i];
            }
            Mjds = Mjds / n0;

            X00 = new double[10000];
            y = new double[10000];
            for (int i = 0; i < n0; ++i)
            {
                X00[i] = (Mjd[i] - Mjds) * 86400 / EarthConstant.T;
                y[i] = X[i] / EarthConstant.R;
            }
            // Only three coefficients are kept, so m must be at most 3; with m = 2, a[2] stays 0
            // and the second derivative is zero.
            double[] a = new double[3];
            Polyfit(X00, y, n0, a, m, true);

            // Undoes the scaling: position times R, rate times R/T, second derivative times R/T²,
            // each per second.
            dtao = (Mjd[n1] - Mjds) * 86400 / EarthConstant.T;
            X0 = new double[3];
            X0[0] = (a[2] * dtao * dtao + a[1] * dtao + a[0]) * EarthConstant.R;
            X0[1] = (2 * a[2] * dtao + a[1]) * EarthConstant.R / EarthConstant.T;
            X0[2] = (2 * a[2]) * EarthConstant.R / (EarthConstant.T * EarthConstant.T);
        }

        /// <summary>
        /// Fits each row of Xyz (x, y, z over n0 samples) separately at the same sample n1 and
        /// packs the results as [x, vx, ax, y, vy, ay, z, vz, az]; each of P1, P2 and P3 receives
        /// the same diagonal starting covariance.
        /// </summary>
        public static void Initial3(double[] Mjd, double[,] Xyz, int n0, int m, ref double[] Xyz0, ref int n1, ref double[,] P1, ref double[,] P2, ref double[,] P3)
        {
            double[] x = new double[10000], y = new double[10000], z = new double[10000];
            double[] Xx, Yy, Zz;
            for (int i = 0; i < n0; ++i)
            {
                x[i] = Xyz[0, i];
                y[i] = Xyz[1, i];
                z[i] = Xyz[2, i];
            }
            Xx = new double[3];
            Yy = new double[3];
            Zz = new double[3];

            Initial(Mjd, x, n0, m, ref n1, ref Xx,ref P1);
            Initial(Mjd, y, n0, m, ref n1, ref Yy,ref P2);
            Initial(Mjd, z, n0, m, ref n1, ref Zz,ref P3);


            Xyz0 = new double[9];
            Xyz0[0] = Xx[0];
            Xyz0[1] = Xx[1];
            Xyz0[2] = Xx[2];
            Xyz0[3] = Yy[0];
            Xyz0[4] = Yy[1];
            Xyz0[5] = Yy[2];
            Xyz0[6] = Zz[0];
            Xyz0[7] = Zz[1];
            Xyz0[8] = Zz[2];

            double[] x0 = { Xx[0], Yy[0], Zz[0] };
            double[] x1 = new double[3];

            // A linear fit gives zero second derivatives, so they are replaced by
            // Earth.GetGravity's three values at the fitted position.
            if (m == 2)
            {
                x1 = Earth.GetGravity(x0);
                Xyz0[2] = x1[0];
                Xyz0[5] = x1[1];
                Xyz0[8] = x1[2];
            }
        }
        public static void Initial3(double[] Mjd, double[,] Xyz, int n0, int m, ref int n1, ref double[] Xyz0)
        {
            double[] x = new double[10000], y = new double[10000], z = new double[10000];
            double[] Xx, Yy, Zz;
            for (int i = 0; i < n0; ++i)
            {
                x[i] = Xyz[0, i];
                y[i] = Xyz[1, i];
                z[i] = Xyz[2, i];
            }
            Xx = new double[3];
            Yy = new double[3];
            Zz = new double[3];

            Initial(Mjd, x, n0, m, ref n1, ref Xx);
            Initial(Mjd, y, n0, m, ref n1, ref Yy);
            Initial(Mjd, z, n0, m, ref n1, ref Zz);


            Xyz0 = new double[9];
            Xyz0[0] = Xx[0];
            Xyz0[1] = Xx[1];
            Xyz0[2] = Xx[2];
            Xyz0[3] = Yy[0];
            Xyz0[4] = Yy[1];
            Xyz0[5] = Yy[2];
            Xyz0[6] = Zz[0];
            Xyz0[7] = Zz[1];
            Xyz0[8] = Zz[2];


            double[] x0 = { Xx[0], Yy[0], Zz[0] };
            double[] x1 = new double[3];

            if (m == 2)
            {
                x1 = Earth.GetGravity(x0);
                Xyz0[2] = x1[0];
                Xyz0[5] = x1[1];
                Xyz0[8] = x1[2];
            }
        }
        /// <summary>
        /// Linear lookup on ascending X using the last interval whose left end is at or below xi;
        /// queries outside the grid extrapolate from the first or last interval. Example: X = {0,
        /// 10, 20}, Y = {0, 5, 30}, xi = 15 picks i = 1 and returns 0.5·5 + 0.5·30 = 17.5.
        /// </summary>
        public static double interp1(double[] X, double[] Y, double xi, string method)
        {
            int i = 0;
            for (int ii = 0; ii < X.Length - 1; ii++)
            {
                if (X[ii] <= xi) i = ii;
            }
            return inter_linear(X[i], Y[i], X[i + 1], Y[i + 1], xi);
        }
        /// <summary>
        /// Two-point Lagrange form; equal x0 and x1 divide by zero.
        /// </summary>
        public static double inter_linear(double x0, double v0, double x1, double v1, double x)
        {
            double t1, t2, t3;
            t1 = (x - x1) / (x0 - x1);
            t2 = (x - x0) / (x1 - x0);
            t3 = t1 * v0 + t2 * v1;
            return t3;
        }
        /// <summary>
        /// Bilinear lookup. It picks the last grid index at or below each query value, so the grids
        /// must be ascending; the last cell serves its upper edge.
        /// </summary>
        public static double interp2(double[] X, double[] Y, double[,] V, double XI, double YI)
        {
            double ZI = 0;
            int i = 0, j = 0;
            double X0, Y0, X1, Y1, v0, v1;
            for (int ii = 0; ii < X.Length - 1; ii++)
            {
                if (X[ii] <= XI) i = ii;
            }
            for (int ii = 0; ii < Y.Length - 1; ii++)
            {
                if (Y[ii] <= YI) j = ii;
            }

            // V is indexed [X index, Y index]: first interpolate along X at columns j and j + 1,
            // then along Y between those two results.
            X0 = X[i]; Y0 = V[i, j]; X1 = X[i + 1]; Y1 = V[i + 1, j]; v0 = inter_linear(X0, Y0, X1, Y1, XI);

            X0 = X[i]; Y0 = V[i, j + 1]; X1 = X[i + 1]; Y1 = V[i + 1, j + 1]; v1 = inter_linear(X0, Y0, X1, Y1, XI);

            Y0 = Y[j]; Y1 = Y[j + 1]; ZI = inter_linear(Y0, v0, Y1, v1, YI);
            return ZI;
        }
        public static void GetSigma(Facility facility, double[] Sigma, double[] Aer, double UT1, ref double[,] SigmaXyz)
        {
            Matrix Sigma_ = new Matrix(Sigma);
            Matrix Aer_ = new Matrix(Aer);
            Matrix SigmaXyz_ = new Matrix(3, 3);
            GetSigma(facility, Sigma_, Aer_, UT1, ref SigmaXyz_);
            SigmaXyz = new double[3, 3];
            for (int i = 0; i < 3; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    SigmaXyz[i, j] = SigmaXyz_[i, j];
                }
            }
        }
        /// <summary>
        /// Builds the 3×3 covariance from three independent standard deviations, one per Aer entry.
        /// Aer[0] and Aer[1] are angles in radians, Aer[2] is the distance.
        /// </summary>
        public static void GetSigma(Facility facility, Matrix Sigma, Matrix Aer, double UT1, ref Matrix SigmaXyz)
        {
            double[,] SIGMA = new double[3, 3];
            SIGMA[0, 0] = Sigma[0, 0] * Sigma[0, 0];
            SIGMA[1, 1] = Sigma[1, 0] * Sigma[1, 0];
            SIGMA[2, 2] = Sigma[2, 0] * Sigma[2, 0];
            Matrix Sigma_ = new Matrix(SIGMA);
            // Jacobian of r·(cos a·cos e, sin e, sin a·cos e) with respect to (a, e, r) taken from
            // Aer.
            Matrix Uae = new Matrix(new double[,]{
            {-Math.Sin(Aer[0,0])*Math.Cos(Aer[1,0])*Aer[2,0],-Math.Cos(Aer[0,0])*Math.Sin(Aer[1,0])*Aer[2,0],Math.Cos(Aer[0,0])*Math.Cos(Aer[1,0])},
             {0.0,Math.Cos(Aer[1,0])*Aer[2,0],Math.Sin(Aer[1,0])},
             {Math.Cos(Aer[0,0])*Math.Cos(Aer[1,0])*Aer[2,0],-Math.Sin(Aer[0,0])*Math.Sin(Aer[1,0])*Aer[2,0],Math.Sin(Aer[0,0])*Math.Cos(Aer[1,0])}
             });
            Matrix M1 = new Matrix(3, 3);
            M1 = facility.NUE2ECEF_Matrix;
            Matrix M2 = new Matrix(3, 3);
            M2 = AxesTransformations.Rotation_Z(-TimeAngle.GAST(UT1));
            SigmaXyz = new Matrix(3, 3);
            // Rotates the Jacobian through the site's NUE-to-ECEF matrix and a Z rotation by
            // −GAST(UT1), then propagates the covariance as J·Σ·Jᵀ.
            SigmaXyz = M2 * M1 * Uae * Sigma_ * Matrix.Tran(M2 * M1 * Uae);
        }


        /// <summary>
        /// One predict-and-update step for a state [position, rate, second derivative] with a
        /// scalar position measurement X of variance SigmaX. time and time1 are in days; Q scales
        /// the process noise.
        /// </summary>
        public static void Kalman_Filter(double Q,double SigmaX,double X,double time,Matrix P1,Matrix X1,double time1,ref Matrix P2,ref Matrix X2,ref double time2)
        {
            double[,] I = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            Matrix I_ = new Matrix(I);
            double[,] H = { { 1, 0, 0 } };
            Matrix H_ = new Matrix(H);

            double deta = (time - time1) * 86400;//转换为秒
            // Constant-second-derivative transition. Example: time − time1 = 1/86400 day gives
            // deta = 1 and the predicted position x + v + a/2.
            double[,] Phi = { { 1, deta, deta * deta / 2 }, { 0, 1, deta }, { 0, 0, 1 } };
            Matrix Phi_ = new Matrix(Phi);
            double[] GAMMA = { deta * deta / 2, deta, 1 };
            Matrix GAMMA_ = new Matrix(GAMMA);

            Matrix X_= new Matrix(3,1);
            X_ = Phi_ * X1;

            Matrix P_= new Matrix(3,3);
            // Process noise is deta·Q·ΓΓᵀ, so it grows with the time gap and vanishes for a zero
            // gap.
            P_ = Phi_ * P1 *Matrix.Tran(Phi_)+ deta * GAMMA_ * Q * Matrix.Tran( GAMMA_);

            Matrix K = new Matrix(3,1);
            // Scalar gain: predicted position variance plus SigmaX is the innovation variance.
            K= P_*Matrix.Tran(H_)/( (H_*P_*Matrix.Tran(H_))[0,0]+SigmaX);
            X2 = new Matrix(3, 1);
            // A residual larger than 100·σ of the predicted position is rejected: the prediction
            // and its covariance are kept.
            if (Math.Abs(X - (H_ * X_)[0, 0]) > 100 * Math.Sqrt(P_[0, 0]))
            {
                X2 = X_;
                K = new Matrix(3, 1);
            }
            else
            {
                X2 = X_+ K * (X - (H_ * X_)[0, 0]);
            }        
            P2 = new Matrix(3, 3);
            
            // With K zeroed by the rejection branch, this leaves P_ unchanged; time2 always
            // advances to time.
            P2 = (I_ - K * H_) * P_;

            time2 = time;
        }
        public static void Kalman_Filter(double Q, double SigmaX, double X, double time, double[,] P1, double[] X1, double time1, ref double[,] P2, ref double[] X2, ref double time2)
        {
            Matrix P1_ = new Matrix(P1);
            Matrix X1_ = new Matrix(X1);
            Matrix P2_ = new Matrix(3, 3);
            Matrix X2_ = new Matrix(3, 1);
            P2 = new double[3, 3];
            X2 = new double[3];
            Kalman_Filter(Q, SigmaX, X, time, P1_, X1_, time1, ref P2_, ref X2_, ref time2);
            for (int i = 0; i < 3; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    P2[i, j] = P2_[i, j];
                    X2[i] = X2_[i, 0];
                }
            }
        }
        /// <summary>
        /// Splits the 9-entry state into three 3-state axes and filters each with its own Q entry
        /// and the matching diagonal of SigmaXyz; off-diagonal terms of SigmaXyz are not used. All
        /// three calls write the same time2.
        /// </summary>
        public static void Kalman(Matrix Q,Matrix SigmaXyz, Matrix X, double time, Matrix P11, Matrix P12, Matrix P13, Matrix X1, double time1, ref Matrix P21, ref Matrix P22, ref Matrix P23, ref Matrix X2, ref double time2)
        {
            Matrix X11 = new Matrix(new double[] { X1[0, 0], X1[1, 0], X1[2, 0] });
            Matrix X12 = new Matrix(new double[] { X1[3, 0], X1[4, 0], X1[5, 0] });
            Matrix X13 = new Matrix(new double[] { X1[6, 0], X1[7, 0], X1[8, 0] });

            Matrix X21 = new Matrix(3, 1);
            Matrix X22 = new Matrix(3, 1);
            Matrix X23 = new Matrix(3, 1);
            Kalman_Filter(Q[0,0], SigmaXyz[0, 0], X[0, 0], time, P11, X11, time1, ref P21, ref X21, ref time2);
            Kalman_Filter(Q[1,0], SigmaXyz[1, 1], X[1, 0], time, P12, X12, time1, ref P22, ref X22, ref time2);
            Kalman_Filter(Q[2,0], SigmaXyz[2, 2], X[2, 0], time, P13, X13, time1, ref P23, ref X23, ref time2);

            X2 = new Matrix(9, 1);
            for (int i = 0; i < 3; ++i)
            {
                X2[i, 0] = X21[i, 0]; X2[i + 3, 0] = X22[i, 0]; X2[i + 6, 0] = X23[i, 0];
            }
        }
        public static void Kalman(double[] Q, double[,] SigmaXyz, double[] X, double time, double[,] P11, double[,] P12, double[,] P13, double[] X1, double time1, ref double[,] P21, ref double[,] P22, ref double[,] P23, ref double[] X2, ref double time2)
        {
            P21 = new double[3, 3];
            P22 = new double[3, 3];
            P23 = new double[3, 3];
            X2 = new double[9];
            Matrix Q_ = new Matrix(Q);
            Matrix SigmaXyz_ = new Matrix(SigmaXyz);
            Matrix X_ = new Matrix(X);
            Matrix P11_ = new Matrix(P11);
            Matrix P12_ = new Matrix(P12);
            Matrix P13_ = new Matrix(P13);
            Matrix X1_ = new Matrix(X1);
            Matrix P21_ = new Matrix(P21);
            Matrix P22_ = new Matrix(P22);
            Matrix P23_ = new Matrix(P23);
            Matrix X2_ = new Matrix(X2);
            Kalman(Q_, SigmaXyz_, X_, time, P11_, P12_, P13_, X1_, time1, ref P21_, ref P22_, ref P23_, ref X2_, ref time2);
            for (int i = 0; i < 3; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    P21[i, j] = P21_[i, j];
                    P22[i, j] = P22_[i, j];
                    P23[i, j] = P23_[i, j];
                    // i·3 + j runs 0 to 8, copying the full 9-entry state.
                    X2[i * 3 + j] = X2_[i * 3 + j, 0];
                }
            }
        }
        /// <summary>
        /// Derives per-axis measurement variances from the site, sigmas and Aer, then runs the
        /// three-axis filter.
        /// </summary>
        public static void Kalman(Facility facility, Matrix Q, Matrix Sigma, Matrix X, Matrix Aer, double time, Matrix P11, Matrix P12, Matrix P13, Matrix X1, double time1, ref Matrix P21, ref Matrix P22, ref Matrix P23, ref Matrix X2, ref double time2)
        {
            double UT1;
            // Subtracts a third of a day (8 hours) from time before computing GAST.
            UT1 = time - 1.0 / 3;    //转UT1，使用近似值
            Matrix SigmaXyz = new Matrix(3, 3);
            GetSigma(facility, Sigma, Aer, UT1, ref SigmaXyz);
            Kalman(Q, SigmaXyz, X, time, P11, P12, P13, X1, time1, ref P21, ref P22, ref P23, ref X2, ref time2);
        }
        public static void Kalman(Facility facility, double[] Q, double[] Sigma, double[] X, double[] Aer, double time, double[,] P11, double[,] P12, double[,] P13, double[] X1, double time1, ref double[,] P21, ref double[,] P22, ref double[,] P23, ref double[] X2, ref double time2)
        {
            P21 = new double[3, 3];
            P22 = new double[3, 3];
            P23 = new double[3, 3];
            X2 = new double[10];
            Matrix Q_ = new Matrix(Q);
            Matrix Sigma_ = new Matrix(Sigma);
            Matrix X_ = new Matrix(X);
            Matrix Aer_ = new Matrix(Aer);
            Matrix P11_ = new Matrix(P11);
            Matrix P12_ = new Matrix(P12);
            Matrix P13_ = new Matrix(P13);
            Matrix X1_ = new Matrix(X1);
            Matrix P21_ = new Matrix(3, 3);
            Matrix P22_ = new Matrix(3, 3);
            Matrix P23_ = new Matrix(3, 3);
            Matrix X2_ = new Matrix(9, 1);
            Kalman(facility, Q_, Sigma_, X_, Aer_, time, P11_, P12_, P13_, X1_, time1, ref P21_, ref P22_, ref P23_, ref X2_, ref time2);
            for (int i = 0; i < 3; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    P21[i, j] = P21_[i, j];
                    P22[i, j] = P22_[i, j];
                    P23[i, j] = P23_[i, j];
                    X2[i * 3 + j] = X2_[i * 3 + j,0];
                }
            }
        }

    }
}
