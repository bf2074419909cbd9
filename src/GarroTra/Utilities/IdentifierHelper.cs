using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace GarroTra.Utilities
{
    public static class IdentifierHelper
    {
        /// <summary>
        /// The Base64 of the SHA-256 of this machine's id: the registry MachineGuid on Windows,
        /// /etc/machine-id elsewhere, or the machine name when there is no such file.
        /// </summary>
        public static string GetUniqueID()
        {
            string machineId = Environment.MachineName;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // The 64-bit view, so a 32-bit process reads the same value.
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    machineId = (string)key.GetValue("MachineGuid");
                }
            }
            else if (File.Exists("/etc/machine-id"))
            {
                machineId = File.ReadAllText("/etc/machine-id").Trim();
            }
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(machineId)));
            }
        }
    }
}
