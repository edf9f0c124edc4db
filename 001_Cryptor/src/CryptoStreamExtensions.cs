/*
 * Turns objects or raw byte arrays into DES-encrypted byte arrays and back, optionally
 * Deflate-compressing the plaintext before encryption. Every public method builds a stream chain
 * over a MemoryStream: writes pass from the serializer or raw bytes through Deflate into the
 * CryptoStream, and reads run that chain in reverse. All methods share the static Key and IV
 * through _provider unless the caller passes its own ICryptoTransform. The compression flag and
 * transform used to decrypt must match those used to encrypt, since the output records neither.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

namespace Cryptor
{
    /// <summary>
    /// Sample Usage: myObject.SerializeToCryptedBytes().DeSerializeCryptedBytes<MyObject>()
    /// </summary>
    public static class CryptoStreamExtensions
    {
        /// <summary>
        /// DES takes an 8-byte key and an 8-byte IV, so values assigned here must keep that length;
        /// both fields are public and writable, so changing them affects every later call that
        /// relies on the default provider.
        /// </summary>
        public static byte[] Key = Encoding.ASCII.GetBytes("PLCHLDKY");
        public static byte[] IV = Encoding.ASCII.GetBytes("PLCHLDIV");

        /// <summary>
        /// Expression-bodied property: each access builds a new provider from the current Key and
        /// IV, so every call gets its own encryptor or decryptor.
        /// </summary>
        private static DESCryptoServiceProvider _provider => new DESCryptoServiceProvider { Key = Key, IV = IV };

        /// <summary>
        /// Serializes (binary), provides a stream, encrypts object and returns byte[] of crypted stream
        /// </summary>
        /// <typeparam name="T">Generic type of object to be serialized (provided by runtime)</typeparam>
        /// <param name="objectToSerialize">object instance to be serialized</param>
        /// <param name="customEncryption">custom instance of ICryptoTransform ( see provider function (Optional) https://msdn.microsoft.com/en-us/library/system.security.cryptography.cryptostream(v=vs.110).aspx), we use a DES implemenation</param>
        /// <returns>Byte[] fo the encrypted stream</returns>
        public static byte[] SerializeToCryptedBytes<T>(this T objectToSerialize, bool useCompression = true, ICryptoTransform customEncryption = null) where T : class
        {
            using (var memoryStream = new MemoryStream())
            {
                // Disposing the crypto stream at the end of this block writes the final padded
                // block into memoryStream; only then is the ciphertext complete.
                using (var cryptoStream = new CryptoStream(memoryStream, customEncryption ?? _provider.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    if (useCompression)
                    {
                        // The object is serialized into a separate buffer first, and the finished
                        // bytes are then pushed through Deflate in one write.
                        using (var temp = new MemoryStream())
                        {
                            var bf = new BinaryFormatter();
                            bf.Serialize(temp, objectToSerialize);

                            // The DeflateStream is disposed before the crypto stream, so its last
                            // compressed block reaches the encryptor before the final padded block
                            // is written.
                            using (var zipper = new DeflateStream(cryptoStream, CompressionLevel.Optimal))
                            {
                                var bytes = temp.ToArray();
                                zipper.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }
                    else
                    {
                        var bf = new BinaryFormatter();
                        bf.Serialize(cryptoStream, objectToSerialize);
                    }
                }

                // This runs after the crypto stream has closed memoryStream; MemoryStream.ToArray
                // still returns the buffer of a closed stream.
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// DeSerializes (binary), provides a stream, decrypts and returns the object
        /// </summary>
        /// <typeparam name="T">Generic type of object to be deserialized (provided by runtime)</typeparam>
        /// <param name="objectToDeserialize">Bytes of crypted stream</param>
        /// <param name="customEncryption">custom instance of ICryptoTransform ( see provider function (Optional) https://msdn.microsoft.com/en-us/library/system.security.cryptography.cryptostream(v=vs.110).aspx), we use a DES implemenation</param>
        /// <returns>object instance deserialized (binary)</returns>
        public static T DeSerializeCryptedBytes<T>(this byte[] objectToDeserialize, bool decompressData = true, ICryptoTransform customEncryption = null) where T : class
        {
            using (var memoryStream = new MemoryStream(objectToDeserialize))
            {
                using (var cryptoStream = new CryptoStream(memoryStream, customEncryption ?? _provider.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    // Reading runs the write order in reverse: decrypt, inflate into a buffer,
                    // then deserialize.
                    if (decompressData)
                        using (var target = new MemoryStream())
                        {
                            using (var deflateStream = new DeflateStream(cryptoStream, CompressionMode.Decompress))
                            {
                                deflateStream.CopyTo(target);
                            }
                            // CopyTo leaves target at its end, so the position is rewound before
                            // the formatter reads from it.
                            target.Position = 0;

                            var bf = new BinaryFormatter();
                            // The as cast yields null, not an exception, when the stored object is
                            // not a T.
                            return bf.Deserialize(target) as T;
                        }

                    {
                        // Reached only when decompressData is false, because the compressed branch
                        // always returns from inside its using block.
                        var bf = new BinaryFormatter();
                        return bf.Deserialize(cryptoStream) as T;
                    }
                }
            }
        }

        /// <summary>
        /// Encrypts bytes (encryptedBytes) passed in and returns a byte[] of encrypted bytes
        /// </summary>
        /// <param name="bytesToEncrypt">byte array to encrypt.</param>
        /// <param name="customEncryption">custom instance of ICryptoTransform ( see provider function (Optional) https://msdn.microsoft.com/en-us/library/system.security.cryptography.cryptostream(v=vs.110).aspx), we use a DES implemenation</param>
        /// <returns>byte[] of the encrypted stream</returns>
        public static byte[] EncryptBytes(this byte[] bytesToEncrypt, bool useCompression = true, ICryptoTransform customEncryption = null)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, customEncryption ?? _provider.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    // Compression happens before encryption; if Compress throws it hands back the
                    // input unchanged, so the encrypted plaintext may be either form.
                    var bytes = useCompression ? bytesToEncrypt.Compress() : bytesToEncrypt;
                    cryptoStream.Write(bytes, 0, bytes.Length);
                }
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Decrypts bytes passed in and returns a decrypted byte array
        /// </summary>
        /// <param name="bytesToDecrypt">byte array to decrypt.</param>
        /// <param name="customEncryption">custom instance of ICryptoTransform ( see provider function (Optional) https://msdn.microsoft.com/en-us/library/system.security.cryptography.cryptostream(v=vs.110).aspx), we use a DES implemenation</param>
        /// <returns>Byte array of the decrypted bytes</returns>
        public static byte[] DecryptCryptedBytes(this byte[] bytesToDecrypt, bool useDecompression = true, ICryptoTransform customEncryption = null)
        {
            using (var msD = new MemoryStream())
            {
                using (var ms = new MemoryStream(bytesToDecrypt))
                using (var cryptoStream = new CryptoStream(ms, customEncryption ?? _provider.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    int data;
                    // Reads one decrypted byte at a time until ReadByte returns -1 at the end of
                    // the ciphertext.
                    while ((data = cryptoStream.ReadByte()) != -1)
                    {
                        msD.WriteByte((byte)data);
                    }
                }
                // Decryption comes first and inflation second, mirroring EncryptBytes; if
                // Decompress fails it returns the decrypted bytes as they are.
                return useDecompression ? msD.ToArray().Decompress() : msD.ToArray();
            }
        }

        private static byte[] Compress(this byte[] data)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    // The compressor is disposed before ms.ToArray so that its final block is
                    // flushed into ms.
                    using (var zipStream = new DeflateStream(ms, CompressionLevel.Optimal))
                    {
                        zipStream.Write(data, 0, data.Length);
                    }
                    return ms.ToArray();
                }
            }
            catch
            {
                // On any failure the uncompressed input is returned, so callers still get the
                // original bytes.
                return data;
            }
        }

        private static byte[] Decompress(this byte[] data)
        {
            try
            {
                // ms1 supplies the compressed input and ms2 collects the inflated output.
                var ms1 = new MemoryStream(data);
                var ms2 = new MemoryStream();
                using (var zipStream = new DeflateStream(ms1, CompressionMode.Decompress))
                {
                    zipStream.CopyTo(ms2);
                }
                return ms2.ToArray();
            }
            catch
            {
                // If inflation throws, for example on data that is not valid Deflate, the input
                // bytes are returned unchanged.
                return data;
            }
        }
    }
}
