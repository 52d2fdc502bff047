/*
 * Samples an SGP4 orbit built from a TLE over a fixed time interval at a fixed step, and packages
 * the samples as per-satellite arcs stamped with Modified Julian Dates. A constructor parses the
 * TLE into the library's element set and propagator, and fixes the interval and step. Each
 * Propagator_* method then creates a fresh propagated point, evaluates it over that interval, and
 * stores the result in one of three fields exposed by properties. The TEME arc is read in the
 * propagator's own frame, while the Fixed and Cartesian_LLA arcs come from observing the point in
 * Earth's fixed frame. Each property stays null until its matching method has run.
 */
using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Propagators;
using VALLELOR.Foundation.Platforms;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Celestial;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;

namespace Basic_Astrodynamics
{
    public class Propagator_VALLELOR
    {
        /// <summary>
        /// Span sampled by every Propagator_* method; both constructors set it.
        /// </summary>
        VALLELOR.Foundation.Time.TimeInterval time_Interval;//预报的时间区间
        /// <summary>
        /// Only the JulianDate constructor builds this platform, from the satellite number, the
        /// SGP4 point and root axes.
        /// </summary>
        Platform satellite_Platform;// 航天器几何平台, The definition of the platform 
        TwoLineElementSet tle_TLES;
        /// <summary>
        /// Start and stop as given to the MJD constructor; the JulianDate constructor leaves both
        /// at their zero defaults.
        /// </summary>
        double mjd_utcg_start;//Starting Modified Julian Date
        double Stop_mjd_utcg;//Stoping Modified Julian Date
        //Creates an Sgp4Propagator from a TwoLineElementSet.
        Sgp4Propagator sgp4_Propagator;
        PropagatorPoint point_PP;
        /// <summary>
        /// Spacing between samples; both constructors set it.
        /// </summary>
        Duration step_Duration;
        /// <summary>
        /// Arc filled by Propagator_TEMEofDate; it is null until that method runs.
        /// </summary>
        Xyz_List_Arc detail_dot_TEMEofDate;
        public Xyz_List_Arc Detail_Dot_TEMEofDate
        {
            get { return detail_dot_TEMEofDate; }
            set { detail_dot_TEMEofDate = value; }
        }
        /// <summary>
        /// Arc filled by Propagator_Fixed; it is null until that method runs.
        /// </summary>
        Xyz_List_Arc detail_dot_Fixed;
        public Xyz_List_Arc Detail_Dot_Fixed
        {
            get { return detail_dot_Fixed; }
            set { detail_dot_Fixed = value; }
        }
        /// <summary>
        /// Arc filled by Propagator_LLA_Position; it is null until that method runs.
        /// </summary>
        Xyz_Lla_List_Arc xyz_lla_Fixed;
        public Xyz_Lla_List_Arc Xyz_Lla_Fixed
        {
            get { return xyz_lla_Fixed; }
            set
            {
                xyz_lla_Fixed = value;
            }
        }
        /// <summary>
        /// Earth central body resolved from the current context when the object is created.
        /// </summary>
        VALLELOR.Foundation.Celestial.EarthCentralBody earth_ECB = VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext().Earth;
        /// <summary>
        /// Takes start and stop as Modified Julian Dates and the step in seconds, e.g. h1 = 60
        /// gives one sample per minute. The MJDs go through DateTime to JulianDate to build the
        /// interval.
        /// </summary>
        public Propagator_VALLELOR(TLE tle1, double startTime1, double endTime1, double h1)//起止时刻为简约儒略日，h1为步长（秒）
        {
            mjd_utcg_start = startTime1;
            Stop_mjd_utcg = endTime1;
            DateTime start = Time.ModifiedJulianDate2DateTime(mjd_utcg_start);
            DateTime stop = Time.ModifiedJulianDate2DateTime(Stop_mjd_utcg);
            time_Interval = new TimeInterval(new JulianDate(start), new JulianDate(stop));

            // The name line and both element lines are joined with newlines into one block, which
            // the TwoLineElementSet constructor parses here.
            string TLE_line1 = tle1.Line0 + "\n" + tle1.Line1 + "\n" + tle1.Line2;//直接看成三行文本
            //以下变换是为了符合agi类库坐标变换的要求 
            tle_TLES = new TwoLineElementSet(TLE_line1);
            sgp4_Propagator = new Sgp4Propagator(tle_TLES);

            // Duration(0, h1) means zero days plus h1 seconds.
            step_Duration = new Duration(0, h1);
        }

        /// <summary>
        /// Takes library JulianDate bounds and a Duration step directly, and also builds the
        /// propagated point and a platform.
        /// </summary>
        public Propagator_VALLELOR(TLE tle, JulianDate jd_utcg_start, JulianDate jd_utcg_stop, Duration step_Duration1)
        {
            string TLE_line1 = tle.Line0 + "\n" + tle.Line1 + "\n" + tle.Line2;
            tle_TLES = new TwoLineElementSet(TLE_line1);
            sgp4_Propagator = new Sgp4Propagator(tle_TLES);
            point_PP = sgp4_Propagator.CreatePoint();
            time_Interval = new TimeInterval(jd_utcg_start, jd_utcg_stop);
            step_Duration = step_Duration1;
            satellite_Platform = new Platform(tle_TLES.SatelliteNumber, point_PP, VALLELOR.Foundation.Geometry.Axes.Root);//下面就可以进行轨道预报了
        }


        public void Propagator_Fixed()
        {

            // This first evaluation, in the propagator's own frame, supplies only the sample count
            // for the loop below; the Fixed evaluation uses the same interval and step.
            PropagatorPoint point = sgp4_Propagator.CreatePoint();//Create a new Propagator Point22.在Sgp4Propagator的供给下创建了PropagatorPoint对象               

            DateMotionCollection<Cartesian>  dateMotion_TEMEofDate = point.GetEvaluator().Evaluate(time_Interval, step_Duration, 1, null);
            int dateMotion_count = dateMotion_TEMEofDate.Count;
            IList<JulianDate> dateMotion_Dates = dateMotion_TEMEofDate.Dates;
            IList<Motion<Cartesian>> dateMotion_Motions = dateMotion_TEMEofDate.Motions;  

            List<Cartesian_CGI> detail_Xyz_List = new List<Cartesian_CGI>();

            //===========
            VALLELOR.Foundation.Celestial.EarthCentralBody earth_ecb = VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext().Earth;
            PropagatorPoint point_PP = sgp4_Propagator.CreatePoint();
            // A second point is observed from Earth's fixed frame, so its evaluated X, Y and Z are
            // Earth-fixed rather than in the propagator's frame.
            PointEvaluator pointEvaluator = GeometryTransformer.ObservePoint(point_PP, earth_ecb.FixedFrame);//The new point will participate as though it were at its current location, but its motion will be in the specified Axes.

            VALLELOR.Foundation.DateMotionCollection<Cartesian> dateMotion_Fixed = pointEvaluator.Evaluate(time_Interval, step_Duration, 1, null);

            detail_dot_Fixed = new Xyz_List_Arc();
            // Each library date is turned into DateTime and then into MJD, so every stored point
            // carries its time as an MJD value.
            for (int i = 0; i < dateMotion_count; i++)
            {
                double dateTime_Mjd = Time.DateTime2ModifiedJulianDate(dateMotion_Fixed.Dates[i].ToDateTime());
                double X = dateMotion_Fixed.Values[i].X;
                double Y = dateMotion_Fixed.Values[i].Y;
                double Z = dateMotion_Fixed.Values[i].Z;
                Cartesian_CGI detail_xyz = new Cartesian_CGI(dateTime_Mjd, X, Y, Z);
                detail_Xyz_List.Add(detail_xyz);
            }
            // The arc is tagged with the satellite number converted to int, and it replaces the
            // empty arc created before the loop only after the list is complete.
            Xyz_List_Arc temp_detail_Xyz_List_Arc = new Xyz_List_Arc(System.Convert.ToInt32(tle_TLES.SatelliteNumber), detail_Xyz_List);
            detail_dot_Fixed= temp_detail_Xyz_List_Arc;
        }

        public void Propagator_LLA_Position()
        {
            PropagatorPoint point = sgp4_Propagator.CreatePoint();//Create a new Propagator Point22.在Sgp4Propagator的供给下创建了PropagatorPoint对象               

            DateMotionCollection<Cartesian> dateMotion_TEMEofDate = point.GetEvaluator().Evaluate(time_Interval, step_Duration, 1, null);
            int dateMotion_count = dateMotion_TEMEofDate.Count;
            IList<JulianDate> dateMotion_Dates = dateMotion_TEMEofDate.Dates;
            IList<Motion<Cartesian>> dateMotion_Motions = dateMotion_TEMEofDate.Motions;

            List<Cartesian_LLA> detail_Xyz_List = new List<Cartesian_LLA>();

            //===========
            VALLELOR.Foundation.Celestial.EarthCentralBody earth_ecb = VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext().Earth;
            PropagatorPoint point_PP = sgp4_Propagator.CreatePoint();
            PointEvaluator pointEvaluator = GeometryTransformer.ObservePoint(point_PP, earth_ecb.FixedFrame);//The new point will participate as though it were at its current location, but its motion will be in the specified Axes.
            VALLELOR.Foundation.DateMotionCollection<Cartesian> dateMotion_Fixed = pointEvaluator.Evaluate(time_Interval, step_Duration, 1, null);
            //===========

            xyz_lla_Fixed = new Xyz_Lla_List_Arc();
            // Uses the same Earth-fixed X, Y and Z as Propagator_Fixed, but wraps them as
            // Cartesian_LLA points.
            for (int i = 0; i < dateMotion_count; i++)
            {
                double dateTime_Mjd = Time.DateTime2ModifiedJulianDate(dateMotion_Fixed.Dates[i].ToDateTime());
                double X = dateMotion_Fixed.Values[i].X;
                double Y = dateMotion_Fixed.Values[i].Y;
                double Z = dateMotion_Fixed.Values[i].Z;
                Cartesian_LLA detail_xyz = new Cartesian_LLA(dateTime_Mjd, X, Y, Z);
                detail_Xyz_List.Add(detail_xyz);
            }
            Xyz_Lla_List_Arc temp_detail_Xyz_List_Arc = new Xyz_Lla_List_Arc(System.Convert.ToInt32(tle_TLES.SatelliteNumber), detail_Xyz_List);
            // The finished arc replaces the empty one assigned before the loop.
            xyz_lla_Fixed = temp_detail_Xyz_List_Arc;
        }

        public void Propagator_TEMEofDate()
        {

            PropagatorPoint point = sgp4_Propagator.CreatePoint();//Create a new Propagator Point22.在Sgp4Propagator的供给下创建了PropagatorPoint对象               

            // Samples are read straight from the propagator's own frame, with no observation step,
            // which gives the TEME-of-date arc.
            DateMotionCollection<Cartesian> dateMotion_TEMEofDate= point.GetEvaluator().Evaluate(time_Interval, step_Duration, 1, null);
            int dateMotion_count=dateMotion_TEMEofDate.Count;
            IList<JulianDate>  dateMotion_Dates=dateMotion_TEMEofDate.Dates;
            IList<Motion<Cartesian>>dateMotion_Motions=dateMotion_TEMEofDate.Motions;

            List<Cartesian_CGI> detail_Xyz_List=new List<Cartesian_CGI>();
            int t = 0;
            detail_dot_TEMEofDate = new Xyz_List_Arc();
            for (int i=0;i< dateMotion_count;i++)
            {
                    // Here the loop uses the dates and Motions values of the same collection that
                    // set the count.
                    double dateTime_Mjd = Time.DateTime2ModifiedJulianDate(dateMotion_Dates[i].ToDateTime());
                    double X = dateMotion_TEMEofDate.Motions[i].Value.X;
                    double Y = dateMotion_TEMEofDate.Motions[i].Value.Y;
                    double Z = dateMotion_TEMEofDate.Motions[i].Value.Z;
                    Cartesian_CGI detail_xyz = new Cartesian_CGI(dateTime_Mjd, X, Y, Z);
                    detail_Xyz_List.Add(detail_xyz);
            }
            // The arc is tagged with the satellite number converted to int.
            Xyz_List_Arc temp_detail_Xyz_List_Arc = new Xyz_List_Arc(System.Convert.ToInt32(tle_TLES.SatelliteNumber), detail_Xyz_List);
            detail_dot_TEMEofDate = temp_detail_Xyz_List_Arc;
        }
    }
}
