/*
 * Declares the contracts the link layer uses to drive connectors: a client that connects, writes
 * and shuts down, and a listener that runs on its own and reports packets and errors through the
 * two delegate types. It also declares a combined form for a transport that both sends and listens
 * on one socket.
 */
using System;
using System.Net;
using SSLMangrComp.Packets;

namespace SSLMangrComp.Connectors
{
    public delegate void PacketRecivedHandle(PacketBase packet);
    public delegate void ErrorReceivedHandle(ErrorReport errorReport);

    public interface IClientConnector
    {
        void Connect(IPAddress pnIPAddress, int portNumber, String CACertificateFilename, String ClientKeyFilename, String ClientKeyPassphrase, String CipherSuite);
        void WriteData(byte[] dataToWrite);
        void ShutdownClient();
    }

    public interface IServerListener
    {
        /// <summary>
        /// The TLS implementation ignores DHParamFileName and CipherSuite and binds its own port.
        /// </summary>
        void StartListner(IPAddress pnIPAddress, String CACertificateFilename, String ClientKeyFilename, String DHParamFileName, String ClientKeyPassphrase, String CipherSuite, SubscriptionType mode);
        bool IsServerRunning();
        int getPortNumber();
        void ShutdownServer();
        void RegisterIncomingPacketHandler(PacketRecivedHandle hdl);
        void RegisterIncomingErrorHandler(ErrorReceivedHandle hdl);
    }

    /// <summary>
    /// A connector that both sends and listens on one socket, as the UDP connector does.
    /// </summary>
    public interface IClientServerConnector : IClientConnector, IServerListener
    {
        void SetTimeOutVal(string strTime);
        void Connect(IPAddress pnIPAddress, int portNumber);
        void StartListner(int portNo);
    }
}
