/*
 * Handles pairing requests that arrive in two forms. Handle reads the device id, URL-encoded name
 * and type from headers; if no name arrives, it passes the request to GetResponse, which parses an
 * XML body and answers with an embedded XML template. When a name is present, a PairDevicePopup
 * subscriber decides, and the outcome is read from PairDeviceSuccess. PairDevice and
 * PairDeviceSuccess are static, so every instance and request shares them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using SimpleHttpServer.Models;
using GarroTra.Core.Data;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;

namespace GarroTra.Core.LocalServer {
    public class _fenneRelPairRouteHandler {
        /// <summary>
        /// Receives the per-request id. The subscriber has to set PairDeviceSuccess before it
        /// returns, since the flag is read straight after the call.
        /// </summary>
        public static PairEventHandler PairDevicePopup;
        public static bool PairDeviceSuccess;

        public static HistoryDeviceInfo PairDevice;
        /// <summary>
        /// Holds the id of the latest prompt raised by this instance; a new one is made for each
        /// prompt.
        /// </summary>
        private string _requestID = string.Empty;
        Log _log = new Log("_fenneRelPairRouteHandler", false);

        public _fenneRelPairRouteHandler() {
            _log.I("PairHttpResponse1");
        }

        public HttpResponse Handle(HttpRequest request) {
            _log.I("PairHttpResponse2");
            try {
                PairDevice = new HistoryDeviceInfo();
                string deviceId = string.Empty;
                ServerUtils.GetHeaderValue(request, "Device-Id", out deviceId);
                string name = string.Empty;
                ServerUtils.GetHeaderValue(request, "Name", out name);
                string type = string.Empty;
                ServerUtils.GetHeaderValue(request, "Type", out type);

                // The name arrives URL-encoded and is decoded as UTF-8, so "My%20PC" becomes "My
                // PC"; id and type are stored as received.
                PairDevice.Name = System.Web.HttpUtility.UrlDecode(name, Encoding.UTF8);
                PairDevice.Id = deviceId;
                PairDevice.Type = type;
                // A request without a name header is taken to carry its data in the body, so it is
                // answered by the XML path instead.
                if (StringHelper.IsNullOrEmpty(PairDevice.Name)) return GetResponse(request);
            }
            catch {
                
            }

            // Stays 0 unless the pairing is accepted, so a request whose name is still empty after
            // a failure above replies 0.
            int fileTransferControlConfirm = 0;
            if (StringHelper.IsNullOrEmpty(PairDevice.Name) == false) {
                _requestID = System.Guid.NewGuid().ToString();
                PairDevicePopup?.Invoke(_requestID);
                if (PairDeviceSuccess) {
                    AnalyticsHelper.TrackEvent("FileTransfer", "PairDeviceRequest", PairDevice.Type, "0");

                    string sourceIP = string.Empty;
                    // The sourceIP header is stored under the upper-cased device id, so ids "ab12"
                    // and "AB12" share one entry and a later accepted pairing replaces the earlier
                    // address.
                    ServerUtils.GetHeaderValue(request, "sourceIP", out sourceIP);
                    if (!ScreenMirrorDataManager.Instance.SourceIP.ContainsKey(PairDevice.Id.ToUpper()))
                        ScreenMirrorDataManager.Instance.SourceIP.Add(PairDevice.Id.ToUpper(), sourceIP);
                    else
                        ScreenMirrorDataManager.Instance.SourceIP[PairDevice.Id.ToUpper()] = sourceIP;
                    fileTransferControlConfirm = 1;
                }
                else {
                    AnalyticsHelper.TrackEvent("FileTransfer", "PairDeviceRequest", PairDevice.Type, "1");
                    fileTransferControlConfirm = 0;
                }
            }

            {
                var transfer_id = ConfigManager.Instance.SelfClientInfo.transfer_id;
                var machineName = ConstantValues.MachineName;

                // The reply carries this machine's name, its transfer_id and the 0 or 1 decision.
                // The Replace calls turn the underscore keys produced for C# members into
                // Device-Name and Device-Id.
                return ServerUtils.CreateResponse(JsonConvert.SerializeObject(new FileSendResultInfo<_fenneRelPairResult>(0, "",
                        new _fenneRelPairResult(machineName, transfer_id, fileTransferControlConfirm))).Replace("\"Device_Name\"", "\"Device-Name\"")
                    .Replace("\"Device_Id\"", "\"Device-Id\""));
            }
        }

        /// <summary>
        /// Used when the request has no Name header. It resets PairDevice and reads the first
        /// u:PairDevice element of the body, copying its Name, Id and Type children.
        /// </summary>
        public HttpResponse GetResponse(HttpRequest request) {
            _log.I("PairHttpResponse3");
            try {
                PairDevice = new HistoryDeviceInfo();
                string requestParams = new StreamReader(request.Stream).ReadToEnd();
                XmlDocument pairRequestParams = new XmlDocument();
                pairRequestParams.XmlResolver = null;
                pairRequestParams.LoadXml(requestParams);
                XmlNodeList pairRequestParamsNodes = pairRequestParams.GetElementsByTagName("u:PairDevice");
                if (pairRequestParamsNodes != null && pairRequestParamsNodes.Count > 0) {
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

            // A parse failure leaves PairDevice empty, which selects the FileTransferGetPortXML
            // template and returns it without formatting.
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
                _requestID = System.Guid.NewGuid().ToString();
                PairDevicePopup?.Invoke(_requestID);
                if (PairDeviceSuccess) {
                    AnalyticsHelper.TrackEvent("FileTransfer", "PairDeviceRequest", PairDevice.Type, "1");
                    // With a name present, the FileTransferControlXML template is used and its {0}
                    // becomes 1 when the pairing is accepted, 0 when it is not.
                    resultString = string.Format(resultString, 1);
                }
                else {
                    AnalyticsHelper.TrackEvent("FileTransfer", "PairDeviceRequest", PairDevice.Type, "0");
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
