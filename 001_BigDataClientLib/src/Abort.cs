/*
 * Carries a text note and its chosen encoding as one protocol message: Read decodes it once the
 * caller has parsed a MessageHeader, and Send serializes it through Message.Send with its own
 * Encoding.
 */
using System.Text;

namespace BigDataClientLib
{
    public class Abort
    {
        public string Info { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public Abort()
        {
            Encoding = eObjectEncoding.JSON;
        }
        public Abort(string info, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            Info = info;
            Encoding = encoding;
        }

        public static Abort Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<Abort>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }

    } //class Abort
}
