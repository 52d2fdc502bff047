/*
 * Runs the built program end to end against a real mosquitto broker and checks its MQTT answers.
 * ProgramFixture copies the build output to a temporary directory and writes a config.ini and a
 * mosquitto.conf for a free loopback port. It then starts the broker and the program and connects
 * a test client subscribed to the answer topics; lines the program prints on stdout tell the
 * fixture when it has connected or tried the broker. Ask empties the inbox, publishes requests and
 * waits for the next answer, and Command wraps protobuf parameters in a TDSCmd. Through
 * IClassFixture all tests share one program and broker, except the late-start test, which builds
 * its own fixture.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic_Astrodynamics;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Satllite.Protobuf.TDSCmd;
using Satllite.Protobuf.Vallelor;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using VALLELOR.Foundation.Propagators;
using Xunit;

namespace VALLELOR.Tests
{
    /// <summary>
    /// mosquitto on a free loopback port, and the program started from a copy of its build output whose config.ini
    /// points at it; a client that has subscribed to the program's answer topics.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        public const string RequestTopic = "16909060", AnswerTopic = "16909057"; // [role] 1.2.3: system 4 (VALLELOR), 1 (SERVER)
        /// <summary>
        /// Milliseconds, used for every wait: the program reaching or trying the broker, the client
        /// connecting, and each answer.
        /// </summary>
        private const int Wait = 60000;
        /// <summary>
        /// A new GUID per fixture, so the late-start test's second fixture never shares files with
        /// the shared one.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "vallelor-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled on the client's receive thread and emptied by Ask; the blocking collection lets
        /// Ask wait with a timeout.
        /// </summary>
        private readonly BlockingCollection<MqttMsgPublishEventArgs> inbox = new BlockingCollection<MqttMsgPublishEventArgs>();
        private Process broker, program;
        private readonly MqttClient client;
        /// <summary>
        /// up is set when the program prints that it is connected; refused is set when it prints a
        /// line starting with MqttConnect, and it is awaited only when the program starts first.
        /// </summary>
        private readonly ManualResetEventSlim up = new ManualResetEventSlim(), refused = new ManualResetEventSlim();

        public ProgramFixture() : this(true)
        {
        }

        /// <summary>With brokerFirst false the program starts before mosquitto.</summary>
        internal ProgramFixture(bool brokerFirst)
        {
            try
            {
                // Port 0 lets the OS pick a free port; stopping the listener releases it for
                // mosquitto.
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();

                // tests/bin/<configuration>/<framework> → 005_MqttVALLELOR/bin/<configuration>/<framework>
                var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
                string built = Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "005_MqttVALLELOR", "bin", bin.Parent.Name, bin.Name);
                Directory.CreateDirectory(dir);
                // Only top-level files are copied; subdirectories of the build output are not.
                foreach (string file in Directory.GetFiles(built))
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
                // The mqtt-local section points the program at this fixture's broker, and the role
                // levels 1, 2 and 3 match the request topic's comment.
                File.WriteAllText(Path.Combine(dir, "config.ini"), "[role]\nlevel1=1\nlevel2=2\nlevel3=3\n\n[mqtt-local]\nserver=127.0.0.1\nport=" + port + "\n");
                File.WriteAllText(Path.Combine(dir, "mosquitto.conf"), "listener " + port + " 127.0.0.1\nallow_anonymous true\n");

                // The program is launched before any broker listens, and the fixture waits until
                // it reports a failed attempt, so the broker really comes up after the program has
                // tried it.
                if (!brokerFirst)
                {
                    StartProgram();
                    if (!refused.Wait(Wait))
                        throw new TimeoutException("The program did not try the broker.");
                }
                broker = Start("mosquitto", "-c mosquitto.conf", false);
                client = new MqttClient("127.0.0.1", port, false, null, null, MqttSslProtocols.None);
                // Retries every 100 ms while mosquitto starts; the when filter swallows failures
                // only within Wait, after which the exception reaches the catch below.
                for (var watch = Stopwatch.StartNew(); !client.IsConnected; Thread.Sleep(100))
                {
                    try { client.Connect("vallelor-tests", "", "", true, 60); }
                    catch (Exception) when (watch.ElapsedMilliseconds < Wait) { }
                }
                client.MqttMsgPublishReceived += (s, e) => inbox.Add(e);
                // QoS 0 on both topics: AnswerTopic carries TDSCmd answers, xyz_topic_response
                // carries answers to xyz requests.
                client.Subscribe(new[] { AnswerTopic, "xyz_topic_response" }, new byte[] { 0, 0 });

                // Starting the program only after the subscription means none of its answers can
                // be missed.
                if (brokerFirst)
                    StartProgram();
                if (!up.Wait(Wait))
                    throw new TimeoutException("The program did not connect to the broker.");
            }
            catch
            {
                // An exception from a constructor leaves no object for the caller to dispose, so
                // started processes and the directory are cleaned up here.
                Dispose();
                throw;
            }
        }

        private void StartProgram()
        {
            program = Start("mono", "Mqtt_VALLELOR.exe", true);
            // The handler is attached before BeginOutputReadLine so no line is missed; Data is
            // null when the stream ends.
            program.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null && e.Data.StartsWith("Connect state:True")) up.Set();
                if (e.Data != null && e.Data.StartsWith("MqttConnect")) refused.Set();
            };
            program.BeginOutputReadLine();
        }

        private Process Start(string file, string arguments, bool readOutput)
        {
            // The output encoding is set only when output is redirected and is otherwise null.
            var start = new ProcessStartInfo(file, arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = readOutput, StandardOutputEncoding = readOutput ? Encoding.UTF8 : null };
            return Process.Start(start);
        }

        /// <summary>Publishes the requests in order and returns the next message on an answer topic (waits at most a minute).</summary>
        public MqttMsgPublishEventArgs Ask(params (string Topic, byte[] Message)[] requests)
        {
            // Discards answers left over from earlier calls, so the returned message follows these
            // requests.
            while (inbox.TryTake(out _)) { }
            foreach (var r in requests)
                client.Publish(r.Topic, r.Message);
            // Only the first answer is returned; any later ones stay in the inbox until the next
            // Ask empties it.
            Assert.True(inbox.TryTake(out MqttMsgPublishEventArgs answer, Wait), "No answer to the requests.");
            return answer;
        }

        /// <summary>A TDSCmd to the program.</summary>
        public static (string, byte[]) Command(TDSCmd.Types.IID cmd, IMessage parameters)
        {
            // The destination is the request topic as a number and the source is the answer topic;
            // Answer checks that the reply is addressed back to that source.
            var t = new TDSCmd { Cmd = cmd, DstSUID = uint.Parse(RequestTopic), SrcSUID = uint.Parse(AnswerTopic) };
            t.Parameters.Add(Any.Pack(parameters));
            return (RequestTopic, t.ToByteArray());
        }

        public void Dispose()
        {
            foreach (Process p in new[] { program, broker }) // the broker last: closing the client's connection ends its thread
            {
                // The null checks cover a Dispose from the constructor's catch before either
                // process was started.
                try { p?.Kill(); p?.WaitForExit(10000); }
                catch (InvalidOperationException) { } // already gone
            }
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }
    }

    public class ProgramTests : IClassFixture<ProgramFixture>
    {
        private const string Line1 = "1 25544U 98067A   08264.51782528 -.00002182  00000-0 -11606-4 0  2927";
        private const string Line2 = "2 25544  51.6416 247.4627 0006703 130.5360 325.0288 15.72125391563537";
        private readonly ProgramFixture fixture;

        // Position (m) and velocity (m/s) in J2000 at MJD 60000.25, site at 40° N 116° E 50 m, at MJD 60000.5.
        private static readonly double[] Orbit = { 60000.25, -2000000, 4500000, 4800000, 7000, 0, 0 }, Site = { 40, 116, 50 };
        /// <summary>
        /// Seven orbit values, three site values and the observation MJD, joined by semicolons; "R"
        /// formatting writes doubles that parse back to the same values.
        /// </summary>
        private static readonly (string, byte[]) Xyz =
            ("xyz_topic_parameter", Encoding.UTF8.GetBytes(string.Join(";", Orbit.Concat(Site).Concat(new[] { 60000.5 }).Select(v => v.ToString("R")))));

        public ProgramTests(ProgramFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Checks the topic, the command id and the destination, then requires exactly one packed
        /// parameter (Single throws otherwise) and unpacks it as T.
        /// </summary>
        private static T Answer<T>(MqttMsgPublishEventArgs e, TDSCmd.Types.IID cmd) where T : IMessage, new()
        {
            Assert.Equal(ProgramFixture.AnswerTopic, e.Topic);
            TDSCmd t = TDSCmd.Parser.ParseFrom(e.Message);
            Assert.Equal(cmd, t.Cmd);
            Assert.Equal(uint.Parse(ProgramFixture.AnswerTopic), t.DstSUID);
            return t.Parameters.Single().Unpack<T>();
        }

        private static CalcReportReq Report()
        {
            return new CalcReportReq
            {
                StartDateTime = "2008-09-20 12:00:00", EndDateTime = "2008-09-21 00:00:00",
                Latitude = 40, Longitude = 116, Altitude = 50, Slice = 10,
                MinAzi = 90, MaxAzi = 270, MinEle = 10, MaxEle = 80, MinDist = 0, MaxDist = 2000000,
                PointSlice = 60, PointCollect = 5, Line0 = "ISS (ZARYA)", Line1 = Line1, Line2 = Line2
            };
        }

        // Mean elements fitted in TEME of date: the epoch and id are exact, the J2000 elements come back within J2 and precession.
        [Fact]
        public void TleRequestIsAnsweredWithTheElementsSent()
        {
            var req = new CalcTleReq { NoradID = 25544, NoradName = "ISS", Year = 2024, Month = 1, Day = 2, Hour = 3, Minute = 4, Second = 5, A = 6780000, Ee = 0.01, I = 51.6, Raan = 10, Arc = 20, M = 30 };
            var ret = Answer<CalcTleRet>(fixture.Ask(ProgramFixture.Command(TDSCmd.Types.IID.VallelorTle, req)), TDSCmd.Types.IID.VallelorTleRespond);

            // Rebuilds the TLE text from the three returned lines, separated by newlines.
            var tle = new TwoLineElementSet(ret.Line0 + "\n" + ret.Line1 + "\n" + ret.Line2, true);
            Assert.Equal("ISS", tle.Name);
            Assert.Equal("25544", tle.SatelliteNumber);
            // The epoch must match the requested time to within 1 ms.
            Assert.InRange((tle.Epoch.ToDateTime() - new DateTime(2024, 1, 2, 3, 4, 5)).TotalMilliseconds, -1, 1);
            // TwoLineElementSet keeps the lines' units: degrees and revolutions a day.
            Assert.Equal(51.6, tle.Inclination, 0.3);
            Assert.Equal(10, tle.RightAscensionOfAscendingNode, 0.5);
            Assert.Equal(0.01, tle.Eccentricity, 0.002);
            // Only the sum is checked, against Arc 20 + M 30 = 50 degrees, wrapped to 0–360.
            Assert.Equal(50, (tle.ArgumentOfPerigee + tle.MeanAnomaly) % 360, 0.5);
            // Kepler's third law with Earth's gravitational parameter: sqrt(GM/a³) ≈ 1.131e-3
            // rad/s for a = 6780000 m, times 86400/2π ≈ 15.55 revolutions a day, allowed to differ
            // by 1%.
            double revsPerDay = Math.Sqrt(3.986004418e14 / Math.Pow(6780000, 3)) * 86400 / (2 * Math.PI);
            Assert.Equal(revsPerDay, tle.MeanMotion, 0.01 * revsPerDay);
        }

        [Fact]
        public void ReportHasPassesInsideTheLimitsAndTheTrack()
        {
            CalcReportReq req = Report();
            var ret = Answer<CalcReportRet>(fixture.Ask(ProgramFixture.Command(TDSCmd.Types.IID.VallelorReport, req)), TDSCmd.Types.IID.VallelorReportRespond);

            Assert.NotEmpty(ret.Tasks);
            foreach (Task task in ret.Tasks)
            {
                Assert.NotEmpty(task.Obss);
                // MaxEle must equal the highest elevation among the pass's points to 9 decimal
                // places.
                Assert.Equal(task.Obss.Max(o => o.Ele), task.MaxEle, 9);
                foreach (Obs o in task.Obss)
                {
                    Assert.InRange(o.Azi, req.MinAzi, req.MaxAzi);
                    Assert.InRange(o.Ele, req.MinEle, req.MaxEle);
                    // Range is multiplied by 1000 before it is compared with the limits, which are
                    // in metres, so Range is read as kilometres.
                    Assert.InRange(o.Range * 1000, req.MinDist, req.MaxDist);
                }
            }
            // 12 h of track at 60 s, every 5th point.
            Assert.Equal(721 / 5 + 1, ret.Xxds.Count);
            // The latitude bound of 52 sits just above the 51.6 degree inclination; heights must
            // lie between 300 and 450.
            Assert.All(ret.Xxds, x => { Assert.InRange(Math.Abs(x.Lat), 0, 52); Assert.InRange(x.Height, 300, 450); });
        }

        [Fact]
        public void XyzRequestIsAnsweredWithAzimuthElevationRange()
        {
            string[] answer = Encoding.UTF8.GetString(fixture.Ask(Xyz).Message).Split(';');

            double[] aer = new double[3];
            // The site's degrees are converted to radians for Xyz2Aer; its angles are converted
            // back to degrees before they are compared with the program's answer.
            Forecast.Xyz2Aer(Orbit, new[] { Site[0] * Math.PI / 180, Site[1] * Math.PI / 180, Site[2] }, 60000.5, ref aer);
            Assert.Equal(3, answer.Length);
            Assert.Equal(aer[0] * 180 / Math.PI, double.Parse(answer[0]), 9);
            Assert.Equal(aer[1] * 180 / Math.PI, double.Parse(answer[1]), 9);
            // The range must agree to a relative 1e-6.
            Assert.Equal(aer[2], double.Parse(answer[2]), 1e-6 * aer[2]);
        }

        // Refused requests publish nothing: the next answer is the one to the xyz request sent after them.
        [Fact]
        public void ReportWithAnEmptyFieldOrNoPointCollectIsNotAnswered()
        {
            CalcReportReq empty = Report(), none = Report();
            // One report has an empty Line0 and the other has PointCollect 0; each should be
            // refused.
            empty.Line0 = "";
            none.PointCollect = 0;
            var answer = fixture.Ask(ProgramFixture.Command(TDSCmd.Types.IID.VallelorReport, empty), ProgramFixture.Command(TDSCmd.Types.IID.VallelorReport, none), Xyz);
            Assert.Equal("xyz_topic_response", answer.Topic);
        }

        // Started before its broker, the program waits for it and then answers.
        [Fact]
        public void ProgramStartedBeforeItsBrokerAnswersOnceTheBrokerIsUp()
        {
            // Builds its own fixture, with its own port and directory, and the using block
            // disposes it.
            using (var late = new ProgramFixture(false))
                Assert.Equal("xyz_topic_response", late.Ask(Xyz).Topic);
        }
    }
}
