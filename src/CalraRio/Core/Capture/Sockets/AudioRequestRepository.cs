/*
 * Queues control requests and audio frames for one socket core, and tracks control requests from
 * the time they are queued until they are sent, answered or timed out. AddRequest stores a request
 * with a millisecond timestamp and starts a single timeout chain. GetRequest hands out the first
 * pending entry, and OnSendSuccessful then moves that entry to the sent map when an answer is
 * expected. TimeOut fails expired requests and passes any retry request they return back to the
 * socket core. Audio frames use a separate concurrent FIFO that bypasses the lock.
 */
using CalraRio.Core.Capture.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace CalraRio.Core.Capture.Sockets
{
    public class AudioRequestRepository
    {
        readonly GarroTra.Utilities.Log _log = new GarroTra.Utilities.Log("RequestRepository", false);
        /// <summary>
        /// Age in milliseconds after which a pending or sent request counts as failed; a request
        /// stored at 1000 expires at the first check made at or after 7000.
        /// </summary>
        private const int TIME_OUT = 1000 * 6;
        private const int FRAME_REQUEST_TIME_OUT = 100;
        private const int MAX_WAIT_FRAMES = 60;
        /// <summary>
        /// Key for the next request; it only grows, except that Clear resets it to 0.
        /// </summary>
        private int requestIndex = 0;
        /// <summary>
        /// Snapshot of the entry last returned by GetRequest, kept so OnSendSuccessful can confirm
        /// the same entry is still first in the map.
        /// </summary>
        KeyValuePair<int, (long, RequestProcessor)>? SendingRequest = null;
        private Dictionary<int, (long, RequestProcessor)> RequestMap = new Dictionary<int, (long, RequestProcessor)>();
        private Dictionary<int, (long, RequestProcessor)> SentRequestMap = new Dictionary<int, (long, RequestProcessor)>();
        private ConcurrentQueue<(long, AudioDataRequestProcessor)> frameRequestQueue = new ConcurrentQueue<(long, AudioDataRequestProcessor)>();
        /// <summary>
        /// 1 while a delayed TimeOut is scheduled or running, so only one timer chain exists at a
        /// time.
        /// </summary>
        private volatile int posted = 0;
        /// <summary>
        /// Milliseconds since 1970; only differences between these values are used.
        /// </summary>
        public static long currentTimeMillis() { return (DateTime.Now.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks) / TimeSpan.TicksPerMillisecond; }
        private AudioSocketCore audioSocketCore = null;

        public AudioRequestRepository(AudioSocketCore socketCore)
        {
            audioSocketCore = socketCore;
        }

        /// <summary>
        /// Runs on a pool thread under the instance lock, and reschedules itself until no unexpired
        /// request is left.
        /// </summary>
        private void TimeOut()
        {
            lock (this)
            {
                long curTimeInMillis = currentTimeMillis();
                List<int> removeIds = new List<int>();
                long nextCheckDelay = 0;
                // Sent entries are merged first, so on a shared key the sent entry's timestamp is
                // the one checked.
                Dictionary<int, (long, RequestProcessor)> requestMap = new Dictionary<int, (long, RequestProcessor)>();
                foreach (var item in SentRequestMap)
                {
                    if (!requestMap.ContainsKey(item.Key))
                    {
                        requestMap.Add(item.Key, item.Value);
                    }
                }
                foreach (var item in RequestMap)
                {
                    if (!requestMap.ContainsKey(item.Key))
                    {
                        requestMap.Add(item.Key, item.Value);
                    }
                }
                if (requestMap.Any())
                {
                    foreach (var item in requestMap)
                    {
                        // The scan stops at the first unexpired entry and treats every entry after
                        // it as younger; for a request stored at 1000 and checked at 5000, the
                        // next check waits 1000 + 6000 - 5000 = 2000 ms.
                        if (curTimeInMillis - item.Value.Item1 >= TIME_OUT)
                        {
                            removeIds.Add(item.Key);
                        }
                        else
                        {
                            nextCheckDelay = item.Value.Item1 + TIME_OUT - curTimeInMillis;
                            break;
                        }
                    }
                }

                if (removeIds.Any())
                {
                    foreach (int id in removeIds)
                    {
                        RequestProcessor timeoutRequest;
                        SocketError socketError;
                        // A request never sent fails as ClientNetworkDown, while one sent and
                        // still unanswered fails as ServerNetworkDown.
                        if (RequestMap.ContainsKey(id))
                        {
                            socketError = SocketError.ClientNetworkDown;
                            timeoutRequest = RequestMap[id].Item2;
                            RequestMap.Remove(id);
                        }
                        else
                        {
                            socketError = SocketError.ServerNetworkDown;
                            timeoutRequest = SentRequestMap[id].Item2;
                            SentRequestMap.Remove(id);
                        }
                        if (timeoutRequest != null && timeoutRequest.NeedResponse)
                        {
                            // OnFailed runs outside the lock on the thread pool, and a non-null
                            // result is sent again as a new request.
                            ThreadPool.QueueUserWorkItem(obj =>
                            {
                                var request = timeoutRequest.OnFailed(socketError);
                                if (request != null && audioSocketCore != null)
                                {
                                    audioSocketCore.SendMirrorRequest(request);
                                }
                            });
                        }
                    }
                }

                if (nextCheckDelay > 0)
                {
                    Task.Run(async () =>
                    {
                        await Task.Delay((int)nextCheckDelay);
                        TimeOut();
                    });
                }
                else
                {
                    // Nothing left to wait for, so the next AddRequest may start a new chain.
                    posted = 0;
                }
            }
        }

        private void StartToCheckTimeout()
        {
            // Exchange returns the old flag, so only the caller that flips it from 0 to 1
            // schedules the first check.
            if (Interlocked.Exchange(ref posted, 1) == 0)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(TIME_OUT);
                    TimeOut();
                });
            }
        }

        public void AddRequest(RequestProcessor request)
        {
            lock (this)
            {
                RequestMap.Add(requestIndex++, (currentTimeMillis(), request));
                StartToCheckTimeout();
            }
        }

        /// <summary>
        /// The entry stays in RequestMap until OnSendSuccessful removes it, so calling this again
        /// before then returns the same request.
        /// </summary>
        public RequestProcessor GetRequest()
        {
            lock (this)
            {
                SendingRequest = null;
                if (RequestMap.Any())
                {
                    SendingRequest = RequestMap.FirstOrDefault();
                }
                return SendingRequest?.Value.Item2;
            }
        }

        public void AddFrameRequest(AudioDataRequestProcessor frameRequest)
        {
            _log.I($"Enqueue{frameRequest.FrameIndex}");
            // Past 60 waiting frames this only logs; the frame is still enqueued.
            if (frameRequestQueue.Count > MAX_WAIT_FRAMES)
            {
                _log.I("too much frames, remove one firstly");
            }
            frameRequestQueue.Enqueue((currentTimeMillis(), frameRequest));
        }

        /// <summary>
        /// Lock-free; it returns the oldest frame, and the age is computed only for the log.
        /// </summary>
        public AudioDataRequestProcessor GetFrameRequest()
        {
            _log.I($"frameRequestQueue :{frameRequestQueue.Count}");
            if (frameRequestQueue.Any())
            {
                long curTimeInMillis = currentTimeMillis();
                // The loop always returns on its first pass, so at most one frame is dequeued per
                // call.
                while (frameRequestQueue.Any())
                {
                    frameRequestQueue.TryPeek(out (long, AudioDataRequestProcessor) framePair);
                    var processor = framePair.Item2;

                    var timeout = curTimeInMillis - framePair.Item1;
                    _log.I($"{processor.FrameIndex}  timeout:{timeout}");
                    // The dequeued item is not used; the processor returned is the one read by
                    // TryPeek just before.
                    frameRequestQueue.TryDequeue(out var removePair);
                    _log.I($"GetFrameRequest:{processor.FrameIndex}");
                    return processor;
                }
            }
            _log.I($"GetFrameRequest:null");
            return null;
        }

        public bool HasAvailableRequest()
        {
            lock (this)
            {
                return RequestMap.Any() || frameRequestQueue.Any();
            }
        }

        /// <summary>
        /// Every sent request is asked whether the answer id matches; when several match, the last
        /// one found is removed and returned, otherwise null.
        /// </summary>
        public RequestProcessor GetAndRemoveSentRequestById(byte[] id)
        {
            lock (this)
            {
                KeyValuePair<int, (long, RequestProcessor)>? finds = null;
                foreach (var item in SentRequestMap)
                {
                    if (item.Value.Item2.IsCorrespondingResponse(id))
                    {
                        finds = item;
                    }
                }
                if (finds.HasValue)
                {
                    SentRequestMap.Remove(finds.Value.Key);
                    return finds.Value.Value.Item2;
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike TimeOut, OnFailed runs synchronously under the lock here, and any retry request
        /// it returns is ignored.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                if (RequestMap.Any())
                {
                    foreach (var item in RequestMap)
                    {
                        if (item.Value.Item2.NeedResponse)
                        {
                            item.Value.Item2.OnFailed(SocketError.ClientNetworkDown);
                        }
                    }
                    RequestMap.Clear();
                }
                if (SentRequestMap.Any())
                {
                    foreach (var item in SentRequestMap)
                    {
                        if (item.Value.Item2.NeedResponse)
                        {
                            item.Value.Item2.OnFailed(SocketError.ServerNetworkDown);
                        }
                    }
                    SentRequestMap.Clear();
                }
                // A scheduled TimeOut is not cancelled; it later finds both maps empty and resets
                // the posted flag.
                requestIndex = 0;
            }
        }

        public void ClearFrameData()
        {
            lock (this)
            {
                if (frameRequestQueue.Any())
                {
                    // Swapping in a new queue drops every waiting frame at once.
                    frameRequestQueue = new ConcurrentQueue<(long, AudioDataRequestProcessor)>();
                }
            }
        }

        /// <summary>
        /// Must follow a GetRequest and a successful send; if the entry was removed or replaced in
        /// between, only the snapshot is cleared.
        /// </summary>
        public void OnSendSuccessful()
        {
            lock (this)
            {
                if (SendingRequest != null)
                {
                    if (RequestMap.Any())
                    {
                        // Comparing the timestamp and the processor reference prevents moving a
                        // different entry that became first after a timeout or Clear.
                        if (RequestMap.FirstOrDefault().Value.Item1 == SendingRequest?.Value.Item1 && RequestMap.FirstOrDefault().Value.Item2 == SendingRequest?.Value.Item2)
                        {
                            RequestMap.Remove(SendingRequest.Value.Key);
                            // Requests that expect no answer are simply dropped once sent, so they
                            // can never time out.
                            if (SendingRequest.Value.Value.Item2.NeedResponse)
                            {
                                SentRequestMap.Add(SendingRequest.Value.Key, SendingRequest.Value.Value);
                            }
                        }
                    }
                    SendingRequest = null;
                }
            }
        }
    }
}
