/*
 * Predicts how a station's look angles to an inertially fixed point change over a window of time,
 * and estimates an orbit inclination from four ground positions. Lanjie turns one
 * azimuth/elevation/range measurement at UT1 into a J2000 position once. It then converts that
 * fixed position back to AER at evenly spaced times around UT1 through ITRS. Inclination works on
 * the ECEF midpoints of two station pairs, using Earth's geodetic conversions.
 */
using System;
namespace Basic_Astrodynamics
{
    public class Prediction
    {
        public static void Lanjie(double UT1, Matrix Aer, Matrix LLA_Matrix, int error, double[,] Out)
        {
            // The J2000 point is computed once at UT1 and held fixed, so the loop shows only the
            // effect of the Earth's changing orientation.
            Matrix J2000 = new Matrix(3, 1);
            ITRS.Aer_Facility_2_J2000(Aer, UT1, LLA_Matrix, ref J2000);

            Matrix Aer2 =new Matrix(3,1);
          
            // Out needs 4 rows and at least 2·error + 1 columns: row 0 holds the sample time and
            // rows 1–3 azimuth, elevation and range. Times step by 1/86400 of UT1's unit. For
            // example, error = 2 gives times UT1 − 2/86400 … UT1 + 2/86400, with UT1 itself in the
            // middle column. A negative error writes nothing.
            for (int i=0;i< error*2+1;i++)
            {
                Out[0, i] = UT1 - (error - i) / 86400.0;
                ITRS.J2000_2_Aer_Facility(J2000, Out[0, i], LLA_Matrix,ref Aer2);
                Out[1, i] = Aer2[0, 0];
                Out[2, i] = Aer2[1, 0];
                Out[3, i] = Aer2[2, 0];
            }
        }
        public static void Lanjie(double UT1, double[] Aer, double[] LLA_Double, int error, double[,] Out)
        {
            // Copies the first three elements of each array into 3×1 matrices, then follows the
            // same steps as the Matrix overload.
            Matrix MA = new Matrix(3,1);
            MA[0, 0] = Aer[0];
            MA[1, 0] = Aer[1];
            MA[2, 0] = Aer[2];
            Matrix MLLA = new Matrix(3, 1);
            MLLA[0, 0] = LLA_Double[0];
            MLLA[1, 0] = LLA_Double[1];
            MLLA[2, 0] = LLA_Double[2];
            Matrix J2000 = new Matrix(3, 1);
            ITRS.Aer_Facility_2_J2000(MA, UT1, MLLA, ref J2000);

            Matrix Aer2 = new Matrix(3, 1);
            for (int i = 0; i < error * 2 + 1; i++)
            {
                Out[0, i] = UT1 - (error - i) / 86400.0;
                ITRS.J2000_2_Aer_Facility(J2000, Out[0, i], MLLA, ref Aer2);
                Out[1, i] = Aer2[0, 0];
                Out[2, i] = Aer2[1, 0];
                Out[3, i] = Aer2[2, 0];
            }
        }
         /// <summary>
         /// 计算预报倾角
         /// </summary>
        public static double Inclination(Matrix LLA1_Matrix, Matrix LLA2_Matrix, Matrix LLA3_Matrix, Matrix LLA4_Matrix, double V)
        {
            Matrix ECEF1 = new Matrix(3, 1);
            Matrix ECEF2 = new Matrix(3, 1);
            Matrix ECEF3 = new Matrix(3, 1);
            Matrix ECEF4 = new Matrix(3, 1);
            Matrix ECEF_M_STATE_1_2 = new Matrix(3, 1);
            Matrix ECEF_M_STATE_3_4 = new Matrix(3, 1);
            ECEF1 = Earth.Geodetic2Cartesian(LLA1_Matrix);
            ECEF2 = Earth.Geodetic2Cartesian(LLA2_Matrix);
            ECEF3 = Earth.Geodetic2Cartesian(LLA3_Matrix);
            ECEF4 = Earth.Geodetic2Cartesian(LLA4_Matrix);
            // Each pair is averaged in ECEF. ang1 is the angle between the two midpoints as seen
            // from the Earth's centre.
            ECEF_M_STATE_1_2 = ( ECEF1 + ECEF2)/2;
            ECEF_M_STATE_3_4 = (ECEF3 + ECEF4) / 2;

            Matrix LLA_STATE_1_2 = Earth.Cartesian2Geodetic(ECEF_M_STATE_1_2);
            Matrix LLA_STATE_3_4 = Earth.Cartesian2Geodetic(ECEF_M_STATE_3_4);
            double ang1 = Math.Acos((ECEF_M_STATE_1_2[0, 0] * ECEF_M_STATE_3_4[0, 0] + ECEF_M_STATE_1_2[1, 0] * ECEF_M_STATE_3_4[1, 0] + ECEF_M_STATE_1_2[2, 0] * ECEF_M_STATE_3_4[2, 0]) /
               (Math.Sqrt(ECEF_M_STATE_1_2[0, 0] * ECEF_M_STATE_1_2[0, 0] + ECEF_M_STATE_1_2[1, 0] * ECEF_M_STATE_1_2[1, 0] + ECEF_M_STATE_1_2[2, 0] * ECEF_M_STATE_1_2[2, 0]) *
               Math.Sqrt(ECEF_M_STATE_3_4[0, 0] * ECEF_M_STATE_3_4[0, 0] + ECEF_M_STATE_3_4[1, 0] * ECEF_M_STATE_3_4[1, 0] + ECEF_M_STATE_3_4[2, 0] * ECEF_M_STATE_3_4[2, 0])));
            // Flight time over the arc is ang1 · r_earth / V. The second midpoint's longitude is
            // then moved east by the Earth's rotation in that time, at one turn per 86164.09053 s;
            // for example, delt_t = 600 adds ≈ 0.0437 rad.
            double delt_t = ang1 *ConstantsCollection.r_earth/V;
            LLA_STATE_3_4[1, 0] = LLA_STATE_3_4[1, 0] + delt_t / 86164.09053 * 2 * Math.PI;
            ECEF_M_STATE_3_4 = Earth.Geodetic2Cartesian(LLA_STATE_3_4);
           
            Matrix Cross = new Matrix(3,1);
            // The cross product is the normal of the plane through the Earth's centre and both
            // midpoints, oriented by the order 1–2 then 3–4. Its angle to the z axis is the
            // inclination, in [0, π]. For example, an eastward move along the equator gives a
            // normal along +z and an inclination of 0.
            Cross = Matrix.Cross(ECEF_M_STATE_1_2, ECEF_M_STATE_3_4);
            double inl= Math.Acos(Cross[2,0]/Math.Sqrt(Cross[0,0]*Cross[0,0]+ Cross[1, 0] * Cross[1, 0]+ Cross[2, 0] * Cross[2, 0]));
            return inl;

        }
        /// <summary>
        /// 计算预报倾角
        /// </summary>
        public static double Inclination(double[] LLA1_Double, double[] LLA2_Double, double[] LLA3_Double, double[] LLA4_Double, double V)
        {
            // Wraps each LLA array as a Matrix and defers to the Matrix overload.
            Matrix LLA1 = new Matrix(LLA1_Double);
            Matrix LLA2 = new Matrix(LLA2_Double);
            Matrix LLA3 = new Matrix(LLA3_Double);
            Matrix LLA4 = new Matrix(LLA4_Double);
            double inl = Inclination(LLA1, LLA2, LLA3, LLA4, V);
            return inl;
        }

    }
}
