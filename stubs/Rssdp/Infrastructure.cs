// Stand-in for the Rssdp library, written for this project: the SSDP socket and the logger the
// program passes.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Rssdp
{
    /// <summary>The program passes NullLogger.Instance; this stand-in logs nothing.</summary>
    public sealed class NullLogger
    {
        public static NullLogger Instance { get; } = new NullLogger();
    }

    /// <summary>Makes the SSDP socket for one local IPv4 address.</summary>
    public class SocketFactory
    {
        private readonly IPAddress _localIp;

        public SocketFactory(string ipAddress)
        {
            _localIp = IPAddress.Parse(ipAddress);
        }

        public Socket CreateSsdpSocket(IPEndPoint multicastEndPoint)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Shared port: the program's three publishers and other SSDP programs bind 1900 too.
            socket.ExclusiveAddressUse = false;
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(new IPEndPoint(IPAddress.Any, multicastEndPoint.Port));
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(multicastEndPoint.Address, _localIp));
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, _localIp.GetAddressBytes());
            return socket;
        }
    }
}

namespace Rssdp.Infrastructure
{
    public class SsdpCommunicationsServer : IDisposable
    {
        public static readonly IPEndPoint MulticastEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        private readonly Socket _socket;
        private volatile bool _disposed;

        public SsdpCommunicationsServer(SocketFactory socketFactory)
        {
            _socket = socketFactory.CreateSsdpSocket(MulticastEndPoint);
        }

        /// <summary>A datagram arrived on the SSDP port: its text and its sender.</summary>
        public event Action<string, IPEndPoint> MessageReceived;

        public void BeginListening()
        {
            new Thread(ReceiveLoop) { IsBackground = true, Name = "SSDP listener" }.Start();
        }

        private void ReceiveLoop()
        {
            var buffer = new byte[8192];
            while (!_disposed)
            {
                try
                {
                    // Polled, so that Dispose ends the loop.
                    if (_socket.Poll(500 * 1000, SelectMode.SelectRead))
                    {
                        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        int n = _socket.ReceiveFrom(buffer, ref from);
                        MessageReceived?.Invoke(Encoding.UTF8.GetString(buffer, 0, n), (IPEndPoint)from);
                    }
                }
                catch (Exception)
                {
                    // Closed by Dispose, or a datagram that could not be read.
                }
            }
        }

        public void SendMessage(string message, IPEndPoint destination)
        {
            _socket.SendTo(Encoding.UTF8.GetBytes(message), destination);
        }

        public void Dispose()
        {
            _disposed = true;
            _socket.Close();
        }
    }
}
