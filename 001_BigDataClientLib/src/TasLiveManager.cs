namespace BigDataClientLib
{
    /// <summary>
    /// One connected live data client of the running test.
    /// </summary>
    public class TasLiveManager
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public TasLiveManager(int id, string name, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            Id = id;
            Name = name;
            Encoding = encoding;
        }
    }
}
