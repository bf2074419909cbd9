using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GarroTra.Utilities
{
    public static class IPHelper
    {
        private const string LoopbackIP = "127.0.0.1";

        static IPHelper()
        {
            NetworkChange.NetworkAddressChanged += (sender, e) => Raise();
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => Raise();
        }

        /// <summary>
        /// The local address (GetLocalIPStr) and whether it is not loopback, on each network change.
        /// </summary>
        public static event Action<string, bool> NetworkAddressChanged;

        /// <summary>
        /// The IPv4 addresses of the interfaces that are up, those with a gateway (the LAN) first;
        /// "127.0.0.1" alone when there is none.
        /// </summary>
        public static IEnumerable<string> GetIPAddress()
        {
            var addresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetIPProperties())
                .OrderByDescending(p => p.GatewayAddresses.Count > 0)
                .SelectMany(p => p.UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .ToList();
            if (addresses.Count == 0)
            {
                addresses.Add(LoopbackIP);
            }
            return addresses;
        }

        public static string GetLocalIPStr()
        {
            return GetIPAddress().First();
        }

        private static void Raise()
        {
            string ip = GetLocalIPStr();
            NetworkAddressChanged?.Invoke(ip, ip != LoopbackIP);
        }
    }
}
