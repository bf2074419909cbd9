using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace GarroTra.Utilities
{
    /// <summary>
    /// HTTP calls to the web API. Each request is tried up to three times on network errors
    /// (RetryHandler) and logged (LogHandler) unless RequestParameter.DisableLogging is set.
    /// </summary>
    public static class HttpHelperAsync
    {
        private const int RetryTimes = 2;

        private static readonly Log _log = new Log("HttpHelperAsync");

        private static readonly HttpClient _loggedClient =
            new HttpClient(new LogHandler(new RetryHandler(new HttpClientHandler(), RetryTimes)));

        private static readonly HttpClient _quietClient =
            new HttpClient(new RetryHandler(new HttpClientHandler(), RetryTimes));

        /// <summary>
        /// Posts parameter.Content and returns the reply body, whatever the status code, since
        /// the server puts its error code and message in the body. Network errors and
        /// cancellation are thrown.
        /// </summary>
        public static Task<string> PostAsync(RequestParameter parameter, CancellationToken token = default(CancellationToken))
        {
            return SendAsync(HttpMethod.Post, parameter, token);
        }

        /// <summary>
        /// Like PostAsync, as a GET; parameter.Content is normally null.
        /// </summary>
        public static Task<string> GetAsync(RequestParameter parameter)
        {
            return SendAsync(HttpMethod.Get, parameter, CancellationToken.None);
        }

        /// <summary>
        /// Starts a GET and returns as soon as the headers are in: the content type (media type
        /// only), the length when the server gives one, and the body stream, which the caller
        /// must dispose. A reply that is not a success status is thrown as an
        /// HttpRequestException. Nothing is logged here but the outcome.
        /// </summary>
        public static async Task<(string contentType, long? length, Stream stream)> DownloadAsStreamAsync(string url, CancellationToken token)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            var response = await _quietClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                string message = string.Format("Download failed with status {0} ({1}).", (int)response.StatusCode, response.ReasonPhrase);
                _log.W("Download {0}: {1}", url, message);
                response.Dispose();
                throw new HttpRequestException(message);
            }

            var headers = response.Content.Headers;
            string contentType = headers.ContentType?.MediaType;
            long? length = headers.ContentLength;
            _log.I("Download {0}: {1}, {2} bytes", url, contentType, length);
            Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            return (contentType, length, stream);
        }

        private static async Task<string> SendAsync(HttpMethod method, RequestParameter parameter, CancellationToken token)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            using (var request = BuildRequest(method, parameter))
            {
                var client = parameter.DisableLogging ? _quietClient : _loggedClient;
                using (var response = await client.SendAsync(request, token).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        _log.W("{0} {1} returned {2}", method, parameter.Url, (int)response.StatusCode);
                    }
                    if (response.Content == null)
                    {
                        return string.Empty;
                    }
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
        }

        private static HttpRequestMessage BuildRequest(HttpMethod method, RequestParameter parameter)
        {
            var request = new HttpRequestMessage(method, parameter.Url)
            {
                Content = parameter.Content
            };

            if (parameter.AcceptLanguage > 0)
            {
                try
                {
                    string name = CultureInfo.GetCultureInfo(parameter.AcceptLanguage).Name;
                    if (!string.IsNullOrEmpty(name))
                    {
                        request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(name));
                    }
                }
                catch (Exception)
                {
                    // An LCID this system does not know is left out.
                }
            }

            if (parameter.Authentication != null)
            {
                request.Headers.Authorization = parameter.Authentication;
            }

            if (parameter.ContentHeaders != null)
            {
                foreach (var header in parameter.ContentHeaders)
                {
                    // Request and custom headers are taken by the request; content headers such as
                    // Content-Range are refused there and go on the body.
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        if (request.Content == null || !request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        {
                            _log.W("Header {0} dropped", header.Key);
                        }
                    }
                }
            }

            return request;
        }
    }
}
