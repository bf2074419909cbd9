/*
 * Runs one background thread that takes queued items in arrival order and lets the subclass turn
 * each one into a QueueItem through ProcessItem. It then hands the item to the dispatcher
 * synchronously, marking its id in RunningQueue while handlers run. Enqueue is the producer side
 * and may be called from any thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Threading;
using SimpleHttpServer;
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace GarroTra.Core.MessageDispatch
{
    public struct QueueItem
    {
        public bool IsFromWIFI { get; }
        public ToTargetBodyInfo Data { get; }
        public byte[] Extension { get; }
        public bool IsHighPriority { get; }
        public long Timestamp { get; }

        public QueueItem(ToTargetBodyInfo data, byte[] extension, bool isFromWIFI):this(data,extension,isFromWIFI,false)
        { }

        public QueueItem(ToTargetBodyInfo data, byte[] extension, bool isFromWIFI, bool isHighPriority)
        {
            IsFromWIFI = isFromWIFI;
            Data = data;
            Extension = extension;
            IsHighPriority = isHighPriority;
            // Taken from local time when the item is constructed, which in the decrypt queue is
            // after decoding rather than on arrival.
            Timestamp = TimeHelper.ToUnixTime(DateTime.Now);
        }
    }

    public abstract class PriorityQueue<T>
    {
        protected readonly Log _log = new Log("PriorityQueue");
        private readonly BlockingCollection<T> _backlog;
        private readonly SocketMessageDispatcher _bookKeeper;
        private readonly Thread _dispatcherThread;

        public PriorityQueue(SocketMessageDispatcher bookKeeper) : this(bookKeeper, 100)
        { }

        /// <summary>
        /// Called on the dispatcher thread for each item; returning an item with null Data makes
        /// Dispatch drop it.
        /// </summary>
        protected abstract QueueItem ProcessItem(T arg);
        public PriorityQueue(SocketMessageDispatcher bookKeeper, int boundCapacity)
        {
            _backlog = new BlockingCollection<T>();
            RunningQueue = new RunningQueue();

            _bookKeeper = bookKeeper;
            _dispatcherThread = new Thread(() =>
            {
                while (true)
                {
                    // Take blocks while the backlog is empty, so the thread idles instead of
                    // spinning.
                    var remoteItem = _backlog.Take();
                    try
                    {
                        var queueItem = ProcessItem(remoteItem);
                        // 串行执行耗时操作
                        Dispatch(queueItem);
                    }
                    catch (Exception ex)
                    {
                        // Logging instead of rethrowing keeps the loop alive, so one bad item does
                        // not stop the later ones.
                        _log.W($"Failed to dispatch package {ex}");
                    }
                }
            })
            { Name = "SocketPriorityQueueThread", IsBackground = true };
            // The thread is a background thread, so it does not keep the process running at exit.
            _dispatcherThread.Start();
        }

        public void Enqueue(T item)
        {
            _backlog.Add(item);
        }

        public RunningQueue RunningQueue { get; }

        private void Dispatch(QueueItem item)
        {
            var bodyInfo = item.Data;
            // A package that failed to decrypt or decode has no data; ProcessItem has logged it.
            if (bodyInfo == null)
            {
                return;
            }
            // Add and Remove receive the same id array reference, which RunningQueue needs in
            // order to find the entry again.
            RunningQueue.Add(bodyInfo.id);
            _bookKeeper.Dispatch(new SocketMessage(item.Data.type, item.Data.content, item.Data.id, item.Extension, item.IsFromWIFI, item.Timestamp));
            RunningQueue.Remove(item.Data.id);
        }
        private async Task DispatchAsync(QueueItem item)
        {
            var bodyInfo = item.Data;
            RunningQueue.Add(bodyInfo.id);
            await _bookKeeper.DispatchAsync(new SocketMessage(item.Data.type, item.Data.content, item.Data.id, item.Extension, item.IsFromWIFI, item.Timestamp));
            RunningQueue.Remove(item.Data.id);
        }
    }
}
