/*
 * Propagates one set of mean orbital elements to a TEME position in kilometres and a velocity in
 * km/s at a time given in minutes from the epoch. The constructor converts the elements to
 * radians, recovers the un-Kozai mean motion and stores drag, gravity and secular-rate
 * coefficients in fields. Orbits whose period is 225 minutes or more also get lunar, solar and
 * resonance coefficients from InitializeDeepSpace. Propagate only reads those fields, so it may be
 * called in any order and at any time offset. It applies secular terms, then DeepSpaceSecular and
 * DeepSpacePeriodics for deep-space orbits, then long-period terms, Kepler's equation and
 * short-period terms, and throws InvalidOperationException when the orbit opens or decays.
 */
using System;
using System.Globalization;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// The SGP4 (near-earth) and SDP4 (deep-space) general perturbations theory, revised 2006 formulation,
    /// with WGS-72 constants. Works in plain numbers: minutes since epoch in, TEME position (km) and velocity (km/s) out.
    /// </summary>
    internal sealed partial class PeltanixSgp4Propagator
    {
        // WGS-72 constants.
        private const double Mu = 398600.8;
        /// <summary>
        /// Lengths inside the theory are in earth radii. This value turns them into kilometres at
        /// the end of Propagate and converts the 78, 98, 120, 156 and 220 km perigee thresholds
        /// used by the constructor.
        /// </summary>
        private const double EarthRadius = 6378.135;
        /// <summary>
        /// Gravity scale in radians per minute. The square root is the time unit in seconds for a
        /// length of one earth radius, and 60 divided by it is the factor used in every a = (xke /
        /// n)^(2/3) conversion.
        /// </summary>
        private static readonly double s_xke = 60.0 / Math.Sqrt(EarthRadius * EarthRadius * EarthRadius / Mu);
        private const double J2 = 0.001082616;
        private const double J3 = -0.00000253881;
        private const double J4 = -0.00000165597;
        /// <summary>
        /// Ratio used by the cc3 and aycof terms and by LongPeriodCoefficient.
        /// </summary>
        private const double J3OverJ2 = J3 / J2;
        private const double TwoPi = 2.0 * Math.PI;
        private const double TwoThirds = 2.0 / 3.0;
        /// <summary>
        /// Fallback divisor that LongPeriodCoefficient uses when 1 + cos i is almost zero.
        /// </summary>
        private const double Temp4 = 1.5e-12;
        /// <summary>
        /// Advances the sidereal angle theta in DeepSpaceSecular and is subtracted in the resonance
        /// rate m_xfact.
        /// </summary>
        private const double EarthRotationPerMinute = 4.37526908801129966e-3;

        // Element set (radians, rad/min) and the quantities set up once from it.
        private readonly double m_bstar, m_ecco, m_argpo, m_inclo, m_mo, m_no, m_nodeo, m_epoch, m_gsto;
        /// <summary>
        /// m_isimp marks orbits that skip the higher-order drag terms (perigee under 220 km, or
        /// deep space). m_deepSpace selects the lunar-solar branches in Propagate.
        /// </summary>
        private bool m_isimp, m_deepSpace;
        /// <summary>
        /// Near-earth coefficients, filled once by the constructor. When m_isimp is true, m_d2,
        /// m_d3, m_d4 and m_t3cof to m_t5cof keep their default zero and Propagate does not read
        /// them.
        /// </summary>
        private double m_aycof, m_con41, m_cc1, m_cc4, m_cc5, m_d2, m_d3, m_d4, m_delmo, m_eta, m_argpdot, m_omgcof,
            m_sinmao, m_t2cof, m_t3cof, m_t4cof, m_t5cof, m_x1mth2, m_x7thm1, m_mdot, m_nodedot, m_xlcof, m_xmcof, m_nodecf;

        // Deep-space quantities.
        private int m_irez;
        /// <summary>
        /// Deep-space coefficients, set only by InitializeDeepSpace: solar (m_se*, m_si*, m_sl*,
        /// m_sgh*, m_sh*) and lunar (m_ee2, m_e3, m_xi*, m_xl*, m_xgh*, m_xh*) periodic amplitudes,
        /// the secular rates m_d*dt, and the resonance terms. m_irez selects among them: 0 none, 1
        /// synchronous, 2 half-day.
        /// </summary>
        private double m_d2201, m_d2211, m_d3210, m_d3222, m_d4410, m_d4422, m_d5220, m_d5232, m_d5421, m_d5433,
            m_dedt, m_del1, m_del2, m_del3, m_didt, m_dmdt, m_dnodt, m_domdt,
            m_e3, m_ee2, m_se2, m_se3, m_sgh2, m_sgh3, m_sgh4, m_sh2, m_sh3, m_si2, m_si3, m_sl2, m_sl3, m_sl4,
            m_xfact, m_xgh2, m_xgh3, m_xgh4, m_xh2, m_xh3, m_xi2, m_xi3, m_xl2, m_xl3, m_xl4, m_xlamo, m_zmol, m_zmos;

        /// <summary>
        /// Sets up the theory for one element set.
        /// </summary>
        /// <param name="epochJulianDateUtc">The epoch of the elements, as a UTC Julian date.</param>
        /// <param name="bStar">The B* drag term, in inverse earth radii.</param>
        /// <param name="inclination">The inclination, in degrees.</param>
        /// <param name="rightAscensionOfAscendingNode">The right ascension of the ascending node, in degrees.</param>
        /// <param name="eccentricity">The eccentricity.</param>
        /// <param name="argumentOfPerigee">The argument of perigee, in degrees.</param>
        /// <param name="meanAnomaly">The mean anomaly, in degrees.</param>
        /// <param name="meanMotion">The (Kozai) mean motion, in revolutions per day.</param>
        public PeltanixSgp4Propagator(double epochJulianDateUtc, double bStar, double inclination, double rightAscensionOfAscendingNode,
                                      double eccentricity, double argumentOfPerigee, double meanAnomaly, double meanMotion)
        {
            // Degree-to-radian factor for the four angle inputs.
            const double deg = Math.PI / 180.0;
            // Epoch kept as days past a fixed Julian date. InitializeDeepSpace adds a further
            // offset to it to get the day count for its lunar and solar angle series.
            m_epoch = epochJulianDateUtc - 2433281.5;
            m_bstar = bStar;
            m_inclo = inclination * deg;
            m_nodeo = rightAscensionOfAscendingNode * deg;
            m_ecco = eccentricity;
            m_argpo = argumentOfPerigee * deg;
            m_mo = meanAnomaly * deg;
            // Sidereal angle at epoch. It is the starting point of theta in DeepSpaceSecular and
            // of the resonance longitude m_xlamo.
            m_gsto = GreenwichSiderealTime(epochJulianDateUtc);

            // Mean motion must be positive because it divides and is raised to a fractional power.
            // The fields above are already set, but a throw here means no instance is ever
            // returned.
            if (meanMotion <= 0.0)
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ModelsLocalization.Sgp4NonPositiveMeanMotion, 0), "meanMotion");
            // Only closed orbits with 0 <= e < 1 are accepted. At e = 1, omeosq is zero and d1 and
            // pinvsq would divide by zero.
            if (eccentricity < 0.0 || eccentricity >= 1.0)
                throw new ArgumentException(ModelsLocalization.Sgp4OpenOrbit, "eccentricity");

            // Recover the original (un-Kozai) mean motion and semimajor axis.
            double noKozai = meanMotion * TwoPi / 1440.0;
            // Example: 15.5 rev/day gives noKozai = 15.5 × 2π / 1440 ≈ 0.0676 rad/min, which is a
            // period near 93 minutes.
            double eccsq = m_ecco * m_ecco;
            double omeosq = 1.0 - eccsq;
            double rteosq = Math.Sqrt(omeosq);
            double cosio = Math.Cos(m_inclo);
            double cosio2 = cosio * cosio;
            // Kozai semimajor axis in earth radii, used only to size the J2 correction del.
            double ak = Math.Pow(s_xke / noKozai, TwoThirds);
            double d1 = 0.75 * J2 * (3.0 * cosio2 - 1.0) / (rteosq * omeosq);
            double del = d1 / (ak * ak);
            // A single correction pass. del from ak gives adel, del is recomputed from adel, and
            // dividing by 1 + del gives the un-Kozai mean motion m_no.
            double adel = ak * (1.0 - del * del - del * (1.0 / 3.0 + 134.0 * del * del / 81.0));
            del = d1 / (adel * adel);
            m_no = noKozai / (1.0 + del);
            // ao is the semimajor axis from the corrected m_no, in earth radii. Every drag and
            // rate coefficient below depends on it.
            double ao = Math.Pow(s_xke / m_no, TwoThirds);
            double sinio = Math.Sin(m_inclo);
            double po = ao * omeosq;
            double con42 = 1.0 - 5.0 * cosio2;
            // Equal to 3 cos²i − 1, written through con42, which the argument-of-perigee rate
            // reuses.
            m_con41 = -con42 - cosio2 - cosio2;
            double posq = po * po;
            // Perigee radius in earth radii. Example: ao = 1.1 and e = 0.05 give rp = 1.045, which
            // is about 287 km of altitude.
            double rp = ao * (1.0 - m_ecco);

            // A perigee below 220 km altitude selects the simplified drag model. Propagate then
            // skips the omgcof and xmcof corrections and the t³ to t⁵ polynomial terms.
            m_isimp = rp < 220.0 / EarthRadius + 1.0;
            // Default drag parameter s sits at 78 km altitude, and qzms24 uses the 120 − 78 km
            // gap. Both are expressed in earth radii.
            double sfour = 78.0 / EarthRadius + 1.0;
            double qzms24 = Math.Pow((120.0 - 78.0) / EarthRadius, 4);
            double perige = (rp - 1.0) * EarthRadius;
            // A low perigee lowers s. Example: perige = 120 km gives s = 42 km, and perige = 90 km
            // gives s = 20 km. qzms24 must be recomputed from s in kilometres before s is turned
            // into earth radii on the next line.
            if (perige < 156.0)
            {
                sfour = perige < 98.0 ? 20.0 : perige - 78.0;
                qzms24 = Math.Pow((120.0 - sfour) / EarthRadius, 4);
                sfour = sfour / EarthRadius + 1.0;
            }

            double pinvsq = 1.0 / posq;
            double tsi = 1.0 / (ao - sfour);
            // eta grows with eccentricity and with closeness of ao to s. It is stored because
            // Propagate recomputes the delm drag term from it.
            m_eta = ao * m_ecco * tsi;
            double etasq = m_eta * m_eta;
            double eeta = m_ecco * m_eta;
            // Abs keeps the 3.5 power in coef1 real if eta exceeds 1.
            double psisq = Math.Abs(1.0 - etasq);
            double coef = qzms24 * Math.Pow(tsi, 4);
            double coef1 = coef / Math.Pow(psisq, 3.5);
            double cc2 = coef1 * m_no * (ao * (1.0 + 1.5 * etasq + eeta * (4.0 + etasq)) +
                         0.375 * J2 * tsi / psisq * m_con41 * (8.0 + 3.0 * etasq * (8.0 + etasq)));
            m_cc1 = m_bstar * cc2;
            // cc3 divides by e, and m_xmcof divides by e·eta. For e <= 1e-4 both are set to zero
            // instead, which also removes the omgcof and delm drag corrections.
            double cc3 = m_ecco > 1.0e-4 ? -2.0 * coef * tsi * J3OverJ2 * m_no * sinio / m_ecco : 0.0;
            m_x1mth2 = 1.0 - cosio2;
            m_cc4 = 2.0 * m_no * coef1 * ao * omeosq *
                    (m_eta * (2.0 + 0.5 * etasq) + m_ecco * (0.5 + 2.0 * etasq) -
                     J2 * tsi / (ao * psisq) * (-3.0 * m_con41 * (1.0 - 2.0 * eeta + etasq * (1.5 - 0.5 * eeta)) +
                     0.75 * m_x1mth2 * (2.0 * etasq - eeta * (1.0 + etasq)) * Math.Cos(2.0 * m_argpo)));
            m_cc5 = 2.0 * coef1 * ao * omeosq * (1.0 + 2.75 * (etasq + eeta) + eeta * etasq);
            double cosio4 = cosio2 * cosio2;
            double temp1 = 1.5 * J2 * pinvsq * m_no;
            double temp2 = 0.5 * temp1 * J2 * pinvsq;
            double temp3 = -0.46875 * J4 * pinvsq * pinvsq * m_no;
            // Secular rates of mean anomaly, argument of perigee and node, in rad/min, from J2 and
            // J4. Propagate applies them linearly in t.
            m_mdot = m_no + 0.5 * temp1 * rteosq * m_con41 + 0.0625 * temp2 * rteosq * (13.0 - 78.0 * cosio2 + 137.0 * cosio4);
            m_argpdot = -0.5 * temp1 * con42 + 0.0625 * temp2 * (7.0 - 114.0 * cosio2 + 395.0 * cosio4) +
                        temp3 * (3.0 - 36.0 * cosio2 + 49.0 * cosio4);
            double xhdot1 = -temp1 * cosio;
            m_nodedot = xhdot1 + (0.5 * temp2 * (4.0 - 19.0 * cosio2) + 2.0 * temp3 * (3.0 - 7.0 * cosio2)) * cosio;
            double xpidot = m_argpdot + m_nodedot;
            // Drag coefficients for perigee rotation (omgcof), mean anomaly (xmcof), the t² node
            // term (nodecf) and the t² longitude term (t2cof).
            m_omgcof = m_bstar * cc3 * Math.Cos(m_argpo);
            m_xmcof = m_ecco > 1.0e-4 ? -TwoThirds * coef * m_bstar / eeta : 0.0;
            m_nodecf = 3.5 * omeosq * xhdot1 * m_cc1;
            m_t2cof = 1.5 * m_cc1;
            // Epoch-inclination J3 coefficients. For deep-space orbits, Propagate replaces both
            // with values from the perturbed inclination.
            m_xlcof = LongPeriodCoefficient(sinio, cosio);
            m_aycof = -0.5 * J3OverJ2 * sinio;
            // m_delmo and m_sinmao are epoch values that Propagate subtracts, so the delm and cc5
            // drag terms are zero at t = 0.
            m_delmo = Math.Pow(1.0 + m_eta * Math.Cos(m_mo), 3);
            m_sinmao = Math.Sin(m_mo);
            m_x7thm1 = 7.0 * cosio2 - 1.0;

            // 2π / m_no is the period in minutes. Example: m_no ≈ 0.004375 rad/min gives about
            // 1436 minutes, which is deep space. Setting m_isimp as well makes the block below be
            // skipped.
            if (TwoPi / m_no >= 225.0)
            {
                m_deepSpace = true;
                m_isimp = true;
                InitializeDeepSpace(eccsq, xpidot);
            }

            if (!m_isimp)
            {
                // Higher-order drag terms, computed only for non-simplified orbits. They feed the
                // t² to t⁵ polynomials of tempa and templ in Propagate.
                double cc1sq = m_cc1 * m_cc1;
                m_d2 = 4.0 * ao * tsi * cc1sq;
                double temp = m_d2 * tsi * m_cc1 / 3.0;
                m_d3 = (17.0 * ao + sfour) * temp;
                m_d4 = 0.5 * temp * ao * tsi * (221.0 * ao + 31.0 * sfour) * m_cc1;
                m_t3cof = m_d2 + 2.0 * cc1sq;
                m_t4cof = 0.25 * (3.0 * m_d3 + m_cc1 * (12.0 * m_d2 + 10.0 * cc1sq));
                m_t5cof = 0.2 * (3.0 * m_d4 + 12.0 * m_cc1 * m_d3 + 6.0 * m_d2 * m_d2 + 15.0 * cc1sq * (2.0 * m_d2 + cc1sq));
            }
        }

        /// <summary>
        /// Propagates the elements.
        /// </summary>
        /// <param name="minutesSinceEpoch">The time past the epoch, in minutes.</param>
        /// <param name="position">Receives the TEME position, in kilometres (three elements).</param>
        /// <param name="velocity">Receives the TEME velocity, in kilometres per second (three elements).</param>
        /// <exception cref="InvalidOperationException">The elements cannot be propagated to that time (open or decayed orbit).</exception>
        public void Propagate(double minutesSinceEpoch, double[] position, double[] velocity)
        {
            // position and velocity must each hold at least three elements. Every throw below
            // happens before they are written, so on failure their contents stay as they were.
            double t = minutesSinceEpoch;

            // Secular gravity and atmospheric drag.
            double xmdf = m_mo + m_mdot * t;
            // Secular gravity terms grow linearly in t. The node also gets a t² drag term through
            // m_nodecf.
            double argpdf = m_argpo + m_argpdot * t;
            double nodedf = m_nodeo + m_nodedot * t;
            double argpm = argpdf;
            double mm = xmdf;
            double t2 = t * t;
            double nodem = nodedf + m_nodecf * t2;
            // tempa scales the semimajor axis (it is squared later), tempe is subtracted from e,
            // and templ is added to the mean anomaly after being multiplied by m_no.
            double tempa = 1.0 - m_cc1 * t;
            double tempe = m_bstar * m_cc4 * t;
            double templ = m_t2cof * t2;

            if (!m_isimp)
            {
                // Full drag model. The delomg + delm shift is added to the mean anomaly and
                // removed from the argument of perigee, so their sum is unchanged.
                double delomg = m_omgcof * t;
                double delm = m_xmcof * (Math.Pow(1.0 + m_eta * Math.Cos(xmdf), 3) - m_delmo);
                double temp = delomg + delm;
                mm = xmdf + temp;
                argpm = argpdf - temp;
                double t3 = t2 * t;
                double t4 = t3 * t;
                tempa = tempa - m_d2 * t2 - m_d3 * t3 - m_d4 * t4;
                tempe = tempe + m_bstar * m_cc5 * (Math.Sin(mm) - m_sinmao);
                templ = templ + m_t3cof * t3 + t4 * (m_t4cof + t * m_t5cof);
            }

            // Epoch values that DeepSpaceSecular overwrites by reference with lunar-solar secular
            // and resonance results.
            double nm = m_no;
            double em = m_ecco;
            double inclm = m_inclo;
            if (m_deepSpace)
                DeepSpaceSecular(t, ref em, ref argpm, ref inclm, ref mm, ref nodem, ref nm);

            // The resonance integration can drive nm to zero or below, which would make the power
            // below undefined.
            if (nm <= 0.0)
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ModelsLocalization.Sgp4NonPositiveMeanMotion, 0));

            // Semimajor axis from nm, scaled by tempa². nm is then recomputed from that axis so
            // the two stay consistent.
            double am = Math.Pow(s_xke / nm, TwoThirds) * tempa * tempa;
            nm = s_xke / Math.Pow(am, 1.5);
            em = em - tempe;
            // e may drift slightly negative from drag down to −0.001 and is still accepted.
            // Anything lower, or 1 and above, throws.
            if (em >= 1.0 || em < -0.001)
                throw new InvalidOperationException(ModelsLocalization.Sgp4OpenOrbit);
            // Small or negative e is raised to 1e-6.
            if (em < 1.0e-6)
                em = 1.0e-6;
            // templ is scaled by the epoch m_no, not by the drag-adjusted nm.
            mm = mm + m_no * templ;
            double xlm = mm + argpm + nodem;
            // C# % keeps the sign of the dividend, so reduced angles may be negative. Rebuilding
            // mm from the reduced xlm keeps mm + argpm + nodem equal to xlm modulo 2π.
            nodem = nodem % TwoPi;
            argpm = argpm % TwoPi;
            xlm = xlm % TwoPi;
            mm = (xlm - argpm - nodem) % TwoPi;

            // Lunar-solar periodics.
            double ep = em, xincp = inclm, argpp = argpm, nodep = nodem, mp = mm;
            // Near-earth orbits keep the secular inclination and the epoch J3 coefficients.
            double sinip = Math.Sin(inclm), cosip = Math.Cos(inclm);
            double aycof = m_aycof, xlcof = m_xlcof;
            if (m_deepSpace)
            {
                DeepSpacePeriodics(t, ref ep, ref xincp, ref nodep, ref argpp, ref mp);
                // A negative inclination after the periodics is made positive, with node + π and
                // argument of perigee − π, which describes the same orbit.
                if (xincp < 0.0)
                {
                    xincp = -xincp;
                    nodep = nodep + Math.PI;
                    argpp = argpp - Math.PI;
                }
                if (ep < 0.0 || ep > 1.0)
                    throw new InvalidOperationException(ModelsLocalization.Sgp4OpenOrbit);
                // Recomputed because m_aycof and m_xlcof were built from the epoch inclination.
                sinip = Math.Sin(xincp);
                cosip = Math.Cos(xincp);
                aycof = -0.5 * J3OverJ2 * sinip;
                xlcof = LongPeriodCoefficient(sinip, cosip);
            }

            // Long period periodics.
            double axnl = ep * Math.Cos(argpp);
            // tmp is 1 / p, the inverse semilatus rectum in earth radii.
            double tmp = 1.0 / (am * (1.0 - ep * ep));
            // axnl and aynl are the e·cos ω and e·sin ω components; the J3 terms are added to aynl
            // and to the longitude xl.
            double aynl = ep * Math.Sin(argpp) + tmp * aycof;
            double xl = mp + argpp + nodep + tmp * xlcof * axnl;

            // Kepler's equation.
            double u = (xl - nodep) % TwoPi;
            // Newton iteration for the eccentric longitude, starting from u. It stops when the
            // correction drops below 1e-12 or after 10 passes.
            double eo1 = u;
            double tem5 = 9999.9;
            double sineo1 = 0.0, coseo1 = 0.0;
            for (int ktr = 1; Math.Abs(tem5) >= 1.0e-12 && ktr <= 10; ktr++)
            {
                sineo1 = Math.Sin(eo1);
                coseo1 = Math.Cos(eo1);
                tem5 = 1.0 - coseo1 * axnl - sineo1 * aynl;
                tem5 = (u - aynl * coseo1 + axnl * sineo1 - eo1) / tem5;
                // A single step is capped at ±0.95 rad so a poor start cannot overshoot.
                if (Math.Abs(tem5) >= 0.95)
                    tem5 = tem5 > 0.0 ? 0.95 : -0.95;
                eo1 = eo1 + tem5;
            }

            // Short period periodics.
            double ecose = axnl * coseo1 + aynl * sineo1;
            // e·cos E and e·sin E from the perturbed components. They give the radius, radial rate
            // and true argument below.
            double esine = axnl * sineo1 - aynl * coseo1;
            double el2 = axnl * axnl + aynl * aynl;
            // el2 above 1 makes pl negative, which is treated as an open orbit.
            double pl = am * (1.0 - el2);
            if (pl < 0.0)
                throw new InvalidOperationException(ModelsLocalization.Sgp4OpenOrbit);

            // rl is the radius, rdotl the radial rate and rvdotl the transverse rate, in earth
            // radii and the time unit set by s_xke.
            double rl = am * (1.0 - ecose);
            double rdotl = Math.Sqrt(am) * esine / rl;
            double rvdotl = Math.Sqrt(pl) / rl;
            double betal = Math.Sqrt(1.0 - el2);
            tmp = esine / (1.0 + betal);
            double sinu = am / rl * (sineo1 - aynl - axnl * tmp);
            double cosu = am / rl * (coseo1 - axnl + aynl * tmp);
            // su is the argument of latitude. sin2u and cos2u come from double-angle identities,
            // which avoids more trigonometric calls.
            double su = Math.Atan2(sinu, cosu);
            double sin2u = (cosu + cosu) * sinu;
            double cos2u = 1.0 - 2.0 * sinu * sinu;
            tmp = 1.0 / pl;
            double temp1 = 0.5 * J2 * tmp;
            double temp2 = temp1 * tmp;

            // Deep-space orbits rebuild the inclination factors from the perturbed inclination,
            // since the stored ones use the epoch value.
            double con41 = m_con41, x1mth2 = m_x1mth2, x7thm1 = m_x7thm1;
            if (m_deepSpace)
            {
                double cosisq = cosip * cosip;
                con41 = 3.0 * cosisq - 1.0;
                x1mth2 = 1.0 - cosisq;
                x7thm1 = 7.0 * cosisq - 1.0;
            }

            // Short-period J2 corrections to radius, argument of latitude, node, inclination and
            // both velocity components.
            double mrt = rl * (1.0 - 1.5 * temp2 * betal * con41) + 0.5 * temp1 * x1mth2 * cos2u;
            su = su - 0.25 * temp2 * x7thm1 * sin2u;
            double xnode = nodep + 1.5 * temp2 * cosip * sin2u;
            double xinc = xincp + 1.5 * temp2 * cosip * sinip * cos2u;
            // Dividing by s_xke keeps these corrections in the same time unit as rdotl and rvdotl.
            double mvt = rdotl - nm * temp1 * x1mth2 * sin2u / s_xke;
            double rvdot = rvdotl + nm * temp1 * (x1mth2 * cos2u + 1.5 * con41) / s_xke;

            // Orientation vectors.
            double sinsu = Math.Sin(su), cossu = Math.Cos(su);
            double snod = Math.Sin(xnode), cnod = Math.Cos(xnode);
            double sini = Math.Sin(xinc), cosi = Math.Cos(xinc);
            // (ux, uy, uz) is the unit vector toward the satellite and (vx, vy, vz) the unit
            // vector along the track, both in the equatorial frame.
            double xmx = -snod * cosi;
            double xmy = cnod * cosi;
            double ux = xmx * sinsu + cnod * cossu;
            double uy = xmy * sinsu + snod * cossu;
            double uz = sini * sinsu;
            double vx = xmx * cossu - cnod * sinsu;
            double vy = xmy * cossu - snod * sinsu;
            double vz = sini * cossu;

            // A corrected radius under one earth radius means the satellite is below the surface.
            if (mrt < 1.0)
                throw new InvalidOperationException(ModelsLocalization.Sgp4OrbitDecayed);

            // Multiplying by s_xke turns the scaled time unit into minutes, and dividing by 60
            // gives km/s.
            double vkmpersec = EarthRadius * s_xke / 60.0;
            position[0] = mrt * ux * EarthRadius;
            position[1] = mrt * uy * EarthRadius;
            position[2] = mrt * uz * EarthRadius;
            velocity[0] = (mvt * ux + rvdot * vx) * vkmpersec;
            velocity[1] = (mvt * uy + rvdot * vy) * vkmpersec;
            velocity[2] = (mvt * uz + rvdot * vz) * vkmpersec;
        }

        /// <summary>
        /// Returns −0.25 · J3OverJ2 · sin i (3 + 5 cos i) / (1 + cos i). Example: i = 90° gives
        /// −0.75 · J3OverJ2 ≈ 0.00176. Near i = 180° the divisor is replaced by Temp4, so the
        /// result stays finite.
        /// </summary>
        private static double LongPeriodCoefficient(double sini, double cosi)
        {
            double denominator = Math.Abs(cosi + 1.0) > 1.5e-12 ? 1.0 + cosi : Temp4;
            return -0.25 * J3OverJ2 * sini * (3.0 + 5.0 * cosi) / denominator;
        }

        /// <summary>
        /// Greenwich mean sidereal time (IAU 1982), in radians, of a UT1 Julian date.
        /// </summary>
        private static double GreenwichSiderealTime(double julianDateUt1)
        {
            // Julian centuries from the 2451545.0 reference.
            double tut1 = (julianDateUt1 - 2451545.0) / 36525.0;
            // Sidereal time in seconds. 876600 × 3600 is the number of seconds in 36525 days, so
            // that part adds one full turn per day.
            double seconds = -6.2e-6 * tut1 * tut1 * tut1 + 0.093104 * tut1 * tut1 +
                             (876600.0 * 3600.0 + 8640184.812866) * tut1 + 67310.54841;
            // Dividing by 180 and 240 is the same as multiplying by 2π / 86400, which turns
            // seconds of time into radians.
            double angle = (seconds * Math.PI / 180.0 / 240.0) % TwoPi;
            // % can return a negative angle, so 2π is added to bring the result into [0, 2π).
            return angle < 0.0 ? angle + TwoPi : angle;
        }

        #region Deep space

        /// <summary>
        /// Runs only from the constructor, after m_no, m_mdot, m_nodedot and m_gsto are set,
        /// because m_xfact and m_xlamo read them. It fills the lunar-solar periodic amplitudes, the
        /// secular rates and, for resonant orbits, the resonance coefficients.
        /// </summary>
        private void InitializeDeepSpace(double eccsq, double xpidot)
        {
            // Solar and lunar constants. DeepSpacePeriodics declares zes, zel, zns and znl again
            // with the same values.
            const double zes = 0.01675, zel = 0.05490, c1ss = 2.9864797e-6, c1l = 4.7968065e-7;
            const double zsinis = 0.39785416, zcosis = 0.91744867, zcosgs = 0.1945905, zsings = -0.98088458;
            const double znl = 1.5835218e-4, zns = 1.19459e-5;

            // Common lunar and solar terms (dscom).
            double nm = m_no, em = m_ecco;
            double snodm = Math.Sin(m_nodeo), cnodm = Math.Cos(m_nodeo);
            double sinomm = Math.Sin(m_argpo), cosomm = Math.Cos(m_argpo);
            double sinim = Math.Sin(m_inclo), cosim = Math.Cos(m_inclo);
            double emsq = em * em;
            double betasq = 1.0 - emsq;
            double rtemsq = Math.Sqrt(betasq);

            // Day count that drives the lunar node xnodce and the lunar angles gam, m_zmol and
            // m_zmos.
            double day = m_epoch + 18261.5;
            double xnodce = (4.5236020 - 9.2422029e-4 * day) % TwoPi;
            double stem = Math.Sin(xnodce), ctem = Math.Cos(xnodce);
            double zcosil = 0.91375164 - 0.03568096 * ctem;
            double zsinil = Math.Sqrt(1.0 - zcosil * zcosil);
            double zsinhl = 0.089683511 * stem / zsinil;
            double zcoshl = Math.Sqrt(1.0 - zsinhl * zsinhl);
            double gam = 5.8351514 + 0.0019443680 * day;
            double zx = 0.39785416 * stem / zsinil;
            double zy = zcoshl * ctem + 0.91744867 * zsinhl * stem;
            zx = Math.Atan2(zx, zy);
            zx = gam + zx - xnodce;
            double zcosgl = Math.Cos(zx), zsingl = Math.Sin(zx);

            // The first loop pass uses the sun's direction cosines and c1ss. The end of the pass
            // switches to the moon.
            double zcosg = zcosgs, zsing = zsings, zcosi = zcosis, zsini = zsinis, zcosh = cnodm, zsinh = snodm;
            double cc = c1ss;
            double xnoi = 1.0 / nm;

            // Index 0: sun, 1: moon.
            double[] s1 = new double[2], s2 = new double[2], s3 = new double[2], s4 = new double[2], s5 = new double[2],
                s6 = new double[2], s7 = new double[2], z1 = new double[2], z2 = new double[2], z3 = new double[2],
                z11 = new double[2], z12 = new double[2], z13 = new double[2], z21 = new double[2], z22 = new double[2],
                z23 = new double[2], z31 = new double[2], z32 = new double[2], z33 = new double[2];
            // Index 0 holds the solar results and index 1 the lunar ones. Both passes use
            // identical formulas.
            for (int k = 0; k < 2; k++)
            {
                double a1 = zcosg * zcosh + zsing * zcosi * zsinh;
                double a3 = -zsing * zcosh + zcosg * zcosi * zsinh;
                double a7 = -zcosg * zsinh + zsing * zcosi * zcosh;
                double a8 = zsing * zsini;
                double a9 = zsing * zsinh + zcosg * zcosi * zcosh;
                double a10 = zcosg * zsini;
                double a2 = cosim * a7 + sinim * a8;
                double a4 = cosim * a9 + sinim * a10;
                double a5 = -sinim * a7 + cosim * a8;
                double a6 = -sinim * a9 + cosim * a10;

                double x1 = a1 * cosomm + a2 * sinomm;
                double x2 = a3 * cosomm + a4 * sinomm;
                double x3 = -a1 * sinomm + a2 * cosomm;
                double x4 = -a3 * sinomm + a4 * cosomm;
                double x5 = a5 * sinomm;
                double x6 = a6 * sinomm;
                double x7 = a5 * cosomm;
                double x8 = a6 * cosomm;

                z31[k] = 12.0 * x1 * x1 - 3.0 * x3 * x3;
                z32[k] = 24.0 * x1 * x2 - 6.0 * x3 * x4;
                z33[k] = 12.0 * x2 * x2 - 3.0 * x4 * x4;
                z1[k] = 3.0 * (a1 * a1 + a2 * a2) + z31[k] * emsq;
                z2[k] = 6.0 * (a1 * a3 + a2 * a4) + z32[k] * emsq;
                z3[k] = 3.0 * (a3 * a3 + a4 * a4) + z33[k] * emsq;
                z11[k] = -6.0 * a1 * a5 + emsq * (-24.0 * x1 * x7 - 6.0 * x3 * x5);
                z12[k] = -6.0 * (a1 * a6 + a3 * a5) + emsq * (-24.0 * (x2 * x7 + x1 * x8) - 6.0 * (x3 * x6 + x4 * x5));
                z13[k] = -6.0 * a3 * a6 + emsq * (-24.0 * x2 * x8 - 6.0 * x4 * x6);
                z21[k] = 6.0 * a2 * a5 + emsq * (24.0 * x1 * x5 - 6.0 * x3 * x7);
                z22[k] = 6.0 * (a4 * a5 + a2 * a6) + emsq * (24.0 * (x2 * x5 + x1 * x6) - 6.0 * (x4 * x7 + x3 * x8));
                z23[k] = 6.0 * a4 * a6 + emsq * (24.0 * x2 * x6 - 6.0 * x4 * x8);
                // z1 to z3 are finished only here, as twice the partial value plus β² times z31 to
                // z33. z11 to z23 above do not read them, so the order is safe.
                z1[k] = z1[k] + z1[k] + betasq * z31[k];
                z2[k] = z2[k] + z2[k] + betasq * z32[k];
                z3[k] = z3[k] + z3[k] + betasq * z33[k];
                // The s terms scale with cc / n, so a slower orbit gets larger lunar-solar
                // effects.
                s3[k] = cc * xnoi;
                s2[k] = -0.5 * s3[k] / rtemsq;
                s4[k] = s3[k] * rtemsq;
                s1[k] = -15.0 * em * s4[k];
                s5[k] = x1 * x3 + x2 * x4;
                s6[k] = x2 * x3 + x1 * x4;
                s7[k] = x2 * x4 - x1 * x3;

                // Switch to the lunar terms.
                zcosg = zcosgl;
                zsing = zsingl;
                zcosi = zcosil;
                zsini = zsinil;
                // Lunar node measured relative to the satellite's node, for the second pass.
                zcosh = zcoshl * cnodm + zsinhl * snodm;
                zsinh = snodm * zcoshl - cnodm * zsinhl;
                cc = c1l;
            }

            // Solar and lunar mean anomalies at epoch. DeepSpacePeriodics advances them linearly
            // with zns and znl.
            m_zmol = (4.7199672 + 0.22997150 * day - gam) % TwoPi;
            m_zmos = (6.2565837 + 0.017201977 * day) % TwoPi;

            // Solar periodic coefficients.
            m_se2 = 2.0 * s1[0] * s6[0];
            // Solar periodic amplitudes. DeepSpacePeriodics combines them with f2, f3 and sin zf
            // at each call.
            m_se3 = 2.0 * s1[0] * s7[0];
            m_si2 = 2.0 * s2[0] * z12[0];
            m_si3 = 2.0 * s2[0] * (z13[0] - z11[0]);
            m_sl2 = -2.0 * s3[0] * z2[0];
            m_sl3 = -2.0 * s3[0] * (z3[0] - z1[0]);
            m_sl4 = -2.0 * s3[0] * (-21.0 - 9.0 * emsq) * zes;
            m_sgh2 = 2.0 * s4[0] * z32[0];
            m_sgh3 = 2.0 * s4[0] * (z33[0] - z31[0]);
            m_sgh4 = -18.0 * s4[0] * zes;
            m_sh2 = -2.0 * s2[0] * z22[0];
            m_sh3 = -2.0 * s2[0] * (z23[0] - z21[0]);

            // Lunar periodic coefficients.
            m_ee2 = 2.0 * s1[1] * s6[1];
            // Lunar periodic amplitudes, combined the same way with the lunar angle.
            m_e3 = 2.0 * s1[1] * s7[1];
            m_xi2 = 2.0 * s2[1] * z12[1];
            m_xi3 = 2.0 * s2[1] * (z13[1] - z11[1]);
            m_xl2 = -2.0 * s3[1] * z2[1];
            m_xl3 = -2.0 * s3[1] * (z3[1] - z1[1]);
            m_xl4 = -2.0 * s3[1] * (-21.0 - 9.0 * emsq) * zel;
            m_xgh2 = 2.0 * s4[1] * z32[1];
            m_xgh3 = 2.0 * s4[1] * (z33[1] - z31[1]);
            m_xgh4 = -18.0 * s4[1] * zel;
            m_xh2 = -2.0 * s2[1] * z22[1];
            m_xh3 = -2.0 * s2[1] * (z23[1] - z21[1]);

            // Secular rates from the sun and moon (dsinit).
            const double q22 = 1.7891679e-6, q31 = 2.1460748e-6, q33 = 2.2123015e-7;
            const double root22 = 1.7891679e-6, root44 = 7.3636953e-9, root54 = 2.1765803e-9;
            const double root32 = 3.7393792e-7, root52 = 1.1428639e-7;

            m_irez = 0;
            // Resonance class from m_no in rad/min. Example: m_no ≈ 0.004375 (a 1436-minute
            // period) gives 1, and about 0.008727 (2 rev/day) with e >= 0.5 gives 2. Anything else
            // stays 0.
            if (nm < 0.0052359877 && nm > 0.0034906585)
                m_irez = 1;
            if (nm >= 8.26e-3 && nm <= 9.24e-3 && em >= 0.5)
                m_irez = 2;

            // Within 5.2359877e-2 rad of 0 or π, the node terms are zeroed, since they would later
            // be divided by a tiny sin i.
            bool nearEquatorial = m_inclo < 5.2359877e-2 || m_inclo > Math.PI - 5.2359877e-2;
            double ses = s1[0] * zns * s5[0];
            double sis = s2[0] * zns * (z11[0] + z13[0]);
            double sls = -zns * s3[0] * (z1[0] + z3[0] - 14.0 - 6.0 * emsq);
            double sghs = s4[0] * zns * (z31[0] + z33[0] - 6.0);
            double shs = nearEquatorial ? 0.0 : -zns * s2[0] * (z21[0] + z23[0]);
            // Dividing by sin i is skipped at exactly zero inclination.
            if (sinim != 0.0)
                shs = shs / sinim;
            double sgs = sghs - cosim * shs;

            // Total secular rates from sun and moon. DeepSpaceSecular applies them linearly in t.
            m_dedt = ses + s1[1] * znl * s5[1];
            m_didt = sis + s2[1] * znl * (z11[1] + z13[1]);
            m_dmdt = sls - znl * s3[1] * (z1[1] + z3[1] - 14.0 - 6.0 * emsq);
            double sghl = s4[1] * znl * (z31[1] + z33[1] - 6.0);
            double shll = nearEquatorial ? 0.0 : -znl * s2[1] * (z21[1] + z23[1]);
            m_domdt = sgs + sghl;
            m_dnodt = shs;
            // The lunar node term is converted into node and perigee rates only when sin i is
            // nonzero.
            if (sinim != 0.0)
            {
                m_domdt = m_domdt - cosim / sinim * shll;
                m_dnodt = m_dnodt + shll / sinim;
            }

            // Without resonance, the d, del, m_xlamo and m_xfact fields stay zero, and
            // DeepSpaceSecular returns before using them.
            if (m_irez == 0)
                return;

            double theta = m_gsto;
            // aonv is 1 / a in earth radii.
            double aonv = Math.Pow(nm / s_xke, TwoThirds);
            if (m_irez == 2)
            {
                // Half-day (12 hour) geopotential resonance.
                double cosisq = cosim * cosim;
                // Resets em and emsq to the epoch values, which are the same numbers as above.
                em = m_ecco;
                emsq = eccsq;
                double eoc = em * emsq;
                double g201 = -0.306 - (em - 0.64) * 0.440;
                double g211, g310, g322, g410, g422, g520, g533, g521, g532;
                // Eccentricity polynomials chosen piecewise: breaks at 0.65 for most terms, at
                // 0.715 for g520 and at 0.7 for g533, g521 and g532.
                if (em <= 0.65)
                {
                    g211 = 3.616 - 13.2470 * em + 16.2900 * emsq;
                    g310 = -19.302 + 117.3900 * em - 228.4190 * emsq + 156.5910 * eoc;
                    g322 = -18.9068 + 109.7927 * em - 214.6334 * emsq + 146.5816 * eoc;
                    g410 = -41.122 + 242.6940 * em - 471.0940 * emsq + 313.9530 * eoc;
                    g422 = -146.407 + 841.8800 * em - 1629.014 * emsq + 1083.4350 * eoc;
                    g520 = -532.114 + 3017.977 * em - 5740.032 * emsq + 3708.2760 * eoc;
                }
                else
                {
                    g211 = -72.099 + 331.819 * em - 508.738 * emsq + 266.724 * eoc;
                    g310 = -346.844 + 1582.851 * em - 2415.925 * emsq + 1246.113 * eoc;
                    g322 = -342.585 + 1554.908 * em - 2366.899 * emsq + 1215.972 * eoc;
                    g410 = -1052.797 + 4758.686 * em - 7193.992 * emsq + 3651.957 * eoc;
                    g422 = -3581.690 + 16178.110 * em - 24462.770 * emsq + 12422.520 * eoc;
                    g520 = em > 0.715
                        ? -5149.66 + 29936.92 * em - 54087.36 * emsq + 31324.56 * eoc
                        : 1464.74 - 4664.75 * em + 3763.64 * emsq;
                }
                if (em < 0.7)
                {
                    g533 = -919.22770 + 4988.6100 * em - 9064.7700 * emsq + 5542.21 * eoc;
                    g521 = -822.71072 + 4568.6173 * em - 8491.4146 * emsq + 5337.524 * eoc;
                    g532 = -853.66600 + 4690.2500 * em - 8624.7700 * emsq + 5341.4 * eoc;
                }
                else
                {
                    g533 = -37995.780 + 161616.52 * em - 229838.20 * emsq + 109377.94 * eoc;
                    g521 = -51752.104 + 218913.95 * em - 309468.16 * emsq + 146349.42 * eoc;
                    g532 = -40023.880 + 170470.89 * em - 242699.48 * emsq + 115605.82 * eoc;
                }

                double sini2 = sinim * sinim;
                double f220 = 0.75 * (1.0 + 2.0 * cosim + cosisq);
                double f221 = 1.5 * sini2;
                double f321 = 1.875 * sinim * (1.0 - 2.0 * cosim - 3.0 * cosisq);
                double f322 = -1.875 * sinim * (1.0 + 2.0 * cosim - 3.0 * cosisq);
                double f441 = 35.0 * sini2 * f220;
                double f442 = 39.3750 * sini2 * sini2;
                double f522 = 9.84375 * sinim * (sini2 * (1.0 - 2.0 * cosim - 5.0 * cosisq) +
                              0.33333333 * (-2.0 + 4.0 * cosim + 6.0 * cosisq));
                double f523 = sinim * (4.92187512 * sini2 * (-2.0 - 4.0 * cosim + 10.0 * cosisq) +
                              6.56250012 * (1.0 + 2.0 * cosim - 3.0 * cosisq));
                double f542 = 29.53125 * sinim * (2.0 - 8.0 * cosim + cosisq * (-12.0 + 8.0 * cosim + 10.0 * cosisq));
                double f543 = 29.53125 * sinim * (-2.0 - 8.0 * cosim + cosisq * (12.0 + 8.0 * cosim - 10.0 * cosisq));

                double xno2 = nm * nm;
                double ainv2 = aonv * aonv;
                // Each group scales with n² · aonv^k. temp1 gains one factor of aonv before the
                // next group.
                double temp1 = 3.0 * xno2 * ainv2;
                double temp = temp1 * root22;
                m_d2201 = temp * f220 * g201;
                m_d2211 = temp * f221 * g211;
                temp1 = temp1 * aonv;
                temp = temp1 * root32;
                m_d3210 = temp * f321 * g310;
                m_d3222 = temp * f322 * g322;
                temp1 = temp1 * aonv;
                temp = 2.0 * temp1 * root44;
                m_d4410 = temp * f441 * g410;
                m_d4422 = temp * f442 * g422;
                temp1 = temp1 * aonv;
                temp = temp1 * root52;
                m_d5220 = temp * f522 * g520;
                m_d5232 = temp * f523 * g532;
                temp = 2.0 * temp1 * root54;
                m_d5421 = temp * f542 * g521;
                m_d5433 = temp * f543 * g533;
                // Resonant longitude at epoch, M + 2Ω − 2θ. m_xfact is its rate apart from the
                // integrated mean motion, since the loop uses xldot = xni + m_xfact.
                m_xlamo = (m_mo + m_nodeo + m_nodeo - theta - theta) % TwoPi;
                m_xfact = m_mdot + m_dmdt + 2.0 * (m_nodedot + m_dnodt - EarthRotationPerMinute) - m_no;
            }
            else
            {
                // Synchronous (one day) resonance.
                double g200 = 1.0 + emsq * (-2.5 + 0.8125 * emsq);
                // Synchronous-resonance eccentricity and inclination factors.
                double g310 = 1.0 + 2.0 * emsq;
                double g300 = 1.0 + emsq * (-6.0 + 6.60937 * emsq);
                double f220 = 0.75 * (1.0 + cosim) * (1.0 + cosim);
                double f311 = 0.9375 * sinim * sinim * (1.0 + 3.0 * cosim) - 0.75 * (1.0 + cosim);
                double f330 = 1.0 + cosim;
                f330 = 1.875 * f330 * f330 * f330;
                double del1 = 3.0 * nm * nm * aonv * aonv;
                m_del2 = 2.0 * del1 * f220 * g200 * q22;
                m_del3 = 3.0 * del1 * f330 * g300 * q33 * aonv;
                m_del1 = del1 * f311 * g310 * q31 * aonv;
                // Synchronous resonant longitude, M + Ω + ω − θ.
                m_xlamo = (m_mo + m_nodeo + m_argpo - theta) % TwoPi;
                m_xfact = m_mdot + xpidot - EarthRotationPerMinute + m_dmdt + m_domdt + m_dnodt - m_no;
            }
        }

        /// <summary>
        /// Deep-space secular effects and the resonance integration (dspace), from the epoch each call.
        /// </summary>
        private void DeepSpaceSecular(double t, ref double em, ref double argpm, ref double inclm, ref double mm,
                                      ref double nodem, ref double nm)
        {
            // Resonance phase angles used by the integration below.
            const double fasx2 = 0.13130908, fasx4 = 2.8843198, fasx6 = 0.37448087;
            const double g22 = 5.7686396, g32 = 0.95240898, g44 = 1.8014998, g52 = 1.0508330, g54 = 4.4108898;
            // step2 is 720² / 2, the second-order Taylor factor for a 720-minute step.
            const double stepp = 720.0, stepn = -720.0, step2 = 259200.0;

            // Current sidereal angle, needed to turn the resonant longitude back into a mean
            // anomaly.
            double theta = (m_gsto + t * EarthRotationPerMinute) % TwoPi;
            // Linear lunar-solar secular rates are applied for every deep-space orbit before the
            // resonance check.
            em = em + m_dedt * t;
            inclm = inclm + m_didt * t;
            argpm = argpm + m_domdt * t;
            nodem = nodem + m_dnodt * t;
            mm = mm + m_dmdt * t;

            if (m_irez == 0)
                return;

            // The integration state is local and restarts from the epoch on every call. The work
            // grows with |t|, and no state is carried between calls.
            double atime = 0.0, xni = m_no, xli = m_xlamo;
            // Steps go backward for negative t.
            double delt = t > 0.0 ? stepp : stepn;
            double xndt, xldot, xnddt, ft;
            while (true)
            {
                if (m_irez != 2)
                {
                    xndt = m_del1 * Math.Sin(xli - fasx2) + m_del2 * Math.Sin(2.0 * (xli - fasx4)) +
                           m_del3 * Math.Sin(3.0 * (xli - fasx6));
                    xldot = xni + m_xfact;
                    xnddt = m_del1 * Math.Cos(xli - fasx2) + 2.0 * m_del2 * Math.Cos(2.0 * (xli - fasx4)) +
                            3.0 * m_del3 * Math.Cos(3.0 * (xli - fasx6));
                    xnddt = xnddt * xldot;
                }
                else
                {
                    // The half-day terms need the argument of perigee at the integration time, so
                    // it is advanced with m_argpdot.
                    double xomi = m_argpo + m_argpdot * atime;
                    double x2omi = xomi + xomi;
                    double x2li = xli + xli;
                    xndt = m_d2201 * Math.Sin(x2omi + xli - g22) + m_d2211 * Math.Sin(xli - g22) +
                           m_d3210 * Math.Sin(xomi + xli - g32) + m_d3222 * Math.Sin(-xomi + xli - g32) +
                           m_d4410 * Math.Sin(x2omi + x2li - g44) + m_d4422 * Math.Sin(x2li - g44) +
                           m_d5220 * Math.Sin(xomi + xli - g52) + m_d5232 * Math.Sin(-xomi + xli - g52) +
                           m_d5421 * Math.Sin(xomi + x2li - g54) + m_d5433 * Math.Sin(-xomi + x2li - g54);
                    xldot = xni + m_xfact;
                    xnddt = m_d2201 * Math.Cos(x2omi + xli - g22) + m_d2211 * Math.Cos(xli - g22) +
                            m_d3210 * Math.Cos(xomi + xli - g32) + m_d3222 * Math.Cos(-xomi + xli - g32) +
                            m_d5220 * Math.Cos(xomi + xli - g52) + m_d5232 * Math.Cos(-xomi + xli - g52) +
                            2.0 * (m_d4410 * Math.Cos(x2omi + x2li - g44) + m_d4422 * Math.Cos(x2li - g44) +
                                   m_d5421 * Math.Cos(xomi + x2li - g54) + m_d5433 * Math.Cos(-xomi + x2li - g54));
                    xnddt = xnddt * xldot;
                }

                // Example: t = 2000 takes steps to 720 and 1440, then finishes with ft = 560
                // because 2000 − 1440 < 720.
                if (Math.Abs(t - atime) < stepp)
                {
                    ft = t - atime;
                    break;
                }

                // Second-order Taylor step for longitude and mean motion.
                xli = xli + xldot * delt + xndt * step2;
                xni = xni + xndt * delt + xnddt * step2;
                atime = atime + delt;
            }

            // Finishes the partial step ft with the same Taylor form.
            nm = xni + xndt * ft + xnddt * ft * ft * 0.5;
            double xl = xli + xldot * ft + xndt * ft * ft * 0.5;
            // Undoes the resonant longitude definition: M = xl − 2Ω + 2θ for the half-day case,
            // and M = xl − Ω − ω + θ for the synchronous case.
            if (m_irez != 1)
                mm = xl - 2.0 * nodem + 2.0 * theta;
            else
                mm = xl - nodem - argpm + theta;
        }

        /// <summary>
        /// Lunar-solar periodics (dpper), with the Lyddane modification at low inclination.
        /// </summary>
        private void DeepSpacePeriodics(double t, ref double ep, ref double inclp, ref double nodep, ref double argpp, ref double mp)
        {
            // Evaluates the solar and then the lunar periodic terms at time t from the epoch
            // angles m_zmos and m_zmol.
            const double zns = 1.19459e-5, zes = 0.01675, znl = 1.5835218e-4, zel = 0.05490;

            double zm = m_zmos + zns * t;
            // zf corrects the mean anomaly by 2e sin M, using the fixed eccentricity zes (zel for
            // the moon).
            double zf = zm + 2.0 * zes * Math.Sin(zm);
            double sinzf = Math.Sin(zf);
            double f2 = 0.5 * sinzf * sinzf - 0.25;
            double f3 = -0.5 * sinzf * Math.Cos(zf);
            double ses = m_se2 * f2 + m_se3 * f3;
            double sis = m_si2 * f2 + m_si3 * f3;
            double sls = m_sl2 * f2 + m_sl3 * f3 + m_sl4 * sinzf;
            double sghs = m_sgh2 * f2 + m_sgh3 * f3 + m_sgh4 * sinzf;
            double shs = m_sh2 * f2 + m_sh3 * f3;

            zm = m_zmol + znl * t;
            zf = zm + 2.0 * zel * Math.Sin(zm);
            sinzf = Math.Sin(zf);
            f2 = 0.5 * sinzf * sinzf - 0.25;
            f3 = -0.5 * sinzf * Math.Cos(zf);
            double sel = m_ee2 * f2 + m_e3 * f3;
            double sil = m_xi2 * f2 + m_xi3 * f3;
            double sll = m_xl2 * f2 + m_xl3 * f3 + m_xl4 * sinzf;
            double sghl = m_xgh2 * f2 + m_xgh3 * f3 + m_xgh4 * sinzf;
            double shll = m_xh2 * f2 + m_xh3 * f3;

            // Sun and moon periodics are added together before they change the elements.
            double pe = ses + sel;
            double pinc = sis + sil;
            double pl = sls + sll;
            double pgh = sghs + sghl;
            double ph = shs + shll;

            inclp = inclp + pinc;
            ep = ep + pe;
            double sinip = Math.Sin(inclp), cosip = Math.Cos(inclp);
            // From 0.2 rad up, node and perigee change directly through division by sin i. Below
            // 0.2 rad, they are recovered from the components sin i sin Ω and sin i cos Ω, which
            // avoids that division.
            if (inclp >= 0.2)
            {
                ph = ph / sinip;
                pgh = pgh - cosip * ph;
                argpp = argpp + pgh;
                nodep = nodep + ph;
                mp = mp + pl;
            }
            else
            {
                double sinop = Math.Sin(nodep), cosop = Math.Cos(nodep);
                double alfdp = sinip * sinop;
                double betdp = sinip * cosop;
                double dalf = ph * cosop + pinc * cosip * sinop;
                double dbet = -ph * sinop + pinc * cosip * cosop;
                alfdp = alfdp + dalf;
                betdp = betdp + dbet;
                // The node is reduced before it enters xls, so xls and the new node use the same
                // angle range.
                nodep = nodep % TwoPi;
                double xls = mp + argpp + cosip * nodep;
                double dls = pl + pgh - pinc * nodep * sinip;
                xls = xls + dls;
                double xnoh = nodep;
                // New node from the perturbed components.
                nodep = Math.Atan2(alfdp, betdp);
                // Keeps the new node within π of the previous one, so a 2π jump does not corrupt
                // argpp.
                if (Math.Abs(xnoh - nodep) > Math.PI)
                    nodep = nodep < xnoh ? nodep + TwoPi : nodep - TwoPi;
                mp = mp + pl;
                // The argument of perigee is taken from the perturbed total longitude, so the sum
                // M + ω + Ω cos i is preserved.
                argpp = xls - mp - cosip * nodep;
            }
        }

        #endregion
    }
}
