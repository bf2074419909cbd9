/*
 * Returns the response ServerUtils builds from _fenneRelUPNPServer's description string, marked as
 * XML through an added Content-Type header.
 */
using SimpleHttpServer.Models;
using GarroTra.Core.Remote;

namespace GarroTra.Core.LocalServer {
    public class _fenneRelServerRouteHandler {

        public _fenneRelServerRouteHandler() {
        }

        public HttpResponse Handle(HttpRequest request) {
            var response = ServerUtils.CreateResponseByRootKey(_fenneRelUPNPServer.Instance.GetDescription());
            response.Headers.Add("Content-Type", "application/xml");
            return response;
        }
    }
}
