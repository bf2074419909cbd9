/*
 * A pipeline handler that logs each HTTP request and response around the inner handler. It logs
 * the method, the URI and any readable request body, then awaits the inner handler. After that it
 * logs the response body and the elapsed milliseconds. Failures are logged and rethrown unchanged.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GarroTra.Utilities
{
    public class LogHandler : DelegatingHandler
    {
        readonly Log _log;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var method = request.Method;
            // The request body is read before the try, so an error while reading it propagates
            // without the failure log.
            var requestContent = await ReadContent(request.Content);
            try
            {
                if (string.IsNullOrEmpty(requestContent))
                {
                    _log.I($"{method} ->:{request.RequestUri}");
                }
                else
                {
                    _log.I($"{method} ->:{request.RequestUri}|{requestContent}");
                }
                // The two DateTime.Now readings bound only the inner send; reading the response
                // body is not counted in cost.
                DateTime start = DateTime.Now;
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                var end = DateTime.Now;
                var responseContent = await ReadContent(response.Content);
                _log.I($"{method} <-:{responseContent} cost:{(end-start).TotalMilliseconds}ms");
                return response;
            }
            catch (Exception ex)
            {
                // Cancellation, including a client timeout, is logged without the body. Other
                // errors include the request body unless it is stream content.
                if (ex is TaskCanceledException)
                {
                    _log.E($"{method}:{request.RequestUri},Timeout");
                    throw;
                }
                if (request.Content is StreamContent)
                {
                    _log.E($"{method}:{request.RequestUri},{ex}");
                }
                else
                {
                    _log.E($"{method}:{request.RequestUri},{requestContent},{ex}");
                }
                throw;
            }
        }

        /// <summary>
        /// Only text bodies are read: string and form content always, and stream content only when
        /// its media type contains text/html or application/json. Null or any other content yields
        /// an empty string, which the request log treats as no body.
        /// </summary>
        Task<string> ReadContent(HttpContent content)
        {
            StringContent stringContent = content as StringContent;
            if (stringContent != null)
                return stringContent.ReadAsStringAsync();
            FormUrlEncodedContent formContent = content as FormUrlEncodedContent;
            if (formContent != null)
                return formContent.ReadAsStringAsync();
            StreamContent streamContent = content as StreamContent;
            if (streamContent != null && content.Headers.ContentType != null)
            {
                if (content.Headers.ContentType.MediaType.Contains("text/html") || content.Headers.ContentType.MediaType.Contains("application/json"))
                    return streamContent.ReadAsStringAsync();
            }
            return Task.FromResult(string.Empty);
        }

        public LogHandler(HttpMessageHandler innerHandler) :
            base(innerHandler)
        {
            _log = new Log("HttpHelperAsync");
        }
    }
}
