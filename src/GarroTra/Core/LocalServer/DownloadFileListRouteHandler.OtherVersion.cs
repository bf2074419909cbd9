/*
 * Answers an HTTP request with the files queued for the requesting device, and marks each returned
 * file as transferred. The authorization check yields the device id, which keys SettingManager's
 * DeviceSendFileList. Each entry that is neither transferred nor a folder is flagged, serialized
 * with forward slashes, and added as a JSON string to the wrapped result.
 */
using GarroTra.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GarroTra.Core.LocalServer
{
    public class DownloadFileListRouteHandler
    {
        Log _log = new Log("DownloadFileListRouteHandler", ServerManager.Log4netWrapper);
        public DownloadFileListRouteHandler()
        {
        }

        public SimpleHttpServer.Models.HttpResponse Handle(SimpleHttpServer.Models.HttpRequest request)
        {
            try
            {
                string deviceId = string.Empty;
                var resp = ServerUtils.CheckAuthorization(request, out deviceId);
                if (resp != null)
                {
                    // A failed check returns BadRequest with the check's own content, and the file
                    // list is never read.
                    return ServerUtils.CreateResponse(SimpleHttpServer.Models.HttpStatusCode.BadRequest, resp.Content);
                }

                ObservableCollection<Core.Data.FileStructure> fileList = new ObservableCollection<Core.Data.FileStructure>();
                List<string> resultList = new List<string>();
                // When the device has no entry, TryGetValue sets fileList to null, and the next
                // check skips the loop.
                Data.SettingManager.Instance.DeviceSendFileList.TryGetValue(deviceId, out fileList);
                if (fileList != null && fileList.Count > 0)
                {
                    foreach (var item in fileList)
                    {
                        if (!item.is_transfer && !item.is_folder)
                        {
                            // The flag is set before serializing, so each file is listed once and
                            // a later request skips it.
                            item.is_transfer = true;
                            item.path = item.path.Replace("\\", "/");
                            resultList.Add(Newtonsoft.Json.JsonConvert.SerializeObject(item));
                            // Backslashes are restored after serializing, so C:\a\b.txt is sent as
                            // C:/a/b.txt but stays stored in its original form.
                            item.path = item.path.Replace("/", "\\");
                        }
                    }
                }

                Core.Remote.AnalyticsHelper.TrackSimpleEvent("FileTransfer", "GetDownloadListRequest");

                var resultStr = Newtonsoft.Json.JsonConvert.SerializeObject(new Core.Model.FileSendResultInfo<Core.Model.SendFilePath<List<string>>>(0, "", new Core.Model.SendFilePath<List<string>>(resultList)));

                return ServerUtils.CreateResponse(resultStr);
            }
            catch (Exception ex)
            {
                return ServerUtils.CreateResponse(SimpleHttpServer.Models.HttpStatusCode.InternalServerError, ex.ToString());
            }
        }
    }
}
