using System.IO;
using System.Linq;

namespace GarroTra.Utilities
{
    public static class SafePath
    {
        /// <summary>
        /// Characters Windows does not allow in a file name, plus those of the running platform.
        /// Both slashes are in the list, so a name can never point into another folder.
        /// </summary>
        private static readonly char[] InvalidChars = Path.GetInvalidFileNameChars()
            .Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' })
            .Concat(Enumerable.Range(0, 32).Select(i => (char)i))
            .Distinct()
            .ToArray();

        /// <summary>
        /// Replaces each character that is not allowed in a file name with '_' and trims trailing
        /// dots and spaces, which Windows drops. For example "a/b:c.txt" gives "a_b_c.txt". Null
        /// or empty gives "", and a name left empty (such as "..") gives "_".
        /// </summary>
        public static string GetSafeFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            var chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (InvalidChars.Contains(chars[i]))
                {
                    chars[i] = '_';
                }
            }
            string safe = new string(chars).TrimEnd('.', ' ');
            return safe.Length == 0 ? "_" : safe;
        }
    }
}
