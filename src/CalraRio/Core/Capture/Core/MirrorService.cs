/*
 * Drives one screen-mirroring session to a target. It owns the socket core and the screen
 * capturer, and it wires captured frames straight into the socket's send path. Socket state
 * changes are turned into MirrorStatus and MirrorError reports for registered listeners. Callers
 * set the target before StartMirror; once the socket connects, client info is exchanged, and
 * PrepareCaptureScreen starts capture and sends the begin request. StopMirror stops the socket,
 * then capture, then reports Stopped.
 */
using CalraRio.Core.Capture.Model;
using CalraRio.Core.Capture.Sockets;
using CalraRio.Core.Mirror;
using CalraRio.Core.Remote;
using GarroTra;
using GarroTra.Core.Communication;
using GarroTra.Core.Data;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;
using System.Linq;

namespace CalraRio.Core.Capture.Core
{
    /// <summary>
    /// Connecting 0 and Disconnected 2 match SocketStatus by number, because OnSocketStatusChanged
    /// casts socket statuses into this type.
    /// </summary>
    public enum MirrorStatus
    {
        Connecting = 0,
        Mirroring = 1,
        Disconnected = 2,
        Stopped = 3
    }

    /// <summary>
    /// Values 0 to 4 match SocketError by number, because socket errors are cast into this type.
    /// NoPermission and UnsupportedOperation come only from this module's own reports.
    /// </summary>
    public enum MirrorError
    {
        Ok = 0,
        Unknown = 1,
        ClientNetworkDown = 2,
        ServerClosed = 3,
        ServerNetworkDown = 4,
        NoPermission = 5,
        UnsupportedOperation = 6
    }

    public class MirrorService
    {
        private Log _log = new Log("MirrorService-TV");

        public delegate void OnMirrorStatusChanged(MirrorStatus status, MirrorError error);

        public event OnMirrorStatusChanged OnMirrorStatusChangedEvent;

        public delegate void OnMirrorQualityChanged(MirrorQuality mirrorQuality);

        public event OnMirrorQualityChanged OnMirrorQualityChangedEvent;

        public TargetInfo targetInfo { get; private set; }

        public MirrorClientInfo SelfClientInfo { get; private set; }

        public int MirrorDuration { get; set; } = 1;
        private MirrorSocketCore mirrorSocketCore;

        /// <summary>
        /// These hold the last reported state. ReportMirrorStatusChanged compares against them to
        /// suppress duplicate notifications.
        /// </summary>
        private volatile MirrorStatus mirrorStatus = MirrorStatus.Stopped;
        private volatile MirrorError mirrorError = MirrorError.Unknown;
        public bool NeedRate { get; private set; }

        private CaptureScreen captureScreen;

        /// <summary>
        /// Connection start in milliseconds. It stays 0 until the first Connected event, which
        /// prevents a duration from being logged for a session that never connected.
        /// </summary>
        private long lastConnectedTime;
        public MirrorService()
        {
            // The minimum frame rate depends on the selected rate. A selection of 30 gives a
            // minimum of 25, while 24 or less gives 0.
            SelfClientInfo = new MirrorClientInfo()
            {
                type = ClientType.PC,
                name = ConstantValues.MachineName,
                version = ConstantValues.AppVersion,
                language = ConstantValues.CurrentUILanguage,
                screen_width = ConstantValues.ScreenWidth,
                screen_height = ConstantValues.ScreenHeight,
                video_capabilities = new VideoCapabilities()
                {
                    format = "",
                    max_frame_rate = SettingManager.Instance.Data.SelectedFrameRate,
                    min_frame_rate = SettingManager.Instance.Data.SelectedFrameRate > 24 ? 25 : 0,
                    min_mirror_size = 0.25f,
                    max_mirror_size = 1f,
                    max_height = 4096,
                    max_width = 4096,
                    min_height = 540,
                    min_width = 360
                },
                expect_encode = false,
                expect_udp = false,
                not_support_codec = true,
                id = UserDataCollection.Instance.MachineGUID
            };

            mirrorSocketCore = new MirrorSocketCore();

            mirrorSocketCore.OnStateChangedEvent += OnSocketStatusChanged;

            captureScreen = new CaptureScreen();
            // Captured frames go directly to the socket core's send method; this class does not
            // buffer them.
            captureScreen.OnFrameReachedEvent += mirrorSocketCore.SendMirrorFrameData;
            
        }

        public void StartCaptureScreen()
        {
            ReportMirrorStatusChanged(MirrorStatus.Mirroring, MirrorError.Ok);
        }
        public void StopCaptureScreen()
        {
            captureScreen?.Stop();
        }
        public void RegisterMirrorListener(OnMirrorStatusChanged onMirrorStatusChanged, OnMirrorQualityChanged onMirrorQualityChanged)
        {
            OnMirrorStatusChangedEvent += onMirrorStatusChanged;
            OnMirrorQualityChangedEvent += onMirrorQualityChanged;
        }

        public void UnregisterMirrorListener(OnMirrorStatusChanged onMirrorStatusChanged, OnMirrorQualityChanged onMirrorQualityChanged)
        {
            OnMirrorStatusChangedEvent -= onMirrorStatusChanged;
            OnMirrorQualityChangedEvent -= onMirrorQualityChanged;
        }

        /// <summary>
        /// On Connected it starts the client-info exchange instead of reporting, because Mirroring
        /// is reported later by StartCaptureScreen. On Disconnected it stops capture and logs how
        /// long the session lasted.
        /// </summary>
        public void OnSocketStatusChanged(SocketStatus status, SocketError error)
        {
            if(status == SocketStatus.Connected)
            {
                mirrorSocketCore.SendMirrorRequest(new ExchangeClientInfoRequestProcessor());
                lastConnectedTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            }
            else if(status == SocketStatus.Disconnected)
            {
                // 连接断开了，需要通知captureScreen停止
                this.StopCaptureScreen();

                if (lastConnectedTime > 0)
                {
                    // For example, 125000 ms gives 125 s, which is logged as "2:5". Seconds are
                    // not zero-padded.
                    long mirroredSeconds = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - this.lastConnectedTime) / 1000; // 连接时长 s
                    long min = mirroredSeconds / 60;
                    _log.WriteLine($"Mirrored Time: {min}:{mirroredSeconds % 60}");
                }
            }

            // Nothing is reported once the socket core has stopped, so events that arrive after
            // StopMirror are ignored.
            if (mirrorSocketCore.IsRunning)
            {
                if (mirrorStatus == MirrorStatus.Mirroring &&
                    status == SocketStatus.Disconnected &&
                    error == SocketError.ServerClosed)
                {
                    // 屏幕镜像过程中，当服务端关闭时会导致客户端断开连接，此处需要屏蔽服务端退出情况
                    StopMirror(MirrorError.Ok);
                }
                else if (status != SocketStatus.Connected)
                {
                    // The cast relies on matching numbers. For example, Disconnected with
                    // ClientNetworkDown becomes MirrorStatus.Disconnected with
                    // MirrorError.ClientNetworkDown.
                    ReportMirrorStatusChanged((MirrorStatus)status, (MirrorError)error);
                }
            }
        }

        private void ReportMirrorStatusChanged(MirrorStatus status, MirrorError error)
        {
            // A report goes out when the status or error changed. NoPermission is reported even
            // when it repeats.
            if (error == MirrorError.NoPermission || status != mirrorStatus || error != mirrorError)
            {
                mirrorStatus = status;
                mirrorError = error;

                
                    switch (status)
                    {
                        case MirrorStatus.Connecting:
                            {
                                var clientName = targetInfo.DeviceName;
                                var message = "Connecting to " + clientName;
                            }
                            break;

                        case MirrorStatus.Mirroring:
                            {
                                var clientName = targetInfo.DeviceName;
                                var message = "MirrorStatus to " + clientName;
                            }
                            break;

                        case MirrorStatus.Disconnected:
                            {
                                var clientName = targetInfo.DeviceName;
                                var message = "Disconnected from " + clientName;
                            }
                            break;

                        case MirrorStatus.Stopped:
                            
                            break;
                    }
                
                OnMirrorStatusChangedEvent?.Invoke(status, error);
            }
        }

        private void ReportMirrorSizeChanged()
        {
            OnMirrorQualityChangedEvent?.Invoke(captureScreen.MirrorQuality);
        }

        /// <summary>
        /// This must run before StartMirror. Without a target, StartMirror only reports Stopped
        /// with Unknown.
        /// </summary>
        public void SetTargetInfo(TargetInfo targetInfo)
        {
            this.targetInfo = targetInfo;
            mirrorSocketCore.SetHost(targetInfo.Host, targetInfo.Port);
        }

        public MirrorQuality getMirrorQuality()
        {
            return captureScreen.MirrorQuality;
        }
        public void ResendMirrorFrameData(int frameIndex, int packageIndex)
        {
            mirrorSocketCore.ResendMirrorFrameData(frameIndex, packageIndex);
        }

        public void StartMirror()
        {
            if (targetInfo != null)
            {
                ReportMirrorStatusChanged(MirrorStatus.Connecting, MirrorError.Ok);
                mirrorSocketCore.Start();
            }
            else
            {
                ReportMirrorStatusChanged(MirrorStatus.Stopped, MirrorError.Unknown);

            }
        }

        public void StopMirror(MirrorError error = MirrorError.Ok, bool isStopByClick = false)
        {
            if(targetInfo != null)
            {
                // Records on the target whether the user initiated the stop, before teardown
                // begins.
                targetInfo.IsStopByClick = isStopByClick;
            }
            mirrorSocketCore.Stop(true);
            StopCaptureScreen();
            ReportMirrorStatusChanged(MirrorStatus.Stopped, error);
        }

        public bool IsStarted { get => mirrorSocketCore.IsRunning; }


        public MirrorStatus GetMirrorStatus { get => mirrorStatus; }

        public MirrorError GetMirrorError { get => mirrorError; }

        /// <summary>
        /// Does nothing unless the socket core is running.
        /// </summary>
        public void RetryToConnect()
        {
            if (mirrorSocketCore.IsRunning)
            {
                mirrorSocketCore.NotifyEvent();
            }
        }

        /// <summary>
        /// Needs targetInfo to be set. Capture starts at 24 fps, listeners get the current quality,
        /// and then the begin request is sent.
        /// </summary>
        public void PrepareCaptureScreen(MirrorClientInfo clientInfo)
        {
            targetInfo.ClientInfo = clientInfo;
            captureScreen.FrameRate = 24;
            captureScreen.CaptureScreenStartTime = DateTime.Now;
            captureScreen.Start();

            ReportMirrorSizeChanged();

            SendBeginRequest();
            GarroTra.Core.Remote.AnalyticsHelper.TrackEvent("PCToTV", "StartCaptureScreen", clientInfo.name, "0");

        }

        public void SetMirrorQuality(MirrorQuality quality)
        {
            // Nothing happens if the quality is unchanged. Otherwise capture is restarted at the
            // new quality, listeners get it and a new begin request is sent.
            if (captureScreen.MirrorQuality != quality)
            {
                captureScreen.IsPrepareCaptureScreen = false;
                StopCaptureScreen();
                captureScreen.MirrorQuality = quality;
                captureScreen.Start();

                ReportMirrorSizeChanged();
                SendBeginRequest();
            }
        }

        private void SendBeginRequest()
        {
            MirrorBeginRequestProcessor processor = captureScreen.GetMirrorBeginRequestProcessor();
            // The capturer may return no processor, in which case nothing is cleared or sent.
            if (processor != null)
            {
                mirrorSocketCore.ClearFrameData();
                mirrorSocketCore.SendMirrorRequest(processor);
            }
        }

        public void SendEndRequest()
        {
            MirrorEndRequestProcessor processor = new MirrorEndRequestProcessor();
            mirrorSocketCore.ClearFrameData();
            // Pending frame data is dropped before the end request, so no frames are sent after
            // it.
            mirrorSocketCore.SendMirrorEndRequest(processor);
        }
    }
}
