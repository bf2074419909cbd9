// Stand-in for the ManagedUPnP library, written for this project: SSDP search for one service
// type, reading each device description, reporting every matching service through events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ManagedUPnP.Descriptions;

namespace ManagedUPnP
{
    public enum NotifyAction
    {
        /// <summary>A service was found and created; Data is the created service (T).</summary>
        ServiceAdded,
    }

    /// <summary>
    /// Searches for services of one type. For every service found: CanCreateServiceFor (set CanCreate),
    /// CreateServiceFor (set CreatedAutoService), then StatusNotifyAction with Data = the created
    /// service. Handlers are called one at a time, never with other Data. SearchComplete follows once
    /// the search window has closed and all found services were reported.
    /// </summary>
    public class AutoEventedDiscoveryServices<T> where T : class
    {
        public class CanCreateServiceForEventArgs : EventArgs
        {
            internal CanCreateServiceForEventArgs(Service service) { Service = service; }
            public Service Service { get; }
            /// <summary>Set to true to have the service created; false by default.</summary>
            public bool CanCreate { get; set; }
        }

        public class CreateServiceForEventArgs : EventArgs
        {
            internal CreateServiceForEventArgs(Service service) { Service = service; }
            public Service Service { get; }
            /// <summary>The object to report for the service; null (the default) skips it.</summary>
            public T CreatedAutoService { get; set; }
        }

        public class StatusNotifyActionEventArgs : EventArgs
        {
            internal StatusNotifyActionEventArgs(NotifyAction action, object data) { NotifyAction = action; Data = data; }
            public NotifyAction NotifyAction { get; }
            public object Data { get; }
        }

        public delegate void CanCreateServiceForEventHandler(object sender, CanCreateServiceForEventArgs a);
        public delegate void CreateServiceForEventHandler(object sender, CreateServiceForEventArgs a);
        public delegate void StatusNotifyActionEventHandler(object sender, StatusNotifyActionEventArgs a);

        public event CanCreateServiceForEventHandler CanCreateServiceFor;
        public event CreateServiceForEventHandler CreateServiceFor;
        public event StatusNotifyActionEventHandler StatusNotifyAction;
        public event EventHandler SearchComplete;

        private const int MX = 3, Repeats = 3, RepeatMs = 500;
        private static readonly IPEndPoint Multicast = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
        private readonly object _lock = new object();
        private readonly object _raiseLock = new object();
        private CancellationTokenSource _cts;

        public AutoEventedDiscoveryServices(string serviceType)
        {
            ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
        }

        public string ServiceType { get; }

        /// <summary>Stops a search in progress and starts a new one in the background; every service is reported again.</summary>
        public void ReStartAsync()
        {
            CancellationTokenSource cts;
            lock (_lock)
            {
                _cts?.Cancel();
                cts = _cts = new CancellationTokenSource();
            }
            new Thread(() => Search(cts.Token)) { IsBackground = true, Name = "UPnP search" }.Start();
        }

        private void Search(CancellationToken token)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var pending = new List<Task>();
            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Bind(new IPEndPoint(IPAddress.Any, 0));
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 4);
                    var request = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\n" +
                        $"MAN: \"ssdp:discover\"\r\nMX: {MX}\r\nST: {ServiceType}\r\n\r\n");
                    var buffer = new byte[8192];
                    var start = DateTime.UtcNow;
                    var end = TimeSpan.FromMilliseconds((Repeats - 1) * RepeatMs + MX * 1000 + 500);
                    int sent = 0;
                    while (!token.IsCancellationRequested)
                    {
                        var elapsed = DateTime.UtcNow - start;
                        if (elapsed > end) break;
                        if (sent < Repeats && elapsed.TotalMilliseconds >= sent * RepeatMs)
                        {
                            SendSearch(socket, request);
                            sent++;
                        }
                        if (!socket.Poll(100 * 1000, SelectMode.SelectRead)) continue;
                        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        int n = socket.ReceiveFrom(buffer, ref from);
                        var location = LocationOf(Encoding.UTF8.GetString(buffer, 0, n));
                        if (location != null && seen.Add(location))
                            pending.Add(Task.Run(() => ReadDevice(location, token)));
                    }
                }
            }
            catch (Exception ex)
            {
                Log("search failed: " + ex.Message);
            }
            try { Task.WaitAll(pending.ToArray()); } catch (AggregateException) { }
            if (!token.IsCancellationRequested)
                Raise(token, () => SearchComplete?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>Sends the M-SEARCH out of every local IPv4 interface (or the default route if none works).</summary>
        private static void SendSearch(Socket socket, byte[] request)
        {
            bool any = false;
            IEnumerable<IPAddress> addresses;
            try
            {
                addresses = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(i => i.OperationalStatus != OperationalStatus.Down)
                    .SelectMany(i => i.GetIPProperties().UnicastAddresses.Select(u => u.Address))
                    .Where(a => a.AddressFamily == AddressFamily.InterNetwork).Distinct().ToList();
            }
            catch (Exception) { addresses = Enumerable.Empty<IPAddress>(); }
            foreach (var address in addresses)
            {
                try
                {
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, address.GetAddressBytes());
                    socket.SendTo(request, Multicast);
                    any = true;
                }
                catch (SocketException) { }
            }
            if (!any) socket.SendTo(request, Multicast);
        }

        private static string LocationOf(string response)
        {
            var lines = response.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (!lines[0].StartsWith("HTTP/1.", StringComparison.OrdinalIgnoreCase) || !lines[0].Contains(" 200")) return null;
            var header = lines.FirstOrDefault(l => l.StartsWith("LOCATION:", StringComparison.OrdinalIgnoreCase));
            var location = header?.Substring("LOCATION:".Length).Trim();
            return Uri.IsWellFormedUriString(location, UriKind.Absolute) ? location : null;
        }

        /// <summary>Reads the description at <paramref name="location"/> and reports each service of our type.</summary>
        private void ReadDevice(string location, CancellationToken token)
        {
            try
            {
                var doc = XDocument.Parse(Http.Get(location));
                var urlBase = doc.Root == null ? null : ServiceExtensions.Child(doc.Root, "URLBase");
                var baseUri = new Uri(string.IsNullOrEmpty(urlBase) ? location : urlBase);
                string Resolve(string url) => url == null ? null : new Uri(baseUri, url).ToString();

                foreach (var s in doc.Descendants().Where(e => e.Name.LocalName == "service"
                             && string.Equals(ServiceExtensions.Child(e, "serviceType"), ServiceType, StringComparison.OrdinalIgnoreCase)))
                {
                    var device = s.Parent?.Parent;
                    if (device == null) continue;
                    var service = new Service
                    {
                        Device = new Device
                        {
                            Type = ServiceExtensions.Child(device, "deviceType"),
                            DocumentURL = location,
                            DeviceHost = new Uri(location).Host,
                            UniqueDeviceName = ServiceExtensions.Child(device, "UDN"),
                            FriendlyName = ServiceExtensions.Child(device, "friendlyName"),
                            ModelDescription = ServiceExtensions.Child(device, "modelDescription"),
                        },
                        ServiceTypeIdentifier = ServiceExtensions.Child(s, "serviceType"),
                        Id = ServiceExtensions.Child(s, "serviceId"),
                        ControlURL = Resolve(ServiceExtensions.Child(s, "controlURL")),
                        SCPDURL = Resolve(ServiceExtensions.Child(s, "SCPDURL")),
                        EventSubURL = Resolve(ServiceExtensions.Child(s, "eventSubURL")),
                    };
                    Raise(token, () =>
                    {
                        var can = new CanCreateServiceForEventArgs(service);
                        CanCreateServiceFor?.Invoke(this, can);
                        if (!can.CanCreate) return;
                        var create = new CreateServiceForEventArgs(service);
                        CreateServiceFor?.Invoke(this, create);
                        if (create.CreatedAutoService == null) return;
                        StatusNotifyAction?.Invoke(this, new StatusNotifyActionEventArgs(NotifyAction.ServiceAdded, create.CreatedAutoService));
                    });
                }
            }
            catch (Exception ex)
            {
                Log("device " + location + ": " + ex.Message);
            }
        }

        /// <summary>Calls handlers one at a time; their exceptions are logged and do not stop the search.</summary>
        private void Raise(CancellationToken token, Action raise)
        {
            lock (_raiseLock)
            {
                if (token.IsCancellationRequested) return;
                try { raise(); }
                catch (Exception ex) { Log("event handler threw: " + ex); }
            }
        }

        private static void Log(string message) => System.Diagnostics.Trace.WriteLine("ManagedUPnP stand-in: " + message);
    }
}
