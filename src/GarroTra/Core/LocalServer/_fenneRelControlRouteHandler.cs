/*
 * Serves the same filled-in control template as ControlRouteHandler, but first checks the
 * SOAPACTION header. Any value containing PairDevice is passed to a new _fenneRelPairRouteHandler,
 * so pairing and control queries share one route.
 */
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using SimpleHttpServer.Models;
using GarroTra.Core.Remote;
using GarroTra.Utilities;

namespace GarroTra.Core.LocalServer {
    public class _fenneRelControlRouteHandler {
        private readonly string Skeleton;

        public _fenneRelControlRouteHandler() {
            var assembly = Assembly.GetExecutingAssembly();

            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(i => i.Contains("ServiceControlXML"));

            var stream = assembly.GetManifestResourceStream(resourceName);

            using (var ms = new MemoryStream()) {
                stream.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);

                var byteArray = ms.ToArray();
                Skeleton = Encoding.UTF8.GetString(byteArray);
            }
        }

        private string GetControlXML() {
            // Placeholders {0} to {6} are filled in argument order from live values; for example,
            // {5} becomes the port the server is currently running on.
            return string.Format(Skeleton, 
                IPHelper.GetLocalIPStr(), 
                ConstantValues.MachineName,
                ConstantValues.AppVersion,
                ConstantValues.MinAppVersion,
                NetworkUtils.GetWiFiName(),
                ServerManager.RunningPort,
                ConfigManager.Instance.SelfClientInfo.transfer_id);
            
        }

        public HttpResponse Handle(HttpRequest request) {
            var soapAction = string.Empty;
            ServerUtils.GetHeaderValue(request, "SOAPACTION", out soapAction);

            // The null check covers a missing header. The match is a case-sensitive substring
            // test, so any action name containing PairDevice anywhere in the header matches.
            if (soapAction != null && soapAction.Contains("PairDevice")) return new _fenneRelPairRouteHandler().Handle(request);
            
            // All other requests get the control XML with UPnP-style headers and a UTC Date in RFC
            // 1123 form.
            return new HttpResponse(GetControlXML()) {
                WriteDelay = System.TimeSpan.FromSeconds(2),
                StatusCode = "200",
                Headers = { { "Content-Type", "text/xml;charset=utf-8" }, { "Server", "UPnP/1.1" }, { "Ext", "" }, { "Date", System.DateTime.Now.ToUniversalTime().ToString("r") } },
            };
        }
    }
}
