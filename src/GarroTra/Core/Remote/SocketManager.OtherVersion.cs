/*
 * TCP client for a relay server, whose address comes from TestServerConfig or else from
 * ConstantValues. Init connects and starts a background reader thread, which decodes
 * length-prefixed frames into PackageInfo objects and raises the static PackageArrived event for
 * each one. Send writes caller-built bytes under a send lock. The _tcpListen flag is the shared
 * state: it marks the connection live, keeps the reader loop running and is cleared by close.
 * close also raises SocketStatusChanged(false) unless it was called from Shutdown. initLock
 * serializes Init and Shutdown.
 */
using SimpleHttpServer;
using GarroTra.Utilities;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace GarroTra.Core.Remote
{
    public class SocketManager
    {

        private TcpClient _client;

        private Utilities.Log _log;
        private Utilities.Log4netWrapper _log4netWrapper;
        public Utilities.Log4netWrapper Log4netWrapper => _log4netWrapper;

        public string ServerAddress { get; private set; }
        public int ServerPort { get; private set; }

        /// <summary>
        /// Starts at MinValue and is moved only by successful Send calls, so it reflects the last
        /// write, not the last read.
        /// </summary>
        private DateTimeOffset _lastAccessTime = DateTimeOffset.MinValue;
        public DateTimeOffset LastAccessTime => _lastAccessTime;

        /// <summary>
        /// Set once Connect succeeds, and cleared by close or by Send finding no connected client.
        /// The reader thread stops looping as soon as it is false.
        /// </summary>
        private bool _tcpListen = false;
        public bool IsWorking => _tcpListen;

        private object _sendLock = new object();

        public SocketManager()
        {
            _log4netWrapper = Utilities.Log4netWrapper.Create("Main");
            _log = new Utilities.Log("Server-Socket", true, _log4netWrapper);
            // When Read returns a config, its address and port replace the built-in constants.
            TestServerConfig config = new TestServerConfig().Read();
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

        private static SocketManager _instance;

        /// <summary>
        /// Creates the instance on its first access.
        /// </summary>
        public static SocketManager Instance => _instance ?? (_instance = new SocketManager());
        /// <summary>
        /// These events are static, so handlers attach to the class and receive notifications from
        /// whichever instance raises them.
        /// </summary>
        public static event SocketPackageArrivedEventHandler PackageArrived;
        public static event SocketStatusChangeEventHandler SocketStatusChanged;

        public bool Init()
        {
            return initSocket();
        }

        /// <summary>
        /// Closes with isRaiseEvent false, so a deliberate shutdown does not fire
        /// SocketStatusChanged. It returns true whether or not a connection existed.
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
        /// Without a connected client it clears _tcpListen and returns false without raising any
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
                    // The lock keeps concurrent callers from interleaving their bytes within one
                    // frame on the shared stream.
                    lock (_sendLock)
                    {
                        _client.GetStream().Write(data, 0, data.Length);
                        _client.GetStream().Flush();
                        _lastAccessTime = DateTimeOffset.Now;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // A failed write tears the connection down through close, which raises
                    // SocketStatusChanged(false).
                    _log.E(ex);
                    close();
                    return false;
                }
            }

            return false;
        }

        private object initLock = new object();
        /// <summary>
        /// Under initLock, a live connection makes this return true at once, so repeated Init calls
        /// never open a second socket or reader thread. Connect blocks the caller until it succeeds
        /// or throws; on failure the error is logged and false is returned.
        /// </summary>
        private bool initSocket()
        {
            lock (initLock)
            {
                if (_tcpListen)
                    return true;
                _log.I("init socket[{0}:{1}]", ServerAddress, ServerPort);
                try
                {
                    _client = new TcpClient();
                    _client.Connect(ServerAddress, ServerPort);
                    // The flag must be set before listen runs, because the reader loop exits
                    // immediately while it is false.
                    _tcpListen = true;
                    listen();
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
        /// Clearing _tcpListen first stops the reader loop from starting another pass. If any
        /// teardown call throws, the remaining steps are skipped, _client stays set and no event is
        /// raised.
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
                if (isRaiseEvent)
                {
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
            // Runs on a background thread so it does not keep the process alive. Each pass reads
            // exactly one frame and raises PackageArrived on this thread, so a slow handler delays
            // the next read.
            Thread thread = new Thread(() =>
            {

                while (_tcpListen)
                {
                    try
                    {
                        PackageInfo packageInfo = null;
                        try
                        {
                            NetworkStream stream = _client.GetStream();
                            packageInfo = new PackageInfo();
                            // Frame layout: a 4-byte total length, a communication version byte,
                            // an extension block version byte, a 2-byte extension length, the
                            // extension bytes, an encrypt-type byte, then the body. Those 9 fixed
                            // bytes include the length field itself, so totalLength counts the
                            // whole frame.
                            int totalLength = stream.ReadInt32();
                            _log.I("totalLength:{0}", totalLength);
                            // A total below the 9 fixed header bytes cannot hold a frame, so the
                            // connection is closed and the thread exits.
                            if (totalLength < 9)
                            {
                                _log.W("bad socket stream!!");
                                if (_tcpListen)
                                {
                                    close();
                                }
                                break;
                            }
                            packageInfo.SocketCommunicationVersion = StreamReaderHelper.ReadByte(stream);
                            packageInfo.ExtensionBlockVersion = StreamReaderHelper.ReadByte(stream);

                            short extensionLength = stream.ReadShort();
                            // Rejects lengths that would leave a negative body. For example,
                            // totalLength 30 with extensionLength 5 gives a 16-byte body, while an
                            // extensionLength of 22 exceeds 21 and closes the connection.
                            if (extensionLength < 0 || extensionLength > totalLength - 9)
                            {
                                _log.W("bad socket stream!!");
                                if (_tcpListen)
                                {
                                    close();
                                }
                                break;
                            }
                            byte[] extension = stream.ReadByteArray(extensionLength);
                            packageInfo.Extension = extension;
                            packageInfo.EncryptType = StreamReaderHelper.ReadByte(stream);

                            var bodyLength = totalLength - 9 - extensionLength;
                            _log.I("bodyLength:{0}", bodyLength);
                            byte[] body = stream.ReadByteArray(bodyLength);
                            packageInfo.Body = body;
                            _log.I("Read body finished");
                        }
                        catch (IOException ioe)
                        {
                            _log.W("read ioException");
                            _log.E(ioe?.InnerException);
                            // Code 10004 leaves the socket open but still ends the thread through
                            // the break below. Codes 10060 and 10053, and any other code while
                            // listening, close the connection and fire SocketStatusChanged(false).
                            if (ioe?.InnerException is System.Net.Sockets.SocketException se)
                            {
                                _log.W("socketException:{0}", se.ErrorCode);
                                if (se.ErrorCode != 10004)//10004 - A blocking operation was interrupted by a call to WSACancelBlockingCall //forced off 
                                {
                                    if (se.ErrorCode == 10060)//A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond
                                    {
                                        close();
                                    }
                                    else if (se.ErrorCode == 10053)
                                    {
                                        close();
                                    }
                                    else if (_tcpListen)
                                    {
                                        close();
                                    }
                                }
                            }
                            else if (_tcpListen)
                            {
                                // the relay ended the connection
                                close();
                            }
                            // Every IOException ends the reader thread, whichever branch ran
                            // above.
                            break;
                        }
                        catch (Exception e)
                        {
                            _log.W("read error");
                            _log.E(e);
                            // Any other failure while reading a frame closes the connection and
                            // ends the thread.
                            close();
                            break;
                        }
                        if (packageInfo != null)
                        {
                            // Handlers run inside the outer try, so an exception thrown by a
                            // subscriber is logged and the loop goes on to the next frame.
                            raiseDataArrived(packageInfo);
                        }


                    }
                    catch (Exception e)
                    {
                        _log.E(e);
                    }


                }
            })
            {
                IsBackground = true
            };
            thread.Start();
        }

        private void raiseDataArrived(SimpleHttpServer.PackageInfo data)
        {
            PackageArrived?.Invoke(data);
        }

        private void raiseSocketDisconnected()
        {
            // false is the only status this class reports through the event; a successful
            // connection is signalled only by Init's return value.
            SocketStatusChanged?.Invoke(false);
        }

    }
}
