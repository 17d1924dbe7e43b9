/*
 * Tests archive queries that a control client triggers for a named data client, checking what
 * reaches that data client. xUnit builds a new instance for each test, so each test gets its own
 * server on a fresh end point, its own temporary archive file, and a recording data client and
 * control client that are both connected. Setup waits until the control client knows the one data
 * client. Query sends two archives, one resolved from the file and one carrying its values in
 * memory, and waits until both reach the data client. Dispose disconnects both clients, stops the
 * server and deletes the file.
 */
using System.Net;
using BigDataClientLib;
using BigDataServerLib;
using SpaceElevatorTypeWrap;
using Xunit;

namespace BigData.Tests
{
    public class ArchiveQueryTests : IDisposable
    {
        /// <summary>
        /// Every archive in these tests lists this clavis as requested; the assertions compare its
        /// Signal part, Level, against Peak and Speed.
        /// </summary>
        private static readonly Quinter Level = new Quinter("Mode1", "Mic", "P1", "Ch1", "Level", "Front");
        private readonly IPEndPoint endPoint = TestServer.NextEndPoint();
        private readonly TCPServer server;
        /// <summary>
        /// A GUID name keeps the archive files of separate test instances apart; Dispose deletes
        /// the file again.
        /// </summary>
        private readonly string archivePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".arc");
        private readonly RecordingDataClient data;
        private readonly RecordingControlClient control;

        public ArchiveQueryTests()
        {
            server = TestServer.Start(endPoint);
            // The file holds Level with values 1 and 2 and then Peak with 9; the wildcard test
            // expects exactly these two signals from it.
            TestServer.WriteArchive(archivePath, TestServer.Values("Level", 1, 2), TestServer.Values("Peak", 9));
            data = new RecordingDataClient("Data", endPoint);
            control = new RecordingControlClient("Control", endPoint);
            data.Connect();
            control.Connect();
            // the server announces the connected data client to the new control client
            TestServer.WaitFor(() => control.Managers.Count == 1);
        }

        public void Dispose()
        {
            control.Disconnect();
            data.Disconnect();
            server.StopServer();
            File.Delete(archivePath);
        }

        /// <summary>
        /// One archive on file without offsets, one with its values in memory; both list Level as requested.
        /// </summary>
        private void Query(Quinter request, string filePath)
        {
            // The on-file archive has only a path, with no offsets and no values, so the server
            // has to read the file to find Level in it. The in-memory archive carries Level 7, 8
            // and Speed 50 itself.
            Archive onFile = new Archive { Info = new MeasurementInfo { PkIdent = 1, FilePath = filePath } };
            Archive inMemory = new Archive(new MeasurementInfo { PkIdent = 2 },
                new List<MasterValueClass> { TestServer.Values("Level", 7, 8), TestServer.Values("Speed", 50) }, null);
            onFile.QuinterRequests.Add(Level);
            inMemory.QuinterRequests.Add(Level);
            // What is looked up comes from the data client's own clavis list. With a wildcard
            // here, the tests expect every matching clavis of each archive, not only the Level
            // listed in QuinterRequests.
            data.ClavisList.Add(new QuinterRequest { Quinter = request });
            control.TriggerHistoricalArchiveProcessing(new ArchiveQueryObject { ClientId = "Data", Archives = { onFile, inMemory } });
            // The count is two because the query holds two archives.
            TestServer.WaitFor(() => data.Archives.Count == 2);
        }

        [Fact]
        public void BothArchivesArriveWithTheRequestedValues()
        {
            Query(Level, archivePath);

            // PkIdent 1 and then 2 shows the archives arrive in the order they were listed.
            Assert.Equal(new[] { 1, 2 }, data.Archives.Select(a => a.Info.PkIdent));
            // Peak and Speed stay out because the request names Level exactly, so each archive
            // brings back one value: 1, 2 from the file and 7, 8 from memory.
            Assert.Equal(new float[] { 1, 2 }, Assert.Single(data.Archives[0].Data).Values);
            Assert.Equal(new float[] { 7, 8 }, Assert.Single(data.Archives[1].Data).Values);
        }

        [Fact]
        public void WildcardMatchesTheClavesEachArchiveHas()
        {
            Query(new Quinter("Mode1", "Mic", "P1", "Ch1", "*", "Front"), archivePath);

            // the archive on file lists its claves through the offsets read from the file
            Assert.Equal(new[] { "Level", "Peak" }, data.Archives[0].Data.Select(d => d.Clavis.Signal));
            // The in-memory archive matches from its own list, giving Speed where the file gave
            // Peak.
            Assert.Equal(new[] { "Level", "Speed" }, data.Archives[1].Data.Select(d => d.Clavis.Signal));
        }

        [Fact]
        public void MissingArchiveFileIsReported()
        {
            // A GUID in the name makes sure no file exists at this path.
            string missing = Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid() + ".arc");

            Query(Level, missing);

            // The archive still arrives, without data, and the path it could not find reaches the
            // data client as a message.
            Assert.Empty(data.Archives[0].Data);
            Assert.Contains("The measurement value cannot be delivered because the archive could not be found at the following location: " + missing, data.Messages);
        }

        [Fact]
        public void ArchiveThatCannotBeReadLeavesTheArchivesToTheNextQuery()
        {
            string unreadable = archivePath + ".old";
            // The test expects "0001" to be read as a header of another version, as the header
            // version test in MessageTests shows, so reading this file fails.
            File.WriteAllText(unreadable, "0001");

            // This archive has only a file path, so the server must open the unreadable file.
            control.TriggerHistoricalArchiveProcessing(new ArchiveQueryObject { ClientId = "Data", Archives = { new Archive { Info = new MeasurementInfo { FilePath = unreadable } } } });

            TestServer.WaitFor(() => { lock (data.Messages) return data.Messages.Any(m => m.Contains("' failed: ")); });
            // the next query runs on a thread of its own
            Thread next = new Thread(() => TCPServer.ArchiveManager.FetchData(archivePath, 0, new QuinterRequest { Quinter = Level }, new Mastervalue())) { IsBackground = true };
            next.Start();
            // The query of the good archive must end within five seconds. A false Join means it is
            // still blocked after the failed query.
            Assert.True(next.Join(5000));
            // This file is not the archivePath that Dispose deletes, so it is removed here.
            File.Delete(unreadable);
        }

        [Fact]
        public void ShutdownCommandEndsTheDataClient()
        {
            // The data client must already be listed as a history data manager, so that Single
            // below finds it.
            TestServer.WaitFor(() => TCPServer.HistoryDataManagers.Count == 1);

            control.TriggerCommand(new ControlSocketCommand("Data", eSocketCommandType.Shutdown));

            TestServer.WaitFor(() => !data.IsConnected);
            // After the shutdown command the manager is still in the list, marked for deletion
            // rather than removed.
            Assert.True(TCPServer.HistoryDataManagers.Single().IsMarkedForDeletion);
        }
    }
}
