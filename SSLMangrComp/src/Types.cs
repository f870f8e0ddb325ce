namespace SSLMangrComp
{
    /// <summary>
    /// Mode of a subscription: Reliable goes over TLS, Unreliable over UDP.
    /// </summary>
    public enum SubscriptionType
    {
        Unreliable = 0,
        Reliable = 1
    }

    /// <summary>
    /// What the entity value of a subscription identifies.
    /// </summary>
    public enum EntitiesTypes
    {
        RadioID = 1
    }

    public class PresenceNotification
    {
        public string IPAddr = "";
    }

    public class ErrorReport
    {
        public enum ErrorCategory
        {
            ConnectionError = 300
        }

        public enum ConnectionLayerErrors
        {
            ArgumentErrorOccured = 301,
            SocketErrorOccured = 302,
            UnknownErrorReceived = 304,
            ListnerReceiveTimeoutOccured = 305,
            ClientWriteErrorOccured = 306
        }

        public uint ErrCat;
        public uint ErrorID;
    }

    public delegate void PresenceInfo_CallBack(PresenceNotification notification);
    public delegate void ReportOnError_CallBack(ErrorReport errorReport);
}
