using System;
using System.Security.Cryptography;

namespace GarroTra.Utilities
{
    /// <summary>
    /// AES in CBC mode with PKCS7 padding. The key must be 16, 24 or 32 bytes long; the IV is its
    /// first 16 bytes. Both ends must use this same scheme.
    /// </summary>
    public static class EncryptHelper
    {
        private static readonly Log _log = new Log("EncryptHelper");

        /// <summary>
        /// Returns null, and logs, when the data or key cannot be used.
        /// </summary>
        public static byte[] Encrypt(byte[] data, byte[] key)
        {
            try
            {
                using (var aes = CreateAes(key))
                using (var encryptor = aes.CreateEncryptor())
                {
                    return encryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                _log.E("Encrypt failed: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns null, and logs, when the data cannot be decrypted with this key.
        /// </summary>
        public static byte[] Decrypt(byte[] data, byte[] key)
        {
            try
            {
                using (var aes = CreateAes(key))
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                _log.E("Decrypt failed: {0}", ex.Message);
                return null;
            }
        }

        private static Aes CreateAes(byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            byte[] iv = new byte[16];
            Array.Copy(key, iv, Math.Min(key.Length, iv.Length));
            aes.IV = iv;
            return aes;
        }
    }
}
