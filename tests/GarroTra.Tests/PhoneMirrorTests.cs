/*
 * Plays a phone against the running program's LAN port: Peer connects, sends a greeting line, then
 * writes protobuf bodies packed by DataSender.getPackage and reads packed feedback. Tests cover
 * the client-info exchange, the viewer window a begin opens and an end or the user closes,
 * reassembly and ordering of split frames through ScreenMirrorDataProcess, blacklisting, and audio
 * delivery. Window checks find the form titled with the client id and sample real screen pixels,
 * so they need a visible desktop. Every wait polls with a bounded timeout instead of blocking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CalraRio.Core.Remote;
using GarroTra.Core.Communication;
using GarroTra.Core.Data;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using SimpleHttpServer;
using Xunit;

namespace GarroTra.Tests
{
    /// <summary>
    /// A phone mirrors to the started program over its LAN port: a peer written here greets, sends
    /// requests framed as DataSender.getPackage writes them and reads the program's replies.
    /// </summary>
    public class PhoneMirrorTests
    {
        /// <summary>
        /// Byte i is i * 7 truncated to 8 bits, e.g. byte 40 is 280 - 256 = 24, so packages placed
        /// at the wrong offset would not compare equal.
        /// </summary>
        private static readonly byte[] Payload = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();

        public PhoneMirrorTests()
        {
            Started.Ensure();
        }

        [Fact]
        public void PhoneMirrorOpensAWindowShowingItsFrames()
        {
            using (var phone = new Peer("1.0.0"))
            {
                Assert.Equal(FeedbackTypes.Data, phone.Request(BodyTypes.ExchangeClientInfo, phone.Info).type);
                Assert.Equal(FeedbackTypes.Received, phone.Request(BodyTypes.ScreenMirrorBegin, new ScreenMirrrorBeginDataInfo { screen_width = 320, screen_height = 200 }.SerializeToByte()).type);
                // Polls until a form titled with the client id holds a PictureBox; its client area
                // must match the announced 320x200.
                var picture = WaitFor(() => PictureOf(phone.ClientId));
                Assert.Equal(new System.Drawing.Size(320, 200), picture.FindForm().ClientSize);

                var frame = JpegOf(320, 200);
                // Frames keep going out, up to 50 tries 50 ms apart, until the picture box shows
                // one.
                for (int i = 0; i < 50 && picture.Image == null; i++)
                {
                    phone.SendFrame(i, frame, 1);
                    Thread.Sleep(50);
                }
                Assert.Equal(new System.Drawing.Size(320, 200), picture.Image.Size);
                // The screen point is computed on the control's UI thread through Invoke.
                var center = (System.Drawing.Point)picture.Invoke(new Func<System.Drawing.Point>(() => picture.PointToScreen(new System.Drawing.Point(160, 100))));
                // Orange is (255, 165, 0), so red above 200 and blue below 80 at the center shows
                // the frame on screen despite JPEG loss.
                WaitFor(() => ScreenAt(center).R > 200 && ScreenAt(center).B < 80 ? "shown" : null);

                // End needs no reply; the window must then go away.
                phone.Send(BodyTypes.ScreenMirrorEnd, null);
                WaitFor(() => PictureOf(phone.ClientId) == null ? "closed" : null);
            }
        }

        [Fact]
        public void EndClosesTheWindowAndClosingTheWindowStopsThePhone()
        {
            using (var phone = new Peer("1.0.0"))
            {
                phone.Begin();
                WaitFor(() => PictureOf(phone.ClientId));
                phone.Send(BodyTypes.ScreenMirrorEnd, null);
                WaitFor(() => PictureOf(phone.ClientId) == null ? "closed" : null);
            }
            using (var phone = new Peer("1.0.0"))
            {
                phone.Begin();
                var form = WaitFor(() => PictureOf(phone.ClientId)).FindForm();
                // Closing the form on its own UI thread must make the program send
                // StopScreenMirror to the phone.
                form.BeginInvoke(new Action(form.Close));
                Assert.Equal(BodyTypes.StopScreenMirror, phone.Read().type);
            }
        }

        [Fact]
        public void BlackListedAppVersionIsRefusedAndPrinted()
        {
            var actions = new List<string>();
            // Records each action the manager raises as "<action> <client id>".
            OnScreenMirrorActionEventHandle handler = (clientId, action, begin, audio) => actions.Add(action + " " + clientId);
            var console = Console.Out;
            var printed = new StringWriter();
            ScreenMirrorManager.Instance.OnAction += handler;
            // Console is process-wide, so it is captured here and restored in finally.
            Console.SetOut(printed);
            try
            {
                // The phone claims the first black-listed version.
                using (var phone = new Peer(ConstantValues.BlackListAppVersion[0].ToString()))
                {
                    Assert.Equal(FeedbackTypes.Refuse, phone.Request(BodyTypes.ExchangeClientInfo, phone.Info).type);
                    // Exactly one action, the BlackList one for this client, and the same text
                    // printed.
                    Assert.Equal(new[] { "BlackList " + phone.ClientId }, actions);
                    Assert.Contains("BlackList " + phone.ClientId, printed.ToString());
                }
            }
            finally
            {
                Console.SetOut(console);
                ScreenMirrorManager.Instance.OnAction -= handler;
            }
        }

        [Fact]
        public void ExchangeReplyCarriesThisPCsClientInfo()
        {
            using (var phone = new Peer("1.0.0"))
            {
                var reply = phone.Request(BodyTypes.ExchangeClientInfo, phone.Info);

                Assert.Equal(FeedbackTypes.Data, reply.type);
                Assert.Equal(FeedbackError.Ok, reply.error);
                // The reply's result is this PC's own serialized client info.
                var pc = reply.result.DeserializeFromByte<MirrorClientInfo>();
                Assert.Equal(ClientType.PC, pc.type);
                Assert.Equal(ConstantValues.MachineName, pc.name);
                Assert.Equal(ConstantValues.AppVersion, pc.version);
                Assert.Equal(UserDataCollection.Instance.MachineGUID, pc.id);
                Assert.True(pc.not_support_codec);
                Assert.True(pc.supportAudio);
                Assert.Equal(4096, pc.video_capabilities.max_width);
            }
        }

        [Fact]
        public void FrameSplitOverPackagesIsPutBackTogetherInPackageOrder()
        {
            using (var phone = new Peer("1.0.0"))
            {
                // The process is taken from the manager and started here, so frames are pulled
                // with Next instead of shown in a window.
                var process = ScreenMirrorDataManager.Instance.GetScreenMirrorDataProcess(phone.ClientId);
                process.Start();
                // 3000 bytes in 3 packages of 1000; the second send uses order 2, 0, 1, and each
                // package's index and total length still place it correctly.
                phone.SendFrame(1, Payload, 3);
                Assert.Equal(Payload, Next(process));

                phone.SendFrame(2, Payload, 3, new[] { 2, 0, 1 });
                Assert.Equal(Payload, Next(process));
                process.Stop();
            }
        }

        [Fact]
        public void FramesComeOutInIndexOrder()
        {
            using (var phone = new Peer("1.0.0"))
            {
                var process = ScreenMirrorDataManager.Instance.GetScreenMirrorDataProcess(phone.ClientId);
                process.Start();
                for (int round = 0; round < 20; round++)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // Each frame starts with its index as four bytes before the 3000-byte
                        // payload and goes in 2 packages of 1502; three frames are sent before any
                        // is read.
                        phone.SendFrame(round * 3 + i, BitConverter.GetBytes(round * 3 + i).Concat(Payload).ToArray(), 2);
                    }
                    for (int i = 0; i < 3; i++)
                    {
                        // The first four bytes come back as the index, so frames must emerge 0, 1,
                        // 2, ... across all 20 rounds.
                        Assert.Equal(round * 3 + i, BitConverter.ToInt32(Next(process), 0));
                    }
                }
                process.Stop();
            }
        }

        /// <summary>
        /// Get() waits for a frame while the process runs; a frame that never comes stops it.
        /// </summary>
        private static byte[] Next(ScreenMirrorDataProcess process)
        {
            // Get runs on a task; after 5 seconds without a frame the process is stopped instead
            // of waiting forever, and Result then waits for Get to return.
            var get = Task.Run(() => process.Get());
            if (!get.Wait(5000))
            {
                process.Stop();
            }
            return get.Result;
        }

        private static T WaitFor<T>(Func<T> get) where T : class
        {
            // Up to 100 tries 50 ms apart, about 5 seconds; callers turn a condition into a value
            // by returning a marker string such as "closed" or null.
            for (int i = 0; i < 100; i++)
            {
                var value = get();
                if (value != null)
                {
                    return value;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException();
        }

        private static PictureBox PictureOf(string clientId)
        {
            // Null when no undisposed open form has the client id as its title.
            return Application.OpenForms.Cast<Form>().Where(f => f.Text == clientId && !f.IsDisposed).SelectMany(f => f.Controls.OfType<PictureBox>()).FirstOrDefault();
        }

        private static System.Drawing.Color ScreenAt(System.Drawing.Point point)
        {
            using (var bitmap = new System.Drawing.Bitmap(1, 1))
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                // One pixel of the real screen is copied, so whatever lies on top at that point is
                // read.
                g.CopyFromScreen(point, System.Drawing.Point.Empty, new System.Drawing.Size(1, 1));
                return bitmap.GetPixel(0, 0);
            }
        }

        private static byte[] JpegOf(int width, int height)
        {
            using (var bitmap = new System.Drawing.Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (var g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    // A single flat colour keeps the pixel check simple despite JPEG compression.
                    g.Clear(System.Drawing.Color.Orange);
                }
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// One phone connection to the program's LAN port.
        /// </summary>
        private class Peer : IDisposable
        {
            private readonly TcpClient _client;
            private readonly Stream _stream;

            public Peer(string version, string greeting = "ScreenMirror:")
            {
                // "T" plus eight hex digits of a new GUID gives each peer a distinct name, used as
                // both name and id in its client info.
                var name = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
                Info = new MirrorClientInfo { type = ClientType.Android, name = name, id = name, version = version }.SerializeToByte();
                // Reads time out after 10 seconds so a missing reply fails the test instead of
                // hanging.
                _client = new TcpClient("127.0.0.1", ServerManager.RunningPort) { ReceiveTimeout = 10000 };
                _stream = _client.GetStream();
                // The greeting picks the service: "ScreenMirror:" by default, "AppAudioMirror:" in
                // the audio tests.
                var line = Encoding.UTF8.GetBytes(greeting + name + "\r\n");
                _stream.Write(line, 0, line.Length);
                // The server's client id continues past greeting, name and ':', so it is found by
                // prefix among the server's clients.
                ClientId = WaitFor(() => MirrorSocketServer.Instance.GetAllClientItems().FirstOrDefault(c => c.ClientId.StartsWith(greeting + name + ":"))?.ClientId);
            }

            public byte[] Info { get; }

            public string ClientId { get; }

            public Guid Send(BodyTypes type, byte[] content)
            {
                var id = Guid.NewGuid();
                // The id goes out in ToJavaGUIDFormat; Request checks the feedback's RequestID
                // against the same Guid.
                var body = new ToTargetBodyInfo { id = id.ToJavaGUIDFormat(), type = type, content = content }.SerializeToByte();
                var frame = DataSender.getPackage(body, null, EncryptTypes.None);
                _stream.Write(frame, 0, frame.Length);
                return id;
            }

            public FeedbackInfo Request(BodyTypes type, byte[] content)
            {
                var id = Send(type, content);
                var reply = Read();
                // The next body read must be this request's feedback; nothing else may arrive in
                // between.
                Assert.Equal(BodyTypes.Feedback, reply.type);
                var feedback = reply.content.DeserializeFromByte<FeedbackInfo>();
                Assert.Equal(id, feedback.RequestID);
                return feedback;
            }

            public void Begin()
            {
                Request(BodyTypes.ExchangeClientInfo, Info);
                Request(BodyTypes.ScreenMirrorBegin, new ScreenMirrrorBeginDataInfo { screen_width = 160, screen_height = 120 }.SerializeToByte());
            }

            public void SendFrame(int index, byte[] frame, int packages, int[] order = null)
            {
                // Package size rounds up: 3000 bytes in 3 gives 1000, 3004 bytes in 2 gives 1502,
                // and the last package takes what remains.
                int size = (frame.Length + packages - 1) / packages;
                // Without an order packages go 0, 1, 2, ...; an order array sends them permuted,
                // each still cut at its own offset i * size.
                foreach (int i in order ?? Enumerable.Range(0, packages))
                {
                    var data = new ScreenMirrrorDataInfo { data = frame.Skip(i * size).Take(size).ToArray(), data_type = MirrorDataType.KeyFrame, frame_index = index, package_total = packages, package_index = i, total_length = frame.Length };
                    Send(BodyTypes.ScreenMirrorData, data.SerializeToByte());
                }
            }

            public ToTargetBodyInfo Read()
            {
                // The 32-bit length counts its own 4 bytes.
                int length = _stream.ReadInt32();
                var rest = _stream.ReadByteArray(length - 4);
                // Bytes 2 and 3 of the rest are a big-endian 16-bit length of an extra header
                // part; the body starts after 5 fixed bytes plus that length, so 0x00 0x10 there
                // skips 21 bytes.
                return rest.Skip(5 + ((rest[2] << 8) | rest[3])).ToArray().DeserializeFromByte<ToTargetBodyInfo>();
            }

            public void Dispose()
            {
                _client.Close();
            }
        }

        [Fact]
        public void AudioWithoutAScreenMirrorIsAnnouncedAsThePCDefault()
        {
            var played = new List<AudioInfoEntity>();
            OnScreenMirrorActionEventHandle handler = (clientId, action, begin, audio) => { if (action == ActionTypes.AudioPlay) played.Add(audio); };
            // The audio manager singleton is set to null before the peer connects, so state from
            // other tests does not carry over.
            AudioDataManager.Instance = null;
            ScreenMirrorManager.Instance.OnAction += handler;
            try
            {
                using (var phone = new Peer("1.0.0", "AppAudioMirror:"))
                {
                    // Audio data arrives with no format body first; the AudioPlay action must then
                    // carry an audio info of type PC.
                    phone.Send(BodyTypes.EntityType_AppAudioData, new ScreenMirrrorDataInfo { data = Payload }.SerializeToByte());
                    Assert.Equal(ClientType.PC, WaitFor(() => played.FirstOrDefault()).type);
                }
            }
            finally
            {
                ScreenMirrorManager.Instance.OnAction -= handler;
            }
        }

        [Fact]
        public void AudioOfTheFirstClientTypeComesOutInBuffers()
        {
            AudioDataManager.Instance = null;
            using (var phone = new Peer("1.0.0", "AppAudioMirror:"))
            {
                // The format body names AndroidTV at 48000 Hz, 16 bits, 2 channels, ahead of any
                // data.
                phone.Send(BodyTypes.EntityType_AudioFormatData, new AudioInfoEntity { type = ClientType.AndroidTV, sampleRate = 48000, bitsPerChannel = 16, channels = 2 }.SerializeToByte());
                // Twenty copies of the payload, 60000 bytes, in one data body.
                phone.Send(BodyTypes.EntityType_AppAudioData, new ScreenMirrrorDataInfo { data = Enumerable.Repeat(Payload, 20).SelectMany(b => b).ToArray() }.SerializeToByte());
                var process = AudioDataManager.Instance.GetAudioDataProcess(phone.ClientId);
                var get = Task.Run(() => process.GetAudio());
                if (!get.Wait(5000))
                {
                    process.Stop();
                }
                // The first buffer taken holds 57600 of the 60000 bytes sent.
                Assert.Equal(57600, get.Result.Length);
            }
        }
    }
}
