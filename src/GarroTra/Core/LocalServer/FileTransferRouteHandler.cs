/*
 * Returns the response ServerUtils builds from FileTransferHelper's description string and marks
 * it as XML by adding a Content-Type header.
 */
using System;
using SimpleHttpServer.Models;
using GarroTra.Core.Remote;

namespace GarroTra.Core.LocalServer {
    public class FileTransferRouteHandler {
        public FileTransferRouteHandler() {
        }

        public HttpResponse Handle(HttpRequest request) {
            var response = ServerUtils.CreateResponseByRootKey(FileTransferHelper.Instance.GetDescription());
            response.Headers.Add("Content-Type", "application/xml");
            return response;
        }
    }
}
