/*
 * Queries WMI for processor records when the object is constructed and keeps each record's maximum
 * clock speed and core count. Any failure, such as a missing property or a value that will not
 * parse, is swallowed, and both properties then stay at zero.
 */
using System;
using System.Management;

namespace CalraRio.Utilities
{
    public class HardwareHelper
    {
        private const string SearchQuery = "SELECT * FROM Win32_Processor"; 
        public int MaxClockSpeed { get; private set; }

        public int NumberOfCores { get; private set; }

        public HardwareHelper()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(SearchQuery))
                using (var results = searcher.Get())
                {
                    // Each record overwrites both properties, so on a machine that reports several
                    // processors the last record's values are kept.
                    foreach (ManagementObject result in results)
                    {
                        MaxClockSpeed = int.Parse(result["MaxClockSpeed"].ToString());

                        NumberOfCores = int.Parse(result["NumberOfCores"].ToString());
                    }
                }
            }
            catch (Exception )
            {
            }
        }
    }
}
