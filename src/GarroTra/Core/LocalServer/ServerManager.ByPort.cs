/*
 * Adds port-based lookup and shutdown to ServerManager, each done under the lock on the shared
 * server list. Stop does nothing unless the list holds at least two servers; otherwise it stops
 * the server on the given port and prunes inactive entries.
 */
using SimpleHttpServer;

namespace GarroTra.Core.LocalServer
{
    /// <summary>
    /// Stopping and finding an HTTP server by its port.
    /// </summary>
    public static partial class ServerManager
    {
        public static void Stop(int port)
        {
            lock (_httpServerList)
            {
                if (_httpServerList == null || _httpServerList.Count < 2)
                {
                    return;
                }

                var httpServer = GetHttpServerByPort(port);
                if (httpServer != null)
                {
                    httpServer.Stop();
                }

                ClearHttpServerList();
            }
        }

        public static HttpServer GetHttpServerByPort(int port)
        {
            lock (_httpServerList)
            {
                // A server whose RunningPort is -1 counts as not found; a miss is logged and gives
                // null.
                var httpServer = _httpServerList.Find(o => o.RunningPort == port);

                if (httpServer == null || httpServer.RunningPort == -1)
                {
                    _log.E($"GetHttpServer Error,Port:{port}");
                    return null;
                }
                return httpServer;
            }
        }
    }
}
