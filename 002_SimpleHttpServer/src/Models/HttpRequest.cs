using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SimpleHttpServer.Models
{
    /// <summary>
    /// A parsed request. The body is buffered by the server before the handler runs, so Stream
    /// ends exactly at Content-Length, supports Length and may be disposed by the handler.
    /// </summary>
    public class HttpRequest
    {
        private string _content;
        private bool _isContentRead;

        public HttpRequest()
        {
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public string Method { get; set; }

        /// <summary>
        /// The request target as sent, path and query string, for example
        /// "/file/upload/chunk?upload_id=ID".
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The first capture group of the matched route's UrlRegex, or the whole target when the
        /// regex has no group.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Header names are compared without regard to case.
        /// </summary>
        public Dictionary<string, string> Headers { get; private set; }

        /// <summary>
        /// The body; empty when the request has none. Handlers read either Stream or Content.
        /// </summary>
        public Stream Stream { get; set; }

        /// <summary>
        /// The body decoded as UTF-8, read from Stream the first time it is asked for; an empty
        /// body gives an empty string.
        /// </summary>
        public string Content
        {
            get
            {
                if (!_isContentRead)
                {
                    _content = readContent();
                    _isContentRead = true;
                }
                return _content;
            }
            set
            {
                _content = value;
                _isContentRead = true;
            }
        }

        private string readContent()
        {
            if (Stream == null)
            {
                return string.Empty;
            }
            if (Stream.CanSeek)
            {
                Stream.Seek(0, SeekOrigin.Begin);
            }
            using (var ms = new MemoryStream())
            {
                Stream.CopyTo(ms);
                byte[] bytes = ms.ToArray();
                int offset = 0;
                if (bytes.Length >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF)
                {
                    offset = 3;
                }
                return Encoding.UTF8.GetString(bytes, offset, bytes.Length - offset);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", Method, Url);
        }
    }
}
