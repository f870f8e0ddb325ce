using System;
using System.IO;
using AcpUtility;
using SeldeTro;
using SeldeTro.Exceptions;
using Xunit;

namespace Tests
{
    public class SeldeTroTests
    {
        [Fact]
        public void AssemblyValidatorRefusesCallerWithAnotherKey()
        {
            // Lazy (mscorlib, signed with the framework's key) calls the validator through a
            // delegate, so the asking assembly and its caller (this one, unsigned) differ in key.
            Lazy<bool> check = new Lazy<bool>(AssemblyValidator.IsCallerAuthorized);
            Assert.Throws<TornevanSecurityException>(() => check.Value);
        }

        [Fact]
        public void ModificationLogIsWrittenWhenEnabled()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            Document doc = new Document(true, DocumentType.Comparator);
            doc.SetModificationLogPath(dir, false);
            doc.ModificationLogEnabled = true;
            doc.AddToModificationLog("Zone 1 changed");
            doc.WriteModificationLog();

            Assert.Equal(new[] { "Zone 1 changed" }, File.ReadAllLines(dir + "modificationlog.log"));
        }
    }
}
