using System;
using System.Collections.Generic;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Propagators;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Coordinates;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// Predicts the passes of one satellite (SGP4 from a TLE) over one facility: the unbroken runs
    /// of samples whose azimuth, elevation and range lie inside the given limits.
    /// </summary>
    public class Forecast_VALLELOR
    {
        Facility facility;
        TLE tle;
        TwoLineElementSet tle_TLES;
        Sgp4Propagator sgp4_Propagator;
        VALLELOR.Foundation.Time.TimeInterval time_Interval;
        Duration step_Duration;
        // Limits: azimuth min/max and elevation min/max in radians, range min/max in metres.
        double azimuth_Min, azimuth_Max, elevation_Min, elevation_Max, range_Min, range_Max;
        List<Aer_List_Facility_Arc> detail_Dot = new List<Aer_List_Facility_Arc>();

        /// <summary>
        /// range = {azimuth min, azimuth max, elevation min, elevation max (degrees), range min,
        /// range max (metres)}.
        /// </summary>
        public Forecast_VALLELOR(Facility facility1, TLE tle1, double[] range, JulianDate jd_utcg_start, JulianDate jd_utcg_stop, Duration step_Duration1)
        {
            facility = facility1;
            tle = tle1;
            azimuth_Min = range[0] * Math.PI / 180;
            azimuth_Max = range[1] * Math.PI / 180;
            elevation_Min = range[2] * Math.PI / 180;
            elevation_Max = range[3] * Math.PI / 180;
            range_Min = range[4];
            range_Max = range[5];
            tle_TLES = new TwoLineElementSet(tle.Line0 + "\n" + tle.Line1 + "\n" + tle.Line2);
            sgp4_Propagator = new Sgp4Propagator(tle_TLES);
            time_Interval = new VALLELOR.Foundation.Time.TimeInterval(jd_utcg_start, jd_utcg_stop);
            step_Duration = step_Duration1;
        }

        /// <summary>Number of passes found by the last Forecast_VALLELOR_Aer.</summary>
        public int Count_TIC
        {
            get { return detail_Dot.Count; }
        }

        /// <summary>The passes, one arc each, in time order.</summary>
        public List<Aer_List_Facility_Arc> Detail_Dot
        {
            get { return detail_Dot; }
        }

        /// <summary>
        /// Samples the satellite over the interval in Earth's fixed frame, turns each sample into
        /// azimuth, elevation and range from the facility, and gathers each unbroken run of
        /// samples inside all limits into one arc.
        /// </summary>
        public void Forecast_VALLELOR_Aer()
        {
            VALLELOR.Foundation.Celestial.EarthCentralBody earth_ecb = VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext().Earth;
            PropagatorPoint point_PP = sgp4_Propagator.CreatePoint();
            PointEvaluator pointEvaluator = GeometryTransformer.ObservePoint(point_PP, earth_ecb.FixedFrame);
            DateMotionCollection<Cartesian> dateMotion_Fixed = pointEvaluator.Evaluate(time_Interval, step_Duration, 0, null);

            detail_Dot = new List<Aer_List_Facility_Arc>();
            List<AzimuthElevationRange_CGI> pass = null;
            for (int i = 0; i < dateMotion_Fixed.Count; i++)
            {
                double dateTime_Mjd = Time.DateTime2ModifiedJulianDate(dateMotion_Fixed.Dates[i].ToDateTime());
                Cartesian xyz = dateMotion_Fixed.Values[i];
                double[] aer = new double[3];
                ITRS.ECEF2Aer_Facility(new double[] { xyz.X, xyz.Y, xyz.Z }, facility.LLA_Double, ref aer);
                if (Inside(aer))
                {
                    if (pass == null)
                    {
                        pass = new List<AzimuthElevationRange_CGI>();
                        detail_Dot.Add(new Aer_List_Facility_Arc(tle.NoradNumber_Int32, pass));
                    }
                    pass.Add(new Aer_Facility(dateTime_Mjd, aer[0], aer[1], aer[2], facility));
                }
                else
                {
                    pass = null;
                }
            }
        }

        private bool Inside(double[] aer)
        {
            return aer[0] >= azimuth_Min && aer[0] <= azimuth_Max && aer[1] >= elevation_Min && aer[1] <= elevation_Max && aer[2] >= range_Min && aer[2] <= range_Max;
        }
    }
}
