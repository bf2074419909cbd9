/*
 * Reassembles split image frames from their packages and hands each complete frame to a consumer
 * as a single buffer. Add joins packages through handleData and queues only finished frames, and
 * Get polls that queue. Stop clears partial frames and makes Get return null, but frames already
 * queued remain. The file also defines MirrorPackageTuple, a value-equal key made of a frame index
 * and a key-frame flag.
 */
using System.Collections.Generic;
using CalraRio.Core.Capture.Core;
using GarroTra.Core.Model;
using System;
using System.Linq;
using System.Threading;
using GarroTra.Utilities;

namespace CalraRio.Core.Mirror
{
    public class ImageRenderDataHandler : IDataHandler
    {
        private Log _log = new Log("ImageRenderDataHandler", false);

        /// <summary>
        /// Finished frames, one buffer each, guarded by locking the queue itself.
        /// </summary>
        private Queue<byte[]> _cacheData = new Queue<byte[]>();

        private Dictionary<int, SortedDictionary<int, byte[]>> _tempDict = new Dictionary<int, SortedDictionary<int, byte[]>>();

        private bool _isMirror = true;

        public bool IsFromTCP { get; set; }
        /// <summary>
        /// False here because frames leave as whole buffers rather than fixed-size blocks.
        /// </summary>
        public bool IsEncode => false;

        public void Add(ScreenMirrrorDataInfo dataInfo)
        {
            try
            {
                var result = handleData(dataInfo);
                if (result == null) return;
                lock (_cacheData)
                {
                    _cacheData.Enqueue(result);
                }
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }

        public byte[] Get()
        {
            try
            {
                byte[] data = null;
                // Polls every 5 ms and returns null once Stop has cleared _isMirror.
                while (data == null && _isMirror)
                {
                    if (_cacheData.Count < 1)
                    {
                        Thread.Sleep(5);
                        continue;
                    }
                    lock (_cacheData)
                    {
                        data = _cacheData.Dequeue();
                    }
                }
                return data;
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
            return null;
        }

        public void Start()
        {
            _isMirror = true;
        }

        public void Stop()
        {
            _tempDict.Clear();
            _isMirror = false;
        }

        /// <summary>
        /// 处理从Sockets获得的数据
        /// </summary>
        /// <param name="imageInfo"></param>
        private byte[] handleData(ScreenMirrrorDataInfo imageInfo)
        {
            byte[] dataBuffer = null;
            if (imageInfo.package_total > 1)
            {
                try
                {
                    // Out-of-range package indexes, like incomplete frames below, return null, and
                    // Add skips null.
                    if (imageInfo.package_index < 0 || imageInfo.package_index >= imageInfo.package_total)
                        return null;
                    SortedDictionary<int, byte[]> packages;
                    if (!_tempDict.TryGetValue(imageInfo.frame_index, out packages))
                    {
                        packages = new SortedDictionary<int, byte[]>();
                        _tempDict[imageInfo.frame_index] = packages;
                    }
                    // Stored by package index, so the parts join in index order and a repeated
                    // index overwrites its earlier copy.
                    packages[imageInfo.package_index] = imageInfo.data;

                    //收包结束
                    if (packages.Count == imageInfo.package_total && packages.Values.All(o => o.Count() > 0))
                        dataBuffer = packages.Values.SelectMany(x => x.ToArray()).ToArray();
                    else
                        return null;
                }
                catch (Exception ex)
                {
                    // After a failure the buffer stays null, but older partial frames are still
                    // pruned below.
                    _log.E(ex);
                }
            }
            else
            {
                //只有一个包的情况，直接读取该段数据
                dataBuffer = imageInfo.data;
            }
            // Runs for every finished or single-package frame and drops partial entries at or
            // below this index, including the frame's own.
            removeOutdatedData(imageInfo.frame_index);
            return dataBuffer;
        }

        private void removeOutdatedData(int index)
        {
            // The keys are copied to an array first so entries can be removed during the loop.
            foreach (var key in _tempDict.Keys.ToArray())
            {
                if (key <= index && _tempDict.ContainsKey(key))
                {
                    _tempDict.Remove(key);
                }
            }
        }
    }

    /// <summary>
    /// Tuple supplies value equality and hashing over both items, so keys with the same frame index
    /// and flag find the same dictionary entry; FrameIndex and IsKeyFrame just name Item1 and
    /// Item2.
    /// </summary>
    internal class MirrorPackageTuple : Tuple<int, bool>
    {
        public MirrorPackageTuple(int frameIndex, bool isKeyFrame)
          : base(frameIndex, isKeyFrame)
        {
        }

        public int FrameIndex
        {
            get { return Item1; }
        }

        public bool IsKeyFrame
        {
            get { return Item2; }
        }
    }
}
