// Stand-in for the ManagedUPnP library, written for this project: the service description read
// from the service's SCPD document.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ManagedUPnP.Descriptions
{
    public class DeviceDescription
    {
        public string FriendlyName { get; internal set; }
        public string ModelDescription { get; internal set; }
    }

    /// <summary>The device entry that a service belongs to.</summary>
    public class DeviceServiceDescription
    {
        public DeviceDescription Device { get; internal set; }
    }

    public class ArgumentDescription
    {
        public string Name { get; internal set; }
        /// <summary>"in" or "out".</summary>
        public string Direction { get; internal set; }
        /// <summary>The UPnP data type of its state variable.</summary>
        public string DataType { get; internal set; }
    }

    public class ActionDescription
    {
        public List<ArgumentDescription> Arguments { get; internal set; }
    }

    public class ServiceDescription
    {
        public DeviceServiceDescription Parent { get; internal set; }
        public Dictionary<string, ActionDescription> Actions { get; internal set; }
    }

    public static class ServiceExtensions
    {
        /// <summary>
        /// Reads the service's SCPD once; null when it cannot be fetched or parsed.
        /// </summary>
        public static ServiceDescription Description(this Service service)
        {
            try
            {
                return service.CachedDescription ?? (service.CachedDescription = Read(service));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static ServiceDescription Read(Service service)
        {
            var scpd = XDocument.Parse(Http.Send(service.SCPDURL, null, null));
            var types = scpd.Descendants().Where(e => e.Name.LocalName == "stateVariable")
                .ToDictionary(v => Child(v, "name"), v => Child(v, "dataType"));
            return new ServiceDescription
            {
                Parent = new DeviceServiceDescription
                {
                    Device = new DeviceDescription { FriendlyName = service.Device.FriendlyName, ModelDescription = service.Device.ModelDescription },
                },
                Actions = scpd.Descendants().Where(e => e.Name.LocalName == "action").ToDictionary(a => Child(a, "name"), a => new ActionDescription
                {
                    Arguments = a.Descendants().Where(e => e.Name.LocalName == "argument").Select(arg => new ArgumentDescription
                    {
                        Name = Child(arg, "name"),
                        Direction = Child(arg, "direction"),
                        DataType = types[Child(arg, "relatedStateVariable")],
                    }).ToList(),
                }),
            };
        }

        private static string Child(XElement e, string localName) =>
            e.Elements().FirstOrDefault(c => c.Name.LocalName == localName)?.Value.Trim();
    }
}
