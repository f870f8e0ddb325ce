/*
 * Drives subscriptions from the client side. Subscribe starts the listener that will receive the
 * answers, builds a subscription packet with a free dialog ID, records it in the active list and
 * sends it to the configured server through SendSubscription. Reliable subscriptions use a TLS
 * listener for incoming traffic and a TLS client connection that is opened and closed for each
 * send; unreliable ones use the UDP connector to listen and to send. Packets from the listeners
 * and packets this class sends all come out through PacketSentOrRecived, with IsPacketRecived
 * telling them apart, and listener errors are passed on through ErrorReceived.
 */
using System;
using System.Collections.Generic;
using SSLMangrComp.Packets;
using SSLMangrComp.ConnectionLayer;
using SSLMangrComp.Connectors;
using System.Net.Sockets;

namespace SSLMangrComp
{
    public class LinkManager : SSLMangrComp
    {
        public delegate void PacketSendOrRecievedHandle(PacketBase packet);
        public event PacketSendOrRecievedHandle PacketSentOrRecived;
        public delegate void ErrorRecievedHandle(ErrorReport errorReport);
        public event ErrorRecievedHandle ErrorReceived;

        /// <summary>
        /// Holds every subscription sent, reliable or not; CreateNewDialogID scans it so a new
        /// packet never takes an ID already in it.
        /// </summary>
        private List<PacketBase> m_activeSubscriptionList = new List<PacketBase>();
        public List<PacketBase> ActiveSubscriptionList { get { return m_activeSubscriptionList; } }
        private List<ushort> m_dialogIDList = new List<ushort>();

        /// <summary>
        /// The constructor registers handlers only on the two listeners, not on this TLS client
        /// connector.
        /// </summary>
        IClientConnector m_TLSclientConnector = new TLSClientConnector();
        IServerListener m_TLSServerListener = new TLSServerListener();    //server-kom over TLS
        IClientServerConnector m_UDPConnector = new UDPCConnector();      //client/server-kom over UDP.

        /// <summary>
        /// Port the TLS listener reported after starting; it is copied into each reliable
        /// subscription packet.
        /// </summary>
        private int m_securePortNumber;

        public LinkManager()
        {
            m_UDPConnector.RegisterIncomingPacketHandler(new PacketRecivedHandle(handleIncomingPacket));
            m_UDPConnector.RegisterIncomingErrorHandler(new ErrorReceivedHandle(handleIncomingError));

            m_TLSServerListener.RegisterIncomingPacketHandler(new PacketRecivedHandle(handleIncomingPacket));
            m_TLSServerListener.RegisterIncomingErrorHandler(new ErrorReceivedHandle(handleIncomingError));
        }

        public void SetTimeOut(string TimeoutDurationInSeconds)
        {
            // Only the UDP connector gets this timeout, and it has to be set before an unreliable
            // Subscribe starts the listener for Listen to use it.
            m_UDPConnector.SetTimeOutVal(TimeoutDurationInSeconds);
        }


        /// <summary>
        /// Sends UDP package to fixed server given in the global configuration, for the purpose of testing
        /// </summary>
        public void SendUDPPacket(PacketBase pb)
        {
            // Connect only records the configured server; WriteData does the send, and the socket
            // is left open afterwards.
            m_UDPConnector.Connect(mConnConfig.ConCfgIP, mConnConfig.ConCfgPort);
            m_UDPConnector.WriteData(pb.getData());
            if (PacketSentOrRecived != null)
            {
                pb.IsPacketRecived = false;
                PacketSentOrRecived(pb);
            }
        }

        public void Subscribe(int expiry, EntitiesTypes entitiesType, string entitieValues, string events, SubscriptionType type)
        {
            ErrorReport errorReport = new ErrorReport();
       
            SubscriptionPacket packet = null;
            if (type == SubscriptionType.Unreliable)
            {
                // Port 0 lets the operating system pick a free port; StartListner returns after
                // its two-second wait, with the listener waiting for a single reply.
                m_UDPConnector.StartListner(0);
                packet = new UnreliableSubscriptionPacket(CreateNewDialogID(), expiry, entitiesType, entitieValues, events);
            }
            else
            {
                // The TLS listener is started once and reused by later reliable subscriptions
                // while it keeps running.
                if (!m_TLSServerListener.IsServerRunning())
                {
                    StartConnection(type);
                }

                // StartConnection has to run first so m_securePortNumber holds the listener's port
                // when it is copied into the packet.
                packet = new ReliableSubscriptionPacket(CreateNewDialogID(), m_securePortNumber, expiry, entitiesType, entitieValues, events);
            }
            packet.Type = type;
            // The packet is listed before sending, so it keeps its dialog ID even when the send
            // below fails.
            m_activeSubscriptionList.Add(packet);

            try
            {
                SendSubscription(packet);
            }
            catch (ArgumentException)
            {
                //IP not connectable
                errorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
                errorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.ArgumentErrorOccured;

                if (ErrorReceived != null)
                {
                    ErrorReceived(errorReport);
                }
               
            }
            catch (SocketException)
            {
                //IP not connectable
                errorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
                errorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.SocketErrorOccured;

                if (ErrorReceived != null)
                {
                    ErrorReceived(errorReport);
                }
                
            }
            catch (Exception)
            {
                errorReport.ErrCat = 100;
                errorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.UnknownErrorReceived;

                //IP not connectable
                if (ErrorReceived != null)
                {
                    ErrorReceived(errorReport);
                }
            }
        }

        
          

        public void shutDownListen(SubscriptionType type)
        {
            // Any type other than Reliable or Unreliable leaves both listeners running.
            if (type == SubscriptionType.Reliable)
            {
                m_TLSServerListener.ShutdownServer();
            }
            else
            {
                if (type == SubscriptionType.Unreliable)
                {
                    m_UDPConnector.ShutdownServer();
                }
            }
        }

        private void handleIncomingPacket(PacketBase pb)
        {
            if (PacketSentOrRecived != null)
            {
                // Received packets come out on the same event as sent ones; the UDP connector sets
                // IsPacketRecived to true before raising them.
                PacketSentOrRecived(pb);
            }
        }
        private void handleIncomingError(ErrorReport Er)
        {
            if (ErrorReceived != null)
            {
                ErrorReceived(Er);
            }
        }

        private void SendSubscription(SubscriptionPacket packet)
        {
            ErrorReport errorReport = new ErrorReport();
                     
            if (packet.Type == SubscriptionType.Reliable)
            {
                
                // A fresh TLS client connection is made for each subscription and always closed in
                // finally; if connecting or writing fails, the TLS listener is shut down as well.
                try
                {
                    m_TLSclientConnector.Connect(mConnConfig.ConCfgIP, mConnConfig.ConCfgPort, mPathConfig.PathCfgCACertFile, mPathConfig.PathCgClientCertFile, mPathConfig.PathCfgPasswordPhrase, mConnConfig.ConCfgCipherSuite);
                    m_TLSclientConnector.WriteData(packet.getData());
                }
                catch
                {
                    m_TLSServerListener.ShutdownServer();
                    errorReport.ErrCat = 100;
                    errorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.UnknownErrorReceived;
                    
                    if (ErrorReceived != null)
                    {
                        ErrorReceived(errorReport);
                    }
                }
                finally
                {
                    m_TLSclientConnector.ShutdownClient();
                }
            }
            else
            {
                // An unreliable send reuses the socket the UDP listener opened in Subscribe, and
                // the ShutdownClient in finally leaves that socket open while the listener thread
                // runs.
                try
                {
                    m_UDPConnector.Connect(mConnConfig.ConCfgIP, mConnConfig.ConCfgPort);
                    m_UDPConnector.WriteData(packet.getData());
                }
                catch (ArgumentException)
                {
                    // A failed send also stops the UDP listener started for this subscription.
                    m_UDPConnector.ShutdownServer();
                    errorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
                    errorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.ArgumentErrorOccured;

                    if (ErrorReceived != null)
                    {
                        ErrorReceived(errorReport);
                    }

                }
                catch (SocketException)
                {
                    //IP not connectable
                    m_UDPConnector.ShutdownServer();
                    errorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
                    errorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.SocketErrorOccured;

                    if (ErrorReceived != null)
                    {
                        ErrorReceived(errorReport);
                    }

                }
                finally
                {
                    m_UDPConnector.ShutdownClient();
                }
            }
            // Reached after success and after a handled failure alike, so observers see the packet
            // as sent in both cases.
            packet.IsPacketRecived = false;
            if (PacketSentOrRecived != null)
            {
                PacketSentOrRecived(packet);
            }
        }

        private void StartConnection(SubscriptionType LMMode)   //starts connection as listner
        {
            m_TLSServerListener.StartListner(mConnConfig.ConCfgIP, mPathConfig.PathCfgCACertFile, mPathConfig.PathCgClientCertFile, mPathConfig.DHkeyPath, mPathConfig.PathCfgPasswordPhrase, mConnConfig.ConCfgCipherSuite, LMMode);
            // Read after StartListner so the port reflects the listener that was just started.
            m_securePortNumber = m_TLSServerListener.getPortNumber();
        }

        private ushort CreateNewDialogID()
        {
            // Returns the smallest ID from 1 upward that no listed packet uses: with IDs {1, 2, 4}
            // in the list, 1 and 2 hit the break, and 3 runs j to Count and is returned.
            for (ushort i = 1; i < ushort.MaxValue; i++)
            {
                int j;
                for (j = 0; j < m_activeSubscriptionList.Count; j++)
                {
                    if (m_activeSubscriptionList[j].DialogID == i)
                    {
                        break;
                    }
                }

                if (j >= m_activeSubscriptionList.Count)
                {
                    return i;
                }
            }
            // Reached only when every ID from 1 to 65534 is taken; 65535 is never handed out
            // because the loop stops below ushort.MaxValue.
            return 0;
        }

    }
}
