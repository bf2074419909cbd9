/*
 * Converts between DateTime and Unix-epoch milliseconds, going through UTC in one direction and
 * returning local time in the other.
 */
using System;

namespace GarroTra.Utilities
{
    /// <summary>
    /// Unix times in milliseconds.
    /// </summary>
    public static class TimeHelper
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ToUnixTime(DateTime time)
        {
            // An Unspecified kind counts as local time, and the cast truncates, so 1.9 ms after
            // the epoch gives 1.
            return (long)(time.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
        }

        public static DateTime FromUnixTime(this long milliseconds)
        {
            return UnixEpoch.AddMilliseconds(milliseconds).ToLocalTime();
        }
    }
}
