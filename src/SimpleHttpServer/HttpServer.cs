using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using GarroTra.Utilities;
using SimpleHttpServer.Models;

namespace SimpleHttpServer
{
    /// <summary>
    /// A small HTTP server on a TcpListener: one request per connection, each connection on its
    /// own background thread. A connection whose first line is "ScreenMirror:..." or
    /// "AppAudioMirror:..." is handed to MirrorSocketServer instead.
    /// </summary>
    public class HttpServer
    {
        private static readonly Log _log = new Log("HttpServer");

        private readonly int _port;
        private readonly List<Route> _routes;
        private TcpListener _listener;

        public HttpServer(int port, List<Route> routes)
        {
            _port = port;
            _routes = routes;
            RunningPort = -1;
        }

        #region properties

        /// <summary>
        /// The port the server is bound to, or -1 when it is not bound.
        /// </summary>
        public int RunningPort { get; private set; }

        public bool IsActive { get; private set; }

        public bool IsMirroring { get; set; }

        #endregion

        #region API

        /// <summary>
        /// Binds to the first free port from the one given upwards (0 lets the system choose) and
        /// returns it; -1 when none is free.
        /// </summary>
        public int UpdatePort()
        {
            for (int port = _port; port <= IPEndPoint.MaxPort; port++)
            {
                var listener = new TcpListener(IPAddress.Any, port);
                try
                {
                    listener.Start();
                }
                catch (SocketException)
                {
                    continue;
                }
                _listener = listener;
                RunningPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                IsActive = true;
                _log.I("http server bound to port {0}", RunningPort);
                return RunningPort;
            }
            return -1;
        }

        /// <summary>
        /// Accepts connections until Stop; blocks the calling thread.
        /// </summary>
        public void Listen()
        {
            while (IsActive)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Stop closed the listener.
                    break;
                }
                new Thread(() => handleConnection(client)) { IsBackground = true }.Start();
            }
        }

        public void Stop()
        {
            IsActive = false;
            RunningPort = -1;
            _listener?.Stop();
        }

        #endregion

        private void handleConnection(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    string line = readLine(stream);
                    if (line.StartsWith("ScreenMirror:") || line.StartsWith("AppAudioMirror:"))
                    {
                        MirrorSocketServer.Instance.Serve(line, stream);
                    }
                    else
                    {
                        handleRequest(line, stream);
                    }
                }
                catch (Exception ex)
                {
                    _log.W("connection ended: {0}", ex.Message);
                }
            }
        }

        private void handleRequest(string requestLine, Stream stream)
        {
            string[] parts = requestLine.Split(' ');
            var request = new HttpRequest { Method = parts[0], Url = parts[1] };
            string line;
            while ((line = readLine(stream)).Length > 0)
            {
                int colon = line.IndexOf(':');
                request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }

            // curl sends "Expect: 100-continue" before a large body and waits a while for this.
            if (request.Headers.ContainsKey("Expect"))
            {
                write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            string length;
            request.Headers.TryGetValue("Content-Length", out length);
            request.Stream = new MemoryStream(stream.ReadByteArray(length == null ? 0 : int.Parse(length)));

            HttpResponse response = route(request);
            _log.I("{0} {1}: {2}", request.Method, request.Url, response.StatusCode);
            using (Stream body = response.ContentStream ?? new MemoryStream(Encoding.UTF8.GetBytes(response.Content ?? string.Empty)))
            {
                if (!response.Headers.ContainsKey("Content-Length"))
                {
                    response.Headers["Content-Length"] = body.Length.ToString();
                }
                response.Headers["Connection"] = "close";
                var head = new StringBuilder("HTTP/1.1 " + response.StatusCode + " " + response.ReasonPhrase + "\r\n");
                foreach (KeyValuePair<string, string> header in response.Headers)
                {
                    head.Append(header.Key + ": " + header.Value + "\r\n");
                }
                write(stream, head.Append("\r\n").ToString());
                body.CopyTo(stream);
            }
            Thread.Sleep(response.WriteDelay);
        }

        /// <summary>
        /// The first route whose Method and UrlRegex match answers, with Path set to the regex's
        /// first capture group (the whole target when it has none); 404 when none matches, 500
        /// when the handler throws.
        /// </summary>
        private HttpResponse route(HttpRequest request)
        {
            foreach (Route route in _routes)
            {
                Match match = Regex.Match(request.Url, route.UrlRegex);
                if (route.Method != request.Method || !match.Success)
                {
                    continue;
                }
                request.Path = match.Groups.Count > 1 ? match.Groups[1].Value : request.Url;
                try
                {
                    return route.Callable(request);
                }
                catch (Exception ex)
                {
                    _log.E(ex);
                    return new HttpResponse(ex.Message) { StatusCode = "500" };
                }
            }
            return new HttpResponse("Not Found") { StatusCode = "404" };
        }

        /// <summary>
        /// One line ended by LF, without its CR, decoded as UTF-8.
        /// </summary>
        private static string readLine(Stream stream)
        {
            var bytes = new MemoryStream();
            byte b;
            while ((b = StreamReaderHelper.ReadByte(stream)) != '\n')
            {
                bytes.WriteByte(b);
            }
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        private static void write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
