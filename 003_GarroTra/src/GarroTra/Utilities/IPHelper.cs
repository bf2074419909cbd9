using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GarroTra.Utilities
{
    public static class IPHelper
    {
        private const string LoopbackIP = "127.0.0.1";

        private static readonly Log _log = new Log("IPHelper");
        private static readonly object _lockObj = new object();
        private static Action<string, bool> _networkAddressChanged;
        private static bool _isHooked = false;

        /// <summary>
        /// Raised on the system's network notification thread when an address or the network
        /// availability changes. The arguments are the current local address (GetLocalIPStr) and
        /// whether a non-loopback IPv4 address is there. The system events are hooked on the
        /// first subscription.
        /// </summary>
        public static event Action<string, bool> NetworkAddressChanged
        {
            add
            {
                lock (_lockObj)
                {
                    HookSystemEvents();
                    _networkAddressChanged += value;
                }
            }
            remove
            {
                lock (_lockObj)
                {
                    _networkAddressChanged -= value;
                }
            }
        }

        /// <summary>
        /// This machine's IPv4 addresses, best first: interfaces that are up and have a gateway
        /// come before the rest, and link-local (169.254.x.x) addresses come last. Loopback is left
        /// out unless there is nothing else, in which case the only item is "127.0.0.1".
        /// </summary>
        public static IEnumerable<string> GetIPAddress()
        {
            var found = new List<KeyValuePair<int, string>>();
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    // Some working Linux interfaces report Unknown, so only those known to be
                    // down are skipped.
                    if (nic.OperationalStatus != OperationalStatus.Up && nic.OperationalStatus != OperationalStatus.Unknown)
                    {
                        continue;
                    }

                    var properties = nic.GetIPProperties();
                    bool hasGateway = properties.GatewayAddresses.Any(g => g.Address != null
                        && g.Address.AddressFamily == AddressFamily.InterNetwork
                        && !g.Address.Equals(IPAddress.Any));

                    foreach (var unicast in properties.UnicastAddresses)
                    {
                        var address = unicast.Address;
                        if (address.AddressFamily != AddressFamily.InterNetwork || IPAddress.IsLoopback(address))
                        {
                            continue;
                        }

                        int rank = 0;
                        if (nic.OperationalStatus == OperationalStatus.Up)
                        {
                            rank += 1;
                        }
                        if (hasGateway)
                        {
                            rank += 2;
                        }
                        if (address.GetAddressBytes()[0] == 169 && address.GetAddressBytes()[1] == 254)
                        {
                            rank -= 4;
                        }
                        found.Add(new KeyValuePair<int, string>(rank, address.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                _log.W("GetIPAddress failed: {0}", ex.Message);
            }

            var result = found.OrderByDescending(o => o.Key)
                .Select(o => o.Value)
                .Distinct()
                .ToList();
            if (result.Count == 0)
            {
                result.Add(LoopbackIP);
            }
            return result;
        }

        /// <summary>
        /// The best local IPv4 address, or "127.0.0.1" when there is no other.
        /// </summary>
        public static string GetLocalIPStr()
        {
            return GetIPAddress().FirstOrDefault() ?? LoopbackIP;
        }

        private static void HookSystemEvents()
        {
            if (_isHooked)
            {
                return;
            }
            _isHooked = true;
            try
            {
                NetworkChange.NetworkAddressChanged += (sender, e) => Raise();
                NetworkChange.NetworkAvailabilityChanged += (sender, e) => Raise();
            }
            catch (Exception ex)
            {
                _log.W("Cannot watch network changes: {0}", ex.Message);
            }
        }

        private static void Raise()
        {
            Action<string, bool> handlers;
            lock (_lockObj)
            {
                handlers = _networkAddressChanged;
            }
            if (handlers == null)
            {
                return;
            }
            try
            {
                string ip = GetLocalIPStr();
                bool isAvailable = ip != LoopbackIP;
                _log.I("Network changed, ip:{0}, available:{1}", ip, isAvailable);
                handlers(ip, isAvailable);
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }
    }
}
