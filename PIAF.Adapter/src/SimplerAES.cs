/*
 * Symmetric AES encryption with a key and IV that are fixed in static fields, so every instance
 * produces and accepts the same ciphertext. The string overloads wrap the byte overloads: UTF-8
 * text becomes Base64 ciphertext and back. Both directions run through the shared Transform
 * helper.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
namespace PIAF.Adapter
{
    internal sealed class SimplerAES
    {
        /// <summary>
        /// 32 bytes, so the provider uses a 256-bit key.
        /// </summary>
        private static readonly byte[] key = {
            000,000,000,000,000,000,000,000,000,
            000,000,000,000,000,000,000,000,000,
            000,000,000,000,000,000,000,000,000,
            000,000,000,000,000
        };
        /// <summary>
        /// 16 bytes, matching the AES block size the provider requires.
        /// </summary>
        private static readonly byte[] vector = {
            000, 000, 000, 000, 000, 000, 000, 000,
            000, 000, 000, 000, 000, 000, 000, 000
        };

        public string Encrypt(string unencrypted)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(unencrypted)));
        }

        /// <summary>
        /// The input must be valid Base64, otherwise FormatException, and must be ciphertext made
        /// with this key and IV, otherwise padding checks can throw CryptographicException.
        /// </summary>
        public string Decrypt(string encrypted)
        {
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(encrypted)));
        }

        /// <summary>
        /// A new provider and transform are created for each call and disposed afterwards, so there
        /// is no state shared between calls.
        /// </summary>
        public byte[] Encrypt(byte[] buffer)
        {
            using (var aes = new AesCryptoServiceProvider())
            using (var transform = aes.CreateEncryptor(key, vector))
            {
                return Transform(buffer, transform);
            }
        }

        public byte[] Decrypt(byte[] buffer)
        {
            using (var aes = new AesCryptoServiceProvider())
            using (var transform = aes.CreateDecryptor(key, vector))
            {
                return Transform(buffer, transform);
            }
        }

        /// <summary>
        /// The CryptoStream is disposed before ToArray is called because disposing flushes the
        /// final padded block. Reading earlier would lose it. ToArray still works after the inner
        /// dispose has closed the MemoryStream.
        /// </summary>
        private byte[] Transform(byte[] buffer, ICryptoTransform transform)
        {
            using (var stream = new MemoryStream())
            {
                using (var cs = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                {
                    cs.Write(buffer, 0, buffer.Length);
                }
                return stream.ToArray();
            }
        }
    }
}
