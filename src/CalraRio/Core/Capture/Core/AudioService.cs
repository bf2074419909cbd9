/*
 * Streams the PC's system sound to the target over its own socket core. PrepareAudio sends an
 * audio-format begin request and starts a WASAPI loopback capture on a background task. The
 * capture's DataAvailable callback feeds pushByte, which cuts the stream into fixed 20480-byte
 * packets sent as AppAudioData frames. SetTargetInfo must run before StartAudio, because the
 * socket is only started when a target is set. The capture task ends when recording stops or the
 * socket stops running or leaves Connected; it then clears isAudioOn so audio can be prepared
 * again.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using CalraRio.Core.Capture.AudioCapture;
using CalraRio.Core.Capture.Model;
using CalraRio.Core.Capture.Sockets;
using CalraRio.Core.Mirror;
using GarroTra;
using GarroTra.Core.Communication;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalraRio.Core.Capture.Core
{
    public class AudioService
    {
        private Log _log = new Log("AudioService");

        public TargetInfo targetInfo { get; private set; }

        private AudioSocketCore audioSocketCore;

        public AudioInfoEntity SelfAudioInfo { get; private set; }

        /// <summary>
        /// This value is subtracted from the millisecond clock to give each packet's presentation
        /// time.
        /// </summary>
        private long firstFrameTime;

        /// <summary>
        /// Increments once per sent packet and is reset to 0 by PrepareAudio for each new capture
        /// run.
        /// </summary>
        private volatile int frameIndex = 0;
        public bool isAudioOn = false;

        public bool IsPlaySound = false;

        /// <summary>
        /// The fixed packet size. Leftover bytes smaller than this stay in tempByteArray until
        /// later callbacks fill a whole packet.
        /// </summary>
        private const int BufferLength = 20480;
        /// <summary>
        /// Holds captured bytes not yet sent. The list is also the lock object that serializes
        /// pushByte calls.
        /// </summary>
        private List<byte> tempByteArray = new List<byte>();
        public AudioService()
        {
            // Describes the format announced to the target through
            // AudioFormatDataRequestProcessor: 48000 Hz, 2 channels, 32 bits per channel, one
            // frame per packet.
            SelfAudioInfo = new AudioInfoEntity()
            {
                type = ClientType.PC,
                sampleRate = 48000,
                formatID = 0x6c70636d,	
                formatFlags = 9	,
                channels = 2,
                bitsPerChannel = 32,
                framesPerPacket = 1
            };
            audioSocketCore = new AudioSocketCore();
        }

        public void SetTargetInfo(TargetInfo targetInfo)
        {
            this.targetInfo = targetInfo;
            audioSocketCore.SetHost(targetInfo.Host, targetInfo.Port);
        }

        public void StartAudio()
        {
            _log.I("StartAudio");
            if (targetInfo != null)
            {
                audioSocketCore.Start();
            }
        }

        public void StopAudio()
        {
            _log.I("StopAudio");
            audioSocketCore.Stop(true);
        }

        /// <summary>
        /// The isAudioOn guard ensures only one capture task runs at a time. A second call while
        /// the task is alive does nothing.
        /// </summary>
        public void PrepareAudio(ClientType clientType)
        {
            if (!isAudioOn)
            {
                isAudioOn = true;
                _log.I($"PrepareAudio start, clientType: {clientType}");
                SendBeginRequest();
                frameIndex = 0;
                firstFrameTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                Task.Factory.StartNew(() =>
                {
                    _log.I("audio capture thread start");


                    WasapiCapture capture = null;
                    try
                    {
                        MMDevice device = WasapiLoopbackCapture.GetDefaultLoopbackCaptureDevice();

                        // Android TV targets get CustomCapture with the format set explicitly to
                        // 48000 Hz, 16-bit stereo. Every other client type gets a plain loopback
                        // capture in the device's own format.
                        if (clientType == ClientType.AndroidTV)
                        {
                            capture = new CustomCapture();
                            capture.WaveFormat = new WaveFormat(48000, 16, 2);
                        }
                        else
                        {
                            capture = new WasapiLoopbackCapture(device);

                        }

                        capture.ShareMode = AudioClientShareMode.Shared;

                        capture.DataAvailable += (object sender, WaveInEventArgs args) =>
                        {
                            // Data is dropped unless IsPlaySound is true, so capture can keep
                            // running while sound output is muted.
                            if (args.Buffer != null && args.BytesRecorded > 0 && IsPlaySound)
                            {
                                pushByte(args.Buffer, args.BytesRecorded);
                            }
                        };

                        capture.RecordingStopped += (object sender, StoppedEventArgs args) =>
                        {
                            // The capture disposes itself once NAudio reports recording stopped,
                            // so nothing outside this task holds or releases it.
                            capture.Dispose();
                        };

                        capture.StartRecording();
                        // 为了必能退出录音·
                        while (capture.CaptureState != NAudio.CoreAudioApi.CaptureState.Stopped && audioSocketCore.IsRunning && audioSocketCore.Status == SocketStatus.Connected)
                        {
                            // The loop polls every 500 ms, so a dropped or stopped socket ends
                            // capture within about half a second.
                            Thread.Sleep(500);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.E($"audio capture thread Exception: {ex}");
                    }
                    // This runs after both a normal exit and an exception, also one before the
                    // capture was made. Clearing isAudioOn afterwards lets PrepareAudio start a
                    // fresh capture.
                    capture?.StopRecording();
                    isAudioOn = false;
                    _log.I($"audio capture thread end");

                });

                _log.I($"PrepareAudio end");
            }
        }

        /// <summary>
        /// Appends only the recorded bytes, then sends every full 20480-byte packet. For example,
        /// three callbacks of 8000 bytes give 24000 bytes; one packet is sent and 3520 bytes wait
        /// for the next call.
        /// </summary>
        private void pushByte(byte[] data, int count)
        {
            try
            {
                byte[] recordedBytes = new byte[count];
                // The copy takes only count bytes because the callback's buffer can be longer than
                // BytesRecorded.
                Array.Copy(data, recordedBytes, count);
                lock (tempByteArray)
                {
                    tempByteArray.AddRange(recordedBytes);
                    while (tempByteArray.Count >= BufferLength)
                    {
                        byte[] packet = tempByteArray.Take(BufferLength).ToArray();
                        long presentationTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - firstFrameTime;
                        // Each packet is a standalone KeyFrame with package index 0 of total 1,
                        // sent over TCP rather than UDP.
                        AudioDataRequestProcessor processor = new AudioDataRequestProcessor(MirrorDataType.KeyFrame, frameIndex++, packet, 0, 1, packet.Length, presentationTime, false);
                        audioSocketCore.SendMirrorFrameData(processor);
                        // Bytes are removed from the front only after the packet built from them
                        // has been handed to the socket core.
                        tempByteArray.RemoveRange(0, BufferLength);
                    }
                }

            }
            catch (Exception ex)
            {
                tempByteArray.Clear();
                _log.E($"pushByte exception:{ex}");
            }
        }


        private void SendBeginRequest()
        {
            _log.I($"SendBeginRequest");
            AudioFormatDataRequestProcessor audioFormatDataRequestProcessor = new AudioFormatDataRequestProcessor();
            if(audioFormatDataRequestProcessor  != null)
            {
                // Queued frame data is cleared before the format request is sent, so the request
                // goes out ahead of frames from the new run.
                audioSocketCore.ClearFrameData();
                audioSocketCore.SendMirrorRequest(audioFormatDataRequestProcessor);
            }
        }

        public void Clear()
        {
            _log.I($"Clear");
            audioSocketCore.ClearFrameData();
        }

       
    }

    /// <summary>
    /// A body-only request that announces the PC's audio format as EntityType_AudioFormatData. It
    /// reads SelfAudioInfo through MirrorManager.Instance, so the singleton must already be fully
    /// constructed.
    /// </summary>
    public class AudioFormatDataRequestProcessor : NoResponseRequestProcessor
    {
        private AudioInfoEntity selfAudioInfo;
        private Log _log = new Log("ExchangeClientInfoRequestProcessor");

        public AudioFormatDataRequestProcessor()
        {
            selfAudioInfo = MirrorManager.Instance.AudioService.SelfAudioInfo;
        }

        protected override (BodyTypes, object) CreateContentEntity()
        {
            return (BodyTypes.EntityType_AudioFormatData, selfAudioInfo);
        }
    }

    /// <summary>
    /// Carries one audio packet as an EntityType_AppAudioData request that expects no response. It
    /// mirrors FrameDataRequestProcessor field for field, except for the body type.
    /// </summary>
    public class AudioDataRequestProcessor : NoResponseRequestProcessor
    {
        public MirrorDataType Flags { get; private set; }

        public int FrameIndex { get; private set; }

        public int PackageIndex { get; private set; }

        public int PackageTotal { get; private set; }

        public bool ThroughUDP { get; set; }

        public ScreenMirrrorDataInfo MirrorDataEntity { get; private set; }

        public AudioDataRequestProcessor(MirrorDataType flags, int frameIndex, byte[] data, int packageIndex, int packageTotal, int totalLength, long presentationTime, bool throughUDP)
        {
            Flags = flags;
            FrameIndex = frameIndex;
            PackageIndex = packageIndex;
            PackageTotal = packageTotal;
            ThroughUDP = throughUDP;

            MirrorDataEntity = new ScreenMirrrorDataInfo()
            {
                data = data,
                data_type = flags,
                frame_index = frameIndex,
                package_total = packageTotal,
                package_index = packageIndex,
                total_length = totalLength,
                presentation_time = presentationTime
            };
        }

        protected override (BodyTypes, object) CreateContentEntity()
        {
            return (BodyTypes.EntityType_AppAudioData, MirrorDataEntity);
        }
    }
}
