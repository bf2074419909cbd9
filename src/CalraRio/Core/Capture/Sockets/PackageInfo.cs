/*
 * Splits a raw received package into header fields and body. The layout is a communication version
 * byte, an extension version byte, a two-byte extension length, that many extension bytes, an
 * encryption-type byte, then the body up to the end.
 */
using System;
using System.Linq;


namespace CalraRio.Core.Capture.Sockets
{
    public class PackageInfo
    {
        public int TotalLength { get; set; }
        public byte SocketCommunicationVersion { get; set; }
        public byte ExtensionBlockVersion { get; set; }
        public byte[] Extension { get; set; }
        public byte EncryptType { get; set; }
        internal static PackageInfo Parse(byte[] allData)
        {
            if (allData == null || allData.Length < 5)
            {
                throw new ArgumentException("Package data is too short.", nameof(allData));
            }
            PackageInfo package = new PackageInfo();
            package.SocketCommunicationVersion = allData[0];
            package.ExtensionBlockVersion = allData[1];
            // The length is read by BitConverter in the machine's byte order. Example: with 10
            // bytes and a length of 3, the extension is at indexes 4 to 6, the encryption type at
            // 7 and the body is two bytes.
            var extLength = BitConverter.ToInt16(new byte[] { allData[2], allData[3] }, 0);
            // Requiring 4 + length to be a valid index guarantees the encryption byte exists; the
            // body may still be empty.
            if (extLength < 0 || 4 + extLength >= allData.Length)
            {
                throw new ArgumentException("Package extension length is out of range.", nameof(allData));
            }
            package.Extension = allData.Skip(4).Take(extLength).ToArray();
            package.EncryptType = allData[4 + extLength];
            package.Body = allData.Skip(4 + extLength + 1).ToArray();
            return package;
        }

        public byte[] Body { get; set; }

        public bool IsFromTCP { get; set; } = true;
    }
}
