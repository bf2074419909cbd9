/*
 * Holds one process-wide MirrorManager that owns the screen MirrorService and the AudioService,
 * plus flags for encoder, UDP and USB use. Instance is created lazily with double-checked locking
 * on syncRoot. The field is volatile, so a thread that sees it non-null also sees a fully
 * constructed object.
 */
using GarroTra.Core.Communication;
using GarroTra.Core.Data;
using GarroTra.Core.LocalServer;
using GarroTra.Core.MessageDispatch;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using System;

namespace CalraRio.Core.Capture.Core
{
    public class MirrorManager
    {
        private volatile static MirrorManager instance;
        private static object syncRoot = new Object();

        public bool IsUseEncoder { get; set; }
        public bool IsUseUdp { get; set; }

        public bool IsThroughUsb { get; set; }

        public static MirrorManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new MirrorManager();
                        }
                    }
                }
                return instance;
            }
        }

        public MirrorManager()
        {
            // MirrorService is built before AudioService. Code that reaches AudioService through
            // Instance, such as AudioFormatDataRequestProcessor, must run only after this
            // constructor has finished.
            Service = new MirrorService();
            AudioService = new AudioService();
        }

        public MirrorService Service { get; set; }

        public AudioService AudioService { get; set; }
        
    }
}
