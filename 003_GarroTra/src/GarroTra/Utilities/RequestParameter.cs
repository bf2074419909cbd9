using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace GarroTra.Utilities
{
    /// <summary>
    /// One request for HttpHelperAsync.
    /// </summary>
    public class RequestParameter
    {
        public string Url { get; set; }

        /// <summary>
        /// The body; null for none.
        /// </summary>
        public HttpContent Content { get; set; }

        /// <summary>
        /// Leaves the request and reply out of the log, for bodies that hold secrets.
        /// </summary>
        public bool DisableLogging { get; set; }

        /// <summary>
        /// A Windows LCID such as 1033 (en-US), sent as Accept-Language; 0 sends none.
        /// </summary>
        public int AcceptLanguage { get; set; }

        /// <summary>
        /// Extra headers. Request headers and custom ones go on the request, content headers such
        /// as Content-Range on the body.
        /// </summary>
        public Dictionary<string, string> ContentHeaders { get; set; }

        /// <summary>
        /// Sent as the Authorization header when set.
        /// </summary>
        public AuthenticationHeaderValue Authentication { get; set; }
    }
}
