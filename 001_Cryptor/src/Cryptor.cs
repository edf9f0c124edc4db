/*
 * Encrypts strings to Base64 text and back with Rijndael in CBC mode, keyed by a 32-byte key
 * derived from a password and salt through Rfc2898DeriveBytes. Both methods fall back to the
 * built-in password, salt and IV whenever the matching argument is null or whitespace. A value
 * must therefore be decrypted with the same three inputs it was encrypted with. Encryption pads
 * with zero bytes, while decryption reads without padding and then strips trailing NUL characters.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Cryptor
{
    public static class Cryptor
    {
        /// <summary>
        /// These are the defaults used when the caller passes no password, salt or IV; the IV
        /// string must yield 16 ASCII bytes to match Rijndael's default 128-bit block.
        /// </summary>
        private static readonly string PasswordHash = "PASSWORD_PLACEHOLDER";
        private static readonly string SaltKey = "SALT_PLACEHOLDER";
        private static readonly string VIKey = "IV_PLACEHOLDER16";

        /// <summary>
        /// Encrypts a string and returns a base 64 encoded string
        /// </summary>
        /// <param name="plainText">string to be encrypted</param>
        /// <param name="password">Falls back to the built-in default password, can be passed as parameter (Optional)</param>
        /// <param name="salt">Falls back to the built-in default salt, can be passed as parameter (Optional)</param>
        /// <param name="viKey">Falls back to the built-in default IV, can be passed as parameter (Optional)</param>
        /// <returns>Base 64 encoded string of the Encrypted Text OR Null if PlainText is blank</returns>
        public static string Encrypt(string plainText, string password = null, string salt = null, string viKey = null)
        {
            // Blank input returns null rather than the encryption of an empty string.
            if (string.IsNullOrWhiteSpace(plainText))
                return null;

            // Getting the bytes of Input String.
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // To generate symmetric key, we divide password bytes using Rfc2898DeriveBytes
            var symmetricKey = new Rfc2898DeriveBytes(string.IsNullOrWhiteSpace(password) ? PasswordHash : password, Encoding.ASCII.GetBytes(string.IsNullOrWhiteSpace(salt) ? SaltKey : salt)).GetBytes(32);

            // Declare encryptor from the key we just derived.
            var encryptor = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros }.CreateEncryptor(symmetricKey, Encoding.ASCII.GetBytes(string.IsNullOrWhiteSpace(viKey) ? VIKey : viKey));

            byte[] cipherTextBytes;
            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    // FlushFinalBlock pads the last block with zeros and writes it, so the ToArray
                    // that follows sees the whole ciphertext; for example, 5 UTF-8 bytes become
                    // one 16-byte block, which is 24 Base64 characters.
                    cryptoStream.FlushFinalBlock();
                    cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                }
                memoryStream.Close();
            }

            return Convert.ToBase64String(cipherTextBytes);
        }

        /// <summary>
        /// Without padding removal the plaintext is never longer than the ciphertext, so a buffer
        /// of that size holds it all. Encrypt's zero padding is then removed by TrimEnd, which also
        /// drops any NUL characters that ended the original text. Blank input returns an empty
        /// string, unlike Encrypt's null, and malformed Base64 makes Convert.FromBase64String throw
        /// a FormatException.
        /// </summary>
        public static string Decrypt(string encryptedText, string password = null, string salt = null, string viKey = null)
        {
            if (string.IsNullOrWhiteSpace(encryptedText))
                return "";

            // Getting the bytes of Input String.
            var cipherTextBytes = Convert.FromBase64String(encryptedText);

            // To generate symmetric key, we divide password bytes using Rfc2898DeriveBytes
            var symmetricKey = new Rfc2898DeriveBytes(string.IsNullOrWhiteSpace(password) ? PasswordHash : password, Encoding.ASCII.GetBytes(string.IsNullOrWhiteSpace(salt) ? SaltKey : salt)).GetBytes(32);

            // Declare decryptor from the key we just derived.
            var decryptor = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.None }.CreateDecryptor(symmetricKey, Encoding.ASCII.GetBytes(string.IsNullOrWhiteSpace(viKey) ? VIKey : viKey));

            //memory stream for decryption
            var memoryStream = new MemoryStream(cipherTextBytes);

            //setting crypto stream
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            //setting the correct lenth of bytes to be decrypted
            var plainTextBytes = new byte[cipherTextBytes.Length];

            //counting the bytes to be decrypted
            var decryptedByteCount = cryptoStream.ReadAtLeast(plainTextBytes, plainTextBytes.Length, false);

            //close memory stream
            memoryStream.Close();

            //close crypto stream
            cryptoStream.Close();

            //encoding decrypted string
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
        }
    }
}
