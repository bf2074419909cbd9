using System.IO;
using System.Linq;

namespace GarroTra.Utilities
{
    public static class SafePath
    {
        /// <summary>
        /// Each character not allowed in a file name becomes '_'. '\\' too: with MONO_IOMAP it is
        /// a folder separator.
        /// </summary>
        public static string GetSafeFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => c == '\\' || invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
