/*
 * Produces SHA-256 hashes of text plus an optional salt as uppercase hexadecimal strings;
 * VerifyHash rehashes the text and compares the result with a stored hash.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Cryptor
{
    public static class HashingTools
    {
        /// <summary>
        /// Returns a SHA256 hash of the param provided.
        /// SHA2 https://en.wikipedia.org/wiki/SHA-2
        /// </summary>
        /// <param name="clearText">Text to hash</param>
        /// <param name="salt">[Optional](default: null) - provide salt</param>
        /// <returns>Upper-case hex string of the hash</returns>
        public static string Hash(string clearText, string salt = null)
        {
            using (var cryptoProvider = SHA256.Create())
            {
                // The salt is appended to the text, and a null salt concatenates as empty, so
                // Hash(x) equals Hash(x, null).
                var textToHash = clearText + salt;

                var data = cryptoProvider.ComputeHash(Encoding.UTF8.GetBytes(textToHash));

                var sb = new StringBuilder();
                foreach (var t in data)
                {
                    // Each of the 32 digest bytes becomes two uppercase hex digits, giving a
                    // 64-character string; for example, byte 10 becomes "0A".
                    sb.Append(t.ToString("X2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Determine if provided text hashes to the same as the hash param provided.
        /// </summary>
        /// <param name="hash">Hash to compare with</param>
        /// <param name="text">Clear text to hash and compare with hash</param>
        /// <param name="salt">[Optional](default: null) - provide salt</param>
        /// <returns>True if the hashes match</returns>
        public static bool VerifyHash(this string hash,string text, string salt = null)
        {
            // string.Equals here is ordinal and case-sensitive, so a lowercase hex hash never
            // matches, and a null hash throws when Equals is called on it.
            return hash.Equals(Hash(text, salt));
        }
    }
}
