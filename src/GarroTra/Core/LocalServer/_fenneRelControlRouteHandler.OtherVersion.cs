/*
 * Answers a UPnP-style control request: a SOAPACTION that names PairDevice goes to the pairing
 * handler, and any other request gets an XML description built by filling an embedded template
 * with this machine's address, name, versions, Wi-Fi name, port and transfer id.
 */
using SimpleHttpServer;
using SimpleHttpServer.Models;
using SimpleHttpServer.RouteHandlers;
using GarroTra.Utilities;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Linq;
using System.IO;

namespace GarroTra.Core.LocalServer
{
    public class _fenneRelControlRouteHandler
    {
        private readonly string Skeleton;
        /// <summary>
        /// Reads the first manifest resource whose name contains ServiceControlXML and decodes it
        /// as UTF-8 once, so each request only formats the cached text.
        /// </summary>
        public _fenneRelControlRouteHandler()
        {
            var asm = Assembly.GetExecutingAssembly();
            var resName = asm.GetManifestResourceNames()
                .FirstOrDefault(i => i.Contains("ServiceControlXML"));
            var stream = asm.GetManifestResourceStream(resName);
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);
                var bytes = ms.ToArray();
                Skeleton = Encoding.UTF8.GetString(bytes);
            }
        }

        private string GetControlXML()
        {
            // The template is a composite format string: placeholders {0} to {6} take the
            // arguments below in order, and any literal braces in it must be doubled.
            return string.Format(
                Skeleton,
                IPHelper.GetLocalIPStr(),
                ConstantValues.MachineName,
                ConstantValues.AppVersion,
                ConstantValues.MinAppVersion,
                NetworkUtils.GetWiFiName(),
                ServerManager.RunningPort,
                ConfigManager.Instance.SelfClientInfo.transfer_id);
        }

        public HttpResponse Handle(HttpRequest request)
        {
            string soapAction = string.Empty;
            ServerUtils.GetHeaderValue(request, "SOAPACTION", out soapAction);
            // Contains is case-sensitive, so only the exact PairDevice spelling is routed to
            // pairing.
            if (soapAction != null && soapAction.Contains("PairDevice"))
            {
                return new _fenneRelPairRouteHandler().Handle(request);
            }

            // The Date header is UTC time in the RFC 1123 format that "r" produces.
            HttpResponse response = new HttpResponse(this.GetControlXML())
            {
                WriteDelay = TimeSpan.FromSeconds(2),
                StatusCode = ((int)HttpStatusCode.OK).ToString(),
                Headers = {
                    { "Content-Type", "text/xml;charset=utf-8" },
                    { "Server", "UPnP/1.1" },
                    { "Ext", "" },
                    { "Date", DateTime.Now.ToUniversalTime().ToString("r") }
                }
            };
            return response;
        }
    }
}
