using Microsoft.Win32;

namespace GarroTra.Utilities
{
    /// <summary>
    /// Adds or removes a named value under the current user's Run registry key, pointing at the
    /// given executable path. Every exception, including the one raised when the key cannot be
    /// opened, is swallowed without notice.
    /// </summary>
    public static class AutoStartHelper
    {
        public static void SetAutoRun(string name, string exePath, bool isTurnOn)
        {
            try
            {
                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    if (isTurnOn)
                    {
                        registryKey.SetValue(name, exePath);
                    }
                    else
                    {
                        // The value is deleted only when it exists, because DeleteValue without a
                        // second argument throws for a missing name.
                        if (registryKey.GetValue(name) != null)
                        {
                            registryKey.DeleteValue(name);
                        }
                    }
                }
            }
            catch 
            {
            }
        }
    }
}
