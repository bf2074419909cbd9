using System;
using System.Text;

namespace GarroTra.Utilities
{
    public static class StringHelper
    {
        /// <summary>
        /// UserDataCollection.Instance.CurrentSessionId under another name.
        /// </summary>
        public static string CurrentSessionId
        {
            get
            {
                return global::CalraRio.Core.Remote.UserDataCollection.Instance.CurrentSessionId;
            }
        }

        /// <summary>
        /// Called both as StringHelper.IsNullOrEmpty(s) and as s.IsNullOrEmpty().
        /// </summary>
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static bool IsNotNull(string str)
        {
            return !string.IsNullOrEmpty(str);
        }

        public static bool IsEqual(string str, string other)
        {
            return string.Equals(str, other, StringComparison.OrdinalIgnoreCase);
        }

        public static string ToBase64(string str)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
        }

        /// <summary>
        /// "" when the text is not Base64.
        /// </summary>
        public static string FromBase64(string base64)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 0 when the text is not a whole number.
        /// </summary>
        public static long ToLong(this string str)
        {
            long value;
            long.TryParse(str, out value);
            return value;
        }
    }
}
