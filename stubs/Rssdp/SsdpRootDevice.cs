// Stand-in for the Rssdp library, written for this project: the device and service model
// (only the members SSDPHelper, _fenneRelUPNPServer and FileTransferHelper use) and the
// UPnP device description document.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Rssdp
{
    public class SsdpService
    {
        public string Uuid { get; set; }
        public string ServiceType { get; set; }
        public string ServiceTypeNamespace { get; set; } = "schemas-upnp-org";
        public Uri ControlUrl { get; set; }
        public Uri EventSubUrl { get; set; }
        public Uri ScpdUrl { get; set; }

        /// <summary>
        /// The version is fixed at 1 here, where Rssdp's SsdpService builds the type from a
        /// ServiceVersion property.
        /// </summary>
        public string FullServiceType => $"urn:{ServiceTypeNamespace}:service:{ServiceType}:1";
    }

    public class SsdpRootDevice
    {
        public TimeSpan CacheLifetime { get; set; }
        public string FriendlyName { get; set; }
        public string Manufacturer { get; set; }
        public Uri ManufacturerUrl { get; set; }
        public string ModelDescription { get; set; }
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string DeviceType { get; set; }
        public string Uuid { get; set; }
        /// <summary>Where the description document is served (the LOCATION header).</summary>
        public Uri Location { get; set; }
        public Uri PresentationUrl { get; set; }
        public Uri UrlBase { get; set; }

        /// <summary>
        /// The namespace and version are fixed here (schemas-upnp-org, 1), where Rssdp builds the
        /// type from its DeviceTypeNamespace and DeviceVersion properties.
        /// </summary>
        public string FullDeviceType => $"urn:schemas-upnp-org:device:{DeviceType}:1";
        public string Udn => "uuid:" + Uuid;

        internal List<SsdpService> Services { get; } = new List<SsdpService>();

        public void AddService(SsdpService service)
        {
            // A null service is accepted here and fails only later, when the device is described
            // or announced; Rssdp's AddService throws ArgumentNullException at once.
            Services.Add(service);
        }

        public string ToDescriptionDocument()
        {
            XNamespace ns = "urn:schemas-upnp-org:device-1-0";
            XElement El(string name, object value) => value == null ? null : new XElement(ns + name, value.ToString());

            var device = new XElement(ns + "device",
                El("deviceType", FullDeviceType),
                El("friendlyName", FriendlyName),
                El("manufacturer", Manufacturer),
                El("manufacturerURL", ManufacturerUrl),
                El("modelDescription", ModelDescription),
                El("modelName", ModelName),
                El("modelNumber", ModelNumber),
                El("UDN", Udn),
                El("presentationURL", PresentationUrl),
                new XElement(ns + "serviceList", Services.Select(s => new XElement(ns + "service",
                    El("serviceType", s.FullServiceType),
                    El("serviceId", "urn:upnp-org:serviceId:" + s.ServiceType),
                    El("SCPDURL", s.ScpdUrl),
                    El("controlURL", s.ControlUrl),
                    El("eventSubURL", s.EventSubUrl)))));

            var root = new XElement(ns + "root",
                new XElement(ns + "specVersion", El("major", 1), El("minor", 0)),
                El("URLBase", UrlBase),
                device);
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + root.ToString();
        }
    }
}
