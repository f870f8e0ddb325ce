/*
 * Checks how AcpException turns an error code and an optional source name into a message, an error
 * number and a severity, built through the example Program.Create, and that these survive a
 * BinaryFormatter round trip. The custom resource manager is static, so the test that sets it
 * clears it again in a finally block. The last test checks that AcpKeyValidator reports no key
 * attached.
 */
using System.IO;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using AcpExceptionExample;
using AcpExceptionLib;
using AcpKeyValidatorLib;
using Xunit;

namespace Tests
{
    public class AcpExceptionTests
    {
        [Fact]
        public void KnownCodeGivesMessageAndNumberFromCallersResources()
        {
            AcpException ex = Program.Create("ReadFailed", null);
            Assert.Equal("The codeplug could not be read from the radio.", ex.Message);
            Assert.Equal(12, ex.ErrorNumber);
            Assert.Contains("ErrorCode: ReadFailed", ex.ToString());
            Assert.Contains("Severity: Warning", ex.ToString());
        }

        [Fact]
        public void UnknownCodeGivesDefaultMessageAndNumber()
        {
            AcpException ex = Program.Create("NoSuchCode", null);
            // An unknown code finds no message and no number, so both fall back to defaults.
            Assert.Equal("Unknown Error", ex.Message);
            Assert.Equal(-1, ex.ErrorNumber);
        }

        /// <summary>
        /// Answers only for ReadFailed and gives null for every other name; that null is what sends
        /// WriteFailed on to the caller's own resources.
        /// </summary>
        class CustomMessages : ResourceManager
        {
            public override string GetString(string name)
            {
                return name == "ReadFailed" ? "Custom read message" : null;
            }
        }

        [Fact]
        public void CustomResourceManagerComesFirstAndFallsBackToCallersResources()
        {
            AcpException.CustomResourceManager = new CustomMessages();
            try
            {
                Assert.Equal("Custom read message", Program.Create("ReadFailed", null).Message);
                Assert.Equal("The codeplug could not be written to the radio.", Program.Create("WriteFailed", null).Message);
            }
            finally
            {
                // Cleared even when an assertion fails, because a custom manager left set would
                // change the messages that other tests expect.
                AcpException.CustomResourceManager = null;
            }
        }

        [Fact]
        public void ErrorNumberTakesOffsetOfMappedSourceOnly()
        {
            // The base number for ReadFailed is 12. CalveRia adds 4000 and SSLMangrComp adds 5000,
            // while an unmapped source keeps 12.
            Assert.Equal(4012, Program.Create("ReadFailed", "CalveRia").ErrorNumber);
            Assert.Equal(5012, Program.Create("ReadFailed", "SSLMangrComp").ErrorNumber);
            Assert.Equal(12, Program.Create("ReadFailed", "SomeOtherAssembly").ErrorNumber);
        }

        [Fact]
        public void SerializationRoundTripKeepsCodeDetailsSeverityAndNumber()
        {
            AcpException ex = Program.Create("WriteFailed", "CalveRia");
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, ex);
            stream.Position = 0;
            AcpException copy = (AcpException)formatter.Deserialize(stream);

            Assert.Equal("WriteFailed", copy.ErrorCode);
            Assert.Equal(ex.ErrorDetails, copy.ErrorDetails);
            Assert.Equal(AcpException.SeverityLevel.Warning, copy.Severity);
            // 4013 is WriteFailed's 13 plus CalveRia's 4000, so the offset number is carried
            // through serialization.
            Assert.Equal(4013, copy.ErrorNumber);
        }

        [Fact]
        public void KeyChecksAnswerFalseWithNoKeyAttached()
        {
            IAcpKeyValidator validator = new AcpKeyValidator();
            bool fullAccess;
            Assert.False(validator.IsDepotKeyAttached());
            Assert.False(validator.IsLabtoolKeyAttached(out fullAccess));
            Assert.False(fullAccess);
            Assert.False(validator.IsFTRKeyAttached());
        }
    }
}
