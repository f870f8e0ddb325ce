/*
 * Carries packets over UDP in both directions. Connect records a destination and makes an IPv4
 * socket when none exists, and WriteData sends each buffer there. StartListner runs Listen on its
 * own thread, which receives one datagram, turns it into a packet through PacketFactory and raises
 * PacketRecived. Sending and listening share the single udp field, so while a listener runs, sends
 * go out through its bound socket and ShutdownClient leaves that socket alone. Failures are
 * reported through ErrorReceived as an ErrorReport rather than thrown, and SetTimeOutVal has to
 * run before StartListner because Listen reads the timeout when it creates its socket.
 */
using System;
using System.Linq;
using SSLMangrComp.Connectors;
using SSLMangrComp.Packets;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SSLMangrComp.ConnectionLayer
{
    public class UDPCConnector : IClientServerConnector, IClientConnector, IServerListener
    {
        /// <summary>
        /// Shared by sending and listening: Listen creates it bound to myPort, Connect creates it
        /// only while it is null, and both shutdown paths close it and set it back to null.
        /// </summary>
        UdpClient udp;
        IPAddress ip;
        int port;
        int myPort;
        /// <summary>
        /// Starts false, so IsServerRunning reports true even before any listener has started; only
        /// ShutdownServer sets it.
        /// </summary>
        bool stop = false;
        Thread lsnrThread;

        /// <summary>
        /// Zero until SetTimeOutVal runs; Listen uses it both as the socket receive timeout and as
        /// a limit on how long after the thread starts a datagram is still handled.
        /// </summary>
        private TimeSpan m_TimeOutSpan;
        private PresenceInfo_CallBack m_pCB = null;
        private ReportOnError_CallBack m_eCB = null;

        public void SetTimeOutVal(string strTime)
        {
            // Takes whole seconds as text: "30" gives a 30-second span, which Listen turns into a
            // 30000 ms receive timeout; text that is not an integer makes Int32.Parse throw, and
            // nothing here catches it.
            int iVal = Int32.Parse(strTime);
            m_TimeOutSpan = new TimeSpan(0, 0, iVal);
            m_eCB = ConnectionManager.Instance.m_eCB;
        }


        public event PacketRecivedHandle PacketRecived;
        public event ErrorReceivedHandle ErrorReceived;

        public void ShutdownServer()
        {
            // Closing the socket below makes a Receive blocked in Listen fail, which ends the
            // listener thread; clearing lsnrThread lets ShutdownClient close later sockets again.
            stop = true;

            if (udp != null)
            {
                udp.Close();
                udp = null;
            }
            lsnrThread = null;
        }

        public void StartListner(IPAddress pnIPAddress, String CACertificateFilename, String ClientKeyFilename, String DHParamFileName, String ClientKeyPassphrase, String CipherSuite, SubscriptionType mode)
        {
            throw new NotSupportedException();
        }

        public void StartListner(int portNo)
        {
            // A socket that Connect made while no listener ran is closed before the listener
            // binds its own.
            ShutdownClient();
            stop = false;
            myPort = portNo;
            lsnrThread = new Thread(Listen);
            lsnrThread.Start();
            lsnrThread.Name = "UDPPacketListenerThread";
            // Listen creates its socket on the new thread, so this wait gives it time to exist;
            // Connect then reuses that socket instead of making a new one, and the subscription
            // leaves from the listening port.
            Thread.Sleep(2000);
        }

        public void HandlePackage(Object o)
        {
            ErrorReport errorReport = new ErrorReport();

            try
            {
                byte[] data = (byte[ ])o;

                if (PacketRecived != null)
                {
                    // No packet is parsed when no handler is registered. PacketFactory returns
                    // null for an unknown ID or a bad Notify, so setting IsPacketRecived then
                    // throws and the catch reports error 303 instead of raising PacketRecived.
                    PacketBase pb = PacketFactory.GetPacket(data, 0);
                    pb.IsPacketRecived = true;
                    PacketRecived(pb);
                }
            }
            catch
            {
                errorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
                errorReport.ErrorID = 303;

                if (ErrorReceived != null)
                {
                    ErrorReceived(errorReport);
                }
            }
        }

        private void Listen()
        {
            ErrorReport errorReport = new ErrorReport();

            // The timeout window counts from the start of the thread, not from each Receive call.
            DateTime StartTime = System.DateTime.Now;

            udp = new UdpClient(myPort);
            // Receive gives up at the configured timeout; zero leaves it waiting until
            // ShutdownServer closes the socket.
            udp.Client.ReceiveTimeout = (int)m_TimeOutSpan.TotalMilliseconds;
            byte[] data = new byte[] { };
            IPEndPoint ipenpt = new IPEndPoint(IPAddress.Any, 0);
            // The finally block calls ShutdownServer, which sets stop, so this loop body runs once
            // per StartListner whatever the outcome.
            while (!stop)
            {
                try
                {
                    data = udp.Receive(ref ipenpt);

                    DateTime EndTime = System.DateTime.Now;
                    TimeSpan TimeOut = EndTime.Subtract(StartTime);
                    // A datagram that arrives after the timeout is not handled; a zero timeout
                    // never expires.
                    if (m_TimeOutSpan > TimeSpan.Zero && TimeOut >= m_TimeOutSpan)
                    {
                        throw new System.TimeoutException();
                    }

                    HandlePackage(data);

                    //Note: Currently kills on first recived... 
                    //      Concept of operation seems to use UDP Listhner as a one time initiated 
                    //      responce to a Subscribe with UNRELIABLE flag enalbed
                   
                    ShutdownServer();
                }
                catch (Exception e) when (e is System.TimeoutException || (e is SocketException && ((SocketException)e).SocketErrorCode == SocketError.TimedOut))
                {
                    // A late datagram and a socket receive timeout are both reported as
                    // ListnerReceiveTimeoutOccured.
                    errorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
                    errorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.ListnerReceiveTimeoutOccured;

                    if (ErrorReceived != null)
                    {
                        ErrorReceived(errorReport);
                    }

                }
                catch(Exception)
                {
                    // Any other failure lands here, including a Receive that ends because
                    // ShutdownServer closed the socket from another thread.
                    errorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
                    errorReport.ErrorID = 303;

                    if (ErrorReceived != null)
                    {
                        ErrorReceived(errorReport);
                    }

                }
                finally
                {
                    ShutdownServer();
                }
            }
        }

        /// <summary>
        /// The certificate and cipher arguments are ignored; only the address and port reach the
        /// two-argument Connect.
        /// </summary>
        public void Connect(IPAddress pnIPAddress, int portNumber, String CACertificateFilename, String ClientKeyFilename, String ClientKeyPassphrase, String CipherSuite)
        {
            ErrorReport errorReport = new ErrorReport();

            try
            {
                Connect(pnIPAddress, portNumber);
            }
            catch (ArgumentException)
            {
                errorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
                errorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.ArgumentErrorOccured;

                if (ErrorReceived != null)
                {
                    ErrorReceived(errorReport);
                }
            }
            catch (SocketException)
            {
                errorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
                errorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.SocketErrorOccured;

                if (ErrorReceived != null)
                {
                    ErrorReceived(errorReport);
                }
            }
        }

        public void Connect(IPAddress pnIPAddress, int portNumber)
        {
            ErrorReport errorReport = new ErrorReport();

            try
            {
                ip = pnIPAddress;
                port = portNumber;
            

                // Nothing is sent and the socket is not connected here; each WriteData call uses
                // the stored address and port, and an existing socket such as the listener's is
                // kept.
                if (udp == null)
                {
                    udp = new UdpClient(AddressFamily.InterNetwork);
                }
            }
            catch (ArgumentException)
            {
                errorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
                errorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.ArgumentErrorOccured;

                //UDP not connectable
                if (ErrorReceived != null)
                {
                    ErrorReceived(errorReport);
                }
            }
            catch (SocketException)
            {
                errorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
                errorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.SocketErrorOccured;

                //UDP not connectable
                if (ErrorReceived != null)
                {
                    ErrorReceived(errorReport);
                }
            }
        }

        public void WriteData(byte[] dataToWrite)
        {
            try
            {
                // Called before Connect, udp or ip is still null; the resulting exception is
                // caught and reported as ClientWriteErrorOccured.
                udp.Send(dataToWrite, dataToWrite.Length, ip.ToString(), port);
            }
            catch
            {
                ErrorReport errorReport = new ErrorReport();
                errorReport.ErrCat = (uint)ErrorReport.ErrorCategory.ConnectionError;
                errorReport.ErrorID = (uint)ErrorReport.ConnectionLayerErrors.ClientWriteErrorOccured;

                if (ErrorReceived != null)
                {
                    ErrorReceived(errorReport);
                }
            }
        }

        public bool IsServerRunning()
        {
            return !stop;
        }

        public int getPortNumber()
        {
            return myPort;
        }

        public void ShutdownClient()
        {
            // A running listener shares the socket and closes it itself.
            if (lsnrThread == null && udp != null)
            {
                udp.Close();
                udp = null;
            }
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
