/*
 * Callback taking one PackageInfo. The alias pins that type to CalraRio.Core.Capture.Sockets.
 */
using SimpleHttpServer;
using PackageInfo = CalraRio.Core.Capture.Sockets.PackageInfo;

namespace GarroTra.Core.Remote
{
    public delegate void SocketPackageArrivedEventHandler(PackageInfo data);
}
