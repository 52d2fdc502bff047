/*
 * Runs as an MQTT worker that reads the broker address and three level ids from config.ini beside
 * the executable, connects, and listens on its own id topic and on the plain-text topic
 * "xyz_topic_parameter". Protobuf TDSCmd messages are routed by command to calc_tle (Kepler
 * elements to a TLE) or calc_report (passes of a TLE over a ground site plus ground-track points),
 * and text on the xyz topic goes to calc_xyz. Protobuf replies are published to the SERVER id
 * topic and text replies to "xyz_topic_response". All handlers share the static client, LevelUid
 * and the reply counter. LevelUid and clientId are filled by static initializers, so config.ini is
 * read before Main's first line runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using VALLELOR.Foundation.Time;
using System.Resources;
using Basic_Astrodynamics;
using VALLELOR.Foundation.Propagators;
using Satllite.Protobuf.Vallelor;
using System.Text.RegularExpressions;
using Satllite.Protobuf.TDSCmd;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Duration = VALLELOR.Foundation.Time.Duration;

namespace Mqtt_VALLELOR
{
    /// <summary>
    /// Role part passed with LevelUid to SerializeUid.SerilizeString to build the ids and topic
    /// names used below; VALLELOR is this process and SERVER receives the protobuf replies.
    /// </summary>
    enum systemID
    {
        SERVER = 1,
        UI = 2,
        DEVICE = 3,
        VALLELOR = 4,
        OAM = 5
    };
    class Program
    {
        /// <summary>
        /// Created once in Main and then shared by the receive handler, the reconnect loop and
        /// every calc_* method that publishes a reply.
        /// </summary>
        private static MqttClient client = null; 
        /// <summary>
        /// Number of protobuf replies published so far, raised by calc_tle and calc_report and
        /// printed after each send.
        /// </summary>
        private static int count = 0;
        /// <summary>
        /// Static initializers run in text order, so LevelUid must stay above clientId, which is
        /// built from it; a non-numeric level value in config.ini throws here, during type
        /// initialization.
        /// </summary>
        private static string LevelUid = getLevelUid(); //初始化id,包含子网
        private static string clientId = SerializeUid.SerilizeString(LevelUid, systemID.VALLELOR);

        /// <summary>
        /// Win32 INI reader: it copies the key's value, or the given default when the key is
        /// missing, into buffer, limited to size characters including the terminator.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long GetPrivateProfileString(string section, string key, string defa, StringBuilder buffer, int size, string filePath);
        /// <summary>
        /// Broker host and port, set in Main from the [mqtt-local] section.
        /// </summary>
        private static string ip;
        private static string port;
        //从配置文件配置文件读取子网id 拼为32位id
        private static string getLevelUid()
        {
            string path = Application.StartupPath + @"\config.ini";
            StringBuilder temp = new StringBuilder(16);
            StringBuilder one = new StringBuilder(16);
            StringBuilder two = new StringBuilder(16);
            // A missing key yields "0", so a config.ini without a [role] section still gives the
            // ids 0, 0, 0; a 16-character buffer leaves room for at most 15 characters per value.
            GetPrivateProfileString("role", "level1", "0", temp, 16, path);
            GetPrivateProfileString("role", "level2", "0", one, 16, path);
            GetPrivateProfileString("role", "level3", "0", two, 16, path);
            // Prints the same id string that the next line builds and returns.
            Console.WriteLine(SerializeUid.SerilizeString(Convert.ToUInt32(temp.ToString()), Convert.ToUInt32(one.ToString()), Convert.ToUInt32(two.ToString())));
            return SerializeUid.SerilizeString(Convert.ToUInt32(temp.ToString()), Convert.ToUInt32(one.ToString()), Convert.ToUInt32(two.ToString()));
        }

        //客户端订阅的topic收到消息
        static void client_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            try
            {
            // This topic carries semicolon-separated text, not protobuf, so it is handled and left
            // here before the parse below would fail on it.
            if (e.Topic == "xyz_topic_parameter") { calc_xyz(Encoding.Default.GetString(e.Message).Split(';')); return; }
            // Any other topic is taken to be a TDSCmd; bad bytes throw and land in the catch
            // below.
            TDSCmd t = TDSCmd.Parser.ParseFrom(e.Message); 
            Console.WriteLine("收到消息 反序列化:" + t + "\r\n");
            string[] str;

            // Each packed parameter is handled on its own and gets its own reply; commands other
            // than the two below are ignored.
            foreach (var para in t.Parameters)
            {
                if (t.Cmd == TDSCmd.Types.IID.VallelorReport)
                {
                    // Unpack throws when the Any holds another message type, which the catch below
                    // only prints.
                    CalcReportReq msg = para.Unpack<CalcReportReq>();
                    str = new string[]{ msg.StartDateTime, msg.EndDateTime,msg.Latitude.ToString(),msg.Longitude.ToString(),
                                                 msg.Altitude.ToString(), msg.Slice.ToString(), msg.MinAzi.ToString(), msg.MaxAzi.ToString(), msg.MinEle.ToString(), msg.MaxEle.ToString() ,
                                                 msg.MinDist.ToString(), msg.MaxDist.ToString(), msg.PointSlice.ToString(), msg.PointCollect.ToString(),
                                                 msg.Line0,msg.Line1,msg.Line2
                                               };
                    calc_report(str);
                }
                else if (t.Cmd == TDSCmd.Types.IID.VallelorTle)
                {
                    CalcTleReq msg = para.Unpack<CalcTleReq>();
                    // Order read by calc_tle: id, name, year, month, day, hour, minute, second,
                    // then a, Ee, I, Raan, Arc and M, which map to value[0..11].
                    str = new string[]{ msg.NoradID.ToString(), msg.NoradName, msg.Year.ToString(),msg.Month.ToString(),msg.Day.ToString(),
                                                     msg.Hour.ToString(),msg.Minute.ToString(),msg.Second.ToString(), msg.A.ToString(), msg.Ee.ToString(),msg.I.ToString(),msg.Raan.ToString(),
                                                    msg.Arc.ToString(),msg.M.ToString()};
                    calc_tle(str);
                }
            }
            }
            catch (Exception ex)
            {
                // Errors from parsing or from any calc_* method are printed and swallowed, so one
                // bad message leaves later messages still handled.
                Console.WriteLine(ex.Message);
                Console.WriteLine("client_MqttMsgPublishReceived异常");
            }
        }
        //连接断开自动重连
        static void client_MqttConnectionClosed(object sender, EventArgs e)
        {
            try {
                // Blocks the calling thread until the client reports connected, with 5 seconds
                // between tries; MqttConnect swallows its own errors, so a failed try just
                // repeats.
                while (client == null || !client.IsConnected)
                {
                    Console.WriteLine("断线重连...");
                    Thread.Sleep(5000);
                    MqttConnect(ref client);
                }
            }catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine("client_MqttConnectionClosed异常");
            }
        }
        //连接mqtt client 并订阅topic
        private static void MqttConnect(ref MqttClient client)
        {
            try {
                // Connects with the shared clientId, empty user name and password, clean-session
                // off and a 30-second keep-alive.
                client.Connect(clientId, "", "",false ,30);
                // The command topic is the same serialized id as clientId; both subscriptions are
                // repeated on every successful connect, reconnects included.
                client.Subscribe(new string[] { SerializeUid.SerilizeString(LevelUid, systemID.VALLELOR) }, new byte[] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE });
                client.Subscribe(new string[] { "xyz_topic_parameter" }, new byte[] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE });
                Console.WriteLine("Connect state:" + client.IsConnected.ToString());
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine("MqttConnect异常");
                
            }
        }
        static void Main(string[] args)
        {
            try
            {
                StringBuilder temp = new StringBuilder(32);
                StringBuilder port_mqtt = new StringBuilder(32);
                string path = Application.StartupPath + @"\config.ini";
                // A missing key yields "0"; int.Parse below throws on a non-numeric port, and that
                // error is only printed by Main's catch.
                GetPrivateProfileString("mqtt-local", "server", "0", temp, 32, path);
                GetPrivateProfileString("mqtt-local", "port", "0", port_mqtt, 32, path);
                ip = temp.ToString();
                port = port_mqtt.ToString();
                Console.WriteLine(ip + " " + port);
                // Plain TCP, with no TLS and no certificates.
                client = new MqttClient(ip, int.Parse(port), false, null, null, MqttSslProtocols.None);
                // Both handlers are attached before the first connect, so messages and disconnects
                // from that session are already caught.
                client.MqttMsgPublishReceived += client_MqttMsgPublishReceived;
                client.ConnectionClosed += client_MqttConnectionClosed;
                MqttConnect(ref client);
                // When the first connect fails, the same retry loop used after a disconnect is
                // entered directly, blocking Main until a connection is made.
                if (!client.IsConnected)
                    client_MqttConnectionClosed(client, EventArgs.Empty);
        }
            catch(Exception eee)
            {
                Console.WriteLine(eee.Message);
                Console.WriteLine("Main 异常");
            }
        }
        #region
        /// <summary>
        ///  计算TLE
        /// </summary>
        /// <param name="args">民用卫星编号</param>
        static void calc_tle(string[] args)
        {
            // Fewer than 14 fields are rejected with a console note and no reply.
            if (args.Count() < 14)
            {
                Console.WriteLine("args<14");
                return;
            }
            string NameUID;
            // An empty id becomes "00000"; a non-numeric id throws here, and that error is caught
            // by the receive handler.
            if (args[0] != "")
                NameUID = Convert.ToInt32(args[0]).ToString("00000");
            else
                NameUID = "00000";
            Regex rex = new Regex(@"^\d+$");
            // Only an all-digit id gets re-padded here, with the same formatting as above.
            if (rex.IsMatch(args[0]))
            {
                NameUID = Convert.ToInt32(args[0]).ToString("00000");
            }
            // Keeps the last five digits, e.g. 123456 formats as "123456" and becomes "23456".
            if (NameUID.Length > 5)
                NameUID = NameUID.Substring(NameUID.Length - 5);
            string NameText = args[1];
            // An empty name falls back to the five-digit id, so Line0 is never empty.
            if (NameText == "")
                NameText = NameUID;
            string Line1 = null, Line2 = null;
            double[] value = new double[12];
            // Fields 2..13 map to value[0..11]: year, month, day, hour, minute, second, then a, e,
            // i, Ω, ω, M.
            for (int i = 2; i < args.Count(); i++)
            {
                value[i - 2] = Convert.ToDouble(args[i]);
            }

            // The epoch becomes a modified Julian date, with the seconds kept fractional.
            double mjd = Time.YMD2ModifiedJulianDate((int)value[0], (int)value[1], (int)value[2], (int)value[3], (int)value[4], value[5]);
            double a = value[6];
            double ee = value[7];
            double i1 = value[8];
            double Ω = value[9];
            double ω = value[10];
            double M = value[11];
            double Mdot = 0;
            // Element order passed to Kepler_J20002TLE is epoch, a, e, i, Ω, ω, Mdot, M, with Mdot
            // set to zero above.
            double[] orbits = { mjd, a, ee, i1, Ω, ω, Mdot, M };
            TLE_Computer.Kepler_J20002TLE(orbits, ref Line1, ref Line2);
            // Characters at indices 2..6 of each TLE line hold the satellite number, so they are
            // replaced by the five-digit NameUID.
            Line1 = Line1.Remove(2, 5);
            Line1 = Line1.Insert(2, NameUID);
            Line2 = Line2.Remove(2, 5);
            Line2 = Line2.Insert(2, NameUID);
            // Remove(68) keeps the first 68 characters, and the checksum is appended as the 69th,
            // recomputed because the number was changed.
            Line1 = Line1.Remove(68) + TLE.CheckSum(Line1); //校验和
            Line2 = Line2.Remove(68) + TLE.CheckSum(Line2);
            CalcTleRet msg = new CalcTleRet();
            msg.Line0 = NameText;
            msg.Line1 = Line1;
            msg.Line2 = Line2;
            TDSCmd tdscmd = new TDSCmd();
            tdscmd.Cmd = TDSCmd.Types.IID.VallelorTleRespond;
            // The SERVER id string is parsed as UInt32, so it must be numeric and fit in 32 bits
            // or this throws before anything is published.
            tdscmd.DstSUID = Convert.ToUInt32(SerializeUid.SerilizeString(LevelUid, systemID.SERVER)); //目的uid
            tdscmd.SrcSUID = Convert.ToUInt32(SerializeUid.SerilizeString(LevelUid, systemID.VALLELOR));
            tdscmd.ForwardFlag = 0;
            Any ddd = Any.Pack(msg);
            tdscmd.Parameters.Add(ddd);
            client.Publish(SerializeUid.SerilizeString(LevelUid, systemID.SERVER), tdscmd.ToByteArray());
            Console.WriteLine(NameText);
            Console.WriteLine(Line1);
            Console.WriteLine(Line2);
            
            // Serializes the message a second time only to print its size.
            Console.WriteLine("pacakge length:" + tdscmd.ToByteArray().Length.ToString());
            Console.WriteLine("Sucess send count:" + ++count);
        }
        /// <summary>
        /// 计算XYZ与AER的转换
        /// </summary>
        /// <param name="args"></param>
        static void calc_xyz(string[] args)
        {
            // Fewer than 11 fields return silently, and no response is published.
            if (args.Count() < 11) return;

            double[] value = new double[11];
            for (int i = 0; i < args.Count(); i++)
            {
                value[i] = Convert.ToDouble(args[i]);
            }

            double[] xyz = new double[3];
            double[] LLA = new double[3];
            double[] orbit = new double[7];
            // The first seven numbers are passed unchanged to Forecast.Xyz2Aer as the orbit array.
            for (int i = 0; i < 7; i++)
                orbit[i] = value[i];
            // Site latitude and longitude arrive in degrees and are converted to radians, e.g. 90
            // becomes π/2; height and the MJD in field 10 are used as given.
            LLA[0] = value[7] * Math.PI / 180;
            LLA[1] = value[8] * Math.PI / 180;
            LLA[2] = value[9];
            double mjd = value[10];


            Forecast.Xyz2Aer(orbit, LLA, mjd, ref xyz);
            // The first two results are converted back to degrees, e.g. π/2 gives 90; the third is
            // sent unchanged.
            xyz[0] = xyz[0] * 180 / Math.PI;
            xyz[1] = xyz[1] * 180 / Math.PI;
            xyz[2] = xyz[2];

            // The reply uses default double formatting joined by ';', with Encoding.Default on
            // both the request and the response.
            string msg = xyz[0] + ";" + xyz[1] + ";" + xyz[2];
            client.Publish("xyz_topic_response", Encoding.Default.GetBytes(msg));
        }
        /// <summary>
        /// 计算轨道
        /// </summary>
        /// <param name="args"></param>
        static void calc_report(string[] args)
        {
            // Needs all 17 fields; fewer get a console note and no reply.
            if (args.Count() < 17)
            {
                Console.WriteLine("args<17");
                return;
            }

            // Any empty field aborts the whole report without a reply, because every field is
            // converted below.
            for(int i = 0; i < args.Length; i++)
            {
                if(args[i].Length == 0)
                {
                    Console.WriteLine("calc_report args[" + i + "] is empty");
                    return;
                }
            }

            // Times must match "yyyy-MM-dd HH:mm:ss" exactly; a null provider means the current
            // culture, and a mismatch throws into the receive handler.
            DateTime TimeB = DateTime.ParseExact(args[0], "yyyy-MM-dd HH:mm:ss", null);
            DateTime TimeE = DateTime.ParseExact(args[1], "yyyy-MM-dd HH:mm:ss", null);
            double MJD_UTCGB = Time.DateTime2ModifiedJulianDate(TimeB);
            double MJD_UTCGE = Time.DateTime2ModifiedJulianDate(TimeE);
            double Lat = Convert.ToDouble(args[2]);
            double Lon = Convert.ToDouble(args[3]);
            double Height = Convert.ToDouble(args[4]);
            double SLICE = Convert.ToDouble(args[5]);
            int slicems = Convert.ToInt32(SLICE * 1000);
            double[] range = new double[6];
            // Fields 6..11 fill range in message order: min/max azimuth, min/max elevation,
            // min/max distance.
            for (int i = 0; i < 6; i++)
                range[i] = Convert.ToDouble(args[i + 6]);
            double PointSlice = Convert.ToDouble(args[12]);
            double PointCollect = Convert.ToDouble(args[13]);
            // PointCollect is the index stride of the ground-track loop; Convert.ToInt32 rounds,
            // so 0.4 becomes 0 and is rejected with a console note.
            if (Convert.ToInt32(PointCollect) <= 0)
            {
                Console.WriteLine("calc_report PointCollect must be positive");
                return;
            }
            string strLine0 = args[14];
            string strLine1 = args[15];
            string strLine2 = args[16];

            BindingList<TLE> TLEs = new BindingList<TLE>();
            List<Aer_List_Facility_Arc> Aer_List_Facility_Arc_List = new List<Aer_List_Facility_Arc>();
            // The ground site takes latitude and longitude in radians and height as given.
            Facility report_facility = new Facility(Lat * Math.PI / 180, Lon * Math.PI / 180, Height);
            try
            {
                // A malformed TLE throws here, and the outer catch prints it without sending a
                // reply.
                Sgp4Propagator sgp4 = new Sgp4Propagator(new TwoLineElementSet(strLine1 + "\n" + strLine2));
                PropagatorPoint LocalizedPoint = sgp4.CreatePoint();
                TLE tle_one = new TLE(strLine0, strLine1, strLine2);
                JulianDate start_date = new JulianDate(TimeB);
                JulianDate stop_date = new JulianDate(TimeE);
                Duration slice = new Duration(0, SLICE);

                // Computes azimuth, elevation and range samples of the TLE over the site between
                // the start and stop times at the SLICE-second step, limited by range; each
                // resulting entry in Detail_Dot is one reported pass.
                Forecast_VALLELOR tic = new Forecast_VALLELOR(report_facility, tle_one, range, start_date, stop_date, slice);
                try
                {
                    tic.Forecast_VALLELOR_Aer();
                    if (tic.Count_TIC > 0)
                    {
                        Aer_List_Facility_Arc_List.AddRange(tic.Detail_Dot);
                    }
                }
                catch (Exception e1)
                {
                    Console.WriteLine(e1.Message);
                    // A failed pass computation ends the report without a reply.
                    return;
                }

                // This local count hides Program.count and numbers consecutive passes of the same
                // catalog number, e.g. numbers 12345, 12345, 23456 give 1, 2, 1.
                int count = 1;
                CalcReportRet RetMsg = new CalcReportRet();
                Console.WriteLine("产生圈次任务总数：" + Aer_List_Facility_Arc_List.Count);
                for (int i = 0; i < Aer_List_Facility_Arc_List.Count; i++)
                {
                    Aer_List_Facility_Arc tlist = new Aer_List_Facility_Arc();
                    tlist = Aer_List_Facility_Arc_List[i];
                    DateTime Timenow = DateTime.Now;

                    if (i > 0 && tlist.Satellite_Catalog_Number == Aer_List_Facility_Arc_List[i - 1].Satellite_Catalog_Number)
                        count++;
                    else
                        count = 1;

                    // Each pass is taken to hold at least one sample, since indices 0 and N-1 are
                    // read directly.
                    int N = tlist.Aer_List.Count;
                    string Satellite_Catalog_Number = tlist.Satellite_Catalog_Number.ToString("00000");
                    string Datet0 = tlist.Aer_List[0].DateTime_UTCG.ToLocalTime().Date.ToString("yyyyMMdd");
                    string Time0 = tlist.Aer_List[0].DateTime_UTCG.ToLocalTime().ToString("HHmmss.fff");
                    string DateN = tlist.Aer_List[N - 1].DateTime_UTCG.ToLocalTime().Date.ToString("yyyyMMdd");
                    string TimeN = tlist.Aer_List[N - 1].DateTime_UTCG.ToLocalTime().ToString("HHmmss.fff");
                    double StartAzi = tlist.Aer_List[0].Azimuth_Rad * 180 / Math.PI;
                    double EndAzi = tlist.Aer_List[N - 1].Azimuth_Rad * 180 / Math.PI;
                    double StartEle = tlist.Aer_List[0].Elevation_Rad * 180 / Math.PI;
                    double MaxEle = StartEle;
                    double MinRng = tlist.Aer_List[0].Range_Metre;
                    double MaxRng = MinRng;
                    string dateStart = tlist.Aer_List[0].DateTime_UTCG.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                    string dateEnd = tlist.Aer_List[N - 1].DateTime_UTCG.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                    string dategggg = tlist.Aer_List[0].DateTime_UTCG.ToLocalTime().ToString("yyyyMMddHHmm");
                    string fileName = Satellite_Catalog_Number + dategggg + ".txt";
                    string f1Name = fileName + ";";
                    string fileName2 = Satellite_Catalog_Number + dategggg + ".dat";
                    string f2Name = fileName2 + ";";
                    string zipName = Satellite_Catalog_Number + TimeB.ToLocalTime().ToString("_yyyyMMddHHmm") + TimeE.ToLocalTime().ToString("_yyyyMMddHHmm") + ".txt";
                    string fzName = zipName + ";";

                    int Max_Index = 0;//MaxEle的位置
                    // A single scan from index 1 finds the highest elevation and the range
                    // extremes, seeded from sample 0.
                    for (int j = 1; j < N; j++)//求MaxEle
                    {
                        if (MaxEle < tlist.Aer_List[j].Elevation_Rad * 180 / Math.PI)
                        {
                            MaxEle = tlist.Aer_List[j].Elevation_Rad * 180 / Math.PI;
                            Max_Index = j;
                        }
                        if (MinRng > tlist.Aer_List[j].Range_Metre)
                            MinRng = tlist.Aer_List[j].Range_Metre;
                        if (MaxRng < tlist.Aer_List[j].Range_Metre)
                            MaxRng = tlist.Aer_List[j].Range_Metre;
                    }
                    Task Task = new Task();
                    Task.Start = dateStart;
                    Task.End = dateEnd;
                    Task.StartAzi = StartAzi;
                    Task.EndAzi = EndAzi;
                    Task.StartEle = StartEle;
                    Task.MaxEle = MaxEle;
                    Task.MinDist = MinRng;
                    Task.MaxDist = MaxRng;
                    for (int j = 0; j < N; j++)
                    {
                        double azi = tlist.Aer_List[j].Azimuth_Rad * 180 / Math.PI;
                        double ele = tlist.Aer_List[j].Elevation_Rad * 180 / Math.PI;
                        double rng = tlist.Aer_List[j].Range_Metre;
                        string azis = azi.ToString("000.0000");
                        string eles = ele.ToString("00.0000");
                        string dates;
                        // Rounds to the nearest second before formatting, which drops
                        // milliseconds, e.g. 12:00:00.700 becomes 12:00:01.
                        if (tlist.Aer_List[j].DateTime_UTCG.Millisecond < 500)
                            dates = tlist.Aer_List[j].DateTime_UTCG.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        else
                            dates = tlist.Aer_List[j].DateTime_UTCG.ToLocalTime().AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss");
                        Obs ob = new Obs();
                        ob.Dt = dates;
                        ob.Azi = azi;
                        ob.Ele = ele;
                        // Range is sent in kilometres; azimuth and elevation in degrees.
                        ob.Range = rng / 1000;
                        Task.Obss.Add(ob);
                    }
                    // Ground-track points are added only for the first pass in a run of one
                    // catalog number, so a satellite's track is not repeated for each of its
                    // passes.
                    if (count == 1)
                    {
                        Duration Collect_Time_Slice = new Duration(0, PointSlice);
                        // The track covers the whole request window at the PointSlice step,
                        // independent of the pass being built.
                        Propagator_VALLELOR Pathway_Fixed = new Propagator_VALLELOR(tle_one, start_date, stop_date, Collect_Time_Slice);
                        try
                        {
                            Pathway_Fixed.Propagator_Fixed();
                            int Pathway_Fixed_Dot_Count = Pathway_Fixed.Detail_Dot_Fixed.Count;
                        }
                        catch (Exception e2)
                        {
                            Console.WriteLine(e2.Message);
                            // A propagation failure skips this pass entirely, its Task included,
                            // and moves on to the next one.
                            continue;
                        }
                        int dtsize = Convert.ToInt32(PointCollect);
                        // Takes every dtsize-th point, e.g. 100 points with stride 10 send indices
                        // 0, 10, …, 90.
                        for (int j = 0; j < Pathway_Fixed.Detail_Dot_Fixed.Count; j += dtsize)
                        {
                            double MJD_UTCG = Pathway_Fixed.Detail_Dot_Fixed.Xyz_List[j].Mjd_UTCG;
                            double X = Pathway_Fixed.Detail_Dot_Fixed.Xyz_List[j].X_Metre;
                            double Y = Pathway_Fixed.Detail_Dot_Fixed.Xyz_List[j].Y_Metre;
                            double Z = Pathway_Fixed.Detail_Dot_Fixed.Xyz_List[j].Z_Metre;
                            // Converts each Cartesian point to latitude and longitude (radians,
                            // changed to degrees below) and altitude in metres, which is sent in
                            // kilometres.
                            Cartesian_LLA tt = new Cartesian_LLA(MJD_UTCG, X, Y, Z);
                            string timess = tt.DateTime_UTCG.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                            double Latss = tt.Latitude_Rad * 180 / Math.PI;
                            double Lonss = tt.Longitude_Rad * 180 / Math.PI;
                            double Hhtss = tt.Altitude_Metre;
                            string Latsss = Latss.ToString("0.00");
                            string Lonsss = Lonss.ToString("0.00");
                            Xxd xxd = new Xxd();
                            xxd.Dt = timess;
                            xxd.Lon = Lonss;
                            xxd.Lat = Latss;
                            xxd.Height = Hhtss/1000;
                            RetMsg.Xxds.Add(xxd);
                        }
                    }
                    RetMsg.Tasks.Add(Task);
                }
                // All tasks and track points go out in one reply, with the same header layout as
                // calc_tle.
                TDSCmd tdscmd = new TDSCmd();
                tdscmd.Cmd = TDSCmd.Types.IID.VallelorReportRespond;
                tdscmd.DstSUID = Convert.ToUInt32(SerializeUid.SerilizeString(LevelUid, systemID.SERVER));
                tdscmd.SrcSUID = Convert.ToUInt32(SerializeUid.SerilizeString(LevelUid, systemID.VALLELOR));
                tdscmd.ForwardFlag = 0;
                Any ddd = Any.Pack(RetMsg);
                tdscmd.Parameters.Add(ddd);
                client.Publish(SerializeUid.SerilizeString(LevelUid, systemID.SERVER),tdscmd.ToByteArray());

                Console.WriteLine("pacakge length:"+tdscmd.ToByteArray().Length);
                // Program.count is named in full because the local count above hides the static
                // counter.
                Console.WriteLine("Sucess send count:" + ++Program.count);
            }
            catch(Exception ex)
            {
                // Any error before the publish is printed, and no reply is sent for this request.
                Console.WriteLine(ex.Message);
            }
        }
        #endregion
    }
}
