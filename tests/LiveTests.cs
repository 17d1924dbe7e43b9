/*
 * Tests the live-data path, in which the host calls Signal on a TasAlyser server with test events
 * and a connected live client receives mode ends, new tests, test archives and aborts. The
 * constructor fills Alien's static store, which every Alien instance shares, with Speed, Torque
 * and one host error. It then connects a recording client that wants Torque at the end of Mode1
 * and Speed for the whole test, and that trades error lists. Signal hands the host event to the
 * server and returns the client and error-code pairs the server filled in.
 */
using System.Diagnostics;
using System.Net;
using BigDataClientLib;
using BigDataServerLib;
using SpaceElevatorIOWrap;
using SpaceElevatorTypeWrap;
using Xunit;

namespace BigData.Tests
{
    public class LiveTests : IDisposable
    {
        private readonly TCPServer server;
        private readonly RecordingDataClient client;

        public LiveTests()
        {
            IPEndPoint endPoint = TestServer.NextEndPoint();
            server = TestServer.Start(endPoint, eServerType.TasAlyser);
            // Each new Alien works on the same static store, so the instances need not be kept.
            // SetData replaces any value with the same clavis.
            new Alien().SetData(new Mastervalue(TestServer.Values("Speed", 1000, 1500)));
            new Alien().SetData(new Mastervalue(TestServer.Values("Torque", 12)));
            BigDataClientLib.ErrorList hostErrors = new BigDataClientLib.ErrorList();
            hostErrors.Errors.Add("Host error");
            new Alien().SetErrorList(new SpaceElevatorTypeWrap.ErrorList(hostErrors));

            // GetErrorList makes the client receive the host's errors, and SetErrorList makes it
            // send ErrorsToSend back, which replaces Alien's list.
            client = new RecordingDataClient("Live", endPoint, eClientType.LiveData) { GetErrorList = true, SetErrorList = true };
            // Torque is asked for only at the end of Mode1; Speed below is what the test's archive
            // carries.
            client.ClavisListOnMode["Mode1"] = new List<QuinterRequest> { new QuinterRequest { Quinter = TestServer.Values("Torque").Clavis } };
            client.ClavisList.Add(new QuinterRequest { Quinter = TestServer.Values("Speed").Clavis });
            client.ErrorsToSend.Errors.Add("Client error");
            client.Connect();
            // a mode's begin sends nothing; it shows when the server has registered the client
            TestServer.WaitFor(() => Signal(mode_event.s_begin_mode_e).Count == 1);
        }

        public void Dispose()
        {
            client.Disconnect();
            server.StopServer();
        }

        private List<Tuple<string, int>> Signal(mode_event e, string param = null, MeasurementInfo info = null)
        {
            List<Tuple<string, int>> errors = new List<Tuple<string, int>>();
            // The dictionary is passed empty; only the error pairs are read back.
            server.Signal(new tas_event { m_e = e, m_param = param, m_Info = info }, errors, new Dictionary<string, string>());
            return errors;
        }

        [Fact]
        public void InsertCandidateBringsNewTest()
        {
            Signal(mode_event.s_insert_candidate_e, info: new MeasurementInfo { Serial = "SN-Live" });

            TestServer.WaitFor(() => client.NewTests.Count == 1);
            Assert.Equal("SN-Live", client.NewTests[0].Serial);
        }

        [Fact]
        public void EndOfModeBringsTheLiveValuesAndTradesErrorLists()
        {
            // Exactly one pair comes back, the Live client with Ok.
            Assert.Equal(Tuple.Create("Live", (int)client_error.Ok), Assert.Single(Signal(mode_event.s_end_mode_e, "Mode1")));

            TestServer.WaitFor(() => client.Modes.Count == 1);
            Assert.Equal("Mode1", client.Modes[0].Item1);
            MasterValueClass torque = Assert.Single(client.Modes[0].Item2);
            Assert.Equal("Torque", torque.Clavis.Signal);
            Assert.Equal(new float[] { 12 }, torque.Values);
            // The client receives the host's error, and its own "Client error" then replaces the
            // list in Alien.
            Assert.Equal(new[] { "Host error" }, client.Modes[0].Item3.Errors);
            SpaceElevatorTypeWrap.ErrorList inAlien = new SpaceElevatorTypeWrap.ErrorList();
            new Alien().GetErrorList(inAlien);
            Assert.Equal(new[] { "Client error" }, inAlien.ReturnErrorList().Errors);
        }

        [Fact]
        public void RemoveCandidateBringsTheTestsArchive()
        {
            // A test has to be inserted before removing it brings that test's archive.
            Signal(mode_event.s_insert_candidate_e, info: new MeasurementInfo { Serial = "SN-Live" });

            Assert.Equal(Tuple.Create("Live", (int)client_error.Ok), Assert.Single(Signal(mode_event.s_remove_candidate_e)));

            TestServer.WaitFor(() => client.Archives.Count == 1);
            Assert.Equal("SN-Live", client.Archives[0].Info.Serial);
            // The archive holds Speed, from the client's ClavisList, with the 1000 and 1500 stored
            // in Alien.
            Assert.Equal(new float[] { 1000, 1500 }, Assert.Single(client.Archives[0].Data).Values);
        }

        [Fact]
        public void AbortBringsOnAbort()
        {
            Signal(mode_event.s_abort_test_run_e);

            TestServer.WaitFor(() => client.Aborts == 1);
        }

        [Fact]
        public void GoneClientIsReportedOnceAndDropped()
        {
            client.Disconnect();

            // The first signal after the client has gone reports Connection_Error for it. The
            // second returns no pair, since the client has been dropped.
            Assert.Equal(Tuple.Create("Live", (int)client_error.Connection_Error), Assert.Single(Signal(mode_event.s_end_mode_e, "Mode1")));
            Assert.Empty(Signal(mode_event.s_end_mode_e, "Mode1"));
        }

        [Fact]
        public void ExampleHostSignalsItsLiveClient()
        {
            using Process host = TestServer.StartProgram("examples/TasHost");

            Assert.True(host.WaitForExit(20000));
            string printed = host.StandardOutput.ReadToEnd();
            // The example's output shows both the mode data and the error-list trade seen from
            // each side.
            Assert.Contains("client: end of mode Run: Torque 12.5 14; host errors: Host: speed ramp slow", printed);
            Assert.Contains("host: error list now: LiveClient: torque checked in Run", printed);
            Assert.Contains("client: end of test of SN-4711: Speed 1000 1500", printed);
            Assert.Contains("host: Signal(s_remove_candidate_e): LiveClient Ok", printed);
        }

        [Fact]
        public void StopServerShutsTheLiveClientDown()
        {
            // Stopping the server must disconnect the live client; Dispose then stops the server a
            // second time.
            server.StopServer();

            TestServer.WaitFor(() => !client.IsConnected);
        }
    }
}
