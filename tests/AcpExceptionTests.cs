using AcpExceptionLib;
using Xunit;

namespace Tests
{
    public class AcpExceptionTests
    {
        [Fact]
        public void ErrorNumberTakesOffsetFromShippedMapping()
        {
            AcpException ex = AcpException.CreateNewException("NoSuchCode", null, AcpException.SeverityLevel.Error, null);
            ex.Source = "CalveRia";
            Assert.Equal(-1 + 4000, ex.ErrorNumber);
        }
    }
}
