using System;
using System.Threading;

namespace GarroTra.Utilities
{
    /// <summary>
    /// Counts the mirror instances this process has added; the count names the HTTP server
    /// threads.
    /// </summary>
    public class MultiInstanceDetector
    {
        private static readonly MultiInstanceDetector _instance = new MultiInstanceDetector();
        private int _index = 0;

        public static MultiInstanceDetector Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// 0 until the first AddMirrorInstance, then 1, 2, ...
        /// </summary>
        public int Index
        {
            get
            {
                return _index;
            }
        }

        /// <summary>
        /// Raised after AddMirrorInstance has moved Index on, on the caller's thread.
        /// </summary>
        public event Action OnIndexChanged;

        public void AddMirrorInstance()
        {
            Interlocked.Increment(ref _index);
            OnIndexChanged?.Invoke();
        }
    }
}
