/*
 * Carries an archive query as a message. The constructor starts it with an empty archive list and
 * JSON encoding. Read rebuilds one through Message.Read from a received header, and Send writes it
 * through the given delegate in its own Encoding.
 */
using System.Collections.Generic;

namespace BigDataClientLib
{
    /// <summary>
    /// A query over the given archives for the data client named ClientId.
    /// </summary>
    public class ArchiveQueryObject
    {
        public string ClientId { get; set; }
        public List<Archive> Archives { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public ArchiveQueryObject()
        {
            Archives = new List<Archive>();
            Encoding = eObjectEncoding.JSON;
        }

        public static ArchiveQueryObject Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<ArchiveQueryObject>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }
    }
}
