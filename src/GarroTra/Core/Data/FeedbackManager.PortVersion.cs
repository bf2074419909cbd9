/*
 * Handles incoming Feedback messages and tracks commands awaiting a reply. The constructor
 * registers with DataListener, and Process deserializes each feedback body, passes it to Update,
 * then raises FeedbackDataArrived. Add records a command id in _timeoutList and starts a
 * background watcher. The watcher raises a fail event for any id still there after more than ten
 * seconds. WaitResult blocks while polling _waitResultList until Update fills in that id's slot or
 * the timeout runs out. Send builds and sends a feedback reply to a port on a background task.
 */
using SimpleHttpServer;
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
        #region instance

        private static FeedbackManager _instance;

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
         #endregion

        private Log _log = new Log("FeedbackManager");

        /// <summary>
        /// BodyType which concern on.
        /// </summary>
        public IReadOnlyList<BodyTypes> InterestedBodyTypes { get; } = new BodyTypes[] { BodyTypes.Feedback };

        /// <summary>
        /// Maps each command id to the time Add first saw it. Locking this dictionary also guards
        /// _isChecking.
        /// </summary>
        private Dictionary<Guid, DateTime> _timeoutList = new Dictionary<Guid, DateTime>();

        /// <summary>
        /// A null value means a waiter is registered but no reply has come yet. Update only fills
        /// ids that already have a slot.
        /// </summary>
        private Dictionary<Guid, FeedbackInfo> _waitResultList = new Dictionary<Guid, FeedbackInfo>();

        public FeedbackManager()
        {
            DataListener.Instance.Register(this);
        }

        #region Event

        public event OnFeedbackDataArrivedEventHandle FeedbackDataArrived;


        #endregion

        /// <summary>
        /// Subscribers get a FeedbackInfo that carries only request_id, with every other field left
        /// at its default.
        /// </summary>
        public void RaiseFailFeedbackEvent(Guid id)
        {

            var info = new FeedbackInfo();
            var isSocketReady = SocketServer.Instance.IsSocketReady == true;

            info.request_id = id.ToJavaGUIDFormat();
            FeedbackDataArrived?.Invoke(info);
        }

        /// <summary>
        /// Always returns true right away. The actual send, including the null-id check, happens
        /// later on a task whose result is not observed.
        /// </summary>
        public bool Send(int port, byte[] id, bool isSuccess, bool isFromWiFi, bool isFeedbackToServer = false, byte[] result = null)
        {
            Task.Factory.StartNew(() =>
            {
                if (id == null)
                {
                    return false;
                }

                var info = new FeedbackInfo();

                // A non-null result always gives Succeeded. Otherwise isSuccess chooses Ready
                // (true) or Refuse (false).
                info.type = result == null ? isSuccess ? FeedbackTypes.Ready : FeedbackTypes.Refuse : FeedbackTypes.Succeeded;

                info.message = "";
                info.result = result;
                info.request_id = id;

                // Each reply gets a fresh message id, while request_id echoes the id being
                // answered.
                var guid = Guid.NewGuid().ToJavaGUIDFormat();

                info.id = guid;

                var data = GoogleProtoBufHelper.SerializeToByte(info);

                _log.I("Send:{0}", info);

                return DataSender.SendToTarget(data, guid, BodyTypes.Feedback, null, ToServerBodyTypes.None, false, true, false, port);
            });
            return true;
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// Uns the initialize.
        /// </summary>
        public void UnInit()
        {
            DataListener.Instance.UnRegister(this);
        }

        /// <summary>
        /// Processeds the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Process(SocketMessage message)
        {
            var bodyType = message.BodyType;
            var bodyBuffer = message.Body;
            var id = message.ID;
            var extension = message.Extension;
            var isFromWIFI = message.IsFromWIFI;

            Debug.Assert(InterestedBodyTypes.Contains(bodyType));

            if (bodyBuffer == null)
                return;

            var data = GoogleProtoBufHelper.DeserializeFromByte<FeedbackInfo>(bodyBuffer);
            if (data == null)
            {
                return;
            }

            // Update is keyed by the request id carried in the body, and runs before data.id is
            // overwritten with the id of the incoming message.
            Update(data.RequestID, data);

            data.id = id;
            data.IsFromWiFi = isFromWIFI;

            _log.I("Parse:{0}", data);


            if (FeedbackDataArrived != null)
            {
                FeedbackDataArrived(data);
            }
        }

        private bool _isChecking = false;
        private Thread _thread;

        /// <summary>
        /// Safe to call repeatedly: if a watcher is already running, this returns without starting
        /// a second thread.
        /// </summary>
        public void Start()
        {
            _log.I("Start  watch");

            // _isChecking is set here under the table's lock, and cleared by the watcher under the
            // same lock when it exits, so only one loop runs at a time.
            lock (_timeoutList)
            {
                if (_isChecking)
                {
                    return;
                }
                _isChecking = true;
            }
            // A background thread, so it does not keep the process alive on exit.
            _thread = new Thread(checkTimeout)
            {
                IsBackground = true,
            };
            _thread.Start();
        }

        private void checkTimeout()
        {
            _log.I("checkTimeout   ");

            while (true)
            {
                // The sleep comes before the first check. An id added at t=0 is seen at about
                // t=10, where it is usually not yet over 10 seconds, and fires at about t=20.
                Thread.Sleep(TimeSpan.FromSeconds(10));

                lock (_timeoutList)
                {
                    // When nothing is pending, the loop clears the flag under the lock and exits,
                    // so the next Add starts a new thread.
                    if (_timeoutList.Count <= 0)
                    {
                        _isChecking = false;
                        break;
                    }

                    // The keys are copied first because removing entries while enumerating the
                    // dictionary's own key collection would throw.
                    var list = _timeoutList.Keys.ToList();

                    foreach (Guid key in list)
                    {
                        if (_timeoutList.ContainsKey(key))
                        {
                            var past = DateTime.Now - _timeoutList[key];
                            if (past.TotalSeconds > 10)
                            {
                                // The fail event is raised on a separate task so subscribers do
                                // not run while this lock is held.
                                Task.Factory.StartNew(() =>
                                {
                                    _log.I("timeout command key:{0}", key);
                                    RaiseFailFeedbackEvent(key);
                                });
                                _timeoutList.Remove(key);
                            }
                        }
                    }
                }
            }
            _log.I("checkTimeout   exit");
        }

        public void Add(Guid id)
        {

            _log.I("Add command key:{0}", id);
            lock (_timeoutList)
            {
                if (!_timeoutList.ContainsKey(id))
                {
                    // A duplicate Add keeps the original timestamp, so re-adding does not extend
                    // the ten-second limit.
                    _timeoutList.Add(id, DateTime.Now);
                }
            }
            Start();

        }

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

            var waitCount = 0;
            FeedbackInfo result = null;

            // Sleeps about 1 ms per pass for up to timeout*1000+1 passes, so timeout=10 allows
            // 10001 polls. Sleep usually lasts longer than 1 ms, so the real wait can exceed the
            // timeout.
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
                waitCount++;
            } while (waitCount <= (timeout) * 1000);

            // The slot is removed whether or not a result arrived, so a reply arriving later is
            // not kept. A timeout returns null.
            lock (_waitResultList)
            {
                if (_waitResultList.ContainsKey(id))
                {
                    _waitResultList.Remove(id);
                }
            }

            return result;
        }

        public void Update(Guid id, FeedbackInfo result)
        {
            _log.I("Update command key:{0}", id);
            lock (_timeoutList)
            {
                // Removing the id here stops the watcher from raising a fail event for a command
                // that has already been answered.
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
    }
}
