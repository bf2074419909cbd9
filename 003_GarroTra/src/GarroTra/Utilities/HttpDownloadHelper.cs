using System;
using System.IO;
using System.Net;
using System.Text;

namespace GarroTra.Utilities
{
    public static class HttpDownloadHelper
    {
        private static readonly Log _log = new Log("HttpDownloadHelper");

        /// <summary>
        /// GETs the URL and returns the body as UTF-8 text, or "" when the request fails, the
        /// status is not a success, or nothing comes back within timeoutMs. Callers use a
        /// non-empty result to tell that the host is reachable. With useProxy false the request
        /// goes straight to the host, which is what a LAN address needs.
        /// </summary>
        public static string Read(string url, bool useProxy, int timeoutMs)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = timeoutMs;
                request.ReadWriteTimeout = timeoutMs;
                if (!useProxy)
                {
                    request.Proxy = null;
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                _log.W("Read {0} failed: {1}", url, ex.Message);
                return string.Empty;
            }
        }
    }
}
