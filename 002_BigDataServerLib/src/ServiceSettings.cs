using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BigDataClientLib;

namespace BigDataServerLib
{
    /// <summary>
    /// The encoding the server uses for one message, by the message's name.
    /// </summary>
    public class MessageEncoding
    {
        public string Key { get; set; }
        public eObjectEncoding Encoding { get; set; }
    }

    /// <summary>
    /// The server's settings, kept in ServiceSettings.xml at InstancePath. The lists start empty,
    /// so reading a file does not double them; GetDefaultSettings fills what the file left empty.
    /// </summary>
    public class ServiceSettings : ISerializableObject
    {
        public string IpAdress { get; set; }
        public int IpPort { get; set; }
        public eLogMessage LogMessage { get; set; }
        public List<MessageEncoding> ObjectEncoding { get; set; } = new List<MessageEncoding>();
        public bool OverrideConnections { get; set; }
        public List<LineSettings> LineConfigurations { get; set; } = new List<LineSettings>();
        /// <summary>
        /// How long a query waits in ms for the data client's earlier query to end.
        /// </summary>
        public int WaitForClientRequests { get; set; }

        [XmlIgnore]
        public string InstancePath { get; set; }
        [XmlIgnore]
        public int InternalCode { get; }

        public ServiceSettings RestoreFromXML()
        {
            ServiceSettings settings = ObjectSerializer<ServiceSettings>.Deserialize(this);
            settings.InstancePath = InstancePath;
            return settings;
        }

        public void GetDefaultSettings()
        {
            if (string.IsNullOrEmpty(IpAdress))
                IpAdress = "127.0.0.1";
            if (IpPort == 0)
                IpPort = 31001;
            if (WaitForClientRequests == 0)
                WaitForClientRequests = 10000;

            string[] messages = { "ControlSocketMessage", "HistoryControlManager", "HistoryDataManager", "TasLiveManager",
                "MasterValueClass", "EndOfData", "HistoricalDataQueryInfo", "NewTest", "EndOfTest", "NewMode", "Abort" };
            foreach (string message in messages.Where(m => !ObjectEncoding.Any(i => i.Key == m)))
            {
                ObjectEncoding.Add(new MessageEncoding
                {
                    Key = message,
                    Encoding = message == "MasterValueClass" ? eObjectEncoding.JSONARY : eObjectEncoding.JSON
                });
            }
        }

        public eObjectEncoding EncodingOf(string message)
        {
            return ObjectEncoding.Where(i => i.Key == message).Single().Encoding;
        }
    }
}
