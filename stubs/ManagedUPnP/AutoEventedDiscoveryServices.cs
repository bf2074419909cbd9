// Stand-in for the ManagedUPnP library, written for this project: SSDP search for one service
// type, reading each device description, reporting every matching service through events.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ManagedUPnP
{
    /// <summary>
    /// Searches for services of one type. For every service found: CanCreateServiceFor (set CanCreate),
    /// CreateServiceFor (set CreatedAutoService), then StatusNotifyAction with Data = the created
    /// service. SearchComplete follows once the search window has closed and all found services
    /// were reported.
    /// </summary>
    public class AutoEventedDiscoveryServices<T> where T : class
    {
        public class CanCreateServiceForEventArgs : EventArgs
        {
            public Service Service { get; internal set; }
            public bool CanCreate { get; set; }
        }

        public class CreateServiceForEventArgs : EventArgs
        {
            public Service Service { get; internal set; }
            /// <summary>The object to report for the service; null skips it.</summary>
            public T CreatedAutoService { get; set; }
        }

        public class StatusNotifyActionEventArgs : EventArgs
        {
            public object Data { get; internal set; }
        }

        public delegate void StatusNotifyActionEventHandler(object sender, StatusNotifyActionEventArgs a);

        public event EventHandler<CanCreateServiceForEventArgs> CanCreateServiceFor;
        public event EventHandler<CreateServiceForEventArgs> CreateServiceFor;
        public event StatusNotifyActionEventHandler StatusNotifyAction;
        public event EventHandler SearchComplete;

        private const int MX = 3;
        private readonly string _serviceType;

        public AutoEventedDiscoveryServices(string serviceType)
        {
            _serviceType = serviceType;
        }

        /// <summary>Starts a search in the background.</summary>
        public void ReStartAsync()
        {
            new Thread(Search) { IsBackground = true, Name = "UPnP search" }.Start();
        }

        private void Search()
        {
            var locations = new List<string>();
            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Bind(new IPEndPoint(IPAddress.Any, 0));
                    socket.SendTo(Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\n" +
                        $"MAN: \"ssdp:discover\"\r\nMX: {MX}\r\nST: {_serviceType}\r\n\r\n"), new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900));
                    var buffer = new byte[8192];
                    var until = DateTime.UtcNow.AddSeconds(MX + 1);
                    while (DateTime.UtcNow < until)
                    {
                        if (socket.Poll(100 * 1000, SelectMode.SelectRead))
                        {
                            var location = Encoding.UTF8.GetString(buffer, 0, socket.Receive(buffer)).Split('\n')
                                .FirstOrDefault(l => l.StartsWith("LOCATION:", StringComparison.OrdinalIgnoreCase))?.Substring(9).Trim();
                            if (location != null && !locations.Contains(location))
                            {
                                locations.Add(location);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ManagedUPnP stand-in: search failed: " + ex.Message);
            }
            foreach (var location in locations)
            {
                try
                {
                    ReadDevice(location);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ManagedUPnP stand-in: device " + location + ": " + ex.Message);
                }
            }
            SearchComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Reads the description at location and reports each service of our type.</summary>
        private void ReadDevice(string location)
        {
            var doc = XDocument.Parse(Http.Send(location, null, null));
            foreach (var s in doc.Descendants().Where(e => e.Name.LocalName == "service" && Child(e, "serviceType") == _serviceType))
            {
                var device = s.Parent.Parent;
                var service = new Service
                {
                    Device = new Device
                    {
                        Type = Child(device, "deviceType"),
                        DocumentURL = location,
                        DeviceHost = new Uri(location).Host,
                        FriendlyName = Child(device, "friendlyName"),
                        ModelDescription = Child(device, "modelDescription"),
                    },
                    ServiceTypeIdentifier = _serviceType,
                    ControlURL = new Uri(new Uri(location), Child(s, "controlURL")).ToString(),
                    SCPDURL = new Uri(new Uri(location), Child(s, "SCPDURL")).ToString(),
                };
                var can = new CanCreateServiceForEventArgs { Service = service };
                CanCreateServiceFor?.Invoke(this, can);
                var create = new CreateServiceForEventArgs { Service = service };
                if (can.CanCreate)
                {
                    CreateServiceFor?.Invoke(this, create);
                }
                if (create.CreatedAutoService != null)
                {
                    StatusNotifyAction?.Invoke(this, new StatusNotifyActionEventArgs { Data = create.CreatedAutoService });
                }
            }
        }

        internal static string Child(XElement e, string localName) =>
            e.Elements().FirstOrDefault(c => c.Name.LocalName == localName)?.Value.Trim();
    }
}
