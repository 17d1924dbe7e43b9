using System.Net;
using System.Threading.Tasks;
using System;

namespace BigDataClientLib
{
    public class ControlClient : Client
    {
        public ControlClient(string clientName, IPEndPoint iPEndPoint)
            : base(clientName, iPEndPoint, eClientType.Controller)
        {
            // Forwards UiMessage notifications to Log so they reach the same sink as this client's
            // own messages.
            UiMessage.AttachMessageMonitor(OnUiMessageText);
        }

        public override void Disconnect()
        {
            EndOfCommunication endOfCommunication = new EndOfCommunication();

            // Tells the server the session is ending before the socket is shut down, because
            // nothing can be sent after base.Disconnect.
            endOfCommunication.Send(baseSocket.Send);

            base.Disconnect();
        }

        /// <summary>
        /// logs the message received from the UiMessage class
        /// </summary>
        /// <param name="clientId">ID of the client the message is from</param>
        /// <param name="message">the message</param>
        /// <param name="mType">type of message: Error, Warning, Information</param>
        /// <param name="delegateMessageToClient">Deprecated</param>
        private void OnUiMessageText(string clientId, string message, UiMessage.eType mType, bool delegateMessageToClient = false)
        {
            Log(clientId, message, mType);
        }

        #region CommunicationHandling

        /// <summary>
        /// Receives messages sent by the connected ControlServer. 
        /// </summary>
        protected override void serverCommunication()
        {
            // Each pass consumes exactly one header and its body, so the stream stays in step with
            // the message boundaries.
            while (Connected())
            {
                try
                {
                    MessageHeader messageHeader = MessageHeader.Read(baseSocket.Read);

                    switch (messageHeader.MessageObjectName)
                    {
                        case "HistoryDataManager":
                            {
                                HistoryDataManager historyDataManager = HistoryDataManager.Read(baseSocket.Read, messageHeader);
                                OnHistoryDataManager(historyDataManager);
                                break;
                            }
                        case "ControlSocketCommand":
                            {
                                ControlSocketCommand controlSocketCommand = ControlSocketCommand.Read(baseSocket.Read, messageHeader);
                                OnControlSocketCommand(controlSocketCommand);
                                break;
                            }
                        case "ControlSocketMessage":
                            {
                                ControlSocketMessage controlSocketMessage = ControlSocketMessage.Read(baseSocket.Read, messageHeader);
                                OnControlSocketMessage(controlSocketMessage);
                                break;
                            }
                        default:
                            {
                                // Unknown messages are read and thrown away by their announced
                                // length so that the next header lines up.
                                baseSocket.Read(messageHeader.NrBytesOfFollowingMessage);
                                break;
                            }
                    }
                }
                catch (Exception e)
                {
                    // A failing message is logged and the loop goes on; if the socket is gone,
                    // Connected() ends the loop.
                    ErrorLog(e);
                }
            }
        }

        /// <summary>
        /// Logs the errors in the form "ClientName: errormessage"
        /// </summary>
        /// <param name="e">errormessage</param>
        protected override void ErrorLog(Exception e)
        {
            Log(ClientName, e.Message, UiMessage.eType.Error);
        }

        /// <summary>
        /// Logs info messages in the form "ClientName: infomessage"
        /// </summary>
        /// <param name="message">infomessage</param>
        protected override void InfoLog(string message)
        {
            Log(ClientName, message, UiMessage.eType.Info);
        }

        /// <summary>
        /// Overwrite in implementation to handle log.
        /// </summary>
        /// <param name="clientName">Client Name as string including GUID.</param>
        /// <param name="message">Text.</param>
        /// <param name="messageType">Error = -1, Info = 0, Warning = 1</param>
        public virtual void Log(string clientName, string message, UiMessage.eType messageType)
        {

        }

        /// <summary>
        /// Overwrite in implementation to handle HistoryDataManager message.
        /// </summary>
        /// <param name="historyDataManager">HistorDataManager Class.</param>
        public virtual void OnHistoryDataManager(HistoryDataManager historyDataManager)
        {
            ReceivedObject(historyDataManager);
        }

        /// <summary>
        /// Overwrite in implementation to handle ControlSocketCommand message.
        /// </summary>
        /// <param name="controlSocketCommand">ControlSocketCommand Class.</param>
        public virtual void OnControlSocketCommand(ControlSocketCommand controlSocketCommand)
        {
            ReceivedObject(controlSocketCommand);
        }

        /// <summary>
        /// Overwrite in implementation to handle ControlSocketMessage message.
        /// </summary>
        /// <param name="controlSocketMessage">ControlSocketMessage Class.</param>
        public virtual void OnControlSocketMessage(ControlSocketMessage controlSocketMessage)
        {
            InfoLog(controlSocketMessage.Text);
        }

        #endregion
        #region Exporting
        /// <summary>
        /// Sends a SqlQueryObject to ControlServer containing information about completed measurements. This triggers an exporting of the data from the ControlServer database server and advancing to Historical Archive database server.
        /// </summary>
        /// <param name="sqlQueryObject">SqlQueryObject containing information about what to export.</param>
        public void TriggerHistoricalArchiveProcessing(SqlQueryObject sqlQueryObject)
        {
            try
            {
                if (Connected())
                    sqlQueryObject.Send(baseSocket.Send);
                else
                    InfoLog("Not Connected");
            }
            catch (Exception e)
            {
                ErrorLog(e);
            }
        }

        /// <summary>
        /// Sends a ArchiveQueryObject to ControlServer containing information about completed measurements. This triggers an exporting of the data from the ControlServer database server and advancing to Historical Archive database server.
        /// </summary>
        /// <param name="archiveQueryObject">ArchiveQueryObject containing information about what to export.</param>
        public void TriggerHistoricalArchiveProcessing(ArchiveQueryObject archiveQueryObject)
        {
            try
            {
                // to see if really connected, issue of disconnected clients
                Task<bool> checkConnection = Task.Factory.StartNew(() => Connected());
                // The connection check runs on a task with a 1000 ms limit. On timeout nothing is
                // sent and nothing is logged.
                if (checkConnection.Wait(1000))
                {
                    if (checkConnection.Result)
                        archiveQueryObject.Send(baseSocket.Send);
                    else
                        InfoLog("Not Connected");
                }
            }
            catch (Exception e)
            {
                ErrorLog(e);
            }
        }
        #endregion

        /// <summary>
        /// Sends a ControlSocketCommand message to the ControlServer
        /// </summary>
        /// <param name="controlSocketCommand">Complete ControlSocketCommand object that is to be sent.</param>
        public void TriggerCommand(ControlSocketCommand controlSocketCommand)
        {
            try
            {
                if (Connected())
                    controlSocketCommand.Send(baseSocket.Send);
                else
                    InfoLog("Not Connected");
            }
            catch (Exception e)
            {
                ErrorLog(e);
            }
        }

    }
}
