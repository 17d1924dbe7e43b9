/*
 * Message carrying an optional text Info and its encoding. Read must follow a MessageHeader.Read
 * that returned "EndOfTest", since Message.Read checks the type name and throws
 * CommunicationSquenceViolation on a mismatch.
 */
using System.Text;

namespace BigDataClientLib
{
    public class EndOfTest
    {
        public string Info { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public EndOfTest()
        {
            Encoding = eObjectEncoding.JSON;
        }

        public EndOfTest(string info, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            Info = info;
            Encoding = encoding;
        }

        public static EndOfTest Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<EndOfTest>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }

    } //class EndOfTest
}
