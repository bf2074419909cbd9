/*
 * Wraps a SocketThread for one mirroring connection. After a successful connect it sends a
 * one-line UTF-8 greeting naming the client kind and machine. Outgoing ToTargetBodyInfo messages
 * are protobuf-serialized and framed without encryption. Incoming raw packets are parsed, and
 * their body is deserialized back into ToTargetBodyInfo and raised through
 * PackageEntityReceivedEvent. Status, Error and IsConnected are read straight from the
 * SocketThread and are never stored here.
 */
using CalraRio.Core.Mirror;
using GarroTra.Core.Communication;
using GarroTra.Core.Data;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace CalraRio.Core.Capture.Sockets
{
    public class SocketHandler
    {
        private Log _log = new Log("MirrorTV-SocketHandler", false);

        public SocketThread SocketThread { get; private set; }

        internal SocketHandler()
        {
            SocketThread = new SocketThread();
            // The handler is subscribed once, in the constructor, so every package the thread
            // receives passes through OnSocketDataReceived for the handler's whole lifetime.
            SocketThread.OnPackageReceivedEvent += OnSocketDataReceived;
        }

        public delegate void PackageEntityReceived(ToTargetBodyInfo entity);
        public event PackageEntityReceived PackageEntityReceivedEvent;
        private void OnSocketDataReceived(byte[] allData)
        {
            var info = PackageInfo.Parse(allData);
            byte[] data = info.Body;
            ToTargetBodyInfo toTargetBody = null;
            // A package without a body still raises the event, with a null entity, so subscribers
            // must handle null.
            if (data != null)
            {
                toTargetBody = GoogleProtoBufHelper.DeserializeFromByte<ToTargetBodyInfo>(data);
            }
            PackageEntityReceivedEvent?.Invoke(toTargetBody);
        }

        public SocketStatus Status => SocketThread.Status;

        public SocketError Error => SocketThread.Error;

        public bool IsConnected { get => SocketThread.Status == SocketStatus.Connected; }

        public SocketStatus Connect(string host, int port)
        {
            var result = SocketThread.Connect(host, port);

            if (result == SocketStatus.Connected)
            {
                // The greeting is sent only when the connect returned Connected. For a machine
                // named PC1 the bytes are "ScreenMirror:PC1\r\n".
                var clientinfo = "ScreenMirror:" + Environment.MachineName + "\r\n";
                SocketThread.SendData(Encoding.UTF8.GetBytes(clientinfo));
            }
            return result;
        }
        public SocketStatus ConnectAudio(string host, int port)
        {
            var result = SocketThread.Connect(host, port);

            if (result == SocketStatus.Connected)
            {
                // This is the same greeting scheme as Connect, but it uses the AppAudioMirror
                // prefix and appends the current session id as a third colon-separated field.
                var clientinfo = "AppAudioMirror:" + Environment.MachineName + ":" + StringHelper.CurrentSessionId + "\r\n";
                SocketThread.SendData(Encoding.UTF8.GetBytes(clientinfo));
            }
            return result;
        }

        public void Disconnect()
        {
            SocketThread.Disconnect(true);
        }

        public bool SendPackage(ToTargetBodyInfo packageEntity)
        {
            var data = GoogleProtoBufHelper.SerializeToByte(packageEntity);
            // This framing matches FrameDataRequestProcessor.FrameData: a protobuf body, no id,
            // and EncryptTypes.None.
            byte[] package = DataSender.getPackage(data, null, EncryptTypes.None);
            return SocketThread.SendData(package);
        }
    }
}
