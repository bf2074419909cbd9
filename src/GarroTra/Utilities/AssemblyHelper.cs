/*
 * Copies the manifest resources whose names start with a prefix into a directory, creating the
 * directory if needed. Each file is named after the resource with the prefix removed, and an
 * existing file of that name is replaced. Any failure is rethrown with the prefix and directory in
 * the message and the cause as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GarroTra.Utilities
{
    public static class AssemblyHelper
    {
        public static void ReleaseFiles(Assembly asm, string directory, string prefix)
        {
            try
            {
                var resourceNames = asm.GetManifestResourceNames().Where(i => i.StartsWith(prefix));

                Directory.CreateDirectory(directory);

                foreach (var resourceName in resourceNames)
                {
                    // Replace removes every occurrence of the prefix, not only the leading one.
                    // For example, prefix "A." on "A.data.bin" gives "data.bin".
                    string fileName = resourceName.Replace(prefix, string.Empty);
                    FileInfo info = new FileInfo(Path.Combine(directory, fileName));
                    if (info.Exists)
                    {
                        info.Delete();
                    }

                    using (var write = info.Create())
                    {
                        asm.GetManifestResourceStream(resourceName).CopyTo(write);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Fail to ReleaseFiles {0} to {1}", prefix, directory), e);
            }
        }
    }
}
