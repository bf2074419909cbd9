using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using SimpleHttpServer;
using SimpleHttpServer.Models;
using SimpleHttpServer.RouteHandlers;
using System.IO;
using System.Threading;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using HRESULT = System.UInt32;

namespace GarroTra.Core.LocalServer
{
    public static class ServerManager
    {
        private static Log4netWrapper _log4netWrapper;
        public delegate void HttpServerListUpdated();
        public static HttpServerListUpdated OnHttpServerListUpdated;

        private static Log _log = new Log("ServerManager", Log4netWrapper);
        private static int _defaultPort = 18888;
        private static List<HttpServer> _httpServerList = new List<HttpServer>();


        public static List<HttpServer> HttpServerList
        {
            get
            {
                if (_httpServerList == null)
                {
                    _httpServerList = new List<HttpServer>();
                }
                return _httpServerList;
            }
        }

        public static int RunningPort => GetUnusedHttpServerPort();

        public static Log4netWrapper Log4netWrapper
        {
            get
            {
                if (_log4netWrapper == null)
                {
                    _log4netWrapper = Log4netWrapper.Create("Main");
                }
                return _log4netWrapper;
            }
        }

        #region Routes
        private static List<Route> _route_config = new List<Route>();



        private static Route _routeHello = new Route { Name = "Hello", UrlRegex = "^/$", Method = "GET", Callable = (new HelloRouteHandler()).Handle };
        private static Route _routeHello2 = new Route { Name = "Hello2", UrlRegex = @"^$", Method = "GET", Callable = (new HelloRouteHandler()).Handle };

        private static Route _routeUpload = new Route { Name = "upload", UrlRegex = @"^/file/upload/(.*)$", Method = "POST", Callable = (new UploadRouteHandler()).Handle };

        private static Route _routeDownload = new Route { Name = "download", UrlRegex = @"^/file/download(.*)$", Method = "GET", Callable = (new DownloadRouteHandler()).Handle };
        
        private static Route _routeThumbnail = new Route { Name = "thumbnail", UrlRegex = @"^/api/v1/thumbnail(.*)$", Method = "GET", Callable = (new ThumbnailRouteHandler()).Handle };
        
        private static Route _routeLaunch = new Route { Name = "launch", UrlRegex = @"^/launch$", Method = "GET", Callable = LaunchRouteHandler.Handle };
        
        private static Route _routeSSDPDevice = new Route { Name = "ssdp", UrlRegex = @"^/ssdp", Method = "GET", Callable = (new SSDPDeviceRouteHandler()).Handle };
        private static Route _serviceDescriptor = new Route { Name = "ServcieDesc", UrlRegex = @"^/servicedesc", Method = "GET", Callable = (new SSDPServiceDescHandler()).Handle };

        private static Route _fileTransfer = new Route { Name = "tansfer", UrlRegex = @"^/transfer", Method = "GET", Callable = (new FileTransferRouteHandler()).Handle };
        private static Route _serviceFileTransfer = new Route { Name = "ServcieFileTransfer", UrlRegex = @"^/filetransfer", Method = "GET", Callable = (new ServiceFileTransferHandler()).Handle };
        private static Route _serviceFileSend = new Route { Name = "DownloadList", UrlRegex = @"^/file/download_list", Method = "POST", Callable = (new DownloadFileListRouteHandler()).Handle };
        private static Route _routeFileSend = new Route { Name = "DownloadFile", UrlRegex = @"^/file/download$", Method = "POST", Callable = (new DownloadFileRouteHandler()).Handle };

        private static Route _routeEvent = new Route { Name = "Event", UrlRegex = @"^/event", Method = "GET", Callable = (new EventRouteHandler()).Handle };
        private static Route _routeControl = new Route { Name = "Control", UrlRegex = @"^/control", Method = "POST", Callable = (new ControlRouteHandler()).Handle };

        private static Route _routeFileTranferControl = new Route { Name = "FileTransferControl", UrlRegex = @"^/fileTransferControl", Method = "POST", Callable = (new FileTransferControlRouteHandler()).Handle };

        private static Route _routeQRCodeScanControl = new Route { Name = "QRCodeScanControl", UrlRegex = @"^/$", Method = "POST", Callable = (new QRCodeScanControlRouteHandler()).Handle };

        #region FENNEREL
        private static Route _routefenneRelServer = new Route { Name = "fenneRel", UrlRegex = @"^/fenneRelServer", Method = "GET", Callable = (new _fenneRelServerRouteHandler()).Handle };
        private static Route _fenneRelServiceDescriptor = new Route { Name = "fenneRelServcieDesc", UrlRegex = @"^/fenneRelDesc", Method = "GET", Callable = (new _fenneRelServiceDescHandler()).Handle };
        private static Route _routefenneRelControl = new Route { Name = "fenneRelControl", UrlRegex = @"^/fenneRelControl", Method = "POST", Callable = (new _fenneRelControlRouteHandler()).Handle };
        private static Route _routefenneRelPair = new Route { Name = "fenneRelPair", UrlRegex = @"^/pair", Method = "GET", Callable = (new _fenneRelPairRouteHandler()).Handle };
        #endregion
        #endregion


        public static void Start()
        {
            // Add Routes
            _route_config.Add(_routeHello);
            _route_config.Add(_routeHello2);
            _route_config.Add(_routeUpload);
            _route_config.Add(_routeDownload);
            _route_config.Add(_routeThumbnail);
            _route_config.Add(_routeLaunch);

            _route_config.Add(_routeSSDPDevice);
            _route_config.Add(_fileTransfer);
            _route_config.Add(_routeEvent);
            _route_config.Add(_routeControl);
            _route_config.Add(_serviceDescriptor);
            _route_config.Add(_serviceFileTransfer);
            _route_config.Add(_routeFileTranferControl);
            _route_config.Add(_routeQRCodeScanControl);
            _route_config.Add(_routefenneRelServer);
            _route_config.Add(_fenneRelServiceDescriptor);
            _route_config.Add(_routefenneRelControl);
            _route_config.Add(_routefenneRelPair);
            _route_config.Add(_serviceFileSend);
            _route_config.Add(_routeFileSend);
            MultiInstanceDetector.Instance.OnIndexChanged += AddHttpServer;
            MultiInstanceDetector.Instance.AddMirrorInstance();
        }

        public static void AddHttpServer()
        {
          
            try
            {
                HttpServer server = new HttpServer(_defaultPort, _route_config);
                int lPort;
                lock (_httpServerList)
                {
                    lPort = server.UpdatePort();
                    ClearHttpServerList();

                    _httpServerList.Add(server);
                }
                Thread serverThread = new Thread(new ThreadStart(server.Listen)) { Name = $"http server,port:{lPort},instance:{MultiInstanceDetector.Instance.Index}", IsBackground = true };
                serverThread.Start();

                var lMirrorServer = MirrorUDPServer.Instance;
                lMirrorServer.Start(lPort);

            }
            catch (Exception ex)
            {

                _log.E(ex);
            }

        }

        public static event ResponseProgressChangedEventHandle ResponseBodyProgressChanged;
        static void _httpServer_ResponseBodyProgressChanged(string url, Dictionary<string, string> header, long length, long position, int currentBlockSize)
        {
            var lRoutes = _route_config
                .Where(x => Regex.Match(url, x.UrlRegex).Success)
                .ToList();

            if ((!lRoutes.Any()))
                return;

            if (lRoutes.SingleOrDefault() == _routeDownload)
            {
                if (ResponseBodyProgressChanged != null)
                {
                    ResponseBodyProgressChanged(url, header, length, position, currentBlockSize);
                }
            }
        }

        public static void StopAll()
        {
            lock (_httpServerList)
            {
                if (_httpServerList == null || _httpServerList.Count < 2)
                {
                    return;
                }

                var lList = _httpServerList.FindAll(o => o.IsMirroring);
                foreach (var lItem in lList)
                {
                    lItem.Stop();
                }

                ClearHttpServerList();
            }
        }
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

        public static void ClearHttpServerList()
        {
            if (_httpServerList == null || _httpServerList.Count < 2)
            {
                return;
            }
            _httpServerList.RemoveAll(o => o == null || o.IsActive == false);
            if (OnHttpServerListUpdated != null)
            {
                OnHttpServerListUpdated();
            }
        }

        public static void ChangeHttpServerStatuts(int port, bool status)
        {
            try
            {
                lock (_httpServerList)
                {
                    var lServer = GetHttpServerByPort(port);
                    if (lServer != null)
                    {
                        if (status == false)
                        {
                            var lList = _httpServerList.FindAll(o => o.IsMirroring == false);
                            if (lList.Count > 0)
                            {
                                Stop(GetUnusedHttpServerPort());
                            }
                            lServer.Refresh();
                        }
                        else
                        {
                            lServer.IsMirroring = status;
                            MultiInstanceDetector.Instance.AddMirrorInstance();
                        }
                    }
                    else
                    {
                        _log.E($"ChangeHttpServerStatuts:No match httpserver,port:{port}");
                    }
                }
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
            finally
            {
                if (OnHttpServerListUpdated != null)
                {
                    OnHttpServerListUpdated();
                }
            }

        }

        public static int GetUnusedHttpServerPort()
        {
            lock (_httpServerList)
            {
                if (_httpServerList == null)
                {
                    return -1;
                }
                var lServer = _httpServerList.Find(o => o.IsMirroring == false);
                if (lServer == null)
                {
                    return -1;
                }
                return lServer.RunningPort;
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
