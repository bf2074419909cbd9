/*
 * Answers every request with the response ServerUtils builds for the key "Event"; the request
 * itself is not read.
 */
using SimpleHttpServer.Models;

namespace GarroTra.Core.LocalServer {
    public class EventRouteHandler {

        public EventRouteHandler() {
        }

        public HttpResponse Handle(HttpRequest request) {
            return ServerUtils.CreateResponseByRootKey("Event");
        }
    }
}
