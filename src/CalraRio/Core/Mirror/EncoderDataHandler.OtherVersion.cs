/*
 * Reassembles mirror frames that arrive split into packages, then re-chunks the joined bytes into
 * fixed 12288-byte blocks for a decoder. In Add, handleData joins a frame's packages, records the
 * frame and drops older partial frames. pushByte then appends the bytes to a carry-over buffer and
 * queues every full block. Get polls that queue from the consumer side, and Stop clears all
 * buffers and counters.
 */
using System.Collections.Generic;
using CalraRio.Core.Capture.Core;
using System.Collections.Concurrent;
using System;
using System.Linq;
using System.Threading;
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace CalraRio.Core.Mirror
{
    /// <summary>
    /// For rebuild Mirror
    /// </summary>
    public class EncoderDataHandler : IDataHandler
    {
        private Log _log = new Log("EncoderDataHandler", false);

        /// <summary>
        /// Decoder buffer length(stream size).
        /// </summary>
        public const int DecodeBufferLength = 12288;

        private Queue<byte[]> _videoArrayQueue = new Queue<byte[]>();

        /// <summary>
        /// Completed frames keyed by frame index and key-frame flag; each newly completed frame
        /// removes the entries at or below its index.
        /// </summary>
        private ConcurrentDictionary<MirrorPackageTuple, byte[]> _originalDataQueue = new ConcurrentDictionary<MirrorPackageTuple, byte[]>();

        /// <summary>
        /// Partial frames: maps each frame index to its packages, sorted by package index.
        /// </summary>
        private Dictionary<int, SortedDictionary<int, byte[]>> _tempDict = new Dictionary<int, SortedDictionary<int, byte[]>>();

        /// <summary>
        /// Bytes left over after the last full block, carried into the next pushByte.
        /// </summary>
        private List<byte> tempByteArray = new List<byte>();

        private int _expectFrameIndex = 0;

        private bool _isMirror = true;
        private bool _isThreadAlive = false;

        public bool IsFromTCP { get; set; } = true;

        public bool IsEncode => true;

        public void Add(ScreenMirrrorDataInfo dataInfo)
        {
            try
            {
                var result = handleData(dataInfo);
                pushByte(result);
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }

        public void Dispose()
        {
        }

        public byte[] Get()
        {
            try
            {
                byte[] data = null;
                // Polls every 5 ms until a block is available, or returns null once Stop clears
                // _isMirror. The count is read without the lock, so it is checked again inside the
                // lock.
                while (data == null && _isMirror)
                {
                    if (_videoArrayQueue.Count == 0)
                    {
                        Thread.Sleep(5);
                        continue;
                    }
                    lock (_videoArrayQueue)
                    {
                        data = _videoArrayQueue.Count > 0 ? _videoArrayQueue.Dequeue() : null;
                    }
                }
                return data;
            }
            catch (Exception ex)
            {
                _log.E("Get:" + ex);
            }
            return null;
        }

        public void Start()
        {
            _isMirror = true;
        }

        public void Stop()
        {
            _isMirror = false;
            _originalDataQueue.Clear();
            _tempDict.Clear();
            lock (_videoArrayQueue)
            {
                _videoArrayQueue.Clear();
            }
            _expectFrameIndex = 0;
            while (_isThreadAlive)
                Thread.Sleep(10);
        }

        /// <summary>
        /// 处理从Sockets获得的数据
        /// </summary>
        /// <param name="mirrorDataInfo"></param>
        private byte[] handleData(ScreenMirrrorDataInfo mirrorDataInfo)
        {
            byte[] dataBuffer = null;
            if (mirrorDataInfo.package_total > 1)
            {
                try
                {
                    // A package whose index is outside 0..package_total-1 is ignored and leaves
                    // the result null.
                    if (mirrorDataInfo.package_index >= 0 && mirrorDataInfo.package_index < mirrorDataInfo.package_total)
                    {
                        SortedDictionary<int, byte[]> packages;
                        if (!_tempDict.TryGetValue(mirrorDataInfo.frame_index, out packages))
                        {
                            packages = new SortedDictionary<int, byte[]>();
                            _tempDict[mirrorDataInfo.frame_index] = packages;
                        }
                        // A repeated index overwrites its earlier copy. The frame is complete when
                        // every index is present and non-empty, and the sorted keys then join the
                        // parts in index order whatever the arrival order: parts 2, 0, 1 of a
                        // 3-part frame join as 0, 1, 2.
                        packages[mirrorDataInfo.package_index] = mirrorDataInfo.data;
                        //收包结束
                        if (packages.Count == mirrorDataInfo.package_total && packages.Values.All(o => o.Count() > 0))
                            dataBuffer = packages.Values.SelectMany(x => x.ToArray()).ToArray();
                    }
                }
                catch (Exception ex)
                {
                    _log.E(ex);
                }
            }
            else
            {
                //只有一个包的情况，直接读取该段数据
                dataBuffer = mirrorDataInfo.data;
            }
            if (dataBuffer != null)
            {
                // Once a frame is whole, its own partial entry and all older partial frames are
                // discarded.
                removeOutdatedData(new MirrorPackageTuple(mirrorDataInfo.frame_index, mirrorDataInfo.IsKeyFrame));
                // TryAdd leaves an existing entry with the same index and flag unchanged.
                _originalDataQueue.TryAdd(
                    new MirrorPackageTuple(mirrorDataInfo.frame_index, mirrorDataInfo.IsKeyFrame), dataBuffer);
            }
            return dataBuffer;
        }

        private void pushByte(byte[] data)
        {
            if (_videoArrayQueue == null)
                return;
            tempByteArray.AddRange(data);
            // The test is strictly greater than, so exactly 12288 buffered bytes wait for more
            // input. For example, 30000 bytes yield two blocks (24576 bytes) and keep 5424.
            while (tempByteArray.Count > DecodeBufferLength)
            {
                var result = tempByteArray.Take(DecodeBufferLength).ToArray();
                lock (_videoArrayQueue)
                {
                    _videoArrayQueue.Enqueue(result);
                }
                tempByteArray.RemoveRange(0, DecodeBufferLength);
            }
        }

        private void removeOutdatedData(MirrorPackageTuple packageTuple)
        {
            try
            {
                foreach (var key in _tempDict.Keys.ToArray())
                {
                    if (key <= packageTuple.FrameIndex && _tempDict.ContainsKey(key))
                    {
                        _tempDict.Remove(key);
                    }
                }
                foreach (var key in _originalDataQueue.Keys.ToArray())
                {
                    // Matches on FrameIndex alone, so both key-frame and non-key entries at or
                    // below the index are removed.
                    if (key.FrameIndex <= packageTuple.FrameIndex && _originalDataQueue.ContainsKey(key))
                    {
                        byte[] outValue;
                        _originalDataQueue.TryRemove(key, out outValue);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }
    }
}
