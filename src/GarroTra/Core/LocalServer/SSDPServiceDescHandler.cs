/*
 * Loads the embedded resource whose name contains "ServiceDescriptor" once, in the constructor,
 * and serves that text unchanged with keep-alive and text/xml headers.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SimpleHttpServer.Models;

namespace GarroTra.Core.LocalServer {
    public class SSDPServiceDescHandler {
        private readonly string ServiceDescriptor;

        public SSDPServiceDescHandler() {
            var assembly = Assembly.GetExecutingAssembly();

            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(i => i.Contains("ServiceDescriptor"));

            var stream = assembly.GetManifestResourceStream(resourceName);

            using (var ms = new MemoryStream()) {
                stream.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);

                var byteArray = ms.ToArray();

                byte[] utf8_bom = { 0xEF, 0xBB, 0xBF };
                // Encoding.UTF8.GetString keeps a leading byte order mark as a character. So when
                // the first three bytes match utf8_bom, decoding starts at offset 3; for example,
                // a 10-byte resource with the mark decodes only its last 7 bytes.
                if (byteArray[0] == utf8_bom[0] && byteArray[1] == utf8_bom[1] && byteArray[2] == utf8_bom[2]) {
                    //可能有BOM头
                    ServiceDescriptor = Encoding.UTF8.GetString(byteArray, 3, byteArray.Length - 3);
                }
                else {
                    ServiceDescriptor = Encoding.UTF8.GetString(byteArray);
                }
            }
        }

        public HttpResponse Handle(HttpRequest request) {
            return new HttpResponse(ServiceDescriptor) {
                WriteDelay = System.TimeSpan.FromSeconds(2),
                StatusCode = "200",
                Headers = { { "Connection", "keep-alive" }, { "Content-Type", "text/xml" } },
            };
        }
    }
}
