/*
 * Message wrapping a MeasurementInfo and a measurement count. Its Read forwards the optional
 * file-writing and skip-object flags to Message.Read, so a receiver can store the raw header and
 * body without deserializing.
 */
using System.Text;

namespace BigDataClientLib
{
    public class NewTest
    {
        public MeasurementInfo Info { get; set; }
        public int NrOfMeasurements { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public NewTest()
        {
            Encoding = eObjectEncoding.JSON;
        }
        /// <summary>
        /// NrOfMeasurements stays 0 with this constructor; set it separately if the receiver needs
        /// it.
        /// </summary>
        public NewTest(MeasurementInfo info, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            Info = info;
            Encoding = encoding;
        }

        public static NewTest Read(Message.ReadBytes ReadBytes, MessageHeader mh, 
            bool writeToFile = false, bool returnObject = true, string writePath = "")
        {
            return Message.Read<NewTest>(ReadBytes, mh, writeToFile, returnObject, writePath);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }

    } //class NewTest
}
