/*
 * Tests historical queries, which pick measurements from the database's measurement table and
 * fetch their values from one archive file through the server. Each test gets a server on a fresh
 * end point, an emptied table, and one file holding two measurements. These are registered as rows
 * an hour apart, with serials SN1 and SN2, at the offsets that WriteArchive returned. GetData
 * queries through HistoricalDataGetterTcpIp with the test database, and Window selects the whole
 * day with the given requests. Dispose stops the server and removes the rows and the file.
 */
using System.Diagnostics;
using System.Net;
using BigDataClientLib;
using BigDataServerLib;
using Xunit;

namespace BigData.Tests
{
    public class HistoricalQueryTests : IDisposable
    {
        private static readonly DateTime Day = new DateTime(2026, 1, 15);
        private static readonly Quinter Level = new Quinter("Mode1", "Mic", "P1", "Ch1", "Level", "Front");
        private readonly IPEndPoint endPoint = TestServer.NextEndPoint();
        private readonly TCPServer server;
        private readonly string archivePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".arc");

        public HistoricalQueryTests()
        {
            server = TestServer.Start(endPoint);
            // Restarting the identity gives the two rows added below PkIdent 1 and 2, which the
            // assertions depend on.
            TestServer.Sql("TRUNCATE measurement RESTART IDENTITY");
            long first = TestServer.WriteArchive(archivePath, TestServer.Values("Level", 1, 2), TestServer.Values("Peak", 9));
            // Both calls write to the same path, and each returns where its measurement starts.
            // The first measurement holds Level 1, 2 and Peak 9; the second holds only Level 3, 4,
            // 5.
            long second = TestServer.WriteArchive(archivePath, TestServer.Values("Level", 3, 4, 5));
            TestServer.AddMeasurement(Day.AddHours(10), archivePath, first, "SN1");
            TestServer.AddMeasurement(Day.AddHours(11), archivePath, second, "SN2");
        }

        public void Dispose()
        {
            server.StopServer();
            // Only rows that point at this test's file are removed; the next constructor truncates
            // the table anyway.
            TestServer.Sql("DELETE FROM measurement WHERE file_path = $1", archivePath);
            File.Delete(archivePath);
        }

        private List<Archive> GetData(Selection selection, string line = null)
        {
            // Line stays null unless a test names one; the Line1 test shows a named line replacing
            // this connection string.
            SqlQueryConfig config = new SqlQueryConfig { DbConnectionString = TestServer.Database, Line = line };
            return new HistoricalDataGetterTcpIp(endPoint, config).GetData(selection);
        }

        private static Selection Window(params Quinter[] requests)
        {
            // The window runs from midnight to the next midnight, so it covers both measurements,
            // at hours 10 and 11.
            Selection selection = new Selection { DateFrom = Day, DateUntil = Day.AddDays(1) };
            selection.QuinterRequests.AddRange(requests.Select(q => new QuinterRequest { Quinter = q }));
            return selection;
        }

        [Fact]
        public void GetDataReturnsEachMeasurementWithTheRequestedValues()
        {
            List<Archive> archives = GetData(Window(Level));

            // The measurements come back in time order, each with the fields of its row.
            Assert.Equal(new[] { 1, 2 }, archives.Select(a => a.Info.PkIdent));
            Assert.Equal(new[] { "SN1", "SN2" }, archives.Select(a => a.Info.Serial));
            Assert.Equal(Day.AddHours(10), archives[0].Info.TimeStamp);
            Assert.Equal(archivePath, archives[1].Info.FilePath);
            Assert.Equal(new float[] { 1, 2 }, Assert.Single(archives[0].Data).Values);
            MasterValueClass second = Assert.Single(archives[1].Data);
            Assert.Equal(new float[] { 3, 4, 5 }, second.Values);
            // The values keep their time stamps and their JSONARY encoding on the way from the
            // file to the caller.
            Assert.Equal(new float[] { 0, 1, 2 }, second.TimeStamps);
            Assert.Equal(eObjectEncoding.JSONARY, second.Encoding);
        }

        [Fact]
        public void WildcardRequestExpandsAgainstTheArchiveIndex()
        {
            List<Archive> archives = GetData(Window(new Quinter("Mode1", "Mic", "P1", "Ch1", "*", "Front")));

            // The wildcard is expanded per measurement against that measurement's own index: the
            // first has Level and Peak, the second only Level.
            Assert.Equal(new[] { "Level", "Peak" }, archives[0].Data.Select(d => d.Clavis.Signal));
            Assert.Equal(new[] { "Level" }, archives[1].Data.Select(d => d.Clavis.Signal));
        }

        [Fact]
        public void ExportErrorsBringsAnErrorListAfterTheValues()
        {
            Selection selection = Window(Level);
            selection.ExportErrors = true;

            List<Archive> archives = GetData(selection);

            Assert.Equal(2, archives.Count);
            // With ExportErrors each archive also carries an error list, empty here, next to its
            // single Level value.
            Assert.All(archives, a => Assert.Empty(a.Errors.Errors));
            Assert.All(archives, a => Assert.Single(a.Data));
        }

        [Fact]
        public void MissingClavisBringsClavisNotFound()
        {
            RecordingDataClient data = new RecordingDataClient("Data", endPoint);
            // The data client asks for a clavis that neither measurement holds.
            data.ClavisList.Add(new QuinterRequest { Quinter = new Quinter("Mode1", "Mic", "P1", "Ch1", "Missing", "Front") });
            RecordingControlClient control = new RecordingControlClient("Control", endPoint);
            data.Connect();
            control.Connect();
            TestServer.WaitFor(() => control.Managers.Count == 1);

            SqlQueryConfig config = new SqlQueryConfig { ClientId = "Data", DbConnectionString = TestServer.Database };
            // Window() names no requests, so the clavis sought comes from the data client's list.
            control.TriggerHistoricalArchiveProcessing(new SqlQueryObject(config, Window()));

            // Both measurements still arrive, with no data.
            TestServer.WaitFor(() => data.Archives.Count == 2);
            // The report names the clavis in its text form, which contains Signal:Missing.
            Assert.Contains(data.Messages, m => m.StartsWith("Clavis not found in Measurement: ") && m.Contains("Signal:Missing"));
            Assert.All(data.Archives, a => Assert.Empty(a.Data));
            // These clients belong to this test alone, and Dispose only stops the server, so the
            // test disconnects them itself.
            control.Disconnect();
            data.Disconnect();
        }

        [Fact]
        public void PkIdentsAndTopNLimitTheMeasurements()
        {
            Selection byIdent = Window(Level);
            byIdent.PkIdents.Add(2);
            // Moving DateFrom up to DateUntil leaves a window with no rows in it. The expected
            // result shows PkIdent 2 being selected through PkIdents alone.
            byIdent.DateFrom = byIdent.DateUntil;
            Selection firstOnly = Window(Level);
            // TopN 1 keeps only the first measurement in time order, PkIdent 1.
            firstOnly.TopN = 1;

            Assert.Equal(new[] { 2 }, GetData(byIdent).Select(a => a.Info.PkIdent));
            Assert.Equal(new[] { 1 }, GetData(firstOnly).Select(a => a.Info.PkIdent));
        }

        [Fact]
        public void WindowWithoutMeasurementsReturnsAtOnce()
        {
            Selection selection = Window(Level);
            // A window a year back matches no row.
            selection.DateFrom = selection.DateUntil = Day.AddYears(-1);
            Stopwatch watch = Stopwatch.StartNew();

            Assert.Empty(GetData(selection));
            // An empty result must come back within five seconds rather than after a wait for
            // data.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), watch.Elapsed.ToString());
        }

        [Fact]
        public void QueryNamingALineUsesTheLinesDatabase()
        {
            // A host under .invalid never resolves, so the two results can only come from the
            // database configured for Line1.
            SqlQueryConfig config = new SqlQueryConfig { DbConnectionString = "Host=no-such-host.invalid", Line = "Line1" };

            Assert.Equal(2, new HistoricalDataGetterTcpIp(endPoint, config).GetData(Window(Level)).Count);
        }

        [Fact]
        public void ExampleReturnsTheValuesAndExits()
        {
            using Process process = TestServer.StartProgram("examples/HistoricalQuery",
                endPoint.ToString(), "Line1", "2026-01-15", "2026-01-16", "Mode1,Mic,P1,Ch1,Level,Front");

            Assert.True(process.WaitForExit(20000));
            string printed = process.StandardOutput.ReadToEnd();
            Assert.Contains("2 measurement(s)", printed);
            // The second measurement's Level values 3, 4, 5 are printed after the clavis text and
            // the unit.
            Assert.Contains("Signal:Level;Location:Front [u_invalid_e]: 3 4 5", printed);
            // On exit the example leaves every history manager marked for deletion.
            TestServer.WaitFor(() => TCPServer.HistoryDataManagers.All(m => m.IsMarkedForDeletion));
        }

        [Fact]
        public void DeliveryHandsOnEachNewMeasurementOnceWithItsData()
        {
            // The table is emptied again so that only the two rows this test adds are there to
            // deliver.
            TestServer.Sql("TRUNCATE measurement RESTART IDENTITY");
            List<Archive> delivered = new List<Archive>();
            HistoricalDataDelivery delivery = new HistoricalDataDelivery(
                new HistoricalDataGetterTcpIp(endPoint, new SqlQueryConfig { DbConnectionString = TestServer.Database }),
                data => { lock (delivered) delivered.AddRange(data); });
            delivery.PullFrequency = TimeSpan.FromMilliseconds(500);
            // Offset 0 points at the first measurement, whose Level is 1, 2. The row lies a second
            // back, so it falls after the start given below.
            TestServer.AddMeasurement(DateTime.Now.AddSeconds(-1), archivePath, 0, "SN1");

            Selection selection = new Selection();
            selection.QuinterRequests.Add(new QuinterRequest { Quinter = Level });

            // Delivery starts one minute back, so it covers the row just added and any row added
            // later.
            delivery.StartDelivery(selection, DateTime.Now.AddMinutes(-1));
            TestServer.WaitFor(() => delivered.Count == 1, 15000);
            // A second row added while delivery runs must be picked up by a later pull.
            TestServer.AddMeasurement(DateTime.Now.AddSeconds(-1), archivePath, 0, "SN2");
            TestServer.WaitFor(() => delivered.Count == 2, 15000);
            // At a pull every 500 ms, the 1.5 s sleep spans about three more pulls, so a
            // measurement delivered twice would show in the serials checked below.
            Thread.Sleep(1500);
            delivery.StopDelivery();

            Assert.Equal(new[] { "SN1", "SN2" }, delivered.Select(a => a.Info.Serial));
            // Both rows point at offset 0, so each delivery carries the same Level 1, 2.
            Assert.All(delivered, a => Assert.Equal(new float[] { 1, 2 }, Assert.Single(a.Data).Values));
        }
    }
}
