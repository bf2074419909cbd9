/*
 * Runs a TCP client connection that sends raw bytes and receives length-prefixed packages on a
 * background thread. Connect opens an IPv4 stream socket with keep-alive and reports Connecting,
 * then Connected, through OnStateChangedEvent; it then starts Receiver. Receiver reads a 4-byte
 * length that counts itself, then the rest of the package, and raises OnPackageReceivedEvent with
 * the payload. When the read loop ends with ServerClosed, Disconnect runs on a separate task and
 * reports Disconnected with that error.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GarroTra.Utilities;

namespace CalraRio.Core.Capture.Sockets
{
    public class SocketThread
    {
        /// <summary>
        /// Volatile because the receive thread writes them while other threads read them without a
        /// lock.
        /// </summary>
        private volatile SocketStatus status = SocketStatus.Disconnected;
        private volatile SocketError error = SocketError.Ok;

        /// <summary>
        /// Size of the length prefix, which the length value includes.
        /// </summary>
        private const int PACKAGE_LENGTH_BYTES = 4;

        private Socket socket;
        private NetworkStream networkStream;

        private object @lock = new object();
        public Thread receiveThread;
        private Log _log = new Log("MirrorTV-SocketThread",false);

        public delegate void OnPackageReceived(byte[] data);

        public event OnPackageReceived OnPackageReceivedEvent;

        public delegate void OnStateChanged(SocketStatus status, SocketError error);

        public event OnStateChanged OnStateChangedEvent;

        public SocketStatus Status => status;

        public SocketError Error => error;

        /// <summary>
        /// Set by Connect before the receive thread starts and cleared by Disconnect; Receiver
        /// checks it once per package.
        /// </summary>
        volatile bool isRunning;

        public bool IsRunning { get => isRunning; set => isRunning = value; }

        /// <summary>
        /// Stores the state before raising the event, so handlers reading Status or Error see the
        /// new values.
        /// </summary>
        private void ReportStatus(SocketStatus status, SocketError error= SocketError.Ok)
        {
            this.status = status;
            this.error = error;
            OnStateChangedEvent?.Invoke(status, error);
        }


        /// <summary>
        /// Acts only from Disconnected; in any other state it returns the current status unchanged.
        /// The connect blocks. A SocketException reports Disconnected with Unknown, and the finally
        /// block disposes the socket whenever Connected was not reached.
        /// </summary>
        public SocketStatus Connect(string host, int port)
        {
            if (Status == SocketStatus.Disconnected)
            {
                ReportStatus(SocketStatus.Connecting);
            }
            else
            {
                return Status;
            }
            try
            {
                // Closes any previous socket and stream without raising a Disconnected event.
                Disconnect(false);

                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                socket.Connect(host, port);

                networkStream = new NetworkStream(socket);

                ReportStatus(SocketStatus.Connected);

                IsRunning = true;
                receiveThread = new Thread(Receiver);
                receiveThread.IsBackground = true;
                receiveThread.Start();
            }
            catch (SocketException e)
            {
                _log.E(e);
                ReportStatus(SocketStatus.Disconnected, SocketError.Unknown);
            }
            finally
            {
                if (Status != SocketStatus.Connected)
                {
                    socket.Dispose();
                }
            }
            return Status;
        }

        /// <summary>
        /// Clearing IsRunning stops Receiver after its current read, and closing the socket ends a
        /// blocked read with an exception. The reported error is whatever was last stored.
        /// </summary>
        public void Disconnect(bool isRaiseEvent = true)
        {
            IsRunning = false;

            socket?.Close();
            networkStream?.Close();
            if (isRaiseEvent)
            {
                ReportStatus(SocketStatus.Disconnected, error);
            }

        }

        /// <summary>
        /// Returns false when not connected or when the write or flush throws; the exception is
        /// logged, not rethrown.
        /// </summary>
        public bool SendData(byte[] data)
        {
            if (Status != SocketStatus.Connected)
            {
                return false;
            }
            try
            {
                _log.I(string.Format("SendData:{0}",data.Length));
                networkStream.Write(data, 0, data.Length);
                networkStream.Flush();
                _log.I(string.Format("SendData ....:{0}", data.Length));
                return true;
            }
            catch (Exception e)
            {
                _log.E(e);
                return false;
            }

        }

        private void Receiver()
        {
            while (IsRunning)
            {
                try
                {
                    // Example: a length of 104 means 100 payload bytes follow. A value below 4
                    // ends the loop without setting error, so no automatic Disconnect follows.
                    int packageLength = StreamReaderHelper.ReadInt32(networkStream);
                    if (packageLength < PACKAGE_LENGTH_BYTES)
                    {

                        _log.W("bad socket stream!!");
                        break;
                    }
                    byte[] frameData = StreamReaderHelper.ReadByteArray(networkStream, packageLength - PACKAGE_LENGTH_BYTES);
                    OnPackageReceivedEvent?.Invoke(frameData);
                }
                catch (IOException ioe)
                {
                    _log.W("read ioException");
                    _log.E(ioe.InnerException);

                    if (ioe.InnerException is SocketException se)
                    {
                        _log.W("socketException:{0}", se.ErrorCode);
                        // Code 10004 leaves error as it is; 10060, 10053 and 10054 mark the server
                        // as closed; any other code also leaves error unchanged.
                        switch (se.ErrorCode)
                        {
                            case 10004:
                                // normal
                                break;
                            case 10060:
                                error = SocketError.ServerClosed;
                                break;
                            case 10053:
                                error = SocketError.ServerClosed;
                                break;
                            case 10054:
                                {
                                    error = SocketError.ServerClosed;
                                }
                                break;
                            default: break;
                        }
                    }
                    else
                    {
                        // The stream ended (EndOfStreamException) or failed without a socket error.
                        error = SocketError.ServerClosed;
                    }
                    break;
                }
                catch (Exception e)
                {
                    _log.E(e);
                    error = SocketError.ServerClosed;
                    break;
                }

            }
            // Only ServerClosed triggers Disconnect. It runs on a task, so the receive thread ends
            // without waiting for the state handlers.
            if (error == SocketError.ServerClosed)
            {
                Task.Factory.StartNew(() =>
                {
                    this.Disconnect();
                });
            }
        }
    }

}
