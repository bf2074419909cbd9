/*
 * Answers a paired device's request for the list of files queued for it. After the Device-Id
 * check, it reads that device's entry in the shared send list and marks every unsent, non-folder
 * item as transferred. It returns those items as JSON strings with forward-slash paths, wrapped in
 * a result envelope.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using SimpleHttpServer.Models;
using GarroTra.Core.Data;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;

namespace GarroTra.Core.LocalServer {
    public class DownloadFileListRouteHandler {
        Log _log = new Log("DownloadFileListRouteHandler", ServerManager.Log4netWrapper);

        public DownloadFileListRouteHandler() {
        }

        public HttpResponse Handle(HttpRequest request) {
            try {
                string targetDeviceId = string.Empty;
                var checkResponse = ServerUtils.CheckAuthorization(request, out targetDeviceId);
                // A missing or unpaired Device-Id gets a 400 reply whose body is the JSON error
                // built by CheckAuthorization.
                if (checkResponse != null) return ServerUtils.CreateResponse(HttpStatusCode.BadRequest, checkResponse.Content);

                ObservableCollection<FileStructure> files = new ObservableCollection<FileStructure>();
                List<string> paths = new List<string>();
                // TryGetValue sets files to null when the device has no entry, so the preallocated
                // collection is dropped and the null check below covers that case.
                SettingManager.Instance.DeviceSendFileList.TryGetValue(targetDeviceId, out files);
                if (files != null && files.Count > 0) {
                    foreach (FileStructure item in files) {
                        // Items already handed out are skipped, so a repeat call for the same
                        // device returns only items added since the last call.
                        if (item.is_transfer || item.is_folder) continue;
                        item.is_transfer = true;
                        // Slashes are flipped only for the serialized copy, and the stored item is
                        // switched back to backslashes right after.
                        item.path = item.path.Replace("\\", "/");
                        paths.Add(JsonConvert.SerializeObject(item));
                        item.path = item.path.Replace("/", "\\");
                    }
                }

                AnalyticsHelper.TrackSimpleEvent("FileTransfer", "GetDownloadListRequest");
                return ServerUtils.CreateResponse(JsonConvert.SerializeObject(new FileSendResultInfo<SendFilePath<List<string>>>(0, "", new SendFilePath<List<string>>(paths))));
            }
            catch (Exception ex) {
                return ServerUtils.CreateResponse(HttpStatusCode.InternalServerError, ex.ToString());
            }
        }
    }
}
