using System;
using System.IO;

namespace SimpleHttpServer
{
    /// <summary>
    /// Collects a request body: in memory up to a limit, in a temporary file (deleted when the
    /// stream is closed) beyond it, so a whole-file upload does not have to fit in memory.
    /// </summary>
    internal class RequestBodyBuffer
    {
        public const int MemoryLimit = 16 * 1024 * 1024;

        private Stream _stream;
        private bool _isFile;

        public RequestBodyBuffer(long expectedLength)
        {
            if (expectedLength > MemoryLimit)
            {
                _stream = createTempFile();
                _isFile = true;
            }
            else
            {
                _stream = new MemoryStream(expectedLength > 0 ? (int)expectedLength : 0);
            }
        }

        public long Length
        {
            get { return _stream.Length; }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (!_isFile && _stream.Length + count > MemoryLimit)
            {
                Stream file = createTempFile();
                var memory = (MemoryStream)_stream;
                memory.Position = 0;
                memory.CopyTo(file);
                memory.Dispose();
                _stream = file;
                _isFile = true;
            }
            _stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// The body, positioned at its start.
        /// </summary>
        public Stream Finish()
        {
            _stream.Flush();
            _stream.Position = 0;
            return _stream;
        }

        public void Discard()
        {
            try
            {
                _stream.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private static Stream createTempFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "SimpleHttpServer_" + Guid.NewGuid().ToString("N") + ".body");
            return new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose);
        }
    }
}
