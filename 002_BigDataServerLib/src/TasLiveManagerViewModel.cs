/*
 * Serves one live data client of the running test on the server. Signal maps each test event to a
 * framing message sent on the client's socket. At the end of a mode or a test, it also lets
 * ControlClass answer the client's requests as eQueryType.Alien, collecting the client's
 * additional info. Client_Error keeps the outcome of the last event for the caller.
 */
using System;
using System.Collections.Generic;
using BigDataClientLib;
using static BigDataClientLib.UiMessage;

namespace BigDataServerLib
{
    /// <summary>
    /// One connected live data client of the running test. Signal passes each test event on to it.
    /// </summary>
    public class TasLiveManagerViewModel
    {
        public readonly TasLiveManager _tasLiveManager;

        public String Name
        { get { return _tasLiveManager.Name; } }
        public BaseSocket MSocket { get; set; }
        public bool IsMarkedForDeletion { get; set; }
        public client_error Client_Error { get; private set; }
        /// <summary>
        /// What the client sent as additional info at the last event.
        /// </summary>
        public Dictionary<string, string> AdditionalInfos = new Dictionary<string, string>();

        private readonly ControlClass controlClass;

        public TasLiveManagerViewModel(TasLiveManager tasLiveManager, BaseSocket _dataSocket)
        {
            _tasLiveManager = tasLiveManager;
            MSocket = _dataSocket;
            // Passes null for all three fetch delegates; this class runs only Alien requests
            // through ControlClass.
            controlClass = new ControlClass(_dataSocket, null, null, null);
        }

        public void Signal(tas_event tas_e)
        {
            // Uses a fresh dictionary for each event, so infos never carry over, even from events
            // that send nothing.
            AdditionalInfos = new Dictionary<string, string>();
            ServiceSettings settings = TCPServer.Settings;
            try
            {
                // A disconnected client gets nothing sent and ends as Connection_Error.
                bool ok = MSocket.Connected();
                if (ok)
                {
                    // Events not listed, such as a mode's begin, send nothing and count as Ok
                    // while the client is connected.
                    switch (tas_e.m_e)
                    {
                        case mode_event.s_insert_candidate_e:
                            new NewTest(tas_e.m_Info, settings.EncodingOf("NewTest")).Send(MSocket.Send);
                            break;
                        case mode_event.s_end_mode_e:
                            new NewMode(tas_e.m_param, settings.EncodingOf("NewMode")).Send(MSocket.Send);
                            // The request result replaces ok, so a failed request round gives
                            // Connection_Error.
                            ok = controlClass.ProcessClientRequests(Name, "EndOfModeEval", eQueryType.Alien, ref AdditionalInfos);
                            break;
                        case mode_event.s_remove_candidate_e:
                            new EndOfTest("", settings.EncodingOf("EndOfTest")).Send(MSocket.Send);
                            ok = controlClass.ProcessClientRequests(Name, "EndOfTestEval", eQueryType.Alien, ref AdditionalInfos);
                            break;
                        case mode_event.s_abort_test_run_e:
                            new Abort("", settings.EncodingOf("Abort")).Send(MSocket.Send);
                            break;
                    }
                }
                Client_Error = ok ? client_error.Ok : client_error.Connection_Error;
            }
            catch (Exception e)
            {
                // Any exception is reported to the server's monitors only, without delegating it
                // to the client.
                Client_Error = client_error.Connection_Error;
                Display(Name, "Live client '" + Name + "' failed at " + tas_e.m_e + ": " + e.Message, eType.Error);
            }
        }

        public void StopLiveManager()
        {
            IsMarkedForDeletion = true;
            if (MSocket.ClientSocket.Connected)
                MSocket.ClientSocket.Close();
        }
    }
}
