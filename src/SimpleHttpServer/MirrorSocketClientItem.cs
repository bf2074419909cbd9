using System.Net.Sockets;

namespace SimpleHttpServer
{
    /// <summary>
    /// One mirror connection. ClientId is the greeting line followed by ":" and a connection
    /// number, for example "ScreenMirror:PHONE1:3" or "AppAudioMirror:PHONE1:SESSION:4": the
    /// second ':'-separated field is the peer's name, by which the audio connection of a screen
    /// mirror is found.
    /// </summary>
    public class MirrorSocketClientItem
    {
        internal MirrorSocketClientItem(string clientId, NetworkStream stream)
        {
            ClientId = clientId;
            Stream = stream;
        }

        public string ClientId { get; private set; }

        internal NetworkStream Stream { get; private set; }
    }
}
