/*
 * Declares callback signatures for incoming socket packages and connection status changes.
 */
using SimpleHttpServer;

namespace GarroTra.Core.Remote
{
    public delegate void SocketPackageArrivedEventHandler(PackageInfo data);
    public delegate void SocketStatusChangeEventHandler(bool isOK);
}
