/*
 * Fetches archives for a Selection using two short-lived clients on the same endpoint. A data
 * client collects each completed measurement. A control client sends the query naming that data
 * client, and afterwards asks the server to shut the data client down. GetData blocks until the
 * data client signals, either on the last progress report or after ten seconds without one. The
 * collected list is shared between the receive thread and the caller under a lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Timers;

namespace BigDataClientLib
{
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
            // The timer starts in this constructor, so the ten seconds also cover connecting and
            // sending the query.
            CustomDataClient newClient = new CustomDataClient(IPEndPoint, finishEvent);
            newClient.ClavisList = selection.QuinterRequests;
            newClient.GetErrorList = selection.ExportErrors;

            CustomControlClient controlClient = new CustomControlClient(IPEndPoint);
            SqlQueryConfig.ClientId = newClient.ClientName;
            SqlQueryObject sqlQueryObject = new SqlQueryObject(SqlQueryConfig, selection);

            // Each Connect blocks until its socket is up or its thread gives up, so the data
            // client's connection exists before the control client sends the query.
            newClient.Connect();
            controlClient.Connect();

            controlClient.TriggerHistoricalArchiveProcessing(sqlQueryObject);

            // Released after the last measurement or by the timer after 10 s without progress.
            finishEvent.WaitOne();
            // Disposing stops the timer, so NotStarted cannot fire again after GetData has moved
            // on.
            newClient.InitiatedProcessing.Dispose();

            // The command names the data client, whose OnControlSocketCommand disconnects itself
            // when ClientId matches its ClientName.
            controlClient.TriggerCommand(new ControlSocketCommand(newClient.ClientName, eSocketCommandType.Shutdown));
            controlClient.Disconnect();

            // A copy, so that an archive that still arrives after the timer does not change it.
            lock (newClient.MeasurementList)
                return new List<Archive>(newClient.MeasurementList);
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
                // Fires when 10 s pass without a HistoricalDataQueryInfo: the processing did not
                // start, or it stopped; each one restarts it.
                InitiatedProcessing.Interval = 10000; //in milliseconds
                InitiatedProcessing.Enabled = true;
            }

            /// <summary>
            /// Runs on a timer thread and ends GetData's wait even if no measurement arrived, in
            /// which case GetData returns an empty list.
            /// </summary>
            public void NotStarted(Object o, ElapsedEventArgs e)
            {
                FinishEvent.Set();
            }

            public override void OnEndOfTest(Archive archive)
            {
                // Runs on the data client's receive thread while GetData may be copying the list,
                // so both sides lock it.
                lock (MeasurementList)
                    MeasurementList.Add(archive);
            }

            public override void OnHistoricalDataQueryInfo(HistoricalDataQueryInfo historicalDataQueryInfo)
            {
                // Stop then Start resets the countdown to a full ten seconds on every progress
                // report.
                InitiatedProcessing.Stop();
                InitiatedProcessing.Start();
                // An Index equal to NrOfMeasurements marks the last report; e.g. 5 of 5 sets the
                // event, while 4 of 5 only restarts the wait.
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
