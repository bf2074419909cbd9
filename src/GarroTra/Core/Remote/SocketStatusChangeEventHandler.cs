/*
 * Callback that reports a socket status change as a single success flag.
 */
namespace GarroTra.Core.Remote
{
    public delegate void SocketStatusChangeEventHandler(bool isOK);
}
