using System;
using AcpExceptionLib;

namespace AcpExceptionExample
{
    /// <summary>
    /// Creates a coded exception from this program's own resources and prints it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The message and number come from this assembly's AcpExceptionMessages and
        /// AcpExceptionNumbers resources; a source name given picks the number's offset.
        /// </summary>
        public static AcpException Create(string errorCode, string source)
        {
            AcpException ex = AcpException.CreateNewException(errorCode, "Raised by the example", AcpException.SeverityLevel.Warning, null);
            if (source != null)
                ex.Source = source;
            return ex;
        }

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: ERRORCODE [SOURCE]   (codes: RadioNotFound, ReadFailed, WriteFailed)");
                return 1;
            }
            Console.WriteLine(Create(args[0], args.Length > 1 ? args[1] : null));
            return 0;
        }
    }
}
