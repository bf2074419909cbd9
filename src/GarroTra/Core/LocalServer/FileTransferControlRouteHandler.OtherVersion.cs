/*
 * Handles a pairing control request whose body is XML. It takes Name, Id and Type from a
 * u:PairDevice element into the static PairDevice, then answers with one of two embedded XML
 * templates. An empty name selects the FileTransferGetPortXML resource and returns it unformatted.
 * A name selects FileTransferControlXML, runs PairDevicePopup, and fills placeholder {0} with 1 or
 * 0 according to PairDeviceSuccess. The static fields are shared across requests, and the flag is
 * read right after the synchronous invoke, so the callback has to set PairDeviceSuccess before it
 * returns.
 */
using SimpleHttpServer.Models;
using GarroTra.Core.Data;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace GarroTra.Core.LocalServer
{
    public class FileTransferControlRouteHandler
    {
        /// <summary>
        /// Runs synchronously while a named device asks to pair. Its effect on PairDeviceSuccess
        /// decides the answer.
        /// </summary>
        public static System.Action PairDevicePopup = null;
        public static bool PairDeviceSuccess = false;
        public static HistoryDeviceInfo PairDevice;
        public FileTransferControlRouteHandler() { }

        public HttpResponse Handle(HttpRequest request)
        {
            try
            {
                // A fresh instance on each call, so fields from an earlier request don't carry
                // over when this body lacks them.
                PairDevice = new HistoryDeviceInfo();
                string xmlContent = new StreamReader(request.Stream).ReadToEnd();

                XmlDocument doc = new XmlDocument();
                // A null resolver keeps external entities and DTDs from being fetched while the
                // body loads.
                doc.XmlResolver = null;
                doc.LoadXml(xmlContent);
                XmlNodeList xnodelist = doc.GetElementsByTagName("u:PairDevice");
                if (xnodelist != null && xnodelist.Count > 0)
                {
                    // Only the children of the first u:PairDevice element are read. Unknown
                    // children are skipped, and a repeated child overwrites the earlier value.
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

            // A parse failure leaves PairDevice with whatever fields were already set. With no
            // name, a malformed body falls through to the port template.
            string resourceString = string.Empty;
            var assembly = Assembly.GetExecutingAssembly();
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
                PairDevicePopup?.Invoke();
                if (PairDeviceSuccess)
                {
                    AnalyticsHelper.TrackEvent("FileTransfer", "PairDeviceRequest", PairDevice.Type, "0");
                    // On success the analytics label is "0" and the placeholder gets 1. On failure
                    // the label is "1" and the placeholder gets 0.
                    resourceString = string.Format(resourceString, 1);
                }
                else
                {
                    AnalyticsHelper.TrackEvent("FileTransfer", "PairDeviceRequest", PairDevice.Type, "1");
                    resourceString = string.Format(resourceString, 0);
                }
            }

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
