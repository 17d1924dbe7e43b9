/*
 * Describes a historical data client by id and name, together with the SQL or archive query it is
 * working on. Read and Send move it through Message in its Encoding.
 */
namespace BigDataClientLib
{
    /// <summary>
    /// The status of one connected historical data client, as the server reports it.
    /// </summary>
    public class HistoryDataManager
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// When both this and ArchiveObject are set, HistoryDataManagerViewModel runs only this SQL
        /// query. Both are cleared when a query ends.
        /// </summary>
        public SqlQueryObject QueryObject { get; set; }
        public ArchiveQueryObject ArchiveObject { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public HistoryDataManager()
        {
            Encoding = eObjectEncoding.JSON;
        }

        public HistoryDataManager(int id, string name, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            Id = id;
            Name = name;
            Encoding = encoding;
        }

        public static HistoryDataManager Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<HistoryDataManager>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }
    }
}
