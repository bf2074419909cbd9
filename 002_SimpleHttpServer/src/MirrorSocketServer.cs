using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using CalraRio.Core.Capture.Sockets;
using GarroTra.Utilities;

namespace SimpleHttpServer
{
    public delegate void LocalSocketServerDataArrivedEventHandler(PackageInfo pkg, string clientId);

    /// <summary>
    /// The mirror connections that arrive on the HTTP port. A connection whose first line is
    /// "ScreenMirror:..." or "AppAudioMirror:..." is handed over by HttpServer; from then on both
    /// directions carry frames: an int32 big-endian total length that counts its own 4 bytes,
    /// then the version byte, the extension-version byte, the int16 extension length, the
    /// extension, the encrypt-type byte and the body. Each frame read is raised through
    /// LocalSocketServerDataArrived with the connection's client id; the client is removed when
    /// the peer closes.
    /// </summary>
    public class MirrorSocketServer
    {
        public const string ScreenMirrorKind = "ScreenMirror";
        public const string AudioMirrorKind = "AppAudioMirror";

        /// <summary>
        /// The smallest frame: 4 length bytes and 5 header bytes with no extension and no body.
        /// </summary>
        private const int MinFrameLength = 9;

        /// <summary>
        /// Anything longer is taken as a broken stream rather than allocated.
        /// </summary>
        private const int MaxFrameLength = 64 * 1024 * 1024;

        private static readonly Log _log = new Log("MirrorSocketServer");

        private static readonly Lazy<MirrorSocketServer> _instance = new Lazy<MirrorSocketServer>(() => new MirrorSocketServer());

        public static MirrorSocketServer Instance
        {
            get { return _instance.Value; }
        }

        private readonly Dictionary<string, MirrorSocketClientItem> _clients = new Dictionary<string, MirrorSocketClientItem>();

        private int _connectionIndex;

        private MirrorSocketServer()
        {
        }

        /// <summary>
        /// Raised once per frame read from a mirror connection, on that connection's thread.
        /// </summary>
        public event LocalSocketServerDataArrivedEventHandler LocalSocketServerDataArrived;

        /// <summary>
        /// True when line is a mirror greeting rather than an HTTP request line.
        /// </summary>
        public static bool IsGreeting(string line)
        {
            if (line == null)
            {
                return false;
            }
            return line.StartsWith(ScreenMirrorKind + ":", StringComparison.Ordinal)
                || line.StartsWith(AudioMirrorKind + ":", StringComparison.Ordinal);
        }

        public bool IsSocketReady(string clientId)
        {
            MirrorSocketClientItem item = getClient(clientId);
            return item != null && item.IsConnected;
        }

        /// <summary>
        /// Writes one already framed package to the client. False when the client is unknown,
        /// the frame is empty or the write fails; a failed write closes the connection.
        /// </summary>
        public bool Send(string clientId, byte[] frame)
        {
            if (frame == null || frame.Length == 0)
            {
                return false;
            }
            MirrorSocketClientItem item = getClient(clientId);
            if (item == null || !item.IsConnected)
            {
                return false;
            }
            try
            {
                lock (item.SendLock)
                {
                    item.WriteStream.Write(frame, 0, frame.Length);
                    item.WriteStream.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.W("send to {0} failed: {1}", clientId, ex.Message);
                item.Close();
                return false;
            }
        }

        public List<MirrorSocketClientItem> GetAllClientItems()
        {
            lock (_clients)
            {
                return _clients.Values.ToList();
            }
        }

        /// <summary>
        /// Runs a mirror connection on the calling thread until the peer closes it or the stream
        /// breaks. readStream is where the greeting was read from (it may hold bytes already
        /// buffered); writes go straight to the client's network stream.
        /// </summary>
        internal void Serve(TcpClient client, Stream readStream, string greeting)
        {
            int index = Interlocked.Increment(ref _connectionIndex);
            string clientId = greeting + ":" + index;
            var item = new MirrorSocketClientItem(clientId, greeting, client);
            lock (_clients)
            {
                _clients[clientId] = item;
            }
            _log.I("mirror client connected: {0} from {1}", clientId, item.RemoteAddress);

            try
            {
                readFrames(item, readStream);
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is SocketException || ex is ObjectDisposedException || ex is EndOfStreamException)
                {
                    _log.I("mirror client {0} closed: {1}", clientId, ex.Message);
                }
                else
                {
                    _log.E(ex);
                }
            }
            finally
            {
                lock (_clients)
                {
                    MirrorSocketClientItem current;
                    if (_clients.TryGetValue(clientId, out current) && current == item)
                    {
                        _clients.Remove(clientId);
                    }
                }
                item.Close();
                _log.I("mirror client removed: {0}", clientId);
            }
        }

        private void readFrames(MirrorSocketClientItem item, Stream stream)
        {
            while (item.IsConnected)
            {
                int totalLength = StreamReaderHelper.ReadInt32(stream);
                if (totalLength < MinFrameLength || totalLength > MaxFrameLength)
                {
                    _log.W("bad frame length {0} from {1}, closing", totalLength, item.ClientId);
                    return;
                }

                byte[] data = StreamReaderHelper.ReadByteArray(stream, totalLength - 4);
                if (data == null || data.Length != totalLength - 4)
                {
                    // The peer closed in the middle of a frame.
                    return;
                }

                PackageInfo package;
                try
                {
                    package = PackageInfo.Parse(data);
                }
                catch (ArgumentException ex)
                {
                    // The length prefix was sound, so the stream is still in step: drop only
                    // this frame.
                    _log.W("dropped a frame from {0}: {1}", item.ClientId, ex.Message);
                    continue;
                }
                package.TotalLength = totalLength;
                package.IsFromTCP = true;

                raiseDataArrived(package, item.ClientId);
            }
        }

        private void raiseDataArrived(PackageInfo package, string clientId)
        {
            LocalSocketServerDataArrivedEventHandler handler = LocalSocketServerDataArrived;
            if (handler == null)
            {
                return;
            }
            foreach (LocalSocketServerDataArrivedEventHandler single in handler.GetInvocationList())
            {
                try
                {
                    single(package, clientId);
                }
                catch (Exception ex)
                {
                    _log.E(ex);
                }
            }
        }

        private MirrorSocketClientItem getClient(string clientId)
        {
            if (clientId == null)
            {
                return null;
            }
            lock (_clients)
            {
                MirrorSocketClientItem item;
                _clients.TryGetValue(clientId, out item);
                return item;
            }
        }
    }
}
