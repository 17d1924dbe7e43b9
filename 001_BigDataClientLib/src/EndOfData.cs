/*
 * Message carrying an optional text Info. Send serializes it with its own Encoding, and Read
 * requires a header whose object name is "EndOfData", otherwise Message.Read throws
 * CommunicationSquenceViolation.
 */
using System.Text;

namespace BigDataClientLib
{
    public class EndOfData
    {
        public string Info { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public EndOfData()
        {
            Encoding = eObjectEncoding.JSON;
        }
        public EndOfData(string info, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            Info = info;
            Encoding = encoding;
        }

        public static EndOfData Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<EndOfData>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }

    }
}
