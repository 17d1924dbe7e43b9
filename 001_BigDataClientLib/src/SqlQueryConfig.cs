/*
 * Groups the per-client settings that SqlQueryObject's constructor copies into each query.
 */
namespace BigDataClientLib
{
    public class SqlQueryConfig
    {
        public string ClientId { get; set; }
        public string Line { get; set; }
        public string DbConnectionString { get; set; }
        public string ArchiveSearchPath { get; set; }
        public eObjectEncoding Encoding { get; set; }
    }
}
