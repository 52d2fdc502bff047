/*
 * Converts station-centred observations between azimuth/elevation/range, local east-north-up (ENU)
 * and north-east-down (NED) axes, Earth-fixed ECEF and, through the ICRS helpers, the J2000 and
 * true-of-date frames. Each conversion has a scalar core plus overloads for 3-element arrays, 3×N
 * arrays holding one point per column, and Matrix objects. Each wider overload unpacks its input,
 * calls the narrower one and copies the result back. The NED conversions reuse the ENU formulas by
 * swapping the first two axes and negating the third. Each ECEF conversion builds a Facility from
 * the station's LLA matrix to get its ECEF position and rotation matrices, and longer chains such
 * as AER→ECEF→J2000 are built from these steps in order.
 */
using System;
namespace Basic_Astrodynamics
{
    public class ITRS
    {
        /// <summary>
        /// 站心坐标系，从AER到ENU
        /// </summary>
        /// <param name="Azimuth_Radian">方位角，弧度</param>
        /// <param name="Elevation_Radian">俯仰角，弧度</param>
        /// <param name="Range_Metre">斜距，米</param>
        /// <param name="xEast_Metre">东方向坐标,x,米</param>
        /// <param name="yNorth_Metre">北方向坐标,y,米</param>
        /// <param name="zUp_Metre">天顶坐标，米</param>
        public static void Aer2Enu_Facility(double Azimuth_Radian, double Elevation_Radian, double Range_Metre,
            ref double xEast_Metre, ref double yNorth_Metre, ref double zUp_Metre)
        {
            // Azimuth is measured from north toward east, so sin feeds the east axis and cos the
            // north axis, and both share the horizontal projection R·cos E. For example, A = π/2,
            // E = 0, R = 1000 gives east 1000, north ≈ 0 (cos π/2 after rounding) and up 0.
            xEast_Metre  = Range_Metre * Math.Cos(Elevation_Radian) * Math.Sin(Azimuth_Radian);
            yNorth_Metre = Range_Metre * Math.Cos(Elevation_Radian) * Math.Cos(Azimuth_Radian);
            zUp_Metre    = Range_Metre * Math.Sin(Elevation_Radian);
        }
        /// <summary>
        /// 站心坐标系，从AER到ENU
        /// </summary>
        /// <param name="Aer">方位,AER,俯仰,弧度，弧度，米</param>
        /// <param name="Enu">东方向坐标,x,米,北方向坐标,y,米,天顶坐标，米</param>
        public static  void Aer2Enu_Facility(double[] Aer,
            ref double[] Enu)
        {
            // Aer must hold at least 3 elements in the order azimuth, elevation, range. Enu must
            // already have at least 3 slots, because it is filled in place rather than
            // reallocated.
            double Azimuth_Radian = Aer[0];
            double Elevation_Radian = Aer[1];
            double Range_Metre = Aer[2];
            double xEast_Metre = 0;
            double yNorth_Metre = 0;
            double zUp_Metre = 0;
            Aer2Enu_Facility(Azimuth_Radian, Elevation_Radian, Range_Metre, ref xEast_Metre, ref yNorth_Metre, ref zUp_Metre);
            Enu[0] = xEast_Metre;
            Enu[1] = yNorth_Metre;
            Enu[2] = zUp_Metre;
        }

        public static void Aer2Enu_Facility(double[,] Aer,
           ref double[,] Enu)
        {
            // Each column is one point, with rows 0–2 holding azimuth, elevation and range. Enu
            // must be preallocated with at least 3 rows and as many columns as Aer. The two
            // 3-element buffers are reused for every column.
            int ClowumNum = Aer.GetLength(1);
            double[] element_Aer = new double[3];
            double[] element_Enu = new double[3];
            for (int iclowun=0;iclowun<ClowumNum;iclowun++)
            {
                element_Aer[0] = Aer[0, iclowun];
                element_Aer[1] = Aer[1, iclowun];
                element_Aer[2] = Aer[2, iclowun];
                Aer2Enu_Facility(element_Aer,ref element_Enu);
                Enu[0, iclowun] = element_Enu[0];
                Enu[1, iclowun] = element_Enu[1];
                Enu[2, iclowun] = element_Enu[2];
            }

        }
        public static void Aer2Enu_Facility(Matrix Aer,
            ref Matrix Enu)
        {
            // Enu's own DataArray is passed as the output storage, so the Matrix handed in must
            // already be 3 rows by at least Aer's column count. Enu is then replaced by a new
            // Matrix built from the filled array.
            double[,] Aer_array = Aer.DataArray;
            double[,] Enu_array = Enu.DataArray;
            Aer2Enu_Facility(Aer_array, ref Enu_array);
            Enu = new Matrix(Enu_array);
        }

        /// <summary>
        /// 站心坐标系，从AER到NED
        /// </summary>
        /// <param name="Azimuth_Radian">方位角，弧度</param>
        /// <param name="Elevation_Radian">俯仰角，弧度</param>
        /// <param name="Range_Metre">斜距，米</param>
        /// <param name="xNorth_Metre">北方向坐标,x,米</param>
        /// <param name="yEast_Metre">东方向坐标,y,米</param>
        /// <param name="zDown_Metre">地面深度，米</param>
        public static void Aer2Ned_Facility(double Azimuth_Radian, double Elevation_Radian, double Range_Metre,
           ref double xNorth_Metre, ref double yEast_Metre, ref double zDown_Metre)
        {
            // NED is ENU with north and east exchanged and the vertical negated, so the ENU
            // formula is reused and its outputs remapped. For example, ENU (1000, 0, 0) becomes
            // NED (0, 1000, 0).
            double xEast_Metre = 0, yNorth_Metre = 0, zUp_Metre = 0;
            Aer2Enu_Facility(Azimuth_Radian, Elevation_Radian, Range_Metre,
                ref xEast_Metre, ref  yNorth_Metre, ref  zUp_Metre);
            xNorth_Metre = yNorth_Metre;
            yEast_Metre =  xEast_Metre;
            zDown_Metre = -zUp_Metre;
        }
        /// <summary>
        /// 站心坐标系，从AER到NED
        /// </summary>
        /// <param name="Aer">方位,AER,俯仰,弧度，弧度，米</param>
        /// <param name="Ned">北方向坐标,x,米,东方向坐标,y,米,地面深度，米</param>
        public static void Aer2Ned_Facility(double[] Aer,
           ref double[] Ned)
        {
            // Uses the same layout and preallocation rule as the ENU array overload: azimuth,
            // elevation and range are read in, and north, east and down are written into the
            // caller's existing Ned array.
            double Azimuth_Radian = Aer[0];
            double Elevation_Radian = Aer[1];
            double Range_Metre = Aer[2];
            double xNorth_Metre = 0;
            double yEast_Metre = 0;
            double zDown_Metre = 0;
            Aer2Ned_Facility(Azimuth_Radian, Elevation_Radian, Range_Metre, 
                ref xNorth_Metre, ref yEast_Metre, ref zDown_Metre);
            Ned[0] = xNorth_Metre;
            Ned[1] = yEast_Metre;
            Ned[2] = zDown_Metre;
        }

        public static void Aer2Ned_Facility(double[,] Aer,
           ref double[,] Ned)
        {
            // iRow indexes columns, and each column is one point. Ned must already have 3 rows and
            // at least this many columns.
            int ClowumNum = Aer.GetLength(1);
            double[] element_Aer = new double[3];
            double[] element_Ned = new double[3];
            for (int iRow = 0; iRow < ClowumNum; iRow++)
            {
                element_Aer[0] = Aer[0, iRow];
                element_Aer[1] = Aer[1, iRow];
                element_Aer[2] = Aer[2, iRow];
                Aer2Ned_Facility(element_Aer, ref element_Ned);
                Ned[0, iRow] = element_Ned[0];
                Ned[1, iRow] = element_Ned[1];
                Ned[2, iRow] = element_Ned[2];
            }

        }
        public static void Aer2Ned_Facility(Matrix Aer,
           ref Matrix Ned)
        {
            // As in the ENU Matrix overload, the passed Ned supplies the output array and must be
            // sized before the call.
            double[,] Aer_array = Aer.DataArray;
            double[,] Ned_array = Ned.DataArray;
            Aer2Ned_Facility(Aer_array, ref Ned_array);
            Ned = new Matrix(Ned_array);
        }


        /// <summary>
        /// 站心坐标系，从ENU到AER
        /// </summary>
        /// <param name="xEast_Metre">东方向坐标,x,米</param>
        /// <param name="yNorth_Metre">北方向坐标,y,米</param>
        /// <param name="zUp_Metre">天顶坐标，米</param>
        /// <param name="Azimuth_Radian">方位角，弧度</param>
        /// <param name="Elevation_Radian">俯仰角，弧度</param>
        /// <param name="Range_Metre">斜距，米</param>
        public static void Enu2Aer_Facility(double xEast_Metre, double yNorth_Metre, double zUp_Metre,
            ref double Azimuth_Radian, ref double Elevation_Radian, ref double Range_Metre)
        {
            // Atan2(east, north) measures azimuth from north toward east in (−π, π], and the shift
            // below moves negative values into [0, 2π). For example, east −1, north 0 gives −π/2,
            // then 3π/2. Elevation uses the horizontal distance, so it stays in [−π/2, π/2]. For
            // the zero vector Math.Atan2(0, 0) is 0, so all three outputs are 0.
            Azimuth_Radian   = Math.Atan2(xEast_Metre, yNorth_Metre);
            Elevation_Radian = Math.Atan2(zUp_Metre, Math.Sqrt(xEast_Metre * xEast_Metre + yNorth_Metre * yNorth_Metre));
            Range_Metre      = Math.Sqrt(xEast_Metre * xEast_Metre + yNorth_Metre * yNorth_Metre + zUp_Metre * zUp_Metre);
            if (Azimuth_Radian < 0)
                Azimuth_Radian += 2 * Math.PI;
        }
        /// <summary>
        /// 站心坐标系，从ENU到AER
        /// </summary>
        /// <param name="Enu">东方向坐标,x,米,北方向坐标,y,米,天顶坐标，米</param>
        /// <param name="Aer">方位角，弧度,俯仰角，弧度,斜距，米</param>
        public static void Enu2Aer_Facility(double[] Enu,
            ref double[] Aer)
        {
            // Reads east, north and up from Enu, and writes azimuth, elevation and range into the
            // caller's existing Aer array in place.
            double xEast_Metre = Enu[0];
            double yNorth_Metre = Enu[1];
            double zUp_Metre = Enu[2];
            double Azimuth_Radian = 0;
            double Elevation_Radian = 0;
            double Range_Metre = 0;
            Enu2Aer_Facility(xEast_Metre, yNorth_Metre, zUp_Metre, ref Azimuth_Radian, ref Elevation_Radian, ref Range_Metre);
            Aer[0] = Azimuth_Radian;
            Aer[1] = Elevation_Radian;
            Aer[2] = Range_Metre;
        }

        public static void Enu2Aer_Facility(double[,] Enu,
            ref double[,] Aer)
        {
            // One point per column. Aer must be preallocated with 3 rows and at least Enu's column
            // count.
            int ClowumNum =Enu.GetLength(1);
           
            double[] element_Enu = new double[3];
            double[] element_Aer = new double[3];
            for (int iclowun = 0; iclowun < ClowumNum; iclowun++)
            {
                element_Enu[0] = Enu[0, iclowun];
                element_Enu[1] = Enu[1, iclowun];
                element_Enu[2] = Enu[2, iclowun];
                Enu2Aer_Facility(element_Enu, ref element_Aer);
                Aer[0, iclowun] = element_Aer[0];
                Aer[1, iclowun] = element_Aer[1];
                Aer[2, iclowun] = element_Aer[2];

            }

        }
        public static void Enu2Aer_Facility(Matrix  Enu,
            ref Matrix Aer)
        {
            // Aer's DataArray is the output storage, so the incoming Aer must already be 3 by N.
            double[,] Enu_array = Enu.DataArray;
            double[,] Aer_array = Aer.DataArray;
            Enu2Aer_Facility(Enu_array, ref Aer_array);
            Aer = new Matrix(Aer_array);
        }

        /// <summary>
        /// 站心坐标系，从NED到AER
        /// </summary>
        /// <param name="xNorth_Metre">北方向坐标,x,米</param>
        /// <param name="yEast_Metre">东方西坐标,y,米</param>
        /// <param name="zDown_Metre">地面深度，米</param> 
        /// <param name="Azimuth_Radian">方位角，弧度</param>
        /// <param name="Elevation_Radian">俯仰角，弧度</param>
        /// <param name="Range_Metre">斜距，米</param>
        public static void Ned2Aer_Facility(double xNorth_Metre, double yEast_Metre, double zDown_Metre,
              ref double Azimuth_Radian, ref double Elevation_Radian, ref double Range_Metre)
        {
            // Undoes the NED axis mapping (east = y, north = x, up = −down) and reuses the ENU
            // formula, so the angles agree whichever frame the point came from. For example, NED
            // (0, 0, −100) gives up 100, elevation π/2 and range 100.
            double xEast_Metre  = yEast_Metre;
            double yNorth_Metre = xNorth_Metre;
            double zUp_Metre    = -zDown_Metre;
            Enu2Aer_Facility(xEast_Metre, yNorth_Metre, zUp_Metre,ref Azimuth_Radian, ref Elevation_Radian, ref Range_Metre);
        }
        /// <summary>
        /// 站心坐标系，从NED到AER
        /// </summary>
        /// <param name="Aer">北方向坐标,x,米,东方向坐标,y,米,地面深度，米</param>
        /// <param name="Ned">方位角，弧度,俯仰角，弧度,斜距，米</param>
        public static void Ned2Aer_Facility(double[] Aer,
            ref double[] Ned)
        {
            // Here the input array named Aer carries north, east and down, and the output named
            // Ned receives azimuth, elevation and range. The output array must already hold 3
            // elements.
            double xNorth_Metre = Aer[0];
            double yEast_Metre  = Aer[1];
            double zDown_Metre  = Aer[2];
            double Azimuth_Radian   = 0;
            double Elevation_Radian = 0;
            double Range_Metre = 0;
            Ned2Aer_Facility(xNorth_Metre, yEast_Metre, zDown_Metre, ref Azimuth_Radian, ref Elevation_Radian, ref Range_Metre);
            Ned[0] = Azimuth_Radian;
            Ned[1] = Elevation_Radian;
            Ned[2] = Range_Metre;
        }

        public static void Ned2Aer_Facility(double[,] Aer,
            ref double[,] Ned)
        {
            // Columns of Aer are NED points, and the matching columns of Ned receive azimuth,
            // elevation and range. The output needs at least as many columns as the input.
            int ClowumNum = Aer.GetLength(1);

            double[] element_Aer = new double[3];
            double[] element_Ned = new double[3];
            for (int iRow = 0; iRow < ClowumNum; iRow++)
            {
                element_Aer[0] = Aer[0, iRow];
                element_Aer[1] = Aer[1, iRow];
                element_Aer[2] = Aer[2, iRow];
                Ned2Aer_Facility(element_Aer, ref element_Ned);
                Ned[0, iRow] = element_Ned[0];
                Ned[1, iRow] = element_Ned[1];
                Ned[2, iRow] = element_Ned[2];

            }

        }

        public static void Ned2Aer_Facility(Matrix Aer,
           ref Matrix Ned)
        {
            // Ned's DataArray receives the angles, so Ned must be sized to match Aer before the
            // call.
            double[,] Aer_array = Aer.DataArray;
            double[,] Ned_array = Ned.DataArray;
            Ned2Aer_Facility(Aer_array, ref Ned_array);
            Ned = new Matrix(Ned_array);
        }


        /// <summary>
        /// 地心地固坐标系与ENU发地平坐标系转换
        /// </summary>
        public static void ECEF2ENU(
            Matrix R_ECEF, Matrix V_ECEF, Matrix LLA_Matrix,
            ref Matrix R_ENU, ref Matrix V_ENU)
        {
            // The Facility built from the station's LLA supplies the station's ECEF position and
            // the ECEF-to-ENU rotation. It is rebuilt on every call.
            Facility Fac = new Facility(LLA_Matrix);


            Matrix R = new Matrix(3, 1);
            Matrix V = new Matrix(3, 1);
            // Position is translated to the station origin before rotating, so the result is the
            // station-to-target vector in ENU. Velocity is only rotated: no station velocity is
            // subtracted, so V_ENU is the ECEF velocity expressed on ENU axes.
            R = R_ECEF - Fac.Position_ECEF_Matrix;
            V = V_ECEF;


            Matrix R_matrix = new Matrix(3, 1);
            Matrix V_matrix = new Matrix(3, 1);
            R_matrix = Fac.ECEF2ENU_Matrix * R;
            V_matrix = Fac.ECEF2ENU_Matrix * V;


            R_ENU = R_matrix;
            V_ENU = V_matrix;

        }
        /// <summary>
        /// 地心地固坐标系与ENU发地平坐标系转换
        /// </summary>
        public static void ECEF2ENU(
            Matrix R_ECEF, Matrix LLA_Matrix,
            ref Matrix R_ENU)
        {
            // Position-only form of the conversion above: subtract the station's ECEF position,
            // then rotate.
            Facility Fac = new Facility(LLA_Matrix);
            Matrix R = new Matrix(3, 1);
            R = R_ECEF - Fac.Position_ECEF_Matrix;
            Matrix R_matrix = new Matrix(3, 1);
            R_matrix = Fac.ECEF2ENU_Matrix * R;
            R_ENU = R_matrix;

        }

        /// <summary>
        /// 地心地固坐标系与NED发地平坐标系转换
        /// </summary>
        public static void ECEF2NED(
            Matrix R_ECEF, Matrix V_ECEF, Matrix LLA_Matrix,
            ref Matrix R_NED, ref Matrix V_NED)
        {
            // Same steps as ECEF2ENU but with the NED rotation: position is made station-relative,
            // and velocity is only rotated.
            Facility Fac = new Facility(LLA_Matrix);
            Matrix R = new Matrix(3, 1);
            Matrix V = new Matrix(3, 1);
            R = R_ECEF - Fac.Position_ECEF_Matrix;
            V = V_ECEF;

          
            Matrix R_matrix = new Matrix(3, 1);
            Matrix V_matrix = new Matrix(3, 1);
            R_matrix = Fac.ECEF2NED_Matrix * R;
            V_matrix = Fac.ECEF2NED_Matrix * V;


            R_NED = R_matrix;
            V_NED = V_matrix;

        }
        /// <summary>
        /// 地心地固坐标系与NED发地平坐标系转换
        /// </summary>
        public static void ECEF2NED(
            Matrix R_ECEF, Matrix LLA_Matrix,
            ref Matrix R_NED)
        {
            // Rotates the station-relative position into NED. ECEF2Aer_Facility relies on this
            // overload.
            Facility Fac = new Facility(LLA_Matrix);
            Matrix R = new Matrix(3, 1);
            R = R_ECEF - Fac.Position_ECEF_Matrix;
            Matrix R_matrix = new Matrix(3, 1);
            R_matrix = Fac.ECEF2NED_Matrix * R;
            R_NED = R_matrix;

        }

        public static void ENU2ECEF(
            Matrix R1, Matrix V1, Matrix LLA_Matrix,
            ref Matrix R_ECEF, ref Matrix V2)
        {

            // Inverse of ECEF2ENU: the local vector is rotated onto ECEF axes first and the
            // station position is added afterwards, so the translation happens in ECEF. Velocity
            // is rotated only.
            Facility Fac = new Facility(LLA_Matrix);
            Matrix R = new Matrix(3, 1);
            Matrix V = new Matrix(3, 1);
            R = R1;
            V = V1;

            Matrix R_matrix = new Matrix(3, 1);
            Matrix V_matrix = new Matrix(3, 1);
            R_matrix = Fac.ENU2ECEF_Matrix * R;
            V_matrix = Fac.ENU2ECEF_Matrix * V;

            R_ECEF=R_matrix+ Fac.Position_ECEF_Matrix;
            V2 = V_matrix;
        }

        public static void ENU2ECEF(
            Matrix ENU, Matrix LLA_Matrix,
            ref Matrix ECEF)
        {

            Facility Fac = new Facility(LLA_Matrix);
       
            // Rotation and then translation in one expression. ENU is a station-relative vector,
            // and ECEF receives a new Matrix.
            ECEF = Fac.ENU2ECEF_Matrix * ENU+ Fac.Position_ECEF_Matrix;
        }



        public static void NED2ECEF(
            Matrix R1, Matrix V1, Matrix LLA_Matrix,
            ref Matrix R_ECEF, ref Matrix V2)
        {

            // Inverse of ECEF2NED: rotate with the NED-to-ECEF matrix, then add the station
            // position. Velocity is rotated only.
            Facility Fac = new Facility(LLA_Matrix);
            Matrix R = new Matrix(3, 1);
            Matrix V = new Matrix(3, 1);
            R = R1;
            V = V1;
          
            Matrix R_matrix = new Matrix(3, 1);
            Matrix V_matrix = new Matrix(3, 1);
            R_matrix = Fac.NED2ECEF_Matrix * R;
            V_matrix = Fac.NED2ECEF_Matrix * V;

            R_ECEF = R_matrix + Fac.Position_ECEF_Matrix;
            V2 = V_matrix;
        }
        public static void NED2ECEF(
            Matrix R1,  Matrix LLA_Matrix,
            ref Matrix R_ECEF)
        {

            // Position-only NED→ECEF conversion, used by Aer_Facility2ECEF.
            Facility Fac = new Facility(LLA_Matrix);
            Matrix R = new Matrix(3, 1);
            R = R1;

            Matrix R_matrix = new Matrix(3, 1);
            R_matrix = Fac.NED2ECEF_Matrix * R;

            R_ECEF = R_matrix + Fac.Position_ECEF_Matrix;
        }

        public static void ECEF2Aer_Facility(
            Matrix R_ECEF,
            Matrix LLA_Matrix, 
            ref Matrix Aer)
        {
            // Chain is ECEF → station-relative NED → azimuth, elevation, range. A fresh 3×1 Aer is
            // created because the Matrix overload of Ned2Aer_Facility writes into the target's
            // existing array.
            Matrix Ned = new Matrix(3,1);
            ECEF2NED( R_ECEF,  LLA_Matrix,ref  Ned);
            Aer = new Matrix(3, 1);
            Ned2Aer_Facility(Ned,ref Aer);
        }
        public static void ECEF2Aer_Facility(double[] R_ECEF,
           double[] LLA_Double,
           ref double[] Aer)
        {
            // Wraps both arrays as Matrix objects, then replaces the caller's Aer reference with a
            // new 3-element array, so the array passed in is not filled.
            Matrix MatrixRF = new Matrix(R_ECEF);
            Matrix MatrixLLA = new Matrix(LLA_Double);
            Matrix Ned = new Matrix(3, 1);
            ECEF2Aer_Facility(MatrixRF, MatrixLLA, ref Ned);
            Aer = new double[3];
            Aer[0] = Ned[0, 0];
            Aer[1] = Ned[1, 0];
            Aer[2] = Ned[2, 0];
        }
     
        public static void Aer_Facility2ECEF(
            Matrix Aer,
            Matrix LLA_Matrix,
            ref Matrix R_ECEF)

        {

            // Chain is AER → NED → ECEF. Ned is preallocated 3×1 because Aer2Ned_Facility writes
            // into it, so Aer is expected to be a single 3×1 column.
            Matrix Ned = new Matrix(3, 1);
            Aer2Ned_Facility(Aer, ref Ned);
            NED2ECEF(Ned, LLA_Matrix, ref R_ECEF);

        }
        public static void Aer_Facility2ECEF(double[] Aer,
             double[] LLA_Double,
             ref double[] R_ECEF)
        {

            // Uses the same array-to-Matrix wrapping as the array overload of ECEF2Aer_Facility.
            // R_ECEF is replaced by a new array.
            Matrix MatrixAer = new Matrix(Aer);
            Matrix MatrixLLA = new Matrix(LLA_Double);
            Matrix Imatrix = new Matrix(3, 1);
            Aer_Facility2ECEF(MatrixAer, MatrixLLA, ref Imatrix);
            R_ECEF = new double[3];
            R_ECEF[0] = Imatrix[0, 0];
            R_ECEF[1] = Imatrix[1, 0];
            R_ECEF[2] = Imatrix[2, 0];
        }

        public static void Aer_1_Facility2Aer_2_Facility(
            Matrix LLA1_Matrix,
            Matrix LLA2_Matrix,
            Matrix Aer1,
            ref Matrix Aer2)
        {

            // Re-expresses a look direction observed from station 1 as seen from station 2: the
            // target is placed in ECEF using station 1 and then measured from station 2. With
            // equal LLA matrices the input AER comes back, up to rounding and with azimuth wrapped
            // into [0, 2π).
            Matrix R_ECEF = new Matrix(3, 1);
            Aer_Facility2ECEF(Aer1, LLA1_Matrix, ref R_ECEF);
            ECEF2Aer_Facility(R_ECEF, LLA2_Matrix, ref Aer2);

        }

        public static void Aer_1_Facility2Aer_2_Facility(
           double[] LLA1_Double,
           double[] LLA2_Double,
           double[] Aer1,
           ref double[] Aer2)
        {

            // Array inputs are wrapped as matrices, and Aer2 is replaced by a new 3-element array.
            Matrix LLA1_Matrix = new Matrix(LLA1_Double);
            Matrix LLA2_Matrix = new Matrix(LLA2_Double);
            Matrix Aer1Matrix = new Matrix(Aer1);
            Matrix Aer2Matrix = new Matrix(3,1);
            Aer_1_Facility2Aer_2_Facility(LLA1_Matrix, LLA2_Matrix, Aer1Matrix,ref Aer2Matrix);
            Aer2 = new double[3];
            Aer2[0]= Aer2Matrix[0, 0];
            Aer2[1] = Aer2Matrix[1, 0];
            Aer2[2] = Aer2Matrix[2, 0];
        }
        /// <summary>
        /// 站心坐标系转J2000坐标系，无极移
        /// </summary>
        /// <param name="Aer">R_Station:m,A:rad,E:rad,R:无量纲:m=AU</param>
        /// <param name="UT1">UT1时刻</param>
        public static void Aer_Facility_2_J2000(Matrix Aer,
                                                double UT1,
                                                 Matrix LLA_Matrix,
                                                 ref Matrix J2000)
        {
            // Converts AER → ECEF at the station, then ECEF → J2000 at UT1 through ICRS. UT1
            // enters only at the second step, because the station frame is Earth-fixed.
            Matrix R_ECEF = new Matrix(3, 1);
            Aer_Facility2ECEF(Aer, LLA_Matrix, ref R_ECEF);
            ICRS.ECEF_PolarWandering_2_J2000(R_ECEF, UT1, ref J2000);

        }
        public static void Aer_Facility_2_J2000(double[] Aer,
                                         double UT1,
                                          double[] LLA_Double,
                                          ref double[] J2000)
        {
            // Array form of the same chain. R_ECEF is replaced by the array Aer_Facility2ECEF
            // allocates.
            double[] R_ECEF = new double[3];
            Aer_Facility2ECEF(Aer, LLA_Double, ref R_ECEF);
            ICRS.ECEF_PolarWandering_2_J2000(R_ECEF, UT1, ref  J2000);

        }
        public static void J2000_2_Aer_Facility(Matrix J2000,
                                                  double UT1,
                                                  Matrix LLA_Matrix,
                                                  ref Matrix Aer)
        {
            // Reverse chain: J2000 → Earth-fixed at UT1, then ECEF → AER from the station. UT1
            // fixes the Earth's orientation, so the same J2000 point yields different AER at
            // different UT1; Prediction.Lanjie relies on this.
            Matrix R_ECEF = new Matrix(3, 1);
            ICRS.J2000_2_ECEF_PolarWandering(J2000, UT1, ref R_ECEF);
            ECEF2Aer_Facility(R_ECEF, LLA_Matrix, ref Aer);


        }
        public static void J2000_2_Aer_Facility(double[] J2000,
                                         double UT1,
                                         double[] LLA_Matrix,
                                         ref double[] Aer)
        {
            double[] R_ECEF = new double[3];
            // Aer is replaced by the new array that ECEF2Aer_Facility allocates.
            ICRS.J2000_2_ECEF_PolarWandering(J2000, UT1, ref   R_ECEF);
            ECEF2Aer_Facility(R_ECEF, LLA_Matrix, ref Aer);

        }

        public static void Aer_Facility_2_TrueOfDate(Matrix Aer,
                                                         double UT1,
                                                        Matrix LLA_Matrix,
                                                        ref Matrix TrueOfDate)
        {
            // Same chain as the J2000 conversion, but ICRS's true-of-date step follows ECEF.
            Matrix R_ECEF = new Matrix(3, 1);
            Aer_Facility2ECEF(Aer, LLA_Matrix, ref R_ECEF);
            ICRS.ECEF_PolarWandering2TrueOfDate(R_ECEF, UT1, ref TrueOfDate);

        }
        public static void Aer_Facility_2_TrueOfDate(double[] Aer,
                                        double UT1,
                                         double[] LLA_Double,
                                         ref double[] TrueOfDate)
        {
            double[] R_ECEF = new double[3];
            Aer_Facility2ECEF(Aer, LLA_Double, ref R_ECEF);
            ICRS.ECEF_PolarWandering2TrueOfDate(R_ECEF, UT1, ref TrueOfDate);

        }
        public static void TrueOfDate_2_Aer_Facility(Matrix TrueOfDate,
                                                 double UT1,
                                                 Matrix LLA_Matrix,
                                                 ref Matrix Aer)
        {
            // Inverse chain: true-of-date → ECEF at UT1 → AER from the station.
            Matrix R_ECEF = new Matrix(3, 1);
            ICRS.TrueOfDate2ECEF_PolarWandering(TrueOfDate,  UT1,ref R_ECEF);
            ECEF2Aer_Facility( R_ECEF,  LLA_Matrix, ref Aer);

        }
        public static void TrueOfDate_2_Aer_Facility(double[] TrueOfDate,
                                                 double UT1,
                                                 double[] LLA_Matrix,
                                                 ref double[] Aer)
        {
            double[] R_ECEF = new double[3];
            ICRS.TrueOfDate2ECEF_PolarWandering(TrueOfDate, UT1, ref R_ECEF);
            ECEF2Aer_Facility(R_ECEF, LLA_Matrix, ref Aer);

        }

    }
}
