/*
 * COM interface through which a host calls the component: one call subscribes and returns the
 * radio's IP or an error category, and the other checks a certificate and returns an integer.
 */
using System;
using System.Runtime.InteropServices;

namespace SSLMangrComp
{
    [ComVisible(true)]
    [Guid("5b0e6f3c-2d41-4c8e-9a77-1f3e8c2d9b64")]
    public interface ISSLMngrCompFromPatriarch
    {
        Int32 SubscribeConnection(string IP, UInt32 Port, string CipherSuite, Int32 Mode, Int32 EntityType,
                                  string EntityValue, string strTimeout, string CACertFile, string ClientCertFile,
                                  string PasswordPhrase, out string RadioIP, out UInt32 ErrorCat);

        Int32 GetCertificateValidation(string strRawCertData, string strRawCertPass, string strCertPath,
                                       string strServerName, Boolean isClientCertificate);
    }
}
