using System;
using System.Collections.Generic;
using System.IO;

namespace SimpleHttpServer.Models
{
    /// <summary>
    /// What a handler answers. The body is ContentStream when it is set (the server copies it and
    /// then disposes it), otherwise Content encoded as UTF-8. The server adds Content-Type and
    /// Content-Length only when Headers lacks them.
    /// </summary>
    public class HttpResponse
    {
        private string _reasonPhrase;

        public HttpResponse(string content)
        {
            Content = content;
            StatusCode = "200";
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            WriteDelay = TimeSpan.Zero;
        }

        public string Content { get; set; }

        /// <summary>
        /// The numeric status code as text, for example "200".
        /// </summary>
        public string StatusCode { get; set; }

        /// <summary>
        /// When left unset it follows from StatusCode ("OK" for "200", "Not Found" for "404", ...).
        /// </summary>
        public string ReasonPhrase
        {
            get
            {
                if (!string.IsNullOrEmpty(_reasonPhrase))
                {
                    return _reasonPhrase;
                }
                return GetDefaultReasonPhrase(StatusCode);
            }
            set
            {
                _reasonPhrase = value;
            }
        }

        /// <summary>
        /// Initially empty, never null.
        /// </summary>
        public Dictionary<string, string> Headers { get; }

        public Stream ContentStream { get; set; }

        /// <summary>
        /// How long the server keeps the connection open after the response has been flushed,
        /// before it closes it.
        /// </summary>
        public TimeSpan WriteDelay { get; set; }

        public static string GetDefaultReasonPhrase(string statusCode)
        {
            int code;
            if (!int.TryParse(statusCode, out code))
            {
                return "OK";
            }
            switch (code)
            {
                case 100: return "Continue";
                case 200: return "OK";
                case 201: return "Created";
                case 204: return "No Content";
                case 206: return "Partial Content";
                case 301: return "Moved Permanently";
                case 302: return "Found";
                case 304: return "Not Modified";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 408: return "Request Timeout";
                case 413: return "Payload Too Large";
                case 416: return "Range Not Satisfiable";
                case 500: return "Internal Server Error";
                case 501: return "Not Implemented";
                case 503: return "Service Unavailable";
                default: return code < 400 ? "OK" : "Error";
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", StatusCode, ReasonPhrase);
        }
    }
}
