/*
 * Returns the description from _fenneRelUPNPServer.Instance.GetDescription, passed through
 * ServerUtils.CreateResponseByRootKey, and adds an application/xml content type header. The
 * request is not inspected.
 */
using System;
using SimpleHttpServer.Models;

using HttpRequest = SimpleHttpServer.Models.HttpRequest;
using HttpStatusCode = SimpleHttpServer.Models.HttpStatusCode;
using GarroTra.Utilities;
using GarroTra.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarroTra.Core.Remote;

namespace GarroTra.Core.LocalServer
{
    public class _fenneRelServerRouteHandler
    {
        public _fenneRelServerRouteHandler()
        {
        }

        public HttpResponse Handle(HttpRequest request)
        {
            var resp= ServerUtils.CreateResponseByRootKey(_fenneRelUPNPServer.Instance.GetDescription());
            resp.Headers.Add("Content-Type", "application/xml");
            return resp;
        }
    }
}
