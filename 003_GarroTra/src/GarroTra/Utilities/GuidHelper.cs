using System;

namespace GarroTra.Utilities
{
    /// <summary>
    /// Converts between .NET GUID bytes and the Java/RFC 4122 byte order used on the wire, where
    /// the first three fields are big-endian. Guid.ToByteArray stores those fields little-endian,
    /// so bytes 0-3, 4-5 and 6-7 are reversed; the last 8 bytes are the same in both.
    /// </summary>
    public static class GuidHelper
    {
        public static byte[] ToJavaGUIDFormat(this Guid guid)
        {
            return SwapFields(guid.ToByteArray());
        }

        /// <summary>
        /// Throws ArgumentNullException for null and ArgumentException when the array is not 16
        /// bytes long.
        /// </summary>
        public static Guid FromJavaGUIDByteArray(this byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (data.Length != 16)
            {
                throw new ArgumentException("A GUID needs 16 bytes.", nameof(data));
            }
            return new Guid(SwapFields((byte[])data.Clone()));
        }

        private static byte[] SwapFields(byte[] bytes)
        {
            Array.Reverse(bytes, 0, 4);
            Array.Reverse(bytes, 4, 2);
            Array.Reverse(bytes, 6, 2);
            return bytes;
        }
    }
}
