using System;
using System.Runtime.InteropServices;

namespace GarroTra.Utilities
{
    public static class SystemSleepManagement
    {
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Resets the Windows idle timer once, so the system (and with keepDisplay also the
        /// display) does not go to sleep for another idle period. Call it again while needed. It
        /// does nothing on other systems.
        /// </summary>
        public static void ResetSleepTimer(bool keepDisplay = false)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            try
            {
                uint flags = ES_SYSTEM_REQUIRED;
                if (keepDisplay)
                {
                    flags |= ES_DISPLAY_REQUIRED;
                }
                SetThreadExecutionState(flags);
            }
            catch (Exception)
            {
            }
        }
    }
}
