using System;
using System.IO;
using System.Net.Sockets;

namespace SimpleHttpServer
{
    /// <summary>
    /// One mirror connection accepted on the HTTP port. ClientId is the greeting line followed by
    /// ":" and a connection number, for example "ScreenMirror:PHONE1:3" or
    /// "AppAudioMirror:PHONE1:SESSION:4", so the second ':'-separated field is always the peer's
    /// name, which is how the audio connection of a screen mirror is found.
    /// </summary>
    public class MirrorSocketClientItem
    {
        internal MirrorSocketClientItem(string clientId, string greeting, TcpClient client)
        {
            ClientId = clientId;
            Greeting = greeting;
            Client = client;
            WriteStream = client.GetStream();
            ConnectedTime = DateTime.Now;
            try
            {
                RemoteAddress = client.Client.RemoteEndPoint?.ToString();
            }
            catch (Exception)
            {
                RemoteAddress = string.Empty;
            }

            int colon = greeting.IndexOf(':');
            Kind = colon < 0 ? greeting : greeting.Substring(0, colon);
            string rest = colon < 0 ? string.Empty : greeting.Substring(colon + 1);
            int nextColon = rest.IndexOf(':');
            Name = nextColon < 0 ? rest : rest.Substring(0, nextColon);
        }

        public string ClientId { get; private set; }

        /// <summary>
        /// The first line the peer sent, without its line end.
        /// </summary>
        public string Greeting { get; private set; }

        /// <summary>
        /// "ScreenMirror" or "AppAudioMirror".
        /// </summary>
        public string Kind { get; private set; }

        /// <summary>
        /// The peer's name from the greeting (the field after the kind).
        /// </summary>
        public string Name { get; private set; }

        public string RemoteAddress { get; private set; }

        public DateTime ConnectedTime { get; private set; }

        public bool IsAudio
        {
            get { return Kind == MirrorSocketServer.AudioMirrorKind; }
        }

        public bool IsConnected
        {
            get
            {
                try
                {
                    return !_isClosed && Client.Client != null && Client.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        internal TcpClient Client { get; private set; }

        internal Stream WriteStream { get; private set; }

        internal readonly object SendLock = new object();

        private volatile bool _isClosed;

        internal void Close()
        {
            _isClosed = true;
            try
            {
                Client.Close();
            }
            catch (Exception)
            {
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", ClientId, RemoteAddress);
        }
    }
}
