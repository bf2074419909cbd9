using System;
using System.IO;
using System.Linq;

namespace GarroTra.Utilities
{
    public static class FileFolderHelper
    {
        private static readonly Log _log = new Log("FileFolderHelper");

        /// <summary>
        /// Creates the folder if it does not exist. Returns false, and logs, when it cannot.
        /// </summary>
        public static bool CreateFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(folder);
                return true;
            }
            catch (Exception ex)
            {
                _log.E("CreateFolder {0} failed: {1}", folder, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates the folder that will hold filePath.
        /// </summary>
        public static bool CreateParentFolder(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }
            return CreateFolder(Path.GetDirectoryName(filePath));
        }

        /// <summary>
        /// Joins folder and name (a null or empty folder gives just the name) and, when a file
        /// already has that path, adds " (1)", " (2)", ... before the extension. Only files count:
        /// an existing folder of that name is returned unchanged, so the result can also be used
        /// as a folder path. Relative results are not checked against the disk. Returns "" on
        /// failure, for example a null name.
        /// </summary>
        public static string GenerateNewFileName(string folder, string name)
        {
            try
            {
                string path = string.IsNullOrEmpty(folder) ? name : Path.Combine(folder, name);
                if (string.IsNullOrEmpty(path))
                {
                    return string.Empty;
                }
                if (!Path.IsPathRooted(path) || !File.Exists(path))
                {
                    return path;
                }

                string dir = Path.GetDirectoryName(path);
                string baseName = Path.GetFileNameWithoutExtension(path);
                string ext = Path.GetExtension(path);
                for (int i = 1; i < 10000; i++)
                {
                    string candidate = Path.Combine(dir, string.Format("{0} ({1}){2}", baseName, i, ext));
                    if (!File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                _log.E("GenerateNewFileName {0}|{1} failed: {2}", folder, name, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Free bytes for the current user on the drive that holds dir. When that cannot be found
        /// out it returns long.MaxValue, so a failed look-up does not block writing.
        /// </summary>
        public static long GetFreeSpace(string dir)
        {
            try
            {
                string fullPath = Path.GetFullPath(dir);
                // The drive is the mounted root that is the longest prefix of the path, which on
                // Windows is the drive letter and on Linux the mount point.
                var drive = DriveInfo.GetDrives()
                    .Where(d => d.IsReady && IsUnder(fullPath, d.RootDirectory.FullName))
                    .OrderByDescending(d => d.RootDirectory.FullName.Length)
                    .FirstOrDefault();
                if (drive != null)
                {
                    return drive.AvailableFreeSpace;
                }
                _log.W("GetFreeSpace: no drive for {0}", dir);
            }
            catch (Exception ex)
            {
                _log.W("GetFreeSpace {0} failed: {1}", dir, ex.Message);
            }
            return long.MaxValue;
        }

        private static bool IsUnder(string path, string root)
        {
            var comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            if (!path.StartsWith(root, comparison))
            {
                return false;
            }
            // "/data" must not match "/database".
            return path.Length == root.Length
                || root.EndsWith(Path.DirectorySeparatorChar.ToString())
                || path[root.Length] == Path.DirectorySeparatorChar;
        }
    }
}
