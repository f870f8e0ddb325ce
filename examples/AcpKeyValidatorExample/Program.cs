/*
 * Calls each of the three hardware-key checks of AcpKeyValidator once, prints the results and
 * always returns 0.
 */
using System;
using AcpKeyValidatorLib;

namespace AcpKeyValidatorExample
{
    /// <summary>
    /// Prints the three hardware-key checks.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            IAcpKeyValidator validator = new AcpKeyValidator();
            bool fullAccess;
            Console.WriteLine("Depot key attached: {0}", validator.IsDepotKeyAttached());
            // IsLabtoolKeyAttached sets fullAccess, so fullAccess can only be printed after this
            // call.
            Console.WriteLine("Lab tool key attached: {0}", validator.IsLabtoolKeyAttached(out fullAccess));
            Console.WriteLine("  full access: {0}", fullAccess);
            Console.WriteLine("FTR key attached: {0}", validator.IsFTRKeyAttached());
            return 0;
        }
    }
}
