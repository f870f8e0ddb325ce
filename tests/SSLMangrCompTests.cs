/*
 * Runs the SSLMangrComp connection layer against a PresenceServer. xUnit builds a new class
 * instance for each test, so each test gets its own server, and Dispose stops it. Subscriptions go
 * through SSLMngrCompFromPatriarch over UDP (Unreliable) or TLS (Reliable). They return 0 with the
 * radio IP that the server's table maps to the entity, or an error code with an empty IP.
 * Lower-level tests drive LinkManager and UDPCConnector directly and poll with short sleeps for
 * replies raised from listener threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using PresenceServer;
using SSLMangrComp;
using SSLMangrComp.ConnectionLayer;
using SSLMangrComp.Packets;
using Xunit;

// The components keep process-wide state (SSLMangrComp's configuration, SeldeTro's managers).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class SSLMangrCompTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose free ports, which are read back through UdpPort and
        /// TlsPort. The last argument maps entity 1001 to the address that the subscription tests
        /// expect.
        /// </summary>
        readonly Server server = Server.Start(new[] { "--udp", "0", "--tls", "0", "--pfx", Cert("server.pfx"),
            "--pass", "presence", "--ca", Cert("ca.cer"), "1001=10.1.2.3" });

        public void Dispose()
        {
            server.Stop();
        }

        static string Cert(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certs", name);
        }

        static int Subscribe(string ip, int port, SubscriptionType mode, string entity, out string radioIP, out uint errorCat)
        {
            // Every subscription names the entity as a RadioID and uses the shared CA and client
            // certificate. errorCat returns the error category.
            return new SSLMngrCompFromPatriarch().SubscribeConnection(ip, (uint)port, "", (int)mode, (int)EntitiesTypes.RadioID,
                entity, "3", Cert("ca.cer"), Cert("client.pfx"), "presence", out radioIP, out errorCat);
        }

        [Fact]
        public void UdpSubscriptionGetsRadioIPFromServerTable()
        {
            string radioIP;
            uint errorCat;
            Assert.Equal(0, Subscribe("127.0.0.1", server.UdpPort, SubscriptionType.Unreliable, "1001", out radioIP, out errorCat));
            Assert.Equal("10.1.2.3", radioIP);
        }

        [Fact]
        public void UdpSubscriptionForUnknownEntityTimesOutAndBadIPFails()
        {
            string radioIP;
            uint errorCat;
            // 2002 is not in the server's table, so no answer comes back and the call times out
            // with a connection-error category.
            Assert.Equal(ConnectionManager.TimedOut, Subscribe("127.0.0.1", server.UdpPort, SubscriptionType.Unreliable, "2002", out radioIP, out errorCat));
            Assert.Equal((uint)ErrorReport.ErrorCategory.ConnectionError, errorCat);
            Assert.Equal("", radioIP);

            // 300 cannot be an IPv4 octet, so the address does not parse and the call returns -1.
            Assert.Equal(-1, Subscribe("127.0.0.300", server.UdpPort, SubscriptionType.Unreliable, "1001", out radioIP, out errorCat));
        }

        [Fact]
        public void TlsSubscriptionGetsRadioIPFromServerTable()
        {
            string radioIP;
            uint errorCat;
            Assert.Equal(0, Subscribe("127.0.0.1", server.TlsPort, SubscriptionType.Reliable, "1001", out radioIP, out errorCat));
            Assert.Equal("10.1.2.3", radioIP);
        }

        [Fact]
        public void TlsServerWhoseCertificateIsNotFromCAIsRefused()
        {
            // Set up like the fixture's server except that it presents rogue.pfx. It is stopped in
            // finally so that its ports are freed even when an assertion fails.
            Server rogue = Server.Start(new[] { "--udp", "0", "--tls", "0", "--pfx", Cert("rogue.pfx"),
                "--pass", "presence", "--ca", Cert("ca.cer"), "1001=10.1.2.3" });
            try
            {
                string radioIP;
                uint errorCat;
                Assert.Equal(ConnectionManager.ErrorReported, Subscribe("127.0.0.1", rogue.TlsPort, SubscriptionType.Reliable, "1001", out radioIP, out errorCat));
                Assert.Equal("", radioIP);
            }
            finally
            {
                rogue.Stop();
            }
        }

        [Fact]
        public void CertificateValidationGivesDaysLeft()
        {
            SSLMngrCompFromPatriarch component = new SSLMngrCompFromPatriarch();
            // Days are counted from now to the certificate's NotAfter. The range allows one day
            // less in case a day boundary passes between this line and the call.
            int expected = new X509Certificate2(Cert("server.cer")).NotAfter.Subtract(DateTime.Now).Days;
            Assert.InRange(component.GetCertificateValidation(Convert.ToBase64String(File.ReadAllBytes(Cert("server.cer"))), null, null, null, false), expected - 1, expected);
            string pfx = Convert.ToBase64String(File.ReadAllBytes(Cert("client.pfx")));
            // The PFX is opened with its password and is allowed a day of slack either way around
            // the server certificate's count.
            Assert.InRange(component.GetCertificateValidation(pfx, "presence", null, null, true), expected - 1, expected + 1);

            // A wrong password and text that is not base64 both return -50000 instead of throwing.
            Assert.Equal(-50000, component.GetCertificateValidation(pfx, "wrong", null, null, true));
            Assert.Equal(-50000, component.GetCertificateValidation("not base64!", null, null, null, false));
        }

        [Fact]
        public void LinkManagerSendsKeepAliveAndRaisesTheAck()
        {
            // The connection settings are held process-wide, so setting them through a new
            // SSLMangrComp instance configures the LinkManager created next.
            new SSLMangrComp.SSLMangrComp().mConnConfig.SetAllConnectionParam("127.0.0.1", (uint)server.UdpPort, "", 0, 1, "2002", "5");
            LinkManager link = new LinkManager();
            List<PacketBase> packets = new List<PacketBase>();
            List<ErrorReport> errors = new List<ErrorReport>();
            // Packets can be raised from the listener thread, so the list is locked on every
            // access.
            link.PacketSentOrRecived += packet => { lock (packets) packets.Add(packet); };
            link.ErrorReceived += report => errors.Add(report);
            link.SetTimeOut("5");

            // The subscription for an unknown entity gets no answer, so the listener stays up.
            link.Subscribe(60, EntitiesTypes.RadioID, "2002", "presence", SubscriptionType.Unreliable);
            link.SendUDPPacket(new KeepAlive { T = KeepAliveType.Request, DialogID = 0x1234 });
            KeepAlive ack = null;
            // Polls every 100 ms, for at most five seconds, until a received packet is found.
            for (int i = 0; i < 50 && ack == null; i++)
            {
                Thread.Sleep(100);
                lock (packets)
                    ack = packets.Find(p => p.IsPacketRecived) as KeepAlive;
            }
            link.shutDownListen(SubscriptionType.Unreliable);

            // The first packet raised is the subscription request, which is sent before the
            // keep-alive.
            Assert.IsType<UnreliableSubscriptionPacket>(packets[0]);
            Assert.Equal(KeepAliveType.Ack, ack.T);
            Assert.Equal(0x1234, ack.DialogID);
            Assert.Empty(errors);
        }

        [Fact]
        public void UdpListenerReportsItsTimeOutAndLaterSendsGetANewSocket()
        {
            UDPCConnector udp = new UDPCConnector();
            List<ErrorReport> errors = new List<ErrorReport>();
            udp.RegisterIncomingErrorHandler(report => { lock (errors) errors.Add(report); });
            udp.SetTimeOutVal("1");
            try
            {
                // Nothing is sent to the listener, so it reports its own time-out.
                udp.StartListner(0);
                // Waits up to three seconds for the listener to report its error.
                for (int i = 0; i < 30 && errors.Count == 0; i++)
                    Thread.Sleep(100);
                lock (errors)
                    Assert.Equal(new[] { (uint)ErrorReport.ConnectionLayerErrors.ListnerReceiveTimeoutOccured }, errors.Select(e => e.ErrorID));
                // After its time-out the listener no longer counts as running.
                Assert.False(udp.IsServerRunning());

                // The listener closed its socket, so this send needs a new one.
                udp.Connect(IPAddress.Loopback, server.UdpPort);
                udp.WriteData(new KeepAlive { T = KeepAliveType.Request, DialogID = 1 }.getData());
                lock (errors)
                    Assert.Single(errors);
            }
            finally
            {
                // Shut down in finally so the socket is released even when an assertion fails.
                udp.ShutdownServer();
            }
        }

        [Fact]
        public void PacketFactoryParsesAckAndNotifyAndRejectsTruncatedNotify()
        {
            KeepAlive ack = (KeepAlive)PacketFactory.GetPacket(new byte[] { 11, 0x34, 0x12 }, 0);
            Assert.Equal(KeepAliveType.Ack, ack.T);
            Assert.Equal(0x1234, ack.DialogID);

            byte[] udpNotify = { 2, 5, 0, 1, 4, (byte)'1', (byte)'0', (byte)'0', (byte)'1', 10, 1, 2, 3 };
            Notify notify = (Notify)PacketFactory.GetPacket(udpNotify, 0);
            Assert.Equal(5, notify.DialogID);
            Assert.Equal("1001", notify.EntityValue);
            Assert.Equal("10.1.2.3", notify.IPAddr.ToString());

            // The TLS form places two bytes before the same packet, with the first of them holding
            // the packet length, and it is parsed from offset 2. Its first packet byte is then
            // changed from the UDP form's value.
            byte[] tlsNotify = new byte[udpNotify.Length + 2];
            tlsNotify[0] = (byte)udpNotify.Length;
            udpNotify.CopyTo(tlsNotify, 2);
            tlsNotify[2] = 4;
            Assert.Equal("10.1.2.3", ((Notify)PacketFactory.GetPacket(tlsNotify, 2)).IPAddr.ToString());

            // The same notify with its last address byte missing is refused with null rather than
            // a partial packet.
            Assert.Null(PacketFactory.GetPacket(new byte[] { 2, 5, 0, 1, 4, (byte)'1', (byte)'0', (byte)'0', (byte)'1', 10, 1, 2 }, 0));
        }

        [Fact]
        public void MessageBufferCutsMessagesAcrossWrapAndRefusesOverfill()
        {
            // Each message has a two-byte head whose first byte counts the bytes that follow it,
            // so first is 8 bytes long and second is 12.
            MessageBuffer buffer = new MessageBuffer(16);
            byte[] first = { 6, 0, 1, 2, 3, 4, 5, 6 };
            byte[] second = { 10, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            buffer.Add(first);
            Assert.Equal(first, buffer.GetReliableNotifyMessage());
            // Only the first 5 bytes of second have arrived, so no whole message can be read yet.
            buffer.Add(second, 5);
            Assert.Null(buffer.GetReliableNotifyMessage());
            // The other 7 bytes complete second. It was written from offset 8, so its 12 bytes run
            // past the 16-byte end and are stored across the wrap.
            buffer.Add(new byte[] { 4, 5, 6, 7, 8, 9, 10 });

            // Only 3 bytes are free now; the unread message must not be overwritten.
            Assert.Throws<ApplicationException>(() => buffer.Add(new byte[] { 2, 0, 1, 2 }));
            // Read back whole even though it wraps, after which the buffer is empty.
            Assert.Equal(second, buffer.GetReliableNotifyMessage());
            Assert.Null(buffer.GetReliableNotifyMessage());

            // A message that would fill the buffer exactly would make it read as empty.
            Assert.Throws<ApplicationException>(() => new MessageBuffer(8).Add(first));
        }
    }
}
