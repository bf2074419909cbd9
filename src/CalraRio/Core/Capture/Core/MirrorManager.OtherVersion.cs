/*
 * Holds process-wide mirror settings (encoder, UDP and USB flags) and a MirrorService created with
 * the manager, reached through a lazily built shared Instance.
 */
namespace CalraRio.Core.Capture.Core
{
    public class MirrorManager
    {
        public bool IsUseEncoder { get; set; }

        public bool IsUseUdp { get; set; }

        public bool IsThroughUsb { get; set; }

        private static volatile MirrorManager instance;

        private static object syncRoot = new object();

        public static MirrorManager Instance
        {
            get
            {
                // Double-checked locking: the volatile field and the second null check under
                // syncRoot mean concurrent first callers build only one instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null) instance = new MirrorManager();
                    }
                }
                return instance;
            }
        }

        public MirrorService Service { get; set; }

        public MirrorManager()
        {
            Service = new MirrorService();
        }
    }
}
