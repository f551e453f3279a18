using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// Output layout is a 16-byte salt, then a 16-byte IV, then the AES-CBC ciphertext, all in
    /// base64. Changing PassPhrase, DerivationIterations or Keysize makes names already on disk
    /// undecryptable.
    /// </summary>
    public static class FileNameEncryptor
    {
        private const int DerivationIterations = 1000;
        /// <summary>
        /// Used both as the block size and as the key length, in bits: 128 / 8 = 16 bytes.
        /// </summary>
        private const int Keysize = 128;

        private const string PassPhrase = "<FILE_NAME_PASSPHRASE>";

        public static string Decrypt(string cipherText)
        {
            // Reverses the character swap done in Encrypt. Text that is not valid base64 after the
            // swap throws FormatException.
            cipherText = cipherText.Replace("@", "+").Replace("_", "/");

            var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);

            var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(Keysize / 8).ToArray();

            var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(Keysize / 8).Take(Keysize / 8).ToArray();

            // Everything after the first 32 bytes is ciphertext.
            var cipherTextBytes =
                cipherTextBytesWithSaltAndIv.Skip(Keysize / 8 * 2).Take(cipherTextBytesWithSaltAndIv.Length - Keysize / 8 * 2)
                    .ToArray();

            using (var password = new Rfc2898DeriveBytes(PassPhrase, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // PKCS7 ciphertext is always longer than its plaintext, so this
                                // buffer is large enough. Only decryptedByteCount bytes are
                                // decoded.
                                var plainTextBytes = new byte[cipherTextBytes.Length];
                                var decryptedByteCount = cryptoStream.ReadAtLeast(plainTextBytes, plainTextBytes.Length, false);
                                memoryStream.Close();
                                cryptoStream.Close();
                                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A fresh salt and IV are used on every call, so the same name encrypts differently each
        /// time. Compare names by decrypting them, not by their ciphertext.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            // Salt and IV is randomly generated each time, but is preprended to encrypted cipher text
            // so that the same Salt and IV values can be used when decrypting.  
            var saltStringBytes = Generate128BitsOfRandomEntropy();
            var ivStringBytes = Generate128BitsOfRandomEntropy();
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            using (var password = new Rfc2898DeriveBytes(PassPhrase, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                cryptoStream.FlushFinalBlock();
                                // Create the final bytes as a concatenation of the random salt bytes, the random iv bytes and the cipher bytes.
                                var cipherTextBytes = saltStringBytes;
                                cipherTextBytes = cipherTextBytes.Concat(ivStringBytes).ToArray();
                                cipherTextBytes = cipherTextBytes.Concat(memoryStream.ToArray()).ToArray();
                                memoryStream.Close();
                                cryptoStream.Close();
                                // '/' cannot appear in a file name, so '+' and '/' are swapped for
                                // '@' and '_'. Example: a 5-byte name pads to 16 bytes, giving 16
                                // + 16 + 16 = 48 bytes and 64 base64 characters.
                                return Convert.ToBase64String(cipherTextBytes).Replace("+", "@").Replace("/", "_");
                            }
                        }
                    }
                }
            }
        }

        private static byte[] Generate128BitsOfRandomEntropy()
        {
            var randomBytes = new byte[16];
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                // Fill the array with cryptographically secure random bytes.
                rngCsp.GetBytes(randomBytes);
            }

            return randomBytes;
        }
    }

    [Serializable]
    public class GenericList<T>
    {
        /// <summary>
        /// ListItems starts as an empty list, never null, unless it is later set to null.
        /// </summary>
        public GenericList()
        {
            ListItems = new System.Collections.Generic.List<T>();
        }
        public System.Collections.Generic.List<T> ListItems { get; set; }
    }
}
