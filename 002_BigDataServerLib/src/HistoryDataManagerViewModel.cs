/*
 * Serves one historical data client on the server. ProcessArchiveList starts ProcessQuery on a
 * pool task. For an SQL query it reads measurement rows from PostgreSQL; otherwise it takes the
 * given archives. Deliver then sends progress and test framing messages around each
 * ControlClass.ProcessClientRequests call, and ControlClass holds the socket and fetch delegates
 * given to the constructor. StopProcessing is the flag shared between threads that cuts a query
 * short. The finally block always resets the query state and closes the archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BigDataClientLib;
using Npgsql;
using SpaceElevatorArchiveReader;
using SpaceElevatorTypeWrap;
using static BigDataClientLib.UiMessage;

namespace BigDataServerLib
{
    /// <summary>
    /// One connected historical data client. Runs its query by SQL or by archives on a task of its
    /// own and delivers each measurement through a ControlClass.
    /// </summary>
    public class HistoryDataManagerViewModel
    {
        /// <summary>
        /// Shared with the status object, so the properties below read and write its fields
        /// directly.
        /// </summary>
        public readonly HistoryDataManager _historyDataManager;

        public String Name
        { get { return _historyDataManager.Name; } }
        public SqlQueryObject QueryObject
        { get { return _historyDataManager.QueryObject; } set { _historyDataManager.QueryObject = value; } }
        public ArchiveQueryObject ArchiveObject
        { get { return _historyDataManager.ArchiveObject; } set { _historyDataManager.ArchiveObject = value; } }

        public BaseSocket MSocket { get; set; }
        public bool IsMarkedForDeletion { get; set; }
        /// <summary>
        /// Skips the rest of the running query; it is reset when the query ends.
        /// </summary>
        public bool StopProcessing { get; set; }

        private readonly ControlClass controlClass;
        private readonly Func<string, ArchiveIndex, bool> fetchInfoIndex;
        private readonly Action closeArchive;
        /// <summary>
        /// Starts as a completed task, so IsProcessingArchivesIsReady returns at once before any
        /// query has run.
        /// </summary>
        private Task processing = Task.CompletedTask;

        public HistoryDataManagerViewModel(HistoryDataManager historyDataManager, BaseSocket _dataSocket,
            Func<string, int, QuinterRequest, Mastervalue, bool> fetchData, Func<string, int, List<Quinter>> fetchIndex,
            Func<string, int, QuinterRequest, ulong, Mastervalue, bool> fetchCurve,
            Func<string, ArchiveIndex, bool> fetchInfoIndex, Action closeArchive)
        {
            _historyDataManager = historyDataManager;
            MSocket = _dataSocket;
            controlClass = new ControlClass(_dataSocket, fetchData, fetchIndex, fetchCurve);
            this.fetchInfoIndex = fetchInfoIndex;
            this.closeArchive = closeArchive;
        }

        /// <summary>
        /// Waits for the running query to end.
        /// </summary>
        public bool IsProcessingArchivesIsReady()
        {
            // Blocks the calling thread until the most recently started task ends. The result is
            // always true once Wait returns.
            processing.Wait();
            return true;
        }

        /// <summary>
        /// Runs the query set in QueryObject, or else in ArchiveObject, on its own task.
        /// </summary>
        public void ProcessArchiveList()
        {
            // Does not wait for a previous task, and IsProcessingArchivesIsReady waits only for
            // the newest one.
            processing = Task.Run(ProcessQuery);
        }

        public void StopDataManager()
        {
            IsMarkedForDeletion = true;
            // Ends Deliver's loop before the next measurement; the measurement in progress still
            // finishes.
            StopProcessing = true;
            if (MSocket.ClientSocket.Connected)
                MSocket.ClientSocket.Close();
        }

        private void ProcessQuery()
        {
            try
            {
                // The SQL query takes priority: its rows become archives sent as
                // eQueryType.Archive, and otherwise the given archive list goes out as
                // eQueryType.Curve. If both are null, the resulting exception is caught below and
                // reported as a failed query.
                if (QueryObject != null)
                    Deliver(ReadMeasurements(QueryObject), eQueryType.Archive);
                else
                    Deliver(ArchiveObject.Archives, eQueryType.Curve);
            }
            catch (Exception e)
            {
                // The last argument also delegates the error to the client.
                Display(Name, "The query of data client '" + Name + "' failed: " + e.Message, eType.Error, true);
            }
            finally
            {
                // Runs after success, failure or stop alike, readying the manager for the next
                // ProcessArchiveList.
                QueryObject = null;
                ArchiveObject = null;
                StopProcessing = false;
                closeArchive();
            }
        }

        /// <summary>
        /// HistoricalDataQueryInfo(N, 0), then for each measurement NewTest, EndOfTest, the
        /// client's requests and HistoricalDataQueryInfo(N, i).
        /// </summary>
        private void Deliver(List<Archive> archives, eQueryType queryType)
        {
            // Each message's encoding is looked up by name. EncodingOf throws when a name is
            // missing or listed twice, and that fails the query.
            ServiceSettings settings = TCPServer.Settings;
            // With 3 measurements, the client sees progress (3,0), then (3,1), (3,2) and (3,3) as
            // each one finishes, unless the query is stopped early.
            new HistoricalDataQueryInfo(archives.Count, 0, settings.EncodingOf("HistoricalDataQueryInfo")).Send(MSocket.Send);
            for (int i = 0; i < archives.Count && !StopProcessing; i++)
            {
                Archive archive = archives[i];
                // Only curve queries without stored offsets read the archive index. If
                // fetchInfoIndex returns false, the offsets stay empty and processing goes on.
                if (queryType == eQueryType.Curve && archive.QuinterOffsets.Count == 0)
                {
                    ArchiveIndex index = new ArchiveIndex();
                    if (fetchInfoIndex(archive.Info.FilePath, index))
                        archive.QuinterOffsets = index.QuinterOffsets;
                }
                new NewTest(archive.Info, settings.EncodingOf("NewTest")).Send(MSocket.Send);
                new EndOfTest("", settings.EncodingOf("EndOfTest")).Send(MSocket.Send);
                controlClass.ProcessClientRequests(Name, "EndOfTestEval", queryType, archive);
                new HistoricalDataQueryInfo(archives.Count, i + 1, settings.EncodingOf("HistoricalDataQueryInfo")).Send(MSocket.Send);
            }
        }

        /// <summary>
        /// The measurements of the selection: its PkIdents, or else its time window, ordered by
        /// time; TopN above 0 limits their count.
        /// </summary>
        private static List<Archive> ReadMeasurements(SqlQueryObject query)
        {
            Selection selection = query.Selection;
            List<Archive> archives = new List<Archive>();
            using (NpgsqlConnection connection = new NpgsqlConnection(query.DbConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand())
            {
                command.Connection = connection;
                command.CommandText = "SELECT pk_ident, time_stamp, file_name, file_path, file_offset, serial, type, test_bench, " +
                    "base_type, result, result_id, test_property, test_kind FROM measurement WHERE ";
                // Explicit PkIdents take priority, and the dates are then ignored.
                if (selection.PkIdents.Count > 0)
                {
                    // One array parameter matches all listed ids; a duplicated id still returns
                    // its row once.
                    command.CommandText += "pk_ident = ANY(@pk_idents)";
                    command.Parameters.AddWithValue("pk_idents", selection.PkIdents.ToArray());
                }
                else
                {
                    // BETWEEN includes both bounds.
                    command.CommandText += "time_stamp BETWEEN @date_from AND @date_until";
                    command.Parameters.AddWithValue("date_from", selection.DateFrom);
                    command.Parameters.AddWithValue("date_until", selection.DateUntil);
                }
                command.CommandText += " ORDER BY time_stamp";
                // A TopN of 0 or below returns every matching row; otherwise the first N rows by
                // time_stamp are kept.
                if (selection.TopN > 0)
                {
                    command.CommandText += " LIMIT @top_n";
                    command.Parameters.AddWithValue("top_n", selection.TopN);
                }

                connection.Open();
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column indexes follow the SELECT list, and a NULL in any column makes
                        // its getter throw, which fails the whole query. With ArchiveSearchPath
                        // set, the path is that folder plus file_name, so D:\arch and t1.dat give
                        // D:\arch\t1.dat.
                        MeasurementInfo info = new MeasurementInfo
                        {
                            PkIdent = reader.GetInt32(0),
                            TimeStamp = reader.GetDateTime(1),
                            FileName = reader.GetString(2),
                            FilePath = string.IsNullOrEmpty(query.ArchiveSearchPath) ? reader.GetString(3) : Path.Combine(query.ArchiveSearchPath, reader.GetString(2)),
                            FileOffset = reader.GetInt32(4),
                            Serial = reader.GetString(5),
                            Type = reader.GetString(6),
                            TestBench = reader.GetString(7),
                            BaseType = reader.GetString(8),
                            Result = reader.GetString(9),
                            ResultId = reader.GetInt32(10),
                            TestProperty = reader.GetString(11),
                            TestKind = reader.GetString(12),
                        };
                        archives.Add(new Archive(info, new List<MasterValueClass>(), null));
                    }
                }
            }
            // The rows keep time_stamp order, which is the order in which Deliver sends them.
            return archives;
        }
    }
}
