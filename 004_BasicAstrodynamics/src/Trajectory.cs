/*
 * Predicts a satellite's pass between two ground crossings, either by numerically stepping its
 * Earth-fixed state or analytically from Kepler elements. On the numerical path, Numerical_YuBao0
 * integrates backward and Numerical_YuBao1 integrates forward from one measured state, each
 * stopping when geodetic height drops to zero and recording the highest point reached.
 * Numerical_YuBao then merges the two runs into appearance and disappearance states plus the arc,
 * azimuth and peak. The analytic path finds the two orbit points whose radius equals the local
 * Earth radius, and the height at mean anomaly π, then uses the same Distance routine. Solve
 * reuses the integrator to carry a state to a chosen time; times are in days and steps in seconds.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text; namespace Basic_Astrodynamics {
// 该类的功能：求解不同的状态下的轨线
public class Trajectory {// 数值积分求解卫星轨道,输入第二颗测量星的位置以及测量时刻，输出卫星位置速度以及时刻
//向后数值积分，输入步长，输入第二颗星的时刻及位置速度， 输出卫星下降到地面高度的时刻，及相应位置速度
public static void Numerical_YuBao0(double step, double time2, Matrix R2, Matrix V2, ref double time2_0, ref Matrix R2_0, ref Matrix V2_0, ref double[] H)
 { R2_0 = new Matrix(3, 1);
V2_0 = new Matrix(3, 1);
R2_0 = 1.0 * R2;
V2_0 = 1.0 * V2;
time2_0 = time2;
 H = new double[2];
 H[0] = 0; H[1] = 0;
// Earth rotation rate about the z axis in rad/s, used for the centrifugal and Coriolis terms of
// the rotating Earth-fixed frame.
Matrix omega_e = new Matrix(new double[] {0, 0, 7292115e-11 });
     Matrix tmp = new Matrix(3, 1);
 tmp = Earth.Cartesian2Geodetic(R2_0);
            // Stops at the first state whose geodetic height (third Cartesian2Geodetic component)
            // is at or below zero. The returned point can therefore lie up to one step past the
            // ground crossing.
            while (tmp[2, 0] > 0)
{
 // Tracks the time (H[0]) and height (H[1]) of the highest state seen. Only a strictly greater
 // height replaces them, so on ties the first state visited is kept.
 if(tmp[2,0]>H[1])
{
 H[0] = time2_0;
H[1] = tmp[2, 0];
}
//地球重力加速度
Matrix g = new Matrix(3, 1);
g = Earth.GetGravity(R2_0);
Matrix U = new Matrix(3, 1);
// Adds the centrifugal term −ω×(ω×r) and the Coriolis term −2ω×v to gravity, giving the
// acceleration in the rotating frame.
U = -1.0*Matrix.Cross(omega_e, Matrix.Cross(omega_e, R2_0));
Matrix W = new Matrix(3, 1);
 W= -2 * Matrix.Cross(omega_e, V2_0);
                g = g + U + W;
 // Steps backward in time: velocity moves by −g·step first, and the position update then reads
 // that new velocity.
 V2_0[0, 0] = V2_0[0, 0] - g[0, 0] * step;
V2_0[1, 0] = V2_0[1, 0] - g[1, 0] * step;
V2_0[2, 0] = (V2_0[2, 0] - g[2, 0] * step);
R2_0[0, 0] = R2_0[0, 0] - V2_0[0, 0] * step - 0.5 * g[0, 0] * step * step;
R2_0[1, 0] = R2_0[1, 0] - V2_0[1, 0] * step - 0.5 * g[1, 0] * step * step;
R2_0[2, 0] = (R2_0[2, 0] - V2_0[2, 0] * step - 0.5 * g[2, 0] * step * step);
 tmp = Earth.Cartesian2Geodetic(R2_0);
// Time is in days, hence step/86400; for example, a 10 s step moves the time back by about
// 1.157e-4 day.
time2_0 = time2_0 - step / 86400;
} }
/// <summary>
/// Array wrapper where RV is [time, x, y, z, vx, vy, vz]. Parameters gets 12 entries: [0] end time,
/// [1..3] position, [4..6] velocity, [7..9] geodetic coordinates of the end point, [10] peak time
/// and [11] peak height.
/// </summary>
public static void Numerical_YuBao0(double step, double[] RV, ref double[]Parameters)
 { double time2 = RV[0];
Matrix R2 = new Matrix (new double[]{RV[1], RV[2], RV[3]});
Matrix V2 = new Matrix(new double[] { RV[4], RV[5], RV[6] });
double time2_0=0;
Matrix R2_0 = new Matrix(3,1);
Matrix V2_0 = new Matrix(3, 1);
Matrix H= new Matrix(3, 1);
double[] h_2 = new double[2];
Numerical_YuBao0(step,time2,R2, V2,ref time2_0,ref   R2_0, ref V2_0, ref h_2);
 // H is replaced by the geodetic coordinates of the end position, so its initial 3×1 value is
 // never read.
 H = Earth.Cartesian2Geodetic(R2_0);
 Parameters = new double[12];
//人造卫星位置速度
  Parameters[0] = time2_0;
  Parameters[1] = R2_0[0, 0];
  Parameters[2] = R2_0[1, 0];
  Parameters[3] = R2_0[2, 0];
 Parameters[4] = V2_0[0, 0];
Parameters[5] = V2_0[1, 0];
Parameters[6] = V2_0[2, 0];	
  //卫星对地观测点，大地经度，纬度，高度
 Parameters[7] = H[0, 0];
 Parameters[8] = H[1, 0];
 Parameters[9] = H[2, 0];
   Parameters[10] = h_2[0];
   Parameters[11] = h_2[1];
 }
//向前积分，输入第二颗星及其时刻及时间步长，输出卫星下降到地面高度的时刻及相应卫星位置速度
public static void Numerical_YuBao1(double step, double time2, Matrix R2, Matrix V2, ref double time2_0, ref Matrix R2_0, ref Matrix V2_0, ref double[] H)
 { R2_0 = new Matrix(3, 1);
V2_0 = new Matrix(3, 1);
R2_0 = 1.0 * R2;
V2_0 = 1.0 * V2;
time2_0 = time2;
 H = new double[2];
 H[0] = 0; H[1] = 0;
Matrix omega_e = new Matrix(new double[] { 0, 0, 7292115e-11 });
     Matrix tmp = new Matrix(3, 1);
 tmp = Earth.Cartesian2Geodetic(R2_0);
 // Same as the backward pass but stepping forward to where the height reaches zero; the position
 // step subtracts half the gravity term because it uses the already updated velocity.
 while (tmp[2, 0] > 0)
{
 if(tmp[2,0]>H[1])
{
 H[0] = time2_0;
H[1] = tmp[2, 0];
}
//地球重力加速度
Matrix g = new Matrix(3, 1);
g = Earth.GetGravity(R2_0);
Matrix U = new Matrix(3, 1);
U = -1.0*Matrix.Cross(omega_e, Matrix.Cross(omega_e, R2_0));
Matrix W = new Matrix(3, 1);
 W= -2 * Matrix.Cross(omega_e, V2_0);
                g = g + U + W;
 V2_0[0, 0] = V2_0[0, 0] + g[0, 0] * step;
V2_0[1, 0] = V2_0[1, 0] + g[1, 0] * step;
V2_0[2, 0] = (V2_0[2, 0] + g[2, 0] * step);
R2_0[0, 0] = R2_0[0, 0] + V2_0[0, 0] * step - 0.5 * g[0, 0] * step * step;
R2_0[1, 0] = R2_0[1, 0] + V2_0[1, 0] * step - 0.5 * g[1, 0] * step * step;
R2_0[2, 0] = (R2_0[2, 0] + V2_0[2, 0] * step - 0.5 * g[2, 0] * step * step);
 tmp = Earth.Cartesian2Geodetic(R2_0);
// Advances time forward in days; the returned time2_0 is on the disappearance side, at most one
// step past the crossing.
time2_0 = time2_0 + step / 86400;
} }
/// <summary>
/// Uses the same 12-entry layout as the backward wrapper, filled from the forward pass.
/// </summary>
public static void Numerical_YuBao1(double step, double[] RV, ref double[]Parameters)
 { double time2 = RV[0];
Matrix R2 = new Matrix (new double[]{RV[1], RV[2], RV[3]});
Matrix V2 = new Matrix(new double[] { RV[4], RV[5], RV[6] });
double time2_0=0;
Matrix R2_0 = new Matrix(3,1);
Matrix V2_0 = new Matrix(3, 1);
Matrix H= new Matrix(3, 1);
double[] h_2 = new double[2];
Numerical_YuBao1(step,time2,R2, V2,ref time2_0,ref   R2_0, ref V2_0, ref h_2);
 H = Earth.Cartesian2Geodetic(R2_0);
 Parameters = new double[12];
//人造卫星位置速度
  Parameters[0] = time2_0;
  Parameters[1] = R2_0[0, 0];
  Parameters[2] = R2_0[1, 0];
  Parameters[3] = R2_0[2, 0];
 Parameters[4] = V2_0[0, 0];
Parameters[5] = V2_0[1, 0];
Parameters[6] = V2_0[2, 0];	
  //卫星对地观测点，大地经度，纬度，高度
 Parameters[7] = H[0, 0];
 Parameters[8] = H[1, 0];
 Parameters[9] = H[2, 0];
   Parameters[10] = h_2[0];
   Parameters[11] = h_2[1];
 }
//输出参数：卫星出现点时刻及位置速度，卫星消失点时刻及位置速度，出现点与消失点间的弧长、方位角，最高点时刻及高度
 public static void Numerical_YuBao(double step, double time2,Matrix R2, Matrix V2,ref double time2_0 ,ref Matrix R2_0 ,ref Matrix V2_0, ref double time2_1, ref Matrix R2_1, ref Matrix V2_1,ref double[] Parmeters)
 { double[] h_0 = new double[2];
 double[] h_1 = new double[2];
 double[] H = new double[2];
Numerical_YuBao0(step, time2, R2,  V2,  ref time2_0,  ref R2_0,  ref  V2_0,   ref h_0);
Numerical_YuBao1(step, time2,  R2,  V2,  ref  time2_1,  ref  R2_1,   ref  V2_1,   ref  h_1);
 // Keeps the higher of the two peaks, and on equal heights the forward pass wins. For example, h_0
 // = {t, 300 km} and h_1 = {t', 450 km} give H = h_1.
 if(h_0[1]>h_1[1])
{
 H[0] = h_0[0];
 H[1] = h_0[1];
}
else
{
 H[0] = h_1[0];
 H[1] = h_1[1];
}
double[] ArcAz = new double[2];
// Arc and azimuth are measured from the appearance point to the disappearance point.
Distance(R2_0, R2_1, ref ArcAz);
                Parmeters = new double[4];
                Parmeters[0] = ArcAz[0];
                Parmeters[1] = ArcAz[1];
                Parmeters[2] = H[0];
                Parmeters[3] = H[1];
 }

 ///   Double类型单位化为Matrix类型
 public static void Numerical_YuBao(double step, double time2, double[] R2_D, double[] V2_D, ref double time2_0, ref double[] R2_0_D, ref double[] V2_0_D, ref double time2_1, ref double[] R2_1_D, ref double[] V2_1_D, ref double[] Parmeters)
 {
     //  Double 到Matrix的转换
     Matrix R2 = new Matrix(R2_D);
     // Wraps the input arrays as 3×1 matrices, then copies the four result vectors back element by
     // element after the matrix overload returns.
     Matrix V2 = new Matrix(V2_D);
     Matrix R2_0 = new Matrix(3, 1);
     Matrix V2_0 = new Matrix(3, 1);
     Matrix R2_1 = new Matrix(3, 1);
     Matrix V2_1 = new Matrix(3, 1);
     R2_0_D = new double[3];
     V2_0_D = new double[3];
     R2_1_D = new double[3];
     V2_1_D = new double[3];
     Numerical_YuBao(step, time2, R2, V2, ref time2_0, ref R2_0, ref V2_0, ref time2_1, ref R2_1, ref V2_1, ref Parmeters);
     for (int i = 0; i < 3; i++)
     {
         R2_0_D[i] = R2_0[i, 0];
         V2_0_D[i] = V2_0[i, 0];
         R2_1_D[i] = R2_1[i, 0];
         V2_1_D[i] = V2_1[i, 0];
     }
 }
 /// <summary>
 /// Entry point on plain arrays, with RV2_D as [time, x, y, z, vx, vy, vz]. Parmeters_0
 /// (appearance) and Parmeters_1 (disappearance) each get [time, x, y, z, vx, vy, vz, three
 /// Cartesian2Geodetic values], and Parmeters holds the four values from the matrix overload.
 /// </summary>
 public static void Numerical_YuBao( double step, double[] RV2_D, ref double[] Parmeters_0, ref double[] Parmeters_1, ref double[] Parmeters)
 {
     double time2 = RV2_D[0];
     double[] R2_D = new double[] {RV2_D[1], RV2_D[2], RV2_D[3] };
     double[] V2_D = new double[] { RV2_D[4], RV2_D[5], RV2_D[6] };
     double time2_0 = 0.0;
     double[] R2_0_D = new double[3];
     double[] V2_0_D = new double[3];
     double[] BLH_0 = new double[3];
     double time2_1 = 0.0;
     double[] R2_1_D = new double[3];
     double[] V2_1_D = new double[3];
     double[] BLH_1 = new double[3];
     Numerical_YuBao(step, time2, R2_D, V2_D, ref time2_0, ref R2_0_D, ref V2_0_D, ref time2_1, ref R2_1_D, ref V2_1_D, ref Parmeters);
     Parmeters_0 = new double[10];
     Parmeters_1 = new double[10];
     // Computes geodetic coordinates from the end positions returned by the integration.
     BLH_0 = Earth.Cartesian2Geodetic(R2_0_D);
     BLH_1 = Earth.Cartesian2Geodetic(R2_1_D);
     // 卫星出现点
     Parmeters_0[0] = time2_0;
     Parmeters_0[1] = R2_0_D[0];
     Parmeters_0[2] = R2_0_D[1];
     Parmeters_0[3] = R2_0_D[2];
     Parmeters_0[4] = V2_0_D[0];
     Parmeters_0[5] = V2_0_D[1];
     Parmeters_0[6] = V2_0_D[2];
     Parmeters_0[7] = BLH_0[0];
     Parmeters_0[8] = BLH_0[1];
     Parmeters_0[9] = BLH_0[2];
     //卫星消失点
     Parmeters_1[0] = time2_1;
     Parmeters_1[1] = R2_1_D[0];
     Parmeters_1[2] = R2_1_D[1];
     Parmeters_1[3] = R2_1_D[2];
     Parmeters_1[4] = V2_1_D[0];
     Parmeters_1[5] = V2_1_D[1];
     Parmeters_1[6] = V2_1_D[2];
     Parmeters_1[7] = BLH_1[0];
     Parmeters_1[8] = BLH_1[1];
     Parmeters_1[9] = BLH_1[2];
 }
//解析法计算卫星出现点或消失点的轨道
 public static void Analytic_YuBao(double[] Ele_Kepler, bool Choose, ref double[] R)
 {
     // Kepler轨道根数
     double Kepler_Time_T0 = Ele_Kepler[0];
     double Kepler_e = Ele_Kepler[1];
     double Kepler_e0 = Ele_Kepler[2];
     double Kepler_I = Ele_Kepler[3];
     double Kepler_OM = Ele_Kepler[4];
     double Kepler_w = Ele_Kepler[5];
     double Kepler_M = Ele_Kepler[6];
     double E = Orbit_Computer.Mean_Anomaly2Eccentric_Anomaly(Kepler_e0, Kepler_M);
     // miu is sqrt(3.986004356e14 / Kepler_e³), a mean motion in rad/s; for example, Kepler_e =
     // 7,000,000 gives about 1.078e-3 rad/s.
     double miu = Math.Sqrt(3.986004356e14 / Kepler_e / Kepler_e / Kepler_e);
     double Kepler_E;
     double distance;
     // r and a start from the same guess. Each pass sets r to the latest a, and a then becomes the
     // geodetic radius at the latitude just found, so the loop converges on the orbit point whose
     // radius equals the local Earth radius.
     double r = 6356760.0;
     double a = 6356760.0;
     R = new double[10];
     //根据Kepler轨道参素计算偏近点角E;
     do
     {
         r = a;
         //计算时间
         Kepler_E = Math.Acos((1 - r / Kepler_e) / Kepler_e0);
         if (Choose)
         {
             // With Choose true, takes the mirror solution 2π − E (about 5.878 rad in the
             // example), which is the other crossing of the same radius.
             Kepler_E = 2 * Math.PI - Kepler_E;
         }
         // Kepler's equation turns E into a mean anomaly. The time offset is its difference from
         // Kepler_M divided by miu, converted to days.
         distance = Kepler_E - Kepler_e0 * Math.Sin(Kepler_E);
         R[0] = Kepler_Time_T0 + (distance - Kepler_M) / miu / 86400;
         // Kepler2RV receives the time, elements 1 to 5, and the mean anomaly just found in slot
         // 7; slot 6 stays 0.
         double[] Kepler_RV0 = new double[8];
         double[] Kepler_RV1 = new double[7];
         Kepler_RV0[0] = R[0];
         Kepler_RV0[1] = Ele_Kepler[1];
         Kepler_RV0[2] = Ele_Kepler[2];
         Kepler_RV0[3] = Ele_Kepler[3];
         Kepler_RV0[4] = Ele_Kepler[4];
         Kepler_RV0[5] = Ele_Kepler[5];
         Kepler_RV0[7] = distance;
         Orbit_Computer.Kepler2RV(Kepler_RV0, ref Kepler_RV1);
         //  轨道坐标转换为地球固定坐标
         Matrix R0 = new Matrix(new double[] { Kepler_RV1[1], Kepler_RV1[2], Kepler_RV1[3] });
         Matrix V0 = new Matrix(new double[] { Kepler_RV1[4], Kepler_RV1[5], Kepler_RV1[6] });
         Matrix R1 = new Matrix(3, 1);
         Matrix V1 = new Matrix(3, 1);
         Matrix BLH = new Matrix(3, 1);
         // Converts to the Earth-fixed frame at R[0] minus one third of a day. R is then filled as
         // [time, x, y, z, vx, vy, vz, three Cartesian2Geodetic values].
         ICRS.TrueOfDate2ECEF_PolarWandering(R0, V0, R[0] - 1.0 / 3, ref R1, ref V1);
         BLH = Earth.Cartesian2Geodetic(R1);
         R[1] = R1[0, 0];
         R[2] = R1[1, 0];
         R[3] = R1[2, 0];
         R[4] = V1[0, 0];
         R[5] = V1[1, 0];
         R[6] = V1[2, 0];
         R[7] = BLH[0, 0];
         R[8] = BLH[1, 0];
         R[9] = BLH[2, 0];
         // The next target radius comes from the latitude in R[7]; the loop stops once r and a
         // differ by no more than 1.
         a = Earth.GeodeticRadius(R[7]);
     }
     while (Math.Abs(r - a) > 1);

 }
 //解析预报中卫星出现点高度坐标H
 // H[0]时刻，H[1]高度
 public static void Analytic_GetH(double[] Ele_Kepler, ref double[] H)
 {
     // Evaluates the point at mean anomaly π. H[0] is T0 plus (π − M)/miu in days, which falls
     // before T0 when M exceeds π, and H[1] is the geodetic height there.
     double Kepler_Time_T0 = Ele_Kepler[0];
     double Kepler_e = Ele_Kepler[1];
     double Kepler_e0 = Ele_Kepler[2];
     double Kepler_I = Ele_Kepler[3];
     double Kepler_OM = Ele_Kepler[4];
     double Kepler_w = Ele_Kepler[5];
     double Kepler_M = Ele_Kepler[6];
     double E = Orbit_Computer.Mean_Anomaly2Eccentric_Anomaly(Kepler_e0, Kepler_M);
     double miu = Math.Sqrt(3.986004356e14 / Kepler_e / Kepler_e / Kepler_e);
     H = new double[2];
     H[0] = Kepler_Time_T0 + (Math.PI - Ele_Kepler[6]) / miu / 86400;
     double[] RV0 = new double[8];
     double[] RV1 = new double[7];
     RV0[0] = H[0];
     RV0[1] = Ele_Kepler[1];
     RV0[2] = Ele_Kepler[2];
     RV0[3] = Ele_Kepler[3];
     RV0[4] = Ele_Kepler[4];
     RV0[5] = Ele_Kepler[5];
     // Slot 7 carries the mean anomaly π, matching the time placed in slot 0.
     RV0[7] = Math.PI;
     Orbit_Computer.Kepler2RV(RV0, ref RV1);
     Matrix R0 = new Matrix(new double[] { RV1[1], RV1[2], RV1[3] });
     Matrix R1 = new Matrix(3, 1);
     Matrix BLH = new Matrix(3, 1);
     // Uses the position-only overload of the frame conversion, with the same one-third-day shift
     // as Analytic_YuBao.
     ICRS.TrueOfDate2ECEF_PolarWandering(R0, H[0] - 1.0 / 3, ref R1);
     BLH = Earth.Cartesian2Geodetic(R1);
     H[1] = BLH[2, 0];
 }
 //输出Kelper预报卫星的出现'消失点时刻和经纬度，高度坐标和角度量S
 public static void Analytic_YuBao(double[] Ele_Kepler, ref double[] R0, ref double[] R1,ref double[] Parmeters)
 {
     // Analytic counterpart of the numerical entry point: R0 is the crossing with E in [0, π] and
     // R1 the mirrored one. Parmeters becomes [arc angle, azimuth, time at mean anomaly π, height
     // there].
     double[] H = new double[2];//高度以及高度时刻
     Analytic_GetH(Ele_Kepler, ref H);
     Analytic_YuBao(Ele_Kepler,false, ref R0);
     Analytic_YuBao(Ele_Kepler, true, ref R1);
     Matrix R0_M = new Matrix(new double[]{R0[1],R0[2],R0[3] }) ;
     Matrix R1_M = new Matrix(new double[] { R1[1], R1[2], R1[3] });
     Parmeters = new double[4];
     double[] ArcAz = new double[2];
     Distance(R0_M,R1_M, ref ArcAz);
                Parmeters[0] = ArcAz[0];
                Parmeters[1] = ArcAz[1];
                Parmeters[2] = H[0];
                Parmeters[3] = H[1];
 }
 // 弧线长/角度， 方位角
 public static void Distance(double[] LLA0, double[] LLA1, ref double[] ArcAz)
 {
     //  轨道上的点LLA Order 的转换
     Matrix R0 = Earth.Geodetic2Cartesian(new Matrix(LLA0));
     // Converts geodetic triples to Cartesian before calling the matrix overload, so their order
     // must match what Earth.Geodetic2Cartesian expects.
     Matrix R1 = Earth.Geodetic2Cartesian(new Matrix(LLA1));
     Distance(R0, R1, ref ArcAz);
 }
 // R0/R1 Matrix类型的直角坐标
public static void Distance(Matrix R0, Matrix R1,ref double[] ArcAz)
 {
     // Packs the two scalar results as [arc, azimuth].
     double Arclen = 0.0;
     double Az = 0.0;
     Distance(R0,R1,ref Arclen,ref Az);
     ArcAz = new double[2];
     ArcAz[0] = Arclen;
     ArcAz[1] = Az; 
 }
public static void Distance(Matrix R0, Matrix R1,ref double Arclen, ref double Az)
 {
     // Computes the central angle in radians between the two position vectors, independent of
     // their lengths; for example, perpendicular vectors give π/2.
     Arclen = Math.Acos(Matrix.Dot(R0, R1) / (R0.Module(0) * R1.Module(0)));
     // n is the normal of the plane through R0 and R1, and RK = R0 × z-axis is horizontal at R0.
     // The azimuth is the angle between them; a negative z component of n turns it into 2π − Az,
     // so results span 0 to 2π.
     Matrix n = Matrix.Cross(R0, R1);
     Matrix K = new Matrix(new double[] { 0, 0, 1 });
     Matrix RK = Matrix.Cross(R0, K);
     Az = Math.Acos(Matrix.Dot(n, RK) / (n.Module(0) * RK.Module(0)));
     if (n[2, 0] < 0)
         Az = 2 * Math.PI - Az;
 
 }
 // 输入卫星位置、速度和时刻，输出此时刻卫星的位置和速度
 public static void Solve(double step, Matrix R2, Matrix V2, double time2, double time, ref Matrix R, ref Matrix V)
 {
     // Propagates the Earth-fixed state from time2 to time (in days) with the same acceleration
     // model as the pass integrators, stepping backward or forward as needed. If the two times are
     // equal, the input state is returned.
     R = 1.0 * R2;
     V = 1.0 * V2;
     Matrix omega_e = new Matrix(new double[] { 0, 0, 7292115e-11 });
     if (time2 > time)
     {
         while (time2 > time)
         {
             // Shortens the last step so the run lands on the target time; for example, 0.0001 day
             // left is 8.64 s, which replaces a 60 s step.
             if ((time2 - time) * 86400 < step)
             {
                 step = (time2 - time) * 86400;
             }
             Matrix g = new Matrix(3, 1);
             g = Earth.GetGravity(R);
             Matrix a = new Matrix(3, 1);
             a = -1.0 * Matrix.Cross(omega_e, Matrix.Cross(omega_e, R));
             Matrix b = new Matrix(3, 1);
             b = -2.0 * Matrix.Cross(omega_e, V);
                 g[0, 0] = g[0, 0] + a[0, 0] + b[0, 0];
                  g[1, 0] = g[1, 0] + a[1, 0] + b[1, 0];
                   g[2, 0] = g[2, 0] + a[2, 0] + b[2, 0];
             V[0, 0] = V[0, 0] - g[0, 0] * step;
             V[1, 0] = V[1, 0] - g[1, 0] * step;
             V[2, 0] = V[2, 0] - g[2, 0] * step;
             R[0, 0] = R[0, 0] - V[0, 0] * step - 0.5 * g[0, 0] * step * step;
             R[1, 0] = R[1, 0] - V[1, 0] * step - 0.5 * g[1, 0] * step * step;
             R[2, 0] = R[2, 0] - V[2, 0] * step - 0.5 * g[2, 0] * step * step;
             time2 -= step / 86400;
         }

     }
     else if (time2 < time)
     {
         while (time2 < time)
         {
             // Applies the same last-step shortening when moving forward in time.
             if ((time - time2) * 86400 < step)
             {
                 step = (time - time2) * 86400;
             }
             Matrix g = new Matrix(3, 1);
             g = Earth.GetGravity(R);
             Matrix a = new Matrix(3, 1);
             a = -1.0 * Matrix.Cross(omega_e, Matrix.Cross(omega_e, R));
             Matrix b = new Matrix(3, 1);
             b = -2.0 * Matrix.Cross(omega_e, V);
                 g[0, 0] = g[0, 0] + a[0, 0] + b[0, 0];
                  g[1, 0] = g[1, 0] + a[1, 0] + b[1, 0];
                   g[2, 0] = g[2, 0] + a[2, 0] + b[2, 0];
             V[0, 0] = V[0, 0] + g[0, 0] * step;
             V[1, 0] = V[1, 0] + g[1, 0] * step;
             V[2, 0] = V[2, 0] + g[2, 0] * step;
             R[0, 0] = R[0, 0] + V[0, 0] * step - 0.5 * g[0, 0] * step * step;
             R[1, 0] = R[1, 0] + V[1, 0] * step - 0.5 * g[1, 0] * step * step;
             R[2, 0] = R[2, 0] + V[2, 0] * step - 0.5 * g[2, 0] * step * step;
             time2 += step / 86400;
         }
     }
 }
}
}
