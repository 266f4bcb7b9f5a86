/*
 * Saves an encrypted token as a per-product app-data file and reads it back as a Token. LoadToken
 * passes the file text to DecryptToken, which Base64-decodes it, RSA-decrypts it with the embedded
 * key, reads the bytes as UTF-16 and parses the JSON.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
namespace IxviVex.Register
{
    #region SerialKey
    public class Token
    {
        private const string PrivateKeyXml = "<RSAParameters>YOUR_RSA_PRIVATE_KEY_XML</RSAParameters>";

        public string serialNumber { get; set; }
        public string emailAddress { get; set; }
        public DateTime? expiryDate { get; set; }
        public static Token DecryptToken(string cypherText)
        {
            XmlSerializer xml;
            string plainText;
            StringReader reader;
            RSACryptoServiceProvider rsa;
            // The 4096 size is replaced by whatever key ImportParameters loads next.
            rsa = new RSACryptoServiceProvider(4096);
            reader = new StringReader(PrivateKeyXml);
            xml = new XmlSerializer(typeof(RSAParameters));
            rsa.ImportParameters((RSAParameters)xml.Deserialize(reader));
            // false selects PKCS#1 v1.5 padding rather than OAEP, so the encrypting side must use
            // the same padding and UTF-16 text.
            plainText = Encoding.Unicode.GetString(rsa.Decrypt(Convert.FromBase64String(cypherText), false));
            return (JsonConvert.DeserializeObject<Token>(plainText));
        }

        /// <summary>
        /// The user's saved token, decrypted; null when none is saved or it does not decrypt.
        /// </summary>
        public static Token LoadToken(string productName)
        {
            try
            {
                return DecryptToken(File.ReadAllText(ActLibrary.getAppDataFileName(productName + ".token")));
            }
            catch
            {
                // Any failure gives null: a missing file, bad Base64, the wrong key or bad JSON.
                return null;
            }
        }

        /// <summary>
        /// Saves the raw token for the user.
        /// </summary>
        public static void SaveToken(string productName, string token)
        {
            // Overwrites any existing file and writes the text unchanged.
            File.WriteAllText(ActLibrary.getAppDataFileName(productName + ".token"), token);
        }
    }
    #endregion // SerialKey
}
