using VALLELOR.Foundation.Celestial.IcrfData;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Implements the equations from TN32
    /// </summary>
    internal static class IersTechnicalNote32
    {
        /// <summary>
        /// Calculates the fundamental arguments.
        /// </summary>
        /// <param name="ttt">Julian centuries from start of J2000.</param>
        /// <param name="useSOFAForNeptune">Whether to use the new SOFA calculations for Neptune.</param>
        /// <returns>The fundamental arguments.</returns>
        public static IcrfFundArgValues FundamentalArguments(double ttt, bool useSOFAForNeptune)
        {
            // The lunisolar arguments are filled first, and the planetary longitudes and general
            // precession are then added to the same result.
            IcrfFundArgValues results = LS_FundamentalArguments(ttt);

            // Planetary mean longitudes are linear in Julian centuries and already in radians, so
            // unlike the lunisolar terms they are not passed through MakeRad and are not reduced
            // to one turn.
            results.L_Me = (4.402608842) + (2608.7903141574) * ttt;
            results.L_Ve = (3.176146697) + (1021.3285546211) * ttt;
            results.L_E = (1.753470314) + (628.3075849991) * ttt;
            results.L_Ma = (6.203480913) + (334.06124267) * ttt;
            results.L_J = (0.599546497) + (52.9690962641) * ttt;
            results.L_Sa = (0.874016757) + (21.329910496) * ttt;
            results.L_U = (5.481293872) + (7.4781598567) * ttt;
            if (!useSOFAForNeptune)
            {
                results.L_Ne = (5.311886287) + (3.8133035638) * ttt;
            }
            else
            {
                // Even though SOFA gets its nutation data from at least three different sources, we chose to represent all 
                // of those sources with a single value. The coefficients below come from a combination of the Simon et al
                // series of papers, which is what would be used by most of the rest of the bits in the USNO-developed SOFA
                // code.
                results.L_Ne = (5.321159000) + (3.8127774000) * ttt;
            }
            // This is a quadratic with no constant term, so the accumulated general precession is
            // zero at J2000 (ttt = 0).
            results.p_A = (0.02438175 + 0.00000538691 * ttt) * ttt;
            return results;
        }

        /// <summary>
        /// Calculates fundamental arguments
        /// </summary>
        /// <param name="ttt">Julian centuries from start of J2000</param>
        /// <returns>Results of calculation</returns>
        private static IcrfFundArgValues LS_FundamentalArguments(double ttt)
        {
            IcrfFundArgValues results = new IcrfFundArgValues();

            // The polynomial is in arcseconds, and dividing by 3600 gives degrees. Whole
            // revolutions (1325 per century) are added separately as 360 * frac(1325*ttt), which
            // keeps the large integer-revolution term out of the polynomial's precision.
            results.l = (((-0.0002447 * ttt + 0.051635) * ttt + 31.8792) * ttt + 715923.2178) * ttt / Constants.SecondsPerDegree;
            // C# % keeps the sign of the dividend, so for negative ttt this fraction is negative.
            // The revolution count still folds correctly, because MakeRad only reduces modulo 360.
            results.l += Constants.DegreesPerRevolution * ((1325 * ttt) % 1);
            results.l += 134.96340251;

            results.lp = (((-0.00001149 * ttt + 0.000136) * ttt - 0.5532) * ttt + 1292581.0481) * ttt / Constants.SecondsPerDegree;
            results.lp += Constants.DegreesPerRevolution * ((99 * ttt) % 1);
            results.lp += 357.52910918;

            results.F = (((0.00000417 * ttt - 0.001037) * ttt - 12.7512) * ttt + 295262.8478) * ttt / Constants.SecondsPerDegree;
            results.F += Constants.DegreesPerRevolution * ((1342 * ttt) % 1);
            results.F += 93.27209062;

            results.D = (((-0.00003169 * ttt + 0.006593) * ttt - 6.3706) * ttt + 1105601.209) * ttt / Constants.SecondsPerDegree;
            // The extra "* 1" has no effect; the revolution count is 1236 like the others.
            results.D += Constants.DegreesPerRevolution * ((1236 * ttt * 1) % 1);
            results.D += 297.85019547;

            results.Om = (((-0.00005939 * ttt + 0.007702) * ttt + 7.4722) * ttt - 482890.5431) * ttt / Constants.SecondsPerDegree;
            // The node regresses, so its revolution count is negative (-5) and the linear
            // arcsecond term is negative.
            results.Om += Constants.DegreesPerRevolution * ((-5 * ttt) % 1);
            results.Om += 125.04455501;


            // Conversion to radians happens only after all degree terms are summed, so the
            // constant offsets must stay in degrees.
            results.l = MakeRad(results.l);
            results.lp = MakeRad(results.lp);
            results.F = MakeRad(results.F);
            results.D = MakeRad(results.D);
            results.Om = MakeRad(results.Om);

            return results;
        }

        /// <summary>
        /// Converts a number into a valid angle value. For example, MakeRad(361.0)
        /// will result in 1 degree being returned.
        /// </summary>
        /// <param name="val">Angle value</param>
        /// <returns>Converted value</returns>
        private static double MakeRad(double val)
        {
            // % keeps the sign, so a negative input gives a result in (-2π, 0]; for example, -1
            // degree returns about -0.01745 rad rather than wrapping to 359 degrees.
            return (val % Constants.DegreesPerRevolution) * Constants.RadiansPerDegree;
        }
    }
}
