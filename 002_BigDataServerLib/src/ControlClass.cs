/*
 * Serves one client exchange over a socket. It reads message headers and requests, turns each
 * requested key into a list of keys, and fetches a value for each key from a live source, an
 * archive file or values held by the archive. It then sends the results back. The caller supplies
 * the socket and three delegates that read values, the key index and curves from an archive file.
 * ProcessClientRequests drives the whole exchange, and GetQuinterRequestList expands pattern keys
 * for it. Each request batch ends with an EndOfData message, and after the last batch the Eval
 * string selects an optional block of error lists, uploaded values and additional info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BigDataClientLib;
using SpaceElevatorIOWrap;
using SpaceElevatorTypeWrap;

namespace BigDataServerLib
{
    public class ControlClass
    {
        /// <summary>
        /// One buffer is reused for every binary value sent, and it is refilled right before each
        /// send, so its content only ever belongs to the value being sent at that moment.
        /// </summary>
        public ByteBufferManager ByteBuffer { get; set; }
        /// <summary>
        /// The live source is created at the start of a call when the query type is Alien and is
        /// disposed in the finally of the main overload.
        /// </summary>
        public SpaceElevatorIOWrap.Alien Alien { get; set; }
        /// <summary>
        /// Reads one value from an archive file, given the file path, the offset within the file,
        /// the request and the native value to fill, and returns whether the key was found.
        /// </summary>
        public Func<string, int, QuinterRequest, Mastervalue, bool> FetchData { get; set; }
        /// <summary>
        /// Lists the keys stored in the archive at the given path and offset; it is called only to
        /// expand pattern requests of Archive queries.
        /// </summary>
        public Func<string, int, List<Quinter>> FetchIndex { get; set; }
        /// <summary>
        /// Takes the same arguments as FetchData plus the key's curve offset inside the archive,
        /// converted to ulong by the caller.
        /// </summary>
        public Func<string, int, QuinterRequest, ulong, Mastervalue, bool> FetchCurve { get; set; }

        /// <summary>
        /// All reads and sends go through this connection; its SocketName also labels the
        /// missing-archive messages.
        /// </summary>
        private readonly BaseSocket dSocket;
        /// <summary>
        /// Message prefix; the archive path is appended at each place it is shown.
        /// </summary>
        private readonly string ErrorArchiveDoesNotExist = "The measurement value cannot be delivered because the archive could not be found at the following location: ";

        /// <summary>
        /// Leaves the socket, the buffer and the delegates unset.
        /// </summary>
        public ControlClass() { }

        /// <summary>
        /// Gives the instance a fresh ByteBuffer and stores the delegates as given; the delegates
        /// are only called for Archive and Curve queries.
        /// </summary>
        public ControlClass(BaseSocket _dSocket, Func<string, int, QuinterRequest, Mastervalue, bool> fetchData, Func<string, int, List<Quinter>> fetchIndex, Func<string, int, QuinterRequest, ulong, Mastervalue, bool> fetchCurve)
        {
            ByteBuffer = new ByteBufferManager();
            dSocket = _dSocket;
            FetchData = fetchData;
            FetchIndex = fetchIndex;
            FetchCurve = fetchCurve;
        }

        /// <summary>
        /// Keeps the caller's dictionary, so additional info received in an EndOfTestEval block
        /// reaches the caller; no archive is passed.
        /// </summary>
        public bool ProcessClientRequests(string clientId, string Eval, eQueryType queryType, ref Dictionary<string, string> AdditionalInfos)
        {
            return ProcessClientRequests(clientId, Eval, queryType, ref AdditionalInfos, null);
        }

        /// <summary>
        /// Passes a local dictionary, so any additional info the client sends is read from the
        /// socket but not returned.
        /// </summary>
        public bool ProcessClientRequests(string clientId, string Eval, eQueryType queryType, Archive archive = null)
        {
            Dictionary<string, string> AdditionalInfos = new Dictionary<string, string>();
            return ProcessClientRequests(clientId, Eval, queryType, ref AdditionalInfos, archive);
        }
        /// <summary>
        /// Returns true once the exchange completes. Returns false when the first header carries no
        /// object name or the query type is not Alien, Archive or Curve. For Archive and Curve
        /// queries an archive must be passed, because those paths read archive.Info and other
        /// archive members.
        /// </summary>
        public bool ProcessClientRequests(string clientId, string Eval, eQueryType queryType, ref Dictionary<string, string> AdditionalInfos, Archive archive = null)
        {
            // Each blocking read is wrapped in a TimerLogging, which is created with a time limit
            // and a warning text and stopped right after the read; this first header gets two
            // seconds.
            TimerLogging TL = new TimerLogging(new System.TimeSpan(0, 0, 2), "Unexpected Duration: Initial EndOfTest Message Header Receving.", UiMessage.eType.Warning);
            MessageHeader messageHeader = MessageHeader.Read(dSocket.Read);
            TL.StopTimer();

            if (messageHeader.MessageObjectName != null)
            {
                // Only Alien needs setup here; Archive and Curve work on the archive that was
                // passed in.
                switch (queryType)
                {
                    case eQueryType.Alien:
                        Alien = new Alien();
                        break;
                    case eQueryType.Archive:
                        // Do nothing here.
                        break;
                    case eQueryType.Curve:
                        // Do nothing here.
                        break;
                    // This return comes before the try, so nothing is disposed on this path.
                    default:
                        return false;
                }

                // Counts the values sent across all request batches of this call, so the Alien
                // message after each batch shows a running total: batches of 3 and then 2 values
                // report 3 and then 5.
                int MasterValueCount = 0;

                // The live source is disposed in the finally below, also when the exchange throws.
                try
                {
                // A batch repeats while the latest header names a QuinterRequest; the header that
                // ends the loop is reused by the EndOfModeEval or EndOfTestEval read below.
                while (messageHeader.MessageObjectName == "QuinterRequest")
                {
                    TL = new TimerLogging(new System.TimeSpan(0, 0, 2), "Unexpected Duration: Quinter Request Receving.", UiMessage.eType.Warning);
                    QuinterRequest quinterRequest = QuinterRequest.Read(dSocket.Read, messageHeader);
                    TL.StopTimer();

                    // May change queryType from Curve to Archive through ref, and the change lasts
                    // for the rest of the call, including later batches and the blocks after the
                    // loop.
                    List<Quinter> list = GetQuinterRequestList(quinterRequest, ref queryType, archive);

                    foreach (Quinter clavis in list)
                    {
                        // A fresh native value is made for each key, and every path through the
                        // loop body disposes it: after the send, in the not-found branch, or
                        // before continue.
                        Mastervalue mv = new Mastervalue();
                        MasterValueClass mvc = null;
                        bool found = false;
                        switch (queryType)
                        {
                            case eQueryType.Alien:
                                found = Alien.FetchData(new QuinterRequest(clavis, quinterRequest.DataTransformation, quinterRequest.ExportLimits), mv);
                                break;
                            case eQueryType.Archive:
                                found = FetchData(archive.Info.FilePath, archive.Info.FileOffset, new QuinterRequest(clavis, quinterRequest.DataTransformation, quinterRequest.ExportLimits), mv);
                                break;
                            case eQueryType.Curve:
                                // A value the archive already holds is used as it is; found stays
                                // false, so the conversion below does not replace it.
                                mvc = archive.GetMasterValueClass(clavis);
                                if (mvc == null)
                                {
                                    // Continue moves on to the next key, so this key gets neither
                                    // a value nor a not-found warning, but the batch still ends
                                    // with EndOfData.
                                    if (!File.Exists(archive.Info.FilePath))
                                    {
                                        UiMessage.Display(dSocket.SocketName, ErrorArchiveDoesNotExist + archive.Info.FilePath, UiMessage.eType.Ok, true);
                                        mv.Dispose();
                                        continue;
                                    }

                                    // A key with a stored offset goes to the curve reader;
                                    // otherwise it is read from the archive.
                                    QuinterArchiveOffset quinterOffset = archive.GetQuinterOffset(clavis);
                                    if (quinterOffset != null)
                                    {
                                        found = FetchCurve(archive.Info.FilePath, archive.Info.FileOffset, new QuinterRequest(clavis, quinterRequest.DataTransformation, quinterRequest.ExportLimits), (ulong)quinterOffset.Offset, mv);
                                    }
                                    else
                                    {
                                        // A key without a curve offset is read from the archive;
                                        // the other keys and later requests stay Curve queries.
                                        found = FetchData(archive.Info.FilePath, archive.Info.FileOffset, new QuinterRequest(clavis, quinterRequest.DataTransformation, quinterRequest.ExportLimits), mv);
                                    }
                                }
                                break;
                        }

                        // Converts the filled native value, applying the request's export limits.
                        if (found)
                        {
                            mvc = mv.ReturnMasterValueClass(quinterRequest.ExportLimits);
                        }

                        // A result without a key counts as not found and goes to the else branch.
                        if (mvc != null && mvc.Clavis != null)
                        {
                            // Single throws unless the settings hold exactly one MasterValueClass
                            // entry. Both branches end up propagating an encoding equal to the
                            // request's ValuesEncoding, because the second branch runs only when
                            // the setting already equals it.
                            if (!TCPServer.Settings.ObjectEncoding.Where(i => i.Key == "MasterValueClass").Single().Encoding.Equals(quinterRequest.ValuesEncoding))
                                mvc.PropagateEncoding(quinterRequest.ValuesEncoding);
                            else mvc.PropagateEncoding(TCPServer.Settings.ObjectEncoding.Where(i => i.Key == "MasterValueClass").Single().Encoding);

                            // We have to fill the ByteBuffer prior we forward the Mvc.
                            if (mvc.Encoding == eObjectEncoding.Binary && mvc.SingleValue == null)
                            {
                                // Only binary results that hold no single value go through the
                                // shared buffer, and it is refilled for each of them.
                                ByteBuffer.FillByteBuffer(mvc);
                                mvc.ByteValues = ByteBuffer;
                            }
                            // The key text is sent along with the value to label it.
                            mvc.Send(dSocket.Send, mvc.Clavis.QuinterText());
                            if (TCPServer.ServerType == eServerType.Archiver) Console.WriteLine("Transmit " + mvc.Clavis.QuinterText());
                            // The native value is released after the send; a value that was not
                            // found is released below.
                            mv.Dispose();
                            MasterValueCount += 1;
                        }
                        else
                        {
                            mv.Dispose();
                            // Alien queries stay silent about missing keys; the other types warn
                            // the client.
                            if (queryType != eQueryType.Alien) UiMessage.Display(clientId, "Clavis not found in Measurement: " + clavis.QuinterText(), UiMessage.eType.Warning, true);
                        }
                    }

                    // endOfData
                    var endOfData = new EndOfData("Info", TCPServer.Settings.ObjectEncoding.Where(i => i.Key == "EndOfData").Single().Encoding);
                    // Sent after every batch, even when the key list was empty or no key was
                    // found.
                    endOfData.Send(dSocket.Send);
                    // read endOfData
                    TL = new TimerLogging(new System.TimeSpan(0, 0, 10), "Unexpected Duration: Concurrent EndOfTest Message Header Receving.", UiMessage.eType.Warning);
                    // This read gets ten seconds instead of two. The header either starts the next
                    // batch or ends the loop and is then parsed as the end-of-mode or end-of-test
                    // message.
                    messageHeader = MessageHeader.Read(dSocket.Read);
                    TL.StopTimer();

                    if (queryType == eQueryType.Alien && MasterValueCount > 0) UiMessage.Display(clientId, "Client did received " + MasterValueCount + " Measurement Value(s).", UiMessage.eType.Ok, false);
                }

                // Read some additional Protocol Instructions.
                if (Eval == "EndOfModeEval")
                {
                    // The three flag blocks below run in a fixed order: error list request, error
                    // list upload, then value upload. Each one reads or writes the socket, so this
                    // order must match the order the client uses.
                    TL = new TimerLogging(new System.TimeSpan(0, 0, 2), "Unexpected Duration: EndOfModeEval Receving.", UiMessage.eType.Warning);
                    EndOfModeEval endOfModeEval = EndOfModeEval.Read(dSocket.Read, messageHeader);
                    TL.StopTimer();

                    if (endOfModeEval.GetErrorList)
                    {
                        // For Alien, the errors come from the live source through a native list,
                        // which is converted, sent and then disposed.
                        if (queryType == eQueryType.Alien)
                        {
                            // Send a Get Error List.
                            SpaceElevatorTypeWrap.ErrorList BigDataErrorList = new SpaceElevatorTypeWrap.ErrorList();
                            Alien.GetErrorList(BigDataErrorList);
                            var errorList = BigDataErrorList.ReturnErrorList();
                            errorList.Send(dSocket.Send);
                            BigDataErrorList.Dispose();
                            if (errorList.Errors.Count > 0) UiMessage.Display(clientId, "Client did received Error List with " + errorList.Errors.Count + " Error(s).", UiMessage.eType.Ok, false);
                        }
                        else
                        {
                            // Archive and Curve reply with the archive's own error list, created
                            // empty when it is missing, so a client that asks always receives a
                            // list.
                            if (archive.Errors == null)
                            {
                                archive.Errors = new BigDataClientLib.ErrorList();
                            }

                            // Send a Get Error List.
                            archive.Errors.Send(dSocket.Send);
                        }
                    }

                    // Uploads are accepted only for Alien; for other query types the flag is
                    // ignored and nothing more is read from the socket.
                    if (endOfModeEval.SetErrorList && queryType == eQueryType.Alien)
                    {
                        // Read a Set Error List.
                        messageHeader = MessageHeader.Read(dSocket.Read);
                        BigDataClientLib.ErrorList errorList = BigDataClientLib.ErrorList.Read(dSocket.Read, messageHeader);
                        Alien.SetErrorList(new SpaceElevatorTypeWrap.ErrorList(errorList));
                        if (errorList.Errors.Count > 0) UiMessage.Display(clientId, "Client did send Error List with " + errorList.Errors.Count + " Error(s).", UiMessage.eType.Ok, false);
                    }

                    if (endOfModeEval.SetMeasurementValues && queryType == eQueryType.Alien)
                    {
                        int c = 0;
                        messageHeader = MessageHeader.Read(dSocket.Read);
                        // Values arrive until a header names something other than
                        // MasterValueClass, and that last header is read as EndOfData.
                        while (messageHeader.MessageObjectName == "MasterValueClass")
                        {
                            MasterValueClass masterValueClass = MasterValueClass.Read(dSocket.Read, messageHeader, false, true);
                            // Set a Mesurement Value.
                            Alien.SetData(new Mastervalue(masterValueClass));
                            // Read the next Message Header.
                            messageHeader = MessageHeader.Read(dSocket.Read);
                            c++;
                        }

                        // Consumes the terminator whose header ended the loop above.
                        EndOfData.Read(dSocket.Read, messageHeader);
                        if (c > 0) UiMessage.Display(clientId, "Client did send " + c + " Measurement Value(s).", UiMessage.eType.Ok, false);
                    }
                }

                // Handled the same way as the mode block, plus an additional-info upload. Because
                // the Eval checks are exact string matches, at most one of the two blocks runs,
                // and any other string skips both.
                if (Eval == "EndOfTestEval")
                {
                    TL = new TimerLogging(new System.TimeSpan(0, 0, 2), "Unexpected Duration: EndOfTestEval Message Header Receving.", UiMessage.eType.Warning);
                    EndOfTestEval endOfTestEval = EndOfTestEval.Read(dSocket.Read, messageHeader);
                    TL.StopTimer();

                    if (endOfTestEval.GetErrorList)
                    {
                        if (queryType == eQueryType.Alien)
                        {
                            // Send a Get Error List.
                            SpaceElevatorTypeWrap.ErrorList BigDataErrorList = new SpaceElevatorTypeWrap.ErrorList();
                            Alien.GetErrorList(BigDataErrorList);
                            var errorList = BigDataErrorList.ReturnErrorList();
                            errorList.Send(dSocket.Send);
                            BigDataErrorList.Dispose();
                            if (errorList.Errors.Count > 0) UiMessage.Display(clientId, "Client did received Error List with " + errorList.Errors.Count + " Error(s).", UiMessage.eType.Ok, false);
                        }
                        else
                        {
                            if (archive.Errors == null)
                            {
                                archive.Errors = new BigDataClientLib.ErrorList();
                            }

                            // Send a Get Error List.
                            archive.Errors.Send(dSocket.Send);
                        }
                    }

                    if (endOfTestEval.SetErrorList && queryType == eQueryType.Alien)
                    {
                        // Read a Set Error List.
                        messageHeader = MessageHeader.Read(dSocket.Read);
                        BigDataClientLib.ErrorList errorList = BigDataClientLib.ErrorList.Read(dSocket.Read, messageHeader);
                        Alien.SetErrorList(new SpaceElevatorTypeWrap.ErrorList(errorList));
                        if (errorList.Errors.Count > 0) UiMessage.Display(clientId, "Client did send Error List with " + errorList.Errors.Count + " Error(s).", UiMessage.eType.Ok, false);
                    }

                    if (endOfTestEval.SetMeasurementValues && queryType == eQueryType.Alien)
                    {
                        int c = 0;
                        messageHeader = MessageHeader.Read(dSocket.Read);
                        while (messageHeader.MessageObjectName == "MasterValueClass")
                        {
                            MasterValueClass masterValueClass = MasterValueClass.Read(dSocket.Read, messageHeader, false, true);
                            // Set a Mesurement Value.
                            Alien.SetData(new Mastervalue(masterValueClass));
                            // Read the next Message Header.
                            messageHeader = MessageHeader.Read(dSocket.Read);
                            c++;
                        }

                        EndOfData.Read(dSocket.Read, messageHeader);
                        if (c > 0) UiMessage.Display(clientId, "Client did send " + c + " Measurement Value(s).", UiMessage.eType.Ok, false);
                    }

                    // Read last, after the value upload, again only for Alien.
                    if (endOfTestEval.SetAdditionalInfo && queryType == eQueryType.Alien)
                    {
                        // Read Measurement Additional Info.
                        messageHeader = MessageHeader.Read(dSocket.Read);
                        MeasurementInfo measurementInfo = MeasurementInfo.Read(dSocket.Read, messageHeader);
                        if (measurementInfo.AdditionalInfo != null)
                            if (measurementInfo.AdditionalInfo.Count > 0)
                            {
                                // The caller's dictionary is replaced only by a non-empty map; a
                                // null or empty one leaves its earlier content.
                                AdditionalInfos = measurementInfo.AdditionalInfo;
                                UiMessage.Display(clientId, "Client did send Additional Infot with " + measurementInfo.AdditionalInfo.Count + " Entry(s).", UiMessage.eType.Ok, false);
                            }
                    }
                }

                // Reached after the whole exchange; the finally still disposes the live source if
                // one exists.
                return true;
                }
                finally
                {
                    // clean up.
                    if (Alien != null) Alien.Dispose();
                }
            }
            else return false;
        }

        /// <summary>
        /// Expands one request into the keys to fetch, and Alien always gets just the requested
        /// key. A key whose text contains * or ? is treated as a pattern. Each of its six fields
        /// then matches an entry when the two are equal or when the request field is exactly * or
        /// ?, so a field such as A* only matches literally. For example, Instrument * with every
        /// other field equal to an entry's selects each entry that differs only by instrument.
        /// </summary>
        private List<Quinter> GetQuinterRequestList(QuinterRequest qr, ref eQueryType queryType, Archive archive)
        {
            List<Quinter> returnList = new List<Quinter>();
            switch (queryType)
            {
                case eQueryType.Alien:
                    returnList.Add(qr.Quinter);
                    break;
                case eQueryType.Archive:

                    if (qr.Quinter.QuinterText().Contains("*") || qr.Quinter.QuinterText().Contains("?"))
                    {
                        // The index is read from the archive file through the caller's delegate on
                        // every pattern request.
                        List<Quinter> availableClavis = FetchIndex(archive.Info.FilePath, archive.Info.FileOffset);
                        foreach (var item in availableClavis)
                        {
                            if (((item.Instrument == qr.Quinter.Instrument || qr.Quinter.Instrument == "*") || qr.Quinter.Instrument == "?") &&
                                ((item.InstrumentParam == qr.Quinter.InstrumentParam || qr.Quinter.InstrumentParam == "*") || qr.Quinter.InstrumentParam == "?") &&
                                ((item.Location == qr.Quinter.Location || qr.Quinter.Location == "*") || qr.Quinter.Location == "?") &&
                                ((item.Channel == qr.Quinter.Channel || qr.Quinter.Channel == "*") || qr.Quinter.Channel == "?") &&
                                ((item.Mode == qr.Quinter.Mode || qr.Quinter.Mode == "*") || qr.Quinter.Mode == "?") &&
                                ((item.Signal == qr.Quinter.Signal || qr.Quinter.Signal == "*") || qr.Quinter.Signal == "?"))
                            { returnList.Add(item); }
                        }
                    }
                    else
                    {
                        // A plain key is passed on as it is; whether it exists only shows when it
                        // is fetched.
                        returnList.Add(qr.Quinter);
                    }
                    break;
                case eQueryType.Curve:
                    // Curve patterns are matched against the keys the archive lists as available.
                    // When that list is empty, a pattern falls through to the checks below as if
                    // it were a plain key.
                    if ((qr.Quinter.QuinterText().Contains("*") || qr.Quinter.QuinterText().Contains("?")) && archive.GetAvailableClavisList().Count > 0)
                    {
                        foreach (var item in archive.GetAvailableClavisList())
                        {
                            if (((item.Instrument == qr.Quinter.Instrument || qr.Quinter.Instrument == "*") || qr.Quinter.Instrument == "?") &&
                                ((item.InstrumentParam == qr.Quinter.InstrumentParam || qr.Quinter.InstrumentParam == "*") || qr.Quinter.InstrumentParam == "?") &&
                                ((item.Location == qr.Quinter.Location || qr.Quinter.Location == "*") || qr.Quinter.Location == "?") &&
                                ((item.Channel == qr.Quinter.Channel || qr.Quinter.Channel == "*") || qr.Quinter.Channel == "?") &&
                                ((item.Mode == qr.Quinter.Mode || qr.Quinter.Mode == "*") || qr.Quinter.Mode == "?") &&
                                ((item.Signal == qr.Quinter.Signal || qr.Quinter.Signal == "*") || qr.Quinter.Signal == "?"))
                            { returnList.Add(item); }
                        }
                    }
                    else if (archive.ClavisGotRequested(qr.Quinter))
                    {
                        // The archive knows this key, so it is fetched in the Curve branch of the
                        // caller.
                        returnList.Add(qr.Quinter);
                    }
                    else
                    {
                        // For an unknown key the lookup falls back to Archive when the file
                        // exists, and the caller's query type changes along with it.
                        if (File.Exists(archive.Info.FilePath))
                        {
                            queryType = eQueryType.Archive;
                            return GetQuinterRequestList(qr, ref queryType, archive);
                        }
                        else
                        {
                            // Without the file an empty list is returned, so the batch sends only
                            // EndOfData.
                            UiMessage.Display(dSocket.SocketName, ErrorArchiveDoesNotExist + archive.Info.FilePath, UiMessage.eType.Ok, true);
                        }
                    }
                    break;
            }
            return returnList;
        }
    }
}
