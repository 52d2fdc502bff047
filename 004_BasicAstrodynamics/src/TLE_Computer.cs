/*
 * Converts between ten-slot element arrays, Cartesian states and TLE text lines, and fits TLEs to
 * given states. Kelper_TLE2RV_TLE and RV_TLE2Kelper_TLE map one array layout to the other through
 * Orbit_Computer. RV_TLE2RV_TEMEofEpoch turns an RV layout into TLE lines and propagates them with
 * TLE_Orbit, and the J2000 and TEME-of-date variants rotate that result through ICRS. The Get_H
 * methods finite-difference that propagation into position partials. RV_TEMEofDate2Kepler_TLE is
 * the fitting core: it repeatedly builds a TLE, compares its epoch state with the target, and
 * shifts the trial state. The TrueOfDate, J2000, ECEF and J2000-element entry points first rotate
 * their input into TEME and then call it.
 */
using System;

namespace Basic_Astrodynamics
{
    public class TLE_Computer
    {
        /// <summary>
        /// 本函数用于TLE根数和卡伯尔6根数之间的转换
        /// </summary>
        /// <param name="Kepler_TLE"></param>
        /// <param name="RV_TLE"></param>
        public static void Kelper_TLE2RV_TLE(double[] Kepler_TLE, ref double[] RV_TLE)
        {
            // Input layout: slot 0 is copied to Kepler[0], slots 1 to 3 pass straight through to
            // RV_TLE[7..9], slot 9 becomes the semi-major axis, slot 6 is copied unscaled, and
            // slots 4, 5, 7 and 8 are in degrees.
            double n0 = Kepler_TLE[0];
            double inc = Kepler_TLE[1];
            double raan = Kepler_TLE[2];
            double e = Kepler_TLE[3];
            double w = Kepler_TLE[4];
            double anoma = Kepler_TLE[5];
            double theta = Kepler_TLE[6];
            double i = Kepler_TLE[7];
            double m = Kepler_TLE[8];
            double n = Kepler_TLE[9];

            double[] Kepler = new double[10];
            double[] RV = new double[10];
            RV_TLE = new double[10];

            //转换得到输入给转换仪的6根数数值
            Kepler[0] = n0;
            // Semi-major axis in metres from mean motion n in revolutions per day: a =
            // (sqrt(mu)/n_rad_s)^(2/3), with mu = 3.986004356e14 m^3/s^2. For n = 15 rev/day,
            // n_rad_s = 15*2π/86400 ≈ 1.0908e-3, which gives a ≈ 6.94e6 m.
            Kepler[1] = Math.Pow(Math.Sqrt(3.986004356e14) / (n * 2.0 * Math.PI / 86400.0), (2.0 / 3.0));
            Kepler[2] = theta;
            Kepler[3] = w * Mathematical.RadPerDeg;
            Kepler[4] = anoma * Mathematical.RadPerDeg;
            Kepler[5] = i * Mathematical.RadPerDeg;
            // Kepler[7] is filled before Kepler[6] because the anomaly in slot 6 is computed from
            // it together with theta.
            Kepler[7] = m * Mathematical.RadPerDeg;
            Kepler[6] = Orbit_Computer.Mean_Anomaly2True_Anomaly(theta, Kepler[7]);

            //进行6根数到RV的转换
            Orbit_Computer.Kepler2RV(Kepler, ref RV);
            RV_TLE[0] = RV[0];
            RV_TLE[1] = RV[1];
            RV_TLE[2] = RV[2];
            RV_TLE[3] = RV[3];
            RV_TLE[4] = RV[4];
            RV_TLE[5] = RV[5];
            RV_TLE[6] = RV[6];

            // Slots 7 to 9 carry input slots 1 to 3 unchanged, so RV_TLE2Kelper_TLE can put them
            // back.
            RV_TLE[7] = inc;
            RV_TLE[8] = raan;
            RV_TLE[9] = e;
        }

        /// <summary>
        /// RV形式的TLE转换为卡伯尔形式的TLE根数
        /// </summary>
        /// <param name="RV_TLE"></param>
        /// <param name="Kepler_TLE"></param>
        public static void RV_TLE2Kelper_TLE(double[] RV_TLE, ref double[] Kepler_TLE)
        {
            // Mirror of Kelper_TLE2RV_TLE: RV_TLE[1..6] go to RV2Kepler with the MJD from slot 0,
            // and the output is rebuilt in the same ten-slot order.
            double[] Kelper = new double[6];
            double[] Kelper1 = new double[10];

            double mjd = RV_TLE[0];

            Kelper[0] = RV_TLE[1];
            Kelper[1] = RV_TLE[2];
            Kelper[2] = RV_TLE[3];
            Kelper[3] = RV_TLE[4];
            Kelper[4] = RV_TLE[5];
            Kelper[5] = RV_TLE[6];


            // RV2Kepler receives the MJD separately and fills Kelper1; slots 1 to 5 and 7 are read
            // below.
            Orbit_Computer.RV2Kepler(mjd, Kelper, ref Kelper1);

            // Kepler_TLE is reallocated, so the caller's array is replaced rather than written
            // into.
            Kepler_TLE = new double[10];

            Kepler_TLE[0] = mjd;
            Kepler_TLE[1] = RV_TLE[7];
            Kepler_TLE[2] = RV_TLE[8];
            Kepler_TLE[3] = RV_TLE[9];
            // Angles come back in radians and are turned into degrees, while slot 6 is copied as
            // RV2Kepler gives it.
            Kepler_TLE[4] = Kelper1[3] * (180.0 / Math.PI);
            Kepler_TLE[5] = Kelper1[4] * (180.0 / Math.PI);
            Kepler_TLE[6] = Kelper1[2];
            Kepler_TLE[7] = Kelper1[5] * (180.0 / Math.PI);
            Kepler_TLE[8] = Kelper1[7] * (180.0 / Math.PI);
            // Mean motion in revolutions per day from the semi-major axis a: sqrt(mu/a^3) in rad/s
            // times 86400/(2π). An a of about 6.94e6 m gives about 15 rev/day, which inverts the
            // formula in Kelper_TLE2RV_TLE.
            Kepler_TLE[9] = Math.Sqrt(3.986004356e14 / (Kelper1[1] * Kelper1[1] * Kelper1[1])) * 86400.0 / (2.0 * Math.PI);

        }

        /// <summary>
        /// 由TLE（RV_TLE）经SGP4外推到Mjd_UTCG1时刻的TEME坐标系位置和速度（单位：米，米每秒）
        /// </summary>
        /// <param name="RV_TLE"></param>
        /// <param name="Mjd_UTCG1"></param>
        /// <param name="RV_TEMEofEpoch"></param>
        public static void RV_TLE2RV_TEMEofEpoch(double[] RV_TLE, double Mjd_UTCG1, ref double[] RV_TEMEofEpoch)    //单位位置米，速度米每秒，
        {
            // Writes into the caller's RV_TEMEofEpoch without reallocating it, so that array must
            // hold at least 7 entries: [0] the target MJD, [1..3] position and [4..6] velocity.
            double[] Kepler_TLE = new double[10];
            RV_TLE2Kelper_TLE(RV_TLE, ref Kepler_TLE);

            // The element array is rendered as TLE lines, and TLE_Orbit is then built from those
            // lines.
            TLE Tle0 = new TLE(Kepler_TLE);

            TLE_Orbit tLE_Orbit = new TLE_Orbit(Tle0.Line0, Tle0.Line1, Tle0.Line2);
            // getPosition takes minutes since the TLE epoch: (target MJD − epoch MJD) × 1440. A
            // target half a day after the epoch propagates 720 minutes, and a target before the
            // epoch gives a negative span.
            Earth_Centered_Inertial position_temp = tLE_Orbit.getPosition((Mjd_UTCG1 - tLE_Orbit.Epoch_UTCG.Mjd) * 1440.0);//外推时长（分钟）

            RV_TEMEofEpoch[0] = Mjd_UTCG1;
            RV_TEMEofEpoch[1] = position_temp.Position[0];
            RV_TEMEofEpoch[2] = position_temp.Position[1];
            RV_TEMEofEpoch[3] = position_temp.Position[2];
            RV_TEMEofEpoch[4] = position_temp.Velocity[0];
            RV_TEMEofEpoch[5] = position_temp.Velocity[1];
            RV_TEMEofEpoch[6] = position_temp.Velocity[2];
        }
        /// <summary>
        /// TLE（RV_TLE，单位位置米，速度米每秒）到J2000坐标系
        /// </summary>
        /// <param name="RV_TLE"></param>
        /// <param name="Mjd_UTCG1"></param>
        /// <param name="RV_J2000"></param>
        public static void RV_TLE2RV_J2000(double[] RV_TLE, double Mjd_UTCG1, ref double[] RV_J2000)
        {
            double[] RV_TEMEofEpoch = new double[7];
            RV_TLE2RV_TEMEofEpoch(RV_TLE, Mjd_UTCG1, ref RV_TEMEofEpoch);

            //因为J2000_2_TEMEofDate ICRS.TEMEofDate_2_J2000（）这两个函数需要做TT时刻的变换，因此首先进行时间段的计算
            double TEMEofdate_Mjd = RV_TLE[0];
            // The TEME-to-J2000 rotation is evaluated at the TLE epoch in RV_TLE[0], converted
            // from UTC to TT, not at Mjd_UTCG1.
            double TEMEofdate_TTime_Mjd = Time.UTC2TT_Mjd(TEMEofdate_Mjd);

            Matrix P0 = new Matrix(3, 1);
            P0[0, 0] = RV_TEMEofEpoch[1];
            P0[1, 0] = RV_TEMEofEpoch[2];
            P0[2, 0] = RV_TEMEofEpoch[3];
            //变换到J2000天球坐标系

            Matrix ECI_new_1 = new Matrix(3, 1);
            ICRS.TEMEofDate_2_J2000(P0, TEMEofdate_TTime_Mjd, ref ECI_new_1);

            // Velocity goes through the same rotation call as position, with no frame-rate term
            // added.
            Matrix V0 = new Matrix(3, 1);
            V0[0, 0] = RV_TEMEofEpoch[4];
            V0[1, 0] = RV_TEMEofEpoch[5];
            V0[2, 0] = RV_TEMEofEpoch[6];

            Matrix ECI_new_2 = new Matrix(3, 1);
            ICRS.TEMEofDate_2_J2000(V0, TEMEofdate_TTime_Mjd, ref ECI_new_2);

            // RV_J2000 is reallocated, and slot 0 keeps the target MJD from the propagation.
            RV_J2000 = new double[7];
            RV_J2000[0] = RV_TEMEofEpoch[0];
            RV_J2000[1] = ECI_new_1[0, 0];
            RV_J2000[2] = ECI_new_1[1, 0];
            RV_J2000[3] = ECI_new_1[2, 0];
            RV_J2000[4] = ECI_new_2[0, 0];
            RV_J2000[5] = ECI_new_2[1, 0];
            RV_J2000[6] = ECI_new_2[2, 0];
        }

        /// <summary>
        /// TLE（RV_TLE，单位位置米，速度米每秒）到Mjd_UTCG1时刻的TEME坐标系
        /// 本函数依赖于TLE_Orbit.cs 和 ICRS.cs等函数
        /// </summary>
        /// <param name="RV_TLE"></param>
        /// <param name="Mjd_UTCG1"></param>
        /// <param name="RV_TEMEofDate"></param>
        public static void RV_TLE2RV_TEMEofDate(double[] RV_TLE, double Mjd_UTCG1, ref double[] RV_TEMEofDate)
        {
            double[] RV_J2000 = new double[7];
            // This is a round trip: TEME at the TLE epoch is rotated to J2000 and then to TEME of
            // the target date, because RV_J2000[0] holds Mjd_UTCG1.
            RV_TLE2RV_J2000(RV_TLE, Mjd_UTCG1, ref RV_J2000);

            //因为J2000_2_TEMEofDate ICRS.TEMEofDate_2_J2000（）这两个函数需要做TT时刻的变换，因此首先进行时间段的计算
            double Mjd_UTCG11 = RV_J2000[0];
            double Mjd_UTCG11_TT = Time.UTC2TT_Mjd(Mjd_UTCG11);

            Matrix PJ0 = new Matrix(3, 1);
            PJ0[0, 0] = RV_J2000[1];
            PJ0[1, 0] = RV_J2000[2];
            PJ0[2, 0] = RV_J2000[3];
            Matrix ECI_new_1 = new Matrix(3, 1);
            ICRS.J2000_2_TEMEofDate(PJ0, Mjd_UTCG11_TT, ref ECI_new_1);

            Matrix VJ0 = new Matrix(3, 1);
            Matrix ECI_new_2 = new Matrix(3, 1);
            VJ0[0, 0] = RV_J2000[4];
            VJ0[1, 0] = RV_J2000[5];
            VJ0[2, 0] = RV_J2000[6];
            // Velocity gets the same J2000-to-TEME rotation at the target date as position.
            ICRS.J2000_2_TEMEofDate(VJ0, Mjd_UTCG11_TT, ref ECI_new_2);

            RV_TEMEofDate = new double[7];
            RV_TEMEofDate[0] = RV_J2000[0];
            RV_TEMEofDate[1] = ECI_new_1[0, 0];
            RV_TEMEofDate[2] = ECI_new_1[1, 0];
            RV_TEMEofDate[3] = ECI_new_1[2, 0];
            RV_TEMEofDate[4] = ECI_new_2[0, 0];
            RV_TEMEofDate[5] = ECI_new_2[1, 0];
            RV_TEMEofDate[6] = ECI_new_2[2, 0];

        }
        /********** 输入：测量时刻  待修正的六个要素*******************/
        /********** 输出：位置对六个要素的偏导数矩阵H6 ****************/
        /// <summary>
        /// 采用固定差分量求位置对六个要素的偏导数矩阵
        /// </summary>
        /// <param name="RV_TLE0"></param>
        /// <param name="Mjd_UTCG1"></param>
        /// <param name="H6"></param>
        public static void Get_H6(double[] RV_TLE0, double Mjd_UTCG1, ref double[,] H6)
        {
            // Works on a copy, so RV_TLE0 is not modified. Each pass adds one offset, reruns the
            // propagation to Mjd_UTCG1, and restores that slot before the next pass.
            double[] Kepler_TLE = new double[10];
            for (int i = 0; i < 10; i++)
            {
                Kepler_TLE[i] = RV_TLE0[i];
            }

            double[] RV_TEMEofEpoch = new double[7];
            double[] RV_TEMEofEpoch1 = new double[7];
            RV_TLE2RV_TEMEofEpoch(Kepler_TLE, Mjd_UTCG1, ref RV_TEMEofEpoch);

            // Offsets for RV_TLE slots 1 to 6: 100 m for each position component and 10 m/s for
            // each velocity component.
            double[] diff = { 100, 100, 100, 10, 10, 10 };

            for (int i = 0; i < 6; i++)
            {
                Kepler_TLE[i + 1] = Kepler_TLE[i + 1] + diff[i];
                RV_TLE2RV_TEMEofEpoch(Kepler_TLE, Mjd_UTCG1, ref RV_TEMEofEpoch1);
                // Forward difference of position only. If a 100 m change in slot 1 moves the
                // propagated x by 98 m, H6[0,0] = 0.98. The caller allocates H6, which must be at
                // least 3 by 6.
                H6[0, i] = (RV_TEMEofEpoch1[1] - RV_TEMEofEpoch[1]) / diff[i];
                H6[1, i] = (RV_TEMEofEpoch1[2] - RV_TEMEofEpoch[2]) / diff[i];
                H6[2, i] = (RV_TEMEofEpoch1[3] - RV_TEMEofEpoch[3]) / diff[i];
                Kepler_TLE[i + 1] = RV_TLE0[i + 1];
            }
        }

        /// <summary>
        /// 采用给定差分量求位置对六个要素的偏导数矩阵
        /// </summary>
        /// <param name="RV_TLE0"></param>
        /// <param name="Mjd_UTCG1"></param>
        /// <param name="Delta_xyzdxdydz"></param>
        /// <param name="H6"></param>
        public static void Get_H6(double[] RV_TLE0, double Mjd_UTCG1, double[] Delta_xyzdxdydz, ref double[,] H6)//改变diff量，获得有差异的位置，速度
        {
            // Same scheme as the fixed-offset overload, but with caller-chosen offsets.
            // Delta_xyzdxdydz needs six entries, and a zero entry makes its column infinite or NaN
            // through double division.
            double[] Kepler_TLE = new double[10];
            for (int i = 0; i < 10; i++)
            {
                Kepler_TLE[i] = RV_TLE0[i];
            }

            double[] RV_TEMEofEpoch = new double[7];
            double[] RV_TEMEofEpoch1 = new double[7];
            RV_TLE2RV_TEMEofEpoch(Kepler_TLE, Mjd_UTCG1, ref RV_TEMEofEpoch);

            for (int i = 0; i < 6; i++)
            {
                Kepler_TLE[i + 1] = Kepler_TLE[i + 1] + Delta_xyzdxdydz[i];
                RV_TLE2RV_TEMEofEpoch(Kepler_TLE, Mjd_UTCG1, ref RV_TEMEofEpoch1);
                H6[0, i] = (RV_TEMEofEpoch1[1] - RV_TEMEofEpoch[1]) / Delta_xyzdxdydz[i];
                H6[1, i] = (RV_TEMEofEpoch1[2] - RV_TEMEofEpoch[2]) / Delta_xyzdxdydz[i];
                H6[2, i] = (RV_TEMEofEpoch1[3] - RV_TEMEofEpoch[3]) / Delta_xyzdxdydz[i];
                Kepler_TLE[i + 1] = RV_TLE0[i + 1];
            }
        }
        /********** 输入：测量时刻  待修正的要素*******************/
        /********** 输出：位置对六个要素及平均运动的偏导数矩阵H7 ****************/
        /// <summary>
        /// 
        /// </summary>
        /// <param name="RV_TLE0"></param>
        /// <param name="Mjd_UTCG1"></param>
        /// <param name="H7"></param>
        public static void Get_H7(double[] RV_TLE0, double Mjd_UTCG1, ref double[,] H7)
        {
            double[] Kepler_TLE = new double[10];
            for (int i = 0; i < 10; i++)
            {
                Kepler_TLE[i] = RV_TLE0[i];
            }

            double[] RV_TEMEofEpoch = new double[7];
            double[] RV_TEMEofEpoch1 = new double[7];
            // H7 adds a seventh column for slot 9 and must be at least 3 by 7.
            RV_TLE2RV_TEMEofEpoch(RV_TLE0, Mjd_UTCG1, ref RV_TEMEofEpoch);


            // The first six offsets match Get_H6, and 0.0001 is the offset for slot 9.
            double[] diff = { 100, 100, 100, 10, 10, 10, 0.0001 };
            for (int i = 0; i < 6; i++)
            {
                Kepler_TLE[i + 1] = Kepler_TLE[i + 1] + diff[i];
                RV_TLE2RV_TEMEofEpoch(Kepler_TLE, Mjd_UTCG1, ref RV_TEMEofEpoch1);
                H7[0, i] = (RV_TEMEofEpoch1[1] - RV_TEMEofEpoch[1]) / diff[i];
                H7[1, i] = (RV_TEMEofEpoch1[2] - RV_TEMEofEpoch[2]) / diff[i];
                H7[2, i] = (RV_TEMEofEpoch1[3] - RV_TEMEofEpoch[3]) / diff[i];
                Kepler_TLE[i + 1] = RV_TLE0[i + 1];
            }
            // Slot 9 lies outside the 1-to-6 range the loop walks, so it is perturbed separately
            // and then restored.
            Kepler_TLE[9] = Kepler_TLE[9] + diff[6];
            RV_TLE2RV_TEMEofEpoch(Kepler_TLE, Mjd_UTCG1, ref RV_TEMEofEpoch1);
            H7[0, 6] = (RV_TEMEofEpoch1[1] - RV_TEMEofEpoch[1]) / diff[6];
            H7[1, 6] = (RV_TEMEofEpoch1[2] - RV_TEMEofEpoch[2]) / diff[6];
            H7[2, 6] = (RV_TEMEofEpoch1[3] - RV_TEMEofEpoch[3]) / diff[6];
            Kepler_TLE[9] = RV_TLE0[9];
        }

        /// <summary>
        /// TEME坐标系下的位置速度迭代求解TLE 6个标称轨道根数分量：【年儒略日，轨道倾角，升交点赤径，偏心率，近地点辐角，平近点角】datetime, inc, raan, e, w, M
        /// 以位置和速度残差作为判定迭代收敛的条件
        /// </summary>
        /// <param name="RV_TEMEofDate0"></param>
        /// <param name="Kepler_TLE"></param>
        /// <param name="k"></param>
        /// <param name="Delta1"></param>
        /// <param name="Delta2"></param>
        public static void RV_TEMEofDate2Kepler_TLE(double[] RV_TEMEofDate0, ref double[] Kepler_TLE, ref int k, ref double Delta1, ref double Delta2)
        {
            double mjd = RV_TEMEofDate0[0];
            double mjd_TT = Time.UTC2TT_Mjd(mjd);

            Matrix P0 = new Matrix(3, 1);
            Matrix V0 = new Matrix(3, 1);
            P0[0, 0] = RV_TEMEofDate0[1];
            P0[1, 0] = RV_TEMEofDate0[2];
            P0[2, 0] = RV_TEMEofDate0[3];
            V0[0, 0] = RV_TEMEofDate0[4];
            V0[1, 0] = RV_TEMEofDate0[5];
            V0[2, 0] = RV_TEMEofDate0[6];

            // Working copy of the input, which therefore needs ten entries; slots 7 to 9 flow
            // through RV_TLE2Kelper_TLE into Kepler_TLE[1..3].
            double[] RV_TEMEofDate = new double[10];
            for (int i = 0; i < 10; i++)
            {
                RV_TEMEofDate[i] = RV_TEMEofDate0[i];
            }
            Kepler_TLE = new double[10];
            double[] RV_temp = new double[6];

            k = 0;
            Delta1 = 0;
            Delta2 = 0;
            do
            {
                // Each pass treats the working state as an RV layout, makes a TLE from it, and
                // propagates zero minutes. This gives the state that the TLE actually reproduces
                // at its epoch.
                RV_TLE2Kelper_TLE(RV_TEMEofDate, ref Kepler_TLE);
                TLE tle = new TLE(Kepler_TLE);
                TLE_Orbit tLE_Orbit = new TLE_Orbit(tle.Line0, tle.Line1, tle.Line2);
                Earth_Centered_Inertial position_temp = tLE_Orbit.getPosition(0);//历元时刻的位置速度

                // Residual = target minus reproduced state. Delta1 is its squared position norm in
                // m^2 and Delta2 its squared velocity norm in (m/s)^2, both taken from the last
                // pass before correction.
                RV_temp[0] = RV_TEMEofDate0[1] - position_temp.Position[0];
                RV_temp[1] = RV_TEMEofDate0[2] - position_temp.Position[1];
                RV_temp[2] = RV_TEMEofDate0[3] - position_temp.Position[2];
                RV_temp[3] = RV_TEMEofDate0[4] - position_temp.Velocity[0];
                RV_temp[4] = RV_TEMEofDate0[5] - position_temp.Velocity[1];
                RV_temp[5] = RV_TEMEofDate0[6] - position_temp.Velocity[2];
                Delta1 = RV_temp[0] * RV_temp[0] + RV_temp[1] * RV_temp[1] + RV_temp[2] * RV_temp[2];
                Delta2 = RV_temp[3] * RV_temp[3] + RV_temp[4] * RV_temp[4] + RV_temp[5] * RV_temp[5];

                // Adding the residual shifts the trial state so the next TLE lands nearer the
                // target. If the reproduced x is 30 m short, 30 m is added, and Delta1 for that
                // pass is at least 900, above the limit of 25.
                RV_TEMEofDate[1] = RV_TEMEofDate[1] + RV_temp[0];
                RV_TEMEofDate[2] = RV_TEMEofDate[2] + RV_temp[1];
                RV_TEMEofDate[3] = RV_TEMEofDate[3] + RV_temp[2];
                RV_TEMEofDate[4] = RV_TEMEofDate[4] + RV_temp[3];
                RV_TEMEofDate[5] = RV_TEMEofDate[5] + RV_temp[4];
                RV_TEMEofDate[6] = RV_TEMEofDate[6] + RV_temp[5];
                // The loop runs at least once and stops after 100 passes, or once position is
                // within 5 m (25 m^2) and velocity within about 4.5 mm/s (2e-5 (m/s)^2). k counts
                // passes, and Kepler_TLE holds the elements from the last pass.
                k = k + 1;
            } while (k < 100 && (Delta1 > 25 || Delta2 > 0.00002));//设计迭代上限
        }


        /// <summary>
        ///  输入为真赤道真春分点坐标系（TrueOfDate）中的位置速度，先变换到TEME坐标系
        ///  再迭代求解TLE 6个标称轨道根数分量：【年儒略日，轨道倾角，升交点赤径，偏心率，近地点辐角，平近点角】datetime, inc, raan, e, w, M
        /// </summary>
        /// <param name="RV_TrueOfDate"></param>
        /// <param name="Kepler_TLE"></param>
        /// <param name="k"></param>
        /// <param name="Delta1"></param>
        /// <param name="Delta2"></param>
        public static void RV_TrueOfDate2Kepler_TLE(double[] RV_TrueOfDate, ref double[] Kepler_TLE, ref int k, ref double Delta1, ref double Delta2)
        {
            double mjd = RV_TrueOfDate[0];
            double mjd_TT = Time.UTC2TT_Mjd(mjd);

            Matrix P0 = new Matrix(3, 1);
            Matrix V0 = new Matrix(3, 1);
            P0[0, 0] = RV_TrueOfDate[1];
            P0[1, 0] = RV_TrueOfDate[2];
            P0[2, 0] = RV_TrueOfDate[3];
            V0[0, 0] = RV_TrueOfDate[4];
            V0[1, 0] = RV_TrueOfDate[5];
            V0[2, 0] = RV_TrueOfDate[6];

            //当前历元时刻TrueOfDate→TEMEofDate 
            Matrix P00 = new Matrix(3, 1);
            Matrix V00 = new Matrix(3, 1);
            // The state is rotated from TrueOfDate to TEME at its own epoch, using its UTC MJD
            // converted to TT; position and velocity get the same rotation.
            ICRS.TrueOfDate2TEMEofDate(P0, mjd_TT, ref P00);
            ICRS.TrueOfDate2TEMEofDate(V0, mjd_TT, ref V00);

            double[] RV_TEMEofDate = new double[10];
            RV_TEMEofDate[0] = mjd;
            RV_TEMEofDate[1] = P00[0, 0];
            RV_TEMEofDate[2] = P00[1, 0];
            RV_TEMEofDate[3] = P00[2, 0];
            RV_TEMEofDate[4] = V00[0, 0];
            RV_TEMEofDate[5] = V00[1, 0];
            RV_TEMEofDate[6] = V00[2, 0];
            // Slots 7 to 9 are zeroed, so Kepler_TLE[1..3] of the fitted result are zero.
            RV_TEMEofDate[7] = 0;
            RV_TEMEofDate[8] = 0;
            RV_TEMEofDate[9] = 0;
            RV_TEMEofDate2Kepler_TLE(RV_TEMEofDate, ref Kepler_TLE, ref k, ref Delta1, ref Delta2);
        }

        /// <summary>
        /// 输入为J2000坐标系中的位置速度，先变换到TEME坐标系，再迭代求解TLE根数
        /// </summary>
        /// <param name="RV_J2000"></param>
        /// <param name="Kepler_TLE"></param>
        /// <param name="k"></param>
        /// <param name="Delta1"></param>
        /// <param name="Delta2"></param>
        public static void RV_J2000_2_Kepler_TLE(double[] RV_J2000, ref double[] Kepler_TLE, ref int k, ref double Delta1, ref double Delta2)
        {
            double mjd = RV_J2000[0];
            double mjd_TT = Time.UTC2TT_Mjd(mjd);

            Matrix P0 = new Matrix(3, 1);
            Matrix V0 = new Matrix(3, 1);
            P0[0, 0] = RV_J2000[1];
            P0[1, 0] = RV_J2000[2];
            P0[2, 0] = RV_J2000[3];
            V0[0, 0] = RV_J2000[4];
            V0[1, 0] = RV_J2000[5];
            V0[2, 0] = RV_J2000[6];

            Matrix P00 = new Matrix(3, 1);
            Matrix V00 = new Matrix(3, 1);
            // The J2000 state is rotated to TEME of its own date, with TT taken from its UTC MJD,
            // before the same fit.
            ICRS.J2000_2_TEMEofDate(P0, mjd_TT, ref P00);
            ICRS.J2000_2_TEMEofDate(V0, mjd_TT, ref V00);
            double[] RV_TEMEofDate = new double[10];
            RV_TEMEofDate[0] = mjd;
            RV_TEMEofDate[1] = P00[0, 0];
            RV_TEMEofDate[2] = P00[1, 0];
            RV_TEMEofDate[3] = P00[2, 0];
            RV_TEMEofDate[4] = V00[0, 0];
            RV_TEMEofDate[5] = V00[1, 0];
            RV_TEMEofDate[6] = V00[2, 0];
            // Slots 7 to 9 are zeroed here too, and they reach Kepler_TLE[1..3] unchanged.
            RV_TEMEofDate[7] = 0;
            RV_TEMEofDate[8] = 0;
            RV_TEMEofDate[9] = 0;
            RV_TEMEofDate2Kepler_TLE(RV_TEMEofDate, ref Kepler_TLE, ref k, ref Delta1, ref Delta2);
        }

        /// <summary>
        /// 通过TEME坐标系下的位置速度确定该卫星的TLE两行根数
        /// </summary>
        /// <param name="RV_TEMEOfDate"></param>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <param name="k"></param>
        /// <param name="Delta1"></param>
        /// <param name="Delta2"></param>
        public static void RV_TEMEofDate2TLE(double[] RV_TEMEOfDate, ref string line1, ref string line2, ref int k, ref double Delta1, ref double Delta2)
        {
            double[] Kepler_TLE = new double[10];

            // Only the two element lines are returned, while k, Delta1 and Delta2 report the fit's
            // pass count and final squared residuals.
            RV_TEMEofDate2Kepler_TLE(RV_TEMEOfDate, ref Kepler_TLE, ref k, ref Delta1, ref Delta2);

            TLE tle = new TLE(Kepler_TLE);
            line1 = tle.Line1;
            line2 = tle.Line2;
        }

        /// <summary>
        /// 通过真赤道真春分点坐标系（TrueOfDate）下的位置速度确定该卫星的TLE两行根数
        /// </summary>
        /// <param name="RV_TrueOfDate"></param>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <param name="k"></param>
        /// <param name="Delta1"></param>
        /// <param name="Delta2"></param>
        public static void RV_TrueOfDate2TLE(double[] RV_TrueOfDate, ref string line1, ref string line2, ref int k, ref double Delta1, ref double Delta2)
        {
            double[] Kepler_TLE = new double[10];

            RV_TrueOfDate2Kepler_TLE(RV_TrueOfDate, ref Kepler_TLE, ref k, ref Delta1, ref Delta2);
            TLE tle = new TLE(Kepler_TLE);
            line1 = tle.Line1;
            line2 = tle.Line2;
        }

        /// <summary>
        /// 通过地心地固坐标系（ECEF）下的位置速度确定该卫星的TLE两行根数
        /// </summary>
        /// <param name="RV_ECEF"></param>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <param name="k"></param>
        /// <param name="Delta1"></param>
        /// <param name="Delta2"></param>
        public static void RV_ECEF2TLE(double[] RV_ECEF, ref string line1, ref string line2, ref int k, ref double Delta1, ref double Delta2)//Act as RV_TrueOfDate
        {
            double Mjd_UTCG = RV_ECEF[0];
            double Mjd_UTCG_TT = Time.UTC2TT_Mjd(Mjd_UTCG);

            Matrix P0 = new Matrix(3, 1);
            Matrix V0 = new Matrix(3, 1);
            P0[0, 0] = RV_ECEF[1];
            P0[1, 0] = RV_ECEF[2];
            P0[2, 0] = RV_ECEF[3];

            V0[0, 0] = RV_ECEF[4];
            V0[1, 0] = RV_ECEF[5];
            V0[2, 0] = RV_ECEF[6];

            //去除地球自转效应的影响，确认速度真实值
            Matrix Omega = new Matrix(3, 1);
            Omega[0, 0] = 0;
            Omega[1, 0] = 0;
            Omega[2, 0] = ConstantsCollection.w_earth;
            // Adds ω × r to the Earth-fixed velocity, with ω along z. For r = (7e6, 0, 0) m, this
            // adds ω·7e6 m/s to the y component and leaves x and z unchanged.
            V0 += Matrix.Cross(Omega, P0);



            Matrix P00 = new Matrix(3, 1);
            Matrix V00 = new Matrix(3, 1);
            // The rotation to TrueOfDate takes the UTC MJD directly, and velocity uses the same
            // rotation as position.
            ICRS.ECEF_PolarWandering2TrueOfDate(P0, Mjd_UTCG, ref P00);
            ICRS.ECEF_PolarWandering2TrueOfDate(V0, Mjd_UTCG, ref V00);

            double[] RV_TrueOfDate = new double[10];
            RV_TrueOfDate[0] = Mjd_UTCG;
            RV_TrueOfDate[1] = P00[0, 0];
            RV_TrueOfDate[2] = P00[1, 0];
            RV_TrueOfDate[3] = P00[2, 0];
            RV_TrueOfDate[4] = V00[0, 0];
            RV_TrueOfDate[5] = V00[1, 0];
            RV_TrueOfDate[6] = V00[2, 0];
            RV_TrueOfDate[7] = 0;
            RV_TrueOfDate[8] = 0;
            RV_TrueOfDate[9] = 0;
            // Continues through RV_TrueOfDate2TLE, so the state is then rotated to TEME and fitted
            // there.
            RV_TrueOfDate2TLE(RV_TrueOfDate, ref line1, ref line2, ref k, ref Delta1, ref Delta2);

        }
        /// <summary>
        /// Overload that runs the same ECEF fit and discards the pass count and residuals.
        /// </summary>
        public static void RV_ECEF2TLE(double[] RV_ECEF, ref string line1, ref string line2)
        {
            int k = 0;
            double Delta1 = 0;
            double Delta2 = 0;

            RV_ECEF2TLE(RV_ECEF, ref line1, ref line2, ref k, ref Delta1, ref Delta2);
        }


        /// <summary>
        /// 由J2000坐标系下的卡伯尔要素（角度单位为度）确定该卫星的TLE两行根数：
        /// 先转换为J2000坐标系下的位置速度，再变换到TEME坐标系迭代求解TLE根数
        /// </summary>
        /// <param name="Kepler_J2000"></param>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <param name="k"></param>
        /// <param name="Delta1"></param>
        /// <param name="Delta2"></param>
        public static void Kepler_J20002TLE(double[] Kepler_J2000, ref string line1, ref string line2, ref int k, ref double Delta1, ref double Delta2)
        {
            
            double[] RV_J2000 = new double[10];
            double[] Kepler_J2000_distinct = new double[10];//角度转换为弧度后的要素
            // Slots 0 to 2 are copied as given, and slots 3 to 7 are converted from degrees to
            // radians, before Kepler2RV builds the J2000 state.
            Kepler_J2000_distinct[0] = Kepler_J2000[0];
            Kepler_J2000_distinct[1] = Kepler_J2000[1];
            Kepler_J2000_distinct[2] = Kepler_J2000[2];
            Kepler_J2000_distinct[3] = Kepler_J2000[3] * Mathematical.RadPerDeg;
            Kepler_J2000_distinct[4] = Kepler_J2000[4] * Mathematical.RadPerDeg;
            Kepler_J2000_distinct[5] = Kepler_J2000[5] * Mathematical.RadPerDeg;
            Kepler_J2000_distinct[6] = Kepler_J2000[6] * Mathematical.RadPerDeg;
            Kepler_J2000_distinct[7] = Kepler_J2000[7] * Mathematical.RadPerDeg;
            Orbit_Computer.Kepler2RV(Kepler_J2000_distinct, ref RV_J2000);

            double[] Kepler_TEMEofDate = new double[10];
            //J2000坐标系的位置变换到TEME坐标系后求解TLE根数
            RV_J2000_2_Kepler_TLE(RV_J2000, ref Kepler_TEMEofDate, ref k, ref Delta1, ref Delta2);

             // The lines come from the element array produced by the TEME fit.
             TLE tle = new TLE(Kepler_TEMEofDate);
             line1 = tle.Line1;
            line2 = tle.Line2;
        }
        /// <summary>
        /// Overload that runs the same J2000-element fit and discards the pass count and residuals.
        /// </summary>
        public static void Kepler_J20002TLE(double[] Kepler_J2000, ref string line1, ref string line2)
        {
            int k = 0;
            double Delta1 = 0;
            double Delta2 = 0;
            Kepler_J20002TLE(Kepler_J2000, ref line1, ref line2, ref k, ref Delta1, ref Delta2);
        }
    }
}
