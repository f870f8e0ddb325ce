using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Xml;

namespace AcpExceptionLib
{
    /// <summary>
    /// This class is used to communicate exceptional conditions to the end application.
    /// This class can have an existing exception encapsulated within it (the InnerException property).
    /// This class can be sub-classed by assemblies that expose additional functionalities and want to
    /// supply additional information about an exception.
    /// </summary>
    /// <remarks>
    /// This class provides additional parameters to help the end user/application understand and
    /// handle the error condition. In addition, it saves the corresponding data (of an encapsulated
    /// exception) in this class and protects access to the exception. Since this class is itself a
    /// subclass from the Exception class, all the methods in the Exception are effectively overridden
    /// here as well.
    ///
    /// One advantage of having the AcpException derive from System.Exception is that the ACP server
    /// remoting doesn't need a special format sink to handle exceptions.  The client remoting framework
    /// is also "exception-aware," so any exceptions that are thrown by the remote function calls will
    /// also be of the same type as the remote function.
    /// </remarks>
    [Serializable]
    public class AcpException : Exception
    {
        private string m_ErrorCode;  // stores user-friendly error message id
        private SeverityLevel m_Severity; // stores the severity level of this exception
        private string m_ErrorDetails; // maintains finer details of this exception
        private int m_ErrorNumber; // maintains an integer representation for the error

        /// <summary>
        /// Keeps default text (usable to notify users of some system failure)
        /// </summary>
        private const string DefaultErrorMessage = "Unknown Error";

        /// <summary>
        /// Integer representation of unknown error
        /// </summary>
        private const int DefaultErrorNumber = -1;

        /// <summary>
        /// Application defines the <see cref="ResourceManager"/> to assist in Localization.
        /// <seealso cref="AcpException.CreateNewException"/> get messages resource from the given resource manager.
        /// </summary>
        private static ResourceManager m_CustomResourceManager;

        /// <summary>
        /// All or some offsets of the ErrorNumber(s) may me mapped here. The mapping is loaded from the file
        /// ErrorNumberMapping.xml found as embedded resource in this assembly
        /// </summary>
        private static readonly Dictionary<string,int> m_ErrorNumberMapOffsets = new Dictionary<string,int>();

        /// <summary>
        /// Constructor for constructing base AcpException.
        /// </summary>
        protected AcpException() : this(DefaultErrorMessage) { }

        /// <summary>
        /// Constructor for constructing base AcpException.
        /// </summary>
        /// <param name="message">Detailed information about error.</param>
        protected AcpException(string message) : this(message, null) { }

        /// <summary>
        /// Constructs a new AcpException with serialized data.
        /// </summary>
        /// <param name="message"> message version</param>
        /// <param name="innerException">innerException version</param>
        protected AcpException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the AcpException class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected AcpException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if (info == null)
            {
                // The base constructor runs first, so this check follows its handling of info.
                throw new ArgumentNullException("info");
            }

            m_ErrorCode = info.GetString("ErrorCode");
            m_ErrorDetails = info.GetString("ErrorDetails");
            m_ErrorNumber = info.GetInt32("ErrorNumber");
            // Severity is stored as its int value, so the enum values must not be renumbered while
            // serialized errors are exchanged.
            Severity = (SeverityLevel)info.GetInt32("Severity");
        }

        /// <summary>
        /// Enumerates the types of severity levels of this exception.
        /// </summary>
        public enum SeverityLevel
        {
            /// <summary>
            /// Error is 0, so an exception built without an explicit severity reports Error.
            /// </summary>
            Error = 0,
            Info,
            Warning
        }

        /// <summary>
        /// Property for retrieving error code.
        /// </summary>
        public string ErrorCode
        {
            get { return m_ErrorCode; }
        }

        /// <summary>
        /// Property for retrieving severity level.
        /// </summary>
        public SeverityLevel Severity
        {
            get { return m_Severity; }
            set { m_Severity = value; }
        }

        /// <summary>
        /// Property for retrieving error details.
        /// </summary>
        public string ErrorDetails
        {
            get { return m_ErrorDetails; }
        }

        /// <summary>
        /// Property for retrieving error number. The number may be offset by an amount taken from the ErrorNumberMapping.xml mapping
        /// </summary>
        public int ErrorNumber
        {
            get
            {
                // The mapping loads lazily on first read. If the embedded file yields no valid
                // entries, the load is attempted again on every read, because the count stays
                // zero.
                if (m_ErrorNumberMapOffsets.Count == 0)
                {
                    LoadErrorNumberMapping();
                }

                // A null Source skips the lookup and keeps this 0.
                int offset = 0;

                // Apply mapping and offset
                if (Source != null)
                {
                    // TryGetValue sets offset to 0 when Source is not in the mapping, so unmapped
                    // sources get the raw number. The lock waits out a load still filling the map.
                    lock(m_ErrorNumberMapOffsets)
                        m_ErrorNumberMapOffsets.TryGetValue(Source,out offset );
                }

                // For example, a stored number of 12 with a mapped offset of 5000 reads as 5012.
                // With no mapping it stays 12, and the default -1 also gets the offset added.
                return m_ErrorNumber + offset;
            }
        }

        /// <summary>
        /// Allow user to get/set the <see cref="ResourceManager"/> for localization.
        /// </summary>
        public static ResourceManager CustomResourceManager 
        { 
            get { return m_CustomResourceManager; } 
            set { m_CustomResourceManager = value; } 
        }

        /// <summary>
        /// Creates a new AcpException with errorCode as default error message.
        /// </summary>
        /// <param name="errorCode">Error code id which will be used as user displayable error message.</param>
        /// <param name="errorDetails">Details about the error.</param>
        /// <param name="severity">Level of exceptional severity.</param>
        /// <param name="innerException">Encapsulated exception.</param>
        /// <returns>
        /// An <see cref="AcpException"/> with the given parameters.
        /// </returns>
        public static AcpException CreateNewException(string errorCode, string errorDetails,
            SeverityLevel severity, Exception innerException)
        {
            // assemlby is used to load resource from assembly
            Assembly sourceAssembly = Assembly.GetCallingAssembly();
            // The calling assembly is captured here, in the public entry point, because resources
            // are looked up in the caller's assembly. Moving this call into a helper would return
            // this library's assembly instead of the caller's.
            int errorNumber = GetErrorNumber(errorCode, sourceAssembly);
            // The message and the number are looked up separately. A code found in one resource
            // but not the other gives, for example, a real message with number -1.
            string errorMsg = GetErrorMessage(errorCode, sourceAssembly);

            // create ACPException with message
            AcpException acpExceptionToReturn = new AcpException(errorMsg, innerException);

            // fill out the members from the parameters
            acpExceptionToReturn.m_ErrorCode = errorCode;
            acpExceptionToReturn.m_ErrorDetails = errorDetails;
            acpExceptionToReturn.Severity = severity;
            acpExceptionToReturn.m_ErrorNumber = errorNumber;
            return acpExceptionToReturn;
        }

        /// <summary>
        /// Creates and returns a string representation of this exception , in addition to all the parameters
        /// already provided by the base Exception class.
        /// </summary>
        /// <returns>Returns a string representation of this exception.</returns>
        public override string ToString()
        {
            StringBuilder exceptionString = new StringBuilder();
            exceptionString.Append(GetType().FullName);

            // The output mirrors the base Exception format, with type name, then ": message" only
            // when there is a message.
            if (!string.IsNullOrEmpty(Message))
            {
                exceptionString.Append(": ");
                exceptionString.Append(Message);
            }

            exceptionString.AppendLine();

            // An empty code is omitted, which is the case for exceptions not built by
            // CreateNewException.
            if (!string.IsNullOrEmpty(ErrorCode))
            {
                exceptionString.AppendFormat("  ErrorCode: {0}", ErrorCode);
                exceptionString.AppendLine();
            }

            // This prints the offset-applied number, so formatting can trigger the lazy mapping
            // load.
            exceptionString.AppendFormat("  ErrorNumber: {0}", ErrorNumber);
            exceptionString.AppendLine();

            exceptionString.AppendFormat("  Severity: {0}", Severity.ToString());
            exceptionString.AppendLine();
                
            if (!string.IsNullOrEmpty(ErrorDetails))
            {
                exceptionString.AppendFormat("  ErrorDetails: {0}", ErrorDetails);
                exceptionString.AppendLine();
            }

            if (InnerException != null)
            {
                // The inner exception is printed in full before this exception's own stack trace.
                exceptionString.Append("---> ");
                exceptionString.AppendLine(InnerException.ToString());
            }

            if (!string.IsNullOrEmpty(StackTrace))
            {
                exceptionString.Append(StackTrace);
                exceptionString.AppendLine();
            }

            return exceptionString.ToString();
        }

        /// <summary>
        /// Returns the serialize data values regarding to the exception.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> for the exception.</param>
        /// <param name="context">The <see cref="StreamingContext"/> includes the contextual information.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The stored number has no offset: ErrorNumber adds it again on the deserialized copy.
            info.AddValue("ErrorCode", ErrorCode);
            info.AddValue("ErrorDetails", ErrorDetails);
            info.AddValue("Severity", (int)Severity);
            info.AddValue("ErrorNumber", m_ErrorNumber);
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Loads mapping of ErrorNumber from ErrorNumberMapping.xml that is found as embedded resource in this assembly
        /// </summary>
        private static void LoadErrorNumberMapping()
        {
            // This is a double-checked load. The unlocked count test in ErrorNumber is repeated
            // under the lock so that only one thread fills the dictionary.
            lock(m_ErrorNumberMapOffsets)
            {
                if (m_ErrorNumberMapOffsets.Count == 0)
                {
                    // If the embedded resource is missing, the stream is null and XmlReader.Create
                    // throws, so ErrorNumber throws too.
                    using (var mappingFile = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pritatro.Cps.Acp.ErrorNumberMapping.xml"))
                    {
                        var xmlReader = XmlReader.Create(mappingFile);
                        while (xmlReader.Read())
                        {
                            // Read source
                            if (xmlReader.Name == "Source" && xmlReader.MoveToFirstAttribute() && xmlReader.Name == "Name")
                            {
                                // The Name attribute must come first on a Source element, and
                                // Offset must come next. Any other attribute order is skipped
                                // silently.
                                var name = xmlReader.Value;

                                // Read source's offset
                                if (xmlReader.MoveToNextAttribute())
                                {
                                    var offset = 0;
                                    // A non-integer Offset is skipped, so that source keeps an
                                    // offset of 0.
                                    if (xmlReader.Name == "Offset" && int.TryParse(xmlReader.Value, out offset))
                                    {
                                        // Add throws on a duplicate Name, which leaves the
                                        // dictionary partly filled. Later reads then see a nonzero
                                        // count and never reload.
                                        m_ErrorNumberMapOffsets.Add(name, offset);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses <see cref="ResourceManager"/> to determine the corresponding error message for the ErrorCode.
        /// </summary>
        /// <param name="errorCode">The errorcode.</param>
        /// <param name="sourceAssembly">The source assembly.</param>
        /// <returns>
        /// The error message if exists; otherwise, default value.
        /// </returns>
        private static string GetErrorMessage(string errorCode, Assembly sourceAssembly)
        {
            string errorMessage = null;
            ResourceManager manager = null;

            // give first priority to custom resource manager set by user
            if (m_CustomResourceManager != null)
            {
                manager = m_CustomResourceManager;
                try
                {
                    // Any failure in the custom manager is ignored, and the lookup falls back to
                    // the caller's own resources.
                    errorMessage = manager.GetString(errorCode);
                }
                catch (Exception)
                {
                }
            }

            // Null here means either no custom manager, a failed lookup, or a code that is absent
            // from the custom resources.
            if (errorMessage == null)
            {
                string[] resourceList = sourceAssembly.GetManifestResourceNames();

                // search for error message and error number
                foreach (var r in resourceList)
                {
                    // Only the first embedded resource whose name contains this text is used. Any
                    // other matches are ignored.
                    if (r.Contains("AcpExceptionMessages.resources"))
                    {
                        // The ResourceManager takes the base name without the ".resources" suffix.
                        // Replace removes every occurrence of the suffix, not just the last one.
                        manager = new ResourceManager(r.Replace(".resources", ""), sourceAssembly);
                        break;
                    }
                }

                // The manager is null when the calling assembly has no matching resource and no
                // custom manager is set.
                if (manager != null)
                {
                    try
                    {
                        errorMessage = manager.GetString(errorCode);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (errorMessage == null)
            {
                // A code with no message anywhere gets "Unknown Error" as its message.
                errorMessage = DefaultErrorMessage;
            }

            return errorMessage;
        }

        /// <summary>
        /// Uses <see cref="ResourceManager"/> to determine the corresponding error number for the ErrorCode.
        /// </summary>
        /// <param name="errorCode">The errorcode.</param>
        /// <param name="sourceAssembly">The source assembly.</param>
        /// <returns>
        /// The error number if exists; otherwise, default value.
        /// </returns>
        private static int GetErrorNumber(string errorCode, Assembly sourceAssembly)
        {
            int errorNumber = DefaultErrorNumber;
            try
            {
                string[] resourceList = sourceAssembly.GetManifestResourceNames();

                // search for error message and error number
                foreach (string r in resourceList)
                {
                    // Only the first resource whose name matches is consulted. Both branches below
                    // break, so a second match is never read.
                    if (r.Contains("AcpExceptionNumbers.resources"))
                    {
                        ResourceManager manager = new ResourceManager(r.Replace(".resources", ""), sourceAssembly);
                        string value = manager.GetString(errorCode);
                        // A missing code gives null, and TryParse fails on null. The failed parse
                        // has already overwritten errorNumber with 0.
                        if (int.TryParse(value, out errorNumber))
                        {
                            break;
                        }
                        else
                        {
                            // mistake in resource file
                            errorNumber = DefaultErrorNumber;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Failures while reading resources, such as a missing satellite assembly, give -1
                // instead of propagating out of the factory.
                errorNumber = DefaultErrorNumber;
            }

            return errorNumber;
        }
    }
}
