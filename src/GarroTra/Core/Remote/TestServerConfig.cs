/*
 * Loads and stores an alternate server endpoint set in server.txt under
 * ConstantValues.AppDataConfig, using the Serialize and Deserialize extensions from
 * GarroTra.Utilities. Read returns a new instance instead of filling this one, and Save writes
 * this instance to the same file.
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
        /// Yields null when the file is absent, when parsing throws, or when SocketAddress or
        /// WebAddress is empty; SocketPort and UpdateUrl are not checked.
        /// </summary>
        public TestServerConfig Read()
        {
            try
            {
                var filename = Path.Combine(ConstantValues.AppDataConfig, "server.txt");
                if (!File.Exists(filename))
                {
                    return null;
                }
                var json = File.ReadAllText(filename);
                var data = json.Deserialize<TestServerConfig>();

                if (string.IsNullOrEmpty(data.SocketAddress) || string.IsNullOrEmpty(data.WebAddress))
                {
                    return null;
                }

                return data;
            }
            catch (Exception ex)
            {
                Debug.Write(ex);
            }
            return null;
        }

        public void Save()
        {
            try
            {
                var filename = Path.Combine(ConstantValues.AppDataConfig, "server.txt");
                var json = this.Serialize();
                File.WriteAllText(filename, json);
            }
            catch (Exception ex)
            {
                Debug.Write(ex);
            }
        }
    }
}
