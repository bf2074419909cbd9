/*
 * Returns a small image for a file in the receive folder. Handle repeats the download checks:
 * authorization, the Base64 X-Path header, empty path, receive-folder membership and existence. It
 * then reads the image's width, height and orientation. Images already under 200 by 200 pixels are
 * sent unchanged, and all others go through ThumbnailsHelper. Any failure while building the bytes
 * leaves the content null, which yields a 400.
 */
using System;
using System.IO;
using System.Text;
using GarroTra.Utilities;

using SimpleHttpServer;
using CommonUtils;
using SimpleHttpServer.Models;
namespace GarroTra.Core.LocalServer
{
    public class ThumbnailRouteHandler
    {
        private Utilities.Log _log = new Utilities.Log(nameof(ThumbnailRouteHandler), ServerManager.Log4netWrapper);
        /// <summary>
        /// Thumbnail bounds in pixels; an image is sent as-is only when both of its sides are
        /// strictly smaller than these.
        /// </summary>
        private int width = 200;
        private int height = 200;

        #region Handle
        public HttpResponse Handle(HttpRequest request)
        {
            try
            {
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
                filepath = StringHelper.FromBase64(filepath);
                string localPath = string.Empty;
                localPath = filepath;

                if (string.IsNullOrEmpty(localPath))
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.NotFound, "downloadPath is null");
                }

                if (!ServerUtils.IsInReceiveFolder(localPath))
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.NotFound, "File is not exist");
                }

                if (File.Exists(localPath) == false)
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.NotFound, "File is not exist");
                }

                byte[] content = null;
                try
                {
                 
                    // Defaults used when the metadata cannot be read: no rotation or flip and zero
                    // size.
                    System.Drawing.RotateFlipType type= System.Drawing.RotateFlipType.RotateNoneFlipNone;
                    int imageWidth = 0, imageHeight = 0;
                    // Metadata read errors are ignored here; the sizes stay zero, which fails the
                    // size test below and sends the file to the thumbnail helper.
                    try
                    {
                        using (var extractor= new PropertyItemExtractor(localPath))
                        {
                            imageWidth = extractor.GetImageWidth();
                            imageHeight = extractor.GetImageHeight();
                            type = extractor.GetRotateFlipType();
                        }
                    }
                    catch { }
                    // Example: a 150x120 image is read as-is, while a 200x100 or 640x480 image, or
                    // one whose size could not be read, goes to the helper.
                    if (imageHeight > 0 && imageWidth > 0 && imageHeight < this.height && imageWidth < width)
                    {
                        content = File.ReadAllBytes(localPath);

                    }
                    else
                    {
                      
                        // The file's extension and the orientation read above are passed to the
                        // helper along with the 200 by 200 bounds.
                        content = new ThumbnailsHelper(width, this.height).CreateFromPath(localPath, Path.GetExtension(localPath), type);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged rather than thrown, leaving content null for the check
                    // below.
                    _log.E(ex);
                }
                if (content == null)
                {
                    return ServerUtils.CreateResponse(HttpStatusCode.BadRequest, "fail to create thumbnail");
                }

                // The headers use the source file's name and MIME type even when the body holds
                // generated thumbnail bytes.
                return new HttpResponse("")
                {
                    ContentStream = new MemoryStream(content),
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
