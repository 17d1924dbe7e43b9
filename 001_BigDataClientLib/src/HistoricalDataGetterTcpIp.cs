using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Timers;

namespace BigDataClientLib
{
    /// <summary>
    /// Runs one historical query: a data client collects archives while a control client triggers
    /// the export on the server.
    /// </summary>
    public class HistoricalDataGetterTcpIp : IHistoricalDataGetter
    {
        public SqlQueryConfig SqlQueryConfig { get; set; }
        public IPEndPoint IPEndPoint { get; set; }

        public HistoricalDataGetterTcpIp(IPEndPoint iPEndPoint, SqlQueryConfig sqlQueryConfig)
        {
            IPEndPoint = iPEndPoint;
            SqlQueryConfig = sqlQueryConfig;
        }

        public List<Archive> GetData(Selection selection)
        {
            AutoResetEvent finishEvent = new AutoResetEvent(false);
            CustomDataClient newClient = new CustomDataClient(IPEndPoint, finishEvent);
            newClient.ClavisList = selection.QuinterRequests;
            newClient.GetErrorList = selection.ExportErrors;

            CustomControlClient controlClient = new CustomControlClient(IPEndPoint);
            // The query is addressed to the data client by name, so the server sends the results
            // to that connection.
            SqlQueryConfig.ClientId = newClient.ClientName;
            SqlQueryObject sqlQueryObject = new SqlQueryObject(SqlQueryConfig, selection);

            // The data client connects before the query is triggered, so results are not sent to a
            // client that does not exist yet.
            newClient.Connect();
            controlClient.Connect();

            controlClient.TriggerHistoricalArchiveProcessing(sqlQueryObject);

            // Released after the last measurement or by the 10 s timer, whichever comes first.
            finishEvent.WaitOne();

            controlClient.TriggerCommand(new ControlSocketCommand(newClient.ClientName, eSocketCommandType.Shutdown));
            controlClient.Disconnect();

            return newClient.MeasurementList;
        }

        private class CustomDataClient : DataClient
        {
            public AutoResetEvent FinishEvent;
            public List<Archive> MeasurementList = new List<Archive>();
            public System.Timers.Timer InitiatedProcessing;

            public CustomDataClient(IPEndPoint iPEndPoint, AutoResetEvent finishEvent)
                            : base("DataClient_" + Guid.NewGuid().ToString(),
                iPEndPoint, eClientType.HistoricalData)
            {
                FinishEvent = finishEvent;

                InitiatedProcessing = new System.Timers.Timer();
                InitiatedProcessing.Elapsed += NotStarted;
                // Set fires on every 10 s interval, so a query that takes longer returns whatever
                // has been collected so far.
                InitiatedProcessing.Interval = 10000; //in milliseconds
                InitiatedProcessing.Enabled = true;
            }

            public void NotStarted(Object o, ElapsedEventArgs e)
            {
                FinishEvent.Set();
            }

            public override void OnEndOfTest(Archive archive)
            {
                MeasurementList.Add(archive);
            }

            public override void OnHistoricalDataQueryInfo(HistoricalDataQueryInfo historicalDataQueryInfo)
            {
                // Finished when the index reaches the count, e.g. Index 5 of NrOfMeasurements 5.
                if (historicalDataQueryInfo.Index == historicalDataQueryInfo.NrOfMeasurements)
                    FinishEvent.Set();
            }
        }

        private class CustomControlClient : ControlClient
        {       
            public CustomControlClient(IPEndPoint iPEndPoint) : base("ControlClient_" + Guid.NewGuid().ToString(), iPEndPoint) { }
        }
    }
}
