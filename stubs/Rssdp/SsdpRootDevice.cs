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
        public int ServiceVersion { get; set; } = 1;
        public Uri ControlUrl { get; set; }
        public Uri EventSubUrl { get; set; }
        public Uri ScpdUrl { get; set; }

        /// <summary>urn:{namespace}:service:{type}:{version}</summary>
        public string FullServiceType => $"urn:{ServiceTypeNamespace}:service:{ServiceType}:{ServiceVersion}";
        public string ServiceId => $"urn:upnp-org:serviceId:{ServiceType}";
    }

    public class SsdpRootDevice
    {
        private readonly List<SsdpService> _services = new List<SsdpService>();

        public TimeSpan CacheLifetime { get; set; }
        public string FriendlyName { get; set; }
        public string Manufacturer { get; set; }
        public Uri ManufacturerUrl { get; set; }
        public string ModelDescription { get; set; }
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string DeviceType { get; set; }
        public string DeviceTypeNamespace { get; set; } = "schemas-upnp-org";
        public int DeviceVersion { get; set; } = 1;
        public string Uuid { get; set; }
        /// <summary>Where the description document is served (the LOCATION header).</summary>
        public Uri Location { get; set; }
        public Uri PresentationUrl { get; set; }
        public Uri UrlBase { get; set; }

        /// <summary>urn:{namespace}:device:{type}:{version}</summary>
        public string FullDeviceType => $"urn:{DeviceTypeNamespace}:device:{DeviceType}:{DeviceVersion}";
        public string Udn => Uuid != null && Uuid.StartsWith("uuid:", StringComparison.OrdinalIgnoreCase) ? Uuid : "uuid:" + Uuid;

        public IList<SsdpService> Services
        {
            get { lock (_services) return _services.ToList(); }
        }

        public void AddService(SsdpService service)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            lock (_services) _services.Add(service);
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
                    El("serviceId", s.ServiceId),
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
