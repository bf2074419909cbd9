using System;

namespace SimpleHttpServer.Models
{
    /// <summary>
    /// One entry of the route table: a request is handed to Callable when its method equals Method
    /// and its target (path and query string) matches the regular expression UrlRegex.
    /// </summary>
    public class Route
    {
        public string Name { get; set; }

        public string UrlRegex { get; set; }

        public string Method { get; set; }

        public Func<HttpRequest, HttpResponse> Callable { get; set; }
    }
}
