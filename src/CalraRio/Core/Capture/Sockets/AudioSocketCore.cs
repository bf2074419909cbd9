/*
 * Runs one long-lived sender task that connects to the audio receiver and drains a request
 * repository over a socket. Callers queue control requests or audio packets and release a
 * semaphore to wake the task. Each pass sends a pending control request first, otherwise one audio
 * packet, and sleeps up to five seconds when nothing is left. Host and port must be set before
 * Start. A Disconnected status clears the running flag so the loop ends. Stop clears the queue,
 * drops the connection and waits briefly for the task.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CalraRio.Core.Capture.Core;

using GarroTra.Core.Model;
using GarroTra.Utilities;


namespace CalraRio.Core.Capture.Sockets
{
    public class AudioSocketCore
    {
        /// <summary>
        /// Volatile because Start, Stop and status reports write it from other threads while the
        /// sender task reads it on every pass.
        /// </summary>
        private volatile bool isRunning;
        private Task sendThread;

        public bool IsRunning => isRunning;
        AudioRequestRepository requestRepository;

        /// <summary>
        /// Counting semaphore that starts at zero with no practical maximum: each NotifyEvent adds
        /// one permit, so three queued items let the sender pass three waits without sleeping.
        /// </summary>
        private Semaphore semaphore = new Semaphore(0, int.MaxValue);
        private Semaphore semaphoreForMirrorEnd = new Semaphore(0, int.MaxValue);
        private SocketHandler socketHandler = new SocketHandler();
        /// <summary>
        /// Upper bound in milliseconds for each idle wait, so the loop rechecks IsRunning and the
        /// connection at least every five seconds even without a notification.
        /// </summary>
        private const int WAKE_INTERVAL = 5000;
        private const int RECONNECT_INTERVAL = 30 * 1000;
        private const int RESEND_INTERVAL = 5000;
        private volatile SocketStatus socketStatus = SocketStatus.Disconnected;
        private volatile string host;
        private volatile int port;
        private volatile SocketError socketError;

        private Log _log = new Log(typeof(AudioSocketCore).Name,true);

        public SocketStatus Status => socketStatus;
        public SocketError Error => socketError;
        private IPEndPoint address;

        public delegate void OnStateChanged(SocketStatus status, SocketError error);
        public event OnStateChanged OnStateChangedEvent;

        public AudioSocketCore()
        {
            requestRepository = new AudioRequestRepository(this);
            // Status changes from the socket thread go to ReportStatus, which stores them and
            // stops the loop on Disconnected.
            socketHandler.SocketThread.OnStateChangedEvent += ReportStatus;

        }

        public void SendMirrorFrameData(AudioDataRequestProcessor data)
        {
            // Audio packets are accepted only while connected, so packets produced during a
            // reconnect are dropped instead of queued.
            if (IsRunning && Status == SocketStatus.Connected)
            {
                requestRepository.AddFrameRequest(data);
                NotifyEvent();
                return;
            }
            _log.I("Mirror data request abandoned");
        }

        public void SendMirrorRequest(RequestProcessor request)
        {
            // Control requests only need a running loop, not a live connection; they wait in the
            // repository until a connection is up.
            if (IsRunning)
            {
                requestRepository.AddRequest(request);
                NotifyEvent();
                return;
            }
            _log.WriteLine("Mirror request abandoned");
        }

        public void SetHost(string host, int port)
        {
            // Host and port are written together under the instance lock that Start and Stop also
            // take.
            lock (this)
            {
                this.host = host;
                this.port = port;
            }
        }


        public void Start()
        {
            _log.I("AudioSocketCore Start");
            // With no host or a port of zero or less, Start returns at once and any running loop
            // is left as it is.
            if (string.IsNullOrEmpty(host) || port <= 0 )
            {
                return;
            }
            lock (this)
            {
                // Stops the current loop first and wakes it from an idle wait; Stop waits at most
                // one second, so if the old task is still running the check below fails and no
                // second task is started.
                Stop();
                if (sendThread == null || sendThread.IsCompleted)
                {

                    isRunning = true;
                    // LongRunning asks for a dedicated thread, since Sender blocks on the socket
                    // and the semaphore for the whole session.
                    sendThread = new Task(Sender, TaskCreationOptions.LongRunning);

                    sendThread.Start();
                }
            }
        }

        public void Stop(bool isRaiseEvent = true)
        {
            _log.I("AudioSocketCore Stop");
            lock (this)
            {
                if (sendThread != null && sendThread.IsCompleted == false)
                {
                    isRunning = false;
                    requestRepository.Clear();
                    socketHandler.Disconnect();
                    // Releasing the semaphore cuts an idle wait short, so the loop can see
                    // isRunning false within the one-second Wait.
                    if(isRaiseEvent)
                        NotifyEvent();
                    sendThread.Wait(TimeSpan.FromSeconds(1));
                }
            }
        }

        public void ClearFrameData()
        {
            _log.I("AudioSocketCore ClearFrameData");
            requestRepository.ClearFrameData();
        }
        public void Disconnect()
        {
            _log.I("AudioSocketCore Disconnect");
            socketHandler.Disconnect();
        }
        public void ReportStatus(SocketStatus status, SocketError error)
        {
            _log.I($"AudioSocketCore ReportStatus:{status} {error}");
            socketStatus = status;
            socketError = error;
            // Clearing isRunning makes Sender exit after its current pass, so after a disconnect
            // the core needs another Start.
            if(status == SocketStatus.Disconnected)
            {
                isRunning = false;
            }
          
        }

        private void Sender()
        {
            while (IsRunning)
            {
                // Reconnect path: the host is probed over HTTP first, and only a non-empty
                // response leads to a socket connect on the same port; an empty response reports
                // Disconnected, which also ends the loop.
                if (!socketHandler.IsConnected)
                {
                    ReportStatus(SocketStatus.Connecting, SocketError.Ok);
                    (string localIP, int localPort, SocketError error) = GetAvailableLocalIP();

                    if (localIP != null)
                    {
                        if (socketHandler.ConnectAudio(localIP, port) == SocketStatus.Connected)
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
                    // Control requests take priority: an audio packet is sent only when GetRequest
                    // returns nothing.
                    RequestProcessor requestProcessor = requestRepository.GetRequest();
                    if (requestProcessor != null)
                    {
                        _log.WriteLine($"AudioSocketCore SendPackage  {requestProcessor.PackageEntity}");
                        if (socketHandler.SendPackage(requestProcessor.PackageEntity))
                        {
                            // The repository hears of a send only when it succeeds, and the loop
                            // waits only when nothing else is queued, so a backlog goes out back
                            // to back.
                            requestRepository.OnSendSuccessful();
                            if (!requestRepository.HasAvailableRequest())
                            {
                                WaitEvent(WAKE_INTERVAL);
                            }
                        }
                        else
                        {
                            // On a failed control send OnSendSuccessful is not called, and the
                            // loop pauses up to five seconds before its next pass.
                            WaitEvent(WAKE_INTERVAL);
                        }

                        if (requestProcessor is MirrorEndRequestProcessor)
                        {
                            semaphoreForMirrorEnd.Release();
                        }
                    }
                    else
                    {
                        AudioDataRequestProcessor frameDataRequestProcessor = requestRepository.GetFrameRequest();
                        if (frameDataRequestProcessor != null)
                        {
                            // A failed audio send drops the connection, so the next pass takes the
                            // reconnect path.
                            if (!socketHandler.SendPackage(frameDataRequestProcessor.PackageEntity))
                            {
                                Disconnect();
                                _log.W("AudioSocketCore Send TCP failed");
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
        /// Waits for up to time milliseconds, or without limit when time is zero or less; a timeout
        /// just returns, and an exception is logged instead of ending the loop.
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
        /// body, and a null host otherwise; the error is Ok in both cases.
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
