/*
 * Reverses a phone number while dropping spaces, parentheses, dashes and plus signs. For example,
 * "+1 (23)-4" becomes "4321". A null or empty input returns null.
 */
using System;
using System.Linq;
using System.Text;

namespace GarroTra.Utility
{
    public class PhoneNumberTrimmer
    {
        /// <summary>
        /// One builder is shared by every call and cleared at the start of each, so calls must not
        /// run concurrently.
        /// </summary>
        private static StringBuilder builder = new StringBuilder();
        private static readonly char[] trimableChars = new char[] { ' ', '(', '-', ')', '+' };

        public static string ReverseAndTrim(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            builder.Clear();

            for (int i = str.Length - 1; i >= 0; i--)
            {
                char c = str[i];
                if (trimableChars.Contains(c))
                {
                    continue;
                }

                builder.Append(c);
            }

            return builder.ToString();
        }
    }
}
