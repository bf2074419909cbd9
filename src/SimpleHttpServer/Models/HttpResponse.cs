using System;
using System.Collections.Generic;
using System.IO;

namespace SimpleHttpServer.Models
{
    /// <summary>
    /// What a handler answers. The body is ContentStream when it is set (the server copies it and
    /// then disposes it), otherwise Content encoded as UTF-8. The server adds Content-Length
    /// when Headers lacks it.
    /// </summary>
    public class HttpResponse
    {
        private string _reasonPhrase;

        public HttpResponse(string content)
        {
            Content = content;
            StatusCode = "200";
        }

        public string Content { get; set; }

        /// <summary>
        /// The numeric status code as text, for example "200".
        /// </summary>
        public string StatusCode { get; set; }

        /// <summary>
        /// When left unset, the name of the HttpStatusCode member of StatusCode ("NotFound").
        /// </summary>
        public string ReasonPhrase
        {
            get { return _reasonPhrase ?? ((HttpStatusCode)int.Parse(StatusCode)).ToString(); }
            set { _reasonPhrase = value; }
        }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public Stream ContentStream { get; set; }

        /// <summary>
        /// How long the server keeps the connection open after the response, before closing it.
        /// </summary>
        public TimeSpan WriteDelay { get; set; }
    }
}
