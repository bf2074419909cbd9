/*
 * TCP client that keeps one connection to a relay server, whose address comes from
 * TestServerConfig or else from ConstantValues, and turns its byte stream into PackageInfo frames.
 * Init connects under initLock, starts a background reader thread and then calls
 * DataSender.startWatch. The reader parses one length-prefixed frame per pass and raises the
 * static PackageArrived event for it. Send writes caller-built frames under _sendLock. The
 * _tcpListen flag ties these together: it marks the link live, keeps the reader looping and is
 * cleared by close, which raises SocketStatusChanged(false) except during Shutdown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SimpleHttpServer;
using PackageInfo = CalraRio.Core.Capture.Sockets.PackageInfo;
using GarroTra.Core.Communication;
using GarroTra.Utilities;
using Log = GarroTra.Utilities.Log;

namespace GarroTra.Core.Remote
{
    /// <summary>
    /// Socket管理
    /// </summary>
    public class SocketManager
    {
        private TcpClient _client;
        private Log _log;
        private Log4netWrapper _log4netWrapper;
        /// <summary>
        /// True only between a successful Connect and the next close, or until Send finds the
        /// client gone. The reader loop runs only while it is set.
        /// </summary>
        private bool _tcpListen;
        private static SocketManager _instance;

        public string ServerAddress { get; private set; }
        public int ServerPort { get; private set; }

        public Log4netWrapper Log4netWrapper => _log4netWrapper;

        public DateTimeOffset LastAccessTime => _lastAccessTime;

        public bool IsWorking => _tcpListen;

        private object _sendLock = new object();

        public SocketManager()
        {
            _log4netWrapper = Log4netWrapper.Create("Main");
            _log = new Log("Server-Socket", true, _log4netWrapper);
            // When Read returns a config, its address and port replace the built-in constants.
            var config = new TestServerConfig().Read();
            if (config != null)
            {
                ServerAddress = config.SocketAddress;
                ServerPort = config.SocketPort;
            }
            else
            {
                ServerAddress = ConstantValues.SocketServerAddress;
                ServerPort = ConstantValues.SocketServerAddressPort;
            }
        }

        public static SocketManager Instance
        {
            // Creates the instance on the first read. The assignment runs on every read but keeps
            // the existing object after the first.
            get { return _instance = _instance ?? new SocketManager(); }
        }

        public bool Init()
        {
            return initSocket();
        }

        /// <summary>
        /// Takes initLock so that shutdown cannot interleave with a connect in initSocket. It
        /// closes without raising SocketStatusChanged and returns true even if nothing was open.
        /// </summary>
        public bool Shutdown()
        {
            lock (initLock)
            {
                _log.I("Shutdown:{0}", _tcpListen);
                if (_tcpListen)
                {
                    close(false);
                }
                _log.I("Shutdown ready");
            }
            return true;
        }

        /// <summary>
        /// A missing or disconnected client clears _tcpListen and returns false silently, with no
        /// event.
        /// </summary>
        public bool Send(byte[] data)
        {
            if (_client == null || !_client.Connected)
            {
                _tcpListen = false;
                return false;
            }

            if (_client != null && _client.Connected)
            {
                try
                {
                    // The lock keeps writes from concurrent callers from interleaving within a
                    // frame. LastAccessTime is stamped only after the flush returns.
                    lock (_sendLock)
                    {
                        _client.GetStream().Write(data, 0, data.Length);
                        _client.GetStream().Flush();
                        _lastAccessTime = System.DateTimeOffset.Now;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    _log.E(ex);
                    // A failed write closes the socket and raises SocketStatusChanged(false)
                    // before returning false.
                    close();
                    return false;
                }
            }

            return false;
        }
        /// <summary>
        /// The event is static, so subscribers attach to the class rather than to one instance.
        /// </summary>
        public static event SocketPackageArrivedEventHandler PackageArrived;

        private void raiseDataArrived(PackageInfo data)
        {
            if (PackageArrived != null)
                PackageArrived(data);
        }

        public static event SocketStatusChangeEventHandler SocketStatusChanged;

        private void raiseSocketDisconnected()
        {
            if (SocketStatusChanged != null)
            {
                SocketStatusChanged.Invoke(false);
            }
        }

        private object initLock = new object();
        /// <summary>
        /// Starts at MinValue and changes only on successful sends, so data read from the server
        /// never moves it.
        /// </summary>
        private DateTimeOffset _lastAccessTime = DateTimeOffset.MinValue;

        #region private method
        /// <summary>
        /// When already connected it returns true at once, so repeated Init calls never open a
        /// second socket or reader thread. Connect blocks until it connects or throws; a failure is
        /// logged and false is returned.
        /// </summary>
        private bool initSocket()
        {
            lock (initLock)
            {
                if (_tcpListen)
                {
                    return true;
                }

                _log.I("init socket[{0}:{1}]", ServerAddress, ServerPort);
                try
                {
                    _client = new TcpClient();
                    _client.Connect(ServerAddress, ServerPort);
                    // The flag must be set before listen runs, since the reader loop exits
                    // immediately while it is false. startWatch is reached only after both the
                    // connect and the thread start have succeeded.
                    _tcpListen = true;
                    listen();
                    DataSender.startWatch();
                    return true;

                }
                catch (Exception ex)
                {
                    _log.E(ex);
                }

                _log.I("init socket end");
                return false;
            }
        }

        /// <summary>
        /// Clearing _tcpListen first ends the reader loop. If a teardown step throws, the remaining
        /// steps are skipped, _client stays set and no event fires.
        /// </summary>
        private void close(bool isRaiseEvent = true)
        {
            try
            {
                _log.I("close socket...");
                _tcpListen = false;
                if (_client != null)
                {
                    _client.Client.Shutdown(SocketShutdown.Both);
                    _client.Client.Disconnect(false);
                    _client.Client.Dispose();
                    _client.Close();
                    _client = null;
                }
                if(isRaiseEvent){
                    raiseSocketDisconnected();
                }
                _log.I("socket has been closed");
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }
        }

        private void listen()
        {
            // Runs on a background thread so it does not hold the process open. PackageArrived is
            // raised on this thread, so a slow subscriber delays reading the next frame.
            var thread = new Thread(() =>
            {
                while (_tcpListen)
                {
                    try
                    {
                        PackageInfo data = null;
                        try
                        {
                            var ns = _client.GetStream();

                            data = new PackageInfo();
                            // Frame layout: a 4-byte total length, a communication version byte,
                            // an extension block version byte, a 2-byte extension length, the
                            // extension bytes, an encrypt-type byte, then the body. Those 9 fixed
                            // bytes include the length field, so totalLength covers the whole
                            // frame.
                            var totalLength = StreamReaderHelper.ReadInt32(ns);
                            _log.I("totalLength:{0}", totalLength);

                            // Fewer than 9 bytes cannot hold the fixed header, so the link is
                            // closed and the thread exits.
                            if (totalLength < 9)
                            {
                                _log.W("bad socket stream!!");
                                if (_tcpListen)
                                {
                                    close(true);
                                }
                                break;
                            }

                            data.SocketCommunicationVersion = StreamReaderHelper.ReadByte(ns);

                            data.ExtensionBlockVersion = StreamReaderHelper.ReadByte(ns);

                            var extLen = StreamReaderHelper.ReadShort(ns);

                            // Keeps the body length non-negative. With totalLength 40 and extLen
                            // 10 the body is 40 - 9 - 10 = 21 bytes, while any extLen above 31 is
                            // rejected and closes the link.
                            if (extLen < 0 || extLen > totalLength - 9)
                            {
                                _log.W("bad socket stream!!");
                                if (_tcpListen)
                                {
                                    close(true);
                                }
                                break;
                            }

                            var extBuffer = new byte[extLen];
                            var extRead = 0;
                            // Loops because one Read may return fewer bytes than requested. If the
                            // stream ends early the loop stops, the unread tail of extBuffer stays
                            // zero, and parsing continues.
                            while (extRead < extLen)
                            {
                                var read = ns.Read(extBuffer, extRead, extLen - extRead);
                                if (read <= 0)
                                {
                                    break;
                                }
                                extRead += read;
                            }
                            data.Extension = extBuffer;

                            data.EncryptType = StreamReaderHelper.ReadByte(ns);

                            int bodyLen = totalLength - 9 - extLen;
                            _log.I("bodyLength:{0}", bodyLen);
                            data.Body = StreamReaderHelper.ReadByteArray(ns, bodyLen);

                            _log.I("Read body finished");

                        }
                        catch (System.IO.IOException ex)
                        {
                            _log.W("read ioException");
                            _log.E(ex);

                            var socketex = ex.InnerException as SocketException;
                            if (socketex != null)
                            {
                                _log.W("socketException:{0}", socketex.ErrorCode);
                                // Interrupted leaves the socket open. Timed-out, aborted and,
                                // while listening, any other socket error close the link and raise
                                // SocketStatusChanged(false). In every case the break below ends
                                // the thread.
                                if (socketex.SocketErrorCode == SocketError.Interrupted)
                                {
                                }
                                else if (socketex.SocketErrorCode == SocketError.TimedOut)
                                {
                                    // socket breaked
                                    // read time out
                                    close();
                                }
                                else if (socketex.SocketErrorCode == SocketError.ConnectionAborted)
                                {
                                    close();
                                }
                                else if (_tcpListen)
                                {
                                    // any other socket error, e.g. the relay reset the connection
                                    close();
                                }
                            }
                            else if (_tcpListen)
                            {
                                // the relay ended the connection
                                close();
                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            _log.W("read error");
                            _log.E(ex);
                            close();
                            break;
                        }

                        // Subscriber exceptions reach the outer catch, which logs them and moves
                        // on to the next frame.
                        if (data != null)
                        {
                            raiseDataArrived(data);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.E(ex);
                    }
                }
            }){IsBackground = true};
            thread.Start();
        }
        #endregion



    }

}
