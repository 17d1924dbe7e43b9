/*
 * Carries a text and its message type between the two sides. Read rebuilds it through
 * Message.Read, and Send writes it in the encoding held here.
 */
namespace BigDataClientLib
{
    public class ControlSocketMessage
    {
        public string Text { get; set; }
        public string MessageType { get; set; }
        public eObjectEncoding Encoding { get; set; }

        public ControlSocketMessage()
        {
            Encoding = eObjectEncoding.JSON;
        }

        /// <summary>
        /// Only this constructor lets the caller choose the encoding, which defaults to JSON as in
        /// the parameterless one.
        /// </summary>
        public ControlSocketMessage(string text, string messageType, eObjectEncoding encoding = eObjectEncoding.JSON)
        {
            Text = text;
            MessageType = messageType;
            Encoding = encoding;
        }

        public static ControlSocketMessage Read(Message.ReadBytes ReadBytes, MessageHeader mh)
        {
            return Message.Read<ControlSocketMessage>(ReadBytes, mh);
        }

        public void Send(Message.SendBytes SendBytes)
        {
            Message.Send(this, SendBytes, Encoding);
        }
    }
}
