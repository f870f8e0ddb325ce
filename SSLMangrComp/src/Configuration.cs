/*
 * Holds the subscription settings and the TLS file settings that the rest of the component reads
 * through shared instances. SetAllConnectionParam fills every connection value at once from the
 * host's raw arguments, while the path setters fill the certificate settings one at a time.
 */
using System;
using System.Net;

namespace SSLMangrComp
{
    /// <summary>
    /// Where and how to subscribe. Set by the host through SubscribeConnection.
    /// </summary>
    public class ConnectionConfig
    {
        public IPAddress ConCfgIP { get; private set; }
        public int ConCfgPort { get; private set; }
        public string ConCfgCipherSuite { get; private set; }
        public SubscriptionType ConCfgMode { get; private set; }
        public EntitiesTypes ConCfgEntityType { get; private set; }
        public string ConCfgEntityValue { get; private set; }
        public string ConCfgTimeout { get; private set; }

        /// <summary>
        /// A malformed IP address throws before anything is stored.
        /// </summary>
        public void SetAllConnectionParam(string IP, UInt32 Port, string CipherSuite, Int32 Mode,
                                          Int32 EntityType, string EntityValue, string strTimeout)
        {
            // IPAddress.Parse throws on a malformed or null address, and because it runs first,
            // every property keeps its earlier value.
            ConCfgIP = IPAddress.Parse(IP);
            ConCfgPort = (int)Port;
            ConCfgCipherSuite = CipherSuite;
            // The casts check no range, so a Mode other than 0 or 1 is stored as an undefined
            // SubscriptionType value.
            ConCfgMode = (SubscriptionType)Mode;
            ConCfgEntityType = (EntitiesTypes)EntityType;
            ConCfgEntityValue = EntityValue;
            // The time-out stays text here; ConnectionManager parses it as whole seconds with
            // Int32.Parse when it waits.
            ConCfgTimeout = strTimeout;
        }
    }

    /// <summary>
    /// Certificate files for the reliable (TLS) mode.
    /// </summary>
    public class PathConfig
    {
        public string PathCfgCACertFile { get; private set; }
        public string PathCgClientCertFile { get; private set; }
        public string PathCfgPasswordPhrase { get; private set; }
        public string DHkeyPath { get; private set; }

        public void SetCACertPath(string path)
        {
            PathCfgCACertFile = path;
        }

        public void SetClientCertPath(string path)
        {
            PathCgClientCertFile = path;
        }

        public void SetPhrase(string phrase)
        {
            PathCfgPasswordPhrase = phrase;
        }
    }
}
