// Stand-in for the ManagedUPnP library, written for this project: a discovered device and one of
// its services, with SOAP action invocation over HTTP.
using System;
using System.Collections.Generic;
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
        /// <summary>Full device type, e.g. urn:schemas-upnp-org:device:SwiftMirror:1.</summary>
        public string Type { get; internal set; }
        /// <summary>URL of the device description document (the LOCATION of the SSDP answer).</summary>
        public string DocumentURL { get; internal set; }
        /// <summary>Host name or IP address of DocumentURL.</summary>
        public string DeviceHost { get; internal set; }
        public string UniqueDeviceName { get; internal set; }
        public string FriendlyName { get; internal set; }
        public string ModelDescription { get; internal set; }
    }

    public class Service
    {
        public Device Device { get; internal set; }
        public string ServiceTypeIdentifier { get; internal set; }
        public string Id { get; internal set; }
        public string ControlURL { get; internal set; }
        public string SCPDURL { get; internal set; }
        public string EventSubURL { get; internal set; }

        internal ServiceDescription CachedDescription;

        /// <summary>
        /// Posts the SOAP request for <paramref name="actionName"/> to the control URL and returns the
        /// out arguments in document order. Integer types become int (long if too large), boolean bool,
        /// floating types double; untyped or unknown arguments stay strings. Throws on HTTP or SOAP errors.
        /// </summary>
        public object[] InvokeAction(string actionName, object[] inArgs)
        {
            inArgs = inArgs ?? new object[0];
            ActionDescription action = null;
            this.Description()?.Actions.TryGetValue(actionName, out action);
            var inNames = action?.Arguments.Where(a => a.Direction == "in").Select(a => a.Name).ToList() ?? new List<string>();

            XNamespace s = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace u = ServiceTypeIdentifier;
            var call = new XElement(u + actionName, new XAttribute(XNamespace.Xmlns + "u", ServiceTypeIdentifier),
                inArgs.Select((v, i) => new XElement(i < inNames.Count ? inNames[i] : "arg" + i, ToUPnPString(v))));
            var envelope = new XElement(s + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", s.NamespaceName),
                new XAttribute(s + "encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/"),
                new XElement(s + "Body", call));
            var body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting);

            string responseText = Http.Post(ControlURL, body, $"\"{ServiceTypeIdentifier}#{actionName}\"");
            var responseBody = XDocument.Parse(responseText).Descendants().FirstOrDefault(e => e.Name.LocalName == "Body")
                               ?? throw new InvalidDataException("SOAP response without Body");
            var result = responseBody.Elements().FirstOrDefault()
                         ?? throw new InvalidDataException("SOAP response without action response");
            if (result.Name.LocalName == "Fault")
                throw new InvalidOperationException("UPnP action " + actionName + " failed: " + (string)result.Descendants().LastOrDefault(e => !e.HasElements));

            var outArgs = action?.Arguments.Where(a => a.Direction == "out").ToList();
            return result.Elements().Select(e =>
            {
                var arg = outArgs?.FirstOrDefault(a => a.Name == e.Name.LocalName);
                return FromUPnPString(e.Value, arg?.DataType);
            }).ToArray();
        }

        private static string ToUPnPString(object v)
        {
            switch (v)
            {
                case null: return string.Empty;
                case bool b: return b ? "1" : "0";
                case byte[] bytes: return Convert.ToBase64String(bytes);
                case IFormattable f: return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        internal static object FromUPnPString(string value, string dataType)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                switch ((dataType ?? "string").ToLowerInvariant())
                {
                    case "ui1": case "ui2": case "ui4": case "ui8": case "i1": case "i2": case "i4": case "i8": case "int":
                        long l = long.Parse(value.Trim(), inv);
                        return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                    case "r4": case "r8": case "number": case "float": case "fixed.14.4":
                        return double.Parse(value.Trim(), inv);
                    case "boolean":
                        var t = value.Trim().ToLowerInvariant();
                        return t == "1" || t == "true" || t == "yes";
                    case "bin.base64":
                        return Convert.FromBase64String(value.Trim());
                    default:
                        return value;
                }
            }
            catch (FormatException)
            {
                return value;
            }
        }
    }

    internal static class Http
    {
        public static string Get(string url) => Send(url, null, null);

        public static string Post(string url, string body, string soapAction) => Send(url, body, soapAction);

        private static string Send(string url, string body, string soapAction)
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
                request.ContentLength = data.Length;
                using (var stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch (WebException ex) when (body != null && ex.Response is HttpWebResponse error && (int)error.StatusCode == 500)
            {
                // A SOAP fault comes back as 500 with an envelope: return it so the caller reports it.
                using (error)
                using (var reader = new StreamReader(error.GetResponseStream(), Encoding.UTF8))
                {
                    var text = reader.ReadToEnd();
                    if (text.IndexOf("Fault", StringComparison.Ordinal) < 0) throw;
                    return text;
                }
            }
        }
    }
}
