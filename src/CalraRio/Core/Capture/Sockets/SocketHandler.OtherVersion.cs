/*
 * Wraps a SocketThread for screen-mirror traffic. Outgoing ToTargetBodyInfo entities are
 * serialized, framed by DataSender.getPackage and sent. Each package the thread reports is parsed,
 * and its body is deserialized and raised through PackageEntityReceivedEvent. Connect writes a
 * plain text header right after a successful connection, so it has to come before any SendPackage
 * call. Status, Error and IsConnected only read the thread's state.
 */
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;
using System.Text;
using static CalraRio.Core.Capture.Sockets.SocketThread;

namespace CalraRio.Core.Capture.Sockets
{
    public class SocketHandler
    {
        public delegate void PackageEntityReceived(ToTargetBodyInfo entity);
        public event PackageEntityReceived PackageEntityReceivedEvent;

        public SocketThread SocketThread { get; private set; }
        Log _log = new Log("MirrorTV-SocketHandler");
        internal SocketHandler()
        {
            SocketThread = new SocketThread();
            // The handler subscribes in its only constructor, so every package the thread reports
            // reaches OnSocketDataReceived for as long as this handler exists.
            SocketThread.OnPackageReceivedEvent += OnSocketDataReceived;
        }

        private void  OnSocketDataReceived(byte[] allData)
        {
            var packageInfo = PackageInfo.Parse(allData);

            var body = packageInfo.Body;
            // A package without a body still raises the event, with a null entity, so subscribers
            // have to handle null.
            var entity = body == null ? null : body.DeserializeFromByte<ToTargetBodyInfo>();

            PackageEntityReceivedEvent?.Invoke(entity);
        }

        public void Disconnect()
        {
            SocketThread.Disconnect(true);
        }

        /// <param name="packageEntity"> packageEntity: 信息包实体</param>
        public bool SendPackage(ToTargetBodyInfo packageEntity)
        {
            var package = GarroTra.Core.Communication.DataSender.getPackage(packageEntity.SerializeToByte());
            // The result is SendData's answer for the framed bytes, not any reply from the other
            // side.
            return SocketThread.SendData(package);
        }

        public SocketStatus Status
        {
            get
            {
                return SocketThread.Status;
            }
        }
        public SocketError Error
        {
            get
            {
                return SocketThread.Error;
            }
        }

        public bool IsConnected
        {
            get
            {
                // Only Connected counts here; Connecting and Disconnected both give false.
                return SocketThread.Status == SocketStatus.Connected;
            }
        }

        /// <param name="host"> host: 服务器IP地址/域名</param>
        /// <param name="port"> port: 连接端口</param>
        /// <returns> SocketStatus</returns>
        public SocketStatus Connect(string host, int port)
        {
            var status = SocketThread.Connect(host, port);

            if (status == SocketStatus.Connected)
            {
                // The header is raw UTF-8 text ending in CR LF and is not framed by getPackage.
                // For a machine named PC1 it is ScreenMirror:PC1 followed by CR LF. Its send
                // result is not checked, so Connect still returns Connected.
                string header = "ScreenMirror:" + Environment.MachineName + "\r\n";

                byte[] headerBytes = Encoding.UTF8.GetBytes(header);
                SocketThread.SendData(headerBytes);
            }
            return status;
        }
    }
}
