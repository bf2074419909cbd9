/*
 * Supplies screen-mirror data to a native reader through an unsafe callback: each Read call
 * fetches a buffer from ScreenMirrorDataManager and copies it into the caller's memory.
 */
using System;
using System.Runtime.InteropServices;
using GarroTra.Core.Data;

namespace GarroTra.Data
{
    public sealed class StreamFileInputStream
    {
        public StreamFileInputStream()
        {
            
        }

        public int ReadBufferLength => 1024 * 12;

        public void Dispose()
        {
            
        }

        /// <summary>
        /// Copies at most targetBufferLength bytes from the start of the fetched buffer. A
        /// 20000-byte buffer and a 12288-byte target copy 12288 bytes, and a negative length copies
        /// nothing. Any exception makes it return 0.
        /// </summary>
        public unsafe int Read(void* opaque, byte* targetBuffer, int targetBufferLength)
        {
            try
            {
                Log("Custom Stream Read.");

                DateTimeOffset start = DateTimeOffset.Now;

                var buffer = ScreenMirrorDataManager.Instance.Get();
                int len = Math.Min(buffer.Length, Math.Max(targetBufferLength, 0));

                Log($"Marshal read. Length:{len}");

                Marshal.Copy(buffer, 0, (IntPtr)targetBuffer, len);
                
                double time = (DateTimeOffset.Now - start).TotalMilliseconds;

                Log($"Marshal ready. Cost time:{time}");

                // Reports the bytes actually copied.
                return len;
            }
            catch (Exception e)
            {
                Log("Read error:" + e.ToString());
            }

            return 0;
        }

        private void Log(string str)
        {
        }
    }
}
