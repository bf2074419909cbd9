using System.IO;

namespace GarroTra.Utilities
{
    public static class FileFolderHelper
    {
        public static void CreateFolder(string folder)
        {
            Directory.CreateDirectory(folder);
        }

        public static void CreateParentFolder(string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        /// <summary>
        /// folder\name (just name when folder is null), with " (1)", " (2)", ... before the
        /// extension while a file has that path.
        /// </summary>
        public static string GenerateNewFileName(string folder, string name)
        {
            string path = Path.Combine(folder ?? string.Empty, name);
            string ext = Path.GetExtension(path);
            string stem = path.Substring(0, path.Length - ext.Length);
            for (int i = 1; File.Exists(path); i++)
            {
                path = string.Format("{0} ({1}){2}", stem, i, ext);
            }
            return path;
        }

        /// <summary>
        /// Free bytes on the drive that holds dir.
        /// </summary>
        public static long GetFreeSpace(string dir)
        {
            return new DriveInfo(Path.GetFullPath(dir)).AvailableFreeSpace;
        }
    }
}
