/*
 * Plays a phone against the started program's LAN HTTP server by writing raw HTTP/1.1 requests
 * over loopback TCP, then checks status lines, JSON bodies, saved files and persisted settings.
 * Pair sets the answer given to the pairing prompt, and Queued pairs a device and queues a file
 * for it with the typed send command. Most tests start from one of these because uploads,
 * downloads and listings are refused for unpaired ids. Files made by NewFile are deleted in
 * Dispose, and receive subfolders named after a device are removed in each test's finally. Every
 * test uses fresh GUID device ids, so pairings left in the shared settings cannot affect other
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using GarroTra.Core;
using GarroTra.Core.Data;
using GarroTra.Core.LocalServer;
using GarroTra.Utilities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarroTra.Tests
{
    /// <summary>
    /// The LAN server of the started program, played as a phone over loopback.
    /// </summary>
    public class LocalServerTests : IDisposable
    {
        /// <summary>
        /// Every file made by NewFile, whether in the temp folder or the receive folder, so Dispose
        /// can delete it after the test.
        /// </summary>
        private readonly List<string> _files = new List<string>();

        public LocalServerTests()
        {
            Started.Ensure();
        }

        public void Dispose()
        {
            // xUnit disposes the instance after each test; File.Delete does nothing for a path
            // that no longer exists.
            _files.ForEach(File.Delete);
        }

        /// <summary>
        /// One request on its own connection; the answer is read up to its Content-Length.
        /// </summary>
        private static (string Head, byte[] Body) Call(string method, string target, byte[] body, params string[] headers)
        {
            // Null is sent as an empty body with Content-Length: 0.
            body = body ?? new byte[0];
            using (var client = new TcpClient("127.0.0.1", ServerManager.RunningPort))
            {
                var stream = client.GetStream();
                // Connection: close makes this one answer the last on the connection; extra
                // headers go between Host and Content-Length in the order given.
                var head = $"{method} {target} HTTP/1.1\r\nHost: 127.0.0.1\r\n" + string.Concat(headers.Select(h => h + "\r\n")) + $"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n";
                var bytes = Encoding.UTF8.GetBytes(head);
                stream.Write(bytes, 0, bytes.Length);
                stream.Write(body, 0, body.Length);
                var read = new MemoryStream();
                // Reads one byte at a time so nothing past the blank line ending the head is
                // consumed; the body is then read from the same stream.
                while (!Encoding.UTF8.GetString(read.ToArray()).EndsWith("\r\n\r\n"))
                {
                    read.WriteByte((byte)stream.ReadByte());
                }
                var answer = Encoding.UTF8.GetString(read.ToArray());
                // Substring(15) skips the 15 characters of "Content-Length:"; the match is
                // case-sensitive, so the answer must use that exact casing.
                var length = int.Parse(answer.Split('\n').First(l => l.StartsWith("Content-Length:")).Substring(15).Trim());
                // ReadBytes keeps reading until length bytes arrive or the stream ends, so a short
                // body comes back shorter than declared.
                var data = new BinaryReader(stream).ReadBytes(length);
                return (answer, data);
            }
        }

        /// <summary>
        /// The status line and the body as text, on two lines.
        /// </summary>
        private static string Text(string method, string target, byte[] body, params string[] headers)
        {
            var answer = Call(method, target, body, headers);
            // Split('\r')[0] keeps only the status line, e.g. "HTTP/1.1 200 OK", so assertions can
            // compare it together with the body.
            return answer.Head.Split('\r')[0] + "\n" + Encoding.UTF8.GetString(answer.Body);
        }

        private static string Text(string method, string target, string body, params string[] headers)
        {
            return Text(method, target, Encoding.UTF8.GetBytes(body ?? ""), headers);
        }

        private static string Pair(string id, string name, string answer = "y")
        {
            // The answer given to the pairing prompt: the tests expect "y" to accept and "n" to
            // refuse.
            Started.Answer = answer;
            try
            {
                return Text("GET", "/pair", "", "Device-Id: " + id, "Name: " + name, "Type: 1");
            }
            finally
            {
                // Reset in finally so a refusal cannot carry over into later requests, even when
                // the call throws.
                Started.Answer = "y";
            }
        }

        private static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        private string NewFile(int length, string extension = ".bin", string folder = null)
        {
            var path = Path.Combine(folder ?? Path.GetTempPath(), "lan-" + Guid.NewGuid().ToString("N") + extension);
            _files.Add(path);
            // i * 7 + i / 256 makes bytes depend on position (i = 1 gives 7, i = 256 gives 1), so
            // a chunk written at the wrong offset changes the content.
            File.WriteAllBytes(path, Enumerable.Range(0, length).Select(i => (byte)(i * 7 + i / 256)).ToArray());
            return path;
        }

        /// <summary>
        /// A newly paired device with a file queued for it by the typed command.
        /// </summary>
        private (string Id, string Source) Queued(int length)
        {
            var id = Guid.NewGuid().ToString("N");
            Pair(id, "Receiver");
            var source = NewFile(length);
            // send queues the path for the given device id; the test requires Execute to return
            // true.
            Assert.True(Program.Execute($"send {id} {source}"));
            return (id, source);
        }

        private static string Init(string deviceId, string name, long size)
        {
            // last_modify is in milliseconds since the Unix epoch; 1700000000000 is 2023-11-14
            // 22:13:20 UTC, the write time the upload test expects. The name is inserted into the
            // JSON as is, so it must not need escaping.
            return Text("POST", "/file/upload/init", $"{{\"name\":\"{name}\",\"size\":{size},\"mime_type\":\"application/octet-stream\",\"last_modify\":1700000000000,\"last_access\":1700000000000}}", "Device-Id: " + deviceId);
        }

        private static JObject Json(string answer)
        {
            // Skips the status line that Text puts before the first newline and parses the rest as
            // JSON.
            return JObject.Parse(answer.Substring(answer.IndexOf('\n') + 1));
        }

        [Fact]
        public void HelloAnswersCodeZero()
        {
            Assert.Equal("HTTP/1.1 200 OK\n{\"code\":0,\"msg\":null}", Text("GET", "/", ""));
        }

        [Fact]
        public void PairingAsksTheUserOnEveryRouteAndKeepsAcceptedDevices()
        {
            var id = Guid.NewGuid().ToString("N");
            // The name carries the id, so this entry is unique among the devices other tests leave
            // in the shared list.
            var accepted = Json(Pair(id, "Pixel " + id));
            Assert.Equal(1, (int)accepted["result"]["pair_result"]);
            Assert.Equal(ConstantValues.MachineName, (string)accepted["result"]["Device-Name"]);
            Assert.Equal(ConfigManager.Instance.SelfClientInfo.transfer_id, (string)accepted["result"]["Device-Id"]);
            Assert.Contains(SettingManager.Instance.Data.HistoryDeviceList, d => d.Id == id && d.Name == "Pixel " + id && d.Type == "1");
            // The accepted device must also be written to setting.json, not only kept in memory.
            Assert.Contains(id, Started.ReadShared(Path.Combine(ConstantValues.AppDataConfig, "setting.json")));

            var refused = Guid.NewGuid().ToString("N");
            Assert.Equal(0, (int)Json(Pair(refused, "Other", "n"))["result"]["pair_result"]);
            Assert.DoesNotContain(SettingManager.Instance.Data.HistoryDeviceList, d => d.Id == refused);

            var soap = Guid.NewGuid().ToString("N");
            // SOAP route: name, id and type come from PairDevice elements instead of headers, and
            // the answer is an XML Result element.
            var envelope = $"<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><u:PairDevice xmlns:u=\"urn:schemas-upnp-org:service:FileTransfer:1\"><Name>Tv {soap}</Name><Id>{soap}</Id><Type>2</Type></u:PairDevice></s:Body></s:Envelope>";
            Assert.Contains("<Result>1</Result>", Text("POST", "/fileTransferControl", envelope, "SOAPACTION: \"urn:schemas-upnp-org:service:FileTransfer:1#PairDevice\""));
            Assert.Contains(SettingManager.Instance.Data.HistoryDeviceList, d => d.Id == soap);

            var qr = Guid.NewGuid().ToString("N");
            // QR route: a plain POST to / with Device-Id pairs the device; the name header here is
            // lower-case.
            var scanned = Json(Text("POST", "/", "", "Device-Id: " + qr, "Type: 1", "name: Scanner"));
            Assert.Equal(ConstantValues.MachineName, (string)scanned["result"]["Device-Name"]);
            Assert.Contains(SettingManager.Instance.Data.HistoryDeviceList, d => d.Id == qr && d.Name == "Scanner");

            var control = Guid.NewGuid().ToString("N");
            // This route is checked with a refusal, so Answer is set here and restored in finally,
            // as Pair does.
            Started.Answer = "n";
            try
            {
                Assert.Equal(0, (int)Json(Text("POST", "/fenneRelControl", "", "SOAPACTION: \"urn:schemas-upnp-org:service:FileTransfer:1#PairDevice\"", "Device-Id: " + control, "Name: Remote", "Type: 1"))["result"]["pair_result"]);
            }
            finally
            {
                Started.Answer = "y";
            }
            Assert.DoesNotContain(SettingManager.Instance.Data.HistoryDeviceList, d => d.Id == control);
        }

        [Fact]
        public void UploadFromAPairedPhoneLandsUnderItsNameAndInItsHistory()
        {
            var id = Guid.NewGuid().ToString("N");
            var name = "Phone " + id;
            Pair(id, name);
            var folder = Path.Combine(ConstantValues.AppDataReceive, name);
            // 100000 bytes sent as chunks of 40000 (0-39999) and 60000 (40000-99999);
            // Content-Range ends are inclusive.
            var bytes = File.ReadAllBytes(NewFile(100000));
            try
            {
                var uploadId = (string)Json(Init(id, "photo.bin", bytes.Length))["result"]["upload_id"];
                var chunk = "/file/upload/chunk?upload_id=" + uploadId;
                // A chunk that is not the last one answers an empty result.
                Assert.Equal("HTTP/1.1 200 OK\n{\"code\":0,\"msg\":\"OK\",\"result\":{}}", Text("POST", chunk, bytes.Take(40000).ToArray(), "Device-Id: " + id, "Content-Range: bytes 0-39999/100000"));
                var done = Json(Text("POST", chunk, bytes.Skip(40000).ToArray(), "Device-Id: " + id, "Content-Range: bytes 40000-99999/100000"));
                // Files land in a receive subfolder named after the name given at pairing.
                Assert.Equal(Path.Combine(folder, "photo.bin"), (string)done["result"]["save_path"]);
                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "photo.bin")));
                // The write time must equal last_modify from Init.
                Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), File.GetLastWriteTimeUtc(Path.Combine(folder, "photo.bin")));

                // Simple upload takes the whole body at once, with the file name Base64-encoded in
                // X-Name.
                var simple = Json(Text("POST", "/file/upload/simple", "hello", "Device-Id: " + id, "X-Name: " + Base64("note.txt")));
                Assert.Equal(Path.Combine(folder, "note.txt"), (string)simple["result"]["save_path"]);
                Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "note.txt")));

                // History is kept per device in <name>.json under the config folder, one record
                // per upload in arrival order.
                var history = JArray.Parse(Started.ReadShared(Path.Combine(ConstantValues.AppDataConfig, name + ".json")));
                Assert.Equal(new[] { "photo.bin", "note.txt" }, history.Select(r => (string)r["file_name"]));
                Assert.Equal(Path.Combine(folder, "photo.bin"), (string)history[0]["save_path"]);
                Assert.Equal(id, (string)history[0]["device_id"]);
            }
            finally
            {
                // Removes the device's receive folder with both files, even when an assertion
                // fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DownloadReturnsTheFileAtTheBase64PathOr404()
        {
            var id = Guid.NewGuid().ToString("N");
            Pair(id, "Reader");
            // Created inside the receive folder, because downloads from outside it are answered
            // 404 (see the test further down).
            var source = NewFile(50000, ".bin", ConstantValues.AppDataReceive);
            // X-Path carries the absolute path, Base64-encoded.
            var answer = Call("GET", "/file/download", null, "Device-Id: " + id, "X-Path: " + Base64(source));
            Assert.StartsWith("HTTP/1.1 200 OK", answer.Head);
            Assert.Contains("Content-Disposition: attachment; filename=\"" + Path.GetFileName(source) + "\"", answer.Head);
            Assert.Equal(File.ReadAllBytes(source), answer.Body);

            // A missing file gets a 404 with a plain text body, not JSON.
            Assert.Equal("HTTP/1.1 404 NotFound\nFile is not exist", Text("GET", "/file/download", "", "Device-Id: " + id, "X-Path: " + Base64(source + ".missing")));
        }

        [Fact]
        public void ThumbnailsOfLargeLandscapeAndPortraitJpegsFitIn200()
        {
            var id = Guid.NewGuid().ToString("N");
            Pair(id, "Viewer");
            foreach (var size in new[] { new Size(1600, 900), new Size(900, 1600) })
            {
                // NewFile(0) only reserves a tracked name; Bitmap.Save then overwrites it with a
                // real JPEG.
                var path = NewFile(0, ".jpg", ConstantValues.AppDataReceive);
                using (var bitmap = new Bitmap(size.Width, size.Height))
                {
                    bitmap.Save(path, ImageFormat.Jpeg);
                }
                var answer = Call("GET", "/api/v1/thumbnail", null, "Device-Id: " + id, "X-Path: " + Base64(path));
                using (var thumbnail = Image.FromStream(new MemoryStream(answer.Body)))
                {
                    // The longer side is scaled to 200, e.g. 1600x900 becomes 200 by about 112.
                    Assert.Equal(200, Math.Max(thumbnail.Width, thumbnail.Height));
                    // Orientation must be kept: landscape stays wider than tall and portrait
                    // taller than wide.
                    Assert.Equal(size.Width > size.Height, thumbnail.Width > thumbnail.Height);
                }
            }
        }

        [Fact]
        public void SentFileIsListedForItsDeviceAndServedOnlyToIt()
        {
            var (id, source) = Queued(20000);
            var bytes = File.ReadAllBytes(source);

            // Each element of paths is itself a JSON string that is parsed again; length arrives
            // as a string.
            var listed = Json(Text("POST", "/file/download_list", "", "Device-Id: " + id))["result"]["paths"].Select(p => JObject.Parse((string)p)).ToList();
            Assert.Equal(source, (string)listed.Single()["path"]);
            Assert.Equal("20000", (string)listed.Single()["length"]);

            // bytes=100-4099 is inclusive, so 4000 bytes starting at offset 100.
            var range = Call("POST", "/file/download", null, "Device-Id: " + id, "Path: " + source, "Range: bytes=100-4099");
            Assert.Equal(bytes.Skip(100).Take(4000).ToArray(), range.Body);

            var other = Guid.NewGuid().ToString("N");
            Pair(other, "Other");
            // A queued file is served only to its own device: another paired device gets 404 for
            // the same path.
            Assert.StartsWith("HTTP/1.1 404", Text("POST", "/file/download", "", "Device-Id: " + other, "Path: " + source, "Range: bytes=0-9"));
            // A paired device gets 404 for a file that was never queued for it.
            Assert.StartsWith("HTTP/1.1 404", Text("POST", "/file/download", "", "Device-Id: " + id, "Path: " + NewFile(10), "Range: bytes=0-9"));
        }

        [Fact]
        public void UpnpRoutesAnswerTheirDocumentsFilledWithThisPc()
        {
            // GetConnectionInfo answers with this PC's address, port, name, version and transfer
            // id; the discovery test builds its target from the same action.
            var control = Text("POST", "/control", "", "SOAPACTION: \"urn:schemas-upnp-org:service:MirrorScreen:1#GetConnectionInfo\"");
            Assert.Contains("<IPAddress>" + IPHelper.GetLocalIPStr() + "</IPAddress>", control);
            Assert.Contains("<Port>" + ServerManager.RunningPort + "</Port>", control);
            Assert.Contains("<DeviceName>" + ConstantValues.MachineName + "</DeviceName>", control);
            Assert.Contains("<AppVersion>" + ConstantValues.AppVersion + "</AppVersion>", control);
            Assert.Contains("<TransferId>" + ConfigManager.Instance.SelfClientInfo.transfer_id + "</TransferId>", control);

            Assert.Contains("<name>GetConnectionInfo</name>", Text("GET", "/servicedesc", ""));
            Assert.Contains("<name>GetConnectionInfo</name>", Text("GET", "/fenneRelDesc", ""));
            Assert.Contains("<name>PairDevice</name>", Text("GET", "/filetransfer", ""));
            Assert.Equal("HTTP/1.1 200 OK\nEvent", Text("GET", "/event", ""));

            var console = Console.Out;
            var printed = new StringWriter();
            // The launch message must already be printed when the HTTP answer returns, since the
            // output is read only after the call.
            Console.SetOut(printed);
            try
            {
                Assert.StartsWith("HTTP/1.1 200 OK", Text("GET", "/launch", ""));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("launch requested", printed.ToString());
        }

        [Fact]
        public void ChunksLandAtTheirContentRangeOffsetsAndOnlyTheLastOneCompletes()
        {
            var id = Guid.NewGuid().ToString("N");
            var name = "Chunks " + id;
            Pair(id, name);
            var bytes = File.ReadAllBytes(NewFile(30000));
            var chunk = "/file/upload/chunk?upload_id=" + (string)Json(Init(id, "parts.bin", bytes.Length))["result"]["upload_id"];
            var saved = Path.Combine(ConstantValues.AppDataReceive, name, "parts.bin");
            try
            {
                // Chunks are sent out of order, middle first, to check that each is placed by its
                // Content-Range start rather than appended.
                foreach (var start in new[] { 10000, 0 })
                {
                    var answer = Text("POST", chunk, bytes.Skip(start).Take(10000).ToArray(), "Device-Id: " + id, $"Content-Range: bytes {start}-{start + 9999}/30000");
                    Assert.Equal("HTTP/1.1 200 OK\n{\"code\":0,\"msg\":\"OK\",\"result\":{}}", answer);
                }
                // With two of three chunks written, the file must not exist yet.
                Assert.False(File.Exists(saved));
                // The last chunk (20000-29999) completes the 30000 bytes, and only then is
                // save_path returned.
                var last = Json(Text("POST", chunk, bytes.Skip(20000).ToArray(), "Device-Id: " + id, "Content-Range: bytes 20000-29999/30000"));
                Assert.Equal(saved, (string)last["result"]["save_path"]);
                Assert.Equal(bytes, File.ReadAllBytes(saved));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(saved), true);
            }
        }

        [Fact]
        public void UploadsFromUnpairedOrRefusedDevicesAreRefused()
        {
            // Upload init refuses an unpaired device with HTTP 200 and code 1006 in the JSON,
            // whereas the download route uses 400 (see below).
            Assert.Equal("HTTP/1.1 200 OK\n{\"code\":1006,\"msg\":\"Unpaired Device\"}", Init(Guid.NewGuid().ToString("N"), "a.bin", 10));

            var refused = Guid.NewGuid().ToString("N");
            // A refused pairing must not count as paired.
            Pair(refused, "Refused", "n");
            Assert.Equal(1006, (int)Json(Init(refused, "a.bin", 10))["code"]);
        }

        [Fact]
        public void RangeAnswersExactlyTheBytesAskedForWithTheirContentRange()
        {
            var (id, source) = Queued(5000);
            var bytes = File.ReadAllBytes(source);
            // First byte only, a middle span of 2345 - 1234 + 1 = 1112 bytes, and the last byte of
            // the 5000.
            foreach (var (start, end) in new[] { (0, 0), (1234, 2345), (4999, 4999) })
            {
                var answer = Call("POST", "/file/download", null, "Device-Id: " + id, "Path: " + source, $"Range: bytes={start}-{end}");
                Assert.Equal(bytes.Skip(start).Take(end - start + 1).ToArray(), answer.Body);
                // Content-Range echoes the inclusive span and the total size.
                Assert.Contains($"Content-Range: bytes {start}-{end}/5000\r\n", answer.Head);
            }
        }

        [Fact]
        public void HeaderNamesAreMatchedWithoutRegardToCase()
        {
            var id = Guid.NewGuid().ToString("N");
            var name = "Cases " + id;
            // Header names are in mixed case; pairing must still read the id, name and type.
            Assert.Equal(1, (int)Json(Text("GET", "/pair", "", "DEVICE-ID: " + id, "name: " + name, "TYPE: 1"))["result"]["pair_result"]);
            Assert.Contains(SettingManager.Instance.Data.HistoryDeviceList, d => d.Id == id && d.Name == name && d.Type == "1");

            // This init sends only name and size, without the time fields.
            var chunk = "/file/upload/chunk?upload_id=" + (string)Json(Text("POST", "/file/upload/init", "{\"name\":\"c.bin\",\"size\":3}", "device-id: " + id))["result"]["upload_id"];
            var saved = (string)Json(Text("POST", chunk, new byte[] { 1, 2, 3 }, "device-ID: " + id, "content-range: bytes 0-2/3"))["result"]["save_path"];
            try
            {
                Assert.Equal(Path.Combine(ConstantValues.AppDataReceive, name, "c.bin"), saved);
                // A download with lower-case header names must return the 3 bytes just uploaded.
                Assert.Equal(new byte[] { 1, 2, 3 }, Call("GET", "/file/download", null, "device-id: " + id, "x-path: " + Base64(saved)).Body);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(saved), true);
            }
        }

        [Fact]
        public void DownloadAndThumbnailServeOnlyPairedDevicesAndOnlyTheReceiveFolder()
        {
            var id = Guid.NewGuid().ToString("N");
            Pair(id, "Reader");
            // A real JPEG in the temp folder, outside the receive folder.
            var outside = NewFile(0, ".jpg");
            using (var bitmap = new Bitmap(100, 100))
            {
                bitmap.Save(outside, ImageFormat.Jpeg);
            }
            // Outside the receive folder both download and thumbnail answer 404, the same as for a
            // missing file.
            Assert.Equal("HTTP/1.1 404 NotFound\nFile is not exist", Text("GET", "/file/download", "", "Device-Id: " + id, "X-Path: " + Base64(outside)));
            Assert.Equal("HTTP/1.1 404 NotFound\nFile is not exist", Text("GET", "/api/v1/thumbnail", "", "Device-Id: " + id, "X-Path: " + Base64(outside)));

            var inside = NewFile(10, ".bin", ConstantValues.AppDataReceive);
            // Without Device-Id the download route answers 400 with the 1006 body.
            Assert.Equal("HTTP/1.1 400 BadRequest\n{\"code\":1006,\"msg\":\"Unpaired Device\"}", Text("GET", "/file/download", "", "X-Path: " + Base64(inside)));
            // An id that was never paired also gets 400.
            Assert.StartsWith("HTTP/1.1 400", Text("GET", "/file/download", "", "Device-Id: " + Guid.NewGuid().ToString("N"), "X-Path: " + Base64(inside)));
        }

        [Fact]
        public void UploadsAndListsWithoutAPairedDeviceIdAreRefused()
        {
            var name = "anon-" + Guid.NewGuid().ToString("N") + ".txt";
            // Without Device-Id a simple upload is refused and nothing is written.
            Assert.Equal(1006, (int)Json(Text("POST", "/file/upload/simple", "hello", "X-Name: " + Base64(name)))["code"]);
            Assert.False(File.Exists(Path.Combine(ConstantValues.AppDataReceive, name)));

            var unpaired = Guid.NewGuid().ToString("N");
            // send accepts an id that was never paired, so an entry is queued for it anyway.
            Assert.True(Program.Execute($"send {unpaired} {NewFile(10)}"));
            Assert.StartsWith("HTTP/1.1 400", Text("POST", "/file/download_list", "", "Device-Id: " + unpaired));
            // The refused listing must leave that queued entry marked as not transferred.
            Assert.False(SettingManager.Instance.DeviceSendFileList[unpaired].Single().is_transfer);
        }

        [Fact]
        public void UploadThatCannotBeSavedAnswersAnError()
        {
            var id = Guid.NewGuid().ToString("N");
            var name = "Blocked " + id;
            Pair(id, name);
            var folder = Path.Combine(ConstantValues.AppDataReceive, name);
            // A directory named clash.txt sits where the file would go, so the write cannot
            // succeed.
            Directory.CreateDirectory(Path.Combine(folder, "clash.txt"));
            try
            {
                // Only checks that the code is not zero, not which code it is.
                Assert.NotEqual(0, (int)Json(Text("POST", "/file/upload/simple", "hello", "Device-Id: " + id, "X-Name: " + Base64("clash.txt")))["code"]);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ThumbnailFitsAWideShortBox()
        {
            var path = NewFile(0, ".jpg");
            using (var bitmap = new Bitmap(400, 300))
            {
                bitmap.Save(path, ImageFormat.Jpeg);
            }
            // The helper is called directly with a 400x100 box instead of going through the
            // server.
            using (var thumbnail = Image.FromStream(new MemoryStream(new CommonUtils.ThumbnailsHelper(400, 100).CreateFromPath(path, ".jpg"))))
            {
                // 400x300 into 400x100: the height limit gives scale 100/300 = 1/3, so the width
                // becomes 400/3, about 133.
                Assert.Equal(new Size(133, 100), thumbnail.Size);
            }
        }
    }
}
