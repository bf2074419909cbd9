/*
 * Listener reached through a lazily created Instance; its constructor subscribes to four transport
 * events. Regular and local socket packages are wrapped and queued in a DecryptPriorityQueue built
 * on the dispatcher. Mirror packages from the TCP and UDP mirror servers are deserialized and
 * raised through OnMirrorArrived. Processors join the dispatcher through Register and leave
 * through UnRegister.
 */
using GarroTra.Core.Model;
using GarroTra.Core.MessageDispatch;
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using System;
using SimpleHttpServer;



namespace GarroTra.Core.Communication
{
    //Singleton
    public class DataListener
    {
        private readonly SocketMessageDispatcher _dispatcher;
        private readonly DecryptPriorityQueue _priorityQueue;

        private static DataListener _instance;
        private Log _log = new Log("DataListener", true);
        public DataListener()
        {
            this._dispatcher = new SocketMessageDispatcher();
            // The queue gets the same dispatcher that Register and UnRegister change.
            this._priorityQueue = new DecryptPriorityQueue(this._dispatcher);
            SocketManager.PackageArrived += delegate (PackageInfo package)
			{
				// SocketManager packages are flagged as not from WIFI; local socket server
				// packages below are flagged as from WIFI.
				this.handlePackage(package, false);
			};
            SocketServer.LocalSocketServerDataArrived += delegate (PackageInfo package, int port)
			{
				this.handlePackage(package, true);
			};
            MirrorSocketServer.LocalSocketServerDataArrived += delegate (PackageInfo package, int port)
			{
				this.handleMirrorPackage(package, port);
			};
            MirrorUDPServer.LocalSocketServerDataArrived += delegate (PackageInfo package, int port)
            {
                this.handleMirrorPackage(package,port);
            };
        }

        public void Register(ISocketMessageProcessor processor)
        {
            this._dispatcher.Register(processor);
        }


        public void UnRegister(ISocketMessageProcessor manager)
        {
            this._dispatcher.UnRegister(manager);
        }

        public event NewDataArrivedEventHandler OnMirrorArrived;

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

        public void Init()
        {
        }

        private void handleMirrorPackage(PackageInfo package, int port = -1)
		{
			try
			{
				// The body is decoded as a ToTargetBodyInfo protobuf message; any exception is
				// logged as a warning and not rethrown.
				ToTargetBodyInfo toTargetBodyInfo = GoogleProtoBufHelper.DeserializeFromByte<ToTargetBodyInfo>(package?.Body);
				// Nothing is raised when decoding gives null or no handler is attached.
				if (toTargetBodyInfo != null && this.OnMirrorArrived != null)
				{
					this.OnMirrorArrived(toTargetBodyInfo?.content, toTargetBodyInfo?.id, package?.Extension, toTargetBodyInfo.type, package.IsFromTCP, port);
				}
			}
			catch (Exception ex)
			{
				this._log.W(string.Format("Failed to dispatch mirror package {0}|{1}", ex, package));
			}
		}

		private void handlePackage(PackageInfo package, bool isFromWIFI)
		{
			// Packages are only queued here; decryption and dispatch happen in
			// DecryptPriorityQueue.
			this._priorityQueue.Enqueue(new SocketPackage(package, isFromWIFI));
		}
	}
}
