/*
 * Routes mirror-channel messages from each sender, keyed by client id, and sends control requests
 * back. DataListener delivers every incoming message to Instance_OnMirrorArrived, which branches
 * on its body type. The client-info exchange replies with this receiver's capabilities and starts
 * the usage timer. A begin message restarts that client's ScreenMirrorDataProcess with the
 * sender's transport and codec flags, data messages are queued into ScreenMirrorDataManager, and
 * audio messages announce playback once and then feed the client's audio process. Results reach
 * the UI only through OnAction; Resize, Stop and Retrive send requests over the mirror channel,
 * and UnInit removes the constructor's two subscriptions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalraRio.Core.Remote;
using SimpleHttpServer;
using GarroTra.Core.Communication;
using GarroTra.Core.LocalServer;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace GarroTra.Core.Data
{
    public class ScreenMirrorManager
    {
        #region Public Properties

        /// <summary>
        /// Created on first read and reused afterwards; because the constructor subscribes to
        /// DataListener and FeedbackManager, reading Instance is what starts message handling.
        /// </summary>
        public static ScreenMirrorManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ScreenMirrorManager();
                }
                return _instance;
            }
        }
        #endregion Public Properties

        /// <summary>
        /// Raised with a client id and an ActionTypes value; Begin also carries the decoded begin
        /// data and AudioPlay carries the audio format to play.
        /// </summary>
        public event OnScreenMirrorActionEventHandle OnAction;

        #region Private Fields

        private static ScreenMirrorManager _instance = null;
        private Log _log = new Log("ScreenMirrorManager", true);

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// The handlers added here stay attached until UnInit removes them, so the singleton keeps
        /// receiving mirror messages and feedback for as long as it lives.
        /// </summary>
        public ScreenMirrorManager()
        {
            DataListener.Instance.OnMirrorArrived += Instance_OnMirrorArrived;
            FeedbackManager.Instance.FeedbackDataArrived += Instance_FeedbackDataArrived;
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Only NoPermission feedback is acted on, and it is forwarded with an empty client id, so
        /// handlers cannot tell which sender it concerns.
        /// </summary>
        private void Instance_FeedbackDataArrived(FeedbackInfo data, object original = null)
        {
            if(data.error == FeedbackError.NoPermission)
            {
                _log.W("No permission");
                OnAction?.Invoke(string.Empty, ActionTypes.NeedPermission);
            }
        }

        private void Instance_OnMirrorArrived(byte[] data, byte[] id, byte[] extension, BodyTypes bodyType, bool isFromTCP, string clientId)
        {
            // Fetched before the branch because the begin, end and client-info paths all use the
            // same per-client process.
            ScreenMirrorDataProcess process = ScreenMirrorDataManager.Instance.GetScreenMirrorDataProcess(clientId);
            if (bodyType == BodyTypes.ScreenMirrorBegin)
            {
                ScreenMirrrorBeginDataInfo beginData = GoogleProtoBufHelper.DeserializeFromByte<ScreenMirrrorBeginDataInfo>(data);
                if (beginData != null)
                {
                    // Encoding is on exactly when the sender supplied codec info; for example, a
                    // begin with codec_info null and through_udp true restarts the process
                    // unencoded over UDP.
                    bool isEncode = beginData.codec_info != null;
                    bool throughUDP = beginData.through_udp;
                    // The process is stopped before its flags change and started after, so a
                    // session that is already running is restarted with the new transport and
                    // codec settings rather than keeping the old ones.
                    process.Stop();
                    process.IsUseUDP = throughUDP;
                    process.IsUseEncode = isEncode;
                    process.Start();

                    // The begin request is acknowledged as a success only after the restart;
                    // FeedbackManager sends the acknowledgement on a background task.
                    FeedbackManager.Instance.Send(clientId, id, true, true);

                    OnAction?.Invoke(clientId, ActionTypes.Begin, beginData);
                }
            }
            else if (bodyType == BodyTypes.ScreenMirrorEnd)
            {
                process.Stop();
                OnAction?.Invoke(clientId, ActionTypes.End);
            }
            else if (bodyType == BodyTypes.ScreenMirrorData)
            {
                ScreenMirrrorDataInfo dataInfo = GoogleProtoBufHelper.DeserializeFromByte<ScreenMirrrorDataInfo>(data);
                if (dataInfo != null)
                {
                    ScreenMirrorDataManager.Instance.Add(clientId, dataInfo, isFromTCP);
                    // Only key frames reset the system sleep timer, so non-key frames alone never
                    // keep the machine awake.
                    if(dataInfo.IsKeyFrame)
                    {
                        SystemSleepManagement.ResetSleepTimer(true);
                    }
                }
            }
            else if (bodyType == BodyTypes.ExchangeClientInfo)
            {
                MirrorClientInfo remoteInfo = GoogleProtoBufHelper.DeserializeFromByte<MirrorClientInfo>(data);
                if (remoteInfo == null)
                {
                    return;
                }

                // If the version string does not parse, TryParse sets remoteVersion to null, and
                // the black-list lookup then runs with null.
                Version remoteVersion = new Version();
                Version.TryParse(remoteInfo.version, out remoteVersion);
                // A listed version gets a BlackList action and a refuse feedback, and the method
                // returns before the sender is recorded or sent local info.
                if (ConstantValues.BlackListAppVersion.Contains(remoteVersion))
                {
                    OnAction?.Invoke(clientId, ActionTypes.BlackList);
                    FeedbackManager.Instance.Send(clientId, id, false, true);
                    return;
                }

                // The sender's info is stored on the client's window setting so that
                // Stop(clientId, isCloseByClick) can later report its id, type and version.
                MultiWindowSettingManager.Instance.GetWindowSettingInfo(clientId).TargetClient = remoteInfo;

                MirrorClientInfo localInfo = new MirrorClientInfo();
                localInfo.type = ClientType.PC;
                localInfo.name = ConstantValues.MachineName;
                localInfo.version = ConstantValues.AppVersion;
                localInfo.language = ConstantValues.CurrentUILanguage;
                // The frame-rate bounds follow the user setting: SelectedFrameRate 30 offers 25 to
                // 30, while the default 24 offers 0 to 24. The mirror size may range from a
                // quarter to full size, within 2 to 4096 pixels per side.
                localInfo.video_capabilities = new VideoCapabilities
                {
                    format = string.Empty,
                    max_frame_rate = SettingManager.Instance.Data.SelectedFrameRate,
                    min_frame_rate = SettingManager.Instance.Data.SelectedFrameRate > 24 ? 25 : 0,
                    min_mirror_size = 0.25f,
                    max_mirror_size = 1f,

                    max_height = 4096,
                    max_width = 4096,
                    min_height = 2,
                    min_width = 2,
                };
                // These are only the receiver's stated preferences; the flags in the later begin
                // message are what actually configure the process.
                localInfo.expect_encode = false;
                localInfo.expect_udp = false;
                localInfo.not_support_codec = true;
                localInfo.id = UserDataCollection.Instance.MachineGUID;
                localInfo.payment_info = 1;
                localInfo.supportAudio = true;
                // The start time is taken at the handshake and read by Stop(clientId,
                // isCloseByClick) to report the mirror duration.
                process.ScreenMirrorStartTime = DateTime.Now;
                AnalyticsHelper.TrackEvent("ScreenMirror", "StartScreenMirror", remoteInfo.name, "0");
                // The reply carries the serialized local info as its result, which gives the
                // feedback the type Data rather than Received.
                FeedbackManager.Instance.Send(clientId, id, true, true, false, GoogleProtoBufHelper.SerializeToByte(localInfo));
            }
            else if (bodyType == BodyTypes.EntityType_AppAudioData)
            {
                ScreenMirrrorDataInfo dataInfo = GoogleProtoBufHelper.DeserializeFromByte<ScreenMirrrorDataInfo>(data);
                if (dataInfo != null)
                {
                    var audioProcess = AudioDataManager.Instance.GetAudioDataProcess(clientId);
                    // Playback is announced only while isAudioOn is false and OnAction has a
                    // subscriber; once the flag is set, later messages only add samples. Only the
                    // write to the flag is inside the lock, and the read is not.
                    if (OnAction != null && !AudioDataManager.Instance.isAudioOn)
                    {
                        lock (AudioDataManager.Instance.LockObject)
                        {
                            AudioDataManager.Instance.isAudioOn = true;
                        }

                        _log.I($"isAudioOn set True");
                        
                        // Per-type defaults: Android gets 44100 Hz, 16-bit, 1 channel; iOS gets
                        // 44100 Hz, 16-bit, 2 channels; PC gets 48000 Hz, 2 channels; Mac gets
                        // 48000 Hz, 1 channel. PC and Mac leave bitsPerChannel unset, and any
                        // other type is announced with only its type filled in.
                        ClientType type = ScreenMirrorDataManager.Instance.GetAudioRelatedClientType(clientId);
                        _log.I($"clientId: {clientId} -- Audio from: {type}");
                        AudioDataManager.Instance.CurrentType = type;
                        AudioInfoEntity info = new AudioInfoEntity() { type = type };
                        if (type == ClientType.Android)
                        {
                            info.sampleRate = 44100;
                            info.bitsPerChannel = 16;
                            info.channels = 1;
                        }
                        else if (type == ClientType.iOS)
                        {
                            info.sampleRate = 44100;
                            info.bitsPerChannel = 16;
                            info.channels = 2;
                        }
                        else if (type == ClientType.PC)
                        {
                            info.sampleRate = 48000;
                            info.channels = 2;
                        }
                        else if (type == ClientType.MAC)
                        {
                            info.sampleRate = 48000;
                            info.channels = 1;
                        }
                        OnAction?.Invoke(clientId, ActionTypes.AudioPlay, audio: info);
                    }

                    // The samples are queued on every message, including the first one, after its
                    // format has been announced; when there is no audio process the samples are
                    // dropped.
                    audioProcess?.AddAudio(dataInfo);
                }
            }
            else if (bodyType == BodyTypes.EntityType_AudioFormatData)
            {
                // A format message carries the sender's own AudioInfoEntity, which is forwarded
                // unchanged in place of the per-type defaults; this path adds no samples.
                AudioInfoEntity audioEntity = GoogleProtoBufHelper.DeserializeFromByte<AudioInfoEntity>(data);
                if (audioEntity != null)
                {
                    _log.I($"EntityType_AudioFormatData:{audioEntity}");
                    var audioProcess = AudioDataManager.Instance.GetAudioDataProcess(clientId);
                    if (OnAction != null && !AudioDataManager.Instance.isAudioOn)
                    {
                        lock (AudioDataManager.Instance.LockObject)
                        {
                            AudioDataManager.Instance.isAudioOn = true;
                        }

                        _log.I($"isAudioOn set True");
                        var type = audioEntity.type;
                        _log.I($"clientId: {clientId} -- Audio from: {type}");
                        AudioDataManager.Instance.CurrentType = type;
                        OnAction?.Invoke(clientId, ActionTypes.AudioPlay, audio: audioEntity);
                    }
                }
            }
            else if (bodyType == BodyTypes.EntityType_MacAppAudioData)
            {
                // Mac app audio skips the client-type lookup and always announces 48000 Hz with 1
                // channel.
                ScreenMirrrorDataInfo dataInfo = GoogleProtoBufHelper.DeserializeFromByte<ScreenMirrrorDataInfo>(data);
                if (dataInfo != null)
                {
                    var audioProcess = AudioDataManager.Instance.GetAudioDataProcess(clientId);
                    if (OnAction != null && !AudioDataManager.Instance.isAudioOn)
                    {
                        lock (AudioDataManager.Instance.LockObject)
                        {
                            AudioDataManager.Instance.isAudioOn = true;
                        }
                        _log.I($"isAudioOn set True. Audio data from MAC");

                        AudioDataManager.Instance.CurrentType = ClientType.MAC;
                        AudioInfoEntity info = new AudioInfoEntity() { type = ClientType.MAC, sampleRate = 48000, channels = 1 };
                        OnAction?.Invoke(clientId, ActionTypes.AudioPlay, audio: info);
                    }

                    audioProcess?.AddAudio(dataInfo);
                }
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// The size goes out as a float under a fresh request id. The return value says only
        /// whether the send succeeded, not whether the sender resized; the handshake offered a
        /// range of 0.25 to 1.
        /// </summary>
        public bool Resize(double sizePercent, string clientId)
        {
            AnalyticsHelper.TrackEvent("ScreenMirror", "ChangeQuality", "SizePercent", sizePercent.ToString());
            ScreenMirrrorStartDataInfo startData = new ScreenMirrrorStartDataInfo()
            {
                mirror_size_percent = (float)sizePercent
            };
            return DataSender.SendToTargetViaMirrorChannel(GoogleProtoBufHelper.SerializeToByte(startData), Guid.NewGuid().ToJavaGUIDFormat(),
                BodyTypes.ResizeScreenMirror, clientId);
        }

        /// <summary>
        /// Local processing stops first, then one StopScreenMirror goes to each connected client,
        /// all sharing one request id. The return value is the outcome of the last send, and it is
        /// false when no client is connected; servers and window settings are torn down last.
        /// </summary>
        public bool Stop()
        {
            _log.I("Stop");
            ScreenMirrorDataManager.Instance.StopAll();
            AnalyticsHelper.TrackSimpleEvent("ScreenMirror", "StopScreenMirror");
            Guid requestId = Guid.NewGuid();
            bool result = false;
            List<MirrorSocketClientItem> clientList = MirrorSocketServer.Instance.GetAllClientItems();
            if (clientList != null && clientList.Count > 0)
            {
                foreach (MirrorSocketClientItem item in clientList)
                {
                    result = DataSender.SendToTargetViaMirrorChannel(
                        null,
                        requestId.ToJavaGUIDFormat(),
                        BodyTypes.StopScreenMirror,
                        item.ClientId);
                }
            }
            ServerManager.StopAll();
            MultiWindowSettingManager.Instance.StopAll();
            return result;
        }

        public bool Stop(string clientId, bool isCloseByClick)
        {
            ScreenMirrorDataProcess process = ScreenMirrorDataManager.Instance.GetScreenMirrorDataProcess(clientId);
            _log.I($"Stop, clientId:{clientId}");
            Guid requestId = Guid.NewGuid();
            bool result = false;
            result = DataSender.SendToTargetViaMirrorChannel(
                        null,
                        requestId.ToJavaGUIDFormat(),
                        BodyTypes.StopScreenMirror,
                        clientId);
            AnalyticsHelper.TrackSimpleEvent("ScreenMirror", "StopScreenMirror");

            // The sender id and the later type and version all come from the window setting, so
            // they are read before MultiWindowSettingManager.Stop drops it.
            string remoteId = MultiWindowSettingManager.Instance.GetWindowSettingInfo(clientId)?.TargetClient?.id;
            string target_ip = string.Empty;
            // SourceIP is keyed by the upper-cased id; when there is no entry, the IP is reported
            // as an empty string.
            if (remoteId != null && ScreenMirrorDataManager.Instance.SourceIP.ContainsKey(remoteId.ToUpper()))
            {
                target_ip = ScreenMirrorDataManager.Instance.SourceIP[remoteId.ToUpper()];
            }

            UserDataCollection.Instance.SendUserData(UserDataType.MirrorDuration, "ScreenMirror",
                process.ScreenMirrorStartTime,
                MultiWindowSettingManager.Instance.GetWindowSettingInfo(clientId)?.TargetClient?.type,
                remoteId,
                isCloseByClick,
                MultiWindowSettingManager.Instance.GetWindowSettingInfo(clientId)?.TargetClient?.version,
                target_ip);
            // The usage report is sent before shutdown, so it still sees the process's
            // ScreenMirrorStartTime.
            process.Shutdown();
            MultiWindowSettingManager.Instance.Stop(clientId);
            return result;
        }

        /// <summary>
        /// Asks the sender to resend one package of one frame, for example frame 120 package 3. The
        /// return value says only whether the request was sent.
        /// </summary>
        public bool Retrive(int frameIndex, int packageIndex, string clientId)
        {
            MissingFrameInfo data = new MissingFrameInfo(frameIndex, packageIndex);
            var requestId = Guid.NewGuid();
            return DataSender.SendToTargetViaMirrorChannel(GoogleProtoBufHelper.SerializeToByte(data), requestId.ToJavaGUIDFormat(), BodyTypes.ResendMirrorData, clientId);
        }
        #endregion Public Methods

        /// <summary>
        /// The singleton itself stays in place, so reading Instance later does not subscribe again.
        /// </summary>
        public void UnInit()
        {
            DataListener.Instance.OnMirrorArrived -= Instance_OnMirrorArrived;
            FeedbackManager.Instance.FeedbackDataArrived -= Instance_FeedbackDataArrived;
        }

    }
}
