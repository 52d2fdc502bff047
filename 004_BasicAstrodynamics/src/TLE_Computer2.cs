/*
 * Fits TLE elements to a given orbit state by search. Kepler_J2000_2_TLE_SPAN turns degree-based
 * Kepler elements into a J2000 position and velocity. RV_J2000_2_Kepler_TLE_SPAN then rotates that
 * state into the TEME-of-date frame, and RV_TEMEofDate2Kepler_TLE_SPAN adjusts the six state
 * components one at a time with Get_MinDeltaRV. Get_MinDeltaRV bisects on the residual from
 * Get_DeltaRV, which propagates each trial set back to the reference epoch. The state arrays hold
 * ten entries, with the epoch at index 0 and position and velocity at 1 to 6.
 */
using System;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// 二次开发TLE类
    /// </summary>
    public class TLE_Computer2
    {
        /// <summary>
        /// 给定中心历元的RV和任意时刻的RV,计算两者差值,
        /// 其中位置为米制,速度为千米制
        /// </summary>
        /// <param name="RV_TLE"></param>参见ModTLE的结构说明,长度为10的数组;
        /// <param name="RV_TEMEofDate0"></param>对应TLE_RV前6个数据的格式分别为:
        ///                                                位置(米),速度(米/秒)
        /// <param name="DeltaRV"></param>输出实际两者的残差差值的和,定义为:
        /// DeltaRV=sqrt((x1_TEMEofDate0-x1)^2+(y1_TEMEofDate0-y1)^2+(z1_TEMEofDate0-z1)^2)/1000+
        ///         sqrt((vx1_TEMEofDate0-vx1)^2+(vy1_TEMEofDate0-vy1)^2+(vz1_TEMEofDate0-vz1)^2);
        public static void Get_DeltaRV(double[] RV_TLE, double[] RV_TEMEofDate0, ref double DeltaRV)
        {
            //预先声明
            double[] RV_TLE_PERT = new double[10];
            double deltax1;
            double deltav1;
            //更新RV_TLE
            TLE_Computer.RV_TLE2RV_TEMEofEpoch(RV_TLE, RV_TEMEofDate0[0], ref RV_TLE_PERT);
            //计算两者之差
            deltax1 = Math.Sqrt((RV_TLE_PERT[1] - RV_TEMEofDate0[1]) * (RV_TLE_PERT[1] - RV_TEMEofDate0[1])
                               + (RV_TLE_PERT[2] - RV_TEMEofDate0[2]) * (RV_TLE_PERT[2] - RV_TEMEofDate0[2])
                               + (RV_TLE_PERT[3] - RV_TEMEofDate0[3]) * (RV_TLE_PERT[3] - RV_TEMEofDate0[3]));
            deltav1 = Math.Sqrt((RV_TLE_PERT[4] - RV_TEMEofDate0[4]) * (RV_TLE_PERT[4] - RV_TEMEofDate0[4])
                               + (RV_TLE_PERT[5] - RV_TEMEofDate0[5]) * (RV_TLE_PERT[5] - RV_TEMEofDate0[5])
                               + (RV_TLE_PERT[6] - RV_TEMEofDate0[6]) * (RV_TLE_PERT[6] - RV_TEMEofDate0[6]));
            // The position distance is divided by 1000 before the velocity distance is added, so a
            // 2000 m position gap with a 0.5 velocity gap gives 2.5.
            DeltaRV = deltax1 / 1000.0 + deltav1;
        }
        /// <param name="RV_TLE0"></param>给定初值的轨道根数语句
        /// <param name="RV_TEMEofDate0"></param>给定轨道根数语句求取的历元时刻时的地心赤道坐标及速度值
        /// <param name="k"></param>变量对象在TLE语句数组中的索引
        /// <param name="span"></param>变量区间
        /// <param name="delta"></param>输出残差尽量小时变量的取值
        /// <param name="RV_TLE1"></param>修正的轨道根数语句
        public static void Get_MinDeltaRV(double[] RV_TLE0, double[] RV_TEMEofDate0, int k, double span, ref double delta, ref double[] RV_TLE1)
        {
            // Makes a working copy so that RV_TLE0 is left untouched and only entry k is varied.
            RV_TLE1 = new double[10];
            //数组重构
            for (int i = 0; i < 10; i++)
                RV_TLE1[i] = RV_TLE0[i];
            //预先声明
            double left, right, median;
            double RV_left, RV_right, RV_median;
            int N;
            left = RV_TLE1[k] - span;
            right = RV_TLE1[k] + span;
            median = RV_TLE1[k];
            N = 0;
            // Each pass halves the search interval for entry k. The loop stops when the width is
            // at most 1.0 for indices up to 3 or at most 0.001 above 3, or after 50 passes. For
            // example, a span of 50000 gives a width of 100000, which falls to about 0.76 after 17
            // halvings.
            while (((right - left > 1.0 && k <= 3) || (right - left > 0.001 && k > 3)) && N < 50)
            {
                RV_left = 0.0;
                RV_right = 0.0;
                RV_median = 0.0;
                RV_TLE1[k] = left;
                //获取对应左边界时的RV差值
                Get_DeltaRV(RV_TLE1, RV_TEMEofDate0, ref RV_left);
                RV_TLE1[k] = right;
                //获取对应右边界时的RV差值
                Get_DeltaRV(RV_TLE1, RV_TEMEofDate0, ref RV_right);
                RV_TLE1[k] = median;
                //获取对应中值时的RV差值
                Get_DeltaRV(RV_TLE1, RV_TEMEofDate0, ref RV_median);
                //选择残差较小的区间
                if (RV_left < RV_right)
                    right = median;
                else
                    left = median;
                //中间值取对应区间中值
                median = (left + right) / 2.0;
                //循环次数增加1
                N++;
            }
            // The final midpoint is both returned through delta and written into entry k of
            // RV_TLE1.
            delta = median;
            RV_TLE1[k] = delta;
        }
        /// <param name="RV_TEMEofDate0"></param>
        ///类型复制双精度数组
        /// <param name="Span0"></param>
        ///类型复制双精度数组
        /// <param name="Kepler_TLE"></param>
        ///类型同结构体ModTLE记录TLE语句中的根数
        public static void RV_TEMEofDate2Kepler_TLE_SPAN(double[] RV_TEMEofDate0, double[] Span0, ref double[] Kepler_TLE)
        {
            //前10个数的格式为:TLE历元的儒略日,TEME坐标系下的(x1(单位:米),y1(单位:米),z1(单位:米),
            //                              vx1(单位:米/秒),vy1(单位:米/秒),vz1(单位:米/秒),预留
            //后6个数分别是每个根数可能的区间长度,Span[0],Span[1],Span[2],分别对应轨道半长轴,偏心率,轨道倾角
            //                                  Span[3],Span[4],Span[5],分别对应升交点赤径,近地点辐角,平近点角
            //                                  注:轨道倾角,升交点赤径,近地点辐角的单位是为度
            double[] RV_TLE = new double[10];
            double[] Span = new double[6];
            double[] Kepler_TLE0 = new double[10];
            double[] RV_TLE0 = new double[10];
            int N0;
            //深拷贝才行
            for (int i = 0; i < 10; i++)
            {
                RV_TLE[i] = RV_TEMEofDate0[i];
            }
            N0 = 50;

            // These fixed spans overwrite whatever the caller passed in Span0, and because the
            // array is changed in place, the caller sees the new values too.
            Span0[0] = 100000.0;//轨道半长轴的跨度
            Span0[1] = 100000.0;//偏心率的跨度
            Span0[2] = 100000.0;//轨道倾角的跨度
            Span0[3] = 100.0;//升交点赤径的跨度
            Span0[4] = 100.0;//近地点幅角的跨度
            Span0[5] = 100.0;//平近点角的跨度

            for (int j = 0; j < 6; j++)
            {
                Span[j] = Span0[j];//数组拷贝
            }
            // Runs 50 passes of coordinate search, halving every span at the start of each pass.
            // The first pass therefore searches plus or minus 50000 and 50, and pass i uses 100000
            // or 100 divided by 2 to the power i+1.
            for (int i = 0; i < N0; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    Span[j] = Span[j] / 2.0;//寻找合适的计算区间
                }
                for (int k = 0; k < 6; k++)
                {
                    double delta = 0.0;
                    // Each call starts from RV_TLE, which already holds the components fitted
                    // earlier in this pass, so later components are fitted against them. Only
                    // delta is kept, written back at k + 1, while RV_TLE0 is rebuilt by every
                    // call.
                    Get_MinDeltaRV(RV_TLE, RV_TEMEofDate0, k + 1, Span[k], ref delta, ref RV_TLE0);//寻找残差最小的语句
                    RV_TLE[k + 1] = delta;
                }
            }
            // Entry 0 (the reference epoch) and entries 7 to 9 reach this conversion exactly as
            // they were copied from the input.
            TLE_Computer.RV_TLE2Kelper_TLE(RV_TLE, ref Kepler_TLE0);
            Kepler_TLE = Kepler_TLE0;
        }
        /// <param name="RV_J2000"></param>
        /// <param name="Kepler_TLE"></param>
        public static void RV_J2000_2_Kepler_TLE_SPAN(double[] RV_J2000, ref double[] Kepler_TLE, ref int k, ref double Delta1, ref double Delta2)
        {
            //J2000数据格式:Mjd_UTC,x,y,z,vx,vy,vz(米和米/秒)
            double Mjd_J2000 = RV_J2000[0];
            // The converted time is used only for the frame rotation below, while RV_TEME0[0]
            // keeps the input epoch.
            double Mjd_UTC = Time.UTC2TT_Mjd(Mjd_J2000);
            Matrix mtx_R_J2000 = new Matrix(3, 1);
            Matrix mtx_V_J2000 = new Matrix(3, 1);
            Matrix mtx_R_TRUE;
            Matrix mtx_V_TRUE;

            //匹配数据格式
            mtx_R_J2000[0, 0] = RV_J2000[1];
            mtx_R_J2000[1, 0] = RV_J2000[2];
            mtx_R_J2000[2, 0] = RV_J2000[3];
            mtx_V_J2000[0, 0] = RV_J2000[4];
            mtx_V_J2000[1, 0] = RV_J2000[5];
            mtx_V_J2000[2, 0] = RV_J2000[6];

            mtx_R_TRUE = new Matrix(3, 1);
            mtx_V_TRUE = new Matrix(3, 1);
            //修正J2000和TEMEofDate坐标系之间的转动
            ICRS.J2000_2_TEMEofDate(mtx_R_J2000, Mjd_UTC, ref mtx_R_TRUE);
            // The velocity goes through the same rotation call as the position, at the same time.
            ICRS.J2000_2_TEMEofDate(mtx_V_J2000, Mjd_UTC, ref mtx_V_TRUE);

            double[] RV_TEME0 = new double[10];
            RV_TEME0[0] = Mjd_J2000;
            RV_TEME0[1] = mtx_R_TRUE[0, 0];
            RV_TEME0[2] = mtx_R_TRUE[1, 0];
            RV_TEME0[3] = mtx_R_TRUE[2, 0];
            RV_TEME0[4] = mtx_V_TRUE[0, 0];
            RV_TEME0[5] = mtx_V_TRUE[1, 0];
            RV_TEME0[6] = mtx_V_TRUE[2, 0];
            // Entries 7 to 9 are zeroed, so the fit starts from zero in those slots.
            RV_TEME0[7] = 0.0;
            RV_TEME0[8] = 0.0;
            RV_TEME0[9] = 0.0;

            double[] Span = new double[6];
            // Span only needs six entries, because its contents are replaced inside the call.
            RV_TEMEofDate2Kepler_TLE_SPAN(RV_TEME0, Span, ref Kepler_TLE);
        }
        public static void Kepler_J2000_2_TLE_SPAN(double[] Kepler_J2000, ref string line1, ref string line2)
        {
            double[] RV_J2000 = new double[10];
            double[] Kepler_J2000_RAD = new double[10];
            Kepler_J2000_RAD[0] = Kepler_J2000[0];
            Kepler_J2000_RAD[1] = Kepler_J2000[1];
            Kepler_J2000_RAD[2] = Kepler_J2000[2];
            //根数的单位如果是"度"的话，须将单位全部转换为"弧度"
            Kepler_J2000_RAD[3] = Kepler_J2000[3] * Mathematical.RadPerDeg;
            Kepler_J2000_RAD[4] = Kepler_J2000[4] * Mathematical.RadPerDeg;
            Kepler_J2000_RAD[5] = Kepler_J2000[5] * Mathematical.RadPerDeg;
            Kepler_J2000_RAD[6] = Kepler_J2000[6] * Mathematical.RadPerDeg;
            Kepler_J2000_RAD[7] = Kepler_J2000[7] * Mathematical.RadPerDeg;

            Orbit_Computer.Kepler2RV(Kepler_J2000_RAD, ref RV_J2000);
            //参数如下:Kepler_TLE,k,Delta1,Delta2
            double[] Kepler_TLE = new double[10];
            int k = 0;
            double Delta1 = 0;
            double Delta2 = 0;
            RV_J2000_2_Kepler_TLE_SPAN(RV_J2000, ref Kepler_TLE, ref k, ref Delta1, ref Delta2);
            // Hands the fitted element array to TLE, whose Line1 and Line2 are returned through
            // the ref strings.
            TLE tle = new TLE(Kepler_TLE);
            line1 = tle.Line1;
            line2 = tle.Line2;
        }
    }
}
