using System.Net;
using System;
using System.Collections.Generic;

namespace BigDataClientLib
{
    /// <summary>
    /// Receives test and mode events, pulls their measurement data request by request and returns
    /// error lists when asked.
    /// </summary>
    public class DataClient : Client
    {
        private NewTest currentTest { get; set; } = new NewTest();
        public List<QuinterRequest> ClavisList { get; set; }
        public Dictionary<string, List<QuinterRequest>> ClavisListOnMode { get; set; } 
        /// <summary>
        /// SetErrorList is copied into the evaluation command only for LiveData, but it still
        /// decides locally whether a list is sent back.
        /// </summary>
        public bool SetErrorList { get; set; } // true->requests the evaluation of errorlist; only for Live ClientType
        public bool GetErrorList { get; set; } // true->ErrorList will be transmitted

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="clientName">Client Name as string including GUID.</param>
        /// <param name="iPEndPoint">The IPv4 address and Port for connecting to the ControlServer.</param>
        /// <param name="clientType">HistoricalData = 0, LiveData = 1</param>
        public DataClient(string clientName, IPEndPoint iPEndPoint, eClientType clientType)
            : base(clientName, iPEndPoint, clientType)
        {
            UiMessage.AttachMessageMonitor(OnUiMessageText);

            ClavisList = new List<QuinterRequest>();
            ClavisListOnMode = new Dictionary<string, List<QuinterRequest>>();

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

        /// <summary>
        /// Method is used for receiving measurement data.
        /// If in LiveMode or QuinterRequest-mode is used for getting MasterValueClasses as a list. 
        /// </summary>
        /// <param name="mh">MessageHeader for reading ControlSocketMessages.</param>
        /// <param name="mode">If <see cref="mode"/> is null then the QuinterRequests of the current test 
        /// will be given in a list, else the QuinterRequest from the given mode will be used.</param>
        /// <returns>Returns the MasterValueClasses in a List. The MasterValueClasses hold the measurement
        /// data where the data is separated in signals, each with a group of values and the corresponding time stamps.</returns>
        private List<MasterValueClass> getDataCommunication(MessageHeader mh, string mode = null)
        {
            List<MasterValueClass> measurementData = new List<MasterValueClass>();
            // With a mode given, only that mode's requests are used; an unknown mode returns an
            // empty list and sends no request.
            List<QuinterRequest> clavisListToUse;

            if(mode != null)
            {
                if (!ClavisListOnMode.TryGetValue(mode, out clavisListToUse))
                    return measurementData;
            }
            else
            {
                clavisListToUse = ClavisList;
            }
            foreach (QuinterRequest qr in clavisListToUse)
            {
                // One request at a time: its replies are read up to EndOfData before the next
                // request goes out.
                qr.Send(baseSocket.Send);
                mh = MessageHeader.Read(baseSocket.Read);

                while (mh.MessageObjectName != "EndOfData")
                {
                    // Status messages can arrive between data messages and are passed on without
                    // being added to the result.
                    if (mh.MessageObjectName.Equals("ControlSocketMessage"))
                    {
                        ControlSocketMessage controlSocketMessage = ControlSocketMessage.Read(baseSocket.Read, mh);
                        OnControlSocketMessage(controlSocketMessage);
                    }
                    else
                    {
                        MasterValueClass mvc = MasterValueClass.Read(baseSocket.Read, mh);
                        if (mvc != null)
                            measurementData.Add(mvc);
                    }

                    mh = MessageHeader.Read(baseSocket.Read);
                }

                // Reads the EndOfData body so that the next header read starts on a message
                // boundary.
                EndOfData.Read(baseSocket.Read, mh);
            }

            return measurementData;
        }

        #region CommunicationHandling

        protected override void serverCommunication()
        {
            while (Connected())
            {
                try
                {
                    MessageHeader messageHeader = MessageHeader.Read(baseSocket.Read);

                    switch (messageHeader.MessageObjectName)
                    {
                        case "NewTest":
                            {
                                // currentTest is kept so the Archive built at EndOfTest carries
                                // this test's info.
                                currentTest = NewTest.Read(baseSocket.Read, messageHeader);
                                OnNewTest(currentTest);
                                OnNewTest(currentTest.Info);
                                break;
                            }
                        case "NewMode":
                            {
                                NewMode nm = NewMode.Read(baseSocket.Read, messageHeader);
                                // Data is pulled before the evaluation command is sent; the
                                // server's replies are read in that order.
                                List<MasterValueClass> measurementValues = getDataCommunication(messageHeader, nm.Name);

                                EndOfModeEval cmd = new EndOfModeEval
                                {
                                    GetErrorList = this.GetErrorList
                                };

                                if (ClientType == eClientType.LiveData)
                                    cmd.SetErrorList = this.SetErrorList;

                                cmd.Send(baseSocket.Send);

                                ErrorList el = new ErrorList();

                                // An error list is read from the stream only when GetErrorList was
                                // sent as true, otherwise the stream would go out of step.
                                if (GetErrorList)
                                {
                                    messageHeader = MessageHeader.Read(baseSocket.Read);
                                    el = ErrorList.Read(baseSocket.Read, messageHeader);
                                }

                                if (SetErrorList)
                                {
                                    // Both overloads run: the out overload supplies the list to
                                    // send, and the plain one always runs after it.
                                    OnNewMode(measurementValues, nm.Name, el, out ErrorList toSendErrList);
                                    toSendErrList.Send(baseSocket.Send);
                                }

                                OnNewMode(measurementValues, nm.Name, el);
                                break;
                            }
                        case "EndOfTest":
                            {
                                EndOfTest endOfTest = EndOfTest.Read(baseSocket.Read, messageHeader);

                                // With no mode, the requests in ClavisList are used for the test
                                // data.
                                List<MasterValueClass> measurementValues = getDataCommunication(messageHeader);

                                EndOfTestEval cmd = new EndOfTestEval
                                {
                                    GetErrorList = this.GetErrorList
                                };

                                if (ClientType == eClientType.LiveData)
                                    cmd.SetErrorList = this.SetErrorList;

                                cmd.Send(baseSocket.Send);

                                ErrorList el = new ErrorList();

                                if (GetErrorList)
                                {
                                    messageHeader = MessageHeader.Read(baseSocket.Read);
                                    el = ErrorList.Read(baseSocket.Read, messageHeader);
                                }

                                if (SetErrorList)
                                {
                                    OnEndOfTest(measurementValues, el, out ErrorList toSendErrList);
                                    toSendErrList.Send(baseSocket.Send);
                                }

                                // All three EndOfTest overloads are called, so a subclass can
                                // override whichever form it needs.
                                OnEndOfTest(measurementValues);
                                OnEndOfTest(measurementValues, el);
                                OnEndOfTest(new Archive(currentTest.Info, measurementValues, el));
                                break;
                            }
                        case "Abort":
                            {
                                Abort abort = Abort.Read(baseSocket.Read, messageHeader);
                                OnAbort(abort);
                                break;
                            }
                        case "QuinterRequestList":
                            {
                                QuinterRequestList quinterRequestList = QuinterRequestList.Read(baseSocket.Read, messageHeader);
                                OnQuinterRequestList(quinterRequestList);
                                break;
                            }
                        case "HistoricalDataQueryInfo":
                            {
                                HistoricalDataQueryInfo historicalDataQueryInfo = HistoricalDataQueryInfo.Read(baseSocket.Read, messageHeader);
                                OnHistoricalDataQueryInfo(historicalDataQueryInfo);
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
                                baseSocket.Read(messageHeader.NrBytesOfFollowingMessage);
                                break;
                            }
                    }
                }
                catch (Exception e)
                {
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
        /// Overwrite in implementation to handle new measurement message.
        /// </summary>
        /// <param name="measurementInfo">MeasurementInfo Class.</param>
        public virtual void OnNewTest(MeasurementInfo measurementInfo)
        {
            ReceivedObject(measurementInfo);
        }

        /// <summary>
        /// Overwrite in implementation to handle new measurement message.
        /// </summary>
        /// <param name="newTest">NewTest Class.</param>
        public virtual void OnNewTest(NewTest newTest)
        {
            ReceivedObject(newTest);
        }

        /// <summary>
        /// Overwrite in implementation to handle new mode message.
        /// </summary>
        /// <param name="measurementValues">Measured Data as List of MasterValueClass Class.</param>
        /// <param name="mode">current Mode. Additionally all MasterValueClass have an ID for the Mode.</param>
        /// <param name="errorList">List of Errors for the current mode.</param>
        public virtual void OnNewMode(List<MasterValueClass> measurementValues, string mode, ErrorList errorList)
        {

        }

        /// <summary>
        /// Overwrite in implementation to handle new mode message.
        /// </summary>
        /// <param name="measurementValues">Measured Data as List of MasterValueClass Class.</param>
        /// <param name="mode">current Mode. Additionally all MasterValueClass have an ID for the Mode.</param>
        /// <param name="receiveErrorList">List of Errors for the current mode. Only available with micro instance.</param>
        /// <param name="setErrorList">Possibility to send an errorlist to micro instance.</param>
        public virtual void OnNewMode(List<MasterValueClass> measurementValues, string mode, ErrorList receiveErrorList, out ErrorList setErrorList)
        {
            setErrorList = new ErrorList();
        }

        /// <summary>
        /// Overwrite in implementation to handle end of test message.
        /// </summary>
        /// <param name="measurementValues">Measured Data as List of MasterValueClass Class.</param>
        /// <param name="errorList">List of Errors for complete test.</param>
        public virtual void OnEndOfTest(List<MasterValueClass> measurementValues, ErrorList errorList)
        {

        }

        /// <summary>
        /// Overwrite in implementation to handle end of test message.
        /// </summary>
        /// <param name="measurementValues">Measured Data as List of MasterValueClass Class.</param>
        /// <param name="receiveErrorList">List of Errors for complete test.</param>
        /// <param name="setErrorList">List of Errors for complete test.</param>
        public virtual void OnEndOfTest(List<MasterValueClass> measurementValues, ErrorList receiveErrorList, out ErrorList setErrorList)
        {
            setErrorList = new ErrorList();
        }

        /// <summary>
        /// Overwrite in implementation to handle end of test message.
        /// </summary>
        /// <param name="archive">Data of a complete measurement cycle.</param>
        public virtual void OnEndOfTest(Archive archive)
        {
            ReceivedObject(archive);
        }

        /// <summary>
        /// Overwrite in implementation to handle end of test message.
        /// </summary>
        /// <param name="measurementValues">Measured Data as List of MasterValueClass Class.</param>
        public virtual void OnEndOfTest(List<MasterValueClass> measurementValues)
        {
            ReceivedObject(measurementValues);
        }

        /// <summary>
        /// Overwrite in implementation to handle HistoricalDataQueryInfo message.
        /// </summary>
        /// <param name="historicalDataQueryInfo">HistoricalDataQueryInfo Class.</param>
        public virtual void OnHistoricalDataQueryInfo(HistoricalDataQueryInfo historicalDataQueryInfo)
        {
            ReceivedObject(historicalDataQueryInfo);
        }

        /// <summary>
        /// Overwrite in implementation to handle abort message.
        /// </summary>
        /// <param name="abort">Empty Abort Class.</param>
        public virtual void OnAbort(Abort abort)
        {
            ReceivedObject(abort);
        }

        /// <summary>
        /// Overwrite in implementation to handle QuinterRequestList message.
        /// </summary>
        /// <param name="quinterRequestList">QuinterRequestList Class.</param>
        public virtual void OnQuinterRequestList(QuinterRequestList quinterRequestList)
        {
            ReceivedObject(quinterRequestList);
            // The received list replaces ClavisList and is used at the next EndOfTest.
            ClavisList = quinterRequestList.QuinterRequests;
        }

        /// <summary>
        /// Overwrite in implementation to handle ControlSocketCommand message.
        /// </summary>
        /// <param name="controlSocketCommand">ControlSocketCommand Class.</param>
        public virtual void OnControlSocketCommand(ControlSocketCommand controlSocketCommand)
        {
            ReceivedObject(controlSocketCommand);

            // Shuts down only when the command names this client, because commands for other
            // clients can arrive here too.
            if (controlSocketCommand.CommandType == eSocketCommandType.Shutdown && controlSocketCommand.ClientId.Equals(ClientName))
            {
                Disconnect();
            }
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
    }
}
