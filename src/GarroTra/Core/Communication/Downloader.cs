/*
 * Downloads a URL into a temporary file under the app's download temp folder and reports progress
 * after every read. The file is only moved onto the requested path when the reply is not JSON or
 * XML, since such a reply is taken as a server error. The outcome goes to the finished callback as
 * Finished, Failed or Canceled. The single CancellationTokenSource triggered by Cancel is checked
 * before each read and is also passed to the network calls.
 */
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GarroTra.Core.Communication
{
    /// <summary>
    /// Cancel cannot be undone, so one instance serves one download.
    /// </summary>
    public class Downloader
    {
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private Log _log = new Log("Downloader");
        private readonly object lockObj = new object();

        public async Task Start(string url, string path, Action<ProgressInfo> downloadingCallback = null, Action<TransferStatusTypes> downloadFinishedCallback = null)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                      SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            _log.W("Start|:" + url);

            // The target directory is created outside the try, so errors here reach the caller
            // instead of the finished callback.
            string dir = Path.GetDirectoryName(path);

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            try
            {
                var downloadTempFolder = Path.Combine(ConstantValues.AppDataTemp, "download");

                if (!Directory.Exists(downloadTempFolder))
                {
                    Directory.CreateDirectory(downloadTempFolder);
                }

                // The temporary name is only the target's file name, so downloads to same-named
                // files in different folders share one temporary path.
                string tempPath = Path.Combine(downloadTempFolder, Path.GetFileName(path));
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }

                string contentType;

                using (var fs = File.Create(tempPath))
                {
                    // After ConfigureAwait(false) the rest of the method, including the callbacks,
                    // may run on a thread-pool thread instead of the caller's context.
                    var res = await HttpHelperAsync.DownloadAsStreamAsync(url, _cts.Token).ConfigureAwait(false);
                    var stream = res.Item3;
                    long? totalLength = res.Item2;
                    contentType = res.Item1;
                    long totalRead = 0;

                    using (stream)
                    {
                        // Reads up to 4194304 bytes at a time, with one progress callback per
                        // read.
                        var buffer = new byte[4194304];

                        while (true)
                        {
                            _cts.Token.ThrowIfCancellationRequested();

                            var read = await stream.ReadAsync(buffer, 0, buffer.Length, _cts.Token);

                            if (read <= 0) break;

                            await fs.WriteAsync(buffer, 0, read);

                            totalRead += read;

                            double progress = -1;

                            // Without a known length, Percent stays -1; with a 10000-byte body, a
                            // first read of 4000 bytes gives 40.
                            if (totalLength != null)
                                progress = 100.0 * totalRead / totalLength.Value;

                            downloadingCallback?.Invoke(new ProgressInfo() { Finished = totalRead, Percent = progress });
                        }
                    }
                }
                // An error reply arrives as a normal stream, so the content type is only checked
                // after the download. If reading or deleting the file fails, the exception is just
                // logged and the file is moved into place as a success.
                if (contentType == "application/json" || contentType == "application/xml")
                {
                    try
                    {
                        var text = File.ReadAllText(tempPath);
                        _log.W("error result:" + text);
                        File.Delete(tempPath);
                        downloadFinishedCallback?.Invoke(TransferStatusTypes.Failed);
                        return;
                    }
                    catch (Exception ex)
                    {
                        _log.E(ex);
                    }
                }
                // An existing file at the target is replaced, because File.Move throws when the
                // destination exists.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(tempPath, path);

                downloadFinishedCallback?.Invoke(TransferStatusTypes.Finished);
                _log.I("Start|Finished");
            }
            catch (TaskCanceledException tcex)
            {
                // TaskCanceledException derives from OperationCanceledException, so this catch
                // must stay first; both report Canceled.
                _log.E(tcex);
                downloadFinishedCallback?.Invoke(TransferStatusTypes.Canceled);
            }
            catch (OperationCanceledException ocex)
            {
                _log.E(ocex);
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
            _cts.Cancel();
        }
    }
}
