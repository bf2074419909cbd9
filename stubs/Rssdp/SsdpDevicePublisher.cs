// Stand-in for the Rssdp library, written for this project: publishes root devices over SSDP
// (answers M-SEARCH by unicast, sends NOTIFY ssdp:alive / ssdp:byebye).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Rssdp.Infrastructure;

namespace Rssdp
{
    public class SsdpDevicePublisher : IDisposable
    {
        private const string ServerHeader = "SERVER: UPnP/1.0 RssdpStandIn/1.0\r\n";

        private readonly SsdpCommunicationsServer _server;
        private readonly List<SsdpRootDevice> _devices = new List<SsdpRootDevice>();
        private readonly Timer _timer;

        public SsdpDevicePublisher(SsdpCommunicationsServer communicationsServer, NullLogger log)
        {
            _server = communicationsServer;
            _timer = new Timer(_ => SendAliveForAll());
            _server.MessageReceived += OnMessageReceived;
            _server.BeginListening();
        }

        /// <summary>How often ssdp:alive is repeated for every device.</summary>
        public TimeSpan NotificationBroadcastInterval
        {
            set { _timer.Change(value, value); }
        }

        /// <summary>
        /// After Dispose this still adds the device, and its sends fail silently, where Rssdp's
        /// AddDevice throws ObjectDisposedException; a null device is added and then gets a
        /// NullReferenceException from the notify step, not Rssdp's ArgumentNullException.
        /// </summary>
        public void AddDevice(SsdpRootDevice device)
        {
            lock (_devices)
            {
                _devices.Add(device);
            }
            SendNotify(device, true);
        }

        public void RemoveDevice(SsdpRootDevice device)
        {
            bool removed;
            lock (_devices)
            {
                removed = _devices.Remove(device);
            }
            if (removed)
            {
                SendNotify(device, false);
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
            foreach (var device in Devices())
            {
                RemoveDevice(device);
            }
            _server.Dispose();
        }

        private SsdpRootDevice[] Devices()
        {
            lock (_devices)
            {
                return _devices.ToArray();
            }
        }

        /// <summary>(notification type, USN) of a root device: rootdevice, uuid, device type, service types.</summary>
        private static IEnumerable<(string Nt, string Usn)> Targets(SsdpRootDevice d)
        {
            yield return ("upnp:rootdevice", d.Udn + "::upnp:rootdevice");
            yield return (d.Udn, d.Udn);
            yield return (d.FullDeviceType, d.Udn + "::" + d.FullDeviceType);
            foreach (var type in d.Services.Select(s => s.FullServiceType).Distinct())
            {
                yield return (type, d.Udn + "::" + type);
            }
        }

        private void SendAliveForAll()
        {
            foreach (var device in Devices())
            {
                SendNotify(device, true);
            }
        }

        private void SendNotify(SsdpRootDevice device, bool alive)
        {
            foreach (var t in Targets(device))
            {
                var head = alive
                    ? $"CACHE-CONTROL: max-age={(int)device.CacheLifetime.TotalSeconds}\r\nLOCATION: {device.Location}\r\n{ServerHeader}"
                    : "";
                Send($"NOTIFY * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\n{head}NT: {t.Nt}\r\nNTS: ssdp:{(alive ? "alive" : "byebye")}\r\nUSN: {t.Usn}\r\n\r\n",
                    SsdpCommunicationsServer.MulticastEndPoint);
            }
        }

        /// <summary>A send that fails (the network went away) is dropped, as UDP would.</summary>
        private void Send(string message, IPEndPoint to)
        {
            try
            {
                _server.SendMessage(message, to);
            }
            catch (Exception)
            {
            }
        }

        private void OnMessageReceived(string message, IPEndPoint from)
        {
            var lines = message.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var st = lines.FirstOrDefault(l => l.StartsWith("ST:", StringComparison.OrdinalIgnoreCase))?.Substring(3).Trim();
            if (!lines[0].StartsWith("M-SEARCH ", StringComparison.OrdinalIgnoreCase) || st == null)
            {
                return;
            }
            // Answers go out at once, where Rssdp waits a random delay within the request's MX
            // seconds before it answers.
            foreach (var device in Devices())
            {
                foreach (var t in Targets(device).Where(t => st == "ssdp:all" || string.Equals(st, t.Nt, StringComparison.OrdinalIgnoreCase)))
                {
                    Send($"HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age={(int)device.CacheLifetime.TotalSeconds}\r\nEXT:\r\n" +
                         $"LOCATION: {device.Location}\r\n{ServerHeader}ST: {t.Nt}\r\nUSN: {t.Usn}\r\n\r\n", from);
                }
            }
        }
    }
}
