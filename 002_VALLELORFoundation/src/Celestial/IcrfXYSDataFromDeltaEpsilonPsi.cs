using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Celestial.IcrfData;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Contains methods necessary to compute X, Y, and S components of the CIP from nutation angles.
    /// </summary>
    internal static class IcrfXYSDataFromDeltaEpsilonPsi
    {
        /// <summary>
        /// Arcseconds in a full circle: 360 * 3600 = 1,296,000.
        /// </summary>
        private const double s_arcSecsPerCycle = 1296000.0;

        public static double[] ComputeXYS(JulianDate date)
        {
            // Time is measured in TT Julian centuries from J2000; e.g. 36525 days after J2000
            // gives 1.0.
            double centuriesSinceJ2000 =
                         date.ToTimeStandard(TimeStandard.TerrestrialTime)
                             .Subtract(TimeConstants.J2000)
                             .TotalDays /
                         TimeConstants.DaysPerJulianCentury;

            double psi;
            double eps;
            ComputePsiEps(centuriesSinceJ2000, out psi, out eps);

            double[] result = ComputeXYSFromPsiEps(centuriesSinceJ2000, psi, eps);

            return result;
        }

        /// <summary>
        /// Computes XYS matrix and angle components from Psi and Epsilon values.
        /// based on AG5PY's nutmatK - Calculates the NxK (Q dagger) matrix, given the angle-of-date quantities zeta_a, theta_a, z_a, psi_bar_a, Epsilon_bar_a.
        /// </summary>
        /// <param name="ttt">Julian Century, which is TT in days / 36525.  An attribute of the axes (not the axes evaluator).</param>
        /// <param name="psi">Nutation in longitude component. (daely)</param>
        /// <param name="eps">Nutation in Obliquity component. (daely))</param>
        /// <returns>X, Y and S components of the CIP</returns>
        private static double[] ComputeXYSFromPsiEps(double ttt, double psi, double eps)
        {
            // Create precession/rotation matrix
            double g, p, z, e;
            Precession_IAU2006(ttt, out g, out p, out z, out e);
            // Nutation is added to the precession angles before building the matrix, so one
            // rotation covers both.
            var m = FWMtx(g, p, z + psi, e + eps);

            var result = new double[3];
            // The third row of the combined matrix holds the CIP X and Y coordinates.
            result[0] = m[2, 0];                // X
            result[1] = m[2, 1];                // Y

            var fundamentalArguments = IersTechnicalNote32.FundamentalArguments(ttt, false);
            // The s value comes from the series minus the XY/2 term.
            result[2] = Icrf2006SData.Compute(ttt, fundamentalArguments, 0.0) - (0.5*result[0]*result[1]);       // S

            return result;
        }


        /// <summary>
        /// Takes in angles for a series of vectors. Calculates rotation matrix based off these angles. This is used
        /// in TR 32 4.70.1.5 for transforming a vector between two axes. These angles correspond to 
        /// gamma_bar, phi_bar, psi, Epsilon.
        /// </summary>
        /// <param name="gamB">TT precession quantity</param>
        /// <param name="phiB">TT precession quantity</param>
        /// <param name="psi">Nutation in longitude component. (daely)</param>
        /// <param name="eps">Nutation in Obliquity component. (daely))</param>
        /// <returns>The rotation matrix computed by these angles.</returns>
        private static Matrix3By3 FWMtx(double gamB, double phiB, double psi, double eps)
        {
            // TR 32 section 4.70.1.5, Equation 4.67
            var r1 = new Matrix3By3(new ElementaryRotation(AxisIndicator.First, phiB));
            // Rotations are applied in order: gamma about the third axis, phi about the first,
            // minus psi about the third, then minus eps about the first.
            var r2 = new Matrix3By3(new ElementaryRotation(AxisIndicator.Third, gamB));

            Matrix3By3 fw = r1.Multiply(r2);

            r2 = new Matrix3By3(new ElementaryRotation(AxisIndicator.Third, -psi));
            r1 = r2.Multiply(fw);

            r2 = new Matrix3By3(new ElementaryRotation(AxisIndicator.First, -eps));
            fw = r2.Multiply(r1);

            return fw;
        }

        /// <summary>
        /// 3.2.58 IAU 2006 Precession uses the P03 polynomial to model the impact of precession over time.
        /// Section 5.6.5
        /// </summary>
        /// <param name="ttt">Julian Century, which is TT in days / 36525.  An attribute of the axes (not the axes evaluator).</param>
        /// <param name="gamB">TT precession quantity, in radians.</param>
        /// <param name="phiB">TT precession quantity, in radians.</param>
        /// <param name="psiB">TT precession quantity, in radians.</param>
        /// <param name="epsA">TT precession quantity, in radians.</param>
        private static void Precession_IAU2006(double ttt, out double gamB, out double phiB, out double psiB, out double epsA)
        {
            // From TR 32
            gamB = -0.052928 + (10.556378 + (0.4932044 + (-0.00031238 + (-2.788e-6 + 2.6e-8*ttt)*ttt)*ttt)*ttt)*ttt;
            // Polynomials give arcseconds and are converted to radians below.
            phiB = 84381.412819 + (-46.811016 + (0.0511268 + (0.00053289 + (-4.40e-7 + -1.76e-8*ttt)*ttt)*ttt)*ttt)*ttt;
            psiB = -0.041775 + (5038.481484 + (1.5584175 + (-0.00018522 + (-2.6452e-5 + -1.48e-8*ttt)*ttt)*ttt)*ttt)*ttt;
            epsA = 84381.406 + (-46.836769 + (-0.0001831 + (0.0020034 + (-5.76e-7 + -4.34e-8*ttt)*ttt)*ttt)*ttt)*ttt;

            gamB *= Constants.RadiansPerArcSecond;
            phiB *= Constants.RadiansPerArcSecond;
            psiB *= Constants.RadiansPerArcSecond;
            epsA *= Constants.RadiansPerArcSecond;
        }

        /// <summary>
        /// Computes the nutation angles (Psi & Eps) needed to compute the X, Y, and S components of the CIP.
        /// </summary>
        /// <param name="ttt">Julian Century, which is TT in days / 36525.  An attribute of the axes (not the axes evaluator).</param>
        /// <param name="psi">Nutation in longitude component. (dae)</param>
        /// <param name="eps">Nutation in Obliquity component. (dae)</param>
        private static void ComputePsiEps(double ttt, out double psi, out double eps)
        {
            // Compute psi and eps from nutation series
            MHB2000_PsiEpsSeries(ttt, out psi, out eps);

            // Apply adjustment (TR 32 eqn 4.74)
            double rateForComplementForNutationInLongitude = -2.7774e-06*ttt;       // rateForComplementForNutationInLongitude
            // Psi is scaled by the constant plus the rate term; eps only by the rate term.
            double term = 4.697e-07 + rateForComplementForNutationInLongitude;

            psi = psi*(1.0 + term);
            eps = eps*(1.0 + rateForComplementForNutationInLongitude);
        }

        /// <summary>
        /// Computes Psi (nutation in longitude) and Eps (nutation in obliquity) components of nutation
        /// from the lunisolar and planetary nutation series.
        /// Based on AG5 method nutmt, but only computes Psi and Eps.
        /// </summary>
        /// <param name="ttt">Julian Century, which is TT in days / 36525.  An attribute of the axes (not the axes evaluator).</param>
        /// <param name="psi">Nutation in longitude component. (dae)</param>
        /// <param name="eps">Nutation in Obliquity component. (dae)</param>
        private static void MHB2000_PsiEpsSeries(double ttt, out double psi, out double eps)
        {
            // Both outputs are zeroed first because they are out parameters.
            psi = eps = 0.0;

            // Temporal quantities
            IcrfFundArgValues fundamentalArgumentsForLuniSolar = MHB2000_LS_FundamentalArguments(ttt);
            IcrfFundArgValues fundamentalArgumentsForIau2000a = MHB2000_PL_FundamentalArguments(ttt);

            double lunisolarNutInLongitude;
            double lunisolarNutInObliquity;

            Iau2000aLuniSolarNutationData.Compute(ttt, false, fundamentalArgumentsForLuniSolar, out lunisolarNutInLongitude, out lunisolarNutInObliquity);

            double planetaryNutInLongitude;
            double planetaryNutInObliquity;
            
            Iau2000aPlanetaryNutationData.Compute(fundamentalArgumentsForIau2000a, out planetaryNutInLongitude, out planetaryNutInObliquity);

            psi = lunisolarNutInLongitude + planetaryNutInLongitude;
            eps = lunisolarNutInObliquity + planetaryNutInObliquity;
        }

        /// <summary>
        /// Computes the lunisolar fundamental arguments needed for nutation.
        /// </summary>
        /// <param name="ttt">Julian Century, which is TT in days / 36525.  An attribute of the axes (not the axes evaluator).</param>
        /// <returns>The Lunisolar fundamental arguments.</returns>
        private static IcrfFundArgValues MHB2000_LS_FundamentalArguments(double ttt)
        {
            var result = new IcrfFundArgValues();

            // TT in Julian centuries; these are needed for Nutation

            result.l = ((((-0.0002447*ttt + 0.05163500)*ttt + 31.8792)*ttt + 1717915923.2178)*ttt + 485868.249036)%s_arcSecsPerCycle;
            result.lp = ((((-0.00001149*ttt + 0.000136)*ttt - 0.5532)*ttt + 129596581.0481)*ttt + 1287104.793048)%s_arcSecsPerCycle;
            result.F = ((((0.00000417*ttt - 0.001037)*ttt - 12.7512)*ttt + 1739527262.8478)*ttt + 335779.526232)%s_arcSecsPerCycle;
            result.D = ((((-0.00003169*ttt + 0.006593)*ttt - 6.3706)*ttt + 1602961601.2090)*ttt + 1072260.703690)%s_arcSecsPerCycle;
            result.Om = ((((-0.00005939*ttt + 0.007702)*ttt + 7.4722)*ttt - 6962890.5431)*ttt + 450160.398036)%s_arcSecsPerCycle;

            result.l *= Constants.RadiansPerArcSecond;
            result.lp *= Constants.RadiansPerArcSecond;
            result.F *= Constants.RadiansPerArcSecond;
            result.D *= Constants.RadiansPerArcSecond;
            result.Om *= Constants.RadiansPerArcSecond;

            return result;
        }

        /// <summary>
        /// Computes the planetary fundamental arguments needed to compute the IAU 2006 axes.
        /// </summary>
        /// <param name="ttt">Time in TT since J2000.0, in Julian centuries.</param>
        /// <returns>The planetary fundamental arguments.</returns>
        private static IcrfFundArgValues MHB2000_PL_FundamentalArguments(double ttt)
        {
            var result = new IcrfFundArgValues();

            // For IAU 2006 and P03 precession-nutation

            // TR 32 Equation 5.43-5.44, Page 174, Chapter 5.7.1, Values From MHB.
            result.l = (2.35555598 + 8328.6914269554*ttt)%Constants.TwoPi;
            result.lp = (6.24006013 + 628.301955*ttt)%Constants.TwoPi;
            result.F = (1.627905234 + 8433.466158131*ttt)%Constants.TwoPi;
            result.D = (5.198466741 + 7771.3771468121*ttt)%Constants.TwoPi;
            result.Om = (2.18243920 - 33.757045*ttt)%Constants.TwoPi;
            result.L_Me = (4.402608842 + 2608.7903141574*ttt)%Constants.TwoPi;
            result.L_Ve = (3.176146697 + 1021.3285546211*ttt)%Constants.TwoPi;
            result.L_E = (1.753470314 + 628.3075849991*ttt)%Constants.TwoPi;
            result.L_Ma = (6.203480913 + 334.06124267*ttt)%Constants.TwoPi;
            result.L_J = (0.599546497 + 52.9690962641*ttt)%Constants.TwoPi;
            result.L_Sa = (0.874016757 + 21.329910496*ttt)%Constants.TwoPi;
            result.L_U = (5.481293872 + 7.4781598567*ttt)%Constants.TwoPi;
            result.L_Ne = (5.321159 + 3.8127774*ttt)%Constants.TwoPi;
            // p_A is left unreduced, unlike the other arguments.
            result.p_A = (0.02438175 + 0.00000538691*ttt)*ttt;

            return result;
        }
    }
}
