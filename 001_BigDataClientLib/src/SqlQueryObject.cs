/*
 * Bundles one SQL-driven historical query: the target client, the line, the database connection,
 * the archive folder and the Selection. Read and Send move it through Message in its Encoding.
 */
namespace BigDataClientLib
{
    /// <summary>
    /// A historical query by SQL for the data client named ClientId.
    /// </summary>
    public class SqlQueryObject
    {
        public string ClientId { get; set; }
        public string Line { get; set; }
        public string DbConnectionString { get; set; }
        /// <summary>
        /// When this is not empty, the server builds each file path from this folder and the row's
        /// file name instead of using the stored path.
        /// </summary>
        public string ArchiveSearchPath { get; set; }
        public Selection Selection { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public SqlQueryObject()
        {
            Encoding = eObjectEncoding.JSON;
        }

        /// <summary>
        /// Copies the encoding as well, so a config left at its default encoding gives the enum's
        /// default value rather than JSON.
        /// </summary>
        public SqlQueryObject(SqlQueryConfig sqlQueryConfig, Selection selection)
        {
            ClientId = sqlQueryConfig.ClientId;
            Line = sqlQueryConfig.Line;
            DbConnectionString = sqlQueryConfig.DbConnectionString;
            ArchiveSearchPath = sqlQueryConfig.ArchiveSearchPath;
            Encoding = sqlQueryConfig.Encoding;
            Selection = selection;
        }

        public static SqlQueryObject Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<SqlQueryObject>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }
    }
}
