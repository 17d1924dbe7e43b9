/*
 * Message carrying a mode name in Name and its encoding. Send writes the header and JSON body
 * through Message.Send, and Read decodes it after MessageHeader.Read has announced a "NewMode"
 * object.
 */
using System.Text;

namespace BigDataClientLib
{
    public class NewMode
    {
        public string Name { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public NewMode()
        {
            Encoding = eObjectEncoding.JSON;
        }
        public NewMode(string modeName, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            Name = modeName;
            Encoding = encoding;
        }

        public static NewMode Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<NewMode>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }

    }
}
