/*
 * Mirror session states. A default-initialized MirrorStatus reads as Connecting.
 */
namespace CalraRio.Core.Capture.Core
{
    public enum MirrorStatus
    {
        Connecting,
        Mirroring,
        Disconnected,
        Stopped,
    }
}
