/*
 * Coordinates screen-mirror sessions, each keyed by the port its connection uses. The constructor
 * subscribes to mirror messages from DataListener and to feedback from FeedbackManager.
 * Instance_OnMirrorArrived dispatches on body type: Begin restarts that port's
 * ScreenMirrorDataManager and acknowledges, End stops it, Data passes frames on, and
 * ExchangeClientInfo checks the client version and replies with this PC's capabilities. The Stop,
 * Resize and Retrive methods send control messages over the mirror channel. Results reach the UI
 * through OnAction, and UnInit removes both subscriptions.
 */
using SimpleHttpServer;
using GarroTra.Core.Communication;
using GarroTra.Core.LocalServer;
using GarroTra.Core.MessageDispatch;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using System;

namespace GarroTra.Core.Data
{

    public class ScreenMirrorManager
    {
        #region 

        private static ScreenMirrorManager _instance;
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

        #endregion

        #region public event

        public event OnScreenMirrorActionEventHandle OnAction;

        #endregion

        private Log _log = new Log("ScreenMirrorManager", true);

        /// <summary>
        /// Reading FeedbackManager.Instance here creates that singleton too if it does not exist
        /// yet, which registers it with DataListener.
        /// </summary>
        public ScreenMirrorManager()
        {
            DataListener.Instance.OnMirrorArrived += Instance_OnMirrorArrived;
            FeedbackManager.Instance.FeedbackDataArrived += Instance_FeedbackDataArrived;
        }

        private void Instance_FeedbackDataArrived(FeedbackInfo data, object original = null)
        {
            // Only a NoPermission error is acted on, by raising NeedPermission. All other feedback
            // is ignored here.
            if( data.error == FeedbackError.NoPermission)
            {
                _log.W("No permission");
                if(OnAction != null)
                {
                    OnAction(ActionTypes.NeedPermission);
                }
            }
        }

        private void Instance_OnMirrorArrived(byte[] data, byte[] id, byte[] extension, BodyTypes bodyType, bool isFromTCP, int port)
        {
            // Every body type works on the data manager belonging to the port the message arrived
            // on.
            var instance = ScreenMirrorDataManager.GetInstance(port);
            switch (bodyType)
            {
                case BodyTypes.ScreenMirrorBegin:
                    var info = GoogleProtoBufHelper.DeserializeFromByte<ScreenMirrrorBeginDataInfo>(data);
                    if (info != null)
                    {
                        // The stream counts as encoded whenever codec_info is present, whatever
                        // its contents.
                        var isEncode = info.codec_info != null;
                        var through_udp = info.through_udp;

                        // Stopping before starting means a repeated Begin resets the existing
                        // session instead of running two at once.
                        instance.Stop();
                        instance.Start(through_udp, isEncode);

                        // No result is passed, so this acknowledgement goes out as a Ready
                        // feedback.
                        FeedbackManager.Instance.Send(port, id, true, true);

                        if (OnAction != null)
                        {
                            OnAction(ActionTypes.Begin, info);
                        }
                    }
                    break;
                case BodyTypes.ScreenMirrorEnd:

                    instance.Stop();

                    if (OnAction != null)
                    {
                        OnAction(ActionTypes.End);
                    }

                    break;
                case BodyTypes.ScreenMirrorData:
                    var dataInfo = GoogleProtoBufHelper.DeserializeFromByte<ScreenMirrrorDataInfo>(data);
                    if (dataInfo != null)
                    {

                        instance.Add(dataInfo, isFromTCP);

                        // ResetSleepTimer is called once per key frame, not for every data packet.
                        if (dataInfo.IsKeyFrame)
                        {
                            SystemSleepManagement.ResetSleepTimer();
                        }
                    }
                    break;
                case BodyTypes.ExchangeClientInfo:
                    var clientInfo = GoogleProtoBufHelper.DeserializeFromByte<MirrorClientInfo>(data);
                    if (clientInfo == null)
                    {
                        return;
                    }

                    Version appVersion = new Version();

                    // If the string does not parse, TryParse sets appVersion to null rather than
                    // keeping the Version created above.
                    Version.TryParse(clientInfo.version, out appVersion);

                    // A blacklisted client gets a Refuse reply, and its info is not stored as the
                    // target client.
                    if (ConstantValues.BlackListAppVersion.Contains(appVersion))
                    {
                        if(OnAction!= null)
                        {
                            OnAction(ActionTypes.BlackList);
                        }
                        FeedbackManager.Instance.Send(port, id, false, true);
                        return;
                    }

                    MultiWindowSettingManager.GetInstance(port).TargetClient = clientInfo;

                    var serverInfo = new MirrorClientInfo();

                    serverInfo.type = ClientType.PC;
                    serverInfo.name = ConstantValues.MachineName;
                    serverInfo.version = ConstantValues.AppVersion;
                    serverInfo.language = ConstantValues.CurrentUILanguage;
                    // The frame-rate floor depends on the user's setting: 30 gives a range of 25
                    // to 30, while the default 24 gives 0 to 24.
                    serverInfo.video_capabilities = new VideoCapabilities()
                    {
                        format = string.Empty,
                        max_frame_rate = SettingManager.Instance.Data.SelectedFrameRate,
                        min_frame_rate = SettingManager.Instance.Data.SelectedFrameRate > 24 ? 25 : 0,
                        min_mirror_size = 0.25f,
                        max_mirror_size = 1f,
                        max_height = 4096,
                        max_width = 4096,
                        min_height = 2,
                        min_width = 2
                    };

                    // UDP is never requested, whatever the client offered in its own info.
                    serverInfo.expect_encode = instance.IsSupportEncode;
                    serverInfo.expect_udp = false;

                    serverInfo.not_support_codec = true;
                    serverInfo.id = ConfigManager.Instance.SelfClientInfo.unique_id;

                    serverInfo.payment_info = 1;

                    AnalyticsHelper.TrackEvent("ScreenMirror", "StartScreenMirror", clientInfo.name, "0");

                    // The serialized server info is passed as result, so the client receives a
                    // Succeeded feedback carrying it.
                    FeedbackManager.Instance.Send(port, id, true, true, false, GoogleProtoBufHelper.SerializeToByte(serverInfo));
                    break;
            }
        }

        public bool Resize(double sizePercent,int port)
        {
            AnalyticsHelper.TrackEvent("ScreenMirror", "ChangeQuality", "SizePercent", sizePercent.ToString());
            // The percentage is sent as a float, for example 0.5 for half size, with a new message
            // id each time.
            return DataSender.SendToTargetViaMirrorChannel(GoogleProtoBufHelper.SerializeToByte(new ScreenMirrrorStartDataInfo()
            {
                mirror_size_percent = (float)sizePercent,
            }), Guid.NewGuid().ToJavaGUIDFormat(), BodyTypes.ResizeScreenMirror, port);
        }

        /// <summary>
        /// Stops every port. Data managers stop first, then a stop message goes to each server that
        /// is mirroring, and only after that are the servers and window settings stopped.
        /// </summary>
        public bool Stop()
        {
            _log.I("Stop");

            ScreenMirrorDataManager.StopAll();

            AnalyticsHelper.TrackSimpleEvent("ScreenMirror", "StopScreenMirror");

            var id = Guid.NewGuid();
            bool res = false;

            foreach(var server in ServerManager.HttpServerList)
            {
                if (server.IsMirroring)
                {
                    // res is overwritten on each pass, so it holds the result of the last send. It
                    // stays false when no server is mirroring.
                    res = DataSender.SendToTargetViaMirrorChannel(null, id.ToJavaGUIDFormat(), BodyTypes.StopScreenMirror, server.RunningPort);
                }
            }

            ServerManager.StopAll();

            MultiWindowSettingManager.StopAll();
    
            return res;
        }

        /// <summary>
        /// Stops one port only: it sends the stop message, marks that HTTP server as not mirroring,
        /// shuts down its data manager and stops its window settings.
        /// </summary>
        public bool Stop(int port)
        {
            _log.I($"Stop, port:{port}");
            var id = Guid.NewGuid();

            var res = DataSender.SendToTargetViaMirrorChannel(null, id.ToJavaGUIDFormat(), BodyTypes.StopScreenMirror, port);

            AnalyticsHelper.TrackSimpleEvent("ScreenMirror", "StopScreenMirror");

            ServerManager.ChangeHttpServerStatuts(port, false);

            var cur = ScreenMirrorDataManager.GetInstance(port);
            cur.Shutdown();
            MultiWindowSettingManager.Stop(port);
            return res;
        }

        /// <summary>
        /// Only marks the port's server as mirroring. The session itself begins when a
        /// ScreenMirrorBegin message arrives.
        /// </summary>
        public void start(int port)
        {
            ServerManager.ChangeHttpServerStatuts(port, true);
        }

        public bool Retrive(int frameIndex, int packageIndex, int port)
        {
            // Asks the client to resend one package of one frame, identified by its frame index
            // and package index.
            var req = new MissingFrameInfo(frameIndex, packageIndex);
            return DataSender.SendToTargetViaMirrorChannel(GoogleProtoBufHelper.SerializeToByte(req), Guid.NewGuid().ToJavaGUIDFormat(), BodyTypes.ResendMirrorData, port);
        }

        public void UnInit()
        {
            DataListener.Instance.OnMirrorArrived -= Instance_OnMirrorArrived;
            FeedbackManager.Instance.FeedbackDataArrived -= Instance_FeedbackDataArrived;
        }
    }
}
