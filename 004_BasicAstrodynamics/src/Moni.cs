/*
 * Builds an orbital element set whose ground track passes over a given station. From the perigee
 * and apogee radii it gets a mean radius, an eccentricity and a period. From the station latitude,
 * the inclination and the IsNorth choice it solves a right spherical triangle for a node longitude
 * and the arc from the node to the station. The longitude is shifted by GAST at Mjd, and the arc
 * is advanced by half the angle swept in dt. Both methods share this math but choose
 * near-equatorial and polar cases differently, and write either a 2-D row or a 1-D array. They
 * return 0 when the inclination cannot reach the station's latitude and 1 after filling the
 * output.
 */
using System;
namespace Basic_Astrodynamics {
    public class Moni {
        /// <summary>
        /// 根据发射倾角生成沿中心线发射操控数据
        /// </summary>
        public static int GetEle(double Mjd,double Perigee_R,double Apogee_R,double Inclination,double[] LLA,bool IsNorth,double dt,double[,] Ele) {
            // Rejects unreachable geometry. Below π/2 the test fails when i < |lat|, and above π/2
            // when i > π − |lat|. For example, lat 0.7 and i 0.5 give |π/2 − 0.5| = 1.07 > π/2 −
            // 0.7 = 0.87, so 0 is returned. Passing keeps |tan lat / tan i| ≤ 1 for the Asin
            // calls.
            if (Math.Abs(Math.PI/2-Inclination)>Math.PI/2- Math.Abs(LLA[0])) {
                return 0;
            }
            // R is the mean of the two radii, and e = (apogee − perigee)/(apogee + perigee). For
            // example, 6 700 000 and 7 100 000 give R = 6 900 000 and e ≈ 0.029.
            double R = (Apogee_R + Perigee_R) / 2;
            double delt_R = R-Perigee_R;
            double e = delt_R / R;
            // n is 2π·√(R³ / 3.986004356e14), the Kepler's-third-law form of an orbital period. It
            // is used below to turn dt into an angle.
            double n = Math.Sqrt(4 * Math.PI * Math.PI * R * R * R / 3.986004356e+14);
            double i = Inclination;
            double facility_lat = LLA[0];
            // Right spherical triangle of equator, track and station meridian: sin u = tan φ / tan
            // i gives the station's longitude offset from the node, and cos M = cos u·cos φ gives
            // the arc along the track. For example, φ = 0.5 and i = 1.0 give ratio 0.351, u ≈
            // 0.359 and M = acos(0.936·0.878) ≈ 0.605.
            double u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
            double lon = 0;
            double lat = 0;
            double M = 0;
            double dadt = 0;

            double tolerance = 1e-8;
            // Northern station (lat > tolerance). IsNorth uses u directly. Otherwise the other
            // pass uses π − u for inclinations below π/2, or −π − u above π/2. In both cases lon =
            // station longitude − u, and lat holds the positive arc M.
            if (LLA[0]> tolerance) {
                if (Inclination< Math.PI / 2- tolerance) { 
                    if (IsNorth) {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        M = Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    } else {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        u = Math.PI - u;
                        M = Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    }
                }
                if (Inclination >Math.PI / 2 + tolerance) {
                    if (IsNorth) {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        M = Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    } else {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        u = - Math.PI - u;
                        M = Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    }
                }
              }
            // Station at or below tolerance: same triangle, but M is negated and the other-pass
            // angle is mirrored (−π − u below π/2, π − u above). Inclinations within tolerance of
            // π/2 skip both inner branches and are set below.
            if (LLA[0]< tolerance) { 
             if (Inclination < Math.PI / 2 - tolerance) {
                if (IsNorth) {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        M = -Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    } else {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        u = -Math.PI - u;
                        M = -Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    }
                }
                if (Inclination > Math.PI / 2 + tolerance) {
                    if (IsNorth) {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        M = -Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    } else {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        u = Math.PI- u;
                        M = -Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    }
                }
              }

            // Overrides the earlier branches for an equatorial station or a polar orbit. The node
            // sits at the station longitude on one pass and half a turn away on the other, with
            // lat set to φ or −π − φ. For example, φ = 0.3 on the southern pass gives lat =
            // −3.442.
            if (Math.Abs(LLA[0]) <= tolerance || Math.Abs(Inclination-Math.PI/2)<= tolerance) {
                if (IsNorth) {
                    lon = LLA[1];
                    lat = facility_lat;
                } else {
                    lon = LLA[1]+ Math.PI;
                    lat = -Math.PI-facility_lat;
                }
            }

            // Adds GAST at Mjd to the Earth-fixed longitude. The loop only wraps values above 2π,
            // so a negative sum stays negative.
            lon = lon + TimeAngle.GAST(Mjd);
           
            while (lon >2* Math.PI) {
                lon = lon - 2 * Math.PI;
            }
            // dadt is minus the angle swept in dt over one period n, and lat is advanced by half
            // of it. For example, dt = 60 and n = 5400 give dadt ≈ −0.0698, so lat grows by ≈
            // 0.0349.
            dadt = - dt/n*Math.PI*2;
            lat = lat - dadt / 2;
            // Ele needs at least one row and seven columns: Mjd, R, e, inclination, lon, lat,
            // dadt.
            Ele[0, 0] = Mjd;
            Ele[0, 1] = R;
            Ele[0, 2] = e;
            Ele[0, 3] = Inclination;
            Ele[0, 4] = lon;
            Ele[0, 5] = lat;
            Ele[0, 6] = dadt;
            return 1;
        }
        /// <summary>
        /// 地心系转轨道根数
        /// </summary>
        public static int RV2Kepler(double Mjd, double Perigee_R, double Apogee_R, double Inclination, double[] LLA, bool IsNorth, double dt, double[] Ele_Kepler) {
            // Uses the same reachability test, radius, eccentricity and period as GetEle.
            if (Math.Abs(Math.PI / 2 - Inclination) > Math.PI / 2 - Math.Abs(LLA[0])) {
                return 0;
            }
            double R = (Apogee_R + Perigee_R) / 2;
            double delt_R = R - Perigee_R;
            double e = delt_R / R;
            double n = Math.Sqrt(4 * Math.PI * Math.PI * R * R * R / 3.986004356e+14);
            double i = Inclination;
            double facility_lat = LLA[0];
            

            double u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
          
            double lon = 0;
            double lat = 0;
            double M = 0;
            double dadt = 0;

            double tolerance = 1e-8;
            // Unlike in GetEle, this block starts at −tolerance and includes the polar case. For a
            // latitude in [−tolerance, tolerance) the next block also runs, and its results
            // replace these.
            if (LLA[0] >= -tolerance) {
                if (Inclination < Math.PI / 2 - tolerance) {
                    if (IsNorth) {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        M = Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    } else {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        u = Math.PI - u;
                        M = Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    }
                }
                if (Inclination > Math.PI / 2 + tolerance) {
                    if (IsNorth) {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        M = Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    } else {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        u = -Math.PI - u;
                        M = Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    }
                }

                if (Math.Abs(Inclination - Math.PI / 2) <= tolerance) {
                    if (IsNorth) {
                        lon = LLA[1];
                        lat = facility_lat;
                    } else {
                        lon = LLA[1] + Math.PI;
                        lat = -Math.PI - facility_lat;
                    }
                }
            }

            // Southern block with negated M. Its polar branch matches the northern one. An
            // equatorial station with a non-polar inclination keeps the triangle result here,
            // rather than the station-longitude override that GetEle applies.
            if (LLA[0] < tolerance) {
                if (Inclination < Math.PI / 2 - tolerance) {
                    if (IsNorth) {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        M = -Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    } else {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        u = -Math.PI - u;
                        M = -Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    }
                }
                if (Inclination > Math.PI / 2 + tolerance) {
                    if (IsNorth) {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        M = -Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    } else {
                        u = Math.Asin(Math.Tan(facility_lat) / Math.Tan(i));
                        u = Math.PI - u;
                        M = -Math.Acos(Math.Cos(u) * Math.Cos(facility_lat));
                        lon = LLA[1] - u;
                        lat = M;
                    }
                }
                if (Math.Abs(Inclination - Math.PI / 2) <= tolerance) {
                    if (IsNorth) {
                        lon = LLA[1];
                        lat = facility_lat;
                    } else {
                        lon = LLA[1] + Math.PI;
                        lat = -Math.PI - facility_lat;
                    }
                }
            }


            // Same GAST shift, positive-side wrap and half-step advance by dadt as in GetEle.
            lon = lon + TimeAngle.GAST(Mjd);
            while (lon > 2 * Math.PI) {
                lon = lon - 2 * Math.PI;
            }
            dadt = -dt / n * Math.PI * 2;
            lat = lat - dadt / 2;
            // Ele_Kepler needs at least seven elements, in the same order as GetEle's row.
            Ele_Kepler[0] = Mjd;
            Ele_Kepler[1] = R;
            Ele_Kepler[2] = e;
            Ele_Kepler[3] = Inclination;
            Ele_Kepler[4] = lon;
            Ele_Kepler[5] = lat;
            Ele_Kepler[6] = dadt;
            return 1;
        }
    }
}
