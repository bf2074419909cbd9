/*
 * Reads the first embedded resource whose name contains "ServiceFileTransfer" once at
 * construction, decodes it as UTF-8, and returns that same text for every request with a text/xml
 * content type.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SimpleHttpServer.Models;

namespace GarroTra.Core.LocalServer {
    public class ServiceFileTransferHandler {
        private readonly string ServiceFileTransfer;

        public ServiceFileTransferHandler() {
            var assembly = Assembly.GetExecutingAssembly();

            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(i => i.Contains("ServiceFileTransfer"));

            var stream = assembly.GetManifestResourceStream(resourceName);

            using (var ms = new MemoryStream()) {
                stream.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);

                var byteArray = ms.ToArray();
                // Unlike SSDPServiceDescHandler, this does not strip a byte order mark, so one in
                // the resource stays at the start of the text.
                ServiceFileTransfer = Encoding.UTF8.GetString(byteArray);
            }
        }

        public HttpResponse Handle(HttpRequest request) {
            return new HttpResponse(ServiceFileTransfer) {
                WriteDelay = System.TimeSpan.FromSeconds(2),
                StatusCode = "200",
                Headers = { { "Content-Type", "text/xml" } },
            };
        }
    }
}
