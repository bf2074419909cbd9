/*
 * Rebuilds frames that arrive split into packages and turns them into one continuous byte stream,
 * handed out in fixed 12288-byte chunks. Add passes each package to handleData, which returns the
 * frame once all of its packages are present. pushByte then appends that frame to tempByteArray
 * and queues every full chunk. Get polls that queue from a consumer thread until a chunk appears
 * or Stop clears _isMirror. After Stop, Start must be called again for Get to wait rather than
 * return null.
 */
using CalraRio.Core.Capture.Core;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CalraRio.Core.Mirror
{
    public class EncoderDataHandler : IDataHandler
    {
        private Log _log = new Log("EncoderDataHandler", false);

        public const int DecodeBufferLength = 12288;

        public bool IsFromTCP { get; set; } = true;

        public bool IsEncode => true;


        public EncoderDataHandler()
        {
        }

        /// <summary>
        /// An incomplete frame reaches pushByte as null; AddRange then throws
        /// ArgumentNullException, which is logged here like any other failure.
        /// </summary>
        public void Add(ScreenMirrrorDataInfo dataInfo)
        {
            try
            {
                pushByte(handleData(dataInfo));
            }
            catch (Exception e)
            {
                _log.E(e);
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
                // Polls every 5 ms. The count check outside the lock is only a hint, so the
                // dequeue checks again under the lock. Returns null once _isMirror is false.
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
            catch (Exception e)
            {
                _log.E($"Get:{e.ToString()}");
            }
            return null;
        }

        public void Start()
        {
            _isMirror = true;
        }

        public void Stop()
        {
            // Clearing _isMirror first releases any caller waiting in Get.
            _isMirror = false;
            _originalDataQueue.Clear();
            _tempDict.Clear();
            lock (_videoArrayQueue)
            {
                _videoArrayQueue.Clear();
            }
            _expectFrameIndex = 0;

            while (_isThreadAlive)
            {
                Thread.Sleep(10);
            }
        }

        private byte[] handleData(ScreenMirrrorDataInfo mirrorDataInfo)
        {
            byte[] data = null;
            if (mirrorDataInfo.package_total > 1)
            {
                try
                {
                    // The first package of a frame creates package_total empty slots. A slot
                    // counts as filled only when its array is nonempty, so an empty package never
                    // completes a frame. A package_index outside the list throws and is logged,
                    // leaving data null.
                    if (!_tempDict.ContainsKey(mirrorDataInfo.frame_index))
                    {
                        _tempDict[mirrorDataInfo.frame_index] = Enumerable.Repeat(new byte[0], mirrorDataInfo.package_total).ToList();
                    }
                    _tempDict[mirrorDataInfo.frame_index][mirrorDataInfo.package_index] = mirrorDataInfo.data;
                    if (_tempDict[mirrorDataInfo.frame_index].All(o => o.Count() > 0))
                    {
                        // Concatenation follows slot order, which is package index order.
                        data = _tempDict[mirrorDataInfo.frame_index].SelectMany(x => x).ToArray();//The buffer seized all,we can use it now.
                    }
                }
                catch (Exception e)
                {
                    _log.E(e);
                }
            }
            else
            {
                // A frame sent as a single package is used as is.
                data = mirrorDataInfo.data;
            }
            if (data != null)
            {
                // Completing frame N drops partial and stored entries for every index up to and
                // including N, so a late package of an older frame starts a fresh entry.
                removeOutdatedData(new MirrorPackageTuple(mirrorDataInfo.frame_index, mirrorDataInfo.IsKeyFrame));
                _originalDataQueue.TryAdd(new MirrorPackageTuple(mirrorDataInfo.frame_index, mirrorDataInfo.IsKeyFrame), data);
            }
            return data;
        }

        private Queue<byte[]> _videoArrayQueue = new Queue<byte[]>();
        private ConcurrentDictionary<MirrorPackageTuple, byte[]> _originalDataQueue = new ConcurrentDictionary<MirrorPackageTuple, byte[]>();
        private Dictionary<int, List<byte[]>> _tempDict = new Dictionary<int, List<byte[]>>();

        private int _expectFrameIndex;
        List<byte> tempByteArray = new List<byte>();

        private void pushByte(byte[] data)
        {
            if (_videoArrayQueue == null)
            {
                return;
            }
            tempByteArray.AddRange(data);

            // The comparison is strictly greater-than: 5000 buffered bytes plus a 20000-byte frame
            // make 25000, which emits two chunks and keeps 424 bytes. An exact 12288 bytes stays
            // buffered until more data arrives.
            while (tempByteArray.Count > DecodeBufferLength)
            {
                var chunk = tempByteArray.Take(DecodeBufferLength).ToArray();
                lock (_videoArrayQueue)
                {
                    _videoArrayQueue.Enqueue(chunk);
                }
                tempByteArray.RemoveRange(0, DecodeBufferLength);
            }
        }


        private bool _isMirror = true;
        private bool _isThreadAlive;

        private void removeOutdatedData(MirrorPackageTuple packageTuple)
        {
            try
            {
                foreach (var item in _tempDict.Keys.ToArray())
                {
                    if (item <= packageTuple.FrameIndex)
                    {//Remove earlier items
                        if (_tempDict.ContainsKey(item))
                        {
                            _tempDict.Remove(item);
                        }
                    }
                }
                foreach (var item in _originalDataQueue.Keys.ToArray())
                {
                    if (item.FrameIndex <= packageTuple.FrameIndex)
                    {//Remove earlier items
                        if (_originalDataQueue.ContainsKey(item))
                        {
                            _originalDataQueue.TryRemove(item, out _);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.E(e);
            }
        }
    }

    /// <summary>
    /// Tuple provides value equality and hashing over both fields, so the same frame index with a
    /// different key-frame flag is a separate dictionary key.
    /// </summary>
    internal class MirrorPackageTuple : Tuple<int, bool>
    {
        public MirrorPackageTuple(int frameIndex, bool isKeyFrame) : base(frameIndex, isKeyFrame)
        {
        }

        public int FrameIndex => Item1;
        public bool IsKeyFrame => Item2;
    }
}
