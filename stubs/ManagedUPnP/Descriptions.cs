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
        public string DeviceType { get; internal set; }
        public string FriendlyName { get; internal set; }
        public string ModelDescription { get; internal set; }
        public string UDN { get; internal set; }
    }

    /// <summary>The device entry that a service belongs to.</summary>
    public class DeviceServiceDescription
    {
        public DeviceDescription Device { get; internal set; }
        public string ServiceType { get; internal set; }
        public string ServiceId { get; internal set; }
    }

    public class ArgumentDescription
    {
        public string Name { get; internal set; }
        /// <summary>"in" or "out".</summary>
        public string Direction { get; internal set; }
        public string RelatedStateVariable { get; internal set; }
        /// <summary>UPnP data type of the related state variable (string if not declared).</summary>
        public string DataType { get; internal set; }
    }

    public class ActionDescription
    {
        public string Name { get; internal set; }
        public List<ArgumentDescription> Arguments { get; } = new List<ArgumentDescription>();
    }

    public class ServiceDescription
    {
        public DeviceServiceDescription Parent { get; internal set; }
        public Dictionary<string, ActionDescription> Actions { get; } = new Dictionary<string, ActionDescription>();
    }

    public static class ServiceExtensions
    {
        /// <summary>
        /// Fetches and parses the service's SCPD (once; the result is kept on the service).
        /// Returns null if the SCPD cannot be fetched or parsed.
        /// </summary>
        public static ServiceDescription Description(this Service service)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            if (service.CachedDescription != null) return service.CachedDescription;
            try
            {
                var scpd = XDocument.Parse(Http.Get(service.SCPDURL));
                var types = scpd.Descendants().Where(e => e.Name.LocalName == "stateVariable")
                    .GroupBy(v => Child(v, "name"))
                    .Where(g => g.Key != null)
                    .ToDictionary(g => g.Key, g => Child(g.First(), "dataType") ?? "string");

                var description = new ServiceDescription
                {
                    Parent = new DeviceServiceDescription
                    {
                        ServiceType = service.ServiceTypeIdentifier,
                        ServiceId = service.Id,
                        Device = new DeviceDescription
                        {
                            DeviceType = service.Device.Type,
                            FriendlyName = service.Device.FriendlyName,
                            ModelDescription = service.Device.ModelDescription,
                            UDN = service.Device.UniqueDeviceName,
                        },
                    },
                };
                foreach (var a in scpd.Descendants().Where(e => e.Name.LocalName == "action"))
                {
                    var action = new ActionDescription { Name = Child(a, "name") };
                    if (action.Name == null) continue;
                    foreach (var arg in a.Descendants().Where(e => e.Name.LocalName == "argument"))
                    {
                        var related = Child(arg, "relatedStateVariable");
                        action.Arguments.Add(new ArgumentDescription
                        {
                            Name = Child(arg, "name"),
                            Direction = (Child(arg, "direction") ?? "in").ToLowerInvariant(),
                            RelatedStateVariable = related,
                            DataType = related != null && types.TryGetValue(related, out var t) ? t : "string",
                        });
                    }
                    action.Arguments.RemoveAll(x => x.Name == null);
                    description.Actions[action.Name] = action;
                }
                return service.CachedDescription = description;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("ManagedUPnP stand-in: SCPD " + service.SCPDURL + ": " + ex.Message);
                return null;
            }
        }

        internal static string Child(XElement e, string localName) =>
            e.Elements().FirstOrDefault(c => c.Name.LocalName == localName)?.Value.Trim();
    }
}
