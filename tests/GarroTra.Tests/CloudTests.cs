using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using CloudStandIn;
using GarroTra.Core.Communication;
using GarroTra.Core.Data;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using SimpleHttpServer;
using SimpleHttpServer.Models;
using Xunit;
using PackageInfo = CalraRio.Core.Capture.Sockets.PackageInfo;

namespace GarroTra.Tests
{
    /// <summary>
    /// The program against the cloud stand-in (or a peer written here) on loopback, pointed at it
    /// by server.txt, which the relay socket and the web API read when they are made at start.
    /// </summary>
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// ISO-8859-1 maps each byte 0-255 to one char and back, so a raw multipart body read
        /// through it can be compared as a string byte for byte, including UTF-8 sequences and
        /// bytes such as 0 and 255.
        /// </summary>
        private static readonly Encoding _bytes = Encoding.GetEncoding("ISO-8859-1");
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "garrotra-cloud-" + Guid.NewGuid().ToString("N"));
        private readonly string _package;
        private readonly Relay _relay;
        private readonly Web _web;
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _console = Console.Out;

        /// <summary>
        /// Relay and Web are started on port 0, and their Port properties give the ports chosen,
        /// which PointAt writes to server.txt. Web advertises version 9.0 with this package, which
        /// the update test expects to download. Output is redirected only after setup.
        /// </summary>
        public CloudTests()
        {
            Started.Ensure();
            Directory.CreateDirectory(_folder);
            _package = Path.Combine(_folder, "GarroTraSetup.exe");
            File.WriteAllBytes(_package, Random(300000));
            _relay = new Relay(0, _folder);
            _web = new Web(0, _folder, new Version(9, 0), _package);
            PointAt(_relay.Port, _web.Port, _web.Port);
            Console.SetOut(_output);
        }

        /// <summary>
        /// server.txt is deleted and the singletons are dropped again so that the next test, or the
        /// program itself, does not reach for ports that are now closed.
        /// </summary>
        public void Dispose()
        {
            Console.SetOut(_console);
            SocketManager.Instance.Shutdown();
            _relay.Stop();
            _web.Stop();
            File.Delete(Path.Combine(ConstantValues.AppDataConfig, "server.txt"));
            Restart();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The handler is added before Init so that the feedback event fired for this request
        /// cannot be missed. It is removed in finally because FeedbackManager is a shared
        /// singleton.
        /// </summary>
        [Fact]
        public void RelayConnectsAndARequestGetsTheRelaysFeedback()
        {
            var arrived = new ConcurrentQueue<FeedbackInfo>();
            OnFeedbackDataArrivedEventHandle handler = (f, content) => arrived.Enqueue(f);
            FeedbackManager.Instance.FeedbackDataArrived += handler;
            try
            {
                Assert.True(SocketManager.Instance.Init());
                var id = Guid.NewGuid();

                // The id is passed in Java GUID form, and the synchronous feedback must carry the
                // same id back as its RequestID, type Received.
                var (success, feedback) = DataSender.SendToServer(new byte[] { 1 }, ToServerBodyTypes.VersionCheck, true, id: id.ToJavaGUIDFormat());

                Assert.True(success);
                Assert.Equal(id, feedback?.RequestID);
                Assert.Equal(FeedbackTypes.Received, feedback.type);
                Assert.True(SpinWait.SpinUntil(() => arrived.Any(f => f.RequestID == id), 5000));
                var relay = File.ReadAllText(Path.Combine(_folder, "relay.txt"));
                Assert.Contains("relay: connection from", relay);
                Assert.Contains("relay: request VersionCheck " + id, relay);
                // The Heartbeat line must appear in the relay's log within 5 s with no request
                // from the test, so the client sends heartbeats on its own once Init has run.
                Assert.True(SpinWait.SpinUntil(() => File.ReadAllText(Path.Combine(_folder, "relay.txt")).Contains("relay: request Heartbeat "), 5000));
            }
            finally
            {
                FeedbackManager.Instance.FeedbackDataArrived -= handler;
            }
        }

        [Fact]
        public void FeedbackInBothFormsReachesTheCloudWithByteIdenticalAttachments()
        {
            Program.Execute("feedback \"it works\" me@example.com");

            Assert.Contains("feedback: {\"code\":0", _output.ToString());
            var ticket = File.ReadAllText(Directory.GetFiles(_folder, "*-ticket.txt").Single());
            Assert.Contains("description=it works" + Environment.NewLine, ticket);
            Assert.Contains("email=me@example.com" + Environment.NewLine, ticket);
            var log = File.ReadAllBytes(Directory.GetFiles(_folder, "*-Main.log").Single());
            // Main.log can grow after it was uploaded, so only the first log.Length bytes of the
            // current file are compared. FileShare.ReadWrite lets the read succeed even while the
            // file is open for writing.
            using (var current = new FileStream(Path.Combine(ConstantValues.AppDataLog, "Main.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Assert.Equal(log, new BinaryReader(current).ReadBytes(log.Length));
            }

            var picture = Path.Combine(_folder, "picture.png");
            File.WriteAllBytes(picture, Random(1500000));
            var attached = Path.Combine(_folder, "attached.log");
            File.WriteAllBytes(attached, Random(1000));
            var result = ServerAPI.Instance.SendUserFeedbackAsync("with a picture", 1, new[] { picture }, "me@example.org", attached).Result;

            Assert.Equal(0, result?.code);
            Assert.Contains("\"description\":\"with a picture\"", File.ReadAllText(Directory.GetFiles(_folder, "*-feedback.json").Single()));
            Assert.Contains("\"email\":\"me@example.org\"", File.ReadAllText(Directory.GetFiles(_folder, "*-feedback.json").Single()));
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(Directory.GetFiles(_folder, "*-picture.png").Single()));
            Assert.Equal(File.ReadAllBytes(attached), File.ReadAllBytes(Directory.GetFiles(_folder, "*-attached.log").Single()));
        }

        [Fact]
        public void UpdateFetchesAHigherVersionAndSaysSoWhenThereIsNone()
        {
            Program.Execute("update");

            var path = Path.Combine(ConstantValues.AppDataUpdate, "GarroTraSetup.exe");
            // With the Web from the constructor advertising 9.0, the command prints the new
            // version and the saved path, and the file in AppDataUpdate must equal the served
            // package.
            Assert.Contains("update 9.0 Finished: " + path, _output.ToString());
            Assert.Equal(File.ReadAllBytes(_package), File.ReadAllBytes(path));

            var same = new Web(0, _folder, new Version(ConstantValues.AppVersion), _package);
            try
            {
                // Only the update URL moves to the Web advertising the app's own version; the
                // relay and the web API stay as they were. The finally block stops that Web even
                // if the command throws.
                PointAt(_relay.Port, _web.Port, same.Port);
                Program.Execute("update");
            }
            finally
            {
                same.Stop();
            }

            Assert.Contains("no update: " + ConstantValues.AppVersion + " is the newest", _output.ToString());
        }

        /// <summary>
        /// SocketStatusChanged is a static event, so the handler is removed in finally to keep it
        /// from firing in later tests.
        /// </summary>
        [Fact]
        public void StoppedRelayIsNoticedAndFeedbackToAStoppedWebFails()
        {
            var stopped = new ManualResetEventSlim();
            SocketStatusChangeEventHandler handler = ok => stopped.Set();
            SocketManager.SocketStatusChanged += handler;
            try
            {
                Assert.True(SocketManager.Instance.Init());
                // Stopping the relay after a successful Init must fire the status event within 5
                // s, clear IsWorking and print the disconnect line.
                _relay.Stop();

                Assert.True(stopped.Wait(5000));
                Assert.False(SocketManager.Instance.IsWorking);
                Assert.Contains("relay socket disconnected", _output.ToString());
            }
            finally
            {
                SocketManager.SocketStatusChanged -= handler;
            }

            _web.Stop();
            Program.Execute("feedback \"anyone there?\" me@example.com");

            Assert.Contains("feedback: failed", _output.ToString());
        }

        [Fact]
        public void UploaderSendsInclusiveChunkRangesAndRefusesFilesOf50MB()
        {
            var requests = new List<string>();
            // The peer logs "init SIZE" for an init request and the Content-Range header for each
            // chunk. Splitting "bytes 2097152-2621439/2621440" on '-' and '/' gives "bytes
            // 2097152", "2621439" and "2621440". 2621439 + 1 equals the total, so that chunk is
            // the last one and gets key "k". An init whose content contains "known" gets no
            // upload_id but does get a key, so no chunks follow.
            var peer = Serve(request =>
            {
                lock (requests)
                {
                    requests.Add(request.Url.Contains("/init") ? "init " + request.Content.Deserialize<UploadFileInfo>().size : request.Headers["Content-Range"]);
                }
                var range = request.Url.Contains("/init") ? null : request.Headers["Content-Range"].Split('-', '/');
                var known = request.Url.Contains("/init") && request.Content.Contains("known");
                var done = range != null && long.Parse(range[1]) + 1 == long.Parse(range[2]);
                return new ResultInfo<UploadResultInfo>(0, "ok", new UploadResultInfo { upload_id = known ? null : "u", key = known || done ? "k" : null }).Serialize();
            });
            try
            {
                PointAt(_relay.Port, peer.RunningPort, _web.Port);

                // 2621440 bytes is 2.5 chunks of 1048576, sent as three inclusive ranges, the last
                // one short. Exactly 1048576 bytes gives one chunk, and 1 byte gives "bytes
                // 0-0/1". 52428799 (50 MiB less one byte) stops after a known init. 52428800 (50
                // MiB) makes no request at all.
                Assert.Equal(new[] { "init 2621440", "bytes 0-1048575/2621440", "bytes 1048576-2097151/2621440", "bytes 2097152-2621439/2621440" }, Upload(2621440, "file", requests));
                Assert.Equal(new[] { "init 1048576", "bytes 0-1048575/1048576" }, Upload(1048576, "file", requests));
                Assert.Equal(new[] { "init 1", "bytes 0-0/1" }, Upload(1, "file", requests));
                Assert.Equal(new[] { "init 52428799" }, Upload(52428799, "known", requests));
                Assert.Empty(Upload(52428800, "known", requests));
            }
            finally
            {
                peer.Stop();
            }
        }

        [Fact]
        public void FeedbackTicketIsWellFormedMultipartWithEachFieldAndFile()
        {
            string contentType = null;
            byte[] body = null;
            // The peer keeps the raw Content-Type and body and answers "{}", which this
            // SendUserFeedbackAsync overload must return unchanged.
            var peer = Serve(request =>
            {
                contentType = request.Headers["Content-Type"];
                var data = new MemoryStream();
                request.Stream.CopyTo(data);
                body = data.ToArray();
                return "{}";
            });
            try
            {
                PointAt(_relay.Port, peer.RunningPort, _web.Port);
                var picture = ConstantValues.AppDataTemp + @"\picture.bin";
                // The picture holds 0, CR, LF, two '-' and 255, bytes that look like line and
                // boundary syntax, to check that the file is embedded as raw bytes.
                File.WriteAllBytes(picture, new byte[] { 0, 13, 10, 45, 45, 255 });

                Assert.Equal("{}", ServerAPI.Instance.SendUserFeedbackAsync("naïve", new[] { picture }, "me@example.com", null).Result);

                // The boundary is the text after "boundary=" (9 chars), and in the body each
                // delimiter is that text prefixed with "--". The closing delimiter adds a further
                // "--" and CRLF and must end the body.
                var boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9);
                var text = _bytes.GetString(body);
                var field = boundary + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n" + boundary;
                Assert.StartsWith(boundary + "\r\n", text);
                // "naïve" is expected as its UTF-8 bytes, which read through ISO-8859-1 give one
                // extra char for the ï.
                Assert.Contains(string.Format(field, "description", _bytes.GetString(Encoding.UTF8.GetBytes("naïve"))), text);
                Assert.Contains(string.Format(field, "email", "me@example.com"), text);
                Assert.Contains(string.Format(field, "tags[]", "PC"), text);
                Assert.Contains(string.Format(field, "tags[]", "fenneRel"), text);
                Assert.Contains(string.Format(field, "custom_fields[cf_data_processing_agreement]", "true"), text);
                Assert.Contains(boundary + "\r\nContent-Disposition: form-data; name=\"attachments[]\"; filename=\"picture.bin\"\r\nContent-Type: text/plain;\r\n\r\n" + _bytes.GetString(File.ReadAllBytes(picture)) + "\r\n" + boundary + "--\r\n", text);
                Assert.EndsWith(boundary + "--\r\n", text);
            }
            finally
            {
                peer.Stop();
            }
        }

        [Fact]
        public void RelayFramesAreReadWhateverTheirSplitAndABadLengthDropsTheRelay()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var packages = new List<PackageInfo>();
            var stopped = new ManualResetEventSlim();
            SocketPackageArrivedEventHandler arrived = p =>
            {
                lock (packages)
                {
                    packages.Add(p);
                }
            };
            SocketStatusChangeEventHandler status = ok => stopped.Set();
            SocketManager.PackageArrived += arrived;
            SocketManager.SocketStatusChanged += status;
            try
            {
                PointAt(((IPEndPoint)listener.LocalEndpoint).Port, _web.Port, _web.Port);
                Assert.True(SocketManager.Instance.Init());
                using (var peer = listener.AcceptTcpClient())
                {
                    var stream = peer.GetStream();
                    var first = Feedback();
                    var second = Feedback();
                    // A frame built by hand: a 4-byte big-endian length counting itself, two bytes
                    // read back as ExtensionBlockVersion 1, two bytes of extension length 3, the
                    // extension 7 8 9, one byte read back as EncryptType 2, then the body. That is
                    // 9 fixed bytes plus the extension. Only the low byte of the length is set, so
                    // this holds while the frame is under 256 bytes. A second frame from
                    // getPackage with no extension follows.
                    var frame = new byte[] { 0, 0, 0, (byte)(9 + 3 + first.Length), 0, 1, 0, 3, 7, 8, 9, 2 }.Concat(first)
                        .Concat(DataSender.getPackage(second, null, EncryptTypes.None)).ToArray();
                    // Cumulative cuts fall at 2 (inside the length), 7 (inside the extension
                    // length), 16 (4 bytes into the first body) and first.Length + 14 (2 bytes
                    // into the second frame's length). The 50 ms pauses let each piece arrive
                    // separately.
                    foreach (var piece in new[] { 2, 5, 9, 12 + first.Length - 16 + 2 })
                    {
                        stream.Write(frame, 0, piece);
                        frame = frame.Skip(piece).ToArray();
                        Thread.Sleep(50);
                    }
                    stream.Write(frame, 0, frame.Length);
                    Assert.True(SpinWait.SpinUntil(() => packages.Count == 2, 5000));

                    Assert.Equal(new byte[] { 7, 8, 9 }, packages[0].Extension);
                    Assert.Equal(1, packages[0].ExtensionBlockVersion);
                    Assert.Equal(2, packages[0].EncryptType);
                    Assert.Equal(first, packages[0].Body);
                    Assert.Empty(packages[1].Extension);
                    Assert.Equal(second, packages[1].Body);
                    Assert.False(stopped.IsSet);

                    // A length of 8 is below the 9 fixed header bytes, so the client must drop the
                    // relay: the status event fires and IsWorking turns false.
                    stream.Write(new byte[] { 0, 0, 0, 8, 0, 0, 0, 0 }, 0, 8);

                    Assert.True(stopped.Wait(5000));
                    Assert.False(SocketManager.Instance.IsWorking);
                }
            }
            finally
            {
                SocketManager.PackageArrived -= arrived;
                SocketManager.SocketStatusChanged -= status;
                listener.Stop();
            }
        }

        [Fact]
        public void RelayMessagesOfAnUnhandledTypeOrUndecodableAreSkippedAndLaterOnesHandled()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var arrived = new ConcurrentQueue<FeedbackInfo>();
            OnFeedbackDataArrivedEventHandle handler = (f, content) => arrived.Enqueue(f);
            FeedbackManager.Instance.FeedbackDataArrived += handler;
            try
            {
                PointAt(((IPEndPoint)listener.LocalEndpoint).Port, _web.Port, _web.Port);
                Assert.True(SocketManager.Instance.Init());
                using (var peer = listener.AcceptTcpClient())
                {
                    var other = GoogleProtoBufHelper.SerializeToByte(new ToTargetBodyInfo { id = Guid.NewGuid().ToJavaGUIDFormat(), type = BodyTypes.FindPhone });
                    var feedback = Feedback();
                    // An undecodable body {255, 255} and a FindPhone body come before the
                    // Feedback. The test passes only when that Feedback's event arrives, so
                    // neither earlier frame may stop the reader.
                    var frames = DataSender.getPackage(new byte[] { 255, 255 }, null, EncryptTypes.None)
                        .Concat(DataSender.getPackage(other, null, EncryptTypes.None))
                        .Concat(DataSender.getPackage(feedback, null, EncryptTypes.None)).ToArray();
                    peer.GetStream().Write(frames, 0, frames.Length);

                    // The RequestID is recovered by decoding the outer ToTargetBodyInfo and then
                    // its FeedbackInfo content.
                    var request = GoogleProtoBufHelper.DeserializeFromByte<FeedbackInfo>(GoogleProtoBufHelper.DeserializeFromByte<ToTargetBodyInfo>(feedback).content).RequestID;
                    Assert.True(SpinWait.SpinUntil(() => arrived.Any(f => f.RequestID == request), 5000));
                }
            }
            finally
            {
                FeedbackManager.Instance.FeedbackDataArrived -= handler;
                listener.Stop();
            }
        }

        /// <summary>
        /// A Feedback body, the only type the program has a processor for.
        /// </summary>
        private static byte[] Feedback()
        {
            // Fresh GUIDs on each call make two bodies differ and give them distinct RequestIDs.
            var feedback = new FeedbackInfo { type = FeedbackTypes.Received, request_id = Guid.NewGuid().ToJavaGUIDFormat() };
            return GoogleProtoBufHelper.SerializeToByte(new ToTargetBodyInfo { id = Guid.NewGuid().ToJavaGUIDFormat(), type = BodyTypes.Feedback, content = GoogleProtoBufHelper.SerializeToByte(feedback) });
        }

        private List<string> Upload(long size, string name, List<string> requests)
        {
            var path = Path.Combine(_folder, name);
            // SetLength gives a file of the exact size with zero content, so sizes up to 50 MiB
            // cost no writing of data.
            using (var file = File.Create(path))
            {
                file.SetLength(size);
            }
            requests.Clear();
            var status = TransferStatusTypes.None;
            // The callback keeps only the last status reported.
            var key = new Uploader().Start(path, UploadFileTypes.Feedback, null, s => status = s).Result;
            // When the peer saw any request, the upload must end Finished with key "k". When it
            // saw none (the 50 MiB case), it must end Failed with an empty key, not null.
            Assert.Equal(requests.Count > 0 ? "k" : "", key);
            Assert.Equal(requests.Count > 0 ? TransferStatusTypes.Finished : TransferStatusTypes.Failed, status);
            return requests.ToList();
        }

        /// <summary>
        /// A web peer that answers every POST with the given JSON.
        /// </summary>
        private static HttpServer Serve(Func<HttpRequest, string> answer)
        {
            // The route matches every POST whose path starts with /api/. Port 0 lets UpdatePort
            // choose a free port, which the callers read from RunningPort.
            var server = new HttpServer(0, new List<Route> { new Route { Method = "POST", UrlRegex = "^/api/", Callable = r => new HttpResponse(answer(r)) } });
            server.UpdatePort();
            new Thread(server.Listen) { IsBackground = true }.Start();
            return server;
        }

        private static byte[] Random(int length)
        {
            var data = new byte[length];
            // Seeding with the length makes the same length give the same bytes on every call.
            new Random(length).NextBytes(data);
            return data;
        }

        private static void PointAt(int socketPort, int webPort, int updatePort)
        {
            // The socket port feeds the relay client, the web address feeds the web API, and the
            // update URL lets the update check go to a different server from the web API.
            new TestServerConfig
            {
                SocketAddress = "127.0.0.1",
                SocketPort = socketPort,
                WebAddress = "http://127.0.0.1:" + webPort,
                UpdateUrl = "http://127.0.0.1:" + updatePort + "/api/release/windows_update_package/config",
            }.Save();
            Restart();
        }

        /// <summary>
        /// The relay socket and the web API read server.txt when they are made, as at a start.
        /// </summary>
        private static void Restart()
        {
            // The old socket is shut down first so that no connection is left open once its
            // singleton is dropped.
            SocketManager.Instance.Shutdown();
            // Setting the private static _instance fields to null makes the next Instance access
            // build a new object, which reads server.txt again.
            typeof(SocketManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(ServerAPI).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }
}
