using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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
    /// A small HTTP/1.1 server on a TcpListener. Each connection runs on its own background
    /// thread. The first line of a connection decides what it is: a mirror greeting
    /// ("ScreenMirror:..." or "AppAudioMirror:...") hands the connection to
    /// MirrorSocketServer; anything else is read as an HTTP request. A connection carries one
    /// request, or more when the handler's response says "Connection: keep-alive" and the client
    /// did not ask to close.
    /// </summary>
    public class HttpServer
    {
        private const int MaxLineLength = 64 * 1024;
        private const int MaxHeaderCount = 200;
        private const int RequestTimeoutMs = 60 * 1000;
        private const int KeepAliveIdleTimeoutMs = 15 * 1000;
        private const int ResponseSendTimeoutMs = 120 * 1000;
        private const int MirrorSendTimeoutMs = 10 * 1000;
        private const int CopyBufferSize = 81920;

        private static readonly Log _log = new Log("HttpServer");
        private static readonly Encoding _utf8 = new UTF8Encoding(false);
        private static readonly ConcurrentDictionary<string, Regex> _regexCache = new ConcurrentDictionary<string, Regex>();

        private readonly int _port;
        private readonly List<Route> _routes;
        private readonly object _listenerLock = new object();
        private readonly HashSet<TcpClient> _connections = new HashSet<TcpClient>();
        private TcpListener _listener;
        private volatile bool _isActive;

        public HttpServer(int port, List<Route> routes)
        {
            _port = port;
            _routes = routes ?? new List<Route>();
            RunningPort = -1;
        }

        #region properties

        /// <summary>
        /// The port the server is bound to, or -1 when it is not bound.
        /// </summary>
        public int RunningPort { get; private set; }

        /// <summary>
        /// True from a successful UpdatePort until Stop.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
        }

        public bool IsMirroring { get; set; }

        #endregion

        #region API

        /// <summary>
        /// Binds to the first free port from the one given to the constructor upwards, on every
        /// local address, and returns it; -1 when none could be bound. Port 0 lets the system
        /// choose. A previous binding of this server is released first.
        /// </summary>
        public int UpdatePort()
        {
            lock (_listenerLock)
            {
                stopListener();

                int first = Math.Max(0, _port);
                int last = first == 0 ? 0 : IPEndPoint.MaxPort;
                for (int port = first; port <= last; port++)
                {
                    TcpListener listener = new TcpListener(IPAddress.Any, port);
                    try
                    {
                        try
                        {
                            listener.ExclusiveAddressUse = true;
                        }
                        catch (Exception)
                        {
                            // Not every platform has the option; binding still fails on a port in use.
                        }
                        listener.Start();
                    }
                    catch (SocketException ex)
                    {
                        _log.I("port {0} is not free: {1}", port, ex.SocketErrorCode);
                        try
                        {
                            listener.Stop();
                        }
                        catch (Exception)
                        {
                        }
                        continue;
                    }

                    _listener = listener;
                    RunningPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                    _isActive = true;
                    _log.I("http server bound to port {0}", RunningPort);
                    return RunningPort;
                }

                RunningPort = -1;
                _isActive = false;
                _log.W("no free port from {0}", first);
                return -1;
            }
        }

        /// <summary>
        /// Accepts connections until Stop; blocks the calling thread. Binds first when
        /// UpdatePort has not been called.
        /// </summary>
        public void Listen()
        {
            lock (_listenerLock)
            {
                if (_listener == null)
                {
                    UpdatePort();
                }
            }

            while (_isActive)
            {
                TcpListener listener = _listener;
                if (listener == null)
                {
                    break;
                }

                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception ex)
                {
                    if (!_isActive)
                    {
                        break;
                    }
                    if (listener != _listener)
                    {
                        // UpdatePort replaced the listener: go on with the new one.
                        continue;
                    }
                    _log.W("accept failed: {0}", ex.Message);
                    Thread.Sleep(100);
                    continue;
                }

                lock (_connections)
                {
                    _connections.Add(client);
                }
                new Thread(() => handleConnection(client))
                {
                    Name = "http connection, port:" + RunningPort,
                    IsBackground = true
                }.Start();
            }
            _log.I("http server stopped listening");
        }

        /// <summary>
        /// Stops accepting, closes the connections this server accepted (mirror connections
        /// included) and sets RunningPort to -1.
        /// </summary>
        public void Stop()
        {
            lock (_listenerLock)
            {
                _isActive = false;
                stopListener();
                RunningPort = -1;
            }

            List<TcpClient> connections;
            lock (_connections)
            {
                connections = _connections.ToList();
                _connections.Clear();
            }
            foreach (TcpClient connection in connections)
            {
                try
                {
                    connection.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region connection

        private void stopListener()
        {
            if (_listener == null)
            {
                return;
            }
            try
            {
                _listener.Stop();
            }
            catch (Exception ex)
            {
                _log.W("stop listener: {0}", ex.Message);
            }
            _listener = null;
        }

        private void handleConnection(TcpClient client)
        {
            try
            {
                client.NoDelay = true;
                NetworkStream networkStream = client.GetStream();
                // Reads go through a buffer, writes straight to the network stream.
                Stream reader = new BufferedStream(networkStream, 8192);

                client.ReceiveTimeout = RequestTimeoutMs;
                string line = readLine(reader);
                while (line != null && line.Length == 0)
                {
                    line = readLine(reader);
                }
                if (line == null)
                {
                    return;
                }

                if (MirrorSocketServer.IsGreeting(line))
                {
                    client.ReceiveTimeout = 0;
                    client.SendTimeout = MirrorSendTimeoutMs;
                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    MirrorSocketServer.Instance.Serve(client, reader, line.Trim());
                    return;
                }

                client.SendTimeout = ResponseSendTimeoutMs;
                while (line != null)
                {
                    if (!handleRequest(line, reader, networkStream))
                    {
                        break;
                    }
                    client.ReceiveTimeout = KeepAliveIdleTimeoutMs;
                    line = readLine(reader);
                    while (line != null && line.Length == 0)
                    {
                        line = readLine(reader);
                    }
                    client.ReceiveTimeout = RequestTimeoutMs;
                }
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
                {
                    // The peer went away or stayed silent too long.
                }
                else
                {
                    _log.E(ex);
                }
            }
            finally
            {
                lock (_connections)
                {
                    _connections.Remove(client);
                }
                try
                {
                    client.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads the rest of one request after its request line, answers it, and returns true
        /// when the connection stays open for another request.
        /// </summary>
        private bool handleRequest(string requestLine, Stream reader, Stream writer)
        {
            HttpRequest request = null;
            try
            {
                string[] parts = requestLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || parts.Length > 3)
                {
                    writeResponse(writer, null, createErrorResponse("400", "Bad request line"), false);
                    return false;
                }

                request = new HttpRequest
                {
                    Method = parts[0],
                    Url = normalizeTarget(parts[1]),
                };
                string version = parts.Length == 3 ? parts[2] : "HTTP/1.0";

                if (!readHeaders(reader, request.Headers))
                {
                    writeResponse(writer, request, createErrorResponse("400", "Bad request headers"), false);
                    return false;
                }

                string expect;
                if (request.Headers.TryGetValue("Expect", out expect)
                    && expect.IndexOf("100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    byte[] continueBytes = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    writer.Write(continueBytes, 0, continueBytes.Length);
                    writer.Flush();
                }

                try
                {
                    request.Stream = readBody(reader, request.Headers);
                }
                catch (InvalidDataException ex)
                {
                    writeResponse(writer, request, createErrorResponse("400", ex.Message), false);
                    return false;
                }

                HttpResponse response = route(request);

                bool clientKeepAlive = isClientKeepAlive(version, request.Headers);
                bool keepAlive = writeResponse(writer, request, response, clientKeepAlive);

                if (!keepAlive && response.WriteDelay > TimeSpan.Zero)
                {
                    Thread.Sleep(response.WriteDelay);
                }
                return keepAlive;
            }
            finally
            {
                if (request != null && request.Stream != null)
                {
                    try
                    {
                        request.Stream.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion

        #region routing

        /// <summary>
        /// The first route whose Method equals the request method and whose UrlRegex matches the
        /// target answers; 404 when none does, 500 when the handler throws or returns null.
        /// </summary>
        private HttpResponse route(HttpRequest request)
        {
            Route[] routes;
            lock (_routes)
            {
                routes = _routes.ToArray();
            }

            foreach (Route route in routes)
            {
                if (route == null || route.UrlRegex == null || route.Callable == null)
                {
                    continue;
                }
                if (!string.Equals(route.Method, request.Method, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                Regex regex = _regexCache.GetOrAdd(route.UrlRegex, pattern => new Regex(pattern, RegexOptions.Compiled));
                Match match = regex.Match(request.Url);
                if (!match.Success)
                {
                    continue;
                }

                request.Path = match.Groups.Count > 1 && match.Groups[1].Success ? match.Groups[1].Value : request.Url;
                HttpResponse response;
                try
                {
                    response = route.Callable(request);
                }
                catch (Exception ex)
                {
                    _log.E(ex);
                    return createErrorResponse("500", ex.Message);
                }
                if (response == null)
                {
                    _log.W("{0} returned no response for {1}", route.Name, request);
                    return createErrorResponse("500", "No response");
                }
                _log.I("{0} -> {1} ({2})", request, response.StatusCode, route.Name);
                return response;
            }

            _log.I("{0} -> 404", request);
            return createErrorResponse("404", "Not Found");
        }

        private static HttpResponse createErrorResponse(string statusCode, string message)
        {
            var response = new HttpResponse(message ?? string.Empty)
            {
                StatusCode = statusCode,
            };
            response.Headers["Content-Type"] = "text/plain; charset=utf-8";
            return response;
        }

        #endregion

        #region reading

        /// <summary>
        /// An absolute-form target ("http://host:port/path?query") becomes its path and query.
        /// </summary>
        private static string normalizeTarget(string target)
        {
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                Uri uri;
                if (Uri.TryCreate(target, UriKind.Absolute, out uri))
                {
                    return uri.PathAndQuery;
                }
            }
            return target;
        }

        /// <summary>
        /// Reads one line ended by LF (a CR before it is dropped), decoded as UTF-8. Null at the
        /// end of the stream when nothing was read.
        /// </summary>
        private static string readLine(Stream stream)
        {
            var bytes = new MemoryStream();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    if (bytes.Length == 0)
                    {
                        return null;
                    }
                    break;
                }
                if (b == '\n')
                {
                    break;
                }
                if (bytes.Length >= MaxLineLength)
                {
                    throw new InvalidDataException("Line too long");
                }
                bytes.WriteByte((byte)b);
            }
            byte[] data = bytes.ToArray();
            int length = data.Length;
            if (length > 0 && data[length - 1] == '\r')
            {
                length--;
            }
            return _utf8.GetString(data, 0, length);
        }

        private static bool readHeaders(Stream reader, Dictionary<string, string> headers)
        {
            for (int count = 0; ; count++)
            {
                string line = readLine(reader);
                if (line == null)
                {
                    throw new EndOfStreamException("Connection closed inside the headers");
                }
                if (line.Length == 0)
                {
                    return true;
                }
                if (count >= MaxHeaderCount)
                {
                    return false;
                }
                int colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                string existing;
                if (headers.TryGetValue(name, out existing))
                {
                    headers[name] = existing + ", " + value;
                }
                else
                {
                    headers[name] = value;
                }
            }
        }

        /// <summary>
        /// Reads the body, by Content-Length or chunked, into a stream positioned at its start;
        /// an empty stream when there is none.
        /// </summary>
        private static Stream readBody(Stream reader, Dictionary<string, string> headers)
        {
            string transferEncoding;
            if (headers.TryGetValue("Transfer-Encoding", out transferEncoding)
                && transferEncoding.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return readChunkedBody(reader);
            }

            long length = 0;
            string contentLength;
            if (headers.TryGetValue("Content-Length", out contentLength))
            {
                if (!long.TryParse(contentLength.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out length))
                {
                    throw new InvalidDataException("Bad Content-Length");
                }
            }

            var body = new RequestBodyBuffer(length);
            try
            {
                copyBytes(reader, body, length);
                return body.Finish();
            }
            catch
            {
                body.Discard();
                throw;
            }
        }

        private static Stream readChunkedBody(Stream reader)
        {
            var body = new RequestBodyBuffer(0);
            try
            {
                while (true)
                {
                    string sizeLine = readLine(reader);
                    if (sizeLine == null)
                    {
                        throw new EndOfStreamException("Connection closed inside a chunked body");
                    }
                    int semicolon = sizeLine.IndexOf(';');
                    if (semicolon >= 0)
                    {
                        sizeLine = sizeLine.Substring(0, semicolon);
                    }
                    long size;
                    if (!long.TryParse(sizeLine.Trim(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out size) || size < 0)
                    {
                        throw new InvalidDataException("Bad chunk size");
                    }
                    if (size == 0)
                    {
                        // Trailers, up to the empty line.
                        string trailer;
                        do
                        {
                            trailer = readLine(reader);
                        }
                        while (!string.IsNullOrEmpty(trailer));
                        return body.Finish();
                    }
                    copyBytes(reader, body, size);
                    readLine(reader);
                }
            }
            catch
            {
                body.Discard();
                throw;
            }
        }

        private static void copyBytes(Stream reader, RequestBodyBuffer body, long count)
        {
            byte[] buffer = new byte[(int)Math.Min(CopyBufferSize, Math.Max(count, 1))];
            long remaining = count;
            while (remaining > 0)
            {
                int read = reader.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
                if (read <= 0)
                {
                    throw new EndOfStreamException("Connection closed inside the body");
                }
                body.Write(buffer, 0, read);
                remaining -= read;
            }
        }

        private static bool isClientKeepAlive(string version, Dictionary<string, string> headers)
        {
            string connection;
            headers.TryGetValue("Connection", out connection);
            if (string.Equals(version, "HTTP/1.0", StringComparison.OrdinalIgnoreCase))
            {
                return connection != null && connection.IndexOf("keep-alive", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return connection == null || connection.IndexOf("close", StringComparison.OrdinalIgnoreCase) < 0;
        }

        #endregion

        #region writing

        /// <summary>
        /// Writes the status line, the handler's headers (plus Content-Type, Content-Length and
        /// Connection when they are missing) and the body; the body stream is disposed. Returns
        /// true when the connection stays open: the client allows it, the response itself says
        /// "Connection: keep-alive" and its length is known.
        /// </summary>
        private static bool writeResponse(Stream writer, HttpRequest request, HttpResponse response, bool clientKeepAlive)
        {
            Stream body = null;
            try
            {
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, string> header in response.Headers)
                {
                    if (!string.IsNullOrEmpty(header.Key))
                    {
                        headers[header.Key] = header.Value ?? string.Empty;
                    }
                }

                long? length;
                if (response.ContentStream != null)
                {
                    body = response.ContentStream;
                    length = body.CanSeek ? body.Length - body.Position : (long?)null;
                    if (!headers.ContainsKey("Content-Type"))
                    {
                        headers["Content-Type"] = "application/octet-stream";
                    }
                }
                else
                {
                    byte[] bytes = _utf8.GetBytes(response.Content ?? string.Empty);
                    body = new MemoryStream(bytes);
                    length = bytes.Length;
                    if (!headers.ContainsKey("Content-Type"))
                    {
                        headers["Content-Type"] = guessTextContentType(response.Content);
                    }
                }

                bool keepAlive = clientKeepAlive;
                string connection;
                if (!headers.TryGetValue("Connection", out connection)
                    || connection.IndexOf("keep-alive", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    keepAlive = false;
                }
                if (!headers.ContainsKey("Content-Length"))
                {
                    if (length.HasValue)
                    {
                        headers["Content-Length"] = length.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // The body then ends where the connection ends.
                        keepAlive = false;
                    }
                }
                if (!keepAlive)
                {
                    headers["Connection"] = "close";
                }

                string statusCode = string.IsNullOrEmpty(response.StatusCode) ? "200" : response.StatusCode;
                var head = new StringBuilder();
                head.Append("HTTP/1.1 ").Append(statusCode).Append(' ').Append(clean(response.ReasonPhrase)).Append("\r\n");
                foreach (KeyValuePair<string, string> header in headers)
                {
                    head.Append(clean(header.Key)).Append(": ").Append(clean(header.Value)).Append("\r\n");
                }
                head.Append("\r\n");
                byte[] headBytes = _utf8.GetBytes(head.ToString());
                writer.Write(headBytes, 0, headBytes.Length);

                bool isHead = request != null && string.Equals(request.Method, "HEAD", StringComparison.OrdinalIgnoreCase);
                if (!isHead)
                {
                    byte[] buffer = new byte[CopyBufferSize];
                    int read;
                    while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, read);
                    }
                }
                writer.Flush();
                return keepAlive;
            }
            finally
            {
                if (body != null)
                {
                    try
                    {
                        body.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private static string guessTextContentType(string content)
        {
            string trimmed = content == null ? string.Empty : content.TrimStart();
            if (trimmed.StartsWith("{", StringComparison.Ordinal) || trimmed.StartsWith("[", StringComparison.Ordinal))
            {
                return "application/json; charset=utf-8";
            }
            if (trimmed.StartsWith("<", StringComparison.Ordinal))
            {
                return "text/xml; charset=utf-8";
            }
            return "text/plain; charset=utf-8";
        }

        /// <summary>
        /// Line breaks inside a header would end it early.
        /// </summary>
        private static string clean(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            return value.Replace('\r', ' ').Replace('\n', ' ');
        }

        #endregion
    }
}
