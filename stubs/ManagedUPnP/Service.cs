// Stand-in for the ManagedUPnP library, written for this project: a discovered device and one of
// its services, with SOAP action invocation over HTTP.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using ManagedUPnP.Descriptions;

namespace ManagedUPnP
{
    public class Device
    {
        /// <summary>Full device type, e.g. urn:schemas-upnp-org:device:MirrorScreen:1.</summary>
        public string Type { get; internal set; }
        /// <summary>URL of the device description document (the LOCATION of the SSDP answer).</summary>
        public string DocumentURL { get; internal set; }
        public string DeviceHost { get; internal set; }
        public string FriendlyName { get; internal set; }
        public string ModelDescription { get; internal set; }
    }

    public class Service
    {
        private static readonly string[] IntegerTypes = { "i1", "i2", "i4", "ui1", "ui2", "ui4", "int" };

        public Device Device { get; internal set; }
        public string ServiceTypeIdentifier { get; internal set; }
        public string ControlURL { get; internal set; }
        public string SCPDURL { get; internal set; }

        internal ServiceDescription CachedDescription;

        /// <summary>
        /// Posts the SOAP request to the control URL and returns the out arguments in document order,
        /// integer types as int, the others as strings. Throws on HTTP errors.
        /// </summary>
        public object[] InvokeAction(string actionName, object[] inArgs)
        {
            var arguments = this.Description().Actions[actionName].Arguments;
            var inNames = arguments.Where(a => a.Direction == "in").Select(a => a.Name).ToList();
            XNamespace s = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace u = ServiceTypeIdentifier;
            var envelope = new XElement(s + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", s.NamespaceName),
                new XAttribute(s + "encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/"),
                new XElement(s + "Body", new XElement(u + actionName, new XAttribute(XNamespace.Xmlns + "u", ServiceTypeIdentifier),
                    inArgs.Select((v, i) => new XElement(inNames[i], v)))));
            var body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting);

            var result = XDocument.Parse(Http.Send(ControlURL, body, $"\"{ServiceTypeIdentifier}#{actionName}\""))
                .Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
            return result.Elements().Select(e =>
            {
                var dataType = arguments.First(a => a.Name == e.Name.LocalName).DataType;
                return IntegerTypes.Contains(dataType) ? (object)int.Parse(e.Value) : e.Value;
            }).ToArray();
        }
    }

    internal static class Http
    {
        /// <summary>A GET, or a SOAP POST when body is given.</summary>
        public static string Send(string url, string body, string soapAction)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Proxy = null; // LAN devices only, never through a proxy
            request.Timeout = request.ReadWriteTimeout = 15000;
            request.KeepAlive = false;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "text/xml; charset=\"utf-8\"";
                request.Headers.Add("SOAPACTION", soapAction);
                var data = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
