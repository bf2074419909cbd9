/*
 * Receives files from other devices into the receive folder, either in one request or in chunks.
 * Handle checks authorization and routes by request path. An init request registers an upload in
 * CacheManager and returns its ID, chunk requests write byte ranges into a temp file keyed by that
 * ID, and simple requests write the whole body to a temp file. Once a file is complete,
 * CompleteUploadImpl moves it to its final path and records it with its hash in
 * ReceiveFileManager. For chunked uploads it also drops the cache entry and restores the
 * timestamps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarroTra.Core.Data;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using SimpleHttpServer;
using SimpleHttpServer.Models;

namespace GarroTra.Core.LocalServer
{
    public class UploadRouteHandler
    {
        private Utilities.Log _log = new Utilities.Log(nameof(UploadRouteHandler), ServerManager.Log4netWrapper);
        public UploadRouteHandler()
        {

        }
        #region Handle
        /// <summary>
        /// A chunked upload needs init first, so that the returned upload_id can be put in the path
        /// of each chunk request.
        /// </summary>
        public HttpResponse Handle(HttpRequest request)
        {
            string deviceId = string.Empty;
            // Unlike the download route, a failed authorization response is returned unchanged.
            var authResponse = ServerUtils.CheckAuthorization(request, out deviceId);
            if (authResponse != null)
            {
                return authResponse;
            }

            // The path is matched exactly for init, by prefix including the query string for
            // chunks, and by prefix for simple; anything else gets an Error_Unknown reply.
            var subpath = request.Path;
            if (subpath == "init")
            {
                return HandleInit(request);
            }

            if (subpath.StartsWith("chunk?upload_id="))
            {
                // Everything after the prefix is taken as the ID, e.g. chunk?upload_id=abc gives
                // abc.
                string uploadID = subpath.Replace("chunk?upload_id=", "");
                return HandleChunkUpload(request, uploadID);
            }

            if (subpath.StartsWith("simple"))
            {
                return HandleSimpleUpload(request);
            }

            return ServerUtils.CreateResponse(ResultTypes.Error_Unknown, "No handle for this");
        }
        #endregion Handle

        #region HandleInit
        /// <summary>
        /// Reads the JSON body into an UploadFileInfo, normalizes it and stores it in CacheManager;
        /// the generated ID is what later chunk requests must send.
        /// </summary>
        private HttpResponse HandleInit(HttpRequest request)
        {
            string content = string.Empty;
            // A non-null result is an error response from reading the body and is returned as is.
            var result = ServerUtils.GetContent(request, out content, false);
            if (result != null)
            {
                return result;
            }

            _log.I("content:{0}", content);
            if (string.IsNullOrEmpty(content))
            {
                return ServerUtils.CreateResponse(ResultTypes.Error_MissingParam, "no body");
            }


            UploadFileInfo uploadFileInfo = null;
            try
            {
                uploadFileInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<UploadFileInfo>(content);
            }
            catch (Exception ex)
            {
                return ServerUtils.CreateResponse(ResultTypes.Error_ParseJsonFail, ex.ToString());
            }

            // A body of the JSON literal null deserializes to null without throwing, hence this
            // separate check.
            if (uploadFileInfo == null)
            {
                return ServerUtils.CreateResponse(ResultTypes.Error_ParamIsNull, "uploadFileInfo is null");
            }

            uploadFileInfo.Normalize();

            string uploadID = CacheManager.AddUpload(uploadFileInfo);

            _log.I("uploadID:{0}", uploadID);
            var initResult = new FiletansferResultInfo()
            {
                upload_id = uploadID
            };


            return ServerUtils.CreateResponse(
                Newtonsoft.Json.JsonConvert.SerializeObject(new FileTransferResultInfo<FiletansferResultInfo>((int)ResultTypes.OK, initResult))
            );
        }
        #endregion HandleInit

        #region HandleChunkUpload
        /// <summary>
        /// Each call writes one byte range from the Content-Range header into the upload's temp
        /// file; the call whose range reaches the total size finishes the upload.
        /// </summary>
        private HttpResponse HandleChunkUpload(HttpRequest request, string uploadID)
        {
            try
            {
                #region Check
                if (string.IsNullOrEmpty(uploadID))
                {
                    return ServerUtils.CreateResponse(ResultTypes.Error_ParamIsNull, "uploadID is null");
                }

                // The ID must still be in the cache; CompleteUploadImpl removes it once the upload
                // finishes, so later chunks with that ID are refused.
                var cacheUploadFile = CacheManager.GetUpload(uploadID);
                if (cacheUploadFile == null)
                {
                    return ServerUtils.CreateResponse(ResultTypes.Error_InvalidUploadParam, "uploadID is invalid, maybe this is canceled by server");
                }

                string range = string.Empty;
                ServerUtils.GetHeaderValue(request, "Content-Range", out range);
                if (string.IsNullOrEmpty(range))
                {
                    return ServerUtils.CreateResponse(ResultTypes.Error_MissingParam, "Content-Range is missing");
                }

                var range_data = ParseRange(range);
                long start = range_data.Item1;
                long end = range_data.Item2;
                long total = range_data.Item3;

                string tempFile;
                // The temp path depends only on the upload ID and file name, so every chunk of one
                // upload lands in the same file.
                if (CreateTempFile(uploadID, cacheUploadFile.name, out tempFile) == false)
                {
                    return ServerUtils.CreateResponse(ResultTypes.Error_NotEnoughSpace, "not enough space");
                }
                #endregion Check

                ReceiveChunkFile(start, end, tempFile, request.Stream);

                #region Transfer
                // Example: for a 3000000-byte file, the chunk 2000000-2999999 gives end + 1 =
                // 3000000, equal to the total, so it completes the upload; earlier chunks get an
                // empty OK reply.
                if ((end + 1) >= total)
                {
                    string deviceID = string.Empty;
                    ServerUtils.GetHeaderValue(request, "Device-Id", out deviceID);
                    var deviceName = SettingManager.Instance.Data.HistoryDeviceList.ToList().Find(o => o.Id == deviceID)?.Name;
                    // The final path is built from the receive folder, the sender's name (looked
                    // up in the device history by the Device-Id header) and the name given at
                    // init.
                    string sendCachePath = FileFolderHelper.GenerateNewFileName(FileFolderHelper.GenerateNewFileName(ConstantValues.AppDataReceive, deviceName), cacheUploadFile.name);
                    _log.I("Cache file:{0}", sendCachePath);

                    CompleteUpload(cacheUploadFile, tempFile, sendCachePath, deviceID);

                    UploadResultInfo result_data = new UploadResultInfo()
                    {
                        save_path = sendCachePath,
                    };
                    return ServerUtils.CreateResponse(
                        Newtonsoft.Json.JsonConvert.SerializeObject(new ResultInfo<UploadResultInfo>(ResultTypes.OK, "OK", result_data))
                        );
                }
                _log.I("next buffer");
                return ServerUtils.CreateResponse(
                    Newtonsoft.Json.JsonConvert.SerializeObject(new ResultInfo<EmptyResultInfo>(ResultTypes.OK, "OK", new EmptyResultInfo()))
                    );
                #endregion Transfer
            }
            catch (Exception ex)
            {
                return ServerUtils.CreateResponse(ResultTypes.Error_Unknown, ex.ToString());
            }

        }
        #endregion HandleChunkUpload

        #region HandleSimpleUpload
        /// <summary>
        /// Takes the whole file from the request body; the Base64-encoded X-Name header gives the
        /// name, which is reduced by SafePath.GetSafeFileName before use in any path.
        /// </summary>
        private HttpResponse HandleSimpleUpload(HttpRequest request)
        {
            try
            {
                HttpResponse checkResponse;
                string fileName;
                checkResponse = ServerUtils.GetHeaderValue(request, "X-Name", out fileName);
                if (checkResponse != null) return checkResponse;
                fileName = SafePath.GetSafeFileName(StringHelper.FromBase64(fileName));
                string tempPath;
                // A fresh GUID keeps apart the temp files of simple uploads that share a name.
                if (CreateTempFile(Guid.NewGuid().ToString(), fileName, out tempPath) == false)
                {
                    return ServerUtils.CreateResponse(ResultTypes.Error_NotEnoughSpace, "not enough space");
                }


                ReceiveSimpleFile(tempPath, request.Stream);

                string sendName;
                string deviceID = string.Empty;
                ServerUtils.GetHeaderValue(request, "Device-Id", out deviceID);
                var deviceName = SettingManager.Instance.Data.HistoryDeviceList.ToList().Find(o => o.Id == deviceID)?.Name;
                // The device name and file name are combined first, and that result is then placed
                // under the receive folder.
                sendName = FileFolderHelper.GenerateNewFileName(deviceName, fileName);
                string cachePath = FileFolderHelper.GenerateNewFileName(ConstantValues.AppDataReceive, sendName);
                _log.I("CachePath:{0}", cachePath);
                if (string.IsNullOrEmpty(cachePath))
                {
                    return ServerUtils.CreateResponse(ResultTypes.Error_Unknown, "no target path..");
                }


                CompleteUpload(fileName, tempPath, cachePath, deviceID);

                #region Transfer
                UploadResultInfo result_data = new UploadResultInfo()
                {
                    save_path = cachePath,
                };
                return ServerUtils.CreateResponse(
                    JsonHelper.Serialize(new ResultInfo<UploadResultInfo>(ResultTypes.OK, "OK", result_data))
                    );
                #endregion Transfer
            }
            catch (Exception ex)
            {
                return ServerUtils.CreateResponse(ResultTypes.Error_Unknown, ex.ToString());

            }
        }
        #endregion HandleSimpleUpload
        #region Uitls
        /// <summary>
        /// Example: "bytes 0-1048575/3000000" yields (0, 1048575, 3000000), with the end inclusive.
        /// A header without a slash or dash, or with non-numeric parts, throws, and the chunk
        /// handler replies Error_Unknown.
        /// </summary>
        private ValueTuple<long, long, long> ParseRange(string contentRange)
        {
            contentRange = contentRange.Replace("bytes ", "");
            var rangeAndTotal = contentRange.Split('/');
            var totalSize = Int64.Parse(rangeAndTotal[1]);
            var startAndEnd = rangeAndTotal[0].Split('-');
            var startSize = Int64.Parse(startAndEnd[0]);
            var endSize = Int64.Parse(startAndEnd[1]);

            return new ValueTuple<long, long, long>(startSize, endSize, totalSize);
        }
        private string GenerateCache(string name)
        {
            return FileFolderHelper.GenerateNewFileName(ConstantValues.AppDataCache, Path.GetFileName(name));
        }

        /// <summary>
        /// Creates the temp upload folder if needed and returns false with an empty path when free
        /// space is at or below MinimalBackupFreeSpace; otherwise the path is ID_name.temp in that
        /// folder.
        /// </summary>
        private bool CreateTempFile(string uploadID, string fileName, out string filePath)
        {
            string tempDir = Path.Combine(Path.Combine(ConstantValues.AppDataTemp, "upload"));
            Directory.CreateDirectory(tempDir);

            if (FileFolderHelper.GetFreeSpace(tempDir) <= ConstantValues.MinimalBackupFreeSpace)
            {
                filePath = string.Empty;
                return false;
            }

            filePath = Path.Combine(tempDir, uploadID + "_" + Path.GetFileName(fileName) + ".temp");
            return true;
        }

        private void ReceiveSimpleFile(string tempFile, Stream requestStream)
        {
            // The stream length is passed as the inclusive end, so the requested count is one more
            // than the body; the copy loop stops at the zero-byte read at end of stream.
            ReceiveChunkFile(0, requestStream.Length, tempFile, requestStream);
        }

        /// <summary>
        /// Copies end - start + 1 bytes from the request into the temp file starting at offset
        /// start, in reads of at most 1 MiB, stopping early if the stream ends; OpenOrCreate keeps
        /// bytes written by earlier chunks.
        /// </summary>
        private void ReceiveChunkFile(long start, long end, string tempFile, Stream requestStream)
        {
            int length = (int)(end - start) + 1;
            using (FileStream fileStream = new FileStream(tempFile, FileMode.OpenOrCreate))
            {
                // The request stream is disposed when the copy ends.
                using (requestStream)
                {

                    fileStream.Seek(start, SeekOrigin.Begin);
                    // Example: a 300-byte chunk uses a 300-byte buffer, while a 5 MiB chunk is
                    // read 1 MiB at a time.
                    int bufferSize = Math.Min(1024 * 1024, length);
                    byte[] buffer = new byte[bufferSize];
                    int alreadyReceived = 0;
                    int received;
                    do
                    {
                        received = requestStream.Read(buffer, 0, bufferSize);
                        fileStream.Write(buffer, 0, received);
                        alreadyReceived += received;
                    }
                    while (alreadyReceived != length && received != 0);
                }
            }
        }

        /// <summary>
        /// just for simple upload
        /// </summary>
        /// <param name="name"></param>
        /// <param name="tempPath"></param>
        /// <param name="cachePath"></param>
        /// <param name="deviceId">deviceName'id</param>
        private void CompleteUpload(string name, string tempPath, string cachePath, string deviceId)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));

            CompleteUploadImpl(null, tempPath, cachePath, name, deviceId);
        }
        private void CompleteUpload(UploadFileInfo uploadFileInfo, string tempPath, string cachePath, string deviceId)
        {
            if (uploadFileInfo == null) throw new ArgumentNullException(nameof(uploadFileInfo));

            CompleteUploadImpl(uploadFileInfo, tempPath, cachePath, null, deviceId);
        }
        /// <summary>
        /// Shared finish step: each overload sets one of uploadFileInfo and name and passes null
        /// for the other, and the recorded name comes from whichever is present.
        /// </summary>
        private void CompleteUploadImpl(UploadFileInfo uploadFileInfo, string tempPath, string cachePath, string name, string deviceId)
        {
            try
            {
                FileFolderHelper.CreateParentFolder(cachePath);

                // Any existing file at the target is deleted first, since File.Move fails when the
                // destination exists.
                if (File.Exists(cachePath))
                {
                    File.Delete(cachePath);
                }
                File.Move(tempPath, cachePath);

                // Hashing runs after the move, so it reads the file at its final path.
                string hash = HashHelper.Calculate(cachePath);
                ReceiveFileManager manager = new ReceiveFileManager(deviceId);
                manager.SaveReceiveFile(
                    hash,
                    uploadFileInfo?.name ?? name,
                    cachePath,
                    deviceId
                    );

                if (uploadFileInfo != null)
                {
                    CacheManager.Remove(uploadFileInfo.UploadID);

                    // The timestamps from the init request are Unix times, converted here; only
                    // chunked uploads carry them.
                    File.SetLastAccessTime(
                        cachePath,
                        uploadFileInfo.last_access.FromUnixTime()
                        );
                    File.SetLastWriteTime(
                        cachePath,
                        uploadFileInfo.last_modify.FromUnixTime()
                        );
                }
            }
            catch (Exception ex)
            {

                // Errors are logged and rethrown, so the calling handler turns them into an
                // Error_Unknown reply.
                _log.I("CompleteUploadImpl ex:{0}", ex);
                throw;
            }

        }
        #endregion Uitls



    }
}
