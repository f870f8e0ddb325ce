// Stand-in for the outside TornevanCryptoLib (not available here): encrypts an XML document to a
// file with AES and reads it back. The file holds the key's salt, the IV, then the ciphertext.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace TornevanCryptoLib
{
    public class TornevanXMLEncryptDecrypt
    {
        private const string Phrase = "TornevanCryptoLib stand-in";

        public void EncryptXMLDoc(XmlDocument document, string path)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            using (Aes aes = CreateAes(salt))
            using (FileStream file = File.Create(path))
            {
                file.Write(salt, 0, salt.Length);
                file.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(file, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    document.Save(crypto);
            }
        }

        /// <summary>
        /// Null for a path not ending in ".xml"; a missing or undecryptable file throws.
        /// </summary>
        public XmlDocument DecryptXMLFile(string path)
        {
            if (!path.EndsWith(".xml", StringComparison.Ordinal))
                return null;

            using (FileStream file = File.OpenRead(path))
            {
                byte[] salt = ReadExactly(file, 16);
                using (Aes aes = CreateAes(salt))
                {
                    aes.IV = ReadExactly(file, 16);
                    using (CryptoStream crypto = new CryptoStream(file, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        // External resolution is off, as in Document.GetXmlDocument.
                        XmlTextReader reader = new XmlTextReader(crypto);
                        reader.XmlResolver = null;
                        XmlDocument document = new XmlDocument();
                        document.XmlResolver = null;
                        document.Load(reader);
                        return document;
                    }
                }
            }
        }

        private static Aes CreateAes(byte[] salt)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(Phrase, salt, 10000))
                aes.Key = derive.GetBytes(32);
            return aes;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            if (stream.Read(buffer, 0, count) != count)
                throw new CryptographicException("The file is not an encrypted XML document.");
            return buffer;
        }
    }
}
