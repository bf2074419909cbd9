/*
 * Central receiver for incoming packets, created once through Instance. Packets from the relay
 * socket are queued into a DecryptPriorityQueue that hands them to a SocketMessageDispatcher,
 * which passes them on to every processor added through Register. Packets from the local mirror
 * socket server bypass that queue: each one is handled in arrival order on its connection's thread,
 * its body decoded as a ToTargetBodyInfo and raised through OnMirrorArrived.
 */
using GarroTra.Core.MessageDispatch;
using GarroTra.Core.Model;
using GarroTra.Core.Remote;
using SimpleHttpServer;
using PackageInfo = CalraRio.Core.Capture.Sockets.PackageInfo;
using GarroTra.Utilities;
using System;

namespace GarroTra.Core.Communication
{
    /// <summary>
    /// 监听器，对外开放下列事件，Page层可以通过触发下列事件对收到数据进行响应
    /// </summary>
    public class DataListener
    {
        private Log _log = new Log("DataListener", true);
        private readonly SocketMessageDispatcher _dispatcher;
        private readonly DecryptPriorityQueue _priorityQueue;

        /// <summary>
        /// Subscribes to both packet sources when the singleton is built, so nothing is received
        /// before Instance is first read; the subscriptions are never removed.
        /// </summary>
        private DataListener()
        {
            _dispatcher = new SocketMessageDispatcher();
            _priorityQueue = new DecryptPriorityQueue(_dispatcher);
            SocketManager.PackageArrived += (package) => handlePackage(package, false);
            MirrorSocketServer.Instance.LocalSocketServerDataArrived += (package, clientId) => handleMirrorPackage(package, clientId);
        }
        public void Register(ISocketMessageProcessor processor)
        {
            _dispatcher.Register(processor);
        }
        public void UnRegister(ISocketMessageProcessor manager)
        {
            _dispatcher.UnRegister(manager);
        }

        #region 单例

        private static DataListener _instance;

        /// <summary>
        /// 这将返回DataListener类的一个实例。它将由Page层统一为事件处理程序注册。
        /// </summary>
        public static DataListener Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataListener();
                }

                return _instance;
            }
        }

        #endregion

        public event NewDataArrivedEventHandler OnMirrorArrived;

        /// <summary>
        /// Has no body; calling Instance.Init only forces the constructor to run, and with it the
        /// event subscriptions.
        /// </summary>
        public void Init()
        {
        }

        private void handleMirrorPackage(PackageInfo package, string clientId)
        {
            try
            {
                // A body that fails to decode, or an exception thrown by an OnMirrorArrived
                // handler, ends in the catch below and is logged as a warning.
                var tb = GoogleProtoBufHelper.DeserializeFromByte<ToTargetBodyInfo>(package?.Body);

                // When decoding yields null or nobody has subscribed, the package is dropped.
                if (tb != null && OnMirrorArrived != null)
                {
                    OnMirrorArrived(tb?.content, tb?.id, package?.Extension, tb.type, package.IsFromTCP, clientId);
                }
            }
            catch (Exception ex)
            {
                _log.W($"Failed to dispatch mirror package {ex}|{package}");
            }
        }

        private void handlePackage(PackageInfo package, bool isFromWIFI)
        {
            // Relay packages are always marked as not coming from Wi-Fi.
            _priorityQueue.Enqueue(new SocketPackage(package, isFromWIFI));
        }
    }
}
