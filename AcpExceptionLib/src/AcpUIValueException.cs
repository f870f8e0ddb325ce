namespace AcpExceptionLib
{
    using System;

    /// <summary>
    /// AcpUIValueException represents exceptions that are occur in the UI while
    /// retrieving UI control values.  The UI can catch these exceptions and display
    /// user friendly messages without revealing internal implementation details.
    /// </summary>
    public class AcpUIValueException : System.Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AcpUIValueException"/> class.
        /// </summary>
        public AcpUIValueException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AcpUIValueException"/> class.
        /// </summary>
        public AcpUIValueException(string message)
            : base(message)
        {
        }
    }
}
