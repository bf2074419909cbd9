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
    /// The web API's HTTP calls, retried on network errors (RetryHandler) and logged (LogHandler)
    /// unless RequestParameter.DisableLogging is set.
    /// </summary>
    public static class HttpHelperAsync
    {
        private static readonly HttpClient _loggedClient = new HttpClient(new LogHandler(new RetryHandler(new HttpClientHandler(), 2)));
        private static readonly HttpClient _quietClient = new HttpClient(new RetryHandler(new HttpClientHandler(), 2));

        /// <summary>
        /// The reply body whatever the status: the server puts its error in the body.
        /// </summary>
        public static Task<string> PostAsync(RequestParameter parameter, CancellationToken token = default(CancellationToken))
        {
            return SendAsync(HttpMethod.Post, parameter, token);
        }

        public static Task<string> GetAsync(RequestParameter parameter)
        {
            return SendAsync(HttpMethod.Get, parameter, CancellationToken.None);
        }

        /// <summary>
        /// Returns once the headers are in; the caller disposes the stream. A failure status is
        /// thrown.
        /// </summary>
        public static async Task<(string contentType, long? length, Stream stream)> DownloadAsStreamAsync(string url, CancellationToken token)
        {
            var response = await _quietClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var headers = response.Content.Headers;
            return (headers.ContentType?.MediaType, headers.ContentLength, await response.Content.ReadAsStreamAsync().ConfigureAwait(false));
        }

        private static async Task<string> SendAsync(HttpMethod method, RequestParameter parameter, CancellationToken token)
        {
            using (var request = new HttpRequestMessage(method, parameter.Url) { Content = parameter.Content })
            {
                request.Headers.Authorization = parameter.Authentication;
                try
                {
                    request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(CultureInfo.GetCultureInfo(parameter.AcceptLanguage).Name));
                }
                catch (ArgumentException)
                {
                    // No language: 0, the invariant culture (no name) or a custom one (4096).
                }
                foreach (var header in parameter.ContentHeaders)
                {
                    // Content headers such as Content-Range are refused on the request: they go on the body.
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                var client = parameter.DisableLogging ? _quietClient : _loggedClient;
                using (var response = await client.SendAsync(request, token).ConfigureAwait(false))
                {
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
        }
    }
}
