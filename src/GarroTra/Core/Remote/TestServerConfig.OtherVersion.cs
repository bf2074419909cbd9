/*
 * Loads and saves an alternate server configuration as JSON in server.txt under the app-data
 * config folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using GarroTra.Utilities;

namespace GarroTra.Core.Remote
{
    public class TestServerConfig
    {
        public string SocketAddress { get; set; }
        public int SocketPort { get; set; }

        public string WebAddress { get; set; }

        public string UpdateUrl { get; set; }

        /// <summary>
        /// Returns a new instance and does not fill this one. The result is null when the file is
        /// missing, unreadable or not valid JSON, or when SocketAddress or WebAddress is empty.
        /// Errors go only to the debug output.
        /// </summary>
        public TestServerConfig Read()
        {
            try
            {
                string file = Path.Combine(ConstantValues.AppDataConfig, "server.txt");
                if (!File.Exists(file))
                    return null;
                string content = File.ReadAllText(file);
                var config = JsonHelper.Deserialize<TestServerConfig>(content);
                if (string.IsNullOrEmpty(config.SocketAddress) || string.IsNullOrEmpty(config.WebAddress))
                    return null;
                return config;
            }
            catch (Exception ex)
            {
                Debug.Write(ex);
            }
            return null;
        }

        /// <summary>
        /// Writes this instance's properties as JSON and overwrites any existing file. Failures,
        /// such as a missing config folder, go only to the debug output.
        /// </summary>
        public void Save()
        {
            try
            {
                string content = JsonHelper.Serialize(this);
                File.WriteAllText(Path.Combine(ConstantValues.AppDataConfig, "server.txt"), content);
            }
            catch (Exception ex)
            {
                Debug.Write(ex);
            }

        }
    }
}
