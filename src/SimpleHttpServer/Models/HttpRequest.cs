using System;
using System.Collections.Generic;
using System.IO;

namespace SimpleHttpServer.Models
{
    public class HttpRequest
    {
        public string Method { get; set; }

        /// <summary>
        /// The request target, path and query string, for example "/file/upload/chunk?upload_id=ID".
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The first capture group of the matched route's UrlRegex, or Url when it has none.
        /// </summary>
        public string Path { get; set; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The body, Content-Length bytes.
        /// </summary>
        public Stream Stream { get; set; }

        /// <summary>
        /// The body as UTF-8 text, read from the start of Stream.
        /// </summary>
        public string Content
        {
            get
            {
                Stream.Position = 0;
                return new StreamReader(Stream).ReadToEnd();
            }
        }
    }
}
