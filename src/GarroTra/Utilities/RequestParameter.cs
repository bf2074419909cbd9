using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace GarroTra.Utilities
{
    public class RequestParameter
    {
        public string Url { get; set; }

        public HttpContent Content { get; set; }

        /// <summary>
        /// Leaves the request and reply out of the log.
        /// </summary>
        public bool DisableLogging { get; set; }

        /// <summary>
        /// An LCID, sent as Accept-Language.
        /// </summary>
        public int AcceptLanguage { get; set; }

        /// <summary>
        /// Extra headers, on the request or, for content headers, on the body.
        /// </summary>
        public Dictionary<string, string> ContentHeaders { get; set; }

        public AuthenticationHeaderValue Authentication { get; set; }
    }
}
