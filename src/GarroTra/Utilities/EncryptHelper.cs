using System;
using System.Linq;
using System.Security.Cryptography;

namespace GarroTra.Utilities
{
    /// <summary>
    /// AES, CBC with PKCS7 padding (the defaults); the IV is the key's first 16 bytes. Null when
    /// the data or key cannot be used.
    /// </summary>
    public static class EncryptHelper
    {
        public static byte[] Encrypt(byte[] data, byte[] key)
        {
            return Transform(data, key, true);
        }

        public static byte[] Decrypt(byte[] data, byte[] key)
        {
            return Transform(data, key, false);
        }

        private static byte[] Transform(byte[] data, byte[] key, bool encrypt)
        {
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = key.Take(16).ToArray();
                    using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                    {
                        return transform.TransformFinalBlock(data, 0, data.Length);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
