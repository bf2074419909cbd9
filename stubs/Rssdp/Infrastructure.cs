// Stand-in for the Rssdp library, written for this project: the UDP side (socket factory and
// communications server) and the logger interface.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Rssdp
{
    public interface ISsdpLogger
    {
        void LogInfo(string message);
        void LogError(string message);
    }

    public sealed class NullLogger : ISsdpLogger
    {
        public static NullLogger Instance { get; } = new NullLogger();
        private NullLogger() { }
        public void LogInfo(string message) { }
        public void LogError(string message) { }
    }

    /// <summary>Makes the SSDP socket for one local IPv4 address (null or empty: any interface).</summary>
    public class SocketFactory : Rssdp.Infrastructure.ISocketFactory
    {
        private readonly IPAddress _localIp;

        public SocketFactory(string ipAddress)
        {
            _localIp = string.IsNullOrEmpty(ipAddress) ? IPAddress.Any : IPAddress.Parse(ipAddress);
        }

        public Socket CreateSsdpSocket(IPEndPoint multicastEndPoint)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                // Shared port: several publishers in this process and other SSDP programs bind 1900 too.
                socket.ExclusiveAddressUse = false;
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socket.Bind(new IPEndPoint(IPAddress.Any, multicastEndPoint.Port));
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                    new MulticastOption(multicastEndPoint.Address, _localIp));
                if (!_localIp.Equals(IPAddress.Any))
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, _localIp.GetAddressBytes());
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 4);
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);
                return socket;
            }
            catch
            {
                socket.Close();
                throw;
            }
        }
    }
}

namespace Rssdp.Infrastructure
{
    public interface ISocketFactory
    {
        Socket CreateSsdpSocket(IPEndPoint multicastEndPoint);
    }

    public interface ISsdpCommunicationsServer : IDisposable
    {
        /// <summary>A datagram arrived on the SSDP port: its text and its sender.</summary>
        event Action<string, IPEndPoint> MessageReceived;
        void BeginListening();
        void SendMessage(string message, IPEndPoint destination);
        void SendMulticastMessage(string message);
    }

    public class SsdpCommunicationsServer : ISsdpCommunicationsServer
    {
        public static readonly IPEndPoint MulticastEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        private readonly ISocketFactory _factory;
        private readonly object _lock = new object();
        private Socket _socket;
        private Thread _thread;
        private volatile bool _disposed;

        public event Action<string, IPEndPoint> MessageReceived;

        public SsdpCommunicationsServer(ISocketFactory socketFactory)
        {
            _factory = socketFactory ?? throw new ArgumentNullException(nameof(socketFactory));
        }

        private Socket Socket
        {
            get
            {
                lock (_lock)
                {
                    if (_disposed) throw new ObjectDisposedException(nameof(SsdpCommunicationsServer));
                    return _socket ?? (_socket = _factory.CreateSsdpSocket(MulticastEndPoint));
                }
            }
        }

        public void BeginListening()
        {
            lock (_lock)
            {
                if (_thread != null) return;
                var socket = Socket;
                _thread = new Thread(() => ReceiveLoop(socket)) { IsBackground = true, Name = "SSDP listener" };
                _thread.Start();
            }
        }

        private void ReceiveLoop(Socket socket)
        {
            var buffer = new byte[8192];
            while (!_disposed)
            {
                try
                {
                    if (!socket.Poll(500 * 1000, SelectMode.SelectRead)) continue;
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int n = socket.ReceiveFrom(buffer, ref from);
                    MessageReceived?.Invoke(Encoding.UTF8.GetString(buffer, 0, n), (IPEndPoint)from);
                }
                catch (Exception)
                {
                    if (_disposed) return;
                    Thread.Sleep(100);
                }
            }
        }

        public void SendMessage(string message, IPEndPoint destination)
        {
            var data = Encoding.UTF8.GetBytes(message);
            Socket.SendTo(data, destination);
        }

        public void SendMulticastMessage(string message) => SendMessage(message, MulticastEndPoint);

        public void Dispose()
        {
            Socket socket;
            lock (_lock)
            {
                if (_disposed) return;
                _disposed = true;
                socket = _socket;
                _socket = null;
            }
            socket?.Close();
        }
    }
}
