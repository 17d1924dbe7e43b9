/*
 * Serves one control-client connection: a view model over a HistoryControlManager that raises
 * change notifications and, when built with a socket, runs a reading thread for that connection.
 * The thread reads a message header, picks the message type by its name, reads that message's body
 * and acts on the data managers listed in TCPServer.HistoryDataManagers and
 * HistoryControlManagers. Depending on the message, it stops them, asks for their status, marks
 * them for deletion or hands them a query. StopControlManager closes the socket and waits briefly
 * for the thread. The reading thread also calls it itself when an exception ends the loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BigDataClientLib;
using static BigDataClientLib.UiMessage;

namespace BigDataServerLib
{
    public class HistoryControlManagerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The wrapped model that holds Id, Name and QueryObject; those properties read and write
        /// through to it.
        /// </summary>
        public readonly HistoryControlManager _historyControlManager;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so a subscriber that leaves between the null
        /// check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        public int Id
        { get { return _historyControlManager.Id; } set { _historyControlManager.Id = value; OnPropertyChanged("Id"); } }
        public String Name
        { get { return _historyControlManager.Name; } set { _historyControlManager.Name = value; OnPropertyChanged("Name"); } }
        public SqlQueryObject QueryObject
        { get { return _historyControlManager.QueryObject; } set { _historyControlManager.QueryObject = value; OnPropertyChanged("QueryObject"); } }

        private BaseSocket mSocket;
        public BaseSocket MSocket
        { get { return mSocket; } set { mSocket = value; OnPropertyChanged("MSocket"); } }
        /// <summary>
        /// Backing field for IsMarkedForDeletion; StopControlManager writes it directly, which
        /// raises no PropertyChanged.
        /// </summary>
        private bool m_markedForDeletion;

        public bool IsMarkedForDeletion
        { get { return m_markedForDeletion; } set { m_markedForDeletion = value; OnPropertyChanged("IsMarkedForDeletion"); } }

        /// <summary>
        /// Keyed by each LineSettings.Line; incoming SqlQueryObjects look up their Line here to
        /// pick up per-line overrides.
        /// </summary>
        public Dictionary<string, LineSettings> LineSettings = new Dictionary<string, LineSettings>();
        

        /// <summary>
        /// Wraps the model only: no socket, no line settings and no reading thread are set up.
        /// </summary>
        public HistoryControlManagerViewModel(HistoryControlManager historyControlManager) 
        {
            _historyControlManager = historyControlManager;
        }

        Thread m_Thread = null;

        /// <summary>
        /// lineSettings must not be null, because Count is read. The reading thread is started with
        /// whatever socket is passed, so a null socket makes its first loop check throw; the catch
        /// then reports the error.
        /// </summary>
        public HistoryControlManagerViewModel(HistoryControlManager historyControlManager, List<LineSettings> lineSettings, BaseSocket _dataSocket = null)
        {
            _historyControlManager = historyControlManager;

            MSocket = _dataSocket;

            if (lineSettings.Count > 0)
            {
                foreach (LineSettings item in lineSettings)
                {
                    // Dictionary.Add throws ArgumentException on a repeated Line, so two settings
                    // for the same line stop construction.
                    LineSettings.Add(item.Line, item);
                }
            }

            // Started once the line settings are in place, which the first query may already need.
            m_Thread = new Thread(new ThreadStart(ClientThreadStart));
            m_Thread.Start();
        }

        /// <summary>
        /// Sets the flag through the field, so no IsMarkedForDeletion notification is raised. The
        /// Join is only reached when the socket was still connected. Thread and socket references
        /// are then cleared, which makes a second call do nothing.
        /// </summary>
        public void StopControlManager()
        {
            m_markedForDeletion = true;
            if (!(mSocket is null))
            {
                if (mSocket.ClientSocket.Connected)
                {
                    mSocket.ClientSocket.Close();
                    // The reading thread stops itself from its handler and does not wait for itself.
                    if (m_Thread != Thread.CurrentThread) m_Thread?.Join(1000);
                }
                m_Thread = null;
                mSocket = null;
            }
        }

        private void ClientThreadStart()
        {
            try
            {
                bool isConnected = true;
                int MessageHeaderEmpty = 0;
                // The loop runs while the socket reports connected and no handler has cleared
                // isConnected; every message type below is tested in turn against the same header.
                while (MSocket.ClientSocket.Connected & isConnected)
                {
                    MessageHeader messageH = MessageHeader.Read(MSocket.Read);
                    // The counter is never reset by a good header, so the sixth empty header over
                    // the whole session ends the loop, not six in a row. An empty header matches
                    // none of the names below.
                    if (messageH.MessageObjectName is null) { MessageHeaderEmpty++;
                        if (MessageHeaderEmpty > 5) { isConnected = false; IsMarkedForDeletion = true; Display(this.Name, "Received empty Message Header from control client '" + this.Name + "': Terminating", eType.Exception, true); } }

                    if (messageH.MessageObjectName == "ControlSocketCommand")
                    {
                        ControlSocketCommand csc = ControlSocketCommand.Read(MSocket.Read, messageH);
                        switch (csc.CommandType)
                        {
                            case eSocketCommandType.StopDataServices:
                                // Only sets StopProcessing on every data manager; none is marked
                                // for deletion or removed.
                                foreach (HistoryDataManagerViewModel clientConnection in TCPServer.HistoryDataManagers)
                                {
                                    clientConnection.StopProcessing = true;
                                };
                                break;
                            case eSocketCommandType.StopDataService:
                                // Any followed by Single means a missing id is skipped quietly,
                                // but two managers with the same Name make Single throw, which
                                // ends this session through the catch.
                                if (TCPServer.HistoryDataManagers.Any(i => i.Name == csc.ClientId) == true) { 
                                    var client = TCPServer.HistoryDataManagers.Where(i => i.Name == csc.ClientId).Single();
                                    client.StopProcessing = true;
                                };
                                break;
                            case eSocketCommandType.GetStatus:
                                foreach (HistoryDataManagerViewModel clientConnection in TCPServer.HistoryDataManagers)
                                {
                                    // Each data manager's status is written back on this control
                                    // socket, not on the data client's own socket.
                                    clientConnection._historyDataManager.Send(MSocket.Send);
                                };
                                break;
                            case eSocketCommandType.GetStatusService:
                                if (TCPServer.HistoryDataManagers.Any(i => i.Name == csc.ClientId) == true) { 
                                    var client = TCPServer.HistoryDataManagers.Where(i => i.Name == csc.ClientId).Single();
                                    client._historyDataManager.Send(MSocket.Send);
                                };
                                break;
                            case eSocketCommandType.StopAndRemoveDataService:
                                if (TCPServer.HistoryDataManagers.Any(i => i.Name == csc.ClientId) == true) {
                                    var client = TCPServer.HistoryDataManagers.Where(i => i.Name == csc.ClientId).Single(); 
                                    // The command is forwarded to the target's own socket before
                                    // it is marked. One id can match both a data manager and a
                                    // control manager, and both are then handled.
                                    csc.Send(client.MSocket.Send); 
                                    client.IsMarkedForDeletion = true;
                                };
                                if (TCPServer.HistoryControlManagers.Any(i => i.Name == csc.ClientId) == true) {
                                    var client = TCPServer.HistoryControlManagers.Where(i => i.Name == csc.ClientId).Single();
                                    csc.Send(client.MSocket.Send);
                                    client.IsMarkedForDeletion = true;
                                    // When the target is this connection, the command is also
                                    // echoed on this socket and the loop ends after this message.
                                    if (csc.ClientId == this.Name) isConnected = false;//If kill request tailored to the history control manager, shut 'er down...
                                };
                                break;
                        }
                    }

                    if (messageH.MessageObjectName == "SqlQueryObject")
                    {
                        SqlQueryObject SQO = SqlQueryObject.Read(MSocket.Read, messageH);

                        if (!(SQO.Line is null))
                        { 
                            if (this.LineSettings.TryGetValue(SQO.Line, out BigDataClientLib.LineSettings line))
                            {
                                // An override is used only when the setting is non-empty. For
                                // example, line "L1" with an empty ArchiveSearchPath keeps the
                                // path that came with the query but may still take the line's
                                // connection string.
                                if(line.DatabaseConnectionsString.Length > 0) SQO.DbConnectionString = line.DatabaseConnectionsString;
                                if(line.ArchiveSearchPath.Length > 0) SQO.ArchiveSearchPath = line.ArchiveSearchPath;
                            }
                        }

                        bool foundClient = TCPServer.HistoryDataManagers.Any(i => i.Name == SQO.ClientId);
                        if (foundClient == false)//Wait for data client to connect if control clients beats it to the punch. 
                        { 
                            // Blocks this reading thread for 5 seconds and retries the lookup
                            // once; no other message is read meanwhile.
                            Task.Delay(5000).Wait();
                            foundClient = TCPServer.HistoryDataManagers.Any(i => i.Name == SQO.ClientId);
                        }

                        if (foundClient == true)
                        {
                            var hdm = TCPServer.HistoryDataManagers.Where(i => i.Name == SQO.ClientId).Single();
                            // The readiness check runs on a separate task and is given
                            // WaitForClientRequests milliseconds; with 3000 the thread waits at
                            // most 3 seconds. If the wait times out, the task is not cancelled and
                            // keeps running.
                            Task<bool> task = Task.Factory.StartNew<bool>(() => hdm.IsProcessingArchivesIsReady());
                            if (task.Wait(TimeSpan.FromMilliseconds(TCPServer.Settings.WaitForClientRequests)))
                            {
                                // The query is stored on the data manager first and processing is
                                // started afterwards, on this thread.
                                hdm.QueryObject = SQO;
                                hdm.ProcessArchiveList();
                            }
                            else
                                Display(this.Name, "The server is currently processing an earlier query request for client '" + hdm.Name + "'", eType.Error, true);

                        }
                        else { Display(this.Name, "No Data Client Available for Request. '" + SQO.ClientId + "'", eType.Error, true);
                        }
                    }

                    if (messageH.MessageObjectName == "ArchiveQueryObject")
                    {
                        // Same flow as SqlQueryObject but with no line overrides and no 5-second
                        // wait for a late data client.
                        ArchiveQueryObject AQO = ArchiveQueryObject.Read(MSocket.Read, messageH);

                        if (TCPServer.HistoryDataManagers.Any(i => i.Name == AQO.ClientId) == true)
                        {
                            var hdm = TCPServer.HistoryDataManagers.Where(i => i.Name == AQO.ClientId).Single();
                            Task<bool> task = Task.Factory.StartNew<bool>(() => hdm.IsProcessingArchivesIsReady());
                            if (task.Wait(TimeSpan.FromMilliseconds(TCPServer.Settings.WaitForClientRequests)))
                            {
                                hdm.ArchiveObject = AQO;
                                hdm.ProcessArchiveList();
                            }
                            else Display(this.Name, "The server is currently processing an earlier query request for client '" + hdm.Name + "'", eType.Error, true);

                        }
                        else {
                            Display(this.Name, "No Data Client Available for Request. '" + AQO.ClientId + "'", eType.Error, true);
                        }

                    }

                    if (messageH.MessageObjectName == "QuinterRequestList")
                    {
                        QuinterRequestList QRL = QuinterRequestList.Read(MSocket.Read, messageH);
                        // When no data manager has the id, nothing is reported. Otherwise, if the
                        // manager is ready in time, the list is forwarded unchanged to the data
                        // client's socket.
                        if (TCPServer.HistoryDataManagers.Any(i => i.Name == QRL.ClientId) == true) { 
                            var hdm = TCPServer.HistoryDataManagers.Where(i => i.Name == QRL.ClientId).Single();
                            Task<bool> task = Task.Factory.StartNew<bool>(() => hdm.IsProcessingArchivesIsReady());
                            if (task.Wait(TimeSpan.FromMilliseconds(TCPServer.Settings.WaitForClientRequests)))
                            { QRL.Send(hdm.MSocket.Send); }
                            else Display(this.Name, "The server is currently processing an earlier query request for client '" + hdm.Name + "'", eType.Error, true);
                        };
                    }

                    // The body is read and not used, so the stream is past it before the next
                    // header read.
                    if (messageH.MessageObjectName == "ControlSocketMessage")
                    {
                        ControlSocketMessage.Read(MSocket.Read, messageH);
                    }

                    // Ends the loop and marks this manager for deletion; the socket is not closed
                    // here.
                    if (messageH.MessageObjectName == "EndOfCommunication")
                    {
                        IsMarkedForDeletion = true;
                        isConnected = false;
                    }

                    if (messageH.MessageObjectName == "ConnectionRequest")
                    {
                        // Read and not used, like ControlSocketMessage.
                        ConnectionRequest.Read(MSocket.Read, messageH);
                    }

                }
            }
            catch (Exception e)
            {
                // Any failure, including Single finding duplicates or a body that cannot be read,
                // ends the session here.
                Display(this.Name, "An socket exception occurred in the control client '" + this.Name + "': " + e.Message, eType.Exception, true);
                // Called on the reading thread itself, so the Join inside is skipped and the call
                // does not wait on itself.
                StopControlManager();
            }


        }





    }

}
