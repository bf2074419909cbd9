using System;
using System.Text;

namespace GarroTra.Utilities
{
    public static class StringHelper
    {
        /// <summary>
        /// The session id of this run. It is the same value as
        /// UserDataCollection.Instance.CurrentSessionId, so both names give one id.
        /// </summary>
        public static string CurrentSessionId
        {
            get
            {
                return global::CalraRio.Core.Remote.UserDataCollection.Instance.CurrentSessionId;
            }
        }

        /// <summary>
        /// Works both as StringHelper.IsNullOrEmpty(s) and as s.IsNullOrEmpty().
        /// </summary>
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// True when the string has at least one character.
        /// </summary>
        public static bool IsNotNull(this string str)
        {
            return !string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Ordinal comparison ignoring case; two nulls are equal.
        /// </summary>
        public static bool IsEqual(this string str, string other)
        {
            return string.Equals(str, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes; null gives an empty string.
        /// </summary>
        public static string ToBase64(this string str)
        {
            if (str == null)
            {
                return string.Empty;
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
        }

        /// <summary>
        /// Decodes Base64 into UTF-8 text. Null, empty or invalid input gives an empty string.
        /// </summary>
        public static string FromBase64(this string base64)
        {
            if (string.IsNullOrEmpty(base64))
            {
                return string.Empty;
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(base64.Trim()));
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses a whole number; anything that does not parse gives 0.
        /// </summary>
        public static long ToLong(this string str)
        {
            long value;
            if (long.TryParse(str, out value))
            {
                return value;
            }
            return 0;
        }
    }
}
