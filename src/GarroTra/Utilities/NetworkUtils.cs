using System;
using System.Diagnostics;
using System.Linq;

namespace GarroTra.Utilities
{
    public static class NetworkUtils
    {
        /// <summary>
        /// The connected Wi-Fi's SSID from "netsh wlan show interfaces" on Windows; "" elsewhere or
        /// with no Wi-Fi.
        /// </summary>
        public static string GetWiFiName()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return string.Empty;
            }
            var startInfo = new ProcessStartInfo("netsh", "wlan show interfaces")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(startInfo))
            {
                // "    SSID                   : name", not the "BSSID" line.
                var ssid = process.StandardOutput.ReadToEnd().Split('\n')
                    .Select(line => line.Split(new[] { ':' }, 2))
                    .FirstOrDefault(parts => parts.Length == 2 && parts[0].Trim() == "SSID");
                return ssid == null ? string.Empty : ssid[1].Trim();
            }
        }
    }
}
