/*
 * Routes decoded socket messages to the processors registered for each body type. Dispatch runs
 * them one after another on the caller's thread, and DispatchAsync runs them together on the
 * thread pool. RunningQueue tracks the ids of messages being handled. Registration, dispatch and
 * unregistration all share one dictionary of processor lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using SimpleHttpServer;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System.Linq;

namespace GarroTra.Core.MessageDispatch
{
    /// <summary>
    /// 线程安全
    /// </summary>
    public class RunningQueue
    {
        /// <summary>
        /// Keyed by byte arrays with the default comparer, which compares array references. Remove
        /// must therefore get the same array instance that was passed to Add, not an equal copy.
        /// </summary>
        private readonly ConcurrentDictionary<byte[], byte> _runningQueue;

        public RunningQueue()
        {
            _runningQueue = new ConcurrentDictionary<byte[], byte>();
        }

        public bool IsEmpty => _runningQueue.IsEmpty;
        public int RunningJobs => _runningQueue.Count;

        /// <summary>
        /// Blocks the caller, checking once a second, until every tracked id has been removed.
        /// </summary>
        public void BusyWait()
        {
            while (!_runningQueue.IsEmpty)
            {
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
            System.Diagnostics.Debug.Assert(_runningQueue.IsEmpty);
        }

        public void Add(byte[] id)
        {
            // AddOrUpdate makes adding an id that is already present a no-op rather than an error.
            _runningQueue.AddOrUpdate(id, 0, (p, q) => 0);
        }
        public void Remove(byte[] id)
        {
            byte dummy;
            var removed = _runningQueue.TryRemove(id, out dummy);
            System.Diagnostics.Debug.Assert(removed);
        }
    }

    public class SocketMessageDispatcher
    {
        public async Task DispatchAsync(SocketMessage message)
        {
            if (!_dicts.ContainsKey(message.BodyType))
            {
                return;
            }
            // Each processor runs on its own pool task. The returned task completes when all of
            // them finish and faults if any processor throws.
            await Task.WhenAll(
                _dicts[message.BodyType]
                    .ToList()
                    .Select(i => Task.Run(() => { i.Process(message); })));
        }

        public void Dispatch(SocketMessage message)
        {
            if (!_dicts.ContainsKey(message.BodyType))
            {
                return;
            }
            // Iterates over a copy, so a processor that registers or unregisters during dispatch
            // does not break the loop.
            foreach (var processor in _dicts[message.BodyType].ToList())
            {
                processor.Process(message);
            }
        }

        public void Register(ISocketMessageProcessor processor)
        {
            if (processor == null)
            {
                throw new ArgumentNullException(nameof(processor));
            }

            foreach (var type in processor.InterestedBodyTypes)
            {
                if (!_dicts.ContainsKey(type))
                {
                    _dicts[type] = new List<ISocketMessageProcessor>();
                }
                // Duplicates are not checked, so registering the same processor twice makes it run
                // twice per message.
                _dicts[type].Add(processor);
            }
        }

        public void UnRegister(ISocketMessageProcessor processor)
        {
            if (processor == null)
            {
                throw new ArgumentNullException(nameof(processor));
            }
            // Removes one occurrence from every list, and ToList forces the lazy Select to run.
            // For a processor with two interested types, removed is 2.
            var removed = _dicts.Values
                    .Select(i => i.Remove(processor))
                    .ToList()
                    .Count(i => i);
            System.Diagnostics.Debug.Assert(removed == processor.InterestedBodyTypes.Count);
        }
        private readonly Dictionary<BodyTypes, List<ISocketMessageProcessor>> _dicts =
            new Dictionary<BodyTypes, List<ISocketMessageProcessor>>();
    }
}
