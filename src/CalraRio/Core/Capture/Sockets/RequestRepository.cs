/*
 * Queues outgoing control messages and video frame packets for a socket sender, and tracks
 * requests that await a reply. Control messages sit in three maps keyed by one counter. GetRequest
 * hands out a head entry and OnSendSuccessful removes it; requests that need a reply then wait in
 * SentRequestMap. They leave it when GetAndRemoveSentRequestById matches them, or when the timeout
 * chain started by StartToCheckTimeout fails them. GetFrameRequest serves a priority TCP queue
 * first, then per-frame package lists, dropping stale frames and recording sent packages so
 * AddResendFrameRequest can queue them again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CalraRio.Core.Capture.Core;
using CalraRio.Core.Capture.Model;
using GarroTra.Utilities;
namespace CalraRio.Core.Capture.Sockets
{
    public class RequestRepository
    {
        /// <summary>
        /// Age in milliseconds at which TimeOut fails any queued or sent control message.
        /// </summary>
        const int TIME_OUT = 6 * 1000; //6S

        /// <summary>
        /// Milliseconds since 1970 on the local clock (DateTime.Now, not UTC); the class only
        /// compares these values with each other.
        /// </summary>
        public static long currentTimeMillis()
        {
            long nowTicks = DateTime.Now.Ticks;
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0,0);
            return (nowTicks - dt.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Unsent control requests; each value is (enqueue time in ms, processor).
        /// </summary>
        private Dictionary<int, (long, RequestProcessor)> RequestMap = new Dictionary<int, (long, RequestProcessor)>();
        /// <summary>
        /// Sent requests awaiting a reply. They keep their enqueue time from RequestMap, so their
        /// timeout counts from AddRequest, not from the send.
        /// </summary>
        private Dictionary<int, (long, RequestProcessor)> SentRequestMap = new Dictionary<int, (long, RequestProcessor)>();
        /// <summary>
        /// Responses waiting to be sent; GetRequest serves these before any entry of RequestMap.
        /// </summary>
        private Dictionary<int, (long, RequestProcessor)> ResponseMap = new Dictionary<int, (long, RequestProcessor)>();

        /// <summary>
        /// One item per frame: enqueue time and the frame's package processors. getFrameRequest
        /// removes packages from the front of that list, so the list shrinks while the item stays
        /// queued.
        /// </summary>
        private ConcurrentQueue<(long, List<FrameDataRequestProcessor>)> frameRequestQueue = new ConcurrentQueue<(long, List<FrameDataRequestProcessor>)>();
        //如果视频解码出现马赛克，添加重发之前的帧请求，然后丢弃视频帧
        private Dictionary<int, List<FrameDataRequestProcessor>> sentFrameRequestMap = new Dictionary<int, List<FrameDataRequestProcessor>>();
        /// <summary>
        /// Packages served before any normal frame package and forced onto TCP: configuration
        /// frames and resends.
        /// </summary>
        private ConcurrentQueue<FrameDataRequestProcessor> priorTcpFrameRequestQueue = new ConcurrentQueue<FrameDataRequestProcessor>();

        /// <summary>
        /// One key counter for all three control maps, so a key stays unique while an entry moves
        /// from RequestMap to SentRequestMap.
        /// </summary>
        private int requestIndex = 0;
        /// <summary>
        /// Entry last handed out by GetRequest, which OnSendSuccessful looks for.
        /// </summary>
        private KeyValuePair<int, (long, RequestProcessor)>? SendingRequest;
        private Log _log = new Log("RequestRepository",false);

        public RequestRepository(MirrorSocketCore socketCore)
        {
            this.mirrorSocketCore = socketCore;
        }

        /// <summary>
        /// 1 while a timeout check is scheduled, 0 otherwise.
        /// </summary>
        private volatile int posted = 0;
        private MirrorSocketCore mirrorSocketCore;

        /// <summary>
        /// Entries of all three maps are gathered and scanned in enumeration order. Each entry at
        /// least TIME_OUT old is collected, and the first younger one sets the delay to its
        /// remaining time and stops the scan. Example: at now 10000, entries from 3000 and 5000
        /// give 7000 ms (expired) and 6000 - 5000 = 1000 ms left, so the next check runs in 1000
        /// ms.
        /// </summary>
        private void TimeOut()
        {
            long nextCheckDelay;

            lock (this)
            {
                long now = currentTimeMillis();
                var timeOutEntryList = new List<int>();
                nextCheckDelay = 0;

                //读取上次计时任务中，还在Sent状态的请求_时间+超时时长-现在
                //读取当前新加到RequestMap中的请求，判断是否已经超时，nextCheckDelay = add_time+超时时长-
                Dictionary<int, (long, RequestProcessor)> allRequestMap = new Dictionary<int, (long, RequestProcessor)>();
                foreach (var entry in SentRequestMap)
                {
                    if (!allRequestMap.ContainsKey(entry.Key))
                    {
                        allRequestMap.Add(entry.Key, entry.Value);
                    }
                }
                foreach (var entry in RequestMap)
                {
                    if (!allRequestMap.ContainsKey(entry.Key))
                    {
                        allRequestMap.Add(entry.Key, entry.Value);
                    }
                }
                foreach (var entry in ResponseMap)
                {
                    if (!allRequestMap.ContainsKey(entry.Key))
                    {
                        allRequestMap.Add(entry.Key, entry.Value);
                    }
                }
                if (allRequestMap.Any())
                {
                    foreach (var entry in allRequestMap)
                    {
                        if (now - entry.Value.Item1 >= TIME_OUT)
                        {
                            timeOutEntryList.Add(entry.Key);
                        }
                        else
                        {
                            nextCheckDelay = entry.Value.Item1 + TIME_OUT - now;
                            break;
                        }
                    }
                }

                //处理超时过期的请求
                if (timeOutEntryList.Any())
                {
                    foreach (int timeoutEntryKey in timeOutEntryList)
                    {
                        RequestProcessor timeoutRequest;
                        SocketError socketError;
                        // Entries never sent fail with ClientNetworkDown; entries found only in
                        // SentRequestMap were sent and fail with ServerNetworkDown.
                        if (ResponseMap.ContainsKey(timeoutEntryKey))
                        {
                            socketError = SocketError.ClientNetworkDown;
                            timeoutRequest = ResponseMap[timeoutEntryKey].Item2;
                            ResponseMap.Remove(timeoutEntryKey);
                        }
                        else if (RequestMap.ContainsKey(timeoutEntryKey))
                        {
                            socketError = SocketError.ClientNetworkDown;
                            timeoutRequest = RequestMap[timeoutEntryKey].Item2;
                            RequestMap.Remove(timeoutEntryKey);

                        }
                        else
                        {
                            socketError = SocketError.ServerNetworkDown;
                            timeoutRequest = SentRequestMap[timeoutEntryKey].Item2;
                            SentRequestMap.Remove(timeoutEntryKey);

                        }
                        if (timeoutRequest != null && timeoutRequest.NeedResponse)
                        {
                            // OnFailed runs on the thread pool, outside this lock; a non-null
                            // result is a retry and goes out again through SendMirrorRequest.
                            ThreadPool.QueueUserWorkItem((obj) =>
                            {
                                RequestProcessor retryRequest = timeoutRequest.OnFailed(socketError);
                                if (retryRequest != null)
                                {
                                    mirrorSocketCore.SendMirrorRequest(retryRequest);
                                }
                            });
                        }
                    }
                }
                // A positive delay means an entry still waits, so the chain continues; otherwise
                // posted is cleared so the next AddRequest or AddResponse starts a new chain.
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
                    //将posted状态重置为0
                    posted = 0;
                }
            }
        }
        /// <summary>
        /// Age in ms after which getFrameRequest drops a queued frame, provided another frame is
        /// queued behind it.
        /// </summary>
        const int FRAME_REQUEST_TIME_OUT = 100;
        /// <summary>
        /// Frames more than this many indexes below the newest sent frame are pruned and can no
        /// longer be resent.
        /// </summary>
        const int MAX_SENT_FRAME_INDEX_INTERVAL = 20;
        const int MAX_WAIT_FRAMES = 60;
        bool seekNextFrame = false;
        /// <summary>
        /// Starts a TIME_OUT delay followed by TimeOut only when posted goes from 0 to 1, so at
        /// most one chain is scheduled; later calls while it is 1 do nothing.
        /// </summary>
        private void StartToCheckTimeout()
        {
            //posted 原本为0，直接将其改为1，并返回，相当于开启计时
            if (Interlocked.Exchange(ref posted,  1) == 0)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(TIME_OUT);
                    TimeOut();
                });
            }
        }
        /// <summary>
        /// Queues a response under the next key with the current time and makes sure a timeout
        /// check is pending.
        /// </summary>
        public void AddResponse(RequestProcessor response)
        {
            lock (this)
            {
                ResponseMap.Add(requestIndex++, (currentTimeMillis(), response));
                StartToCheckTimeout();
            }
        }
        /// <summary>
        /// Like AddResponse, but into RequestMap, whose entries may later move to SentRequestMap.
        /// </summary>
        public void AddRequest(RequestProcessor request)
        {
            lock (this)
            {
                RequestMap.Add(requestIndex++, (currentTimeMillis(), request));
                StartToCheckTimeout();
            }
        }

        /// <summary>
        /// Configuration frames bypass the frame queue: only their first package goes to the
        /// priority TCP queue. Other frames are queued whole with the current time, without taking
        /// the lock. At 61 queued frames the oldest is dropped first, so the count goes 61, 60, 61.
        /// </summary>
        public void AddFrameRequest(MirrorFrameData mirrorFrameData)
        {
            if (mirrorFrameData.IsConfigFrame)
            {
                PutPriorTcpFrameRequest(mirrorFrameData.FrameDataRequestList[0]);
                return;
            }
            _log.I(String.Format("Enqueue{0}", mirrorFrameData.FrameIndex));
            if (frameRequestQueue.Count > MAX_WAIT_FRAMES)
            {
                _log.I("too much frames, remove one firstly");
                frameRequestQueue.TryDequeue(out _);
            }
            frameRequestQueue.Enqueue((currentTimeMillis(),mirrorFrameData.FrameDataRequestList));

        }

        /// <summary>
        /// Clearing ThroughUDP sends the package over TCP.
        /// </summary>
        private void PutPriorTcpFrameRequest(FrameDataRequestProcessor frameDataRequestProcessor)
        {
            _log.I(string.Format("add:{0}", frameDataRequestProcessor.FrameIndex));

            frameDataRequestProcessor.ThroughUDP = false;
            priorTcpFrameRequestQueue.Enqueue(frameDataRequestProcessor);
        }

        /// <summary>
        /// 视频解码时添加的重发请求
        /// </summary>
        /// <param name="frameIndex">解码时出现异常的keyframe</param>
        /// <param name="packageIndex">首次</param>
        public void AddResendFrameRequest(int frameIndex,int packageIndex)
        {
            _log.I(string.Format("AddResendFrameRequest:{0}--{1}",frameIndex,packageIndex));
            lock (this)
            {
                // An index no longer in sentFrameRequestMap does nothing. A packageIndex inside
                // the recorded list requeues that one package; any other value, such as -1,
                // requeues every recorded package of the frame.
                if (sentFrameRequestMap.TryGetValue(frameIndex, out List<FrameDataRequestProcessor> processors))
                {
                    if (packageIndex >= 0 && packageIndex < processors.Count)
                    {
                        PutPriorTcpFrameRequest(processors[packageIndex]);
                    }
                    else
                    {
                        foreach (var frameDataRequestProcessor in processors)
                        {
                            PutPriorTcpFrameRequest(frameDataRequestProcessor);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the head entry without removing it; it stays queued until OnSendSuccessful.
        /// Returns null when both maps are empty.
        /// </summary>
        public RequestProcessor GetRequest()
        {
            lock (this)
            {

                SendingRequest = null;
                if (ResponseMap.Any())
                {
                    SendingRequest = ResponseMap.FirstOrDefault();
                }
                else if (RequestMap.Any())
                {
                    SendingRequest = RequestMap.FirstOrDefault();
                }
                return SendingRequest?.Value.Item2;
            }
        }

        /// <summary>
        /// ClearFrameData swaps the queues under the same lock, so a swap cannot fall between a
        /// check and a take here.
        /// </summary>
        public FrameDataRequestProcessor GetFrameRequest()
        {
            lock (this)
            {
                return getFrameRequest();
            }
        }

        /// <summary>
        /// Runs under lock(this). Priority packages come first. If the head frame is older than
        /// FRAME_REQUEST_TIME_OUT and another frame waits, it is dropped with its remaining
        /// packages. Otherwise its first package is taken, the frame is dequeued once empty, and
        /// the package is recorded as sent. Example: at now 1000, a head queued at 850 is 150 ms
        /// old and dropped; a next frame from 990 then serves its first package. A lone frame is
        /// served however old.
        /// </summary>
        private FrameDataRequestProcessor getFrameRequest()
        {

            _log.I(string.Format("frameRequestQueue :{0}", frameRequestQueue.Count));
            if (priorTcpFrameRequestQueue.TryDequeue(out FrameDataRequestProcessor nextTcpRequest))
            {
                return nextTcpRequest;
            }

            if (frameRequestQueue.Any())
            {
                long now = currentTimeMillis();
                while (frameRequestQueue.Any())
                {
                    frameRequestQueue.TryPeek(out (long, List<FrameDataRequestProcessor>) pair);
                    FrameDataRequestProcessor next = pair.Item2[0];
                    long spans = now - pair.Item1;
                    _log.I(String.Format("{0}  timeout:{1}", next.FrameIndex,spans));
                    seekNextFrame = false;
                    if (spans > FRAME_REQUEST_TIME_OUT && frameRequestQueue.Count >= 2)
                    {
                        frameRequestQueue.TryDequeue(out var requestProcessorList);
                        _log.I(String.Format("TryDequeue timeout one:{0}", requestProcessorList.Item2[0].FrameIndex));
                        seekNextFrame = true;
                    }
                    else
                    {
                        if (seekNextFrame)
                        {
                            frameRequestQueue.TryDequeue(out var requestProcessorList);

                        }
                        else
                        {
                            seekNextFrame = false;
                            pair.Item2.RemoveAt(0);
                            if (!pair.Item2.Any())
                            {
                                frameRequestQueue.TryDequeue(out var requestProcessorList);
                                if (requestProcessorList.Item2.Count > 0)
                                {
                                    _log.I(string.Format("TryDequeue:{0}", requestProcessorList.Item2[0].FrameIndex));
                                }
                            }
                            PutSentFrameRequest(next);
                            _log.I(string.Format("GetFrameRequest:{0}", next.FrameIndex));
                            return next;
                        }
                    }
                }
            }
            _log.I("GetFrameRequest:null");
            return null;
        }


        /// <summary>
        /// Only what waits to be sent counts; SentRequestMap is not included.
        /// </summary>
        public bool HasAvailableRequest()
        {
            lock (this)
            {
                return ResponseMap.Any() || RequestMap.Any() || priorTcpFrameRequestQueue.Any() || frameRequestQueue.Any();
            }
        }
        /// <summary>
        /// Removes the handed-out entry only if it is still the head of its map, compared by
        /// timestamp and processor. Responses are then dropped; requests that need a reply move to
        /// SentRequestMap under the same key and original timestamp.
        /// </summary>
        public void OnSendSuccessful()
        {
            lock (this)
            {
                if (SendingRequest != null)
                {
                    if (ResponseMap.Any() &&
                    ResponseMap.FirstOrDefault().Value.Item1 == SendingRequest?.Value.Item1 &&
                      ResponseMap.FirstOrDefault().Value.Item2 == SendingRequest?.Value.Item2)
                    {
                        ResponseMap.Remove(SendingRequest.Value.Key);
                    }
                    else if (RequestMap.Any()
                    && RequestMap.FirstOrDefault().Value.Item1 == SendingRequest?.Value.Item1
                    && RequestMap.FirstOrDefault().Value.Item2 == SendingRequest?.Value.Item2)
                    {
                        RequestMap.Remove(SendingRequest.Value.Key);
                        if (SendingRequest.Value.Value.Item2.NeedResponse)
                        {
                            SentRequestMap.Add(SendingRequest.Value.Key, SendingRequest.Value.Value);
                        }
                    }
                    SendingRequest = null;
                }
            }
        }
        /// <summary>
        /// Checks every sent entry; when several match the id, the last one enumerated is removed
        /// and returned. Returns null when none match.
        /// </summary>
        public RequestProcessor GetAndRemoveSentRequestById(byte[] id)
        {
            lock (this)
            {
                KeyValuePair<int, (long, RequestProcessor)>? matchedRequestEntry = null;
                foreach (var SentTuple in SentRequestMap)
                {
                    if (SentTuple.Value.Item2.IsCorrespondingResponse(id))
                    {
                        matchedRequestEntry = SentTuple;
                    }
                }
                if (matchedRequestEntry != null)
                {
                    SentRequestMap.Remove(matchedRequestEntry.Value.Key);
                    return matchedRequestEntry.Value.Value.Item2;
                }
                return null;
            }
        }

        /// <summary>
        /// Queued responses are dropped silently. Unsent requests that need a reply get
        /// OnFailed(ClientNetworkDown) and sent ones OnFailed(ServerNetworkDown), called
        /// synchronously under the lock with any returned retry ignored. Frame queues are left to
        /// ClearFrameData.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                if (ResponseMap.Any())
                {
                    ResponseMap.Clear();
                }
                if (RequestMap.Any())
                {
                    foreach (var entry in RequestMap)
                    {
                        if (entry.Value.Item2.NeedResponse)
                        {
                            entry.Value.Item2.OnFailed(SocketError.ClientNetworkDown);
                        }
                    }
                    RequestMap.Clear();
                }
                if (SentRequestMap.Any())
                {
                    foreach (var entry in SentRequestMap)
                    {
                        if (entry.Value.Item2.NeedResponse)
                        {
                            entry.Value.Item2.OnFailed(SocketError.ServerNetworkDown);
                        }
                    }
                    SentRequestMap.Clear();
                }
                SendingRequest = null;
                requestIndex = 0;
            }
        }

        /// <summary>
        /// Swaps in new empty queues under the same lock that GetFrameRequest takes.
        /// </summary>
        public void ClearFrameData()
        {
            lock (this)
            {
                if (priorTcpFrameRequestQueue.Any())
                {
                    priorTcpFrameRequestQueue = new ConcurrentQueue<FrameDataRequestProcessor>();
                }

                if (frameRequestQueue.Any())
                {
                    frameRequestQueue = new ConcurrentQueue<(long, List<FrameDataRequestProcessor>)>();
                }
                if (sentFrameRequestMap.Any())
                {
                    sentFrameRequestMap.Clear();
                }
            }
        }
        /// <summary>
        /// Prunes frames more than MAX_SENT_FRAME_INDEX_INTERVAL below this package's frame. At
        /// frame 50, index 29 (difference 21) goes and 30 stays; keys are copied with ToArray
        /// because the dictionary changes while looping. It then appends the package to its frame's
        /// list, creating the list on the first package.
        /// </summary>
        private void PutSentFrameRequest(FrameDataRequestProcessor frameDataRequestProcessor)
        {
            int currentIndex = frameDataRequestProcessor.FrameIndex;
            //删除过老的帧请求信息,最大相差20帧
            foreach (var key in sentFrameRequestMap.Keys.Where(x => currentIndex - x > MAX_SENT_FRAME_INDEX_INTERVAL).ToArray())
            {
                sentFrameRequestMap.Remove(key);
            }
            if (!sentFrameRequestMap.TryGetValue(currentIndex, out List<FrameDataRequestProcessor> requestList))
            {
                requestList = new List<FrameDataRequestProcessor>();
                sentFrameRequestMap.Add(currentIndex, requestList);
            }
            requestList.Add(frameDataRequestProcessor);
        }
    }
}
