/*
 * Error codes for a mirror session. Ok is the zero value, so an unset MirrorError reads as Ok.
 */
namespace CalraRio.Core.Capture.Core
{
    public enum MirrorError
    {
        Ok,
        Unknown,
        ClientNetworkDown,
        ServerClosed,
        ServerNetworkDown,
        NoPermission,
        UnsupportedOperation,
    }
}
