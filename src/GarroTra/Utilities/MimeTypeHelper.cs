using System.Web;

namespace GarroTra.Utilities
{
    public static class MimeTypeHelper
    {
        /// <summary>
        /// By the extension; "application/octet-stream" when it is unknown.
        /// </summary>
        public static string GetMimeType(string path)
        {
            return MimeMapping.GetMimeMapping(path);
        }
    }
}
