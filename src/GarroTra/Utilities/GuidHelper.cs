using System;

namespace GarroTra.Utilities
{
    /// <summary>
    /// GUID bytes in Java (RFC 4122) order, as on the wire: Guid.ToByteArray keeps its first three
    /// fields little-endian, so bytes 0-3, 4-5 and 6-7 are reversed.
    /// </summary>
    public static class GuidHelper
    {
        public static byte[] ToJavaGUIDFormat(this Guid guid)
        {
            return SwapFields(guid.ToByteArray());
        }

        public static Guid FromJavaGUIDByteArray(this byte[] data)
        {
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
