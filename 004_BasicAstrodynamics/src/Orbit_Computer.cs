/*
 * Performs two-body orbit calculations as static methods: conversions among mean, eccentric and
 * true anomaly; Newton-type solvers for Kepler's equation in classical, universal-variable
 * (Stumpff) and eccentric-anomaly-increment forms, the last two giving Lagrange f and g; and
 * conversions between position/velocity and element arrays. Most routines use metres, seconds and
 * the gravitational constant 3.986004356e14, while the _Ae methods take that constant as 1 with
 * lengths in Earth radii. RV2Kepler fills a ten-slot element array (time, semimajor axis,
 * eccentricity, inclination, node longitude, argument of perigee, true and mean anomaly, perigee
 * and apogee distance); Kepler1_2_Kepler2_TwoBody advances its mean anomaly, Kepler2RV turns it
 * back into a state, and RV1_2_RV2_TwoBody chains all three. GetParameter derives a 40-slot table
 * from a state. A separate group adds short-period corrections to mean elements and inverts them
 * by fixed-point iteration.
 */
using System;

using VALLELOR.Foundation.Platforms; 

namespace Basic_Astrodynamics
{
    /// <summary>
    /// Holds no state: every member is static, so calls can be made in any order and results depend
    /// only on the arguments.
    /// </summary>
    public class Orbit_Computer
    {
        /// <summary>
        /// 平近点角(M)转偏近点角(E)迭代公式
        /// </summary>
        /// <param name="e">偏心率</param>
        /// <param name="M">平近点角(弧度)</param>
        /// <returns>偏近点角(弧度)</returns>
        public static double Mean_Anomaly2Eccentric_Anomaly(double e, double M)
        {
            double E, D_E;

            // The start is M + e/2 below π and M − e/2 otherwise, leaning toward the side where E
            // − M = e·sin E has its sign. M is not reduced into [0, 2π) first, so the raw value
            // picks the branch. For e = 0.1 and M = 1 the start is 1.05.
            if (M < Math.PI)
            {
                E = M + e / 2.0;
            }
            else
            {
                E = M - e / 2.0;
            }

            do
            {
                D_E = E;
                // Newton step on E − e·sin E − M = 0 with derivative 1 − e·cos E, which stays
                // positive for 0 ≤ e < 1. From 1.05 (e = 0.1, M = 1) one step gives about 1.0887
                // and later steps settle near 1.0886. There is no pass limit; the loop ends only
                // when a step changes E by at most 1e-12.
                E = E - (E - e * Math.Sin(E) - M) / (1 - e * Math.Cos(E));
            }
            while (Math.Abs(E - D_E) > 1E-12);

            return E;
        }
        /// <summary>
        /// 偏近点角(E)转平近点角(M)
        /// </summary>
        /// <param name="e">偏心率</param>
        /// <param name="E">偏近点角(弧度)</param>
        /// <returns>平近点角(弧度)</returns>
        public static double Eccentric_Anomaly2Mean_Anomaly(double e, double E)
        {
            // Kepler's equation evaluated directly, with no wrapping of the result. For e = 0.1
            // and E = π/2, M = π/2 − 0.1 ≈ 1.4708.
            double M = E - e * Math.Sin(E);
            return M;
        }
        /// <summary>
        /// 偏近点角(E)转真近点角(f)
        /// </summary>
        /// <param name="e">偏心率</param>
        /// <param name="E">偏近点角(弧度)</param>
        /// <returns>真近点角(弧度)</returns>
        public static double Eccentric_Anomaly2True_Anomaly(double e, double E)
        {
            // Half-angle relation; it needs 0 ≤ e < 1 so the square root is real and finite. Atan
            // returns (−π/2, π/2), so f lies in (−π, π) before the next line shifts negatives up.
            // Example: e = 0, E = 3π/2 gives tan(3π/4) = −1, so f = −π/2, which becomes 3π/2.
            double f = 2 * Math.Atan(Math.Sqrt((1 + e) / (1 - e)) * Math.Tan(E / 2));
            if (f < 0.0) f = f + 2 * Math.PI;
            return f;
        }
        /// <summary>
        /// 真近点角(f)转偏近点角(E)
        /// </summary>
        /// <param name="e">偏心率</param>
        /// <param name="f">真近点角(弧度)</param>
        /// <returns>偏近点角(弧度)</returns>
        public static double True_Anomaly2Eccentric_Anomaly(double e, double f)
        {
            // Same half-angle relation with the ratio inverted, and the same shift of negative
            // results into [0, 2π).
            double E = 2 * Math.Atan(Math.Sqrt((1 - e) / (1 + e)) * Math.Tan(f / 2));
            if (E < 0.0) E = E + 2 * Math.PI;
            return E;
        }
        /// <summary>
        /// 平近点角(M)转真近点角(f)
        /// </summary>
        /// <param name="e">偏心率</param>
        /// <param name="M">平近点角(弧度)</param>
        /// <returns>真近点角(弧度)</returns>
        public static double Mean_Anomaly2True_Anomaly(double e, double M)
        {
            // Inherits the unbounded iteration of the Kepler solver; the result lies in [0, 2π)
            // because of the shift in Eccentric_Anomaly2True_Anomaly.
            double E = Mean_Anomaly2Eccentric_Anomaly(e, M);
            double f = Eccentric_Anomaly2True_Anomaly(e, E);
            return f;
        }
        /// <summary>
        /// 真近点角(f)转平近点角(M)
        /// </summary>
        /// <param name="e">偏心率</param>
        /// <param name="f">真近点角(弧度)</param>
        /// <returns>平近点角(弧度)</returns>
        public static double True_Anomaly2Mean_Anomaly(double e, double f)
        {
            // E comes back in [0, 2π) and E − e·sin E rises monotonically from 0 to 2π over that
            // range for e < 1, so M also lands in [0, 2π).
            double E = True_Anomaly2Eccentric_Anomaly(e, f);
            double M = Eccentric_Anomaly2Mean_Anomaly(e, E);
            return M;
        }
        /// <summary>
        /// 斯梯菲函数，注意分母不为零
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        public static double stumpS(double z)
        {
            double s = 0;
            // The three branches cover positive z (trigonometric), negative z (hyperbolic) and z
            // exactly 0, where the series limit 1/6 replaces the 0/0 quotient. Example: z = π²
            // gives (π − sin π)/π³ = 1/π² ≈ 0.1013.
            if (z > 0.0)
            {
                s = (Math.Sqrt(z) - Math.Sin(Math.Sqrt(z))) / Math.Pow(z, 1.5);
            }
            else if (z < 0.0)
            {
                s = (Math.Sinh(Math.Sqrt(-z)) - Math.Sqrt(-z)) / Math.Pow(-z, 1.5);
            }
            else
                s = 1.0 / 6.0;
            return s;
        }
        /// <summary>
        /// 斯梯菲函数，注意分母不为零
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        public static double stumpC(double z)
        {
            double c = 0;
            if (z > 0.0)
            {
                // For z = π² this gives (1 − cos π)/π² = 2/π² ≈ 0.2026. Zero falls through to the
                // limit 0.5.
                c = (1 - Math.Cos(Math.Sqrt(z))) / z;
            }
            else if (z < 0.0)
            {
                c = (Math.Cosh(Math.Sqrt(-z)) - 1) / -z;
            }
            else
                c = 0.5;
            return c;
        }
        /// <summary>
        /// 拉格朗日系数F
        /// </summary>
        /// <param name="Semiminor_Axis">半短轴(箭头)</param>
        /// <param name="r0">位置矢量模值</param>
        /// <param name="delta_T">时间间隔(t-t0)s</param>
        /// <param name="x">辅助变量</param>
        /// <returns></returns>
        public static double F(double Semiminor_Axis, double r0, double delta_T, double x)
        {
            // x is the universal anomaly from Kepler_U; x²/Semiminor_Axis is the same argument
            // Kepler_U passes to the Stumpff functions, because Kepler_U uses a =
            // 1/Semiminor_Axis.
            double f = 1 - x * x / r0 * stumpC(x * x / Semiminor_Axis);
            return f;
        }
        /// <summary>
        /// 拉格朗日系数G
        /// </summary>
        /// <param name="Semiminor_Axis">半短轴(箭头)</param>
        /// <param name="r0">位置矢量模值</param>
        /// <param name="delta_T">时间间隔(t-t0)s</param>
        /// <param name="x">辅助变量</param>
        /// <returns></returns>
        public static double G(double Semiminor_Axis, double r0, double delta_T, double x)
        {
            // g = Δt − x³·S(x²/Semiminor_Axis)/√μ, built from the same universal anomaly and
            // Stumpff argument as F.
            double g = delta_T - x * x * x / Math.Sqrt(3.986004356e14) * stumpS(x * x / Semiminor_Axis);
            return g;
        }
        /// <summary>
        /// 牛顿迭代Kepler法(曼努法，斯梯菲函数，轨道半短轴，轨道半长轴取负值)
        /// </summary>
        /// <param name="Semiminor_Axis">半短轴(箭头)</param>
        /// <param name="r0">位置矢量模值</param>
        /// <param name="r0v0">位置与速度矢量的数量积</param>
        /// <param name="delta_T">时间间隔(t-t0)s</param>
        /// <returns></returns>
        public static double Kepler_U(double Semiminor_Axis, double r0, double r0v0, double delta_T)
        {
            //迭代参数
            double eps = 1e-10; //迭代精度
            // The sign of a, taken from Semiminor_Axis, decides through a·X0² whether stumpC and
            // stumpS use their trigonometric or hyperbolic branch.
            double a = 1 / Semiminor_Axis; //偏心化倒数
            // Starting guess √μ·|a|·Δt. For Semiminor_Axis = 7e6 and Δt = 600 s: √μ ≈ 1.9965e7,
            // |a| ≈ 1.4286e-7, so X0 ≈ 2.852·600 ≈ 1711.
            double X0 = Math.Sqrt(3.986004356e14) * Math.Abs(a) * delta_T;//初值
            // study holds the last Newton step and starts at 1 so the first pass always runs.
            double study = 1;
            double c, s;
            double f1x, f1x1;

            int iterate = 0; //迭代计数
            // Caps the loop; reaching the cap throws below instead of returning an unconverged
            // value.
            const int iterateMAX = 10000;//最大迭代数

            //循环迭代
            while (Math.Abs(study) > eps && iterate < iterateMAX)
            {
                iterate++;
                c = stumpC(a * X0 * X0);
                s = stumpS(a * X0 * X0);
                // Residual of the universal Kepler equation: (r0·v0/√μ)X²C + (1 − a·r0)X³S + r0·X
                // − √μ·Δt, with r0v0 being the dot product of position and velocity.
                f1x = r0v0 / Math.Sqrt(3.986004356e14) * X0 * X0 * c + (1 - a * r0) * X0 * X0 * X0 * s + r0 * X0 - Math.Sqrt(3.986004356e14) * delta_T;
                // Derivative of the residual with respect to X, written with the same C and S
                // values, so both come from a single Stumpff evaluation per pass.
                f1x1 = r0v0 / Math.Sqrt(3.986004356e14) * X0 * (1 - a * X0 * X0 * s) + (1 - a * r0) * X0 * X0 * c + r0;
                study = f1x / f1x1;
                // Newton update; the loop stops once |study| ≤ 1e-10.
                X0 = X0 - study;
            }
            //异常抛出
            if (iterate >= iterateMAX) //abs(solve-solve0)无法达到预设精度导致发散的情况
            {
                // Signals a run of 10000 passes without the step falling to 1e-10; callers such as
                // Get_fg_K receive no f or g in that case.
                throw (new Exception("Kepler_U函数迭代计算发散"));
            }

            return X0;
        }
        /// <summary>
        /// 牛顿迭代Kepler法(曼努法，斯梯菲函数) (箭头:符号 ,二体飞行)
        /// </summary>
        /// <param name="Semiminor_Axis">半短轴(箭头)</param>
        /// <param name="r0">位置矢量模值</param>
        /// <param name="r0v0">位置与速度矢量的数量积</param>
        /// <param name="delta_T">时间间隔(t-t0)s</param>
        /// <param name="f">拉格朗日系数F</param>
        /// <param name="g">拉格朗日系数G</param>
        public static void Get_fg_K(double Semiminor_Axis, double r0, double r0v0, double delta_T, ref double f, ref double g)
        {
            // Solves for the universal anomaly first, then feeds the same x to both Lagrange
            // coefficients, so f and g always come from one solution.
            double x = Kepler_U(Semiminor_Axis, r0, r0v0, delta_T);
            f = F(Semiminor_Axis, r0, delta_T, x);
            g = G(Semiminor_Axis, r0, delta_T, x);
        }
        /// <summary>
        /// 面积跟踪法求解偏近点角增量(万有引力常数1)(箭头:符号)
        /// </summary>
        /// <param name="Semiminor_Axis_Ae">半短轴(以地球半径为单位)(箭头:符号)</param>
        /// <param name="r0_Ae">位置矢量模值(以地球半径为单位)</param>
        /// <param name="r0v0_Ae">位置与速度矢量的数量积(以地球半径为单位)</param>
        /// <param name="delta_Tau">时间间隔(t-t0)s*查表得(箭头:符号)</param>
        /// <returns></returns>
        public static double GetDeltaE_Ae_3(double Semiminor_Axis_Ae, double r0_Ae, double r0v0_Ae, double delta_Tau)
        {
            // In unit-gravity form the mean motion is Semiminor_Axis^(−1.5), so G_M is the
            // mean-anomaly advance over delta_Tau.
            double G_M = Math.Pow(Semiminor_Axis_Ae, -1.5) * delta_Tau;

            // U and V are the two coefficients of the increment form of Kepler's equation, X + U(1
            // − cos X) − V·sin X = G_M, which the loop below solves for the eccentric-anomaly
            // increment X.
            double U = r0v0_Ae / Math.Sqrt(Semiminor_Axis_Ae);
            double V = 1 - r0_Ae / Semiminor_Axis_Ae;
            double W_r = G_M - U;
            // r is the magnitude of (U, V); the start value divides by r, so U and V must not both
            // be zero.
            double r = Math.Sqrt(U * U + V * V);
            double sinW_r = Math.Sin(W_r);
            double cosW_r = Math.Cos(W_r);
            double X = U * cosW_r + V * sinW_r;
            double Z = V * cosW_r - U * sinW_r;
            double W1 = Math.Abs(U * cosW_r * (1 - r0_Ae / Math.Sqrt(Semiminor_Axis_Ae)) * sinW_r);
            double SIN_RR = Math.Sin(r / 2);
            double COS_RR = Math.Cos(r / 2);
            // Start value: W_r = G_M − U corrected by X over a denominator built from the rotated
            // components X and Z, the half-angle of r and W1.
            double Xr0 = W_r + X / (1 - 2 / r * SIN_RR * (Z * COS_RR - W1 * SIN_RR));
            double Xr = Xr0;
            double Xr1 = 0;
            do
            {
                Xr1 = Xr;
                //计算赋值
                double sinx = Math.Sin(Xr);
                double cosx = Math.Cos(Xr);
                // f is the equation residual; f1x, f2x and f3x are its first, second and third
                // derivatives in X.
                double f = Xr + U * (1 - cosx) - V * sinx - G_M;
                double f1x = 1 + U * sinx - V * cosx;
                double f2x = U * cosx + V * sinx;
                double f3x = -U * sinx + V * cosx;
                //计算增量
                double f1 = f / f1x;
                double f2 = f2x / f1x;
                // The update scales the Newton step f/f′ by 1 + ½·f1·f2 + f1²(3f2² − f3)/6, using
                // the second- and third-derivative ratios for a higher-order correction. The loop
                // stops when successive values differ by at most 1e-12 and has no pass limit.
                double f3 = f3x / f1x;
                //迭代修正
                Xr = Xr - f1 * (1 + 0.5 * f1 * f2 + f1 * f1 * (3 * f2 * f2 - f3) / 6);
            } while (Math.Abs(Xr1 - Xr) > 1E-12);//Abs(Xr1 - Xr) > 0.000000000001
            return Xr;
        }
        /// <summary>
        /// 面积跟踪法求解偏近点角增量(万有引力常数3)
        /// </summary>
        /// <param name="Semiminor_Axis">半短轴</param>
        /// <param name="r0">位置矢量模值</param>
        /// <param name="r0v0">位置与速度矢量的数量积</param>
        /// <param name="delta_T">时间间隔(t-t0)s</param>
        /// <returns></returns>
        public static double GetDeltaE_3(double Semiminor_Axis, double r0, double r0v0, double delta_T)
        {

            // SI version of GetDeltaE_Ae_3: G_M = √μ·a^(−1.5)·Δt = n·Δt. For a = 7e6 m and Δt =
            // 600 s, n ≈ 1.078e-3 rad/s and G_M ≈ 0.647 rad.
            double G_M = Math.Sqrt(3.986004356e14) * Math.Pow(Semiminor_Axis, -1.5) * delta_T;

            // U also divides by √μ so that U and V are dimensionless and the iteration below is
            // the same as in the unit-gravity version.
            double U = r0v0 / Math.Sqrt(Semiminor_Axis) / Math.Sqrt(3.986004356e14);
            double V = 1 - r0 / Semiminor_Axis;
            double W_r = G_M - U;
            double r = Math.Sqrt(U * U + V * V);
            double sinW_r = Math.Sin(W_r);
            double cosW_r = Math.Cos(W_r);
            double X = U * cosW_r + V * sinW_r;
            double Z = V * cosW_r - U * sinW_r;
            double W1 = Math.Abs(U * cosW_r * (1 - r0 / Math.Sqrt(Semiminor_Axis) / Math.Sqrt(6378137.0)) * sinW_r);
            double SIN_RR = Math.Sin(r / 2);
            double COS_RR = Math.Cos(r / 2);
            // Same start value construction as GetDeltaE_Ae_3; here W1 divides by
            // Math.Sqrt(6378137.0).
            double Xr0 = W_r + X / (1 - 2 / r * SIN_RR * (Z * COS_RR - W1 * SIN_RR));
            double Xr = Xr0;
            double Xr1 = 0;
            do
            {
                Xr1 = Xr;
                //计算赋值
                double sinx = Math.Sin(Xr);
                double cosx = Math.Cos(Xr);
                // Residual and its first three derivatives, identical to the unit-gravity version
                // once G_M and U are scaled.
                double f = Xr + U * (1 - cosx) - V * sinx - G_M;
                double f1x = 1 + U * sinx - V * cosx;
                double f2x = U * cosx + V * sinx;
                double f3x = -U * sinx + V * cosx;
                //计算增量
                double f1 = f / f1x;
                double f2 = f2x / f1x;
                double f3 = f3x / f1x;
                //迭代修正
                Xr = Xr - f1 * (1 + 0.5 * f1 * f2 + f1 * f1 * (3 * f2 * f2 - f3) / 6);
            } while (Math.Abs(Xr1 - Xr) > 1E-12);//Abs(Xr1 - Xr) > 0.000000000001
            return Xr;
        }
        /// <summary>
        /// 面积跟踪法求解偏近点角增量(万有引力常数1)(箭头:符号)
        /// </summary>
        /// <param name="Semiminor_Axis_Ae">半短轴(以地球半径为单位)(箭头)</param>
        /// <param name="r0_Ae">位置矢量模值(以地球半径为单位)</param>
        /// <param name="r0v0_Ae">位置与速度矢量的数量积(以地球半径为单位)</param>
        /// <param name="delta_Tau">时间间隔(t-t0)s*查表数值(箭头:强调)</param>
        /// <returns></returns>
        public static double GetDeltaE_Ae_1(double Semiminor_Axis_Ae, double r0_Ae, double r0v0_Ae, double delta_Tau)
        {
            double G_M = Math.Pow(Semiminor_Axis_Ae, -1.5) * delta_Tau;

            // U and V are formed as in GetDeltaE_Ae_3 and give the same residual X + U(1 − cos X)
            // − V·sin X − G_M.
            double U = r0v0_Ae / Math.Sqrt(Semiminor_Axis_Ae);
            double V = 1 - r0_Ae / Semiminor_Axis_Ae;

            double f = V * Math.Sin(G_M) - U * (1 - Math.Cos(G_M));
            double f1x = 1 - V * Math.Cos(G_M) + U * Math.Sin(G_M);

            // The start value is exactly one Newton step from X = G_M, since the residual there is
            // U(1 − cos G_M) − V·sin G_M and its derivative is 1 + U·sin G_M − V·cos G_M. With U =
            // V = 0 the step is zero, the start equals G_M, and the first loop pass leaves it
            // unchanged.
            double Xr0 = G_M + f / f1x;//Xr初值
            double Xr = Xr0;
            double Xr1 = 0;

            do
            {
                Xr1 = Xr;
                //计算赋值
                double sinx = Math.Sin(Xr);
                double cosx = Math.Cos(Xr);
                // Plain second-order Newton, unlike the third-order update in the _3 methods; the
                // loop ends when a step is at most 1e-12 and has no pass limit.
                double f0 = Xr + U * (1 - cosx) - V * sinx - G_M;
                double f1x0 = 1 + U * sinx - V * cosx;
                //计算增量
                double fr = f0 / f1x0;
                //迭代修正
                Xr = Xr - fr;
            } while (Math.Abs(Xr1 - Xr) > 1E-12);//Abs(Xr1 - Xr) > 0.000000000001
            return Xr;
        }
        /// <summary>
        /// 面积跟踪法求解偏近点角增量(万有引力常数1)
        /// </summary>
        /// <param name="Semiminor_Axis">半短轴</param>
        /// <param name="r0">位置矢量模值</param>
        /// <param name="r0v0">位置与速度矢量的数量积</param>
        /// <param name="delta_T">时间间隔(t-t0)s</param>
        /// <returns></returns>
        public static double GetDeltaE_1(double Semiminor_Axis, double r0, double r0v0, double delta_T)
        {
            // SI counterpart of GetDeltaE_Ae_1: G_M is n·Δt with n = √μ·a^(−1.5), about 0.647 rad
            // for a = 7e6 m and Δt = 600 s.
            double G_M = Math.Sqrt(3.986004356e14) * Math.Pow(Semiminor_Axis, -1.5) * delta_T;

            double U = r0v0 / Math.Sqrt(Semiminor_Axis) / Math.Sqrt(3.986004356e14);
            double V = 1 - r0 / Semiminor_Axis;

            double f = V * Math.Sin(G_M) - U * (1 - Math.Cos(G_M));
            double f1x = 1 - V * Math.Cos(G_M) + U * Math.Sin(G_M);

            // One Newton step from X = G_M, as in GetDeltaE_Ae_1.
            double Xr0 = G_M + f / f1x;//Xr初值
            double Xr = Xr0;
            double Xr1 = 0;

            do
            {
                Xr1 = Xr;
                //计算赋值
                double sinx = Math.Sin(Xr);
                double cosx = Math.Cos(Xr);
                double f0 = Xr + U * (1 - cosx) - V * sinx - G_M;
                double f1x0 = 1 + U * sinx - V * cosx;
                //计算增量
                double fr = f0 / f1x0;
                //迭代修正
                Xr = Xr - fr;
            } while (Math.Abs(Xr1 - Xr) > 1E-12);//Abs(Xr1 - Xr) > 0.000000000001
            return Xr;
        }
        /// <summary>
        /// 面积跟踪公式求f、g系数(万有引力常数1)(箭头:符号)
        /// </summary>
        /// <param name="Semiminor_Axis_Ae">半短轴(箭头:符号,以地球半径为单位)</param>
        /// <param name="r0_Ae">位置矢量模值(以地球半径为单位)</param>
        /// <param name="r0v0_Ae">位置与速度矢量的数量积(以地球半径为单位)</param>
        /// <param name="delta_Tau">时间间隔(t-t0)s*查表数值</param>
        /// <param name="f">拉格朗日系数F(箭头:符号)</param>
        /// <param name="g">拉格朗日系数G(箭头:符号)</param>
        public static void Get_fg_Ae(double Semiminor_Axis_Ae, double r0_Ae, double r0v0_Ae, double delta_Tau, ref double f, ref double g)
        {
            double deltaE = GetDeltaE_Ae_1(Semiminor_Axis_Ae, r0_Ae, r0v0_Ae, delta_Tau);
            // Delta = a(1 − cos ΔE) and h = √a·sin ΔE are the two shared terms of f and g in
            // unit-gravity form.
            double Delta = Semiminor_Axis_Ae * (1 - Math.Cos(deltaE));
            double h = Math.Sqrt(Semiminor_Axis_Ae) * Math.Sin(deltaE);
            // With ΔE = 0, Delta and h are 0, giving f = 1 and g = 0: the identity map for a zero
            // time interval.
            f = 1 - Delta / r0_Ae;
            // g = r0·√a·sin ΔE + a(1 − cos ΔE)·r0v0, with no gravitational factor because the
            // constant is 1.
            g = h * r0_Ae + Delta * r0v0_Ae;
        }
        /// <summary>
        /// 面积跟踪公式求f、g系数(米、秒单位，地球引力常数3.986004356e14)
        /// </summary>
        /// <param name="Semiminor_Axis">半短轴</param>
        /// <param name="r0">位置矢量模值</param>
        /// <param name="r0v0">位置与速度矢量的数量积</param>
        /// <param name="delta_T">时间间隔(t-t0)s</param>
        /// <param name="f">拉格朗日系数F</param>
        /// <param name="g">拉格朗日系数G</param>
        public static void Get_fg(double Semiminor_Axis, double r0, double r0v0, double delta_T, ref double f, ref double g)
        {
            double deltaE = GetDeltaE_1(Semiminor_Axis, r0, r0v0, delta_T);
            double Delta = Semiminor_Axis * (1 - Math.Cos(deltaE));
            // Dividing by the constant inside the square root, and by it again in g, turns the
            // unit-gravity formulas of Get_fg_Ae into metre-second values; ΔE = 0 still gives f =
            // 1, g = 0.
            double h = Math.Sqrt(Semiminor_Axis / 3.986004356e14) * Math.Sin(deltaE);
            f = 1 - Delta / r0;
            g = h * r0 + Delta * r0v0 / 3.986004356e14;
        }
        /// <summary>
        /// SolvePsi(solve)
        /// </summary>
        /// <param name="lambda"></param>
        /// <param name="xi"></param>
        /// <param name="eta"></param>
        /// <param name="Psi"></param>
        /// <param name="sinPsi"></param>
        /// <param name="cosPsi"></param>
        /// <returns></returns>
        public static int SolvePsi(double lambda, double xi, double eta, ref double Psi, ref double sinPsi, ref double cosPsi)
        {
            int iIteration = 0;

            double PsiOld;
            // Newton solve of Psi − xi·sin Psi − eta·cos Psi = lambda, seeded at lambda.
            // ShortPeriodNoSigu1Ele relies on sinPsi and cosPsi being recomputed after each step,
            // so they match the returned Psi.
            Psi = lambda;
            sinPsi = Math.Sin(Psi);
            cosPsi = Math.Cos(Psi);
            do
            {
                PsiOld = Psi;
                // The denominator 1 + eta·sin Psi − xi·cos Psi is the derivative of the left-hand
                // side. With eta = 0 this is Kepler's equation: lambda = 1, xi = 0.1 settles near
                // 1.0886.
                Psi = Psi - (Psi - lambda - xi * sinPsi - eta * cosPsi) / (1 + eta * sinPsi - xi * cosPsi);
                sinPsi = Math.Sin(Psi);
                cosPsi = Math.Cos(Psi);
                iIteration++;
            }
            while (Math.Abs(Psi - PsiOld) > 1E-12);

            // Returns the number of Newton passes, at least 1; the solution comes back through the
            // ref parameters. There is no pass limit.
            return iIteration;
        }
        //RV2Kepler group
        //p.83

        /// <summary>
        /// 位置速度转轨道根数(Matrix形式)
        /// </summary>
        /// <param name="Mjd_UTCG">儒略日</param>
        /// <param name="R">位置</param>
        /// <param name="V">速度</param>
        /// <param name="Ele_Kepler">卡尔凡根数(输出)</param>
        public static void RV2Kepler(double Mjd_UTCG, Matrix R, Matrix V, ref Matrix Ele_Kepler)
        {
            // The column layout is fixed: 0 time, 1 semimajor axis, 2 eccentricity, 3 inclination,
            // 4 node longitude, 5 argument of perigee, 6 true anomaly, 7 mean anomaly, 8 perigee
            // distance, 9 apogee distance. R and V must be in metres and m/s to match the constant
            // used below.
            Ele_Kepler = new Matrix(10, 1);//初始化轨道根数矩阵

            Matrix k = new Matrix(new double[] { 0, 0, 1 }); //定义基矢量

            Matrix h = new Matrix(3, 1);//角动量z轴投影矢量
            Matrix n = new Matrix(3, 1);//角动量向量

            // h is the orbit normal; k × h = (−h_y, h_x, 0) lies in the equatorial plane and
            // points toward the ascending node.
            h = Matrix.Cross(R, V);
            n = Matrix.Cross(k, h);//计算角动量与基矢量间矢量积，结果仍是一个矢量
            //转换成大小与方向
            double module_h = h.Module(0);//计算矢量积模值
            double module_n = n.Module(0);

            double r = R.Module(0);

            // acos of h_z/|h| lies in [0, π] and is the inclination, stored in slot 3.
            double Omega = Math.Acos(h[2, 0] / module_h);//升交点赤经矢量与n求Omega
            // atan2 gives (−π, π]; the shift below moves the node longitude into [0, 2π).
            double Kai = Math.Atan2(n[1, 0], n[0, 0]);//笛卡尔横纵坐标
            if (Kai < 0.0)
            {
                Kai += 2.0 * Math.PI;
            }

            Matrix e = new Matrix(3, 1);//角动量z轴投影矢量
            // The eccentricity vector V × h/μ − R/r points toward perigee and its length is the
            // eccentricity.
            e = Matrix.Cross(V, h) / 3.986004356e14 - R / r;

            double Eccentricity = e.Module(0);//计算矢量积模值,(偏心率)

            //偏心率小于1为椭圆
            if (Eccentricity < 1)
            {
                // a = h²/(μ(1 − e²)), i.e. the semi-latus rectum divided by 1 − e². Example: h²/μ
                // = 7e6 m and e = 0.1 give a ≈ 7.0707e6 m.
                double SemiFocal = module_h * module_h / (3.986004356e14 * (1 - Eccentricity * Eccentricity));//半焦距

                // acos only reaches [0, π]; when perigee lies below the equatorial plane (e_z < 0)
                // the angle is reflected to 2π − angle. The divisions need a nonzero node vector
                // and nonzero eccentricity.
                double rV0 = Math.Acos(Matrix.Dot(n, e) / (module_n * Eccentricity));
                if (e[2, 0] < 0) rV0 = 2 * Math.PI - rV0;

                // Argument of latitude, found the same way from the node vector and R, reflected
                // when R_z < 0.
                double Fai = Math.Acos(Matrix.Dot(n, R) / (module_n * r));
                if (R[2, 0] < 0) Fai = 2 * Math.PI - Fai;

                // True anomaly = argument of latitude − argument of perigee. Both lie in [0, 2π],
                // so one 2π addition suffices: 0.5 − 5.5 = −5.0 becomes about 1.2832.
                double f = Fai - rV0;
                while (f < 0)
                {
                    f = f + 2 * Math.PI;
                }

                //偏近点角
                double E = 2 * Math.Atan(Math.Sqrt((1 - Eccentricity) / (1 + Eccentricity)) * Math.Tan(f / 2));

                //平近点角
                double M = E - Eccentricity * Math.Sin(E);
                // The half-angle formula gives E in (−π, π), so true anomalies past π yield
                // negative M, which this loop lifts into [0, 2π).
                while (M < 0)
                {
                    M = M + 2 * Math.PI;
                }

                Ele_Kepler[0, 0] = Mjd_UTCG;
                Ele_Kepler[1, 0] = SemiFocal;
                Ele_Kepler[2, 0] = Eccentricity;
                Ele_Kepler[3, 0] = Omega;
                Ele_Kepler[4, 0] = Kai;
                Ele_Kepler[5, 0] = rV0;
                Ele_Kepler[6, 0] = f;
                Ele_Kepler[7, 0] = M;
                // Perigee and apogee distances a(1 − e) and a(1 + e): for a ≈ 7.0707e6 m and e =
                // 0.1, about 6.3636e6 and 7.7778e6 m.
                Ele_Kepler[8, 0] = SemiFocal * (1 - Eccentricity);
                Ele_Kepler[9, 0] = SemiFocal * (1 + Eccentricity);//返回偏心率，半焦距，近心距，远心距
            }
            else//一直无法获得半焦距，椭圆与双曲线问题
            {
                // For eccentricity ≥ 1 only time, eccentricity, inclination and node are filled
                // and the rest are 0, so callers that propagate from slot 1 need the elliptic
                // branch.
                Ele_Kepler[0, 0] = Mjd_UTCG;
                Ele_Kepler[1, 0] = 0;
                Ele_Kepler[2, 0] = Eccentricity;
                Ele_Kepler[3, 0] = Omega;
                Ele_Kepler[4, 0] = Kai;
                Ele_Kepler[5, 0] = 0;
                Ele_Kepler[6, 0] = 0;
                Ele_Kepler[7, 0] = 0;
                Ele_Kepler[8, 0] = 0;
                Ele_Kepler[9, 0] = 0;//返回偏心率，半焦距，近心距，远心距
            }
        }
        /// <summary>
        /// 位置速度转轨道根数(矩阵形式)
        /// </summary>
        /// <param name="Mjd_UTCG">儒略日</param>
        /// <param name="R">惯性系位置(km)</param>
        /// <param name="V">惯性系速度(km/s)</param>
        /// <param name="Kepler_Double">开普勒根数</param>
        public static void RV2Kepler(double Mjd_UTCG, Matrix R, Matrix V, ref double[] Kepler_Double)
        {
            // Copies the ten rows of the Matrix result into a fresh array in the same order.
            Kepler_Double = new double[10];//初始化一个double数组
            Matrix Ele_Kepler = new Matrix(10, 1);//初始化轨道根数矩阵
            RV2Kepler(Mjd_UTCG, R, V, ref Ele_Kepler);

            //把矩阵转化为double数组
            for (int i = 0; i < 10; i++)
            {
                Kepler_Double[i] = Ele_Kepler[i, 0];
            }
        }
        /// <summary>
        /// 位置速度转轨道根数(Double形式)
        /// </summary>
        /// <param name="Mjd_UTCG">儒略日</param>
        /// <param name="R_Double">惯性系位置(km)</param>
        /// <param name="V_Double">惯性系速度(km/s)</param>
        /// <param name="Kepler_Double">开普勒根数</param>
        public static void RV2Kepler(double Mjd_UTCG, double[] R_Double, double[] V_Double, ref double[] Kepler_Double)
        {
            // Wraps the arrays as matrices so the Matrix overload does the work; each array needs
            // three components.
            Matrix R = new Matrix(R_Double);//讲Double[]转换为Matrix形式
            Matrix V = new Matrix(V_Double);
            RV2Kepler(Mjd_UTCG, R, V, ref Kepler_Double);
        }
        /// <summary>
        /// 位置速度转轨道根数(6个参数存在Double[]数组里)
        /// </summary>
        /// <param name="Mjd_UTCG">儒略日</param>
        /// <param name="RV">轨道位置速度</param>
        /// <param name="Kepler_Double">轨道根数</param>
        public static void RV2Kepler(double Mjd_UTCG, double[] RV, ref double[] Kepler_Double)
        {
            // Splits a six-entry state (x, y, z, vx, vy, vz) into position and velocity.
            Matrix R = new Matrix(new double[] { RV[0], RV[1], RV[2] });
            Matrix V = new Matrix(new double[] { RV[3], RV[4], RV[5] });
            RV2Kepler(Mjd_UTCG, R, V, ref Kepler_Double);
        }
        /// <summary>
        /// 位置速度转轨道6根数(无量纲形式)
        /// </summary>
        /// <param name="Mjd_UTCG">儒略日</param>
        /// <param name="RV">位置速度(箭头)</param>
        /// <param name="Kepler_Double">轨道6根数(箭头)</param>
        public static void GetEle_Kepler_Sat(double Mjd_UTCG, double[] RV, ref double[] Kepler_Double)
        {
            // RV is in Earth radii, and in Earth radii per EarthConstant.T. It is scaled to metres
            // and m/s before conversion, and the lengths in slots 1, 8 and 9 are scaled back to
            // Earth radii below.
            Matrix R = new Matrix(new double[] { RV[0] * EarthConstant.R, RV[1] * EarthConstant.R, RV[2] * EarthConstant.R });
            // Velocity scale is R/T per component, matching the time unit EarthConstant.T.
            Matrix V = new Matrix(new double[] { RV[3] * EarthConstant.R / EarthConstant.T, RV[4] * EarthConstant.R / EarthConstant.T, RV[5] * EarthConstant.R / EarthConstant.T });
            RV2Kepler(Mjd_UTCG, R, V, ref Kepler_Double);
            // Only the length slots need rescaling; eccentricity and angles are unit-free, and
            // slot 0 is the time passed in.
            Kepler_Double[1] = Kepler_Double[1] / EarthConstant.R;
            Kepler_Double[8] = Kepler_Double[8] / EarthConstant.R;
            Kepler_Double[9] = Kepler_Double[9] / EarthConstant.R;
        }

        /// <summary>
        /// 位置速度转轨道6根数(无量纲形式,除例儒略日)(返回形式)(注意是SEMP,非箭头)
        /// </summary>
        /// <param name="RV">位置速度(箭头)</param>
        /// <returns></returns>
        public static double[] GetEle_Kepler_Sat(double[] RV)
        {
            // Slot 0 is dropped from the returned array, so the time value passed here does not
            // reach the caller.
            double Mjd_UTCG = 0.0;
            double[] ele = new double[10];
            GetEle_Kepler_Sat(Mjd_UTCG, RV, ref ele);
            // Returns semimajor axis, eccentricity, inclination, node longitude, argument of
            // perigee and true anomaly, i.e. slots 1 to 6.
            return new double[] { ele[1], ele[2], ele[3], ele[4], ele[5], ele[6] };//前6个轨道根数
        }
        //Kepler2RV group
        //p.87
        /// <summary>
        /// 根数转位置速度(矩阵形式)
        /// </summary>
        /// <param name="Ele_Kepler"></param>
        /// <param name="Mjd_UTCG"></param>
        /// <param name="R"></param>
        /// <param name="V"></param>
        public static void Kepler2RV_1(double[] Ele_Kepler, ref double Mjd_UTCG, ref Matrix R, ref Matrix V)
        {
            // Takes the state from mean anomaly (slot 7) through the Kepler solver; slot 6 is read
            // but not used.
            Mjd_UTCG = Ele_Kepler[0];//儒略日不变

            double SemiFocal = Ele_Kepler[1];
            double Eccentricity = Ele_Kepler[2];
            double Omega = Ele_Kepler[3];
            double Kai = Ele_Kepler[4];
            double rV0 = Ele_Kepler[5];
            double Fai = Ele_Kepler[6];
            double M = Ele_Kepler[7];

            double Eccentric_Anomaly = Mean_Anomaly2Eccentric_Anomaly(Eccentricity, M);

            double sinE = Math.Sin(Eccentric_Anomaly);
            double cosE = Math.Cos(Eccentric_Anomaly);

            // A is the product of the three rotations by node longitude, inclination and argument
            // of perigee, applied to perifocal vectors below.
            Matrix A = AxesTransformations.Rotation_Z(-Kai) * AxesTransformations.Rotation_X(-Omega) * AxesTransformations.Rotation_Z(-rV0);
            // Perifocal position (a(cos E − e), a√(1 − e²)·sin E, 0).
            R = A * new Matrix(new double[] { SemiFocal * (cosE - Eccentricity), SemiFocal * Math.Sqrt(1 - Eccentricity * Eccentricity) * sinE, 0 });

            double r = SemiFocal * (1 - Eccentricity * cosE);

            // h = √(μa)/r equals n·a²/r, the factor common to both velocity components.
            double h = Math.Sqrt(3.986004356e14 * SemiFocal) / r;
            // Example: e = 0 and E = 0 give position (a, 0, 0), r = a and velocity (0, √(μ/a), 0)
            // before rotation, the circular speed.
            V = A * new Matrix(new double[] { -h * sinE, h * Math.Sqrt(1 - Eccentricity * Eccentricity) * cosE, 0 });
        }
        /// <summary>
        /// 根数转位置速度 
        /// </summary>
        /// <param name="Ele_Kepler">开普勒轨道根数</param>
        /// <param name="Mjd_UTCG">儒略日</param>
        /// <param name="R">位置</param>
        /// <param name="V">速度</param>
        public static void Kepler2RV(double[] Ele_Kepler, ref double Mjd_UTCG, ref Matrix R, ref Matrix V)
        {
            // Same inputs as Kepler2RV_1, but the state is built from two rotated basis vectors
            // instead of rotating perifocal vectors.
            Mjd_UTCG = Ele_Kepler[0];//儒略日不变

            double SemiFocal = Ele_Kepler[1];
            double Eccentricity = Ele_Kepler[2];
            double Omega = Ele_Kepler[3];
            double Kai = Ele_Kepler[4];
            double rV0 = Ele_Kepler[5];
            double Fai = Ele_Kepler[6];
            double M = Ele_Kepler[7];

            double Eccentric_Anomaly = Mean_Anomaly2Eccentric_Anomaly(Eccentricity, M);

            double sinE = Math.Sin(Eccentric_Anomaly);
            double cosE = Math.Cos(Eccentric_Anomaly);

            Matrix Unit1 = new Matrix(3, 1);
            Unit1[0, 0] = 1;
            Unit1[1, 0] = 0;
            Unit1[2, 0] = 0;

            // u is the first basis vector rotated by the node, inclination and perigee angles.
            Matrix u = AxesTransformations.Rotation_Z(-Kai) * AxesTransformations.Rotation_X(-Omega) * AxesTransformations.Rotation_Z(-rV0) * Unit1;
            // w uses the perigee angle offset by a further −π/2 in the last rotation.
            Matrix w = AxesTransformations.Rotation_Z(-Kai) * AxesTransformations.Rotation_X(-Omega) * AxesTransformations.Rotation_Z(-rV0 - Math.PI / 2) * Unit1;

            // Position combines u and w with the perifocal components a(cos E − e) and a√(1 −
            // e²)·sin E.
            R = SemiFocal * (cosE - Eccentricity) * u + SemiFocal * Math.Sqrt(1 - Eccentricity * Eccentricity) * sinE * w;
            // r comes from the built position vector rather than from a(1 − e·cos E).
            double r = R.Module(0);
            double h = Math.Sqrt(3.986004356e14 * SemiFocal) / r;
            V = -h * (sinE * u - Math.Sqrt(1 - Eccentricity * Eccentricity) * cosE * w);
        }
        /// <summary>
        /// 根数转位置速度 
        /// </summary>
        /// <param name="Ele_Kepler">开普勒轨道根数</param>
        /// <param name="R">位置</param>
        /// <param name="V">速度</param>
        public static void Kepler2RV(double[] Ele_Kepler, ref Matrix R, ref Matrix V)
        {
            // The time from slot 0 is read into a local and discarded.
            double A = 0;
            Kepler2RV(Ele_Kepler, ref A, ref R, ref V);
        }
        /// <summary>
        /// 根数转位置速度 (返回形式)
        /// </summary>
        /// <param name="Ele_Kepler">开普勒轨道根数</param>
        /// <param name="PositionSpeed">位置速度(double[])</param>
        public static void Kepler2RV(double[] Ele_Kepler, ref double[] PositionSpeed)
        {
            double A = 0;
            Matrix R = new Matrix(3, 1);
            Matrix V = new Matrix(3, 1);
            Kepler2RV(Ele_Kepler, ref A, ref R, ref V);
            // Seven entries: time, then position x, y, z, then velocity x, y, z.
            PositionSpeed = new double[7] { A, R[0, 0], R[1, 0], R[2, 0], V[0, 0], V[1, 0], V[2, 0] };
        }
        //Kepler1_2_Kepler2_TwoBody group
        //P.91
        /// <summary>
        /// 开普勒轨道通过二体飞行模型，由t0变为t1的轨道根数								
        /// </summary>
        /// <param name="Ele_Kepler0">t0_轨道根数(Double型轨道根数)</param>
        /// <param name="Mjd_UTCG1">t1_儒略日时间</param>
        /// <param name="Ele_Kepler1">t1_轨道根数</param>
        public static void Kepler1_2_Kepler2_TwoBody(double[] Ele_Kepler0, double Mjd_UTCG1, ref double[] Ele_Kepler1)
        {
            // Needs slots 0 to 8 of a ten-slot array such as RV2Kepler produces; slot 1 must be
            // positive for the mean motion below.
            double Mjd_UTCG0 = Ele_Kepler0[0];

            double SemiFocal = Ele_Kepler0[1];
            double Eccentricity = Ele_Kepler0[2];
            double Omega = Ele_Kepler0[3];
            double Kei = Ele_Kepler0[4];
            double rV0 = Ele_Kepler0[5];
            double Fai = Ele_Kepler0[6];
            double M = Ele_Kepler0[7];
            double Eccentric_Anomaly = Mean_Anomaly2Eccentric_Anomaly(Eccentricity, M);

            // n = √(μ/a³). For a = 7e6 m, n ≈ 1.078e-3 rad/s.
            double n = Math.Sqrt(3.986004356e14 / SemiFocal / SemiFocal / SemiFocal);//平运动角速度
            // The time difference is in days and is converted with 86400 s per day. A 0.01-day
            // step is 864 s, so M advances by about 0.931 rad at a = 7e6 m.
            double M1 = M + (Mjd_UTCG1 - Mjd_UTCG0) * 24 * 3600 * n;//平近点角
            // Brings M1 into [0, 2π]; a value of exactly 2π stays. The loops run once per full
            // revolution, so long spans take more passes.
            while (M1 > 2 * Math.PI)
            {
                M1 = M1 - 2.0 * Math.PI;
            }
            while (M1 < 0)
            {
                M1 = M1 + 2.0 * Math.PI;
            }

            // Under two-body motion only time, true anomaly and mean anomaly change; every other
            // slot is copied from the t0 elements.
            Ele_Kepler1 = new double[10];
            Ele_Kepler1[0] = Mjd_UTCG1;//儒略日
            Ele_Kepler1[1] = Ele_Kepler0[1];//半长轴
            Ele_Kepler1[2] = Ele_Kepler0[2];//偏心率
            Ele_Kepler1[3] = Ele_Kepler0[3];//轨道倾角
            Ele_Kepler1[4] = Ele_Kepler0[4];//升交点经度
            Ele_Kepler1[5] = Ele_Kepler0[5];//近地点幅角
            // True anomaly recomputed from the advanced mean anomaly through the Kepler solver.
            Ele_Kepler1[6] = Mean_Anomaly2True_Anomaly(Eccentricity, M1);//真近点角
            Ele_Kepler1[7] = M1;//历元时刻平近点角(弧度)
            Ele_Kepler1[8] = Ele_Kepler0[8];//近心距
            Ele_Kepler1[9] = Ele_Kepler0[9];//远心距
        }
        /// <summary>
        /// 开普勒轨道通过二体飞行,由t0变为t1的轨道根数(位置与速度)							
        /// </summary>
        /// <param name="Mjd_UTCG0">t0</param>
        /// <param name="R0">t0_位置</param>
        /// <param name="V0">t0_速度</param>
        /// <param name="Mjd_UTCG1">t1</param>
        /// <param name="R1">t1_位置</param>
        /// <param name="V1">t1_速度</param>
        public static void RV1_2_RV2_TwoBody(double Mjd_UTCG0, Matrix R0, Matrix V0, double Mjd_UTCG1, ref Matrix R1, ref Matrix V1)
        {
            double[] Ele_Kepler_0 = new double[10];
            double[] Ele_Kepler_1 = new double[10];
            // State → elements → advanced elements → state. The elements must come from the
            // elliptic branch of RV2Kepler, since slot 1 is zero otherwise.
            RV2Kepler(Mjd_UTCG0, R0, V0, ref Ele_Kepler_0);
            Kepler1_2_Kepler2_TwoBody(Ele_Kepler_0, Mjd_UTCG1, ref Ele_Kepler_1);
            Kepler2RV(Ele_Kepler_1, ref R1, ref V1);
        }
        /// <summary>
        /// 开普勒轨道通过二体飞行,由t0变为一串t1的轨道根数(位置与速度)							
        /// </summary>
        /// <param name="Mjd_UTCG0">t0</param>
        /// <param name="R0">t0_位置</param>
        /// <param name="V0">t0_速度</param>
        /// <param name="Mjd_UTCG1">一串t1</param>
        /// <param name="xyz_dxdydz">t1_一串位置与速度</param>
        public static void RV1_2_RV2_TwoBody(double Mjd_UTCG0, Matrix R0, Matrix V0, double[] Mjd_UTCG1, ref double[,] xyz_dxdydz)
        {
            // One row per requested time: time in column 0, position in 1–3, velocity in 4–6. An
            // empty time array gives an empty result.
            int n = Mjd_UTCG1.Length;
            xyz_dxdydz = new double[n, 7];

            for (int ii = 0; ii < n; ii++)
            {
                Matrix R1 = new Matrix(3, 1);
                Matrix V1 = new Matrix(3, 1);

                // Each row is propagated from the same t0 state, not from the previous row, so
                // rows do not depend on one another.
                RV1_2_RV2_TwoBody(Mjd_UTCG0, R0, V0, Mjd_UTCG1[ii], ref R1, ref V1);

                xyz_dxdydz[ii, 0] = Mjd_UTCG1[ii];
                xyz_dxdydz[ii, 1] = R1[0, 0];
                xyz_dxdydz[ii, 2] = R1[1, 0];
                xyz_dxdydz[ii, 3] = R1[2, 0];
                xyz_dxdydz[ii, 4] = V1[0, 0];
                xyz_dxdydz[ii, 5] = V1[1, 0];
                xyz_dxdydz[ii, 6] = V1[2, 0];
            }
        }
        //GetParameter group
        //p.179
        /// <summary>
        /// 计算开普勒轨道在地球自转轴归化地球台心系中的经纬高度及近中远心距(轨道根数转位置速度)
        /// </summary>
        /// <param name="Ele_Kepler">开普勒6根数+1</param>
        /// <param name="UT1">历元时间</param>
        /// <param name="R">位置</param>
        /// <param name="V">速度</param>
        public static void GetLLA_WGS84(double[] Ele_Kepler, ref double UT1, ref Matrix R, ref Matrix V)
        {
            // Reads slots 0 to 6; unlike Kepler2RV the state comes from the true anomaly in slot
            // 6, converted to E directly without the Kepler solver.
            double Mjd_UTC = Ele_Kepler[0];//时间

            double SemiFocal = Ele_Kepler[1];//半长轴
            double Eccentricity = Ele_Kepler[2];//偏心率
            double Omega = Ele_Kepler[3];//轨道倾角
            double Kai = Ele_Kepler[4];//升交点经度
            double rV0 = Ele_Kepler[5];//近地点幅角
            double Fai = Ele_Kepler[6];//真近点角

            double Eccentric_Anomaly = True_Anomaly2Eccentric_Anomaly(Eccentricity, Fai);//偏近点角

            // Shifts the time back by one third of a day (8 hours); GetParameter adds the same 1/3
            // back when it writes slot 0.
            UT1 = Mjd_UTC - 1.0 / 3.0;

            double sinE = Math.Sin(Eccentric_Anomaly);
            double cosE = Math.Cos(Eccentric_Anomaly);

            // Same rotation and perifocal formulas as Kepler2RV_1, so for consistent slots 6 and 7
            // both give the same state.
            Matrix A = AxesTransformations.Rotation_Z(-Kai) * AxesTransformations.Rotation_X(-Omega) * AxesTransformations.Rotation_Z(-rV0);

            R = A * new Matrix(new double[] { SemiFocal * (cosE - Eccentricity), SemiFocal * Math.Sqrt(1 - Eccentricity * Eccentricity) * sinE, 0 });

            double r = SemiFocal * (1 - Eccentricity * cosE);

            double h = Math.Sqrt(3.986004356e14 * SemiFocal) / r;

            V = A * new Matrix(new double[] { -h * sinE, h * Math.Sqrt(1 - Eccentricity * Eccentricity) * cosE, 0 });
        }
        /// <summary>
        /// 计算参数
        /// </summary>
        /// <param name="UT1">历元时间</param>
        /// <param name="R">位置</param>
        /// <param name="V">速度</param>
        /// <param name="A">加速度</param>
        /// <param name="LLA">大地经纬时坐标</param>
        /// <param name="Parmeters">参数(矩阵形式)</param>
        public static void GetParameter(double UT1, Matrix R, Matrix V, Matrix A, Matrix LLA, ref Matrix Parmeters)
        {
            // Fills slots 0–26 and 30–39; slots 27–29 are not written here.
            Parmeters = new Matrix(40, 1);

            Matrix R_ECEF = new Matrix(3, 1);
            Matrix V_ECEF = new Matrix(3, 1);
            // Converts the inertial state to the Earth-fixed frame at UT1; the Earth-fixed
            // position and velocity feed the geodetic, look-angle and ground-relative values
            // below.
            ICRS.TrueOfDate2ECEF_PolarWandering(R, V, UT1, ref R_ECEF, ref V_ECEF);//坐标变换

            Matrix A_2body = new Matrix(3, 1);
            // Gravity is evaluated at the inertial position; it is the two-body reference
            // subtracted from A in value4 and value5.
            A_2body = Earth.GetGravity(R);//点G

            double module_A_2body = A_2body.Module(0);

            Matrix LLA0 = new Matrix(3, 1);
            LLA0 = Earth.Cartesian2Geodetic(R_ECEF);//点D

            Matrix AER = new Matrix(3, 1);
            // Azimuth, elevation and range of the Earth-fixed position as seen from the site at
            // LLA.
            ITRS.ECEF2Aer_Facility(R_ECEF, LLA, ref AER);//点E

            double module_R = R.Module(0);
            double module_V = V.Module(0);
            // asin of cos(angle between R and V) is the angle of the velocity above the plane
            // perpendicular to R; it is 0 for a circular orbit.
            double rr = Math.Asin(Matrix.Dot(R, V) / (module_R * module_V));

            double module_R_ECEF = R_ECEF.Module(0);
            double module_V_ECEF = V_ECEF.Module(0);
            // Same angle with the Earth-fixed state, so it includes Earth rotation.
            double rr_ECEF = Math.Asin(Matrix.Dot(R_ECEF, V_ECEF) / (module_R_ECEF * module_V_ECEF));

            Matrix UN = new Matrix(new double[] { 0, 0, 1 });

            Matrix P1 = new Matrix(3, 1);
            // P1 = R_ECEF × ẑ is horizontal and perpendicular to the local meridian plane.
            P1 = Matrix.Cross(R_ECEF, UN);

            Matrix P2 = new Matrix(3, 1);
            // P2 is the normal of the Earth-fixed orbit plane.
            P2 = Matrix.Cross(R_ECEF, V_ECEF);

            // acos of the normalised dot product gives the angle between P1 and P2 in [0, π]; it
            // is reflected to 2π − value1 when P2 points below the equatorial plane.
            double value1 = Matrix.Dot(P1, P2) / (P1.Module(0) * P2.Module(0));
            value1 = Math.Acos(value1);
            if (P2[2, 0] < 0)
            {
                value1 = 2 * Math.PI - value1;
            }

            // Component of A along the radius vector.
            double value2 = Matrix.Dot(R, A) / module_R;
            // Component of A along the velocity.
            double value3 = Matrix.Dot(V, A) / module_V;
            // Along-velocity acceleration with gravity's along-velocity part removed.
            double value4 = value3 - Matrix.Dot(V, A_2body) / module_V;

            Matrix RXV = new Matrix(3, 1);
            Matrix RXVXV = new Matrix(3, 1);
            RXV = Matrix.Cross(V, R);
            // (V × R) × V lies in the orbit plane perpendicular to V, so value5 is the in-plane
            // cross-track part of A minus gravity.
            RXVXV = Matrix.Cross(RXV, V);
            double value5 = Matrix.Dot(RXVXV, (A - A_2body)) / RXVXV.Module(0);

            // Undoes the 1/3-day shift applied by GetLLA_WGS84.
            Parmeters[0, 0] = UT1 + 1.0 / 3.0;
            Parmeters[1, 0] = LLA0[0, 0];
            Parmeters[2, 0] = LLA0[1, 0];
            Parmeters[3, 0] = LLA0[2, 0];

            Parmeters[4, 0] = R_ECEF[0, 0];
            Parmeters[5, 0] = R_ECEF[1, 0];
            Parmeters[6, 0] = R_ECEF[2, 0];
            Parmeters[7, 0] = V_ECEF[0, 0];
            Parmeters[8, 0] = V_ECEF[1, 0];
            Parmeters[9, 0] = V_ECEF[2, 0];

            Parmeters[10, 0] = AER[0, 0];
            Parmeters[11, 0] = AER[1, 0];
            Parmeters[12, 0] = AER[2, 0];

            Parmeters[13, 0] = module_V;
            Parmeters[14, 0] = module_R;

            Parmeters[15, 0] = rr;
            Parmeters[16, 0] = module_V_ECEF;
            Parmeters[17, 0] = rr_ECEF;
            Parmeters[18, 0] = value1;
            Parmeters[19, 0] = A_2body[0, 0];
            Parmeters[20, 0] = A_2body[1, 0];
            Parmeters[21, 0] = A_2body[2, 0];
            Parmeters[22, 0] = value2;
            Parmeters[23, 0] = value3;
            Parmeters[24, 0] = value4;
            Parmeters[25, 0] = value5;
            // Magnitude of the non-gravitational in-plane acceleration from its along-track and
            // cross-track parts.
            Parmeters[26, 0] = Math.Sqrt(value4 * value4 + value5 * value5);

            Matrix Ele_Kepler = new Matrix(10, 1);
            // Elements use the unshifted UT1, so slot 30 holds UT1 while slot 0 holds UT1 + 1/3.
            RV2Kepler(UT1, R, V, ref Ele_Kepler);

            Parmeters[30, 0] = Ele_Kepler[0, 0];
            Parmeters[31, 0] = Ele_Kepler[1, 0];
            Parmeters[32, 0] = Ele_Kepler[2, 0];
            Parmeters[33, 0] = Ele_Kepler[3, 0];
            Parmeters[34, 0] = Ele_Kepler[4, 0];
            Parmeters[35, 0] = Ele_Kepler[5, 0];
            Parmeters[36, 0] = Ele_Kepler[6, 0];
            Parmeters[37, 0] = Ele_Kepler[7, 0];
            Parmeters[38, 0] = Ele_Kepler[8, 0];
            Parmeters[39, 0] = Ele_Kepler[9, 0];
        }
        /// <summary>
        /// 计算参数
        /// </summary>
        /// <param name="UT1">历元时间</param>
        /// <param name="R">位置</param>
        /// <param name="V">速度</param>
        /// <param name="A">加速度</param>
        /// <param name="LLA">大地经纬坐标</param>
        /// <param name="Parmeters">参数数组形式</param>
        public static void GetParameter(double UT1, Matrix R, Matrix V, Matrix A, Matrix LLA, ref double[] Parmeters)
        {
            Matrix Parmeters_Matrix = new Matrix(40, 1);
            GetParameter(UT1, R, V, A, LLA, ref Parmeters_Matrix);
            // Copies all 40 rows, including the unwritten slots 27–29, into the array.
            Parmeters = new double[40];

            for (int ii = 0; ii < 40; ii++)
            {
                Parmeters[ii] = Parmeters_Matrix[ii, 0];
            }
        }
        /// <summary>
        /// 计算参数
        /// </summary>
        /// <param name="UT1">历元时间</param>
        /// <param name="R">位置</param>
        /// <param name="V">速度</param>
        /// <param name="A">加速度</param>
        /// <param name="LLA">大地经纬坐标</param>
        /// <param name="Parmeters">参数数组形式</param>
        public static void GetParameter(double UT1, double[] R, double[] V, double[] A, double[] LLA, ref double[] Parmeters)
        {

            // Wraps each array as a Matrix and defers to the Matrix overload.
            Matrix R_M = new Matrix(R);
            Matrix V_M = new Matrix(V);
            Matrix A_M = new Matrix(A);
            Matrix LLA_M = new Matrix(LLA);
            GetParameter(UT1, R_M, V_M, A_M, LLA_M, ref Parmeters);
        }
        /// <summary>
        /// 计算参数
        /// </summary>
        /// <param name="Ele_Kepler">t0_轨道根数(Double型轨道根数)</param>
        /// <param name="Mjd1">t1_儒略日时间</param>
        /// <param name="LLA">大地经纬时坐标</param>
        /// <param name="Parmeters">参数(数组形式)</param>
        public static void GetParameter(double[] Ele_Kepler, double Mjd1, Matrix LLA, ref double[] Parmeters)
        {
            // The propagation call replaces this array with a new ten-slot array.
            double[] Ele_Kepler1 = new double[7];
            Kepler1_2_Kepler2_TwoBody(Ele_Kepler, Mjd1, ref Ele_Kepler1);

            double UT1 = 0;
            Matrix R = new Matrix(3, 1);
            Matrix V = new Matrix(3, 1);

            // UT1 receives slot 0, which is Mjd1 itself, so the table's slot 0 becomes Mjd1 + 1/3.
            Kepler2RV(Ele_Kepler1, ref UT1, ref R, ref V);

            Matrix A = new Matrix(3, 1);
            // The acceleration passed on is gravity only, from the same call GetParameter uses for
            // its two-body reference.
            A = Earth.GetGravity(R);//注意是地心
            GetParameter(UT1, R, V, A, LLA, ref Parmeters);
        } 
        /// <summary>
        /// Newton牛顿迭代数值法
        /// </summary>
        /// <param name="x0">初值</param>
        /// <param name="epsilon">精度</param>
        /// <param name="args">辅助参数</param>
        /// <returns></returns>
        public static double NewTonIteration(double x0, double epsilon, double[] args)
        {
            // Solves x − args[0] − (args[1]·sin x + args[2]·cos x) = 0; args needs at least three
            // entries.
            double x = x0;
            double dx = 0; int count = 0;

            do
            {
                //迭代计算
                count++;
                double sin = Math.Sin(x);
                double cos = Math.Cos(x);
                double f0 = x - args[0] - (args[1] * sin + args[2] * cos);
                // Derivative of the residual; an exact zero throws rather than dividing.
                double f1 = 1 - args[1] * cos + args[2] * sin;

                if (f1 == 0)
                {
                    throw (new Exception("NewTonIteration:除式分母不能为零."));
                }

                dx = f0 / f1;
                // The loop continues while a step is at least epsilon or fewer than 100 passes
                // have run, so it always makes at least 100 passes and has no upper limit.
                x = x - dx;

            } while (Math.Abs(dx) >= epsilon || count < 100);

            return x;
        }
        /// <summary>
        /// 轨道根数转位置速度
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        public static Matrix KeplerEle2RV(double[] ele)
        {
            //根数转和位置速度，迭代角度
            double Semimajor_Axis = ele[0];
            // Element order here is semimajor axis, eccentricity, inclination, node longitude,
            // argument of perigee, mean anomaly, without the time slot of the ten-slot arrays.
            double Eccentricity = ele[1];
            double ia0 = ele[2];
            double Omeag0 = ele[3];
            double w0 = ele[4];
            double Mean_Anomaly = ele[5];
            double Eccentric_Anomaly = Mean_Anomaly2Eccentric_Anomaly(Eccentricity, Mean_Anomaly);
            double sinE = Math.Sin(Eccentric_Anomaly);
            double cosE = Math.Cos(Eccentric_Anomaly);
            double C1, C2;

            // Same rotation order as Kepler2RV_1: node, inclination, argument of perigee.
            Matrix M = AxesTransformations.Rotation_Z(-Omeag0) * AxesTransformations.Rotation_X(-ia0) * AxesTransformations.Rotation_Z(-w0);
            C1 = Math.Sqrt(1 - Eccentricity * Eccentricity); C2 = Math.Sqrt(3.986004356e14 * Semimajor_Axis);
            Matrix Position = M * new Matrix(new double[] { Semimajor_Axis * (cosE - Eccentricity), Semimajor_Axis * C1 * sinE, 0 });

            double R = Semimajor_Axis * (1 - Eccentricity * cosE);
            // Speed factor √(μa)/r; the earlier value of C2 is overwritten here.
            C2 = Math.Sqrt(3.986004356e14 * Semimajor_Axis) / R;
            Matrix Speed = M * new Matrix(new double[] { -C2 * sinE, C2 * C1 * cosE, 0 });

            // Returns a 3×2 matrix: column 0 is position, column 1 is velocity.
            return new Matrix(new double[,] { { Position[0, 0], Speed[0, 0] }, { Position[1, 0], Speed[1, 0] }, { Position[2, 0], Speed[2, 0] } });
        }
        /// <summary>
        /// Newton迭代求解广义开普勒方程
        /// </summary>
        /// <param name="x0">初值</param>
        /// <param name="epsilon">精度</param>
        /// <param name="args">辅助参数</param>
        /// <returns></returns>
        private static double NewTonIteration_GKepler(double x0, double epsilon, double[] args)
        {
            // Same residual, derivative, zero check and at-least-100-pass loop as NewTonIteration.
            double x = x0;
            double dx = 0; int count = 0;

            do
            {
                //迭代计算
                count++;
                double sin = Math.Sin(x);
                double cos = Math.Cos(x);
                double f0 = x - args[0] - (args[1] * sin + args[2] * cos);
                double f1 = 1 - args[1] * cos + args[2] * sin;
                if (f1 == 0)
                {
                    throw (new Exception("NewTonIteration_GKepler:除式分母不能为零."));
                }
                dx = f0 / f1;
                x = x - dx;
            } while (Math.Abs(dx) >= epsilon || count < 100);
            return x;
        }
        /// <summary>
        /// 轨道根数转位置速度
        /// </summary>
        /// <param name="ele">开普勒根数(半长轴，无量纲offset，倾角，升交点经度，近地点辐角，平近点角)</param>
        /// <returns></returns>
        public static double[] NoSigu12RV(double[] ele)
        {
            double E = 0;
            string Str = string.Empty;

            // Solves E − ele[5] − (ele[3]·sin E + ele[4]·cos E) = 0 seeded at ele[5] with
            // tolerance 1e-12; a zero derivative is rethrown with this method's name prefixed to
            // the message.
            try
            {
                //根数制换，迭代角度
                E = NewTonIteration_GKepler(ele[5], 1e-12, new double[] { ele[5], ele[3], ele[4] });
            }
            catch (Exception e)
            {
                Str = e.Message;
                throw (new Exception("NoSigu12RV:" + Str));
            }

            double[] YV = null;

            double SIN_E = Math.Sin(E);
            double COS_E = Math.Cos(E);
            // Because E − ele[5] = ele[3]·sin E + ele[4]·cos E at the solution, R_a = 1 + kk is
            // the radius over ele[0]. Example: ele[3] = ele[4] = 0 gives kk = 0, Rr = ele[0], E =
            // ele[5] and offset 0, so fg = E.
            double kk = ele[4] * SIN_E - ele[3] * COS_E;
            double R_a = 1 + kk;
            double Rr = ele[0] * R_a;
            double offset = (E - ele[5]) / R_a;
            // lam = 1 − ele[3]² − ele[4]² must be positive for the square roots below.
            double lam = 1 - ele[3] * ele[3] - ele[4] * ele[4];
            double dd = 1 + kk / (1 + Math.Sqrt(lam));
            // fg is the angle from P at which the position lies, formed from E plus an asin
            // correction.
            double fg = E + Math.Asin(offset * dd);
            double SIN_FG = Math.Sin(fg), COS_FG = Math.Cos(fg);
            double SIN_i = Math.Sin(ele[2]), COS_i = Math.Cos(ele[2]);
            double SIN_m = Math.Sin(ele[1]), COS_m = Math.Cos(ele[1]);
            // P and Q are the in-plane unit directions built from ele[2] and ele[1].
            double P1 = COS_i, P2 = SIN_i, P3 = 0;
            double Q1 = -SIN_i * COS_m, Q2 = COS_i * COS_m, Q3 = SIN_m;
            double X2Y = Rr * COS_FG, X2X = Rr * SIN_FG;
            // Velocities divide by √(ele[0]·lam) with no gravitational factor, which fits units
            // where that constant is 1.
            double SQR_a = Math.Sqrt(ele[0] * lam);
            double SQR2 = (ele[4] - SIN_FG) / SQR_a, SQRF = (ele[3] + COS_FG) / SQR_a;
            YV = new double[6];
            // Position is Rr·cos fg along P plus Rr·sin fg along Q; velocity uses the coefficients
            // SQR2 and SQRF on the same P and Q.
            YV[0] = X2Y * P1 + X2X * Q1;
            YV[1] = X2Y * P2 + X2X * Q2;
            YV[2] = X2Y * P3 + X2X * Q3;
            YV[3] = SQR2 * P1 + SQRF * Q1;
            YV[4] = SQR2 * P2 + SQRF * Q2;
            YV[5] = SQR2 * P3 + SQRF * Q3;
            return YV;
        }
        /// <summary>
        /// 由瞬时六根数转化为平根数
        /// </summary>
        /// <param name="insele">瞬时轨道六根数</param>
        public static double[] Ins2MeanKeplerEle(double[] insele)
        {
            // Fixed-point iteration mean = instantaneous − short-period(mean), stopping when every
            // component of the correction changes by at most 1e-12.
            double epsilon = 1E-12;
            int count = 0;

            double[] old = new double[6];
            double[] V = new double[6];

            //转正声面积跟踪
            double[] meanele = new double[6];
            // The first guess is the instantaneous set itself.
            meanele[0] = insele[0];
            meanele[1] = insele[1];
            meanele[2] = insele[2];
            meanele[3] = insele[3];
            meanele[4] = insele[4];
            meanele[5] = insele[5];

            do
            {
                // V keeps the previous correction; old starts as zeros, so the first comparison is
                // against zero.
                V[0] = old[0];
                V[1] = old[1];
                V[2] = old[2];
                V[3] = old[3];
                V[4] = old[4];
                V[5] = old[5];
                // The correction is evaluated at the current mean estimate and subtracted from the
                // fixed instantaneous values.
                old = ShortPeriodKeplerEle(meanele);
                meanele[0] = insele[0] - old[0];
                meanele[1] = insele[1] - old[1];
                meanele[2] = insele[2] - old[2];
                meanele[3] = insele[3] - old[3];
                meanele[4] = insele[4] - old[4];
                meanele[5] = insele[5] - old[5];

                count++;
                // After 101 passes the loop stops and returns the latest estimate, with no flag
                // for non-convergence.
                if (count > 100)
                {
                    break;
                }

            } while (Math.Abs(V[0] - old[0]) > epsilon || Math.Abs(V[1] - old[1]) > epsilon || Math.Abs(V[2] - old[2]) > epsilon || Math.Abs(V[3] - old[3]) > epsilon || Math.Abs(V[4] - old[4]) > epsilon || Math.Abs(V[5] - old[5]) > epsilon);

            return meanele;
        }
        /// <summary>
        /// 由平根数转化为瞬时六根数轨道
        /// </summary>
        /// <param name="meanele">平根数、无量康化坐标系，历元时刻的真近点角</param>
        public static double[] Mean2InsKeplerEle(double[] meanele)
        {
            // Instantaneous = mean + correction, with slots 4 and 5 wrapped below and the rest
            // left as summed.
            double[] delta_K = ShortPeriodKeplerEle(meanele);

            double[] insele = new double[6];
            insele[0] = meanele[0] + delta_K[0];
            insele[1] = meanele[1] + delta_K[1];
            insele[2] = meanele[2] + delta_K[2];
            insele[3] = meanele[3] + delta_K[3];
            insele[4] = meanele[4] + delta_K[4];
            insele[5] = meanele[5] + delta_K[5];

            // Wraps slots 4 and 5 into [0, 2π): −0.5 becomes about 5.7832.
            while (insele[4] < 0)
            {
                insele[4] = insele[4] + 2.0 * Math.PI;
            }
            while (insele[4] >= 2.0 * Math.PI)
            {
                insele[4] = insele[4] - 2.0 * Math.PI;
            }

            while (insele[5] < 0)
            {
                insele[5] = insele[5] + 2.0 * Math.PI;
            }
            while (insele[5] >= 2.0 * Math.PI)
            {
                insele[5] = insele[5] - 2.0 * Math.PI;
            }

            return insele;
        }
        /// <summary>
        /// 计算无奇点短周期项误差
        /// </summary>
        /// <param name="meanele">平根数、无量康化坐标系，历元时刻的真近点角</param>
        public static double[] ShortPeriodKeplerEle(double[] meanele)
        {
            // Slot use: a, L (passed as the eccentricity to the Kepler solver), i, e, f (entering
            // as 2f), ME (mean anomaly).
            double a = meanele[0];
            double L = meanele[1];
            double i = meanele[2];
            double e = meanele[3];
            double f = meanele[4];
            double ME = meanele[5];

            double E = Mean_Anomaly2Eccentric_Anomaly(L, ME);
            double SINE = Math.Sin(E), COSE = Math.Cos(E);
            // True anomaly from E by f = E + 2·atan(L·sin E/(1 + √(1 − L²) − L·cos E)), which
            // stays finite at E = π where tan(E/2) does not. L = 0 gives UJ = E.
            double UJ = E + 2.0 * Math.Atan(L * SINE / (1.0 + Math.Sqrt(1.0 - L * L) - L * COSE));
            double SINFI = Math.Sin(UJ), COSFI = Math.Cos(UJ);
            double SIN2FI = Math.Sin(2 * UJ), SIN3FI = Math.Sin(3 * UJ);
            double TWO_F = 2 * f;
            double SINTWOF = Math.Sin(TWO_F), COSTWOF = Math.Cos(TWO_F);
            // Angle combinations 2(UJ + f), UJ + 2f and 3UJ + 2f used in the periodic terms.
            double lamda = 2 * (UJ + f), SINLAMDA = Math.Sin(lamda), COSLAMDA = Math.Cos(lamda);
            double gim = UJ + 2 * f, SINGIM = Math.Sin(gim), COSGIM = Math.Cos(gim);
            double gam = 3 * UJ + 2 * f, SINgam = Math.Sin(gam), COSgam = Math.Cos(gam);
            double L1 = a * (1 - L * COSE);
            double L1_2 = L * L;
            double L3 = 1 / (1 + Math.Sqrt(1 - L1_2));
            double L2 = 1 - L1_2;
            double L4 = a * L2;
            double L5 = Math.Sqrt(L2);
            // L6 is the coefficient 0.00108262998905 divided by (a(1 − L²))².
            double L6 = 0.00108262998905 / (L4 * L4);
            double L7 = 1 + L * COSFI;
            double L7_2 = L7 * L7;
            double SINI = Math.Sin(i), COSI = Math.Cos(i);
            double SINI_2 = SINI * SINI;
            // LCOSE = 1/(1 − L·cos E), which is a/r.
            double LCOSE = 1 / (1 - L * COSE);
            double LCOSE_3 = LCOSE * LCOSE * LCOSE;
            double L3_2L3 = L3 * (2.0 - L3);
            // LME = UJ − ME + L·sin UJ, the angle difference that appears in the node and
            // mean-anomaly corrections.
            double LME = UJ - ME + L * SINFI;
            double L8 = 0.00108262998905 / a * ((1 - 1.5 * SINI_2) * (LCOSE_3 - Math.Pow(L2, -1.5)) + 1.5 * SINI_2 * LCOSE_3 * COSLAMDA);
            double L9 = L6 / 4.0 * SINI * COSI * (L3_2L3 * L1_2 * COSTWOF + 3.0 * L * COSGIM + 3.0 * COSLAMDA + L * COSgam);
            double L10 = -1.5 * L6 * COSI * (LME - 1.0 / 6.0 * L3_2L3 * L1_2 * SINTWOF - 0.5 * L * SINGIM - 0.5 * SINLAMDA - L / 6 * SINgam);
            // Divides by L and multiplies by tan i, so L must be nonzero and i not π/2; L13 also
            // divides by cos i.
            double L11 = L2 / L * (0.5 / a * L8 - Math.Tan(i) * L9);
            double L12 = -0.5 * L6 / L * L5 * ((1 - 1.5 * SINI_2) * (L7_2 + L7 + LCOSE) * SINFI + 0.5 * SINI_2 * (L3 * (1 + L3) * L2 * L * SINTWOF - 1.5 * (L7_2 + L7 - L2) * SINGIM + 1.5 * (L7_2 + L7 + L2 / 3) * SINgam));
            double L13 = 1.5 * L6 * LME - 0.5 * (2 - 5 * SINI_2) / COSI * L10 - L12 / L5;
            // Output order L8, L11, L9, L10, L12, L13 is what Mean2InsKeplerEle adds to slots 0 to
            // 5.
            double[] S1 = new double[] { L8, L11, L9, L10, L12, L13 };
            return S1;
        }
        /// <summary>
        /// 利用平根数求瞬时根数
        /// </summary>
        /// <param name="meanele">无奇点平根数</param>
        public static double[] Mean2InsNoSigu1Ele(double[] meanele)
        {
            // Slot-by-slot sum with no angle wrapping, unlike Mean2InsKeplerEle.
            double[] delta_K = ShortPeriodNoSigu1Ele(meanele);
            double[] insele = new double[6];
            insele[0] = meanele[0] + delta_K[0];
            insele[1] = meanele[1] + delta_K[1];
            insele[2] = meanele[2] + delta_K[2];
            insele[3] = meanele[3] + delta_K[3];
            insele[4] = meanele[4] + delta_K[4];
            insele[5] = meanele[5] + delta_K[5];
            return insele;
        }
        /// <summary>
        /// 了高精度面积跟踪法，实现由瞬时轨道根数求出归算到某时刻的平轨道根数
        /// </summary>
        /// <param name="insele">瞬时轨道根数</param>
        /// <returns>平轨道根数</returns>
        public static double[] Ins2MeanNosigu1Ele(double[] insele)
        {
            // Same fixed-point scheme as Ins2MeanKeplerEle (1e-12 tolerance, 101-pass stop, no
            // convergence flag) using the corrections of ShortPeriodNoSigu1Ele.
            double epsilon = 1E-12;
            int count = 0;
            double[] old = new double[6];
            double[] V = new double[6];
            //精收敛法迭代
            double[] meanele = new double[6];
            meanele[0] = insele[0];
            meanele[1] = insele[1];
            meanele[2] = insele[2];
            meanele[3] = insele[3];
            meanele[4] = insele[4];
            meanele[5] = insele[5];
            do
            {
                V[0] = old[0];
                V[1] = old[1];
                V[2] = old[2];
                V[3] = old[3];
                V[4] = old[4];
                V[5] = old[5];
                // Correction evaluated at the current mean estimate; mean = instantaneous −
                // correction.
                old = ShortPeriodNoSigu1Ele(meanele);
                meanele[0] = insele[0] - old[0];
                meanele[1] = insele[1] - old[1];
                meanele[2] = insele[2] - old[2];
                meanele[3] = insele[3] - old[3];
                meanele[4] = insele[4] - old[4];
                meanele[5] = insele[5] - old[5];
                count++;
                if (count > 100)//迭代限制
                {
                    break;
                }
            } while (Math.Abs(V[0] - old[0]) > epsilon || Math.Abs(V[1] - old[1]) > epsilon || Math.Abs(V[2] - old[2]) > epsilon || Math.Abs(V[3] - old[3]) > epsilon || Math.Abs(V[4] - old[4]) > epsilon || Math.Abs(V[5] - old[5]) > epsilon);
            return meanele;
        }
        /// <summary>
        /// 用无奇点求解摄动短周期项
        /// </summary>
        /// <param name="meanele">平根数</param>
        public static double[] ShortPeriodNoSigu1Ele(double[] meanele)
        {
            // Slot layout matches Kepler2NoSigu1: a, inclination, node, e·cos ω, −e·sin ω, ω + M.
            double a = meanele[0];
            double e1 = meanele[1];
            double i = meanele[2];
            double e = meanele[3];
            double f = meanele[4];
            double lambda = meanele[5];
            //计算中间常量
            double SINI = Math.Sin(e1), COSI = Math.Cos(e1);//面积跟踪法
            double SINI_2 = SINI * SINI;//面积跟踪法
            // lam = e² + f², the squared eccentricity from the two components.
            double lam = e * e + f * f, lam1 = Math.Sqrt(lam);//面积跟踪法
            double L1 = a * (1 - lam);//面积跟踪法
            // L2 is 0.00108262998905 over the squared semi-latus rectum a(1 − lam).
            double L2 = 0.00108262998905 / (L1 * L1);
            double RDM = -1.5 * L2 * COSI;
            double RDQ = 1.5 * L2 * (2.0 - 2.5 * SINI_2);
            double RDFA = RDQ + 1.5 * L2 * Math.Sqrt(1.0 - lam) * (1.0 - 1.5 * SINI_2);
            //利用函数Solvepsi求解lam4、lam3、lam5
            double lam4 = 0, lam3 = 0, lam5 = 0;
            // SolvePsi returns Psi in lam4, sin Psi in lam3 and cos Psi in lam5.
            Orbit_Computer.SolvePsi(lambda, e, f, ref lam4, ref lam3, ref lam5);
            // CD = a(1 − e·cos Psi + f·sin Psi) is the radius; OMP = 1/(1 + √(1 − lam)).
            double CD = a * (1.0 - e * lam5 + f * lam3), OMP = 1.0 / (1.0 + Math.Sqrt(1.0 - lam));//面积跟踪法
            double OMC = L1 / CD, OM2 = 1.0 - lam;//面积跟踪法
            // AC and AS are the cosine- and sine-like components whose angle gives gim.
            double AC = a / CD * (lam5 - e + OMP * f * (lambda - lam4));//面积跟踪法
            double AS = a / CD * (lam3 + f + OMP * e * (lambda - lam4));//面积跟踪法
            // atan of AS/AC plus a quadrant fix gives gim in [0, 2π): AS = AC = −1 gives π/4 + π =
            // 5π/4; AS = −1, AC = 1 gives −π/4 + 2π = 7π/4.
            double gim = Math.Atan(AS / AC);
            if (AC < 0.0)
            {
                gim = Math.PI + gim;
            }
            else if (gim < 0.0)
            {
                gim = 2 * Math.PI + gim;
            }
            double SIND = Math.Sin(2 * gim);
            double COSD = Math.Cos(2 * gim);
            double SIND1 = Math.Sin(3 * gim);
            double COSD1 = Math.Cos(3 * gim);
            // LME = gim − lambda + e·AS + f·AC, the angle difference used in dQ and d_OMEGA.
            double LME = gim - lambda + e * AS + f * AC;
            double MGE = e * (3.0 * AC + COSD1) + f * (3.0 * AS - SIND1) + 3.0 * COSD + OMP * (2.0 - OMP) * (e * e - f * f);
            double MDE = e * (3.0 * AS + SIND1) - f * (3.0 * AC - COSD1) + 3.0 * SIND - OMP * (2.0 - OMP) * 2.0 * e * f;
            //求解短周期项摄动值
            double dQ = -0.8333333333333334 * RDM * COSI * MDE + RDQ * (LME - 0.5 * MDE);
            double KA = 0.5 * L2 * (1.0 - 1.5 * SINI_2), KD = 0.25 * L2 * SINI_2;
            double K1 = -KA * (e * AS + f * AC) - KD * OMP * Math.Pow(1.0 - OMP, 2) * 2.0 * e * f;
            double K2 = 0.5 * KA * (3.0 - OMP * (2.0 - OMP) * lam) + 3.0 * KD * OMC * COSD;
            double K3 = KA * (OMC * OMC + OMC + 1.0);
            double K5 = -OM2 * OMP * (2.0 - OMP);
            double K4 = 1.5 * (OMC * OMC + OMC - OM2);
            double K6 = 1.5 * (OMC * OMC + OMC - OM2 / 3.0);
            double W3 = K3 * AS + KD * (K5 * e + K4 * AS + K6 * SIND1);
            double W6 = K3 * AC + KD * (K5 * f - K4 * AC + K6 * COSD1);
            //利用瞬时a求解short_rate——rate
            double PP = Math.Pow(OMC, 3);
            // LR is the semimajor-axis correction from the cubed a/r ratio OMC³.
            double LR = 2.0 * a * a / L1 * (KA * (PP - Math.Pow(OM2, 1.5)) + 3.0 * KD * PP * COSD);
            double dI = -RDM * SINI * MGE / 6.0;
            double d_OMEGA = RDM * (LME - MDE / 6.0);
            double dE1 = W3 + (dQ + K1) * f + K2 * e;
            double d_LAMBDA = -W6 - (dQ + K1) * e + K2 * f;
            double dL = dQ + OMP * (K1 * lam + W3 * f + W6 * e);
            // Order LR, dI, d_OMEGA, dE1, d_LAMBDA, dL matches the slots of the input set.
            double[] S1 = new double[6] { LR, dI, d_OMEGA, dE1, d_LAMBDA, dL };
            return S1;
        }
        /// <summary>
        /// 开普勒根数转无奇点根数
        /// </summary>
        /// <param name="kele">开普勒根数</param>
        /// <returns>无奇点根数</returns>
        public static double[] Kepler2NoSigu1(double[] kele)
        {
            //计算平根数
            double[] NoSigu1 = new double[6];
            // Output: a, inclination, node, e·cos ω, −e·sin ω, ω + M. The two component slots
            // replace eccentricity and perigee angle, so e = 0 leaves ω only inside slot 5.
            NoSigu1[0] = kele[0];
            NoSigu1[1] = kele[2];
            NoSigu1[2] = kele[3];
            // Example: e = 0.1 and ω = π/2 give slot 3 ≈ 0, slot 4 = −0.1 and slot 5 = π/2 + M.
            NoSigu1[3] = kele[1] * Math.Cos(kele[4]);
            NoSigu1[4] = -kele[1] * Math.Sin(kele[4]);
            NoSigu1[5] = kele[4] + kele[5];
            return NoSigu1;
        }
        /// <summary>
        /// 无奇点根数转开普勒根数
        /// </summary>
        /// <param name="nele">无奇点根数</param>
        /// <returns>开普勒根数</returns>
        public static double[] NoSigu12Kepler(double[] nele)
        {
            //计算拉格朗日根数
            double[] Kepler = new double[6];
            // e is the length of the two component slots.
            double L1 = Math.Sqrt(nele[3] * nele[3] + nele[4] * nele[4]);
            // With nele[3] = 0 the ratio is ±∞ and atan gives ±π/2; with both components zero it
            // is NaN, and so are ω and M.
            double L2 = Math.Atan(-nele[4] / nele[3]);
            // Quadrant fix into [0, 2π): a negative nele[3] adds π, otherwise a negative angle
            // adds 2π. For (0, −0.1) the angle is atan(+∞) = π/2, recovering ω from the
            // Kepler2NoSigu1 example.
            if (nele[3] < 0)
            {
                L2 = Math.PI + L2;
            }
            else if (L2 < 0)
            {
                L2 = Math.PI * 2 + L2;
            }
            Kepler[0] = nele[0];
            Kepler[1] = L1;
            Kepler[2] = nele[1];
            Kepler[3] = nele[2];
            Kepler[4] = L2;
            // M = (ω + M) − ω is not wrapped and can be negative: slot 5 = 1 with ω = π/2 gives
            // about −0.5708.
            Kepler[5] = nele[5] - L2;
            return Kepler;
        }
    }
}
