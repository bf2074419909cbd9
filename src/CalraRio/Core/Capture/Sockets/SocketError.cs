/*
 * Socket error codes. Its five names match the first five of MirrorError, in the same order.
 */
namespace CalraRio.Core.Capture.Sockets
{
    public enum SocketError
    {
        Ok,
        Unknown,
        ClientNetworkDown,
        ServerClosed,
        ServerNetworkDown,
    }
}
