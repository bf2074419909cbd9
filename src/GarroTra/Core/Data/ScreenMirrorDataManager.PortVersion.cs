/*
 * Routes incoming screen-mirror data to one of two handlers and hands processed output back, with
 * GetInstance keeping one manager per port in a shared static list. Callers obtain a manager, call
 * Start to choose the encoder or image-render handler, then feed data with Add and pull results
 * with Get. Before Start, Add does nothing and Get returns null. Stop halts the active handler,
 * Shutdown also drops the manager from the list, and StopAll stops and clears every listed
 * manager.
 */
using System.Collections.Generic;
using CalraRio.Core.Mirror;
using GarroTra.Core.RemoteClient.UPNP;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using GarroTra.Api;
using System.Net.Sockets;

namespace GarroTra.Core.Data
{
    public class ScreenMirrorDataManager
    {
        public delegate void OnScreenMirrorDataArrivedEventHandle(byte[] data, byte[] id, byte[] extension, BodyTypes bodyType,bool isFromTCP);
        public OnScreenMirrorDataArrivedEventHandle OnScreenMirrorDataArrived;
        private static ScreenMirrorDataManager _instance;
        
        /// <summary>
        /// Lazily creates a manager with port -1 that is never added to
        /// ScreenMirrorDataManagerList, so StopAll does not reach it.
        /// </summary>
        public static ScreenMirrorDataManager Instance
        {
            get
            {
                if (_instance == null)
                {

                    _instance = new ScreenMirrorDataManager();
                   
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        public string FFMPEGFolder { get; set; }
        public const int DecodeBufferLength =12*1024;

        public bool IsSupportEncode
        {
            get
            {
                return false; 
            }
        }

        private IDataHandler encodeDataHandler = new EncoderDataHandler();
        private IDataHandler imageDataHandler = new ImageRenderDataHandler();
        private IDataHandler dataHandler;
        


        private int _port = -1;
        public static List<ScreenMirrorDataManager> ScreenMirrorDataManagerList = new List<ScreenMirrorDataManager>();

        public ScreenMirrorDataManager(int port = -1)
        {
            _port = port;
        }


        /// <summary>
        /// Reuses the listed manager with a matching port or creates and registers one; two calls
        /// with 5000 return the same object.
        /// </summary>
        public static ScreenMirrorDataManager GetInstance(int port)
        {
            if (ScreenMirrorDataManagerList.Exists(o => o._port == port))
            { 
                return ScreenMirrorDataManagerList.Find(o => o._port == port);
            }
            var lInstance = new ScreenMirrorDataManager(port);
            ScreenMirrorDataManagerList.Add(lInstance);
            return lInstance;
        }

        public void Add(ScreenMirrrorDataInfo dataInfo, bool isFromTCP)
        {
            if (dataHandler != null)
            {
                dataHandler.Add(dataInfo);
            }

        }


        /// <summary>
        /// isUseUDP is copied into the handler's IsFromTCP flag only on the encode branch; the
        /// image handler never receives it.
        /// </summary>
        public void Start(bool isUseUDP,bool isUseEncode)
        {
            if (isUseEncode)
            {
                dataHandler = encodeDataHandler;
                dataHandler.IsFromTCP = isUseUDP;
            }
            else
            {
                dataHandler = imageDataHandler;
            }
            dataHandler.Start();
            
            
        }

        public void Stop()
        {
            if (dataHandler != null)
            {
                dataHandler.Stop();
            }
   

        }
        /// <summary>
        /// Stop leaves the list intact, so Clear runs after the loop; Shutdown is not used here
        /// because removing entries during foreach would throw.
        /// </summary>
        public static void StopAll()
        {
            foreach (var lItem in ScreenMirrorDataManagerList)
	        {
                lItem.Stop();
	        }
            ScreenMirrorDataManagerList.Clear();
        }
        public void Shutdown()
        {
            ScreenMirrorDataManagerList.Remove(this);
            Stop();
        }
        public byte[] Get()
        {
            if (dataHandler != null)
            {
                return dataHandler.Get();

            }
            return null;
        }
       
     
    }
}
