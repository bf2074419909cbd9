/*
 * Handles pair requests in two formats. Handle first reads the Device-Id, Name (URL-decoded as
 * UTF-8) and Device-Type headers into the static PairDevice. If a name is present, it raises
 * PairDevicePopup with a new request id, reads PairDeviceSuccess and replies with JSON carrying
 * this machine's name, transfer id and a result of 1 or 0. With no Name header it calls
 * GetResponse, which parses a UPnP XML body and answers from embedded XML templates. Both paths
 * read the flag right after the synchronous invoke, so the popup handler has to set it before
 * returning.
 */
using System;
using System.IO;
using GarroTra.Utilities;
using GarroTra.Core.Data;
using System.Reflection;
using System.Linq;
using GarroTra.Core.Model;
using Newtonsoft.Json;
using System.Xml;
using GarroTra.Core.Remote;
using System.Text;
using System.Web;
using SimpleHttpServer.Models;
using HttpRequest = SimpleHttpServer.Models.HttpRequest;


namespace GarroTra.Core.LocalServer
{
    public class _fenneRelPairRouteHandler
    {
        /// <summary>
        /// Logger tagged with the class name. The meaning of the second argument is set by Log.
        /// </summary>
        Log _log = new Log("_fenneRelPairRouteHandler",false);
        public _fenneRelPairRouteHandler()
        {
            _log.I("PairHttpResponse1");
        }

        /// <summary>
        /// Receives the per-request GUID string, so the UI can tie its answer to this request.
        /// </summary>
        public static PairEventHandler PairDevicePopup;
        /// <summary>
        /// Shared by all instances and only read here. A value left by an earlier request stays
        /// until other code changes it.
        /// </summary>
        public static bool PairDeviceSuccess = false;
        public static HistoryDeviceInfo PairDevice;
        /// <summary>
        /// Overwritten with a new GUID each time a named device asks to pair.
        /// </summary>
        private string _requestID = string.Empty;
        
        public HttpResponse Handle(HttpRequest request)
        {
            _log.I("PairHttpResponse2");
            try
            {
                PairDevice = new HistoryDeviceInfo();
                string deviceID = String.Empty;
                ServerUtils.GetHeaderValue(request, "Device-Id", out deviceID);
                string name = string.Empty;
                ServerUtils.GetHeaderValue(request, "Name", out name);
                string type = string.Empty;
                ServerUtils.GetHeaderValue(request, "Device-Type", out type);
                // Names arrive URL-encoded; for example, "My%20Phone" decodes to "My Phone".
                PairDevice.Name = HttpUtility.UrlDecode(name,Encoding.UTF8);
                PairDevice.Id = deviceID;
                PairDevice.Type = type;
                // An empty name means the caller uses the XML-body form. GetResponse then
                // re-creates PairDevice from the body and builds the reply.
                if (StringHelper.IsNullOrEmpty(PairDevice.Name))
                {
                    return GetResponse(request);
                }
            }
            catch { }
           
            // result stays 0 when no name is present, for example when a header read throws after
            // PairDevice is created.
            int result = 0;
            if (!StringHelper.IsNullOrEmpty(PairDevice.Name))
            {
                _requestID = Guid.NewGuid().ToString();

                // 通知界面
                PairDevicePopup?.Invoke(_requestID);

                if (PairDeviceSuccess)
                {
                    AnalyticsHelper.TrackEvent("FileTransfer", "PairDeviceRequest",PairDevice.Type, "0");
                    result = 1;
                }
                else
                {
                    AnalyticsHelper.TrackEvent("FileTransfer", "PairDeviceRequest", PairDevice.Type, "1");
                    result = 0;
                }
            }

            var transferID = ConfigManager.Instance.SelfClientInfo.transfer_id;
            var macName = ConstantValues.MachineName;
            
           // The outer status is 0 with an empty message, and result carries the pairing outcome.
           // Text replacement after serialization turns "Device_Name" and "Device_Id" into
           // hyphenated JSON keys.
           return  ServerUtils.CreateResponse($"{JsonConvert.SerializeObject(new FileSendResultInfo<_fenneRelPairResult>(0, "", new _fenneRelPairResult(macName, transferID, result)))}".Replace("\"Device_Name\"", "\"Device-Name\"").Replace("\"Device_Id\"", "\"Device-Id\""));
        }

        /// <summary>
        /// Reads the whole request stream, so nothing else may consume the body before this runs.
        /// </summary>
        public HttpResponse GetResponse(HttpRequest request)
        {
            _log.I("PairHttpResponse3");
            try
            {
                PairDevice = new HistoryDeviceInfo();
                string xmlContent = new StreamReader(request.Stream).ReadToEnd();

                XmlDocument doc = new XmlDocument();
                // A null resolver keeps external entities from being resolved while the body
                // loads.
                doc.XmlResolver = null;
                doc.LoadXml(xmlContent);
                XmlNodeList xnodelist = doc.GetElementsByTagName("u:PairDevice");
                if (xnodelist != null && xnodelist.Count > 0)
                {
                    // Only the children of the first u:PairDevice element are examined, and a
                    // repeated child overwrites the earlier value.
                    foreach (XmlNode xnode in xnodelist.Item(0))
                    {
                        if (xnode.Name == "Name")
                        {
                            PairDevice.Name = xnode.InnerText;
                        }
                        else if (xnode.Name == "Id")
                        {
                            PairDevice.Id = xnode.InnerText;
                        }
                        else if (xnode.Name == "Type")
                        {
                            PairDevice.Type = xnode.InnerText;
                        }
                    }
                }
            }
            catch { }


            string resourceString = string.Empty;
            var assembly = Assembly.GetExecutingAssembly();
            // An empty name picks FileTransferGetPortXML, which is returned as-is. A name picks
            // FileTransferControlXML, whose {0} is filled below.
            var resourceName = StringHelper.IsNullOrEmpty(PairDevice.Name) ?
                                assembly.GetManifestResourceNames().FirstOrDefault(i => i.Contains("FileTransferGetPortXML")) :
                                assembly.GetManifestResourceNames().FirstOrDefault(i => i.Contains("FileTransferControlXML"));

            var actionResultStream = assembly.GetManifestResourceStream(resourceName);
            using (var mStream = new MemoryStream())
            {
                actionResultStream.CopyTo(mStream);
                mStream.Seek(0, SeekOrigin.Begin);
                byte[] buffer = mStream.ToArray();
                resourceString = System.Text.Encoding.UTF8.GetString(buffer);
            }

            if (!StringHelper.IsNullOrEmpty(PairDevice.Name))
            {
                _requestID = Guid.NewGuid().ToString();

                // 通知界面
                PairDevicePopup?.Invoke(_requestID);

                if (PairDeviceSuccess)
                {
                    // In this path success is tracked with label "1" and fills 1. Failure uses
                    // label "0" and fills 0.
                    AnalyticsHelper.TrackEvent("FileTransfer", "PairDeviceRequest", PairDevice.Type, "1");
                    resourceString = string.Format(resourceString, 1);
                }
                else
                {
                    AnalyticsHelper.TrackEvent("FileTransfer", "PairDeviceRequest", PairDevice.Type, "0");
                    resourceString = string.Format(resourceString, 0);
                }
            }

            // Same UPnP-style headers as ControlRouteHandler: the UTC date in RFC 1123 form and an
            // empty Ext header.
            var notifyResponse = new HttpResponse(resourceString)
            {
                WriteDelay = TimeSpan.FromSeconds(2),
                StatusCode = "200",
                Headers = { { "Content-Type", "text/xml;charset=utf-8" },
                    { "Server", "UPnP/1.1" },
                    { "Ext", "" }, { "Date" ,DateTime.Now.ToUniversalTime().ToString("r")} }
            };
            return notifyResponse;
        }
    }
}
