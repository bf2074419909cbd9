using System;
using System.Web;

namespace GarroTra.Utilities
{
    public static class MimeTypeHelper
    {
        private const string DefaultMimeType = "application/octet-stream";

        /// <summary>
        /// The MIME type for the file's extension, for example "image/jpeg" for "a.jpg". Unknown
        /// extensions, null and errors give "application/octet-stream", never "".
        /// </summary>
        public static string GetMimeType(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return DefaultMimeType;
            }
            try
            {
                string mimeType = MimeMapping.GetMimeMapping(path);
                return string.IsNullOrEmpty(mimeType) ? DefaultMimeType : mimeType;
            }
            catch (Exception)
            {
                return DefaultMimeType;
            }
        }
    }
}
