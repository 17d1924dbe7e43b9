/*
 * Runs a TCP listener whose background thread accepts clients, reads a connection request from
 * each, and registers the client as a history control, history data or live manager, each kept in
 * its own collection. StartServer loads settings, resolves the bind address, starts the listener
 * and then launches the accept loop. StopServer sends a shutdown command to live managers, purges
 * managers, stops the listener and closes the tracked client sockets. The history collections, the
 * archive manager, the server type and the settings are static, so every instance shares them.
 * Messages raised through UiMessage come back through OnUiMessageText, which writes them to the
 * event log, to the console and to matching clients.
 */
using ArchiveManager;
using BigDataClientLib;
using SpaceElevatorTypeWrap;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BigDataServerLib
{
    public class TCPServer
    {
        /// <summary>
        /// Null until Init succeeds, and reset to null when Start fails or StopServer finishes;
        /// StopServer does nothing while it is null.
        /// </summary>
        private TcpListener? m_server = null;
        /// <summary>
        /// Polled by the accept loop only between connections. It must be set before the listener
        /// is stopped so the loop exits once AcceptSocket throws.
        /// </summary>
        private bool m_stopServer = false;
        private Thread? m_serverThread = null;
        /// <summary>
        /// Last socket accepted by the server thread; StopServer closes it if that thread is still
        /// busy reading a request.
        /// </summary>
        private Socket? soc = null;
        public static IPAddress DEFAULT_SERVER = IPAddress.Parse("127.0.0.1");
        public static int DEFAULT_PORT = 31001;
        /// <summary>
        /// Built once from the initial address and port; StartServer later overwrites
        /// DEFAULT_SERVER and DEFAULT_PORT but never rebuilds this endpoint.
        /// </summary>
        public static IPEndPoint DEFAULT_IP_END_POINT = new IPEndPoint(DEFAULT_SERVER, DEFAULT_PORT);

        public static ObservableCollection<HistoryDataManagerViewModel> HistoryDataManagers = [];
        /// <summary>
        /// Per instance, unlike the history collections, and also used as the lock object for every
        /// live-manager change.
        /// </summary>
        private ObservableCollection<TasLiveManagerViewModel> TasLiveManagers = [];
        /// <summary>
        /// Only the constructor taking a server type creates it, and only when that type is not
        /// HistoryClient; its fetch methods are handed to each history data manager.
        /// </summary>
        public static ArchiveManager.ArchiveManager? ArchiveManager = null;
        public static ObservableCollection<HistoryControlManagerViewModel> HistoryControlManagers = [];

        /// <summary>
        /// Static, so the most recently constructed instance decides the type for all of them.
        /// </summary>
        public static eServerType ServerType;
        public static ServiceSettings? Settings { get; set; }
        /// <summary>
        /// Holds every registered client socket and feeds GetNewId; StopAllSocketListeners sets it
        /// to null and StartServer replaces it.
        /// </summary>
        private ObservableCollection<BaseSocket>? BaseSockets = [];


        /// <summary>
        /// Leaves the static ServerType, Settings and ArchiveManager exactly as earlier code set
        /// them.
        /// </summary>
        public TCPServer() { }

        public TCPServer(eServerType serverType)
        {
            ServerType = serverType;
            Settings = new();
            if (!serverType.Equals(eServerType.HistoryClient))
                ArchiveManager = new();
        }

        /// <summary>
        /// StopServer acts only while a listener exists, so finalizing an already stopped server
        /// does nothing.
        /// </summary>
        ~TCPServer()
        {
            StopServer();
        }

        public void StartServer()
        {
            // Every UiMessage is then routed to OnUiMessageText, which logs it and may forward it
            // to a client.
            UiMessage.AttachMessageMonitor(OnUiMessageText);

            if (ServerType != eServerType.HistoryClient)
            {
                // The configured path is joined directly to the file name, so it needs a trailing
                // separator: "D:\Cfg\" gives "D:\Cfg\ServiceSettings.xml".
                if (ConfigurationManager.AppSettings.Get("InstancePath") != null)
                    Settings.InstancePath = ConfigurationManager.AppSettings["InstancePath"] + "ServiceSettings.xml";
                else
                    Settings.InstancePath = "C:\\Quavoria\\Analysis\\BigDataService\\ServiceSettings.xml";
                // The restored object replaces Settings completely, so InstancePath must be set
                // before this call.
                Settings = Settings.RestoreFromXML();
            }

            Settings.GetDefaultSettings();
            // "Any" binds to all local interfaces; anything else is treated as a host name or an
            // address literal.
            if (Settings.IpAdress.Equals("Any"))
            {
                DEFAULT_SERVER = IPAddress.Any;
                DEFAULT_PORT = Settings.IpPort;
            }
            else
            {
                // Resolving an address literal returns that address; a host name may resolve to
                // several addresses of mixed families.
                IPAddress[] addresses = Dns.GetHostAddresses(Settings.IpAdress);
                DEFAULT_SERVER = addresses
                    .FirstOrDefault(addr => addr.AddressFamily == AddressFamily.InterNetwork) // prefer IPv4
                    ?? addresses.FirstOrDefault();                                            // fall back to any address
                DEFAULT_PORT = Settings.IpPort;
            }

            // On failure Init leaves m_server null, and the rest of StartServer is then skipped.
            Init(new IPEndPoint(DEFAULT_SERVER, DEFAULT_PORT));

            if (m_server != null)
            {
                try
                {
                    // Binding happens here, so a port already in use fails at this point and not
                    // in Init.
                    m_server.Start();
                }
                catch (Exception ex)
                {
                    UiMessage.Display("TCPServer: StartServer ", ex.Message, UiMessage.eType.Error, false);
                    // Cleared so that a later StopServer treats the server as never started.
                    m_server = null;
                    return;
                }

                // Resets the flag left true by an earlier StopServer so the restarted loop runs.
                m_stopServer = false;
                // A fresh list is needed because StopAllSocketListeners leaves this field null.
                BaseSockets = [];
                m_serverThread = new Thread(new ThreadStart(ServerThreadStart));
                m_serverThread.Start();
            }
        }

        public void StopServer()
        {
            if (m_server != null)
            {
                // Archive resources are released before clients are told to shut down.
                if (ArchiveManager != null)
                    ArchiveManager.CleanNativeResources();

                // One command object is reused for every manager; only ClientId changes between
                // sends.
                ControlSocketCommand csc = new(eSocketCommandType.Shutdown);
                lock (TasLiveManagers)
                {
                    foreach (TasLiveManagerViewModel tlmvm in TasLiveManagers)
                    {
                        csc.ClientId = tlmvm.Name;
                        csc.Send(tlmvm.MSocket.Send);
                        // The mark makes the PurgingManagers call below stop and remove this
                        // manager.
                        tlmvm.IsMarkedForDeletion = true;
                    }
                }
                // Removes the live managers marked above, plus history managers that are marked or
                // fail their connection check.
                PurgingManagers();

                // Set before Stop because Stop makes the blocked AcceptSocket throw, and the loop
                // must then see the flag and exit.
                m_stopServer = true;
                m_server.Stop();
                m_serverThread!.Join(1000);

                // The thread can still be inside DetermineConnectionRequest, blocked on a client
                // that sends nothing.
                if (m_serverThread.IsAlive)
                {
                    // Still reading a connection request: closing its socket ends that read, and
                    // the thread then sees the stop.
                    soc?.Close();
                    m_serverThread.Join(1000);
                }
                // Both fields are cleared so a later StartServer builds a new listener and thread.
                m_serverThread = null;
                m_server = null;
                StopAllSocketListeners();
            }
        }

        /// <summary>
        /// Under the lock, each live manager receives the event, one (name, error code) pair per
        /// manager is appended to the caller's list, and its additional infos are merged into
        /// add_infos. A key already present in add_infos makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public void Signal(tas_event tas_e, List<Tuple<string, int>> client_error_list, Dictionary<string, string> add_infos)
        {
            lock (TasLiveManagers)
            {
                foreach (TasLiveManagerViewModel mgr in TasLiveManagers)
                {
                    mgr.Signal(tas_e);
                    client_error_list.Add(new(mgr.Name, (int)mgr.Client_Error));
                    foreach (KeyValuePair<string, string> info in mgr.AdditionalInfos)
                        add_infos.Add(info.Key, info.Value);
                }
            }

            //Stop TestRun for Errors
            List<TasLiveManagerViewModel> markedForDeletion = [];
            // Scans the whole list, including any entries the caller put there before this call.
            foreach (Tuple<string, int> client in client_error_list)
            {
                // Any nonzero code stops and removes every live manager with that name.
                if (client.Item2 != 0)
                {
                    lock (TasLiveManagers)
                    {
                        // ToArray takes a snapshot so the collection can be changed while the
                        // matches are handled.
                        TasLiveManagerViewModel[] toDelete = TasLiveManagers.Where(i => i.Name == client.Item1).ToArray();
                        foreach (TasLiveManagerViewModel tasLiveManager in toDelete)
                        {
                            markedForDeletion.Add(tasLiveManager);
                            tasLiveManager.StopLiveManager();
                        }
                        // markedForDeletion grows across clients, so entries from earlier clients
                        // are removed again; Remove of an absent item only returns false.
                        for (int i = 0; i < markedForDeletion.Count; i++)
                        {
                            TasLiveManagers.Remove(markedForDeletion[i]);
                        }
                    }
                }
            }


        }

        private void Init(IPEndPoint ipEndPoint)
        {
            try
            {
                // Only constructs the listener; nothing is bound until Start.
                m_server = new TcpListener(ipEndPoint);
            }
            catch (Exception ex)
            {
                m_server = null;
                LogMessage("TCPServer: Init", ex.Message, UiMessage.eType.Error);
            }
        }

        /// <summary>
        /// Maps the UI message type to an event log entry type and writes the entry if the
        /// LogMessage setting allows it. With the setting Error, a Warning is written but an
        /// Information message is not.
        /// </summary>
        public void LogMessage(string clientId, string message, UiMessage.eType mType)
        {
            const string logName = "Quavoria";
            const string sourceName = "DataExportService";
            var msg = $"Client: {clientId}; Message: {message}";

            // Types outside the three handled cases are logged as Information.
            EventLogEntryType eType = EventLogEntryType.Information;
            switch (mType)
            {
                case UiMessage.eType.Error: eType = EventLogEntryType.Error;
                    break;
                case UiMessage.eType.Information: eType = EventLogEntryType.Information;
                    break;
                case UiMessage.eType.Warning: eType = EventLogEntryType.Warning;
                    break;
                default: break;
            }

            // ErrorAndWarning writes every message, Information included; setting values not named
            // here write nothing.
            if (Settings.LogMessage == eLogMessage.ErrorAndWarning)
            {
                WriteToEventViewerLog(logName, sourceName, msg, eType);
            }
            else if (Settings.LogMessage == eLogMessage.Error)
            {
                // Non-short-circuit OR on two bools gives the same result as ||.
                if (mType == UiMessage.eType.Warning | mType == UiMessage.eType.Error)
                    WriteToEventViewerLog(logName, sourceName, msg, eType);
            }
            else if (Settings.LogMessage == eLogMessage.OnlyError)
            {
                if (mType == UiMessage.eType.Error)
                    WriteToEventViewerLog(logName, sourceName, msg, eType);
            }
        }

        /// <summary>
        /// Creates the event source on first use, which needs administrative rights. Any failure is
        /// swallowed, so logging can never throw into the caller.
        /// </summary>
        private void WriteToEventViewerLog(string logName, string sourceName, string msg, EventLogEntryType eType)
        {
            try
            {
                if (!EventLog.SourceExists(sourceName))
                {
                    var creationData = new EventSourceCreationData(sourceName, logName);
                    EventLog.CreateEventSource(creationData);
                }
                // "." names the local computer.
                using (var newEvent = new EventLog(logName, ".", sourceName))
                {
                    newEvent.WriteEntry(msg, eType);
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnUiMessageText(string clientId, string message, UiMessage.eType mType, bool delegateToClient)
        {
            // An empty or null message is neither logged nor forwarded.
            if (!string.IsNullOrEmpty(message))
            {
                LogMessage(clientId, message, mType);
                if (ServerType == eServerType.Service)
                {
                    // Console output only happens when running as a Service.
                    Console.WriteLine($"{message}{Environment.NewLine}");
                }
                try
                {
                    // Only managers whose Name equals clientId are considered, and they receive
                    // the message only when delegateToClient is true.
                    foreach (var elem in HistoryDataManagers.Where(i => i.Name == clientId))
                    {

                        if (delegateToClient)
                        {
                            ControlSocketMessage csm = new(
                                                    message,
                                                    mType.ToString(),
                                                    Settings.ObjectEncoding.Where(i => i.Key == "ControlSocketMessage").Single().Encoding);
                            if ((elem.MSocket != null) && (elem.MSocket.ClientSocket != null) && (elem.MSocket.ClientSocket.Connected))
                                csm.Send(elem.MSocket.Send);
                        }
                    }
                    foreach (var elem in TasLiveManagers.Where(i => i.Name == clientId))
                    {

                        if (delegateToClient)
                        {
                            ControlSocketMessage csm = new(
                                                    message,
                                                    mType.ToString(),
                                                    Settings.ObjectEncoding.Where(i => i.Key == "ControlSocketMessage").Single().Encoding);
                            if ((elem.MSocket != null) && (elem.MSocket.ClientSocket != null) && (elem.MSocket.ClientSocket.Connected))
                                csm.Send(elem.MSocket.Send);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged with the original message's type, so the LogMessage
                    // filter still applies.
                    LogMessage("TCPServer: OnUiMessageText", ex.Message, mType);
                }
            }
        }
        /// <summary>
        /// Shuts down, closes and disposes each client socket. Errors are ignored so one bad socket
        /// does not stop the rest from closing.
        /// </summary>
        private void StopAllSocketListeners()
        {
            if (BaseSockets != null)
            {
                foreach (BaseSocket baseSocket in BaseSockets)
                {
                    try
                    {
                        baseSocket.ClientSocket.Shutdown(SocketShutdown.Both);
                        baseSocket.ClientSocket.Close();
                        baseSocket.ClientSocket.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
                BaseSockets.Clear();
                BaseSockets = null;
            }
        }

        /// <summary>
        /// Accepts one connection at a time and handles its request on this thread, so a slow
        /// client delays every client behind it.
        /// </summary>
        private void ServerThreadStart()
        {
            BaseSocket? socketListener = null;
            while (!m_stopServer)
            {
                try
                {
                    // Blocks until a client connects, and throws once the listener has been
                    // stopped.
                    soc = m_server!.AcceptSocket();

                    socketListener = new(soc);

                    try
                    {
                        DetermineConnectionRequest(socketListener);
                    }
                    catch (DifferentMessageHeaderVersion ex)
                    {
                        string text = ex.Message;
                        // Picks the text by comparing versions: local 3 against client 2 means the
                        // client is outdated, and the reverse means the service is.
                        if (ex.LocalVersion > ex.ExternalVersion)
                            text = $"The Client Version is not up to date. {Environment.NewLine}Service Version: {ex.LocalVersion}, Client Version: {ex.ExternalVersion}{Environment.NewLine}Please update the Client with EndPoint: {soc.RemoteEndPoint} to be able to communicate with the Service with EndPoint: {soc.LocalEndPoint}.";
                        else if (ex.LocalVersion < ex.ExternalVersion)
                            text = $"The Service Version is not up to date. {Environment.NewLine}Service Version: {ex.LocalVersion}, Client Version: {ex.ExternalVersion}{Environment.NewLine}Please update the Service with EndPoint: {soc.LocalEndPoint} to be able to communicate with the Client with EndPoint: {soc.RemoteEndPoint}.";

                        UiMessage.Display("Id", text, UiMessage.eType.Error);
                        try
                        {
                            // Replies with this side's header version as four uppercase hex
                            // digits, for example 258 becomes "0102", and then closes the socket.
                            byte[] errorCode = Encoding.ASCII.GetBytes(MessageHeader.Version.ToString("X4"));
                            socketListener.Send(errorCode, errorCode.Length);
                            socketListener.ClientSocket.Close();
                        }
                        catch (Exception e)
                        {
                            UiMessage.Display("Id", e.Message, UiMessage.eType.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure, including the one raised when the listener stops, is
                    // shown here; the loop then re-checks the stop flag.
                    UiMessage.Display("Id", ex.Message, UiMessage.eType.Error);
                }
            }
        }

        /// <summary>
        /// Reads the header and the connection request, checks for a duplicate client name, then
        /// creates the manager that matches the client type and tracks its socket.
        /// </summary>
        private void DetermineConnectionRequest(BaseSocket socketListener)
        {
            ConnectionRequest cr;
            TimerLogging tempTimeLog = new(TimeSpan.FromMinutes(1), "Reading Header for Connection Request exceeds expectations.", UiMessage.eType.Warning);

            MessageHeader mh = MessageHeader.Read(socketListener.Read);
            tempTimeLog.StopTimer();

            // Any first message other than a connection request closes the socket without a reply.
            if (mh.MessageObjectName != "ConnectionRequest")
            { socketListener.ClientSocket.Close(); }
            else
            {
                tempTimeLog = new(TimeSpan.FromSeconds(1), "Reading Message for Connection Request exceeds expectations.", UiMessage.eType.Warning);
                cr = ConnectionRequest.Read(socketListener.Read, mh);
                tempTimeLog.StopTimer();
                try
                {
                    // Purging runs first so a stale manager holding the same name no longer blocks
                    // this request.
                    PurgingManagers();
                }
                catch (Exception e)
                {
                    UiMessage.Display("", $"Error on Purging: {e.Message}", UiMessage.eType.Warning);
                }

                // Only history control and history data names are checked here; live-manager names
                // are handled in the Tas branch below.
                if (HistoryControlManagers.Any(i => i.Name == cr.ClientName) || HistoryDataManagers.Any(i => i.Name == cr.ClientName))
                {
                    // With override on, only an existing manager of the same type is replaced. A
                    // HistoryData client whose name belongs to a control manager is added next to
                    // it.
                    if (Settings!.OverrideConnections)
                    {
                        if (cr.ClientType == eClientType.HistoryControl)
                        {
                            if (HistoryControlManagers.Any(i => i.Name == cr.ClientName))
                            {
                                var toKill = HistoryControlManagers.Where(i => i.Name == cr.ClientName).Single();
                                toKill.StopControlManager();
                                _ = HistoryControlManagers.Remove(toKill);
                            }
                        }
                        else if (cr.ClientType == eClientType.HistoryData)
                        {
                            if (HistoryDataManagers.Any(i => i.Name == cr.ClientName))
                            {
                                var toKill = HistoryDataManagers.Where(i => i.Name == cr.ClientName).Single();
                                toKill.StopDataManager();
                                _ = HistoryDataManagers.Remove(toKill);
                            }
                        }
                    }
                    else
                    {
                        // With override off, a warning is sent on a best-effort basis and the
                        // connection is refused.
                        string error = $"Declined Connection Request, because a Client with the Name \"{cr.ClientName}\" is Already connected. (The Shutdown Command disconnects Clients.)";
                        try
                        {
                            ControlSocketMessage csm = new(
                                        error,
                                        UiMessage.eType.Warning.ToString(),
                                        Settings.ObjectEncoding.Where(i => i.Key == "ControlSocketMessage").Single().Encoding);
                            csm.Send(socketListener.Send);
                        }
                        catch (Exception)
                        {
                        }
                        UiMessage.Display(cr.ClientName, error, UiMessage.eType.Warning);
                        socketListener.ClientSocket.Close();
                        return;
                    }
                }

                // The new id is one above the highest id in use, for example 6 when the sockets
                // hold ids 1, 2 and 5.
                socketListener.SocketId = GetNewId();
                if (socketListener.SocketId == int.MaxValue) UiMessage.Display(cr.ClientName, "Max Socket Count reached, switching...", UiMessage.eType.Warning, false);
                socketListener.SocketName = cr.ClientName;

                if (cr.ClientType == eClientType.HistoryControl)
                {
                    HistoryControlManager hcm = new(socketListener.SocketId, socketListener.SocketName, Settings.ObjectEncoding.Where(i => i.Key == "HistoryControlManager").Single().Encoding);
                    HistoryControlManagerViewModel hcmvm = new(hcm, Settings.LineConfigurations, socketListener);
                    HistoryControlManagers.Add(hcmvm);

                    // Each existing history data manager is sent over the new control client's
                    // socket.
                    foreach (var elem in HistoryDataManagers)
                    {
                        elem._historyDataManager.Send(socketListener.Send);
                    }

                    BaseSockets!.Add(socketListener);
                }
                else if (cr.ClientType == eClientType.HistoryData)
                {
                    HistoryDataManager hdm = new(socketListener.SocketId, socketListener.SocketName, Settings.ObjectEncoding.Where(i => i.Key == "HistoryDataManager").Single().Encoding);
                    HistoryDataManagerViewModel hdmvm = new(hdm, socketListener, ArchiveManager.FetchData, ArchiveManager.FetchIndex, ArchiveManager.FetchCurve, ArchiveManager.FetchInfoIndex, ArchiveManager.CloseArchive);
                    HistoryDataManagers.Add(hdmvm);

                    BaseSockets!.Add(socketListener);
                }
                else if (cr.ClientType == eClientType.Tas)
                {
                    lock (TasLiveManagers)
                    {
                        // An existing live manager with the same name is always replaced, whatever
                        // OverrideConnections says.
                        if (TasLiveManagers.Any(i => i.Name == socketListener.SocketName))
                        {
                            var toKill = TasLiveManagers.Where(i => i.Name == socketListener.SocketName).Single();
                            toKill.StopLiveManager();
                            _ = TasLiveManagers.Remove(toKill);
                        }

                        TasLiveManager tlm = new(socketListener.SocketId, socketListener.SocketName, Settings.ObjectEncoding.Where(i => i.Key == "TasLiveManager").Single().Encoding);
                        TasLiveManagerViewModel tlmvm = new(tlm, socketListener);
                        TasLiveManagers.Add(tlmvm);
                    }

                    // Client types other than these three still get the connected message, but
                    // they get no manager and their socket is not tracked.
                    BaseSockets!.Add(socketListener);
                }

                // Reports the configured IpAdress setting, which can be "Any", and not the address
                // actually bound.
                string message = $"Client {cr.ClientName} connected to the server with IP {Settings.IpAdress}";
                UiMessage.Display(socketListener.SocketName, message, UiMessage.eType.Information);
            }
        }

        private int GetNewId()
        {
            // Sockets stay in BaseSockets until StopAllSocketListeners, so ids are not reused
            // while the server runs.
            if (BaseSockets!.Count == 0) return 1;

            return BaseSockets.Max(i => i.SocketId) + 1;
        }

        /// <summary>
        /// Stops and removes history managers that are marked or fail their connection check, and
        /// live managers that are marked; each collection is changed under its own lock.
        /// </summary>
        private void PurgingManagers()
        {
            List<HistoryDataManagerViewModel> markedForDeletion = [];
            List<HistoryControlManagerViewModel> controlManagersMarkedForDeletion = [];

            lock (HistoryDataManagers)
            {
                foreach (HistoryDataManagerViewModel mgr in HistoryDataManagers)
                {
                    if (mgr.IsMarkedForDeletion || !mgr.MSocket.CheckForConnection(mgr.Name))
                    {
                        markedForDeletion.Add(mgr);
                        mgr.StopDataManager();
                    }

                }

                // Removal waits until the foreach has finished, because changing the collection
                // during enumeration would make it throw.
                for (int i = 0; i < markedForDeletion.Count; i++)
                {
                    _ = HistoryDataManagers.Remove(markedForDeletion[i]);
                }
            }
            lock (HistoryControlManagers)
            {
                foreach (HistoryControlManagerViewModel mgr in HistoryControlManagers)
                {
                    if (mgr.IsMarkedForDeletion || !mgr.MSocket.CheckForConnection(mgr.Name))
                    {
                        controlManagersMarkedForDeletion.Add(mgr);
                        mgr.StopControlManager();
                    }
                }
                for (int i = 0; i < controlManagersMarkedForDeletion.Count; i++)
                {
                    _ = HistoryControlManagers.Remove(controlManagersMarkedForDeletion[i]);
                }
            }
            lock (TasLiveManagers)
            {
                // Live managers are removed only when marked, since no connection check is made
                // for them; ToArray lets the loop remove from the collection safely.
                foreach (TasLiveManagerViewModel mgr in TasLiveManagers.Where(i => i.IsMarkedForDeletion).ToArray())
                {
                    mgr.StopLiveManager();
                    _ = TasLiveManagers.Remove(mgr);
                }
            }
        }


    }
}
