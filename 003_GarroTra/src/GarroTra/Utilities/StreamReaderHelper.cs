using System;
using System.IO;

namespace GarroTra.Utilities
{
    /// <summary>
    /// Reads the big-endian (network order) numbers that DataSender writes with
    /// IPAddress.HostToNetworkOrder. Each read blocks until all its bytes are there and throws
    /// EndOfStreamException when the stream ends first.
    /// </summary>
    public static class StreamReaderHelper
    {
        public static int ReadInt32(this Stream stream)
        {
            byte[] data = ReadByteArray(stream, 4);
            return (data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3];
        }

        public static short ReadShort(this Stream stream)
        {
            byte[] data = ReadByteArray(stream, 2);
            return (short)((data[0] << 8) | data[1]);
        }

        /// <summary>
        /// Not an extension: Stream.ReadByte() would hide it. Call it as
        /// StreamReaderHelper.ReadByte(stream).
        /// </summary>
        public static byte ReadByte(Stream stream)
        {
            int value = stream.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException();
            }
            return (byte)value;
        }

        /// <summary>
        /// Reads exactly count bytes.
        /// </summary>
        public static byte[] ReadByteArray(this Stream stream, int count)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    throw new EndOfStreamException(string.Format("Stream ended after {0} of {1} bytes.", offset, count));
                }
                offset += read;
            }
            return buffer;
        }
    }
}
