/*
 * Splits a received byte package into two version bytes, an extension block, an encryption-type
 * byte and a body. Only Parse fills it, and IsFromTCP defaults to true.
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
		public byte[] Body { get; set; }
		public bool IsFromTCP { get; set; } = true;

		internal static PackageInfo Parse(byte[] allData)
		{
			if (allData == null || allData.Length < 5)
				throw new ArgumentException("Package is too short", nameof(allData));
			PackageInfo ret = new PackageInfo();
			ret.SocketCommunicationVersion = allData[0];
			ret.ExtensionBlockVersion = allData[1];

			// Bytes 2 and 3 give the extension length in machine byte order. With a 10-byte
			// package and extLen 3, the extension is bytes 4 to 6, the encryption type is byte 7
			// and the body is bytes 8 and 9.
			short extLen = BitConverter.ToInt16(new byte[] { allData[2], allData[3] }, 0);
			// This check guarantees that the encryption byte exists; the body may still be empty.
			// For example, extLen 6 in a 10-byte package throws.
			if (extLen < 0 || 4 + extLen >= allData.Length)
				throw new ArgumentException("Extension length does not fit the package", nameof(allData));
			// 扩展块
			ret.Extension = allData.Skip(4).Take(extLen).ToArray();
			// 加密方式
			ret.EncryptType = (byte)allData[4 + extLen];
			// Body
			ret.Body = allData.Skip(4 + extLen + 1).ToArray();
			return ret;
		}
	}
}
