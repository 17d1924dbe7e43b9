/*
 * Carries a command of a given type, optionally for a named client, as a message. Read rebuilds it
 * through Message.Read, and Send writes it through the given delegate in its Encoding.
 */
namespace BigDataClientLib
{
    public class ControlSocketCommand
    {
        public string ClientId { get; set; }
        public eSocketCommandType CommandType { get; set; }
        /// <summary>
        /// Every constructor sets JSON, so a caller who wants another encoding sets this property
        /// before Send.
        /// </summary>
        public eObjectEncoding Encoding { get; set; }

        public ControlSocketCommand()
        {
            Encoding = eObjectEncoding.JSON;
        }

        public ControlSocketCommand(string clientId, eSocketCommandType commandType)
        {
            ClientId = clientId;
            CommandType = commandType;
            Encoding = eObjectEncoding.JSON;
        }

        /// <summary>
        /// Leaves ClientId null, for commands that name no client.
        /// </summary>
        public ControlSocketCommand(eSocketCommandType commandType)
        {
            CommandType = commandType;
            Encoding = eObjectEncoding.JSON;
        }

        public static ControlSocketCommand Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<ControlSocketCommand>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }
    }
}
