/*
 * Streams a URL into a temp file under the app data download folder, reporting progress after each
 * chunk. It then moves the file to the target path and reports the final status through the
 * callback. A JSON or XML content type is treated as an error body: it is logged, deleted and
 * reported as Failed. Cancel trips the shared token, and the loop then ends with Canceled.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GarroTra.Utilities;
using static GarroTra.Utilities.HttpHelper;

namespace GarroTra.Core.Communication
{
	public class Downloader
	{
		/// <summary>
		/// A canceled source stays canceled, so a later Start on the same instance is canceled as
		/// well.
		/// </summary>
		private CancellationTokenSource _cts = new CancellationTokenSource();
		private Log _log { get; set; } = new Log("Downloader");
		private readonly object lockObj = new object();
		/// <summary>
		/// 下载方法
		/// </summary>
		/// <param name="url">下载地址</param>
		public async Task Start(
			 string url,
			 string path,
			Action<ProgressInfo> downloadingCallback = null,
			 Action<TransferStatusTypes> downloadFinishedCallback = null)
		{
			// This sets a process-wide protocol list, so it affects every other connection in the
			// process.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11
				| SecurityProtocolType.Tls12;

			_log.W("Start|:" + url);
			{
				//检查输出路径
				var dir = Path.GetDirectoryName(path);
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
			}
			try
			{
				var tempDir = Path.Combine(ConstantValues.AppDataTemp, "download");
				if (!Directory.Exists(tempDir))
				{
					Directory.CreateDirectory(tempDir);
				}
				// The temp file keeps the target's file name, so two downloads with the same name
				// share one temp path.
				var tempPath = Path.Combine(tempDir, Path.GetFileName(path));
				if (File.Exists(tempPath))
				{
					File.Delete(tempPath);
				}
				string contentType;
				using (FileStream fs = File.Create(tempPath))
				{
					var (responseType, totalLength, stream) = await HttpHelperAsync.DownloadAsStreamAsync(url, _cts.Token).ConfigureAwait(false);
					contentType = responseType;
					using (stream)
					{
						long totalRead = 0;
						byte[] buffer = new byte[1024 * 1024 * 4];
						while (true)
						{
							_cts.Token.ThrowIfCancellationRequested();
							//Still have contents
							int read = await stream.ReadAsync(buffer, 0, buffer.Length, _cts.Token);
							if (read <= 0)
							{
								break;
							}
							await fs.WriteAsync(buffer, 0, read);
							totalRead += read;

							double percent = -1;
							if (totalLength != null)
							{
								// Example: 2 MB read out of 8 MB gives 25; with no known length,
								// Percent stays at -1.
								percent = (double)totalRead / totalLength.Value * 100;
							}
							var progress = new ProgressInfo()
							{
								Finished = totalRead,
								Percent = percent
							};

							downloadingCallback?.Invoke(progress);
						}
					}
				}

				// Checked only after the whole body is written, and by exact equality, so a type
				// with a charset suffix does not match.
				if (contentType=="application/json" || contentType=="application/xml")
				{
					try
					{
						string errorContent =File.ReadAllText(tempPath );
						_log.W("error result:"+errorContent);
						File.Delete(tempPath);
						downloadFinishedCallback?.Invoke(TransferStatusTypes.Failed);
						return;
					}
					catch (Exception ex)
					{
						_log.E(ex); 
					}
				
				}
	
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				File.Move(tempPath, path);
				downloadFinishedCallback?.Invoke(TransferStatusTypes.Finished);
				_log.I("Start|Finished");
			}
			//不用报错，避免用户主动取消
			catch (TaskCanceledException ex)
			{
				_log.E(ex);
				downloadFinishedCallback?.Invoke(TransferStatusTypes.Canceled);
			}
			catch (OperationCanceledException ex)
			{
				_log.E(ex);

				downloadFinishedCallback?.Invoke(TransferStatusTypes.Canceled);
			}
			catch (Exception ex)
			{
				downloadFinishedCallback?.Invoke(TransferStatusTypes.Failed);
				_log.E(ex);
			}
		}

		public void Cancel()
		{
			this._cts.Cancel();
		}
	}

}
