/*
 * Returns the text from FileTransferHelper.Instance.GetDescription, wrapped by
 * ServerUtils.CreateResponseByRootKey, and adds an application/xml content type.
 */
using SimpleHttpServer.Models;
using GarroTra.Core.Remote;
using System;

namespace GarroTra.Core.LocalServer
{
    public class FileTransferRouteHandler
    {
        public FileTransferRouteHandler()
        {
        }

        public HttpResponse Handle(HttpRequest request)
        {
            var resp = ServerUtils.CreateResponseByRootKey(FileTransferHelper.Instance.GetDescription());
            resp.Headers.Add("Content-Type", "application/xml");
            return resp;
        }
    }
}
