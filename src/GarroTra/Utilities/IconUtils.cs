/*
 * Turns a file extension into an icon file name. The extension is lowercased and looked up in a
 * fixed table of categories, and the category is put into an "icon_category_<category>.png" name;
 * anything not listed gets a fallback icon.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GarroTra.Utilities
{
    public static class IconUtils
    {
        private const string defaultFileIcon = "icon_category_other.png";
        /// <summary>
        /// Keys are lowercase and include the leading dot. Several extensions share one category;
        /// for example .zip, .rar and .7z all map to rar.
        /// </summary>
        private static Dictionary<string, string> identifierToDefaultIconMapper = new Dictionary<string, string>
        {
            {".mp3", "audio" },
            {".wav", "audio" },
            {".flac", "audio" },
            {".aac", "audio" },
            {".ogg", "audio" },
            {".wma", "audio" },
            {".m4a", "audio" },
            {".amr", "audio" },
            {".mid", "audio" },
            {".aif", "audio" },
            {".doc", "doc" },
            {".docx", "doc" },
            {".pdf", "pdf" },
            {".jpg", "pic" },
            {".png", "pic" },
            {".bmp", "pic" },
            {".jpeg", "pic" },
            {".jpe", "pic" },
            {".gif", "pic" },
            {".tif", "pic" },
            {".ppt", "ppt" },
            {".pptx", "ppt" },
            {".apk", "apk" },
            {".txt", "txt" },
            {".mp4", "video" },
            {".mkv", "video" },
            {".avi", "video" },
            {".wmv", "video" },
            {".3gp", "video" },
            {".flv", "video" },
            {".mov", "video" },
            {".rmvb", "video" },
            {".rm", "video" },
            {".mpg", "video" },
            {".asf", "video" },
            {".zip", "rar" },
            {".rar", "rar" },
            {".7z", "rar" },
            {".xls", "xls" },
            {".xlsx", "xls" }
        };

        /// <summary>
        ///     Get the extension icon.
        /// </summary>
        /// <param name="extension">The extension like ".txt"</param>
        public static string GetExtensionIcon(string extension)
        {
            // Null or empty input gets the default icon without a lookup.
            if (string.IsNullOrEmpty(extension))
            {
                return defaultFileIcon;
            }

            // Lowercasing makes the lookup case-insensitive: ".JPG" becomes ".jpg", maps to pic
            // and returns "icon_category_pic.png". An extension without its dot, such as "jpg",
            // finds no key and gets the default.
            extension = extension.ToLower();
            if (identifierToDefaultIconMapper.ContainsKey(extension))
            {
                var iconName = identifierToDefaultIconMapper[extension];
                return "icon_category_" + iconName + ".png";
            }
            return defaultFileIcon;
        }
    }
}
