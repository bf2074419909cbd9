using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using CalraRio.Core.Capture.Sockets;
using GarroTra.Utilities;

namespace SimpleHttpServer
{
    public delegate void LocalSocketServerDataArrivedEventHandler(PackageInfo pkg, string clientId);

    /// <summary>
    /// The mirror connections HttpServer hands over. Both directions carry frames: an int32
    /// big-endian total length that counts its own 4 bytes, then the package PackageInfo.Parse
    /// reads. Each frame read is raised with the connection's client id.
    /// </summary>
    public class MirrorSocketServer
    {
        private static readonly Log _log = new Log("MirrorSocketServer");

        public static MirrorSocketServer Instance { get; } = new MirrorSocketServer();

        private readonly Dictionary<string, MirrorSocketClientItem> _clients = new Dictionary<string, MirrorSocketClientItem>();

        private int _connectionIndex;

        public event LocalSocketServerDataArrivedEventHandler LocalSocketServerDataArrived;

        public bool IsSocketReady(string clientId)
        {
            lock (_clients)
            {
                return _clients.ContainsKey(clientId);
            }
        }

        /// <summary>
        /// Writes one framed package to the client; false when it is not connected or the write
        /// fails.
        /// </summary>
        public bool Send(string clientId, byte[] frame)
        {
            MirrorSocketClientItem item;
            lock (_clients)
            {
                if (!_clients.TryGetValue(clientId, out item))
                {
                    return false;
                }
            }
            try
            {
                lock (item)
                {
                    item.Stream.Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.W("send to {0} failed: {1}", clientId, ex.Message);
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
        /// Reads the connection's frames on the calling thread until the peer closes it.
        /// </summary>
        internal void Serve(string greeting, NetworkStream stream)
        {
            var item = new MirrorSocketClientItem(greeting + ":" + Interlocked.Increment(ref _connectionIndex), stream);
            lock (_clients)
            {
                _clients.Add(item.ClientId, item);
            }
            _log.I("mirror client connected: {0}", item.ClientId);
            try
            {
                while (true)
                {
                    int totalLength = stream.ReadInt32();
                    LocalSocketServerDataArrived?.Invoke(PackageInfo.Parse(stream.ReadByteArray(totalLength - 4)), item.ClientId);
                }
            }
            catch (Exception ex)
            {
                _log.I("mirror client {0} closed: {1}", item.ClientId, ex.Message);
            }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(item.ClientId);
                }
            }
        }
    }
}
