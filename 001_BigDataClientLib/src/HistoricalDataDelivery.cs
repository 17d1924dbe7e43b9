using System;
using System.Collections.Generic;
using System.Threading;

namespace BigDataClientLib
{
    /// <summary>
    /// Polls on its own thread: first metadata for a time window, then full data only for
    /// measurements not yet delivered.
    /// </summary>
    public class HistoricalDataDelivery
    {
        private IHistoricalDataGetter dataGetter;
        private Selection DataSelection;
        private Selection OnlyMetaData;
        private Thread Delivery;
        private AutoResetEvent StopProcessing = new AutoResetEvent(false);
        private ReceiveData receiveDataDelegate;
        private DateTime StartingTime;
        private List<int> pkIdentOverlap = new List<int>();
        public TimeSpan PullFrequency { get; set; } = new TimeSpan(0, 2, 0);
        public TimeSpan Overlap { get; set; } = new TimeSpan(0, 10, 0); 

        public HistoricalDataDelivery(IHistoricalDataGetter historicalDataGetter, ReceiveData receiveData)
        {
            this.dataGetter = historicalDataGetter;
            receiveDataDelegate = receiveData;
            Delivery = new Thread(PollingLoop);
        }


        private void PollServer(bool FirstLight = false)
        {
            //getting meta data to find measurements
            if (FirstLight)
                OnlyMetaData.DateFrom = StartingTime;
            else
                OnlyMetaData.DateFrom = OnlyMetaData.DateUntil.Subtract(Overlap);
            OnlyMetaData.DateUntil = DateTime.Now; // To prevent breaks in the data delivery

            List<Archive> listMetaData = dataGetter.GetData(OnlyMetaData);


            List<int> pkIdents = new List<int>();
            List<int> thisLoop = new List<int>();

            foreach (Archive archive in listMetaData)
            {
                // Identifiers from the previous poll are skipped, so overlapping windows do not
                // deliver the same measurement twice.
                if (!pkIdentOverlap.Contains(archive.Info.PkIdent))
                    pkIdents.Add(archive.Info.PkIdent);

                thisLoop.Add(archive.Info.PkIdent);
            }

            pkIdentOverlap = thisLoop;
            DataSelection.PkIdents = pkIdents;

            if (pkIdents.Count > 0)
                receiveDataDelegate(dataGetter.GetData(DataSelection));
        }

        /// <summary>
        /// processes the data after starting delivery. To stop delivery of data the StopDelivery() function has to be called.
        /// </summary>
        private void PollingLoop()
        {
            DateTime previousTime = DateTime.Now;

            PollServer(true);
            while (!StopProcessing.WaitOne(0))
            {
                // Sleeps what is left of PullFrequency since the last poll began; if the poll ran
                // longer, the next one starts at once.
                TimeSpan ts = previousTime.Add(PullFrequency) - DateTime.Now;
                if (ts.TotalSeconds > 0)
                    Thread.Sleep(Convert.ToInt32(ts.TotalMilliseconds));
                previousTime = DateTime.Now;
                PollServer();
            }
        }

        /// <summary>
        /// starts polling the data.
        /// </summary>
        /// <param name="selection"></param>
        /// <param name="startingTime"></param>
        public void StartDelivery(Selection selection, DateTime startingTime)
        {
            // This changes the caller's Selection; the data selection keeps its own copy of the
            // requests, so clearing them for the metadata polls leaves it intact.
            selection.TopN = 0;
            DataSelection = new Selection();
            DataSelection.QuinterRequests = new List<QuinterRequest>(selection.QuinterRequests);
            DataSelection.ExportErrors = selection.ExportErrors;
            OnlyMetaData = selection;
            OnlyMetaData.QuinterRequests.Clear();
            StartingTime = startingTime;
            Delivery.Start();
        }

        /// <summary>
        /// Stops polling the data that has started with StartDelivery().
        /// </summary>
        public void StopDelivery()
        {
            StopProcessing.Set();
        }

        public delegate void ReceiveData(List<Archive> data);
    }
}
