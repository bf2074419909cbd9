/*
 * Owns the connection to the mirror target and a single long-running sender task. Callers queue
 * control requests, responses and frame chunks in a RequestRepository and release a semaphore. The
 * sender loop connects when needed, sends one queued control request if there is one and otherwise
 * one frame chunk, and sleeps on the semaphore for up to five seconds when the queues look empty.
 * Feedback packages from SocketHandler are matched to sent requests by id, and their OnResult runs
 * on the thread pool. State from the socket thread and from the loop is published through
 * OnStateChangedEvent, and a Disconnected report ends the loop.
 */
using CalraRio.Core.Capture.Core;
using CalraRio.Core.Capture.Model;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace CalraRio.Core.Capture.Sockets
{
    public class MirrorSocketCore
    {
        /// <summary>
        /// Upper bound in milliseconds on each WaitEvent sleep in the sender loop.
        /// </summary>
        private const int WAKE_INTERVAL = 5000;
        private const int RECONNECT_INTERVAL = 30000;
        private const int RESEND_INTERVAL = 5000;

        private volatile bool isRunning;
        private Task sendThread;
        /// <summary>
        /// Counts NotifyEvent calls, and each release lets one WaitEvent return at once. Releases
        /// pile up while the sender is busy, so it loops without sleeping until they are used up.
        /// </summary>
        private Semaphore semaphore = new Semaphore(0, int.MaxValue);

        private RequestRepository requestRepository;
        private SocketHandler socketHandler = new SocketHandler();
        /// <summary>
        /// Written by ReportStatus from the socket thread or the sender loop and read from callers'
        /// threads, so it is volatile.
        /// </summary>
        private volatile SocketStatus socketStatus = SocketStatus.Disconnected;

        private volatile string host;
        private volatile int port;
        private volatile SocketError socketError;
        private Log _log = new Log("MirrorSocketCore--", false);
        private IPEndPoint address;

        public bool IsRunning => isRunning;

        public MirrorSocketCore()
        {
            requestRepository = new RequestRepository(this);
            socketHandler.PackageEntityReceivedEvent += OnPackageEntityReceived;
            socketHandler.SocketThread.OnStateChangedEvent += ReportStatus;
        }

        /// <summary>
        /// 发送镜像请求
        /// </summary>
        /// <param name="data"></param>
        public void SendMirrorFrameData(MirrorFrameData data)
        {
            // Frames are dropped unless the core is running and connected. Control requests, by
            // contrast, need only a running core.
            if (IsRunning && Status == SocketStatus.Connected)
            {
                requestRepository.AddFrameRequest(data);
                NotifyEvent();
            }
            else
            {
                _log.I("Mirror data request abandoned");
            }

        }
        /// <summary>
        /// 根据序号，重发帧信息
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="packageIndex"></param>
        public void ResendMirrorFrameData(int frameIndex, int packageIndex)
        {
            if (IsRunning && Status == SocketStatus.Connected)
            {
                // Queues a resend of one chunk of one frame, named by the same frame and package
                // indices that FrameDataRequestProcessor carries.
                requestRepository.AddResendFrameRequest(frameIndex, packageIndex);
                NotifyEvent();
            }
            else
            {
                _log.WriteLine("Resend frame data request abandoned");
            }
        }

        public void SendMirrorRequest(RequestProcessor request)
        {
            // Control requests can be queued while still connecting; they wait in the repository
            // until the loop has a connection.
            if (IsRunning)
            {
                requestRepository.AddRequest(request);
                NotifyEvent();
            }
            else
            {
                _log.WriteLine("Mirror request abandoned");
            }
        }

        public void SendResponse(RequestProcessor request)
        {
            if (IsRunning)
            {
                requestRepository.AddResponse(request);
                NotifyEvent();
            }
        }

        public delegate void OnStateChanged(SocketStatus status, SocketError error);

        public event OnStateChanged OnStateChangedEvent;

        public SocketStatus Status => socketStatus;

        public SocketError Error => socketError;

        /// <summary>
        /// 程序启动
        /// </summary>
        public void Start()
        {
            _log.I("Start");
            // Without a host and a positive port, Start does nothing and reports no status.
            if (!String.IsNullOrEmpty(host) && port > 0)
            {
                lock (this)
                {
                    // Stop first halts any running sender and waits for it, so at most one sender
                    // task exists. The lock keeps Start, Stop and SetHost from interleaving.
                    Stop();
                    if (sendThread == null || sendThread.IsCompleted)
                    {
                        isRunning = true;
                        // LongRunning hints that the blocking loop should get its own thread
                        // instead of holding a thread-pool worker.
                        sendThread = new Task(Sender, TaskCreationOptions.LongRunning);
                        sendThread.Start();
                    }
                }
            }
        }
        /// <summary>
        /// 程序中止
        /// </summary>
        /// <param name="isRaiseEvent"></param>
        public void Stop(bool isRaiseEvent = true)
        {
            _log.I("Stop");
            lock (this)
            {
                // Acts only while a sender task is alive. Once the loop has ended after a
                // Disconnected report, Stop returns without clearing the queue or disconnecting.
                if (sendThread != null && !sendThread.IsCompleted)
                {
                    isRunning = false;
                    requestRepository.Clear();
                    socketHandler.Disconnect();
                    // Releasing the semaphore wakes the loop from WaitEvent so it sees isRunning
                    // as false. Without this release, the loop may sleep out its current wait of
                    // up to five seconds before Wait returns.
                    if (isRaiseEvent)
                        NotifyEvent();
                    sendThread.Wait();
                }
            }
        }

        public void SetHost(string host, int port)
        {
            lock (this)
            {
                this.host = host;
                this.port = port;
            }
        }

        public void ClearFrameData()
        {
            _log.I("ClearFrameData");
            requestRepository.ClearFrameData();
        }

        public void Disconnect()
        {
            _log.I("Disconnect");
            socketHandler.Disconnect();
        }

        public void ReportStatus(SocketStatus status, SocketError error)
        {
            _log.I($"ReportStatus:{status} {error}");
            socketStatus = status;
            socketError = error;
            OnStateChangedEvent?.Invoke(status, error);
            // isRunning is cleared only after listeners run, so handlers still see IsRunning as
            // true. The sender loop then exits at its next check.
            if (status == SocketStatus.Disconnected)
                isRunning = false;
        }

        public void OnPackageEntityReceived(ToTargetBodyInfo entity)
        {
            _log.I($"OnPackageEntityReceived: {entity}");
            switch (entity.type)
            {
                case BodyTypes.Feedback:
                    {
                        try
                        {
                            FeedbackInfo feedback = GoogleProtoBufHelper.DeserializeFromByte<FeedbackInfo>(entity.content);
                            byte[] id = feedback.request_id;
                            // Feedback with a null or empty request id cannot be matched and is
                            // skipped.
                            if (id != null && id.Length > 0)
                            {
                                _log.WriteLine("Get feedback from " + (new Guid(id)).ToString());
                                RequestProcessor request = requestRepository.GetAndRemoveSentRequestById(id);
                                if (request != null)
                                {
                                    // OnResult runs on the thread pool, so handlers such as
                                    // StopMirror or PrepareCaptureScreen do not run on the thread
                                    // that delivers packages.
                                    Task.Run(() => { request.OnResult(feedback); });
                                }

                            }
                        }
                        catch (Exception e)
                        {
                            _log.WriteLine(e.Message);
                        }
                        break;
                    }

                // Only Feedback bodies are handled; any other type is logged and dropped.
                default:
                    _log.WriteLine(entity.type + "Not implemented!");
                    break;
            }
        }

        private void Sender()
        {
            while (IsRunning)
            {
                // Each pass reconnects first if needed. It reports Connecting, probes the target
                // over HTTP, and on success opens the socket to that host and port.
                if (!socketHandler.IsConnected)
                {
                    ReportStatus(SocketStatus.Connecting, SocketError.Ok);
                    (string localIp, int localPort, SocketError error) available = GetAvailableLocalIP();

                    if (available.localIp != null)
                    {
                        SocketStatus status = socketHandler.Connect(available.localIp, port);
                        if (status == SocketStatus.Connected)
                        {
                            address = new IPEndPoint(IPAddress.Parse(available.localIp), port);
                        }
                    }
                    else
                    {
                        // A failed probe reports Disconnected with SocketError.Ok, which clears
                        // isRunning and ends the loop.
                        ReportStatus(SocketStatus.Disconnected, available.error);
                    }
                }
                if (socketHandler.IsConnected)
                {
                    RequestProcessor request;
                    // Control requests and responses take priority: a frame chunk is sent only in
                    // a pass where no control request is waiting.
                    request = requestRepository.GetRequest();
                    if (request != null)
                    {
                        _log.WriteLine($"SendPackage  {request.PackageEntity}");
                        // A failed control send only waits and keeps the connection. A failed
                        // frame send below disconnects, so the next pass reconnects.
                        if (socketHandler.SendPackage(request.PackageEntity))
                        {
                            requestRepository.OnSendSuccessful();
                            if (!requestRepository.HasAvailableRequest())
                            {
                                WaitEvent(WAKE_INTERVAL);

                            }
                        }
                        else
                        {
                            WaitEvent(WAKE_INTERVAL);
                        }

                    }
                    else
                    {
                        FrameDataRequestProcessor frame;
                        frame = requestRepository.GetFrameRequest();
                        if (frame != null)
                        {
                            _log.WriteLine($"Send Frame Package  {frame.FrameIndex}");
                            if (!socketHandler.SendPackage(frame.PackageEntity))
                            {
                                Disconnect();
                                _log.WriteLine("Send TCP failed");
                            }
                            if (!requestRepository.HasAvailableRequest())
                            {
                                WaitEvent(WAKE_INTERVAL);
                            }
                        }
                        else
                        {
                            _log.WriteLine("No request");
                            // With nothing queued, the loop sleeps until NotifyEvent is called or
                            // five seconds pass, then checks the connection again.
                            WaitEvent(WAKE_INTERVAL);
                        }
                    }
                }
            }
        }


        public void NotifyEvent()
        {
            semaphore.Release();
        }

        /// <summary>
        /// A time of zero or less waits without limit, but every call in this class passes
        /// WAKE_INTERVAL.
        /// </summary>
        private void WaitEvent(int time)
        {
            try
            {
                if (time > 0)
                {
                    semaphore.WaitOne(time);
                }
                else
                {
                    semaphore.WaitOne();
                }
            }
            catch (Exception e)
            {
                _log.E(e);
            }
        }




        private (string, int, SocketError) GetAvailableLocalIP()
        {
            if (!string.IsNullOrEmpty(GarroTra.Utilities.HttpDownloadHelper.Read($"http://{host}:{port}", false, 10000)))
            {
                return (host, port, SocketError.Ok);
            }
            else
            {
                return (null, 0, SocketError.Ok);
            }
        }
    }
}
