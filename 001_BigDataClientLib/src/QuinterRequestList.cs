/*
 * Bundles several QuinterRequest items with a client identifier into one message, so a whole set
 * of channel requests travels as a single JSON body sent with the list's own Encoding.
 */
using System.Collections.Generic;
using System.Text;

namespace BigDataClientLib
{
    public class QuinterRequestList
    {
        public string ClientId { get; set; }
        public List<QuinterRequest> QuinterRequests { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public QuinterRequestList()
        {
            QuinterRequests = new List<QuinterRequest>();
            Encoding = eObjectEncoding.JSON;
        }

        /// <summary>
        /// The passed list is kept by reference, and a null argument leaves QuinterRequests null,
        /// unlike the empty list from the parameterless constructor.
        /// </summary>
        public QuinterRequestList(string clientId, List<QuinterRequest> quinterRequests, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            ClientId = clientId;
            QuinterRequests = quinterRequests;
            Encoding = encoding;
        }
        
        public static QuinterRequestList Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<QuinterRequestList>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }
    }
}
