/*
 * Accepts TLS 1.2 connections on a background thread, gives each connection its own reader thread,
 * and turns each incoming byte stream into Notify packets for the registered handlers.
 * StartListner loads both certificates, binds a port the system picks and starts the accept loop,
 * and getPortNumber then reports that port. Each reader authenticates the peer, feeds decrypted
 * chunks into its own MessageBuffer and takes out every complete message before it reads again.
 * ShutdownServer clears the running flag and stops the listener, which ends the accept loop.
 * Readers that are already running keep going until their peer closes or an error occurs.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using SSLMangrComp.Connectors;
using SSLMangrComp.Packets;

namespace SSLMangrComp.ConnectionLayer
{
    /// <summary>
    /// Takes Notify messages over TLS 1.2 on a free port. Each connection presents the PKCS#12
    /// client key file and must come from a peer whose certificate was issued by the CA file.
    /// </summary>
    public class TLSServerListener : IServerListener
    {
        TcpListener listener;
        X509Certificate2 ownCert;
        X509Certificate2 caCert;
        /// <summary>
        /// It is volatile because the caller's thread writes it while the accept thread and every
        /// reader thread read it.
        /// </summary>
        volatile bool running = false;

        public event PacketRecivedHandle PacketRecived;
        public event ErrorReceivedHandle ErrorReceived;

        /// <summary>
        /// net48's SslStream can't pick cipher suites or take DH parameters, so CipherSuite and
        /// DHParamFileName are not used. The listener binds any address at a port the system
        /// chooses.
        /// </summary>
        public void StartListner(IPAddress pnIPAddress, String CACertificateFilename, String ClientKeyFilename, String DHParamFileName, String ClientKeyPassphrase, String CipherSuite, SubscriptionType mode)
        {
            caCert = new X509Certificate2(CACertificateFilename);
            ownCert = new X509Certificate2(ClientKeyFilename, ClientKeyPassphrase);
            // Port 0 lets the system choose a free port, and the real port can be read from
            // LocalEndpoint only after Start.
            listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            running = true;
            Thread acceptThread = new Thread(Accept);
            acceptThread.IsBackground = true;
            acceptThread.Name = "TLSListenerThread";
            acceptThread.Start();
        }

        private void Accept()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    // This blocks until a peer connects; listener.Stop in ShutdownServer makes it
                    // throw, and that throw is what ends the loop.
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Stopping the listener ends a pending accept.
                    break;
                }
                // The client variable is declared inside the loop, so each lambda captures its own
                // connection rather than a shared one.
                Thread reader = new Thread(() => Read(client));
                reader.IsBackground = true;
                reader.Start();
            }
        }

        private void Read(TcpClient client)
        {
            MessageBuffer buffer = new MessageBuffer(0x10000);
            byte[] chunk = new byte[4096];
            try
            {
                using (SslStream ssl = new SslStream(client.GetStream(), false, (sender, cert, chain, errors) => TLSClientConnector.IssuedBy(cert, caCert)))
                {
                    // Passing true requires a client certificate, and the validation callback then
                    // accepts only peers whose chain ends at the CA file's certificate.
                    ssl.AuthenticateAsServer(ownCert, true, SslProtocols.Tls12, false);
                    int count;
                    // Read returns 0 when the peer closes the stream, which ends the loop without
                    // an error.
                    while ((count = ssl.Read(chunk, 0, chunk.Length)) > 0)
                    {
                        buffer.Add(chunk, count);
                        byte[] message;
                        // One chunk can hold several messages or only part of one, so this loop
                        // takes out messages until the buffer returns null for no complete
                        // message.
                        while ((message = buffer.GetReliableNotifyMessage()) != null)
                            HandleMessage(message);
                    }
                }
            }
            catch (Exception)
            {
                // After ShutdownServer, errors are not reported, so failures caused by closing
                // down stay quiet.
                if (running)
                    ReportError(ErrorReport.ConnectionLayerErrors.SocketErrorOccured);
            }
            finally
            {
                client.Close();
            }
        }

        private void HandleMessage(byte[] message)
        {
            // The message ID sits at index 2, after the two leading length bytes.
            PacketBase pb = PacketFactory.GetPacket(message, 2);
            // An unrecognised packet is reported and dropped, but the connection stays open for
            // later messages.
            if (pb == null)
            {
                ReportError(ErrorReport.ConnectionLayerErrors.UnknownErrorReceived);
                return;
            }
            pb.IsPacketRecived = true;
            // Handlers run on this connection's reader thread, so packets from different
            // connections can arrive at the same time.
            if (PacketRecived != null)
                PacketRecived(pb);
        }

        private void ReportError(ErrorReport.ConnectionLayerErrors errorID)
        {
            ErrorReport report = new ErrorReport();
            report.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
            report.ErrorID = (uint)errorID;
            if (ErrorReceived != null)
                ErrorReceived(report);
        }

        public bool IsServerRunning()
        {
            return running;
        }

        public int getPortNumber()
        {
            // Valid only after StartListner, because before that the listener is null.
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void ShutdownServer()
        {
            // The flag is cleared before Stop, so any error a reader hits from then on goes
            // unreported.
            running = false;
            if (listener != null)
                listener.Stop();
        }

        public void RegisterIncomingPacketHandler(PacketRecivedHandle hdl)
        {
            PacketRecived += hdl;
        }

        public void RegisterIncomingErrorHandler(ErrorReceivedHandle hdl)
        {
            ErrorReceived += hdl;
        }
    }
}
