/*
 * Holds upload records in one shared dictionary keyed by a new GUID string: a caller registers an
 * upload, looks it up by that id, then removes it.
 */
using System.Collections.Generic;
using GarroTra.Core.Model;

namespace GarroTra.Core.LocalServer {
    public static class CacheManager {
        static Dictionary<string, UploadFileInfo> _dictFiles = new Dictionary<string, UploadFileInfo>();
        public static string AddUpload(UploadFileInfo uploadFileInfo) {
            lock (_dictFiles) {
                var id = string.Empty;
                id = System.Guid.NewGuid().ToString();
                // The record is stamped with the same id as its dictionary key, so either one can
                // be used to find it.
                uploadFileInfo.UploadID = id;
                _dictFiles.Add(id, uploadFileInfo);
                return id;
            }
        }

        public static UploadFileInfo GetUpload(string id) {
            // An unknown id gives null rather than an exception.
            if (_dictFiles.ContainsKey(id) == false) return null;

            return _dictFiles[id];
        }

        public static void Remove(string id) {
            if (_dictFiles.ContainsKey(id) == false) return;
            _dictFiles.Remove(id);
        }
    }
}
