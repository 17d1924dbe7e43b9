namespace BigDataClientLib
{
    /// <summary>
    /// The database and archive folder of one test line; a query naming the line uses them.
    /// </summary>
    public class LineSettings
    {
        public string Line { get; set; } = "";
        public string DatabaseConnectionsString { get; set; } = "";
        public string ArchiveSearchPath { get; set; } = "";
    }
}
