/*
 * Drives a screen-mirroring session from this PC to a target. StartMirror starts MirrorSocketCore,
 * and its Connected report triggers a client-info exchange. The exchange result calls
 * PrepareCaptureScreen, which starts CaptureScreen and sends a begin request. A successful reply
 * to that request calls StartCaptureScreen, which marks the session as Mirroring. Captured frames
 * go straight from CaptureScreen's OnFrameReachedEvent into the socket core's frame queue. Socket
 * state changes are converted to MirrorStatus and MirrorError and passed to registered listeners,
 * filtered against the two volatile fields. SetTargetInfo must run before StartMirror, because it
 * supplies the host and port.
 */
using CalraRio.Core.Capture.Model;
using CalraRio.Core.Capture.Sockets;
using CalraRio.Core.Mirror;
using GarroTra;
using GarroTra.Core;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using System;

namespace CalraRio.Core.Capture.Core
{

    public class MirrorService
    {
        public event OnMirrorStatusChanged OnMirrorStatusChangedEvent;

        public event OnMirrorQualityChanged OnMirrorQualityChangedEvent;

        private MirrorSocketCore mirrorSocketCore;

        /// <summary>
        /// Holds the last status reported to listeners. It is volatile because socket callbacks and
        /// request results, which run on the thread pool, update it from other threads.
        /// </summary>
        private volatile MirrorStatus mirrorStatus = MirrorStatus.Stopped;

        private volatile MirrorError mirrorError = MirrorError.Ok;

        private TargetInfo _TargetInfo;

        public int MirrorDuration { get; set; } = 1;

        private Log _log = new Log("MirrorService-TV");
        private CaptureScreen captureScreen;
        /// <summary>
        /// Holds the connect time in milliseconds of DateTime.Now. It stays zero until the first
        /// connection, and while it is zero no mirrored-time line is logged.
        /// </summary>
        private long lastConnectedTime = 0;

        public TargetInfo targetInfo => _TargetInfo;

        public MirrorClientInfo SelfClientInfo { get; private set; }

        public bool NeedRate
        {
            get;
            private set;
        }
        public MirrorService()
        {
            // The advertised minimum frame rate is 25 when the selected rate exceeds 24 and 0
            // otherwise, so a selection of 30 gives 25 and one of 24 gives 0. The flags declare no
            // encoding, no UDP and no codec support.
            SelfClientInfo = new MirrorClientInfo
            {
                type = ClientType.PC,
                name = ConstantValues.MachineName,
                version = ConstantValues.AppVersion,
                language = ConstantValues.CurrentUILanguage,
                screen_width = ConstantValues.ScreenWidth,
                screen_height = ConstantValues.ScreenHeight,
                video_capabilities = new VideoCapabilities
                {
                    format = "",
                    max_frame_rate = GarroTra.Core.Data.SettingManager.Instance.Data.SelectedFrameRate,
                    min_frame_rate = GarroTra.Core.Data.SettingManager.Instance.Data.SelectedFrameRate > 24 ? 25 : 0,
                    min_mirror_size = 0.25F,
                    max_mirror_size = 1F,
                    max_height = 4096,
                    max_width = 4096,
                    min_height = 540,
                    min_width = 360
                },
                expect_encode = false,
                expect_udp = false,
                not_support_codec = true,
                id = ConfigManager.Instance.SelfClientInfo.unique_id,
            };

            mirrorSocketCore = new MirrorSocketCore();
            mirrorSocketCore.OnStateChangedEvent += OnSocketStatusChanged;
            captureScreen = new CaptureScreen();
            // Every captured frame goes directly to SendMirrorFrameData, which drops frames unless
            // the core is running and connected.
            captureScreen.OnFrameReachedEvent += mirrorSocketCore.SendMirrorFrameData;
        }


        /// <summary>
        /// Only reports Mirroring, because capture was already started by PrepareCaptureScreen.
        /// This runs when the target accepts the begin request.
        /// </summary>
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

        public void OnSocketStatusChanged(SocketStatus status, SocketError error)
        {
            // Each new connection begins with the client-info exchange, and its result drives the
            // rest of the setup.
            if (status == SocketStatus.Connected)
            {
                mirrorSocketCore.SendMirrorRequest(new ExchangeClientInfoRequestProcessor());
                lastConnectedTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            }
            else if(status == SocketStatus.Disconnected)
            {
                StopCaptureScreen();
                if (lastConnectedTime > 0)
                {
                    // Counts whole seconds since the connection and logs them as minutes:seconds
                    // without padding, so 125 seconds prints 2:5.
                    int duration = (int)((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - lastConnectedTime) / 1000);
                    int min = duration / 60;
                    _log.WriteLine($"Mirrored Time: {min}:{duration % 60}");
                }
            }
            // IsRunning is still true during a Disconnected report, because ReportStatus clears it
            // only after raising the event. Disconnects therefore do reach this block.
            if (mirrorSocketCore.IsRunning)
            {
                // A server-side close while mirroring ends the session through StopMirror, which
                // reports Stopped instead of the raw socket state.
                if (mirrorStatus == MirrorStatus.Mirroring && status == SocketStatus.Disconnected && error == SocketError.ServerClosed)
                {
                    StopMirror();
                    return;
                }
                // Connected is not forwarded; the Mirroring status comes later from
                // StartCaptureScreen. The casts rely on SocketStatus and SocketError having the
                // same numeric values as the mirror enums.
                if (status != SocketStatus.Connected)
                {
                    ReportMirrorStatusChanged((MirrorStatus)status, (MirrorError)error);
                }
            }
        }

        private void ReportMirrorStatusChanged(MirrorStatus status, MirrorError error)
        {
            // Listeners hear only changes in status or error, except NoPermission, which is
            // reported every time even when repeated.
            if (error == MirrorError.NoPermission || status != mirrorStatus || error != mirrorError)
            {
                mirrorStatus = status;
                mirrorError = error;
                OnMirrorStatusChangedEvent?.Invoke(status, error);
            }
        }

        private void ReportMirrorSizeChanged()
        {
            OnMirrorQualityChangedEvent?.Invoke(captureScreen.MirrorQuality);
        }

        /// <summary>
        /// 设置投射设备信息
        /// </summary>
        /// <param name="targetInfo"></param>
        public void SetTargetInfo(TargetInfo targetInfo)
        {
            // Stores the target for PrepareCaptureScreen and hands its host and port to the socket
            // core, which reads them whenever it next connects.
            _TargetInfo = targetInfo;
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
            // Without a target there is no host, so the request fails at once with Stopped and
            // Unknown, and the socket is not started.
            if (targetInfo == null)
            {
                ReportMirrorStatusChanged(MirrorStatus.Stopped, MirrorError.Unknown);
                return;
            }
            else
            {
                ReportMirrorStatusChanged(MirrorStatus.Connecting, MirrorError.Ok);
                mirrorSocketCore.Start();
            }
        }

        public void StopMirror(MirrorError error = MirrorError.Ok)
        {
            // Stop(true) wakes the sender thread and waits for it to finish before capture is
            // stopped and Stopped is reported.
            mirrorSocketCore.Stop(true);
            StopCaptureScreen();
            ReportMirrorStatusChanged(MirrorStatus.Stopped, error);
        }

        public bool IsStarted => this.mirrorSocketCore.IsRunning;

        public MirrorStatus GetMirrorStatus => mirrorStatus;
        public MirrorError GetMirrorError => mirrorError;

        /// <summary>
        /// Releases the semaphore so a sender sleeping in WaitEvent wakes now instead of after up
        /// to five seconds. Does nothing when the core is not running.
        /// </summary>
        public void RetryToConnect()
        {
            if (mirrorSocketCore.IsRunning)
            {
                mirrorSocketCore.NotifyEvent();
            }
        }

        #region Capture Screen
        public void PrepareCaptureScreen(MirrorClientInfo clientInfo)
        {
            // Needs SetTargetInfo to have run first, because _TargetInfo is dereferenced here.
            _TargetInfo.ClientInfo = clientInfo;

            // Capture runs at a fixed 24 frames per second here, whatever frame rate was
            // advertised in SelfClientInfo.
            captureScreen.FrameRate = 24;
            captureScreen.Start();

            ReportMirrorSizeChanged();
            // SendBeginRequest asks the capture for its begin request, so capture is started
            // before it.
            SendBeginRequest();

            AnalyticsHelper.TrackEvent("PCToTV", "StartCaptureScreen", clientInfo.name, "0");
        }

        /// <summary>
        /// Changing quality restarts capture, reports the new quality to listeners and announces a
        /// new begin request, since size settings are part of it.
        /// </summary>
        public void SetMirrorQuality(MirrorQuality quality)
        {
            if (captureScreen.MirrorQuality != quality)
            {
                StopCaptureScreen();
                captureScreen.MirrorQuality = quality;
                captureScreen.Start();
                ReportMirrorSizeChanged();
                SendBeginRequest();
            }
        }

        private void SendBeginRequest()
        {
            // A null request means nothing is announced: queued frames are not cleared and nothing
            // is sent.
            MirrorBeginRequestProcessor request = captureScreen.GetMirrorBeginRequestProcessor();
            if (request != null)
            {
                // Frames queued before the new begin request are dropped, so none of them are sent
                // after it.
                mirrorSocketCore.ClearFrameData();
                mirrorSocketCore.SendMirrorRequest(request);
            }
        }

        public void SendEndRequest()
        {
            MirrorEndRequestProcessor request = new MirrorEndRequestProcessor();
            // Queued frames are cleared before the end request, so none of them follow it.
            mirrorSocketCore.ClearFrameData();
            mirrorSocketCore.SendMirrorRequest(request);
        }
        #endregion

        public delegate void OnMirrorQualityChanged(MirrorQuality mirrorQuality);

        public delegate void OnMirrorStatusChanged(MirrorStatus status, MirrorError error);
    }
}
