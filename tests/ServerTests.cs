/*
 * Exercises the BigData server over loopback TCP: creating and round-tripping the settings file,
 * starting the built service and stopping it with SIGINT, status reports to a control client,
 * clients that share a name, a mismatched header version, and how a client connects while no
 * server is up. Most tests take a fresh endpoint from TestServer and start a TCPServer on it. They
 * then drive recording clients and poll with TestServer.WaitFor until the server's static manager
 * lists, or the clients' recorded callbacks, reach the expected state. Tests that start a server
 * end by disconnecting their clients and stopping it.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using BigDataClientLib;
using BigDataServerLib;
using Xunit;

namespace BigData.Tests
{
    public class ServerTests
    {
        [Fact]
        public void SettingsFileIsCreatedWhenMissingAndReadBack()
        {
            // A fresh GUID name guarantees the file does not exist yet, so RestoreFromXML takes
            // its create-when-missing path.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            ServiceSettings created = new ServiceSettings { InstancePath = path }.RestoreFromXML();
            Assert.True(File.Exists(path));
            Assert.Empty(created.ObjectEncoding);

            // Defaults are filled in, serialized to InstancePath and read back by a second
            // instance, so the asserts below check what survives the XML round trip rather than
            // the in-memory object.
            created.GetDefaultSettings();
            created.LineConfigurations.Add(new LineSettings { Line = "Line1", DatabaseConnectionsString = "Host=db" });
            ObjectSerializer<ServiceSettings>.Serialize(created);
            ServiceSettings read = new ServiceSettings { InstancePath = path }.RestoreFromXML();

            Assert.Equal(31001, read.IpPort);
            Assert.Equal("127.0.0.1", read.IpAdress);
            Assert.Equal(eObjectEncoding.JSONARY, read.EncodingOf("MasterValueClass"));
            Assert.Equal(eObjectEncoding.JSON, read.EncodingOf("NewTest"));
            Assert.Equal("Host=db", Assert.Single(read.LineConfigurations).DatabaseConnectionsString);
            File.Delete(path);
        }

        [Fact]
        public void ServicePrintsItsAddressAndStopsOnCtrlC()
        {
            using Process service = TestServer.StartProgram("003_BigDataService");

            Assert.Equal("BigDataService listens on 127.0.0.1:31001", service.StandardOutput.ReadLine());
            // kill -INT delivers SIGINT, the same signal as Ctrl+C, so this test needs a Unix-like
            // host with a kill command.
            Process.Start("kill", "-INT " + service.Id).WaitForExit();

            Assert.True(service.WaitForExit(10000));
            Assert.Contains("BigDataService stopped", service.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void GetStatusReportsEachConnectedDataClient()
        {
            IPEndPoint endPoint = TestServer.NextEndPoint();
            TCPServer server = TestServer.Start(endPoint);
            RecordingControlClient control = new RecordingControlClient("Control", endPoint);
            control.Connect();
            RecordingDataClient first = new RecordingDataClient("Data1", endPoint);
            RecordingDataClient second = new RecordingDataClient("Data2", endPoint);
            first.Connect();
            second.Connect();
            // Both data clients must be registered before GetStatus is sent; otherwise the reply
            // could list only one manager.
            TestServer.WaitFor(() => TCPServer.HistoryDataManagers.Count == 2);

            control.TriggerCommand(new ControlSocketCommand(eSocketCommandType.GetStatus));

            TestServer.WaitFor(() => control.Managers.Count == 2);
            // The names are sorted because the test does not rely on the order in which the server
            // reports its managers.
            Assert.Equal(new[] { "Data1", "Data2" }, control.Managers.Select(m => m.Name).OrderBy(n => n));
            control.Disconnect();
            first.Disconnect();
            second.Disconnect();
            server.StopServer();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SecondClientOfTheSameNameIsDeclinedOrReplacesTheFirst(bool overrideConnections)
        {
            IPEndPoint endPoint = TestServer.NextEndPoint();
            TCPServer server = TestServer.Start(endPoint, overrideConnections: overrideConnections);
            RecordingDataClient first = new RecordingDataClient("Data", endPoint);
            first.Connect();
            TestServer.WaitFor(() => TCPServer.HistoryDataManagers.Count == 1);
            // The first client's socket is kept so that the assertions can check by reference
            // whether the registered manager still uses it or has been replaced.
            BaseSocket firstSocket = TCPServer.HistoryDataManagers[0].MSocket;

            RecordingDataClient second = new RecordingDataClient("Data", endPoint);
            second.Connect();

            if (overrideConnections)
            {
                // With overriding on, the list still holds one manager, but its socket must differ
                // from the first one, and the first client must be disconnected.
                TestServer.WaitFor(() => TCPServer.HistoryDataManagers.Count == 1 && TCPServer.HistoryDataManagers[0].MSocket != firstSocket);
                TestServer.WaitFor(() => !first.IsConnected);
            }
            else
            {
                // With overriding off, the second client gets a control message starting with the
                // decline text, and the single registered manager keeps the first socket.
                TestServer.WaitFor(() => second.Messages.Count > 0);
                Assert.StartsWith("Declined Connection Request", second.Messages[0]);
                Assert.Same(firstSocket, Assert.Single(TCPServer.HistoryDataManagers).MSocket);
            }
            first.Disconnect();
            second.Disconnect();
            server.StopServer();
        }

        [Fact]
        public void ConnectionWithAnotherHeaderVersionGetsTheServersVersion()
        {
            IPEndPoint endPoint = TestServer.NextEndPoint();
            TCPServer server = TestServer.Start(endPoint);
            // Server threads write the version log to Console, so output is swapped for a
            // synchronized writer and restored in the finally block even when an assert fails.
            TextWriter console = Console.Out;
            StringWriter captured = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(captured));
            try
            {
                using TcpClient old = new TcpClient();
                old.Connect(endPoint);
                // A raw TcpClient sends the four ASCII digits "0001" as its header version; the
                // server answers with its own four-digit version "0002".
                old.GetStream().Write(System.Text.Encoding.ASCII.GetBytes("0001"));
                byte[] answer = new byte[4];
                old.GetStream().ReadExactly(answer);

                Assert.Equal("0002", System.Text.Encoding.ASCII.GetString(answer));
                // The log line can come after the reply bytes, so the test polls for it instead of
                // reading the output at once.
                TestServer.WaitFor(() => captured.ToString().Contains("Client Version: 1"));
                Assert.Contains("Service Version: 2", captured.ToString());
                // A connection with another version must register neither a data nor a control
                // manager.
                Assert.Empty(TCPServer.HistoryDataManagers);
                Assert.Empty(TCPServer.HistoryControlManagers);
            }
            finally
            {
                Console.SetOut(console);
            }
            server.StopServer();
        }

        [Fact]
        public void ConnectReturnsWhenTheServerIsDownAndReconnectingIsOff()
        {
            // Nothing listens on a fresh endpoint, so the connect attempt must fail.
            RecordingDataClient client = new RecordingDataClient("Alone", TestServer.NextEndPoint());

            // Connect runs on a task with a five-second limit, so a connect that keeps retrying
            // fails the test instead of hanging it.
            Assert.True(Task.Run(client.Connect).Wait(5000));
            client.Disconnect();
        }

        [Fact]
        public void StopServerEndsTheReadOfAConnectionRequest()
        {
            IPEndPoint endPoint = TestServer.NextEndPoint();
            TCPServer server = TestServer.Start(endPoint);
            using TcpClient silent = new TcpClient();
            silent.Connect(endPoint);
            // the server accepts the socket and waits for its connection request
            Thread.Sleep(500);

            server.StopServer();

            // readable without data: the server has closed the socket
            Assert.True(silent.Client.Poll(5000000, SelectMode.SelectRead));
        }

        [Fact]
        public void AutoReconnectingClientConnectsOnceTheServerIsUp()
        {
            IPEndPoint endPoint = TestServer.NextEndPoint();
            RecordingDataClient client = new RecordingDataClient("Early", endPoint);
            // With auto-reconnect on, Connect keeps trying, so it must still be running after 500
            // ms with no server up.
            client.SetAutoReconnect(true, 100);
            Task connecting = Task.Run(client.Connect);
            Thread.Sleep(500);
            Assert.False(connecting.IsCompleted);

            TCPServer server = TestServer.Start(endPoint);

            Assert.True(connecting.Wait(5000));
            // The manager is found by name because the connection only counts once the server has
            // registered it in the static list.
            TestServer.WaitFor(() => TCPServer.HistoryDataManagers.Any(m => m.Name == "Early"));
            client.Disconnect();
            server.StopServer();
        }
    }
}
