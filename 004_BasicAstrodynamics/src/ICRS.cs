namespace Basic_Astrodynamics
{
    /// <summary> ICRS reference frame class with ICRS - J2000 - MeanOfDate - TrueOfDate - TEMEofDate - ECE_PolarWandering
    /// - ECEF Coordinate Transformations </summary>
    public class ICRS
    {
        /// <summary>
        /// J2000 to MeanOfDate
        /// </summary>
        /// <param name="J2000"></param>
        /// <param name="Mjd_TT"></param>
        /// <param name="MeanOfDate"></param>
        public static void J2000_2_MeanOfDate(Matrix J2000, double Mjd_TT, ref Matrix MeanOfDate)
        {
            // The precession matrix depends only on the TT epoch. It multiplies from the left, so
            // J2000 must be a 3x1 column vector.
            Matrix Precession_Matrix = Basic_Astrodynamics.TimeAngle.Precession_Matrix_IAU1980(Mjd_TT);

            MeanOfDate = Precession_Matrix * J2000;
        }

        /// <summary>
        /// MeanOfDate to J2000
        /// </summary>
        /// <param name="MeanOfDate"></param>
        /// <param name="Mjd_TT"></param>
        /// <param name="J2000"></param>
        public static void MeanOfDate_2_J2000(Matrix MeanOfDate, double Mjd_TT, ref Matrix J2000)
        {
            // This uses the inverse precession at the same TT epoch, so it undoes
            // J2000_2_MeanOfDate for that epoch. The rotation stays on the left of the vector.
            Matrix Precession_Matrix_Inverse = Basic_Astrodynamics.TimeAngle.Precession_Inverse_Matrix_IAU1980(Mjd_TT);

            J2000 = Precession_Matrix_Inverse * MeanOfDate;
        }

        /// <summary>
        /// MeanOfDate to TrueOfDate
        /// </summary>
        /// <param name="MeanOfDate"></param>
        /// <param name="Mjd_TT"></param>
        /// <param name="TrueOfDate"></param>
        public static void MeanOfDate2TrueOfDate(Matrix MeanOfDate, double Mjd_TT, ref Matrix TrueOfDate)
        {
            // Nutation is evaluated at the same TT epoch as precession. Chaining the two only
            // round-trips when both steps get the same Mjd_TT.
            Matrix Nutation_Matrix = Basic_Astrodynamics.TimeAngle.Nutation_Matrix_IAU1980(Mjd_TT);

            TrueOfDate = Nutation_Matrix * MeanOfDate;
        }

        /// <summary>
        /// TrueOfDate to MeanOfDate
        /// </summary>
        /// <param name="TrueOfDate"></param>
        /// <param name="Mjd_TT"></param>
        /// <param name="MeanOfDate"></param>
        public static void TrueOfDate2MeanOfDate(Matrix TrueOfDate, double Mjd_TT, ref Matrix MeanOfDate)
        {
            // This applies the inverse nutation matrix, undoing MeanOfDate2TrueOfDate for the same
            // Mjd_TT.
            Matrix Nutation_Matrix_Inverse = Basic_Astrodynamics.TimeAngle.Nutation_Matrix_Inverse_IAU1980(Mjd_TT);

            MeanOfDate = Nutation_Matrix_Inverse * TrueOfDate;
        }

        /// <summary>
        /// J2000 to TEMEofDate
        /// </summary>
        /// <param name="J2000"></param>
        /// <param name="Mjd_TT"></param>
        /// <param name="TEMEofDate"></param>
        public static void J2000_2_TEMEofDate(Matrix J2000, double Mjd_TT, ref Matrix TEMEofDate)
        {
            // The whole J2000-to-TEME rotation comes from one matrix built for this epoch, so
            // there is no intermediate frame here.
            TEMEofDate = Basic_Astrodynamics.TimeAngle.J2000_2_TEMEofDate_Matrix(Mjd_TT) * J2000;
        }

        /// <summary>
        /// TEMEofDate to J2000
        /// </summary>
        /// <param name="TEMEofDate"></param>
        /// <param name="Mjd_TT"></param>
        /// <param name="J2000"></param>
        public static void TEMEofDate_2_J2000(Matrix TEMEofDate, double Mjd_TT, ref Matrix J2000)
        {
            J2000 = Basic_Astrodynamics.TimeAngle.TEMEofDate_2_J2000_Matrix(Mjd_TT) * TEMEofDate;
        }

        /// <summary>
        /// TEMEofDate to MeanOfDate
        /// </summary>
        /// <param name="TEMEofDate"></param>
        /// <param name="Mjd_TT"></param>
        /// <param name="MeanOfDate"></param>
        public static void TEMEofDate2MeanOfDate(Matrix TEMEofDate, double Mjd_TT, ref Matrix MeanOfDate)
        {
            MeanOfDate = Basic_Astrodynamics.TimeAngle.TEMEofDate2MeanOfDate_Matrix(Mjd_TT) * TEMEofDate;
        }

        /// <summary>
        /// MeanOfDate to TEMEofDate
        /// </summary>
        /// <param name="MeanOfDate"></param>
        /// <param name="Mjd_TT"></param>
        /// <param name="TEMEofDate"></param>
        public static void MeanOfDate2TEMEofDate(Matrix MeanOfDate, double Mjd_TT, ref Matrix TEMEofDate)
        {
            TEMEofDate = Basic_Astrodynamics.TimeAngle.MeanOfDate2TEMEofDate_Matrix(Mjd_TT) * MeanOfDate;
        }

        /// <summary>
        /// TrueOfDate to TEMEofDate
        /// </summary>
        /// <param name="TrueOfDate"></param>
        /// <param name="Mjd_TT"></param>
        /// <param name="TEMEofDate"></param>
        public static void TrueOfDate2TEMEofDate(Matrix TrueOfDate, double Mjd_TT, ref Matrix TEMEofDate)
        {
            // This is a placeholder only. The ref call below replaces it with the result of the
            // matrix product.
            Matrix MeanOfDate = new Matrix(3, 1);

            // Order matters. The vector goes back to mean-of-date first, and only then forward to
            // TEME, both at the same Mjd_TT.
            TrueOfDate2MeanOfDate(TrueOfDate, Mjd_TT, ref MeanOfDate);
            MeanOfDate2TEMEofDate(MeanOfDate, Mjd_TT, ref TEMEofDate);
        }

        /// <summary>
        /// TEMEofDate to TrueOfDate
        /// </summary>
        /// <param name="TEMEofDate"></param>
        /// <param name="Mjd_TT"></param>
        /// <param name="TrueOfDate"></param>
        public static void TEMEofDate2TrueOfDate(Matrix TEMEofDate, double Mjd_TT, ref Matrix TrueOfDate)
        {
            Matrix MeanOfDate = new Matrix(3, 1);

            // This is the reverse of TrueOfDate2TEMEofDate. It goes TEME to mean-of-date, then
            // applies nutation to reach true-of-date.
            TEMEofDate2MeanOfDate(TEMEofDate, Mjd_TT, ref MeanOfDate);
            MeanOfDate2TrueOfDate(MeanOfDate, Mjd_TT, ref TrueOfDate);
        }

        /// <summary>
        /// TrueOfDate 2 ECEF_PolarWandering
        /// </summary>
        /// <param name="TrueOfDate"></param>
        /// <param name="UT1"></param>
        /// <param name="ECEF_PolarWandering"></param>
        public static void TrueOfDate2ECEF_PolarWandering(Matrix TrueOfDate, double UT1, ref Matrix ECEF_PolarWandering)
        {
            // Z AXIS ROTATION TO GST
            ECEF_PolarWandering = Basic_Astrodynamics.AxesTransformations.Rotation_Z(Basic_Astrodynamics.TimeAngle.iau_GST94(UT1)) * TrueOfDate;
        }

        /// <summary>
        /// TrueOfDate 2 ECEF_PolarWandering
        /// </summary>
        /// <param name="TrueOfDate"></param>
        /// <param name="UT1"></param>
        /// <param name="ECEF_PolarWandering"></param>
        public static void TrueOfDate2ECEF_PolarWandering(double[] TrueOfDate, double UT1, ref double[] ECEF_PolarWandering)
        {
            // Only the first three elements are used afterwards. The result is a new array, so the
            // caller's array reference is replaced rather than filled.
            Matrix TD = new Matrix(TrueOfDate);
            Matrix ECEF_PWD = new Matrix(3,1);

            TrueOfDate2ECEF_PolarWandering(TD, UT1, ref ECEF_PWD);
            ECEF_PolarWandering = new double[] { ECEF_PWD[0, 0], ECEF_PWD[1, 0], ECEF_PWD[2, 0] };
        }
        
        /// <summary>
        /// TrueOfDate 2 ECEF_PolarWandering
        /// </summary>
        /// <param name="P_TrueOfDate"></param>
        /// <param name="V_TrueOfDate"></param>
        /// <param name="UT1"></param>
        /// <param name="P_ECEF_PolarWandering"></param>
        /// <param name="V_ECEF_PolarWandering"></param>
        public static void TrueOfDate2ECEF_PolarWandering(Matrix P_TrueOfDate, Matrix V_TrueOfDate, double UT1, ref Matrix P_ECEF_PolarWandering, ref Matrix V_ECEF_PolarWandering)
        {
            // The Earth rotation rate is in rad/s about the z axis. The result takes the units of
            // the position: a point 7,000,000 m out on x gives omega x r = (0, 510.4, 0) m/s.
            double[] WE = new double[3] { 0, 0, ConstantsCollection.w_earth };
            Matrix W_E = new Matrix(WE);

            // Z AXIS ROTATION TO GST
            Matrix P_PW_C = Basic_Astrodynamics.AxesTransformations.Rotation_Z(Basic_Astrodynamics.TimeAngle.iau_GST94(UT1)) * P_TrueOfDate;
            // Velocity relative to the rotating frame: omega x r is subtracted in the inertial
            // frame before the z rotation. Because omega lies on z, the z rotation leaves that
            // cross product unchanged in form.
            Matrix V_PW_C = Basic_Astrodynamics.AxesTransformations.Rotation_Z(Basic_Astrodynamics.TimeAngle.iau_GST94(UT1)) * (V_TrueOfDate - Matrix.Cross(W_E, P_TrueOfDate));

            // The outputs are replaced by newly computed matrices, so any matrices passed in are
            // not written into.
            P_ECEF_PolarWandering = P_PW_C;
            V_ECEF_PolarWandering = V_PW_C;
        }

        /// <summary>
        /// TrueOfDate 2 ECEF_PolarWandering
        /// </summary>
        /// <param name="P_TrueOfDate"></param>
        /// <param name="V_TrueOfDate"></param>
        /// <param name="UT1"></param>
        /// <param name="P_ECEF_PolarWandering"></param>
        /// <param name="V_ECEF_PolarWandering"></param>
        public static void TrueOfDate2ECEF_PolarWandering(double[] P_TrueOfDate, double[] V_TrueOfDate, double UT1, ref double[] P_ECEF_PolarWandering, ref double[] V_ECEF_PolarWandering)
        {
            // The arrays are wrapped as matrices, the matrix overload does the work, and the
            // results are copied into new three-element arrays.
            Matrix P_TD = new Matrix(P_TrueOfDate);
            Matrix V_TD = new Matrix(V_TrueOfDate);
            Matrix P_ECEF_PW = new Matrix(3, 1);
            Matrix V_ECEF_PW = new Matrix(3, 1);

            TrueOfDate2ECEF_PolarWandering(P_TD, V_TD, UT1, ref P_ECEF_PW, ref V_ECEF_PW);
            P_ECEF_PolarWandering = new double[] {P_ECEF_PW[0, 0], P_ECEF_PW[1, 0], P_ECEF_PW[2, 0] };
            V_ECEF_PolarWandering = new double[] { V_ECEF_PW[0, 0], V_ECEF_PW[1, 0], V_ECEF_PW[2, 0] };
        }

        /// <summary> 
        /// ECEF_PolarWandering 2 TrueOfDate 
        /// </summary>
        /// <param name="ECEF_PolarWandering"></param>
        /// <param name="UT1"></param>
        /// <param name="TrueOfDate"></param>
        public static void ECEF_PolarWandering2TrueOfDate(Matrix ECEF_PolarWandering, double UT1, ref Matrix TrueOfDate)
        {
            // Z AXIS ROTATION TO GST
            TrueOfDate = Basic_Astrodynamics.AxesTransformations.Rotation_Z(-Basic_Astrodynamics.TimeAngle.iau_GST94(UT1)) * ECEF_PolarWandering;
        }

        /// <summary> 
        /// ECEF_PolarWandering 2 TrueOfDate 
        /// </summary>
        /// <param name="ECEF_PolarWandering"></param>
        /// <param name="UT1"></param>
        /// <param name="TrueOfDate"></param>
        public static void ECEF_PolarWandering2TrueOfDate(double[] ECEF_PolarWandering, double UT1, ref double[] TrueOfDate)
        {
            // Only the first three components are read, and the returned array is newly allocated.
            Matrix PW_EC = new Matrix(ECEF_PolarWandering);
            Matrix PW_TD = new Matrix(3,1);

            ECEF_PolarWandering2TrueOfDate(PW_EC, UT1, ref PW_TD);

            TrueOfDate = new double[] { PW_TD[0, 0], PW_TD[1, 0], PW_TD[2, 0] };
        }

        /// <summary>
        /// ECEF_PolarWandering 2 TrueOfDate
        /// </summary>
        /// <param name="P_ECEF_PolarWandering"></param>
        /// <param name="V_ECEF_PolarWandering"></param>
        /// <param name="UT1"></param>
        /// <param name="P_TrueOfDate"></param>
        /// <param name="V_TrueOfDate"></param>
        public static void ECEF_PolarWandering2TrueOfDate(Matrix P_ECEF_PolarWandering, Matrix V_ECEF_PolarWandering, double UT1, ref Matrix P_TrueOfDate, ref Matrix V_TrueOfDate)
        {
            // This must be the same rotation rate as the forward conversion. Otherwise a round
            // trip does not return the input velocity.
            double[] WE = new double[3] { 0, 0, ConstantsCollection.w_earth };
            Matrix W_E = new Matrix(WE);

            // Z AXIS ROTATION TO GST
            Matrix P_PW_ECEF = Basic_Astrodynamics.AxesTransformations.Rotation_Z(-Basic_Astrodynamics.TimeAngle.iau_GST94(UT1)) * P_ECEF_PolarWandering;
            // This is the inverse of the forward step. omega x r is added back, using the
            // Earth-fixed position, and then the result is rotated by the negative GST.
            Matrix V_PW_ECEF = Basic_Astrodynamics.AxesTransformations.Rotation_Z(-Basic_Astrodynamics.TimeAngle.iau_GST94(UT1)) * (V_ECEF_PolarWandering + Matrix.Cross(W_E, P_ECEF_PolarWandering));

            P_TrueOfDate = P_PW_ECEF;
            V_TrueOfDate = V_PW_ECEF;
        }

        /// <summary>
        /// ECEF_PolarWandering 2 TrueOfDate
        /// </summary>
        /// <param name="P_ECEF_PolarWandering"></param>
        /// <param name="V_ECEF_PolarWandering"></param>
        /// <param name="UT1"></param>
        /// <param name="P_TrueOfDate"></param>
        /// <param name="V_TrueOfDate"></param>
        public static void ECEF_PolarWandering2TrueOfDate(double[] P_ECEF_PolarWandering, double[] V_ECEF_PolarWandering, double UT1, ref double[] P_TrueOfDate, ref double[] V_TrueOfDate)
        {
            // The wrapper arrays feed the matrix overload, and the outputs are returned as new
            // arrays.
            Matrix P_PW_EC = new Matrix(P_ECEF_PolarWandering);
            Matrix V_PW_EC = new Matrix(V_ECEF_PolarWandering);
            Matrix P_TD = new Matrix(3, 1);
            Matrix V_TD = new Matrix(3, 1);

            ECEF_PolarWandering2TrueOfDate(P_PW_EC, V_PW_EC, UT1, ref P_TD, ref V_TD);
            P_TrueOfDate = new double[] { P_TD[0, 0], P_TD[1, 0], P_TD[2, 0] };
            V_TrueOfDate = new double[] { V_TD[0, 0], V_TD[1, 0], V_TD[2, 0] };
        }

        /// <summary>
        /// Returns ECEF_PolarWandering 2 ECEF transformation
        /// </summary>
        /// <param name="ECEF_PolarWandering"></param>
        /// <param name="xp"></param>
        /// <param name="yp"></param>
        /// <param name="ECEF"></param>
        public static void ECEF_PolarWandering2ECEF(Matrix ECEF_PolarWandering, double xp, double yp, ref Matrix ECEF)
        {
            // YX ROTATION
            Matrix Temp = Basic_Astrodynamics.AxesTransformations.Rotation_Y(-xp) * Basic_Astrodynamics.AxesTransformations.Rotation_X(-yp);

            // Ry(-xp)*Rx(-yp) is the inverse of Rx(yp)*Ry(xp) in ECEF2ECEF_PolarWandering. Both
            // the order and the signs must stay mirrored for a round trip.
            ECEF = Temp * ECEF_PolarWandering;
        }

        /// <summary>
        /// Returns ECEF_PolarWandering 2 ECEF transformation
        /// </summary>
        /// <param name="ECEF_PolarWandering"></param>
        /// <param name="xp"></param>
        /// <param name="yp"></param>
        /// <param name="ECEF"></param>
        public static void ECEF_PolarWandering2ECEF(double[] ECEF_PolarWandering, double xp, double yp, ref double[] ECEF)
        {
            // The array form of the conversion returns a new three-element array.
            Matrix PW = new Matrix(ECEF_PolarWandering);
            Matrix ECEF_PWD = new Matrix(3,1);

            ECEF_PolarWandering2ECEF(PW, xp, yp, ref ECEF_PWD);
            ECEF = new double[] { ECEF_PWD[0, 0], ECEF_PWD[1, 0], ECEF_PWD[2, 0] };
        }

        /// <summary>
        /// Returns ECEF 2 ECEF_PolarWandering transformation
        /// </summary>
        /// <param name="ECEF"></param>
        /// <param name="xp"></param>
        /// <param name="yp"></param>
        /// <param name="ECEF_PolarWandering"></param>
        public static void ECEF2ECEF_PolarWandering(Matrix ECEF, double xp, double yp, ref Matrix ECEF_PolarWandering)
        {
            // YX ROTATION
            ECEF_PolarWandering = Basic_Astrodynamics.AxesTransformations.Rotation_X(yp) * Basic_Astrodynamics.AxesTransformations.Rotation_Y(xp) * ECEF;
        }

        /// <summary>
        /// Returns ECEF 2 ECEF_PolarWandering transformation
        /// </summary>
        /// <param name="ECEF"></param>
        /// <param name="xp"></param>
        /// <param name="yp"></param>
        /// <param name="ECEF_PolarWandering"></param>
        public static void ECEF2ECEF_PolarWandering(double[] ECEF, double xp, double yp, ref double[] ECEF_PolarWandering)
        {
            // The array form returns a new three-element array.
            Matrix PW = new Matrix(ECEF);
            Matrix ECEF_PW = new Matrix(3, 1);

            ECEF2ECEF_PolarWandering(PW, xp, yp, ref ECEF_PW);
            ECEF_PolarWandering = new double[] { ECEF_PW[0, 0], ECEF_PW[1, 0], ECEF_PW[2, 0] };
        }

        /// <summary>
        /// J2000 2 ECEF_PolarWandering
        /// </summary>
        /// <param name="J2000"></param>
        /// <param name="UT1"></param>
        /// <param name="ECEF_PolarWandering"></param>
        public static void J2000_2_ECEF_PolarWandering(Matrix J2000, double UT1, ref Matrix ECEF_PolarWandering)
        {
            // The single time argument drives two steps. Its TT conversion feeds precession and
            // nutation, while the raw value goes to GST.
            double Mjd_TT = Basic_Astrodynamics.Time.UTC2TT_Mjd(UT1);
            Matrix MD = new Matrix(3, 1);
            Matrix TD = new Matrix(3, 1);

            // The step order is precession, then nutation, then the Earth rotation. Each matrix
            // assumes the frame produced by the previous one.
            J2000_2_MeanOfDate(J2000, Mjd_TT, ref MD);
            MeanOfDate2TrueOfDate(MD, Mjd_TT, ref TD);

            TrueOfDate2ECEF_PolarWandering(TD, UT1, ref ECEF_PolarWandering);
        }

        /// <summary>
        /// J2000 2 ECEF_PolarWandering
        /// </summary>
        /// <param name="J2000"></param>
        /// <param name="UT1"></param>
        /// <param name="ECEF_PolarWandering"></param>
        public static void J2000_2_ECEF_PolarWandering(double[] J2000, double UT1, ref double[] ECEF_PolarWandering)
        {
            Matrix J2 = new Matrix(J2000);
            Matrix PW = new Matrix(3,1);

            J2000_2_ECEF_PolarWandering(J2, UT1, ref PW);
            // This writes into the caller's array in place, unlike the overloads above. The array
            // must exist and have at least three elements.
            ECEF_PolarWandering[0] = PW[0, 0];
            ECEF_PolarWandering[1] = PW[1, 0];
            ECEF_PolarWandering[2] = PW[2, 0];
        }

        /// <summary>
        /// ECEF_PolarWandering 2 J2000
        /// </summary>
        /// <param name="ECEF_PolarWandering"></param>
        /// <param name="UT1"></param>
        /// <param name="J2000"></param>
        public static void ECEF_PolarWandering_2_J2000(Matrix ECEF_PolarWandering, double UT1, ref Matrix J2000)
        {
            double Mjd_TT = Basic_Astrodynamics.Time.UTC2TT_Mjd(UT1);
            Matrix TD = new Matrix(3,1);
            Matrix MD = new Matrix(3,1);

            // This is the exact reverse of J2000_2_ECEF_PolarWandering: undo the Earth rotation,
            // then nutation, then precession.
            ECEF_PolarWandering2TrueOfDate(ECEF_PolarWandering, UT1, ref TD);
            TrueOfDate2MeanOfDate(TD, Mjd_TT, ref MD);
            MeanOfDate_2_J2000(MD, Mjd_TT, ref J2000);
        }

        /// <summary>
        ///  ECEF_PolarWandering 2 J2000
        /// </summary>
        /// <param name="ECEF_PolarWandering"></param>
        /// <param name="UT1"></param>
        /// <param name="J2000"></param>
        public static void ECEF_PolarWandering_2_J2000(double[] ECEF_PolarWandering, double UT1, ref double[] J2000)
        {
            Matrix PW = new Matrix(ECEF_PolarWandering);
            Matrix J2 = new Matrix(3,1);

            ECEF_PolarWandering_2_J2000(PW, UT1, ref J2);
            // The result is written into the caller's array, which must already hold at least
            // three elements.
            J2000[0] = J2[0, 0];
            J2000[1] = J2[1, 0];
            J2000[2] = J2[2, 0];
        }

        /// <summary>
        /// MeanOfDate_2_
        /// </summary>
        /// <param name="Mean"></param>
        /// <param name="Mjd_TT"></param>
        /// <param name="teme"></param>
        public static void MeanOfDate_2_(Matrix Mean, double Mjd_TT, ref Matrix teme)
        {
            // Only nutation is applied here, at the given TT epoch.
            Matrix Nutation_Matrix = Basic_Astrodynamics.TimeAngle.Nutation_Matrix_IAU1980(Mjd_TT);

            teme = Nutation_Matrix * Mean;
        }

        /// <summary>
        /// ICRS 2 J2000
        /// </summary>
        /// <param name="ICRS"></param>
        /// <param name="J2000"></param>
        public static void ICRS2J2000(Matrix ICRS, ref Matrix J2000)
        {
            // These three small fixed angles must stay identical to the ones in J20002ICRS. The
            // two matrices are built to be transposes of each other.
            double x = -8.056148938997159e-08;
            double y = -3.3059444914859264e-08;
            double z = -7.078279744199226e-08;

            // Rotations are composed right to left: Z first, then Y, then X, each with the signs
            // shown.
            Matrix DCM = Basic_Astrodynamics.AxesTransformations.Rotation_X(-y) * Basic_Astrodynamics.AxesTransformations.Rotation_Y(x) * Basic_Astrodynamics.AxesTransformations.Rotation_Z(z);

            J2000 = DCM * ICRS;
        }

        /// <summary>
        /// ICRS 2 J2000
        /// </summary>
        /// <param name="ICRS"></param>
        public static Matrix ICRS2J2000(Matrix ICRS)
        {
            // The 3x3 size is only a placeholder. The ref call replaces it with DCM * ICRS, whose
            // shape follows the input.
            Matrix ICRS2J2000_ = new Matrix(3, 3);

            ICRS2J2000(ICRS, ref ICRS2J2000_);

            return ICRS2J2000_;
        }

        /// <summary>
        /// J2000 2 ICRS
        /// </summary>
        /// <param name="J2000"></param>
        /// <param name="ICRS"></param>
        public static void J20002ICRS(Matrix J2000, ref Matrix ICRS)
        {
            double x = -8.056148938997159e-08;
            double y = -3.3059444914859264e-08;
            double z = -7.078279744199226e-08;

            // The order is reversed and every angle negated relative to ICRS2J2000, so the product
            // of the two matrices is the identity.
            Matrix DCM = Basic_Astrodynamics.AxesTransformations.Rotation_Z(-z) * Basic_Astrodynamics.AxesTransformations.Rotation_Y(-x) * Basic_Astrodynamics.AxesTransformations.Rotation_X(y);

            ICRS = DCM * J2000;
        }

        /// <summary>
        /// This wraps the ref overload and returns the transformed vector. The placeholder size is
        /// overwritten.
        /// </summary>
        public static Matrix J20002ICRS(Matrix J2000)
        {
            Matrix ICRS = new Matrix(3, 3);

            J20002ICRS(J2000, ref ICRS);

            return ICRS;
        }
    }
}
