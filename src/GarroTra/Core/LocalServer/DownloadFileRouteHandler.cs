/*
 * Serves one queued file to a paired device, either whole or as one inclusive byte range. The
 * decoded Path header must name a non-folder entry in that device's send list, exist and open for
 * read. Full-file requests give the open FileStream to the response as its body. Range requests
 * read the bytes into memory through ParseRange and BytesToStream and close the file. When the
 * whole file or its last range goes out, the send is reported both to analytics and to the
 * user-data collector, with the device type and the size in megabytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using SimpleHttpServer.Models;
using GarroTra.Core.Remote;
using GarroTra.Utilities;

namespace GarroTra.Core.LocalServer {
    public class DownloadFileRouteHandler {
        Log _log = new Log("DownloadFileRouteHandler", ServerManager.Log4netWrapper);

        public DownloadFileRouteHandler() {
        }

        /// <summary>
        /// Any failure to open for read counts as open, including a missing path; Handle answers
        /// 404 for a missing file before it looks at this result.
        /// </summary>
        public bool IsFileOpened(string file) {
            bool result = false;
            try {
                File.OpenRead(file).Close();
            }
            catch (System.Exception ex) {
                result = true;
            }
            return result;
        }

        public HttpResponse Handle(HttpRequest request) {
            try {
                var deviceId = string.Empty;
                var checkResponse = ServerUtils.CheckAuthorization(request, out deviceId);
                if (checkResponse != null) return ServerUtils.CreateResponse(HttpStatusCode.BadRequest, checkResponse.Content);

                // CheckAuthorization has already required this id in the history list; device is
                // used only as device?.Type when reporting a send.
                var device = Data.SettingManager.Instance.Data.HistoryDeviceList.ToList().Find(o => o.Id == deviceId);
                var filename = string.Empty;
                var path = string.Empty;
                checkResponse = ServerUtils.GetHeaderValue(request, "Path", out path);
                if (checkResponse != null) return ServerUtils.CreateResponse(HttpStatusCode.BadRequest, checkResponse.Content);

                // URL-decoding plus the slash swap turns C%3A%2Fdata%2Fa.txt into C:\data\a.txt,
                // the form IsQueuedForDevice compares against.
                filename = System.Web.HttpUtility.UrlDecode(path);
                filename = filename.Replace("/", "\\");

                _log.I("download:{0}", filename);
                bool isOpen = IsFileOpened(filename);
                if (string.IsNullOrEmpty(filename))
                    return ServerUtils.CreateResponse(HttpStatusCode.NotFound, "downloadPath is null");

                // Only paths listed for this device get past here; an unlisted path gets the same
                // 404 text as a file missing from disk.
                if (!IsQueuedForDevice(deviceId, filename))
                    return ServerUtils.CreateResponse(HttpStatusCode.NotFound, "File is not exist");

                if (!System.IO.File.Exists(filename))
                    return ServerUtils.CreateResponse(HttpStatusCode.NotFound, "File is not exist");

                if (isOpen)
                    return ServerUtils.CreateResponse(HttpStatusCode.MethodNotAllowed, "Close the file to resend");

                FileInfo fileInfo = new FileInfo(filename);
                string type = fileInfo.Extension;

                FileStream fs;
                byte[] bytes = new byte[0];
                string contentRange = string.Empty;
                string contentLength = string.Empty;

                string range = string.Empty;
                checkResponse = ServerUtils.GetHeaderValue(request, "Range", out range);
                
                // Full-file branch: the stream stays open because it becomes the response body.
                if (StringHelper.IsNullOrEmpty(range)) {
                    fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                    contentRange = string.Format("bytes 0-{0}/{1}", fs.Length, fs.Length);
                    AnalyticsHelper.TrackEvent("FileTransfer", "Send", type, "0");
                    // Size is megabytes rounded to two decimals, e.g. 1,572,864 bytes gives 1.5.
                    CalraRio.Core.Remote.UserDataCollection.Instance.SendUserData(CalraRio.Core.Remote.UserDataType.SendFile, "Send", device?.Type, deviceId, type, Math.Round((fs.Length / 1024.0 / 1024), 2).ToString()); //success
                }
                else {
                    // Inclusive bounds: bytes=0-99 gives start 0, end 99 and a 100-byte buffer.
                    var (start, end) = ParseRange(range);

                    bytes = new byte[end - start + 1];
                    fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                    BinaryReader binReader = new BinaryReader(fs);
                    fs.Seek(start, SeekOrigin.Begin);
                    // The read stops early at end of file, so bytes may be shorter than the
                    // requested range, and Content-Length follows the actual count.
                    bytes = binReader.ReadBytes(bytes.Length);
                    contentRange = string.Format("bytes {0}-{1}/{2}", start, end, fs.Length);

                    contentLength = bytes.Length.ToString();

                    // Only the range that ends on the last byte (end + 1 == length) reports the
                    // send, so a file fetched in pieces is counted once.
                    if (end + 1 == fs.Length) {
                        AnalyticsHelper.TrackEvent("FileTransfer", "Send", type, "0");
                        CalraRio.Core.Remote.UserDataCollection.Instance.SendUserData(CalraRio.Core.Remote.UserDataType.SendFile, "Send", device?.Type, deviceId, type, Math.Round((fs.Length / 1024.0 / 1024), 2).ToString()); //success
                    }

                    // The file is closed here because the response will read from the in-memory
                    // copy.
                    fs.Dispose();
                }

                HttpResponse response;
                // An empty buffer means the full-file branch ran, so its still-open FileStream is
                // the body.
                if (bytes.Length > 0)
                    response = new HttpResponse(string.Empty) {
                        ContentStream = BytesToStream(bytes),
                        ReasonPhrase = "OK",
                        StatusCode = "200"
                    };
                else
                    response = new HttpResponse(string.Empty) {
                        ContentStream = fs,
                        ReasonPhrase = "OK",
                        StatusCode = "200"
                    };
                response.Headers["Connection"] = "keep-alive";
                response.Headers["Date"] = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                response.Headers["Accept-Ranges"] = "bytes";
                response.Headers["Content-Range"] = contentRange;
                // Falls back to the whole file length when no range set a length.
                response.Headers["Content-Length"] = StringHelper.IsNullOrEmpty(contentLength) ? fs.Length.ToString() : contentLength;
                return response;
            }
            catch (System.Exception ex) {
                return ServerUtils.CreateResponse(HttpStatusCode.InternalServerError, ex.ToString());
            }
        }

        /// <summary>
        /// Matches ignoring case after turning the entry's forward slashes into backslashes;
        /// folders, null entries and null paths never match.
        /// </summary>
        private static bool IsQueuedForDevice(string deviceId, string filename) {
            if (deviceId == null) return false;
            if (!Data.SettingManager.Instance.DeviceSendFileList.TryGetValue(deviceId, out var files) || files == null) return false;
            return files.ToList().Any(o => o != null && !o.is_folder && o.path != null &&
                string.Equals(o.path.Replace("/", "\\"), filename, StringComparison.OrdinalIgnoreCase));
        }

        (long start, long end) ParseRange(string contentRange) {
            // Both parts must be numbers: bytes=500- or bytes=0-1,5-9 makes Int64.Parse throw,
            // which Handle turns into a 500 reply.
            contentRange = contentRange.Replace("bytes=", "");
            var bounds = contentRange.Split('-');
            long start = System.Int64.Parse(bounds[0]);
            long end = System.Int64.Parse(bounds[1]);
            return (start, end);
        }

        /// <summary>
        /// The returned stream starts at position 0, so the response sends the buffer from its
        /// first byte.
        /// </summary>
        public Stream BytesToStream(byte[] bytes) {
            return new MemoryStream(bytes);
        }
    }
}
