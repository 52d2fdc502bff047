/*
 * Unit tests that check the astrodynamics library against published reference values, round trips
 * and inputs built so that the answer is known exactly. Each test builds its input with the
 * library's own conversions or with closed-form two-body formulas, calls one routine, and compares
 * the result to a stated number of decimal places or inside a range. The tests share only
 * constants. The culture test changes the thread's culture and restores it in a finally block, so
 * later tests on that thread are not affected.
 */
using System;
using Basic_Astrodynamics;
using Mytest;
using VALLELOR.Foundation.Time;
using Xunit;

namespace VALLELOR.Tests
{
    public class BasicAstrodynamicsTests
    {
        /// <summary>
        /// About 206264.8 arcseconds per radian; it turns a difference of angles in radians into
        /// arcseconds.
        /// </summary>
        const double ArcsecPerRad = 180 * 3600 / Math.PI;

        [Fact]
        public void NutationAndSiderealTimeMatchTheIauReferenceValues()
        {
            // Nutation matrix in row-major order; every element is compared to 14 decimal places.
            double[,] expected =
            {
                { 0.9999999999534999268, 0.8847935789636432161e-5, 0.3835906502164019142e-5 },
                { -0.8847780042583435924e-5, 0.9999999991366569963, -0.4060052702727130809e-4 },
                { -0.3836265729708478796e-5, 0.4060049308612638555e-4, 0.9999999991684415129 },
            };
            // The same argument, 53736.0, is passed as an MJD to every routine in this test, so
            // all the values refer to one instant.
            Matrix N = TimeAngle.Nutation_Matrix_IAU1980(53736.0);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    Assert.Equal(expected[i, j], N[i, j], 14);
            // GMST and GST94 are in radians. Their expected values differ by about 8.846e-6 rad,
            // roughly 1.82 arcseconds. That difference is the equation of the equinoxes that GST
            // adds to GMST.
            Assert.Equal(1.754174981860675096, new Time(53736.0).GMST(), 12);
            Assert.Equal(1.754166136020645203, TimeAngle.iau_GST94(53736.0), 12);
            // GAST leaves out the two IAU 1994 terms in the Moon's node (at most 0.0027").
            Assert.InRange((TimeAngle.iau_GST94(53736.0) - TimeAngle.GAST(53736.0)) * ArcsecPerRad, -0.00275, 0.00275);
        }

        // A star at J2000 (α 41.054063°, δ 49.227750°) precessed to JD 2462088.69.
        [Fact]
        public void PrecessionCarriesAJ2000DirectionToTheMeanEquatorOfDate()
        {
            // The degrees are converted to radians, and then u = (cos δ cos α, cos δ sin α, sin δ)
            // is the unit direction vector in J2000.
            double a0 = 41.054063 * Math.PI / 180, d0 = 49.227750 * Math.PI / 180;
            Matrix u = new Matrix(new double[] { Math.Cos(d0) * Math.Cos(a0), Math.Cos(d0) * Math.Sin(a0), Math.Sin(d0) });
            Matrix mean = new Matrix(3, 1);
            // 62088.19 is the MJD of JD 2462088.69, since MJD = JD − 2400000.5.
            ICRS.J2000_2_MeanOfDate(u, 62088.19, ref mean);
            // Atan2 gives α in (−180°, 180°]. The expected value is positive, so no wrap is
            // needed. Asin gives δ because precession is a rotation and leaves the vector at unit
            // length.
            Assert.Equal(41.547214, Math.Atan2(mean[1, 0], mean[0, 0]) * 180 / Math.PI, 5);
            Assert.Equal(49.348483, Math.Asin(mean[2, 0]) * 180 / Math.PI, 5);

            // Two round trips follow: mean of date back to J2000, and J2000 through TEME of date
            // and back. Each must return u to 12 decimals.
            Matrix back = new Matrix(3, 1);
            ICRS.MeanOfDate_2_J2000(mean, 62088.19, ref back);
            Matrix teme = new Matrix(3, 1), j2000 = new Matrix(3, 1);
            ICRS.J2000_2_TEMEofDate(u, 62088.19, ref teme);
            ICRS.TEMEofDate_2_J2000(teme, 62088.19, ref j2000);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(u[i, 0], back[i, 0], 12);
                Assert.Equal(u[i, 0], j2000[i, 0], 12);
            }
        }

        // Kepler elements in J2000 → TLE lines → SGP4 at the epoch → the same state in TEME.
        [Fact]
        public void KeplerJ2000ElementsGiveTleLinesThatReproduceTheState()
        {
            const double deg = Math.PI / 180;
            double mjd = 60000.25;
            // Slot 0 is the epoch MJD and slot 1 is a in metres. The angles here are in degrees;
            // the Kepler2RV call below converts slots 3, 4, 5 and 7 to radians. Slot 3 is the
            // inclination checked below, and slot 7 is the mean anomaly.
            double[] kep = { mjd, 6778137.0, 0.001, 51.6, 100.0, 30.0, 0, 45.0 };
            string l1 = "", l2 = "";
            TLE_Computer.Kepler_J20002TLE(kep, ref l1, ref l2);

            TLE_Orbit tle = new TLE_Orbit("TEST", l1, l2);
            // Six decimals of a day is about 0.09 s, so the epoch must survive being written into
            // the line and read back.
            Assert.Equal(mjd, tle.Epoch_UTCG.Mjd, 6);
            // The ±0.3° band allows for the inclination changing as the element set moves from
            // J2000 to the TEME frame.
            Assert.InRange(tle.Inclination_Degree, 51.3, 51.9);

            double[] rv = new double[7];
            Orbit_Computer.Kepler2RV(new double[] { mjd, kep[1], kep[2], kep[3] * deg, kep[4] * deg, kep[5] * deg, 0, kep[7] * deg }, ref rv);
            Matrix teme = new Matrix(3, 1);
            // The frame rotation takes TT, so the UTC epoch is converted before the J2000 state is
            // turned into TEME.
            ICRS.J2000_2_TEMEofDate(new Matrix(new double[] { rv[1], rv[2], rv[3] }), Time.UTC2TT_Mjd(mjd), ref teme);
            // getPosition takes minutes from the epoch, so 0 gives the SGP4 state at the epoch
            // itself. It must lie within 50 m of the two-body state converted to TEME.
            Earth_Centered_Inertial p = tle.getPosition(0);
            double d = 0;
            for (int i = 0; i < 3; i++) d += (p.Position[i] - teme[i, 0]) * (p.Position[i] - teme[i, 0]);
            Assert.InRange(Math.Sqrt(d), 0, 50);
            // A period under 225 minutes takes the near-earth theory.
            Assert.True(tle.Period_Sec_NGPP < 225 * 60);
        }

        [Fact]
        public void WeightedRegressionRecoversAnExactLinearLaw()
        {
            double[,] X = new double[6, 2];
            double[] Y = new double[6], W = new double[6];
            // The data lie exactly on Y = 2 − 0.5k, for example Y = 0 at k = 4. The weights 1 to 6
            // therefore cannot move the fit: C must be (2, −0.5) and the residual deviation 0.
            for (int k = 0; k < 6; k++)
            {
                X[k, 0] = 1; X[k, 1] = k;
                Y[k] = 2 - 0.5 * k;
                W[k] = 1 + k;
            }
            Linear_Regression L = new Linear_Regression();
            Assert.True(L.Regress(Y, X, W));
            Assert.Equal(2, L.C[0], 10);
            Assert.Equal(-0.5, L.C[1], 10);
            Assert.Equal(0, L.StandardDeviation, 10);
            // Two unknowns need more than two observations.
            Assert.False(new Linear_Regression().Regress(new double[] { 1, 2 }, new double[,] { { 1, 0 }, { 1, 1 } }, new double[] { 1, 1 }));
        }

        /// <summary>
        /// These are standard two-line element lines for catalog number 25544. The B* field
        /// "-11606-4" reads as −0.11606e-4, which is −1.1606e-5, as the culture test expects.
        /// </summary>
        const string IssLine1 = "1 25544U 98067A   08264.51782528 -.00002182  00000-0 -11606-4 0  2927";
        const string IssLine2 = "2 25544  51.6416 247.4627 0006703 130.5360 325.0288 15.72125391563537";

        // One day of a low orbit over a mid-latitude site: a few passes, every sample inside the limits.
        [Fact]
        public void ForecastFindsThePassesOfALowOrbitInsideTheLimits()
        {
            const double deg = Math.PI / 180;
            // Latitude 40° and longitude 116°, both in radians, with a height of 50 m.
            Facility site = new Facility(40 * deg, 116 * deg, 50);
            TLE tle = new TLE("ISS", IssLine1, IssLine2);
            JulianDate start = new JulianDate(new DateTime(2008, 9, 20, 12, 0, 0));
            JulianDate stop = new JulianDate(new DateTime(2008, 9, 21, 12, 0, 0));
            // The limits come in min/max pairs: azimuth 0–360°, elevation 10–90° and range 0–2.5e6
            // m. The elevation and range limits are checked per sample below, in radians and
            // metres.
            double[] range = { 0, 360, 10, 90, 0, 2.5e6 };
            // The step Duration(0, 20) is 20 s, which is why successive samples must be 20/86400 ≈
            // 2.3148e-4 day apart.
            Forecast_VALLELOR f = new Forecast_VALLELOR(site, tle, range, start, stop, new Duration(0, 20));
            f.Forecast_VALLELOR_Aer();

            // Over 24 hours a low orbit seen from this site is expected to give between 2 and 8
            // passes.
            Assert.InRange(f.Count_TIC, 2, 8);
            Assert.Equal(f.Count_TIC, f.Detail_Dot.Count);
            for (int k = 0; k < f.Count_TIC; k++)
            {
                Aer_List_Facility_Arc arc = f.Detail_Dot[k];
                Assert.Equal(25544, arc.Satellite_Catalog_Number);
                for (int j = 0; j < arc.Count; j++)
                {
                    Assert.InRange(arc.Aer_List[j].Elevation_Rad, 10 * deg, 90 * deg);
                    Assert.InRange(arc.Aer_List[j].Range_Metre, 0, 2.5e6);
                    if (j > 0) Assert.Equal(20.0 / 86400, arc.Aer_List[j].Mjd_UTCG - arc.Aer_List[j - 1].Mjd_UTCG, 6);
                }
                // Passes are maximal runs: the next one starts more than one step later.
                if (k > 0) Assert.True(arc.Start_Mjd_UTCG - f.Detail_Dot[k - 1].Stop_Mjd_UTCG > 30.0 / 86400);
            }
        }

        [Fact]
        public void Xyz2AerAgreesWithTheEarthFixedLookAngles()
        {
            // The look angles are known: azimuth 1.1 rad, elevation 0.4 rad and range 1.2e6 m.
            // They are turned into an Earth-fixed point and then into J2000, so Xyz2Aer must
            // recover them.
            double[] lla = { 40 * Math.PI / 180, 116 * Math.PI / 180, 50 };
            double mjd = 60000.25;
            double[] aer = { 1.1, 0.4, 1.2e6 };
            double[] ecef = new double[3], j2000 = new double[3];
            ITRS.Aer_Facility2ECEF(aer, lla, ref ecef);
            ICRS.ECEF_PolarWandering_2_J2000(ecef, mjd, ref j2000);

            double[] got = new double[3];
            // The state array is {MJD, x, y, z, vx, vy, vz}. The velocity is arbitrary because
            // only the look angles are compared: the angles to 9 decimals and the range to 4
            // decimals, which is 0.1 mm.
            Forecast.Xyz2Aer(new double[] { mjd, j2000[0], j2000[1], j2000[2], 7000, 0, 0 }, lla, mjd, ref got);
            double[] expected = new double[3];
            ITRS.ECEF2Aer_Facility(ecef, lla, ref expected);
            // This checks the Earth-fixed conversion itself: the azimuth of the AER→ECEF→AER round
            // trip.
            Assert.Equal(aer[0], expected[0], 9);
            for (int i = 0; i < 2; i++) Assert.Equal(expected[i], got[i], 9);
            Assert.Equal(expected[2], got[2], 4);
        }

        [Fact]
        public void Interp1InterpolatesLinearlyBetweenTheBracketingPoints()
        {
            double[] X = { 0, 1, 3 }, Y = { 0, 10, 40 };
            // x = 2 lies between (1, 10) and (3, 40), so the result is 10 + (2 − 1)/(3 − 1)·30 =
            // 25. At x = 3, the last point, the result is exactly 40.
            Assert.Equal(25, Mathematical.interp1(X, Y, 2, "linear"), 12);
            Assert.Equal(40, Mathematical.interp1(X, Y, 3, "linear"), 12);
        }

        [Fact]
        public void Interp2ServesTheLastGridValueFromTheLastCell()
        {
            double[] X = { 0, 1, 2 }, Y = { 0, 10, 20 };
            // V = X + Y is linear in each axis, so bilinear interpolation is exact. (2, 15) gives
            // 17 and (1.5, 20) gives 21.5, both taken on the last grid row or column.
            double[,] V = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++) V[i, j] = X[i] + Y[j];
            Assert.Equal(17, Mathematical.interp2(X, Y, V, 2, 15), 12);
            Assert.Equal(21.5, Mathematical.interp2(X, Y, V, 1.5, 20), 12);
        }

        // y = 3 + 2x is fitted exactly: the rejection pass must keep every point.
        [Fact]
        public void PolyfitWithRejectionKeepsAnExactFit()
        {
            double[] a = new double[3];
            // Five points on y = 3 + 2x with three coefficients. The expected array holds them by
            // ascending power, {3, 2, 0}, and is compared exactly.
            Mathematical.Polyfit(new double[] { -2, -1, 0, 1, 2 }, new double[] { -1, 1, 3, 5, 7 }, 5, a, 3, true);
            Assert.Equal(new double[] { 3, 2, 0 }, a);
        }

        /// <summary>
        /// Diagonal start covariance: variance 100 for position, 1 for velocity and 0.01 for
        /// acceleration.
        /// </summary>
        static readonly double[,] P0 = { { 100, 0, 0 }, { 0, 1, 0 }, { 0, 0, 0.01 } };

        // One second on: the predicted position variance is 100 + 1 + 0.01/4.
        [Fact]
        public void KalmanFilterKeepsThePredictedCovarianceForARejectedObservation()
        {
            double[,] P2 = null;
            double[] X2 = null;
            double t2 = 0;
            // With dt = 1 s, the position variance of F·P0·Fᵀ, where F's first row is (1, dt,
            // dt²/2), is 100 + 1·1 + 0.01·(1/2)² = 101.0025. X2[0] stays exactly 0, so the
            // observation changed nothing.
            Mathematical.Kalman_Filter(0, 100, 1e6, 1.0 / 86400, P0, new double[3], 0, ref P2, ref X2, ref t2);
            Assert.Equal(0, X2[0]);
            Assert.Equal(101.0025, P2[0, 0], 9);
        }

        // Seen straight up from the pole at range 0 only the range sigma counts, and along Z.
        [Fact]
        public void KalmanFromAFacilityUsesTheCallersSigma()
        {
            // These are the per-component sigmas for azimuth, elevation and range. The assertion
            // below checks that Kalman leaves them unchanged.
            Matrix Sigma = new Matrix(new double[] { 1e-5, 1e-5, 1 });
            Matrix P0m = new Matrix(P0), P21 = null, P22 = null, P23 = null, X2 = null;
            double t2 = 0;
            // The site is at the pole at height 0, with elevation π/2 and range 0, so the line of
            // sight is the Z axis and only the range sigma enters.
            Mathematical.Kalman(new Facility(Math.PI / 2, 0, 0), new Matrix(3, 1), Sigma, new Matrix(3, 1), new Matrix(new double[] { 0, Math.PI / 2, 0 }),
                1.0 / 86400, P0m, P0m, P0m, new Matrix(9, 1), 0, ref P21, ref P22, ref P23, ref X2, ref t2);
            Assert.Equal(1, Sigma[2, 0]);
            // A scalar update with predicted variance 101.0025 and σ² = 1 gives
            // 101.0025·1/(101.0025 + 1) ≈ 0.99020 on the Z position.
            Assert.Equal(101.0025 / 102.0025, P23[0, 0], 9);
        }

        // The ISS 100 min after its epoch: right ascension 29.5475° less GMST 1982 (211.2506°).
        [Fact]
        public void ToGeoGivesTheGeodeticPointOfTheStateAtItsDate()
        {
            // getPosition takes minutes after the epoch. Longitude 29.5475° − 211.2506° =
            // −181.7031°, which wraps to 178.2969°.
            Earth_Centered_Inertial p = new TLE_Orbit("ISS", IssLine1, IssLine2).getPosition(100);
            Cartesian_LLA g = p.toGeo();
            Assert.Equal(178.2969, g.Longitude_Rad * 180 / Math.PI, 3);
            Assert.Equal(p.Date.Mjd, g.Mjd_UTCG);
            // Back to Cartesian: the same height above the equator and distance from the axis.
            double[] f = Earth.Geodetic2Cartesian(new[] { g.Latitude_Rad, g.Longitude_Rad, g.Altitude_Metre });
            // Both checks allow ±1 m after the geodetic point is turned back into Cartesian
            // coordinates.
            Assert.InRange(f[2] - p.Position[2], -1, 1);
            Assert.InRange(Math.Sqrt(f[0] * f[0] + f[1] * f[1]) - Math.Sqrt(p.Position[0] * p.Position[0] + p.Position[1] * p.Position[1]), -1, 1);
        }

        // An equatorial orbit (a = 7000 km, e = 0.1, M = 0 at MJD 60000) that dips under the equator's radius.
        [Fact]
        public void AnalyticForecastFindsTheSurfaceCrossingsAndTheApogee()
        {
            // n is in radians per day because the tested times are MJDs; μ is in m³/s².
            double a = 7e6, e = 0.1, n = Math.Sqrt(3.986004356e14 / (a * a * a)) * 86400;
            double[] r0 = null, r1 = null, par = null;
            Trajectory.Analytic_YuBao(new double[] { 60000, a, e, 0, 0, 0, 0 }, ref r0, ref r1, ref par);
            // From r = a(1 − e cos E) = r_earth, cos E = (1 − r_earth/a)/e. r0 is the outward
            // crossing at M = E − e sin E, and r1 is the inward crossing at M = 2π − E + e sin E.
            double E = Math.Acos((1 - ConstantsCollection.r_earth / a) / e);
            Assert.Equal(60000 + (E - e * Math.Sin(E)) / n, r0[0], 9);
            Assert.Equal(60000 + (2 * Math.PI - E + e * Math.Sin(E)) / n, r1[0], 9);
            Assert.InRange(Math.Sqrt(r0[1] * r0[1] + r0[2] * r0[2] + r0[3] * r0[3]) - ConstantsCollection.r_earth, -1, 1);
            // The apogee comes at M = π, half a period after the start. Its height is a(1 + e) −
            // r_earth, which is 7.7e6 m less the radius.
            Assert.Equal(60000 + Math.PI / n, par[2], 9);
            Assert.InRange(par[3] - (a * (1 + e) - ConstantsCollection.r_earth), -1, 1);
        }

        [Fact]
        public void SatelliteElementsScaleOnlyTheLengthsToEarthRadii()
        {
            double Re = 6378137.0, a = 7e6, e = 0.1;
            double[] rv = new double[7], ele = null;
            Orbit_Computer.Kepler2RV(new double[] { 60000, a, e, 0.9, 0.5, 0.3, 0, 1 }, ref rv);
            // Positions are divided by Re and velocities by Re/EarthConstant.T, giving the
            // dimensionless state GetEle_Kepler_Sat reads.
            for (int i = 1; i < 7; i++) rv[i] /= i < 4 ? Re : Re / EarthConstant.T;
            Orbit_Computer.GetEle_Kepler_Sat(60000, new[] { rv[1], rv[2], rv[3], rv[4], rv[5], rv[6] }, ref ele);
            // Slot 7 is the mean anomaly and, being an angle, is unscaled, so it comes back as 1.
            // Perigee and apogee come out in Earth radii: 6.3e6/6378137 ≈ 0.98775 and
            // 7.7e6/6378137 ≈ 1.20725.
            Assert.Equal(1, ele[7], 9);
            Assert.Equal(a * (1 - e) / Re, ele[8], 9);
            Assert.Equal(a * (1 + e) / Re, ele[9], 9);
        }

        // Lagrange f and g in metres and seconds carry a state 600 s along the orbit: r = f·r0 + g·v0.
        [Fact]
        public void SiUnitFgCoefficientsCarryTheStateAlongTheOrbit()
        {
            // Here n is in rad/s, so advancing the mean anomaly by n·600 gives the true state 600
            // s later. f·r0 + g·v0 must match it within 1 mm per axis.
            double a = 7e6, e = 0.1, n = Math.Sqrt(3.986004356e14 / (a * a * a)), f = 0, g = 0;
            double[] rv0 = new double[7], rv1 = new double[7];
            Orbit_Computer.Kepler2RV(new double[] { 60000, a, e, 0.9, 0.5, 0.3, 0, 1.0 }, ref rv0);
            Orbit_Computer.Kepler2RV(new double[] { 60000, a, e, 0.9, 0.5, 0.3, 0, 1.0 + n * 600 }, ref rv1);
            double r0 = Math.Sqrt(rv0[1] * rv0[1] + rv0[2] * rv0[2] + rv0[3] * rv0[3]);
            double r0v0 = rv0[1] * rv0[4] + rv0[2] * rv0[5] + rv0[3] * rv0[6];
            Orbit_Computer.Get_fg(a, r0, r0v0, 600, ref f, ref g);
            for (int i = 1; i < 4; i++)
                Assert.InRange(f * rv0[i] + g * rv0[i + 3] - rv1[i], -1e-3, 1e-3);
        }

        // Slot 6 is the true anomaly: the state is the one at that point of the conic, r = a(1 - e²)/(1 + e cos f).
        [Fact]
        public void GeodeticStateRoutineReadsSlotSixAsTheTrueAnomaly()
        {
            double a = 7e6, e = 0.1, f = 1.0, ut1 = 0;
            // Slot 7 is derived from slot 6, so the two anomalies describe the same point. With f
            // = 1 rad the radius is 7e6·0.99/(1 + 0.1·cos 1) ≈ 6574.76 km.
            double[] ele = { 60000, a, e, 0.9, 0.5, 0.3, f, Orbit_Computer.True_Anomaly2Mean_Anomaly(e, f) };
            Matrix R = null, V = null, R2 = null, V2 = null;
            Orbit_Computer.GetLLA_WGS84(ele, ref ut1, ref R, ref V);
            Assert.Equal(a * (1 - e * e) / (1 + e * Math.Cos(f)), R.Module(0), 4);
            // Kepler2RV on the same elements is the reference. Positions are compared to 4
            // decimals and velocities to 6.
            Orbit_Computer.Kepler2RV(ele, ref R2, ref V2);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(R2[i, 0], R[i, 0], 4);
                Assert.Equal(V2[i, 0], V[i, 0], 6);
            }
        }

        // Two-body pass of a LEO (a = 7000 km, e = 0.02, M = 1.2 at the middle) over a site below it: 31 AER, 16 s apart.
        [Fact]
        public void OrbitDeterminationAveragesFromTheMeanAnomaly()
        {
            double a = 7e6, n = Math.Sqrt(3.986004356e14 / (a * a * a)), t0 = 60000.5;
            double[] rv = new double[7], ecef = new double[3], lla = new double[3], aer = new double[3];
            double[,] obs = new double[31, 4];
            // The k = −1 pass must come first. It places the site at the ground point under the
            // middle position (dt = 0), with its height set to 0, before any AER is computed.
            for (int k = -1; k < 31; k++)
            {
                // For k = 0 to 30, dt runs from −240 s to 240 s in 16 s steps, with k = 15 at the
                // middle.
                double dt = k < 0 ? 0 : (k - 15) * 16;
                Orbit_Computer.Kepler2RV(new double[] { t0, a, 0.02, 1.0, 0.5, 0.3, 0, 1.2 + n * dt }, ref rv);
                ICRS.TrueOfDate2ECEF_PolarWandering(new[] { rv[1], rv[2], rv[3] }, t0 + dt / 86400, ref ecef);
                if (k < 0) { Earth.Cartesian2Geodetic(ecef, ref lla); lla[2] = 0; continue; }
                ITRS.ECEF2Aer_Facility(ecef, lla, ref aer);
                // The observation columns are MJD, azimuth in degrees, elevation in degrees and
                // range in kilometres.
                obs[k, 0] = t0 + dt / 86400;
                for (int j = 0; j < 2; j++) obs[k, j + 1] = aer[j] * 180 / Math.PI;
                obs[k, 3] = aer[2] / 1000;
            }
            double[] got = new Initial_Orbit_Determination_UVM(obs, 31, lla).ELEM;
            // The expected values are mean elements converted from the instantaneous set, with a
            // in Earth radii. They are compared with ELEM slots 1 to 6 to 6 decimals.
            double[] mean = Orbit_Computer.Ins2MeanKeplerEle(new[] { a / EarthConstant.R, 0.02, 1.0, 0.5, 0.3, 1.2 });
            for (int j = 0; j < 6; j++) Assert.Equal(mean[j], got[j + 1], 6);
        }

        [Fact]
        public void SettingOneFormOfTimeKeepsTheOthersInStep()
        {
            Time t = new Time(58849.5);
            t.Mjd = 58850.25;
            // JD = MJD + 2400000.5, so 58850.25 gives 2458850.75.
            Assert.Equal(2458850.75, t.JD);
            Assert.Equal(new DateTime(2020, 1, 2, 6, 0, 0), t.DateTime);
            t.DateTime = new DateTime(2020, 1, 3, 18, 0, 0);
            Assert.Equal(58851.75, t.Mjd);
            // JD 2458849.0 is MJD 58848.5, a half day, which sets the clock time to noon.
            t.JD = 2458849.0;
            Assert.Equal(new DateTime(2019, 12, 31, 12, 0, 0), t.DateTime);
            t.DateTime_Time64 = 200102060000000000;
            Assert.Equal(58850.25, t.Mjd);
        }

        [Fact]
        public void TleEpochRoundingUpToMidnightCarriesIntoTheNextDay()
        {
            TLE tle = new TLE(new double[] { 58849.999999996, 0, 0, 0, 50, 100, 0.001, 30, 40, 15 });
            // The epoch is 4e-9 day, about 0.35 ms, before midnight. Written to 8 decimals, its
            // fraction rounds to a whole day. The expected field carries that into the day number
            // and shows .00000000 instead of a fraction of 1.00000000.
            Assert.Equal("20002.00000000", tle.Line1.Substring(18, 14));
            Assert.Equal(58850.0, tle.Epoch_UTCG.Mjd, 9);
        }

        [Fact]
        public void TleExponentFieldsKeepAllMantissaDigits()
        {
            // "12345-8" reads as 0.12345e-8 = 1.2345e-9, and "28098-9" reads as 0.28098e-9 =
            // 2.8098e-10. All five mantissa digits must survive.
            TLE tle = new TLE("ISS", IssLine1.Replace(" 00000-0 -11606-4", " 12345-8  28098-9"), IssLine2);
            Assert.Equal(1.2345, tle.MeanMotionDt2 * 1e9, 12);
            Assert.Equal(2.8098, tle.BStarDragTerm * 1e10, 12);
        }

        // A comma-decimal culture must not change how the element set is read or written.
        [Fact]
        public void TleReadsAndWritesTheSameUnderACommaDecimalCulture()
        {
            var saved = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // The de-DE culture uses a comma as its decimal separator, so number parsing or
                // formatting that depends on the culture would break these values.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                TLE tle = new TLE("ISS", IssLine1, IssLine2);
                Assert.Equal(51.6416, tle.Inclination_Degree, 12);
                Assert.Equal(0.0006703, tle.Eccentricity, 12);
                Assert.Equal(15.72125391, tle.MeanMotion, 12);
                Assert.Equal(-1.1606e-5, tle.BStarDragTerm, 15);
                Assert.Equal(54729.51782528, tle.Epoch_UTCG.Mjd, 8);
                TLE made = new TLE(new double[] { 58849.25, -1.07e-6, 0, -6.7385e-5, 50.0071, 171.8168, 0.0011554, 133.3478, 35.3678, 12.44493275 });
                Assert.Equal("2 00000  50.0071 171.8168 0011554 133.3478  35.3678 12.44493275000000", made.Line2);
                Assert.Equal(-1.07e-6, made.MeanMotionDt1, 15);
                Assert.Equal(50.0071, made.Inclination_Degree, 12);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        // A point on the polar axis, 6400 km from the centre: latitude 90°, height above the polar radius.
        [Fact]
        public void GeodeticOfAPointOnThePolarAxis()
        {
            double lat = 0, lon = 0, alt = 0;
            // The point (0, 0, 6400 km) lies on the polar axis, so its height is measured from the
            // polar radius.
            Earth.Cartesian2Geodetic(0, 0, 6400000, ref lat, ref lon, ref alt);
            Assert.Equal(Math.PI / 2, lat, 12);
            Assert.Equal(6400000 - ConstantsCollection.r_earth_p, alt, 6);
        }

        [Fact]
        public void TwoByTwoMatrixInverts()
        {
            // The determinant is −2, so the inverse is (1/−2)·[[4, −2], [−3, 1]] = [[−2, 1], [1.5,
            // −0.5]]. This is compared exactly.
            Matrix inverse = new Matrix(new double[,] { { 1, 2 }, { 3, 4 } }).Invert();
            Assert.Equal(new[] { -2, 1, 1.5, -0.5 }, new[] { inverse[0, 0], inverse[0, 1], inverse[1, 0], inverse[1, 1] });
        }

        // A 10 s step forward and one back return to the start (0.5·g·h² is 400 m); the backward step is exact for a constant acceleration.
        [Fact]
        public void NumericalSolveStepForwardThenBackReturnsToTheStart()
        {
            Matrix R0 = new Matrix(new double[] { 7e6, 0, 0 }), V0 = new Matrix(new double[] { 0, 7000, 1000 }), R = null, V = null, Rb = null, Vb = null;
            Trajectory.Solve(10, R0, V0, 60000, 60000 + 10 / 86400.0, ref R, ref V);
            Trajectory.Solve(10, R, V, 60000 + 10 / 86400.0, 60000, ref Rb, ref Vb);
            // The 10 m tolerance is 2.5% of the roughly 400 m fall over one 10 s step.
            Assert.InRange((Rb - R0).Module(0), 0, 10);
        }

        // 31 exact two-body positions 20 s apart: the fitted state at the middle one is the orbit's.
        [Fact]
        public void OrbitDeterminationFromExactPositionsReachesTheOrbit()
        {
            double a = 7e6, n = Math.Sqrt(3.986004356e14 / (a * a * a)), t0 = 60000.5;
            double[] rv = new double[7];
            var obs = new System.ComponentModel.BindingList<Cartesian_CGI>();
            // There are 31 samples, k = −15 to 15, 20 s apart, spanning ±300 s. The middle sample
            // is at t0, which is the expected fit epoch.
            for (int k = -15; k <= 15; k++)
            {
                Orbit_Computer.Kepler2RV(new double[] { t0, a, 0.02, 1.0, 0.5, 0.3, 0, 1.2 + n * k * 20 }, ref rv);
                obs.Add(new Cartesian_CGI(t0 + k * 20 / 86400.0, rv[1], rv[2], rv[3]));
            }
            Orbit_Computer.Kepler2RV(new double[] { t0, a, 0.02, 1.0, 0.5, 0.3, 0, 1.2 }, ref rv);
            var od = new Initial_Orbit_Determination(obs);
            Assert.Equal(t0, od.Mjd_UTCG_Epoch0, 9);
            for (int i = 0; i < 3; i++)
                Assert.InRange(od.R0[i, 0] - rv[i + 1], -0.1, 0.1);
        }

        // 201 exact positions 3 s apart, one of them 50 km off: it is rejected and the fit stays on the orbit.
        [Fact]
        public void OrbitDeterminationLeavesAGrossOutlierOutOfTheFit()
        {
            double a = 7e6, n = Math.Sqrt(3.986004356e14 / (a * a * a)), t0 = 60000.5;
            double[] rv = new double[7];
            var obs = new System.ComponentModel.BindingList<Cartesian_CGI>();
            for (int k = -100; k <= 100; k++)
            {
                Orbit_Computer.Kepler2RV(new double[] { t0, a, 0.02, 1.0, 0.5, 0.3, 0, 1.2 + n * k * 3 }, ref rv);
                // Sample k = 40 is pushed 50 km along x. In the list it sits at index k + 100 =
                // 140.
                obs.Add(new Cartesian_CGI(t0 + k * 3 / 86400.0, rv[1] + (k == 40 ? 5e4 : 0), rv[2], rv[3]));
            }
            Orbit_Computer.Kepler2RV(new double[] { t0, a, 0.02, 1.0, 0.5, 0.3, 0, 1.2 }, ref rv);
            var od = new Initial_Orbit_Determination(obs);
            // The YeZhi flag must be set on that sample, while the fitted state still lies within
            // 0.1 m of the orbit.
            Assert.True(obs[140].YeZhi);
            for (int i = 0; i < 3; i++)
                Assert.InRange(od.R0[i, 0] - rv[i + 1], -0.1, 0.1);
        }
    }
}
