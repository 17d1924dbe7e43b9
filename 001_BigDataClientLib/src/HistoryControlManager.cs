/*
 * Holds a control client's id, name, encoding and current SQL query. It has no parameterless
 * constructor and no Read or Send of its own.
 */
namespace BigDataClientLib
{
    /// <summary>
    /// One connected control client.
    /// </summary>
    public class HistoryControlManager
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public SqlQueryObject QueryObject { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public HistoryControlManager(int id, string name, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            Id = id;
            Name = name;
            Encoding = encoding;
        }
    }
}
