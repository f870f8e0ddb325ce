// Stand-in for the OpenSSL.NET wrapper (not served by the package registry): the members that
// SSLMangrComp calls, handing on to the framework's X509Certificate2.
using System;
using System.Security.Cryptography.X509Certificates;

namespace OpenSSL.Core
{
    public class BIO
    {
        public BIO(byte[] data)
        {
            Data = data;
        }

        internal byte[] Data { get; private set; }
    }
}

namespace OpenSSL.X509
{
    public class X509Certificate
    {
        private readonly X509Certificate2 cert;

        private X509Certificate(X509Certificate2 cert)
        {
            this.cert = cert;
        }

        public DateTime NotAfter
        {
            get { return cert.NotAfter; }
        }

        public static X509Certificate FromDER(OpenSSL.Core.BIO bio)
        {
            return new X509Certificate(new X509Certificate2(bio.Data));
        }

        public static X509Certificate FromPKCS12(OpenSSL.Core.BIO bio, string password)
        {
            return new X509Certificate(new X509Certificate2(bio.Data, password));
        }
    }
}
