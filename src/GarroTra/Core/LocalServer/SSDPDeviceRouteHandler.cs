/*
 * Returns the response ServerUtils builds from SSDPHelper's description string, tagged as
 * application/xml through an added Content-Type header.
 */
using System;
using System.Net.NetworkInformation;
using SimpleHttpServer.Models;
using GarroTra.Core.Remote;

namespace GarroTra.Core.LocalServer {
    public class SSDPDeviceRouteHandler {
        public SSDPDeviceRouteHandler() {
        }

        public HttpResponse Handle(HttpRequest request) {
            var response = ServerUtils.CreateResponseByRootKey(SSDPHelper.Instance.GetDescription());
            response.Headers.Add("Content-Type", "application/xml");
            return response;
        }
    }
}
