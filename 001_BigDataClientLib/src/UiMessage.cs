namespace BigDataClientLib
{
    /// <summary>
    /// Hands every message to all attached monitors: the clients' logs and the server's console,
    /// event log and client delegation.
    /// </summary>
    public static class UiMessage
    {
        public enum eType
        {
            Error = -1,
            Info = 0,
            Warning = 1,
            Information,
            Ok,
            Critical,
            Exception
        }

        public delegate void MessageMonitor(string clientId, string message, eType messageType, bool delegateToClient);

        private static MessageMonitor monitors;
        private static readonly object monitorLock = new object();

        public static void AttachMessageMonitor(MessageMonitor monitor)
        {
            lock (monitorLock)
            {
                monitors += monitor;
            }
        }

        public static void Display(string clientId, string message, eType messageType, bool delegateToClient = false)
        {
            monitors?.Invoke(clientId, message, messageType, delegateToClient);
        }
    }
}
