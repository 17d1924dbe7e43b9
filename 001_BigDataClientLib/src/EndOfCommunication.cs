/*
 * Message with no payload besides its encoding. Sending it writes a header naming
 * EndOfCommunication, followed by the serialized object, which the peer reads with Read once that
 * header is parsed.
 */
using System.Text;

namespace BigDataClientLib
{
    public class EndOfCommunication
    {
        public eObjectEncoding Encoding { get; set; }

        public EndOfCommunication()
        {
            Encoding = eObjectEncoding.JSON;
        }

        public static EndOfCommunication Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<EndOfCommunication>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }

    }
}
