using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BigDataClientLib
{
    /// <summary>
    /// Base for the server clients: owns the socket, runs the receive loop on its own thread and
    /// reconnects when AutoReconnect is enabled.
    /// </summary>
    public class Client
    {
        public string ClientName { get; private set; }
        public IPEndPoint IPEndPoint { get; private set; }
        public eClientType ClientType { get; private set; }
        protected Socket socket { get; private set; }
        protected AutoResetEvent ConnectionEstablished = new AutoResetEvent(false);
        protected BaseSocket baseSocket { get; set; }
        private Thread thread;
        /// <summary>
        /// Item1 turns reconnecting on or off; Item2 is the pause in milliseconds between attempts.
        /// </summary>
        private Tuple<bool, int> AutoReconnect;
        private bool active;
        public bool verbose { get; set; } = false;

        /// <summary>
        /// Creates new Client.
        /// </summary>
        /// <param name="clientName">Client name as string with a unique ID at the end of your choice.</param>
        /// <param name="iPEndPoint">IPv4 address and port of the ControlServer.</param>
        /// <param name="clientType">Type of the Client which is initiated.</param>
        public Client(string clientName, IPEndPoint iPEndPoint, eClientType clientType)
        {
            ClientName = clientName;
            IPEndPoint = iPEndPoint;
            ClientType = clientType;
            AutoReconnect = new Tuple<bool, int>(false, 1000);
        }

        /// <summary>
        /// Creates the socket and connects to the server and performs a version check.
        /// </summary>
        protected void ConnectSocket()
        {
            // The socket of an earlier attempt, failed or dropped, is closed before it is replaced.
            socket?.Close();
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPEndPoint);
            baseSocket = new BaseSocket(socket);

            //Version Check
            InfoLog("Connecting to the server with IP " + IPEndPoint.Address.ToString());
            ConnectionRequest connectionRequest = new ConnectionRequest(ClientName, ClientType);

            // The ConnectionRequest has to be the first thing sent on a new socket, before any
            // other message.
            connectionRequest.Send(baseSocket.Send);
        }

        /// <summary>
        /// Starts a new thread which continuously tries to reconnect followed by ReceiveMessage().
        /// </summary>
        public void Connect()
        {
            thread = new Thread(ReconOfServerCommunication);
            active = true;
            thread.Start();
            // Blocks the caller until the first ConnectSocket succeeds, or until the thread gives up
            // without a connection (the attempt failed and reconnecting is off, or Disconnect).
            ConnectionEstablished.WaitOne();
        }

        /// <summary>
        /// Disconnects from the server and closes connection.
        /// </summary>
        public virtual void Disconnect()
        {
            active = false;
            // Reset so a later Connect waits again instead of passing straight through on the old
            // signal.
            ConnectionEstablished.Reset();
            try
            {
                if (baseSocket != null)
                {
                    baseSocket.ClientSocket.Shutdown(SocketShutdown.Both);
                    baseSocket.ClientSocket.Close();
                    socket.Dispose();
                }
            }
            catch (Exception e)
            {
                ErrorLog(e);
            }
            finally
            {
                // Closed also when Shutdown threw on a socket that is no longer connected.
                socket?.Close();
            }
        }

        /// <summary>
        /// Checks if connection to the server is intact.
        /// </summary>
        /// <returns>Returns true if connection is intact.</returns>
        protected bool Connected()
        {
            // Checks active first so a deliberate Disconnect ends the loops even while the socket
            // still looks open.
            return active && baseSocket.Connected();
        }

        /// <summary>
        /// Sets the configuration for automatic reconnection to the server
        /// </summary>
        /// <param name="auto">Indicates whether reconnection shall be done automatically</param>
        /// <param name="time">Indicated the waiting time between each reconnection attempt in [ms] (default value is 1000)</param>
        public void SetAutoReconnect(bool auto, int time)
        {
            AutoReconnect = new Tuple<bool, int>(auto, time);
        }

        /// <summary>
        /// Used to handle the communication after the first connection and updating the connection in case of errors or disconnect.
        /// </summary>
        private void ReconOfServerCommunication()
        {
            // Runs at least one attempt (i == 0), and keeps going only while reconnecting is on
            // and Disconnect has not cleared active.
            bool established = false;
            for (int i = 0; (active && (i == 0 || AutoReconnect.Item1)); i++)
            {
                try
                {
                    ConnectSocket();
                    established = true;
                    ConnectionEstablished.Set();
                    serverCommunication();
                }
                catch (DifferentMessageHeaderVersion diffMsgHeaderV)
                {
                    // A header version mismatch will not fix itself, so the loop stops even when
                    // reconnecting is on.
                    active = false;
                    ErrorLog(diffMsgHeaderV);
                }
                catch (Exception e)
                {
                    // With reconnecting on, a failure is expected and only logged as info before
                    // the next attempt.
                    if (!AutoReconnect.Item1)
                        ErrorLog(e);
                    else
                        InfoLog(e.Message);
                }
                if (AutoReconnect.Item1)
                    Thread.Sleep(AutoReconnect.Item2);
            }
            // Releases a Connect that still waits for a connection that no attempt will bring.
            if (!established)
                ConnectionEstablished.Set();
        }

        /// <summary>
        /// Overridden to read messages until Connected() turns false; returning from it lets the
        /// reconnect loop run again.
        /// </summary>
        protected virtual void serverCommunication()
        {

        }

        protected virtual void ErrorLog(Exception e)
        {
        }

        protected virtual void InfoLog(string message)
        {

        }

        protected void ReceivedObject(object o)
        {
            if (verbose)
                InfoLog("Received: " + o.ToString());
        }
    }
}
