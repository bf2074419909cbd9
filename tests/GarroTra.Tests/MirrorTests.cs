using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalraRio.Core.Capture.Core;
using CalraRio.Core.Capture.Model;
using CalraRio.Core.Capture.Sockets;
using CalraRio.Core.Mirror;
using GarroTra.Core.Communication;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using Xunit;

namespace GarroTra.Tests
{
    /// <summary>
    /// The PC-to-TV mirror through MirrorManager.Instance.Service, against the TV stand-in run as
    /// a process or a TV peer written here, on loopback.
    /// </summary>
    public class MirrorTests : IDisposable
    {
        /// <summary>
        /// Upper bound for polling statuses in WaitForStatus and for waiting on the accept task.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Each entry is "&lt;status&gt; &lt;error&gt;", e.g. "Mirroring Ok"; OnStatus adds under a
        /// lock, since callbacks may come from the service's threads.
        /// </summary>
        private readonly List<string> _statuses = new List<string>();
        /// <summary>
        /// Qualities in report order: a mirror start adds Ultra, and each SetMirrorQuality call
        /// adds the new value.
        /// </summary>
        private readonly List<MirrorQuality> _qualities = new List<MirrorQuality>();
        private readonly List<IDisposable> _cleanup = new List<IDisposable>();

        /// <summary>
        /// Every test goes through this one shared instance, so quality and registered listeners
        /// outlive a single test.
        /// </summary>
        private static MirrorService Service => MirrorManager.Instance.Service;

        public MirrorTests()
        {
            // Started.Ensure runs before the listener is registered on the shared service.
            Started.Ensure();
            Service.RegisterMirrorListener(OnStatus, OnQuality);
        }

        public void Dispose()
        {
            // Stopping comes first, while this instance's listener is still registered;
            // unregistering afterwards keeps the shared service from calling into a finished test.
            Service.StopMirror();
            MirrorManager.Instance.AudioService.StopAudio();
            Service.UnregisterMirrorListener(OnStatus, OnQuality);
            _cleanup.ForEach(o => o.Dispose());
        }

        [Fact]
        public void MirrorSendsJpegFramesOfTheAnnouncedSizeWhileAudioCannotStart()
        {
            var tv = StartTv("audio");

            Mirror(tv.Port);

            WaitForStatus("Mirroring Ok");
            // The first report is the connection attempt, before any mirroring status.
            Assert.Equal("Connecting Ok", _statuses[0]);
            // Exactly one Ultra report: quality is reported once at start and never changed here.
            Assert.Equal(MirrorQuality.Ultra, Assert.Single(_qualities));
            Assert.Single(tv.WaitFor("client PC ", 1));
            var begin = Assert.Single(tv.WaitFor("begin ", 1));
            tv.WaitFor("audio format 48000 Hz 2 ch 32 bit", 1);
            // Frame 5 is taken so several frames have arrived; its decoded size must match the
            // begin line, e.g. "begin 1920x1080" for a 1920 by 1080 image.
            using (var image = tv.Frame(5))
            {
                Assert.Equal(begin, string.Format("begin {0}x{1}", image.Width, image.Height));
            }
        }

        [Fact]
        public void QualityNormalSendsABeginAtHalfTheUltraSizeAndFramesOfThatSize()
        {
            var tv = StartTv();
            Mirror(tv.Port);
            WaitForStatus("Mirroring Ok");
            // The last begin line gives the Ultra size; Size turns "begin 1920x1080" into 1920 by
            // 1080.
            var ultra = Size(tv.WaitFor("begin ", 1).Last());

            try
            {
                Service.SetMirrorQuality(MirrorQuality.Normal);

                // The quality change makes the service send a second begin; with Ultra 1920x1080
                // the Normal begin must be 960x540, integer halves.
                var normal = Size(tv.WaitFor("begin ", 2).Last());
                Assert.Equal(new Size(ultra.Width / 2, ultra.Height / 2), normal);
                // Frames counted now may still be at the old size, so the frame checked is five
                // past them.
                var sent = tv.Frames().Length;
                using (var image = tv.Frame(sent + 5))
                {
                    Assert.Equal(normal, image.Size);
                }
            }
            finally
            {
                // Put back even when an assertion fails, because the quality belongs to the shared
                // service.
                Service.SetMirrorQuality(MirrorQuality.Ultra);
            }
        }

        [Fact]
        public void StopSendsTheEndStopsTheFramesAndReportsStopped()
        {
            var tv = StartTv();
            Mirror(tv.Port);
            WaitForStatus("Mirroring Ok");
            tv.Frame(3).Dispose();

            Service.SendEndRequest();
            Service.StopMirror(MirrorError.Ok, true);

            // Read without waiting: StopMirror has already reported "Stopped Ok" by the time it
            // returns.
            Assert.Equal("Stopped Ok", _statuses.Last());
            tv.WaitFor("end after ", 1);
            var sent = tv.Frames().Length;
            // Half a second with an unchanged frame count shows sending ended with the stop call.
            Thread.Sleep(500);
            Assert.Equal(sent, tv.Frames().Length);
        }

        [Fact]
        public void ARefusingTvStopsWithUnsupportedOperationAndAMissingTvDisconnects()
        {
            var tv = StartTv("refuse");
            Mirror(tv.Port);
            WaitForStatus("Stopped UnsupportedOperation");
            Assert.DoesNotContain("Mirroring Ok", _statuses);

            _statuses.Clear();
            // Binding port 0 lets the OS pick a free port; stopping the listener at once leaves
            // that port with nobody listening, so the connection attempt fails.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var nobody = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Mirror(nobody);
            WaitForStatus("Disconnected Ok");
            // Exactly these two reports, in this order, with no stop report between them.
            Assert.Equal(new[] { "Connecting Ok", "Disconnected Ok" }, _statuses);
        }

        [Fact]
        public void AReplyMatchesItsRequestByIdAndAnUnansweredRequestIsSentAgainAfterSixSeconds()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _cleanup.Add(new Closer(listener.Stop));
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The accept runs on its own task because the connection only arrives after
            // StartMirror below.
            var accepted = Task.Run(() => AcceptMirror(listener));

            Service.SetTargetInfo(new TargetInfo { Host = "127.0.0.1", Port = port, DeviceName = "peer" });
            Service.StartMirror();
            Assert.True(accepted.Wait(Timeout));
            var stream = accepted.Result;
            var exchange = Read(stream);
            // Timing starts when the first exchange request is read, for the resend check below.
            var sentAt = Stopwatch.StartNew();
            Assert.Equal(BodyTypes.ExchangeClientInfo, exchange.type);

            // A TV-typed client info, serialized as the reply payload.
            var tv = GoogleProtoBufHelper.SerializeToByte(new MirrorClientInfo { type = ClientType.AndroidTV, name = "peer", id = Guid.NewGuid().ToString() });
            // The reply names a fresh id instead of the request's, so it matches nothing and the
            // service keeps waiting.
            Reply(stream, Guid.NewGuid().ToByteArray(), FeedbackTypes.Data, tv);
            // Blocks until the service sends again; it must resend the same request with its
            // original id, 5.5 to 13 seconds after the first.
            var again = Read(stream);

            Assert.Equal(BodyTypes.ExchangeClientInfo, again.type);
            Assert.Equal(exchange.id, again.id);
            Assert.InRange(sentAt.Elapsed.TotalSeconds, 5.5, 13);
            // The unmatched reply did not move the session past connecting.
            Assert.Equal(new[] { "Connecting Ok" }, _statuses);

            // Answering with the request's own id completes the exchange.
            Reply(stream, again.id, FeedbackTypes.Data, tv);
            ToTargetBodyInfo begin;
            // Frame data may come before the begin, so data bodies are skipped until another type
            // arrives, which must be the begin.
            while ((begin = Read(stream)).type == BodyTypes.ScreenMirrorData)
            {
            }
            Assert.Equal(BodyTypes.ScreenMirrorBegin, begin.type);
            // A Received feedback to the begin lets the service report "Mirroring Ok".
            Reply(stream, begin.id, FeedbackTypes.Received, null);
            WaitForStatus("Mirroring Ok");
        }

        [Fact]
        public void StaleFramesAreDroppedWhenNewerOnesWaitAndClearingRacesNoSend()
        {
            var repository = new RequestRepository(new MirrorSocketCore());
            repository.AddFrameRequest(Frame(1));
            Thread.Sleep(150);
            // Frame 1 waits 150 ms and frame 2 arrives before any take, so one take yields only
            // frame 2 and the next yields nothing.
            repository.AddFrameRequest(Frame(2));
            Thread.Sleep(150);
            Assert.Equal(2, repository.GetFrameRequest().FrameIndex);
            Assert.Null(repository.GetFrameRequest());

            // Seventy frames queued at once: index 9 must come out first, so the nine oldest are
            // dropped.
            for (int i = 0; i < 70; i++)
            {
                repository.AddFrameRequest(Frame(i));
            }
            Assert.Equal(9, repository.GetFrameRequest().FrameIndex);

            // For one second a second thread takes frames while this one adds and clears; the test
            // passes if neither side throws.
            var stop = DateTime.Now.AddSeconds(1);
            var sender = Task.Run(() =>
            {
                while (DateTime.Now < stop)
                {
                    repository.GetFrameRequest();
                }
            });
            while (DateTime.Now < stop)
            {
                repository.AddFrameRequest(Frame(0));
                repository.AddFrameRequest(Frame(1));
                repository.ClearFrameData();
            }
            // Wait rethrows any exception raised on the taking thread.
            sender.Wait();
        }

        [Fact]
        public void QualityScalesTheScreenFittedInto1920By1080()
        {
            // fit shrinks the configured screen to fit inside 1920x1080 and never enlarges it;
            // 3840x2160 gives min(1, 0.5, 0.5) = 0.5, while 1280x720 gives 1.
            var fit = Math.Min(1.0, Math.Min(1920.0 / ConstantValues.ScreenWidth, 1080.0 / ConstantValues.ScreenHeight));
            foreach (var (quality, scale) in new[] { (MirrorQuality.Ultra, 1.0), (MirrorQuality.High, 0.75), (MirrorQuality.Normal, 0.5), (MirrorQuality.Low, 0.25) })
            {
                // Only the begin package is built; no connection is made.
                var begin = new CaptureScreen { MirrorQuality = quality }.GetMirrorBeginRequestProcessor().PackageEntity;

                var info = begin.content.DeserializeFromByte<ScreenMirrrorBeginDataInfo>();
                Assert.Equal(BodyTypes.ScreenMirrorBegin, begin.type);
                // The announced size may be one below the truncated product, allowing for
                // rounding; 3840 wide at Normal gives 3840 × 0.5 × 0.5 = 960, so 959 or 960
                // passes.
                Assert.InRange(info.screen_width, (int)(ConstantValues.ScreenWidth * fit * scale) - 1, (int)(ConstantValues.ScreenWidth * fit * scale));
                Assert.InRange(info.screen_height, (int)(ConstantValues.ScreenHeight * fit * scale) - 1, (int)(ConstantValues.ScreenHeight * fit * scale));
                Assert.Equal(1f, info.mirror_size_percent);
            }
        }

        [Fact]
        public void AQualityChangeIsReportedAndReadBack()
        {
            var tv = StartTv();
            Mirror(tv.Port);
            WaitForStatus("Mirroring Ok");
            try
            {
                Service.SetMirrorQuality(MirrorQuality.High);

                // Start reported Ultra and the change reported High, in that order, and the
                // service reads back High.
                Assert.Equal(new[] { MirrorQuality.Ultra, MirrorQuality.High }, _qualities.ToArray());
                Assert.Equal(MirrorQuality.High, Service.getMirrorQuality());
            }
            finally
            {
                Service.SetMirrorQuality(MirrorQuality.Ultra);
            }
        }

        [Fact]
        public void MirrorAgainAfterStopAnnouncesTheAudioFormatAgain()
        {
            var tv = StartTv("audio");
            Mirror(tv.Port);
            tv.WaitFor("audio format ", 1);
            WaitForStatus("Mirroring Ok");
            Service.SendEndRequest();
            Service.StopMirror(MirrorError.Ok, true);

            Mirror(tv.Port);
            tv.WaitFor("audio format ", 2);
        }

        [Fact]
        public void ATvClosingTheConnectionDisconnectsAtOnce()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _cleanup.Add(new Closer(listener.Stop));
            var accepted = Task.Run(() => AcceptMirror(listener));
            Service.SetTargetInfo(new TargetInfo { Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, DeviceName = "peer" });
            Service.StartMirror();
            Assert.True(accepted.Wait(Timeout));
            // Only the first body is read, then the stream is closed from the TV side.
            Assert.Equal(BodyTypes.ExchangeClientInfo, Read(accepted.Result).type);

            accepted.Result.Close();
            // A socket closed by the peer must give ServerClosed, unlike the plain Ok disconnect
            // when nobody listens.
            WaitForStatus("Disconnected ServerClosed");
        }

        private void OnStatus(MirrorStatus status, MirrorError error)
        {
            lock (_statuses)
            {
                _statuses.Add(status + " " + error);
            }
        }

        private void OnQuality(MirrorQuality quality)
        {
            // Appended in report order; one test compares the whole list.
            _qualities.Add(quality);
        }

        private void WaitForStatus(string status)
        {
            // Polls every 50 ms; on timeout the assertion message lists every status seen so far.
            var end = DateTime.Now + Timeout;
            while (!_statuses.Contains(status))
            {
                Assert.True(DateTime.Now < end, "no " + status + " in " + string.Join(", ", _statuses));
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// What `mirror N` does with the TV found.
        /// </summary>
        private static void Mirror(int port)
        {
            var target = new TargetInfo { Host = "127.0.0.1", Port = port, DeviceName = "TV" };
            Service.SetTargetInfo(target);
            // Audio is pointed at the same TV and started before the screen mirror.
            MirrorManager.Instance.AudioService.SetTargetInfo(target);
            MirrorManager.Instance.AudioService.StartAudio();
            Service.StartMirror();
        }

        private static Size Size(string begin)
        {
            // "begin 1920x1080" splits at the space into "1920x1080", then at 'x' into 1920 and
            // 1080.
            var size = begin.Split(' ')[1].Split('x').Select(int.Parse).ToArray();
            return new Size(size[0], size[1]);
        }

        private static MirrorFrameData Frame(int index)
        {
            // A one-byte keyframe; only its index matters to the repository test.
            return new MirrorFrameData(new byte[] { 1 }, MirrorDataType.KeyFrame, index, 0);
        }

        private TvProcess StartTv(params string[] options)
        {
            var tv = new TvProcess("TV", options);
            _cleanup.Add(tv);
            return tv;
        }

        /// <summary>
        /// Answers the HTTP probe and returns the stream of the ScreenMirror connection.
        /// </summary>
        private static Stream AcceptMirror(TcpListener listener)
        {
            // Non-mirror connections are treated as HTTP probes: answered, closed, and the loop
            // accepts the next connection.
            while (true)
            {
                var stream = listener.AcceptTcpClient().GetStream();
                var line = ReadLine(stream);
                if (line.StartsWith("ScreenMirror:"))
                {
                    return stream;
                }
                // Skips the remaining request headers up to the blank line, or to end of stream,
                // where ReadLine returns empty.
                while (ReadLine(stream).Length > 0)
                {
                }
                // A minimal 200 reply whose two-byte body "TV" matches Content-Length 2.
                var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nTV");
                stream.Write(answer, 0, answer.Length);
                stream.Close();
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            // One byte at a time so nothing past the line is consumed; -1 at end of stream ends
            // the line.
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                // Each byte becomes one char, so only single-byte text reads correctly.
                line.Append((char)b);
            }
            return line.ToString().TrimEnd('\r');
        }

        private static ToTargetBodyInfo Read(Stream stream)
        {
            // The leading 32-bit length counts itself, so 4 is taken off; the first 5 bytes of the
            // rest are header and the remainder is the protobuf body.
            var data = stream.ReadByteArray(stream.ReadInt32() - 4);
            return data.Skip(5).ToArray().DeserializeFromByte<ToTargetBodyInfo>();
        }

        private static void Reply(Stream stream, byte[] requestId, FeedbackTypes type, byte[] result)
        {
            // request_id names the request being answered; the outer body carries its own fresh
            // id.
            var feedback = new FeedbackInfo { type = type, result = result, request_id = requestId };
            var body = new ToTargetBodyInfo { id = Guid.NewGuid().ToByteArray(), type = BodyTypes.Feedback, content = GoogleProtoBufHelper.SerializeToByte(feedback) };
            // Packed unencrypted with no extra data, the framing that Read parses.
            var package = DataSender.getPackage(GoogleProtoBufHelper.SerializeToByte(body), null, EncryptTypes.None);
            stream.Write(package, 0, package.Length);
        }

        private sealed class Closer : IDisposable
        {
            private readonly Action _close;

            public Closer(Action close)
            {
                _close = close;
            }

            public void Dispose()
            {
                _close();
            }
        }
    }
}
