/*
 * Frames outgoing messages and sends them either to the relay server over SocketManager or to a
 * local peer over MirrorSocketServer. Every message is serialised with protobuf and passed through
 * getPackage, which encrypts it and prepends a binary header, before being written to one of the
 * two sockets. Peer messages sent via the relay are framed twice: the peer's framed packet becomes
 * the data of a TransmitInfo, which is wrapped in a Transfer request to the server and framed
 * again. Ids of sent messages can be handed to FeedbackManager, so that replies can be awaited or
 * tracked.
 */
using GarroTra.Core.Data;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using SimpleHttpServer;
using GarroTra.Utilities;
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace GarroTra.Core.Communication
{
    public static class DataSender
    {
        /// <summary>
        /// Creating this logger reads SocketManager.Instance, so the first use of DataSender also
        /// reaches that singleton.
        /// </summary>
        private static Log _log = new Log("DataSender", true, SocketManager.Instance.Log4netWrapper);
        /// <summary>
        /// Both constants are written into every frame header, as the version byte and the
        /// extension-version byte.
        /// </summary>
        private const byte SocketCommunicationVersion = 0;
        private const byte SocketExtensionVersion = 0;

        public static (bool success, FeedbackInfo feedback) SendToServer(byte[] content, ToServerBodyTypes type, bool isWaitResult = false, EncryptTypes encryptType = EncryptTypes.AESByAccountKey, byte[] id = null, bool isNeedFeedback = true)
        {
            // Both token fields are null when no server token is stored.
            string token = ConfigManager.Instance.ServerToken?.access_token;
            string token_type = ConfigManager.Instance.ServerToken?.token_type;

            ToServerBodyInfo tbInfo = new ToServerBodyInfo()
            {
                token = token,
                token_type = token_type,
                type = type,
                content = content
            };

            // Without a caller id, a fresh GUID converted with ToJavaGUIDFormat is used as the
            // message id.
            if (id == null)
            {
                id = Guid.NewGuid().ToJavaGUIDFormat();
            }
            tbInfo.id = id;

            _log.I("SendToServer:{0}", tbInfo.ToString());

            try
            {
                byte[] tbInfoBuffer = GoogleProtoBufHelper.SerializeToByte(tbInfo);

                byte[] finalData = getPackage(tbInfoBuffer, null, encryptType);

                if (finalData.Length == 0)
                {
                    return (false, null);
                }

                if (!send(finalData))
                {
                    return (false, null);
                }

                // With isNeedFeedback false the send result is final. With isWaitResult true the
                // call blocks in WaitResult, called with 10, and returns its FeedbackInfo;
                // otherwise the id is only registered with FeedbackManager.
                if (!isNeedFeedback)
                {
                    return (true, null);
                }
                else
                {
                    if (isWaitResult)
                    {
                        var feedbackInfo = FeedbackManager.Instance.WaitResult(tbInfo.ID, 10);

                        return (true, feedbackInfo);
                    }
                    else
                    {
                        FeedbackManager.Instance.Add(tbInfo.ID);
                        return (true, null);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }

            // Every failure, including an exception from serialising or sending, yields (false,
            // null).
            return (false, null);
        }

        public static bool SendToTarget(byte[] content, byte[] id, BodyTypes bodyType, string clientId, byte[] extension = null, ToServerBodyTypes type = ToServerBodyTypes.Transfer, bool isCache = false, bool isOnlyLAN = false, bool isAddWatchList = true)
        {
            ToTargetBodyInfo tbInfo = new ToTargetBodyInfo();
            tbInfo.content = content;
            tbInfo.type = bodyType;
            tbInfo.id = id;

            _log.I("SendToTarget:{0}", tbInfo.ToString());

            // Serialisation runs before the try, so an exception from it reaches the caller.
            byte[] tbInfoBuffer = GoogleProtoBufHelper.SerializeToByte(tbInfo);

            try
            {
                // The peer packet is encrypted with the account key by default, and the caller's
                // extension argument is passed to getPackage.
                byte[] finalData = getPackage(tbInfoBuffer, extension);

                if (finalData.Length == 0)
                {
                    return false;
                }
                bool res = false;

                // LAN-only messages go only to the mirror socket of clientId and return false when
                // it is not ready; there is no fallback to the relay.
                if (isOnlyLAN)
                {
                    _log.I("isOnlyLAN:{0}", isOnlyLAN);
                    if (MirrorSocketServer.Instance.IsSocketReady(clientId) != true)
                    {
                        return res;
                    }

                    res = MirrorSocketServer.Instance.Send(clientId, finalData);
                    _log.I("send by socket in LAN:{0}", res);
                }
                else
                {
                    string clientToken = string.Empty;

                    string token = ConfigManager.Instance.ServerToken?.access_token;
                    string token_type = ConfigManager.Instance.ServerToken?.token_type;
                    string unique_id = ConfigManager.Instance.SelfClientInfo.unique_id;

                    // The already framed peer packet becomes the data field, and need_cache passes
                    // isCache on to the server.
                    TransmitInfo transmit = new TransmitInfo() { From = unique_id, To = clientToken, data = finalData, need_cache = isCache };

                    _log.I("  transmit:{0}", transmit.ToString());

                    ToServerBodyInfo info = new ToServerBodyInfo()
                    {
                        content = GoogleProtoBufHelper.SerializeToByte(transmit),
                        id = id,
                        token = token,
                        token_type = token_type,
                        type = ToServerBodyTypes.Transfer
                    };

                    _log.I("To server:{0}", info.ToString());

                    byte[] transmitReqBuffer = GoogleProtoBufHelper.SerializeToByte(info);

                    // The outer Transfer request is framed again, with account-key encryption and
                    // no extension, before it goes to the relay.
                    byte[] data = getPackage(transmitReqBuffer, null);

                    if (data.Length == 0)
                    {
                        return false;
                    }

                    res = send(data);
                    _log.I("send via internet:{0}", res);
                }

                // Only successful sends are tracked, keyed by the id converted back with
                // FromJavaGUIDByteArray.
                if (res && isAddWatchList)
                {
                    FeedbackManager.Instance.Add(id.FromJavaGUIDByteArray());
                }

                return res;
            }
            catch (Exception ex)
            {
                _log.E(ex);
            }

            return false;
        }

        /// <summary>
        /// Sends over the local mirror socket only, with no encryption and no extension; unlike
        /// SendToTarget it has no try, so exceptions reach the caller.
        /// </summary>
        public static bool SendToTargetViaMirrorChannel(byte[] content, byte[] id, BodyTypes bodyType, string clientId, bool isAddWatchList = true)
        {
            ToTargetBodyInfo tbInfo = new ToTargetBodyInfo();
            tbInfo.content = content;
            tbInfo.type = bodyType;
            tbInfo.id = id;

            byte[] tbInfoBuffer = GoogleProtoBufHelper.SerializeToByte(tbInfo);

            byte[] finalData = getPackage(tbInfoBuffer, null, EncryptTypes.None);

            if (finalData == null)
            {
                return false;
            }

            bool res = false;

            if (MirrorSocketServer.Instance.IsSocketReady(clientId) != true)
            {
                return res;
            }

            res = MirrorSocketServer.Instance.Send(clientId, finalData);

            if (res && isAddWatchList)
            {
                FeedbackManager.Instance.Add(id.FromJavaGUIDByteArray());
            }

            return res;
        }

        private static bool send(byte[] finalData)
        {
            return SocketManager.Instance.Send(finalData);
        }

        /// <summary>
        /// Encrypts the body according to encryptType and prepends the frame header, and signals
        /// every failure with an empty array, never null. A null body, an account-key request while
        /// no key is set yet, and any encrypt type other than the two handled all end that way.
        /// </summary>
        public static byte[] getPackage(byte[] bodyArray, byte[] extension, EncryptTypes encryptType = EncryptTypes.AESByAccountKey)
        {
            if (bodyArray == null)
                return new byte[] { };

            byte[] encryptData = null;

            // When encryption is turned off globally the body goes out unchanged, but the header
            // byte still records the requested encryptType.
            if (ConstantValues.IsEncrypt)
            {
                _log.I("encypt type:{0}", encryptType);
                switch (encryptType)
                {
                    case EncryptTypes.AESByAccountKey:

                        if (ConfigManager.Instance.EncryptionKey.Length == 0)
                        {
                            _log.W("no account key now, ignore this package");
                            return new byte[] { };
                        }

                        encryptData = EncryptHelper.Encrypt(bodyArray, ConfigManager.Instance.EncryptionKey);
                        break;

                    case EncryptTypes.None:
                        encryptData = bodyArray;
                        break;

                    default:
                        break;
                }
            }
            else
            {
                encryptData = bodyArray;
            }

            if (encryptData == null)
            {
                return new byte[] { };
            }

            // Frame layout: a 4-byte big-endian total length, the version byte, the extension
            // version byte, a 2-byte big-endian extension length, the extension bytes (always
            // empty here, so the length is 0), the encrypt type byte, then the payload.
            byte[] versionByte = getByteArray(SocketCommunicationVersion);
            byte[] extensionEmptyByte = new byte[0];
            byte[] extensionVersionByte = getByteArray(SocketExtensionVersion);
            short extensionLength = (short)extensionEmptyByte.Length;

            byte[] extensionLenByte = getShortByteArray(extensionLength);//2 bytes length
            byte[] encryptByte = getByteArray((byte)encryptType);

            // The length counts the whole frame including its own 4 bytes, with 4 + 1 + 1 + 2 + 1
            // = 9 header bytes; a 100-byte payload gives 109, written as 00 00 00 6D.
            return getIntByteArray(9 + extensionLength + encryptData.Length)
                .Concat(versionByte)
                .Concat(extensionVersionByte)
                .Concat(extensionLenByte)
                .Concat(extensionEmptyByte)
                .Concat(encryptByte)
                .Concat(encryptData)
                .ToArray();
        }

        /// <summary>
        /// HostToNetworkOrder swaps to big-endian and GetBytes writes in host order, so the result
        /// is big-endian on any machine.
        /// </summary>
        private static byte[] getIntByteArray(int value)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
        }

        private static byte[] getShortByteArray(short value)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
        }

        private static byte[] getByteArray(byte value)
        {
            return new byte[] { BitConverter.GetBytes(value)[0] };
        }

        /// <summary>
        /// Runs a background loop for as long as SocketManager reports working. Once per second it
        /// checks how long the socket has been idle, and sends a heartbeat without feedback when
        /// the idle time reaches the interval in minutes.
        /// </summary>
        internal static void startWatch()
        {
            Task.Factory.StartNew(() =>
            {
                var heartBeatExpireInterval = (double)10;

                while (SocketManager.Instance.IsWorking)
                {
                    if ((DateTimeOffset.Now - SocketManager.Instance.LastAccessTime).TotalMinutes >= heartBeatExpireInterval)
                    {
                        var success = SendToServer(null, ToServerBodyTypes.Heartbeat, isNeedFeedback: false).success;

                        if (success)
                        {
                            // Success doubles the interval up to 10 and failure halves it down to
                            // 3: starting from 10, two failures give 5 then 3, and two later
                            // successes give 6 then 10.
                            heartBeatExpireInterval = Math.Min(heartBeatExpireInterval * 2, 10);
                        }
                        else
                        {
                            heartBeatExpireInterval = Math.Max(heartBeatExpireInterval / 2, 3);
                        }
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            });
        }
    }
}
