using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using SSLMangrComp.Connectors;

namespace SSLMangrComp.ConnectionLayer
{
    /// <summary>
    /// Sends over TLS 1.2, presenting the PKCS#12 client key file and accepting only a server
    /// certificate issued by the CA file. Each message gets a two-byte length, low byte first.
    /// </summary>
    public class TLSClientConnector : IClientConnector
    {
        TcpClient client;
        SslStream ssl;

        /// <summary>
        /// net48's SslStream can't pick cipher suites, so CipherSuite is not used.
        /// </summary>
        public void Connect(IPAddress pnIPAddress, int portNumber, String CACertificateFilename, String ClientKeyFilename, String ClientKeyPassphrase, String CipherSuite)
        {
            X509Certificate2 ca = new X509Certificate2(CACertificateFilename);
            X509Certificate2Collection own = new X509Certificate2Collection(new X509Certificate2(ClientKeyFilename, ClientKeyPassphrase));

            client = new TcpClient(pnIPAddress.AddressFamily);
            client.Connect(pnIPAddress, portNumber);
            ssl = new SslStream(client.GetStream(), false, (sender, cert, chain, errors) => IssuedBy(cert, ca));
            ssl.AuthenticateAsClient(pnIPAddress.ToString(), own, SslProtocols.Tls12, false);
        }

        public void WriteData(byte[] dataToWrite)
        {
            byte[] message = new byte[dataToWrite.Length + 2];
            message[0] = (byte)(dataToWrite.Length % 0x100);
            message[1] = (byte)(dataToWrite.Length / 0x100);
            dataToWrite.CopyTo(message, 2);
            ssl.Write(message);
            ssl.Flush();
        }

        public void ShutdownClient()
        {
            if (ssl != null)
                ssl.Close();
            if (client != null)
                client.Close();
            ssl = null;
            client = null;
        }

        /// <summary>
        /// True when the peer's certificate chains up to the CA certificate.
        /// </summary>
        internal static bool IssuedBy(X509Certificate peer, X509Certificate2 ca)
        {
            if (peer == null)
                return false;
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            chain.ChainPolicy.ExtraStore.Add(ca);
            if (!chain.Build(new X509Certificate2(peer)))
                return false;
            X509ChainElementCollection elements = chain.ChainElements;
            return elements.Count > 1 && elements[elements.Count - 1].Certificate.Thumbprint == ca.Thumbprint;
        }
    }
}
