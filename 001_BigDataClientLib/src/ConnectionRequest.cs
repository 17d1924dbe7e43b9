/*
 * Message carrying a client's name and type. Read expects a header already parsed for this type
 * name, and Send writes the header and then the JSON body using Encoding.
 */
using System.Text;

namespace BigDataClientLib
{
    public class ConnectionRequest
    {
        public string ClientName { get; set; }
        public eClientType ClientType;
        public eObjectEncoding Encoding { get; set; }


        public ConnectionRequest()
        {
            Encoding = eObjectEncoding.JSON;
        }
        /// <summary>
        /// Encoding defaults to JSON here and in the parameterless constructor, so both give the
        /// same wire format.
        /// </summary>
        public ConnectionRequest(string clientName, eClientType clientType, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            ClientName = clientName;
            ClientType = clientType;
            Encoding = encoding;
        }

        public static ConnectionRequest Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<ConnectionRequest>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }
    }
}
