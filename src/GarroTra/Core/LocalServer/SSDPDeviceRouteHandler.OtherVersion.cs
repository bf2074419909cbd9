/*
 * Serves the description from SSDPHelper.Instance.GetDescription through
 * ServerUtils.CreateResponseByRootKey and tags it application/xml. The incoming request is
 * ignored.
 */
using System;

using SimpleHttpServer.Models;
using ManagedUPnP;
using GarroTra.Utilities;
using GarroTra.Core.Model;
using Newtonsoft.Json;
using GarroTra.Core.Remote;

namespace GarroTra.Core.LocalServer
{
    public class SSDPDeviceRouteHandler
    {
        public SSDPDeviceRouteHandler()
        {
        }

        public HttpResponse Handle(HttpRequest request)
        {
            var resp = ServerUtils.CreateResponseByRootKey(SSDPHelper.Instance.GetDescription());
            resp.Headers.Add("Content-Type", "application/xml");
            return resp;
        }
    }
}
