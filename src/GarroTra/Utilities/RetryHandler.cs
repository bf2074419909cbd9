/*
 * A pipeline handler that resends a request when the inner handler throws, making up to retryTimes
 * + 1 attempts.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GarroTra.Utilities
{
    public class RetryHandler : DelegatingHandler
    {
        readonly int _retryTimes;
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = null;
            // With retryTimes 2 there are three attempts. A TaskCanceledException is rethrown at
            // once, and a response with any status code returns without a retry. The last failure
            // is rethrown.
            for (int i = 0; i <= _retryTimes; ++i)
            {
                try
                {
                    response = await base.SendAsync(request, cancellationToken);
                    return response;
                }
                catch(TaskCanceledException)
                {
                    throw;
                }
                catch (Exception)
                {
                    if (i == _retryTimes)
                        throw;
                }
            }
            return response;
        }

        public RetryHandler(HttpMessageHandler innerHandler, int retryTimes) :
            base(innerHandler)
        {
            // Zero means a single attempt; negative counts are rejected.
            if (retryTimes < 0)
                throw new ArgumentOutOfRangeException(nameof(retryTimes));
            _retryTimes = retryTimes;
        }
    }
}
