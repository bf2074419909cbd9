/*
 * Rebuilds frames from numbered packages and gives them to a polling consumer that skips backlog.
 * For a frame that is still partial, handleData keeps a list of package_total slots, each starting
 * as an empty array. It fills the slots by package_index and joins them once none is empty;
 * completing a frame also removes that frame and any older pending ones. Add can also write each
 * result to the temp mirror folder as a .jpg, then queues every non-null result. Get waits in 5 ms
 * steps and, after taking a frame, discards the queue if more than three frames are still waiting.
 */
using CalraRio.Core.Capture.Core;
using GarroTra;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace CalraRio.Core.Mirror
{
    public class ImageRenderDataHandler : IDataHandler
    {
        private Log _log = new Log("ImageRenderDataHandler", false);

        public bool IsFromTCP { get; set; } = false;

        public bool IsEncode => false;

        public ImageRenderDataHandler()
        {
        }
        public void Add(ScreenMirrrorDataInfo dataInfo)
        {
            try
            {
                var data = handleData(dataInfo);
                // The file write happens before the null check, and any exception from it is
                // swallowed by the empty catch below.
                if (Directory.Exists(ConstantValues.AppDataTempMirror) && _isWriteToFolder)
                {
                    // The name uses local time down to milliseconds, so two frames in the same
                    // millisecond share a name and the later one overwrites the earlier.
                    var imageFile = Path.Combine(ConstantValues.AppDataTempMirror, DateTime.Now.ToString("MM-dd-HH-mm-ss-fff") + ".jpg");
                    try
                    {
                        File.WriteAllBytes(imageFile, data);
                    }
                    catch { }
                }
                if (data == null)
                {
                    return;
                }
                lock (_cacheData)
                {
                    _cacheData.Enqueue(data);
                }
            }
            catch (Exception e)
            {
                _log.E(e);
            }
        }

        public byte[] Get()
        {
            try
            {
                byte[] buffer = null;
                while (buffer == null && _isMirror)
                {
                    if (_cacheData.Count >= 1)
                    {
                        lock (_cacheData)
                        {
                            buffer = _cacheData.Dequeue();
                            // With 5 frames queued, one is taken and the remaining 4 exceed 3, so
                            // all of them are dropped; with 4 queued, the remaining 3 are kept.
                            if (_cacheData.Count > 3)
                            {
                                Debug.WriteLine("throw outdate frames");
                                _cacheData.Clear();
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(5);
                    }
                }
                return buffer;
            }
            catch (Exception e)
            {
                _log.E(e);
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

        private Queue<byte[]> _cacheData = new Queue<byte[]>();
        private bool _isWriteToFolder;

        /// <summary>
        /// Frame index to package slots, where an empty array marks a package not yet received.
        /// </summary>
        private Dictionary<int, List<byte[]>> _tempDict = new Dictionary<int, List<byte[]>>();

        private byte[] handleData(ScreenMirrrorDataInfo mirrorDataInfo)
        {
            byte[] data = null;
            if (mirrorDataInfo.package_total > 1)
            {
                try
                {
                    if (!_tempDict.ContainsKey(mirrorDataInfo.frame_index))
                    {
                        // The list size comes from the first package seen for this frame. An index
                        // outside it throws, and the catch below logs the error and returns null.
                        _tempDict[mirrorDataInfo.frame_index] = Enumerable.Repeat(new byte[0], mirrorDataInfo.package_total).ToList();
                    }
                    _tempDict[mirrorDataInfo.frame_index][mirrorDataInfo.package_index] = mirrorDataInfo.data;
                    // A package with empty data leaves its slot looking unfilled, so that frame
                    // stays pending.
                    if (_tempDict[mirrorDataInfo.frame_index].All(o => o.Count() > 0))
                    {
                        data = _tempDict[mirrorDataInfo.frame_index].SelectMany(x => x).ToArray();//The buffer seized all,we can use it now.
                        // Drops this frame and all lower-numbered pending frames, the same rule as
                        // in removeOutdatedData.
                        removeOutdatedData(mirrorDataInfo.frame_index);
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    _log.E(e);
                }
            }
            else
            {
                // A single-package frame is returned as it is and leaves _tempDict unchanged.
                data = mirrorDataInfo.data;
            }

            return data;
        }

        private void removeOutdatedData(int index)
        {
            foreach (var item in _tempDict.Keys.ToArray())
            {
                if (item <= index)
                {
                    if (_tempDict.ContainsKey(item))
                    {
                        _tempDict.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Starts true, so Get waits for frames before Start is called; Stop sets it to false,
        /// which ends that wait.
        /// </summary>
        private bool _isMirror = true;
    }
}
