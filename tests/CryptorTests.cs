/*
 * Checks the Cryptor extension methods and static helpers. Objects, byte arrays and strings must
 * round-trip through encryption with default and supplied settings. Blank input has its own
 * results, and HashingTools hashes and verifies text with and without a salt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Cryptor;
using Xunit;

namespace Tests
{
    public class CryptorTests
    {
        /// <summary>
        /// This is 230 copies of a phrase with non-ASCII characters. The repetition makes the bytes
        /// highly compressible, which the size check in BytesRoundTripWithAndWithoutCompression
        /// relies on.
        /// </summary>
        private static readonly string LongText = string.Concat(Enumerable.Repeat("Grüße aus Köln, ½ € – ", 230));

        [Serializable]
        public class Sample
        {
            public string Name;
            public List<int> Values;
        }

        [Fact]
        public void ObjectRoundTripsThroughEncryptedBytes()
        {
            var sample = new Sample { Name = "Übung", Values = new List<int> { 1, 2, 3 } };
            var aes = Aes.Create();

            var compressed = sample.SerializeToCryptedBytes().DeSerializeCryptedBytes<Sample>();
            var plain = sample.SerializeToCryptedBytes(false).DeSerializeCryptedBytes<Sample>(false);
            // The encryptor and decryptor both come from the same Aes instance, so they share a
            // key and IV and the bytes can be read back.
            var own = sample.SerializeToCryptedBytes(true, aes.CreateEncryptor()).DeSerializeCryptedBytes<Sample>(true, aes.CreateDecryptor());

            Assert.All(new[] { compressed, plain, own }, x =>
            {
                Assert.Equal("Übung", x.Name);
                Assert.Equal(new[] { 1, 2, 3 }, x.Values);
            });
        }

        [Fact]
        public void BytesRoundTripWithAndWithoutCompression()
        {
            var bytes = Encoding.UTF8.GetBytes(LongText);

            var compressed = bytes.EncryptBytes();
            var plain = bytes.EncryptBytes(false);

            Assert.Equal(bytes, compressed.DecryptCryptedBytes());
            Assert.Equal(bytes, plain.DecryptCryptedBytes(false));
            // With the default arguments the output must be under a quarter of the input's size;
            // the repeated text is what makes that possible.
            Assert.True(compressed.Length < bytes.Length / 4);
            // With false the output's first bytes still differ from the input, so the data is
            // transformed, not just copied.
            Assert.NotEqual(bytes, plain.Take(bytes.Length));
        }

        [Fact]
        public void StringsRoundTripWithBuiltInAndOwnSettings()
        {
            var builtIn = Cryptor.Cryptor.Encrypt(LongText);
            var own = Cryptor.Cryptor.Encrypt(LongText, "geheim", "SalzUndPfeffer", "0123456789ABCDEF");

            Assert.NotEqual(builtIn, own);
            Assert.Equal(LongText, Cryptor.Cryptor.Decrypt(builtIn));
            Assert.Equal(LongText, Cryptor.Cryptor.Decrypt(own, "geheim", "SalzUndPfeffer", "0123456789ABCDEF"));
        }

        [Fact]
        public void BlankTextEncryptsToNullAndDecryptsToEmpty()
        {
            // Text made only of whitespace encrypts to null, and decrypting null gives an empty
            // string, not null.
            Assert.Null(Cryptor.Cryptor.Encrypt(" "));
            Assert.Equal("", Cryptor.Cryptor.Decrypt(null));
        }

        [Fact]
        public void WrongPasswordDoesNotGiveTheTextBack()
        {
            var encrypted = Cryptor.Cryptor.Encrypt(LongText, "geheim");

            // A wrong password makes Decrypt return normally, since the assertion runs, but what
            // it returns is not the original text.
            Assert.NotEqual(LongText, Cryptor.Cryptor.Decrypt(encrypted, "falsch"));
        }

        [Fact]
        public void HashIsUpperCaseSha256AndVerifies()
        {
            var hash = HashingTools.Hash("abc");

            // This is the standard SHA-256 digest of "abc", written in upper-case hex.
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", hash);
            Assert.NotEqual(hash, HashingTools.Hash("abc", "salt"));
            Assert.True(hash.VerifyHash("abc"));
            Assert.False(hash.VerifyHash("abd"));
            // A salted hash verifies only when the same salt is passed to VerifyHash.
            Assert.True(HashingTools.Hash("abc", "salt").VerifyHash("abc", "salt"));
        }
    }
}
