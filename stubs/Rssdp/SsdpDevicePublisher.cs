// Stand-in for the Rssdp library, written for this project: publishes root devices over SSDP
// (answers M-SEARCH by unicast, sends NOTIFY ssdp:alive / ssdp:byebye).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rssdp.Infrastructure;

namespace Rssdp
{
    public class SsdpDevicePublisher : IDisposable
    {
        private static readonly string ServerHeader =
            $"{Environment.OSVersion.Platform}/{Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor} UPnP/1.0 RssdpStandIn/1.0";

        private readonly ISsdpCommunicationsServer _server;
        private readonly ISsdpLogger _logger;
        private readonly List<SsdpRootDevice> _devices = new List<SsdpRootDevice>();
        private readonly Random _random = new Random();
        private readonly Timer _timer;
        private TimeSpan _interval;
        private volatile bool _disposed;

        public SsdpDevicePublisher(ISsdpCommunicationsServer communicationsServer, ISsdpLogger log)
        {
            _server = communicationsServer ?? throw new ArgumentNullException(nameof(communicationsServer));
            _logger = log ?? NullLogger.Instance;
            _timer = new Timer(_ => SendAliveForAll(), null, Timeout.Infinite, Timeout.Infinite);
            _server.MessageReceived += OnMessageReceived;
            _server.BeginListening();
        }

        /// <summary>How often ssdp:alive is repeated for every device; zero means never.</summary>
        public TimeSpan NotificationBroadcastInterval
        {
            get => _interval;
            set
            {
                _interval = value;
                if (!_disposed)
                    _timer.Change(value > TimeSpan.Zero ? value : Timeout.InfiniteTimeSpan, value > TimeSpan.Zero ? value : Timeout.InfiniteTimeSpan);
            }
        }

        public void AddDevice(SsdpRootDevice device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (_disposed) throw new ObjectDisposedException(nameof(SsdpDevicePublisher));
            lock (_devices)
            {
                if (_devices.Contains(device)) return;
                _devices.Add(device);
            }
            SendNotify(device, alive: true);
        }

        public void RemoveDevice(SsdpRootDevice device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            bool removed;
            lock (_devices) removed = _devices.Remove(device);
            if (removed && !_disposed) SendNotify(device, alive: false);
        }

        public void Dispose()
        {
            if (_disposed) return;
            SsdpRootDevice[] left;
            lock (_devices) { left = _devices.ToArray(); _devices.Clear(); }
            foreach (var device in left) SendNotify(device, alive: false);
            _disposed = true;
            _timer.Dispose();
            _server.MessageReceived -= OnMessageReceived;
            _server.Dispose();
        }

        /// <summary>(notification type, USN) pairs of a root device: rootdevice, uuid, device type, service types.</summary>
        private static IEnumerable<KeyValuePair<string, string>> Targets(SsdpRootDevice d)
        {
            yield return Pair("upnp:rootdevice", d.Udn + "::upnp:rootdevice");
            yield return Pair(d.Udn, d.Udn);
            yield return Pair(d.FullDeviceType, d.Udn + "::" + d.FullDeviceType);
            foreach (var type in d.Services.Select(s => s.FullServiceType).Distinct())
                yield return Pair(type, d.Udn + "::" + type);
        }

        private static KeyValuePair<string, string> Pair(string a, string b) => new KeyValuePair<string, string>(a, b);

        private static int MaxAge(SsdpRootDevice d) =>
            d.CacheLifetime > TimeSpan.Zero ? (int)d.CacheLifetime.TotalSeconds : 1800;

        private void SendAliveForAll()
        {
            SsdpRootDevice[] devices;
            lock (_devices) devices = _devices.ToArray();
            foreach (var device in devices) SendNotify(device, alive: true);
        }

        private void SendNotify(SsdpRootDevice device, bool alive)
        {
            foreach (var t in Targets(device))
            {
                var sb = new StringBuilder("NOTIFY * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\n");
                if (alive)
                {
                    sb.Append($"CACHE-CONTROL: max-age={MaxAge(device)}\r\n");
                    sb.Append($"LOCATION: {device.Location}\r\n");
                    sb.Append($"SERVER: {ServerHeader}\r\n");
                }
                sb.Append($"NT: {t.Key}\r\nNTS: {(alive ? "ssdp:alive" : "ssdp:byebye")}\r\nUSN: {t.Value}\r\n\r\n");
                Send(sb.ToString(), null);
            }
        }

        private void Send(string message, IPEndPoint to)
        {
            try
            {
                if (to == null) _server.SendMulticastMessage(message);
                else _server.SendMessage(message, to);
            }
            catch (Exception ex)
            {
                _logger.LogError("SSDP send failed: " + ex.Message);
            }
        }

        private void OnMessageReceived(string message, IPEndPoint from)
        {
            var lines = message.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (!lines[0].StartsWith("M-SEARCH ", StringComparison.OrdinalIgnoreCase)) return;
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            if (!headers.TryGetValue("MAN", out var man) || man.Trim('"') != "ssdp:discover") return;
            if (!headers.TryGetValue("ST", out var st) || st.Length == 0) return;
            int.TryParse(headers.TryGetValue("MX", out var mx) ? mx : "1", out int mxSeconds);
            mxSeconds = Math.Max(0, Math.Min(mxSeconds, 5));

            SsdpRootDevice[] devices;
            lock (_devices) devices = _devices.ToArray();
            var replies = new List<string>();
            foreach (var device in devices)
                foreach (var t in Targets(device))
                    if (st == "ssdp:all" || string.Equals(st, t.Key, StringComparison.OrdinalIgnoreCase))
                        replies.Add("HTTP/1.1 200 OK\r\n" +
                                    $"CACHE-CONTROL: max-age={MaxAge(device)}\r\n" +
                                    $"DATE: {DateTime.UtcNow:r}\r\n" +
                                    "EXT:\r\n" +
                                    $"LOCATION: {device.Location}\r\n" +
                                    $"SERVER: {ServerHeader}\r\n" +
                                    $"ST: {t.Key}\r\n" +
                                    $"USN: {t.Value}\r\n\r\n");
            if (replies.Count == 0) return;

            int delay;
            lock (_random) delay = _random.Next(0, mxSeconds * 1000 + 1);
            Task.Delay(delay).ContinueWith(_ =>
            {
                if (_disposed) return;
                foreach (var reply in replies) Send(reply, from);
            });
        }
    }
}
