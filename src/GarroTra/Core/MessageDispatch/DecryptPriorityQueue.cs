/*
 * Turns each raw socket package into a QueueItem on the queue's dispatcher thread. The body is
 * decrypted according to its encryption-type byte, deserialized into ToTargetBodyInfo, and wrapped
 * with the package extension and the Wi-Fi flag. Any failure is logged, and the item comes back
 * with null data, which the base dispatch step skips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using SimpleHttpServer;
using PackageInfo = CalraRio.Core.Capture.Sockets.PackageInfo;


namespace GarroTra.Core.MessageDispatch
{
    public class DecryptPriorityQueue : PriorityQueue<SocketPackage>
    {
        public DecryptPriorityQueue(SocketMessageDispatcher keeper, int boundCapacity) : base(keeper, boundCapacity) { }
        public DecryptPriorityQueue(SocketMessageDispatcher keeper) : base(keeper) { }

        protected override QueueItem ProcessItem(SocketPackage arg)
        {
            PackageInfo info = arg.Package;
            ToTargetBodyInfo bodyInfo = null;
            try
            {
                // When decrypt returns null, bodyInfo stays null, so the log line below throws.
                // The catch then logs it, and the QueueItem carries null data.
                var data = decrypt(info.EncryptType, info.Body);
                bodyInfo = data?.DeserializeFromByte<ToTargetBodyInfo>();
                _log.I("handle remote package:{0}, type:{1}", bodyInfo.ID, bodyInfo.type);
            }
            catch (Exception ex)
            {
                _log.E($"Failed to decrypt package {ex},Type {bodyInfo?.type}");
            }

            return new QueueItem(bodyInfo, info.Extension, arg.IsFromWIFI);
        }

        private byte[] decrypt(byte encryptValue, byte[] data)
        {
            // While encryption is switched off globally, the body passes through unchanged,
            // whatever its type byte says.
            if (!ConstantValues.IsEncrypt)
            {
                return data;
            }

            byte[] result = null;
            var encryptType = (EncryptTypes)encryptValue;
            switch (encryptType)
            {
                case EncryptTypes.AESByAccountKey:
                    // Polls every 100 ms until an account key is present. This runs on the single
                    // dispatcher thread, so every later package waits behind it.
                    if (ConfigManager.Instance.EncryptionKey.Length == 0)
                    {
                        _log.I("No account key. Waiting");
                        while (true)
                        {
                            if (ConfigManager.Instance.EncryptionKey.Length != 0)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(100);
                        }

                        _log.I("Got account key.Exit from waiting");
                    }
                    lock (ConfigManager.Instance.EncryptionKey)
                    {
                        result = EncryptHelper.Decrypt(data, ConfigManager.Instance.EncryptionKey);
                    }
                    break;
                case EncryptTypes.AESByExchangeKey:
                    result = EncryptHelper.Decrypt(data, ConfigManager.Instance.RandomExchangeKey);
                    break;
                case EncryptTypes.None:
                    result = data;
                    break;
            }
            // A type byte outside the three handled values also leaves result null and is reported
            // here.
            if (result == null)
            {
                _log.W("decrypt by " + encryptType.ToString() + " failed.");
            }
            return result;
        }
    }
}
