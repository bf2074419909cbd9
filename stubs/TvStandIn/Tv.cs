using System;
using System.Collections.Generic;
using SimpleHttpServer;
using SimpleHttpServer.Models;

namespace TvStandIn
{
    public static class Tv
    {
        public static int Run(string name, int port, string folder, bool supportAudio, bool refuse)
        {
            TvMirror.Start(folder, supportAudio, refuse);
            var server = new HttpServer(port, new List<Route> { new Route { Name = "probe", Method = "GET", UrlRegex = "^/$", Callable = request => new HttpResponse(name) } });
            Console.WriteLine("tv {0} on port {1}", name, server.UpdatePort());
            server.Listen();
            return 0;
        }
    }
}
