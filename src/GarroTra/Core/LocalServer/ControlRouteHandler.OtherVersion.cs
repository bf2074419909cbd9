/*
 * Builds a UPnP-style XML control response from an embedded template. The constructor loads the
 * first manifest resource whose name contains "ServiceControlXML" once and decodes it as UTF-8
 * into Skeleton. Each Handle call fills that template with the current machine, network and port
 * values and returns it with XML and UPnP server headers.
 */
using SimpleHttpServer.Models;
using GarroTra.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GarroTra.Core.LocalServer
{
    public class ControlRouteHandler
    {
        /// <summary>
        /// Template text holding composite-format placeholders {0} through {6}. It is set once in
        /// the constructor.
        /// </summary>
        private readonly string Skeleton;
       
        public ControlRouteHandler()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(i => i.Contains("ServiceControlXML"));
            var actionResultStream = assembly.GetManifestResourceStream(resourceName);
            using (var mStream = new MemoryStream())
            {
                actionResultStream.CopyTo(mStream);
                mStream.Seek(0, SeekOrigin.Begin);
                byte[] buffer = mStream.ToArray();
                this.Skeleton = System.Text.Encoding.UTF8.GetString(buffer);
            }
        }

        private string GetControlXML()
        {
            // The argument order fixes what each placeholder means: {0} is the local IP, {1} the
            // machine name, {2} the app version, {3} the minimum app version, {4} the Wi-Fi name,
            // {5} the running port and {6} the transfer id. Values are read on every call, so a
            // changed port or network shows up in the next response. Literal braces in the
            // template must be doubled or Format throws.
            return string.Format(this.Skeleton,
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
            // The Date header uses the RFC 1123 format ("r") of UTC time, and Ext is sent empty.
            var notifyResponse = new HttpResponse(this.GetControlXML())
            {
                WriteDelay = TimeSpan.FromSeconds(2),
                StatusCode = "200",
                Headers = { { "Content-Type", "text/xml;charset=utf-8" },
                    { "Server", "UPnP/1.1" },
                    { "Ext", "" }, { "Date" ,DateTime.Now.ToUniversalTime().ToString("r") } }
            };
            return notifyResponse;
        }
    }
}
