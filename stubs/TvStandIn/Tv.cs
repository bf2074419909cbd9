/*
 * A stand-in for a TV, written for this project; not a real device. Its HTTP server (the
 * program's SimpleHttpServer) serves the device description, the MirrorScreen SCPD and the
 * GetConnectionInfo answer built from its own settings, and answers the mirror's probe; the device is published by SSDP (the
 * Rssdp stand-in) until standard input ends or "quit" is typed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using Rssdp;
using Rssdp.Infrastructure;
using SimpleHttpServer;
using SimpleHttpServer.Models;

namespace TvStandIn
{
    public static class Tv
    {
        private const string MinPcVersion = "2.0.0.0";

        public static int Run(string name, int port, string folder, bool supportAudio, bool refuse)
        {
            var host = IPHelper.GetLocalIPStr();
            var routes = new List<Route>();
            var server = new HttpServer(port, routes);
            port = server.UpdatePort();
            if (port < 0)
            {
                Console.WriteLine("no free port");
                return 1;
            }

            var device = new SsdpRootDevice
            {
                CacheLifetime = TimeSpan.FromMinutes(1),
                FriendlyName = name,
                Manufacturer = "TvStandIn",
                ModelDescription = "TV",
                ModelName = "TvStandIn",
                ModelNumber = "1.0",
                DeviceType = UPNPSearchHelper.Back_SERVICE_NAME,
                Uuid = Guid.NewGuid().ToString(),
                Location = new Uri(string.Format("http://{0}:{1}/description", host, port)),
            };
            device.AddService(new SsdpService
            {
                Uuid = Guid.NewGuid().ToString(),
                ServiceType = UPNPSearchHelper.Back_SERVICE_NAME,
                ControlUrl = new Uri("/control", UriKind.Relative),
                ScpdUrl = new Uri("/servicedesc", UriKind.Relative),
            });

            routes.Add(new Route { Name = "description", UrlRegex = "^/description$", Method = "GET", Callable = request => new HttpResponse(device.ToDescriptionDocument()) { Headers = { { "Content-Type", "text/xml" } } } });
            routes.Add(new Route { Name = "servicedesc", UrlRegex = "^/servicedesc$", Method = "GET", Callable = new SSDPServiceDescHandler().Handle });
            routes.Add(new Route { Name = "probe", UrlRegex = "^/$", Method = "GET", Callable = request => new HttpResponse(name) });
            routes.Add(new Route { Name = "control", UrlRegex = "^/control$", Method = "POST", Callable = request => Control(host, port, name, device.Uuid) });

            TvMirror.Start(folder, supportAudio, refuse);
            new Thread(server.Listen) { Name = "TV http server", IsBackground = true }.Start();

            var publisher = new SsdpDevicePublisher(new SsdpCommunicationsServer(new SocketFactory(host)), NullLogger.Instance) { NotificationBroadcastInterval = TimeSpan.FromMinutes(1) };
            publisher.AddDevice(device);
            Console.WriteLine("TV \"{0}\" on {1}:{2}", name, host, port);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
            }
            publisher.Dispose();
            server.Stop();
            return 0;
        }

        /// <summary>
        /// GetConnectionInfo: the out arguments in the order of the MirrorScreen SCPD.
        /// </summary>
        private static HttpResponse Control(string host, int port, string name, string uuid)
        {
            XNamespace s = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace u = UPNPSearchHelper.SERVICE_IDENTIFIER;
            var answer = new XElement(s + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", s),
                new XAttribute(s + "encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/"),
                new XElement(s + "Body",
                    new XElement(u + "GetConnectionInfoResponse",
                        new XAttribute(XNamespace.Xmlns + "u", u),
                        new XElement("IPAddress", host),
                        new XElement("WiFiName", NetworkUtils.GetWiFiName()),
                        new XElement("Port", port),
                        new XElement("DeviceName", name),
                        new XElement("AppVersion", typeof(Tv).Assembly.GetName().Version),
                        new XElement("MinAppVersion", MinPcVersion),
                        new XElement("DeviceType", "TV"),
                        new XElement("TransferId", uuid))));
            return new HttpResponse(answer.ToString()) { Headers = { { "Content-Type", "text/xml;charset=utf-8" } } };
        }
    }
}
