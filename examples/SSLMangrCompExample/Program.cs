/*
 * Plays the host's role. "subscribe" passes command-line values to SubscribeConnection with an
 * empty cipher suite, a time-out of "5" unless one is given, and null certificate settings unless
 * they are given. "cert" sends a file's bytes as Base64 to GetCertificateValidation.
 */
using System;
using System.IO;
using SSLMangrComp;

namespace SSLMangrCompExample
{
    /// <summary>
    /// Does the host program's part: calls the COM-visible component and prints its answers.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            ISSLMngrCompFromPatriarch component = new SSLMngrCompFromPatriarch();
            if (args.Length >= 6 && args[0] == "subscribe")
            {
                string radioIP;
                uint errorCat;
                // The Parse calls throw on a non-numeric PORT, MODE or ENTITYTYPE before the
                // component is ever called.
                int result = component.SubscribeConnection(args[1], UInt32.Parse(args[2]), "", Int32.Parse(args[3]),
                    Int32.Parse(args[4]), args[5], args.Length > 6 ? args[6] : "5",
                    args.Length > 7 ? args[7] : null, args.Length > 8 ? args[8] : null, args.Length > 9 ? args[9] : null,
                    out radioIP, out errorCat);
                Console.WriteLine("Result: {0}", result);
                Console.WriteLine("RadioIP: {0}", radioIP);
                Console.WriteLine("ErrorCat: {0}", errorCat);
                return 0;
            }
            if (args.Length >= 2 && args[0] == "cert")
            {
                string data = Convert.ToBase64String(File.ReadAllBytes(args[1]));
                // Giving a passphrase argument marks the file as a client certificate; without
                // one, the passphrase is null and isClientCertificate is false.
                bool isClient = args.Length > 2;
                Console.WriteLine("Days left: {0}", component.GetCertificateValidation(data, isClient ? args[2] : null, null, null, isClient));
                return 0;
            }
            Console.WriteLine("usage: subscribe IP PORT MODE(0 UDP, 1 TLS) ENTITYTYPE ENTITYVALUE [TIMEOUT [CAFILE CLIENTPFX PASSPHRASE]]");
            Console.WriteLine("       cert FILE.cer | cert FILE.pfx PASSPHRASE");
            return 1;
        }
    }
}
