/*
 * Sends acknowledgements for received requests and tracks the replies to requests this program
 * sends. After registering with DataListener, it receives Feedback messages in Process; each is
 * decoded, its request id is cleared from both tracking tables, and it is raised through
 * FeedbackDataArrived. Add puts a request id under a background watch that raises a failure
 * feedback once the id has waited more than ten seconds. WaitResult instead blocks its caller,
 * polling until Update delivers a reply for the same id.
 */
using GarroTra.Core.Communication;
using GarroTra.Core.MessageDispatch;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarroTra.Core.Data
{
    public class FeedbackManager : ISocketMessageProcessor
    {
        public event OnFeedbackDataArrivedEventHandle FeedbackDataArrived;
        #region Private Fields
        /// <summary>
        /// True while the timeout thread is looping; Start returns early while it is set.
        /// </summary>
        private bool _isChecking = false;
        private static FeedbackManager _instance = null;
        private Thread _thread = null;

        Log _log = new Log("FeedbackManager");
        /// <summary>
        /// Maps a request id to the time it was added; an entry leaves on timeout or on a matching
        /// Update.
        /// </summary>
        private Dictionary<Guid, DateTime> _timeoutList = new Dictionary<Guid, DateTime>();
        /// <summary>
        /// Maps a request id to its reply; a null value means a WaitResult caller is still waiting
        /// for it.
        /// </summary>
        private Dictionary<Guid, FeedbackInfo> _waitResultList = new Dictionary<Guid, FeedbackInfo>();
        #endregion Private Fields

        #region Public Properties

        public static FeedbackManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FeedbackManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Only Feedback messages are routed to Process.
        /// </summary>
        public IReadOnlyList<BodyTypes> InterestedBodyTypes { get; } = new[]
        {
            BodyTypes.Feedback
        };

        #endregion Public Properties

        #region Public Constructors

        public FeedbackManager()
        {
            DataListener.Instance.Register(this);
        }
        #endregion Public Constructors

        #region Public Methods
        /// <summary>
        /// The raised feedback carries only the request id, which is how listeners learn that no
        /// reply arrived in time.
        /// </summary>
        public void RaiseFailFeedbackEvent(Guid id)
        {
            FeedbackInfo data = new FeedbackInfo();
            data.request_id = id.ToJavaGUIDFormat();

            FeedbackDataArrived?.Invoke(data);
        }

        /// <summary>
        /// The feedback is built and sent on a background task, and the method returns true at
        /// once, so the result says only that the work was queued. A null id ends the task without
        /// sending anything. A non-null result makes the type Data regardless of isSuccess;
        /// otherwise the type is Received or Refuse. A feedback from WiFi goes back over the LAN.
        /// </summary>
        public bool Send(string client, byte[] id, bool isSuccess, bool isFromWiFi, bool isFeedbackToServer = false, byte[] result = null)
        {
            Task.Factory.StartNew(() =>
            {
                if (id == null)
                {
                    return false;
                }
                FeedbackInfo feedback = new FeedbackInfo();
                feedback.type = result == null ? (isSuccess ? FeedbackTypes.Received :
                                                    FeedbackTypes.Refuse)
                                        : FeedbackTypes.Data;
                feedback.message = string.Empty;
                feedback.result = result;
                feedback.request_id = id;
                // The feedback gets a new id that also serves as the message id, while request_id
                // points back to the request being answered.
                byte[] newid = Guid.NewGuid().ToJavaGUIDFormat();
                feedback.id = newid;

                byte[] sendbyte = GoogleProtoBufHelper.SerializeToByte(feedback);
                _log.I("Send:{0}", feedback);
                return DataSender.SendToTarget(sendbyte, newid, BodyTypes.Feedback, client, isOnlyLAN: isFromWiFi);
            });

            return true;
        }

        public void Init()
        {

        }


        public void UnInit()
        {
            DataListener.Instance.UnRegister(this);
        }

        public void Process(SocketMessage message)
        {

            BodyTypes bodyType = message.BodyType;
            byte[] data = message.Body;
            byte[] id = message.ID;
            bool isFromWiFi = message.IsFromWIFI;

            Debug.Assert(InterestedBodyTypes.Contains(bodyType));

            // An empty or undecodable body is dropped without raising any event.
            if (data == null)
            {
                return;
            }
            FeedbackInfo info = GoogleProtoBufHelper.DeserializeFromByte<FeedbackInfo>(data);
            if (info == null)
            {
                return;
            }

            //受到反馈,前提一定是我之前主动发送的消息. 
            if (info.type == FeedbackTypes.Refuse && info.error == FeedbackError.InvalidToken)
            {
                Update(info.RequestID, info);
            }
            else
            {
                Update(info.RequestID, info);
            }
            // The message id and transport flag are set on the same object that Update has already
            // handed to any waiter, so both the event and the waiter see them.
            info.id = id;
            info.IsFromWiFi = isFromWiFi;
            _log.I("Parse:{0}", info);

            FeedbackDataArrived?.Invoke(info);
        }

        public void Start()
        {
            _log.I("Start  watch");
            lock (_timeoutList)
            {
                if (_isChecking)
                {
                    return;
                }
                _isChecking = true;
            }
            _thread = new Thread(checkTimeout);
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Wakes every ten seconds and reports ids older than ten seconds, so an id can wait up to
        /// about twenty seconds. For example, an id added 1 s after a check is 9 s old at the next
        /// check and 19 s old at the one after. The thread exits when the table is empty after a
        /// sleep, and a later Add starts a new one.
        /// </summary>
        private void checkTimeout()
        {
            _log.I("checkTimeout   ");
            while (true)
            {
                Thread.Sleep(TimeSpan.FromSeconds(10));
                lock (_timeoutList)
                {
                    if (_timeoutList.Count <= 0)
                    {
                        _isChecking = false;
                        break;
                    }
                    // The keys are copied first so that entries can be removed during the loop.
                    foreach (var key in _timeoutList.Keys.ToList())
                    {
                        if (_timeoutList.ContainsKey(key))
                        {
                            if ((DateTime.Now - _timeoutList[key]).TotalSeconds > 10)
                            {
                                #pragma warning disable 4014
                                // The failure event is raised on its own task, so handlers run off the
                                // watch thread.
                                Task.Factory.StartNew(() =>
                                {
                                    _log.I("timeout command key:{0}", key);
                                    //发送失败事件  通知
                                    RaiseFailFeedbackEvent(key);
                                    return;
                                });
                                #pragma warning restore 4014
                                _timeoutList.Remove(key);
                            }
                        }
                    }
                }
            }
            _log.I("checkTimeout   exit");
        }

        /// <summary>
        /// A duplicate id keeps its first timestamp; Start runs on every call but returns early
        /// while the watch loop is running.
        /// </summary>
        public void Add(Guid id)
        {
            _log.I("Add command key:{0}", id);

            lock (_timeoutList)
            {
                if (!_timeoutList.ContainsKey(id))
                {
                    _timeoutList.Add(id, DateTime.Now);
                }
            }
            Start();
        }

        /// <summary>
        /// Polls with 1 ms sleeps and counts each pass as one millisecond, for at most timeout ×
        /// 1000 + 1 passes. Real sleeps usually take longer than 1 ms, so the actual wait can
        /// exceed timeout seconds. Returns null when no reply arrived, and always removes the id
        /// before returning.
        /// </summary>
        public FeedbackInfo WaitResult(Guid id, int timeout = 10)
        {
            _log.I("Add command key:{0}", id);

            lock (_waitResultList)
            {
                if (!_waitResultList.ContainsKey(id))
                {
                    _waitResultList.Add(id, null);
                }
            }

            int time = 0;
            FeedbackInfo result = null;
            do
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(1));
                lock (_waitResultList)
                {
                    if (_waitResultList.ContainsKey(id) && _waitResultList[id] != null)
                    {
                        result = _waitResultList[id];
                        break;
                    }
                }
                time++;
            } while (time <= (timeout * 1000));

            lock (_waitResultList)
            {
                if (_waitResultList.ContainsKey(id))
                {
                    _waitResultList.Remove(id);
                }
            }

            return result;
        }

        /// <summary>
        /// Removing the id from the timeout table stops a failure from being raised for it. The
        /// reply is stored only when a WaitResult caller has registered the id; otherwise it is not
        /// kept.
        /// </summary>
        public void Update(Guid id, FeedbackInfo result)
        {
            _log.I("Update command key:{0}", id);

            lock (_timeoutList)
            {
                if (_timeoutList.ContainsKey(id))
                {
                    _timeoutList.Remove(id);
                }
            }

            lock (_waitResultList)
            {
                if (_waitResultList.ContainsKey(id))
                {
                    _waitResultList[id] = result;
                }
            }
        }
        #endregion Public Methods

    }
}
