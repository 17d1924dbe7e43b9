/*
 * Message with a measurement count and an index, sent with its own Encoding. Unlike most message
 * types, its Read can also store the raw header and body to a file and skip building the object,
 * forwarding those options to Message.Read.
 */
using System;
using System.Text;

namespace BigDataClientLib
{
    public class HistoricalDataQueryInfo
    {
        public int NrOfMeasurements { get; set; }
        public int Index { get; set; }
        public eObjectEncoding Encoding { get; set; }
        
        public HistoricalDataQueryInfo()
        {
            Encoding = eObjectEncoding.JSON;
        }

        /// <summary>
        /// Index is left at 0 by this overload.
        /// </summary>
        public HistoricalDataQueryInfo(int nrOfMeasurements, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            NrOfMeasurements = nrOfMeasurements;
            Encoding = encoding;
        }

        public HistoricalDataQueryInfo(int nrOfMeasurements, int index, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            NrOfMeasurements = nrOfMeasurements;
            Index = index;
            Encoding = encoding;
        }

        /// <summary>
        /// With returnObject false the result is null; writing happens only when writeToFile is
        /// true and writePath is not empty.
        /// </summary>
        public static HistoricalDataQueryInfo Read(Message.ReadBytes ReadBytes, MessageHeader mh, 
            bool writeToFile = false, bool returnObject = true, string writePath = "")
        {
            return Message.Read<HistoricalDataQueryInfo>(ReadBytes, mh, writeToFile, returnObject, writePath);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }

    }
}
