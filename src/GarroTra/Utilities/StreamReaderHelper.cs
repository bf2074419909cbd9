using System.IO;

namespace GarroTra.Utilities
{
    /// <summary>
    /// Reads the big-endian numbers DataSender writes; each read waits for all its bytes and
    /// throws EndOfStreamException when the stream ends first.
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
        /// Not an extension: Stream.ReadByte() would hide it.
        /// </summary>
        public static byte ReadByte(Stream stream)
        {
            return ReadByteArray(stream, 1)[0];
        }

        public static byte[] ReadByteArray(this Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                offset += read;
            }
            return buffer;
        }
    }
}
