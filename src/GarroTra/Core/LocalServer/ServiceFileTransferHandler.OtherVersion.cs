/*
 * Serves a fixed XML document read once at construction from the first embedded resource whose
 * name contains "ServiceFileTransfer". Handle returns the cached UTF-8 text as text/xml with
 * status 200 and a two-second write delay, without reading the request.
 */
using System;
using SimpleHttpServer.Models;
using System.IO;
using System.Reflection;
using System.Linq;

namespace GarroTra.Core.LocalServer
{
    public class ServiceFileTransferHandler
    {
        /// <summary>
        /// Cached for the handler's lifetime, so picking up a different resource requires a new
        /// instance.
        /// </summary>
        private readonly string ServiceFileTransfer;

        public ServiceFileTransferHandler()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(i => i.Contains("ServiceFileTransfer"));
            var actionResultStream = assembly.GetManifestResourceStream(resourceName);
            using (var mStream = new MemoryStream())
            {
                actionResultStream.CopyTo(mStream);
                mStream.Seek(0, SeekOrigin.Begin);
                byte[] buffer = mStream.ToArray();
                this.ServiceFileTransfer = System.Text.Encoding.UTF8.GetString(buffer);
            }
        }

        public HttpResponse Handle(HttpRequest request)
        {
            var notifyResponse = new HttpResponse(ServiceFileTransfer)
            {
                WriteDelay = TimeSpan.FromSeconds(2),
                StatusCode = "200",
                Headers = { { "Content-Type", "text/xml" } }
            };
            return notifyResponse;
        }
    }
}
