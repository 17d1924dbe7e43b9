using System.Text;

namespace BigDataClientLib
{
    public class EndOfTestEval
    {
        public eObjectEncoding Encoding { get; set; }
        public bool GetErrorList { get; set; }  // this is for having a distiction between error send back
        public bool SetErrorList { get; set; }  // from an AnalyseClient to an ArchiveClient
        public bool SetMeasurementValues { get; set; } // this variable says if data send back should replace or complend the current archive
        /// <summary>
        /// No constructor sets this, so it stays false unless assigned after construction.
        /// </summary>
        public bool SetAdditionalInfo { get; set; }

        public EndOfTestEval()
        {
            Encoding = eObjectEncoding.JSON;
            GetErrorList = false;
            SetErrorList = false;
            SetMeasurementValues = false;
        }

        /// <summary>
        /// Every parameter is optional; new EndOfTestEval() still binds to the parameterless
        /// constructor, which gives the same values.
        /// </summary>
        public EndOfTestEval(eObjectEncoding encoding = eObjectEncoding.JSON,
                            bool getErrorList = false, bool setErrorList = false, bool setMeasurementValues = false)
        {
            Encoding = encoding;
            GetErrorList = getErrorList;
            SetErrorList = setErrorList;
            SetMeasurementValues = setMeasurementValues;
        }

        /// <summary>
        /// Throws CommunicationSquenceViolation when the header names another type.
        /// </summary>
        public static EndOfTestEval Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<EndOfTestEval>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }
    }
}
