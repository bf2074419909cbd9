/*
 * Uploads a local file to the server in two phases. InitUploadAsync registers the file's name,
 * hash, MIME type and size and gets back a key and an upload id. ChunkUploadAsync then sends the
 * content in pieces of up to 1 MiB under that upload id until the server answers with a key. If
 * the first phase returns no upload id, no content is sent. Both phases share one
 * CancellationTokenSource; Start reports the outcome through the finished callback and returns the
 * key, which is empty on failure.
 */
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GarroTra.Core.Communication
{
    /// <summary>
    /// A cancelled CancellationTokenSource cannot be reset, so after Cancel the token stays
    /// cancelled for any later call on this instance; use one Uploader per file.
    /// </summary>
    public class Uploader
    {
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private Log _log = new Log("Uploader");

        public async Task<string> Start(string file, UploadFileTypes uploadFileType = UploadFileTypes.Chat, Action<ProgressInfo> uploadingCallback = null, Action<TransferStatusTypes> transferFinishedCallback = null)
        {
            _log.I("Upload file:{0}", file);
            FileInfo fileInfo = new FileInfo(file);

            var initResult = await InitUploadAsync(fileInfo, uploadFileType);

            string key = initResult.key;
            string uploadID = initResult.uploadID;
            TransferStatusTypes transferResult = initResult.transferStatus;

            // An empty upload id means there is nothing to send: the init phase either failed or
            // already returned a key, and transferResult carries Failed, DataPlanExceeded or
            // Finished to match.
            if (string.IsNullOrEmpty(uploadID))
            {
                transferFinishedCallback?.Invoke(transferResult);
                return key;
            }

            var chunkResult = await ChunkUploadAsync(fileInfo, uploadID, uploadingCallback);
            key = chunkResult.key;
            transferResult = chunkResult.transferStatus;

            transferFinishedCallback?.Invoke(transferResult);
            return key;
        }

        /// <summary>
        /// Sends consecutive byte ranges with inclusive end offsets. It stops at the first reply
        /// that carries a key, a null reply, a non-zero code, or cancellation, and only a key makes
        /// the result Finished. For a 2621440-byte file the ranges are 0–1048575, 1048576–2097151
        /// and 2097152–2621439.
        /// </summary>
        private async Task<(string key, TransferStatusTypes transferStatus)> ChunkUploadAsync(FileInfo fileInfo, string uploadID, Action<ProgressInfo> uploadingCallback)
        {
            TransferStatusTypes transferResult = TransferStatusTypes.Failed;
            string key = string.Empty;

            try
            {
                long start = 0;
                int bufferLength = 1024 * 1024;

                using (FileStream fs = fileInfo.OpenRead())
                {
                    // The buffer is never larger than the file. For an empty file it has length
                    // zero, Read returns 0, no chunk is sent and the result is Failed.
                    byte[] buffer = new byte[Math.Min(fileInfo.Length, bufferLength)];

                    while (fs.Read(buffer, 0, buffer.Length) > 0)
                    {
                        // fs.Position - 1 is the last byte just read, which is why the range end
                        // is inclusive.
                        var result = await ServerAPI.Instance.ChunkUpload(uploadID, buffer, start, fs.Position - 1, fs.Length, _cts.Token);

                        // Progress is reported with the offset where this chunk started, so it
                        // lags one chunk behind and the first call reports 0 percent.
                        uploadingCallback?.Invoke(new ProgressInfo() { Total = fileInfo.Length, Finished = start, Percent = start * 100.0 / fileInfo.Length });

                        // Cancellation is only checked after the chunk call has returned.
                        if (_cts.IsCancellationRequested)
                        {
                            transferResult = TransferStatusTypes.Canceled;
                            break;
                        }

                        if (result == null)
                        {
                            break;
                        }

                        if (result?.code != 0)
                        {
                            break;
                        }

                        key = result?.result?.key;

                        if (!string.IsNullOrEmpty(key))
                        {
                            break;
                        }

                        start = fs.Position;

                        // Once less than a full buffer remains, the buffer is resized to exactly
                        // the remainder so the last range ends at the file end, e.g. 524288 bytes
                        // in the example above. When the size is a whole number of chunks the
                        // remainder is zero, and the next Read ends the loop.
                        if (fs.Length - fs.Position < bufferLength)
                        {
                            buffer = new byte[fs.Length - fs.Position];
                        }
                    }
                }

                if (!string.IsNullOrEmpty(key))
                {
                    transferResult = TransferStatusTypes.Finished;
                }
            }
            catch (Exception ex)
            {
                _log.E(string.Format("Uploader|UploadChunksAsync{0}", ex));
            }
            return (key, transferResult);
        }

        /// <summary>
        /// 初始化传输：生成key
        /// </summary>
        private async Task<(string key, string uploadID, TransferStatusTypes transferStatus)> InitUploadAsync(FileInfo file, UploadFileTypes uploadFileType = UploadFileTypes.Chat)
        {
            string key = string.Empty;
            string uploadID = string.Empty;

            TransferStatusTypes transferStatus = TransferStatusTypes.Failed;
            _log.I("Upload file:{0}", file);
            if (!file.Exists)
            {
                return (key, uploadID, transferStatus);
            }

            // Files of 52428800 bytes or more are rejected before any server call, giving Failed
            // with an empty key.
            if (file.Length >= 52428800)
            {
                return (key, uploadID, transferStatus);
            }

            try
            {
                var md5 = HashHelper.Calculate(file.FullName);

                var mimeType = MimeTypeHelper.GetMimeType(file.FullName);

                var res = await ServerAPI.Instance.InitUploadAsync(file.Name, md5, mimeType, file.Length, _cts.Token, uploadFileType);

                // A data-plan error only sets the status; if a key was also returned, the check
                // below overrides it with Finished.
                if (res.ResultType == ResultTypes.Error_DataPlanExceeded)
                {
                    transferStatus = TransferStatusTypes.DataPlanExceeded;
                }

                key = res?.result?.key;
                uploadID = res?.result?.upload_id;
            }
            catch (Exception ex)
            {
                _log.E(string.Format("Uploader|InitUploadAsync{0}", ex));
            }

            // A key from the init call alone counts as success, even though no chunk is uploaded.
            if (!string.IsNullOrEmpty(key))
            {
                transferStatus = TransferStatusTypes.Finished;
            }
            return (key, uploadID, transferStatus);
        }

        public void Cancel()
        {
            _cts.Cancel();
        }
    }
}
