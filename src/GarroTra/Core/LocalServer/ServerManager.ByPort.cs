using SimpleHttpServer;

namespace GarroTra.Core.LocalServer
{
    /// <summary>
    /// From the port version of ServerManager, the members that ServerManager.cs does not have.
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

                var lServer = GetHttpServerByPort(port);
                if (lServer != null)
                {
                    lServer.Stop();
                }

                ClearHttpServerList();
            }
        }

        public static HttpServer GetHttpServerByPort(int port)
        {
            lock (_httpServerList)
            {
                var lServer = _httpServerList.Find(o => o.RunningPort == port);

                if (lServer == null || lServer.RunningPort == -1)
                {
                    _log.E($"GetHttpServer Error,Port:{port}");
                    return null;
                }
                return lServer;
            }
        }
    }
}
