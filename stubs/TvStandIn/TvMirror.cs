/*
 * A stand-in written for this project, not a real TV: the TV's side of the PC's screen mirror.
 * The mirror connections arrive on the TV's HTTP port (SimpleHttpServer hands them to
 * MirrorSocketServer). On a ScreenMirror connection it answers ExchangeClientInfo with its own
 * MirrorClientInfo and ScreenMirrorBegin with a Feedback that accepts (or refuses) it, prints each
 * Begin's size and each End, and writes each JPEG frame to a folder, numbered in arrival order.
 * On an AppAudioMirror connection it prints the announced format and counts the audio bytes.
 */
using System;
using System.IO;
using System.Threading;
using CalraRio.Core.Capture.Sockets;
using GarroTra.Core.Communication;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using SimpleHttpServer;

namespace TvStandIn
{
    public static class TvMirror
    {
        private static readonly string _id = Guid.NewGuid().ToString();
        private static string _folder;
        private static bool _supportAudio;
        private static bool _refuse;
        private static int _frames;
        private static long _audioBytes;

        public static void Start(string folder, bool supportAudio, bool refuse)
        {
            _folder = folder;
            _supportAudio = supportAudio;
            _refuse = refuse;
            Directory.CreateDirectory(folder);
            MirrorSocketServer.Instance.LocalSocketServerDataArrived += OnPackage;
        }

        private static void OnPackage(PackageInfo package, string clientId)
        {
            var body = package.Body.DeserializeFromByte<ToTargetBodyInfo>();
            switch (body.type)
            {
                case BodyTypes.ExchangeClientInfo:
                    var pc = body.content.DeserializeFromByte<MirrorClientInfo>();
                    Console.WriteLine("client {0} {1} {2}x{3}", pc.type, pc.name, pc.screen_width, pc.screen_height);
                    var self = new MirrorClientInfo { type = ClientType.AndroidTV, name = "TvStandIn", version = "1.0", id = _id, supportAudio = _supportAudio };
                    Reply(clientId, body.id, FeedbackTypes.Data, GoogleProtoBufHelper.SerializeToByte(self));
                    break;
                case BodyTypes.ScreenMirrorBegin:
                    var begin = body.content.DeserializeFromByte<ScreenMirrrorBeginDataInfo>();
                    Console.WriteLine("begin {0}x{1}{2}", begin.screen_width, begin.screen_height, _refuse ? " refused" : "");
                    Reply(clientId, body.id, _refuse ? FeedbackTypes.Refuse : FeedbackTypes.Received, null);
                    break;
                case BodyTypes.ScreenMirrorData:
                    var frame = body.content.DeserializeFromByte<ScreenMirrrorDataInfo>();
                    File.WriteAllBytes(Path.Combine(_folder, Interlocked.Increment(ref _frames).ToString("D6") + ".jpg"), frame.data);
                    break;
                case BodyTypes.ScreenMirrorEnd:
                    Console.WriteLine("end after {0} frames", _frames);
                    break;
                case BodyTypes.EntityType_AudioFormatData:
                    var format = body.content.DeserializeFromByte<AudioInfoEntity>();
                    Console.WriteLine("audio format {0} Hz {1} ch {2} bit", format.sampleRate, format.channels, format.bitsPerChannel);
                    break;
                case BodyTypes.EntityType_AppAudioData:
                    var audio = body.content.DeserializeFromByte<ScreenMirrrorDataInfo>();
                    Console.WriteLine("audio {0} bytes", Interlocked.Add(ref _audioBytes, audio.data.Length));
                    break;
                default:
                    Console.WriteLine("{0} from {1}", body.type, clientId);
                    break;
            }
        }

        private static void Reply(string clientId, byte[] requestId, FeedbackTypes type, byte[] result)
        {
            var feedback = new FeedbackInfo { type = type, result = result, request_id = requestId };
            var body = new ToTargetBodyInfo { id = Guid.NewGuid().ToByteArray(), type = BodyTypes.Feedback, content = GoogleProtoBufHelper.SerializeToByte(feedback) };
            MirrorSocketServer.Instance.Send(clientId, DataSender.getPackage(GoogleProtoBufHelper.SerializeToByte(body), null, EncryptTypes.None));
        }
    }
}
