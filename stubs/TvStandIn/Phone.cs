/*
 * A stand-in for a phone, written for this project; not a real device. It mirrors its "screen"
 * to the PC at HOST:PORT as a phone app would: it greets "ScreenMirror:ID", sends
 * ExchangeClientInfo with its MirrorClientInfo (app version from PHONE_VERSION, default 1.0.0),
 * waits for the PC's Feedback, sends ScreenMirrorBegin and then JPEG frames it draws (a moving
 * square and a frame counter), each split into packages. A line "stop" on its standard input, or
 * a StopScreenMirror from the PC, makes it send ScreenMirrorEnd and quit. It prints what the PC
 * sends.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarroTra.Core.Communication;
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace TvStandIn
{
    public static class Phone
    {
        private const int Width = 480;
        private const int Height = 320;
        private const int PackageSize = 2048;

        private static readonly ConcurrentDictionary<Guid, FeedbackInfo> _replies = new ConcurrentDictionary<Guid, FeedbackInfo>();
        private static readonly ManualResetEventSlim _stop = new ManualResetEventSlim();
        private static readonly AutoResetEvent _replied = new AutoResetEvent(false);

        public static int Run(string host, int port, string id)
        {
            using (var client = new TcpClient(host, port))
            {
                var stream = client.GetStream();
                var greeting = Encoding.UTF8.GetBytes("ScreenMirror:" + id + "\r\n");
                stream.Write(greeting, 0, greeting.Length);
                Console.WriteLine("connected to {0}:{1} as ScreenMirror:{2}", host, port, id);
                new Thread(() => Receive(stream)) { IsBackground = true }.Start();
                new Thread(ReadStdin) { IsBackground = true }.Start();

                var self = new MirrorClientInfo
                {
                    type = ClientType.Android,
                    name = id,
                    id = id,
                    version = Environment.GetEnvironmentVariable("PHONE_VERSION") ?? "1.0.0",
                    language = "en",
                    screen_width = Width,
                    screen_height = Height,
                };
                var reply = Request(stream, BodyTypes.ExchangeClientInfo, self.SerializeToByte());
                if (reply == null || reply.type != FeedbackTypes.Data)
                {
                    Console.WriteLine("exchange refused");
                    _stop.Set();
                    return 1;
                }
                var pc = reply.result.DeserializeFromByte<MirrorClientInfo>();
                Console.WriteLine("pc: {0} {1} version {2} id {3} audio {4}", pc.type, pc.name, pc.version, pc.id, pc.supportAudio);

                var begin = new ScreenMirrrorBeginDataInfo { screen_width = Width, screen_height = Height, mirror_size_percent = 1 };
                reply = Request(stream, BodyTypes.ScreenMirrorBegin, begin.SerializeToByte());
                if (reply == null || reply.type == FeedbackTypes.Refuse)
                {
                    Console.WriteLine("begin refused");
                    _stop.Set();
                    return 1;
                }
                Console.WriteLine("mirroring {0}x{1}", Width, Height);

                int frame = 0;
                var started = DateTime.Now;
                while (!_stop.Wait(100))
                {
                    SendFrame(stream, frame++, (long)(DateTime.Now - started).TotalMilliseconds);
                }
                Send(stream, BodyTypes.ScreenMirrorEnd, null, Guid.NewGuid());
                Console.WriteLine("sent ScreenMirrorEnd after {0} frames", frame);
                Thread.Sleep(500);
            }
            return 0;
        }

        /// <summary>
        /// Sends a request and waits up to 10 s for the PC's Feedback to it.
        /// </summary>
        private static FeedbackInfo Request(Stream stream, BodyTypes type, byte[] content)
        {
            var id = Guid.NewGuid();
            Send(stream, type, content, id);
            FeedbackInfo reply;
            var until = DateTime.Now.AddSeconds(10);
            while (!_replies.TryRemove(id, out reply) && DateTime.Now < until)
            {
                _replied.WaitOne(200);
            }
            return reply;
        }

        private static void Send(Stream stream, BodyTypes type, byte[] content, Guid id)
        {
            var body = new ToTargetBodyInfo { id = id.ToJavaGUIDFormat(), type = type, content = content };
            var frame = DataSender.getPackage(body.SerializeToByte(), null, EncryptTypes.None);
            stream.Write(frame, 0, frame.Length);
        }

        private static void SendFrame(Stream stream, int index, long time)
        {
            byte[] jpeg;
            using (var bitmap = new Bitmap(Width, Height))
            using (var g = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 28))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.MidnightBlue);
                int x = index * 8 % (Width - 80);
                g.FillRectangle(Brushes.Orange, x, Height - 120, 80, 80);
                g.DrawString("frame " + index, font, Brushes.White, 20, 20);
                bitmap.Save(ms, ImageFormat.Jpeg);
                jpeg = ms.ToArray();
            }
            int total = (jpeg.Length + PackageSize - 1) / PackageSize;
            for (int i = 0; i < total; i++)
            {
                var data = new ScreenMirrrorDataInfo
                {
                    data = jpeg.Skip(i * PackageSize).Take(PackageSize).ToArray(),
                    data_type = MirrorDataType.KeyFrame,
                    frame_index = index,
                    package_total = total,
                    package_index = i,
                    total_length = jpeg.Length,
                    presentation_time = time,
                };
                Send(stream, BodyTypes.ScreenMirrorData, data.SerializeToByte(), Guid.NewGuid());
            }
        }

        /// <summary>
        /// Reads the PC's packages (framed as DataSender.getPackage writes them) and prints each.
        /// </summary>
        private static void Receive(Stream stream)
        {
            try
            {
                while (true)
                {
                    int length = stream.ReadInt32();
                    var rest = stream.ReadByteArray(length - 4);
                    int extension = (rest[2] << 8) | rest[3];
                    var body = rest.Skip(5 + extension).ToArray().DeserializeFromByte<ToTargetBodyInfo>();
                    if (body.type == BodyTypes.Feedback)
                    {
                        var feedback = body.content.DeserializeFromByte<FeedbackInfo>();
                        Console.WriteLine("pc sent Feedback {0} error {1}", feedback.type, feedback.error);
                        _replies[feedback.RequestID] = feedback;
                        _replied.Set();
                    }
                    else
                    {
                        Console.WriteLine("pc sent {0}", body.type);
                        if (body.type == BodyTypes.StopScreenMirror)
                        {
                            _stop.Set();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!_stop.IsSet)
                {
                    Console.WriteLine("pc closed the connection: {0}", ex.Message);
                    _stop.Set();
                }
            }
        }

        private static void ReadStdin()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "stop")
                {
                    _stop.Set();
                }
            }
        }
    }
}
