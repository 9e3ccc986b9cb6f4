namespace Synonor.Drademex.Standardize.Dal.Serializer {
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.Cryptography;

    /// <summary>
    /// Contains helper methods are used to encrypt or decrypt the binary information.
    /// </summary>
    internal static class EncryptionManager {
        /// <summary>
        /// The encrypt key.
        /// </summary>
        private static readonly byte[] Key = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// The encryption vertor. 
        /// </summary>
        private static readonly byte[] IV = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Encrypts the binary data using the working key.
        /// </summary>
        /// <param name="data">The unencrypted data.</param>
        /// <returns>The encrypted data.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="data"/> is null.
        /// </exception>
        internal static byte[] Encrypt(byte[] data) {
            if (data == null) {
                throw new System.ArgumentNullException(nameof(data));
            }

            // RijndaelManaged defaults to a 128-bit block, CBC mode and PKCS7 padding. The 32-byte
            // Key and 16-byte IV fit those defaults, and Decrypt relies on the same defaults.
            using (RijndaelManaged rijndaelCipher = new RijndaelManaged()) {
                // Encrypt and Decrypt must share Key and IV; changing either makes data encrypted
                // earlier unreadable.
                rijndaelCipher.Key = Key;
                rijndaelCipher.IV = IV;

                ICryptoTransform rijndaelEncryptor = rijndaelCipher.CreateEncryptor();

                // PKCS7 padding rounds up to the next 16-byte block, always adding at least one
                // byte: 20 bytes become 32, and 32 become 48.
                return SecurityProcess(data, rijndaelEncryptor);
            }
        }

        /// <summary>
        /// Decrypts the encrypted data using the working key.
        /// </summary>
        /// <param name="data">The encrypted data.</param>
        /// <returns>The decrypted data.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="data"/> is null.
        /// </exception>
        internal static byte[] Decrypt(byte[] data) {
            if (data == null) {
                throw new System.ArgumentNullException(nameof(data));
            }

            using (RijndaelManaged rijndaelCipher = new RijndaelManaged()) {
                rijndaelCipher.Key = Key;
                rijndaelCipher.IV = IV;

                ICryptoTransform rijndaelDecryptor = rijndaelCipher.CreateDecryptor();

                // Data encrypted with another key or IV, or corrupted data, normally fails on
                // invalid padding with a CryptographicException.
                return SecurityProcess(data, rijndaelDecryptor);
            }
        }

        /// <summary>
        /// Encrypts or decrypts the specified data using the supplied RijndaelManaged transformation.
        /// </summary>
        /// <param name="data">The data to encrypt or decrypt.</param>
        /// <param name="rijndaelEncryptor">The RijndaelManaged transformation to use to encrypt or decrypt the data.</param>
        /// <returns>An encrypted or decrypted sequence of bytes representing the supplied data.</returns>
        private static byte[] SecurityProcess(byte[] data, ICryptoTransform rijndaelEncryptor) {
            using (var memoryStream = new MemoryStream()) {
                try {
                    var cryptoStream = new CryptoStream(memoryStream, rijndaelEncryptor, CryptoStreamMode.Write);

                    using (cryptoStream) {
                        cryptoStream.Write(data, 0, data.Length);
                        // The final padded block is written only by FlushFinalBlock, so this must
                        // run before ToArray or the output is truncated.
                        cryptoStream.FlushFinalBlock();

                        return memoryStream.ToArray();
                    }
                }
                catch {
                    memoryStream.Dispose();
                    throw;
                }
            }
        }
    }
}
