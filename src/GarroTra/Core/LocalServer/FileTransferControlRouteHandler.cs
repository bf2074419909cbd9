/*
 * Handles a pairing request whose body is XML. It pulls the device name, id and type out of a
 * u:PairDevice element, asks a subscriber whether to accept, and answers with an embedded XML
 * template. Without a device name the request gets a fixed template; with one, the accept result
 * is written into the template. The device and the result live in static fields, so they are
 * shared by all requests and the latest request overwrites them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SimpleHttpServer.Models;
using System.Xml;
using Newtonsoft.Json;
using GarroTra.Utilities;
using GarroTra.Core.Model;
using GarroTra.Core;
using GarroTra.Core.Data;
using GarroTra.Core.Remote;

namespace GarroTra.Core.LocalServer
{
    public class FileTransferControlRouteHandler
    {
        /// <summary>
        /// Invoked with a new request id. Whoever handles it must set PairDeviceSuccess before
        /// returning, because that flag is read right after the call.
        /// </summary>
        public static PairEventHandler PairDevicePopup;
        public static bool PairDeviceSuccess;
        public static HistoryDeviceInfo PairDevice;

        public FileTransferControlRouteHandler()
        {
        }

        public HttpResponse Handle(HttpRequest request)
        {
            string requestID = System.Guid.NewGuid().ToString();
            try {
                PairDevice = new HistoryDeviceInfo();
                
                string requestParams = new StreamReader(request.Stream).ReadToEnd();
                XmlDocument pairRequestParams = new XmlDocument();
                // With no resolver, external resources referenced by the document are not fetched
                // during parsing.
                pairRequestParams.XmlResolver = null;
                pairRequestParams.LoadXml(requestParams);
                XmlNodeList pairRequestParamsNodes = pairRequestParams.GetElementsByTagName("u:PairDevice");
                if (pairRequestParamsNodes != null && pairRequestParamsNodes.Count > 0) {
                    // Only the first matching element is used; its direct children named Name, Id
                    // or Type are copied and any others are ignored.
                    foreach (XmlNode item in pairRequestParamsNodes.Item(0)) {
                        if (item.Name == "Name") {
                            PairDevice.Name = item.InnerText;
                        }
                        else if (item.Name == "Id") {
                            PairDevice.Id = item.InnerText;
                        }
                        else if (item.Name == "Type") {
                            PairDevice.Type = item.InnerText;
                        }
                    }
                }
            }
            catch {
            }

            // A malformed body is ignored and leaves the fresh, empty PairDevice, which sends the
            // request down the FileTransferGetPortXML path below.
            string resultString = string.Empty;
            
            var assembly = Assembly.GetExecutingAssembly();
            string resourceName = StringHelper.IsNullOrEmpty(PairDevice.Name) ? assembly.GetManifestResourceNames().FirstOrDefault(i => i.Contains("FileTransferGetPortXML")) : assembly.GetManifestResourceNames().FirstOrDefault(i => i.Contains("FileTransferControlXML"));
            Stream stream = assembly.GetManifestResourceStream(resourceName);

            using (var ms = new MemoryStream()) {
                stream.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);

                var byteArray = ms.ToArray();
                resultString = Encoding.UTF8.GetString(byteArray);
            }

            if (StringHelper.IsNullOrEmpty(PairDevice.Name) == false) {
                PairDevicePopup?.Invoke(requestID);
                if (PairDeviceSuccess) {
                    AnalyticsHelper.TrackEvent("FileTransfer", "PairDeviceRequest", PairDevice.Type, "0");
                    // The control template's {0} becomes 1 when the pairing was accepted and 0
                    // otherwise.
                    resultString = string.Format(resultString, 1);
                }
                else {
                    AnalyticsHelper.TrackEvent("FileTransfer", "PairDeviceRequest", PairDevice.Type, "1");
                    resultString = string.Format(resultString, 0);
                }
            }
            return new HttpResponse(resultString) {
                WriteDelay = System.TimeSpan.FromSeconds(2),
                StatusCode = "200",
                Headers = { { "Content-Type", "text/xml;charset=utf-8" }, { "Server", "UPnP/1.1" }, { "Ext", "" }, { "Date", System.DateTime.Now.ToUniversalTime().ToString("r") } },
            };
        }
    }
}
