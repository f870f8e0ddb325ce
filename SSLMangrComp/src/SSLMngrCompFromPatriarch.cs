/*
 * Exposes two entry points to COM clients. SubscribeConnection copies the caller's connection and
 * certificate settings into an SSLMangrComp instance and asks its connection manager to set up the
 * subscription, passing back the reported address and error category. GetCertificateValidation
 * tells how many days a base64-encoded certificate has left.
 */
using System;
using System.Runtime.InteropServices;
using SSLMangrComp.Packets;

namespace SSLMangrComp
{
    [ComVisible(true)]
    [Guid("228a28c6-7379-30c5-a2ca-e5c8aa4e77d1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SSLMngrCompFromPatriarch : ISSLMngrCompFromPatriarch
    {
        /// <summary>
        /// Created per instance, so each COM object keeps its own configuration.
        /// </summary>
        SSLMangrComp sslman = new SSLMangrComp();
        public SSLMngrCompFromPatriarch()
        {
        }

        public Int32 SubscribeConnection(
                                         string IP,
                                         UInt32 Port,
                                         string CipherSuite,
                                         Int32 Mode,
                                         Int32 EntityType,
                                         string EntityValue,
                                         string strTimeout,
                                         string CACertFile,
                                         string ClientCertFile,
                                         string PasswordPhrase,
                                         out string RadioIP,
                                         out UInt32 ErrorCat)
        {
            PresenceNotification NotifyPack = new PresenceNotification();
            ErrorReport ErrorRep = new ErrorReport();
            Int32 iRslt = -7;

            try
            {
                //Set All bursted global configuration parameters
                sslman.mConnConfig.SetAllConnectionParam(IP, Port, CipherSuite, Mode,
                                         EntityType, EntityValue, strTimeout);
                // The certificate paths and passphrase are stored only for the TLS mode; in UDP
                // mode those arguments are ignored.
                if (Mode == (int)SubscriptionType.Reliable) //TLS
                {
                    sslman.mPathConfig.SetCACertPath(CACertFile);
                    sslman.mPathConfig.SetClientCertPath(ClientCertFile);
                    sslman.mPathConfig.SetPhrase(PasswordPhrase);
                }

                iRslt = sslman.mConnMangr.InitiateConnection(ref NotifyPack, ref ErrorRep);
            }
            catch (Exception)
            {
                // Any exception, including one from the configuration setters, gives -1.
                iRslt = -1;
            }


            // The out values are read even after an exception, and then they come from the fresh,
            // unfilled objects.
            RadioIP = NotifyPack.IPAddr;
            ErrorCat = ErrorRep.ErrCat;

            return iRslt;


            
        }

        public Int32 GetCertificateValidation(
                                         string strRawCertData,
                                         string strRawCertPass,
                                         string strCertPath,
                                         string strServerName,
                                         Boolean isClientCertificate)
        {

            OpenSSL.X509.X509Certificate mCert = null;
                DateTime mSysnow =  System.DateTime.Now;

                try
                {
                    // Server certificates arrive as DER; client certificates arrive as PKCS#12 and
                    // need the password to open.
                    if (!isClientCertificate)
                    {
                        mCert = OpenSSL.X509.X509Certificate.FromDER(new OpenSSL.Core.BIO(Convert.FromBase64String(strRawCertData)));
                    }
                    else
                    {
                        mCert = OpenSSL.X509.X509Certificate.FromPKCS12(new OpenSSL.Core.BIO(Convert.FromBase64String(strRawCertData)), strRawCertPass);
                    }
                    // TimeSpan.Days drops the partial day and turns negative once NotAfter has
                    // passed: 10 days 5 hours left gives 10, and expiry 2 days 3 hours ago gives
                    // -2.
                    return mCert.NotAfter.Subtract(mSysnow).Days;
                }
                catch
                {
                    // Bad base64, an unreadable certificate or a wrong password all end here with
                    // -50000.
                    return -50000;
                }
        }
    }
}
