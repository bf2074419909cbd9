/*
 * Stand-in written for this project: the cloud's web API that ServerAPI, Uploader, FormdataWriter
 * and Downloader call, on the program's own SimpleHttpServer. Uploads are put together from their
 * chunks by Content-Range; feedback, tickets (multipart) and uploads are stored in the folder; the
 * update config offers the given version of the package file, which it also serves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using SimpleHttpServer;
using SimpleHttpServer.Models;

namespace CloudStandIn
{
    public class Web
    {
        private static readonly Encoding _bytes = Encoding.GetEncoding("ISO-8859-1");
        private readonly HttpServer _server;
        private readonly string _folder;
        private readonly Version _version;
        private readonly string _package;
        private int _count;

        public int Port { get; }

        public Web(int port, string folder, Version version, string package)
        {
            _folder = folder;
            _version = version;
            _package = package;
            _server = new HttpServer(port, new List<Route>
            {
                new Route { Method = "POST", UrlRegex = "^/api/v2/files/upload/init$", Callable = init },
                new Route { Method = "POST", UrlRegex = "^/api/v2/files/upload/chunk\\?upload_id=([^&]+)$", Callable = chunk },
                new Route { Method = "POST", UrlRegex = "^/api/v2/support/feedback$", Callable = feedback },
                new Route { Method = "POST", UrlRegex = "^/api/v2/tickets$", Callable = ticket },
                new Route { Method = "GET", UrlRegex = "^/api/release/windows_update_package/config$", Callable = config },
                new Route { Method = "GET", UrlRegex = "^/update/", Callable = download },
            });
            Port = _server.UpdatePort();
            new Thread(_server.Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _server.Stop();
        }

        private static HttpResponse json(object result)
        {
            var response = new HttpResponse(result.Serialize());
            response.Headers["Content-Type"] = "application/json";
            return response;
        }

        private string store(string name)
        {
            var path = Path.Combine(_folder, Interlocked.Increment(ref _count) + "-" + Path.GetFileName(name));
            Console.WriteLine("web: stored {0}", path);
            return path;
        }

        /// <summary>
        /// The upload id names the file the chunks are written into.
        /// </summary>
        private HttpResponse init(HttpRequest request)
        {
            var file = request.Content.Deserialize<UploadFileInfo>();
            var id = Guid.NewGuid().ToString("N");
            File.Create(Path.Combine(_folder, id + "-" + Path.GetFileName(file.name))).Dispose();
            Console.WriteLine("web: upload {0} of {1} ({2} bytes)", id, file.name, file.size);
            return json(new ResultInfo<UploadResultInfo>(0, "ok", new UploadResultInfo { upload_id = id }));
        }

        /// <summary>
        /// Content-Range "bytes START-END/LENGTH", END inclusive; the last chunk gets the key.
        /// </summary>
        private HttpResponse chunk(HttpRequest request)
        {
            var id = request.Path;
            var range = Regex.Match(request.Headers["Content-Range"], "bytes (\\d+)-(\\d+)/(\\d+)");
            long start = long.Parse(range.Groups[1].Value), end = long.Parse(range.Groups[2].Value), length = long.Parse(range.Groups[3].Value);
            var path = Directory.GetFiles(_folder, id + "-*").Single();
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Write))
            {
                file.Position = start;
                request.Stream.CopyTo(file);
            }
            Console.WriteLine("web: chunk {0} {1}", id, range.Value);
            return json(new ResultInfo<UploadResultInfo>(0, "ok", new UploadResultInfo { upload_id = id, key = end + 1 >= length ? id : null }));
        }

        private HttpResponse feedback(HttpRequest request)
        {
            File.WriteAllText(store("feedback.json"), request.Content);
            return json(new ResultInfo { msg = "ok" });
        }

        /// <summary>
        /// Text fields go to one file as NAME=VALUE lines, each attachment to a file of its own.
        /// </summary>
        private HttpResponse ticket(HttpRequest request)
        {
            var boundary = "--" + Regex.Match(request.Headers["Content-Type"], "boundary=(\\S+)").Groups[1].Value;
            var data = new MemoryStream();
            request.Stream.CopyTo(data);
            var body = _bytes.GetString(data.ToArray());
            var fields = new StringBuilder();
            foreach (var part in body.Split(new[] { boundary }, StringSplitOptions.None).Skip(1).TakeWhile(p => !p.StartsWith("--")))
            {
                var headerEnd = part.IndexOf("\r\n\r\n");
                var headers = part.Substring(0, headerEnd);
                var value = part.Substring(headerEnd + 4, part.Length - headerEnd - 6);
                var name = Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value;
                var file = Regex.Match(headers, "filename=\"([^\"]*)\"");
                if (file.Success)
                {
                    File.WriteAllBytes(store(file.Groups[1].Value), _bytes.GetBytes(value));
                }
                else
                {
                    fields.AppendLine(name + "=" + Encoding.UTF8.GetString(_bytes.GetBytes(value)));
                }
            }
            File.WriteAllText(store("ticket.txt"), fields.ToString());
            return json(new ResultInfo { msg = "ticket stored" });
        }

        private HttpResponse config(HttpRequest request)
        {
            var info = new NewJsonInfo
            {
                version = _version.ToString(),
                size = (int)new FileInfo(_package).Length,
                hash = HashHelper.Calculate(_package),
                download_url = "http://" + request.Headers["Host"] + "/update/" + Path.GetFileName(_package),
            };
            return json(new ResultInfo<NewJsonInfo>(0, "ok", info));
        }

        private HttpResponse download(HttpRequest request)
        {
            var response = new HttpResponse(null) { ContentStream = File.OpenRead(_package) };
            response.Headers["Content-Type"] = "application/octet-stream";
            return response;
        }
    }
}
