/*
 * Keeps one ScreenMirrorDataProcess per client id in a lazily created singleton and routes
 * incoming mirror frames to it. A process starts on its first frame, choosing an encoder handler
 * or an image-render handler by IsUseEncode, and starts the audio process for the same client id
 * at that moment; Stop and StopAll stop both. GetAudioRelatedClientType maps an audio client id
 * back to the client type of its mirror window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTra.Utilities;
using GarroTra.Core.Model;
using System.Timers;
using Newtonsoft.Json;
using GarroTra.Core.LocalServer;

namespace GarroTra.Core.Data
{
    public class ScreenMirrorDataManager
    {
        public Dictionary<string, string> SourceIP = new Dictionary<string, string>();
        private static ScreenMirrorDataManager _instance;
        private Dictionary<string, ScreenMirrorDataProcess> mDirScreenMirrorDataProcess = new Dictionary<string, ScreenMirrorDataProcess>();

        private ScreenMirrorDataManager()
        {
        }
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

        /// <summary>
        /// Frames for ids without a process are dropped; a process exists only after
        /// GetScreenMirrorDataProcess has been called for that id.
        /// </summary>
        public void Add(string clientId, ScreenMirrrorDataInfo dataInfo, bool isFromTCP)
        {
            if (mDirScreenMirrorDataProcess.Keys.Contains(clientId))
            {
                mDirScreenMirrorDataProcess[clientId].Add(dataInfo, isFromTCP);
            }
        }

        /// <summary>
        /// get ScreenMirrorDataProcess by clientId
        /// If not exit,create it 
        /// </summary>
        public ScreenMirrorDataProcess GetScreenMirrorDataProcess(string clientId)
        {
            // Check and insert run under the dictionary's lock so concurrent first calls for one
            // id share a single process.
            lock (mDirScreenMirrorDataProcess)
            {
                if (!mDirScreenMirrorDataProcess.Keys.Contains(clientId))
                {
                    ScreenMirrorDataProcess process = new ScreenMirrorDataProcess(clientId);
                    mDirScreenMirrorDataProcess.Add(clientId, process);
                }
            }

            return mDirScreenMirrorDataProcess[clientId];

        }


        public void StopAll()
        {
            // Each process is stopped before the map is emptied, so Add drops later frames for
            // those ids until their processes are created again.
            foreach (string clientId in mDirScreenMirrorDataProcess.Keys)
            {
                mDirScreenMirrorDataProcess[clientId].Stop();
            }
            mDirScreenMirrorDataProcess.Clear();
        }

        public ClientType GetAudioRelatedClientType(string clientId)
        {
            // For an id like "ScreenMirror:abc:1" the middle part "abc" selects the first mirror
            // key containing it; if none matches, or the window setting or its target is missing,
            // default(ClientType) is returned.
            string[] parts = clientId.Split(':');
            string target = mDirScreenMirrorDataProcess.Keys.FirstOrDefault(o => o.StartsWith("ScreenMirror") && o.Contains(parts[1]));
            var clientType = target == null ? null : MultiWindowSettingManager.Instance.GetWindowSettingInfo(target)?.TargetClient?.type;
            return clientType ?? default(ClientType);
        }
    }

    public class ScreenMirrorDataProcess
    {
        private CalraRio.Core.Mirror.IDataHandler dataHandler;
        private CalraRio.Core.Mirror.IDataHandler encodeDataHandler = new CalraRio.Core.Mirror.EncoderDataHandler();
        private CalraRio.Core.Mirror.IDataHandler imageDataHandler = new CalraRio.Core.Mirror.ImageRenderDataHandler();
        public const int DecodeBufferLength = 12288;

        public string ClientId
        {
            get; set;
        }

        public DateTime ScreenMirrorStartTime
        {
            get; set;
        } = DateTime.Now;

        public string FFMPEGFolder
        {
            get; set;
        }

        public bool IsUseUDP
        {
            get; set;
        }
        public bool IsUseEncode
        {
            get; set;
        }

        public ScreenMirrorDataProcess(string clientId)
        {
            ClientId = clientId;
        }

        public void Add(ScreenMirrrorDataInfo dataInfo, bool isFromTCP)
        {
            // The handler is chosen on the first frame, so IsUseEncode and IsUseUDP must be set
            // before then; later changes take effect only when Start runs again.
            if (dataHandler == null)
            {
                Start();
            }
            dataHandler?.Add(dataInfo);
        }

        public void Start()
        {
            if (IsUseEncode)
            {
                dataHandler = encodeDataHandler;
                // The encoder handler's IsFromTCP takes the value of IsUseUDP.
                dataHandler.IsFromTCP = IsUseUDP;
            }
            else
            {
                dataHandler = imageDataHandler;
            }
            dataHandler.Start();
            // For an id not starting with "ScreenMirror:" this creates the audio process if
            // needed; for such prefixed ids it only finds an existing one, so audio may not start.
            AudioDataManager.Instance.GetAudioDataProcess(ClientId)?.Start();
        }

        public void Stop()
        {
            if (dataHandler != null)
            {
                dataHandler.Stop();
            }
            // Stopping the audio process clears its buffers and makes a reader waiting in GetAudio
            // return null.
            AudioDataManager.Instance.GetAudioDataProcess(ClientId)?.Stop();
        }

        public void Shutdown()
        {
            Stop();
        }

        public byte[] Get()
        {
            // Returns null until the first frame has started a handler.
            return dataHandler?.Get();
        }

        public delegate void OnScreenMirrorDataArrivedEventHandle(byte[] data, byte[] id, byte[] extension, BodyTypes bodyType, bool isFromTCP);
        public OnScreenMirrorDataArrivedEventHandle OnScreenMirrorDataArrived;

    }

}
