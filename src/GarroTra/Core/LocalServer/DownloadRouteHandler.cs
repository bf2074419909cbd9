/*
 * Serves a file from the receive folder as a binary download. Handle checks authorization and
 * decodes the Base64 path in the X-Path header. It then rejects, in this order, an empty path, a
 * path outside the receive folder, a missing file and a file that IsFileOpened flags. A file that
 * passes all four checks is streamed back with its MIME type and file name.
 */
using System;
using System.IO;
using System.Text;
using GarroTra.Utilities;

using SimpleHttpServer;
using Newtonsoft.Json;
using SimpleHttpServer.Models;

namespace GarroTra.Core.LocalServer
{
    public class DownloadRouteHandler
    {
        private Utilities.Log _log = new Utilities.Log(nameof(DownloadRouteHandler), ServerManager.Log4netWrapper);

        #region Handle
        /// <summary>
        /// Returns true whenever opening the file for reading throws, whatever the cause; the probe
        /// stream is closed straight away.
        /// </summary>
        public  bool IsFileOpened(string file)
        {
            bool result = false;
            try
            {
                FileStream fs = File.OpenRead(file);
                fs.Close();
            }
            catch (Exception)
            {
                result = true;
            }
           return result;
        }
        public HttpResponse Handle(HttpRequest request)
        {
            try
            {
                // A non-null check result means rejection; its content is sent back under a 400
                // status.
                var checkResponse = ServerUtils.CheckAuthorization(request);
                if (checkResponse != null)
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.BadRequest, checkResponse.Content);
                }
               string filepath = string.Empty;
                checkResponse = ServerUtils.GetHeaderValue(request, "X-Path", out filepath);
                if (checkResponse != null)
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.BadRequest, checkResponse.Content);
                }
                filepath= StringHelper.FromBase64(filepath);
                _log.I("download:{0}", filepath);
                string localPath = string.Empty;
                localPath = filepath;
                // The probe runs before the empty-path check, but its result is read only after
                // the folder and existence checks, so those replies take precedence.
                var isOpened= IsFileOpened(localPath);
                if (string.IsNullOrEmpty(localPath))
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.NotFound, "downloadPath is null");
                }

                if (!ServerUtils.IsInReceiveFolder(localPath))
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.NotFound, "File is not exist");
                }

                if(File.Exists(localPath)==false)
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.NotFound, "File is not exist");
                }

                // The file exists at this point, so a failed open is read as the file being held
                // elsewhere and is answered with 405.
                if(isOpened)
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.MethodNotAllowed, "Close the file to resend");
                }

                // FileShare.Read lets other readers open the file while this stream serves as the
                // response body.
                FileStream fileStream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                return new HttpResponse("")
                {
                    ContentStream = fileStream,
                    ReasonPhrase = "OK",
                    StatusCode = "200",
                    Headers =
                    {
                        ["X-Path"] = localPath,
                        ["Content-Type"] = MimeTypeHelper.GetMimeType(localPath),
                        ["Content-Disposition"] = "attachment; filename=\"" + Path.GetFileName(localPath) + "\"",
                        ["Content-Transfer-Encoding"] = "binary",
                    }
                };
            }
            catch (Exception ex)
            {
                return ServerUtils.CreateResponse(HttpStatusCode.InternalServerError, ex.ToString());
            }
        }
        #endregion Handle
    }
}
