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
        /// Resets Windows' idle timer once, so the system (and with keepDisplay the display) stays
        /// awake another idle period. Nothing elsewhere.
        /// </summary>
        public static void ResetSleepTimer(bool keepDisplay)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetThreadExecutionState(keepDisplay ? ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED : ES_SYSTEM_REQUIRED);
            }
        }
    }
}
