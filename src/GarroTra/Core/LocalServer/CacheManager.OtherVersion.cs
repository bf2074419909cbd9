/*
 * Keeps a process-wide, in-memory map from a generated GUID string to upload info. AddUpload
 * creates the id, writes it back into the passed object and stores the object; GetUpload returns
 * null for an unknown id, and Remove ignores one.
 */
using System;
using System.Collections.Generic;
using GarroTra.Core.Model;

namespace GarroTra.Core.LocalServer
{
    public static class CacheManager
    {
        private static Dictionary<string, UploadFileInfo> _dictFiles = new Dictionary<string, UploadFileInfo>();

        public static string  AddUpload(UploadFileInfo uploadFileInfo)
        {
            lock (_dictFiles)
            {
                string id = string.Empty;
                // A new GUID per call keeps ids distinct, so the Add below does not meet an
                // existing key.
                id = System.Guid.NewGuid().ToString();
                uploadFileInfo.UploadID = id;
                _dictFiles.Add(id, uploadFileInfo);

                return id;
            }
        }

        public static UploadFileInfo GetUpload(string id)
        {
            if (!_dictFiles.ContainsKey(id))
            {
                return null;
            }
            return _dictFiles[id];
        }

        public static void Remove(string id)
        {
            if (_dictFiles.ContainsKey(id))
            {
                _dictFiles.Remove(id);
            }
        }
    }
}
