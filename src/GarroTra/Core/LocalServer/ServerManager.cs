/*
 * Runs the local HTTP endpoint: a fixed table of routes, each pairing a URL regex and a method
 * with a handler, and a shared list of running servers. Start registers the routes in
 * _route_config and calls AddHttpServer. AddHttpServer builds a server on the default port, takes
 * its port from UpdatePort, stores it in the list and runs Listen on a background thread. Access
 * to the list locks on the list itself. ClearHttpServerList prunes inactive servers and raises
 * OnHttpServerListUpdated. RunningPort and GetUnusedHttpServerPort report the port of the first
 * server not used for mirroring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using SimpleHttpServer;
using SimpleHttpServer.Models;
using GarroTra.Core.Model;
using GarroTra.Utilities;


namespace GarroTra.Core.LocalServer
{
	public static partial class ServerManager
	{
		#region variables

		private static Log _log = new Log("ServerManager", Log4netWrapper);
		/// <summary>
		/// Recreates the list if it is null, but the other members lock on _httpServerList directly
		/// and so rely on the field initializer having set it.
		/// </summary>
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

		private static List<HttpServer> _httpServerList = new List<HttpServer>();

		private static List<Route> _route_config = new List<Route>();

		private static int _defaultPort = ConstantValues.DefaultTVPort;
		#endregion //variables


		#region http
		/// <summary>
		/// Each handler object is created once, when the class initializes, and that one instance
		/// serves every request on its route.
		/// </summary>
		private static Route _routeHello = new Route
		{
			Name = "Hello",
			UrlRegex = @"^/$",
			Method = "GET",
			Callable = (new HelloRouteHandler()).Handle
		};

		/// <summary>
		/// Matches a request with an empty path, alongside the root path matched by _routeHello.
		/// </summary>
		private static Route _routeHello2 = new Route
		{
			Name = "Hello2",
			UrlRegex = @"^$",
			Method = "GET",
			Callable = (new HelloRouteHandler()).Handle
		};
		//upload file
		private static Route _routeUpload = new Route
		{
			Name = "upload",
			UrlRegex = @"^/file/upload/(.*)$",
			Method = "POST",
			Callable = (new UploadRouteHandler()).Handle
		};

		/// <summary>
		/// No end anchor, so this matches any path starting with /file/download; the POST routes
		/// for /file/download_list and /file/download share that prefix and differ from it by
		/// method.
		/// </summary>
		private static Route _routeDownload = new Route
		{
			Name = "download",
			UrlRegex = @"^/file/download(.*)$",
			Method = "GET",
			Callable = (new DownloadRouteHandler()).Handle
		};

		private static Route _routeThumbnail = new Route
		{
			Name = "thumbnail",
			UrlRegex = @"^/api/v1/thumbnail(.*)$",
			Method = "GET",
			Callable = (new ThumbnailRouteHandler()).Handle
		};

		private static Route _routeLaunch = new Route
		{
			Name = "launch",
			UrlRegex = @"^/launch$",
			Method = "GET",
			Callable = LaunchRouteHandler.Handle
		};

		private static Route _routeSSDPDevice = new Route
		{
			Name = "ssdp",
			UrlRegex = @"^/ssdp",
			Method = "GET",
			Callable = (new SSDPDeviceRouteHandler()).Handle
		};

		private static Route _serviceDescriptor = new Route
		{
			Name = "ServcieDesc",
			UrlRegex = @"^/servicedesc",
			Method = "GET",
			Callable = (new SSDPServiceDescHandler()).Handle
		};

		private static Route _fileTransfer = new Route
		{
			Name = "tansfer",
			UrlRegex = @"^/transfer",
			Method = "GET",
			Callable = (new FileTransferRouteHandler()).Handle
		};

		private static Route _serviceFileTransfer = new Route
		{
			Name = "ServcieFileTransfer",
			UrlRegex = @"^/filetransfer",
			Method = "GET",
			Callable = (new ServiceFileTransferHandler()).Handle
		};

		private static Route _serviceFileSend = new Route
		{
			Name = "DownloadList",
			UrlRegex = @"^/file/download_list",
			Method = "POST",
			Callable = (new DownloadFileListRouteHandler()).Handle
		};

		private static Route _routeFileSend = new Route
		{
			Name = "DownloadFile",
			UrlRegex = @"^/file/download$",
			Method = "POST",
			Callable = (new DownloadFileRouteHandler()).Handle
		};

		private static Route _routeEvent = new Route
		{
			Name = "Event",
			UrlRegex = @"^/event",
			Method = "GET",
			Callable = (new EventRouteHandler()).Handle
		};


		private static Route _routeControl = new Route
		{
			Name = "Control",
			UrlRegex = @"^/control",
			Method = "POST",
			Callable = (new ControlRouteHandler()).Handle
		};

		private static Route _routeFileTranferControl = new Route
		{
			Name = "FileTransferControl",
			UrlRegex = @"^/fileTransferControl",
			Method = "POST",
			Callable = (new FileTransferControlRouteHandler()).Handle
		};

		/// <summary>
		/// Same ^/$ pattern as _routeHello, so requests to the root path reach one handler or the
		/// other only by method: GET or POST.
		/// </summary>
		private static Route _routeQRCodeScanControl = new Route
		{
			Name = "QRCodeScanControl",
			UrlRegex = @"^/$",
			Method = "POST",
			Callable = (new QRCodeScanControlRouteHandler()).Handle
		};

		private static Route _routefenneRelServer = new Route
		{
			Name = "fenneRel",
			UrlRegex = @"^/fenneRelServer",
			Method = "GET",
			Callable = (new _fenneRelServerRouteHandler()).Handle
		};

		private static Route _fenneRelServiceDescriptor = new Route
		{
			Name = "fenneRelServcieDesc",
			UrlRegex = @"^/fenneRelDesc",
			Method = "GET",
			Callable = (new _fenneRelServiceDescHandler()).Handle
		};

		private static Route _routefenneRelControl = new Route
		{
			Name = "fenneRelControl",
			UrlRegex = @"^/fenneRelControl",
			Method = "POST",
			Callable = (new _fenneRelControlRouteHandler()).Handle
		};

		private static Route _routefenneRelPair = new Route
		{
			Name = "fenneRelPair",
			UrlRegex = @"^/pair",
			Method = "GET",
			Callable = (new _fenneRelPairRouteHandler()).Handle
		};
		#endregion //http

		#region macro

		/// <summary>
		/// Computed on every read rather than stored: the port of the first non-mirroring server,
		/// or -1 when there is none.
		/// </summary>
		public static int RunningPort
        {
            get
            {                
                return GetUnusedHttpServerPort();
            }
        }

		#endregion //macro

		#region Log4netWrapper

		private static Log4netWrapper _log4netWrapper;
		/// <summary>
		/// Created on first read under the name Main; _log's initializer reads it while the class
		/// initializes, and handler classes reach it through their own Log fields.
		/// </summary>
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

		#endregion

		#region API

		/// <summary>
		/// Routes are appended on each call, so a second call registers every route again; they
		/// must be in place before AddHttpServer hands _route_config to the server.
		/// </summary>
		public static void Start()
		{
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

			//create server share file
			_route_config.Add(_serviceFileSend);
			_route_config.Add(_routeFileSend);

			AddHttpServer();
		}

		public static void AddHttpServer()
		{
			try
			{
				_log.I(string.Format("start http server. try listen in port:{0}", _defaultPort));
				HttpServer httpServer = new HttpServer(_defaultPort, _route_config);
				int port = 0;
				lock (_httpServerList)
				{
					// The port comes from UpdatePort while the lock is held; it is used only to
					// name the listener thread. Inactive servers are pruned before the new one is
					// added.
					port = httpServer.UpdatePort();
					ClearHttpServerList();
					_httpServerList.Add(httpServer);
				}
				// A background thread keeps Listen from blocking the caller and does not keep the
				// process alive at exit.
				new Thread(httpServer.Listen)
				{
					Name = string.Format("http server,port:{0},instance:{1}", port, MultiInstanceDetector.Instance.Index),
					IsBackground = true
				}.Start();
			}
			catch (Exception ex)
			{
				// Any failure while creating or starting the server is logged and swallowed; a
				// failure before the Add leaves the list unchanged.
				_log.E(ex);
			}

		}

		/// <summary>
		/// The URL is tested against every route regex regardless of method; the event is raised
		/// only when exactly one route matches and that route is _routeDownload.
		/// </summary>
		private static void _httpServer_ResponseBodyProgressChanged(string url, Dictionary<string, string> header, long length, long position, int currentBlockSize)
		{
			List<Route> routes = _route_config.Where(x => Regex.Match(url, x.UrlRegex).Success).ToList();
			if (!routes.Any())
			{
				return;
			}
			Route route = routes.SingleOrDefault();
			if (route == _routeDownload)
			{
				ResponseBodyProgressChanged?.Invoke(url, header, length, position, currentBlockSize);
			}
		}

		/// <summary>
		/// Stops each server, then leaves removal to ClearHttpServerList, which drops entries whose
		/// IsActive is false only when two or more are listed.
		/// </summary>
		public static void StopAll()
		{
			lock (_httpServerList)
			{
				foreach (HttpServer httpServer in _httpServerList)
				{
					httpServer.Stop();
				}
				ClearHttpServerList();
			}
		}

        /// <summary>
        /// Does nothing with fewer than two entries, so a single server stays listed even when
        /// inactive. It takes no lock itself; its callers here call it inside
        /// lock(_httpServerList).
        /// </summary>
        public static void ClearHttpServerList()
        {
            if (_httpServerList == null || _httpServerList.Count < 2)
                return;
            _httpServerList.RemoveAll(o => o == null || o.IsActive == false);
            OnHttpServerListUpdated?.Invoke();
        }

        public delegate void HttpServerListUpdated();
        public static HttpServerListUpdated OnHttpServerListUpdated;

        public static int GetUnusedHttpServerPort()
        {
            lock (_httpServerList)
            {
                //filter all mirroing http server, first one is not mirroring used
                if (_httpServerList == null)
                    return -1;
                // List order decides: the first server whose IsMirroring is false supplies the
                // port.
                HttpServer avaliable = _httpServerList.Find(o => o.IsMirroring == false);
                if (avaliable == null)
                    return -1;
                else
                    return avaliable.RunningPort;
            }
        }
        #endregion

        #region event handler

        public static event ResponseProgressChangedEventHandle ResponseBodyProgressChanged;

        #endregion
    }
}
