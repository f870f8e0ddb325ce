using System;
using System.Threading;
using SSLMangrComp.Packets;

namespace SSLMangrComp
{
    /// <summary>
    /// Runs one subscription with the global configuration and waits for its answer.
    /// </summary>
    public class ConnectionManager
    {
        public const Int32 NotificationReceived = 0;
        public const Int32 ErrorReported = -2;
        public const Int32 TimedOut = -3;

        private const int SubscriptionExpiry = 3600;
        private const string PresenceEvents = "presence";

        private static readonly ConnectionManager instance = new ConnectionManager();
        public static ConnectionManager Instance { get { return instance; } }

        /// <summary>
        /// Error callback handed to the connectors.
        /// </summary>
        public ReportOnError_CallBack m_eCB = null;

        private ConnectionManager()
        { }

        /// <summary>
        /// Subscribes for the configured entity and waits no longer than the configured time-out
        /// for the Notify with the subscription's dialog ID. Returns NotificationReceived with the
        /// radio's IP, ErrorReported with the error that came in, or TimedOut.
        /// </summary>
        public Int32 InitiateConnection(ref PresenceNotification PresenceNotification, ref ErrorReport ErrorReport)
        {
            LinkManager link = new LinkManager();
            ConnectionConfig config = link.mConnConfig;
            Notify notify = null;
            ErrorReport error = null;
            ManualResetEvent answered = new ManualResetEvent(false);

            link.PacketSentOrRecived += delegate(PacketBase packet)
            {
                Notify received = packet as Notify;
                if (received != null && link.ActiveSubscriptionList.Exists(p => p.DialogID == received.DialogID))
                {
                    notify = received;
                    answered.Set();
                }
            };
            link.ErrorReceived += delegate(ErrorReport report)
            {
                if (error == null)
                    error = report;
                answered.Set();
            };

            link.SetTimeOut(config.ConCfgTimeout);
            link.Subscribe(SubscriptionExpiry, config.ConCfgEntityType, config.ConCfgEntityValue, PresenceEvents, config.ConCfgMode);
            answered.WaitOne(TimeSpan.FromSeconds(Int32.Parse(config.ConCfgTimeout)));
            Notify answer = notify;
            ErrorReport failure = error;
            link.shutDownListen(config.ConCfgMode);

            if (answer != null)
            {
                PresenceNotification.IPAddr = answer.IPAddr.ToString();
                return NotificationReceived;
            }
            // The UDP listener's own time-out report counts as timed out.
            if (failure != null && failure.ErrorID != (uint)ErrorReport.ConnectionLayerErrors.ListnerReceiveTimeoutOccured)
            {
                ErrorReport = failure;
                return ErrorReported;
            }
            ErrorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
            ErrorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.ListnerReceiveTimeoutOccured;
            return TimedOut;
        }
    }
}
