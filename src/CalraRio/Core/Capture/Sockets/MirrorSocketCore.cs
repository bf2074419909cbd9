/*
 * Manages the main mirror connection. A long-lived sender task connects to the receiver and sends
 * queued control requests, responses and video frame packages. Work reaches the task through a
 * request repository and a semaphore that wakes it. Incoming Feedback packages are matched by
 * request id to the sent request, whose OnResult then runs on a thread-pool task. Status changes
 * are stored and raised through OnStateChangedEvent. A Disconnected status ends the loop, so Start
 * must be called again to resume.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CalraRio.Core.Capture.Core;
using CalraRio.Core.Capture.Model;
using GarroTra.Core.Model;
using GarroTra.Utilities;


namespace CalraRio.Core.Capture.Sockets
{
    public class MirrorSocketCore
    {
        /// <summary>
        /// Volatile because callers, the socket thread and the sender task all read or write it
        /// without a shared lock.
        /// </summary>
        private volatile bool isRunning;
        private Task sendThread;

        public bool IsRunning => isRunning;
        RequestRepository requestRepository;

        /// <summary>
        /// Starts with no permits; each enqueue adds one, so the sender wakes once for every queued
        /// item instead of only once per burst.
        /// </summary>
        private Semaphore semaphore = new Semaphore(0, int.MaxValue);
        private Semaphore semaphoreForMirrorEnd = new Semaphore(0, int.MaxValue);
        private SocketHandler socketHandler = new SocketHandler();
        /// <summary>
        /// Longest idle wait in milliseconds, which bounds how long the loop goes without
        /// rechecking isRunning and the connection.
        /// </summary>
        private const int WAKE_INTERVAL = 5000;
        private const int RECONNECT_INTERVAL = 30 * 1000;
        private const int RESEND_INTERVAL = 5000;
        private volatile SocketStatus socketStatus = SocketStatus.Disconnected;
        private volatile string host;
        private volatile int port;
        private volatile SocketError socketError;

        private Log _log = new Log(nameof(MirrorSocketCore)+"--");

        public SocketStatus Status => socketStatus;
        public SocketError Error => socketError;
        private IPEndPoint address;

        public delegate void OnStateChanged(SocketStatus status, SocketError error);
        public event OnStateChanged OnStateChangedEvent;

        public MirrorSocketCore()
        {
            requestRepository = new RequestRepository(this);
          
            // Packages coming back from the receiver arrive here, on whatever thread the handler
            // raises them.
            socketHandler.PackageEntityReceivedEvent += OnPackageEntityReceived;
             socketHandler.SocketThread.OnStateChangedEvent += ReportStatus; ;

        }
     
        public void SendMirrorFrameData(MirrorFrameData data)
        {
            // New frames are queued only while connected; frames produced during a reconnect are
            // dropped.
            if (IsRunning && Status == SocketStatus.Connected)
            {
                requestRepository.AddFrameRequest(data);
                NotifyEvent();
                return;
            }
            _log.I("Mirror data request abandoned");
        }

        /// <summary>
        /// Queues a resend of one package of an earlier frame, given its frame and package index;
        /// like new frames, the resend is dropped when not connected.
        /// </summary>
        public void ResendMirrorFrameData(int frameIndex, int packageIndex)
        {
            if (IsRunning && Status == SocketStatus.Connected)
            {
                requestRepository.AddResendFrameRequest(frameIndex,packageIndex);
                NotifyEvent();
                return;
            }
            _log.WriteLine("Resend frame data request abandoned");
        }
      

        public void SendMirrorRequest(RequestProcessor request)
        {
            // Accepted whenever the loop runs, even while reconnecting, so the request waits in
            // the repository for the next connection.
            if (IsRunning )
            {
                requestRepository.AddRequest( request);
                NotifyEvent();
                return;
            }
            _log.WriteLine("Mirror request abandoned");
        }

        /// <summary>
        /// Sends at once on the caller's thread, outside the queue, so the end request does not
        /// wait behind queued work; it is dropped when the request is null or the socket is not
        /// connected, and a failed send is only logged.
        /// </summary>
        public void SendMirrorEndRequest(RequestProcessor request)
        {
            if (IsRunning && socketHandler.IsConnected&& request != null)
            {
                _log.WriteLine($"SendPackage  {request.PackageEntity}");
                if (socketHandler.SendPackage(request.PackageEntity))
                {
                    requestRepository.OnSendSuccessful();
                    _log.WriteLine("SendPackage successful");
                    return;
                }
                else
                {
                    _log.WriteLine("SendPackage failed");
                    return;
                }
            }
            _log.WriteLine("Mirror request abandoned");
        }

        /// <summary>
        /// Responses go to the repository through AddResponse and are gated only on the loop
        /// running, not on the connection.
        /// </summary>
        public void SendResponse(RequestProcessor request)
        {
            if (IsRunning  )
            {
                requestRepository.AddResponse(request);
                NotifyEvent();
            }
        }

        public void SetHost(string host,int port)
        {
            lock (this)
            {
                this.host = host;
                this.port = port;
            }
        }


        public void Start()
        {
            _log.I("Start");
            if (string.IsNullOrEmpty(host) || port <= 0 )
            {
                return;
            }
            lock (this)
            {
                // Stops any current loop and wakes it from an idle wait; if the old task outlives
                // the one-second wait, no new task is started.
                Stop();
                if (sendThread == null || sendThread.IsCompleted)
                {

                    isRunning = true;
                    sendThread = new Task(Sender, TaskCreationOptions.LongRunning);

                    sendThread.Start();
                }
            }
        }

        public void Stop(bool isRaiseEvent = true)
        {
            _log.I("Stop");
            lock (this)
            {
                if (sendThread != null && sendThread.IsCompleted == false)
                {
                    isRunning = false;
                    requestRepository.Clear();
                    socketHandler.Disconnect();
                    if(isRaiseEvent)
                        NotifyEvent();
                    // Waits at most one second; a task still running after that keeps sendThread
                    // incomplete, which blocks a new task in Start.
                    sendThread.Wait(TimeSpan.FromSeconds(1));
                }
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
            // Subscribers hear the change before isRunning is cleared, on the thread that reported
            // it.
            OnStateChangedEvent?.Invoke(status, error);
            if(status == SocketStatus.Disconnected)
            {
                isRunning = false;
            }
          
        }

        public void OnPackageEntityReceived(ToTargetBodyInfo entity)
        {
            _log.I($"OnPackageEntityReceived: {entity}");
            BodyTypes bodyType = entity.type;
            // Only Feedback packages are handled; every other body type is logged and ignored.
            switch (bodyType)
            {
                
                case BodyTypes.Feedback:
                    try
                    {
                        FeedbackInfo feedbackInfo = GoogleProtoBufHelper.DeserializeFromByte<FeedbackInfo>(entity.content);
                        byte[] requestId = feedbackInfo.request_id;
                        if (requestId != null && requestId.Length > 0)
                        {

                            _log.WriteLine("Get feedback from " + new Guid(requestId));
                            // The sent request is looked up and removed, so a second feedback with
                            // the same id finds nothing and is ignored.
                            RequestProcessor requestProcessor = requestRepository.GetAndRemoveSentRequestById(requestId);
                            if (requestProcessor != null)
                            {
                                // OnResult runs on the thread pool, so this handler returns
                                // without waiting for it even when it starts capture or stops the
                                // mirror.
                                Task.Run(() =>
                                {
                                    requestProcessor.OnResult(feedbackInfo);
                                });
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Content that fails to deserialize is logged by message and the package
                        // is dropped.
                        _log.WriteLine(ex.Message);
                    }
                    break;
                
                default:
                    _log.WriteLine(bodyType + "Not implemented!");
                    break;
            }
        }

        private void Sender()
        {
            while (IsRunning)
            {
                // Reconnect path: the host must answer the HTTP probe before a socket connect is
                // tried; an empty probe reports Disconnected and so ends the loop.
                if (!socketHandler.IsConnected)
                {
                    ReportStatus(SocketStatus.Connecting, SocketError.Ok);
                    (string localIP, int localPort, SocketError error) = GetAvailableLocalIP();

                    if (localIP != null)
                    {
                        if (socketHandler.Connect(localIP, port) == SocketStatus.Connected)
                        {
                            address = new IPEndPoint(IPAddress.Parse(localIP), port);
                        }

                    }
                    else
                    {
                        ReportStatus(SocketStatus.Disconnected, error);
                    }
                }


                if (socketHandler.IsConnected)
                {
                    // Control requests and responses go before frames; a frame is taken only when
                    // GetRequest returns nothing.
                    RequestProcessor requestProcessor = requestRepository.GetRequest();
                    if (requestProcessor != null)
                    {
                        _log.WriteLine($"SendPackage  {requestProcessor.PackageEntity}");
                        // The request waits for its reply from before it goes out, because the
                        // reply can arrive before SendPackage returns.
                        requestRepository.OnSendSuccessful();
                        if (socketHandler.SendPackage(requestProcessor.PackageEntity))
                        {
                            // The loop sleeps only when nothing else is queued.
                            if (!requestRepository.HasAvailableRequest())
                            {
                                WaitEvent(WAKE_INTERVAL);
                            }
                        }
                        else
                        {
                            // After a failed send the loop pauses up to five seconds; the request
                            // is sent again when its reply times out.
                            WaitEvent(WAKE_INTERVAL);
                        }

                        if (requestProcessor is MirrorEndRequestProcessor)
                        {
                            semaphoreForMirrorEnd.Release();
                        }
                    }
                    else
                    {
                        FrameDataRequestProcessor frameDataRequestProcessor = requestRepository.GetFrameRequest();
                        if (frameDataRequestProcessor != null)
                        {
                            _log.WriteLine($"Send Frame Package  {frameDataRequestProcessor.FrameIndex}");
                            // A failed frame send drops the connection, so the next pass goes
                            // through the reconnect path.
                            if (!socketHandler.SendPackage(frameDataRequestProcessor.PackageEntity))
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
                            _log.WriteLine($"No request");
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
        /// Waits for up to time milliseconds, or without limit when time is zero or less; an
        /// exception is logged so the sender loop keeps running.
        /// </summary>
        private void WaitEvent(int time)
        {
            try
            {
                if (time > 0)
                    semaphore.WaitOne(time);
                else
                    semaphore.WaitOne();
            }
            catch (Exception e)
            {
                _log.E(e);
            }
        }
        

        /// <summary>
        /// Returns the configured host and port when an HTTP read of that address gives a non-empty
        /// body, otherwise a null host; the error is Ok either way.
        /// </summary>
        private (string localIP, int localPort, SocketError error) GetAvailableLocalIP()
        {

            if (!string.IsNullOrEmpty(HttpDownloadHelper.Read($"http://{host}:{port}", false, 10000)))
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
