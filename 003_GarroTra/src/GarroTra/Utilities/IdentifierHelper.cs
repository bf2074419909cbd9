using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace GarroTra.Utilities
{
    public static class IdentifierHelper
    {
        private static readonly Log _log = new Log("IdentifierHelper");
        private static readonly object _lockObj = new object();
        private static string _uniqueId;

        /// <summary>
        /// An id that stays the same on this machine: the Base64 of the SHA-256 of the machine id
        /// (the registry MachineGuid on Windows, /etc/machine-id elsewhere). When none can be
        /// read, the machine name is used instead.
        /// </summary>
        public static string GetUniqueID()
        {
            lock (_lockObj)
            {
                if (_uniqueId == null)
                {
                    string machineId = ReadMachineId();
                    if (string.IsNullOrEmpty(machineId))
                    {
                        _log.W("No machine id found, using the machine name");
                        machineId = Environment.MachineName;
                    }
                    using (var sha = SHA256.Create())
                    {
                        _uniqueId = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(machineId)));
                    }
                }
                return _uniqueId;
            }
        }

        private static string ReadMachineId()
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // The 64-bit view, so a 32-bit process reads the same value.
                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    {
                        return key?.GetValue("MachineGuid") as string;
                    }
                }

                foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                {
                    if (File.Exists(path))
                    {
                        string id = File.ReadAllText(path).Trim();
                        if (id.Length > 0)
                        {
                            return id;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.W("ReadMachineId failed: {0}", ex.Message);
            }
            return null;
        }
    }
}
