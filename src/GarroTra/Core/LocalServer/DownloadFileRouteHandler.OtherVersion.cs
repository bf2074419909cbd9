/*
 * Serves one file queued for a paired device, either whole or as a single byte range. Handle
 * checks the Device-Id and decodes the Path header into a backslash path. It refuses the path
 * unless it is non-empty, listed for that device by IsQueuedForDevice, present on disk and
 * readable per IsFileOpened. Without a Range header, the open FileStream itself becomes the
 * response body. With one, ParseRange gives the bounds, those bytes are read into memory and
 * BytesToStream wraps them. The send is counted when the whole file or its final range is served.
 */
using System;
using SimpleHttpServer.Models;

using System.IO;
using System.Linq;
using HttpRequest = SimpleHttpServer.Models.HttpRequest;
using HttpStatusCode = SimpleHttpServer.Models.HttpStatusCode;
using GarroTra.Utilities;
using GarroTra.Core.Model;
using Newtonsoft.Json;
using System.Web;
using GarroTra.Core.Remote;

namespace GarroTra.Core.LocalServer
{
    public class DownloadFileRouteHandler
    {
        Log _log = new Log("DownloadFileRouteHandler", ServerManager.Log4netWrapper);
        public DownloadFileRouteHandler()
        {

        }

        /// <summary>
        /// 检查文件是否被占用
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool IsFileOpened(string file)
        {
            // Any exception from opening for read counts as open, so a missing or access-denied
            // path also gives true. Handle acts on the result only after the existence check, so a
            // missing file gets 404 rather than 405.
            var isOpen = false;
            try
            {
                File.OpenRead(file).Close();
            }
            catch(Exception)
            {
                isOpen = true;
            }
            return isOpen;
        }

        public HttpResponse Handle(HttpRequest request)
        {
            try
            {
                var deviceId = string.Empty;
                var resp = ServerUtils.CheckAuthorization(request, out deviceId);
                if (resp != null)
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.BadRequest, resp.Content);
                }

                var transferID = string.Empty;
                string path = string.Empty;
                resp = ServerUtils.GetHeaderValue(request, "Path", out path);
                if (resp != null)
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.BadRequest, resp.Content);
                }
                // The header is URL-decoded and forward slashes become backslashes, e.g.
                // C%3A%2Fdata%2Fa.txt becomes C:\data\a.txt, the form IsQueuedForDevice compares
                // against.
                transferID = HttpUtility.UrlDecode(path);
                transferID = transferID.Replace("/", "\\");
                
                _log.I("download:{0}", transferID);
                var isOpend = IsFileOpened(transferID);
                if (string.IsNullOrEmpty(transferID))
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.NotFound, "downloadPath is null");
                }
                // The queue check comes before File.Exists, so a path not listed for this device
                // gets the same 404 text as a file that does not exist.
                if (!IsQueuedForDevice(deviceId, transferID))
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.NotFound, "File is not exist");
                }
                if (!File.Exists(transferID))
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.NotFound, "File is not exist");
                }

                // A file another process holds without read sharing is answered with 405 and a
                // request to close it.
                if (isOpend)
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.MethodNotAllowed, "Close the file to resend");
                }
               
                var fileinfo=new FileInfo(transferID);
                var ext = fileinfo.Extension;
                FileStream fs;
                byte[] contentBytes = new byte[0];
                string contentRange = string.Empty;
                string contentLength = string.Empty;                
                string fileRange;
                ServerUtils.GetHeaderValue(request, "Range", out fileRange);
               
                // Full-file branch: the stream is not disposed here, because it is handed to the
                // response as its body.
                if (StringHelper.IsNullOrEmpty(fileRange))              
                { //未分片上传
                    fs = new FileStream(transferID, FileMode.Open, FileAccess.Read, FileShare.Read);
                    contentRange = $"bytes 0-{fs.Length}/{fs.Length}";
                    AnalyticsHelper.TrackEvent("FileTransfer", "Send", ext, "0");
                }
                else         
                { //分片上传
                    // The range is inclusive at both ends: bytes=100-199 gives start 100, end 199
                    // and a 100-byte buffer.
                    var fileRangeSplits = ParseRange(fileRange);
                    var start = fileRangeSplits.Start;
                    var end = fileRangeSplits.End;
                    contentBytes = new byte[end - start + 1];
                    fs = new FileStream(transferID, FileMode.Open, FileAccess.Read, FileShare.Read);
                    BinaryReader br = new BinaryReader(fs);
                    fs.Seek((long)start, SeekOrigin.Begin);
                    // ReadBytes returns fewer bytes when the range runs past the end of the file,
                    // so Content-Length uses the count actually read, not end - start + 1.
                    contentBytes = br.ReadBytes(contentBytes.Length);
                    contentRange = $"bytes {start}-{end}/{fs.Length}";
                    contentLength= contentBytes.Length.ToString();
                    //slicing 最后一次分片上传 打点
                    if (end + 1 == fs.Length)
                    {
                        AnalyticsHelper.TrackEvent("FileTransfer", "Send", ext, "0");
                    }
                    // The range bytes are already in memory, so the file can be closed before the
                    // response is built.
                    fs.Dispose();
                }

                HttpResponse httpResponse;
                // A non-empty buffer means a range was served; otherwise the body is the
                // FileStream left open by the full-file branch.
                if (contentBytes.Length != 0)
                {
                    httpResponse = new HttpResponse("") { ContentStream =BytesToStream(contentBytes), ReasonPhrase = "OK", StatusCode = "200" };
                }
                else
                {
                    httpResponse = new HttpResponse("") { ContentStream = fs, ReasonPhrase = "OK", StatusCode = "200" };
                }


                httpResponse.Headers["Connection"] = "keep-alive";
                httpResponse.Headers["Date"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                httpResponse.Headers["Accept-Ranges"] = "bytes";
                httpResponse.Headers["Content-Range"] = contentRange;
                // The full file length is used unless the range branch set the length from the
                // bytes read.
                httpResponse.Headers["Content-Length"] = StringHelper.IsNullOrEmpty(contentLength) ? fs.Length.ToString() : contentLength;

                return httpResponse;

            }
            catch (Exception e)
            {
                return ServerUtils.CreateResponse(HttpStatusCode.InternalServerError, e.ToString());
            }
        }

        /// <summary>
        /// True only when the device's send list holds a non-folder item whose path, with forward
        /// slashes turned into backslashes, equals filename ignoring case; a null id or a missing
        /// or null list gives false.
        /// </summary>
        private static bool IsQueuedForDevice(string deviceId, string filename)
        {
            if (deviceId == null) return false;
            if (!Data.SettingManager.Instance.DeviceSendFileList.TryGetValue(deviceId, out var files) || files == null) return false;
            return files.ToList().Any(o => o != null && !o.is_folder && o.path != null &&
                string.Equals(o.path.Replace("/", "\\"), filename, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Strips the bytes= prefix and splits on '-'. An open-ended value like bytes=500- or a
        /// multi-range value like bytes=0-1,5-9 makes long.Parse throw, and Handle answers that
        /// with 500.
        /// </summary>
        private (long Start, long End) ParseRange(string contentRange)
        {
            contentRange = contentRange.Replace("bytes=", "");
            var cRange = contentRange.Split('-');
            var start = long.Parse(cRange[0]);
            var end = long.Parse(cRange[1]);
            return (start, end);
        }

        /// <summary>
        /// The MemoryStream starts at position 0, so the response reads the range from its first
        /// byte.
        /// </summary>
        public Stream BytesToStream(byte[] bytes)
        {
            Stream stream = new MemoryStream(bytes);
            return stream;
        }
    }
}
