// Stand-in of the TAS host, which is not rebuilt here: it plays the host's part only. It runs the
// TCPServer inside itself, puts the running test's values into the Alien store, connects one live
// DataClient and signals a test's events, printing what the client received and what Signal
// returned.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using BigDataClientLib;
using BigDataServerLib;
using SpaceElevatorIOWrap;
using SpaceElevatorTypeWrap;

namespace TasHost
{
    public static class Program
    {
        /// <summary>
        /// Two quinters that differ only in their signal.
        /// </summary>
        private static readonly Quinter Speed = new Quinter("Run", "Motor", "Shaft", "Ch1", "Speed", "Bench1");
        private static readonly Quinter Torque = new Quinter("Run", "Motor", "Shaft", "Ch1", "Torque", "Bench1");

        /// <summary>
        /// Prints each callback that the server's events trigger, registering as a live data client
        /// named LiveClient.
        /// </summary>
        private class LiveClient : DataClient
        {
            public LiveClient(IPEndPoint endPoint) : base("LiveClient", endPoint, eClientType.LiveData) { }

            public override void OnNewTest(MeasurementInfo measurementInfo)
            {
                Console.WriteLine($"client: new test of {measurementInfo.Serial}");
            }

            public override void OnNewMode(List<MasterValueClass> measurementValues, string mode, BigDataClientLib.ErrorList errorList)
            {
                Console.WriteLine($"client: end of mode {mode}: " + Describe(measurementValues) + "; host errors: " + string.Join(", ", errorList.Errors));
            }

            /// <summary>
            /// Hands the client's own error list back for the host; Main later reads the stored
            /// list through alien.GetErrorList.
            /// </summary>
            public override void OnNewMode(List<MasterValueClass> measurementValues, string mode, BigDataClientLib.ErrorList receiveErrorList, out BigDataClientLib.ErrorList setErrorList)
            {
                setErrorList = new BigDataClientLib.ErrorList();
                setErrorList.Errors.Add("LiveClient: torque checked in " + mode);
            }

            public override void OnEndOfTest(Archive archive)
            {
                Console.WriteLine($"client: end of test of {archive.Info.Serial}: " + Describe(archive.Data));
            }

            private static string Describe(List<MasterValueClass> values)
            {
                // Writes each value's signal followed by its values, joining entries with "; ".
                return string.Join("; ", values.Select(v => v.Clavis.Signal + " " + string.Join(" ", v.Values)));
            }
        }

        /// <summary>
        /// Collects the results that server.Signal reports, each a string with a client_error held
        /// as an int. The additional-info dictionary passed in is discarded.
        /// </summary>
        private static List<Tuple<string, int>> Signal(TCPServer server, mode_event e, string param = null, MeasurementInfo info = null)
        {
            List<Tuple<string, int>> errors = new List<Tuple<string, int>>();
            server.Signal(new tas_event { m_e = e, m_param = param, m_Info = info }, errors, new Dictionary<string, string>());
            return errors;
        }

        public static void Main()
        {
            // The server runs inside this process, so Signal can be called on it directly.
            TCPServer server = new TCPServer(eServerType.TasAlyser);
            server.StartServer();

            // Fills the live store with two signals of two samples each and one host error before
            // the client connects.
            Alien alien = new Alien();
            alien.SetData(new Mastervalue(new MasterValueClass { Clavis = Speed, Unit = unit_t.u_rpm_e, Values = new[] { 1000f, 1500f }, TimeStamps = new[] { 0f, 1f } }));
            alien.SetData(new Mastervalue(new MasterValueClass { Clavis = Torque, Unit = unit_t.u_Nm_e, Values = new[] { 12.5f, 14f }, TimeStamps = new[] { 0f, 1f } }));
            BigDataClientLib.ErrorList hostErrors = new BigDataClientLib.ErrorList();
            hostErrors.Errors.Add("Host: speed ramp slow");
            alien.SetErrorList(new SpaceElevatorTypeWrap.ErrorList(hostErrors));

            LiveClient client = new LiveClient(new IPEndPoint(TCPServer.DEFAULT_SERVER, TCPServer.DEFAULT_PORT));
            // Torque is requested only for mode Run, and Speed without a mode; both error-list
            // flags are set.
            client.ClavisListOnMode["Run"] = new List<QuinterRequest> { new QuinterRequest { Quinter = Torque } };
            client.ClavisList.Add(new QuinterRequest { Quinter = Speed });
            client.GetErrorList = true;
            client.SetErrorList = true;
            // The loop below retries begin_mode up to 50 times at 100 ms, about five seconds,
            // until Signal reports at least one client.
            client.Connect();
            // The server registers the client on its own thread; a mode's begin sends nothing.
            for (int i = 0; i < 50 && Signal(server, mode_event.s_begin_mode_e, "Run").Count == 0; i++)
                Thread.Sleep(100);

            MeasurementInfo info = new MeasurementInfo { Serial = "SN-4711", TimeStamp = DateTime.Now };
            // insert_candidate sends only NewTest, so the client prints the serial without values.
            Report(mode_event.s_insert_candidate_e, Signal(server, mode_event.s_insert_candidate_e, null, info));
            // end_mode sends NewMode and then runs the client's requests for mode Run.
            Report(mode_event.s_end_mode_e, Signal(server, mode_event.s_end_mode_e, "Run"));
            // Reads the store's error list after the mode ended, to show what is held there now.
            SpaceElevatorTypeWrap.ErrorList returned = new SpaceElevatorTypeWrap.ErrorList();
            alien.GetErrorList(returned);
            Console.WriteLine("host: error list now: " + string.Join(", ", returned.ReturnErrorList().Errors));
            // remove_candidate sends EndOfTest and then runs the end-of-test requests.
            Report(mode_event.s_remove_candidate_e, Signal(server, mode_event.s_remove_candidate_e));

            client.Disconnect();
            server.StopServer();
        }

        private static void Report(mode_event e, List<Tuple<string, int>> errors)
        {
            // Casts each int back to client_error, so results print as names such as Ok or
            // Connection_Error.
            Console.WriteLine($"host: Signal({e}): " + string.Join(", ", errors.Select(c => c.Item1 + " " + (client_error)c.Item2)));
        }
    }
}
