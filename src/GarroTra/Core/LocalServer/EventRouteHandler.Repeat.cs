/*
 * Answers event requests with a response that ServerUtils builds from the literal root key
 * "Event". The request itself is never read.
 */
using SimpleHttpServer.Models;
using GarroTra.Utilities;
using GarroTra.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarroTra.Core.Data;
using GarroTra.Core.Remote;
using System.Web;

namespace GarroTra.Core.LocalServer
{
    public class EventRouteHandler
    {

        public EventRouteHandler()
        {
        }

        public HttpResponse Handle(HttpRequest request)
        {
            return ServerUtils.CreateResponseByRootKey("Event");
        }
    }
}
