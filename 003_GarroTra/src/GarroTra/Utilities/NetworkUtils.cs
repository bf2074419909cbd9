using System;
using System.Diagnostics;

namespace GarroTra.Utilities
{
    public static class NetworkUtils
    {
        private static readonly Log _log = new Log("NetworkUtils");

        /// <summary>
        /// The SSID of the connected Wi-Fi network. On Windows it is read from
        /// "netsh wlan show interfaces"; elsewhere, with no Wi-Fi, or on any error it is "".
        /// </summary>
        public static string GetWiFiName()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return string.Empty;
            }
            try
            {
                var startInfo = new ProcessStartInfo("netsh", "wlan show interfaces")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                };
                using (var process = Process.Start(startInfo))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(5000);
                    foreach (var rawLine in output.Split('\n'))
                    {
                        // The line is "    SSID                   : name"; "BSSID" lines are skipped.
                        string line = rawLine.Trim();
                        int colon = line.IndexOf(':');
                        if (colon > 0 && line.Substring(0, colon).Trim() == "SSID")
                        {
                            return line.Substring(colon + 1).Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.W("GetWiFiName failed: {0}", ex.Message);
            }
            return string.Empty;
        }
    }
}
