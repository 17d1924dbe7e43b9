/*
 * Shared helpers for the tests: unique loopback endpoints, a settings file written for a TCPServer
 * started on it, rows in the PostgreSQL measurement table, archive files, launching built programs
 * and polling for a condition. Two client subclasses record their callbacks into public lists,
 * adding under a lock on each list because the callbacks come from the client's own thread while
 * the test reads the lists. Because SettingsPath is a member of this class, the static constructor
 * that points the configuration at the test's config file runs before the path is first read.
 */
using System.Configuration;
using System.Diagnostics;
using System.Net;
using BigDataClientLib;
using BigDataServerLib;
using Npgsql;
using Xunit;

namespace BigData.Tests
{
    /// <summary>
    /// Starts a TCPServer as the service does, from the settings file its App.config names, each
    /// server on a port of its own.
    /// </summary>
    internal static class TestServer
    {
        public const string Database = "Host=localhost;Username=bigdata;Password=bigdata;Database=bigdata";
        /// <summary>
        /// Incremented before each use, so the first endpoint gets port 31101 and each later call
        /// gets the next port, even across threads.
        /// </summary>
        private static int lastPort = 31100;

        static TestServer()
        {
            // The test host reads no App.config of its own; this points it at the test's.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(AppContext.BaseDirectory, "BigData.Tests.dll.config"));
        }

        /// <summary>
        /// The InstancePath value is used as a prefix, so it must end with a directory separator
        /// for the file to land inside that folder.
        /// </summary>
        public static string SettingsPath => ConfigurationManager.AppSettings["InstancePath"] + "ServiceSettings.xml";

        public static IPEndPoint NextEndPoint()
        {
            return new IPEndPoint(IPAddress.Loopback, Interlocked.Increment(ref lastPort));
        }

        public static TCPServer Start(IPEndPoint endPoint, eServerType serverType = eServerType.Service, bool overrideConnections = false)
        {
            // The manager lists are static and shared by every server in the process, so they are
            // cleared before each start; otherwise the counts the tests wait for would include
            // earlier tests' clients.
            TCPServer.HistoryDataManagers.Clear();
            TCPServer.HistoryControlManagers.Clear();
            ServiceSettings settings = new ServiceSettings
            {
                IpAdress = "127.0.0.1",
                IpPort = endPoint.Port,
                OverrideConnections = overrideConnections,
                InstancePath = SettingsPath,
            };
            settings.LineConfigurations.Add(new LineSettings { Line = "Line1", DatabaseConnectionsString = Database });
            // The settings are written to SettingsPath before the server is constructed, so the
            // server reads this test's port and override flag from that file.
            ObjectSerializer<ServiceSettings>.Serialize(settings);
            TCPServer server = new TCPServer(serverType);
            server.StartServer();
            return server;
        }

        /// <summary>
        /// Runs SQL on the measurement database with the values as positional parameters.
        /// </summary>
        public static void Sql(string sql, params object[] values)
        {
            using NpgsqlConnection connection = new NpgsqlConnection(Database);
            connection.Open();
            using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            // The parameters have no names, so Npgsql binds them by position: the first value to
            // $1, the second to $2, and so on.
            foreach (object value in values)
                command.Parameters.Add(new NpgsqlParameter { Value = value });
            command.ExecuteNonQuery();
        }

        public static void AddMeasurement(DateTime timeStamp, string filePath, long fileOffset, string serial)
        {
            // The file offset is passed as an int, and the file name column gets only the last
            // path segment of filePath.
            Sql("INSERT INTO measurement (time_stamp, file_name, file_path, file_offset, serial) VALUES ($1, $2, $3, $4, $5)",
                timeStamp, Path.GetFileName(filePath), filePath, (int)fileOffset, serial);
        }

        /// <summary>
        /// Appends one measurement to an archive file as the archive reader reads it, followed by
        /// an EndOfTest that ends it; returns the measurement's offset.
        /// </summary>
        public static long WriteArchive(string path, params MasterValueClass[] values)
        {
            using FileStream file = new FileStream(path, FileMode.Append);
            // The position after opening in append mode is the current file length, which is where
            // this measurement starts.
            long offset = file.Position;
            // Stands in for a socket send: an nrBytes of 0 writes the whole array, and any other
            // value writes only that many leading bytes.
            int send(byte[] bytes, int nrBytes = 0)
            {
                file.Write(bytes, 0, nrBytes == 0 ? bytes.Length : nrBytes);
                return nrBytes;
            }
            foreach (MasterValueClass mvc in values)
                mvc.Send(send, mvc.Clavis.QuinterText());
            // The EndOfTest record is appended after the values, so the reader sees a finished
            // measurement.
            new EndOfTest("end").Send(send);
            return offset;
        }

        public static MasterValueClass Values(string signal, params float[] values)
        {
            // Time stamps are the indexes 0, 1, 2, and so on, so Values("S", 5f, 6f) gives values
            // [5, 6] at times [0, 1] under a fixed Quinter key.
            return new MasterValueClass
            {
                Clavis = new Quinter("Mode1", "Mic", "P1", "Ch1", signal, "Front"),
                Values = values,
                TimeStamps = values.Select((_, i) => (float)i).ToArray(),
            };
        }

        /// <summary>
        /// Starts a built program of the repository, e.g. "examples/TasHost", in its own folder.
        /// </summary>
        public static Process StartProgram(string folder, params string[] args)
        {
            DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory);
            // Four levels up from bin/<config>/<framework>/ under the test project reach the
            // repository root, where the folder is resolved.
            string project = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", folder));
            // Standard output is redirected so that tests can read the program's lines.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = project, RedirectStandardOutput = true };
            // The program's dll is looked up under the same configuration and framework folder
            // names as the test's own output, named after the first .csproj found in the folder.
            start.ArgumentList.Add(Path.Combine(project, "bin", output.Parent.Name, output.Name, Path.ChangeExtension(Path.GetFileName(Directory.GetFiles(project, "*.csproj")[0]), ".dll")));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            return Process.Start(start);
        }

        public static void WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // The condition is checked before the deadline, so one already true passes at once.
            // Otherwise it is rechecked every 20 ms, and the test fails after the timeout, 5000 ms
            // by default.
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Thread.Sleep(20);
            }
        }
    }

    internal class RecordingControlClient : ControlClient
    {
        /// <summary>
        /// The test thread reads Count without the lock while the client thread adds to the list.
        /// </summary>
        public readonly List<HistoryDataManager> Managers = new List<HistoryDataManager>();

        public RecordingControlClient(string name, IPEndPoint endPoint) : base(name, endPoint) { }

        public override void OnHistoryDataManager(HistoryDataManager historyDataManager)
        {
            lock (Managers) Managers.Add(historyDataManager);
        }
    }

    internal class RecordingDataClient : DataClient
    {
        public readonly List<MeasurementInfo> NewTests = new List<MeasurementInfo>();
        public readonly List<Tuple<string, List<MasterValueClass>, ErrorList>> Modes = new List<Tuple<string, List<MasterValueClass>, ErrorList>>();
        public readonly List<Archive> Archives = new List<Archive>();
        public readonly List<string> Messages = new List<string>();
        public int Aborts;
        public ErrorList ErrorsToSend = new ErrorList();

        public RecordingDataClient(string name, IPEndPoint endPoint, eClientType clientType = eClientType.HistoricalData)
            : base(name, endPoint, clientType) { }

        /// <summary>
        /// Read from the test's thread while the client's own thread may be closing the socket;
        /// a socket closed in between is not connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Connected can throw once the socket is disposed; that case is reported as not
                // connected.
                try { return Connected(); }
                catch (ObjectDisposedException) { return false; }
            }
        }

        public override void OnNewTest(MeasurementInfo measurementInfo) { lock (NewTests) NewTests.Add(measurementInfo); }

        public override void OnNewMode(List<MasterValueClass> measurementValues, string mode, ErrorList errorList)
        {
            lock (Modes) Modes.Add(Tuple.Create(mode, measurementValues, errorList));
        }

        public override void OnNewMode(List<MasterValueClass> measurementValues, string mode, ErrorList receiveErrorList, out ErrorList setErrorList)
        {
            // Answers the server with whatever ErrorsToSend holds at that moment, without
            // recording the call.
            setErrorList = ErrorsToSend;
        }

        public override void OnEndOfTest(Archive archive) { lock (Archives) Archives.Add(archive); }

        /// <summary>
        /// Interlocked keeps the count exact when aborts arrive on the client thread while the test
        /// reads the field.
        /// </summary>
        public override void OnAbort(Abort abort) { Interlocked.Increment(ref Aborts); }

        public override void OnControlSocketMessage(ControlSocketMessage controlSocketMessage)
        {
            lock (Messages) Messages.Add(controlSocketMessage.Text);
        }
    }
}
