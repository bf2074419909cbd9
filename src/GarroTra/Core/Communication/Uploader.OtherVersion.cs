/*
 * Uploads a file in two steps. InitUploadAsync sends the file's name, hash, MIME type and size to
 * ServerAPI. ChunkUploadAsync then sends the file in chunks of up to 1 MB until the server returns
 * a key. An empty upload ID from the first step ends the upload there, returning that step's key
 * and status. Cancel trips the token shared by both steps.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;

namespace GarroTra.Core.Communication
{
	public class Uploader
	{
		private CancellationTokenSource _cts = new CancellationTokenSource();

		private Log _log {
			get;
			set;
		} = new Log("Uploader");

		/// <summary>
		/// 上传文件函数
		/// </summary>
		/// <param name="file">待上传的文件路径</param>
		public async Task<string> Start(string file,
			UploadFileTypes uploadFileType = UploadFileTypes.Chat,
			Action<ProgressInfo> uploadingCallback = null,
			 Action<TransferStatusTypes> transferFinishedCallback = null

			)
		{
			this._log.I("Upload file:{0}", file);
			FileInfo fileInfo = new FileInfo(file);
			var (item1, item2, transferStatus) = await this.InitUploadAsync(fileInfo, uploadFileType);
			var key = item1;
			var uploadId = item2;
			// A key without an upload ID ends as Finished; an empty key ends as Failed or
			// DataPlanExceeded.
			if (string.IsNullOrEmpty(uploadId))
			{
				if (transferFinishedCallback != null)
				{
					transferFinishedCallback(transferStatus);
				}
				return key;
			}

			var (chunkKey, transferRes) = await this.ChunkUploadAsync(fileInfo, uploadId, uploadingCallback);
			key = chunkKey;
			transferStatus = transferRes;
		

			if (transferFinishedCallback != null)
			{
				transferFinishedCallback(transferStatus);
			}

			return key;
		}

		/// <returns>item1:keyvalue:item2:transferstatus</returns>
		private async Task<(string, TransferStatusTypes)> ChunkUploadAsync(FileInfo file, string uploadID,
		 Action<ProgressInfo> uploadingCallback)
		{
			  var transferResult = TransferStatusTypes.Failed;
			var key = string.Empty;
			try
			{
				var start = (long)0;
				var bufferLength = 1024 * 1024;
				using (var fileStream = file.OpenRead())
				{

					// The buffer is capped at the file size, so small files go in one chunk. Each
					// chunk sends an inclusive end offset of Position minus one, e.g. 0 to 1048575
					// for the first full chunk.
					var buffer = new byte[Math.Min(file.Length, bufferLength)];
					//读取文件
					while (fileStream.Read(buffer, 0, buffer.Length) > 0)
					{
						//上传文件
						var result = await ServerAPI.Instance.ChunkUpload(uploadID, buffer, start,
							fileStream.Position - 1,
							fileStream.Length, this._cts.Token);

						//进度回调
						uploadingCallback?.Invoke(new ProgressInfo()
						{
							Total = file.Length,
							Finished = start,
							Percent = start * 100.0 / file.Length
						});
						// Progress reports the bytes before the chunk just sent, so a 3 MB file
						// reports 0, 33.3 and 66.7 percent. Cancellation is checked only after a
						// chunk is sent.
						if (this._cts.IsCancellationRequested)
						{
							transferResult = TransferStatusTypes.Canceled;
							break;
						}
						if (result == null)
						{
							break;
						}
						//判断上传结果
						if (result?.code != 0)
						{
							break;
						}
						key = result?.result?.key;
						// A non-empty key means the server has accepted the whole file, which ends
						// the loop.
						if (!string.IsNullOrEmpty(key))
						{
							break;
						}
						//指向最后一位指针
						start = fileStream.Position;
						// Shrinks the buffer so the last chunk holds only the bytes left; e.g. a
						// 2.5 MB file sends a 0.5 MB final chunk.
						if ((fileStream.Length - fileStream.Position) < bufferLength)
						{
							var bufferSurplusCount = fileStream.Length - fileStream.Position;
							buffer = new byte[bufferSurplusCount];
						}
					}
				}
				// If the file runs out without a key, the result stays Failed.
				if (!string.IsNullOrEmpty(key))
				{
					transferResult = TransferStatusTypes.Finished;
				}
			}
			catch (Exception ex)
			{
				this._log.E(string.Format("Uploader|UploadChunksAsync{0}", ex));
			}
			return (key, transferResult);
		}

		/// <summary>
		/// 初始化上传
		/// </summary>
		/// <param name="file">待上传的文件路径</param>
		private async Task<(string, string, TransferStatusTypes)> InitUploadAsync(FileInfo file, UploadFileTypes uploadFileType = UploadFileTypes.Chat)
		{
			var key = string.Empty;
			var uploadID = string.Empty;
			var transferStatus = TransferStatusTypes.Failed;
			this._log.I("Upload file:{0}", file);
			if (!file.Exists)
			{
				return (key, uploadID, transferStatus);
			}
			// 52428800 bytes is 50 MB; files of that size or larger fail before any server call.
			if (file.Length >= 52428800)
			{
				return (key, uploadID, transferStatus);
			}
			try
			{
				var md5 = HashHelper.Calculate(file.FullName);
				var mimeType = MimeTypeHelper.GetMimeType(file.FullName);
				var result = await ServerAPI.Instance.InitUploadAsync(file.Name, md5, mimeType, file.Length, this._cts.Token, uploadFileType);
				if (result.ResultType == ResultTypes.Error_DataPlanExceeded)
				{
					transferStatus = TransferStatusTypes.DataPlanExceeded;
				}

				key = result?.result?.key;
				uploadID = result?.result?.upload_id;
			}
			catch (Exception ex)
			{
				this._log.E(string.Format("Uploader|InitUploadAsync{0}", ex));
			}

			// A returned key overrides DataPlanExceeded or Failed with Finished.
			if (!string.IsNullOrEmpty(key))
			{
				transferStatus = TransferStatusTypes.Finished;
			}

			return (key, uploadID, transferStatus);
		}


		public void Cancel()
		{
			this._cts.Cancel();
		}
	}
}
