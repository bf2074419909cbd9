using System;
using System.Globalization;

namespace GarroTra.Utilities
{
    public static class ConvertHelper
    {
        /// <summary>
        /// Converts numbers and numeric text to int; null or anything that does not convert gives
        /// 0. For example "8080" gives 8080.
        /// </summary>
        public static int ToInt(this object value)
        {
            if (value == null)
            {
                return 0;
            }
            try
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// A bool gives itself, text gives true for "true" (any case) or "1", a number gives true
        /// when it is not zero. Null and anything else give false.
        /// </summary>
        public static bool ToBool(this object value)
        {
            if (value == null)
            {
                return false;
            }
            if (value is bool)
            {
                return (bool)value;
            }
            var text = value as string;
            if (text != null)
            {
                text = text.Trim();
                return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            }
            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
