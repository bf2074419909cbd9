using System;

namespace GarroTra.Utilities
{
    public static class TimeHelper
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Milliseconds since 1970-01-01 00:00 UTC. A time of unspecified kind is taken as local
        /// time, as DateTime.ToUniversalTime does.
        /// </summary>
        public static long ToUnixTime(DateTime time)
        {
            return (long)(time.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
        }

        /// <summary>
        /// Reverses ToUnixTime: milliseconds since 1970-01-01 00:00 UTC, returned as local time.
        /// </summary>
        public static DateTime FromUnixTime(this long milliseconds)
        {
            return UnixEpoch.AddMilliseconds(milliseconds).ToLocalTime();
        }
    }
}
