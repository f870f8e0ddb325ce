// Stand-in for the presence server (a server that can't be had here). It speaks the presence
// protocol on this machine and answers each subscription from its table of entity value = radio
// IP pairs given on its command line:
//   PresenceServer --udp PORT [--tls PORT --pfx FILE --pass PHRASE --ca FILE] VALUE=IP ...
// A UDP subscription (ID 1) gets a Notify (ID 2) for each known entity, sent to the sender; a
// keep-alive request (ID 10) gets its ack (ID 11). A TLS subscription (ID 3) is answered by
// connecting back over TLS to the sender's address at the listener port in the packet and sending
// a length-prefixed Notify (ID 4) for each known entity. Unknown entities get no Notify.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace PresenceServer
{
    public class Server
    {
        readonly Dictionary<string, IPAddress> radios = new Dictionary<string, IPAddress>();
        UdpClient udp;
        TcpListener tls;
        X509Certificate2 ownCert;
        X509Certificate2 caCert;

        public int UdpPort { get { return ((IPEndPoint)udp.Client.LocalEndPoint).Port; } }
        public int TlsPort { get { return ((IPEndPoint)tls.LocalEndpoint).Port; } }

        public static void Main(string[] args)
        {
            Server server = Start(args);
            Console.WriteLine("Presence server: UDP port {0}{1}", server.UdpPort,
                server.tls == null ? "" : ", TLS port " + server.TlsPort);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Binds 127.0.0.1; port 0 takes a free port.
        /// </summary>
        public static Server Start(string[] args)
        {
            Server server = new Server();
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("--"))
                    options[args[i]] = args[++i];
                else
                {
                    string[] pair = args[i].Split('=');
                    server.radios[pair[0]] = IPAddress.Parse(pair[1]);
                }
            }
            server.udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(options["--udp"])));
            Run(server.ServeUdp);
            if (options.ContainsKey("--tls"))
            {
                server.ownCert = new X509Certificate2(options["--pfx"], options["--pass"]);
                server.caCert = new X509Certificate2(options["--ca"]);
                server.tls = new TcpListener(IPAddress.Loopback, int.Parse(options["--tls"]));
                server.tls.Start();
                Run(server.ServeTls);
            }
            return server;
        }

        public void Stop()
        {
            udp.Close();
            if (tls != null)
                tls.Stop();
        }

        static void Run(ThreadStart work)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Start();
        }

        void ServeUdp()
        {
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data;
                try
                {
                    data = udp.Receive(ref sender);
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (data.Length < 3)
                    continue;
                if (data[0] == 10)
                    udp.Send(new byte[] { 11, data[1], data[2] }, 3, sender);
                else if (data[0] == 1)
                {
                    foreach (byte[] notify in Answer(data, 2, 3))
                        udp.Send(notify, notify.Length, sender);
                }
            }
        }

        void ServeTls()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = tls.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Run(() => ServeTlsClient(client));
            }
        }

        void ServeTlsClient(TcpClient client)
        {
            try
            {
                IPAddress subscriber = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
                byte[] data;
                using (SslStream ssl = new SslStream(client.GetStream(), false, CheckPeer))
                {
                    ssl.AuthenticateAsServer(ownCert, true, SslProtocols.Tls12, false);
                    byte[] prefix = ReadExactly(ssl, 2);
                    data = ReadExactly(ssl, prefix[0] + prefix[1] * 0x100);
                }
                if (data[0] != 3)
                    return;
                int listenerPort = data[3] + data[4] * 0x100;
                List<byte[]> notifies = Answer(data, 4, 5);
                if (notifies.Count == 0)
                    return;
                using (TcpClient back = new TcpClient())
                {
                    back.Connect(subscriber, listenerPort);
                    using (SslStream ssl = new SslStream(back.GetStream(), false, CheckPeer))
                    {
                        ssl.AuthenticateAsClient(subscriber.ToString(), new X509Certificate2Collection(ownCert), SslProtocols.Tls12, false);
                        foreach (byte[] notify in notifies)
                        {
                            ssl.Write(new byte[] { (byte)(notify.Length % 0x100), (byte)(notify.Length / 0x100) });
                            ssl.Write(notify);
                        }
                        ssl.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("TLS subscription failed: " + e.Message);
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Accepts a peer whose certificate chains up to the CA certificate.
        /// </summary>
        bool CheckPeer(object sender, X509Certificate cert, X509Chain unused, SslPolicyErrors errors)
        {
            if (cert == null)
                return false;
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            chain.ChainPolicy.ExtraStore.Add(caCert);
            return chain.Build(new X509Certificate2(cert)) && chain.ChainElements.Count > 1
                && chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint == caCert.Thumbprint;
        }

        /// <summary>
        /// Reads the subscription whose expiry starts at bodyStart and builds a Notify with ID
        /// notifyID for each of its comma-separated entity values that the table knows.
        /// </summary>
        List<byte[]> Answer(byte[] data, byte notifyID, int bodyStart)
        {
            List<byte[]> notifies = new List<byte[]>();
            int typeAt = bodyStart + 4;
            byte entityType = data[typeAt];
            string values = Encoding.ASCII.GetString(data, typeAt + 2, data[typeAt + 1]);
            foreach (string value in values.Split(','))
            {
                IPAddress ip;
                if (!radios.TryGetValue(value.Trim(), out ip))
                    continue;
                byte[] name = Encoding.ASCII.GetBytes(value.Trim());
                MemoryStream notify = new MemoryStream();
                notify.Write(new byte[] { notifyID, data[1], data[2], entityType, (byte)name.Length }, 0, 5);
                notify.Write(name, 0, name.Length);
                notify.Write(ip.GetAddressBytes(), 0, 4);
                notifies.Add(notify.ToArray());
            }
            return notifies;
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(data, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return data;
        }
    }
}
