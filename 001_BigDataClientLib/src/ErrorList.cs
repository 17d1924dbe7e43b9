/*
 * Carries a list of error texts as a message, starting empty and JSON-encoded. Read rebuilds it
 * through Message.Read, and Send writes it in its Encoding.
 */
using System.Collections.Generic;

namespace BigDataClientLib
{
    public class ErrorList
    {
        public List<string> Errors { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public ErrorList()
        {
            Errors = new List<string>();
            Encoding = eObjectEncoding.JSON;
        }

        public static ErrorList Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<ErrorList>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }
    }
}
