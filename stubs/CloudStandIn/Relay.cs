/*
 * Stand-in written for this project: the cloud relay socket server. It reads the program's frames
 * (DataSender.getPackage), logs each request's body type to the console and to relay.txt, and
 * answers every request but a heartbeat or a feedback with a Feedback for the request's id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GarroTra.Core.Communication;
using GarroTra.Core.Model;
using GarroTra.Utilities;

namespace CloudStandIn
{
    public class Relay
    {
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly string _folder;

        public int Port { get; }

        public Relay(int port, string folder)
        {
            _folder = folder;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
            }
        }

        private void accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    log("connection from {0}", client.Client.RemoteEndPoint);
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                while (true)
                {
                    var length = stream.ReadInt32();
                    stream.ReadByteArray(2);
                    var extension = stream.ReadByteArray(stream.ReadShort());
                    StreamReaderHelper.ReadByte(stream);
                    var request = stream.ReadByteArray(length - 9 - extension.Length).DeserializeFromByte<ToServerBodyInfo>();
                    log("request {0} {1}", request.type, request.ID);
                    if (request.type == ToServerBodyTypes.Heartbeat || request.type == ToServerBodyTypes.FeedbackToServer)
                    {
                        continue;
                    }
                    var feedback = new FeedbackInfo { type = FeedbackTypes.Received, message = string.Empty, request_id = request.id };
                    var body = new ToTargetBodyInfo { id = Guid.NewGuid().ToJavaGUIDFormat(), type = BodyTypes.Feedback, content = GoogleProtoBufHelper.SerializeToByte(feedback) };
                    var frame = DataSender.getPackage(GoogleProtoBufHelper.SerializeToByte(body), null, EncryptTypes.None);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception ex)
            {
                log("connection closed: {0}", ex.Message);
                client.Close();
            }
        }

        private void log(string format, params object[] args)
        {
            var line = "relay: " + string.Format(format, args);
            Console.WriteLine(line);
            lock (_clients)
            {
                File.AppendAllText(Path.Combine(_folder, "relay.txt"), line + Environment.NewLine);
            }
        }
    }
}
