using System;
using System.IO;
using System.Net;

namespace GarroTra.Utilities
{
    public static class HttpDownloadHelper
    {
        /// <summary>
        /// The body of a GET, or "" when it fails: callers take a non-empty result as "the host is
        /// there".
        /// </summary>
        public static string Read(string url, bool useProxy, int timeoutMs)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = request.ReadWriteTimeout = timeoutMs;
                if (!useProxy)
                {
                    request.Proxy = null;
                }
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
