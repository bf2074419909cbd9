/*
 * Defines two immutable carriers. SocketPackage pairs a raw captured package with its Wi-Fi flag
 * for the queue, and SocketMessage is the decoded form passed to processors.
 */
using SimpleHttpServer;
using PackageInfo = CalraRio.Core.Capture.Sockets.PackageInfo;
using GarroTra.Core.Model;

namespace GarroTra.Core.MessageDispatch
{
    public struct SocketMessage
    {
        public SocketMessage(BodyTypes bodyType, byte[] body, byte[] id, byte[] extension, bool isFromWIFI, long timeStamp)
        {
            // Assigning default first sets every backing field, which older C# rules require
            // before a struct constructor may assign auto-properties.
            this = default(SocketMessage);
            BodyType = bodyType;
            Body = body;
            ID = id;
            Extension = extension;
            IsFromWIFI = isFromWIFI;
            TimeStamp = timeStamp;
        }

        public BodyTypes BodyType { get; }
        public byte[] Body { get; }
        public byte[] ID { get; }
        public byte[] Extension { get; }
        public bool IsFromWIFI { get; }
        public long TimeStamp { get; }
    }

    public struct SocketPackage
    {
        public SocketPackage(PackageInfo package, bool isFromWIFI)
        {
            this = default(SocketPackage);
            Package = package;
            IsFromWIFI = isFromWIFI;
        }

        public PackageInfo Package { get; }
        public bool IsFromWIFI { get; }
    }
}
